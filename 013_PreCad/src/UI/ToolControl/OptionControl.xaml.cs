/*
 * Builds a tool's option panel. Each OptionItem is kept in Values and, when given a title, creates
 * its own row of WPF controls in the Parts_OptionPanel grid through AddRow and the Add* helpers. A
 * width above zero fixes a control's width and left-aligns it, while zero or less lets the control
 * fill its cell. Controls carry their item's Tag string, which EnableItem matches to enable or
 * disable them. OptionItemBoolean is the checkbox item: its IsChecked is bound to the CheckBox, is
 * saved and loaded by Write and Read, and reports user clicks through OnChecked.
 */
using PreCad.Document.Serialize.ParSerialize;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;

namespace PreCad.UI.ToolControl
{
  internal partial class OptionControl : UserControl
  {
    /// <summary>
    /// Items in the order they were added; Values hands out this same list, not a copy.
    /// </summary>
    readonly List<OptionItem> mValues = new();

    public OptionControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Resets both the item list and the grid, so the next AddRow returns row 0 again.
    /// </summary>
    public void Clear()
    {
      mValues.Clear();
      Parts_OptionPanel.Children.Clear();
      Parts_OptionPanel.RowDefinitions.Clear();
    }

    public List<OptionItem> Values { get { return mValues; } }

    /// <summary>
    /// コントロールがないItem(AddCheckBoxItemを使わないユーザーControlなど)のみを追加する。
    /// Writeでパラメータの読み書きはするが、UIの生成はしない。
    /// </summary>
    public void AddOptionItem(OptionItem item)
    {
      mValues.Add(item);
    }

    /// <summary>
    /// The item builds its own controls here via OnCreateControl; OptionItemBoolean, for example,
    /// adds one row holding a CheckBox that spans two columns.
    /// </summary>
    public void AddOptionItem(OptionItem item, string title, int width = 80, string toolTip = "")
    {
      mValues.Add(item);
      item.OnCreateControl(this, title, width, toolTip);
    }

    /// <summary>
    /// Every row gets a fixed height of 30. Rows are only appended, so the returned index is always
    /// the new last row: 0 after Clear, then 1, 2 and so on.
    /// </summary>
    public int AddRow()
    {
      var rowDef = new RowDefinition
      {
        Height = new GridLength(30)
      };
      Parts_OptionPanel.RowDefinitions.Add(rowDef);
      return Parts_OptionPanel.RowDefinitions.Count - 1;
    }

    /// <summary>
    /// Unlike the other helpers, a width of zero or less centers the button instead of stretching
    /// it.
    /// </summary>
    public Button AddButton(int row, int column, int width)
    {
      var b = new Button
      {
        Margin = new Thickness(2),
        VerticalAlignment = VerticalAlignment.Center,
        VerticalContentAlignment = VerticalAlignment.Center
      };
      if (width > 0)
      {
        b.Width = width;
        b.HorizontalAlignment = HorizontalAlignment.Left;
      }
      else
      {
        b.HorizontalAlignment = HorizontalAlignment.Center;
      }
      Parts_OptionPanel.Children.Add(b);
      Grid.SetRow(b, row);
      Grid.SetColumn(b, column);
      return b;
    }

    /// <summary>
    /// With useTwoColumns the box spans its own column and the next one, which leaves room for a
    /// long title.
    /// </summary>
    public CheckBox AddCheckBox(int row, int column, int width, bool useTwoColumns = false)
    {
      var c = new CheckBox
      {
        Margin = new Thickness(2),
        VerticalAlignment = VerticalAlignment.Center,
        VerticalContentAlignment = VerticalAlignment.Center
      };
      if (width > 0)
      {
        c.Width = width;
        c.HorizontalAlignment = HorizontalAlignment.Left;
      }
      else
      {
        c.HorizontalAlignment = HorizontalAlignment.Stretch;
      }
      Parts_OptionPanel.Children.Add(c);
      Grid.SetRow(c, row);
      Grid.SetColumn(c, column);
      if (useTwoColumns)
      {
        Grid.SetColumnSpan(c, 2);
      }
      return c;
    }

