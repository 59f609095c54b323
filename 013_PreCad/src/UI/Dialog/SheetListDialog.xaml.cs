using System.Windows;
using PreCad.ViewModel;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Lists the sheets of the current page with their scale and flags; the list follows the
    /// document, so sheets added or deleted from here show at once.
    /// </summary>
    internal partial class SheetListDialog : Window
    {
        public SheetListDialog(DrawController dc)
        {
            InitializeComponent();
            DataContext = dc;
        }
    }
}
