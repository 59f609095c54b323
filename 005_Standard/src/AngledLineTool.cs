/*
 * Draws a line from a clicked start point at a fixed angle, given by the Angle option, to a
 * selected reference line. After one line is selected, guide lines through the cursor at plus and
 * minus that angle are shown until the start is fixed. The end point is then projected onto
 * whichever of the two directions lies nearer the cursor. A right-button release on the second
 * point ends the line and returns to selection.
 */
using PreCad;
using PreCad.Plugin;
using PreCad.Shape.Style;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using CadMath2D;
using static CadMath2D.CrossPointHelper;
using Standard.Properties;

namespace Standard {
	public class AngledLineTool : IToolPlugin {
		public string Name => GetType().Name;
		public string DisplayName => Resources.ToolName_AngledLine;
		public ToolCategory ToolCategory => ToolCategory.LINE;
		public System.Drawing.Bitmap Icon => Resources.ic_tool_angledline_16;
		public string ToolTip => Resources.ToolTip_AngledLine;

		private readonly OptionItemDouble mAngle = new("Angle", 45.0, false);

		private IToolPluginHost mTool;

		/// <summary>
		/// Start and end points; an entry not yet fixed by a click follows the cursor.
		/// </summary>
		private readonly CadPoint[] mP = new CadPoint[2];

		public bool IsShapeSelectable(CadShape shape) {
			return shape is LineShape;
		}

		public void Initialize(IToolPluginHost tool) {
			mTool = tool;
		}

		public void OnActivating() {
			mTool.AddOptionItem(mAngle, Resources.ToolOption_Angle, 80);			
		}

		public void OnActivated() {
			mTool.SetStatusMessage(Resources.ToolStatusMessage_AngledLine_Set, Resources.ToolStatusMessage_AngledLine_Sel);
			mTool.IsSelectMode = true;
			mTool.UIShape = null;
		}

		public bool OnShapeSelected(CadPoint p) {
			if(mTool.SelectedShapes.Count > 0) {
				mTool.IsSelectMode = false;
			}

			return false;
		}

		public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) {
			var s = ToolHelper.GetNewShape<LineShape>(mTool, true);
			if(s is null) return true;
			s.Invalidate();

			mTool.ApplyAttributes(s, ShapeAttribute.ATTR_LINE_STYLE, ShapeAttribute.ATTR_STARTARROW_STYLE, ShapeAttribute.ATTR_ENDARROW_STYLE);

			// Before the first click both points are set to the cursor; after it, only the end
			// point is.
			for(var i = mTool.ProcessCount; i < 2; i++) {
				mP[i] = p.Copy();
			}

			var l = (LineShape)mTool.SelectedShapes[0].Shape;


			var vl = l.P1 - l.P0;
			vl.Unit();

			// The two candidate directions are the reference line's unit direction turned by
			// +Angle and −Angle.
			var dp = new[] { vl.RotatePoint(CadMath.DegToRad(mAngle.Value)), vl.RotatePoint(-CadMath.DegToRad(mAngle.Value)) };
			SetSupportLines(p, dp);

			// Until the start point is fixed, only the guide lines are shown.
			if(mTool.ProcessCount == 0) return false;

			// The cursor is projected onto both candidate lines and the nearer foot is used. For
			// example, from (0,0) with directions at 45° and −45° and the cursor at (10,2), the
			// feet are (6,6) at distance 5.66 and (4,−4) at 8.49, so the line ends at (6,6).
			var p0 = GetPerpPoint(mP[0], mP[0] + dp[0], mP[1]);
			var p1 = GetPerpPoint(mP[0], mP[0] + dp[1], mP[1]);

			s.P0.Set(mP[0]);

			if((p0.P - mP[1]).Hypot() < (p1.P - mP[1]).Hypot()) {
				s.P1.Set(p0.P);
			} else {
				s.P1.Set(p1.P);
			}

			if(mTool.ProcessCount == 1 && buttonAction == ButtonAction.RButtonUp) {
				mTool.IsSelectMode = true;
				mTool.SelectedShapes.Clear();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Once a start point exists, the guides are removed. Before that, each direction gets a
		/// line through p spanning the display, skipped when the helper does not return two points.
		/// </summary>
		public void SetSupportLines(CadPoint p, CadPoint[] dps) {
			if(mTool.ProcessCount > 0) {
				mTool.UIShape = null;
				return;
			}


			var s = new GroupShape();

			foreach(var dp in dps) {
				var lp = ToolHelper.GetDisplayWideLinePoints(mTool, p, dp);

				if(lp.Length == 2) {
					var l = new LineShape();

					l.P0.Set(lp[0]);
					l.P1.Set(lp[1]);

					s.Add(l);
				}
			}

			mTool.UIShape = s;

		}

	}
}
