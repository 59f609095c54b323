/*
 * Shows the list of standard scales and a text box for the scale. Picking an entry copies its name
 * into the text box, and OK parses the text box, not the list selection. The parsed number goes
 * through PaperScaleManager.GetScale, so a typed ratio and a list entry both end up as a
 * PaperScale. Setting PaperScale refreshes both controls.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PreCad.Document;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Chooses a drawing scale from the standard list, or any ratio typed as "a:b" (for example
    /// 1:30), which gives the scale a/b.
    /// </summary>
    internal partial class PaperScaleSettingDialog : Window
    {
        /// <summary>
        /// Scale 1 until the caller sets PaperScale.
        /// </summary>
        private PaperScale mPaperScale = PaperScaleManager.GetScale(1);

        public PaperScaleSettingDialog()
        {
            InitializeComponent();
            Part_ScaleList.ItemsSource = PaperScaleManager.PaperScales;
            ShowScale();
        }

        public PaperScale PaperScale
        {
            get => mPaperScale;
            set
            {
                mPaperScale = value;
                ShowScale();
            }
        }

        private void ShowScale()
        {
            Part_ScaleText.Text = mPaperScale.Name;
            // Matched on the Scale value; a ratio with no entry in the list leaves nothing
            // selected, while the text box still shows its name.
            Part_ScaleList.SelectedItem = PaperScaleManager.PaperScales.FirstOrDefault(x => x.Scale == mPaperScale.Scale);
        }

        private void Part_ScaleList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Part_ScaleList.SelectedItem is PaperScale scale)
            {
                Part_ScaleText.Text = scale.Name;
            }
        }

        /// <summary>
        /// A double-click counts as OK only when an entry is selected; OK still reads the text box,
        /// which SelectionChanged has already filled with that entry's name.
        /// </summary>
        private void Part_ScaleList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Part_ScaleList.SelectedItem is PaperScale)
            {
                OkButton_Click(sender, e);
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The text box is the only source, so an entry name the user edited into something
            // unparsable keeps the dialog open.
            var scale = ParseScale(Part_ScaleText.Text);
            if (scale == null)
            {
                Part_ScaleText.Focus();
                Part_ScaleText.SelectAll();
                return;
            }
            mPaperScale = PaperScaleManager.GetScale(scale.Value);
            DialogResult = true;
        }

        /// <summary>
        /// "1:50" gives 0.02 and "2:1" gives 2; a bare number is taken as the scale itself. Null
        /// when the text is not a positive ratio.
        /// </summary>
        private static double? ParseScale(string text)
        {
            // "1:2:3" splits into three parts and fails both tests; "1:0" fails on b > 0.
            var parts = text.Split(':');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var a)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var b)
                && a > 0 && b > 0)
            {
                return a / b;
            }
            // One part means the text has no colon at all.
            if (parts.Length == 1 && double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var s) && s > 0)
            {
                return s;
            }
            return null;
        }
    }
}
