using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using PreCad.Shape.Style;
using PreCad.UI.UIControl;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Edits any shape style: one row per public settable value of the style (check box for a
    /// flag, list for an enum, colour button for a colour, text box for numbers and text), and a
    /// group for each style or format it holds (the text style of a dimension style, the arrow of
    /// a leader style). The rows are filled from the style by SetShapeStyle and written back into
    /// the style given to GetShapeStyle, which the dialog does after OK.
    /// </summary>
    internal partial class ShapeStyleSettingDialog : Window, IShapeStyleSettingDialog
    {
        /// <summary>
        /// One edited value: how to read it from the style object it belongs to and how to write
        /// the edited value back.
        /// </summary>
        private class Row
        {
            public required Func<object, object> GetOwner { get; init; }
            public required MemberInfo Member { get; init; }
            public required Func<object?> GetEditedValue { get; init; }
        }

        private const int MaxDepth = 3;

        private readonly List<Row> mRows = new();
        private ShapeStyle? mStyle;

        public ShapeStyleSettingDialog()
        {
            InitializeComponent();
        }

        public void SetShapeStyle(ShapeStyle style)
        {
            mStyle = style;
            mRows.Clear();
            Part_Items.Children.Clear();
            var name = style.GetType().Name;
            Title = Properties.Resources.ResourceManager.GetString("Title_" + name)
                ?? Properties.Resources.ResourceManager.GetString(name)
                ?? name;
            AddRows(Part_Items, style, x => x, 0);
        }

        public void GetShapeStyle(ShapeStyle style)
        {
            foreach (var row in mRows)
            {
                var owner = row.GetOwner(style);
                var value = row.GetEditedValue();
                if (value == null)
                {
                    continue;
                }
                switch (row.Member)
                {
                    case PropertyInfo pi:
                        pi.SetValue(owner, value);
                        break;
                    case FieldInfo fi:
                        fi.SetValue(owner, value);
                        break;
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // A number that does not parse keeps the dialog open on that box.
            foreach (var child in FindTextBoxes(Part_Items))
            {
                if (child.Tag is Type t && ParseNumber(child.Text, t) == null)
                {
                    child.Focus();
                    child.SelectAll();
                    return;
                }
            }
            if (mStyle != null)
            {
                GetShapeStyle(mStyle);
            }
            DialogResult = true;
        }

        /// <summary>
        /// Public values with a public setter become rows, in declaration order; raw bit fields
        /// named Flag are left out because their bits are offered as separate check boxes.
        /// Style and format objects the style holds become groups.
        /// </summary>
        private void AddRows(Panel panel, object owner, Func<object, object> getOwner, int depth)
        {
            var type = owner.GetType();
            var members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m is PropertyInfo || m is FieldInfo)
                .OrderBy(m => m.MetadataToken);
            foreach (var member in members)
            {
                var (valueType, canWrite, canRead) = member switch
                {
                    PropertyInfo pi => (pi.PropertyType, pi.SetMethod?.IsPublic == true, pi.GetMethod?.IsPublic == true && pi.GetIndexParameters().Length == 0),
                    FieldInfo fi => (fi.FieldType, !fi.IsInitOnly && !fi.IsLiteral, true),
                    _ => (typeof(void), false, false),
                };
                if (!canRead || member.Name == "Flag")
                {
                    continue;
                }
                object? value;
                try
                {
                    value = GetValue(member, owner);
                }
                catch (TargetInvocationException)
                {
                    // A value the style cannot give in its present state is not offered.
                    continue;
                }

                if (IsNestedStyle(valueType))
                {
                    if (value == null || depth >= MaxDepth)
                    {
                        continue;
                    }
                    var box = new GroupBox { Header = Label(member.Name), Margin = new Thickness(0, 4, 0, 0) };
                    var inner = new StackPanel();
                    box.Content = inner;
                    panel.Children.Add(box);
                    var m = member;
                    AddRows(inner, value, x => GetValue(m, getOwner(x))!, depth + 1);
                    continue;
                }
                if (!canWrite)
                {
                    continue;
                }

                var row = CreateEditor(member, valueType, value);
                if (row.editor == null)
                {
                    continue;
                }
                mRows.Add(new Row { GetOwner = getOwner, Member = member, GetEditedValue = row.getValue });
                if (row.editor is CheckBox)
                {
                    panel.Children.Add(row.editor);
                }
                else
                {
                    var line = new DockPanel { Margin = new Thickness(0, 2, 0, 0) };
                    var label = new TextBlock { Text = Label(member.Name), Width = 140, VerticalAlignment = VerticalAlignment.Center };
                    DockPanel.SetDock(label, Dock.Left);
                    line.Children.Add(label);
                    line.Children.Add(row.editor);
                    panel.Children.Add(line);
                }
            }
        }

        private static (FrameworkElement? editor, Func<object?> getValue) CreateEditor(MemberInfo member, Type type, object? value)
        {
            if (type == typeof(bool))
            {
                var cb = new CheckBox { Content = Label(member.Name), IsChecked = value is true, Margin = new Thickness(0, 2, 0, 0) };
                return (cb, () => cb.IsChecked == true);
            }
            if (type.IsEnum)
            {
                var combo = new ComboBox { ItemsSource = Enum.GetValues(type), SelectedItem = value };
                return (combo, () => combo.SelectedItem);
            }
            if (type == typeof(int) && member.Name.EndsWith("Color", StringComparison.Ordinal))
            {
                var button = new CadColorButton { CadColor = CadColor.FromColor(value is int c ? c : 0), HorizontalAlignment = HorizontalAlignment.Left };
                return (button, () => button.CadColor?.Color);
            }
            if (type == typeof(int) || type == typeof(float) || type == typeof(double))
            {
                var tb = new TextBox { Text = Convert.ToString(value, CultureInfo.InvariantCulture), Tag = type };
                return (tb, () => ParseNumber(tb.Text, type));
            }
            if (type == typeof(string))
            {
                var tb = new TextBox { Text = value as string ?? "" };
                return (tb, () => tb.Text);
            }
            return (null, () => null);
        }

        private static bool IsNestedStyle(Type type)
        {
            return typeof(ShapeStyle).IsAssignableFrom(type) || type == typeof(DimensionFormat);
        }

        private static object? GetValue(MemberInfo member, object owner)
        {
            return member switch
            {
                PropertyInfo pi => pi.GetValue(owner),
                FieldInfo fi => fi.GetValue(owner),
                _ => null,
            };
        }

        private static object? ParseNumber(string text, Type type)
        {
            if (type == typeof(int))
            {
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;
            }
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) || !double.IsFinite(d))
            {
                return null;
            }
            return type == typeof(float) ? (float)d : d;
        }

        /// <summary>
        /// The label is the resource text of the member name when there is one (FontWidthScale,
        /// TextOffset ...), otherwise the name itself.
        /// </summary>
        private static string Label(string name)
        {
            return Properties.Resources.ResourceManager.GetString(name) ?? name;
        }

        private static IEnumerable<TextBox> FindTextBoxes(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is TextBox tb)
                {
                    yield return tb;
                }
                foreach (var inner in FindTextBoxes(child))
                {
                    yield return inner;
                }
            }
        }
    }
}
