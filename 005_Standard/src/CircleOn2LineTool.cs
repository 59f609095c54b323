/*
 * Places circles tangent to two selected shapes, each a line or a circle. Once two are picked, the
 * first stage computes candidate circles into mCircles and previews them, using either the fixed
 * radius or the cursor point. The second stage adds the candidate nearest the click, with the
 * current line and fill attributes. mCircles carries candidates from the first stage to the
 * second. It is cleared on activation, deactivation, finishing and errors.
 */
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using PreCad.Utility;
using Standard.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Standard
{
    public class CircleOn2LineTool : IToolPlugin
    {
        private readonly OptionItemDouble mRadius = new OptionItemDouble("Radius", false, 50, true);
        /// <summary>
        /// Candidate tangent circles. Each Make method clears this list before refilling it,
        /// because ConvertToShapes only appends.
        /// </summary>
        private readonly List<CircleShape> mCircles = new List<CircleShape>();

        private IToolPluginHost mTool;

        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_CircleOn2Line;

        public ToolCategory ToolCategory => ToolCategory.CIRCLE;

        public Bitmap Icon { get { return Resources.ic_tool_circleon2line; } }

        public string ToolTip => Resources.ToolTip_CircleOn2Line;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mRadius, Resources.ToolOption_Radius, 80);
        }

        public void OnActivated()
        {
            mTool.IsSelectMode = true;
            mTool.SetStatusMessage(Resources.ToolStatusMessage_CircleOn2Line_Set, Resources.ToolStatusMessage_CircleOn2Line_Sel);
            mCircles.Clear();
        }

        public void OnDeactivated()
        {
            mCircles.Clear();
        }

        public bool IsShapeSelectable(CadShape shape)
        {
            return shape is LineShape || shape is CircleShape;
        }

        public bool OnShapeSelected(CadPoint p)
        {
            // With two shapes selected, clicks go to OnSetPoint instead of selection.
            if (mTool.SelectedShapes.Count == 2)
            {
                mTool.IsSelectMode = false;
            }

            return false;
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // Preview commands are rebuilt from scratch on every call.
            mTool.ModifyCommands.Clear();

            try
            {
                if (mTool.ProcessCount == 0)
                {
                    // Dispatch by shape type. A line and a circle in either order both go to
                    // MakeCircleForLineCircle, with the line first.
                    CadShape us1 = mTool.SelectedShapes[0].Shape;
                    if (us1 is LineShape lineShape1)
                    {
                        CadShape us2 = mTool.SelectedShapes[1].Shape;
                        if (us2 is LineShape line2)
                        {
                            MakeCircleForLineLine(lineShape1, line2, p);
                        }
                        else if (us2 is CircleShape circleShape2)
                        {
                            MakeCircleForLineCircle(lineShape1, circleShape2, p);
                        }
                    }
                    else if (us1 is CircleShape circleShape1)
                    {
                        CadShape us2 = mTool.SelectedShapes[1].Shape;
                        if (us2 is LineShape linShape2)
                        {
                            MakeCircleForLineCircle(linShape2, circleShape1, p);
                        }
                        else if (us2 is CircleShape circleShape2)
                        {
                            MakeCircleForCircleCircle(circleShape1, circleShape2, p);
                        }
                    }

                    // Candidates whose radius reaches WindowHelper.COORDINATE_MAX are discarded;
                    // only the rest become preview commands.
                    mCircles.RemoveAll(x => x.Radius >= WindowHelper.COORDINATE_MAX);
                    if (mCircles.Count > 0)
                    {
                        foreach (var c in mCircles)
                        {
                            mTool.ModifyCommands.Add(new NewShapeCommand(c));
                        }
                    }

                    // A right release with no candidates abandons this pair and returns to
                    // selection. Otherwise false is returned and the candidates are kept.
                    if (buttonAction == ButtonAction.RButtonUp && mCircles.Count == 0)
                    {
                        mTool.IsSelectMode = true;
                        mTool.SelectedShapes.Clear();

                        return true;
                    }
                }
                else
                {
                    List<CircleParameter> ccs = new List<CircleParameter>();
                    foreach (CircleShape c in mCircles)
                    {
                        ccs.Add(c.GetCircleParameter());
                    }
                    // Index of the candidate nearest p; a negative result adds nothing.
                    int ln = CircleHelper.GetNearCircle(ccs, p);
                    if (ln >= 0)
                    {
                        CircleShape c = mCircles[ln];
                        // Attributes are applied only to the chosen circle; the first-stage
                        // preview adds candidates without this call.
                        mTool.ApplyAttributes(c, PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE, PreCad.Shape.Style.ShapeAttribute.ATTR_FILL_STYLE);
                        mTool.ModifyCommands.Add(new NewShapeCommand(c));
                    }

                    // A right release clears the candidates and ends; a left click only previews
                    // the choice.
                    if (buttonAction == ButtonAction.RButtonUp)
                    {
                        mCircles.Clear();
                        mTool.IsSelectMode = true;
                        mTool.SelectedShapes.Clear();

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors show their message, then reset the process, the candidates and select
                // mode, so the user picks shapes again.
                mTool.SetErrorMessage(ex.Message);
                mCircles.Clear();
                mTool.ResetProcess(true);
                mTool.IsSelectMode = true;
            }

            return false;
        }

        private void MakeCircleForLineLine(LineShape src1, LineShape src2, CadPoint p)
        {
            mCircles.Clear();

            CircleParameter[] cps;
            if (mRadius.IsChecked == true)
            {
                // Fixed radius converted through the host before it is passed to the helper.
                double rad = mTool.DocToPaper(mRadius, true);
                cps = CircleHelper.GetTangentialCircles(src1.P0, src1.P1, src2.P0, src2.P1, rad);

                if (cps.Length == 0)
                {
                    // #451対応: GetTangentialCirclesが0を返した場合

                    CadPoint v = src1.P1 - src1.P0;
                    // Second line's start point expressed in a frame where the first line runs
                    // along the X axis, so sv.Y is its perpendicular offset. For lines at y = 0
                    // and y = 20, a radius of 10 gives no circles and no error, while 15 throws.
                    CadPoint sv = (src2.P0 - src1.P0).RotatePoint(-v.GetAngle());
                    if (CadMath.FloatEQ(rad, Math.Abs(sv.Y) * 0.5))
                    {
                        // 2本の直線が平行であるパターン

                        // 何もしない
                    }
                    else
                    {
                        throw new ArithmeticException(Resources.ToolError_CouldNotCalculate);
                    }
                }
            }
            else
            {
                // Without a fixed radius, the cursor point p is passed to the helper instead.
                cps = CircleHelper.GetTangentialCircles(src1.P0, src1.P1, src2.P0, src2.P1, p);
            }

            ConvertToShapes(mCircles, cps);
        }

        private void MakeCircleForLineCircle(LineShape line1, CircleShape circle2, CadPoint p)
        {
            mCircles.Clear();

            CircleParameter[] cps;
            if (mRadius.IsChecked == true)
            {
                double rad = mTool.DocToPaper(mRadius, true);
                cps = CircleHelper.GetTangentialCircles(line1.P0, line1.P1, circle2.P0, circle2.Radius, rad);
            }
            else
            {
                cps = CircleHelper.GetTangentialCircles(line1.P0, line1.P1, circle2.P0, circle2.Radius, p);
            }

            ConvertToShapes(mCircles, cps);
        }

        private void MakeCircleForCircleCircle(CircleShape circle1, CircleShape circle2, CadPoint p)
        {
            mCircles.Clear();

            CircleParameter[] cps;
            if (mRadius.IsChecked == true)
            {
                double rad = mTool.DocToPaper(mRadius, true);
                cps = CircleHelper.GetTangentialCircles(circle1.P0, circle1.Radius, circle2.P0, circle2.Radius, rad);
            }
            else
            {
                cps = CircleHelper.GetTangentialCircles(circle1.P0, circle1.Radius, circle2.P0, circle2.Radius, p);
            }

            ConvertToShapes(mCircles, cps);
        }

        /// <summary>
        /// Wraps each parameter in a new CircleShape and appends it to dst; an empty array leaves
        /// dst unchanged.
        /// </summary>
        private void ConvertToShapes(List<CircleShape> dst, CircleParameter[] src)
        {
            foreach (CircleParameter cp in src)
            {
                CircleShape cs = new CircleShape();
                cs.SetCircleParameter(cp);
                dst.Add(cs);
            }
        }
    }
}
