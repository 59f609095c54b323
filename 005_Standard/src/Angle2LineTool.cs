/*
 * Creates an angle dimension between two picked LineShape objects. Select mode stays on until two
 * lines are chosen. Each OnSetPoint call then fills an AngleShape centred on the crossing of the
 * two lines, with the cursor's distance from the crossing as its radius; the cursor's side picks
 * which legs the arc runs between. When the lines have no cross point, the process is reset to
 * picking lines. A right-button release returns to select mode with an empty selection.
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
	public class Angle2LineTool : IToolPlugin {
		public string Name {
			get { return GetType().Name; }
		}

		public string DisplayName {
			get { return Resources.ToolName_Angle2Line; }
		}

		public string ToolTip {
			get { return Resources.ToolTip_Angle2Line; }
		}

		public ToolCategory ToolCategory {
			get { return ToolCategory.DIMENSION; }
		}

		public System.Drawing.Bitmap Icon {
			get { return Resources.ic_tool_angle; }
		}

		private IToolPluginHost mTool;
			
		private readonly DimensionShapeOptions mDimensionOptions = new(ShapeAttribute.ATTR_ANGLE_STYLE, DimensionShapeOptions.Options.Settings | DimensionShapeOptions.Options.Settings);

		public void Initialize(IToolPluginHost tool) {
			mTool = tool;
		}

		public void OnActivating() {
			mTool.AddShapeOptions(mDimensionOptions);
		}
		
		public void OnActivated() {
			mTool.IsSelectMode = true;
			mTool.SetStatusMessage(Resources.ToolStatusMessage_Angle2Line_Set, Resources.ToolStatusMessage_Angle2Line_Sel);
		}
		
		public bool IsShapeSelectable(CadShape shape) {
			return shape is LineShape;
		}

		public bool OnShapeSelected(CadPoint p) {
			// Select mode ends only once both legs are chosen, because OnSetPoint reads
			// SelectedShapes[0] and [1].
			if(mTool.SelectedShapes.Count == 2) {
				mTool.IsSelectMode = false;
			}

			return false;
		}
		
		public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) {
			var s = ToolHelper.GetNewShape<AngleShape>(mTool, buttonAction == ButtonAction.Up);
			if(s is null) return false;
			s.Invalidate();

			mTool.ApplyAttributes(s, ShapeAttribute.ATTR_LINE_STYLE, ShapeAttribute.ATTR_FILL_STYLE, ShapeAttribute.ATTR_ANGLE_STYLE, ShapeAttribute.ATTR_TEXT_STYLE);
			mTool.ApplyDimensionShapeOptions(s, mDimensionOptions);

			var s0 = (LineShape)mTool.SelectedShapes[0].Shape;
			var s1 = (LineShape)mTool.SelectedShapes[1].Shape;

			var cpt = GetCrossPoint(s0.P0, s0.P1, s1.P0, s1.P1);

			// With no cross point there is no centre for the arc, so the tool goes back to picking
			// lines.
			if(cpt.Flag == CrossPointFlag.None) {
				mTool.IsSelectMode = true;
				mTool.ResetProcess(true);
				return false;
			}

			var cp = cpt.P;
			var v = p - cp;


			// Each leg is taken on the side of the crossing where the user picked its line. The
			// pick point is projected onto the line, and d0 and d1 point from the crossing toward
			// those projections.
			var sh0 = mTool.SelectedShapes[0];
			var perp0 = GetPerpPoint(s0.P0, s0.P1, sh0.P);
			var sh1 = mTool.SelectedShapes[1];
			var perp1 = GetPerpPoint(s1.P0, s1.P1, sh1.P);
			var d0 = perp0.P - cp;
			var d1 = perp1.P - cp;

			// The cross-product signs tell on which side of each leg the cursor lies. When the
			// sign is positive for leg 0 and negative for leg 1, the arc runs from leg 0 to leg 1;
			// otherwise it runs from leg 1 to leg 0.
			var cross0 = CadPoint.Cross(d0, v);
			var cross1 = CadPoint.Cross(d1, v);

			var r = v.Hypot();

			s.ExtensionLine0 = 0;
			s.ExtensionLine1 = 0;

			// Returns the angle of the leg that points from cp toward hit, and how far the arc end
			// at radius lies beyond the segment. The length is positive past the far end, negative
			// before the start, and 0 when the arc end falls on the segment. For segment
			// (0,0)-(10,0), cp at the origin and radius 15, t is 150/100 = 1.5 and the length is
			// 0.5 × 10 = 5.
			static (double angle, double length) CalcLeg(CadPoint p0, CadPoint p1, CadPoint cp, CadPoint hit, double radius) {
				CadPoint d0, d1;

				var v = hit - cp;
				// The segment is oriented to point the same way as hit does from cp; d1 is the end
				// it starts from.
				if(CadPoint.Dot(p1 - p0, v) >= 0) {
					d0 = p1 - p0;
					d1 = p0.Copy();
				} else {
					d0 = p0 - p1;
					d1 = p1.Copy();

				}
				var d = d0.Copy();
				d0.Unit();
				var angle = d0.GetAngle360();
				var nd = d0 * radius + cp - d1;

				var t = CadPoint.Dot(d, nd) / (d.Hypot() * d.Hypot());

				if(t > 1) {
					return (angle, (t - 1) * d.Hypot());
				} else if(t < 0) {
					return (angle, t * d.Hypot());
				} else {
					return (angle, 0);
				}
			} 

			(double sag0, double sl0) = cross0 > 0 && cross1 < 0 ? CalcLeg(s0.P0, s0.P1, cp, perp0.P, r) : CalcLeg(s1.P0, s1.P1, cp, perp1.P, r);	
			(double sag1, double sl1) = cross0 > 0 && cross1 < 0 ? CalcLeg(s1.P0, s1.P1, cp, perp1.P, r) : CalcLeg(s0.P0, s0.P1, cp, perp0.P, r);	
					
			s.P0 = cp;
			s.Radius = r;
			s.StartAngle = sag0;
			s.SweepAngle = CadMath.NormalizeAngle360(sag1 - sag0);
			s.ExtensionLine0 = sl0;
			s.ExtensionLine1 = sl1;
			// Text position is fixed at 0.5 on every update.
			s.TextPosition = 0.5f;
		

			if(mTool.ProcessCount >= 0 && buttonAction == ButtonAction.RButtonUp) {
				mTool.IsSelectMode = true;
				mTool.SelectedShapes.Clear();
				return true;
			}

			return false;
		}
	}
}
