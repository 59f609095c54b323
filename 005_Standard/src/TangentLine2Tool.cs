/*
 * Draws a straight line tangent to two picked circles or ellipses. After the second pick the tool
 * leaves select mode. The next release asks CircleHelper for all common tangents and keeps the one
 * whose ends lie nearest the two pick points. A calculation failure is reported as an error
 * message, and either way the tool returns to selection.
 */
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using Standard.Properties;

namespace Standard;
public class TangentLine2Tool : IToolPlugin {
	private IToolPluginHost mTool;

	public string Name => GetType().Name;
	public string DisplayName => Resources.ToolName_TangentLine2;

	public string ToolTip { get { return Resources.ToolTip_TangentLine2; } }

	public ToolCategory ToolCategory => ToolCategory.LINE;

	public System.Drawing.Bitmap? Icon => Resources.ic_tool_tangentline2_16;

	public void Initialize(IToolPluginHost tool) {
		mTool = tool;
	}

	public void OnActivating() {
	}
	public void OnActivated() {
		mTool.SetStatusMessage("", Resources.ToolStatusMessage_TangentLine2Tool_Sel);
		mTool.IsSelectMode = true;
	}
	public bool IsShapeSelectable(CadShape shape) {
		return shape is CircleShape;
	}
	public bool OnShapeSelected(CadPoint p) {
		// Selection continues until the second circle is picked.
		if (mTool.SelectedShapes.Count == 2)
			mTool.IsSelectMode = false;
		return false;
	}

	public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) {
		// The click after the second pick makes the line: only a release commits, and a move or
		// press ending the tool here would leave the line uncommitted.
		if (buttonAction != ButtonAction.Up) return false;
		if (mTool.SelectedShapes[0].Shape is CircleShape c1 && mTool.SelectedShapes[1].Shape is CircleShape c2) {
			try {
				MakeOvalLine(c1, c2);
			} catch {
				mTool.SetErrorMessage(Resources.ToolError_CouldNotCalculate);
			}
		}

		mTool.IsSelectMode = true;
		mTool.SelectedShapes.Clear();
		return true;
	}

	void MakeOvalLine(CircleShape c1, CircleShape c2) {
		var param = CircleHelper.GetTangentialLine(
			c1.P0, c1.Radius, c1.Flatness, c1.Angle,
			c2.P0, c2.Radius, c2.Flatness, c2.Angle);
		List<LineShape> results = new List<LineShape>();
		foreach (var param1 in param) {
			LineShape line = new LineShape();
			line.P0.Set(param1.P0);
			line.P1.Set(param1.P1);
			results.Add(line);
		}

		var numLine = results.Count;
		// With no candidate, the exception is caught in OnSetPoint and shown as an error.
		if (numLine == 0)
			throw new Exception("Could not calculate.");

		// 最も近い線を取得
		var nearIndex = 0;
		var minLength = double.MaxValue;
		for (var i = 0; i < numLine; i++) {
			var lineVector = results[i].P1 - results[i].P0;
			var localVector = mTool.SelectedShapes[1].P - mTool.SelectedShapes[0].P;
			double length;
			// Each end is paired with the pick point it faces, swapping the ends when the line
			// runs against the direction from the first pick to the second. For example, picks
			// (0,0) and (10,0) against a line from (0,1) to (10,1) score 1 + 1 = 2.
			if (CadPoint.Dot(lineVector, localVector) > 0.0) {
				length = (results[i].P0 - mTool.SelectedShapes[0].P).Hypot() + (results[i].P1 - mTool.SelectedShapes[1].P).Hypot();
			} else {
				length = (results[i].P1 - mTool.SelectedShapes[0].P).Hypot() + (results[i].P0 - mTool.SelectedShapes[1].P).Hypot();
			}

			// A strict comparison keeps the earlier line on ties.
			if (minLength > length) {
				nearIndex = i;
				minLength = length;
			}
		}

		mTool.ApplyAttributes(results[nearIndex], 100);
		mTool.ModifyCommands.Add(new NewShapeCommand(results[nearIndex]));
	}
}
