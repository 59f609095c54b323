/*
 * Stretches shapes picked with a rubber-band rectangle. Selection accepts a shape when any of its
 * handles lies in the rectangle. OnShapeSelected clones the picked shapes into modify commands and
 * records a StretchHandle for each handle of each clone. OnSetPoint then waits for a release
 * inside the rectangle as the base point and applies the cursor's displacement until the next
 * release commits. A release outside the rectangle resets to selection. mTrackRect is refreshed
 * during selection and later tested against the base point.
 */
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Tool;
using Standard.Properties;

namespace Standard;

public class StretchTool : IToolPlugin {
	private IToolPluginHost mTool;
	/// <summary>
	/// After OnShapeSelected these entries point at the cloned shapes held in the modify commands,
	/// so dragging edits only the clones.
	/// </summary>
	readonly List<StretchHandle> mHandles = new List<StretchHandle>();
	private CadPoint mStartPoint;
	/// <summary>
	/// The previous cursor position, kept for the per-step offset applied to shapes that move
	/// whole.
	/// </summary>
	private CadPoint mLastPoint;
	/// <summary>
	/// The sorted tracking rectangle from the last IsShapeSelectable call, used to accept or reject
	/// the base point.
	/// </summary>
	private CadRect mTrackRect;

	public string Name => GetType().Name;

	public string DisplayName => Resources.ToolName_Stretch;

	public ToolCategory ToolCategory => ToolCategory.TRANSFORM;

	public System.Drawing.Bitmap? Icon => Resources.ic_tool_stretch;

	public string ToolTip { get { return Resources.ToolTip_Stretch; } }

	public void Initialize(IToolPluginHost tool) {
		mTool = tool;
	}

	public void OnActivating() {
	}

	public void OnActivated() {
		mTool.SetStatusMessage(Resources.ToolStatusMessage_Stretch_Set, Resources.ToolStatusMessage_Stretch_Sel);
		Reset();
	}

	private void Reset() { 
		mTool.UIShape = null;
		mHandles.Clear();
		mTool.IsSelectMode = true;
		mTool.SelectType = SelectType.ShapesInRect;
		mTool.ResetProcess();
		mTool.IsHandleVisible = false;
		mTool.IsShapeControlLineVisible = true;
	}

	public void OnDeactivated() {
		mHandles.Clear();
		mTool.IsHandleVisible = false;
	}

	public bool IsShapeSelectable(CadShape shape) {
		mTrackRect = mTool.GetTrackingRectangle();
		mTrackRect.Sort();
		// A group is selectable when any member shape is.
		if (shape is GroupShape groupShape) {
			foreach (var sh in groupShape.GetShapes(mTool.DrawContext)) {
				if (IsShapeSelectable(sh))
					return true;
			}
			return false;
		}

		for (var i = 0; i < shape.NumHandle(true); i++) {
			if (mTrackRect.Contains(shape.GetHandle(i, mTool.DrawContext)))
				return true;
		}
		return false;
	}

	public ContextMenuAction[] GetContextMenuActions() {
		return new ContextMenuAction[] {
			new ContextMenuAction("EditCancel", ()=>mTool.IsSelectMode == false, () => DoCancel()),
		};
	}
	private void DoCancel() {
		if (mTool.IsSelectMode == false) {
			Reset();
			mTool.InvalidateView(false);
		}
	}

	public bool OnShapeSelected(CadPoint p) {
		// This first pass on the original shapes only checks whether any handles exist; the list
		// is rebuilt on the clones below.
		CaptureHandle();

		if (mHandles.Count > 0) {
			// grips
			var tr = mTool.GetTrackingRectangle().Copy();
			tr.Sort();
			mHandles.Clear();
			foreach (var hitShape in mTool.SelectedShapes) {
				var dstShape = hitShape.Shape.Clone();
				// The handles are built on the clone now owned by the command, not on the selected
				// shape.
				mTool.ModifyCommands.Add(new ModifyShapeCommand(hitShape.Hit, dstShape));
				AddStretchHandle(dstShape, tr);
			}

			mTool.SelectedShapes.Clear();
			// The rectangle stays on screen as an outline while the base point is chosen.
			mTool.UIShape = ShapeHelper.CreateRectanglePolylineShape(tr);
			mTool.IsHandleVisible = true;
			mTool.IsSelectMode = false;
			return false;
		}
		return false;
	}

