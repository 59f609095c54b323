/*
 * Provides the arrowheads drawn at line ends, each as a subclass of ArrowDrawer. Every drawer
 * turns the same inputs (anchor point, size and rotation in radians) into three things: a GDI+
 * preview drawn around the origin, a bounding rectangle, and CAD shapes. The shapes are built as
 * polyline, circle, arc or line objects and are passed on through their own GetShapeSegment,
 * except for the slash, which adds its line directly. The style enums choose between an open,
 * outlined, pen-filled or background-filled look, and the drawers keep no state beyond that
 * choice.
 */
using PreCad.Shape.Helpers;
using CadMath2D;
using System.Collections.Generic;
using System.Drawing;

namespace PreCad.Shape.Style.Arrow
{
    /// <summary>
    /// Base contract for one arrowhead kind. Draw works in local coordinates with no rotation,
    /// while GetShapeSegment and GetExtent place the head at p and rotate it by rad about p.
    /// </summary>
    internal abstract class ArrowDrawer
    {
        public abstract void Draw(Graphics g, Pen pen, float s, Color bg);
        /// <summary>
        /// Returns the count reported by the shape that was built, or for the slash the one line it
        /// adds.
        /// </summary>
        public abstract int GetShapeSegment(DrawContext d, CadPoint p, double size, double rad, LineStyle ls, IList<CadShape> shapes, ShapeSegment flag);
        public abstract CadRect GetExtent(CadPoint p, double size, double rad);
    }
    internal class SimpleArrowDrawer : ArrowDrawer
    {
        /// <summary>
        /// Open draws only the two strokes, Unfilled closes the triangle, Filled fills it with the
        /// pen colour, and Blanked fills it with the background colour so that what lies underneath
        /// is hidden.
        /// </summary>
        public enum Style
        {
            Open,
            Filled,
            Blanked,
            Unfilled,
        }
        private Style mStyle;
        public SimpleArrowDrawer(Style style) { mStyle = style; }


        /// <summary>
        /// The head lies behind the tip along negative x, len long and 2k wide. For example, size
        /// 10 gives the rectangle from (p.X-10, p.Y-2.68) to (p.X, p.Y+2.68), which is then handed
        /// to SpreadRectByRotate with p and rad.
        /// </summary>
        public override CadRect GetExtent(CadPoint p, double size, double rad)
        {
            double len = size;
            // The factor must match the one in Draw and GetShapeSegment, or the extent will not
            // cover the drawn head.
            double k = size * 0.2679491937160492;
            CadRect rc = new CadRect(p.X - len, p.Y - k, p.X, p.Y + k);
            return rc.SpreadRectByRotate(p, rad);
        }

        /// <summary>
        /// The tip is at the origin and the two barbs point back along negative x. Any placement or
        /// rotation has to come from g's transform, because none is applied here.
        /// </summary>
        public override void Draw(Graphics g, Pen pen, float size, Color bg)
        {
            float len = size;
            float k = size * 0.2679492f;
            var pts = new PointF[]
            {
                new PointF(-len, k),
                new PointF(0, 0),
                new PointF(-len, -k)
            };
            switch (mStyle)
            {
                case Style.Open:
                    // DrawLines leaves the path open, so only the two barbs are stroked.
                    g.DrawLines(pen, pts);
                    break;
                case Style.Unfilled:
                    g.DrawPolygon(pen, pts);
                    break;
                case Style.Filled:
                    // The shape is filled first and then outlined with the same pen, so the edge
                    // keeps the pen's width and the fill does not cover it.
                    using (var b = new SolidBrush(pen.Color))
                    {
                        g.FillPolygon(b, pts);
                        g.DrawPolygon(pen, pts);
                    }
                    break;
                case Style.Blanked:
                    // The background brush hides whatever is under the triangle, and the pen
                    // outline is drawn on top.
                    using (var b = new SolidBrush(bg))
                    {
                        g.FillPolygon(b, pts);
                        g.DrawPolygon(pen, pts);
                    }
                    break;
            }
        }
        /// <summary>
        /// Builds the same triangle as Draw, but in model coordinates: each point is rotated about
        /// p and added to a polyline whose closed and fill settings follow mStyle.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, CadPoint p, double size, double rad, LineStyle ls, IList<CadShape> shapes, ShapeSegment flag)
        {
            double len = size;
            double k = size * 0.2679491937160492;
            var pts = new CadPoint[]
            {
                new CadPoint(p.X - len, p.Y + k),
                p.Copy(),
                new CadPoint(p.X - len, p.Y - k)
            };
            var spl = new PolylineShape();
            foreach (var pt in pts)
            {
                pt.Rotate(p, rad);
                spl.AddPoint(pt);
            }
            switch (mStyle)
            {
                case Style.Unfilled: spl.IsClosed = true; break;
                case Style.Open: spl.IsClosed = false; break;
                case Style.Filled:
                    spl.IsClosed = true;
                    // The fill colour is built from the line colour and the low bit of the line
                    // style's flag.
                    spl.FillStyle.FillColor = FillColorManager.CreateFillColor(ls.Color, (ls.Flag & 1) != 0);
                    break;
                case Style.Blanked:
                    spl.IsClosed = true;
                    // The Blanked fill uses a fixed FillSolid value instead of the line colour.
                    spl.FillStyle.FillColor = new FillSolid(-1);
                    break;
            }
            // The line style is applied after the fill is chosen, and the polyline then produces
            // its segments into shapes.
            spl.LineStyle.Set(ls);
            return spl.GetShapeSegment(d, shapes, flag);
        }
    }

