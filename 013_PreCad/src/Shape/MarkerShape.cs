/*
 * Models a single-point marker: a position P0, a rotation angle in degrees, a marker style that
 * supplies the glyph type name and size, and a line style. Drawing moves the canvas origin to P0
 * and rotates it by Angle, then draws one of seven glyphs in local coordinates sized from
 * MarkerStyle.Size; the dot glyph instead uses a radius taken from the settings. The move, scale,
 * rotate and transform methods update P0 and the angle (and, in TransformWithParameter, the size),
 * each calling Invalidate. GetShapeSegment rebuilds the same geometry as circles, polylines or
 * lines, unless the caller allows markers as they are. Serialization hands both styles to the
 * context before the body, and reading starts from the context's current styles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using CadMath2D;
using CadMath2D.Parameters;

using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Properties;
using PreCad.Shape.Style;
using PreCad.Snap;

namespace PreCad.Shape
{
    /// <summary>
    /// Exposes one handle and one snap point, both at P0.
    /// </summary>
    public class MarkerShape : CadShape
    {
        //
        // プロパティ
        //
        public override string Name { get { return "Marker"; } }

        // Codemapの文字列
        public override string ShortName { get { return "M"; } }

        //
        // メンバ
        //
        public CadPoint P0 { get; set; } = new CadPoint();
        /// <summary>
        /// TypeName selects the glyph and Size is the full width used by drawing, extent and
        /// segment output.
        /// </summary>
        public MarkerStyle MarkerStyle { get; set; } = new MarkerStyle();
        public LineStyle LineStyle { get; set; } = new LineStyle();
        /// <summary>
        /// Degrees, not radians; Rotate converts its radian argument before adding it here.
        /// </summary>
        public double Angle { get; set; }

        // デフォルトコンストラクタ
        public MarkerShape()
        {
        }

        public override string ToString()
        {
            return $"Marker(P0{P0}a({Angle})" +
                $"ms({MarkerStyle})ls({LineStyle}))";
        }

        //
        // 新しいインスタンスを生成する
        //
        public override CadShape Create()
        {
            return new MarkerShape();
        }

        //
        // 属性をを取得する
        //
        public override object GetAttribute(int id)
        {
            // The line style is asked first, so an id that both styles recognise yields the
            // line-style value; null comes back when neither handles it.
            object? attr;
            attr = ShapeAttribute.GetAttribute(LineStyle, id);
            if (attr != null)
                return attr;
            attr = ShapeAttribute.GetAttribute(MarkerStyle, id);
            if (attr != null)
                return attr;
            return null;
        }

        //
        // 属性を設定する
        //
        public override object? SetAttribute(int id, object? attr)
        {
            // A null attribute is rejected up front and neither style is touched.
            if (attr == null)
                return null;

            object? newattr;

            // Same order as GetAttribute: the first style whose SetAttribute returns non-null
            // wins, and the marker style is then not tried.
            newattr = ShapeAttribute.SetAttribute(LineStyle, id, attr);
            if (newattr != null)
                return newattr;

            newattr = ShapeAttribute.SetAttribute(MarkerStyle, id, attr);
            if (newattr != null)
                return newattr;

            return null;
        }

        //
        // 属性のコピー
        //
        public override CadShape Clone()
        {
            // Values are written with Set into the new instance's own style and point objects
            // instead of assigning this shape's references to it.
            MarkerShape shape = new();
            shape.LineStyle.Set(LineStyle);
            shape.MarkerStyle.Set(MarkerStyle);
            shape.P0.Set(P0);
            shape.Angle = Angle;
            return shape;
        }

        //
        // シリアライズ
        //
#pragma warning disable CA1822 // メンバーを static に設定します
        internal override void Write(ParSerializeWriter w, SerializeContext ctx)
        {
            // Both styles go to the context before the body; the body itself carries only the
            // point under "p0" and the angle under "a".
            ctx.Write(w, LineStyle);
            ctx.Write(w, MarkerStyle);
            w.WriteBody(SerializeName, (ParSerializeWriter pw) =>
            {
                pw.WritePoint("p0", P0);
                pw.WriteDouble("a", Angle, 0.0);
            }, false, false);
        }

        internal override void Read(ParSerializeReader r, SerializeContext ctx)
        {
            // Reading begins from the context's current line and marker styles, so a shape without
            // "ls" or "ms" tags takes those; later tags override them.
            LineStyle.Set(ctx.LineStyle);
            MarkerStyle.Set(ctx.MarkerStyle);
            r.ReadTags2((ParSerializeReader _, string tag) =>
            {
                // Short and long tag names are both accepted for angle and styles; the callback
                // returns false for an unknown tag and true once one is handled.
                switch (tag)
                {
                    case "p0":
                        P0.Set(r.ReadPoint());
                        break;
                    case "a":
                    case "angle":
                        Angle = r.ReadDouble();
                        break;
                    case "ms":
                    case "markerStyle":
                        MarkerStyle.Read(r);
                        break;
                    case "ls":
                    case "lineStyle":
                        LineStyle.Read(r);
                        break;
                    default:
                        return false;
                }
                return true;
            });
        }
#pragma warning restore CA1822

        /// <summary>
        /// Builds a new LineStyle holding only the color, width and flag of this shape's style, so
        /// every glyph and every segment shape is drawn with this copy, not with LineStyle itself.
        /// </summary>
        public LineStyle GetDrawLineStyle()
        {
            LineStyle ls = new()
            {
                Color = LineStyle.Color,
                Width = LineStyle.Width,
                Flag = LineStyle.Flag,
            };
            // Clears bit 13 of the flag, e.g. 0x2001 becomes 0x0001; other bits pass through.
            ls.Flag &= ~(1 << 13);
            return ls;
        }

        //
        // 図形を移動する
        //
        public override void Transform(TransformMatrix m)
        {
            // P0 takes the full matrix, while only the linear part A..D goes into Matrix2D, so
            // translation cannot change the angle; a square of side Size at Angle is transformed
            // and its resulting angle kept, and Size stays unchanged here.
            P0 = m * P0;
            Matrix2D m2d = new(m.A, m.B, m.C, m.D);
            RectParameter rect = CadPointHelper.TransformedRectangle(
                MarkerStyle.Size, MarkerStyle.Size, Angle, m2d);
            Angle = rect.AngleDeg;
            Invalidate();
        }

        public override void TransformWithParameter(TransformMatrix m, bool withLineWidth = false)
        {
            // Unlike Transform, the existing P0 object is updated with Set instead of being
            // replaced.
            P0.Set(m * P0);
            Matrix2D m2d = new(m.A, m.B, m.C, m.D);
            RectParameter rect = CadPointHelper.TransformedRectangle(
                MarkerStyle.Size, MarkerStyle.Size, Angle, m2d);
            Angle = rect.AngleDeg;
            // The new size is the side of a square whose diagonal matches the transformed
            // rectangle: a 20 by 20 result gives Hypot 28.28, divided by 1.414 is 20.
            MarkerStyle.Size = (float)(CadMath.Hypot(rect.Width, rect.Height) / Math.Sqrt(2.0));
            // The line width is rescaled only when the caller asks for it.
            if (withLineWidth)
                LineStyle.TransformWithParameter(m);
            Invalidate();
        }

        //
        // 図形を移動する
        //
        public override void Offset(CadPoint dp)
        {
            // Only the position moves; size and angle are untouched.
            Invalidate();
            P0.Offset(dp);
        }

        //
        // 図形を倍率変更する
        //
        public override void Scale(CadPoint p0, double mx, double my)
        {
            // Only P0 is magnified about p0; MarkerStyle.Size is not changed by mx or my.
            Invalidate();
            P0.Magnify(p0, mx, my);
        }

        //
        // 図形を回転する
        //
        public override void Rotate(CadPoint p0, double rad)
        {
            Invalidate();
            // Radians become degrees before adding, e.g. Angle 350 plus pi/6 gives 380, which is
            // then passed through NormalizeAngle360.
            Angle = CadMath.NormalizeAngle360(Angle + CadMath.RadToDeg(rad));
            P0.Rotate(p0, rad);
        }

        public override bool IsValid(DrawContext d)
        {
            // A NaN or infinite coordinate or angle makes the shape invalid; otherwise the marker
            // style decides.
            if (!P0.IsFinite())
                return false;
            if (!double.IsFinite(Angle))
                return false;
            return MarkerStyle.IsValid();
        }

        internal override bool IsVisibleOnDisplay(DrawContext d)
        {
            if (!base.IsVisibleOnDisplay(d))
                return false;

            // Printing always draws; on screen, a non-dot marker whose scaled size is 0.5 or less
            // is skipped, e.g. Size 2 at TranslateScale 0.2 gives 0.4 and is hidden, while dots
            // always pass because they use their own radius.
            if (d.Mode == DrawContext.DrawMode.Print)
                return true;

            if (MarkerStyle.TypeName == "dot")
                return true;
            return d.TranslateScale * MarkerStyle.Size > 0.5;
        }

        public override void OnDraw(Graphics g, DrawContext d)
        {
            if (!IsVisibleOnDisplay(d))
                return;

            DrawMark(g, d);
        }

        private void DrawMark(Graphics g, DrawContext d)
        {
            // The state is saved so the translate and rotate below, and the dot's ScaleTransform,
            // are all undone by Restore; an unknown type name draws nothing.
            GraphicsState st = g.Save();
            PointF p = DrawContext.PaperToCanvas(P0);
            g.TranslateTransform(p.X, p.Y);
            g.RotateTransform(DrawContext.PaperToCanvasAngle(Angle));
            switch (MarkerStyle.TypeName)
            {
                case "asterisk":
                    DrawAsterisk(g, d);
                    break;
                case "circle":
                    DrawCircle(g, d);
                    break;
                case "dot":
                    DrawDot(g, d);
                    break;
                case "plus":
                    DrawPlus(g, d);
                    break;
                case "square":
                    DrawSquare(g, d);
                    break;
                case "triangle":
                    DrawTriangle(g, d);
                    break;
                case "x":
                    DrawX(g, d);
                    break;
                default: break;
            }
            g.Restore(st);
        }

        private void DrawAsterisk(Graphics g, DrawContext d)
        {
            // Three strokes through the origin 60 degrees apart: one vertical, two ending at
            // (±r60, ±r30); Size 10 gives r 5, r60 about 4.33, r30 2.5.
            float r = MarkerStyle.Size * 0.5f;
            float r60 = MarkerStyle.Size * 0.5f * (float)Math.Sqrt(3.0) * 0.5f;
            float r30 = r * 0.5f;
            LineStyle ls = GetDrawLineStyle();
            ls.DrawLine(g, d, 0, -r, 0, r);
            ls.DrawLine(g, d, -r60, -r30, r60, r30);
            ls.DrawLine(g, d, -r60, r30, r60, -r30);
        }

        private void DrawCircle(Graphics g, DrawContext d)
        {
            float s = MarkerStyle.Size;
            float r = MarkerStyle.Size * 0.5f;
            // The ellipse is drawn only when ApplyStyle returns true, using the pen it prepared on
            // d; the bounding box runs from -r with side s, so its diameter equals Size.
            if (GetDrawLineStyle().ApplyStyle(d))
                g.DrawEllipse(d.Pen, -r, -r, s, s);
        }

        private void DrawDot(Graphics g, DrawContext d)
        {
            // When printing, a construction-style dot is skipped; on screen with
            // MarkerDotSizeConstant, the scale applies pixels per millimetre (DpiX / 25.4) and
            // divides out TranslateScale.
            if (d.Mode == DrawContext.DrawMode.Print)
            {
                if (GetDrawLineStyle().IsConstruction)
                    return;
            }
            else
            {
                if (Settings.Default.MarkerDotSizeConstant)
                {
                    float f = (g.DpiX / 25.4f) / d.TranslateScale;
                    g.ScaleTransform(f, f);
                }
            }
            LineStyle ls = GetDrawLineStyle();
            d.SolidBrush.Color = Color.FromArgb(ls.GetDisplayLineColor(d));
            // The radius comes from the settings, not from MarkerStyle.Size, and the fill uses the
            // display line color.
            float r = (float)Settings.Default.MarkerDotRadius;
            float s = r * 2.0f;
            g.FillEllipse(d.SolidBrush, -r, -r, s, s);
        }

        private void DrawPlus(Graphics g, DrawContext d)
        {
            // Each arm spans the full Size, from -r to r.
            float r = MarkerStyle.Size * 0.5f;
            LineStyle ls = GetDrawLineStyle();
            ls.DrawLine(g, d, 0, -r, 0, r);
            ls.DrawLine(g, d, -r, 0, r, 0);
        }

        private void DrawSquare(Graphics g, DrawContext d)
        {
            // Corners at ±Size/2 give a square of side Size, closed by the true argument.
            float r = MarkerStyle.Size * 0.5f;
            PointF[] pts =
            {
                new PointF(-r, -r),
                new PointF(r, -r),
                new PointF(r, r),
                new PointF(-r, r)
            };
            GetDrawLineStyle().DrawLines(g, d, pts, true);
        }

        private void DrawTriangle(Graphics g, DrawContext d)
        {
            // The centroid sits at the origin with s = Size/3: Size 9 gives apex (0, -6) and base
            // corners (±4.5, 3), so width and height both equal Size.
            float r = MarkerStyle.Size * 0.5f;
            float s = MarkerStyle.Size / 3.0f;
            PointF[] pts =
            {
                new PointF(0, -s * 2),
                new PointF(r, s),
                new PointF(-r, s)
            };
            GetDrawLineStyle().DrawLines(g, d, pts, true);
        }

        private void DrawX(Graphics g, DrawContext d)
        {
            // r = Size·√2/4 makes each diagonal stroke Size long: Size 10 gives r about 3.54 and
            // strokes of 10.
            float r = MarkerStyle.Size * (float)Math.Sqrt(2.0) * 0.25f;
            LineStyle ls = GetDrawLineStyle();
            ls.DrawLine(g, d, -r, -r, r, r);
            ls.DrawLine(g, d, r, -r, -r, r);
        }

        //
        // ハンドルの数
        //
        protected override int NumHandle()
        {
            return 1;
        }

        //
        // ハンドルの取得
        //
        protected override CadPoint GetHandle(int i, DrawContext d)
        {
            return P0;
        }

        // ハンドルの設定
        protected override int SetHandle(int i, CadPoint p, DrawContext d, bool isIsometric)
        {
            // The index is ignored since there is only one handle; P0 moves to p and the same
            // index is returned.
            Invalidate();
            P0.Set(p);
            return i;
        }

        // スナップ用の配列
        protected override SnapPoint[] GetSnapPointArray(DrawContext d)
        {
            return [
                new SnapPoint( P0, SnapFlag.Vertex ),
            ];
        }

        protected override CadRect GetExtent(DrawContext d)
        {
            // Half-size of the square extent around P0: the settings dot radius for dots, Size/2
            // for every other type.
            double s = (MarkerStyle.TypeName == "dot") ?
                Settings.Default.MarkerDotRadius :
                MarkerStyle.Size * 0.5;
            return new CadRect(P0, s);
        }

        public override CadRect GetExtentWithExtra(DrawContext d)
        {
            // Inflated by half the displayed line width on each side.
            double w = LineStyle.GetDisplayLineWidth(d, withExpand: true) * 0.5;
            return GetCachedExtent(d).GetInflatedRect(w, w);
        }

        //
        // 分解図を取得する
        //
        public override int GetShapeSegment(
            DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            // With markers allowed the shape is emitted as a clone and counted as one.
            if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWMARKER))
            {
                shapes.Add(Clone());
                return 1;
            }

            // The rebuilt geometry is in paper coordinates, where the vertical offsets carry the
            // opposite sign from the canvas-space drawing code, e.g. the triangle apex is at P0.Y
            // + 2s here but at -2s in DrawTriangle.
            LineStyle ls = GetDrawLineStyle();
            switch (MarkerStyle.TypeName)
            {
                case "dot":
                    {
                        CircleShape c = new();
                        c.LineStyle.Set(ls);
                        // Fill color is built from the line color and bit 0 of the line flag.
                        c.FillStyle.FillColor = FillColorManager.CreateFillColor(ls.Color, (ls.Flag & 1) != 0);
                        c.P0.Set(P0);
                        c.Radius = Settings.Default.MarkerDotRadius;
                        // When circles are not allowed, the circle breaks itself down further and
                        // its count is returned.
                        if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE))
                        {
                            shapes.Add(c);
                            return 1;
                        }
                        else
                        {
                            return c.GetShapeSegment(d, shapes, flag);
                        }
                    }

                case "circle":
                    {
                        CircleShape c = new();
                        c.LineStyle.Set(ls);
                        c.P0.Set(P0);
                        c.Radius = MarkerStyle.Size * 0.5;
                        if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE))
                        {
                            shapes.Add(c);
                            return 1;
                        }
                        else
                        {
                            return c.GetShapeSegment(d, shapes, flag);
                        }
                    }

                case "square":
                    {
                        // Corners are added counter-clockwise from top-left into a closed polyline
                        // of side Size.
                        CadRect r = new CadRect(P0, MarkerStyle.Size * 0.5);
                        PolylineShape n = new();
                        n.LineStyle.Set(ls);
                        n.IsClosed = true;
                        n.AddPoint(r.TopLeft());
                        n.AddPoint(r.BottomLeft());
                        n.AddPoint(r.BottomRight());
                        n.AddPoint(r.TopRight());
                        if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE))
                        {
                            shapes.Add(n);
                            return 1;
                        }
                        return n.GetShapeSegment(d, shapes, flag);
                    }

                case "triangle":
                    {
                        PolylineShape n = new();
                        n.LineStyle.Set(ls);
                        n.IsClosed = true;
                        float s = MarkerStyle.Size / 3.0f;
                        float r = MarkerStyle.Size * 0.5f;
                        CadPoint pt0 = new CadPoint(P0.X, P0.Y + s * 2);
                        CadPoint pt1 = new CadPoint(P0.X + r, P0.Y - s);
                        CadPoint pt2 = new CadPoint(P0.X - r, P0.Y - s);
                        n.AddPoint(pt0);
                        n.AddPoint(pt1);
                        n.AddPoint(pt2);
                        if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE))
                        {
                            shapes.Add(n);
                            return 1;
                        }
                        return n.GetShapeSegment(d, shapes, flag);
                    }

                case "x":
                    {
                        // The x, plus and asterisk cases always produce line shapes, whatever the
                        // flag, and return 2, 2 and 3.
                        double s = MarkerStyle.Size * Math.Sqrt(2.0) * 0.25;
                        LineShape l0 = new();
                        l0.LineStyle.Set(ls);
                        l0.P0.Set(P0.X - s, P0.Y + s);
                        l0.P1.Set(P0.X + s, P0.Y - s);
                        LineShape l1 = new();
                        l1.LineStyle.Set(ls);
                        l1.P0.Set(P0.X + s, P0.Y + s);
                        l1.P1.Set(P0.X - s, P0.Y - s);
                        shapes.Add(l0);
                        shapes.Add(l1);
                        return 2;
                    }

                case "plus":
                    {
                        float s = MarkerStyle.Size * 0.5f;
                        LineShape l0 = new();
                        l0.LineStyle.Set(ls);
                        l0.P0.Set(P0.X, P0.Y + s);
                        l0.P1.Set(P0.X, P0.Y - s);
                        LineShape l1 = new();
                        l1.LineStyle.Set(ls);
                        l1.P0.Set(P0.X - s, P0.Y);
                        l1.P1.Set(P0.X + s, P0.Y);
                        shapes.Add(l0);
                        shapes.Add(l1);
                        return 2;
                    }

                case "asterisk":
                    {
                        double r = MarkerStyle.Size * 0.5;
                        double r60 = MarkerStyle.Size * 0.5 * Math.Sqrt(3.0) * 0.5;
                        double r30 = r * 0.5;
                        LineShape l0 = new();
                        l0.LineStyle.Set(ls);
                        l0.P0.Set(P0.X, P0.Y - r);
                        l0.P1.Set(P0.X, P0.Y + r);
                        LineShape l1 = new();
                        l1.LineStyle.Set(ls);
                        l1.P0.Set(P0.X - r60, P0.Y + r30);
                        l1.P1.Set(P0.X + r60, P0.Y - r30);
                        LineShape l2 = new();
                        l2.LineStyle.Set(ls);
                        l2.P0.Set(P0.X - r60, P0.Y - r30);
                        l2.P1.Set(P0.X + r60, P0.Y + r30);
                        shapes.Add(l0);
                        shapes.Add(l1);
                        shapes.Add(l2);
                        return 3;
                    }
            }

            // An unknown type name adds nothing and returns 0.
            return 0;
        }
    }
}
