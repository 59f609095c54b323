/*
 * Lets the user choose a paper size, either from a stock list or by typing width and height, and
 * keeps the two size boxes in step with the portrait check box. SetPaperSize fills the controls
 * from a size. Choosing a list entry or toggling portrait rewrites the boxes. OK parses the boxes
 * and stores the result that GetPaperSize returns. The stored size changes only in SetPaperSize
 * and on a valid OK, so cancelling leaves it as it was.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CadMath2D;
using PreCad.Document;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Chooses the paper: a stock size from the list (landscape, or portrait when checked) or any
    /// width and height in millimetres.
    /// </summary>
    internal partial class PaperSizeSettingDialog : Window
    {
        private PaperSize mPaperSize = PaperSizeManager.PapaerSize_A4;

        public PaperSizeSettingDialog()
        {
            InitializeComponent();
            Part_PaperList.ItemsSource = PaperSizeManager.Papers;
            SetPaperSize(mPaperSize);
        }

        public void SetPaperSize(PaperSize paperSize)
        {
            mPaperSize = paperSize;
            // Orientation comes from the sides: 210 x 297 is checked, while 297 x 210 and any
            // square are unchecked.
            Part_Portrait.IsChecked = paperSize.Width < paperSize.Height;
            // A stock size given either way round selects its list entry.
            var stock = PaperSizeManager.QueryStockPaperSize(paperSize.GetSize());
            // A size with no stock match clears the selection, so later portrait clicks treat it
            // as a custom size.
            Part_PaperList.SelectedItem = stock?.Item1;
            // Runs after the selection is set, so these exact values replace whatever the
            // selection handler wrote.
            ShowSize(paperSize.Width, paperSize.Height);
        }

        public PaperSize GetPaperSize()
        {
            return mPaperSize;
        }

        private void ShowSize(double width, double height)
        {
            Part_Width.Text = width.ToString(CultureInfo.InvariantCulture);
            Part_Height.Text = height.ToString(CultureInfo.InvariantCulture);
        }

        private void Part_PaperList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowStockSize();
        }

        private void Part_Portrait_Click(object sender, RoutedEventArgs e)
        {
            // A custom 100 x 200 becomes 200 x 100 when portrait is unchecked, and is left alone
            // when it already matches.
            if (Part_PaperList.SelectedItem is PaperSize)
            {
                ShowStockSize();
            }
            else if (TryGetSize(out var w, out var h) && (w < h) != (Part_Portrait.IsChecked == true))
            {
                // A custom size is turned round.
                ShowSize(h, w);
            }
        }

        /// <summary>
        /// Stock sizes are stored landscape; portrait swaps the sides.
        /// </summary>
        private void ShowStockSize()
        {
            if (Part_PaperList.SelectedItem is PaperSize stock)
            {
                if (Part_Portrait.IsChecked == true)
                {
                    ShowSize(stock.Height, stock.Width);
                }
                else
                {
                    ShowSize(stock.Width, stock.Height);
                }
            }
        }

        private bool TryGetSize(out double width, out double height)
        {
            // Assigned first because the second TryParse is skipped when the width fails.
            height = 0;
            return double.TryParse(Part_Width.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out width)
                && double.TryParse(Part_Height.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out height)
                && width > 0 && height > 0;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!TryGetSize(out var width, out var height))
            {
                // Focus goes to the width box even when the height was the bad value.
                Part_Width.Focus();
                return;
            }
            // Sizes that match a stock paper get its name.
            mPaperSize = PaperSizeManager.GetPaperSize(new CadSize(width, height));
            DialogResult = true;
        }
    }
}
