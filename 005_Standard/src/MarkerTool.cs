/*
 * Places marker shapes at clicked points. OnSetPoint asks ToolHelper.GetNewShape for a
 * MarkerShape, applies host attributes, sets an extra line-style flag bit when the IsTemp option
 * is checked, and then sets the marker's position and angle. The option panel offers the angle,
 * the IsTemp checkbox, which starts checked, and a settings button. The matching context-menu
 * action opens the host's style dialog.
 */
using CadMath2D;
using PreCad;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;

namespace Standard
{
    public class MarkerTool : IToolPlugin
    {
        private IToolPluginHost mTool;
        private readonly OptionItemDouble mAngle = new("Angle", 0);
        private readonly OptionItemBoolean mIsTemp = new("IsTemp", true);
        private const string CmdSetting = "ToolOption_Setting";

        /// <inheritdoc/>
        public string Name => GetType().Name;

        /// <inheritdoc/>
        public string DisplayName => Properties.Resources.ToolName_Marker;

        public string ToolTip => Properties.Resources.ToolTip_Marker;

        /// <inheritdoc/>
        public ToolCategory ToolCategory => ToolCategory.UNCATEGORIZED;

        /// <inheritdoc/>
        public System.Drawing.Bitmap Icon => Properties.Resources.ic_tool_marker;

        /// <inheritdoc/>
        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        /// <inheritdoc/>
        public void OnActivating()
        {
            mTool.AddOptionItem(mAngle, Properties.Resources.ToolOption_Angle, 80);
            mTool.AddOptionItem(mIsTemp, Properties.Resources.ToolOption_IsTemp, 80);
            var ob = new OptionItemButton(CmdSetting, Properties.Resources.ToolOption_ButtonOpen);
            mTool.AddOptionItem(ob, Properties.Resources.ToolOption_Settings, 80);
        }

        /// <inheritdoc/>
        public void OnActivated()
        {
            mTool.SetStatusMessage(Properties.Resources.ToolStatusMessage_Marker, "");
        }

        /// <inheritdoc/>
        public ContextMenuAction[] GetContextMenuActions()
        {
            return new[]
                   {
                       new ContextMenuAction(CmdSetting, () => true, () =>
                                                                     {
                                                                         mTool.OpenStyleSettingDialog(600);
                                                                     })
                   };
        }

        /// <inheritdoc/>
        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // No initializer is passed, so the position is set below instead. A null result
            // returns false and leaves the point unused.
            var shape = ToolHelper.GetNewShape<MarkerShape>(mTool, buttonAction == ButtonAction.Up);
            if (shape == null)
            {
                return false;
            }
            shape.Invalidate();
            mTool.ApplyAttributes(shape, 600, 100);
            if (mIsTemp.IsChecked)
            {
                // The bit is ORed in only when the box is checked. An unchecked box leaves
                // whatever value the flag already holds.
                shape.LineStyle.Flag |= 4096;
            }

            shape.P0.Set(p);
            // The option angle is added to the grid angle. An option of 30 with a grid angle of 15
            // gives 45.
            shape.Angle = mAngle.Value + mTool.GridAngle;

            // True is returned after each marker is placed.
            return true;
        }
    }
}
