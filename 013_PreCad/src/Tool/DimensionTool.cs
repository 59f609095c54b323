/*
 * Draws linear dimensions by collecting points over ProcessCount steps: two measured points, then
 * the dimension line position, then an optional text point. The chosen mode and the grid angle fix
 * the dimension direction, and the p0, p1, p2 and direction fields keep these values between
 * calls. With the continuous option, each finished dimension increments mCount. The next dimension
 * then starts from the previous second point and reuses the stored direction and line position. A
 * double-click cancels.
 */
using System.Collections.Generic;
using PreCad.Shape;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using PreCad.Properties;
using CadMath2D;
using System;

namespace PreCad.Tool
{
	internal class DimensionTool : DrawTool
	{
		private static readonly OptionItemSelector.SelectorItem[] mDimensionTypes =
		{
			new(
				"N",
				Resources.ToolOption_DimensionNormal),
			new(
				"H",
				Resources.ToolOption_DimensionHorizontal),
			new(
				"V",
				Resources.ToolOption_DimensionVertical),
			new(
				"VH",
				Resources.ToolOption_DimensionHV),
		};

		private readonly CadPoint p0 = new();
		private readonly CadPoint p1 = new();
		private readonly CadPoint p2 = new();
		private readonly CadPoint direction = new(0,1);
		/// <summary>
		/// Counts the dimensions finished in the current continuous chain; zero means the next
		/// shape starts from a fresh first point.
		/// </summary>
		private int mCount;

		private readonly OptionItemSelector mDimensionTypeId = new("DimensionTypeId", mDimensionTypes, "N");
		private readonly OptionItemBoolean mContinuous = new("Continuous",false);
		private bool mIsContinuous;
		private readonly DimensionShapeOptions mDimensionOptions = new(
			700,
				DimensionShapeOptions.Options.Center
				| DimensionShapeOptions.Options.Text
				| DimensionShapeOptions.Options.Tolerance
				| DimensionShapeOptions.Options.Settings);

		public override string StatusMessageSet
		{
			get { return Resources.ToolStatusMessageSet_Dimension; }
		}

		protected override void OnActivating()
		{
			base.OnActivating();
			DrawController.AddOptionItem(mDimensionTypeId, Resources.ToolOption_Mode, 80);
			DrawController.AddOptionItem(mContinuous, Resources.ToolOption_Continuous, 80);
			DrawController.AddShapeOptions(mDimensionOptions);
		}

		public override void OnActivated()
		{
			mCount = 0;
			base.OnActivated();
		}

		public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			mIsContinuous = mContinuous.IsChecked;
			if(buttonAction == ButtonAction.DoubleClick) {
				OnCommandCancel();
				return true;
			}
			DimensionShape? shape = GetNewShape<DimensionShape>(buttonAction == ButtonAction.Down);
			// If no new shape is returned while a chain is running, one is created here and
			// recorded as a new-shape command so the chain continues.
			if(shape is null) {
				if(mCount == 0) {
					return false;
				}
				shape = new DimensionShape();
				ModifyCommands.Add(new NewShapeCommand(shape));
			}
			shape.Invalidate();
			mDimensionOptions.ApplyOptions(DrawController, this, shape);
			if(SetPoint(shape, p, buttonAction, key)) {
				if(buttonAction == ButtonAction.Up) {
					// In a continuous chain the finished shape is counted; otherwise the count
					// resets to zero.
					mCount = mIsContinuous ? mCount + 1 : 0;
				}
				return true;
			}
			return false;
		}

