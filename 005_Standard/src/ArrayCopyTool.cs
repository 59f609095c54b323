/*
 * Copies or moves the selected shapes as a grid aligned with the grid angle, optionally staggered.
 * After selecting, a right-button release fixes a basis point. The first click then fixes where
 * the grid starts, and the second sets the spacing, either from the cursor or from the fixed
 * spacing options. Every OnSetPoint call clears ModifyCommands and adds a shifted clone of each
 * selected shape for every grid cell.
 */
using System;
using PreCad;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using Standard.Properties;
using CadMath2D;

namespace Standard {
	public class ArrayCopyTool : IToolPlugin {
		public string Name => GetType().Name;
		public string DisplayName => Resources.ToolName_ArrayCopy;
		public string ToolTip => Resources.ToolTip_ArrayCopy;
		public ToolCategory ToolCategory => ToolCategory.TRANSFORM;
		public System.Drawing.Bitmap Icon => Resources.ic_tool_arraycopy_16;

		/// <summary>
		/// Grid origin: follows the cursor until the first click, then stays put.
		/// </summary>
		private CadPoint mP0 = new();

		private readonly OptionItemSelectableText mNumX = new("NumX", numbers, "5");
		private readonly OptionItemSelectableText mNumY = new("NumY", numbers, "5");
		private readonly OptionItemDouble mSpaceX = new("SpaceX", false, 50.0, true);
		private readonly OptionItemDouble mSpaceY = new("SpaceY", false, 50.0, true);
		private readonly OptionItemBoolean mStaggered = new("Staggered", false);
		private readonly OptionItemBoolean mCopy = new("Copy", false);

		private IToolPluginHost mTool;
		/// <summary>
		/// Set by OnRButtonUp. Shapes are shifted by mP0 minus this point, so this is the spot in
		/// the selection that lands on the grid origin.
		/// </summary>
		private CadPoint mBasis;
		private static readonly string[] numbers = new string[] { "2", "3", "4", "5", "6", "7", "8", "9", "10" };

		public void Initialize(IToolPluginHost tool) {
			mTool = tool;
		}

		public void OnActivating() {
			mTool.AddOptionItem(mNumX, Resources.ToolOption_Columns, 0, Resources.ToolTip_ArrayCopy_Column);
			mTool.AddOptionItem(mNumY, Resources.ToolOption_Rows, 0, Resources.ToolTip_ArrayCopy_Row);
			mTool.AddOptionItem(mSpaceX, Resources.ToolOption_ColumnSpacing, 80);
			mTool.AddOptionItem(mSpaceY, Resources.ToolOption_RowSpacing, 80);
			mTool.AddOptionItem(mStaggered, Resources.ToolOption_Staggered, 80);
			mTool.AddOptionItem(mCopy, Resources.ToolOption_Copy, 80, Resources.ToolTip_CopyTool_Copy);
		}

		public void OnActivated() {
			mTool.SetStatusMessage(Resources.ToolStatusMessage_ArrayCopy_Set, Resources.ToolStatusMessage_ArrayCopy_Sel);
			mTool.IsSelectMode = true;
			mTool.SelectType = SelectType.Preselect | SelectType.Entire | SelectType.Enclosed;
		}

		public bool OnRButtonUp(CadPoint p, ModifierKey key) {
			if(mTool.SelectedShapes.Count == 0) return false;

			mBasis = p.Copy();

			mTool.IsSelectMode = false;
			mTool.SetAnchorPoint(mBasis);

			return true;
		}

		public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) {
			// Counts that cannot be parsed, or are below 1, fall back to a single column or row.
			if(!int.TryParse(mNumX.Value, out var nx) || nx < 1) nx = 1;
			if(!int.TryParse(mNumY.Value, out var ny) || ny < 1) ny = 1;
			mTool.ModifyCommands.Clear();		

			
			if(mTool.ProcessCount == 0) {
				mP0.Set(p);
				mTool.SetSupportLine(mBasis, p);
			} else {
				mTool.SetAnchorPoint(mP0);
				mTool.SetSupportLine(mP0, p);
			}

			var radian = CadMath.DegToRad(mTool.GridAngle);
			// The cursor offset is turned into grid-aligned axes so that the X and Y spacing
			// follow the grid angle.
			var v = p - mP0;
			v.Rotate(-radian);

			var spx = 0.0;
			var spy = 0.0;

			if(nx > 1) {
				// Without a fixed spacing, the cursor marks the last column: nx 5 and v.X 100 give
				// a spacing of 25. A fixed spacing takes its direction from the sign of the cursor
				// offset, and becomes 0 while that offset is 0.
				spx = mSpaceX.IsChecked ? mTool.DocToPaper(mSpaceX, true) * Math.Sign(v.X) : v.X / (nx - 1);
			}
			

			if(ny > 1) {
				spy = mSpaceY.IsChecked ? mTool.DocToPaper(mSpaceY, true) * Math.Sign(v.Y) : v.Y / (ny - 1);
			}

			// Staggering adds a second grid one smaller in each direction, shifted by half a
			// pitch: a 3 × 3 grid gives 9 + 4 = 13 copies per shape.
			if(mStaggered.IsChecked) {
				Copy(nx, ny, spx, spy, 0, 0, radian);
				Copy(nx - 1, ny - 1, spx, spy, spx / 2, spy / 2, radian);
			} else {
				Copy(nx, ny, spx, spy, 0, 0, radian);
			}

			if(mTool.ProcessCount == 1 && buttonAction == ButtonAction.RButtonUp) {
				mTool.IsSelectMode = true;
				mTool.SelectedShapes.Clear();
				return true;
			}


			return false;
		}

		/// <summary>
		/// Places nx × ny clones of each selected shape. Each grid offset is rotated back from grid
		/// axes and added to the basis-to-origin shift, so cell (0,0) lands exactly at mP0.
		/// </summary>
		private void Copy(int nx, int ny, double pitchX, double pitchY, double offsetX, double offsetY, double angleRad) {
			var dv = mP0 - mBasis;

			for(var y = 0; y < ny; y++) {
				for(var x = 0; x < nx; x++) {

					foreach(var h in mTool.SelectedShapes) {
						var dp = new CadPoint(offsetX + pitchX * x, offsetY + pitchY * y);
						dp.Rotate(angleRad);

						var shape = h.Shape.Clone();
						shape.Offset(dp + dv);
						ToolHelper.AddForCopyTool(mTool, shape, h.Hit, mCopy.IsChecked);
					}
				}
			}
		}

	}
}
