/*
 * Draws a line shape from two points, with length and angle options that can constrain the second
 * point.
 */
using CadMath2D;
using PreCad.Shape;
using PreCad.UI;
using PreCad.UI.ToolControl;
using System.Windows.Controls;

namespace PreCad.Tool
{
	internal class LineTool : DrawTool
	{
		public override string StatusMessageSet => Properties.Resources.ToolStatusMessageSet_Line;

		private readonly LineShapeOptions mOptions = new(LineShapeOptions.Options.Length | LineShapeOptions.Options.Angle);

		protected override void OnActivating()
		{
			base.OnActivating();
			DrawController.AddShapeOptions(mOptions);
		}

		public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			// Passes true only on a Down press; when no shape comes back, the point is left
			// unhandled.
			var line = GetNewShape<LineShape>(buttonAction == ButtonAction.Down);
			if (line == null)
				return false;

			line.Invalidate();
			ApplyAttributes(line, 100, 400, 500);
			// On the first step both endpoints start at p, so the line begins with zero length.
			if (ProcessCount == 0)
			{
				line.P0.Set(p);
				line.P1.Set(p);
			}
			if (ProcessCount == 1)
			{
				// The length option is converted from document units to paper units before it
				// limits the endpoint, and each limit applies only when its box is checked.
				p = GetRestrictedPointByLineLengthAngle(line.P0, p, DrawController.DocToPaper(mOptions.Length), mOptions.Length.IsChecked, mOptions.Angle.Value, mOptions.Angle.IsChecked);
				line.P1.Set(p);
				return true;
			}
			return false;
		}
	}

}
