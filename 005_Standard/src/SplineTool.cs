/*
 * Draws a spline point by point. A press creates the shape and each release fixes a point. Between
 * releases, one trailing point follows the cursor. A right-button release or the OK action calls
 * OnFinish, which drops that trailing point and commits. mIsButtonUp records whether the last
 * stored point is already fixed; OnSetPoint, OnProcessCountChanged, OnCancel and OnFinish all read
 * it to decide whether a floating point must be appended, skipped for the anchor, or removed.
 */
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard;

public class SplineTool : IToolPlugin {
	private IToolPluginHost mTool;
	private readonly OptionItemBoolean mClose = new("Close", false);
	/// <summary>
	/// True right after a release, when the last point is fixed and no cursor-following point
	/// exists yet.
	/// </summary>
	private bool mIsButtonUp;

	public string Name => GetType().Name;

	public string DisplayName => Resources.ToolName_Spline;

	public ToolCategory ToolCategory => ToolCategory.LINE;

	public System.Drawing.Bitmap? Icon => Resources.ic_tool_spline;

	public void Initialize(IToolPluginHost tool) {
		mTool = tool;
	}

	public void OnActivating() {
		mTool.AddOptionItem(mClose, Resources.ToolOption_Close, 80);
		mTool.AddOptionItem(new OptionItemButton("EditOk", "OK"), Resources.ToolOption_Finish, 80);
	}

	public void OnActivated() {
		mTool.SetStatusMessage(Resources.ToolStatusMessage_Spline);
		mIsButtonUp = false;
	}

	public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) {
		if (buttonAction == ButtonAction.RButtonUp) {
			OnFinish();
			return false;
		} 
		var newShape = ToolHelper.GetNewShape<SplineShape>(mTool, buttonAction == ButtonAction.Down, (s) => s.AddPoint(p.Copy()));
		// No shape to work on ends the tool by returning true.
		if (newShape == null)
			return true;

		newShape.Invalidate();
		newShape.IsClosed = mClose.IsChecked;
		mTool.ApplyAttributes(newShape, 100, 400, 500, 2000);

		// A release fixes the current point and arms the flag, so the next move appends a new
		// point instead of dragging this one.
		if (buttonAction == ButtonAction.Up) {
			if (newShape.Points.Count == 0)
				newShape.AddPoint(p.Copy());
			mIsButtonUp = true;
		} else {
			// Moves before any point exists change nothing.
			if (newShape.Points.Count == 0)
				return false;

			// Example: after releases at A and B the points are [A, B]; the next move makes [A, B,
			// C], and later moves keep resetting C to the cursor.
			if (mIsButtonUp) {
				newShape.AddPoint(p.Copy());
				mIsButtonUp = false;
			}

			newShape.Points[newShape.Points.Count - 1].Set(p);
		}

		if (key.HasFlag(ModifierKey.Ctrl))
			ToolHelper.GetOrthogonalLastPoint(newShape.Points, p);
		return false;
	}

	/// <summary>
	/// The anchor is the last fixed point: the final point after a release, otherwise the one
	/// before the floating point; with no such point the anchor is hidden.
	/// </summary>
	public bool OnProcessCountChanged(int oldValue, int newValue) {
		if (mTool.ModifyCommands.Count == 0)
			return false;

		var newShape = ToolHelper.GetNewShape<SplineShape>(mTool, false);
		if (newShape == null)
			return false;

		if (mIsButtonUp) {
			if (newShape.Points.Count >= 1) {
				mTool.SetAnchorPoint(newShape.Points[newShape.Points.Count - 1]);
				return true;
			}
		} else {
			if (newShape.Points.Count >= 2) {
				mTool.SetAnchorPoint(newShape.Points[newShape.Points.Count - 2]);
				return true;
			}
		}

		mTool.HideAnchorPoint();
		return true;
	}

	public void GetContextMenuItems(IList<ContextMenuItem> menus) { 
		menus.Add(mTool.CreateOkCommandMenuItem());
		menus.Add(new ContextCheckableMenuItem("Option::Closed", Resources.ToolOption_Close, () => mClose.IsChecked));
	}

	public ContextMenuAction[] GetContextMenuActions() {
		return new ContextMenuAction[] {
			mTool.CreateOkCommandAction(() => mTool.ModifyCommands.Count > 0, () => OnFinish()),
			mTool.CreateCancelCommandAction(() => mTool.ModifyCommands.Count > 0 && ((SplineShape)mTool.ModifyCommands[0].GetNewShape()).Points.Count > 0, () => OnCancel()),
			new ContextMenuAction("Option::Closed", () => true, () => mClose.IsChecked = !mClose.IsChecked)
		};
	}

	private void OnCancel() {
		// Kept for the check below, then cleared, so after the cancel the last point follows the cursor.
		var isButtonUp = mIsButtonUp;
		mIsButtonUp = false;
		if (mTool.ModifyCommands.Count == 0)
			return;

		var newShape = ToolHelper.GetNewShape<SplineShape>(mTool, false);
		if (newShape == null || newShape.Points.Count == 0)
			return;
		// Without a release the trailing point floats and is removed, so [A, B, C-floating]
		// becomes [A, B], and with the flag cleared B now follows the cursor.
		if (!isButtonUp)
			newShape.RemoveLastPoint();
		newShape.Invalidate();
		mTool.ProcessCount--;

		// Nothing left to undo drops the whole command, so no empty spline is committed.
		if (newShape.Points.Count == 0 || mTool.ProcessCount <= 0)
			mTool.ModifyCommands.Clear();
		mTool.InvalidateView(false);
	}

	private void OnFinish() {
		if (mTool.ModifyCommands.Count != 0) {
			var newShape = ToolHelper.GetNewShape<SplineShape>(mTool, false);
			// The floating point is not part of the drawn result and is removed before UpdateShape
			// commits.
			if (!mIsButtonUp)
				newShape.RemoveLastPoint();
			mTool.UpdateShape();
			mTool.InvalidateView(true);
			mIsButtonUp = false;
		}
	}
}
