/*
 * A CAD shape stored as an ordered list of path elements (start, line, Bezier, end) that it
 * serializes, transforms, measures, draws and breaks into simpler shapes. Most geometric queries
 * call PathHelper.WalkPath over the element list with a private walker class. The walker collects
 * results through its callbacks: flattened point lists, snap points, a surface point near a given
 * point, or edit handles. Flattened curves and edit handles are cached in fields, and Invalidate
 * clears both caches. AddPath, ClearPathElements, Transform and SetEditPoint call Invalidate after
 * changing the elements. Conversion to other shapes goes through PathConverter, and every produced
 * shape copies this shape's line and fill styles.
 */
using CadMath2D;
using CadMath2D.Curves;
using CadMath2D.Path;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Properties;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Snap;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

#nullable enable

namespace PreCad.Shape
{
    public class PathShape : CadShape, IComposedShape
    {
        private List<IPathElement> mPathElements = new ();
        public IReadOnlyList<IPathElement> PathElements => mPathElements;
        public LineStyle LineStyle { get; set; } = new LineStyle(-16777216, 0f, LineTypeManager.LineTypeList[0], 0);
        public FillStyle FillStyle { get; set; } = new FillStyle();
        /// <summary>
        /// Cache of flattened point lists, one per subpath that has at least one segment; null
        /// means it must be rebuilt on the next read of Curves.
        /// </summary>
        private List<List<CadPoint>>? mCurves;
        public override string Name => "Path";
        public override string ShortName => "Pa";

        /// <summary>
        /// Built by CreateCurves on the first read after Invalidate, then handed out as the same
        /// list object until the next Invalidate, so callers share it.
        /// </summary>
        public List<List<CadPoint>> Curves
        {
            get
            {
                if (mCurves == null)
                {
                    mCurves = CreateCurves();
                }
                return mCurves;
            }
        }

        public override CadShape Create()
        {
            return new PathShape( );
        }

        /// <summary>
        /// Each element is copied with Copy, so transforming the clone leaves this shape's elements
        /// untouched; the caches are not carried over and the clone rebuilds them lazily.
        /// </summary>
        public override CadShape Clone()
        {
            var c = new PathShape();
            c.LineStyle.Set(LineStyle);
            c.FillStyle.Set(FillStyle);
            foreach (var e in mPathElements)
            {
                c.mPathElements.Add(e.Copy());
            }
            return c;
        }

        /// <summary>
        /// LineStyle is asked first, so an id that LineStyle answers never reaches FillStyle; null
        /// comes back when neither style knows the id.
        /// </summary>
        public override object? GetAttribute(int id)
        {
            var a = ShapeAttribute.GetAttribute(LineStyle, id);
            if (a != null)
            {
                return a;
            }
            a = ShapeAttribute.GetAttribute(FillStyle, id);
            return a;
        }

        /// <summary>
        /// A null attr changes nothing and returns null; otherwise the first style whose
        /// SetAttribute gives a non-null result wins, in the same order as GetAttribute.
        /// </summary>
        public override object? SetAttribute(int id, object attr)
        {
            if (attr == null)
            {
                return null;
            }
            var r = ShapeAttribute.SetAttribute(LineStyle, id, attr);
            if (r != null)
            {
                return r;
            }
            r = ShapeAttribute.SetAttribute(FillStyle, id, attr);
            return r;
        }

        #region serialize
        /// <summary>
        /// Both styles are written through the context ahead of the body. Inside the body, the "p"
        /// block lists the elements in order under one-letter tags: s for a start point, e for the
        /// closed flag, l for line points, b for Bezier points. ReadPath expects these same tags.
        /// </summary>
        internal override void Write(ParSerializeWriter w, Document.Serialize.SerializeContext ctx)
        {
            ctx.Write(w, LineStyle);
            ctx.Write(w, FillStyle);
            w.WriteBody(SerializeName, bodyWriter =>
            {
                w.WriteBody("p", pathWriter =>
                {
                    w.WriteList<IPathElement>(PathElements, (elementWriter, element) =>
                    {
                        // An element of any other type gets no tag from this callback.
                        if (element is StartPathElement start)
                        {
                            w.WritePoint("s", start.P);
                        }
                        else
                        if (element is EndPathElement end)
                        {
                            w.WriteBoolean("e", end.IsClosed);
                        }
                        else
                        if (element is LinePathElement line)
                        {
                            w.WritePoints("l", line.Points);
                        }
                        else
                        if (element is BezierPathElement bez)
                        {
                            w.WritePoints("b", bez.Points);
                        }
                    });
                }, newLine: true);
            }, newLine: false);
        }