	public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) {
		if (buttonAction == ButtonAction.None)
			return false;

		// Step 0 waits for the base point; only a release sets it, and a base outside the
		// rectangle resets and ends the tool.
		if (mTool.ProcessCount == 0) {
			if (buttonAction == ButtonAction.Up) {
				mStartPoint = p.Copy();
				mLastPoint = p.Copy();
				mTool.UIShape = null;
				mTool.IsHandleVisible = false;
				if (mTrackRect.Contains(p) == false)
				{
					Reset();
					return true;
				}
				mTool.SetAnchorPoint(mStartPoint);
			}
			return false;
		}
		// tp is the total shift from the base and tv the shift since the last call.
		var tp = p - mStartPoint;
		var tv = p - mLastPoint;

		mLastPoint = p.Copy();

		mTool.SetSupportLine(mStartPoint, p);
		foreach (var stretchHandle in mHandles) {
			// Example: base (0,0) and cursor at (5,0) then (8,0). An extent handle captured at
			// (10,10) is set to (15,10), then (18,10). A whole shape is offset by 5, then by 3.
			// None and Fixed entries never change.
			switch (stretchHandle.Flag) {
				case HandleType.MoveExtent:
					// SetHandle's return value replaces the stored index, so later calls address
					// the handle it reports.
					stretchHandle.Handle = stretchHandle.Shape.SetHandle(stretchHandle.Handle, stretchHandle.P + tp, mTool.DrawContext);
					break;
				case HandleType.MoveBase: {
						stretchHandle.Shape.Offset(tv);
					}
					break;
			}
		}

		// The release commits, and the tool returns to selection.
		if (buttonAction == ButtonAction.Up) {
			mHandles.Clear();
			mTool.IsSelectMode = true;
			return true;
		}

		return false;
	}
	private void CaptureHandle() {
		var tr = mTool.GetTrackingRectangle();
		tr.Sort();

		mHandles.Clear();
		foreach (var hitShape in mTool.SelectedShapes)
			AddStretchHandle(hitShape.Shape, tr);
	}

	private void AddStretchHandle(CadShape shape, CadRect tr) {
		if (shape is GroupShape groupShape) {
			foreach (var gs in groupShape.GetShapes(mTool.DrawContext)) {
				AddStretchHandle(gs, tr);
			}
			return;
		}
		
		// A shape fully inside the rectangle is moved, not stretched; only handle 0 carries
		// MoveBase, so each shape is offset once per step.
		if (tr.Contains(shape.GetCachedExtent(mTool.DrawContext))) {
			// 全部位置移動
			for (var i = 0; i < shape.NumHandle(true); i++) {
				var handle = shape.GetHandle(i, mTool.DrawContext).Copy();
				var type = i == 0 ? HandleType.MoveBase : HandleType.None;
				mHandles.Add(new StretchHandle(shape, handle, i, type));
			}
			return;
		} 

		for (var i = 0; i < shape.NumHandle(true); i++) {
			var handle = shape.GetHandle(i, mTool.DrawContext).Copy();
			// For a shape partly covered, handles inside the rectangle follow the cursor and the
			// rest stay put.
			var type = tr.Contains(handle) ? HandleType.MoveExtent : HandleType.Fixed;
			mHandles.Add(new StretchHandle(shape, handle, i, type));
		}
	}

	public int NumHandle() {
		return mHandles.Count;
	}

	public HandlePoint? GetHandle(int i) {
		if (i >= mHandles.Count)
			return null;
		// Fixed handles are drawn as circles; every other kind is drawn as a rectangle.
		var type = mHandles[i].Flag == HandleType.Fixed ? PreCad.Tool.HandleType.Circle : PreCad.Tool.HandleType.Rect;
		return (new HandlePoint(mHandles[i].P, type));
	}
}

class StretchHandleForGroup {
	public CadShape Shape;
	public CadPoint P;
	public int Handle;

	public StretchHandleForGroup(CadShape shape, CadPoint p, int handle) { 
		Shape = shape;
		P = p;
		Handle = handle;
	}
}

/// <summary>
/// One captured handle: P is its position at capture and the base for absolute moves, Handle its
/// index, and Flag how OnSetPoint treats it.
/// </summary>
class StretchHandle
{
	public CadShape Shape;
	public CadPoint P;
	public int Handle;
	public HandleType Flag;

	public StretchHandle(CadShape shape, CadPoint p, int handle, HandleType flag)
	{
		Shape = shape;
		P = p;
		Handle = handle;
		Flag = flag;
	}
}
