using System;
using System.Windows.Controls;

namespace PreCad.UI.ToolControl
{
  /// <summary>
  /// A push button. Built with a tag only, a click sends the tag as a command to the draw
  /// controller (and so to the current tool), and the periodic update enables the button only
  /// while that command is available. A tool can give its own click and update actions instead.
  /// </summary>
  public class OptionItemButton : OptionItem
  {
    readonly string mText;
    readonly Action? mOnClick;
    readonly Action? mOnUpdate;
    Button? mButton;

    public OptionItemButton(string tag, string text) : base(tag)
    {
      mText = text;
    }

    public OptionItemButton(string tag, string text, Action onClick, Action onUpdate) : base(tag)
    {
      mText = text;
      mOnClick = onClick;
      mOnUpdate = onUpdate;
    }

    internal override void OnCreateControl(OptionControl view, string title, int width, string toolTip = "")
    {
      var row = view.AddRow();
      var t = view.AddTextBlock(row, 0, 0);
      t.Text = title;

      var b = view.AddButton(row, 1, width);
      b.Content = mText;
      b.Tag = Tag;
      if (!string.IsNullOrEmpty(toolTip))
      {
        t.ToolTip = toolTip;
        b.ToolTip = toolTip;
      }
      b.Click += (sender, e) =>
      {
        if (mOnClick != null)
        {
          mOnClick();
        }
        else
        {
          DrawController?.OnCommand(Tag, false);
        }
      };
      mButton = b;
      OnPeriodicUpdate();
    }

    internal override void OnPeriodicUpdate()
    {
      if (mOnUpdate != null)
      {
        mOnUpdate();
        return;
      }
      if (mButton != null && DrawController != null)
      {
        mButton.IsEnabled = DrawController.OnCommand(Tag, true);
      }
    }
  }
}
