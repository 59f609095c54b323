/*
 * Draws a line segment perpendicular to a picked line, polyline or circle. OnShapeSelected takes
 * exactly one shape and leaves select mode. After that, OnSetPoint runs on each button event, with
 * mP[0] as the fixed start and mP[1] following the cursor. It dispatches to a per-shape helper
 * that sets the new line's ends and the anchor and support-line hints. If a helper returns false
 * on button-up, or the second point is released, the tool goes back to select mode for the next
 * shape.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;
using System.Drawing;

namespace Standard
{
    public class OrthogonalLineTool : IToolPlugin
    {
        private const int PointCount = 2;

        private IToolPluginHost mTool;
        /// <summary>
        /// When checked, the end point is placed at this distance, converted with DocToPaper,
        /// instead of following the cursor.
        /// </summary>
        private readonly OptionItemDouble mLength = new OptionItemDouble("Length", false, 50, true);
        /// <summary>
        /// mP[0] holds the start point and mP[1] the cursor point that sets the far end.
        /// </summary>
        private readonly CadPoint[] mP = new CadPoint[PointCount];

        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_OrthogonalLine;

        public string ToolTip => Resources.ToolTip_OrthogonalLine;

        public ToolCategory ToolCategory => ToolCategory.LINE;

        public Bitmap Icon => Resources.ic_tool_perpline_16;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mLength, Resources.ToolOption_Length, 80);
        }

        public void OnActivated()
        {
            mTool.SetStatusMessage(
                Resources.ToolStatusMessage_OrthogonalLine_Set,
                Resources.ToolStatusMessage_OrthogonalLine_Sel
            );
            mTool.IsSelectMode = true;
        }

        public bool IsShapeSelectable(CadShape shape)
        {
            return shape is CircleShape || shape is LineShape || shape is PolylineShape;
        }

        public bool OnShapeSelected(CadPoint p)
        {
            mTool.IsSelectMode = false;
            return false; // 図形を1個だけ選択できるようにfalse
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            var line = mTool.GetNewShape<LineShape>(buttonAction == ButtonAction.Down);
            if (line == null) return false;
            mTool.ApplyAttributes(line, PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE);
            line.Invalidate();
            // Slots are filled from ProcessCount on. At count 0 both take p, so the line starts
            // with zero length; at count 1 only mP[1] follows p and the start stays fixed.
            for (int i = mTool.ProcessCount; i < PointCount; ++i)
            {
                mP[i] = p.Copy();
            }

            // Any other selected type gives false, which on button-up cancels as below.
            bool result = mTool.SelectedShapes[0].Shape switch
            {
                LineShape lin => PerpLineForLine(line, lin),
                CircleShape cir => PerpLineForCircle(line, cir),
                PolylineShape poly => PerpLineForPolyline(line, poly),
                _ => false
            };
            if (buttonAction == ButtonAction.Up)
            {
                // A failed helper on release discards the selection and every queued command, so a
                // new shape can be picked.
                if (result == false)
                {
                    mTool.IsSelectMode = true;
                    mTool.SelectedShapes.Clear();
                    mTool.ModifyCommands.Clear();
                    return true;
                }
                // Releasing while ProcessCount is 1 finishes the line; the queued commands are
                // kept and selection starts over.
                if (mTool.ProcessCount == 1)
                {
                    mTool.IsSelectMode = true;
                    mTool.SelectedShapes.Clear();
                    return true;
                }
            }

            return false;
        }

        private bool PerpLineForLine(LineShape dst, LineShape src)
        {
            // In the first step only the hint is shown: the point GetPerpPoint gives for the start
            // on the source line becomes the anchor, and a support line links it to the start. dst
            // is left untouched.
            if (mTool.ProcessCount == 0)
            {
                var bp0 = src.P0;
                var bp1 = src.P1;

                var pp = CrossPointHelper.GetPerpPoint(bp0, bp1, mP[0]);

                var bp = pp.P;
                mTool.SetAnchorPoint(bp);
                mTool.SetSupportLine(bp, mP[0]);

                return true;
            }

            mTool.HideSupportLine();

            // v is turned a quarter turn, with the sign of the cross product choosing which way,
            // and then made unit length. The result is perpendicular to the source line, with its
            // side set by where the start lies.
            var v = src.P1 - src.P0;
            // 始点が、v より左側にあるか
            if (CadPoint.Cross(v, mP[0] - src.P0) > 0)
            {
                v.Rotate90();
            }
            else
            {
                v.Rotate90();
                v.Negative();
            }
            v.Unit();

            dst.P0.Set(mP[0]);
            // The end is the point GetPerpPoint gives for mP[1] against the line through mP[0]
            // along v, so moving the cursor changes the length along that line.
            dst.P1.Set(CrossPointHelper.GetPerpPoint(mP[0], mP[0] + v, mP[1]).P);

            // With a fixed length the end keeps its current direction. When it coincides with the
            // start, v1 is zero and v supplies the direction instead.
            if (mLength.IsChecked)
            {
                var v1 = (dst.P1 - dst.P0).UnitPoint();
                if (!v1.IsZero())
                {
                    dst.P1.Set(dst.P0 + v1 * mTool.DocToPaper(mLength));
                }
                else
                {
                    dst.P1.Set(dst.P0 + v * mTool.DocToPaper(mLength));
                }
            }

            return true;
        }
        private bool PerpLineForPolyline(LineShape dst, PolylineShape src)
        {
            // Nearest point on the polyline's segments to the start, with the closed flag passed
            // along. When none is found, the new line collapses to the start and false is
            // returned, which cancels on release.
            var pt = PolylineHelper.GetNearPointOnSegment(src.Points, src.IsClosed, mP[0]);
            dst.P0.Set(mP[0]);
            if (pt == null)
            {
                dst.P1.Set(mP[0]);
                mTool.HideSupportLine();
                return false;
            }

            // The end is taken against the line from the start through that nearest point, while
            // mP[1] sets the length.
            dst.P1.Set(CrossPointHelper.GetPerpPoint(mP[0], pt.P, mP[1]).P);
            // Unlike the line case, dst is updated in both steps; the hint shows only while the
            // start is not yet fixed.
            if (mTool.ProcessCount == 0)
            {
                mTool.SetAnchorPoint(pt.P);
                mTool.SetSupportLine(pt.P, mP[0]);
            }
            else
            {
                mTool.HideSupportLine();
            }

            return true;
        }
        private bool PerpLineForCircle(LineShape dst, CircleShape src)
        {
            // Candidate points on the circle, using its flatness and angle, are computed for the
            // start. The one nearest the start sets the direction, and a negative index means no
            // candidate, so the step fails.
            var pts = CircleHelper.GetCircleOrthogonalPoint(
                src.P0, src.Radius, src.Flatness, src.Angle, mP[0]);
            int index = PolylineHelper.GetNearIndex(pts, mP[0]);
            if (index < 0)
            {
                return false;
            }

            dst.P0.Set(mP[0]);
            dst.P1.Set(CrossPointHelper.GetPerpPoint(mP[0], pts[index], mP[1]).P);

            if (mTool.ProcessCount == 0)
            {
                mTool.SetAnchorPoint(pts[index]);
                mTool.SetSupportLine(pts[index], mP[0]);
            }
            else
            {
                mTool.HideSupportLine();
            }
            return true;
        }

    }
}
