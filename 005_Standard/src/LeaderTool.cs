/*
 * Builds a leader shape from clicks. OnSetPoint gets the shape through ToolHelper.GetNewShape,
 * which seeds a new shape with the clicked point, then applies host attributes, copies the text
 * option into it and moves its last vertex to the cursor. The option panel holds a text field and
 * a settings button, and the matching context-menu action opens the host's style dialog.
 * Initialize must run before the other hooks, because they all use the host it stores.
 */
using System;
using CadMath2D;
using PreCad;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;

namespace Standard
{
    public class LeaderTool : IToolPlugin
    {
        private IToolPluginHost mTool;
        /// <summary>
        /// The text commits on focus loss or Enter, not on each keystroke. OnSetPoint reads it on
        /// every call, so a committed edit shows up on the leader being drawn.
        /// </summary>
        private readonly OptionItemText mText = new("text", "text", isCommitOnLostFocus: true, isCommitOnTextChanged: false, isCommitOnEnterPressed: true);

        /// <summary>
        /// One command name identifies both the settings option button and the context-menu action
        /// that opens the style dialog.
        /// </summary>
        private const string CmdSetting = "ToolOption_Setting";

        /// <inheritdoc/>
        public string Name => GetType().Name;

        /// <inheritdoc/>
        public string DisplayName => Properties.Resources.ToolName_Leader;

        public string ToolTip => Properties.Resources.ToolTip_Leader;

        /// <inheritdoc/>
        public ToolCategory ToolCategory => ToolCategory.DIMENSION;

        /// <inheritdoc/>
        public System.Drawing.Bitmap Icon => Properties.Resources.ic_tool_leader;

        /// <inheritdoc/>
        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        /// <inheritdoc/>
        public void OnActivating()
        {
            mTool.AddOptionItem(mText, "Text");
            var ob = new OptionItemButton(CmdSetting, Properties.Resources.ToolOption_ButtonOpen);
            mTool.AddOptionItem(ob, Properties.Resources.ToolOption_Settings, 80);
        }

        /// <inheritdoc/>
        public void OnActivated()
        {
            mTool.SetStatusMessage(Properties.Resources.ToolStatusMessage_Leader_Set, "");
        }

        /// <inheritdoc/>
        public ContextMenuAction[] GetContextMenuActions()
        {
            return new[]
                   {
                       new ContextMenuAction(CmdSetting, () => true, () =>
                                                                     {
                                                                         mTool.OpenStyleSettingDialog(1100);
                                                                     })
                   };
        }

        /// <inheritdoc/>
        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // The flag tells GetNewShape whether the button was released. The initializer adds the
            // first vertex only to a shape it creates. A null result ends handling with true, the
            // same value returned when the leader is complete.
            var shape = ToolHelper.GetNewShape<LeaderShape>(mTool, buttonAction == ButtonAction.Up, s =>
                                                                                                   {
                                                                                                       s.Points.Add(p.Copy());
                                                                                                   });
            if (shape == null)
            {
                return true;
            }
            // These numeric arguments are passed to the host unchanged and are not interpreted
            // here.
            mTool.ApplyAttributes(shape, 100, 2000, 1100, 300);
            shape.Text = mText.Value;
            // Points[^1] is the trailing vertex. After the first click the points are [A, A], and
            // a call at cursor B turns them into [A, B], so the tail follows the pointer.
            shape.Points[^1].Set(p);
            shape.Invalidate();
            // A click fixes the current vertex; a new trailing vertex is added only on the first
            // step so the cursor has one to drag, and the click after it completes the leader.
            if (buttonAction == ButtonAction.Up)
            {
                // 2回目のクリックの場合は、1ポイントは必ずつながっているはずなので接点を追加しない
                if (mTool.ProcessCount >= 1)
                {
                    return true;
                }
                shape.Points.Add(p.Copy());
            }
            // False keeps the tool's process open for the next point.
            return false;
        }
    }
}
