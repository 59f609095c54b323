using System.Windows;
using System.Windows.Controls;

namespace PreCad.UI.ToolControl
{
  /// <summary>
  /// Places a control of the tool's own (a panel, a user control) in the option panel. With an
  /// empty title the control takes the whole row; with allowOverflow its row grows to the height
  /// the control needs instead of the usual fixed height.
  /// </summary>
  public class OptionItemControl : OptionItem
  {
    readonly Control mControl;
    readonly bool mAllowOverflow;

    public OptionItemControl(string tag, Control control, bool allowOverflow) : base(tag)
    {
      mControl = control;
      mAllowOverflow = allowOverflow;
    }

    internal override void OnCreateControl(OptionControl view, string title, int width, string toolTip = "")
    {
      var row = view.AddRow();
      if (mAllowOverflow)
      {
        view.Parts_OptionPanel.RowDefinitions[row].Height = GridLength.Auto;
      }
      mControl.Tag = Tag;
      if (!string.IsNullOrEmpty(toolTip)) { mControl.ToolTip = toolTip; }

      if (string.IsNullOrEmpty(title))
      {
        view.AddUserControl(mControl, row, 0, width, true);
      }
      else
      {
        var t = view.AddTextBlock(row, 0, 0);
        t.Text = title;
        view.AddUserControl(mControl, row, 1, width, false);
      }
    }
  }
}
