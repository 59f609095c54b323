/*
 * Holds an on/off flag and a text, shows them as a check box and a text box on one new row of the
 * option panel, and saves both under the item's tag. The controls reach the item only through
 * bindings to IsChecked and Value, whose setters raise PropertyChanged, so Read and code that sets
 * either property update a panel already shown.
 */
using PreCad.Document.Serialize.ParSerialize;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PreCad.UI.ToolControl
{
  /// <summary>
  /// A text that is used only while its check box is on, such as a dimension text that replaces the
  /// measured value. The text box is enabled together with the check box; multi-line boxes accept
  /// line breaks.
  /// </summary>
  public class OptionItemEnableText : OptionItem
  {
    readonly bool mIsMultiLine;
    bool isChecked;
    string value;

    public OptionItemEnableText(string tag, bool isChecked, string value, bool isMultiLine) : base(tag)
    {
      IsReadOnly = false;
      this.isChecked = isChecked;
      this.value = value;
      mIsMultiLine = isMultiLine;
    }

    public bool IsChecked
    {
      get { return isChecked; }
      set
      {
        // The equality test ends the round trip of a two-way binding: the value echoed back by the
        // control matches and raises no second notification.
        if (isChecked == value) return;
        isChecked = value;
        OnPropertyChanged(nameof(IsChecked));
      }
    }

    public string Value
    {
      get { return value; }
      set
      {
        if (this.value == value) return;
        this.value = value;
        OnPropertyChanged(nameof(Value));
      }
    }

    internal override void OnCreateControl(OptionControl view, string title, int width, string toolTip = "")
    {
      var row = view.AddRow();
      var c = view.AddCheckBox(row, 0, 0);
      c.Content = title;
      c.Tag = Tag;
      c.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(IsChecked)) { Source = this });

      var textBox = view.AddTextBox(row, 1, width);
      textBox.Tag = Tag;
      if (!string.IsNullOrEmpty(toolTip))
      {
        c.ToolTip = toolTip;
        textBox.ToolTip = toolTip;
      }
      if (mIsMultiLine)
      {
        // An automatic row height lets the box grow past the panel's usual row height as lines are
        // added.
        view.Parts_OptionPanel.RowDefinitions[row].Height = GridLength.Auto;
        textBox.AcceptsReturn = true;
        textBox.TextWrapping = TextWrapping.Wrap;
        textBox.MinLines = 2;
      }
      // Every keystroke reaches Value, not only losing the focus, which is the default for
      // TextBox.Text.
      textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Value))
      {
        Source = this,
        Mode = BindingMode.TwoWay,
        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
      });
      // Unchecking only disables the box; the text is kept and comes back into use when checked
      // again.
      textBox.SetBinding(UIElement.IsEnabledProperty, new Binding(nameof(IsChecked)) { Source = this });
    }

    internal override void Write(ParSerializeWriter w)
    {
      w.WriteBody(Tag, pw =>
      {
        pw.WriteBoolean("isChecked", isChecked);
        pw.WriteString("value", value);
      });
    }

    internal override void Read(ParSerializeReader r)
    {
      r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
      {
        { "isChecked", x => IsChecked = x.ReadBoolean() },
        { "value", x => Value = x.ReadString() },
      });
    }
  }
}
