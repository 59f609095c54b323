using System.Windows;

namespace PreCad.UI.Dialog
{
    /// <summary>
    /// Shows an error message; the detail (for example an exception's stack trace) is folded away
    /// and can be selected and copied.
    /// </summary>
    internal partial class ErrorDialog : Window
    {
        public ErrorDialog(string message, string detail)
        {
            InitializeComponent();
            Part_Message.Text = message;
            Part_Detail.Text = detail;
        }
    }
}
