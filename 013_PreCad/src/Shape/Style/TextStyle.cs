/*
 * Holds the text formatting used to draw a text shape: colour, alignment, font name and metrics,
 * and a Flag bit field. Bit 1 of that field marks colour by layer and other bits hold the style
 * switches. Writing is a delta against a previous style, by default DefaultStyle: nothing is
 * written when the two look alike, and otherwise only fields that differ are handed to the writer.
 * Reading accepts both short and long tag names, and the "sf" label string rebuilds every style
 * bit except the by-layer bit. For drawing, ApplyStyle sets the brush colour and GetDrawerFormat
 * converts the settings into a StringDrawer format.
 */
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Text;
using CadMath2D;

namespace PreCad.Shape.Style
{
    public class TextStyle : ShapeStyle
    {
        /// <summary>
        /// The baseline for Write(w, tag), so a reader must start from the same default values to
        /// rebuild a style from the delta.
        /// </summary>
        internal static TextStyle DefaultStyle = new TextStyle();
        
        /// <summary>
        /// unchecked is needed because the literal is larger than int.MaxValue.
        /// </summary>
        public int Color = unchecked((int)0xFF_00_00_00);
        public TextAlign TextAlign;
        public bool IsColorByLayer
        {
            get => (Flag & 1) != 0;
            set { if (value) Flag |= 1; else Flag &= ~1; }
        }
        public string FontName = "";
        public float FontHeight = 4f;
        public float FontWidthScale = 1f;
        public float FontSpace;
        public float FontSlantAngle;
        /// <summary>
        /// Unlike the neighbouring properties, this one reads its bit through General.CheckFlag,
        /// but it stores it in the same Flag field.
        /// </summary>
        public bool IsTextVertical { get => General.CheckFlag(Flag, STYLE_TEXT_VERTICAL); set => General.SetFlag(ref Flag, STYLE_TEXT_VERTICAL, value); }
        public bool IsFontBold { get => (Flag & STYLE_TEXT_FONT_BOLD) != 0; set => General.SetFlag(ref Flag, STYLE_TEXT_FONT_BOLD, value); }
        public bool IsFontItalic { get => (Flag & STYLE_TEXT_FONT_ITALIC) != 0; set => General.SetFlag(ref Flag, STYLE_TEXT_FONT_ITALIC, value); }
        public bool IsFontUnderline { get => (Flag & STYLE_TEXT_FONT_UNDERLINE) != 0; set => General.SetFlag(ref Flag, STYLE_TEXT_FONT_UNDERLINE, value); }
        public bool IsFontStrikeout { get => (Flag & STYLE_TEXT_FONT_STRIKEOUT) != 0; set => General.SetFlag(ref Flag, STYLE_TEXT_FONT_STRIKEOUT, value); }
        public bool SlantOnlyCharacter { get => (Flag & STYLE_TEXT_SLANT_ONLY_CHARACTER) != 0; set => General.SetFlag(ref Flag, STYLE_TEXT_SLANT_ONLY_CHARACTER, value); }
        public bool FrameBorder { get => (Flag & STYLE_TEXT_BORDER) != 0; set => General.SetFlag(ref Flag, STYLE_TEXT_BORDER, value); }

        /// <summary>
        /// Shared by IsColorByLayer and every style property. Read and SetStyleLabel can overwrite
        /// many bits at once.
        /// </summary>
        public int Flag;

        public TextStyle()
        {
        }

        /// <summary>
        /// テキストの描画が可能かどうか確認する
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            // Rejects NaN or infinity in any metric. A height or width scale of zero is rejected
            // as well, while negative values and a zero spacing or slant are accepted.
            if (!float.IsFinite(this.FontHeight)) return false;
            if (!float.IsFinite(this.FontWidthScale)) return false;
            if (!float.IsFinite(this.FontSpace)) return false;
            if (!float.IsFinite(this.FontSlantAngle)) return false;

            if (CadMath.FloatEQ(this.FontHeight, 0.0)) return false;
            if (CadMath.FloatEQ(this.FontWidthScale, 0.0)) return false;

            return true;
        }

        public TextStyle Copy()
        {
            // A shallow copy, which is enough for the fields declared here because they are value
            // types or immutable strings.
            return (TextStyle)MemberwiseClone();
        }

        /// <summary>
        /// A source that is not a TextStyle is ignored without error. Copying Flag brings over the
        /// by-layer bit and all style bits together.
        /// </summary>
        public override void Set(ShapeStyle src)
        {
            if (src is TextStyle _src)
            {
                Color = _src.Color;
                this.TextAlign = _src.TextAlign;
                FontName = _src.FontName;
                FontHeight = _src.FontHeight;
                FontWidthScale = _src.FontWidthScale;
                FontSpace = _src.FontSpace;
                FontSlantAngle = _src.FontSlantAngle;
                Flag = _src.Flag;
            }
        }

        internal override void Write(ParSerializeWriter w, string tag) => Write(w, tag, DefaultStyle);