        /// <summary>
        /// Styles are first reset to the context's current styles, so a body without ls or fs tags
        /// keeps those values. Both the short and long tag names are accepted. Unknown tags return
        /// false to ReadTags2.
        /// </summary>
        internal override void Read(ParSerializeReader r, Document.Serialize.SerializeContext ctx)
        {
            LineStyle.Set(ctx.LineStyle);
            FillStyle.Set(ctx.FillStyle);
            mPathElements.Clear();
            r.ReadTags2((_, tag) =>
            {
                switch (tag)
                {
                    case "p":
                        ReadPath(r);
                        break;
                    case "ls":
                    case "lineStyle":
                        LineStyle.Read(r);
                        break;
                    case "fs":
                    case "fillStyle":
                        FillStyle.Read(r);
                        break;
                    default:
                        return false;
                }
                return true;
            });
        }
        /// <summary>
        /// Elements are appended in the order their tags appear, so the start, segment and end
        /// order written by Write is restored as it was.
        /// </summary>
        private void ReadPath(ParSerializeReader r)
        {
            r.ReadTags2((_, tag2) =>
            {
                switch (tag2)
                {
                    case "s":
                        mPathElements.Add(new StartPathElement(r.ReadPoint()));
                        break;

                    case "e":
                        mPathElements.Add(new EndPathElement(r.ReadBoolean()));
                        break;

                    case "l":
                        var line = new LinePathElement();
                        r.ReadPoints(line.Points);
                        mPathElements.Add(line);
                        break;

                    case "b":
                        var bez = new BezierPathElement();
                        r.ReadPoints(bez.Points);
                        mPathElements.Add(bez);
                        break;
                    default:
                        return false;
                }
                return true;
            });
        }
        #endregion

        /// <summary>
        /// Drops both caches so Curves and GetEditPointList rebuild from the current elements on
        /// their next use.
        /// </summary>
        public override void Invalidate()
        {
            base.Invalidate();
            mCurves = null;
            mEditPointWalker = null;
        }

