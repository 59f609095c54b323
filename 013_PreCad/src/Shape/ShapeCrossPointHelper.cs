using System;
using System.Collections.Generic;
using CadMath2D;

namespace PreCad.Shape
{
    /// <summary>
    /// Crossing points of two shapes. Each shape is taken apart into straight segments and
    /// elliptic arcs (lines, polylines, circles and arcs directly; other shapes through their
    /// segments, a text by its frame), and every pair of parts is crossed with the CadMath2D
    /// helpers. Overlapping parts give no points.
    /// </summary>
    public static class ShapeCrossPointHelper
    {
        /// <summary>
        /// A straight part; an extended end runs on without limit.
        /// </summary>
        private sealed class Segment
        {
            public CadPoint P0 = new();
            public CadPoint P1 = new();
            public bool Open0;
            public bool Open1;
        }

        /// <summary>
        /// An elliptic part (CircleShape's ellipse); Full, or from Start through Sweep degrees of
        /// parameter angle.
        /// </summary>
        private sealed class Ellipse
        {
            public CadPoint C = new();
            public double R;
            public double F = 1;
            public double A;
            public bool Full = true;
            public double Start;
            public double Sweep;
        }

        // Parameter tolerance for the ends of segments and arcs.
        private const double ParamEps = 1e-9;
        // Chords per turn when two ellipses are crossed numerically.
        private const int EllipseSamples = 360;

        /// <summary>
        /// The points where a and b cross. With extend, a is taken extended: a line as the whole
        /// line, an arc as its whole ellipse, and the end edges of an open polyline as rays.
        /// </summary>
        public static List<CadPoint> GetCrossPoint(CadShape a, CadShape b, bool extend)
        {
            var d = DrawContext.GetTemporaryDC();
            var (sa, ea) = GetParts(a, d, extend);
            var (sb, eb) = GetParts(b, d, false);
            var result = new List<CadPoint>();
            foreach (var s in sa)
            {
                foreach (var t in sb)
                {
                    CrossSegments(s, t, result);
                }
                foreach (var e in eb)
                {
                    CrossSegmentEllipse(s, e, result);
                }
            }
            foreach (var e in ea)
            {
                foreach (var t in sb)
                {
                    CrossSegmentEllipse(t, e, result);
                }
                foreach (var f in eb)
                {
                    CrossEllipses(e, f, result);
                }
            }
            return Distinct(result);
        }

        /// <summary>
        /// The points where the members of the group (nested groups included) cross b.
        /// </summary>
        public static List<CadPoint> GetCrossPointInComposedShape(GroupShape g, CadShape b, DrawContext d, bool extend)
        {
            var result = new List<CadPoint>();
            foreach (var s in g.GetShapes(d))
            {
                if (s is GroupShape gs)
                {
                    result.AddRange(GetCrossPointInComposedShape(gs, b, d, extend));
                }
                else
                {
                    result.AddRange(GetCrossPoint(s, b, extend));
                }
            }
            return Distinct(result);
        }