        internal bool Write(ParSerializeWriter w, string tag, TextStyle lastStyle)
        {
            // When nothing visible differs, neither the tag nor a body is written and false is
            // returned.
            if (IsLookEqual(lastStyle))
                return false;

            w.WriteBody(tag, pw =>
            {
                if (!IsColorEqual(lastStyle))
                    pw.WriteAny("c", IsColorByLayer ? "%l" : ParSerializeWriter.ColorToParam(Color));
                // Each field is handed to the writer together with lastStyle's value, which the
                // writer can compare against.
                pw.WriteInt("ta", (int)TextAlign, (int)lastStyle.TextAlign);
                pw.WriteString("fn", FontName, lastStyle.FontName);
                pw.WriteFloat("fh", FontHeight, lastStyle.FontHeight);
                pw.WriteFloat("fw", FontWidthScale, lastStyle.FontWidthScale);
                pw.WriteFloat("fs", FontSpace, lastStyle.FontSpace);
                pw.WriteFloat("fa", FontSlantAngle, lastStyle.FontSlantAngle);
                // Style bits go out as one label, and only when it differs from the previous
                // style's label, e.g. "%ib" for italic and bold.
                var l = GetStyleLabel();
                var ll = lastStyle.GetStyleLabel();
                if (l != ll)
                    pw.WriteAny("sf", l);
            });
            return true;
        }

        internal void ReadColor(ParSerializeReader r)
        {
            // Cleared first so that a plain colour token does not leave an earlier by-layer bit
            // set. One callback sets the bit for "%l" and the other parses the colour.
            IsColorByLayer = false;
            r.ReadAny(
                x => IsColorByLayer = x == "%l",
                x => Color = ParSerializeReader.TokenToInt(x),
                (_, _) => false);
        }

        /// <summary>
        /// Tags may appear in short or long form. "f" replaces Flag as a whole, while "sf" keeps
        /// only the by-layer bit, so whichever of the two comes later wins.
        /// </summary>
        internal override void Read(ParSerializeReader r)
        {
            r.ReadTags2((_, tag) =>
            {
                switch (tag)
                {
                    case "color":
                    case "c":
                        ReadColor(r);
                        break;

                    case "ta":
                    case "textAlign":
                        TextAlign = (TextAlign)r.ReadEnum<TextAlign>(0);
                        break;

                    case "fn":
                    case "fontName":
                        FontName = r.ReadString();
                        break;

                    case "fh":
                    case "fontHeight":
                        FontHeight = r.ReadFloat();
                        break;

                    case "fw":
                    case "fontWidthScale":
                        FontWidthScale = r.ReadFloat();
                        break;

                    case "fs":
                    case "fontSpace":
                        FontSpace = r.ReadFloat();
                        break;

                    case "fa":
                    // The long tag name for the slant angle is "fontSkewAngle".
                    case "fontSkewAngle":
                        FontSlantAngle = r.ReadFloat();
                        break;

                    case "flag":
                    case "f":
                        Flag = r.ReadInt();
                        break;

                    case "sf":
                        ReadStyleFlag(r);
                        break;

                    default:
                        // Returning false leaves an unknown tag for the reader to handle.
                        return false;
                }
                return true;
            });
        }
        
        /// <summary>
        /// 指定された描画コンテキストをもとに、テキストを描画するときに使われる色を取得する。
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public int GetTextColor(DrawContext d)
        {
            // Resolution is delegated to GetDrawTextColor with the stored colour and the whole
            // Flag, which includes the by-layer bit.
            return GetDrawTextColor(d, Color, Flag);
        }

        /// <summary>
        /// Sets the context's text brush and returns false when the resolved colour is transparent.
        /// </summary>
        internal bool ApplyStyle(DrawContext d)
        {
            int c = GetTextColor(d);
            d.TextBrush.Color = ColorHelper.ToFormsColor(c);
            return !ColorHelper.IsTransparent(c);
        }

        internal StringDrawer.DrawerFormat GetDrawerFormat()
        {
            StringDrawer.StyleFlag sf = StringDrawer.StyleFlag.Regular;
            if (IsFontBold) sf |= StringDrawer.StyleFlag.Bold;
            if (IsFontItalic) sf |= StringDrawer.StyleFlag.Italic;
            if (IsFontUnderline) sf |= StringDrawer.StyleFlag.Underline;
            if (IsFontStrikeout) sf |= StringDrawer.StyleFlag.Strikeout;
            if (IsTextVertical) sf |= StringDrawer.StyleFlag.Vertical;
            // Left is the fallback for any alignment not listed below. Far maps to Right.
            StringDrawer.AlignType align = StringDrawer.AlignType.Left;
            switch (TextAlign)
            {
                case TextAlign.Center: align = StringDrawer.AlignType.Center; break;
                case TextAlign.Far: align = StringDrawer.AlignType.Right; break;
                case TextAlign.Justify: align = StringDrawer.AlignType.Justify; break;
                case TextAlign.Distribute: align = StringDrawer.AlignType.Distribute; break;
            }
            // The slant is passed only when SlantOnlyCharacter is set. For example, FontSlantAngle
            // 15 with the flag clear gives 0. FrameBorder is not part of the format.
            float fs = SlantOnlyCharacter ? FontSlantAngle : 0;
            return new StringDrawer.DrawerFormat(FontName, FontHeight, FontWidthScale, FontSpace, fs, sf, align);
        }