        /// <summary>
        /// A path with no elements, an invalid line style or any single invalid element counts as
        /// invalid.
        /// </summary>
        public override bool IsValid(DrawContext d)
        {
            if (!LineStyle.IsValid())
            {
                return false;
            }
            if (mPathElements.Count == 0)
            {
                return false;
            }
            foreach (var e in mPathElements)
            {
                if (!e.IsValid())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Flattens the path into point lists. pts collects the current subpath and is created
        /// lazily by the first segment, seeded with that segment's starting point. A subpath with a
        /// start but no segments therefore produces no list.
        /// </summary>
        private class PathCurve : PathHelper.IPathWalker
        {
            /// <summary>
            /// Read once when the walker is constructed; it is the division count passed to
            /// Beziers.CreateBezier3.
            /// </summary>
            private int div = Settings.Default.SplineToLineDivMax;
            public List<List<CadPoint>> Curves = new List<List<CadPoint>>( );
            private List<CadPoint>? pts;
            public bool OnInitialize()
            {
                return true;
            }

            public bool OnStart(CadPoint p)
            {
                return true;
            }

            public bool OnLine(CadPoint current, CadPoint next)
            {
                if (pts == null)
                {
                    pts = new List<CadPoint>();
                    pts.Add(current.Copy());
                }
                pts.Add(next.Copy());
                return true;
            }
            public bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3)
            {
                if (pts == null)
                {
                    pts = new List<CadPoint>();
                    pts.Add(current.Copy());
                }
                // When p1 equals the start and p2 equals the end, the curve is a straight segment,
                // so only its end point is added instead of div interpolated points.
                if (CadPoint.PointEQ(current, p1) && CadPoint.PointEQ(p2, p3))
                {
                    pts.Add(p3.Copy());
                    return true;
                }
                var r = Beziers.CreateBezier3(current, p1, p2, p3, div, true);
                // Starts at 1 because r[0] is the segment's start, which is already the last point
                // in pts.
                for (int i = 1; i < r.Count; ++i)
                {
                    pts.Add(r[i]);
                }
                return true;
            }
            /// <summary>
            /// For a closed subpath a copy of the start point is appended, so the list ends where
            /// it began; e.g. square corners A,B,C,D become A,B,C,D,A. pts is reset so the next
            /// subpath starts a new list.
            /// </summary>
            public bool OnEnd(CadPoint current, CadPoint start, bool isClosed)
            {
                if (pts == null)
                {
                    return true;
                }
                if (pts.Count > 0)
                {
                    if (isClosed)
                    {
                        pts.Add(start.Copy());
                    }
                    Curves.Add(pts);
                }
                pts = null;
                return true;
            }
        }

        /// <summary>
        /// AddRange stores the same element objects, not copies, so a later Transform or
        /// SetEditPoint on this shape also changes elements still referenced by the caller's list.
        /// </summary>
        public void AddPath(IReadOnlyList<IPathElement> pathElementList)
        {
            mPathElements.AddRange(pathElementList);
            Invalidate();
        }

        public void ClearPathElements()
        {
            mPathElements.Clear();
            Invalidate();
        }

        /// <summary>
        /// withLine additionally lets the line and fill styles adjust their own parameters to the
        /// matrix.
        /// </summary>
        public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
        {
            Transform(m);
            if (withLine)
            {
                LineStyle.TransformWithParameter(m);
                FillStyle.TransformWithParameter(m);
            }
        }
        public override void Transform(TransformMatrix m)
        {
            foreach (var e in mPathElements)
            {
                e.Transform(m);
            }
            Invalidate();
        }

        /// <summary>
        /// The extent is the union of the bounds of the flattened curves. A Bezier therefore
        /// contributes its flattened points, not its control points. A path with no curves yields a
        /// default CadRect.
        /// </summary>
        protected override CadRect GetExtent(DrawContext d)
        {
            CadRect? extent = null;
            foreach(var c in Curves)
            {
                if (c.Count > 0)
                {
                    var r = CadRect.GetBounds(c);
                    if (extent == null)
                    {
                        extent = r;
                    }
                    else
                    {
                        extent.Spread(r);
                    }
                }
            }
            return extent ?? new CadRect();
        }
        /// <summary>
        /// Inflated by half the displayed line width on each side; e.g. a display width of 2 grows
        /// the rectangle by 1 in every direction.
        /// </summary>
        public override CadRect GetExtentWithExtra(DrawContext d)
        {
            var m = LineStyle.GetDisplayLineWidth(d, withExpand: true) * 0.5;
            return GetCachedExtent(d).GetInflatedRect(m, m);
        }
        protected override int NumEditPoint()
        {
            return GetEditPointList().Count;
        }

        protected override CadPoint GetEditPoint(int i, DrawContext d)
        {
            return GetEditPointList()[i].Item1;
        }

        /// <summary>
        /// Index i follows the handle order built by EditPointWalker. The call writes into the
        /// CadPoint object stored at that index. Invalidate then drops the handle list and the
        /// curves, so both are rebuilt from mPathElements.
        /// </summary>
        protected override int SetEditPoint(int i, CadPoint p, DrawContext d, bool isIsometric)
        {
            var cp = GetEditPointList();
            cp[i].Item1.Set(p);
            Invalidate();
            return i;
        }

        protected override SnapPoint[] GetSnapPointArray(DrawContext d)
        {
            var w = new SnapPointWalker();
            PathHelper.WalkPath(mPathElements, w);
            return w.Snaps.ToArray();
        }

        private class SnapPointWalker : PathHelper.IPathWalker
        {
            public List<SnapPoint> Snaps = new List<SnapPoint>();

            public bool OnInitialize()
            {
                return true;
            }

            public bool OnStart(CadPoint p)
            {
                Snaps.Add(new SnapPoint(p, SnapFlag.Vertex));
                return true;
            }

            /// <summary>
            /// Each line segment adds its end point and its midpoint; e.g. (0,0) to (4,2) gives a
            /// vertex at (4,2) and a mid snap at (2,1).
            /// </summary>
            public bool OnLine(CadPoint current, CadPoint next)
            {
                Snaps.Add(new SnapPoint(next, SnapFlag.Vertex));
                Snaps.Add(new SnapPoint((next + current) * 0.5, SnapFlag.Mid));
                return true;
            }


            /// <summary>
            /// Bezier segments add only their end point, with no midpoint and no control points.
            /// </summary>
            public bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3)
            {
                Snaps.Add(new SnapPoint(p3, SnapFlag.Vertex));
                return true;
            }

            public bool OnEnd(CadPoint current, CadPoint start, bool IsClosed)
            {
                return true;
            }
        }

