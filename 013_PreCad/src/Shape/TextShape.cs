using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using CadMath2D;
using CadMath2D.Path;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Snap;

namespace PreCad.Shape
{
    /// <summary>
    /// A text of one or more lines. The text sits in a frame: with FrameMode Auto the frame is the
    /// size of the text, with None it is Width × Height (a zero side takes the text's size). P0 is
    /// the frame's basis point (Basis), the frame turns about P0 by Angle (degrees), and the lines
    /// are laid out from the frame's top, aligned across it by TextStyle.TextAlign. The frame can
    /// carry a background (FillStyle) and a border (LineStyle, when TextStyle.FrameBorder is set).
    /// </summary>
    public class TextShape : CadShape, ITextShape
    {
        /// <summary>
        /// How the frame gets its size.
        /// </summary>
        public enum TextFrameMode
        {
            /// <summary>The frame follows the size of the text.</summary>
            Auto = 0,
            /// <summary>The frame keeps Width and Height.</summary>
            None = 1,
        }

        ///<inheritdoc/>
        public override string Name => "Text";
        ///<inheritdoc/>
        public override string ShortName => "T";

        public string Text { get; set; } = "";

        private readonly TextStyle mTextStyle = new();
        /// <summary>
        /// The style is owned by the shape; the setter copies the given style into it.
        /// </summary>
        public TextStyle TextStyle { get => mTextStyle; set => mTextStyle.Set(value); }

        /// <summary>
        /// Background of the frame.
        /// </summary>
        public FillStyle FillStyle { get; set; } = new();

        /// <summary>
        /// Border of the frame, drawn when TextStyle.FrameBorder is set.
        /// </summary>
        public LineStyle LineStyle { get; set; } = new(-16777216, 0f, LineTypeManager.LineTypeList[0], 0);

        /// <summary>
        /// Basis point of the frame.
        /// </summary>
        public CadPoint P0 { get; set; } = new();

        /// <summary>
        /// Direction of the baseline in degrees.
        /// </summary>
        public double Angle { get; set; }

        public ShapeBasis Basis { get; set; } = ShapeBasis.BottomLeft;

        /// <summary>
        /// Frame width in paper units; InitSize stores the current frame size here.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Frame height in paper units.
        /// </summary>
        public double Height { get; set; }

        public TextFrameMode FrameMode { get; set; } = TextFrameMode.Auto;

        public override string ToString()
        {
            return $"Text(p0({P0})a({Angle})b({Basis})t({Text}))";
        }

        ///<inheritdoc/>
        public override CadShape Create()
        {
            return new TextShape();
        }

        ///<inheritdoc/>
        public override CadShape Clone()
        {
            var s = new TextShape
            {
                Text = Text,
                Angle = Angle,
                Basis = Basis,
                Width = Width,
                Height = Height,
                FrameMode = FrameMode,
            };
            s.TextStyle.Set(TextStyle);
            s.FillStyle.Set(FillStyle);
            s.LineStyle.Set(LineStyle);
            s.P0.Set(P0);
            return s;
        }

        /// <summary>
        /// Lookup order is text, fill, then line style.
        /// </summary>
        public override object? GetAttribute(int id)
        {
            object? a = ShapeAttribute.GetAttribute(TextStyle, id);
            if (a != null) return a;
            a = ShapeAttribute.GetAttribute(FillStyle, id);
            if (a != null) return a;
            return ShapeAttribute.GetAttribute(LineStyle, id);
        }

        public override object? SetAttribute(int id, object attr)
        {
            if (attr == null) return null;
            object? a = ShapeAttribute.SetAttribute(TextStyle, id, attr);
            if (a == null) a = ShapeAttribute.SetAttribute(FillStyle, id, attr);
            if (a == null) a = ShapeAttribute.SetAttribute(LineStyle, id, attr);
            if (a != null)
            {
                Invalidate();
            }
            return a;
        }

        #region layout

        private StringDrawer CreateDrawer(DrawContext? d)
        {
            return new StringDrawer(ShapeHelper.ConvertToPrintText(d, Text), TextStyle.GetDrawerFormat());
        }

        /// <summary>
        /// Width and height of the frame for a text block of the given natural size.
        /// </summary>
        private (double w, double h) GetFrameSize(SizeF natural)
        {
            if (FrameMode == TextFrameMode.Auto)
            {
                return (natural.Width, natural.Height);
            }
            return (Width > 0 ? Width : natural.Width, Height > 0 ? Height : natural.Height);
        }

