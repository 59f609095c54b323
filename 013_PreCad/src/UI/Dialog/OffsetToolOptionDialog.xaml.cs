/*
 * Loads three stored mode integers and the Bezier tolerance from the application settings into
 * radio buttons and a text box, and writes them back on OK. Each integer becomes its enum through
 * IntToEnum, with Simple, Bezier and Simple as the fallback values. OK keeps the dialog open while
 * split mode is chosen and the tolerance text is not a positive number.
 */
using System.Globalization;
using System.Windows;
using PreCad.Tool;
using PreCad.Utility;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// How the offset tool treats ellipses, splines and Bezier curves; the choices are kept in the
    /// settings that OffsetTool reads, and stored only on OK.
    /// </summary>
    internal partial class OffsetToolOptionDialog : Window
    {
        public OffsetToolOptionDialog()
        {
            InitializeComponent();

            var settings = Properties.Settings.Default;
            // Any value other than FixedFlatness or Bezier, including the fallback, checks the
            // Simple ellipse option.
            switch (settings.OffsetToolEllipseMode.IntToEnum(OffsetToolEllipseMode.Simple))
            {
                case OffsetToolEllipseMode.FixedFlatness: Part_EllipseFixedFlatness.IsChecked = true; break;
                case OffsetToolEllipseMode.Bezier: Part_EllipseBezier.IsChecked = true; break;
                default: Part_EllipseSimple.IsChecked = true; break;
            }
            if (settings.OffsetToolSplineMode.IntToEnum(OffsetToolSplineMode.Bezier) == OffsetToolSplineMode.Simple)
            {
                Part_SplineSimple.IsChecked = true;
            }
            else
            {
                Part_SplineBezier.IsChecked = true;
            }
            if (settings.OffsetToolBezierMode.IntToEnum(OffsetToolBezierMode.Simple) == OffsetToolBezierMode.Split)
            {
                Part_BezierSplit.IsChecked = true;
            }
            else
            {
                Part_BezierSimple.IsChecked = true;
            }
            // Written with the invariant culture, and OK parses with the same culture, so "0.5"
            // reads back the same in any locale.
            Part_BezierTolerance.Text = settings.OffsetToolBezierTolerance.ToString(CultureInfo.InvariantCulture);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Stays 0 when split mode is not chosen; in that case the stored tolerance is not
            // touched.
            double tolerance = 0;
            // The tolerance is parsed only in split mode. There, text such as "0", "-1" or "abc"
            // refocuses the box and OK does nothing more.
            if (Part_BezierSplit.IsChecked == true
                && (!double.TryParse(Part_BezierTolerance.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out tolerance) || tolerance <= 0))
            {
                Part_BezierTolerance.Focus();
                Part_BezierTolerance.SelectAll();
                return;
            }

            var settings = Properties.Settings.Default;
            // FixedFlatness is tested first, so it wins if it is checked; when neither it nor
            // Bezier is checked, the result is Simple.
            settings.OffsetToolEllipseMode = (int)(Part_EllipseFixedFlatness.IsChecked == true ? OffsetToolEllipseMode.FixedFlatness
                : Part_EllipseBezier.IsChecked == true ? OffsetToolEllipseMode.Bezier
                : OffsetToolEllipseMode.Simple);
            settings.OffsetToolSplineMode = (int)(Part_SplineSimple.IsChecked == true ? OffsetToolSplineMode.Simple : OffsetToolSplineMode.Bezier);
            settings.OffsetToolBezierMode = (int)(Part_BezierSplit.IsChecked == true ? OffsetToolBezierMode.Split : OffsetToolBezierMode.Simple);
            // Saved only in split mode, so the earlier value stays stored while another mode is in
            // use.
            if (Part_BezierSplit.IsChecked == true)
            {
                settings.OffsetToolBezierTolerance = tolerance;
            }
            DialogResult = true;
        }
    }
}