    /// <summary>
    /// TextBlock is not a Control, so EnableItem and SetFocus never reach a text block added here.
    /// </summary>
    public TextBlock AddTextBlock(int row, int column, int width)
    {
      TextBlock textBlock = new()
      {
        Margin = new Thickness(3),
        VerticalAlignment = VerticalAlignment.Center,
      };
      if (width > 0)
      {
        textBlock.Width = width;
        textBlock.HorizontalAlignment = HorizontalAlignment.Left;
      }
      else
      {
        textBlock.HorizontalAlignment = HorizontalAlignment.Stretch;
      }

      Parts_OptionPanel.Children.Add(textBlock);
      Grid.SetRow(textBlock, row);
      Grid.SetColumn(textBlock, column);
      return textBlock;
    }

    /// <summary>
    /// Defaults to 80 wide. Pass zero or less to stretch it, and isTwoSpan to make it cover the
    /// next column too.
    /// </summary>
    public TextBox AddTextBox(int row, int column, int width = 80, bool isTwoSpan = false)
    {
      var textBox = new TextBox
      {
        Margin = new Thickness(3),
        VerticalAlignment = VerticalAlignment.Center,
      };
      if (width > 0)
      {
        textBox.Width = width;
        textBox.HorizontalAlignment = HorizontalAlignment.Left;
      }
      else
      {
        textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
      }

      Parts_OptionPanel.Children.Add(textBox);
      Grid.SetRow(textBox, row);
      Grid.SetColumn(textBox, column);
      if(isTwoSpan)
      {
        Grid.SetColumnSpan(textBox, 2);
      }
      return textBox;
    }

    /// <summary>
    /// Uses the same layout as AddTextBox but has no column span option.
    /// </summary>
    public UI.UIControl.CalculatorTextBox AddCalculatorTextBox(int row, int column, int width)
    {
      var textBox = new UI.UIControl.CalculatorTextBox
      {
        Margin = new Thickness(3),
        VerticalAlignment = VerticalAlignment.Center,
      };
      if (width > 0)
      {
        textBox.Width = width;
        textBox.HorizontalAlignment = HorizontalAlignment.Left;
      }
      else
      {
        textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
      }

      Parts_OptionPanel.Children.Add(textBox);
      Grid.SetRow(textBox, row);
      Grid.SetColumn(textBox, column);
      return textBox;
    }


    public ComboBox AddComboBox(int row, int column, int width = 80)
    {
      var c = new ComboBox
      {
        Margin = new Thickness(2),
        VerticalAlignment = VerticalAlignment.Center,
        VerticalContentAlignment = VerticalAlignment.Center,
      };
      if (width > 0)
      {
        c.Width = width;
        c.HorizontalAlignment = HorizontalAlignment.Left;
      }
      else
      {
        c.HorizontalAlignment = HorizontalAlignment.Stretch;
      }

      Parts_OptionPanel.Children.Add(c);
      Grid.SetRow(c, row);
      Grid.SetColumn(c, column);
      return c;
    }

    /// <summary>
    /// Lays out a control the caller created, using the same width rule; its margin and vertical
    /// alignment are left as the caller set them.
    /// </summary>
    public void AddUserControl(Control control, int row, int column, int width, bool useTwoColumns)
    {
      if (width > 0)
      {
        control.Width = width;
        control.HorizontalAlignment = HorizontalAlignment.Left;
      }
      else
      {
        control.HorizontalAlignment = HorizontalAlignment.Stretch;
      }
      Grid.SetRow(control, row);
      Grid.SetColumn(control, column);
      if (useTwoColumns)
      {
        Grid.SetColumnSpan(control, 2);
      }

      Parts_OptionPanel.Children.Add(control);
    }

    /// <summary>
    /// Toggles every Control child whose Tag equals tag, so several controls sharing a tag change
    /// together; an unknown tag changes nothing.
    /// </summary>
    public void EnableItem(string tag, bool enable)
    {
      foreach (var v in Parts_OptionPanel.Children)
      {
        if (v is Control c)
        {
          if (c.Tag is string s && s == tag)
          {
            c.IsEnabled = enable;
          }
        }
      }
    }

    /// <summary>
    /// Focuses the first focusable Control, in the order the children were added, and stops there.
    /// </summary>
    public void SetFocus()
    {
      foreach (var v in Parts_OptionPanel.Children)
      {
        if (v is Control c)
        {
          if (c.Focusable)
          {
            c.Focus();
            return;
          }
        }
      }
    }

