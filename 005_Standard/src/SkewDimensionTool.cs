/*
 * Lets the user pick a dimension and drag to slide its two measured points along the line through
 * them, while the outer ends of the extension lines stay fixed, which skews the dimension.
 * OnActivated starts selection and OnShapeSelected leaves select mode. After that, each OnSetPoint
 * rebuilds one modify command from a fresh clone of the dimension. A button release commits it and
 * returns to selection. The SkewText option also slants the text by the angle the drag sweeps
 * around the pivot.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard;


public class SkewDimensionTool : IToolPlugin {
	private IToolPluginHost mTool;

	private readonly OptionItemBoolean mSkewText = new OptionItemBoolean("SkewText", false);

	public string Name => GetType().Name;

	public string DisplayName => Resources.ToolName_SkewDimension;

	public string ToolTip => Resources.ToolTip_SkewDimension;

	public ToolCategory ToolCategory => ToolCategory.DIMENSION;

	public System.Drawing.Bitmap? Icon => Resources.ic_tool_skewdimension;

	public void Initialize(IToolPluginHost host) {
		mTool = host;
	}

	public void OnActivating() {
		mTool.AddOptionItem(mSkewText, Resources.ToolOption_SkewText, 80);
	}

	public void OnActivated() {
		mTool.IsSelectMode = true;
		mTool.SetStatusMessage(Resources.ToolStatusMessage_SkewDimension_Set, Resources.ToolStatusMessage_SkewDimension_Sel);
	}

	public bool IsShapeSelectable(CadShape shape) {
		return shape is DimensionShape;
	}

	public bool OnShapeSelected(CadPoint p) {
		mTool.IsSelectMode = false;
		return false;
	}

	public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) {
		// The first selected hit is the picked dimension; anything else ends the tool by returning
		// true.
		var dimensionShape = mTool.SelectedShapes[0].Shape as DimensionShape;
		if (dimensionShape == null)
			return true;
		if (buttonAction == ButtonAction.None)
			return false;

		var src = mTool.SelectedShapes[0].P;
		// These extension-line ends are the fixed points the moved P0 and P1 are re-aimed at
		// further down.
		var extensionPoint = dimensionShape.P0 + dimensionShape.Direction * dimensionShape.ExtensionLine0;
		var extensionPoint2 = dimensionShape.P1 + dimensionShape.Direction * dimensionShape.ExtensionLine1;
		// The pivot is the foot of the perpendicular from the pick point onto the line through the
		// two extension ends.
		var perpPoint = CrossPointHelper.GetPerpPoint(extensionPoint, extensionPoint2, src).P;
		mTool.SetAnchorPoint(perpPoint);
		// Rays from the pivot through the pick point and through the cursor are cut with line
		// P0–P1, so the offset runs along that line and is zero while the cursor stays on the pick
		// ray.
		var op1 = CrossPointHelper.GetCrossPoint(dimensionShape.P0, dimensionShape.P1, perpPoint, src).P;
		var op2 = CrossPointHelper.GetCrossPoint(dimensionShape.P0, dimensionShape.P1, perpPoint, p).P;
		var offset = op2 - op1;

		// モードレス変更時にundoできなくなるのを防ぐため、以前のモードレス変更を破棄する
		mTool.ModifyCommands.Clear();

		var newShape = (DimensionShape)dimensionShape.Clone();

		if (mSkewText.IsChecked) {
			var op1Angle = (op1 - perpPoint).GetAngle360();
			var op2Angle = (op2 - perpPoint).GetAngle360();
			var angleOffset = op1Angle - op2Angle;
			// Wraps the difference into -180..180; for example 350 - 10 = 340 becomes -20.
			if (angleOffset > 180.0)
				angleOffset -= 360.0;
			if (angleOffset < -180.0)
				angleOffset += 360.0;
			newShape.TextStyle.FontSlantAngle += (float)angleOffset;
		}

		newShape.P0 += offset;
		newShape.P1 += offset;

		// The new Direction points from each moved point to its fixed extension end, and the
		// extension lengths become those distances.
		var v0 = extensionPoint - newShape.P0;
		var v1 = extensionPoint2 - newShape.P1;

		var unit0 = v0.UnitPoint();
		var unit1 = v1.UnitPoint();

		var direction = unit0;
		// A zero vector means the moved point landed on its extension end; the other side's
		// direction is used, and if both are zero the old direction is kept.
		if (unit0.IsZero()) {
			if (unit1.IsZero())
				direction = dimensionShape.Direction.Copy();
			else
				direction = unit1;
		}
		newShape.Direction = direction;
		// The sign of the dot product stays negative when a vector runs against the chosen
		// direction.
		newShape.ExtensionLine0 = v0.Hypot() * Math.Sign(CadPoint.Dot(v0, direction));
		newShape.ExtensionLine1 = v1.Hypot() * Math.Sign(CadPoint.Dot(v1, direction));

		mTool.ModifyCommands.Add(new ModifyShapeCommand(mTool.SelectedShapes[0].Hit, newShape));
		// Only a release commits; moves and presses keep previewing.
		if (buttonAction == ButtonAction.Up) {
			mTool.IsSelectMode = true;
			mTool.SelectedShapes.Clear();
			return true;
		}

		return false;
	}
}
