using CadMath2D;
using PreCad.Plugin;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using PreCad.Shape;
using System.Drawing;
using System;

namespace Standard
{
    /// <summary>
    /// Freehand sketch tool that builds one polyline. A point is added only when it is at least the
    /// Space distance from the last point added.
    /// </summary>
    public class FreeHandTool : IToolPlugin
    {
        #region properties
        public string Name => GetType().Name;
        public string DisplayName => Properties.Resources.ToolName_FreeHand;
        public string ToolTip => Properties.Resources.ToolTip_FreeHand;
        public ToolCategory ToolCategory => ToolCategory.LINE;
        public Bitmap Icon => Properties.Resources.ic_tool_freehand;
        #endregion

        #region methods
        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mSpace, Properties.Resources.ToolOption_Space, 80, Properties.Resources.ToolTip_FreeHand_Space);
            mTool.AddOptionItem(mClose, Properties.Resources.ToolOption_Close, 80);
            mTool.AddOptionItem(mDisableSnap, Properties.Resources.ToolOption_DisableSnap);
        }

        public void OnActivated()
        {
            mTool.SetStatusMessage(Properties.Resources.ToolStatusMessage_FreeHand);
        }

        /// <summary>
        /// The press starts a new polyline whose first point is the press point and sets mP to it;
        /// the drag adds points and the release ends the stroke.
        /// Snapping is set again on every call so a change to the option applies mid-stroke.
        /// </summary>
        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            mTool.IsSnapEnable = !mDisableSnap.IsChecked;
            var shape = ToolHelper.GetNewShape<PolylineShape>(
                mTool,
                buttonAction == ButtonAction.Down,
                (s) => { mP = p.Copy(); s.AddPoint(p.Copy()); });
            if (shape != null)
            {
                // With the default Space of 2, a drag point 1.5 units from the last vertex is
                // ignored and one 2.5 units away adds a vertex.
                if (buttonAction == ButtonAction.Move && ((p - mP).Hypot() >= mSpace.Value))
                {
                    mP = p.Copy();
                    shape.AddPoint(p.Copy());
                    shape.Invalidate();
                }
                shape.IsClosed = mClose.IsChecked;
                mTool.ApplyAttributes(shape, PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE, PreCad.Shape.Style.ShapeAttribute.ATTR_STARTARROW_STYLE, PreCad.Shape.Style.ShapeAttribute.ATTR_ENDARROW_STYLE, PreCad.Shape.Style.ShapeAttribute.ATTR_FILL_STYLE);

                // The release ends the stroke. With fewer than two points the pending command is
                // dropped, so no one-point polyline is kept.
                if (buttonAction == ButtonAction.Up)
                {
                    if (shape.Points.Count < 2) mTool.ModifyCommands.Clear();
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region fields
        readonly OptionItemBoolean mClose = new OptionItemBoolean("Close", false);
        readonly OptionItemDouble mSpace = new OptionItemDouble("Space", 2, true);
        readonly OptionItemBoolean mDisableSnap = new OptionItemBoolean("DisableSnap", true);
        IToolPluginHost mTool;
        CadPoint mP;
        #endregion
    }
}