    internal class BoxArrowDrawer : ArrowDrawer
    {
        public enum Style
        {
            Filled,
            Blanked,
            Unfilled,
        }
        private Style mStyle;
        public BoxArrowDrawer(Style style) { mStyle = style; }


        public override CadRect GetExtent(CadPoint p, double size, double rad)
        {
            // Unlike the simple arrow, the box is centred on p rather than ending at it.
            CadRect rc = new CadRect(p, size);
            // The value returned by SpreadRectByRotate is not used here; rc is returned as built.
            rc.SpreadRectByRotate(p, rad);
            return rc;
        }

        /// <summary>
        /// Draws a square of side size centred on the origin. d and r are the half-width and
        /// half-height, which are equal.
        /// </summary>
        public override void Draw(Graphics g, Pen pen, float size, Color bg)
        {
            float d = size * 0.5f;
            float r = size * 0.5f;
            switch (mStyle)
            {
                case Style.Unfilled:
                    g.DrawRectangle(pen, -d, -r, size, size);
                    break;
                case Style.Filled:
                    using (var b = new SolidBrush(pen.Color))
                    {
                        g.FillRectangle(b, -d, -r, size, size);
                        g.DrawRectangle(pen, -d, -r, size, size);
                    }
                    break;
                case Style.Blanked:
                    using (var b = new SolidBrush(bg))
                    {
                        g.FillRectangle(b, -d, -r, size, size);
                        g.DrawRectangle(pen, -d, -r, size, size);
                    }
                    break;
            }
        }
        /// <summary>
        /// The four corners lie at ±size/2 from p in the order bottom-left, bottom-right,
        /// top-right, top-left, and each is rotated about p before it is added. For example, size 4
        /// gives corners from (p.X-2, p.Y-2) to (p.X+2, p.Y+2).
        /// </summary>
        public override int GetShapeSegment(DrawContext d, CadPoint p, double size, double rad, LineStyle ls, IList<CadShape> shapes, ShapeSegment flag)
        {
            double sz = size * 0.5;
            double k = size * 0.5;
            var pts = new CadPoint[]
            {
                new CadPoint(p.X - sz, p.Y - k),
                new CadPoint(p.X + sz, p.Y - k),
                new CadPoint(p.X + sz, p.Y + k),
                new CadPoint(p.X - sz, p.Y + k)
            };
            var spl = new PolylineShape();
            foreach (var pt in pts)
            {
                pt.Rotate(p, rad);
                spl.AddPoint(pt);
            }

            // The box is always closed; Unfilled differs from the other styles only by leaving the
            // fill unset.
            spl.IsClosed = true;
            spl.LineStyle.Set(ls);
            switch (mStyle)
            {
                case Style.Filled:
                    spl.FillStyle.FillColor = FillColorManager.CreateFillColor(ls.Color, (ls.Flag & 1) != 0);
                    break;
                case Style.Blanked:
                    spl.FillStyle.FillColor = new FillSolid(-1);
                    break;
            }
            return spl.GetShapeSegment(d, shapes, flag);
        }
    }
    internal class CircleArrowDrawer : ArrowDrawer
    {
        public enum Style
        {
            Filled,
            Blanked,
            Unfilled,
        }
        private Style mStyle;
        public CircleArrowDrawer(Style style) { mStyle = style; }


