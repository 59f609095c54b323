/*
 * Dialog that edits the PNG export options; it binds to itself through DataContext, and the caller
 * reads the properties back after confirmation.
 */
using System.Windows;

namespace ExchangePng
{
    public partial class ExportPngDialog : Window
    {
        public bool BGTransparent { get; set; }
        public bool Smoothing { get; set; }
        public bool PrintAreaOnly { get; set; }

        public int[] DPIs { get; } = new int[] { 72, 96, 100, 150, 200, 250, 300 };
        public int DPI { get; set; } = 100;
 
        public ExportPngDialog()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Setting DialogResult to true closes the window and marks it accepted.
        /// </summary>
        private void Part_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
