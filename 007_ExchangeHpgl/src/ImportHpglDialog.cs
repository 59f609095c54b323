/*
 * WPF dialog for choosing the HPGL origin; it is its own DataContext so bindings reach Origin, and
 * OK sets DialogResult to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace ExchangeHpgl
{
	/// <summary>
	/// HPGL import の条件入力用ダイアログ
	/// </summary>
	public partial class ImportHpglDialog : Window
	{
		public enum HpglOrigin
		{
			BottomLeft =0,
			Center = 1,
		}

		public  HpglOrigin Origin { get; set; }
		public ImportHpglDialog()
		{
			InitializeComponent();
			this.DataContext = this;
		}

		private void Part_OK_Click(object sender, RoutedEventArgs e) => this.DialogResult = true;
	}
}
