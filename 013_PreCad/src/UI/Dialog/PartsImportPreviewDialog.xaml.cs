using System.Collections.ObjectModel;
using System.Windows;
using PreCad.Parts;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Shows the parts read from the chosen files before they are added to the parts group; the
    /// caller fills Items and adds them when the dialog returns true.
    /// </summary>
    internal partial class PartsImportPreviewDialog : Window
    {
        public ObservableCollection<CadParts> Items { get; } = new();

        public PartsImportPreviewDialog()
        {
            InitializeComponent();
            Part_Items.ItemsSource = Items;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
