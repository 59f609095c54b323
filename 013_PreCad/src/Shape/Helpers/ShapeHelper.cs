using System;
using System.Collections.Generic;
using CadMath2D;
using PreCad.Shape.Style;
using PreCad.Utility;

namespace PreCad.Shape.Helpers
{
    /// <summary>
    /// Helpers shared by the shapes: text for output, dimension text placement, arc extents, arrow
    /// segments and mirroring.
    /// </summary>
    public static class ShapeHelper
    {
        /// <summary>
        /// A quarter turn in radians.
        /// </summary>
        public const double RAD90 = Math.PI / 2;

        /// <summary>
        /// Colour drawn in gray mode (shapes of layers and sheets shown grayed).
        /// </summary>
        public static int GrayColor { get; } = ColorHelper.Gray;

        /// <summary>
        /// Colour that bone mode (shapes being edited) mixes into each colour by XOR of the RGB
        /// channels; its alpha becomes the drawn alpha. Black comes out orange and white blue, so
        /// the outline stands out on either background.
        /// </summary>
        public static int BoneColor { get; } = unchecked((int)0xC0FF8000);

        /// <summary>
        /// Divisions per curve segment used when curves are measured (length, area).
        /// </summary>
        public static int CurveMeasurementDiv { get; } = 100;

        /// <summary>
        /// The text as it is printed or exported: the variables ("${PageTitle}" ...) are replaced
        /// only by a context that prints strings and knows the document's variables; otherwise the
        /// text comes back unchanged.
        /// </summary>
        public static string ConvertToPrintText(DrawContext? d, string s)
        {
            if (s == null)
            {
                return "";
            }
            if (d == null || !d.IsEnablePrintString || d.VariableManager == null)
            {
                return s;
            }
            return d.VariableManager.ConvertString(s, d.Sheet);
        }

        /// <summary>
        /// The base point (bottom centre) and the angle in degrees of a dimension text placed at
        /// the fraction textPosition along p0→p1 and textOffset away from the line. The angle is
        /// turned so the text reads from left to right, or upwards when the line is vertical, and
        /// the offset goes to the upper (left) side of the text.
        /// </summary>
        public static (CadPoint, double) GetDimensionPoint(CadPoint p0, CadPoint p1, float textPosition, float textOffset)
        {
            var direction = p1 - p0;
            var p = direction * textPosition + p0;
            if (direction.X < 0 && !CadMath.FloatEQ(direction.X, 0))
            {
                direction.Negative();
            }
            if (CadMath.FloatEQ(direction.X, 0))
            {
                direction.X = 0;
                direction.Y = Math.Abs(direction.Y);
            }
            double angle = direction.IsZero() ? 0 : direction.GetAngle360();
            direction.Unit();
            direction.Rotate90();
            return (p + direction * textOffset, angle);
        }

        /// <summary>
        /// The text angle turned by half a turn when the text would read upside down, so that it
        /// reads from left to right or from bottom to top. Degrees in [0, 360).
        /// </summary>
        public static double GetUpwardsTextAngle(double angle)
        {
            double a = CadMath.NormalizeAngle360(angle);
            if (a > 90 && a <= 270 && !CadMath.FloatEQ(a, 90))
            {
                a = CadMath.NormalizeAngle360(a + 180);
            }
            return a;
        }

        /// <summary>
        /// Bounding box of the elliptic arc of centre c, radius r and flatness turned by angleRad,
        /// from the parameter angle startRad to endRad (radians, counter-clockwise; end before
        /// start is taken as a clockwise arc).
        /// </summary>
        public static CadRect ArcExtent(CadPoint c, double r, double flatness, double angleRad, double startRad, double endRad)
        {
            if (endRad < startRad)
            {
                (startRad, endRad) = (endRad, startRad);
            }
            // A sweep of a full turn or more is the whole ellipse.
            if (endRad - startRad >= 2 * Math.PI)
            {
                startRad = 0;
                endRad = 2 * Math.PI;
            }
            double a = r, b = r * flatness;
            double cs = Math.Cos(angleRad), sn = Math.Sin(angleRad);
            CadPoint At(double t)
            {
                double x = a * Math.Cos(t), y = b * Math.Sin(t);
                return new CadPoint(c.X + x * cs - y * sn, c.Y + x * sn + y * cs);
            }
            var rect = new CadRect(At(startRad), At(startRad));
            rect.Spread(At(endRad));
            // The turning points of x(t) and y(t) of the turned ellipse: x' = 0 at
            // tan t = -b sin / (a cos), y' = 0 at tan t = b cos / (a sin).
            double tx = Math.Atan2(-b * sn, a * cs);
            double ty = Math.Atan2(b * cs, a * sn);
            foreach (var t0 in new[] { tx, tx + Math.PI, ty, ty + Math.PI })
            {
                // Each extremum repeats every full turn; the ones inside the sweep count.
                double t = t0;
                while (t < startRad) t += 2 * Math.PI;
                while (t - 2 * Math.PI >= startRad) t -= 2 * Math.PI;
                if (t <= endRad)
                {
                    rect.Spread(At(t));
                }
            }
            rect.Sort();
            return rect;
        }

