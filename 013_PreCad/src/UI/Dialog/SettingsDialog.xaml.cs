using System.Windows;
using System.Windows.Controls;
using PreCad.UI.UIControl.Settings;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Hosts the settings pages (view, file, shape, unit) in tabs. OK lets every page store its
    /// values in Settings.Default; Cancel leaves them as they were.
    /// </summary>
    internal partial class SettingsDialog : Window
    {
        public SettingsDialog()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in Part_Tab.Items)
            {
                if (item is TabItem tab && tab.Content is ISettingsControl page)
                {
                    page.OnOk();
                }
            }
            DialogResult = true;
        }
    }
}
