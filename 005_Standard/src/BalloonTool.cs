/*
 * Places a balloon whose text comes from the Text option, styled with the line, fill, balloon and
 * text attributes. Each OnSetPoint call keeps the last point on the cursor. The Settings option
 * button and the context menu both lead to the balloon style dialog.
 */
using PreCad;
using PreCad.Plugin;
using PreCad.Shape.Style;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using CadMath2D;
using Standard.Properties;

namespace Standard {
	/// <summary>
	/// Balloon callout on a two-point leader, as in LeaderTool: the first click fixes its start, the second its end.
	/// </summary>
	public class BalloonTool : IToolPlugin {
		public string Name => GetType().Name;
		public string DisplayName => Resources.ToolName_Balloon;
		public string ToolTip => Resources.ToolTip_Balloon;
		public ToolCategory ToolCategory => ToolCategory.DIMENSION;
		public System.Drawing.Bitmap Icon => Resources.ic_tool_balloon;

		/// <summary>
		/// The same id names the option button and the context menu action that opens the balloon
		/// style dialog.
		/// </summary>
		private const string CmdSetting = "ToolOption_Setting";

		private readonly OptionItemText mText = new("ToolOption_Text", "text", true, false, true, 2);
		private IToolPluginHost mTool;

		public void Initialize(IToolPluginHost tool) {
			mTool = tool;
		}

		public void OnActivating() {
			mTool.AddOptionItem(mText, "Text", 0);

			var btn = new OptionItemButton(CmdSetting, Resources.ToolOption_ButtonOpen);
			mTool.AddOptionItem(btn, Resources.ToolOption_Settings, 80);
		}

		public void OnActivated() {
			mTool.SetStatusMessage(Resources.ToolStatusMessage_Balloon_Set, "");
		}

		public ContextMenuAction[] GetContextMenuActions() {
			return new ContextMenuAction[] {
				new(CmdSetting, () => true, () => mTool.OpenStyleSettingDialog(ShapeAttribute.ATTR_BALLOON_STYLE)),
			};
		}

		public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key) {
			var s = ToolHelper.GetNewShape<BalloonShape>(mTool, buttonAction == ButtonAction.None, (s) => s.Points.Add(p.Copy()));
			if(s is null) return true;
			s.Invalidate();


			// The text is reread from the option on every call, so edits show up on the balloon
			// being placed.
			s.Text = mText.Value;
			mTool.ApplyAttributes(s, ShapeAttribute.ATTR_LINE_STYLE, ShapeAttribute.ATTR_FILL_STYLE, ShapeAttribute.ATTR_BALLOON_STYLE, ShapeAttribute.ATTR_TEXT_STYLE);
			// The last point tracks the cursor whichever button action triggered the call.
			s.Points[^1].Set(p);

			if(buttonAction == ButtonAction.Up) {
				// A click after the first point finishes the balloon; before that it adds a second
				// point instead.
				if(mTool.ProcessCount >= 1) return true;
				// Appending a copy leaves the fixed point behind, while the new last point follows
				// the cursor.
				s.Points.Add(p.Copy());
			} else {
				if(s.Points.Count > 0) {
					s.Points[^1].Set(p);
				}
			}

			return false;
		}


	}
}