		protected virtual bool SetPoint(DimensionShape s, CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			// Continues a chain: the new dimension measures from the previous second point p1 to
			// p, on the line through p2 along the stored direction.
			if(mCount > 0 && mIsContinuous && ProcessCount == 0) {
				s.Direction.Set(direction);
				CrossPointHelper.PerpPoint p0p = CrossPointHelper.GetPerpPoint(p1, p1 + direction, p2);
				s.P0.Set(p0p.P);
				CadPoint dp0 = p0p.P - p1;
				// The extension length is the distance from a measured point to its foot on the
				// dimension line. It is negative when that foot lies in the positive direction.
				s.ExtensionLine0 = dp0.Hypot();
				if(CadPoint.Dot(direction, dp0) > 0) {
					s.ExtensionLine0 = -s.ExtensionLine0;
				}
				CrossPointHelper.PerpPoint p1p = CrossPointHelper.GetPerpPoint(p, p + direction, p2);
				s.P1.Set(p1p.P);
				CadPoint dp1 = p1p.P - p;
				s.ExtensionLine1 = dp1.Hypot();
				if(CadPoint.Dot(direction, dp1) > 0) {
					s.ExtensionLine1 = -s.ExtensionLine1;
				}
				if(buttonAction == ButtonAction.Up) {
					p0.Set(p1);
					p1.Set(p);
					// The previous end point becomes the next start and the step moves to 2. A
					// false return leaves the text position to a later point.
					ProcessCount = 2;
					return SetTextPoint(s, p, true);
				}
				return false;
			}
			switch(ProcessCount) {
				case 0:
					s.P0.Set(p);
					s.P1.Set(p);
					s.Invalidate();
					p0.Set(p);
					p1.Set(p);
					break;
				// Second point: H and V fix the direction, and VH picks it from the cursor offset
				// in grid coordinates, with Ctrl inverting the choice. N leaves the direction for
				// step 2.
				case 1:
					double angle = CadMath.DegToRad(GridAngle);
					if(mDimensionTypeId.Value == "H") {
						direction.Set(0, 1);
					} else if(mDimensionTypeId.Value == "V") {
						direction.Set(1, 0);
					} else if(mDimensionTypeId.Value == "VH") {
						CadPoint d = p - p0;
						d.Rotate(-angle);
						if(key == ModifierKey.Ctrl ? Math.Abs(d.X) > Math.Abs(d.Y):Math.Abs(d.X) < Math.Abs(d.Y)) {
							direction.Set(1,0);
							DebugLog.Log(this, "A");
						} else {
							direction.Set(0,1);
							DebugLog.Log(this, "B");
						}
					}
					// Aligns the measured points along the direction. With H, a zero grid angle,
					// p0=(0,0) and p=(10,3), the direction is (0,1) and h=3, so P0=(0,3),
					// ExtensionLine0=-3 and the measured span is 10.
					if(mDimensionTypeId.Value != "N") {
						direction.Rotate(angle);
						double h = CadPoint.Dot(direction, p - p0);
						s.P0 = p0 + direction * h;
						s.ExtensionLine0 = -h;
						s.Direction.Set(direction);
					}
					p1.Set(p);
					s.P1.Set(p);
					break;
				case 2: {
					p2.Set(p);
					// In N mode the direction is perpendicular to P1-P0. Equal points give a zero
					// vector, so the process is reset instead.
					if(mDimensionTypeId.Value == "N") {
						CadPoint nd = (s.P1 - s.P0).UnitPoint();
						nd.Rotate90();
						if(nd.IsZero()) {
							ResetProcess(false);
							return false;
						}
						direction.Set(nd);
					}
					s.Direction.Set(direction);
					// Moves each end onto the line through p. With direction (0,1), p0=(0,0) and
					// p=(5,4), this gives P0=(0,4) and ExtensionLine0=-4.
					CrossPointHelper.PerpPoint p0p = CrossPointHelper.GetPerpPoint(p0, p0 + direction, p);
					s.P0.Set(p0p.P);
					CadPoint dp0 = p0p.P - p0;
					s.ExtensionLine0 = dp0.Hypot();
					if(CadPoint.Dot(direction, dp0) > 0) {
						s.ExtensionLine0 = -s.ExtensionLine0;
					}
					CrossPointHelper.PerpPoint p1p = CrossPointHelper.GetPerpPoint(p1, p1 + direction, p);
					s.P1.Set(p1p.P);
					CadPoint dp1 = p1p.P - p1;
					s.ExtensionLine1 = dp1.Hypot();
					if(CadPoint.Dot(direction, dp1) > 0) {
						s.ExtensionLine1 = -s.ExtensionLine1;
					}
					return SetTextPoint(s, p, true);
				}
				case 3:
					SetTextPoint(s, p, false);
					return true;
			}
			return false;
		}

