using System.Windows;

namespace Scripting.UI
{
	/// <summary>
	/// Asks for one line of text for a batch file's argument ("c" and "f" commands).
	/// </summary>
	public partial class ExtTransTextInputDialog : Window
	{
		public ExtTransTextInputDialog(string title, string text)
		{
			InitializeComponent();
			Title = title;
			Part_Title.Text = title;
			Part_Text.Text = text;
			Part_Text.SelectAll();
		}

		public string Text => Part_Text.Text;

		private void OnOk(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
