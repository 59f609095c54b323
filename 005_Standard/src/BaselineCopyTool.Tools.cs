/*
 * Mirrors or rotates the selected shapes about a two-point baseline. The tool starts in selection
 * mode, and a right click with shapes selected leaves it. OnSetPoint then takes the baseline's
 * points and draws them as a support line. On a right-button release at the second point, each
 * selected shape gets one command: either a new transformed clone or a replacement of the hit
 * shape.
 */
using System;
using System.Drawing;
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard
{
    public class BaselineCopyTool : IToolPlugin
    {
        /// <summary>
        /// Baseline end points. Index 0 is fixed by the first point; index 1 keeps following later
        /// points.
        /// </summary>
        private readonly CadPoint[] mP = new CadPoint[2];
        /// <summary>
        /// When checked, transformed clones are added as new shapes; when unchecked, they replace
        /// the originals.
        /// </summary>
        private readonly OptionItemBoolean mCopy = new OptionItemBoolean("Copy", true);

        private readonly OptionItemSelector.SelectorItem[] copyType = new[] {
            new OptionItemSelector.SelectorItem("mirror", Resources.ToolOption_CopyType_Mirror),
            new OptionItemSelector.SelectorItem("h", Resources.ToolOption_CopyType_Horizontal),
            new OptionItemSelector.SelectorItem("v", Resources.ToolOption_CopyType_Vertical),
        };

        private readonly OptionItemSelector mCopyType;

        private IToolPluginHost mTool;

        public BaselineCopyTool()
        {
            mCopyType = new OptionItemSelector("CopyType", copyType, "mirror");
        }

        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_BaselineCopy;
        public ToolCategory ToolCategory => ToolCategory.TRANSFORM;
        public Bitmap Icon => Resources.ic_tool_baselinecopy_16;
        public string ToolTip => Resources.ToolTip_BaselineCopy;
        
        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mCopy, Resources.ToolOption_Copy, 80);
            mTool.AddOptionItem(mCopyType, Resources.ToolOption_BaselineType, 80);
        }

        public void OnActivated()
        {

            mTool.IsSelectMode = true;
            mTool.SelectType = SelectType.BaselineCopyTool;
            mTool.SetStatusMessage(Resources.ToolStatusMessage_BaselineCopy_Set, Resources.ToolStatusMessage_BaselineCopy_Sel);
        }

        /// <summary>
        /// Stays in selection mode while nothing is selected, so the baseline cannot be started
        /// without shapes.
        /// </summary>
        public bool OnRButtonUp(CadPoint p, ModifierKey key)
        {
            if (mTool.SelectedShapes.Count == 0) {
                return false;
            }

            mTool.IsSelectMode = false;

            return true;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {

            // Fills from ProcessCount up to index 1. At step 0 both ends take p, giving a
            // zero-length line; at step 1 only the second end moves, so the first point stays put.
            for (var i = mTool.ProcessCount; i < 2; i++) {
                mP[i] = p.Copy();
            }

            mTool.SetSupportLine(mP[0], mP[1]);

            if (mTool.ProcessCount == 1 && (buttonAction == ButtonAction.RButtonUp)) {

                var copyType = mCopyType.Value;

                switch (copyType) {
                    case "mirror":
                        foreach (var s in mTool.SelectedShapes) {

                            var ss = s.Shape.Clone();
                            // Reflects the clone across the line through the two baseline points.
                            ShapeHelper.Mirror(mTool.DrawContext, ss, mP[0], mP[1]);
                            if (mCopy.IsChecked) {
                                mTool.ModifyCommands.Add(new NewShapeCommand(ss));
                            } else {
                                mTool.ModifyCommands.Add(new ModifyShapeCommand(s.Hit, ss));
                            }
                        }
                        break;

                    case "h": {
                            // Rotating by minus the baseline angle about its first point lays the
                            // baseline on the x axis; a baseline at 30 degrees turns every clone
                            // by -30 degrees.
                            var d = (mP[1] - mP[0]).GetAngle();

                            foreach (var s in mTool.SelectedShapes) {

                                var ss = s.Shape.Clone();
                                ss.Rotate(mP[0], -d);
                                if (mCopy.IsChecked) {
                                    mTool.ModifyCommands.Add(new NewShapeCommand(ss));
                                } else {
                                    mTool.ModifyCommands.Add(new ModifyShapeCommand(s.Hit, ss));
                                }
                            }
                        }
                        break;

                    case "v": {
                            // Subtracting a quarter turn makes the rotation end on the y axis: a
                            // baseline at 30 degrees gives d of -60 degrees, so clones turn by +60
                            // and the baseline reaches 90.
                            var d = (mP[1] - mP[0]).GetAngle() - Math.PI / 2;

                            foreach (var s in mTool.SelectedShapes) {
                                var ss = s.Shape.Clone();
                                ss.Rotate(mP[0], -d);
                                if (mCopy.IsChecked) {
                                    mTool.ModifyCommands.Add(new NewShapeCommand(ss));
                                } else {
                                    mTool.ModifyCommands.Add(new ModifyShapeCommand(s.Hit, ss));
                                }
                            }
                        }
                        break;
                }

                // The next operation starts from a fresh pick; a copy type outside the three cases
                // queues nothing but still resets.
                mTool.IsSelectMode = true;
                mTool.SelectedShapes.Clear();

                return true;
            }

            return false;
        }
    }
}
