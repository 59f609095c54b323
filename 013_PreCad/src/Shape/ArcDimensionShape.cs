/*
 * Builds an arc length dimension from a centre, the measured arc's radius and angles, and the
 * dimension arc's radius. CreateOutline derives every construction point from those fields on each
 * call, and the handles, snap points, text placement and drawn parts all read that outline rather
 * than a stored copy. CreateShapes turns the outline into a text shape, up to three ArcShape
 * pieces of the dimension arc and two extension lines. Transform, the handles and the parameter
 * reader write the fields back, and the transforms and handle edits call Invalidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Style;
using PreCad.Snap;

namespace PreCad.Shape
{
    /// <summary>
    /// Arc length dimension of the circular arc of centre P0 and radius ArcRadius from StartAngle
    /// through SweepAngle (degrees, negative for clockwise). The dimension arc is drawn at Radius
    /// about P0; the extension lines run from the measured arc's ends to it, radially with
    /// ArcExtensionLineMode.Radial and otherwise parallel to the arc's bisector. The text shows the
    /// length of the measured arc.
    /// </summary>
    public class ArcDimensionShape : DimensionShapeBase
    {
        public override string Name => "ArcDimension";

        public override string ShortName => "ADim";

        /// <summary>Centre of the measured arc.</summary>
        public CadPoint P0 { get; set; } = new CadPoint();

        /// <summary>Radius of the dimension arc.</summary>
        public double Radius { get; set; }

        /// <summary>Radius of the measured arc.</summary>
        public double ArcRadius { get; set; }

        public double StartAngle { get; set; }

        public double SweepAngle { get; set; } = 90;

        /// <summary>
        /// Get-only and created here, so the cast in GetArcDimensionStyle relies on this being the
        /// ArcDimensionStyle made at construction.
        /// </summary>
        public override DimensionStyleBase DimensionStyle { get; } = new ArcDimensionStyle();

        /// <summary>
        /// Both arrow styles live in the dimension style; the setter copies the value into the
        /// existing object with Set instead of replacing it.
        /// </summary>
        public ArrowStyle StartArrowStyle
        {
            get => GetArcDimensionStyle().StartArrowStyle;
            set => GetArcDimensionStyle().StartArrowStyle.Set(value);
        }

        public ArrowStyle EndArrowStyle
        {
            get => GetArcDimensionStyle().EndArrowStyle;
            set => GetArcDimensionStyle().EndArrowStyle.Set(value);
        }

        public ArcDimensionStyle GetArcDimensionStyle()
        {
            return (ArcDimensionStyle)DimensionStyle;
        }

        /// <summary>
        /// Dimension style attributes win: the base class is asked only when the style returns null
        /// for the id.
        /// </summary>
        public override object? GetAttribute(int id)
        {
            var v = ShapeAttribute.GetAttribute(GetArcDimensionStyle(), id);
            if (v != null) return v;
            return base.GetAttribute(id);
        }

        /// <summary>
        /// A null value is refused and null returned; otherwise the style is tried first and the
        /// base class only when the style does not take the id.
        /// </summary>
        public override object? SetAttribute(int id, object? attr)
        {
            if (attr == null) return null;
            var v = ShapeAttribute.SetAttribute(GetArcDimensionStyle(), id, attr);
            if (v != null) return v;
            return base.SetAttribute(id, attr);
        }

        /// <summary>
        /// Copies the geometry fields here and leaves the rest of the shape's state to Copy.
        /// </summary>
        public override CadShape Clone()
        {
            var c = new ArcDimensionShape();
            c.P0.Set(P0);
            c.Radius = Radius;
            c.ArcRadius = ArcRadius;
            c.StartAngle = StartAngle;
            c.SweepAngle = SweepAngle;
            Copy(c);
            return c;
        }

        public override CadShape Create()
        {
            return new ArcDimensionShape();
        }

        /// <summary>
        /// With arc dimensions allowed the shape passes whole as one clone and a count of 1;
        /// otherwise the base class breaks it up.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWARCDIMENSION))
            {
                shapes.Add(Clone());
                return 1;
            }
            return base.GetShapeSegment(d, shapes, flag);
        }

        /// <summary>
        /// Accepts both the short tags that WriteParams writes and the long names; false for any
        /// other tag leaves it to the caller.
        /// </summary>
        internal override bool ReadParams(ParSerializeReader r, string tag)
        {
            switch (tag)
            {
                case "p0":
                    P0 = r.ReadPoint();
                    return true;
                case "r":
                case "radius":
                    Radius = r.ReadDouble();
                    return true;
                case "ar":
                case "arcRadius":
                    ArcRadius = r.ReadDouble();
                    return true;
                case "st":
                case "startAngle":
                    StartAngle = r.ReadDouble();
                    return true;
                case "sw":
                case "sweepAngle":
                    SweepAngle = r.ReadDouble();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes only the short tags, so ReadParams must keep accepting them.
        /// </summary>
        internal override void WriteParams(ParSerializeWriter w)
        {
            w.WritePoint("p0", P0);
            w.WriteDouble("r", Radius);
            w.WriteDouble("ar", ArcRadius);
            w.WriteDouble("st", StartAngle);
            w.WriteDouble("sw", SweepAngle);
        }

        /// <summary>
        /// Maps the measured arc's two ends and one point of the dimension circle, then rebuilds
        /// centre, radii and angles from the mapped points, so a scale changes both radii and a
        /// rotation moves StartAngle.
        /// </summary>
        public override void Transform(TransformMatrix m)
        {
            double sa = CadMath.DegToRad(StartAngle);
            double ea = CadMath.DegToRad(StartAngle + SweepAngle);
            var s = m * (P0 + CadPoint.Pole(sa) * ArcRadius);
            var e = m * (P0 + CadPoint.Pole(ea) * ArcRadius);
            var dim = m * (P0 + CadPoint.Pole(sa) * Radius);

            // The transformed arc parameter tells whether a mirror turned the arc the other way.
            var ar = new OvalArcParameter(P0.Copy(), ArcRadius, 1, 0, StartAngle, SweepAngle);
            ar.Transform(m);

            var c = m * P0;
            P0 = c;
            // Both radii are distances from the mapped centre; Radius comes from the
            // dimension-circle point taken along the start direction.
            ArcRadius = (s - c).Hypot();
            Radius = (dim - c).Hypot();
            StartAngle = (s - c).GetAngle360();
            // For a full turn both ends map to the same point and their difference would be 0, so
            // only the sign is taken from the mapped arc parameter.
            if (CadMath.FloatEQ(Math.Abs(SweepAngle), 360))
            {
                SweepAngle = ar.SweepAngle < 0 ? -360 : 360;
            }
            else
            {
                // Example: a 0° to 90° counter-clockwise arc mirrored in the x axis keeps its
                // start at 0° while its end moves to 270°; the difference is 270 and, since the
                // mapped arc runs clockwise, 270 − 360 gives −90.
                SweepAngle = CadMath.NormalizeAngle360((e - c).GetAngle360() - StartAngle);
                if (ar.SweepAngle < 0)
                {
                    SweepAngle -= 360d;
                }
            }
            Invalidate();
        }

        public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
        {
            // The text angle and the style distances are taken before Transform changes the
            // angles.
            Matrix2D m2 = new(m.A, m.B, m.C, m.D);
            TextShape.TransformTextStyle(TextStyle, TextStyle.FontHeight, TextStyle.FontHeight, GetTextAngle(), m2);

            var style = GetArcDimensionStyle();
            // m2 holds the four linear coefficients of m, so translation does not touch lengths.
            // Radial distances are mapped along the bisector u and the extension along the arc
            // along the perpendicular, then measured back; with a uniform scale of 2 an offset of
            // 1.5 becomes 3.
            CadPoint u = CadPoint.Pole(CadMath.DegToRad(StartAngle + SweepAngle * 0.5));
            CadPoint along = u.RotatePoint(Math.PI / 2);
            style.ExtensionLineOffset = (float)(m2 * (u * style.ExtensionLineOffset)).Hypot();
            style.ExtensionLineOvershoot = (float)(m2 * (u * style.ExtensionLineOvershoot)).Hypot();
            style.TextOffset = (float)(m2 * (u * style.TextOffset)).Hypot();
            style.DimensionLineExtension = (float)(m2 * (along * style.DimensionLineExtension)).Hypot();

            Transform(m);
            // With withLine the line, arrow and fill parameters are mapped by the same matrix as
            // the geometry.
            if (withLine)
            {
                LineStyle.TransformWithParameter(m);
                StartArrowStyle.TransformWithParameter(m);
                EndArrowStyle.TransformWithParameter(m);
                FillStyle.TransformWithParameter(m);
            }
        }

        /// <summary>
        /// Every point is derived from P0, so moving the centre moves the whole dimension.
        /// </summary>
        public override void Offset(CadPoint dp)
        {
            P0 += dp;
            Invalidate();
        }

        /// <summary>
        /// Rotation keeps the sweep and its direction; only the centre turns and StartAngle
        /// advances by the angle converted to degrees.
        /// </summary>
        public override void Rotate(CadPoint p0, double rad)
        {
            P0.Rotate(p0, rad);
            StartAngle = CadMath.NormalizeAngle360(StartAngle + CadMath.RadToDeg(rad));
            Invalidate();
        }

        protected override int NumHandle()
        {
            return 6;
        }

        /// <summary>
        /// Handles: 0 and 1 the ends of the measured arc, 2 and 3 the ends of the dimension arc, 4
        /// the text, 5 the centre.
        /// </summary>
        protected override CadPoint GetHandle(int i, DrawContext d)
        {
            // Handles are read from a fresh outline, so the dimension-arc handles follow the
            // bisector-parallel ends when that mode is set.
            var outline = CreateOutline();
            return i switch
            {
                0 => outline.Points[4],
                1 => outline.Points[7],
                2 => outline.Points[1],
                3 => outline.Points[2],
                4 => outline.TextPoint,
                _ => P0,
            };
        }

        protected override int SetHandle(int i, CadPoint p, DrawContext d, bool isIsometric)
        {
            Invalidate();
            switch (i)
            {
                case 0:
                    // A point on the centre has no direction, so it is ignored.
                    if (!CadPoint.PointEQ(p, P0))
                    {
                        // The start turns to the handle and the end stays where it is.
                        double end = StartAngle + SweepAngle;
                        double sa = (p - P0).GetAngle360();
                        // Example: start 90, sweep −60 (end 30), dragged to 120°: 30 − 120 wraps
                        // to 270 and the clockwise sign makes it −90, so the arc runs from 120
                        // back to 30. Counter-clockwise start 30, sweep 60, dragged to 0 gives 90.
                        double sw = CadMath.SubtractAngleDeg(end, sa);
                        StartAngle = sa;
                        SweepAngle = SweepAngle < 0 ? sw - 360 : sw;
                    }
                    break;
                case 1:
                    if (!CadPoint.PointEQ(p, P0))
                    {
                        // The start is kept and the sweep measured to the handle's direction,
                        // keeping the sign as for handle 0.
                        double sw = CadMath.SubtractAngleDeg((p - P0).GetAngle360(), StartAngle);
                        SweepAngle = SweepAngle < 0 ? sw - 360 : sw;
                    }
                    break;
                case 2:
                case 3:
                    {
                        // Both dimension-arc handles set the same radius; a zero distance is
                        // ignored so the arc cannot collapse onto the centre.
                        double r = (p - P0).Hypot();
                        if (!CadMath.FloatEQ(r, 0))
                        {
                            Radius = r;
                        }
                    }
                    break;
                case 4:
                    // Text placement is left to DimensionShapeHelper.
                    DimensionShapeHelper.SetArcDimensionTextPoint(this, p);
                    break;
                default:
                    // Moves only the centre; radii and angles stay, so both arcs move with it.
                    P0.Set(p);
                    break;
            }
            return i;
        }

        /// <summary>
        /// The same six points as the handles, the centre flagged Center and the rest as vertices.
        /// </summary>
        protected override SnapPoint[] GetSnapPointArray(DrawContext d)
        {
            var outline = CreateOutline();
            return new SnapPoint[]
            {
                new(outline.Points[4], SnapFlag.Vertex),
                new(outline.Points[7], SnapFlag.Vertex),
                new(outline.Points[1], SnapFlag.Vertex),
                new(outline.Points[2], SnapFlag.Vertex),
                new(outline.TextPoint, SnapFlag.Vertex),
                new(P0, SnapFlag.Center),
            };
        }

        /// <summary>
        /// The snap extent is the bounding box of the six snap points only, so it does not include
        /// the bulge of the arcs between them.
        /// </summary>
        internal override CadRect GetCachedExtentForSnap(DrawContext d)
        {
            return CadRect.GetBounds(GetCachedSnapPoints(d).Select(x => x.Point).ToList());
        }

        /// <summary>
        /// The construction points of the dimension, in the layout of AngleShape.Outline.
        /// </summary>
        public class Outline
        {
            /// <summary>
            /// 1 and 2 are the ends of the dimension arc, 4 and 7 the ends of the measured arc. 5-6
            /// and 8-9 are the drawn extension lines. 0 and 3 are the ends of the dimension arc
            /// after it is extended toward the text or for outer arrows.
            /// </summary>
            public CadPoint[] Points = new CadPoint[10];
            /// <summary>
            /// Point on the dimension arc where the text sits, before the TextOffset shift.
            /// </summary>
            public CadPoint TextPoint = new CadPoint();
        }

        public Outline CreateOutline()
        {
            var style = GetArcDimensionStyle();
            var o = new Outline();

            double sa = CadMath.DegToRad(StartAngle);
            double ea = CadMath.DegToRad(StartAngle + SweepAngle);
            var m0 = P0 + CadPoint.Pole(sa) * ArcRadius;
            var m1 = P0 + CadPoint.Pole(ea) * ArcRadius;
            var (d0, d1) = GetDimensionArcEnds(m0, m1);

            // Without text outside the ends or outer arrows, points 0 and 3 stay at the dimension
            // arc's ends.
            o.Points[4] = m0;
            o.Points[7] = m1;
            o.Points[1] = d0;
            o.Points[2] = d1;
            o.Points[0] = d0;
            o.Points[3] = d1;

            // Each extension line leaves a gap of ExtensionLineOffset at the measured arc and runs
            // ExtensionLineOvershoot past the dimension arc.
            (o.Points[5], o.Points[6]) = GetExtensionLine(m0, d0, style);
            (o.Points[8], o.Points[9]) = GetExtensionLine(m1, d1, style);

            double a0 = (d0 - P0).GetAngle();
            double sw = GetDimensionSweep(d0, d1);
            // TextPosition is the fraction of the dimension sweep from d0: 0.5 puts the text
            // midway, −0.2 before the start by a fifth of the sweep.
            o.TextPoint.Set(P0 + CadPoint.Pole(a0 + sw * TextPosition) * Radius);

            // Text before the start pulls point 0 out to the text; unless arrows are inner, point
            // 3 is pushed past the end by the extension angle.
            if (TextPosition < 0)
            {
                o.Points[0] = o.TextPoint;
                if (style.ArrowMode != DimensionArrowMode.Inner)
                {
                    o.Points[3] = P0 + CadPoint.Pole(a0 + sw + GetExtensionAngle()) * Radius;
                }
            }
            else if (TextPosition > 1)
            {
                o.Points[3] = o.TextPoint;
                if (style.ArrowMode != DimensionArrowMode.Inner)
                {
                    o.Points[0] = P0 + CadPoint.Pole(a0 - GetExtensionAngle()) * Radius;
                }
            }
            else if (style.ArrowMode == DimensionArrowMode.Outer)
            {
                // Text within the arc and outer arrows: both ends stretch outward by the extension
                // angle.
                double ext = GetExtensionAngle();
                o.Points[0] = P0 + CadPoint.Pole(a0 - ext) * Radius;
                o.Points[3] = P0 + CadPoint.Pole(a0 + sw + ext) * Radius;
            }
            return o;
        }

        /// <summary>
        /// Where the extension lines from the measured arc's ends meet the dimension arc.
        /// </summary>
        private (CadPoint, CadPoint) GetDimensionArcEnds(CadPoint m0, CadPoint m1)
        {
            double sa = CadMath.DegToRad(StartAngle);
            double ea = CadMath.DegToRad(StartAngle + SweepAngle);
            // The radial ends lie on the dimension circle at the measured arc's own angles.
            var radial = (P0 + CadPoint.Pole(sa) * Radius, P0 + CadPoint.Pole(ea) * Radius);
            if (GetArcDimensionStyle().ExtensionLineMode == ArcExtensionLineMode.Radial || Radius < ArcRadius)
            {
                return radial;
            }
            // Parallel to the bisector: m + b t on the circle of Radius, t the root past m.
            var b = CadPoint.Pole(CadMath.DegToRad(StartAngle + SweepAngle * 0.5));
            CadPoint? Meet(CadPoint m)
            {
                var v = m - P0;
                double mb = CadPoint.Dot(v, b);
                // Expanding |v + b t|² = Radius² gives t² + 2 mb t + |v|² − Radius² = 0. Here
                // Radius is at least ArcRadius = |v|, so disc is at least mb² and the larger root
                // is never behind m.
                double disc = mb * mb - CadPoint.Dot(v, v) + Radius * Radius;
                if (disc < 0) return null;
                // Example: P0 at the origin, ArcRadius 10, Radius 20, 0° through 90°: b ≈ (0.707,
                // 0.707), m0 = (10, 0), mb ≈ 7.07, disc ≈ 350, t ≈ 11.64, d0 ≈ (18.23, 8.23),
                // which lies 20 from the centre.
                return m + b * (-mb + Math.Sqrt(disc));
            }
            var d0 = Meet(m0);
            var d1 = Meet(m1);
            if (d0 == null || d1 == null)
            {
                return radial;
            }
            return (d0, d1);
        }

        /// <summary>
        /// Returns the drawn extension line from near m to past d. Example: with |d − m| = 10,
        /// offset 2 and overshoot 3 it runs from 2 to 13 along m to d; when the offset is not
        /// shorter than the line, it starts at d and only the overshoot is drawn.
        /// </summary>
        private static (CadPoint, CadPoint) GetExtensionLine(CadPoint m, CadPoint d, ArcDimensionStyle style)
        {
            var v = d - m;
            double len = v.Hypot();
            v.Unit();
            var start = len > style.ExtensionLineOffset ? m + v * style.ExtensionLineOffset : d.Copy();
            return (start, d + v * style.ExtensionLineOvershoot);
        }

        /// <summary>
        /// Sweep of the dimension arc in radians from d0 to d1, in the direction of SweepAngle.
        /// </summary>
        private double GetDimensionSweep(CadPoint d0, CadPoint d1)
        {
            double a0 = (d0 - P0).GetAngle360();
            double a1 = (d1 - P0).GetAngle360();
            // For a full turn d0 and d1 coincide and their difference would be 0, so the stored
            // sweep is returned.
            if (CadMath.FloatEQ(Math.Abs(SweepAngle), 360))
            {
                return CadMath.DegToRad(SweepAngle);
            }
            // Otherwise the counter-clockwise difference, minus 360 for a clockwise dimension, so
            // the sign matches SweepAngle.
            double sw = SweepAngle < 0 ? CadMath.SubtractAngleDeg(a1, a0) - 360 : CadMath.SubtractAngleDeg(a1, a0);
            return CadMath.DegToRad(sw);
        }

        /// <summary>
        /// DimensionLineExtension along the dimension arc as an angle in radians, signed like
        /// SweepAngle.
        /// </summary>
        private double GetExtensionAngle()
        {
            // An angle along an arc is length over radius; a zero radius gives no extension
            // instead of dividing by zero. Example: extension 5 at Radius 20 gives 0.25 rad.
            if (CadMath.FloatEQ(Radius, 0)) return 0;
            double a = GetArcDimensionStyle().DimensionLineExtension / Radius;
            return SweepAngle < 0 ? -a : a;
        }

        /// <summary>
        /// The text runs along the dimension arc at the text position and is turned to read
        /// upwards.
        /// </summary>
        private double GetTextAngle()
        {
            var outline = CreateOutline();
            // Direction of the text point seen from the centre, in degrees.
            double v2 = (outline.TextPoint - P0).GetAngle360();
            // The baseline is tangent to the arc and turned to read upright: text at 90° gets 0,
            // and text at 270° gets 360, wrapped to 0.
            return CadMath.NormalizeAngle360((v2 >= 0 && v2 <= 180) ? v2 - 90 : v2 + 90);
        }

        /// <summary>
        /// The text shape is added first and the tolerance after it. The dimension arc is then a
        /// main arc a from d0, a piece b ending at d0 and a piece c starting at d1, both ext long
        /// until the cases below change them.
        /// </summary>
        protected override CadShapeArray CreateShapes(DrawContext d)
        {
            var ds = GetArcDimensionStyle();
            var outline = CreateOutline();
            var shapes = new CadShapeArray();

            var ts = CreateTextShape(outline, d);
            shapes.Add(ts);
            AddToleranceShape(d, shapes, ts);

            // Angles here are converted to degrees because ArcShape takes degrees.
            double a0 = CadMath.RadToDeg((outline.Points[1] - P0).GetAngle());
            double sw = CadMath.RadToDeg(GetDimensionSweep(outline.Points[1], outline.Points[2]));
            double ext = CadMath.RadToDeg(GetExtensionAngle());

            ArcShape a = new();
            a.LineStyle.Set(LineStyle);
            a.P0.Set(P0);
            a.Radius = Radius;
            a.StartAngle = CadMath.NormalizeAngle360(a0);
            a.SweepAngle = sw;

            ArcShape b = new();
            b.LineStyle.Set(LineStyle);
            b.P0.Set(P0);
            b.Radius = Radius;
            b.StartAngle = CadMath.NormalizeAngle360(a0 - ext);
            b.SweepAngle = ext;

            ArcShape c = new();
            c.LineStyle.Set(LineStyle);
            c.P0.Set(P0);
            c.Radius = Radius;
            c.StartAngle = CadMath.NormalizeAngle360(a0 + sw);
            c.SweepAngle = ext;

            // As in AngleShape: text outside the ends stretches the outer arc to it, and the arrow
            // mode decides whether the arrows sit on the main arc or on the outer arcs.
            if (TextPosition < 0)
            {
                // Example: sw 90 and TextPosition −0.2 give b from a0 − 18° sweeping 18°, ending
                // where a starts.
                b.StartAngle = CadMath.NormalizeAngle360(a0 + sw * TextPosition);
                b.SweepAngle = -sw * TextPosition;
                // Inner arrows stay on the main arc and c is dropped, while b remains as the
                // leader to the text.
                if (ds.ArrowMode == DimensionArrowMode.Inner)
                {
                    c.SweepAngle = 0;
                    a.StartArrowStyle.Set(StartArrowStyle);
                    a.EndArrowStyle.Set(EndArrowStyle);
                }
                else
                {
                    // Otherwise the arrows sit where the pieces meet the main arc, b's end at d0
                    // and c's start at d1.
                    b.EndArrowStyle.Set(StartArrowStyle);
                    c.StartArrowStyle.Set(EndArrowStyle);
                }
            }
            else if (TextPosition > 1)
            {
                // Text past the end stretches c from d1 to the text point by the fraction beyond
                // 1.
                c.SweepAngle = sw * (TextPosition - 1d);
                if (ds.ArrowMode == DimensionArrowMode.Inner)
                {
                    b.SweepAngle = 0;
                    a.StartArrowStyle.Set(StartArrowStyle);
                    a.EndArrowStyle.Set(EndArrowStyle);
                }
                else
                {
                    b.EndArrowStyle.Set(StartArrowStyle);
                    c.StartArrowStyle.Set(EndArrowStyle);
                }
            }
            else if (ds.ArrowMode == DimensionArrowMode.Outer)
            {
                b.EndArrowStyle.Set(StartArrowStyle);
                c.StartArrowStyle.Set(EndArrowStyle);
            }
            else
            {
                // Any mode other than Outer with the text inside: only the main arc is drawn,
                // carrying both arrows.
                b.SweepAngle = 0;
                c.SweepAngle = 0;
                a.StartArrowStyle.Set(StartArrowStyle);
                a.EndArrowStyle.Set(EndArrowStyle);
            }
            // ArcShape.IsValid is false for a zero sweep, so pieces set to 0 above are left out.
            if (a.IsValid(d)) shapes.Add(a);
            if (b.IsValid(d)) shapes.Add(b);
            if (c.IsValid(d)) shapes.Add(c);

            // The two extension lines come straight from the outline; each is added only when
            // IsValid holds.
            LineShape e = new();
            e.LineStyle.Set(LineStyle);
            e.P0.Set(outline.Points[5]);
            e.P1.Set(outline.Points[6]);
            if (e.IsValid(d)) shapes.Add(e);
            e = new LineShape();
            e.LineStyle.Set(LineStyle);
            e.P0.Set(outline.Points[8]);
            e.P1.Set(outline.Points[9]);
            if (e.IsValid(d)) shapes.Add(e);
            return shapes;
        }

        private TextShape CreateTextShape(Outline outline, DrawContext d)
        {
            TextShape shape = new()
            {
                Basis = ShapeBasis.BottomCenter
            };
            // Bottom-centre basis puts the middle of the baseline on P0, so the TextOffset shift
            // below lifts the text off the dimension arc.
            double ang = GetTextAngle();
            shape.Angle = ang;

            // With auto dimension on, Text itself is overwritten, so the stored text follows each
            // rebuild.
            if (EnableAutoDimension)
            {
                // The measured value is the length of the measured arc in document units.
                double length = Math.Abs(CadMath.DegToRad(SweepAngle)) * ArcRadius;
                // Example: sweep 90 and ArcRadius 10 give about 15.708 paper units before
                // conversion to the style's unit and formatting.
                Text = DimensionStyle.FormatStyle.Convert(d.PaperToDoc(length, GetArcDimensionStyle().UnitOfLength));
            }

            // The text stands off the dimension arc by TextOffset, across its baseline.
            CadPoint np = CadPoint.Pole(CadMath.DegToRad(ang)) * DimensionStyle.TextOffset;
            np.Rotate90();
            shape.P0.Set(outline.TextPoint + np);
            shape.Text = Text;
            shape.TextStyle.Set(DimensionStyle.TextStyle);
            shape.FillStyle.Set(FillStyle);
            // The text and style are set before InitSize sizes the shape for this draw context.
            shape.InitSize(d);
            return shape;
        }
    }
}
