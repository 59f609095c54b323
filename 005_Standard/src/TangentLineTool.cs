/*
 * Draws a line tangent to a picked circle or ellipse, in one of three modes. With Angle checked,
 * the tangent has the given angle plus the grid angle, and the line ends at the cursor's foot on
 * it. With OnCircle alone, a first step fixes the curve point nearest the cursor and its tangent
 * direction, then a drag runs along that tangent. Otherwise the line runs from a touch point to
 * the cursor. The Length option finally fixes the line's length.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard;

public class TangentLineTool : IToolPlugin {
	private IToolPluginHost mTool;
	/// <summary>
	/// 円上で作成する時の角度
	/// </summary>
	private double mOnCircleAngle = 0.0;

	private readonly OptionItemDouble mLength = new OptionItemDouble("Length", false, 50.0, true);
	private readonly OptionItemDouble mAngle = new OptionItemDouble("Angle", false, 0.0);
	private readonly OptionItemBoolean mOnCircle = new OptionItemBoolean("OnCircle", false);
	private CadPoint mOnCirclePoint = new CadPoint();

	public string Name => GetType().Name;

	public string DisplayName => Resources.ToolName_TangentLine;

	public string ToolTip { get { return Resources.ToolTip_TangentLine; } }

	public ToolCategory ToolCategory => ToolCategory.LINE;

	public System.Drawing.Bitmap? Icon => Resources.ic_tool_tangentline_16;

	public void Initialize(IToolPluginHost tool) {
		mTool = tool;
	}

	public void OnActivating() {
		mTool.AddOptionItem(mLength, Resources.ToolOption_Length, 80);
		mTool.AddOptionItem(mAngle, Resources.ToolOption_Angle, 80);
		mTool.AddOptionItem(mOnCircle, Resources.ToolOption_OnCircle, 80);
	}
	public void OnActivated() {
		mTool.SetStatusMessage(Resources.ToolStatusMessage_TangentLineTool_Set, Resources.ToolStatusMessage_TangentLineTool_Sel);
		mTool.IsSelectMode = true;
	}
	public bool IsShapeSelectable(CadShape shape) {
		return shape is CircleShape;
	}
	public bool OnShapeSelected(CadPoint p) {
		mTool.IsSelectMode = false;
		return false;
	}

	public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) {
		var newShape = ToolHelper.GetNewShape<LineShape>(mTool, buttonAction == ButtonAction.None);
		if (newShape == null)
			return false;
		newShape.Invalidate();
		mTool.ApplyAttributes(newShape, 100);
		// The first selected shape must be a circle shape; otherwise nothing is drawn.
		if (mTool.SelectedShapes[0].Shape is not CircleShape circleShapeSource)
			return false;
		if (mOnCircle.IsChecked && mAngle.IsChecked == false) {
			if (mTool.ProcessCount == 0) {
				// 円上のポイント
				var points = CircleHelper.GetCircleOrthogonalPoint(circleShapeSource.P0, circleShapeSource.Radius, circleShapeSource.Flatness, circleShapeSource.Angle, p);
				var nearIndex = PolylineHelper.GetNearIndex(points, p);

				if (nearIndex < 0)
					return false;
				// The point is mapped with the false flag, shifted by itself turned 90°, mapped
				// back with true, and the result minus the curve point gives the direction stored
				// as the tangent angle.
				var pA = CircleHelper.TranslatePoint(circleShapeSource.P0, circleShapeSource.Flatness, circleShapeSource.Angle, points[nearIndex], false);
				var offset = pA.Copy();
				offset.Rotate90();
				var angleA = CircleHelper.TranslatePoint(circleShapeSource.P0, circleShapeSource.Flatness, circleShapeSource.Angle, pA + offset, true) - points[nearIndex];

				mOnCircleAngle = angleA.GetAngle360();
				mOnCirclePoint = points[nearIndex];
				mTool.SetAnchorPoint(circleShapeSource.P0);
				mTool.SetSupportLine(circleShapeSource.P0, mOnCirclePoint);
			} else {
				LineForCircle(newShape, circleShapeSource, p);
			}
		} else if (buttonAction != ButtonAction.Move) {
			mTool.ProcessCount = 1;
			LineForCircle(newShape, circleShapeSource, p);
		}

		// A release in step 1 commits and returns to selection.
		if (mTool.ProcessCount == 1 && buttonAction == ButtonAction.Up) {
			mTool.IsSelectMode = true;
			mTool.SelectedShapes.Clear();
			return true;
		}

		return false;
	}

	private void LineForCircle(LineShape dst, CircleShape src, CadPoint p) {

		dst.P0.Set(p);
		dst.P1.Set(p);
		// Inside the curve no tangent exists, so the line collapses to p and the length option is
		// skipped.
		if (CircleHelper.IsPointContained(src.P0, src.Radius, src.Flatness, src.Angle, p))
			return;

		if (mAngle.IsChecked) {
			var toAngle = mAngle.Value + mTool.GridAngle;
			// 指定角度
			var pA = CircleHelper.GetCircleTangentPoint(src.P0, src.Radius, src.Flatness, src.Angle, toAngle);
			var tP = new CadPoint[2];
			var v = CadPoint.Pole(CadMath.DegToRad(toAngle));
			for (var i = 0; i < 2; i++) {
				tP[i] = CrossPointHelper.GetPerpPoint(pA[i], pA[i] + v, p).P;
			}

			var index = PolylineHelper.GetNearIndex(tP, p);
			if (index >= 0) {
				dst.P0.Set(pA[index]);
				dst.P1.Set(tP[index]);
			}
		} else if (mOnCircle.IsChecked) { 
			// 円上
			var v = CadPoint.Pole(CadMath.DegToRad(mOnCircleAngle));
			// The end is the foot of p on the tangent stored in the first step.
			var result = CrossPointHelper.GetPerpPoint(mOnCirclePoint, mOnCirclePoint + v, p);
			dst.P0.Set(mOnCirclePoint);
			dst.P1.Set(result.P);
		} else {
			// 自動
			var pA = CircleHelper.GetCircleTangentPoint(src.P0, src.Radius, src.Flatness, src.Angle, p);
			// Of the tangents through p, the touch point nearest the original pick point is used.
			var index = PolylineHelper.GetNearIndex(pA, mTool.SelectedShapes[0].P);
			if (index >= 0) {
				dst.P0.Set(pA[index]);
				dst.P1.Set(p);
			}
		}

		SetLength(dst);
		mTool.SetAnchorPoint(dst.P0);
	}

	/// <summary>
	/// Keeps the direction from P0 and places P1 at the option length, converted with DocToPaper.
	/// </summary>
	private void SetLength(LineShape dst) {
		if (mLength.IsChecked) {
			var v = dst.P1 - dst.P0;
			v.Unit();
			dst.P1.Set(v * mTool.DocToPaper(mLength) + dst.P0);
		}
	}
}
