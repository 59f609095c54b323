using PreCad.Document.Serialize.ParSerialize;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PreCad.UI.ToolControl
{
  /// <summary>
  /// A text option. The three flags choose when typed text becomes Value: when the box loses the
  /// focus, on every change, and when Enter is pressed. Setting Value from code always shows in the
  /// box. More than one line makes a taller box that accepts line breaks.
  /// </summary>
  public class OptionItemText : OptionItem
  {
    readonly bool mIsCommitOnLostFocus;
    readonly bool mIsCommitOnTextChanged;
    readonly bool mIsCommitOnEnterPressed;
    readonly int mLines;
    string value;
    /// <summary>
    /// Shows a value in the box of the latest activation (set when the box is made); held as a
    /// delegate so that setting Value never names the WPF box where no panel exists.
    /// </summary>
    Action<string>? mShowValue;

    public OptionItemText(string tag, string value, bool isCommitOnLostFocus, bool isCommitOnTextChanged, bool isCommitOnEnterPressed, int lines = 1) : base(tag)
    {
      IsReadOnly = false;
      this.value = value;
      mIsCommitOnLostFocus = isCommitOnLostFocus;
      mIsCommitOnTextChanged = isCommitOnTextChanged;
      mIsCommitOnEnterPressed = isCommitOnEnterPressed;
      mLines = Math.Max(lines, 1);
    }

    public string Value
    {
      get { return value; }
      set
      {
        if (this.value == value) return;
        this.value = value;
        // The box is updated only when it shows something else, so text echoed back from the box
        // does not move the caret.
        mShowValue?.Invoke(value);
        OnPropertyChanged(nameof(Value));
      }
    }

    internal override void OnCreateControl(OptionControl view, string title, int width, string toolTip = "")
    {
      var row = view.AddRow();
      var t = view.AddTextBlock(row, 0, 0);
      t.Text = title;

      var textBox = view.AddTextBox(row, 1, width);
      textBox.Tag = Tag;
      if (!string.IsNullOrEmpty(toolTip))
      {
        t.ToolTip = toolTip;
        textBox.ToolTip = toolTip;
      }
      if (mLines > 1)
      {
        // Each further line adds about one line of text to the 30-unit row.
        view.Parts_OptionPanel.RowDefinitions[row].Height = new GridLength(30 + (mLines - 1) * 16);
        t.VerticalAlignment = VerticalAlignment.Top;
        textBox.VerticalAlignment = VerticalAlignment.Stretch;
        textBox.AcceptsReturn = true;
        textBox.TextWrapping = TextWrapping.Wrap;
        textBox.MinLines = mLines;
        textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
      }
      textBox.Text = value;
      mShowValue = v =>
      {
        if (textBox.Text != v)
        {
          textBox.Text = v;
        }
      };

      if (mIsCommitOnTextChanged)
      {
        textBox.TextChanged += (sender, e) => Value = textBox.Text;
      }
      if (mIsCommitOnLostFocus)
      {
        textBox.LostFocus += (sender, e) => Value = textBox.Text;
      }
      if (mIsCommitOnEnterPressed)
      {
        // Only a plain Enter commits; in a multi-line box Shift+Enter still adds a line break
        // through AcceptsReturn.
        textBox.PreviewKeyDown += (sender, e) =>
        {
          if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
          {
            Value = textBox.Text;
            e.Handled = true;
          }
        };
      }
    }

    internal override void Write(ParSerializeWriter w)
    {
      w.WriteBody(Tag, pw =>
      {
        pw.WriteString("value", value);
      });
    }

    internal override void Read(ParSerializeReader r)
    {
      r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
      {
        { "value", x => Value = x.ReadString() },
      });
    }
  }
}
