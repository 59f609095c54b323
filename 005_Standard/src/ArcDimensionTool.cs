/*
 * Dimensions an arc on a selected circle; ellipses are refused with an error message. After one
 * circle is selected, four points set the start angle, the end angle, the radius at which the
 * dimension is drawn, and the text position. Each point follows the cursor until it is fixed. With
 * the centre option on, the text stays centred and the shape completes after the third point.
 * Holding Ctrl measures the other way around the circle.
 */
using PreCad;
using PreCad.Plugin;
using PreCad.Shape.Style;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using Standard.Properties;
using CadMath2D;
using static CadMath2D.CrossPointHelper;

namespace Standard {
	public class ArcDimensionTool : IToolPlugin {
		public string Name => GetType().Name;
		public string DisplayName => Resources.ToolName_ArcDimension;
		public string ToolTip => Resources.ToolTip_ArcDimension;
		public ToolCategory ToolCategory => ToolCategory.DIMENSION;
		public System.Drawing.Bitmap Icon => Resources.ic_tool_arcdimension;

		private readonly DimensionShapeOptions mDimensionOptions = new(ShapeAttribute.ATTR_ARCDIMENSION_STYLE, DimensionShapeOptions.Options.Settings | DimensionShapeOptions.Options.Settings | DimensionShapeOptions.Options.Settings | DimensionShapeOptions.Options.Settings);


		private IToolPluginHost mTool;

		/// <summary>
		/// Start-angle, end-angle, radius and text points, in that order; entries at or after
		/// ProcessCount track the cursor.
		/// </summary>
		private CadPoint[] mP = new CadPoint[4];

		public void Initialize(IToolPluginHost tool) {
			mTool = tool;
		}

		public void OnActivating() {
			mTool.AddShapeOptions(mDimensionOptions);
		}

		public void OnActivated() {
			mTool.IsSelectMode = true;
			mTool.SetStatusMessage(Resources.ToolStatusMessage_ArcDimension_Set, Resources.ToolStatusMessage_ArcDimension_Sel);
		}

		public bool IsShapeSelectable(CadShape shape) {
			// Only circles whose Flatness equals 1 within FloatEQ tolerance qualify; the others
			// get the message below.
			return shape is CircleShape e && CadMath.FloatEQ(e.Flatness, 1.0);
		}

		public string GetCouldNotSelectMessage(CadShape shape) {
			if(shape is CircleShape e && !CadMath.FloatEQ(e.Flatness, 1.0)) {
				return Resources.ToolError_EllipseCannotSelected;
			}
			return null;
		}
		


		public bool OnShapeSelected(CadPoint p) {
			mTool.IsSelectMode = false;
			return false;
		}


		public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) {
			if(mTool.SelectedShapes.Count == 0) return false;

			// A selection that is not a circle abandons the dimension and goes back to picking.
			if(mTool.SelectedShapes[0].Shape is not CircleShape s0) {
				mTool.IsSelectMode = true;
				mTool.SelectedShapes.Clear();
				return true;
			}

			mTool.SetAnchorPoint(s0.P0);
			
			var s = ToolHelper.GetNewShape<ArcDimensionShape>(mTool, buttonAction == ButtonAction.Up);
			if(s is null) return false;
			s.Invalidate();

			mTool.ApplyAttributes(s, ShapeAttribute.ATTR_LINE_STYLE, ShapeAttribute.ATTR_FILL_STYLE, ShapeAttribute.ATTR_ARCDIMENSION_STYLE, ShapeAttribute.ATTR_TEXT_STYLE);
			mTool.ApplyDimensionShapeOptions(s, mDimensionOptions);

			for(var i = mTool.ProcessCount; i < 4; i++) {
				mP[i] = p.Copy();
			}
			
			s.P0.Set(s0.P0);

			if(key.HasFlag(ModifierKey.Ctrl)) {
				s.StartAngle = (mP[0] - s0.P0).GetAngle360();
				// Subtracting 360 reaches the same end angle the other way round: a sweep of 60
				// becomes −300.
				s.SweepAngle = CadMath.SubtractAngleDeg((mP[1] - s0.P0).GetAngle360(), s.StartAngle) - 360.0;
			} else {
				s.StartAngle = (mP[0] - s0.P0).GetAngle360();
				s.SweepAngle = CadMath.SubtractAngleDeg((mP[1] - s0.P0).GetAngle360(), s.StartAngle);
			}
			
			// ArcRadius keeps the circle's own radius, while Radius places the dimension line at
			// the cursor's distance from the centre.
			s.ArcRadius = s0.Radius;
			s.Radius = (mP[2] - s0.P0).Hypot();

			if(SetTextPoint(s, mP[3]) == true && buttonAction == ButtonAction.RButtonUp) {
				mTool.IsSelectMode = true;
				mTool.SelectedShapes.Clear();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reports whether the dimension can finish. It is false before the radius point exists. It
		/// is true right after that point when the centre option keeps the text at 0.5. Otherwise
		/// it is true only once the text point exists and has been applied.
		/// </summary>
		private bool SetTextPoint(ArcDimensionShape s, CadPoint p) {
			s.TextPosition = 0.5f;

			if(mTool.ProcessCount < 2) {
				return false;
			}

			if(mDimensionOptions.IsCenterEnable) {
				return true;
			}

			if(mTool.ProcessCount < 3) {
				return false;
			}

			DimensionShapeHelper.SetArcDimensionTextPoint(s, p);
			return true;

		}
	}
}
