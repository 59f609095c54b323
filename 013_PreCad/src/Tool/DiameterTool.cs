/*
 * Places a diameter dimension on a circle or ellipse in two phases. In select mode only a
 * CircleShape can be picked, and once exactly one is selected the tool switches to point mode.
 * Each point then rebuilds the DiameterShape from that shape and the cursor. A button release
 * finishes the shape, clears the selection and returns to select mode.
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
	internal class DiameterTool : DrawTool
	{
		private readonly DimensionShapeOptions mDimensionOptions = new(
			800,
				DimensionShapeOptions.Options.Center
				| DimensionShapeOptions.Options.Text
				| DimensionShapeOptions.Options.Tolerance
				| DimensionShapeOptions.Options.Settings);

		public override string StatusMessageSet
		{
			get { return Resources.ToolStatusMessageSet_Diameter; }
		}
		public override string StatusMessageSelect
		{
			get { return Resources.ToolStatusMessageSel_Diameter; }
		}

		protected override void OnActivating()
		{
			base.OnActivating();
			DrawController.AddShapeOptions(mDimensionOptions);
		}

		public override void OnActivated()
		{
			IsSelectMode = true;
			base.OnActivated();
		}

		public override bool IsShapeSelectable(CadShape shape)
		{
			return shape is CircleShape;
		}

		protected override bool OnShapeSelected(CadPoint p)
		{
			// Only a single selection ends select mode, because SetPoint reads SelectedShapes[0]
			// and needs that shape in place.
			if(SelectedShapes.Count == 1) {
				IsSelectMode = false;
			}
			return false;
		}

		public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			DiameterShape? shape = GetNewShape<DiameterShape>(buttonAction == ButtonAction.None);
			if(shape == null) {
				return false;
			}
			shape.Invalidate();
			mDimensionOptions.ApplyOptions(DrawController, this, shape);

			if(SelectedShapes[0].Shape is CircleShape s) {
				DrawController.SetAnchorPoint(s.P0);
				// For a true circle, the diameter follows the cursor direction through the center.
				// For example, center (0,0), radius 5 and cursor (3,4) give d=(3,4), so P0=(-3,-4)
				// and P1=(3,4).
				if(CadMath.FloatEQ(s.Flatness, 1.0)) {
					CadPoint d = p - s.P0;
					d.Unit();
					d.Magnify(s.Radius);
					shape.P0.Set(s.P0 - d);
					shape.P1.Set(s.P0 + d);
				} else {
					// For an ellipse, the diameter snaps to one of its two axes. The axes are
					// built unrotated from Radius and Radius*Flatness, then rotated by Angle about
					// the center.
					double t = CadMath.DegToRad(s.Angle);
					CadPoint[] p0p1 = new[]
					{
						new CadPoint(s.P0.X - s.Radius, s.P0.Y),
						new CadPoint(s.P0.X + s.Radius, s.P0.Y),
						new CadPoint(s.P0.X, s.P0.Y - (s.Radius * s.Flatness)),
						new CadPoint(s.P0.X, s.P0.Y + (s.Radius * s.Flatness))
					};
					foreach(CadPoint p01 in p0p1) {
						p01.Rotate(s.P0, t);
					}
					CadPoint d0 = p0p1[1] - p0p1[0];
					CadPoint d1 = p0p1[3] - p0p1[2];
					d0.Unit();
					d1.Unit();
					CadPoint c = p - s.P0;
					// Picks the axis the cursor lies more along. Unrotated, a cursor offset of
					// (1,4) gives 1 against 4, so the second axis (entries 2 and 3) is used.
					if(Math.Abs(CadPoint.Dot(d0, c)) < Math.Abs(CadPoint.Dot(d1, c))) {
						shape.P0.Set(p0p1[2]);
						shape.P1.Set(p0p1[3]);
					} else {
						shape.P0.Set(p0p1[0]);
						shape.P1.Set(p0p1[1]);
					}
				}
				SetTextPoint(shape, p, mDimensionOptions.IsCenterEnable);
				// The release completes the shape and resets the tool for the next circle.
				if(buttonAction == ButtonAction.Up) {
					IsSelectMode = true;
					SelectedShapes.Clear();
					return true;
				}
			}
			return false;
		}
		public override void GetContextMenuItems(IList<ContextMenuItem> menus)
		{
			base.GetContextMenuItems(menus);
			menus.Add(new ContextSubMenuItem(Resources.ToolOption_Option, new ContextMenuItem[]
			{
				new ContextCheckableMenuItem("Option::TextCenter", Resources.ToolOption_Center, () => {
					return mDimensionOptions.IsCenterEnable;
				})
			}));
		}

		internal override bool OnCommand(string cmd, bool checkOnly)
		{
			// With checkOnly set, the command is only reported as handled and the option is not
			// toggled.
			if(cmd == "Option::TextCenter") {
				if(!checkOnly) {
					mDimensionOptions.IsCenterEnable = !mDimensionOptions.IsCenterEnable;
				}
				return true;
			}
			return base.OnCommand(cmd, checkOnly);
		}

		private static void SetTextPoint(DiameterShape s, CadPoint p, bool center)
		{
			if(center) {
				s.TextPosition = 0.5f;
			} else {
				DimensionShapeHelper.SetDimensionTextPoint(s, s.P0, s.P1, p);
			}
		}
	}
}
