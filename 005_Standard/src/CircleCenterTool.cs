/*
 * Draws center marks on selected circles and ellipses. Each selection immediately queues two
 * crossing segments through the center, sized by the chosen percentage of the radius. The marks
 * follow the shape's own angle; for a true circle they are also turned by the grid angle.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;
using System;
using System.Drawing;

namespace Standard
{
    public class CircleCenterTool : IToolPlugin
    {
        private static readonly string[] ratios = new string[] { "50", "80", "100", "110", "125", "150" };
        private readonly OptionItemSelectableText mRatio = new OptionItemSelectableText("Ratio", ratios, "110");

        private IToolPluginHost mTool;

        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_CircleCenter;

        public string ToolTip => Resources.ToolTip_CircleCenter;

        public ToolCategory ToolCategory => ToolCategory.LINE;

        public Bitmap Icon => Resources.ic_tool_circlecenter_16;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mRatio, Resources.ToolOption_RatioPercent, 80);
        }

        public void OnActivated()
        {
            mTool.IsSelectMode = true;
            mTool.SelectType = PreCad.Tool.SelectType.Register;
            mTool.SetStatusMessage("", Resources.ToolStatusMessage_CircleCenter_Sel);
        }

        public bool IsShapeSelectable(CadShape shape)
        {
            return shape is CircleShape;
        }

        public bool OnShapeSelected(CadPoint p)
        {
            // An unparsable or non-positive ratio falls back to 100 percent.
            if (double.TryParse(mRatio.Value, out double ratio) == false || ratio <= 0)
            {
                ratio = 100;
            }

            double ang = CadMath.DegToRad(mTool.GridAngle);
            foreach (PreCad.Tool.Helper.HitShape hs in mTool.SelectedShapes)
            {
                if (hs.Shape is CircleShape cs)
                {
                    // Half-lengths of the marks: a radius of 20 at 110 percent gives crx = 22, and
                    // a flatness of 0.5 then gives cry = 11.
                    double crx = cs.Radius * ratio / 100;
                    double cry = crx * cs.Flatness;
                    CadPoint p0 = cs.P0;
                    double csa = CadMath.DegToRad(cs.Angle);
                    LineShape muH = CreateLine(p0, crx, csa);
                    LineShape muV = CreateLine(p0, cry, csa + Math.PI * 0.5);

                    // Only shapes with flatness 1 get the extra grid rotation, so ellipse marks
                    // stay on the ellipse axes.
                    if (CadMath.FloatEQ(cs.Flatness, 1))
                    {
                        muH.Rotate(p0, ang);
                        muV.Rotate(p0, ang);
                    }

                    mTool.ModifyCommands.Add(new NewShapeCommand(muH));
                    mTool.ModifyCommands.Add(new NewShapeCommand(muV));
                }
            }

            // Selection is cleared once the commands are queued, so the next click starts a new
            // selection.
            mTool.SelectedShapes.Clear();
            mTool.UpdateShape();

            return true;
        }

        private LineShape CreateLine(CadPoint p0, double rx, double angle)
        {
            LineShape muH = new LineShape();
            mTool.ApplyAttributes(muH, PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE);
            muH.P0.X = p0.X - rx;
            muH.P0.Y = p0.Y;
            muH.P1.X = p0.X + rx;
            muH.P1.Y = p0.Y;
            muH.Rotate(p0, angle);

            return muH;
        }
    }
}
