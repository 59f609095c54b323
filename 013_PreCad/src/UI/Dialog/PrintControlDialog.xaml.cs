/*
 * Fills the printer list, copies and page count from the PrintController's PrintDocument. After
 * that it edits the same document as the user changes printer, paper source or page setup.
 * mInitializing stays true until the constructor ends, so selection events raised while the
 * controls are filled do not write back. Printer and page setup changes re-read the paper sources
 * and call the redraw action. A paper source change only updates DefaultPageSettings. Preview and
 * Print both build the page list from the chosen mode and page text. Print also sets the copies
 * and saves the printer settings before closing with true.
 */
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PreCad.Print;
using PreCad.Utility;
using PrintController = PreCad.Print.PrintController;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Printer, paper source, copies and the pages to print. Changes of printer or page setup go
    /// straight to the PrintController's PrintDocument and the redraw callback is called, since the
    /// print area shown in the editor follows the paper. With Print the page list is set up and the
    /// printer's settings are saved; the caller then prints.
    /// </summary>
    internal partial class PrintControlDialog : Window
    {
        private readonly PrintController mPrintController;
        private readonly Action mRedraw;
        /// <summary>
        /// Setting SelectedItem in the constructor raises the SelectionChanged handlers; this flag
        /// makes them return until setup is done.
        /// </summary>
        private bool mInitializing = true;

        public PrintControlDialog(PrintController printController, Action redraw)
        {
            InitializeComponent();
            mPrintController = printController;
            mRedraw = redraw;

            var settings = printController.PrintDocument.PrinterSettings;
            Part_Printer.ItemsSource = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            Part_Printer.SelectedItem = settings.PrinterName;
            // A stored copies count below 1 is shown as 1.
            Part_Copies.Text = Math.Max((short)1, settings.Copies).ToString();
            Part_TotalPages.Text = $"{Properties.Resources.TotalNumberOfPages}: {printController.TotalNumberOfPages}";
            ShowPaperSources();
            mInitializing = false;
        }

        private void ShowPaperSources()
        {
            var doc = mPrintController.PrintDocument;
            try
            {
                // Read again on every call, because the list depends on the printer chosen at that
                // moment.
                var sources = doc.PrinterSettings.PaperSources.Cast<PaperSource>().ToList();
                Part_PaperSource.ItemsSource = sources;
                var current = doc.DefaultPageSettings.PaperSource;
                // Compared by RawKind rather than by reference; with no match the box shows no
                // selection.
                Part_PaperSource.SelectedItem = sources.FirstOrDefault(x => x.RawKind == current.RawKind);
            }
            catch (Exception ex)
            {
                // An invalid or offline printer has no readable paper sources.
                DebugLog.Log(this, "PaperSources: " + ex.Message);
                // Cleared so that sources from the previously shown printer are not offered.
                Part_PaperSource.ItemsSource = null;
            }
        }

        private void Part_Printer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also returns when nothing is selected.
            if (mInitializing || Part_Printer.SelectedItem is not string name)
            {
                return;
            }
            // The printer is set before its saved settings are restored. The paper sources shown
            // afterwards therefore come from the restored settings.
            mPrintController.SetPrinter(name);
            try
            {
                mPrintController.RestorePrinterSetting();
            }
            catch (Exception ex)
            {
                // A printer used for the first time has no saved settings yet.
                DebugLog.Log(this, "RestorePrinterSetting: " + ex.Message);
            }
            ShowPaperSources();
            mRedraw();
        }

        private void Part_PaperSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mInitializing || Part_PaperSource.SelectedItem is not PaperSource source)
            {
                return;
            }
            // Only the page settings change here; neither InitPrintSize nor the redraw is called.
            mPrintController.PrintDocument.DefaultPageSettings.PaperSource = source;
        }

        private void SetupButton_Click(object sender, RoutedEventArgs e)
        {
            using var dlg = new System.Windows.Forms.PageSetupDialog { Document = mPrintController.PrintDocument };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Runs only after OK in the page setup dialog; the print size is recomputed before
                // the redraw.
                mPrintController.InitPrintSize();
                ShowPaperSources();
                mRedraw();
            }
        }

        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // Preview builds the page list but neither sets the copies nor saves the printer
            // settings.
            mPrintController.SetupPrintPageIndexList(GetPageMode(), Part_PageScript.Text);
            using var dlg = new System.Windows.Forms.PrintPreviewDialog { Document = mPrintController.PrintDocument };
            dlg.ShowDialog();
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            // Text such as "0" or "abc" leaves the document's copies as they were.
            if (short.TryParse(Part_Copies.Text, out var copies) && copies > 0)
            {
                mPrintController.PrintDocument.PrinterSettings.Copies = copies;
            }
            mPrintController.SetupPrintPageIndexList(GetPageMode(), Part_PageScript.Text);
            // A failed save is only logged; the dialog still closes with true.
            try
            {
                mPrintController.SavePrinterSetting();
            }
            catch (Exception ex)
            {
                DebugLog.Log(this, "SavePrinterSetting: " + ex.Message);
            }
            DialogResult = true;
        }

        /// <summary>
        /// When neither all pages nor selected pages is checked, the result is the current page.
        /// </summary>
        private PrintPageMode GetPageMode()
        {
            if (Part_AllPages.IsChecked == true)
            {
                return PrintPageMode.AllPages;
            }
            if (Part_SelectedPages.IsChecked == true)
            {
                return PrintPageMode.SelectedPages;
            }
            return PrintPageMode.CurrentPage;
        }
    }
}
