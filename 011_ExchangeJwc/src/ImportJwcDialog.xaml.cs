/*
 * Modal window for the two import options, bound to its own bool properties through DataContext =
 * this; the caller sets them before showing and reads them back after OK.
 */
using System.Windows;
using System.Windows.Controls;

namespace ExchangeJwc
{
    /// <summary>
    /// ImportJwcDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportJwcDialog : Window
    {
        public ImportJwcDialog()
        {
            InitializeComponent();
            DataContext = this;
        }
        public bool LayerNameMatching { get; set; }
        public bool ExpandLayerGroup { get; set; }


        private void Part_Ok_Click( object sender, RoutedEventArgs e )
        {
            // Setting DialogResult closes the window and makes ShowDialog return true; any other
            // way of closing it does not.
            DialogResult = true;
        }
    }
}
