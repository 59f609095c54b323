using System.Windows;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Lists the loaded plug-in DLLs with version and summary; the caller sets the PluginManager
    /// as DataContext. The selected plug-in's description is shown below the list and its path as
    /// the row's tooltip.
    /// </summary>
    internal partial class PluginInfoDialog : Window
    {
        public PluginInfoDialog()
        {
            InitializeComponent();
        }
    }
}
