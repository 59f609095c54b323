/*
 * The dialog keeps its state only in its controls: the four coordinate properties read and write
 * text boxes through GetValue and SetValue, and the two enum properties map onto pairs of radio
 * buttons. OkButton_Click closes the dialog only after every box parses as a number.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Standard.UI
{
    /// <summary>
    /// MeasureCoordinateTool's options: the reference point values (one or two points) and whether
    /// the axes are right- or left-handed. The caller sets the properties, shows the dialog and reads
    /// them back after OK.
    /// </summary>
    public partial class MeasureCoordinateOptionDialog : Window
    {
        public MeasureCoordinateOptionDialog()
        {
            InitializeComponent();
            ReferenceType = MeasureCoordinateTool.ReferenceType.One;
            CoordinateSystem = MeasureCoordinateTool.CoordinateSystem.Right;
            // Goes through the setters, so each box shows 0 written in the current culture.
            X1 = Y1 = X2 = Y2 = 0;
        }

        public double X1 { get => GetValue(Part_X1); set => SetValue(Part_X1, value); }
        public double Y1 { get => GetValue(Part_Y1); set => SetValue(Part_Y1, value); }
        public double X2 { get => GetValue(Part_X2); set => SetValue(Part_X2, value); }
        public double Y2 { get => GetValue(Part_Y2); set => SetValue(Part_Y2, value); }

        public MeasureCoordinateTool.ReferenceType ReferenceType
        {
            // Two only when Part_Two is checked; unchecked or indeterminate falls back to One.
            get => Part_Two.IsChecked == true ? MeasureCoordinateTool.ReferenceType.Two : MeasureCoordinateTool.ReferenceType.One;
            set
            {
                Part_One.IsChecked = value == MeasureCoordinateTool.ReferenceType.One;
                Part_Two.IsChecked = value == MeasureCoordinateTool.ReferenceType.Two;
            }
        }

        public MeasureCoordinateTool.CoordinateSystem CoordinateSystem
        {
            // Left only when Part_Left is checked, otherwise Right.
            get => Part_Left.IsChecked == true ? MeasureCoordinateTool.CoordinateSystem.Left : MeasureCoordinateTool.CoordinateSystem.Right;
            set
            {
                Part_Right.IsChecked = value == MeasureCoordinateTool.CoordinateSystem.Right;
                Part_Left.IsChecked = value == MeasureCoordinateTool.CoordinateSystem.Left;
            }
        }

        private static double GetValue(TextBox box)
        {
            // Parsed with the current culture, the same one SetValue writes with, so a value that
            // was set reads back as the same number; text that does not parse gives 0.0.
            return double.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var v) ? v : 0.0;
        }

        private static void SetValue(TextBox box, double value)
        {
            box.Text = value.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// A value that is not a number keeps the dialog open with that box selected.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // All four boxes are checked, the second point's too, even when only one reference
            // point is used.
            foreach (var box in new[] { Part_X1, Part_Y1, Part_X2, Part_Y2 })
            {
                if (!double.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out _))
                {
                    box.Focus();
                    box.SelectAll();
                    // Returning without setting DialogResult keeps the dialog open.
                    return;
                }
            }
            DialogResult = true;
        }
    }
}
