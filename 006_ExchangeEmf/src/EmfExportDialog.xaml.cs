using System.Drawing.Imaging;
using System.Windows;

namespace ExchangeEmf;

/// <summary>
/// Chooses the kind of metafile to save: EMF records only, EMF+ records only, or both (EMF+ dual).
/// </summary>
public partial class EmfExportDialog : Window
{
    public EmfType[] EmfTypes { get; } = new[] { EmfType.EmfOnly, EmfType.EmfPlusOnly, EmfType.EmfPlusDual };

    public EmfType ExportEmfType { get; set; } = EmfType.EmfPlusDual;

    public EmfExportDialog()
    {
        InitializeComponent();
        // Binding to itself lets the XAML edit ExportEmfType directly.
        DataContext = this;
    }

    private void Part_OK_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