        /// <summary>
        /// The frame before rotation, in paper coordinates, placed by Basis about P0.
        /// </summary>
        private CadRect GetFrame(double w, double h)
        {
            int b = (int)Basis;
            var (bx, by) = (b >= 0 && b < BasisArray.Length) ? BasisArray[b] : BasisArray[0];
            double left = P0.X - bx * w;
            double bottom = P0.Y - by * h;
            return new CadRect(left, bottom, left + w, bottom + h);
        }

        /// <summary>
        /// Tangent of the slant the whole block is sheared by; a slant given per character
        /// (SlantOnlyCharacter) is drawn by the StringDrawer instead.
        /// </summary>
        private double GetBlockSlant()
        {
            if (TextStyle.SlantOnlyCharacter || CadMath.FloatEQ(TextStyle.FontSlantAngle, 0))
            {
                return 0;
            }
            return Math.Tan(CadMath.DegToRad(TextStyle.FontSlantAngle));
        }

        /// <summary>
        /// Stores the size of the frame for the current text and style in Width and Height.
        /// </summary>
        public void InitSize(DrawContext? d)
        {
            var (w, h) = GetFrameSize(CreateDrawer(d).Size);
            Width = w;
            Height = h;
            Invalidate();
        }

        /// <summary>
        /// The frame before it turns about P0 by Angle.
        /// </summary>
        public CadRect GetOriginalTextArea(DrawContext? d)
        {
            var (w, h) = GetFrameSize(CreateDrawer(d).Size);
            return GetFrame(w, h);
        }

        /// <summary>
        /// The corners of the frame turned by Angle about P0: bottom-left, bottom-right, top-left,
        /// top-right.
        /// </summary>
        public CadPoint[] GetTextPoints(DrawContext? d)
        {
            var r = GetOriginalTextArea(d);
            double rad = CadMath.DegToRad(Angle);
            return new[]
            {
                r.BottomLeft().RotatePoint(P0, rad),
                r.BottomRight().RotatePoint(P0, rad),
                r.TopLeft().RotatePoint(P0, rad),
                r.TopRight().RotatePoint(P0, rad),
            };
        }

        /// <summary>
        /// Maps a point of the frame's local canvas coordinates (origin at P0, x along the
        /// baseline, y down) to the paper.
        /// </summary>
        private CadPoint LocalToPaper(double x, double y)
        {
            var p = new CadPoint(x, -y);
            p.Rotate(CadMath.DegToRad(Angle));
            p.Offset(P0);
            return p;
        }

        /// <summary>
        /// Transform from the text block's own coordinates (top-left at 0, y down) to the frame's
        /// local canvas coordinates, with the block slant sheared about the frame's bottom edge.
        /// </summary>
        private Matrix CreateBlockMatrix(CadRect frame)
        {
            // Local canvas coordinates of the frame: x = paper x - P0.X, y = -(paper y - P0.Y).
            float left = (float)(frame.Left - P0.X);
            float top = (float)-(frame.Top - P0.Y);
            float bottom = (float)-(frame.Bottom - P0.Y);
            float k = (float)-GetBlockSlant();
            // x' = x + k * (y - bottom), so the bottom edge stays and the top leans.
            var m = new Matrix(1, 0, k, 1, -k * bottom, 0);
            m.Translate(left, top);
            return m;
        }

        #endregion

        #region draw

        ///<inheritdoc/>
        public override void OnDraw(Graphics g, DrawContext d)
        {
            if (!IsVisibleOnDisplay(d))
            {
                return;
            }
            var drawer = CreateDrawer(d);
            var (w, h) = GetFrameSize(drawer.Size);
            var frame = GetFrame(w, h);

            var state = g.Save();
            var c = DrawContext.PaperToCanvas(P0);
            g.TranslateTransform(c.X, c.Y);
            if (!CadMath.FloatEQ(Angle, 0))
            {
                g.RotateTransform(DrawContext.PaperToCanvasAngle(Angle));
            }

            // The frame in the local canvas coordinates (origin at P0, y down).
            var local = frame.OffsetRect(-P0);
            var rect = DrawContext.PaperToCanvas(local);
            d.Fill(g, FillStyle, local, (float)Angle, (b) => g.FillRectangle(b, rect));
            if (TextStyle.FrameBorder)
            {
                var corners = new[]
                {
                    new PointF(rect.Left, rect.Top),
                    new PointF(rect.Right, rect.Top),
                    new PointF(rect.Right, rect.Bottom),
                    new PointF(rect.Left, rect.Bottom),
                };
                LineStyle.DrawLines(g, d, corners, true);
            }

            if (d.ApplyTextStyle(TextStyle))
            {
                using var m = CreateBlockMatrix(frame);
                g.MultiplyTransform(m);
                drawer.Draw(g, d.TextBrush, (float)(drawer.Format.IsVertical ? h : w));
            }
            g.Restore(state);
        }

