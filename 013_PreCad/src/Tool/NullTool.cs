/*
 * A draw tool that overrides activation and deactivation with empty bodies, so neither one does
 * anything.
 */
using PreCad.ViewModel;

namespace PreCad.Tool
{
	internal class NullTool : DrawTool
	{
		public override void Activate(DrawController dc)
		{

		}
		public override void Deactivate(DrawController dc)
		{
		}
	}
}