        private static List<CadPoint> Distinct(List<CadPoint> points)
        {
            var list = new List<CadPoint>();
            foreach (var p in points)
            {
                if (!list.Exists(q => CadPoint.PointEQ(p, q)))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        #region parts

        private static (List<Segment>, List<Ellipse>) GetParts(CadShape shape, DrawContext d, bool extend)
        {
            var segments = new List<Segment>();
            var ellipses = new List<Ellipse>();
            AddParts(shape, d, extend, segments, ellipses, 0);
            return (segments, ellipses);
        }

        private static void AddParts(CadShape shape, DrawContext d, bool extend, List<Segment> segments, List<Ellipse> ellipses, int depth)
        {
            switch (shape)
            {
                case LineShape l:
                    segments.Add(new Segment { P0 = l.P0, P1 = l.P1, Open0 = extend, Open1 = extend });
                    return;
                case ArcShape arc:
                    ellipses.Add(new Ellipse
                    {
                        C = arc.P0, R = arc.Radius, F = arc.Flatness, A = arc.Angle,
                        Full = extend || Math.Abs(arc.SweepAngle) >= 360,
                        Start = arc.StartAngle, Sweep = arc.SweepAngle,
                    });
                    return;
                case CircleShape c:
                    ellipses.Add(new Ellipse { C = c.P0, R = c.Radius, F = c.Flatness, A = c.Angle });
                    return;
                case PolylineShape p:
                    AddPolyline(p.Points, p.IsClosed, extend, segments);
                    return;
                case GroupShape g:
                    foreach (var s in g.Shapes)
                    {
                        AddParts(s, d, extend, segments, ellipses, depth);
                    }
                    return;
                case TextShape t:
                    {
                        var frame = t.GetPolyline(d);
                        if (frame != null)
                        {
                            AddPolyline(frame.Points, true, false, segments);
                        }
                    }
                    return;
            }

            // Other shapes give their own segments: curves become polylines, annotation shapes
            // their lines and arcs. Arrows stay on their lines, so arrowheads do not cross.
            if (depth > 4)
            {
                return;
            }
            var parts = new List<CadShape>();
            shape.GetShapeSegment(d, parts, ShapeSegment.SHAPESEGMENT_ALLOWARROW
                                            | ShapeSegment.SHAPESEGMENT_ALLOWOVAL
                                            | ShapeSegment.SHAPESEGMENT_ALLOWARC
                                            | ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE
                                            | ShapeSegment.SHAPESEGMENT_ALLOWMULTITEXT);
            if (parts.Count == 0)
            {
                var pl = shape.GetPolyline(d);
                if (pl != null)
                {
                    AddPolyline(pl.Points, pl.IsClosed, false, segments);
                }
                return;
            }
            foreach (var s in parts)
            {
                // A part of the same kind would take the same way again; its line segments are
                // used instead.
                if (s.GetType() == shape.GetType())
                {
                    var pts = s.GetLineSegment(d);
                    AddPolyline(pts, false, false, segments);
                    continue;
                }
                AddParts(s, d, false, segments, ellipses, depth + 1);
            }
        }

        private static void AddPolyline(IReadOnlyList<CadPoint> points, bool isClosed, bool extend, List<Segment> segments)
        {
            int first = segments.Count;
            PolylineHelper.EnumPoints(points, isClosed, (p0, p1, _) =>
            {
                if (!CadPoint.PointEQ(p0, p1))
                {
                    segments.Add(new Segment { P0 = p0, P1 = p1 });
                }
                return true;
            });
            // The end edges of an open polyline run on beyond its ends.
            if (extend && !isClosed && segments.Count > first)
            {
                segments[first].Open0 = true;
                segments[^1].Open1 = true;
            }
        }

        #endregion

        #region crossings

        private static bool InRange(double t, bool open0, bool open1, double eps)
        {
            return (open0 || t >= -eps) && (open1 || t <= 1 + eps);
        }

        /// <summary>
        /// Parameter of p along the segment, 0 at P0 and 1 at P1.
        /// </summary>
        private static double Param(Segment s, CadPoint p)
        {
            var v = s.P1 - s.P0;
            return CadPoint.Dot(p - s.P0, v) / CadPoint.Dot(v, v);
        }

        private static double Eps(Segment s)
        {
            return ParamEps + CadMath.COMPARE_EPSILON / Math.Max((s.P1 - s.P0).Hypot(), CadMath.COMPARE_EPSILON);
        }

        private static void CrossSegments(Segment s, Segment t, List<CadPoint> result)
        {
            var cp = CrossPointHelper.GetCrossPoint(s.P0, s.P1, t.P0, t.P1);
            if (cp.Flag != CrossPointHelper.CrossPointFlag.Cross)
            {
                return;
            }
            if (InRange(Param(s, cp.P), s.Open0, s.Open1, Eps(s)) && InRange(Param(t, cp.P), t.Open0, t.Open1, Eps(t)))
            {
                result.Add(cp.P);
            }
        }

        /// <summary>
        /// True when the parameter angle (degrees) lies on the arc.
        /// </summary>
        private static bool OnArc(Ellipse e, double angle)
        {
            if (e.Full)
            {
                return true;
            }
            double tol = 1e-7;
            double w = Math.Abs(e.Sweep);
            double d = e.Sweep >= 0 ? CadMath.SubtractAngleDeg(angle, e.Start) : CadMath.SubtractAngleDeg(e.Start, angle);
            return d <= w + tol || d >= 360 - tol;
        }

        private static double ParamAngle(Ellipse e, CadPoint p)
        {
            return CircleHelper.TranslatePoint(e.C, e.F, e.A, p, false).GetAngle360();
        }

        private static void CrossSegmentEllipse(Segment s, Ellipse e, List<CadPoint> result)
        {
            if (!(e.R > 0) || CadMath.FloatEQ(e.F, 0))
            {
                return;
            }
            // In the ellipse's own frame it is a circle of radius R about the origin.
            var q0 = CircleHelper.TranslatePoint(e.C, e.F, e.A, s.P0, false);
            var q1 = CircleHelper.TranslatePoint(e.C, e.F, e.A, s.P1, false);
            var dq = q1 - q0;
            double a = CadPoint.Dot(dq, dq);
            if (a == 0)
            {
                return;
            }
            double b = 2 * CadPoint.Dot(q0, dq);
            double c = CadPoint.Dot(q0, q0) - e.R * e.R;
            double disc = b * b - 4 * a * c;
            // A touching line is one root, also when rounding makes the discriminant slightly
            // negative.
            double scale = Math.Max(b * b, Math.Abs(4 * a * c));
            if (disc < 0 && disc > -1e-12 * scale)
            {
                disc = 0;
            }
            if (disc < 0)
            {
                return;
            }
            double sq = Math.Sqrt(disc);
            var roots = sq == 0 ? new[] { -b / (2 * a) } : new[] { (-b - sq) / (2 * a), (-b + sq) / (2 * a) };
            double eps = Eps(s);
            foreach (var t in roots)
            {
                if (!InRange(t, s.Open0, s.Open1, eps))
                {
                    continue;
                }
                var q = q0 + dq * t;
                if (!OnArc(e, q.GetAngle360()))
                {
                    continue;
                }
                result.Add(CircleHelper.TranslatePoint(e.C, e.F, e.A, q, true));
            }
        }

        private static void CrossEllipses(Ellipse e, Ellipse f, List<CadPoint> result)
        {
            if (!(e.R > 0) || !(f.R > 0) || CadMath.FloatEQ(e.F, 0) || CadMath.FloatEQ(f.F, 0))
            {
                return;
            }
            var points = new List<CadPoint>();
            if (CadMath.FloatEQ(e.F, 1) && CadMath.FloatEQ(f.F, 1))
            {
                CrossCircles(e.C, e.R, f.C, f.R, points);
            }
            else
            {
                CrossEllipsesNumeric(e, f, points);
            }
            foreach (var p in points)
            {
                if (OnArc(e, ParamAngle(e, p)) && OnArc(f, ParamAngle(f, p)))
                {
                    result.Add(p);
                }
            }
        }

        private static void CrossCircles(CadPoint c0, double r0, CadPoint c1, double r1, List<CadPoint> points)
        {
            var v = c1 - c0;
            double dist = v.Hypot();
            // Concentric circles do not cross (or lie on each other).
            if (CadMath.FloatEQ(dist, 0))
            {
                return;
            }
            if (CadMath.FloatGT(dist, r0 + r1) || CadMath.FloatLT(dist, Math.Abs(r0 - r1)))
            {
                return;
            }
            double a = (r0 * r0 - r1 * r1 + dist * dist) / (2 * dist);
            double h2 = r0 * r0 - a * a;
            var u = v / dist;
            var m = c0 + u * a;
            if (h2 <= 0 || CadMath.FloatEQ(Math.Sqrt(Math.Max(h2, 0)), 0))
            {
                points.Add(m);
                return;
            }
            double h = Math.Sqrt(h2);
            var n = u.Rotate90Point();
            points.Add(m + n * h);
            points.Add(m - n * h);
        }

        /// <summary>
        /// Crosses the second ellipse, cut into chords, with the first, then moves each point onto
        /// the second ellipse by Newton steps on its parameter angle.
        /// </summary>
        private static void CrossEllipsesNumeric(Ellipse e, Ellipse f, List<CadPoint> points)
        {
            CadPoint At(double th)
            {
                return CircleHelper.TranslatePoint(f.C, f.F, f.A, CadPoint.Pole(f.R, th), true);
            }
            // Zero on the first ellipse: squared radius in its own frame minus R².
            double G(double th)
            {
                var q = CircleHelper.TranslatePoint(e.C, e.F, e.A, At(th), false);
                return CadPoint.Dot(q, q) - e.R * e.R;
            }

            var full = new Ellipse { C = e.C, R = e.R, F = e.F, A = e.A };
            double step = 2 * Math.PI / EllipseSamples;
            for (int i = 0; i < EllipseSamples; i++)
            {
                double th0 = step * i;
                var chord = new Segment { P0 = At(th0), P1 = At(th0 + step) };
                var found = new List<CadPoint>();
                CrossSegmentEllipse(chord, full, found);
                foreach (var p in found)
                {
                    double th = th0 + step * Math.Clamp(Param(chord, p), 0, 1);
                    for (int k = 0; k < 30; k++)
                    {
                        double g = G(th);
                        double h = 1e-7;
                        double dg = (G(th + h) - G(th - h)) / (2 * h);
                        if (dg == 0) break;
                        double next = th - g / dg;
                        // A step that leaves the chord's neighbourhood is not trusted.
                        if (Math.Abs(next - th0) > 2 * step) break;
                        if (Math.Abs(next - th) < 1e-13)
                        {
                            th = next;
                            break;
                        }
                        th = next;
                    }
                    var q = At(th);
                    if (Math.Abs(G(th)) <= 1e-6 * e.R * e.R || CadPoint.PointEQ(q, p, 1e-4))
                    {
                        if (!points.Exists(x => CadPoint.PointEQ(x, q)))
                        {
                            points.Add(q);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