        /// <summary>
        /// Returns whatever SurfacePointWalker stored, or null when no segment came within radius
        /// of p.
        /// </summary>
        internal override CadPoint? GetSurfacePoint(DrawContext d, CadPoint p, double radius)
        {
            var w = new SurfacePointWalker(p, radius);
            PathHelper.WalkPath(mPathElements, w);
            return w.SurfacePoint;
        }
        private class SurfacePointWalker : PathHelper.IPathWalker
        {
            public CadPoint? SurfacePoint;

            private double mRadius;
            private readonly CadPoint[] mBezier = new CadPoint[4];

            private CadPoint mP = new CadPoint();
            public SurfacePointWalker(CadPoint p, double radius)
            {
                mP.Set(p);
                mRadius = radius;
            }
            public bool OnInitialize()
            {
                return true;
            }

            public bool OnStart(CadPoint p)
            {
                return true;
            }

            /// <summary>
            /// Only the perpendicular foot counts, and only when it lies on the segment. A point
            /// near an endpoint but outside the segment's perpendicular range is not matched here.
            /// </summary>
            public bool OnLine(CadPoint current, CadPoint next)
            {
                var cp = CrossPointHelper.GetPerpPoint(current, next, mP);
                if (cp.IsOnLine)
                {
                    var len = (mP - cp.P).Hypot();
                    if (CadMath.FloatLE(len, mRadius))
                    {
                        SurfacePoint = cp.P;
                        // A hit is stored and the callback returns false; misses return true.
                        return false;
                    }
                }
                return true;
            }

