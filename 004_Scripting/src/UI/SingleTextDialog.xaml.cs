using System.Windows;

namespace Scripting.UI
{
	/// <summary>
	/// Edits one text: the text a Jw_opt4 item is about to write.
	/// </summary>
	public partial class SingleTextDialog : Window
	{
		public SingleTextDialog()
		{
			InitializeComponent();
		}

		public string Text
		{
			get => Part_Text.Text;
			set
			{
				Part_Text.Text = value;
				Part_Text.SelectAll();
			}
		}

		private void OnOk(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
