using System.Windows;
using System.Windows.Controls;

namespace Scripting.UI
{
	/// <summary>
	/// The menu of a batch file's "hm" command: one button per title. Index is the 1-based number of
	/// the chosen button, 0 when the dialog was closed without a choice.
	/// </summary>
	public partial class ExtTransMenuDialog : Window
	{
		public int Index { get; private set; }

		public ExtTransMenuDialog(string[] menuTitles)
		{
			InitializeComponent();
			for (int i = 0; i < menuTitles.Length; i++)
			{
				var index = i + 1;
				var button = new Button
				{
					Content = $"{index}: {menuTitles[i]}",
					Margin = new Thickness(2),
					Padding = new Thickness(12, 2, 12, 2),
					HorizontalContentAlignment = HorizontalAlignment.Left,
				};
				button.Click += (sender, e) =>
				{
					Index = index;
					DialogResult = true;
				};
				Part_Buttons.Children.Add(button);
			}
		}
	}
}
