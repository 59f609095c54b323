/*
 * Draws a closed regular polygon as a polyline shape in two steps: the first point fixes the
 * anchor, and the second sets the size and direction. Checked length or angle options override the
 * values taken from the points. The side count and placement mode go to
 * PolylineHelper.CreatePolygon, which rebuilds the points on every call. The context menu and
 * OnCommand use the same command strings to switch the mode and polyline options.
 */
using PreCad.Document;
using PreCad.UI.ToolControl;
using PreCad.ViewModel;
using PreCad.Shape;
using System.Collections.Generic;
using CadMath2D;

using PreCad.Properties;

namespace PreCad.Tool
{
#nullable disable
	internal class NPolygonTool : DrawTool
	{
		/// <summary>
		/// mP[0] is the anchor point and mP[1] the latest point.
		/// </summary>
		readonly CadPoint[] mP = new CadPoint[2];
		readonly OptionItemDouble mLength = new OptionItemDouble("Length", false, 50, true);
		readonly OptionItemDouble mAngle = new OptionItemDouble("Angle", false, 0, false);
		readonly OptionItemBoolean mPolyline = new OptionItemBoolean("Polyline");
		readonly OptionItemSelector mMode = new OptionItemSelector("Mode", modes, "vertex");
		readonly OptionItemSelectableText mSides = new OptionItemSelectableText("Sides", sides, "5");

		static readonly OptionItemSelector.SelectorItem[] modes = 
		[
			new ("vertex", "center->vertex"),
			new ("side", "center->side"),
			new ("bottom", "bottom side"),
		];
		static readonly string[] sides = ["3", "4", "5", "6", "7", "8", "9", "10"];

		public override string StatusMessageSet { get => PreCad.Properties.Resources.ToolStatusMessageSet_NPolygon; }
		protected override void OnActivating()
		{
			base.OnActivating();
			DrawController.AddOptionItem(mSides, PreCad.Properties.Resources.ToolOption_Sides, 80);
			DrawController.AddOptionItem(mLength, PreCad.Properties.Resources.ToolOption_Length, 80);
			DrawController.AddOptionItem(mAngle, PreCad.Properties.Resources.ToolOption_Angle, 80);
			DrawController.AddOptionItem(mPolyline, PreCad.Properties.Resources.ToolOption_Polyline, 80);
			DrawController.AddOptionItem(mMode, PreCad.Properties.Resources.ToolOption_Mode, 100);
		}
		public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			var shape = GetNewShape<PolylineShape>(buttonAction == ButtonAction.Down);
			if( shape == null) {
				return false;
			}
			shape.IsClosed = true;
			shape.Invalidate();
			ApplyAttributes(shape,[100, 2000]);
			// Slots from ProcessCount onward take p. At step 0 both slots take it, and at step 1
			// only mP[1] follows the cursor.
			for (var i = ProcessCount; i < 2; i++) {
				mP[i] = p.Copy();
			}
			double w = 0, angle = 0;
			// With both length and angle fixed, one point defines the whole polygon, so releasing
			// the button at step 0 moves straight to step 1.
			if(ProcessCount == 0 &&  mLength.IsChecked && mAngle.IsChecked && buttonAction == ButtonAction.Up ) {
				ProcessCount++;
			}
			if( ProcessCount == 1) {
				// mP[1] equals p here. For example, points (0,0) and (3,4) give w = 5.
				w = (mP[1] - mP[0]).Hypot();
				angle = (p - mP[0]).GetAngle();
				DrawController.SupportLine.SetLine(mP[0], mP[1], true);
			}
			// Overrides also apply at step 0, where w and angle would otherwise stay 0.
			if( mLength.IsChecked ) {
				w = DrawController.DocToPaper(mLength, true);
			}
			if(mAngle.IsChecked) {
				// Degrees plus the grid angle, converted to radians.
				angle = CadMath.DegToRad(mAngle.Value + GridAngle);
			}
			// Text that does not parse, such as "x", falls back to a triangle.
			if (!int.TryParse(mSides.Value, out var n)) {
				n = 3;
			}
			var points = PolylineHelper.CreatePolygon(n, mP[0], w, angle, mMode.Value);
			// Points are cleared first so that the preview always matches the current cursor.
			shape.ClearPoints();
			foreach(var pp in points) {
				shape.AddPoint(pp);
			}
			// Reports completion only once the second step is reached.
			return ProcessCount >= 1;
		}
		public override void GetContextMenuItems(IList<ContextMenuItem> menus)
		{
			base.GetContextMenuItems(menus);
			menus.Add(new ContextSubMenuItem(Resources.ToolOption_Mode, new ContextMenuItem[]
			{
				new ContextCheckableMenuItem("Option::Vertex", "center->vertex", ()=> {return mMode.Value == "vertex"; }, null),
				new ContextCheckableMenuItem("Option::Side", "center->side", ()=> {return mMode.Value == "side"; }, null),
				new ContextCheckableMenuItem("Option::Bottom", "bottom side", ()=> {return mMode.Value == "bottom"; }, null),
			}, null));
			menus.Add(new ContextSubMenuItem(Resources.ToolOption_Option, new ContextMenuItem[]
			{
				new ContextCheckableMenuItem("Option::Polyline", Resources.ToolOption_Polyline, ()=> {return mPolyline.IsChecked; }, null),
			}, null));
		}
		/// <summary>
		/// When checkOnly is true, the command is reported as handled without changing any option.
		/// Unknown commands fall through to the base tool.
		/// </summary>
		internal override bool OnCommand(string cmd, bool checkOnly)
		{
			switch (cmd) {
				case "Option::Polyline":
					if(!checkOnly) {
						mPolyline.IsChecked = !mPolyline.IsChecked;
					}
					return true;
				case "Option::Vertex":
					if( !checkOnly) {
						mMode.Value = "vertex";
					}
					return true;
				case "Option::Side":
					if (!checkOnly) {
						mMode.Value = "side";
					}
					return true;
				case "Option::Bottom":
					if (!checkOnly) {
						mMode.Value = "bottom";
					}
					return true;
				default:
					break;
			}
			return base.OnCommand(cmd, checkOnly);
		}

	}
#nullable enable
}
