/*
 * Keeps one string, shows it in an editable drop-down on one new row of the option panel under a
 * title, and saves and restores it under the item's tag. The drop-down's Text is bound two-way to
 * Value, so picking a suggestion and typing both end in the same property.
 */
using PreCad.Document.Serialize.ParSerialize;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;

namespace PreCad.UI.ToolControl
{
  /// <summary>
  /// Free text with a drop-down list of suggestions: the user picks one of the items or types any
  /// other text, which becomes Value as it is typed.
  /// </summary>
  public class OptionItemSelectableText : OptionItem
  {
    readonly string[] mItems;
    string value;

    public OptionItemSelectableText(string tag, string[] items, string value) : base(tag)
    {
      IsReadOnly = false;
      mItems = items;
      this.value = value;
    }

    public string Value
    {
      get { return value; }
      set
      {
        // The equality test stops the echo from the two-way binding from raising a second change.
        if (this.value == value) return;
        this.value = value;
        OnPropertyChanged(nameof(Value));
      }
    }

    internal override void OnCreateControl(OptionControl view, string title, int width, string toolTip = "")
    {
      var row = view.AddRow();
      var t = view.AddTextBlock(row, 0, 0);
      t.Text = title;

      var c = view.AddComboBox(row, 1, width);
      c.Tag = Tag;
      c.IsEditable = true;
      if (!string.IsNullOrEmpty(toolTip))
      {
        t.ToolTip = toolTip;
        c.ToolTip = toolTip;
      }
      c.ItemsSource = mItems;
      c.SetBinding(ComboBox.TextProperty, new Binding(nameof(Value))
      {
        Source = this,
        Mode = BindingMode.TwoWay,
        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
      });
    }

    internal override void Write(ParSerializeWriter w)
    {
      w.WriteBody(Tag, pw =>
      {
        pw.WriteString("value", value);
      });
    }

    /// <summary>
    /// Read goes through the Value setter, so a drop-down already shown picks up the restored text.
    /// </summary>
    internal override void Read(ParSerializeReader r)
    {
      r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
      {
        { "value", x => Value = x.ReadString() },
      });
    }
  }
}
