/*
 * Builds a closed cloud outline while the mouse is dragged. The point list mP is reset on button
 * down and grows by one point whenever the cursor moves more than Distance from the last point. On
 * every call, the outline is rebuilt as a Bézier curve with one bulging arc per step, and it is
 * closed back to the start with arcs about Distance long. The latest outline is offered as a
 * NewShapeCommand, and button up ends the stroke.
 */
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;

namespace Standard
{
    /// <summary>
    /// 雲マークを追加するツール
    /// </summary>
    public class CloudMarkTool : IToolPlugin
    {
        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_CloudMark;

        public string ToolTip => Resources.ToolTip_CloudMark;

        public ToolCategory ToolCategory => ToolCategory.TRANSFORM;

        public Bitmap? Icon => Resources.ic_tool_cloudmark_16;

        private IToolPluginHost? mTool;

        /// <summary>
        /// This is both the minimum spacing between recorded points and the step length for the
        /// closing arcs. It is compared directly with distances between points.
        /// </summary>
        private readonly OptionItemDouble mDistance = new OptionItemDouble("Distance", 6.0);

        /// <summary>
        /// Each control point sits 0.6 times the chord length off the chord: 1.2 times half the
        /// chord.
        /// </summary>
        private const double bezierRate = 1.2;

        public void Initialize(IToolPluginHost tool)
            => mTool = tool;

        public void OnActivating()
            => mTool.AddOptionItem(mDistance, 
                Resources.ToolOption_CloudMark_Distance, 80, Resources.ToolTip_CloudMark_Distance);

        public void OnActivated()
            => mTool.SetStatusMessage(Resources.ToolStatusMessage_CloudMark, "");

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // Only a button down starts a stroke. Calls that arrive before any down do nothing,
            // because of the check below.
            if (buttonAction == ButtonAction.Down)
            {
                mP.Clear();
                mP.Add(p);
            }
            if (mP.Count == 0) return false;
            if ((mP[mP.Count-1] - p).Hypot() > mDistance.Value)
            {
                mP.Add(p);
            }
            mTool.ModifyCommands.Clear();
            var cloudmark = CreateCloudMark();
            if (cloudmark != null)
            {
                mTool.ApplyAttributes(cloudmark, new int[] { 100, 2000 });
                mTool.ModifyCommands.Add(new NewShapeCommand(cloudmark, null));
            }
            // On button up, the outline built just above stays in ModifyCommands, and the points
            // are cleared for the next stroke.
            if (buttonAction == ButtonAction.Up)
            {
                mP.Clear();
                return true;
            }
            return false;
        }

        private BezierShape? CreateCloudMark()
        {
            int n = mP.Count;
            // Fewer than three points give no outline.
            if (n < 3) return null;
            var cloudMark = new BezierShape();
            cloudMark.AddPoint(mP[0]);
            for (int i = 0; i < n-1 ; i++)
            {
                var p1 = mP[i];
                var p2 = mP[i + 1];
                AddBezier(cloudMark, i, p1, p2);
            }
            // The gap from the last point back to the first is split into Distance-sized arcs. For
            // a 15-unit gap and a Distance of 6, two arcs of 6 are added and a final one of 3
            // reaches mP[0]. A gap of 12 gives one arc of 6 and a final one of 6.
            var dp = mP[0] - mP[mP.Count - 1];
            var it = dp.UnitPoint();
            var r = dp.Hypot();
            var p0 = mP[mP.Count - 1];
            for (; r > mDistance.Value; r -= mDistance.Value)
            {
                var p2 = p0 + it * mDistance.Value;
                AddBezier(cloudMark, cloudMark.Points.Count - 1, p0, p2);
                p0 = p2;
            }
            if (r > 0)
            {
                var n0 = cloudMark.Points.Count - 1;
                AddBezier(cloudMark, n0, p0, mP[0]);
            }
            return cloudMark;
        }
        void AddBezier(BezierShape s, int i, CadPoint p1, CadPoint p2)
        {
            //ベジェ曲線のコントロールポイントを取得
            var rLen = (p2 - p1).Hypot() / 2;
            //中点
            var mp = (p1 + p2)/2;
            // v0 points from the midpoint toward p1 and v1 toward p2, each scaled to 1.2 times
            // half the chord. A chord of 10 gives offsets of 6.
            var v0 = (p1 - mp).UnitPoint() * bezierRate * rLen;
            var v1 = (p2 - mp).UnitPoint() * bezierRate * rLen;

            // Opposite quarter turns on opposite vectors put both control points on the same side
            // of the chord, so each step bulges outward as one arc.
            v0.RotateM90();
            v1.Rotate90();
            s.AddCurve(v0 + p1, v1 + p2, p2);
        }

        private List<CadPoint> mP = new List<CadPoint>();
    }
}