        public static string GetDefaultFontName() => SystemUtility.GetDefaultFontName();

        /// <summary>
        /// When the named family is not installed, the created Font reports a different name. The
        /// configured substitute is then returned if enabled, and otherwise the font's own name is
        /// returned. The Font is disposed on return.
        /// </summary>
        public static string GetValidFontName(string name)
        {
            using var f = new Font(name, 12);
            if (f.Name == name) return name;
            if (Properties.Settings.Default.UseSubstituteFont)
                return Properties.Settings.Default.SubstituteFont;
            return f.Name;
        }

        /// <summary>
        /// Compares colour in a by-layer-aware way and style bits through the label, so Flag bits
        /// outside the label and the by-layer bit do not count. Equals, by contrast, compares Color
        /// and Flag raw.
        /// </summary>
        public bool IsLookEqual(TextStyle other)
        {
            return
                IsColorEqual(other) &&
                GetStyleLabel() == other.GetStyleLabel() &&
                TextAlign == other.TextAlign &&
                FontName == other.FontName &&
                FontHeight == other.FontHeight &&
                FontWidthScale == other.FontWidthScale &&
                FontSpace == other.FontSpace &&
                FontSlantAngle == other.FontSlantAngle;
        }

        public override bool Equals(object obj)
        {
            if (obj is TextStyle ts)
            {
                return
                    Color == ts.Color &&
                    TextAlign == ts.TextAlign &&
                    FontName == ts.FontName &&
                    FontHeight == ts.FontHeight &&
                    FontWidthScale == ts.FontWidthScale &&
                    FontSpace == ts.FontSpace &&
                    FontSlantAngle == ts.FontSlantAngle &&
                    Flag == ts.Flag;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same eight fields that Equals compares, which keeps the two consistent.
            return (Color, FontName, FontHeight, TextAlign, FontWidthScale, FontSpace, FontSlantAngle, Flag).GetHashCode();
        }


        /// <summary>
        /// Always begins with '%' and then adds one letter per set style bit in a fixed order, so
        /// equal bits give equal strings. With no bits set the label is just "%".
        /// </summary>
        private string GetStyleLabel()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('%');
            if (IsFontItalic) sb.Append('i');
            if (IsFontBold) sb.Append('b');
            if (IsFontUnderline) sb.Append('u');
            if (IsFontStrikeout) sb.Append('s');
            if (SlantOnlyCharacter) sb.Append('l');
            if (FrameBorder) sb.Append('f');
            if (IsTextVertical) sb.Append('v');
            return sb.ToString();
        }

        private void SetStyleLabel(string sf)
        {
            // Keeps only the by-layer bit. Every other bit is cleared before the letters set their
            // flags again. Unknown letters are ignored.
            Flag &= 1;
            // For example, "%bv" keeps the by-layer bit and sets bold and vertical. The '%' falls
            // through as an unknown letter.
            foreach (var c in sf)
            {
                switch (c)
                {
                    case 'i': IsFontItalic = true; break;
                    case 'b': IsFontBold = true; break;
                    case 'u': IsFontUnderline = true; break;
                    case 's': IsFontStrikeout = true; break;
                    case 'l': SlantOnlyCharacter = true; break;
                    case 'f': FrameBorder = true; break;
                    case 'v': IsTextVertical = true; break;
                }
            }
        }
        /// <summary>
        /// Only the first callback applies a label; tokens that reach the second are ignored.
        /// </summary>
        private void ReadStyleFlag(ParSerializeReader r)
        {
            r.ReadAny(
                x => { SetStyleLabel(x); },
                x => { },
                (_, _) => false);
        }

        private bool IsColorEqual(TextStyle other)
        {
            // Colour comparison is delegated to ColorHelper.IsColorEqual, which receives both
            // colours and both by-layer bits.
            return ColorHelper.IsColorEqual(Color, IsColorByLayer, other.Color, other.IsColorByLayer);
        }
    }

    internal static class TextStyleManager
    {
        public static string[] FontNames { get; }
        public static float[] FontHeights { get; }

        /// <summary>
        /// Runs once, on first use of the class. The font name list reflects the fonts installed at
        /// that time.
        /// </summary>
        static TextStyleManager()
        {
            FontHeights = new float[] { 3f, 4f, 5f, 6f, 8f, 10f, 12f, 15f, 20f, 25f, 30f, 35f, 40f };
            FontNames = new InstalledFontCollection().Families.Select(x => x.Name).ToArray();
        }
    }
}
