using System.Windows.Controls;

namespace Scripting.UI
{
	/// <summary>
	/// Option panel of JwExtTransTool: the batch file and its text, the running message, and the Load,
	/// Apply and Finish buttons that the tool wires to its handlers.
	/// </summary>
	public partial class ExtTransControl : UserControl
	{
		public ExtTransControl()
		{
			InitializeComponent();
		}
	}
}