        /// <summary>
        /// Splits a circle or arc into line segments with its line style; returns the number of
        /// lines added.
        /// </summary>
        public static int GetLineShapeSegemnt(CircleShape shape, DrawContext d, IList<CadShape> shapes)
        {
            var points = shape.GetLineSegment(d);
            int n = 0;
            for (int i = 1; i < points.Count; i++)
            {
                var line = new LineShape();
                line.LineStyle.Set(shape.LineStyle);
                line.P0.Set(points[i - 1]);
                line.P1.Set(points[i]);
                if (line.IsValid(d))
                {
                    shapes.Add(line);
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Handles the start arrow of an open curve when it is segmented. With arrows allowed the
        /// arrow stays on dst and nothing is added. Otherwise the arrow is added to shapes as
        /// separate shapes and removed from dst (when dst carries arrows). arrow gives the tip and
        /// the direction (radians, pointing out of the curve), or a null tip when the curve has no
        /// direction. Returns the number of shapes added.
        /// </summary>
        public static int GetStartArrowSegment(DrawContext d, CadShape dst, CadShape src, IList<CadShape> shapes, ShapeSegment flag, Func<(CadPoint?, double)> arrow)
        {
            if (src is not IOpenFillableCurve curve)
            {
                return 0;
            }
            return GetArrowSegment(d, dst, curve.StartArrowStyle, curve.LineStyle, shapes, flag, arrow,
                c => c.StartArrowStyle.Set(ArrowStyle.DefaultArrow),
                l => l.StartArrowStyle.Set(ArrowStyle.DefaultArrow));
        }

        /// <summary>
        /// Same as GetStartArrowSegment for the end arrow.
        /// </summary>
        public static int GetEndArrowSegment(DrawContext d, CadShape dst, CadShape src, IList<CadShape> shapes, ShapeSegment flag, Func<(CadPoint?, double)> arrow)
        {
            if (src is not IOpenFillableCurve curve)
            {
                return 0;
            }
            return GetArrowSegment(d, dst, curve.EndArrowStyle, curve.LineStyle, shapes, flag, arrow,
                c => c.EndArrowStyle.Set(ArrowStyle.DefaultArrow),
                l => l.EndArrowStyle.Set(ArrowStyle.DefaultArrow));
        }

        private static int GetArrowSegment(DrawContext d, CadShape dst, ArrowStyle style, LineStyle lineStyle, IList<CadShape> shapes, ShapeSegment flag,
            Func<(CadPoint?, double)> arrow, Action<IOpenFillableCurve> clearCurve, Action<LineShape> clearLine)
        {
            if ((flag & ShapeSegment.SHAPESEGMENT_ALLOWARROW) != 0)
            {
                return 0;
            }
            if (style.ArrowType == ArrowType.None)
            {
                return 0;
            }
            var (p, angle) = arrow();
            if (p == null)
            {
                return 0;
            }
            int n = style.GetShapeSegment(d, p, angle, lineStyle, shapes, flag);
            // The arrow now exists as its own shapes, so the segment must not draw it again.
            switch (dst)
            {
                case IOpenFillableCurve c:
                    clearCurve(c);
                    break;
                case LineShape l:
                    clearLine(l);
                    break;
            }
            return n;
        }

        /// <summary>
        /// A closed polyline along the rectangle's edges.
        /// </summary>
        public static PolylineShape CreateRectanglePolylineShape(CadRect r)
        {
            var shape = new PolylineShape();
            shape.AddPoints(r.GetVertices());
            shape.IsClosed = true;
            return shape;
        }

        /// <summary>
        /// Reflects the shape in the line through p0 and p1. Texts keep reading forwards: a text
        /// takes the reflected place of its frame and is turned, not mirrored; groups reflect each
        /// member.
        /// </summary>
        public static void Mirror(DrawContext d, CadShape shape, CadPoint p0, CadPoint p1)
        {
            var v = p1 - p0;
            if (v.IsZero())
            {
                return;
            }
            switch (shape)
            {
                case TextShape text:
                    MirrorText(d, text, p0, p1);
                    break;
                case GroupShape group:
                    foreach (var s in group.Shapes)
                    {
                        Mirror(d, s, p0, p1);
                    }
                    group.Invalidate();
                    break;
                default:
                    shape.Transform(CreateMirrorMatrix(p0, p1));
                    shape.Invalidate();
                    break;
            }
        }

        /// <summary>
        /// The reflection in the line through p0 and p1.
        /// </summary>
        internal static TransformMatrix CreateMirrorMatrix(CadPoint p0, CadPoint p1)
        {
            double th = (p1 - p0).GetAngle();
            double c = Math.Cos(2 * th), s = Math.Sin(2 * th);
            // x' = R (x - p0) + p0 with R = [[c, s], [s, -c]].
            return new TransformMatrix(c, s, s, -c,
                p0.X - (c * p0.X + s * p0.Y),
                p0.Y - (s * p0.X - c * p0.Y));
        }

        private static void MirrorText(DrawContext d, TextShape text, CadPoint p0, CadPoint p1)
        {
            var m = CreateMirrorMatrix(p0, p1);
            var basis = BasisToXY(text.Basis);
            var u = m * CadPoint.Pole(CadMath.DegToRad(text.Angle)) - m * new CadPoint();
            // The reflected frame reads forwards either along the reflected baseline with top and
            // bottom swapped, or against it with left and right swapped; the one closer to upright
            // is taken.
            int bx = basis.x, by = basis.y;
            double angle;
            if (u.X >= 0)
            {
                angle = u.GetAngle360();
                by = 2 - by;
            }
            else
            {
                angle = (-u).GetAngle360();
                bx = 2 - bx;
            }
            text.P0 = m * text.P0;
            text.Angle = angle;
            text.Basis = (ShapeBasis)(by * 3 + bx);
            text.Invalidate();
        }

        private static (int x, int y) BasisToXY(ShapeBasis basis)
        {
            int b = (int)basis;
            if (b < 0 || b > 8) b = 0;
            return (b % 3, b / 3);
        }
    }
}