        /// <summary>
        /// A text is hit anywhere inside its frame, not only on the strokes of its letters.
        /// </summary>
        internal override bool HitTest(DrawContext d, CadPoint hit)
        {
            var q = hit.RotatePoint(P0, -CadMath.DegToRad(Angle));
            double r = d.HitTestRadiusOnPaper;
            return GetOriginalTextArea(d).GetInflatedRect(r, r).Contains(q);
        }

        #endregion

        ///<inheritdoc/>
        protected override CadRect GetExtent(DrawContext d)
        {
            return CadRect.GetBounds(GetOutlinePoints(d));
        }

        ///<inheritdoc/>
        public override CadRect GetExtentWithExtra(DrawContext d)
        {
            var r = GetCachedExtent(d);
            if (!TextStyle.FrameBorder)
            {
                return r;
            }
            double delta = LineStyle.GetDisplayLineWidth(d, true) * 0.5;
            return r.GetInflatedRect(delta, delta);
        }

        /// <summary>
        /// The frame corners as drawn, with the top edge moved by the block slant.
        /// </summary>
        private CadPoint[] GetOutlinePoints(DrawContext? d)
        {
            var (w, h) = GetFrameSize(CreateDrawer(d).Size);
            var frame = GetFrame(w, h);
            double shift = GetBlockSlant() * h;
            double left = frame.Left - P0.X, right = frame.Right - P0.X;
            double top = -(frame.Top - P0.Y), bottom = -(frame.Bottom - P0.Y);
            return new[]
            {
                LocalToPaper(left, bottom),
                LocalToPaper(right, bottom),
                LocalToPaper(right + shift, top),
                LocalToPaper(left + shift, top),
            };
        }

        ///<inheritdoc/>
        public override bool IsValid(DrawContext d)
        {
            if (string.IsNullOrEmpty(Text)) return false;
            if (!P0.IsFinite()) return false;
            if (!double.IsFinite(Angle) || !double.IsFinite(Width) || !double.IsFinite(Height)) return false;
            return TextStyle.IsValid();
        }

        ///<inheritdoc/>
        protected override IReadOnlyList<SnapPoint> GetSnapPointArray(DrawContext d)
        {
            var p = GetTextPoints(d);
            return new[]
            {
                new SnapPoint(P0, SnapFlag.Vertex),
                new SnapPoint(p[0], SnapFlag.Vertex),
                new SnapPoint(p[1], SnapFlag.Vertex),
                new SnapPoint(p[2], SnapFlag.Vertex),
                new SnapPoint(p[3], SnapFlag.Vertex),
                new SnapPoint((p[0] + p[3]) * 0.5, SnapFlag.Center),
            };
        }

        /// <summary>
        /// The frame as a closed polyline.
        /// </summary>
        public override PolylineShape? GetPolyline(DrawContext d)
        {
            var p = GetTextPoints(d);
            var shape = new PolylineShape();
            shape.AddPoint(p[0]);
            shape.AddPoint(p[1]);
            shape.AddPoint(p[3]);
            shape.AddPoint(p[2]);
            shape.IsClosed = true;
            shape.LineStyle.Set(LineStyle);
            return shape;
        }

