using System.Windows;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Edits the text of a text shape; the text box takes Enter as a new line, so OK is a button
    /// only.
    /// </summary>
    internal partial class ShapePropertyDialog : Window
    {
        public ShapePropertyDialog(string text)
        {
            InitializeComponent();
            Part_Text.Text = text;
            Loaded += (s, e) =>
            {
                Part_Text.Focus();
                Part_Text.SelectAll();
            };
        }

        public string Text => Part_Text.Text;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
