/*
 * Places paper-wide reference lines through a clicked point: one along the grid angle, one
 * perpendicular to it, or both. Every point event discards the queued commands and rebuilds the
 * lines from the current options, so only the latest point decides the result.
 */
using System.Drawing;
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard
{
    public class BaselineTool : IToolPlugin
    {
        private static readonly OptionItemSelector.SelectorItem[] lineTypes = {
            new OptionItemSelector.SelectorItem("cross", Resources.ToolOption_Baseline_Cross),
            new OptionItemSelector.SelectorItem("horizontal", Resources.ToolOption_Baseline_Horizontal),
            new OptionItemSelector.SelectorItem("vertical", Resources.ToolOption_Baseline_Vertical),
        };

        private readonly OptionItemSelector mLineType = new OptionItemSelector("LineType", lineTypes, "cross");
        private IToolPluginHost mTool;
        /// <summary>
        /// Offset in degrees added to the grid angle, applied only when checked.
        /// </summary>
        private OptionItemDouble mAngle = new OptionItemDouble("Angle", false, 0.0, false);
        private OptionItemBoolean mIsTemp = new OptionItemBoolean("IsTemp", false);
        /// <summary>
        /// Margin handed to the paper-wide line calculation when checked; zero otherwise.
        /// </summary>
        private OptionItemDouble mMargin = new OptionItemDouble("Margin", false, 20.0, false);

        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_Baseline;
        public string ToolTip => Resources.ToolTip_BaseLine;
        public Bitmap Icon => Resources.ic_tool_baseline_16;

        public ToolCategory ToolCategory => ToolCategory.LINE;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mLineType, Resources.ToolOption_Type, 80);
            mTool.AddOptionItem(mAngle, Resources.ToolOption_Angle, 80);
            mTool.AddOptionItem(mIsTemp, Resources.ToolOption_IsTempLine, 0);
            mTool.AddOptionItem(mMargin, Resources.ToolOption_Margin, 80);
        }

        public void OnActivated()
        {
            mTool.SetStatusMessage(Resources.ToolStatusMessage_BaseLine_Set);
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            mTool.ModifyCommands.Clear();

            // Example: grid angle 0 with a checked offset of 30 gives a horizontal line at 30
            // degrees and a vertical one at 120.
            var angle = mTool.GridAngle + (mAngle.IsChecked ? mAngle.Value : 0.0);
            var margin = mMargin.IsChecked ? mMargin.Value : 0.0;

            if (mLineType.Value == "cross" || mLineType.Value == "horizontal") {

                // Pole turns the angle, converted to radians, into a direction that
                // GetPaperWideLinePoints extends through p across the paper.
                var p1 = CadPoint.Pole(CadMath.DegToRad(angle));
                var pp = ToolHelper.GetPaperWideLinePoints(mTool, p, p1, margin);
                AddLine(pp);
            }

            // Not an else branch: the cross type passes both checks and so adds two lines.
            if (mLineType.Value == "cross" || mLineType.Value == "vertical") {

                var p1 = CadPoint.Pole(CadMath.DegToRad(angle + 90.0));
                var pp = ToolHelper.GetPaperWideLinePoints(mTool, p, p1, margin);
                AddLine(pp);
            }

            return true;
        }

        /// <summary>
        /// Adds a line only when exactly two end points came back; an array of any other length
        /// adds nothing.
        /// </summary>
        private void AddLine(CadPoint[] pa)
        {
            if (pa.Length == 2) {
                var l = new LineShape();
                l.P0.Set(pa[0]);
                l.P1.Set(pa[1]);

                mTool.ApplyAttributes(l, 100);

                if (mIsTemp.IsChecked) {
                    // Temporary lines keep their applied style and additionally get bit 4096 set
                    // in the line style flag.
                    l.LineStyle.Flag |= 4096;
                }

                mTool.ModifyCommands.Add(new NewShapeCommand(l));
            }
        }
    }
}