        /// <summary>
        /// Texts pass whole when texts are allowed; the background and the border are split off
        /// when their flags ask for it. Otherwise background and border become polylines and the
        /// letters their outlines: one path shape when paths are allowed, else a closed polyline
        /// per outline, all in the text colour.
        /// </summary>
        public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            bool whole = flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWMULTITEXT);
            bool splitBackground = !whole || flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWTEXTBACKGROUND);
            bool splitBorder = !whole || flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWTEXTFRAMEBORDER);
            int n = 0;

            if (splitBackground && !FillStyle.FillColor.IsTransparent(d))
            {
                var bg = GetPolyline(d)!;
                bg.FillStyle.Set(FillStyle);
                bg.LineStyle.Color = 0x00FFFFFF;
                shapes.Add(bg);
                n++;
            }

            if (whole)
            {
                var t = (TextShape)Clone();
                if (splitBackground)
                {
                    t.FillStyle.Set(FillStyle.CreateTransparentFillStyle());
                }
                if (splitBorder)
                {
                    t.TextStyle.FrameBorder = false;
                }
                shapes.Add(t);
                n++;
            }
            else
            {
                n += GetOutlineSegment(d, shapes, flag);
            }

            if (splitBorder && TextStyle.FrameBorder)
            {
                var border = GetPolyline(d)!;
                shapes.Add(border);
                n++;
            }
            return n;
        }

        /// <summary>
        /// Adds the outlines of the letters in paper coordinates.
        /// </summary>
        private int GetOutlineSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            var drawer = CreateDrawer(d);
            var (w, h) = GetFrameSize(drawer.Size);
            var frame = GetFrame(w, h);
            int color = TextStyle.IsColorByLayer && d.Layer != null ? d.Layer.Color : TextStyle.Color;

            using var path = drawer.GetPath((float)(drawer.Format.IsVertical ? h : w));
            using (var m = CreateBlockMatrix(frame))
            {
                path.Transform(m);
            }
            if (path.PointCount == 0)
            {
                return 0;
            }

            var figures = new List<(List<CadPoint> pts, List<byte> types, bool closed)>();
            var data = path.PathData;
            for (int i = 0; i < data.Points.Length; i++)
            {
                byte type = data.Types[i];
                var p = LocalToPaper(data.Points[i].X, data.Points[i].Y);
                if ((type & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start || figures.Count == 0)
                {
                    figures.Add((new List<CadPoint>(), new List<byte>(), false));
                }
                var fig = figures[^1];
                fig.pts.Add(p);
                fig.types.Add((byte)(type & (byte)PathPointType.PathTypeMask));
                if ((type & (byte)PathPointType.CloseSubpath) != 0)
                {
                    figures[^1] = (fig.pts, fig.types, true);
                }
            }

            if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWPATH))
            {
                var list = PathMaker.CreatePathList(pm =>
                {
                    foreach (var (pts, types, closed) in figures)
                    {
                        pm.BeginPath(pts[0]);
                        for (int i = 1; i < pts.Count; i++)
                        {
                            // GDI+ keeps the two handles and the end of a curve as three Bezier
                            // points in a row.
                            if (types[i] == (byte)PathPointType.Bezier && i + 2 < pts.Count)
                            {
                                pm.AddBezier(pts[i], pts[i + 1], pts[i + 2]);
                                i += 2;
                            }
                            else
                            {
                                pm.AddLine(pts[i]);
                            }
                        }
                        pm.EndPath(closed);
                    }
                });
                var ps = new PathShape();
                ps.AddPath(list);
                ps.LineStyle.Color = 0x00FFFFFF;
                ps.FillStyle.Set(FillStyle.CreateSolidFillStyle(color));
                shapes.Add(ps);
                return 1;
            }

            // Without paths the curves are flattened and every outline becomes a polyline.
            using var flat = (GraphicsPath)path.Clone();
            flat.Flatten(null, 0.05f);
            var fdata = flat.PathData;
            PolylineShape? poly = null;
            int n = 0;
            for (int i = 0; i < fdata.Points.Length; i++)
            {
                byte type = fdata.Types[i];
                if ((type & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start || poly == null)
                {
                    n += AddOutline(d, shapes, poly);
                    poly = new PolylineShape();
                    poly.LineStyle.Color = color;
                }
                poly.AddPoint(LocalToPaper(fdata.Points[i].X, fdata.Points[i].Y));
                if ((type & (byte)PathPointType.CloseSubpath) != 0)
                {
                    poly.IsClosed = true;
                }
            }
            n += AddOutline(d, shapes, poly);
            return n;
        }

        private static int AddOutline(DrawContext d, IList<CadShape> shapes, PolylineShape? poly)
        {
            if (poly == null || poly.Points.Count < 2)
            {
                return 0;
            }
            shapes.Add(poly);
            return 1;
        }

        #region transform

        /// <summary>
        /// Rescales a text style for the linear transform m, for a text whose baseline runs at
        /// angleDeg: the font height becomes the transformed height across the baseline, the width
        /// scale follows the change of the letter width against the height, and a shear adds to
        /// the slant. Returns the new baseline angle in degrees. A mirror cannot be shown by a
        /// text and is dropped.
        /// </summary>
        public static double TransformTextStyle(TextStyle ts, float fontHeight, float fontWidth, double angleDeg, Matrix2D m)
        {
            double rad = CadMath.DegToRad(angleDeg);
            var u = m * CadPoint.Pole(fontWidth, rad);
            // The upright of a letter, leaning by the slant it already has.
            double slant = Math.Tan(CadMath.DegToRad(ts.FontSlantAngle));
            var v = m * (CadPoint.Pole(fontHeight, rad + Math.PI / 2) + CadPoint.Pole(fontHeight * slant, rad));

            double width = u.Hypot();
            if (CadMath.FloatEQ(width, 0) || CadMath.FloatEQ(fontWidth, 0) || CadMath.FloatEQ(fontHeight, 0))
            {
                return angleDeg;
            }
            var uu = u / width;
            double height = Math.Abs(CadPoint.Cross(uu, v));
            if (CadMath.FloatEQ(height, 0))
            {
                return u.GetAngle360();
            }
            double along = CadPoint.Dot(uu, v);

            ts.FontHeight = (float)height;
            ts.FontWidthScale = (float)(ts.FontWidthScale * (width / fontWidth) / (height / fontHeight));
            ts.FontSlantAngle = (float)CadMath.RadToDeg(Math.Atan2(along, height));
            return u.GetAngle360();
        }

        /// <summary>
        /// Moves the basis point and turns the baseline; the size of the text stays.
        /// </summary>
        public override void Transform(TransformMatrix m)
        {
            var u = m.ToMatrix2D() * CadPoint.Pole(CadMath.DegToRad(Angle));
            P0 = m * P0;
            if (!u.IsZero())
            {
                Angle = u.GetAngle360();
            }
            Invalidate();
        }

        /// <summary>
        /// Also scales the text style and the frame with the transform.
        /// </summary>
        public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
        {
            var m2 = m.ToMatrix2D();
            double rad = CadMath.DegToRad(Angle);
            double wk = (m2 * CadPoint.Pole(rad)).Hypot();
            double hk = (m2 * CadPoint.Pole(rad + Math.PI / 2)).Hypot();
            double angle = TransformTextStyle(TextStyle, TextStyle.FontHeight, TextStyle.FontHeight, Angle, m2);
            Width *= wk;
            Height *= hk;
            P0 = m * P0;
            Angle = angle;
            if (withLine)
            {
                LineStyle.TransformWithParameter(m);
                FillStyle.TransformWithParameter(m);
            }
            Invalidate();
        }

        public override void Offset(CadPoint dp)
        {
            P0.Offset(dp);
            Invalidate();
        }

        public override void Rotate(CadPoint p0, double rad)
        {
            P0.Rotate(p0, rad);
            Angle = CadMath.NormalizeAngle360(Angle + CadMath.RadToDeg(rad));
            Invalidate();
        }

        #endregion

        #region serialize

        internal override void Write(ParSerializeWriter w, SerializeContext ctx)
        {
            ctx.Write(w, TextStyle);
            ctx.Write(w, FillStyle);
            ctx.Write(w, LineStyle);
            w.WriteBody(SerializeName, pw =>
            {
                pw.WritePoint("p0", P0);
                pw.WriteString("t", Text);
                pw.WriteDouble("a", Angle, 0.0);
                pw.WriteInt("b", (int)Basis, (int)ShapeBasis.BottomLeft);
                pw.WriteDouble("w", Width, 0.0);
                pw.WriteDouble("h", Height, 0.0);
                pw.WriteInt("fm", (int)FrameMode, (int)TextFrameMode.Auto);
            });
        }

        internal override void Read(ParSerializeReader r, SerializeContext ctx)
        {
            TextStyle.Set(ctx.TextStyle);
            FillStyle.Set(ctx.FillStyle);
            LineStyle.Set(ctx.LineStyle);
            r.ReadTags2((x, tag) =>
            {
                switch (tag)
                {
                    case "p0": x.ReadPoint(P0); break;
                    case "t": case "text": Text = x.ReadString(); break;
                    case "a": case "angle": Angle = x.ReadDouble(); break;
                    case "b": case "basis": Basis = (ShapeBasis)x.ReadEnum<ShapeBasis>((int)ShapeBasis.BottomLeft); break;
                    case "w": case "width": Width = x.ReadDouble(); break;
                    case "h": case "height": Height = x.ReadDouble(); break;
                    case "fm": case "frameMode": FrameMode = (TextFrameMode)x.ReadEnum<TextFrameMode>((int)TextFrameMode.Auto); break;
                    case "ts": case "textStyle": TextStyle.Read(x); break;
                    case "fs": case "fillStyle": FillStyle.Read(x); break;
                    case "ls": case "lineStyle": LineStyle.Read(x); break;
                    case "solidStyle": FillStyle.FillColor = FillColorManager.ReadSolidColor(x); break;
                    default: return false;
                }
                return true;
            });
            Invalidate();
        }

        #endregion
    }
}
