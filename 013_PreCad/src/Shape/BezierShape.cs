/*
 * Stores a chain of cubic Bézier segments as one flat point list. Anchors sit at indices 0, 3, 6,
 * … and each segment's two handles sit between them, so a complete curve has 1 + 3k points.
 * AddPoint, AddCurve, SplitCurve, CutCurve, RemoveCurve and SetEditPoint edit the list in that
 * layout, and drawing, extent and snapping return early below four points. Styles forward to
 * CurveAttributes, which Write and Read serialize with the points; Read also rebuilds older
 * vertex-plus-handle formats. Drawing, measuring and polyline export flatten the segments, and
 * segments whose handles sit on their end points become straight lines.
 */
using CadMath2D;
using CadMath2D.Curves;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Helpers;
using PreCad.Utility;
using System.Drawing;
using System.Drawing.Drawing2D;
using CadMath2D.Parameters;

namespace PreCad.Shape;

public class BezierShape : CadShape, IOpenFillableCurve, IVertexEditable
{
    public override string Name => "Bezier";
    public override string ShortName => "B";

    /// <summary>
    /// Each style setter copies into the object CurveAttributes already holds instead of replacing
    /// it, so any reference taken from the getter still sees the new values.
    /// </summary>
    public Style.LineStyle LineStyle
    {
        get => CurveAttributes.LineStyle;
        set => CurveAttributes.LineStyle.Set(value);
    }

    public Style.ArrowStyle StartArrowStyle
    {
        get => CurveAttributes.StartArrowStyle;
        set => CurveAttributes.StartArrowStyle.Set(value);
    }

    public Style.ArrowStyle EndArrowStyle
    {
        get => CurveAttributes.EndArrowStyle;
        set => CurveAttributes.EndArrowStyle.Set(value);
    }

    public Style.FillStyle FillStyle
    {
        get => CurveAttributes.FillStyle;
        set => CurveAttributes.FillStyle.Set(value);
    }

    public IReadOnlyList<CadPoint> Points => mPoints;
    /// <summary>
    /// Flat list of anchor, handle, handle, anchor, …; index % 3 == 0 marks an anchor.
    /// </summary>
    private List<CadPoint> mPoints = new List<CadPoint>();
    /// <summary>
    /// Curve parameter used to place arrows: the arrow direction comes from the point at t = 0.1
    /// from the start, or t = 0.9 at the end.
    /// </summary>
    private double mArrowDelta = 0.1;

    public BezierParameter GetBezierParameter()
    {
        return new BezierParameter(mPoints);
    }

    /// <summary>
    /// Copies every incoming point, so later edits to this shape never move the points held by the
    /// parameter object.
    /// </summary>
    public void SetBezierParameter(BezierParameter par)
    {
        mPoints.Clear();
        foreach (var p in par.Points)
        {
            mPoints.Add(p.Copy());
        }
        Invalidate();
    }

    internal override void Write(ParSerializeWriter w, Document.Serialize.SerializeContext ctx)
    {
        // Attributes are written before the body; Read applies and reads them through the same
        // CurveAttributes object.
        CurveAttributes.Write(w, ctx, true);
        w.WriteBody(SerializeName, (pw) =>
        {
            pw.WritePoints("vs", Points);
        });
    }

    /// <summary>
    /// Legacy per-vertex handles read by Read: Start is the outgoing handle and End the incoming
    /// handle, both stored as offsets from the vertex.
    /// </summary>
    private class ControlPoint
    {
        public CadPoint Start;
        public CadPoint End;

        public ControlPoint()
        {
            Start = new CadPoint();
            End = new CadPoint();
        }
    }

