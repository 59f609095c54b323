using CadMath2D;
using PreCad.Properties;
using PreCad.Shape;

namespace PreCad.Tool
{
    /// <summary>
    /// Draws the circle through three clicked points. Before the third point is fixed the preview
    /// is the circle that has the first two points as its diameter.
    /// </summary>
    internal class Circle3PTool : DrawTool
    {
        private readonly CadPoint[] mP = new CadPoint[3];

        public override string StatusMessageSet => Resources.ToolStatusMessageSet_Circle3PTool;

        public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            var shape = GetNewShape<CircleShape>(buttonAction == ButtonAction.Down);
            if (shape == null)
            {
                return false;
            }
            shape.Invalidate();
            ApplyAttributes(shape, 100, 2000);

            // The points not fixed yet follow the cursor. The third one keeps following while no
            // circle goes through the three points, so the step can be retried.
            for (var i = System.Math.Min(ProcessCount, 2); i < 3; i++)
            {
                mP[i] = p.Copy();
            }

            if (ProcessCount < 2)
            {
                shape.P0.Set((mP[0] + mP[1]) * 0.5);
                shape.Radius = (mP[1] - mP[0]).Hypot() * 0.5;
                return false;
            }

            var center = GetCircumcenter(mP[0], mP[1], mP[2]);
            if (center == null)
            {
                return false;
            }
            shape.P0.Set(center);
            shape.Radius = (mP[0] - center).Hypot();
            return true;
        }

        /// <summary>
        /// Centre of the circle through three points: the crossing of the perpendicular bisectors
        /// of p0-p1 and p1-p2. Null when the points lie on one line (or two coincide).
        /// </summary>
        internal static CadPoint? GetCircumcenter(CadPoint p0, CadPoint p1, CadPoint p2)
        {
            var m01 = (p0 + p1) * 0.5;
            var m12 = (p1 + p2) * 0.5;
            var d01 = (p1 - p0).Rotate90Point();
            var d12 = (p2 - p1).Rotate90Point();
            var cp = CrossPointHelper.GetCrossPoint(m01, m01 + d01, m12, m12 + d12);
            if (cp.Flag != CrossPointHelper.CrossPointFlag.Cross)
            {
                return null;
            }
            return cp.P;
        }
    }
}
