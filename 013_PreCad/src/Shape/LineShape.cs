/*
 * Defines a straight line segment shape with two endpoints, a line style and an arrow style for
 * each end, built on the shared CadShape machinery. Editing goes through handles, transforms and
 * attribute ids, and most of these call Invalidate before moving the points so cached extents are
 * rebuilt. Drawing, extent, segment expansion and polyline conversion all take their arrow
 * direction from the vector P0 - P1. Serialization writes styles through the SerializeContext
 * before the point body, and reading starts from the context's current styles, so the two must
 * stay in step.
 */
using CadMath2D;
using CadMath2D.Parameters;
using System;
using PreCad.Document.Serialize;
using PreCad.Document;
using PreCad.Shape.Style;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Snap;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace PreCad.Shape
{
    /// <summary>
    /// 線分
    /// </summary>
    public class LineShape : CadShape
    {
        public override string Name { get => "Line"; }
        public override string ShortName { get => "L"; }

        /// <summary>
        /// 描画スタイル
        /// </summary>
        public LineStyle LineStyle { get; set; } = new LineStyle(-16777216, 0f, LineTypeManager.LineTypeList[0], 0);
        /// <summary>
        /// 始点矢印形式
        /// </summary>
        public ArrowStyle StartArrowStyle { get; set; } = new ArrowStyle(ArrowType.None, 3f);
        /// <summary>
        /// 終点矢印形式
        /// </summary>
        public ArrowStyle EndArrowStyle { get; set; } = new ArrowStyle(ArrowType.None, 3f);

        /// <summary>
        /// 始点
        /// </summary>
        public CadPoint P0 { get; set; } = new CadPoint();
        /// <summary>
        /// 終点
        /// </summary>
        public CadPoint P1 { get; set; } = new CadPoint();

        /// <summary>
        /// テキスト化
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Debug text, with each endpoint and style rendered by its own ToString inside
            // labelled groups.
            return "Line(p0(" + this.P0.ToString() + ")p1(" + this.P1.ToString() + ")ls(" + this.LineStyle + ")sa(" + this.StartArrowStyle + ")ea(" + this.EndArrowStyle + "))";
        }

        /// <summary>
        /// 新規作成
        /// </summary>
        /// <returns></returns>
        public override CadShape Create()
        {
            // Gives a blank line with default endpoints and styles, not a copy of this one.
            return new LineShape();
        }

        /// <summary>
        /// 複製
        /// </summary>
        /// <returns></returns>
        public override CadShape Clone()
        {
            // The new shape's default point and style objects are filled via Set rather than
            // replaced, so the clone holds its own instances instead of this shape's references.
            var ls = new LineShape();
            ls.LineStyle.Set(LineStyle);
            ls.P0.Set(P0);
            ls.P1.Set(P1);
            ls.StartArrowStyle.Set(StartArrowStyle);
            ls.EndArrowStyle.Set(EndArrowStyle);
            return ls;
        }

        /// <summary>
        /// パラメータ取得
        /// </summary>
        /// <returns></returns>
        public LineParameter GetLineParameter()
        {
            // Copies the endpoints so that editing the returned parameter does not move this
            // shape.
            return new LineParameter(P0.Copy(), P1.Copy());
        }

        /// <summary>
        /// パラメータ反映
        /// </summary>
        /// <param name="lineParameter"></param>
        public void SetLineParameter(LineParameter lineParameter)
        {
            // Writes the values into the existing point objects rather than storing the
            // parameter's points.
            P0.Set(lineParameter.P0);
            P1.Set(lineParameter.P1);
        }

        /// <summary>
        /// シリアライズ
        /// </summary>
        /// <param name="w"></param>
        /// <param name="ctx"></param>
        internal override void Write(ParSerializeWriter w, SerializeContext ctx)
        {
            // Styles go through the context before the body; the reader below starts from the
            // context's styles, so this order must match Read.
            ctx.Write(w, LineStyle);
            ctx.WriteStartArrow(w, StartArrowStyle);
            ctx.WriteEndArrow(w, EndArrowStyle);
            // Both endpoints are stored together under the single "pp" tag.
            w.WriteBody(SerializeName, delegate (ParSerializeWriter pw) { pw.WritePointPair("pp", P0, P1); }, false, false);
        }

        /// <summary>
        /// デシリアライズ
        /// </summary>
        /// <param name="r"></param>
        /// <param name="ctx"></param>
        internal override void Read(ParSerializeReader r, SerializeContext ctx)
        {
            // Starts from the styles the context currently holds; any style tags in the body then
            // override them.
            LineStyle.Set(ctx.LineStyle);
            StartArrowStyle.Set(ctx.StartArrowStyle);
            EndArrowStyle.Set(ctx.EndArrowStyle);
            r.ReadTags2((x, tag) =>
            {
                switch (tag)
                {
                    // Each style accepts a short and a long tag name, and "p0"/"p1" read the
                    // points one at a time as an alternative to "pp".
                    case "pp": x.ReadPointPair(P0, P1); break;
                    case "ls":
                    case "lineStyle": LineStyle.Read(x); break;
                    case "sa":
                    case "startArrow": StartArrowStyle.Read(x); break;
                    case "ea":
                    case "endArrow": EndArrowStyle.Read(x); break;

                    case "p0": x.ReadPoint(P0); break;
                    case "p1": x.ReadPoint(P1); break;
                    // Returning false marks the tag as not handled by this shape.
                    default: return false;
                }
                return true;
            });
        }

        /// <summary>
        /// 属性取得
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override object? GetAttribute(int id)
        {
            // Tries the line style first, then the start arrow, then the end arrow; the first
            // non-null result wins, so an id that two of them recognize resolves to the earlier
            // one.
            var attr = PreCad.Shape.Style.ShapeAttribute.GetAttribute(LineStyle, id);
            if (attr != null) return attr;
            attr = PreCad.Shape.Style.ShapeAttribute.GetStartArrowAttribute(StartArrowStyle, id);
            if (attr != null) return attr;
            attr = PreCad.Shape.Style.ShapeAttribute.GetEndArrowAttribute(EndArrowStyle, id);
            if (attr != null) return attr;
            return null;
        }

        /// <summary>
        /// 属性設定
        /// </summary>
        /// <param name="id"></param>
        /// <param name="attr"></param>
        /// <returns></returns>
        public override object? SetAttribute(int id, object? attr)
        {
            // A null value changes nothing and returns null, the same result as an id that no
            // style accepts.
            if (attr == null) return null;
            object? o;
            o = PreCad.Shape.Style.ShapeAttribute.SetAttribute(LineStyle, id, attr);
            if (o != null) return o;
            o = PreCad.Shape.Style.ShapeAttribute.SetStartArrowAttribute(StartArrowStyle, id, attr);
            if (o != null) return o;
            o = PreCad.Shape.Style.ShapeAttribute.SetEndArrowAttribute(EndArrowStyle, id, attr);
            if (o != null) return o;
            return null;
        }

        /// <summary>
        /// 計測、長さ・角度
        /// </summary>
        /// <param name="measureType"></param>
        public override double Measure(MeasureType measureType)
        {
            switch (measureType)
            {
                case MeasureType.Length:
                    // Euclidean length of P1 - P0; for (0,0) to (3,4) this gives 5.
                    return (P1 - P0).Hypot();
                case MeasureType.Angle:
                    // Angle of the direction from P0 toward P1; any other measure type falls
                    // through to the base class.
                    return (P1 - P0).GetAngle360();
            }
            return base.Measure(measureType);
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="g">グラフィックス</param>
        /// <param name="d">描画モード</param>
        public override void OnDraw(System.Drawing.Graphics g, DrawContext d)
        {
            if (!IsVisibleOnDisplay(d)) return;
            // Arrows are drawn only when DrawLine reports that it drew the line.
            if (LineStyle.DrawLine(g, d, DrawContext.PaperToCanvas(P0), DrawContext.PaperToCanvas(P1)))
            {
                // v points from P1 toward P0, and a zero-length line has no direction, so its
                // arrows are skipped.
                var v = P0 - P1;
                if (!v.IsZero())
                {
                    var a = v.GetAngle();
                    StartArrowStyle.DrawArrow(g, d, P0, a);
                    // The end arrow faces the opposite way; adding π and subtracting 2π once it
                    // reaches that value, for example 1.5π becomes 2.5π and then 0.5π.
                    a += Math.PI;
                    if (a >= Math.PI * 2) a -= Math.PI * 2;
                    EndArrowStyle.DrawArrow(g, d, P1, a);
                }
            }
        }

        /// <summary>
        /// 域内包矩形取得
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public override CadRect GetExtentWithExtra(DrawContext d)
        {
            // Starts from the cached endpoint rectangle and widens it so arrowheads and stroke
            // width fit inside.
            var r = GetCachedExtent(d);
            var v = P0 - P1;
            if (!v.IsZero())
            {
                r.Spread(StartArrowStyle.GetExtent(P0, v.GetAngle()));
                r.Spread(EndArrowStyle.GetExtent(P1, (-v).GetAngle()));
            }
            // Half the displayed line width is added on every side because the stroke is centred
            // on the segment.
            var h = LineStyle.GetDisplayLineWidth(d, true) * 0.5;
            return r.GetInflatedRect(h, h);
        }

        /// <summary>
        /// セグメント線分列取得
        /// </summary>
        /// <param name="d"></param>
        /// <param name="shapes"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public override int GetShapeSegment(DrawContext d,IList<CadShape> shapes, ShapeSegment flag)
        {
            // A clone of the line itself always comes first and counts as one.
            shapes.Add((CadShape)this.Clone());
            var cnt = 1;
            // SHAPESEGMENT_ALLOWARROWチェック
            if ((flag & ShapeSegment.SHAPESEGMENT_ALLOWARROW) == 0)
            {
                var v = P0 - P1;
                if (!v.IsZero())
                {
                    if (StartArrowStyle.ArrowType != ArrowType.None)
                    {
                        cnt += StartArrowStyle.GetShapeSegment(d, P0, v.GetAngle(), LineStyle, shapes, flag);
                    }
                    if (EndArrowStyle.ArrowType != ArrowType.None)
                    {
                        cnt += EndArrowStyle.GetShapeSegment(d, P1, (-v).GetAngle(), LineStyle, shapes, flag);
                    }
                }
            }
            return cnt;
        }

        /// <summary>
        /// 折線リスト取得、手書き文字認識用
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public override List<CadPoint> GetLineSegment(DrawContext d)
        {
            // Only the two endpoints, copied so the caller cannot move this shape through the
            // list.
            return new List<CadPoint>{ P0.Copy(),P1.Copy() };
        }

        /// <summary>
        /// 折線図形取得
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public override PolylineShape GetPolyline(DrawContext d)
        {
            // Gives an open two-point polyline carrying the same line and arrow styles.
            var sh = new PolylineShape();
            sh.AddPoint(P0.Copy());
            sh.AddPoint(P1.Copy());
            sh.IsClosed = false;
            sh.LineStyle.Set(LineStyle);
            sh.StartArrowStyle.Set(StartArrowStyle);
            sh.EndArrowStyle.Set(EndArrowStyle);
            return sh;
        }

        internal override CadPoint? GetSurfacePoint(DrawContext d, CadPoint p, double radius)
        {
            // The foot of the perpendicular from p counts only if it lies within the segment and
            // no farther than radius from p.
            var c = CrossPointHelper.GetPerpPoint(P0, P1, p);
            if (c.IsOnLine && CadMath.FloatLE((p - c.P).Hypot(), radius))
            {
                return c.P;
            }
            return null;
        }

        internal override CadPoint? GetOrthogonalPoint(DrawContext d, CadPoint p, CadPoint anchor, bool extend = false)
        {
            // Uses the anchor, not p, to find the foot of the perpendicular; with extend true, a
            // foot beyond the endpoints is accepted.
            var c = CrossPointHelper.GetPerpPoint(P0, P1, anchor);
            if (!extend)
            {// 延長線が無効の場合は垂足の線分上判定を行う
                if (!c.IsOnLine)
                {
                    return null;
                }
            }
            // If the anchor already lies on the line the foot equals the anchor, and null is
            // returned.
            if (CadMath.FloatEQ((c.P - anchor).Hypot(), 0.0)) return null;
            return c.P;
        }

        internal override CadPoint? GetOrthogonalVector(DrawContext d, CadPoint p)
        {
            if (!CadPointHelper.IsPointOnLine(P0, P1, p)) return null;
            // Unit direction P0 to P1 turned 90 degrees gives the normal; a degenerate line has
            // none.
            var v = (P1 - P0).UnitPoint();
            if (v.IsZero()) return null;
            v.Rotate90();
            return v;
        }

        protected override CadRect GetExtent(DrawContext d)
        {
            // Bounding rectangle of the two endpoints only; arrows and stroke width are added in
            // GetExtentWithExtra.
            return new CadRect(P0, P1);
        }

        protected override SnapPoint[] GetSnapPointArray(DrawContext d)
        {
            // Both ends snap as vertices, and the midpoint snaps as Mid.
            return new SnapPoint[] { new SnapPoint(P0, SnapFlag.Vertex), new SnapPoint(P1, SnapFlag.Vertex), new SnapPoint((P0 + P1) * 0.5, SnapFlag.Mid) };
        }

        protected override int NumHandle()
        {
            return 2;
        }

        protected override CadPoint GetHandle(int i, DrawContext d)
        {
            // Index 1 is P1; every other index maps to P0.
            return i switch { 1 => P1, _ => P0 };
        }

        protected override int SetHandle(int i, CadPoint p, DrawContext d, bool isIsometric)
        {
            Invalidate();
            if (isIsometric)
            {
                // With isometric set, the dragged point is projected onto the current line, so the
                // handle slides along the line's own direction.
                var pp = CrossPointHelper.GetPerpPoint(P0, P1, p);
                if (i == 0) P0.Set(pp.P);
                else P1.Set(pp.P);
            }
            else
            {
                if (i == 1) P1.Set(p); else P0.Set(p);
            }
            return i;
        }

        public override void Transform(TransformMatrix m)
        {
            Invalidate();
            // Unlike the other edits, this replaces the point objects with new results instead of
            // changing them in place.
            P0 = m * P0;
            P1 = m * P1;
        }

        public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
        {
            Transform(m);
            // Styles are transformed too only when withLine is set; otherwise only geometry moves.
            if (withLine)
            {
                LineStyle.TransformWithParameter(m);
                StartArrowStyle.TransformWithParameter(m);
                EndArrowStyle.TransformWithParameter(m);
            }
        }

        public override void Offset(CadPoint dp)
        {
            Invalidate();
            P0.Offset(dp);
            P1.Offset(dp);
            // Invalidated both before and after the move.
            Invalidate();
        }

        public override void Scale(CadPoint p0, double mx, double my)
        {
            Invalidate();
            P0.Magnify(p0, mx, my);
            P1.Magnify(p0, mx, my);
        }

        public override void Rotate(CadPoint p0, double rad)
        {
            Invalidate();
            P0.Rotate(p0, rad);
            P1.Rotate(p0, rad);
        }

        public override bool IsValid(DrawContext d)
        {
            // A line whose endpoints coincide is invalid, as is one with a non-finite coordinate
            // or an invalid line style.
            return LineStyle.IsValid() && P0.IsFinite() && P1.IsFinite() && !CadPoint.PointEQ(P0, P1);
        }

    }
}