    internal override void Read(ParSerializeReader r, Document.Serialize.SerializeContext ctx)
    {
        // Unknown tags fall through to CurveAttributes.Read in the default branch below.
        CurveAttributes.Apply(ctx);

        List<ControlPoint> cps = null;
        bool isClosed = false;
        r.ReadTags2((_, tag) =>
        {
            switch (tag)
            {
                case "vs":
                case "vertices":
                    r.ReadPoints(mPoints);
                    break;
                case "isClosed":
                    isClosed = r.ReadBoolean();
                    break;
                case "points":
                    // The "points" tag holds points in an older encoding. When "controlPoints" is
                    // also present they are treated as bare vertices and expanded below.
                    r.ReadPointsOld(mPoints);
                    break;
                case "controlPoints":
                    cps = ReadControlPoints(r);
                    break;

                default:
                    return CurveAttributes.Read(r, tag);
            }
            return true;
        });

        // Converts vertices plus relative handles into the flat layout. Example: vertices A, B, C
        // give A, A+A.Start, B+B.End, B, B+B.Start, C+C.End, C. When closed, C+C.Start, A+A.End, A
        // are appended.
        if (cps != null)
        {
            List<CadPoint> points = new();
            // Without one handle pair per vertex the expansion can't be done, so the points are
            // left as they were read.
            if (mPoints.Count != cps.Count)
            {
                return;
            }
            for (int i = 0; i < mPoints.Count; i++)
            {
                if (i == 0)
                {
                    points.Add(Points[i]);
                    continue;
                }
                CadPoint p0 = Points[i - 1];
                CadPoint p1 = Points[i];
                ControlPoint cp0 = cps[i - 1];
                ControlPoint cp1 = cps[i];

                points.Add(p0 + cp0.Start);
                points.Add(p1 + cp1.End);
                points.Add(p1);
            }
            // A closed legacy curve gets an extra segment from the last vertex back to the first.
            // The first point is repeated at the end, which is how GetPolyline and SetEditPoint
            // later detect closure.
            if (isClosed)
            {
                CadPoint p0 = Points.Last();
                CadPoint p1 = Points.First();
                ControlPoint cp0 = cps.Last();
                ControlPoint cp1 = cps.First();

                points.Add(p0 + cp0.Start);
                points.Add(p1 + cp1.End);
                points.Add(p1);

            }
            mPoints.Clear();
            mPoints.AddRange(points);
        }
        Invalidate();
    }

