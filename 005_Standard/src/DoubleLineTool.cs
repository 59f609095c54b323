/*
 * Draws a double line from clicked points. The first press creates three polyline commands in
 * ModifyCommands: the centre, one side and the other side. After every change MakeLines rebuilds
 * all three from mPoints, whose last entry follows the cursor. OnFinish, reached through OK or a
 * right-button release, drops that cursor point and the centre command, so only the offset lines
 * are committed. DoCancel steps back one point instead.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;

namespace Standard
{
	public class DoubleLineTool : IToolPlugin
	{
		PreCad.Plugin.IToolPluginHost mTool;


		// Status
		readonly List<CadPoint> mPoints = new List<CadPoint>();
		readonly List<CadPoint> mTmp    = new List<CadPoint>();
		PolylineShapeOptions mOptions   = new(PolylineShapeOptions.Options.Angle | PolylineShapeOptions.Options.Length | PolylineShapeOptions.Options.Polyline);
		OptionItemDouble     mGap       = new("Gap", 25.0, true);
		OptionItemSelector   mTerminal  = new("Terminal", terminals, "open");


		public DoubleLineTool()
		{
		}

		// IToolPlugin methods.
		public string		 Name                   => GetType().Name;
		public string        DisplayName            => Standard.Properties.Resources.ToolName_DoubleLine;
		public string        ToolTip                => Standard.Properties.Resources.ToolTip_DoubleLine;
		public ToolCategory ToolCategory           => ToolCategory.LINE;
		public Bitmap        Icon                   => Standard.Properties.Resources.ic_tool_doubleline;

		public void Initialize(PreCad.Plugin.IToolPluginHost tool)
		{
			mTool = tool;
		}
		public void OnActivating()
		{
			mTool.AddOptionItem(mGap, Properties.Resources.ToolOption_Gap, 80, "");
			mTool.AddShapeOptions(mOptions);
			mTool.AddOptionItem(mTerminal, Properties.Resources.ToolOption_Terminal, 80, "");
			mTool.AddOptionItem(new OptionItemButton("EditOk", "OK"), Properties.Resources.ToolOption_Finish, 80, "");
		}

		private static readonly OptionItemSelector.SelectorItem[] terminals = new OptionItemSelector.SelectorItem[]
		{
			new OptionItemSelector.SelectorItem( "open",     Properties.Resources.ToolOption_Type_Open),
			new OptionItemSelector.SelectorItem( "close",    Properties.Resources.ToolOption_Type_Close),
			new OptionItemSelector.SelectorItem( "terminate",Properties.Resources.ToolOption_Type_Terminate)
		};

		public void OnActivated()
		{
			mTool.SetStatusMessage(Standard.Properties.Resources.ToolStatusMessage_DoubleLine, "");
		}
	
		public void GetContextMenuItems(IList<ContextMenuItem> menus)
		{
			menus.Add(mTool.CreateOkCommandMenuItem());
		}
		
		public ContextMenuAction[] GetContextMenuActions()
		{
			// OK needs more than two entries in mPoints, that is at least two fixed vertices plus
			// the cursor point, while Cancel needs only one.
			return new ContextMenuAction[]
			{
				new ContextMenuAction("EditOk",
					()=>mPoints.Count>2, () =>
					{
						OnFinish();
			    	}),
				new ContextMenuAction("EditCancel",
					()=>mPoints.Count>0,()=> 
					{
						DoCancel();
					})
			};
		}
		private void DoCancel()
		{
			// Removing the newest entry and lowering ProcessCount steps back one vertex. Once
			// nothing is left the previews are dropped; otherwise they are rebuilt from the
			// shorter list.
			mPoints.RemoveAt(mPoints.Count - 1);
			mTool.ProcessCount--;
			if (mPoints.Count == 0 || mTool.ProcessCount <= 0) {
				mTool.ModifyCommands.Clear();
			} else {
				MakeLines();
			}
			mTool.InvalidateView(false);
		}



		public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			if(buttonAction == ButtonAction.RButtonUp) {
				OnFinish();
				return false;
			}
			// With no pending commands the tool is idle. Only a button press starts a new line,
			// and any other action returns true.
			if (mTool.ModifyCommands.Count == 0) {
				if (buttonAction == ButtonAction.Down) {
					mTool.ModifyCommands.Add(new NewShapeCommand(new PolylineShape()));
					mTool.ModifyCommands.Add(new NewShapeCommand(new PolylineShape()));
					mTool.ModifyCommands.Add(new NewShapeCommand(new PolylineShape()));
					mPoints.Clear();
					mPoints.Add(p.Copy());
				} else {
					return true;
				}
			}
			// A release fixes the current point and appends a fresh copy that later moves track.
			// Other actions only move that last entry.
			if(buttonAction == ButtonAction.Up) {
				if (mPoints.Count == 0) {
					mPoints.Add(p.Copy());
				}
				mPoints.Add(p.Copy());
			}
			else {
				if (mPoints.Count == 0) {
					return false;
				}
				mPoints[^1].Set(p);
			}
			if (key.HasFlag(ModifierKey.Shift)) {
				ToolHelper.GetOrthogonalLastPoint(mPoints, p);
			}

			if (mPoints.Count >= 2) {
				p = mTool.GetRestrictedPoint(
					mPoints[^2], mPoints[^1],
					mTool.DocToPaper(mOptions.Length, true),
					mOptions.Length.IsChecked, mOptions.Angle.Value, mOptions.Angle.IsChecked);

				mPoints[^1].Set(p);
				MakeLines();
			}
			return false;
		}
		private void MakeLines()
		{
			if (mTool.ModifyCommands.Count == 0) {
				return;
			}
			var shapes = new PolylineShape[3] { (PolylineShape)mTool.ModifyCommands[0].GetNewShape(),
												(PolylineShape)mTool.ModifyCommands[1].GetNewShape(),
												(PolylineShape)mTool.ModifyCommands[2].GetNewShape() };
			foreach (var p in shapes) {
				mTool.ApplyAttributes(p, new int[] { 100 });
				p.ClearPoints();
				p.Invalidate();
			}
			// Degenerate works on a separate list, so removing entries there leaves the count of
			// mPoints unchanged.
			mTmp.Clear();
			foreach (var p in mPoints) { 
				mTmp.Add(p);
			}
			PolylineHelper.Degenerate(mTmp, false, true);
			if (mTmp.Count < 2) {
				return;
			}
			var gap = mGap.Value <= 0 ? 0 : mTool.DocToPaper(mGap, true) * 0.5;
			for(int i = 0; i < mTmp.Count; i++) {
				var prev = (i == 0) ? mTmp[^1] : mTmp[i - 1];
				var curr = mTmp[i];
				var next = (i == mTmp.Count - 1) ? mTmp[0] : mTmp[i + 1];

				var prevDir = curr - prev;
				var nextDir = next - curr;
				// prevDir and nextDir become unit normals of the incoming and outgoing segments.
				prevDir.Unit();
				prevDir.Rotate90();
				nextDir.Unit();
				nextDir.Rotate90();

				// Open ends have no real neighbour. This covers every mode except close, and any
				// two-point line. The missing neighbour is replaced by a point one normal away and
				// its normal is zeroed, so the cross point below reduces to the endpoint pushed
				// straight out by the gap.
				if(mTerminal.Value != "close" || mTmp.Count == 2) {
					if (i == 0) {
						prev = curr + nextDir;
						prevDir.Set(0, 0);
					}

					if (i == mTmp.Count - 1) {
						next = curr + prevDir;
						nextDir.Set(0, 0);
					}
				}
				shapes[0].AddPoint(curr);
				// Parallel or reversed segments give no usable cross point, so the vertex is
				// offset directly along the incoming normal. Otherwise the two offset segment
				// lines are intersected to form the corner.
				if (CadMath.FloatEQ(System.Math.Abs(CadPoint.Dot(prevDir,nextDir)), 1)) {
					shapes[1].AddPoint(curr + prevDir * gap);
					shapes[2].AddPoint(curr - prevDir * gap);
				}
				else {
					var cp1 = CrossPointHelper.GetCrossPoint(prev + prevDir * gap, curr + prevDir * gap,
															curr + nextDir * gap, next + nextDir * gap);
					var cp2 = CrossPointHelper.GetCrossPoint(prev - prevDir * gap, curr - prevDir * gap,
															curr - nextDir * gap, next - nextDir * gap);

					shapes[1].AddPoint(cp1.P);
					shapes[2].AddPoint(cp2.P);
				}
			}
			switch (mTerminal.Value) {
			case "close":		foreach (var s in shapes)	s.IsClosed = true;		break;
			// Terminate appends the reversed third polyline to the second and closes it, giving
			// one outline capped at both ends. The emptied third polyline is removed in OnFinish.
			case "terminate":	foreach (var p in shapes[2].Points.Reverse())	shapes[1].AddPoint(p);
								shapes[2].ClearPoints(); 
								shapes[0].IsClosed = false;
								shapes[1].IsClosed = true;
								break;
			default:			foreach (var s in shapes)	s.IsClosed = false;		break;
			}
		}

		public bool OnProcessCountChanged(int oldValue, int newValue)
		{
			// The anchor marks the last fixed vertex, which is the second-to-last entry because
			// the last one follows the cursor.
			if(mPoints.Count > 0 && mPoints.Count >= 2) {
				mTool.SetAnchorPoint(mPoints[^2]);
				return true;
			} else {
				mTool.HideAnchorPoint();
			}
			return true;
		}

		private void OnFinish()
		{
			if(mTool.ModifyCommands.Count == 0) {
				return;
			}
			if(mPoints.Count > 1) {
				mPoints.RemoveAt(mPoints.Count - 1);
				MakeLines();
			}
			// Removing index 0 discards the centre polyline, leaving only the two offset lines.
			mTool.ModifyCommands.RemoveAt(0);

			// Without the polyline option, both offset polylines are broken into segment shapes
			// that replace the commands.
			if(!mOptions.IsPolylineEnable) {
				var l = (PolylineShape)mTool.ModifyCommands[0].GetNewShape();
				var r = (PolylineShape)mTool.ModifyCommands[1].GetNewShape();
				var Segments = new List<CadShape>();
				l.GetShapeSegment(mTool.DrawContext, Segments, ShapeSegment.SHAPESEGMENT_NONE);
				r.GetShapeSegment(mTool.DrawContext, Segments, ShapeSegment.SHAPESEGMENT_NONE);

				mTool.ModifyCommands.Clear();
				foreach (var s in Segments) {
					mTool.ModifyCommands.Add(new NewShapeCommand(s, null));
				}
			}
			else if(mTerminal.Value == "terminate") {
				// After the removal above, index 1 is the third polyline that terminate mode
				// emptied.
				mTool.ModifyCommands.RemoveAt(1);
			}
			mTool.UpdateShape();
			mTool.InvalidateView(true);

			mPoints.Clear();
		}
	}
}