    /// <summary>
    /// Tab and Shift+Tab move focus starting from the element that received the key. Marking the
    /// event handled keeps the key from going on to the usual Tab handling. Tab pressed with any
    /// other modifier passes through untouched.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      if (e.OriginalSource is not FrameworkElement fs) return;

      var mod = Keyboard.Modifiers;
      if (e.Key == Key.Tab)
      {
        if (mod == ModifierKeys.None)
        {
          fs.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
          e.Handled = true;
        }
        else if (mod == ModifierKeys.Shift)
        {
          fs.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
          e.Handled = true;
        }
      }
    }
  }

  /// <summary>
  /// OptionItemの中の各Itemはコントロールがなくてもいいもの
  /// </summary>
  public abstract class OptionItem : INotifyPropertyChanged
  {
    /// <summary>
    /// Defaults to true; OptionItemBoolean clears it in its constructor.
    /// </summary>
    internal bool IsReadOnly { get; set; } = true;

    public OptionItem(string tag)
    {
      Tag = tag;
    }

    /// <summary>
    /// In OptionItemBoolean this names the written body and is copied to the CheckBox's Tag, which
    /// EnableItem matches.
    /// </summary>
    public string Tag { get; }

    internal ViewModel.DrawController DrawController { get; set; }

    /// <summary>
    /// Does nothing unless a subclass overrides it.
    /// </summary>
    internal virtual void OnPeriodicUpdate() { }


    /// <summary>
    /// Write and Read do nothing by default, so an item that stores no parameters needs no
    /// override.
    /// </summary>
    internal virtual void Write(ParSerializeWriter w) { }

    internal virtual void Read(ParSerializeReader r) { }

    internal abstract void OnCreateControl(OptionControl view, string title, int width, string toolTip = "");

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string info)
    {
      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(info));
    }
  }

  public class OptionItemBoolean : OptionItem
  {
    /// <summary>
    /// The constructor sets this backing value directly, so no change notification is raised at
    /// creation.
    /// </summary>
    bool isChecked;

    public OptionItemBoolean(string tag, bool isChecked = false) : base(tag)
    {
      IsReadOnly = false;
      this.isChecked = isChecked;
    }

    /// <summary>
    /// Assigning the current value returns early without notifying. A real change raises
    /// PropertyChanged, which the binding made in SetupCheckBox uses to update the CheckBox.
    /// </summary>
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

    /// <summary>
    /// Called only from the CheckBox Click handler, so setting IsChecked in code or through Read
    /// does not invoke it.
    /// </summary>
    public System.Action<bool> OnChecked { get; set; }

    internal override void OnCreateControl(OptionControl view, string title, int width, string toolTip = "")
    {
      var row = view.AddRow();
      var c = view.AddCheckBox(row, 0, width, true);
      c.Click += (sender, e) =>
      {
        // A three-state box whose check state is null is reported as false.
        OnChecked?.Invoke((sender as CheckBox).IsChecked.GetValueOrDefault());
      };
      c.Tag = Tag;
      if (!string.IsNullOrEmpty(toolTip)) { c.ToolTip = toolTip; }
      SetupCheckBox(c, title);
    }

    internal override void Write(ParSerializeWriter w)
    {
      w.WriteBody(Tag, pw =>
      {
        pw.WriteBoolean("isChecked", isChecked);
      });
    }

    /// <summary>
    /// Goes through the IsChecked setter, so a loaded value also updates a bound CheckBox.
    /// </summary>
    internal override void Read(ParSerializeReader r)
    {
      r.ReadTags(new Dictionary<string, System.Action<ParSerializeReader>>
      {
        { "isChecked", x => IsChecked = x.ReadBoolean() }
      });
    }

    /// <summary>
    /// Binds the CheckBox's IsChecked to this item's IsChecked property, so changes made in code
    /// reach the box after it is created.
    /// </summary>
    void SetupCheckBox(CheckBox checkBox, string title)
    {
      checkBox.IsChecked = IsChecked;
      checkBox.Content = title;
      checkBox.Tag = Tag;
      var b = new System.Windows.Data.Binding(nameof(IsChecked))
      {
        Source = this,
      };
      checkBox.SetBinding(CheckBox.IsCheckedProperty, b);
    }
  }
}