    private List<ControlPoint> ReadControlPoints(ParSerializeReader r)
    {
        List<ControlPoint> cps = new List<ControlPoint>();
        r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
        {
            { "cp", (x) => cps.Add(ReadControlPoint(x)) },
        }, null);
        return cps;
    }

    private ControlPoint ReadControlPoint(ParSerializeReader r)
    {
        ControlPoint cp = new ControlPoint();
        r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
        {
            { "s", (x) => cp.Start = x.ReadPoint() },
            { "e", (x) => cp.End = x.ReadPoint() },
        }, null);
        return cp;
    }

    public override object GetAttribute(int id)
    {
        return CurveAttributes.GetAttribute(id);
    }

    public override object SetAttribute(int id, object attr)
    {
        return CurveAttributes.SetAttribute(id, attr);
    }

    public override void Invalidate()
    {
        base.Invalidate();
    }

    public override CadShape Create()
    {
        return new BezierShape();
    }

    /// <summary>
    /// Copies attributes and every point, so the clone can be edited independently. CutCurve relies
    /// on this.
    /// </summary>
    public override CadShape Clone()
    {
        BezierShape shape = new BezierShape();
        shape.CurveAttributes.Set(CurveAttributes);
        foreach (var p in mPoints)
        {
            shape.mPoints.Add(p.Copy());
        }
        return shape;
    }

    public void ClearPoints()
    {
        mPoints.Clear();
        Invalidate();
    }

    /// <summary>
    /// The first call stores a lone anchor. Later calls add a straight segment whose handles
    /// coincide with its ends, which CreateBezierCurve then emits as a single line.
    /// </summary>
    public void AddPoint(CadPoint p)
    {
        if (mPoints.Count == 0)
        {
            mPoints.Add(p);
        }
        else
        {
            AddCurve(mPoints.Last().Copy(), p.Copy(), p);
        }
        Invalidate();
    }

    /// <summary>
    /// With no points yet, only p is kept and the handles are ignored. Otherwise the three points
    /// are stored as given, without copying.
    /// </summary>
    public void AddCurve(CadPoint cp1, CadPoint cp2, CadPoint p)
    {
        if (mPoints.Count == 0)
        {
            mPoints.Add(p);
        }
        else
        {
            mPoints.Add(cp1);
            mPoints.Add(cp2);
            mPoints.Add(p);
        }
        Invalidate();
    }

    /// <summary>
    /// index must be an anchor index with three points after it. The four points are replaced by
    /// the seven returned by SplitBezier3, so the count grows by 3 and the 1 + 3k layout holds.
    /// </summary>
    public void SplitCurve(int index, double t)
    {
        var s = BezierHelper.SplitBezier3(mPoints[index], mPoints[index + 1],
            mPoints[index + 2], mPoints[index + 3], t);
        mPoints.RemoveRange(index, 4);
        mPoints.InsertRange(index, s);
    }

    /// <summary>
    /// Cuts the curve at parameter t of the segment that starts at anchor index. Returns up to two
    /// shapes; a part with fewer than four points is dropped, so the array can have zero, one or
    /// two entries.
    /// </summary>
    public BezierShape[] CutCurve(int index, double t)
    {
        // Rebuilds a shape from a flat list. pa must hold 1 + 3k points, since the loop reads
        // three points per step.
        void MakeCurve(BezierShape s, IReadOnlyList<CadPoint> pa)
        {
            s.ClearPoints();
            if (pa.Count < 4)
            {
                return;
            }
            s.AddPoint(pa[0]);
            for (int i = 1; i < pa.Count; i += 3)
            {
                s.AddCurve(pa[i], pa[i + 1], pa[i + 2]);
            }
        }
        BezierShape s0 = Clone() as BezierShape;
        BezierShape s1 = Clone() as BezierShape;
        var p0 = s0.Points.ToList();
        var p1 = s1.Points.ToList();

        // Cut exactly at the start anchor. The first part keeps points [0..index] and the second
        // keeps [index..]. Cutting at anchor 0 leaves nothing before it, so the whole curve comes
        // back as one shape.
        if (t.FloatEQ(0))
        {
            if (index == 0)
            {
                return new BezierShape[] { s0 };
            }
            int n0 = p0.Count - (index + 1);
            if (n0 > 0)
            {
                p0.RemoveRange(index + 1, n0);
            }
            int n1 = index;
            if (n1 > 0)
            {
                p1.RemoveRange(0, n1);
            }
        }
        else if (t.FloatEQ(1))
        {
            if (index == p0.Count)
            {
                return new BezierShape[] { s0 };
            }
            int n0 = p0.Count - (index + 4);
            if (n0 > 0)
            {
                p0.RemoveRange(index + 4, n0);
            }
            int n1 = index + 3;
            if (n1 > 0)
            {
                p1.RemoveRange(0, n1);
            }
        }
        else
        {
            // Otherwise the segment is split in two. p[0..3] ends the first part, p[3..6] starts
            // the second, which takes its own copy of p[3].
            var p = BezierHelper.SplitBezier3(p0[index], p0[index + 1],
                p0[index + 2], p0[index + 3], t);
            int n0 = (p0.Count - index);
            if (n0 > 0)
            {
                p0.RemoveRange(index, n0);
            }

            p0.Add(p[0]);
            p0.Add(p[1]);
            p0.Add(p[2]);
            p0.Add(p[3]);
            int n1 = index + 4;
            p1.RemoveRange(0, n1);
            // The second part gets its own copy of the shared split point, so moving the end of
            // one piece doesn't move the start of the other.
            p1.Insert(0, p[3].Copy());
            p1.Insert(1, p[4]);
            p1.Insert(2, p[5]);
            p1.Insert(3, p[6]);
        }

        List<BezierShape> s = new List<BezierShape>();
        MakeCurve(s0, p0);
        MakeCurve(s1, p1);
        if (s0.Points.Count >= 4)
        {
            s.Add(s0);
        }
        if (s1.Points.Count >= 4)
        {
            s.Add(s1);
        }

        return s.ToArray();
    }

    /// <summary>
    /// index is an anchor index. An inner anchor is removed together with its incoming and outgoing
    /// handles, which joins its two neighbouring segments into one. At either end, the anchor and
    /// the handles toward it go.
    /// </summary>
    public void RemoveCurve(int index)
    {
        if (index == 0)
        {
            // A lone anchor has no handles; removing it empties the list.
            if (mPoints.Count == 1)
            {
                mPoints.RemoveAt(0);
            }
            else
            {
                mPoints.RemoveRange(0, 3);
            }
        }
        else if (index == mPoints.Count - 1)
        {
            mPoints.RemoveRange(mPoints.Count - 3, 3);
        }
        else
        {
            mPoints.RemoveRange(index - 1, 3);
        }
        Invalidate();
    }

    /// <summary>
    /// Drops the last segment (two handles and the end anchor), or the lone first anchor when only
    /// one point is left.
    /// </summary>
    public void RemoveLastCurve()
    {
        if (mPoints.Count == 0)
        {
            return;
        }
        if (mPoints.Count == 1)
        {
            mPoints.RemoveAt(0);
        }
        else
        {
            mPoints.RemoveRange(mPoints.Count - 3, 3);
        }
        Invalidate();
    }

    /// <summary>
    /// Valid only if every point is finite, the cached extent is non-null and the attributes pass
    /// their own check.
    /// </summary>
    public override bool IsValid(DrawContext? d)
    {
        foreach (var p in Points)
        {
            if (!p.IsFinite())
            {
                return false;
            }
        }

        if (GetCachedExtent(d).IsNull())
        {
            return false;
        }
        return CurveAttributes.IsValid();
    }

    /// <summary>
    /// Extent of the actual curves as computed by GetBezier3Extent. Below one full segment it
    /// returns an empty rectangle.
    /// </summary>
    protected override CadRect GetExtent(DrawContext? d)
    {
        if (Points.Count < 4)
        {
            DebugLog.Log(this, "GetExtent:Points is empty, so return CadRect of (0,0,0,0)。It is a strange situation.");
            return new CadRect();
        }

        var r = BezierHelper.GetBezier3Extent(Points);
        return r;
    }

    /// <summary>
    /// Includes arrow segments by segmenting the shape first, then grows the box on every side by
    /// half the displayed line width.
    /// </summary>
    public override CadRect GetExtentWithExtra(DrawContext? d)
    {
        var shapes = new CadShapeArray();
        GetShapeSegment(d, shapes, ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE
                                 | ShapeSegment.SHAPESEGMENT_ALLOWARC
                                 | ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE
                                 | ShapeSegment.SHAPESEGMENT_ALLOWBEZIER);
        var r = shapes.GetExtent(d);
        double w = LineStyle.GetDisplayLineWidth(d, true) * 0.5;
        return r.GetInflatedRect(w, w);
    }

    protected override int NumEditPoint()
    {
        return mPoints.Count;
    }

    /// <summary>
    /// Edit points are numbered in a different order from mPoints; see EditPointIndexToIndex.
    /// </summary>
    protected override CadPoint GetEditPoint(int i, DrawContext? d)
    {
        var j = EditPointIndexToIndex(i);
        return mPoints[j];
    }

    /// <summary>
    /// Shorter than one segment, nothing is moved. The returned edit index is always the one passed
    /// in.
    /// </summary>
    protected override int SetEditPoint(int i, CadPoint p, DrawContext? d, bool isIsometric)
    {
        if (mPoints.Count < 4)
        {
            return i;
        }

        int index0 = EditPointIndexToIndex(i);
        // Smooth mode. Dragging a handle turns the opposite handle of the same anchor to point the
        // other way while keeping that handle's own length, so the tangent stays continuous.
        if (isIsometric)
        {
            var p0 = mPoints[0];
            var p1 = mPoints[mPoints.Count - 1];

            // Closure is judged by the first and last points coinciding. Only then does the first
            // anchor's outgoing handle pair with the last anchor's incoming handle.
            bool isClosed = CadPoint.PointEQ(p0, p1);
            int n = index0 % 3;
            if (n == 0)
            {
                SetVertex(index0, p);
            }
            else if (n == 1)
            {
                CadPoint p2 = mPoints[index0 - 1];
                // u points from the anchor to the dragged outgoing handle. The incoming handle at
                // index0 - 2 is placed at anchor − u·length. Example: anchor (0,0), handle dragged
                // to (2,0), other handle 3 away, so it moves to (−3,0).
                var u = (p - p2).UnitPoint();
                mPoints[index0] = p.Copy();
                if (index0 - 2 >= 0)
                {
                    mPoints[index0 - 2] = -u * (mPoints[index0 - 2] - p2).Hypot() + p2;
                }
                else
                {
                    // The first anchor has no incoming handle. On a closed curve the one at Count
                    // − 2, beside the coinciding last anchor, is mirrored instead.
                    if (isClosed)
                    {
                        index0 = mPoints.Count - 2;
                        mPoints[index0] = -u * (mPoints[index0] - p2).Hypot() + p2;
                    }
                }
            }
            else
            {
                // Here index0 is an incoming handle, so its anchor is at index0 + 1 and the paired
                // outgoing handle is at index0 + 2.
                CadPoint p2 = mPoints[index0 + 1];
                var u = (p - p2).UnitPoint();
                mPoints[index0] = p.Copy();

                if (index0 + 2 < mPoints.Count)
                {
                    mPoints[index0 + 2] = -u * (mPoints[index0 + 2] - p2).Hypot() + p2;
                }
                else
                {
                    if (isClosed)
                    {
                        index0 = 1;
                        mPoints[index0] = -u * (mPoints[index0] - p2).Hypot() + p2;
                    }
                }
            }
        }
        else
        {
            // Free mode: an anchor still carries its handles along, but a handle moves alone.
            int n = index0 % 3;
            if (n == 0)
            {
                SetVertex(index0, p);
            }
            else
            {
                mPoints[index0] = p.Copy();
            }
        }
        Invalidate();
        return i;
    }

    /// <summary>
    /// Swaps each anchor with the handle after it. The in-segment offsets 0, 1, 2 map through {1,
    /// 0, 2}: with 7 points, edit indices 0..6 give 1, 0, 2, 4, 3, 5, 6. Indices from Count − 1 up
    /// are returned unchanged, so the last anchor keeps its own index.
    /// </summary>
    private int EditPointIndexToIndex(int i)
    {
        if (i >= mPoints.Count - 1)
        {
            return i;
        }
        int[] tr = {1, 0, 2};

        int j = (i / 3) * 3 + tr[i % 3];
        return j;
    }

    /// <summary>
    /// Moves the anchor at j by the same offset as its neighbouring handles on each side that
    /// exists, so the handles keep their position relative to the anchor.
    /// </summary>
    private void SetVertex(int j, CadPoint p)
    {
        var dp = p - mPoints[j];
        if (j > 0)
        {
            mPoints[j - 1] += dp;
        }
        if (j < mPoints.Count - 1)
        {
            mPoints[j + 1] += dp;
        }
        mPoints[j] += dp;
    }

    #region IVertexEditable

    /// <summary>
    /// More than four points means at least two segments, so removing one vertex still leaves a
    /// full segment.
    /// </summary>
    public bool CanRemove()
    {
        return Points.Count > 4;
    }

    public bool RemoveNearVertex(CadPoint p)
    {
        if (!CanRemove())
        {
            return false;
        }

        int n = BezierHelper.GetNearBezier3Index(Points, p, false);
        if (n >= 0)
        {
            RemoveCurve(n);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Splits the segment nearest to p at the parameter found there, which adds one anchor and two
    /// handles.
    /// </summary>
    public bool InsertNearVertex(CadPoint p)
    {
        var s = BezierHelper.GetNearBezier3PointOnSegment(Points, p);
        if (s != null)
        {
            SplitCurve(s.Index, s.T);
            return true;
        }
        return false;
    }
    #endregion

    #region IMovable
    public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
    {
        Transform(m);
        if (withLine)
        {
            LineStyle.TransformWithParameter(m);
            StartArrowStyle.TransformWithParameter(m);
            EndArrowStyle.TransformWithParameter(m);
            FillStyle.TransformWithParameter(m);
        }
    }

    public override void Transform(TransformMatrix m)
    {
        var m2 = m.Copy();
        m2.Tx = m2.Ty = 0;

        foreach (var p in Points)
        {
            p.Set(m * p);
        }
        Invalidate();
    }

    /// <summary>
    /// Scales every point in place about p0, with separate factors for x and y.
    /// </summary>
    public override void Scale(CadPoint p0, double mx, double my)
    {
        foreach (var p in Points)
        {
            p.Magnify(p0, mx, my);
        }
        Invalidate();
    }

    public override void Offset(CadPoint dp)
    {
        Invalidate();
        foreach (var p in Points)
        {
            p.Offset(dp);
        }
    }

    public override void Rotate(CadPoint p0, double rad)
    {
        Invalidate();
        foreach (var p in Points)
        {
            p.Rotate(p0, rad);
        }
    }
    #endregion

    /// <summary>
    /// Length and area come from the flattened curve using the shared measurement division count.
    /// Other measure types go to the base class.
    /// </summary>
    public override double Measure(MeasureType measureType)
    {
        var b = CreateBezierCurve(ShapeHelper.CurveMeasurementDiv);
        switch (measureType)
        {
            case MeasureType.Length:
                return PolylineHelper.MeasureLengh(b, false);
            case MeasureType.Area:
                return PolylineHelper.MeasureArea(b);
        }

        return base.Measure(measureType);
    }

    protected override Snap.SnapPoint[] GetSnapPointArray(DrawContext d)
    {
        if (Points.Count < 4)
        {
            return Array.Empty<Snap.SnapPoint>();
        }
        // Permanent snap points are the anchors only; handles are never offered.
        List<Snap.SnapPoint> sa = new List<Snap.SnapPoint>();
        for (int i = 0; i < Points.Count; i += 3)
        {
            sa.Add(new Snap.SnapPoint(Points[i], Snap.SnapFlag.Vertex));
        }
        return sa.ToArray();
    }

    internal override Snap.SnapPoint[] GetTemporarySnapPoints(DrawContext d)
    {
        List<Snap.SnapPoint> sa = new List<Snap.SnapPoint>();
        if (Points.Count < 2)
        {
            return Array.Empty<Snap.SnapPoint>();
        }

        // Stops before the final point, so the last anchor isn't offered. With 7 points only
        // anchors 0 and 3 are returned.
        for (int i = 0; i < Points.Count - 1; i += 3)
        {
            sa.Add(new Snap.SnapPoint(Points[i], Snap.SnapFlag.Vertex));
        }
        return sa.ToArray();
    }

    internal override CadPoint? GetSurfacePoint(DrawContext? d, CadPoint p, double radius)
    {
        if (Points.Count < 4)
        {
            return null;
        }

        // Checks the segments in order and returns the nearest curve point of the first segment
        // that lies within radius of p, not the nearest over all segments.
        for (int i = 0; i < Points.Count - 3; i += 3)
        {
            var t = BezierHelper.GetNearBezier3ParametricValue(Points[i], Points[i + 1],
                Points[i + 2], Points[i + 3], p);
            var bezierPoint = Beziers.GetBezier3Point(Points[i], Points[i + 1], Points[i + 2], Points[i + 3], t);

            if (CadMath.FloatLE((bezierPoint - p).Hypot(), radius))
            {
                return bezierPoint;
            }
        }
        return null;
    }

    public override int GetShapeSegment(DrawContext? d, IList<CadShape> shapes, ShapeSegment flag)
    {
        int n = 0;
        // When the caller accepts Bézier shapes, a clone is returned plus any arrow shapes.
        // Otherwise the curve is flattened to a polyline, which segments itself.
        if ((flag & ShapeSegment.SHAPESEGMENT_ALLOWBEZIER) != 0)
        {
            var dst = Clone();
            shapes.Add(dst);
            n++;

            n += GetStartArrowSegment(d, dst, shapes, flag);
            n += GetEndArrowSegment(d, dst, shapes, flag);
            return n;
        }

        return GetPolyline(d).GetShapeSegment(d, shapes, flag);
    }

    public override PolylineShape GetPolyline(DrawContext? d)
    {
        int num = Properties.Settings.Default.SplineToLineDivMax;
        PolylineShape shape = new PolylineShape();
        shape.CurveAttributes.Set(CurveAttributes);
        var b = CreateBezierCurve(num);
        for (int j = b.Count, i = 0; i < j; i++)
        {
            shape.AddPoint(b[i].Copy());
        }

        // Closure is only checked once there are two or more segments; a single segment is never
        // marked closed.
        if (Points.Count > 4)
        {
            shape.IsClosed = CadMath2D.CadPoint.PointEQ(Points.First(), Points.Last());
        }

        return shape;
    }

    public override List<CadPoint>? GetLineSegment(DrawContext? d)
    {
        return CreateBezierCurve(Properties.Settings.Default.SplineToLineDivMax);
    }

    public override void OnDraw(Graphics g, DrawContext d)
    {
        if (!IsVisibleOnDisplay(d))
        {
            return;
        }

        if (mPoints.Count < 4)
        {
            return;
        }

        List<PointF> pa = new List<PointF>();
        // Adaptive flattening per segment. div rises by 4 (first pass 8) until, at 2·div samples,
        // the curve's distance from each chord's midpoint, scaled by d.TranslateScale, is at most
        // 1. Example: div 8 checks t = 1/16, 3/16 … 15/16.
        Beziers.EnumBezier3Points(Points, (p0, p1, p2, p3, i) =>
        {
            int div = 4;
            double maxP = double.MaxValue;
            double dt;
            while (maxP > 1)
            {
                div += 4;
                int num = div * 2;
                dt = 1.0 / num;
                var PP = p0;
                maxP = 0;
                for (int j = 1; j < num; j += 2)
                {
                    var t = dt * j;
                    var BT = Beziers.GetBezier3Point(p0, p1, p2, p3, t);
                    var BT1 = Beziers.GetBezier3Point(p0, p1, p2, p3, t + dt);
                    var pp = (BT1 + PP) * 0.5 - BT;
                    maxP = Math.Max(maxP, pp.Hypot() * d.TranslateScale);
                    PP = BT1;
                }
            }

            // Emits div points per segment from t = 0 but not t = 1, since the next segment's
            // start supplies that point; the curve's final point is added after the loop.
            dt = 1.0 / div;
            for (int j = 0; j < div; j++)
            {
                var p = Beziers.GetBezier3Point(p0, p1, p2, p3, dt * j);
                pa.Add(DrawContext.PaperToCanvas(p));
            }
            return true;
        });
        pa.Add(DrawContext.PaperToCanvas(Points.Last()));

        var pts = pa.ToArray();

        // The same point array is filled as a polygon and then stroked.
        d.Fill(g, FillStyle, GetCachedExtent(d), 0.0f, (b) =>
        {
            g.FillPolygon(b, pts);
        });

        if (CurveAttributes.LineStyle.DrawLines(g, d, pts, false))
        {
            // Arrows use the first and last segments that aren't collapsed to a single point, so a
            // degenerate end segment doesn't give the arrow a direction of zero length.
            int bi = GetFirstValidSegemnt();
            int ei = GetLastValidSegemnt();
            if (bi >= 0 && ei >= 0)
            {
                var sp = Beziers.GetBezier3Point(mPoints[bi], mPoints[bi + 1], mPoints[bi + 2], mPoints[bi + 3], mArrowDelta);
                var ep = Beziers.GetBezier3Point(mPoints[ei], mPoints[ei + 1], mPoints[ei + 2], mPoints[ei + 3], 1 - mArrowDelta);
                CurveAttributes.DrawArrows(g, d, mPoints[0], sp, mPoints[^1], ep);
            }
        }

        if (d.Mode == DrawContext.DrawMode.Bone && d.DrawShapeControlLine)
        {
            // For each segment, draws a guide line from its start anchor to its first handle and
            // from its end anchor to its second handle.
            for (int i = 3; i < Points.Count; i += 3)
            {
                DrawControlPointAssistLine(g, d, Points[i - 3], Points[i - 2]);
                DrawControlPointAssistLine(g, d, Points[i - 0], Points[i - 1]);
            }
        }
    }

    /// <summary>
    /// Holds line, arrow and fill styles; Clone copies it into the new shape and Write and Read
    /// serialize it.
    /// </summary>
    internal FillCurveAttributes CurveAttributes = new FillCurveAttributes();

    /// <summary>
    /// Each segment adds its own points from CreateBezier3 without the end point, and the last
    /// anchor is added once at the end. A segment whose handles sit on its ends adds only its start
    /// point, giving a straight edge.
    /// </summary>
    private List<CadPoint> CreateBezierCurve(int div)
    {
        List<CadPoint> points = new List<CadPoint>();
        if (Points.Count < 4)
        {
            return points;
        }


        Beziers.EnumBezier3Points(mPoints, (p0, cp0, cp1, p1, i) =>
        {
            if (CadPoint.PointEQ(p0, cp0) && CadPoint.PointEQ(p1, cp1))
            {
                points.Add(p0);
            }
            else
            {
                points.AddRange(Beziers.CreateBezier3(p0, cp0, cp1, p1, div, false));
            }
            return true;
        });
        points.Add(Points.Last());
        return points;
    }

    /// <summary>
    /// A segment counts as valid unless all four of its points coincide. Returns its start index,
    /// or −1 when every segment is collapsed.
    /// </summary>
    private int GetFirstValidSegemnt()
    {
        for (int i = 0; i < Points.Count - 3; i += 3)
        {
            bool b = CadPoint.PointEQ(Points[i], Points[i + 1]) &&
                     CadPoint.PointEQ(Points[i], Points[i + 2]) &&
                     CadPoint.PointEQ(Points[i], Points[i + 3]);
            if (!b)
            {
                return i;
            }
        }

        return -1;
    }

    private int GetLastValidSegemnt()
    {
        for (int i = Points.Count - 4; i >= 0; i -= 3)
        {
            bool b = CadPoint.PointEQ(Points[i], Points[i + 1]) &&
                     CadPoint.PointEQ(Points[i], Points[i + 2]) &&
                     CadPoint.PointEQ(Points[i], Points[i + 3]);
            if (!b)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// The arrow sits at the first valid anchor, pointing from the curve point at t = 0.1 toward
    /// that anchor, which gives the start tangent's direction.
    /// </summary>
    private int GetStartArrowSegment(DrawContext? d, CadShape dst, IList<CadShape> dstShapes, ShapeSegment flag)
    {
        if (mPoints.Count < 4)
        {
            return 0;
        }

        return ShapeHelper.GetStartArrowSegment(d, dst, this, dstShapes, flag, () =>
        {
            int j = GetFirstValidSegemnt();
            if (j >= 0)
            {
                var p = Beziers.GetBezier3Point(mPoints[j], mPoints[j + 1], mPoints[j + 2], mPoints[j + 3], mArrowDelta);
                var e = mPoints[j] - p;
                return (mPoints[j], e.GetAngle());
            }
            else
            {
                return (null, 0);
            }
        });
    }

    /// <summary>
    /// Mirror of the start arrow: the end anchor of the last valid segment, with the direction from
    /// t = 0.9 toward it.
    /// </summary>
    private int GetEndArrowSegment(DrawContext? d, CadShape dst, IList<CadShape> shapes, ShapeSegment flag)
    {
        if (mPoints.Count < 4)
        {
            return 0;
        }

        return ShapeHelper.GetEndArrowSegment(d, dst, this, shapes, flag, () =>
        {
            int j = GetLastValidSegemnt();
            if (j >= 0)
            {
                var p = Beziers.GetBezier3Point(mPoints[j], mPoints[j + 1], mPoints[j + 2], mPoints[j + 3],
                    1 - mArrowDelta);
                var e = mPoints[j + 3] - p;
                return (mPoints[j + 3], e.GetAngle());
            }
            else
            {
                return (null, 0);
            }
        });
    }
}
