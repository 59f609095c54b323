/*
 * Draws, measures, edits and converts an elliptic arc whose geometry is the inherited centre,
 * radius, flatness and turn plus a start and a sweep parameter angle. PointAt maps a parameter
 * angle to a point and DirectionAt gives the direction of travel there; GetArcPoints samples the
 * arc with PointAt, and drawing, polylines, line segments and measurement all use those samples.
 * Transform and Normalize go through OvalArcParameter, edits, transforms and reads call
 * Invalidate, and the two arrow styles follow the arc through cloning, serialization, Normalize
 * and splitting into segments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Snap;

namespace PreCad.Shape
{
    /// <summary>
    /// An arc of the ellipse of CircleShape. StartAngle and SweepAngle are parameter angles of the
    /// ellipse in degrees, measured before the ellipse is flattened and turned; a negative sweep
    /// runs clockwise. The fill closes the arc along its chord, and the arrows sit on its ends.
    /// </summary>
    public class ArcShape : CircleShape, IOpenFillableCurve
    {
        ///<inheritdoc/>
        public override string Name => "Arc";
        ///<inheritdoc/>
        public override string ShortName => "A";
        ///<summary>Start angle in degrees</summary>
        public double StartAngle { get; set; }
        ///<summary>Sweep angle in degrees, negative for clockwise</summary>
        public double SweepAngle { get; set; }
        ///<summary>Arrow at the start point</summary>
        public ArrowStyle StartArrowStyle { get; set; } = new(ArrowType.None, 3f);
        ///<summary>Arrow at the end point</summary>
        public ArrowStyle EndArrowStyle { get; set; } = new(ArrowType.None, 3f);

        ///<inheritdoc/>
        public override string ToString()
        {
            return $"Arc {P0}R({Radius})F({Flatness})A({Angle})S({StartAngle})W({SweepAngle})";
        }

        ///<inheritdoc/>
        public override object? GetAttribute(int id)
        {
            // Attribute ids are tried on the line style, start arrow, end arrow and fill style in
            // that order, and the first non-null result is returned.
            object? val = ShapeAttribute.GetAttribute(LineStyle, id);
            if (val != null) { return val; }
            val = ShapeAttribute.GetStartArrowAttribute(StartArrowStyle, id);
            if (val != null) { return val; }
            val = ShapeAttribute.GetEndArrowAttribute(EndArrowStyle, id);
            if (val != null) { return val; }
            return ShapeAttribute.GetAttribute(FillStyle, id);
        }

        ///<inheritdoc/>
        public override object? SetAttribute(int id, object? attr)
        {
            // A null value changes nothing; otherwise the styles are tried in the same order as
            // GetAttribute, stopping at the first that takes the id.
            if (attr == null) { return null; }
            object? val = ShapeAttribute.SetAttribute(LineStyle, id, attr);
            if (val != null) { return val; }
            val = ShapeAttribute.SetStartArrowAttribute(StartArrowStyle, id, attr);
            if (val != null) { return val; }
            val = ShapeAttribute.SetEndArrowAttribute(EndArrowStyle, id, attr);
            if (val != null) { return val; }
            return ShapeAttribute.SetAttribute(FillStyle, id, attr);
        }

        ///<inheritdoc/>
        public override CadShape Create()
        {
            return new ArcShape();
        }

        ///<inheritdoc/>
        public override CadShape Clone()
        {
            // Copies every style and geometry field, including the flatness and turn that ArcShape
            // inherits.
            var shape = new ArcShape();
            shape.LineStyle.Set(LineStyle);
            shape.FillStyle.Set(FillStyle);
            shape.StartArrowStyle.Set(StartArrowStyle);
            shape.EndArrowStyle.Set(EndArrowStyle);
            shape.P0.Set(P0);
            shape.Radius = Radius;
            shape.Flatness = Flatness;
            shape.Angle = Angle;
            shape.StartAngle = StartAngle;
            shape.SweepAngle = SweepAngle;
            return shape;
        }

        ///<inheritdoc/>
        internal override void Write(ParSerializeWriter w, SerializeContext ctx)
        {
            // Styles are written through the context ahead of the body; Read starts from the
            // context's styles before reading the tags.
            ctx.Write(w, LineStyle);
            ctx.WriteStartArrow(w, StartArrowStyle);
            ctx.WriteEndArrow(w, EndArrowStyle);
            ctx.Write(w, FillStyle);
            w.WriteBody(SerializeName, (pw) =>
            {
                pw.WritePoint("p0", P0);
                pw.WriteDouble("r", Radius);
                pw.WriteDouble("f", Flatness, 1.0);
                pw.WriteDouble("a", Angle, 0.0);
                // "st" and "sw" because "sa" already names the start arrow.
                pw.WriteDouble("st", StartAngle);
                pw.WriteDouble("sw", SweepAngle);
            });
        }

        ///<inheritdoc/>
        internal override void Read(ParSerializeReader r, SerializeContext ctx)
        {
            // Styles start from the context's current ones and are replaced only by tags present
            // in the body.
            LineStyle.Set(ctx.LineStyle);
            FillStyle.Set(ctx.FillStyle);
            StartArrowStyle.Set(ctx.StartArrowStyle);
            EndArrowStyle.Set(ctx.EndArrowStyle);
            // Long and short tag names are both accepted; false for an unknown tag leaves it to
            // ReadTags2.
            r.ReadTags2((x, tag) =>
            {
                switch (tag)
                {
                    case "p0": x.ReadPoint(P0); break;
                    case "radius": case "r": Radius = x.ReadDouble(); break;
                    case "flatness": case "f": Flatness = x.ReadDouble(); break;
                    case "angle": case "a": Angle = x.ReadDouble(); break;
                    case "startAngle": case "st": StartAngle = x.ReadDouble(); break;
                    case "sweepAngle": case "sw": SweepAngle = x.ReadDouble(); break;
                    case "ls": case "lineStyle": LineStyle.Read(x); break;
                    case "fs": case "fillStyle": FillStyle.Read(x); break;
                    case "sa": case "startArrow": StartArrowStyle.Read(x); break;
                    case "ea": case "endArrow": EndArrowStyle.Read(x); break;
                    // solidStyle sets only the fill colour.
                    case "solidStyle": FillStyle.FillColor = FillColorManager.ReadSolidColor(x); break;
                    default: return false;
                }
                return true;
            });
            // Invalidate runs once all tags are read.
            Invalidate();
        }

        /// <summary>
        /// Start point of the arc.
        /// </summary>
        public CadPoint GetStartPoint()
        {
            return GetOvalArcParameter().GetStartPoint();
        }

        /// <summary>
        /// End point of the arc.
        /// </summary>
        public CadPoint GetEndPoint()
        {
            return GetOvalArcParameter().GetEndPoint();
        }

        /// <summary>
        /// Circular arc parameters; flatness and angle are not part of them.
        /// </summary>
        public ArcParameter GetArcParameter()
        {
            // Flatness and Angle are dropped, so for an elliptic arc this describes the circle of
            // the same radius and angles.
            return new ArcParameter(P0.Copy(), Radius, StartAngle, SweepAngle);
        }

        /// <summary>
        /// Makes this a circular arc of the parameters (flatness 1, angle 0).
        /// </summary>
        public void SetArcParameter(ArcParameter param)
        {
            P0.Set(param.P0);
            Radius = param.Radius;
            StartAngle = param.StartAngle;
            SweepAngle = param.SweepAngle;
            Flatness = 1.0;
            Angle = 0.0;
            Invalidate();
        }

        /// <summary>
        /// Elliptic arc parameters; the centre is a copy.
        /// </summary>
        public OvalArcParameter GetOvalArcParameter()
        {
            return new OvalArcParameter(P0.Copy(), Radius, Flatness, Angle, StartAngle, SweepAngle);
        }

        /// <summary>
        /// Copies all six fields from the parameter, the inverse of GetOvalArcParameter, and
        /// invalidates.
        /// </summary>
        public void SetOvalArcParameter(OvalArcParameter param)
        {
            P0.Set(param.P0);
            Radius = param.Radius;
            Flatness = param.Flatness;
            Angle = param.Angle;
            StartAngle = param.StartAngle;
            SweepAngle = param.SweepAngle;
            Invalidate();
        }

        /// <summary>
        /// Turns a clockwise arc into the same arc counter-clockwise, its arrows swapping ends with
        /// it, and wraps StartAngle into [0, 360). True when the direction was turned.
        /// </summary>
        public bool Normalize()
        {
            // OvalArcParameter does the turning; only the two angles are copied back from it.
            var p = GetOvalArcParameter();
            bool flipped = p.Normalize();
            StartAngle = p.StartAngle;
            SweepAngle = p.SweepAngle;
            if (flipped)
            {
                // A temporary copy is needed because Set overwrites in place: copying the end
                // arrow into the start first would lose the start arrow.
                var a = new ArrowStyle(ArrowType.None, 0);
                a.Set(StartArrowStyle);
                StartArrowStyle.Set(EndArrowStyle);
                EndArrowStyle.Set(a);
            }
            Invalidate();
            return flipped;
        }

        /// <summary>
        /// Points along the arc from start to end, divPer4 lines per quarter turn of sweep.
        /// </summary>
        private List<CadPoint> GetArcPoints(int divPer4)
        {
            // Segments are |SweepAngle| / 90 × divPer4 rounded up, at least 1; the 1e-9 keeps an
            // exact multiple from rounding up once more. Example: sweep 90 at 4 per quarter gives
            // 4 segments and 5 points; sweep 100 gives 4.44, so 5.
            int n = Math.Max(1, (int)Math.Ceiling(Math.Abs(SweepAngle) / 90.0 * Math.Max(1, divPer4) - 1e-9));
            double sa = CadMath.DegToRad(StartAngle);
            // The step carries the sweep's sign, so a clockwise arc is sampled toward decreasing
            // angles and the first point is the start.
            double step = CadMath.DegToRad(SweepAngle) / n;
            var points = new List<CadPoint>(n + 1);
            for (int i = 0; i <= n; i++)
            {
                points.Add(PointAt(sa + step * i));
            }
            return points;
        }

        /// <summary>
        /// The point of the ellipse at parameter angle t (radians).
        /// </summary>
        private CadPoint PointAt(double t)
        {
            // Example: Radius 10, Flatness 0.5, t = 90° gives (0, 5) before the turn by Angle and
            // the shift by P0.
            var p = new CadPoint(Radius * Math.Cos(t), Radius * Flatness * Math.Sin(t));
            p.Rotate(CadMath.DegToRad(Angle));
            p.Offset(P0);
            return p;
        }

        /// <summary>
        /// Direction of travel along the arc at parameter angle t (radians).
        /// </summary>
        private CadPoint DirectionAt(double t)
        {
            // The derivative of PointAt with respect to t, turned the same way; a clockwise arc
            // travels toward decreasing t, so it is negated.
            var v = new CadPoint(-Radius * Math.Sin(t), Radius * Flatness * Math.Cos(t));
            v.Rotate(CadMath.DegToRad(Angle));
            if (SweepAngle < 0)
            {
                v.Negative();
            }
            return v;
        }

        /// <summary>
        /// Arrow directions in radians, pointing out of the arc at each end.
        /// </summary>
        private (double start, double end) GetArrowAngles()
        {
            double sa = CadMath.DegToRad(StartAngle);
            double ea = CadMath.DegToRad(StartAngle + SweepAngle);
            // At the start the arrow points against travel and at the end along it, so both face
            // away from the arc.
            return ((-DirectionAt(sa)).GetAngle(), DirectionAt(ea).GetAngle());
        }

        ///<inheritdoc/>
        public override void OnDraw(Graphics g, DrawContext d)
        {
            // Zero radius, flatness or sweep draws nothing.
            if (CadMath.FloatEQ(Radius, 0) || CadMath.FloatEQ(Flatness, 0) || CadMath.FloatEQ(SweepAngle, 0)) { return; }
            if (!IsVisibleOnDisplay(d)) { return; }

            // The division per quarter follows the on-screen radius so the chords stay within the
            // display precision.
            int div = CircleHelper.GetQuadrantDivision(Radius * d.TranslateScale, d.CirclePrecision, d.MaxDivideValueOfQuaterCircleForDisplay);
            // Points from start to end on paper, converted to canvas coordinates for drawing.
            var points = GetArcPoints(div);
            var pf = new PointF[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                pf[i] = DrawContext.PaperToCanvas(points[i]);
            }

            // FillPolygon closes the point list itself, which gives the chord from end back to
            // start.
            d.Fill(g, FillStyle, GetCachedExtent(d), 0, (b) => g.FillPolygon(b, pf));
            // Arrows are drawn only when DrawLines returns true, at the first and last sample with
            // the angles from GetArrowAngles.
            if (LineStyle.DrawLines(g, d, pf, false))
            {
                var (sa, ea) = GetArrowAngles();
                StartArrowStyle.DrawArrow(g, d, points[0], sa);
                EndArrowStyle.DrawArrow(g, d, points[^1], ea);
            }

            if (d.Mode == DrawContext.DrawMode.Bone)
            {
                // The centre mark is drawn in the ellipse's own frame, as the circle does.
                var gs = g.Save();
                PointF c = DrawContext.PaperToCanvas(P0);
                g.TranslateTransform(c.X, c.Y);
                if (!CadMath.FloatEQ(Angle, 0))
                {
                    g.RotateTransform(DrawContext.PaperToCanvasAngle(Angle));
                }
                DrawCenterMark(g, d);
                g.Restore(gs);
            }
        }

        ///<inheritdoc/>
        protected override CadRect GetExtent(DrawContext d)
        {
            double sa = CadMath.DegToRad(StartAngle);
            // ArcExtent takes radians and an end angle instead of a sweep.
            return ShapeHelper.ArcExtent(P0, Radius, Flatness, CadMath.DegToRad(Angle), sa, sa + CadMath.DegToRad(SweepAngle));
        }

        ///<inheritdoc/>
        public override CadRect GetExtentWithExtra(DrawContext d)
        {
            // A copy, so spreading for arrows and line width leaves the cached extent untouched.
            var r = GetCachedExtent(d).Copy();
            if (!CadMath.FloatEQ(SweepAngle, 0))
            {
                var (sa, ea) = GetArrowAngles();
                r.Spread(StartArrowStyle.GetExtent(GetStartPoint(), sa));
                r.Spread(EndArrowStyle.GetExtent(GetEndPoint(), ea));
            }
            // Half the displayed line width on each side covers the stroke.
            double delta = LineStyle.GetDisplayLineWidth(d, true) * 0.5;
            return r.GetInflatedRect(delta, delta);
        }

        ///<inheritdoc/>
        public override PolylineShape? GetPolyline(DrawContext d)
        {
            var shape = new PolylineShape();
            // The division comes from the settings' error and maximum instead of the display
            // scale, so the result does not depend on zoom.
            int div = CircleHelper.GetQuadrantDivision(Radius,
                Properties.Settings.Default.CircleToLineDivError,
                Properties.Settings.Default.CircleToLineDivMax);
            shape.AddPoints(GetArcPoints(div));
            shape.IsClosed = false;
            shape.LineStyle.Set(LineStyle);
            shape.FillStyle.Set(FillStyle);
            // The arrows carry over to the polyline's ends.
            shape.StartArrowStyle.Set(StartArrowStyle);
            shape.EndArrowStyle.Set(EndArrowStyle);
            return shape;
        }

        ///<inheritdoc/>
        public override List<CadPoint> GetLineSegment(DrawContext d)
        {
            int div = CircleHelper.GetQuadrantDivision(Radius,
                Properties.Settings.Default.CircleToLineDivError,
                Properties.Settings.Default.CircleToLineDivMax);
            return GetArcPoints(div);
        }

        /// <summary>
        /// Elliptic arcs pass whole when arcs are allowed, circular ones also when circle arcs are;
        /// otherwise the arc becomes a polyline or lines. Arrows become separate shapes unless
        /// arrows are allowed.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            CadShape dst;
            int n;
            if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWARC) ||
                (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWCIRCLEARC) && CadMath.FloatEQ(Flatness, 1.0)))
            {
                dst = Clone();
                shapes.Add(dst);
                n = 1;
            }
            else if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE) && GetPolyline(d) is PolylineShape polyline)
            {
                dst = polyline;
                shapes.Add(dst);
                n = 1;
            }
            else
            {
                var lines = new List<CadShape>();
                n = ShapeHelper.GetLineShapeSegemnt(this, d, lines);
                // No lines: nothing is added and 0 is returned before lines[0] would be read.
                if (n == 0)
                {
                    return 0;
                }
                // The arrows go on the first and last line, as a polyline's do.
                var first = (LineShape)lines[0];
                var last = (LineShape)lines[^1];
                first.StartArrowStyle.Set(StartArrowStyle);
                last.EndArrowStyle.Set(EndArrowStyle);
                foreach (var l in lines)
                {
                    shapes.Add(l);
                }
                // Arrow segments are counted on top of the lines; the helpers get the arc's own
                // end points and arrow angles through callbacks.
                n += ShapeHelper.GetStartArrowSegment(d, first, this, shapes, flag, () => (GetStartPoint(), GetArrowAngles().start));
                n += ShapeHelper.GetEndArrowSegment(d, last, this, shapes, flag, () => (GetEndPoint(), GetArrowAngles().end));
                return n;
            }
            // For a whole arc or a polyline the arrow segments are taken against that one shape.
            n += ShapeHelper.GetStartArrowSegment(d, dst, this, shapes, flag, () => (GetStartPoint(), GetArrowAngles().start));
            n += ShapeHelper.GetEndArrowSegment(d, dst, this, shapes, flag, () => (GetEndPoint(), GetArrowAngles().end));
            return n;
        }

        ///<inheritdoc/>
        internal override CadPoint? GetSurfacePoint(DrawContext d, CadPoint p, double radius)
        {
            // The nearest point on the arc counts only when Item2 is at most radius.
            var near = CircleHelper.GetNearPointOnArc(P0, Radius, Flatness, Angle, StartAngle, SweepAngle, p);
            if (near != null && CadMath.FloatLE(near.Item2, radius))
            {
                return near.Item1;
            }
            return null;
        }

        ///<inheritdoc/>
        internal override CadPoint? GetTangentPoint(DrawContext d, CadPoint p, CadPoint anchor, bool extend)
        {
            var points = new List<CadPoint>();
            // Tangent points come from the whole ellipse; unless extend is set, only those on the
            // arc are kept.
            foreach (var q in CircleHelper.GetCircleTangentPoint(P0, Radius, Flatness, Angle, anchor))
            {
                if (extend || IsOnArc(q))
                {
                    points.Add(q);
                }
            }
            int index = PolylineHelper.GetNearIndex(points, p);
            // No candidate, or a nearest one lying on the anchor itself, gives no tangent point.
            if (index < 0 || CadMath.FloatEQ((anchor - points[index]).Hypot(), 0)) { return null; }
            return points[index];
        }

        ///<inheritdoc/>
        internal override CadPoint? GetOrthogonalPoint(DrawContext d, CadPoint p, CadPoint anchor, bool extend = false)
        {
            var points = new List<CadPoint>();
            // As for tangents, points off the arc are dropped unless extend is set, and the one
            // nearest p is returned, or null when none is left.
            foreach (var q in CircleHelper.GetCircleOrthogonalPoint(P0, Radius, Flatness, Angle, anchor))
            {
                if (extend || IsOnArc(q))
                {
                    points.Add(q);
                }
            }
            int index = PolylineHelper.GetNearIndex(points, p);
            return index >= 0 ? points[index] : null;
        }

        private bool IsOnArc(CadPoint q)
        {
            return CircleHelper.IsPointOnArc(P0, Radius, Flatness, Angle, StartAngle, SweepAngle, q);
        }

        ///<inheritdoc/>
        protected override SnapPoint[] GetSnapPointArray(DrawContext d)
        {
            // The middle is at the middle parameter angle; on an ellipse that is in general not
            // the middle of the arc length.
            var mid = PointAt(CadMath.DegToRad(StartAngle + SweepAngle * 0.5));
            return new[]
            {
                new SnapPoint(P0, SnapFlag.Center),
                new SnapPoint(GetStartPoint(), SnapFlag.Vertex),
                new SnapPoint(GetEndPoint(), SnapFlag.Vertex),
                new SnapPoint(mid, SnapFlag.Mid),
            };
        }

        ///<inheritdoc/>
        public override double Measure(MeasureType measureType)
        {
            switch (measureType)
            {
                case MeasureType.Length:
                    if (CadMath.FloatEQ(Flatness, 1.0))
                    {
                        // Example: sweep 180 and Radius 10 give about 31.416.
                        return Math.Abs(CadMath.DegToRad(SweepAngle)) * Radius;
                    }
                    // An elliptic arc has no closed-form length, so a fine polygon is summed.
                    return PolylineHelper.MeasureLengh(GetArcPoints(360), false);
                case MeasureType.Area:
                    // The area closed by the chord, the same region the fill covers.
                    return PolylineHelper.MeasureArea(GetArcPoints(360));
                default:
                    return base.Measure(measureType);
            }
        }

        ///<inheritdoc/>
        public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
        {
            // Geometry first, then the styles when withLine is set.
            Transform(m);
            if (withLine)
            {
                LineStyle.TransformWithParameter(m);
                FillStyle.TransformWithParameter(m);
                StartArrowStyle.TransformWithParameter(m);
                EndArrowStyle.TransformWithParameter(m);
            }
        }

        ///<inheritdoc/>
        public override void Transform(TransformMatrix m)
        {
            // The whole ellipse and both angles are mapped by OvalArcParameter and written back
            // through SetOvalArcParameter, which invalidates.
            var p = GetOvalArcParameter();
            p.Transform(m);
            SetOvalArcParameter(p);
        }

        ///<inheritdoc/>
        public override bool IsValid(DrawContext d)
        {
            // Non-finite angles or a zero sweep make the arc invalid before the circle's own
            // checks; ArcDimensionShape relies on this to leave out zeroed pieces.
            if (!double.IsFinite(StartAngle) || !double.IsFinite(SweepAngle)) { return false; }
            if (CadMath.FloatEQ(SweepAngle, 0)) { return false; }
            return base.IsValid(d);
        }

        /// <summary>
        /// Edit points: 0 start, 1 end, 2 middle of the arc, 3 centre.
        /// </summary>
        protected override int NumEditPoint()
        {
            return 4;
        }

        ///<inheritdoc/>
        protected override CadPoint GetEditPoint(int i, DrawContext d)
        {
            return i switch
            {
                0 => GetStartPoint(),
                1 => GetEndPoint(),
                2 => PointAt(CadMath.DegToRad(StartAngle + SweepAngle * 0.5)),
                _ => P0,
            };
        }

        /// <summary>
        /// Moving an end turns it round the ellipse and keeps the other end and the direction;
        /// moving the middle changes the radius (flatness kept); moving the centre moves the arc.
        /// </summary>
        protected override int SetEditPoint(int i, CadPoint p, DrawContext d, bool isIsometric)
        {
            Invalidate();
            // t is the angle in degrees of the point returned by CircleHelper.TranslatePoint, used
            // as the new parameter angle for handles 0 and 1.
            double t = CircleHelper.TranslatePoint(P0, Flatness, Angle, p, false).GetAngle360();
            switch (i)
            {
                case 0:
                    {
                        // The end parameter is kept, so the start moves and the sweep absorbs the
                        // change with its sign kept. Example: start 30, sweep 60, dragged to t =
                        // 0: 90 − 0 gives 90.
                        double end = StartAngle + SweepAngle;
                        StartAngle = t;
                        SweepAngle = SweepAngle < 0
                            ? CadMath.SubtractAngleDeg(end, t) - 360
                            : CadMath.SubtractAngleDeg(end, t);
                    }
                    break;
                case 1:
                    // The start is kept; a clockwise arc gets the difference minus 360.
                    SweepAngle = SweepAngle < 0
                        ? CadMath.SubtractAngleDeg(t, StartAngle) - 360
                        : CadMath.SubtractAngleDeg(t, StartAngle);
                    break;
                case 2:
                    {
                        // The distance in the same translated frame becomes the radius; zero is
                        // ignored so the arc cannot collapse.
                        double r = CircleHelper.TranslatePoint(P0, Flatness, Angle, p, false).Hypot();
                        if (!CadMath.FloatEQ(r, 0))
                        {
                            Radius = r;
                        }
                    }
                    break;
                default:
                    // Moving the centre moves the arc unchanged.
                    P0.Set(p);
                    break;
            }
            return i;
        }
    }
}