        /// <summary>
        /// Rotation is ignored, because a circle centred on p covers the same area at any angle.
        /// </summary>
        public override CadRect GetExtent(CadPoint p, double size, double rad) => new CadRect(p, size * 0.5);

        /// <summary>
        /// Draws a circle of diameter size centred on the origin, with the same fill rules as the
        /// box.
        /// </summary>
        public override void Draw(Graphics g, Pen pen, float size, Color bg)
        {
            float d = size * 0.5f;
            float r = size * 0.5f;
            switch (mStyle)
            {
                case Style.Unfilled:
                    g.DrawEllipse(pen, -d, -r, size, size);
                    break;
                case Style.Filled:
                    using (var b = new SolidBrush(pen.Color))
                    {
                        g.FillEllipse(b, -d, -r, size, size);
                        g.DrawEllipse(pen, -d, -r, size, size);
                    }
                    break;
                case Style.Blanked:
                    using (var b = new SolidBrush(bg))
                    {
                        g.FillEllipse(b, -d, -r, size, size);
                        g.DrawEllipse(pen, -d, -r, size, size);
                    }
                    break;
            }
        }
        /// <summary>
        /// The circle is centred on p with radius size/2, and rad is unused.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, CadPoint p, double size, double rad, LineStyle ls, IList<CadShape> shapes, ShapeSegment flag)
        {
            var cs = new CircleShape();
            cs.P0.Set(p);
            cs.Radius = size * 0.5;
            cs.LineStyle.Set(ls);
            switch (mStyle)
            {
                case Style.Filled:
                    cs.FillStyle.FillColor = FillColorManager.CreateFillColor(ls.Color, (ls.Flag & 1) != 0);
                    break;
                case Style.Blanked:
                    cs.FillStyle.FillColor = new FillSolid(-1);
                    break;
            }
            return cs.GetShapeSegment(d, shapes, flag);
        }
    }
    internal class IntegralArrowDrawer : ArrowDrawer
    {
        /// <summary>
        /// The float form of the factor that GetExtent and GetShapeSegment write as a double.
        /// </summary>
        private const float s = 0.35355338f;

