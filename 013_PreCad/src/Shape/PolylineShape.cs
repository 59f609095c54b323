/*
 * Holds an ordered, editable list of vertices that forms a polyline, open or closed. The vertices
 * and the fill, line and arrow attributes together drive drawing, measuring, snapping, splitting
 * into segments and serialization. Every edit that changes the vertices calls Invalidate
 * afterwards, so cached values such as the extent read by IsValid and OnDraw are rebuilt from the
 * new points. Arrows apply only while the curve is open: drawing and splitting skip them when
 * closed, and Read resets them to the default style for closed curves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CadMath2D;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Style;
using PreCad.Snap;
using PreCad.Utility;
using static PreCad.Shape.Helpers.ShapeHelper;

namespace PreCad.Shape;
public class PolylineShape : CadShape, IOpenFillableCurve, IVertexEditable
{
    /// <summary>
    /// Backing store for Points; callers outside the class go through the editing methods so
    /// Invalidate is never skipped.
    /// </summary>
    List<CadPoint> mPoints = new();
    /// <summary>
    /// Bundles line, fill and both arrow styles; the style properties below forward to it and copy
    /// values in with Set rather than replacing the objects.
    /// </summary>
    internal FillCurveAttributes CurveAttributes = new();
    /// <inheritdoc />
    public override string Name => "Polyline";
    /// <inheritdoc />
    public override string ShortName => "P";
    /// <summary>
    /// Accesses the points of the polyline.
    /// </summary>
    public IReadOnlyList<CadPoint> Points => mPoints;
    /// <inheritdoc />
    public LineStyle LineStyle { get => CurveAttributes.LineStyle; set => CurveAttributes.LineStyle.Set(value); }
    /// <inheritdoc />
    public ArrowStyle StartArrowStyle { get => CurveAttributes.StartArrowStyle; set => CurveAttributes.StartArrowStyle.Set(value); }
    /// <inheritdoc />
    public ArrowStyle EndArrowStyle { get => CurveAttributes.EndArrowStyle; set => CurveAttributes.EndArrowStyle.Set(value); }
    /// <inheritdoc />
    public FillStyle FillStyle { get => CurveAttributes.FillStyle; set => CurveAttributes.FillStyle.Set(value); }
    /// <summary>
    /// Accesses to a value whether the curve is closed.
    /// </summary>
    public bool IsClosed { get; set; } = false;
    /// <summary>
    /// Adds a point to the polyline.
    /// </summary>
    /// <param name="p">The point to add.</param>
    public void AddPoint(CadPoint p)
    {
        mPoints.Add(p);
        Invalidate();
    }
    /// <summary>
    /// Adds points to the polyline.
    /// </summary>
    /// <param name="points">The points to add.</param>
    public void AddPoints(IEnumerable<CadPoint> points)
    {
        foreach (var p in points)
        {
            AddPoint(p);
        }
        Invalidate();
    }
    /// <summary>
    /// Inserts a point into the polyline segments.
    /// </summary>
    /// <param name="index">The index of the line segment, counted from zero.</param>
    /// <param name="p">The point to insert.</param>
    public void InsertPoint(int index, CadPoint p)
    {
        mPoints.Insert(index, p);
        Invalidate();
    }
    /// <summary>
    /// Removes one point from the polyline at the specified position.
    /// </summary>
    /// <param name="index">The index of the point you want to remove, counted from zero.</param>
    public void RemovePoint(int index)
    {
        mPoints.RemoveAt(index);
        Invalidate();
    }

    /// <summary>
    /// Removes the last point of the polyline.
    /// </summary>
    public void RemoveLastPoint()
    {
        // Throws on an empty polyline because the index becomes -1.
        RemovePoint(Points.Count - 1);
    }

    /// <summary>
    /// Remove all points from the polyline.
    /// </summary>
    public void ClearPoints()
    {
        mPoints.Clear();
        Invalidate();
    }
    /// <summary>
    /// Move a point.
    /// </summary>
    /// <param name="index">The index of the moving point, counted from zero.</param>
    /// <param name="p">A new position point.</param>
    public void SetPoint(int index, CadPoint p)
    {
        mPoints[index] = p;
        Invalidate();
    }
    /// <summary>
    /// Move the last point of the polyline.
    /// </summary>
    /// <param name="p">A new point.</param>
    public void SetLastPoint(CadPoint p)
    {
        // Like RemoveLastPoint, this throws when there are no points.
        SetPoint(Points.Count - 1, p);
    }

    /// <summary>
    /// Degenerate the polyline points to reduce the number.
    /// </summary>
    public void Degenerate() => PolylineHelper.Degenerate(mPoints, IsClosed, false);
    /// <summary>
    /// Get a copy of points and closed state of the polyline.
    /// </summary>
    /// <returns>A copy of points and closed state.</returns>
    public CadMath2D.Parameters.PolylineParameter GetPolylineParameter()
    {
        return new CadMath2D.Parameters.PolylineParameter(Points, IsClosed);
    }
    /// <summary>
    /// Set a copy of points, and closed state to the polyline.
    /// </summary>
    /// <param name="par">points and closed state.</param>
    public void SetPolylineParameter(CadMath2D.Parameters.PolylineParameter par)
    {
        // The old vertices are dropped first, so the result holds only the parameter's points,
        // each stored as its own copy.
        mPoints.Clear();
        foreach (var p in par.Points)
        {
            mPoints.Add(p.Copy());
        }
        IsClosed = par.IsClosed;
        Invalidate();
    }
    /// <inheritdoc />
    public override object? GetAttribute(int id)
    {
        return CurveAttributes.GetAttribute(id);
    }
    /// <inheritdoc />
    public override object? SetAttribute(int id, object attr)
    {
        // A null value leaves every attribute unchanged and reports null.
        if (attr == null)
        {
            return null;
        }
        return CurveAttributes.SetAttribute(id, attr);
    }
    /// <inheritdoc />
    public override CadShape Create() => new PolylineShape();
    /// <inheritdoc />
    public override CadShape Clone()
    {
        // Deep copy: attributes are copied with Set and each point with Copy, so editing the clone
        // leaves this shape untouched.
        var shape = new PolylineShape();
        shape.CurveAttributes.Set(CurveAttributes);
        shape.IsClosed = IsClosed;
        foreach (var point in mPoints)
        {
            shape.mPoints.Add(point.Copy());
        }
        return shape;
    }
    /// <inheritdoc />
    public override bool IsValid(DrawContext d)
    {
        // Any non-finite coordinate makes the shape invalid before the extent or attributes are
        // looked at.
        foreach (var p in this.Points)
        {
            if (!p.IsFinite())
            {
                return false;
            }
        }
        return !this.GetCachedExtent(d).IsNull() && this.CurveAttributes.IsValid();
    }
    /// <inheritdoc />
    public override void OnDraw(Graphics g, DrawContext d)
    {
        if (!IsVisibleOnDisplay(d))
        {
            return;
        }

        // Vertices are converted from paper to canvas coordinates once and shared by the fill and
        // the line drawing.
        PointF[] pf = new PointF[Points.Count];
        for (int i = 0; i < Points.Count; i++)
        {
            pf[i] = DrawContext.PaperToCanvas(Points[i]);
        }

        // The fill uses the whole vertex array as a polygon, so an open polyline is filled as if
        // it were closed.
        d.Fill(g, FillStyle, GetCachedExtent(d), 0, (b) => g.FillPolygon(b, pf));
        // Arrows are drawn only when the line drawing reports success and the curve is open.
        if (CurveAttributes.LineStyle.DrawLines(g, d, pf, IsClosed))
        {
            if (IsClosed)
            {
                return;
            }
            this.CurveAttributes.DrawArrows(g, d, Points);
        }
    }
    /// <inheritdoc />
    public override void Transform(TransformMatrix m)
    {
        foreach (var p in this.Points)
        {
            p.Set(m * p);
        }
        Invalidate();
    }
    /// <inheritdoc />
    public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
    {
        // Geometry is moved first; the styles are transformed only when withLine is set.
        this.Transform(m);
        if (withLine)
        {
            this.LineStyle.TransformWithParameter(m);
            this.StartArrowStyle.TransformWithParameter(m);
            this.EndArrowStyle.TransformWithParameter(m);
            this.FillStyle.TransformWithParameter(m);
        }
    }
    /// <inheritdoc />
    public override void Scale(CadPoint p0, double mx, double my)
    {
        foreach (var p in this.Points)
        {
            p.Magnify(p0, mx, my);
        }
        Invalidate();
    }
    /// <inheritdoc />
    public override void Offset(CadPoint dp)
    {
        foreach (var p in this.Points)
        {
            p.Offset(dp);
        }
        Invalidate();
    }
    /// <inheritdoc />
    public override void Rotate(CadPoint p0, double rad)
    {
        foreach (var p in this.Points)
        {
            p.Rotate(p0, rad);
        }
        Invalidate();
    }
    /// <inheritdoc />
    public override PolylineShape? GetPolyline(DrawContext d) => this.Clone() as PolylineShape;
    /// <inheritdoc />
    public override List<CadPoint> GetLineSegment(DrawContext d)
    {
        // The list holds the vertices in order; a closed curve with at least three points repeats
        // the first point at the end, so a triangle yields four entries.
        var list = new List<CadPoint>();
        foreach (var p in this.Points)
        {
            list.Add(p);
        }
        if (IsClosed && this.Points.Count > 2)
        {
            list.Add(Points[0]);
        }
        return list;
    }
    /// <inheritdoc />
    public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag = ShapeSegment.SHAPESEGMENT_NONE)
    {
        int found = 0;
        // With the polyline flag the whole shape is handed back as one clone, plus its arrow
        // shapes when open, instead of being split into lines.
        if ((flag & ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE) != 0)
        {
            var polyline = (PolylineShape)this.Clone();
            shapes.Add(polyline);
            found++;

            if (!IsClosed)
            {
                found += this.GetStartArrowSegment(d, polyline, shapes, flag);
                found += this.GetEndArrowSegment(d, polyline, shapes, flag);
            }

            return found;
        }

        var shapeList = new List<CadShape>();

        // Fewer than two points cannot form a segment, so nothing is produced.
        if (this.Points.Count < 2)
        {
            return 0;
        }

        // One LineShape per consecutive pair; for example, three open points give two lines. Lines
        // that fail IsValid are skipped and not counted.
        for (int i = 1; i < this.Points.Count; i++)
        {
            var lineShape = new LineShape();
            lineShape.P0.Set(Points[i - 1]);
            lineShape.P1.Set(Points[i]);
            lineShape.LineStyle.Set(this.CurveAttributes.LineStyle);
            if (lineShape.IsValid(d))
            {
                shapeList.Add(lineShape);
                ++found;
            }
        }
        // Closed curves with at least three points get the extra edge from the last point back to
        // the first.
        if (IsClosed && this.Points.Count > 2)
        {
            var lineShape = new LineShape();
            lineShape.P0.Set(Points[^1]);
            lineShape.P1.Set(Points[0]);
            lineShape.LineStyle.Set(this.CurveAttributes.LineStyle);
            if (lineShape.IsValid(d))
            {
                shapeList.Add(lineShape);
                ++found;
            }
        }

        if (shapeList.Count <= 0)
        {
            return found;
        }

        // For an open curve the start arrow goes on the first kept line and the end arrow on the
        // last; found then also counts the arrow shapes added to the list.
        if (!IsClosed && found > 0)
        {
            var startShape = (LineShape)shapeList[0];
            var endShape = (LineShape)shapeList[^1];
            startShape.StartArrowStyle.Set(this.CurveAttributes.StartArrowStyle);
            endShape.EndArrowStyle.Set(this.CurveAttributes.EndArrowStyle);
            found += this.GetStartArrowSegment(d, startShape, shapeList, flag);
            found += this.GetEndArrowSegment(d, endShape, shapeList, flag);
        }

        // Collected shapes are copied to the caller's list only after the arrows are attached.
        foreach (var shape in shapeList)
        {
            shapes.Add(shape);
        }

        return found;
    }
    /// <inheritdoc />
    public override double Measure(MeasureType measureType)
    {
        switch (measureType)
        {
            case MeasureType.Length:
                return PolylineHelper.MeasureLengh(this.Points, this.IsClosed);
            case MeasureType.Area:
                // An open polyline encloses no area, so it reports zero.
                if (!this.IsClosed)
                {
                    return 0.0;
                }
                return PolylineHelper.MeasureArea(this.Points);
            default:
                return base.Measure(measureType);
        }
    }

    /// <inheritdoc />
    internal override SnapPoint[] GetTemporarySnapPoints(DrawContext d)
    {
        var snaps = new List<SnapPoint>();
        int n = this.Points.Count;
        if (n < 2)
        {
            return Array.Empty<SnapPoint>();
        }
        // Vertex snaps cover every point except the last one.
        for (int i = 0; i < n - 1; ++i)
        {
            snaps.Add(new SnapPoint(Points[i], SnapFlag.Vertex));
        }
        for (int i = 1; i < n - 2; i++)
        {
            snaps.Add(new SnapPoint((Points[i-1] + Points[i]) * 0.5, SnapFlag.Mid));
        }
        return snaps.ToArray();
    }

    /// <inheritdoc />
    protected override SnapPoint[] GetSnapPointArray(DrawContext d)
    {
        if (Points.Count < 2)
        {
            return Array.Empty<SnapPoint>();
        }
        var snaps = new List<SnapPoint>();
        foreach (var p in Points)
        {
            snaps.Add(new SnapPoint(p, SnapFlag.Vertex));
        }

        // One midpoint snap per consecutive pair; the closing edge's midpoint is added below only
        // for closed curves with at least three points.
        for (int i = 0; i < Points.Count - 1; ++i)
        {
            snaps.Add(new SnapPoint((Points[i] + Points[i + 1]) * 0.5, SnapFlag.Mid));
        }

        if (!IsClosed || Points.Count <= 2)
        {
            return snaps.ToArray();
        }

        snaps.Add(new SnapPoint((Points[0] + Points[^1]) * 0.5, SnapFlag.Mid));

        // The center snap is the plain average of the vertices: for (0,0), (4,0), (0,4) the sum is
        // (4,4) and the center is (4/3, 4/3).
        var pre = Points[0].Copy();


        for (int index = 1; index < this.Points.Count; index++)
        {
            pre.X += this.Points[index].X;
            pre.Y += this.Points[index].Y;
        }
        pre.X /= this.Points.Count;
        pre.Y /= this.Points.Count;
        snaps.Add(new SnapPoint(pre, SnapFlag.Center));

        return snaps.ToArray();
    }

    /// <inheritdoc />
    internal override CadPoint? GetSurfacePoint(DrawContext d, CadPoint p, double radius)
    {
        if (Points.Count < 2)
        {
            return null;
        }
        var pts = Points;
        CadPoint? ret = null;
        // Every segment is checked and a later match overwrites an earlier one, so the result is
        // the foot of the perpendicular from the last segment in enumeration order whose foot lies
        // on the segment within radius of p.
        PolylineHelper.EnumPoints(pts, IsClosed, (p1, p2, _) =>
        {
            var v = CrossPointHelper.GetPerpPoint(p1, p2, p);
            if (v.IsOnLine && CadMath.FloatLE((p - v.P).Hypot(), radius))
            {
                ret = v.P;
            }
            return true;
        });
        return ret;
    }
    /// <inheritdoc />
    internal override CadPoint? GetOrthogonalPoint(DrawContext d, CadPoint p, CadPoint anchor, bool extend = false)
    {
        // Tracks the perpendicular foot from anchor that lies closest to p, over all segments.
        double rMin = double.MaxValue;
        CadPoint? pMin = null;
        PolylineHelper.EnumPoints(Points, IsClosed, (p1, p2, _) =>
        {
            var crossPoint = CrossPointHelper.GetPerpPoint(p1, p2, anchor);
            // Feet that coincide with anchor are ignored; with extend set, feet on the infinite
            // line through a segment also count.
            if ((extend || crossPoint.IsOnLine) && !CadMath.FloatEQ((crossPoint.P - anchor).Hypot(), 0))
            {
                var v = (crossPoint.P - p).Hypot();
                // A foot at distance zero from p is excluded, so the point under the cursor itself
                // is never returned.
                if (!CadMath.FloatEQ(v, 0) && v < rMin)
                {
                    pMin = crossPoint.P;
                    rMin = v;
                }
            }
            return true;
        });
        return pMin;
    }

    internal override CadPoint? GetOrthogonalVector(DrawContext d, CadPoint p)
    {
        CadPoint? pMin = null;
        // For a segment that contains p, the result is its unit direction turned 90 degrees; a
        // zero-length segment yields no vector.
        PolylineHelper.EnumPoints(Points, IsClosed, (p1, p2, _) =>
        {
            if (CadPointHelper.IsPointOnLine(p1, p2, p))
            {
                var center = (p2 - p1).UnitPoint();
                if (!center.IsZero())
                {
                    center.Rotate90();
                    pMin = center;
                    return false;
                }

            }
            return true;
        });
        return pMin;
    }

    protected override CadRect GetExtent(DrawContext d)
    {
        // An empty polyline has no bounds, so a default rectangle is returned and the situation is
        // logged.
        if (Points.Count == 0)
        {
            DebugLog.Log(this, "GetExtent:Points is empty, so return CadRect of (0,0,0,0)。It is a strange situation.");
            return new CadRect();
        }
        return CadRect.GetBounds(Points);
    }
    /// <inheritdoc />
    public override CadRect GetExtentWithExtra(DrawContext d)
    {
        var list = new CadShapeArray();
        // Extent is taken from the segments including any arrow shapes, then inflated by half the
        // displayed line width so thick strokes stay inside it.
        this.GetShapeSegment(d, list, ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE | ShapeSegment.SHAPESEGMENT_ALLOWARC | ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE);
        var rect = list.GetExtent(d);
        var w = this.LineStyle.GetDisplayLineWidth(d, true) * 0.5;
        return rect.GetInflatedRect(w, w);
    }

    /// <inheritdoc />
    protected override int NumEditPoint() => this.Points.Count;
    /// <inheritdoc />
    protected override CadPoint GetEditPoint(int i, DrawContext d) => this.Points[i];
    /// <inheritdoc />
    protected override int SetEditPoint(int i, CadPoint p, DrawContext d, bool isIsometric)
    {
        // Isometric mode moves vertex i while keeping both edges that meet there parallel to their
        // old direction, sliding the neighbouring vertices along their own outer edges.
        if (isIsometric)
        {
            var p1 = this.Points[i];
            // A zero-length move changes nothing and returns at once.
            if ((p - p1).UnitPoint().IsZero())
            {
                return i; // p == p1, Skip.
            }
            // Neighbours are indexed with wrap-around, which is correct for closed curves; open
            // ends are patched just below.
            var p2 = this.Points[(i + 1) % this.Points.Count];
            var p3 = this.Points[(i + 2) % this.Points.Count];
            var p0 = this.Points[(i - 1 + this.Points.Count) % this.Points.Count];
            var pm = this.Points[(i - 2 + this.Points.Count) % this.Points.Count];
            if (!this.IsClosed)
            {
                // At open ends, copies replace missing neighbours so the changes made later do not
                // reach real vertices. Where only the outer neighbour is missing, a point
                // perpendicular to the edge is made up, so the neighbour slides at right angles to
                // that edge.
                if (i + 1 >= this.Points.Count)
                {
                    p2 = p1.Copy();
                }
                if (i + 2 >= this.Points.Count)
                {
                    p3 = p2 + (p2 - p1).Rotate90Point();
                }
                if (i - 1 < 0)
                {
                    p0 = p1.Copy();
                }
                if (i - 2 < 0)
                {
                    pm = p0 + (p0 - p1).Rotate90Point();
                }
            }

            // d2 and d0 are p's perpendicular offsets from the next and previous edge lines;
            // shifting an edge by its offset gives a parallel line through p.
            var d2 = p - CrossPointHelper.GetPerpPoint(p1, p2, p).P;
            var d0 = p - CrossPointHelper.GetPerpPoint(p1, p0, p).P;
            var c2 = CrossPointHelper.GetCrossPoint(p1 + d2, p2 + d2, p2, p3);
            // When no crossing with the outer edge is reported, the neighbour is just shifted by
            // the offset; otherwise it moves to the crossing point so the outer edge keeps its
            // line.
            if (c2.Flag == 0)
            {
                p2.Set(p2 + d2);
            }
            else
            {
                p2.Set(c2.P);
            }
            var c0 = CrossPointHelper.GetCrossPoint(p1 + d0, p0 + d0, p0, pm);
            if (c0.Flag == 0)
            {
                p0.Set(p0 + d0);
            }
            else
            {
                p0.Set(c0.P);
            }
            // The dragged vertex is set last because the offsets above were measured from its old
            // position.
            p1.Set(p);
        }
        else
        {
            this.Points[i].Set(p);
        }
        this.Invalidate();
        return i;
    }

    internal override void Write(ParSerializeWriter w, SerializeContext ctx)
    {
        // The attributes are written together with whether the curve is open, followed by a body
        // holding the closed flag and the vertices.
        CurveAttributes.Write(w, ctx, !IsClosed);
        w.WriteBody(
            SerializeName,
            pw =>
            {
                w.WriteBoolean("ic", IsClosed);
                pw.WritePoints("vs", Points);
            },
            false,
            false
        );
    }

    internal override void Read(ParSerializeReader r, SerializeContext ctx)
    {
        // Context-driven attribute defaults are applied before the tags are read, so values read
        // from the file take precedence.
        CurveAttributes.Apply(ctx);
        r.ReadTags2((_, tag) =>
        {
            switch (tag)
            {
                // Short and long tag names are both accepted; "points" uses the older point
                // format.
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
                    // Tags not recognised here go to the attribute reader, whose result decides
                    // whether reading continues.
                    return CurveAttributes.Read(r, tag);
            }
            return true;
        });

        // Closed curves never show arrows, so any arrow styles read are replaced with the default.
        if (IsClosed)
        {
            CurveAttributes.StartArrowStyle.Set(ArrowStyle.DefaultArrow);
            CurveAttributes.EndArrowStyle.Set(ArrowStyle.DefaultArrow);
        }
        this.Invalidate();
    }


    internal int GetStartArrowSegment(DrawContext d, CadShape dst, IList<CadShape> dstShapes, ShapeSegment flag)
    {
        return Helpers.ShapeHelper.GetStartArrowSegment(d, dst, this, dstShapes, flag,
             () =>
             {
                 // Start arrow sits at the first valid segment's start point and points along P0
                 // minus P1, away from the line; with no valid segment, a null point is returned.
                 var seg = PolylineHelper.GetFirstValidSegment(Points);
                 if (seg != null)
                 {
                     var v = (seg.P0 - seg.P1);
                     return (seg.P0, v.GetAngle());

                 }
                 return ((CadPoint?)null, 0);
             });
    }
    internal int GetEndArrowSegment(DrawContext d, CadShape dst, IList<CadShape> shapes, ShapeSegment flag)
    {
        return Helpers.ShapeHelper.GetEndArrowSegment(d, dst, this, shapes, flag,
             () =>
             {
                 // End arrow mirrors the start: it sits at the last valid segment's end point and
                 // points along P1 minus P0.
                 var seg = PolylineHelper.GetLastValidSegment(Points);
                 if (seg != null)
                 {
                     var v = (seg.P1 - seg.P0);
                     return (seg.P1, v.GetAngle());

                 }
                 return ((CadPoint?)null, 0);
             });
    }

    /// <summary>
    /// Queries the polyline can it be removed a vertex.
    /// </summary>
    /// <returns>True if it can, false otherwise.</returns>
    public bool CanRemove()
    {
        // Requires more than two points, so a removal always leaves at least two.
        return Points.Count > 2;
    }
    /// <summary>
    /// Finds the nearest vertex and removes it.
    /// </summary>
    /// <param name="p">A search point.</param>
    /// <returns>True if removed, false otherwise.</returns>
    /// <remarks>If a polyline has no points left after removal, false will be returned.</remarks>
    public bool RemoveNearVertex(CadPoint p)
    {
        if (!CanRemove())
        {
            return false;
        }
        // A negative index means no vertex was found, and nothing is removed.
        int index = PolylineHelper.GetNearIndex(Points, p);
        if (index >= 0)
        {
            RemovePoint(index);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Finds the line segment closest to the vertex and inserts the midpoint.
    /// </summary>
    /// <param name="p">A search point.</param>
    /// <returns>True if inserted, false otherwise.</returns>
    public bool InsertNearVertex(CadPoint p)
    {
        var edge = PolylineHelper.GetNearPointOnSegment(Points, IsClosed, p);
        if (edge != null)
        {
            // Index Count-1 can only be the closing edge, so its midpoint is appended after the
            // last point, which places it between the last and first vertex; with four points,
            // edge 3 appends the midpoint of P3 and P0 as P4.
            if (edge.Index == Points.Count-1)
            {
                AddPoint((Points[^1] + Points[0]) * 0.5);
            }
            else
            {
                InsertPoint(edge.Index + 1, (Points[edge.Index] + Points[edge.Index + 1]) * 0.5);
            }
            return true;
        }
        return false;
    }
}
