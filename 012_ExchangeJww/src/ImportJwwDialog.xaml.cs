/*
 * Options window for jww import that uses itself as the binding source for its two XAML-bound
 * flags; the OK button confirms it.
 */
using PreCad;
using System.Windows;

namespace ExchangeJww
{
    public partial class ImportJwwDialog : Window
    {
        public ImportJwwDialog()
        {
            InitializeComponent();
            DataContext = this;
        }

        public bool LayerNameMatching { get; set; }

        public bool ExpandLayerGroup { get; set; }

        private void Part_Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
