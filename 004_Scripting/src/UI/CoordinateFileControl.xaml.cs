using System.Windows.Controls;

namespace Scripting.UI
{
	/// <summary>
	/// Option panel of CoordinateFileTool: the coordinate or Preco text, and the Load, Apply and menu
	/// buttons that the tool wires to its handlers.
	/// </summary>
	public partial class CoordinateFileControl : UserControl
	{
		public CoordinateFileControl()
		{
			InitializeComponent();
		}
	}
}
