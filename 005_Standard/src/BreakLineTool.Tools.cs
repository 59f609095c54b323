/*
 * Draws a break line between two points as a zigzag polyline, a wave spline or an S spline, with
 * its deviation set by the size option. Each point event fixes or moves the end points, clears the
 * queued commands and rebuilds the shape, so the preview follows the latest position. Every shape
 * is laid out in a local frame with the first point at the origin and the x axis toward the
 * second. It is then rotated by the line's angle and shifted by the first point.
 */
using System.Drawing;
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard
{
    public class BreakLineTool : IToolPlugin
    {
        /// <summary>
        /// Amplitude of the break; for the wave, also the spacing between its points.
        /// </summary>
        private readonly OptionItemDouble mSize = new OptionItemDouble("Size", 3.0, true);

        private readonly CadPoint[] mP = new CadPoint[2];
        private IToolPluginHost mTool;

        private static readonly OptionItemSelector.SelectorItem[] lineTypes = {
            new OptionItemSelector.SelectorItem("zigzag", Resources.ToolOption_BreakLine_Zigzag),
            new OptionItemSelector.SelectorItem("wave", Resources.ToolOption_BreakLine_Wave),
            new OptionItemSelector.SelectorItem("S", Resources.ToolOption_BreakLine_S),
        };

        private readonly OptionItemSelector mLineType = new OptionItemSelector("LineType", lineTypes, "zigzag");

        public string Name => GetType().Name;
        public string DisplayName => Resources.ToolName_BreakLine;
        public string ToolTip => Resources.ToolTip_BreakLine;
        public ToolCategory ToolCategory => ToolCategory.LINE;
        public Bitmap Icon => Resources.ic_tool_breakline;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mLineType, Resources.ToolOption_Type, 80);
            mTool.AddOptionItem(mSize, Resources.ToolOption_Size, 80);
        }

        public void OnActivated()
        {
            mTool.SetStatusMessage(Resources.ToolStatusMessage_BreakLine_Set);
        }

        /// <summary>
        /// Returns true only on a right-button release at step 1 or later, once the first point is
        /// fixed.
        /// </summary>
        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {

            if (ToolHelper.IsWaiting(mTool, buttonAction)) {
                return false;
            }

            // Step 0 sets both ends to p; step 1 and later move only the second end.
            for (var i = mTool.ProcessCount; i < 2; i++) {
                mP[i] = p.Copy();
            }

            mTool.ModifyCommands.Clear();

            MakeLine();

            if (mTool.ProcessCount >= 1 && (buttonAction == ButtonAction.RButtonUp)) {
                return true;
            }

            return false;
        }

        private void MakeLine()
        {

            if (mLineType.Value == "zigzag") {
                MakeZigzag();

            } else if (mLineType.Value == "wave") {
                MakeWave();

            } else {
                MakeS();
            }
        }

        private void MakeZigzag()
        {
            var poly = new PolylineShape();
            // The command is queued before the coincidence check, so equal points leave a polyline
            // with no points.
            mTool.ModifyCommands.Add(new NewShapeCommand(poly));

            mTool.ApplyAttributes(poly, 100);

            var size = mSize.Value;
            var p0 = mP[0];
            var p1 = mP[1];

            if (CadPoint.PointEQ(p1, p0)) {
                return;
            }

            var pp1 = p1 - p0;

            var hyp = pp1.Hypot();
            var angle = pp1.GetAngle();

            // Example: from (0,0) to (20,0) with size 3, the polyline is (0,0), (7,0), (8.5,3),
            // (11.5,-3), (13,0), (20,0). That is one notch of width 2*size centred on the
            // midpoint.
            var p2 = new CadPoint(hyp / 2 - size, 0.0);
            var p3 = new CadPoint(hyp / 2 - size / 2, size);
            var p4 = new CadPoint(hyp / 2 + size / 2, -size);
            var p5 = new CadPoint(hyp / 2 + size, 0.0);

            poly.AddPoint(p0.Copy());
            poly.AddPoint(p0 + p2.RotatePoint(angle));
            poly.AddPoint(p0 + p3.RotatePoint(angle));
            poly.AddPoint(p0 + p4.RotatePoint(angle));
            poly.AddPoint(p0 + p5.RotatePoint(angle));
            poly.AddPoint(p1.Copy());
        }

        private void MakeWave()
        {
            var spline = new SplineShape();
            mTool.ModifyCommands.Add(new NewShapeCommand(spline));

            mTool.ApplyAttributes(spline, 100);

            var size = mSize.Value;
            var p0 = mP[0];
            var p1 = mP[1];

            // Starting at 1 makes the first wave point use yy[1], so the wave opens upward.
            var index = 1;

            if (CadPoint.PointEQ(p1, p0)) {
                return;
            }

            var pp1 = p1 - p0;

            var hyp = pp1.Hypot();
            var angle = pp1.GetAngle();

            if (index == 1) {
                spline.AddPoint(p0.Copy());
            }

            // Points are placed every size units while x stays below the length, with y cycling
            // through 0.5, 0, -0.5, 0 times size. Example: length 10 and size 3 give (3,1.5),
            // (6,0), (9,-1.5), then the end point at (10,0).
            var x = size;
            double[] yy = { 0.0, 0.5, 0.0, -0.5 };
            while (x < hyp) {
                var y = yy[(index % 4)] * size;
                var p2 = new CadPoint(x, y);
                spline.AddPoint(p0 + p2.RotatePoint(angle));
                index++;
                x += size;
            }

            // Added separately so the spline always reaches the second point, however the spacing
            // divides the length.
            spline.AddPoint(p1.Copy());
        }

        private void MakeS()
        {
            var spline = new SplineShape();
            mTool.ModifyCommands.Add(new NewShapeCommand(spline));

            mTool.ApplyAttributes(spline, 100);

            var size = mSize.Value;
            var p0 = mP[0];
            var p1 = mP[1];

            if (CadPoint.PointEQ(p1, p0)) {
                return;
            }

            var pp1 = p1 - p0;

            var hyp = pp1.Hypot();
            var angle = pp1.GetAngle();

            // Example: length 20 and size 3 give (0,0), (5,3), (10,0), (15,-3), (20,0), (15,3),
            // (10,0). The curve runs to the second point and then turns back to end at the
            // midpoint.
            var p2 = new CadPoint(hyp / 4, size);
            var p3 = new CadPoint(hyp / 2, 0.0);
            var p4 = new CadPoint(hyp * 3 / 4, -size);

            // At the full length, so after rotation this point coincides with the second point.
            var p5 = new CadPoint(hyp, 0.0);
            var p6 = new CadPoint(hyp * 3 / 4, size);
            var p7 = new CadPoint(hyp / 2, 0.0);

            spline.AddPoint(p0.Copy());
            spline.AddPoint(p0 + p2.RotatePoint(angle));
            spline.AddPoint(p0 + p3.RotatePoint(angle));
            spline.AddPoint(p0 + p4.RotatePoint(angle));
            spline.AddPoint(p0 + p5.RotatePoint(angle));
            spline.AddPoint(p0 + p6.RotatePoint(angle));
            spline.AddPoint(p0 + p7.RotatePoint(angle));
        }
    }
}
