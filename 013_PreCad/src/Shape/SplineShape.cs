/*
 * Keeps only the points a cardinal spline passes through and rebuilds the curve from them whenever
 * it is needed: GetBezierPoints turns them into a Bezier chain at the fixed tension, and drawing,
 * extent, flattening, measuring and arrow directions all start from that chain. Transforms and
 * edits change the stored CadPoint objects in place and then call Invalidate, because the cached
 * extent read by IsValid and OnDraw depends on them. Write stores the curve attributes, then the
 * closed flag and the points. Read clears the points first and resets the arrows of a closed
 * spline. Vertex editing inserts points on the curve and removes points while more than two
 * remain.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CadMath2D;
using CadMath2D.Curves;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Snap;

namespace PreCad.Shape
{
    /// <summary>
    /// A cardinal spline through its points, of tension DefaultTension; the curve is the Bezier
    /// chain CurveConverter.SplineToBezier makes of them. Line, arrow and fill styles work as on a
    /// polyline: a closed spline draws no arrows, and an open one is filled as if its ends were
    /// joined.
    /// </summary>
    public class SplineShape : CadShape, IOpenFillableCurve, IVertexEditable
    {
        /// <summary>
        /// Tension of every spline, the one GDI+ gives a curve by default.
        /// </summary>
        public static double DefaultTension => 0.5;

        // Parameter of the point near each end that gives the arrow its direction.
        private const double ArrowDelta = 0.1;

        /// <summary>
        /// The shape owns these CadPoint objects. Clone copies each one, but AddPoint, AddPoints
        /// and InsertNearVertex store the objects they are given.
        /// </summary>
        private readonly List<CadPoint> mPoints = new();
        /// <summary>
        /// Holds the line, arrow and fill styles. The setters below copy into these style objects
        /// with Set instead of replacing them, so the instances that the getters hand out stay the
        /// same.
        /// </summary>
        internal FillCurveAttributes CurveAttributes = new();

        ///<inheritdoc/>
        public override string Name => "Spline";
        ///<inheritdoc/>
        public override string ShortName => "S";

        /// <summary>
        /// The points the curve passes through; they are owned by the shape and changed in place
        /// by the transforms.
        /// </summary>
        public IReadOnlyList<CadPoint> Points => mPoints;

        /// <summary>
        /// Whether the curve returns from the last point to the first.
        /// </summary>
        public bool IsClosed { get; set; } = false;

        public LineStyle LineStyle { get => CurveAttributes.LineStyle; set => CurveAttributes.LineStyle.Set(value); }
        public ArrowStyle StartArrowStyle { get => CurveAttributes.StartArrowStyle; set => CurveAttributes.StartArrowStyle.Set(value); }
        public ArrowStyle EndArrowStyle { get => CurveAttributes.EndArrowStyle; set => CurveAttributes.EndArrowStyle.Set(value); }
        public FillStyle FillStyle { get => CurveAttributes.FillStyle; set => CurveAttributes.FillStyle.Set(value); }

        /// <summary>
        /// The given object is stored itself, not a copy, so a caller that later changes it also
        /// moves the spline.
        /// </summary>
        public void AddPoint(CadPoint p)
        {
            mPoints.Add(p);
            Invalidate();
        }

        public void AddPoints(IEnumerable<CadPoint> points)
        {
            mPoints.AddRange(points);
            Invalidate();
        }

        /// <summary>
        /// Removes the last point; the spline must have one.
        /// </summary>
        public void RemoveLastPoint()
        {
            // On an empty spline, RemoveAt(-1) throws ArgumentOutOfRangeException.
            mPoints.RemoveAt(mPoints.Count - 1);
            Invalidate();
        }

        public void ClearPoints()
        {
            mPoints.Clear();
            Invalidate();
        }

        /// <summary>
        /// The same curve as a Bezier shape with the same styles.
        /// </summary>
        public BezierShape? CurveToBezierShape()
        {
            return ShapeConverters.CurveToBezierShape(this);
        }

        /// <summary>
        /// The curve as a Bezier chain (3n+1 points).
        /// </summary>
        private List<CadPoint> GetBezierPoints()
        {
            return CurveConverter.SplineToBezier(mPoints, DefaultTension, IsClosed);
        }

        /// <summary>
        /// The curve flattened into points, div points per Bezier piece; a closed curve ends on its
        /// start point.
        /// </summary>
        private List<CadPoint> CreateCurvePoints(int div)
        {
            // A chain of fewer than 4 points has no complete cubic piece, so those points are
            // returned as they are and nothing is flattened.
            var bz = GetBezierPoints();
            var points = new List<CadPoint>();
            if (bz.Count < 4)
            {
                points.AddRange(bz);
                return points;
            }
            // The start point is added once, and each piece then adds its own points after it.
            // With div points per piece, two pieces (7 Bezier points) and div 8 give 1 + 2 × 8 =
            // 17 points.
            points.Add(bz[0].Copy());
            Beziers.EnumBezier3Points(bz, (p0, p1, p2, p3, _) =>
            {
                points.AddRange(Beziers.CreateBezier3(p0, p1, p2, p3, div, false));
                return true;
            });
            return points;
        }

        ///<inheritdoc/>
        public override object? GetAttribute(int id)
        {
            return CurveAttributes.GetAttribute(id);
        }

        ///<inheritdoc/>
        public override object? SetAttribute(int id, object attr)
        {
            // A null attribute changes nothing and returns null without reaching CurveAttributes.
            if (attr == null)
            {
                return null;
            }
            return CurveAttributes.SetAttribute(id, attr);
        }

        ///<inheritdoc/>
        public override CadShape Create() => new SplineShape();

        ///<inheritdoc/>
        public override CadShape Clone()
        {
            // Styles are copied with Set and every point is copied, so editing the clone leaves
            // this shape unchanged.
            var shape = new SplineShape();
            shape.CurveAttributes.Set(CurveAttributes);
            shape.IsClosed = IsClosed;
            foreach (var p in mPoints)
            {
                shape.mPoints.Add(p.Copy());
            }
            return shape;
        }

        ///<inheritdoc/>
        public override bool IsValid(DrawContext d)
        {
            // Two points are the least a curve can run through. Any non-finite point, an empty
            // extent or invalid attributes also make the shape invalid.
            if (mPoints.Count < 2)
            {
                return false;
            }
            foreach (var p in mPoints)
            {
                if (!p.IsFinite())
                {
                    return false;
                }
            }
            return !GetCachedExtent(d).IsNull() && CurveAttributes.IsValid();
        }

        ///<inheritdoc/>
        public override void OnDraw(Graphics g, DrawContext d)
        {
            if (!IsVisibleOnDisplay(d))
            {
                return;
            }
            var bz = GetBezierPoints();
            // The same rule as CreateCurvePoints applies: without one full cubic piece there is
            // nothing to draw.
            if (bz.Count < 4)
            {
                return;
            }

            var pa = new List<PointF> { DrawContext.PaperToCanvas(bz[0]) };
            Beziers.EnumBezier3Points(bz, (p0, p1, p2, p3, _) =>
            {
                // Each piece is divided by the screen length of its control polygon, so chords
                // stay about two pixels long.
                double len = ((p1 - p0).Hypot() + (p2 - p1).Hypot() + (p3 - p2).Hypot()) * d.TranslateScale;
                // For example, a control polygon 10 paper units long at a TranslateScale of 3 is
                // 30 pixels, which gives 15 chords. The clamp keeps a zero-length piece at 1 chord
                // and a very long one at 256.
                int div = Math.Clamp((int)Math.Ceiling(len / 2), 1, 256);
                foreach (var p in Beziers.CreateBezier3(p0, p1, p2, p3, div, false))
                {
                    pa.Add(DrawContext.PaperToCanvas(p));
                }
                return true;
            });
            var pts = pa.ToArray();

            // The fill goes first so the lines are drawn over it. It uses the same flattened
            // points, and FillPolygon joins the last point back to the first.
            d.Fill(g, FillStyle, GetCachedExtent(d), 0.0f, (b) => g.FillPolygon(b, pts));

            // Arrows are drawn only when DrawLines reports that the lines were drawn and the curve
            // is open. Each arrow aims from the curve point at ArrowDelta inside its end piece
            // (the first piece and the last four chain points) towards the end point.
            if (CurveAttributes.LineStyle.DrawLines(g, d, pts, false) && !IsClosed)
            {
                var sp = Beziers.GetBezier3Point(bz[0], bz[1], bz[2], bz[3], ArrowDelta);
                var ep = Beziers.GetBezier3Point(bz[^4], bz[^3], bz[^2], bz[^1], 1 - ArrowDelta);
                CurveAttributes.DrawArrows(g, d, bz[0], sp, bz[^1], ep);
            }
        }

        ///<inheritdoc/>
        protected override CadRect GetExtent(DrawContext d)
        {
            // With no points the empty rectangle is returned, which makes IsValid fail.
            if (mPoints.Count == 0)
            {
                return new CadRect();
            }
            return BezierHelper.GetBezier3Extent(GetBezierPoints());
        }

        ///<inheritdoc/>
        public override CadRect GetExtentWithExtra(DrawContext d)
        {
            // The curve is split with arrows allowed so that arrowheads count towards the extent.
            // The result is then grown by half the display line width on every side; a width of 2
            // adds 1 to each side.
            var shapes = new CadShapeArray();
            GetShapeSegment(d, shapes, ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE
                                     | ShapeSegment.SHAPESEGMENT_ALLOWARC
                                     | ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE
                                     | ShapeSegment.SHAPESEGMENT_ALLOWBEZIER);
            var r = shapes.GetExtent(d);
            double w = LineStyle.GetDisplayLineWidth(d, true) * 0.5;
            return r.GetInflatedRect(w, w);
        }

        /// <summary>
        /// Passes a copy when splines are allowed, a Bezier shape when Bezier curves are, and
        /// otherwise the polyline of the curve split by the same flags.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            // Splines are preferred, then Bezier curves. When neither flag is set, the flattened
            // polyline carries the same attributes, does its own splitting with the flags and
            // returns its own count.
            CadShape? dst = null;
            if ((flag & ShapeSegment.SHAPESEGMENT_ALLOWSPLINE) != 0)
            {
                dst = Clone();
            }
            else if ((flag & ShapeSegment.SHAPESEGMENT_ALLOWBEZIER) != 0)
            {
                var bz = CurveToBezierShape();
                if (bz != null)
                {
                    bz.LineStyle.Set(LineStyle);
                    bz.FillStyle.Set(FillStyle);
                    dst = bz;
                }
            }
            if (dst == null)
            {
                return GetPolyline(d).GetShapeSegment(d, shapes, flag);
            }

            shapes.Add(dst);
            int n = 1;
            // For an open curve the arrow parts are added after the curve. Each callback gives the
            // end point and the angle from the inner curve point to it, or null when there is no
            // full piece.
            if (!IsClosed)
            {
                n += ShapeHelper.GetStartArrowSegment(d, dst, this, shapes, flag, () =>
                {
                    var bz = GetBezierPoints();
                    if (bz.Count < 4) return (null, 0);
                    var p = Beziers.GetBezier3Point(bz[0], bz[1], bz[2], bz[3], ArrowDelta);
                    return (bz[0], (bz[0] - p).GetAngle());
                });
                n += ShapeHelper.GetEndArrowSegment(d, dst, this, shapes, flag, () =>
                {
                    var bz = GetBezierPoints();
                    if (bz.Count < 4) return (null, 0);
                    var p = Beziers.GetBezier3Point(bz[^4], bz[^3], bz[^2], bz[^1], 1 - ArrowDelta);
                    return (bz[^1], (bz[^1] - p).GetAngle());
                });
            }
            return n;
        }

        ///<inheritdoc/>
        public override PolylineShape GetPolyline(DrawContext d)
        {
            var shape = new PolylineShape();
            shape.CurveAttributes.Set(CurveAttributes);
            // SplineToLineDivMax is used as the number of points per Bezier piece.
            var points = CreateCurvePoints(Properties.Settings.Default.SplineToLineDivMax);
            // A closed curve ends on its start point, which the closed polyline does not repeat.
            if (IsClosed && points.Count > 1)
            {
                // For example, a closed spline whose flattened list is 17 points becomes a closed
                // polyline of 16 vertices.
                points.RemoveAt(points.Count - 1);
            }
            shape.AddPoints(points);
            shape.IsClosed = IsClosed;
            return shape;
        }

        ///<inheritdoc/>
        public override List<CadPoint> GetLineSegment(DrawContext d)
        {
            return CreateCurvePoints(Properties.Settings.Default.SplineToLineDivMax);
        }

        ///<inheritdoc/>
        public override double Measure(MeasureType measureType)
        {
            // A closed curve's points already end on its start point, so length is measured as an
            // open run. An open curve has no area and gives 0.
            var points = CreateCurvePoints(ShapeHelper.CurveMeasurementDiv);
            switch (measureType)
            {
                case MeasureType.Length:
                    return PolylineHelper.MeasureLengh(points, false);
                case MeasureType.Area:
                    return IsClosed ? PolylineHelper.MeasureArea(points) : 0.0;
                default:
                    return base.Measure(measureType);
            }
        }

        ///<inheritdoc/>
        protected override IReadOnlyList<SnapPoint> GetSnapPointArray(DrawContext d)
        {
            var snaps = new List<SnapPoint>();
            foreach (var p in mPoints)
            {
                snaps.Add(new SnapPoint(p, SnapFlag.Vertex));
            }
            return snaps;
        }

        ///<inheritdoc/>
        internal override CadPoint? GetSurfacePoint(DrawContext d, CadPoint p, double radius)
        {
            // The nearest point on the curve is accepted when its distance is at most radius,
            // boundary included.
            var near = SplineHelper.GetNearCardinalSplinePointOnSegment(mPoints, IsClosed, DefaultTension, p);
            if (near != null && CadMath.FloatLE((near.P - p).Hypot(), radius))
            {
                return near.P;
            }
            return null;
        }

        ///<inheritdoc/>
        protected override int NumEditPoint() => mPoints.Count;

        ///<inheritdoc/>
        protected override CadPoint GetEditPoint(int i, DrawContext d) => mPoints[i];

        ///<inheritdoc/>
        protected override int SetEditPoint(int i, CadPoint p, DrawContext d, bool isIsometric)
        {
            // The stored object is changed rather than replaced, so the point returned by
            // GetEditPoint follows the edit. The index stays the same.
            mPoints[i].Set(p);
            Invalidate();
            return i;
        }

        ///<inheritdoc/>
        public override void Transform(TransformMatrix m)
        {
            foreach (var p in mPoints)
            {
                // Each point is overwritten in place, which keeps the same instances in mPoints.
                p.Set(m * p);
            }
            Invalidate();
        }

        ///<inheritdoc/>
        public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
        {
            // The geometry is always transformed. Line, arrow and fill styles are transformed only
            // when withLine is set.
            Transform(m);
            if (withLine)
            {
                LineStyle.TransformWithParameter(m);
                StartArrowStyle.TransformWithParameter(m);
                EndArrowStyle.TransformWithParameter(m);
                FillStyle.TransformWithParameter(m);
            }
        }

        ///<inheritdoc/>
        public override void Scale(CadPoint p0, double mx, double my)
        {
            // Each point is scaled about p0 by mx along x and my along y.
            foreach (var p in mPoints)
            {
                p.Magnify(p0, mx, my);
            }
            Invalidate();
        }

        ///<inheritdoc/>
        public override void Offset(CadPoint dp)
        {
            foreach (var p in mPoints)
            {
                p.Offset(dp);
            }
            Invalidate();
        }

        ///<inheritdoc/>
        public override void Rotate(CadPoint p0, double rad)
        {
            foreach (var p in mPoints)
            {
                p.Rotate(p0, rad);
            }
            Invalidate();
        }

        /// <summary>
        /// Arrows are written for open splines only; Read resets them on closed ones.
        /// </summary>
        internal override void Write(ParSerializeWriter w, SerializeContext ctx)
        {
            // The third argument limits arrow writing to open splines. The attributes are written
            // before the body that holds the closed flag and the points.
            CurveAttributes.Write(w, ctx, !IsClosed);
            w.WriteBody(SerializeName, pw =>
            {
                pw.WriteBoolean("ic", IsClosed);
                pw.WritePoints("vs", Points);
            }, false, false);
        }

        internal override void Read(ParSerializeReader r, SerializeContext ctx)
        {
            // Attributes are applied from the context before any tag is read. The points are
            // cleared so that reading into a used shape does not add to its old points.
            CurveAttributes.Apply(ctx);
            mPoints.Clear();
            r.ReadTags2((_, tag) =>
            {
                // Both the short and the long tag names are accepted, and "points" is read with
                // the older reader. Any other tag goes to CurveAttributes.Read, whose result tells
                // the reader whether the tag was used.
                switch (tag)
                {
                    case "vs":
                    case "vertices":
                        r.ReadPoints(mPoints);
                        break;
                    case "ic":
                    case "isClosed":
                        IsClosed = r.ReadBoolean();
                        break;
                    case "points":
                        r.ReadPointsOld(mPoints);
                        break;
                    default:
                        return CurveAttributes.Read(r, tag);
                }
                return true;
            });
            // Closed splines draw no arrows, so any arrow styles read for them are set back to the
            // default.
            if (IsClosed)
            {
                CurveAttributes.StartArrowStyle.Set(ArrowStyle.DefaultArrow);
                CurveAttributes.EndArrowStyle.Set(ArrowStyle.DefaultArrow);
            }
            Invalidate();
        }

        #region IVertexEditable
        public bool CanRemove()
        {
            // Removal must leave at least two points, the fewest that IsValid accepts.
            return mPoints.Count > 2;
        }

        public bool RemoveNearVertex(CadPoint p)
        {
            if (!CanRemove())
            {
                return false;
            }
            int index = PolylineHelper.GetNearIndex(mPoints, p);
            // A negative index means no vertex was found, and nothing is removed.
            if (index < 0)
            {
                return false;
            }
            mPoints.RemoveAt(index);
            Invalidate();
            return true;
        }

        /// <summary>
        /// Adds the point of the curve nearest p as a new spline point, in the piece it lies on.
        /// </summary>
        public bool InsertNearVertex(CadPoint p)
        {
            var near = SplineHelper.GetNearCardinalSplinePointOnSegment(mPoints, IsClosed, DefaultTension, p);
            if (near == null)
            {
                return false;
            }
            // The point goes in just after near.Index. For example, a point nearest the piece from
            // point 1 to point 2 gets index 2, taking Index as the first point of that piece.
            mPoints.Insert(near.Index + 1, near.P);
            Invalidate();
            return true;
        }
        #endregion
    }
}
