using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// Lays out and draws text as glyph outlines in paper units. Each character is placed on its
    /// own, so the width scale, the extra space between characters, the per-character slant,
    /// vertical writing and justified lines all come out the same on screen, in print and in the
    /// outlines.
    /// The block's top-left corner is at (0, 0), +x to the right and +y downwards (canvas
    /// orientation). A line is FontHeight high: the font's em box fills it. Horizontal lines stack
    /// downwards; vertical columns run top to bottom and stack from right to left, each
    /// FontHeight × WidthScale wide.
    /// </summary>
    public class StringDrawer
    {
        [Flags]
        public enum StyleFlag
        {
            Regular = 0,
            Bold = 1,
            Italic = 2,
            Underline = 4,
            Strikeout = 8,
            Vertical = 16,
        }

        public enum AlignType
        {
            Left,
            Center,
            Right,
            /// <summary>
            /// Every line with two or more characters is spread to the full length.
            /// </summary>
            Justify,
            /// <summary>
            /// Not implemented (see TextAlign.Distribute); laid out like Left.
            /// </summary>
            Distribute,
        }

        public class DrawerFormat
        {
            /// <param name="fontName">フォント名</param>
            /// <param name="fontHeight">文字の高さ（em、ペーパー mm）</param>
            /// <param name="widthScale">文字幅の倍率</param>
            /// <param name="space">文字の間隔（ペーパー mm）</param>
            /// <param name="slantAngle">文字ごとの傾き（度、正で右へ傾く）</param>
            /// <param name="style">書体と縦書き</param>
            /// <param name="align">行の揃え</param>
            public DrawerFormat(string fontName, float fontHeight, float widthScale, float space, float slantAngle, StyleFlag style, AlignType align)
            {
                FontName = fontName;
                FontHeight = fontHeight;
                WidthScale = widthScale;
                Space = space;
                SlantAngle = slantAngle;
                Style = style;
                Align = align;
            }

            public string FontName { get; }
            public float FontHeight { get; }
            public float WidthScale { get; }
            public float Space { get; }
            public float SlantAngle { get; }
            public StyleFlag Style { get; }
            public AlignType Align { get; }

            public bool IsVertical => (Style & StyleFlag.Vertical) != 0;
        }

        //-------------------------
        private readonly FontInfo mFont;
        private readonly List<string[]> mLineElements = new();
        private readonly List<float[]> mLineAdvances = new();
        private readonly List<float> mLineLengths = new();

        public StringDrawer(string text, DrawerFormat format)
        {
            Format = format;
            mFont = FontInfo.Get(format.FontName, GetFontStyle(format.Style));

            var lines = (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            Lines = lines;
            foreach (var line in lines)
            {
                var elements = SplitTextElements(line);
                var advances = new float[elements.Length];
                float length = 0;
                for (int i = 0; i < elements.Length; i++)
                {
                    // Along a column every character takes one em; across a line its own width.
                    advances[i] = format.IsVertical
                        ? format.FontHeight
                        : mFont.GetAdvance(elements[i]) * format.FontHeight * format.WidthScale;
                    length += advances[i];
                }
                if (elements.Length > 1)
                {
                    length += format.Space * (elements.Length - 1);
                }
                mLineElements.Add(elements);
                mLineAdvances.Add(advances);
                mLineLengths.Add(length);
            }

            float longest = mLineLengths.Count == 0 ? 0 : mLineLengths.Max();
            Size = format.IsVertical
                ? new SizeF(lines.Length * ColumnPitch, longest)
                : new SizeF(longest, lines.Length * format.FontHeight);
        }

        public DrawerFormat Format { get; }

        /// <summary>
        /// The text split at its line breaks; an empty text is one empty line.
        /// </summary>
        public IReadOnlyList<string> Lines { get; }

        /// <summary>
        /// The natural size of the whole block in paper units.
        /// </summary>
        public SizeF Size { get; }

        private float ColumnPitch => Format.FontHeight * Format.WidthScale;

        /// <summary>
        /// Fills the text with brush. layoutLength is the length of the writing direction (the
        /// width of horizontal text, the height of vertical text) that Center, Right and Justify
        /// align in; a smaller value uses the natural length.
        /// </summary>
        public void Draw(Graphics g, Brush brush, float layoutLength = 0)
        {
            using var path = GetPath(layoutLength);
            g.FillPath(brush, path);
        }

        /// <summary>
        /// The outlines that Draw fills, underline and strikeout included. The caller disposes it.
        /// </summary>
        public GraphicsPath GetPath(float layoutLength = 0)
        {
            // Winding, so an underline crossing a descender does not cut a hole in it.
            var path = new GraphicsPath(FillMode.Winding);
            var f = Format;
            float natural = f.IsVertical ? Size.Height : Size.Width;
            float length = Math.Max(layoutLength, natural);
            double tan = Math.Tan(f.SlantAngle * Math.PI / 180.0);

            for (int li = 0; li < Lines.Count; li++)
            {
                var elements = mLineElements[li];
                var advances = mLineAdvances[li];
                float lineLength = mLineLengths[li];

                float start = 0;
                float space = f.Space;
                switch (f.Align)
                {
                    case AlignType.Center:
                        start = (length - lineLength) / 2;
                        break;
                    case AlignType.Right:
                        start = length - lineLength;
                        break;
                    case AlignType.Justify:
                        if (elements.Length > 1)
                        {
                            space += (length - lineLength) / (elements.Length - 1);
                        }
                        break;
                }

                // Top of the line's em box, or left edge of the column.
                float lineTop = f.IsVertical ? Size.Width - (li + 1) * ColumnPitch : li * f.FontHeight;
                float pos = start;
                for (int i = 0; i < elements.Length; i++)
                {
                    if (f.IsVertical)
                    {
                        // Centred across the column, its em box starting at pos.
                        float w = mFont.GetAdvance(elements[i]) * f.FontHeight * f.WidthScale;
                        AddGlyph(path, elements[i], lineTop + (ColumnPitch - w) / 2, pos, tan);
                    }
                    else
                    {
                        AddGlyph(path, elements[i], pos, lineTop, tan);
                    }
                    pos += advances[i] + space;
                }
                float end = pos - space;

                if (elements.Length > 0)
                {
                    AddLines(path, lineTop, start, end);
                }
            }
            return path;
        }

        /// <summary>
        /// Adds one character with the left edge of its advance at x and the top of its em box at
        /// y.
        /// </summary>
        private void AddGlyph(GraphicsPath path, string element, float x, float y, double tan)
        {
            if (string.IsNullOrWhiteSpace(element))
            {
                return;
            }
            var f = Format;
            using var glyph = new GraphicsPath(FillMode.Winding);
            glyph.AddString(element, mFont.Family, (int)mFont.Style, FontInfo.ReferenceSize, PointF.Empty, FontInfo.TypographicFormat);

            // The glyph was made at the reference size with its cell top at 0. It is scaled to
            // FontHeight and to the width scale, slanted about its baseline and moved so that its
            // em box top (the cell top plus the internal leading) lands on y.
            float k = f.FontHeight / FontInfo.ReferenceSize;
            float baseline = mFont.Baseline * FontInfo.ReferenceSize;
            var m = new Matrix(
                f.WidthScale * k, 0,
                (float)(-tan * k), k,
                x + (float)(tan * baseline * k), y - mFont.InternalLeading * f.FontHeight);
            glyph.Transform(m);
            path.AddPath(glyph, false);
        }

        /// <summary>
        /// Underline and strikeout of one line from start to end along the writing direction.
        /// Vertical text has the underline on the right of the column, as is usual for Japanese.
        /// </summary>
        private void AddLines(GraphicsPath path, float lineTop, float start, float end)
        {
            var f = Format;
            float thickness = f.FontHeight * 0.05f;
            if ((f.Style & StyleFlag.Underline) != 0)
            {
                if (f.IsVertical)
                {
                    path.AddRectangle(new RectangleF(lineTop + ColumnPitch - thickness, start, thickness, end - start));
                }
                else
                {
                    // Halfway down the descent below the baseline.
                    float y = lineTop + (mFont.EmBaseline + mFont.Descent * 0.5f) * f.FontHeight;
                    path.AddRectangle(new RectangleF(start, y - thickness / 2, end - start, thickness));
                }
            }
            if ((f.Style & StyleFlag.Strikeout) != 0)
            {
                if (f.IsVertical)
                {
                    path.AddRectangle(new RectangleF(lineTop + (ColumnPitch - thickness) / 2, start, thickness, end - start));
                }
                else
                {
                    // About half the height of a lower-case letter above the baseline.
                    float y = lineTop + (mFont.EmBaseline - 0.3f) * f.FontHeight;
                    path.AddRectangle(new RectangleF(start, y - thickness / 2, end - start, thickness));
                }
            }
        }

        private static string[] SplitTextElements(string line)
        {
            // Text elements keep surrogate pairs and combining marks with their base character.
            var list = new List<string>();
            var e = StringInfo.GetTextElementEnumerator(line);
            while (e.MoveNext())
            {
                list.Add(e.GetTextElement());
            }
            return list.ToArray();
        }

        private static FontStyle GetFontStyle(StyleFlag style)
        {
            var fs = FontStyle.Regular;
            if ((style & StyleFlag.Bold) != 0) fs |= FontStyle.Bold;
            if ((style & StyleFlag.Italic) != 0) fs |= FontStyle.Italic;
            return fs;
        }

        /// <summary>
        /// A font family with one style and the metrics the layout needs, all as fractions of the
        /// em. Shared by every drawer that asks for the same font and style.
        /// </summary>
        private class FontInfo
        {
            /// <summary>
            /// Glyphs are made and measured at this em size and then scaled, which keeps small text
            /// free of rounding.
            /// </summary>
            internal const float ReferenceSize = 100f;

            internal static readonly StringFormat TypographicFormat = CreateTypographicFormat();

            private static readonly Dictionary<(string, FontStyle), FontInfo> sCache = new();
            private static readonly Bitmap sMeasureBitmap = new(1, 1);
            private static readonly Graphics sMeasureGraphics = Graphics.FromImage(sMeasureBitmap);

            private readonly Dictionary<string, float> mAdvances = new();
            private readonly Font mMeasureFont;

            private FontInfo(FontFamily family, FontStyle style)
            {
                Family = family;
                Style = style;
                float em = family.GetEmHeight(style);
                float ascent = family.GetCellAscent(style);
                float descent = family.GetCellDescent(style);
                Baseline = ascent / em;
                Descent = descent / em;
                InternalLeading = (ascent + descent - em) / em;
                mMeasureFont = new Font(family, ReferenceSize, style, GraphicsUnit.Pixel);
            }

            internal FontFamily Family { get; }
            internal FontStyle Style { get; }

            /// <summary>Baseline below the cell top.</summary>
            internal float Baseline { get; }

            /// <summary>Baseline below the em box top.</summary>
            internal float EmBaseline => Baseline - InternalLeading;

            internal float Descent { get; }

            /// <summary>Cell height beyond the em, above the em box.</summary>
            internal float InternalLeading { get; }

            /// <summary>
            /// A font that is not installed is replaced as TextStyle.GetValidFontName decides, and
            /// a style the family lacks by one it has.
            /// </summary>
            internal static FontInfo Get(string fontName, FontStyle style)
            {
                lock (sCache)
                {
                    if (sCache.TryGetValue((fontName, style), out var info))
                    {
                        return info;
                    }
                    FontFamily family;
                    try
                    {
                        family = new FontFamily(TextStyle.GetValidFontName(fontName));
                    }
                    catch (ArgumentException)
                    {
                        family = FontFamily.GenericSansSerif;
                    }
                    var available = style;
                    if (!family.IsStyleAvailable(available))
                    {
                        available = new[] { FontStyle.Regular, FontStyle.Bold, FontStyle.Italic, FontStyle.Bold | FontStyle.Italic }
                            .FirstOrDefault(family.IsStyleAvailable);
                    }
                    info = new FontInfo(family, available);
                    sCache[(fontName, style)] = info;
                    return info;
                }
            }

            /// <summary>
            /// Advance width of one character as a fraction of the em.
            /// </summary>
            internal float GetAdvance(string element)
            {
                lock (sCache)
                {
                    if (!mAdvances.TryGetValue(element, out var advance))
                    {
                        advance = sMeasureGraphics.MeasureString(element, mMeasureFont, PointF.Empty, TypographicFormat).Width / ReferenceSize;
                        mAdvances[element] = advance;
                    }
                    return advance;
                }
            }

            private static StringFormat CreateTypographicFormat()
            {
                // Typographic layout adds no padding around the glyphs, and trailing spaces keep
                // their width so that a space has an advance.
                var format = (StringFormat)StringFormat.GenericTypographic.Clone();
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                return format;
            }
        }
    }
}
