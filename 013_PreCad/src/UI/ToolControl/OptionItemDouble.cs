using PreCad.Document.Serialize.ParSerialize;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;

namespace PreCad.UI.ToolControl
{
  /// <summary>
  /// A number option. Built with isChecked it shows a check box that switches the value on and
  /// off (a tool uses the value only while IsChecked); built without, the value always applies and
  /// IsChecked stays true. With isPositive only values greater than zero are accepted.
  /// </summary>
  public class OptionItemDouble : OptionItem
  {
    readonly bool mHasCheckBox;
    readonly bool mIsPositive;
    bool isChecked;
    double value;

    public OptionItemDouble(string tag, bool isChecked, double value, bool isPositive = false) : base(tag)
    {
      IsReadOnly = false;
      mHasCheckBox = true;
      mIsPositive = isPositive;
      this.isChecked = isChecked;
      this.value = value;
    }

    public OptionItemDouble(string tag, double value, bool isPositive = false) : base(tag)
    {
      IsReadOnly = false;
      mHasCheckBox = false;
      mIsPositive = isPositive;
      isChecked = true;
      this.value = value;
    }

    public bool IsChecked
    {
      get { return isChecked; }
      set
      {
        if (isChecked == value) return;
        isChecked = value;
        OnPropertyChanged(nameof(IsChecked));
      }
    }

    public double Value
    {
      get { return value; }
      set
      {
        if (this.value == value) return;
        this.value = value;
        OnPropertyChanged(nameof(Value));
      }
    }

    /// <summary>
    /// The value while the item is checked, otherwise defaultValue.
    /// </summary>
    public double GetOrDefault(double defaultValue)
    {
      return IsChecked ? Value : defaultValue;
    }

    internal override void OnCreateControl(OptionControl view, string title, int width, string toolTip = "")
    {
      var row = view.AddRow();
      if (mHasCheckBox)
      {
        var c = view.AddCheckBox(row, 0, 0);
        c.Content = title;
        c.Tag = Tag;
        c.SetBinding(CheckBox.IsCheckedProperty, new Binding(nameof(IsChecked)) { Source = this });
        if (!string.IsNullOrEmpty(toolTip)) { c.ToolTip = toolTip; }
      }
      else
      {
        var t = view.AddTextBlock(row, 0, 0);
        t.Text = title;
        if (!string.IsNullOrEmpty(toolTip)) { t.ToolTip = toolTip; }
      }

      var textBox = view.AddCalculatorTextBox(row, 1, width);
      textBox.Tag = Tag;
      if (!string.IsNullOrEmpty(toolTip)) { textBox.ToolTip = toolTip; }
      if (mIsPositive)
      {
        textBox.ValueValidator = x => x > 0 ? null : "Please input a value greater than 0.";
      }
      // The box takes the current value before the binding keeps both sides in step; typed text
      // reaches Value only when it parses and passes the validator.
      textBox.Value = Value;
      textBox.SetBinding(UIControl.CalculatorTextBox.ValueProperty, new Binding(nameof(Value)) { Source = this, Mode = BindingMode.TwoWay });
      if (mHasCheckBox)
      {
        // The number can be edited only while its check box is on.
        textBox.SetBinding(System.Windows.UIElement.IsEnabledProperty, new Binding(nameof(IsChecked)) { Source = this });
      }
    }

    internal override void Write(ParSerializeWriter w)
    {
      w.WriteBody(Tag, pw =>
      {
        pw.WriteBoolean("isChecked", isChecked);
        pw.WriteDouble("value", value);
      });
    }

    internal override void Read(ParSerializeReader r)
    {
      r.ReadTags(new Dictionary<string, System.Action<ParSerializeReader>>
      {
        // Items without a check box are always on, so a stored flag is read but not applied.
        { "isChecked", x => { var b = x.ReadBoolean(); if (mHasCheckBox) IsChecked = b; } },
        { "value", x => Value = x.ReadDouble() },
      });
    }
  }
}
