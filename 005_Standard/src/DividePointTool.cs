/*
 * Places marker shapes that split a shape or a span into equal parts. In "line" mode the host is
 * in select mode, and OnShapeSelected sends a picked line, arc or circle to ForLine, ForArc or
 * ForCircle; the arc and circle paths share DivideCircle. In "point" mode OnSetPoint builds the
 * same markers between two clicked points. Each marker gets its own NewShapeCommand in the host's
 * ModifyCommands and is styled through ApplyAttribute. The count comes from GetNumber.
 */
using System;
using System.Drawing;
using PreCad;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using CadMath2D;

namespace Standard
{
	public class DividePointTool : IToolPlugin
	{
		PreCad.Plugin.IToolPluginHost mTool;

		OptionItemBoolean		mIsTemp = new("IsTemp", true);
		private readonly OptionItemSelector mSelectedType;
		OptionItemSelectableText mDiv = new ("Div", numbers, "3");
		/// <summary>
		/// Start and end of the span in point mode. OnSetPoint refills them from the host's
		/// ProcessCount onward.
		/// </summary>
		CadPoint[]              mP = new CadPoint[2];

		private const string CmdSetting = "ToolOption_Setting";

		private static readonly OptionItemSelector.SelectorItem[] types = new OptionItemSelector.SelectorItem[]
		{
			new ("line",  Properties.Resources.ToolOption_Type_SelectLineAndCircle),
			new ("point", Properties.Resources.ToolOption_Type_Point2P),
		};


		static string[] numbers = new string[] 
		{
			"2",
			"3",
			"4",
			"5",
			"6",
			"7",
			"8",
			"9",
			"10",
		};
		
		public DividePointTool()
		{
			mSelectedType = new("Type", types, "line", SelectChanged);
		}


		// IToolPlugin methods.
		public string				 Name                    => GetType().Name;
		public string                DisplayName             => Standard.Properties.Resources.ToolName_DividePoint;
		public string                ToolTip                 => Standard.Properties.Resources.ToolTip_DividePoint;
		public ToolCategory          ToolCategory            => ToolCategory.TRANSFORM;
		public Bitmap                Icon                    => Standard.Properties.Resources.ic_tool_dividepoint;

		public void Initialize(IToolPluginHost tool)
		{
			mTool = tool;
		}
		public void OnActivating()
		{
			mTool.AddOptionItem(mSelectedType, Properties.Resources.ToolOption_Type, 120, "");
			mTool.AddOptionItem(mDiv, Properties.Resources.ToolOption_DividingNumber, 80, "");
			mTool.AddOptionItem(mIsTemp, Properties.Resources.ToolOption_IsTemp, 80, "");
			var but = new OptionItemButton(CmdSetting, Properties.Resources.ToolOption_ButtonOpen);
			mTool.AddOptionItem(but, Properties.Resources.ToolOption_Settings, 80, "");
		}

		public void OnActivated()
		{
			// Shape selection is only used for the "line" type, while "point" collects clicked
			// points instead.
			mTool.IsSelectMode = mSelectedType.Value == "line";
			mTool.SetStatusMessage("", Standard.Properties.Resources.ToolStatusMessage_DividePointTool_Sel);
		}
	
		public ContextMenuAction[] GetContextMenuActions()
		{
			return new ContextMenuAction[]
			{
				new ContextMenuAction(CmdSetting,
					()=>true, 
					() =>
					{
						mTool.OpenStyleSettingDialog(600);
			    	})
			};
		}

		private void SelectChanged(OptionItemSelector.SelectorItem item)
		{
			mTool.ResetProcess(true);
			mTool.IsSelectMode = mSelectedType.Value == "line";
		}

		public bool IsShapeSelectable(CadShape shape)
		{
			return shape is LineShape || shape is CircleShape;
		}

		private int GetNumber()
		{
			// Text that does not parse yields 0, so OnSetPoint draws nothing and OnShapeSelected
			// creates no markers.
			if(!int.TryParse(mDiv.Value, out int n)) {
				n = 0;
			}
			return n;
		}

