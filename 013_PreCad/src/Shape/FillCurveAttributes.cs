using System.Collections.Generic;
using System.Drawing;
using CadMath2D;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Style;

namespace PreCad.Shape
{
    /// <summary>
    /// The line, arrow and fill styles of an open curve (IOpenFillableCurve), kept together so that
    /// polylines, Bezier curves and splines copy, serialize and draw them the same way. The four
    /// style objects are owned here and only ever changed in place.
    /// </summary>
    internal class FillCurveAttributes
    {
        public LineStyle LineStyle { get; } = new(-16777216, 0f, LineTypeManager.LineTypeList[0], 0);
        public ArrowStyle StartArrowStyle { get; } = new(ArrowType.None, 3f);
        public ArrowStyle EndArrowStyle { get; } = new(ArrowType.None, 3f);
        public FillStyle FillStyle { get; } = new();

        public void Set(FillCurveAttributes src)
        {
            LineStyle.Set(src.LineStyle);
            StartArrowStyle.Set(src.StartArrowStyle);
            EndArrowStyle.Set(src.EndArrowStyle);
            FillStyle.Set(src.FillStyle);
        }

        public bool IsValid()
        {
            return LineStyle.IsValid();
        }

        /// <summary>
        /// Lookup order is line, start arrow, end arrow, then fill; the first style that knows the
        /// id answers.
        /// </summary>
        public object? GetAttribute(int id)
        {
            var a = ShapeAttribute.GetAttribute(LineStyle, id);
            if (a != null) return a;
            a = ShapeAttribute.GetStartArrowAttribute(StartArrowStyle, id);
            if (a != null) return a;
            a = ShapeAttribute.GetEndArrowAttribute(EndArrowStyle, id);
            if (a != null) return a;
            return ShapeAttribute.GetAttribute(FillStyle, id);
        }

        public object? SetAttribute(int id, object attr)
        {
            if (attr == null) return null;
            var a = ShapeAttribute.SetAttribute(LineStyle, id, attr);
            if (a != null) return a;
            a = ShapeAttribute.SetStartArrowAttribute(StartArrowStyle, id, attr);
            if (a != null) return a;
            a = ShapeAttribute.SetEndArrowAttribute(EndArrowStyle, id, attr);
            if (a != null) return a;
            return ShapeAttribute.SetAttribute(FillStyle, id, attr);
        }

        /// <summary>
        /// Writes the styles through the context ahead of the shape body. The arrows are left out
        /// when withArrow is false (closed curves), so the context keeps its arrow state.
        /// </summary>
        public void Write(ParSerializeWriter w, SerializeContext ctx, bool withArrow)
        {
            ctx.Write(w, LineStyle);
            if (withArrow)
            {
                ctx.WriteStartArrow(w, StartArrowStyle);
                ctx.WriteEndArrow(w, EndArrowStyle);
            }
            ctx.Write(w, FillStyle);
        }

        /// <summary>
        /// Starts from the context's current styles; tags in the body may override them later.
        /// </summary>
        public void Apply(SerializeContext ctx)
        {
            LineStyle.Set(ctx.LineStyle);
            StartArrowStyle.Set(ctx.StartArrowStyle);
            EndArrowStyle.Set(ctx.EndArrowStyle);
            FillStyle.Set(ctx.FillStyle);
        }

        /// <summary>
        /// Reads one style tag of a shape body; false when the tag is not a style tag.
        /// </summary>
        public bool Read(ParSerializeReader r, string tag)
        {
            switch (tag)
            {
                case "ls":
                case "lineStyle":
                    LineStyle.Read(r);
                    return true;
                case "sa":
                case "startArrow":
                    StartArrowStyle.Read(r);
                    return true;
                case "ea":
                case "endArrow":
                    EndArrowStyle.Read(r);
                    return true;
                case "fs":
                case "fillStyle":
                    FillStyle.Read(r);
                    return true;
                // Older files stored only a solid fill colour.
                case "solidStyle":
                    FillStyle.FillColor = FillColorManager.ReadSolidColor(r);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Draws both arrows of a curve. Each arrow points from the sample point near its end
        /// towards the end, so the sample points must differ from the ends.
        /// </summary>
        public void DrawArrows(Graphics g, DrawContext d, CadPoint start, CadPoint startNext, CadPoint end, CadPoint endPrev)
        {
            var vs = start - startNext;
            if (!vs.IsZero())
            {
                StartArrowStyle.DrawArrow(g, d, start, vs.GetAngle());
            }
            var ve = end - endPrev;
            if (!ve.IsZero())
            {
                EndArrowStyle.DrawArrow(g, d, end, ve.GetAngle());
            }
        }

        /// <summary>
        /// Draws both arrows of a polyline on its first and last segments of non-zero length.
        /// </summary>
        public void DrawArrows(Graphics g, DrawContext d, IReadOnlyList<CadPoint> points)
        {
            var first = PolylineHelper.GetFirstValidSegment(points);
            var last = PolylineHelper.GetLastValidSegment(points);
            if (first == null || last == null)
            {
                return;
            }
            StartArrowStyle.DrawArrow(g, d, first.P0, (first.P0 - first.P1).GetAngle());
            EndArrowStyle.DrawArrow(g, d, last.P1, (last.P1 - last.P0).GetAngle());
        }
    }
}
