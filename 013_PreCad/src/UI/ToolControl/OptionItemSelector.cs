using PreCad.Document.Serialize.ParSerialize;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;

namespace PreCad.UI.ToolControl
{
  /// <summary>
  /// A choice among fixed items shown in a drop-down list. Value is the Name of the selected item;
  /// the list shows each item's DisplayName.
  /// </summary>
  public class OptionItemSelector : OptionItem
  {
    public class SelectorItem
    {
      public SelectorItem(string name, string displayName)
      {
        Name = name;
        DisplayName = displayName;
      }

      public string Name { get; }

      public string DisplayName { get; }

      public override string ToString()
      {
        return DisplayName;
      }
    }

    /// <summary>
    /// The caller's array is kept, not copied: a tool may fill its entries after this item is
    /// built (TextTool fills them in its constructor).
    /// </summary>
    readonly SelectorItem[] mItems;
    string value;
    /// <summary>
    /// The list shown now; lists of earlier activations stay bound to Value until they are
    /// collected, so only this one reports selection changes.
    /// </summary>
    ComboBox? mComboBox;

    public OptionItemSelector(string tag, SelectorItem[] items, string value, Action<SelectorItem>? onSelectChanged = null) : base(tag)
    {
      IsReadOnly = false;
      mItems = items;
      this.value = value;
      OnSelectChanged = onSelectChanged;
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

    /// <summary>
    /// Called with the newly selected item whenever the selection of the shown list changes, by
    /// the user or through Value. Values restored by Read while no list is shown do not call it.
    /// </summary>
    public Action<SelectorItem>? OnSelectChanged { get; set; }

    internal override void OnCreateControl(OptionControl view, string title, int width, string toolTip = "")
    {
      var row = view.AddRow();
      var t = view.AddTextBlock(row, 0, 0);
      t.Text = title;

      var c = view.AddComboBox(row, 1, width);
      c.Tag = Tag;
      if (!string.IsNullOrEmpty(toolTip))
      {
        t.ToolTip = toolTip;
        c.ToolTip = toolTip;
      }
      c.ItemsSource = mItems;
      c.DisplayMemberPath = nameof(SelectorItem.DisplayName);
      c.SelectedValuePath = nameof(SelectorItem.Name);
      c.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, new Binding(nameof(Value)) { Source = this, Mode = BindingMode.TwoWay });
      mComboBox = c;
      // Attached after the binding has set the first selection, so building the list does not
      // count as a change.
      c.SelectionChanged += (sender, e) =>
      {
        if (c == mComboBox && c.SelectedItem is SelectorItem item)
        {
          OnSelectChanged?.Invoke(item);
        }
      };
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
