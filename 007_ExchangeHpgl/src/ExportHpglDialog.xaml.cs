/*
 * Holds the export options (origin placement, circles to lines, arcs to lines) as properties that
 * the XAML binds through DataContext. OK sets DialogResult to true, which closes the modal window.
 */
using PreCad.Document;
using System.Windows;
using System.Windows.Controls;

namespace ExchangeHpgl;

/// <summary>
/// ExportHpglDialog.xaml の相互作用ロジック
/// </summary>
public partial class ExportHpglDialog : Window
{
    public HpglOrigin Origin { get; set; }
    public bool CircleToLines { get; set; }
    public bool ArcToLines { get; set; }

    public ExportHpglDialog()
    {
        InitializeComponent();

        DataContext = this;
    }

    public enum HpglOrigin
    {
        BottomLeft,
        Center,
    }
    private void Part_OK_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
