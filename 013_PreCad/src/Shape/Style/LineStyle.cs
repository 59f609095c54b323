using System.Drawing;
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// 線のスタイル。Color and Width are the shape's own values; the Flag bits decide whether the
    /// layer's colour, width or line type is drawn instead and whether the line is a construction
    /// line.
    /// </summary>
    public class LineStyle : ShapeStyle
    {
        /// <summary>
        /// The baseline that Write(w, tag) compares against, so only values that differ from a
        /// fresh instance are written.
        /// </summary>
        internal static readonly LineStyle DefaultStyle = new LineStyle();

        public LineStyle()
        {
        }

        public LineStyle(int color, float width, LineType lineType, int flag)
        {
            Color = color;
            Width = width;
            LineType = lineType;
            Flag = flag;
        }

        /// <summary>
        /// ARGB; the default is opaque black.
        /// </summary>
        public int Color { get; set; } = unchecked((int)0xFF000000);

        /// <summary>
        /// Width in paper millimetres; 0 draws the thinnest line the device can show.
        /// </summary>
        public float Width { get; set; }

        public LineType LineType { get; set; } = LineTypeManager.LineTypeSolid;

        public int Flag { get; set; }

        public bool IsColorByLayer
        {
            get => (Flag & STYLE_COLOR_BYLAYER) != 0;
            set => Flag = value ? Flag | STYLE_COLOR_BYLAYER : Flag & ~STYLE_COLOR_BYLAYER;
        }

        public bool IsWidthByLayer
        {
            get => (Flag & STYLE_LINEWIDTH_MASK) == STYLE_LINEWIDTH_BYLAYER;
            set => Flag = value ? Flag | STYLE_LINEWIDTH_BYLAYER : Flag & ~STYLE_LINEWIDTH_MASK;
        }

        /// <summary>
        /// By-layer and construction share the two-bit line type field, so setting one clears the
        /// other, and clearing one leaves the other in place.
        /// </summary>
        public bool IsTypeByLayer
        {
            get => (Flag & STYLE_LINETYPE_MASK) == STYLE_LINETYPE_BYLAYER;
            set => SetLineTypeField(STYLE_LINETYPE_BYLAYER, value);
        }

        public bool IsConstruction
        {
            get => (Flag & STYLE_LINETYPE_MASK) == STYLE_LINETYPE_CONSTRUCTION;
            set => SetLineTypeField(STYLE_LINETYPE_CONSTRUCTION, value);
        }

        private void SetLineTypeField(int field, bool value)
        {
            if (value)
            {
                Flag = (Flag & ~STYLE_LINETYPE_MASK) | field;
            }
            else if ((Flag & STYLE_LINETYPE_MASK) == field)
            {
                Flag &= ~STYLE_LINETYPE_MASK;
            }
        }

        /// <summary>
        /// 線の描画が可能かどうか確認する
        /// </summary>
        public bool IsValid()
        {
            return float.IsFinite(Width) && Width >= 0 && LineType != null;
        }

        /// <summary>
        /// A source that is not a LineStyle is logged and ignored.
        /// </summary>
        public override void Set(ShapeStyle src)
        {
            if (src is LineStyle s)
            {
                Color = s.Color;
                Width = s.Width;
                LineType = s.LineType;
                Flag = s.Flag;
            }
            else
            {
                DebugLog.Log(this, "Set() : src is not LineStyle");
            }
        }

        /// <summary>
        /// Scales the width like the shape: a unit vector at 45 degrees is mapped through the
        /// linear part of the matrix and its new length is the factor, as BalloonShape does for
        /// its radius.
        /// </summary>
        public void TransformWithParameter(TransformMatrix m)
        {
            var v = m.ToMatrix2D() * CadPoint.Pole(Math.PI / 4.0);
            Width = (float)(Width * v.Hypot());
        }

        /// <summary>
        /// 表示される線の色（ARGB）
        /// </summary>
        public int GetDisplayLineColor(DrawContext d)
        {
            return GetDrawLineColor(d, Color, Flag);
        }

        /// <summary>
        /// 表示される線の幅（ペーパー mm）。With withExpand a hairline counts as the one pixel it
        /// takes on screen, so extents grown by half of it still cover the drawn line.
        /// </summary>
        public double GetDisplayLineWidth(DrawContext d, bool withExpand)
        {
            double w = GetLineWidth(d, Width, Flag);
            if (withExpand && d.TranslateScale > 0)
            {
                w = Math.Max(w, 1.0 / d.TranslateScale);
            }
            return w;
        }

        /// <summary>
        /// The line type that is drawn: the layer's when the type is by layer and a layer is set.
        /// </summary>
        private LineType GetDrawLineType(DrawContext d)
        {
            if (IsTypeByLayer && d.Layer?.LineType != null)
            {
                return d.Layer.LineType;
            }
            return LineType ?? LineTypeManager.LineTypeSolid;
        }

        /// <summary>
        /// Sets the shared pen of the context to this style. Returns false when the resolved
        /// colour is transparent, so the caller can skip drawing.
        /// </summary>
        internal bool ApplyStyle(DrawContext d)
        {
            int c = GetDisplayLineColor(d);
            if (ColorHelper.IsTransparent(c))
            {
                return false;
            }
            var pen = d.Pen;
            pen.Color = ColorHelper.ToFormsColor(c);
            pen.Width = GetLineWidth(d, Width, Flag);
            GetDrawLineType(d).ApplyDash(pen, d);
            return true;
        }

        /// <summary>
        /// Draws one segment in canvas coordinates. Returns false when nothing was drawn.
        /// </summary>
        public bool DrawLine(Graphics g, DrawContext d, float x0, float y0, float x1, float y1)
        {
            if (!ApplyStyle(d))
            {
                return false;
            }
            g.DrawLine(d.Pen, x0, y0, x1, y1);
            return true;
        }

        public bool DrawLine(Graphics g, DrawContext d, PointF p0, PointF p1)
        {
            return DrawLine(g, d, p0.X, p0.Y, p1.X, p1.Y);
        }

        /// <summary>
        /// Draws a polyline, or a polygon when isClosed, in canvas coordinates. Returns false when
        /// nothing was drawn.
        /// </summary>
        public bool DrawLines(Graphics g, DrawContext d, PointF[] pts, bool isClosed)
        {
            if (pts.Length < 2 || !ApplyStyle(d))
            {
                return false;
            }
            if (isClosed)
            {
                g.DrawPolygon(d.Pen, pts);
            }
            else
            {
                g.DrawLines(d.Pen, pts);
            }
            return true;
        }

        //-------------------------
        // Serialize
        //
        // ls(c(0xFF000000) w(0.25) t("dashed") f(0))
        // Colour, width and type each take the label %l when they follow the layer; the type takes
        // %c and its name for a construction line (t(%c "dotted")). "f" carries only the flag bits
        // that the other tags do not.

        internal override void Write(ParSerializeWriter w, string tag) => Write(w, tag, DefaultStyle);

        /// <summary>
        /// Writes only what differs from lastStyle and returns false, writing nothing, when nothing
        /// differs. With useShortTag a change of a single part is written as the top-level
        /// lc(), lw() or lt() tag instead of a whole body.
        /// </summary>
        internal bool Write(ParSerializeWriter w, string tag, LineStyle lastStyle, bool useShortTag = false)
        {
            bool color = !IsColorEqual(lastStyle);
            bool width = !IsWidthEqual(lastStyle);
            bool type = !IsTypeEqual(lastStyle);
            bool flag = GetOtherFlags() != lastStyle.GetOtherFlags();
            if (!color && !width && !type && !flag)
            {
                return false;
            }

            if (useShortTag && !flag && (color ? 1 : 0) + (width ? 1 : 0) + (type ? 1 : 0) == 1)
            {
                if (color) w.WriteAny("lc", GetColorParam());
                if (width) w.WriteAny("lw", GetWidthParam());
                if (type) w.WriteAny("lt", GetTypeParam());
                return true;
            }

            w.WriteBody(tag, pw =>
            {
                // "f" comes first: it sets the whole flag, and the tags after it set their bits
                // again.
                if (flag) pw.WriteInt("f", Flag);
                if (color) pw.WriteAny("c", GetColorParam());
                if (width) pw.WriteAny("w", GetWidthParam());
                if (type) pw.WriteAny("t", GetTypeParam());
            }, false, false);
            return true;
        }

        internal override void Read(ParSerializeReader r)
        {
            r.ReadTags2((_, tag) =>
            {
                switch (tag)
                {
                    case "c":
                    case "color":
                        ReadColor(r);
                        break;
                    case "w":
                    case "width":
                        ReadWidth(r);
                        break;
                    case "t":
                    case "type":
                        ReadType(r);
                        break;
                    case "f":
                    case "flag":
                        Flag = r.ReadInt();
                        break;
                    default:
                        return false;
                }
                return true;
            });
        }

        /// <summary>
        /// Reads a colour value or %l (by layer).
        /// </summary>
        internal void ReadColor(ParSerializeReader r)
        {
            r.ReadAny(
                x => IsColorByLayer = x == "%l",
                x =>
                {
                    IsColorByLayer = false;
                    Color = ParSerializeReader.TokenToInt(x);
                },
                (_, _) => false);
        }

        /// <summary>
        /// Reads a width value or %l (by layer).
        /// </summary>
        internal void ReadWidth(ParSerializeReader r)
        {
            r.ReadAny(
                x => IsWidthByLayer = x == "%l",
                x =>
                {
                    IsWidthByLayer = false;
                    Width = ParSerializeReader.TokenToFloat(x);
                },
                (_, _) => false);
        }

        /// <summary>
        /// Reads a line type name, %l (by layer) or %c (construction) and its name. An unknown
        /// name falls back to solid, as ShapeAttribute does.
        /// </summary>
        internal void ReadType(ParSerializeReader r)
        {
            r.ReadAny(
                x =>
                {
                    IsTypeByLayer = x == "%l";
                    IsConstruction = x == "%c";
                    if (IsConstruction && r.Check(Tokenizer.TokenKind.String))
                    {
                        LineType = LineTypeManager.GetLineType(r.ReadString()) ?? LineTypeManager.LineTypeSolid;
                    }
                },
                x =>
                {
                    Flag &= ~STYLE_LINETYPE_MASK;
                    LineType = LineTypeManager.GetLineType(x.GetString()) ?? LineTypeManager.LineTypeSolid;
                },
                (_, _) => false);
        }

        private string GetColorParam() => IsColorByLayer ? "%l" : ParSerializeWriter.ColorToParam(Color);

        private string GetWidthParam() => IsWidthByLayer ? "%l" : ParSerializeWriter.FloatToParam(Width);

        private string GetTypeParam()
        {
            if (IsTypeByLayer) return "%l";
            if (IsConstruction) return "%c " + ParSerializeWriter.StringToParam(LineType.Name);
            return ParSerializeWriter.StringToParam(LineType.Name);
        }

        /// <summary>
        /// Flag bits that the colour, width and type tags do not carry.
        /// </summary>
        private int GetOtherFlags() => Flag & ~(STYLE_COLOR_BYLAYER | STYLE_LINEWIDTH_MASK | STYLE_LINETYPE_MASK);

        private bool IsColorEqual(LineStyle other)
        {
            return ColorHelper.IsColorEqual(Color, IsColorByLayer, other.Color, other.IsColorByLayer);
        }

        /// <summary>
        /// A by-layer width does not depend on the stored width.
        /// </summary>
        private bool IsWidthEqual(LineStyle other)
        {
            return IsWidthByLayer == other.IsWidthByLayer && (IsWidthByLayer || Width == other.Width);
        }

        /// <summary>
        /// A by-layer line type is written without its name, so the name counts only otherwise.
        /// </summary>
        private bool IsTypeEqual(LineStyle other)
        {
            int field = Flag & STYLE_LINETYPE_MASK;
            return field == (other.Flag & STYLE_LINETYPE_MASK) && (field == STYLE_LINETYPE_BYLAYER || LineType?.Name == other.LineType?.Name);
        }

        public override bool Equals(object? obj)
        {
            return obj is LineStyle ls &&
                   Color == ls.Color &&
                   Width == ls.Width &&
                   LineType?.Name == ls.LineType?.Name &&
                   Flag == ls.Flag;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Color, Width, LineType?.Name, Flag);
        }
    }
}