            public bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3)
            {
                // One four-element array is reused for every Bezier segment rather than allocating
                // a new one per call.
                mBezier[0] = current;
                mBezier[1] = p1;
                mBezier[2] = p2;
                mBezier[3] = p3;
                var np = BezierHelper.GetNearBezier3PointOnSegment(mBezier, mP);
                if (np != null)
                {
                    var sp = Beziers.GetBezier3Point(current, p1, p2, p3, np.T);
                    var len = (mP - sp).Hypot();
                    if (CadMath.FloatLE(len, mRadius))
                    {
                        SurfacePoint = sp;
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// A closed subpath also tests the implicit closing segment from the last point back to
            /// the start, which neither OnLine nor OnBezier sees.
            /// </summary>
            public bool OnEnd(CadPoint current, CadPoint start, bool IsClosed)
            {
                if (IsClosed)
                {
                    var cp = CrossPointHelper.GetPerpPoint(current, start, mP);
                    if (cp.IsOnLine)
                    {
                        var len = (mP - cp.P).Hypot();
                        if (len <= mRadius)
                        {
                            SurfacePoint = cp.P;
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Flags are checked in priority order. If paths are allowed, a clone is added. Otherwise,
        /// if Beziers are allowed, Bezier shapes are added. Otherwise, if polylines are allowed,
        /// flattened polylines are added. With none of these, each polyline is split further. The
        /// return value is the number of shapes added to the list.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            if ((flag & ShapeSegment.SHAPESEGMENT_ALLOWPATH) != 0)
            {
                shapes.Add(Clone());
                return 1;
            }
            if ((flag & ShapeSegment.SHAPESEGMENT_ALLOWBEZIER) != 0)
            {
                var r = PathConverter.PathToBezierList(PathElements);
                int num = 0;
                foreach (var pts in r)
                {
                    var bez = new BezierShape();
                    // Lists with fewer than four points are skipped and not counted in num.
                    if (pts.Count >= 4)
                    {
                        bez.AddPoint(pts[0]);
                        // Each curve consumes three points after the first; e.g. 7 points give a
                        // start point and two curves (indices 1-3 and 4-6).
                        for (int i = 1; i < pts.Count; i += 3)
                        {
                            bez.AddCurve(pts[i], pts[i + 1], pts[i + 2]);
                        }
                        bez.FillStyle.Set(FillStyle);
                        bez.LineStyle.Set(LineStyle);
                        shapes.Add(bez);
                        ++num;
                    }
                }
                return num;
            }
            // Computed before the polyline check because both remaining branches need it.
            var polylines = GetPolylines(Settings.Default.SplineToLineDivMax);
            if ((flag & ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE) != 0)
            {
                foreach (var p in polylines)
                {
                    shapes.Add(p);
                }
                return polylines.Count;
            }
            int n = 0;
            foreach (var p in polylines)
            {
                n += p.GetShapeSegment(d, shapes, ShapeSegment.SHAPESEGMENT_NONE);
            }
            return n;
        }

        /// <summary>
        /// Always asks for the Bezier decomposition, so the result holds one BezierShape per Bezier
        /// list of at least four points.
        /// </summary>
        public IReadOnlyList<CadShape> GetShapes(DrawContext d)
        {
            var r = new List<CadShape>();
            GetShapeSegment(d, r, ShapeSegment.SHAPESEGMENT_ALLOWBEZIER);
            return r;
        }
        /// <summary>
        /// Unlike GetPolylines, all subpaths are merged by PathToSinglePolygon into one closed
        /// polyline.
        /// </summary>
        public override PolylineShape GetPolyline(DrawContext d)
        {
            var points = PathConverter.PathToSinglePolygon(PathElements, Settings.Default.SplineToLineDivMax);
            var p = new PolylineShape();
            p.AddPoints(points);
            p.IsClosed = true;
            p.LineStyle.Set(LineStyle);
            p.FillStyle.Set(FillStyle);
            return p;
        }

        public override List<CadPoint> GetLineSegment(DrawContext d)
        {
            return GetPolyline(d)?.GetLineSegment(d) ?? new List<CadPoint>();
        }

        /// <summary>
        /// Lists with fewer than two points are dropped. When the first and last points are equal,
        /// the duplicate last point is removed and the polyline is marked closed. For example,
        /// A,B,C,D,A becomes a closed A,B,C,D.
        /// </summary>
        private List<PolylineShape> GetPolylines(int div)
        {
            var r = new List<PolylineShape>();
            var pts = PathConverter.PathToPolylineList(PathElements, div);
            foreach (var line in pts)
            {
                if (line.Count >= 2)
                {
                    var pl = new PolylineShape();
                    foreach (var p in line)
                    {
                        pl.AddPoint(p);
                    }
                    if (CadPoint.PointEQ(line[0], line[line.Count - 1]))
                    {
                        pl.RemoveLastPoint();
                        pl.IsClosed = true;
                    }
                    pl.LineStyle.Set(LineStyle);
                    pl.FillStyle.Set(FillStyle);
                    r.Add(pl);
                }
            }
            return r;
        }

        /// <summary>
        /// Sums the measures of the separate subpath polylines, flattened with
        /// ShapeHelper.CurveMeasurementDiv rather than the drawing division count.
        /// </summary>
        public override double Measure(MeasureType measureType)
        {
            double ret = 0;
            var polylines = GetPolylines(ShapeHelper.CurveMeasurementDiv);
            foreach (var polyline in polylines)
            {
                ret += polyline.Measure(measureType);
            }
            return ret;
        }

        public override void OnDraw(Graphics g, DrawContext d)
        {
            if (!IsVisibleOnDisplay(d))
            {
                return;
            }
            // Each curve becomes its own closed figure in the GraphicsPath used for filling, so an
            // open subpath is still filled as if closed.
            var cs = Curves;
            GraphicsPath path = new GraphicsPath();
            var pfs = new List<PointF[]>();
            foreach (var c in cs)
            {
                if (c.Count > 0)
                {
                    PointF[] pfArray = new PointF[c.Count];
                    for (int i = 0; i < c.Count; ++i)
                    {
                        pfArray[i] = DrawContext.PaperToCanvas(c[i]);
                    }
                    pfs.Add(pfArray);
                    path.StartFigure();
                    path.AddLines(pfArray);
                    path.CloseFigure();
                }
            }

            // The graphics state is saved and restored around fill and outline, so their changes
            // do not carry over to the control-line drawing or later shapes.
            var state = g.Save();

            d.Fill(g, FillStyle, GetCachedExtent(d), 0f, b => g.FillPath(b, path));

            foreach (var pfArray in pfs)
            {
                // Outlines are drawn open because closed subpaths already end on their start
                // point, added by PathCurve.OnEnd.
                LineStyle.DrawLines(g, d, pfArray, isClosed: false);
            }

            g.Restore(state);

            // Only in Bone mode with control lines enabled: each Bezier control point is joined to
            // its anchor. Handles whose second item is null are skipped.
            if (d.Mode == DrawContext.DrawMode.Bone)
            {
                if (d.DrawShapeControlLine)
                {
                    foreach(var (p,cp) in GetEditPointList())
                    {
                        if (cp != null)
                        {
                            DrawControlPointAssistLine(g, d, cp, p);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Cache of edit handles; null until GetEditPointList builds it and again after Invalidate.
        /// </summary>
        EditPointWalker? mEditPointWalker;
        /// <summary>
        /// Handle order is the start point, each line end, and for a Bezier its end point, then p1
        /// paired with the segment start, then p2 paired with the end. The second item is the
        /// anchor a control line is drawn to.
        /// </summary>
        private class EditPointWalker : PathHelper.IPathWalker
        {
            private List<(CadPoint, CadPoint)> mHandles = new List<(CadPoint, CadPoint)>();
            public IReadOnlyList<(CadPoint, CadPoint)> Handles => mHandles;

            public bool OnInitialize()
            {
                // Cleared here so that a walk over a reused walker does not append to the handles
                // of an earlier walk.
                mHandles.Clear();
                return true;
            }

            public bool OnStart(CadPoint p)
            {
                // default! for a reference type is null, which OnDraw checks to tell anchors from
                // control points.
                mHandles.Add((p, default!));
                return true;
            }

            public bool OnLine(CadPoint current, CadPoint next)
            {
                mHandles.Add((next, default!));
                return true;
            }

            public bool OnBezier(CadPoint current, CadPoint p1, CadPoint p2, CadPoint p3)
            {
                mHandles.Add((p3, default!));
                mHandles.Add((p1, current));
                mHandles.Add((p2, p3));
                return true;
            }

            public bool OnEnd(CadPoint current, CadPoint start, bool IsClosed)
            {
                return true;
            }
        }

        /// <summary>
        /// The walk runs once per cache lifetime; NumEditPoint, GetEditPoint, SetEditPoint and
        /// OnDraw all index this same list.
        /// </summary>
        private IReadOnlyList<(CadPoint, CadPoint)> GetEditPointList()
        {
            if (mEditPointWalker == null)
            {
                mEditPointWalker = new EditPointWalker();
                PathHelper.WalkPath(mPathElements, mEditPointWalker);
            }
            return mEditPointWalker.Handles;
        }
        private List<List<CadPoint>> CreateCurves()
        {
            var c = new PathCurve();
            PathHelper.WalkPath(mPathElements, c);
            return c.Curves;
        }
    }
}
