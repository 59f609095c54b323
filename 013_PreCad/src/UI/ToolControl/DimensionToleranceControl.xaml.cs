using PreCad.Shape;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace PreCad.UI.ToolControl
{
    /// <summary>
    /// Edits the tolerance that dimension tools put next to the measured value: the tolerance
    /// type, one or two values, the number of fraction digits and a suffix.
    /// </summary>
    public partial class DimensionToleranceControl : UserControl
    {
        private class TypeItem
        {
            public DimensionToleranceType Type { get; init; }
            public string Name { get; init; } = "";
            public override string ToString() => Name;
        }

        private readonly DimensionTolerance mTolerance = new DimensionTolerance();

        /// <summary>
        /// The tolerance being edited, or null while the type is None. Callers copy it before
        /// storing it in a shape, since later edits change this instance.
        /// </summary>
        public DimensionTolerance? Tolerance => mTolerance.ToleranceType == DimensionToleranceType.None ? null : mTolerance;

        public DimensionToleranceControl()
        {
            InitializeComponent();

            // The type names are the Description texts of the enum.
            Part_Type.ItemsSource = Enum.GetValues<DimensionToleranceType>()
                .Select(x => new TypeItem
                {
                    Type = x,
                    Name = typeof(DimensionToleranceType).GetField(x.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? x.ToString(),
                })
                .ToList();
            Part_FractionDigits.ItemsSource = Enumerable.Range(0, 9).ToList();

            Part_Value0.Value = mTolerance.Value0;
            Part_Value1.Value = mTolerance.Value1;
            Part_Suffix.Text = mTolerance.Suffix;
            Part_FractionDigits.SelectedItem = mTolerance.FractionDigits;
            Part_Type.SelectedIndex = Part_Type.Items.Cast<TypeItem>().ToList().FindIndex(x => x.Type == mTolerance.ToleranceType);

            Part_Value0.OnChangeValue = (value, err) =>
            {
                if (err == null) { mTolerance.Value0 = value; }
            };
            Part_Value1.OnChangeValue = (value, err) =>
            {
                if (err == null) { mTolerance.Value1 = value; }
            };
            UpdateEnabled();
        }

        private void Part_Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Part_Type.SelectedItem is TypeItem item)
            {
                mTolerance.ToleranceType = item.Type;
            }
            UpdateEnabled();
        }

        private void Part_FractionDigits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Part_FractionDigits.SelectedItem is int digits)
            {
                mTolerance.FractionDigits = digits;
            }
        }

        private void Part_Suffix_TextChanged(object sender, TextChangedEventArgs e)
        {
            mTolerance.Suffix = Part_Suffix.Text;
        }

        /// <summary>
        /// Nothing but the type can be edited while there is no tolerance, and the second value
        /// only for the two-line form.
        /// </summary>
        private void UpdateEnabled()
        {
            // SelectionChanged can fire while InitializeComponent is still building the controls.
            if (Part_Value0 == null || Part_Value1 == null || Part_FractionDigits == null || Part_Suffix == null)
            {
                return;
            }
            var enable = mTolerance.ToleranceType != DimensionToleranceType.None;
            Part_Value0.IsEnabled = enable;
            Part_Value1.IsEnabled = mTolerance.ToleranceType == DimensionToleranceType.TwoLines;
            Part_FractionDigits.IsEnabled = enable;
            Part_Suffix.IsEnabled = enable;
        }
    }
}
