/*
 * Turns a dragged point into a dimension's TextPosition: the fraction of the measured span, or of
 * the sweep, at which the text sits. The linear version projects the point onto the P0–P1 line.
 * The angle and arc versions measure the point's direction around the centre P0. Results run from
 * 0 to 1 inside the span, are negative before the start and are above 1 past the end.
 */
using System;
using CadMath2D;

namespace PreCad.Shape
{
    public static class DimensionShapeHelper
    {
        public static void SetDimensionTextPoint(DimensionShapeBase s, CadPoint p0, CadPoint p1, CadPoint p)
        {
            // TextPositionを更新。
            CrossPointHelper.PerpPoint cp = CrossPointHelper.GetPerpPoint(p0, p1, p);

            CadPoint v0 = p1 - p0;
            CadPoint v1 = cp.P - p0;


            // A zero-length span, or a projection that lands on p0, gives 0.
            if (CadMath.FloatEQ(v0.Hypot() * v1.Hypot(), 0))
            {
                s.TextPosition = 0.0f;
                return;
            }
            else
            {
                // The result is the projection's length over the span's length, made negative when
                // the projection lies behind p0. With p0 (0,0) and p1 (10,0), p (13,5) projects to
                // (13,0) and gives 1.3, while p (-2,7) gives -0.2.
                double angle = Math.Sign(CadPoint.Dot(v0, v1)) * v1.Hypot() / v0.Hypot();
                s.TextPosition = (float)angle;
            }
        }

        public static void SetAngleTextPoint(AngleShape s, CadPoint p)
        {
            // TextPositionを更新。

            if (CadMath.FloatEQ(s.SweepAngle, 0))
            {
                s.TextPosition = 0.0f;
                return;
            }
            else
            {
                CadPoint v = p - s.P0;
                v.Unit();
                CadPoint v0 = CadPoint.Pole(CadMath.DegToRad(s.StartAngle));
                CadPoint v1 = CadPoint.Pole(CadMath.DegToRad(s.StartAngle + s.SweepAngle));

                // Angles are in degrees. The angle from the start to the point is measured in the
                // sweep's direction, so a negative sweep swaps the operands.
                double angle = s.SweepAngle < 0 ? CadMath.SubtractAngleDeg(s.StartAngle, v.GetAngle360()) : CadMath.SubtractAngleDeg(v.GetAngle360(), s.StartAngle);

                // Inside the sweep, the position is that angle over |sweep|. For example, start 0,
                // sweep 90 and a point at 45 degrees give 0.5.
                if (angle < Math.Abs(s.SweepAngle))
                {
                    s.TextPosition = (float)(angle / Math.Abs(s.SweepAngle));

                    Utility.DebugLog.Log(nameof(SetAngleTextPoint), $"0: {s.TextPosition}");
                }
                else
                {
                    // Outside the sweep, the larger dot product marks the nearer end. Near the
                    // start the result is minus the angle to the start over |sweep|. Near the end
                    // it is 1 plus the angle past the end over |sweep|. So a point 30 degrees
                    // before a 90-degree sweep gives about -0.33.
                    if (CadPoint.Dot(v, v0) > CadPoint.Dot(v, v1))
                    {
                        double a = CadMath.RadToDeg(Math.Acos(CadPoint.Dot(v, v0)));
                        s.TextPosition = (float)(-a / Math.Abs(s.SweepAngle));

                        Utility.DebugLog.Log(nameof(SetAngleTextPoint), $"1: {s.TextPosition}");
                    }
                    else
                    {
                        double a = CadMath.RadToDeg(Math.Acos(CadPoint.Dot(v, v1)));
                        s.TextPosition = (float)(1.0f + (a / Math.Abs(s.SweepAngle)));

                        Utility.DebugLog.Log(nameof(SetAngleTextPoint), $"2: {s.TextPosition}");
                    }
                }
            }
        }

        public static void SetArcDimensionTextPoint(ArcDimensionShape s, CadPoint p)
        {
            // TextPositionを更新。

            if (CadMath.FloatEQ(s.SweepAngle, 0))
            {
                s.TextPosition = 0.0f;
                return;
            }
            else
            {
                // Start and sweep are taken from the drawn ends, outline points 1 and 2 around P0,
                // rather than from StartAngle and SweepAngle.
                ArcDimensionShape.Outline outline = s.CreateOutline();

                CadPoint v = p - s.P0;
                v.Unit();
                double sa = (outline.Points[1] - s.P0).GetAngle360();
                // For a negative sweep, 360 is subtracted so that sw follows that direction.
                double sw = s.SweepAngle < 0 ? CadMath.SubtractAngleDeg((outline.Points[2] - s.P0).GetAngle360(), sa) - 360 : CadMath.SubtractAngleDeg((outline.Points[2] - s.P0).GetAngle360(), sa);

                CadPoint v0 = CadPoint.Pole(CadMath.DegToRad(sa));
                CadPoint v1 = CadPoint.Pole(CadMath.DegToRad(sa + sw));

                // From here the steps match SetAngleTextPoint, with sa and sw in place of the
                // shape's own angles.
                double angle = sw < 0 ? CadMath.SubtractAngleDeg(sa, v.GetAngle360()) : CadMath.SubtractAngleDeg(v.GetAngle360(), sa);

                if (angle < Math.Abs(sw))
                {
                    s.TextPosition = (float)(angle / Math.Abs(sw));

                    Utility.DebugLog.Log(nameof(SetAngleTextPoint), $"0: {s.TextPosition}");
                }
                else
                {
                    if (CadPoint.Dot(v, v0) > CadPoint.Dot(v, v1))
                    {
                        double a = CadMath.RadToDeg(Math.Acos(CadPoint.Dot(v, v0)));
                        s.TextPosition = (float)(-a / Math.Abs(sw));

                        Utility.DebugLog.Log(nameof(SetAngleTextPoint), $"1: {s.TextPosition}");
                    }
                    else
                    {
                        double a = CadMath.RadToDeg(Math.Acos(CadPoint.Dot(v, v1)));
                        s.TextPosition = (float)(1.0f + (a / Math.Abs(sw)));

                        Utility.DebugLog.Log(nameof(SetAngleTextPoint), $"2: {s.TextPosition}");
                    }
                }
            }
        }
    }
}