		public override void GetContextMenuItems(IList<ContextMenuItem> menus)
		{
			base.GetContextMenuItems(menus);
			menus.Add(new ContextSubMenuItem(Resources.ToolOption_Mode, new ContextMenuItem[]
			{
				new ContextCheckableMenuItem("Option::N", Resources.ToolOption_DimensionNormal, () => {
					return mDimensionTypeId.Value == "N";
				}),
				new ContextCheckableMenuItem("Option::H", Resources.ToolOption_DimensionHorizontal, () => {
					return mDimensionTypeId.Value == "H";
				}),
				new ContextCheckableMenuItem("Option::V", Resources.ToolOption_DimensionVertical, () => {
					return mDimensionTypeId.Value == "V";
				}),
				new ContextCheckableMenuItem("Option::VH", Resources.ToolOption_DimensionHV, () => {
					return mDimensionTypeId.Value == "VH";
				})
			}));
			menus.Add(new ContextSubMenuItem(Resources.ToolOption_Option, new ContextMenuItem[]
			{
				new ContextCheckableMenuItem("Option::Continuous", Resources.ToolOption_Continuous, () => {
					return mContinuous.IsChecked;
				}),
				new ContextCheckableMenuItem("Option::TextCenter", Resources.ToolOption_Center, () => {
					return mDimensionOptions.IsCenterEnable;
				})
			}));
		}

		internal override bool OnCommand(string cmd, bool checkOnly)
		{
			// With checkOnly set, each command is only reported as handled and nothing is changed.
			switch(cmd) {
				case "Option::N":
					if(!checkOnly) {
						mDimensionTypeId.Value = "N";
					}
					return true;
				case "Option::H":
					if(!checkOnly) {
						mDimensionTypeId.Value = "H";
					}
					return true;
				case "Option::V":
					if(!checkOnly) {
						mDimensionTypeId.Value = "V";
					}
					return true;
				case "Option::VH":
					if(!checkOnly) {
						mDimensionTypeId.Value = "VH";
					}
					return true;
				case "Option::Continuous":
					if(!checkOnly) {
						mContinuous.IsChecked = !mContinuous.IsChecked;
					}
					return true;
				case "Option::TextCenter":
					if(!checkOnly) {
						mDimensionOptions.IsCenterEnable = !mDimensionOptions.IsCenterEnable;
					}
					return true;
			}
			return base.OnCommand(cmd, checkOnly);
		}

		/// <summary>
		/// TextPosition is the signed fraction along P0-P1 at the cursor's foot on that line.
		/// P0=(0,0), P1=(10,0) and p=(15,3) give 1.5, and a zero-length span gives 0. Centered text
		/// always uses 0.5, while enableCenterOnly returns false instead of placing the text.
		/// </summary>
		private bool SetTextPoint(DimensionShape s, CadPoint p, bool enableCenterOnly)
		{
			if(mDimensionOptions.IsCenterEnable) {
				s.TextPosition = 0.5f;
				return true;
			}
			if(enableCenterOnly) {
				return false;
			}
			CrossPointHelper.PerpPoint pp = CrossPointHelper.GetPerpPoint(s.P0, s.P1, p);
			CadPoint d = s.P1 - s.P0;
			CadPoint d2 = pp.P - s.P0;
			if(CadMath.FloatEQ(d.Hypot() * d2.Hypot(), 0)) {
				s.TextPosition = 0;
			} else {
				s.TextPosition = (float)(Math.Sign(CadPoint.Dot(d, d2)) * d2.Hypot() / d.Hypot());
			}
			return true;
		}
	}
}
