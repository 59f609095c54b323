using System.Windows;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Grid and snap settings; the caller sets the DrawController as DataContext, and every value
    /// is applied to its SnapViewModel as soon as it is edited.
    /// </summary>
    internal partial class SnapSettingDialog : Window
    {
        public SnapSettingDialog()
        {
            InitializeComponent();
        }
    }
}
