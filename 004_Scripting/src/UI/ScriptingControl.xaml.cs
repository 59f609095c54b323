using System.Windows.Controls;

namespace Scripting.UI
{
	/// <summary>
	/// Option panel of ScriptingTool: the Load button, the script's title and its items with their
	/// previews; the chosen item becomes the tool's current item.
	/// </summary>
	public partial class ScriptingControl : UserControl
	{
		public ScriptingControl()
		{
			InitializeComponent();
		}
	}
}
