using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PreCad.CopyPaste;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Lets the user choose one of the clipboard formats that can be pasted; SelectedIndex is the
    /// position of the choice in the list given to the constructor.
    /// </summary>
    internal partial class PasteSpecialDialog : Window
    {
        public PasteSpecialDialog(IReadOnlyList<CopyPasteManager.PasteSpecialItem> items)
        {
            InitializeComponent();
            Part_List.ItemsSource = items;
            if (items.Count > 0)
            {
                Part_List.SelectedIndex = 0;
            }
        }

        public int SelectedIndex => Part_List.SelectedIndex;

        private void Part_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Part_Ok.IsEnabled = Part_List.SelectedIndex >= 0;
        }

        private void Part_List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Part_List.SelectedIndex >= 0)
            {
                DialogResult = true;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