        /// <summary>
        /// The integral head is two quarter arcs of radius h, with centres at p+h and p-h along the
        /// rotated x axis. Their combined extent is the union of both arc extents.
        /// </summary>
        public override CadRect GetExtent(CadPoint p, double size, double rad)
        {
            double h = size * 0.3535533845424652;
            var ps = new CadPoint[]
            {
                new CadPoint(p.X + h, p.Y),
                new CadPoint(p.X - h, p.Y)
            };
            foreach (var px in ps)
                px.Rotate(p, rad);

            double radd = CadMath.RadToDeg(rad);
            // The angles must match GetShapeSegment: the first arc spans 90°-180° from the
            // rotation and the second spans 270°-360°.
            CadRect rc = ShapeHelper.ArcExtent(ps[0], h, 1, 0, CadMath.DegToRad(90 + radd), CadMath.DegToRad(180.0 + radd));
            CadRect rc2 = ShapeHelper.ArcExtent(ps[1], h, 1, 0, CadMath.DegToRad(270.0 + radd), CadMath.DegToRad(360.0 + radd));
            rc.Spread(rc2);
            return rc;
        }
        /// <summary>
        /// In local coordinates the first arc has its centre at (d,0) and the second at (-d,0).
        /// Each sweeps 90° and ends at the origin, so together they form an S-shaped curve through
        /// the tip.
        /// </summary>
        public override void Draw(Graphics g, Pen pen, float size, Color bg)
        {
            float d = size * s;
            float r = size * s;
            g.DrawArc(pen, 0, -r, d * 2, r * 2, 180.0f, 90.0f);
            g.DrawArc(pen, -2 * d, -r, d * 2, r * 2, 0.0f, 90.0f);
        }
        /// <summary>
        /// For example, with size 10 and rad 0, h is about 3.54. The first arc is centred at
        /// (p.X+3.54, p.Y) and runs from 90° to 180°, ending at p; the second is centred at
        /// (p.X-3.54, p.Y) and runs from 270° to 360°, also ending at p.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, CadPoint p, double size, double rad, LineStyle ls, IList<CadShape> shapes, ShapeSegment flag)
        {
            double h = size * 0.3535533845424652;
            var ps = new CadPoint[]
            {
                    new CadPoint(p.X + h, p.Y),
                    new CadPoint(p.X - h, p.Y)
            };
            foreach (var px in ps)
                px.Rotate(p, rad);

            double radd = CadMath.RadToDeg(rad);
            ArcShape ac1 = new ArcShape();
            ac1.P0.Set(ps[0]);
            ac1.Radius = h;
            // Start angles are normalised into 0-360 after the rotation in degrees is added, so a
            // rotation of 300° gives a start of 30° rather than 390°.
            ac1.StartAngle = CadMath.NormalizeAngle360(90 + radd);
            ac1.SweepAngle = 90;
            ac1.LineStyle.Set(ls);

            ArcShape ac2 = new ArcShape();
            ac2.P0.Set(ps[1]);
            ac2.Radius = h;
            ac2.StartAngle = CadMath.NormalizeAngle360(270 + radd);
            ac2.SweepAngle = 90;
            ac2.LineStyle.Set(ls);
            // Returns the sum of the counts that the two arcs report.
            return
                ac1.GetShapeSegment(d, shapes, flag) +
                ac2.GetShapeSegment(d, shapes, flag);

        }
    }
    internal class SlashArrowDrawer : ArrowDrawer
    {
        private const float s = 0.35355338f;
        /// <summary>
        /// A single stroke through the origin from (-h, k) to (h, -k); for size 10 it is about 7.07
        /// long.
        /// </summary>
        public override void Draw(Graphics g, Pen pen, float size, Color bg)
        {
            float h = size * s;
            float k = size * s;
            g.DrawLine(pen, -h, k, h, -k);
        }
        public override CadRect GetExtent(CadPoint p, double size, double rad)
        {
            double h = size * 0.3535533845424652;
            double k = size * 0.3535533845424652;
            // The rectangle spans the two end points of the unrotated slash before
            // SpreadRectByRotate is applied about p.
            return new CadRect(new CadPoint(p.X + h, p.Y + k), new CadPoint(p.X - h, p.Y - k)).SpreadRectByRotate(p, rad);
        }


        /// <summary>
        /// Unlike the other drawers, this adds one LineShape straight to shapes instead of calling
        /// a shape's GetShapeSegment, so d and flag are ignored and it always returns 1.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, CadPoint p, double size, double rad, LineStyle ls, IList<CadShape> shapes, ShapeSegment flag)
        {
            double h = size * 0.3535533845424652;
            double k = size * 0.3535533845424652;
            var ps = new CadPoint[]
            {
                    new CadPoint(p.X + h, p.Y + k),
                    new CadPoint(p.X - h, p.Y - k)
            };
            foreach (var px in ps)
                px.Rotate(p, rad);

            LineShape ls2 = new LineShape();
            ls2.P0.Set(ps[0]);
            ls2.P1.Set(ps[1]);
            ls2.LineStyle.Set(ls);
            shapes.Add(ls2);
            return 1;
        }
    }
    internal class NoneArrowDrawer : ArrowDrawer
    {
        public override void Draw(Graphics g, Pen pen, float size, Color bg) { }

        /// <summary>
        /// Adds nothing and reports zero shapes.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, CadPoint p, double size, double rad, LineStyle ls, IList<CadShape> shapes, ShapeSegment flag)
        {
            return 0;
        }
        public override CadRect GetExtent(CadPoint p, double size, double rad)
        {
            // A degenerate rectangle at p, so it adds no area when combined with other extents.
            return new CadRect(p, p);
        }
    }
}