		public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			// At ProcessCount 0 both ends take the current point. At 1 only the end moves, so the
			// first click stays fixed while the second follows the cursor.
			for(int i = mTool.ProcessCount; i< 2; i++) {
				mP[i] = p.Copy();
			}
			mTool.SetSupportLine(mP[0], mP[1]);
			mTool.ModifyCommands.Clear();

			int n = GetNumber();
			if (n > 0) {
				// Both endpoints are included. With n = 3 from (0,0) to (9,0), d is (3,0) and
				// markers land at x = 0, 3, 6 and 9.
				var d = (mP[1] - mP[0]) / n;
				for (int i = 0; i < n + 1; i++) {
					var marker = new MarkerShape();
					mTool.ModifyCommands.Add(new NewShapeCommand(marker));
					ApplyAttribute(marker);
					marker.P0.Set(mP[0] + d * i);
				}
			}
			// Returns true only on the button release that comes with one point already set.
			if (mTool.ProcessCount == 1 && buttonAction == ButtonAction.Up) {
				return true;
			}
			return false;
		}

		public bool OnShapeSelected(CadPoint p)
		{
			int n = GetNumber();
			// A divisor of 1 or less creates nothing, but the selection is still cleared and the
			// pick reported as handled.
			if(n > 1) { 
				var shape = mTool.SelectedShapes[0].Shape;
				switch(shape) {
				case LineShape line:	ForLine(line, n);			break;
				case ArcShape arc:		ForArc(arc, n);				break;
				case CircleShape circle:ForCircle(circle, p, n);	break;
				default:				return false;
				}
				mTool.UpdateShape();
			}
			mTool.SelectedShapes.Clear();
			return true;
		}

		private void ApplyAttribute(MarkerShape s)
		{
			// The host applies attribute sets 600 and 100 first. Bit 4096 is then ORed into the
			// line style flag when the temporary option is checked, leaving the other bits as they
			// are.
			mTool.ApplyAttributes(s, new int[] { 600, 100 });
			if (mIsTemp.IsChecked) {
				s.LineStyle.Flag |= 4096;
			}
		}
		private void ForLine(LineShape line, int n)
		{
			var d = (line.P1 - line.P0) / n;
			for (int i = 0; i < n + 1; i++) {
				var marker = new MarkerShape();
				mTool.ModifyCommands.Add(new NewShapeCommand(marker));
				ApplyAttribute(marker);
				marker.P0.Set(line.P0 + d * i);
			}
			mTool.UpdateShape();
			mTool.SelectedShapes.Clear();
		}
		private void ForCircle(CircleShape circle, CadPoint p, int n)
		{
			// A full turn is shared out, so n = 4 gives 90 degrees. Because there are n + 1
			// markers, the last one falls back onto the first.
			var unitAngle = 360.0 / n;
			// The pick point is moved into the circle's own frame: offset from the centre, rotated
			// back by the circle's angle, and with Y divided by Flatness. Its polar angle then
			// becomes the first division angle.
			var c = p - circle.P0;
			c.Rotate(-CadMath.DegToRad(circle.Angle));
			c.Y /= circle.Flatness;
			var a = CadMath.RadToDeg(c.GetAngle());
			DivideCircle(circle.P0, circle.Radius, circle.Flatness, circle.Angle, a, unitAngle, n);
		}
		private void ForArc(ArcShape arc, int n)
		{
			double da = arc.SweepAngle / n;
			double a0 = arc.StartAngle;
			DivideCircle(arc.P0, arc.Radius, arc.Flatness, arc.Angle, a0, da, n);
		}
		private void DivideCircle(CadPoint center, double radius, double flatness, double angle, double a0, double da, int n)
		{
			for (int i = 0; i < n + 1; i++) {
				var marker = new MarkerShape();
				mTool.ModifyCommands.Add(new NewShapeCommand(marker));
				ApplyAttribute(marker);
				var a = CadMath.DegToRad(a0 + da * i);
				// Each point is placed on the unrotated flattened circle first, then turned about
				// the centre by the shape's angle.
				var p = CadPoint.Pole(center, radius, flatness, a);
				p.Rotate(center, CadMath.DegToRad(angle));
				marker.P0.Set(p);
			}
		}
	}
}
