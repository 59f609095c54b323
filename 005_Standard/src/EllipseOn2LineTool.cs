/*
 * Fits an ellipse to two selected lines. Once two lines are picked, MakeEllipse finds their cross
 * point and derives a point on each line from it and the pick positions. It then asks
 * CircleHelper.GetTangentialEllipse for the oval, which becomes a new CircleShape command.
 */
using System;
using System.Drawing;

using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;

namespace Standard
{
	public class EllipseOn2LineTool : IToolPlugin
	{
		PreCad.Plugin.IToolPluginHost mTool;

		public string                DisplayName             => Standard.Properties.Resources.ToolName_EllipseOn2Line;
		public ToolCategory          ToolCategory            => ToolCategory.CIRCLE;
		public string                Name                    => GetType().Name;
		public string                ToolTip                 => Standard.Properties.Resources.ToolTip_EllipseOn2Line;
		public Bitmap                Icon                    => Standard.Properties.Resources.ic_tool_ellipseon2line;

		public void Initialize(PreCad.Plugin.IToolPluginHost tool)
		{
			mTool = tool;
		}
		public void OnActivating()
		{
		}

		public void OnActivated()
		{
			mTool.IsSelectMode = true;
			mTool.SetStatusMessage("", Standard.Properties.Resources.ToolStatusMessage_EllipseOn2Line_Sel);
		}

        public bool IsShapeSelectable(CadShape shape)
        {
            return shape is LineShape;
        }

		public bool OnShapeSelected(CadPoint p)
		{
			// Returns false until a second line is selected.
			if(mTool.SelectedShapes.Count < 2) {
				return false;
			}
			var line1 = (LineShape)mTool.SelectedShapes[0].Shape;
			var line2 = (LineShape)mTool.SelectedShapes[1].Shape;

			try {
				MakeEllipse(line1, mTool.SelectedShapes[0].P, line2, mTool.SelectedShapes[1].P);
				mTool.UpdateShape();
				mTool.SelectedShapes.Clear();
				return true;
			}
			catch(Exception) {
				mTool.SetErrorMessage(Properties.Resources.ToolError_CouldNotCalculate);
				mTool.ModifyCommands.Clear();
				mTool.SelectedShapes.Clear();
				return true;
			}
		}

		private void MakeEllipse(LineShape line1, CadPoint hp1, LineShape line2, CadPoint hp2)
		{
			var cp = CrossPointHelper.GetCrossPoint(line1.P0, line1.P1, line2.P0, line2.P1);
			// A Flag of 0 is treated as failure, since everything below is built from the cross
			// point.
			if (cp.Flag == 0) {
				throw new ArithmeticException("Could not calculate");
			}

			var p = new CadPoint[2];
			// Each line's point is derived from the shared cross point, that line's parameters and
			// its own pick position.
			p[0] = LineHelper.GetExtendPoint(cp.P, line1.GetLineParameter(), hp1);
			p[1] = LineHelper.GetExtendPoint(cp.P, line2.GetLineParameter(), hp2);
			var oval = CircleHelper.GetTangentialEllipse(cp.P, p[0], p[1]);
			if(oval == null) {
				throw new ArithmeticException("Could not calculate");
			}

			var s = new CircleShape();
			s.SetOvalParameter(oval);
			mTool.ApplyAttributes(s, new int[] { 100, 2000 });
			mTool.ModifyCommands.Add(new NewShapeCommand(s));
		}
	}
}
