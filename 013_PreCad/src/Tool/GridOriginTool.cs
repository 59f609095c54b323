/*
 * A one-shot tool that moves the snap grid origin to the point where the button is released and
 * then ends; cancelling ends it without changing the origin.
 */
using CadMath2D;
using PreCad.UI;

namespace PreCad.Tool
{
	internal class GridOriginTool : DrawTool
	{
		public override string StatusMessageSet => Properties.Resources.ToolStatusMessageSet_GridOrigin;
		public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			if (buttonAction == ButtonAction.Up)
			{
				DrawController.SnapViewModel.GridOrigin.Set(p);
				DrawController.FinishOneShotTool();
				return true;
			}
			return false;
		}
		protected override bool IsCommandCancelable()
		{
			return true;
		}
		protected override bool OnCommandCancel()
		{
			DrawController.FinishOneShotTool();
			return true;
		}
	}

}
