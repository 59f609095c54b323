using System;
using System.Collections.Generic;
using System.Globalization;
using CadMath2D;
using JwwHelper;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Style;

namespace ExchangeJww
{
    /// <summary>
    /// Turns the records of a .jww or .jws into shapes. A record's coordinates are real sizes of
    /// its layer group; the shape gets them in paper millimetres (times 1/s for a group scale
    /// s &gt; 0, times -s for a negative one). Text sizes are paper millimetres in both. Colours,
    /// widths and line types come from the header's pens and line types.
    /// </summary>
    internal class JwwToPreCadShapeConverter
    {
        // Blocks inside blocks deeper than this are taken for a loop and left out.
        private const int MaxBlockDepth = 16;
        private const int AuxiliaryLineStyle = 9;

        private readonly IPluginHost mHost;
        private readonly JwwHeader mHeader;
        private readonly Dictionary<int, JwwDataList> mBlocks = new();
        private readonly Dictionary<string, byte[]> mImages = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, LineType> mLineTypes = new();

        public JwwToPreCadShapeConverter(IPluginHost host, JwwHeader header, List<JwwDataList> dataListList, List<JwwImage>? images)
        {
            mHost = host;
            mHeader = header;
            // A later definition with the same number does not replace the first one.
            foreach (var block in dataListList)
            {
                mBlocks.TryAdd(block.m_nNumber, block);
            }
            if (images != null)
            {
                foreach (var image in images)
                {
                    mImages.TryAdd(image.Name, image.Data);
                }
            }
        }

        /// <summary>
        /// The shape of a record in paper coordinates, null for a record that has none (an image
        /// whose file is missing, a block without definition, an empty block).
        /// </summary>
        public CadShape? ConvertShape(JwwData data)
        {
            var shape = Convert(data, 0);
            if (shape != null)
            {
                var k = GetPaperScale(data.m_nGLayer);
                // Transform (not TransformWithParameter) keeps text and marker sizes, which are
                // paper sizes already.
                shape.Transform(TransformMatrix.CreateScaleMatrix(k, k));
            }
            return shape;
        }

        /// <summary>
        /// Paper length of one real millimetre in a layer group.
        /// </summary>
        private double GetPaperScale(int group)
        {
            double s = group is >= 0 and < 16 ? mHeader.m_adScale[group] : 1;
            if (s > 0) return 1.0 / s;
            if (s < 0) return -s;
            return 1;
        }

        /// <summary>
        /// The shape in the record's own coordinates.
        /// </summary>
        private CadShape? Convert(JwwData data, int depth)
        {
            switch (data)
            {
                case JwwSen sen:
                    return ConvertLine(sen);
                case JwwEnko enko:
                    return ConvertCircle(enko);
                case JwwTen ten:
                    return ConvertPoint(ten);
                case JwwMoji moji:
                    return moji.m_string.StartsWith(JwwMoji.ImagePrefix, StringComparison.Ordinal)
                        ? ConvertImage(moji)
                        : ConvertText(moji);
                case JwwSolid solid:
                    return ConvertSolid(solid);
                case JwwBlock block:
                    return ConvertBlock(block, depth);
                case JwwSunpou sunpou:
                    return ConvertDimension(sunpou);
                default:
                    return null;
            }
        }

        private LineShape ConvertLine(JwwSen d)
        {
            var line = new LineShape
            {
                P0 = new CadPoint(d.m_start_x, d.m_start_y),
                P1 = new CadPoint(d.m_end_x, d.m_end_y),
            };
            SetLineStyle(line, d);
            return line;
        }

        private CircleShape ConvertCircle(JwwEnko d)
        {
            CircleShape circle = d.m_bZenEnFlg != 0
                ? new CircleShape()
                : new ArcShape
                {
                    StartAngle = CadMath.RadToDeg(d.m_radKaishiKaku),
                    SweepAngle = CadMath.RadToDeg(d.m_radEnkoKaku),
                };
            circle.P0 = new CadPoint(d.m_start_x, d.m_start_y);
            circle.Radius = d.m_dHankei;
            circle.Flatness = d.m_dHenpeiRitsu;
            circle.Angle = CadMath.RadToDeg(d.m_radKatamukiKaku);
            SetLineStyle(circle, d);
            return circle;
        }

        /// <summary>
        /// A point becomes a dot marker of the pen's point size; a temporary point is a
        /// construction one (not printed), as in Jw_cad.
        /// </summary>
        private MarkerShape ConvertPoint(JwwTen d)
        {
            var marker = new MarkerShape { P0 = new CadPoint(d.m_start_x, d.m_start_y) };
            marker.MarkerStyle.TypeName = MarkerStyle.MarkerNameDot;
            double r = GetPointRadius(d.m_nPenColor);
            if (r > 0)
            {
                marker.MarkerStyle.Size = (float)(2 * r);
            }
            if (d.m_nPenStyle == 100)
            {
                marker.Angle = CadMath.RadToDeg(d.m_radKaitenKaku);
            }
            marker.SetLineColor(GetColor(d.m_nPenColor));
            if (d.m_bKariten != 0)
            {
                marker.LineStyle.IsConstruction = true;
            }
            return marker;
        }

        private TextShape ConvertText(JwwMoji d)
        {
            var text = new TextShape
            {
                Text = d.m_string,
                P0 = new CadPoint(d.m_start_x, d.m_start_y),
                Basis = ShapeBasis.BottomLeft,
                Angle = d.m_degKakudo,
            };
            var ts = text.TextStyle;
            ts.FontHeight = (float)d.m_dSizeY;
            ts.FontWidthScale = d.m_dSizeY > 0 ? (float)(d.m_dSizeX / d.m_dSizeY) : 1f;
            ts.FontSpace = (float)d.m_dKankaku;
            var font = d.m_strFontName ?? "";
            // Jw_cad writes vertical text with the vertical face of the font ("@" + name).
            ts.IsTextVertical = font.StartsWith('@');
            ts.FontName = ts.IsTextVertical ? font[1..] : font;
            int marks = d.m_nMojiShu / JwwMoji.MojiShuItalic;
            ts.IsFontItalic = (marks & 1) != 0;
            ts.IsFontBold = (marks & 2) != 0;
            text.SetTextColor(GetColor(d.m_nPenColor));
            text.InitSize(mHost.DrawContext);
            return text;
        }

        /// <summary>
        /// "^@BM" path "," width "," height: the image's bottom-left corner is the record's start
        /// and its bottom edge runs along the text angle. A path "%temp%" + name is an image kept
        /// in the drawing, any other path a file of its own. Null when the image is nowhere.
        /// </summary>
        private ImageShape? ConvertImage(JwwMoji d)
        {
            var items = d.m_string[JwwMoji.ImagePrefix.Length..].Split(',');
            if (items.Length < 3
                || !double.TryParse(items[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var width)
                || !double.TryParse(items[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var height))
            {
                return null;
            }
            var path = items[0];
            byte[]? bytes = null;
            if (path.StartsWith(JwwImage.TempFolderPrefix, StringComparison.OrdinalIgnoreCase))
            {
                mImages.TryGetValue(path[JwwImage.TempFolderPrefix.Length..], out bytes);
            }
            else if (File.Exists(path))
            {
                bytes = File.ReadAllBytes(path);
            }
            if (bytes == null)
            {
                return null;
            }
            var corner = new CadPoint(d.m_start_x, d.m_start_y);
            var half = new CadPoint(width / 2, height / 2).RotatePoint(CadMath.DegToRad(d.m_degKakudo));
            return new ImageShape
            {
                Bytes = bytes,
                P0 = corner + half,
                Width = width,
                Height = height,
                Angle = d.m_degKakudo,
            };
        }

        /// <summary>
        /// A solid is a filled closed polyline without outline; a triangle repeats its third point.
        /// </summary>
        private PolylineShape ConvertSolid(JwwSolid d)
        {
            var poly = new PolylineShape { IsClosed = true };
            poly.AddPoint(new CadPoint(d.m_start_x, d.m_start_y));
            poly.AddPoint(new CadPoint(d.m_end_x, d.m_end_y));
            var p2 = new CadPoint(d.m_DPoint2_x, d.m_DPoint2_y);
            var p3 = new CadPoint(d.m_DPoint3_x, d.m_DPoint3_y);
            poly.AddPoint(p2);
            if (!CadPoint.PointEQ(p2, p3))
            {
                poly.AddPoint(p3);
            }
            int color = d.m_nPenColor == JwwSolid.OwnColor ? ToArgb(d.m_Color) : GetColor(d.m_nPenColor);
            poly.SetFillColor(color);
            poly.SetLineColor(0);
            return poly;
        }

        /// <summary>
        /// An insertion becomes a group of its definition's shapes, magnified, turned and moved
        /// to the base point.
        /// </summary>
        private GroupShape? ConvertBlock(JwwBlock d, int depth)
        {
            if (depth >= MaxBlockDepth || !mBlocks.TryGetValue(d.m_nNumber, out var def))
            {
                return null;
            }
            var group = new GroupShape();
            foreach (var item in def.m_DataList)
            {
                var s = Convert(item, depth + 1);
                if (s != null)
                {
                    group.Add(s);
                }
            }
            if (group.Shapes.Count == 0)
            {
                return null;
            }
            double c = Math.Cos(d.m_radKaitenKaku), s2 = Math.Sin(d.m_radKaitenKaku);
            double sx = d.m_dBairitsuX, sy = d.m_dBairitsuY;
            var m = new TransformMatrix(c * sx, s2 * sx, -s2 * sy, c * sy, d.m_DPKijunTen_x, d.m_DPKijunTen_y);
            // With parameters, so texts and markers of the block follow its magnification.
            group.TransformWithParameter(m);
            return group;
        }

        /// <summary>
        /// A dimension is a group of its line and its text, with the SXF extension lines when the
        /// dimension is in SXF mode.
        /// </summary>
        private GroupShape ConvertDimension(JwwSunpou d)
        {
            var group = new GroupShape();
            group.Add(ConvertLine(d.m_Sen));
            if (d.m_bSxfMode != 0)
            {
                foreach (var sen in new[] { d.m_SenHo1, d.m_SenHo2 })
                {
                    if (sen.m_start_x != sen.m_end_x || sen.m_start_y != sen.m_end_y)
                    {
                        group.Add(ConvertLine(sen));
                    }
                }
            }
            if (!string.IsNullOrEmpty(d.m_Moji.m_string))
            {
                group.Add(ConvertText(d.m_Moji));
            }
            return group;
        }

        #region pens
        /// <summary>
        /// Colour, width and line type of the record's pen; line type 9 (the auxiliary line) is a
        /// construction line.
        /// </summary>
        private void SetLineStyle(CadShape s, JwwData d)
        {
            s.SetLineColor(GetColor(d.m_nPenColor));
            s.SetLineWidth(GetWidth(d));
            s.SetLineType(GetLineType(d.m_nPenStyle).Name);
            if (d.m_nPenStyle == AuxiliaryLineStyle && s.GetAttribute(ShapeAttribute.ATTR_LINE_STYLE) is LineStyle ls)
            {
                ls.IsConstruction = true;
            }
        }

        /// <summary>
        /// The screen colour of a pen: 0 to 9 the header's pens, 100 + n the SXF colour n; any
        /// other number black.
        /// </summary>
        private int GetColor(int pen)
        {
            if (pen is >= 0 and <= 9) return ToArgb(mHeader.m_aPenColor[pen]);
            if (pen is >= 100 and <= 356) return ToArgb(mHeader.m_aPenColor_SXF[pen - 100]);
            return unchecked((int)0xFF000000);
        }

        /// <summary>
        /// Width in paper mm: the record's own width, else the print width of its pen (both in
        /// 1/100 mm).
        /// </summary>
        private float GetWidth(JwwData d)
        {
            int w = d.m_nPenWidth;
            if (w <= 0)
            {
                int pen = d.m_nPenColor;
                if (pen is >= 0 and <= 9) w = mHeader.m_anPrtPenWidth[pen];
                else if (pen is >= 100 and <= 356) w = mHeader.m_anPrtPenWidth_SXF[pen - 100];
            }
            return Math.Max(0, w) / 100f;
        }

        private double GetPointRadius(int pen)
        {
            if (pen is >= 0 and <= 9) return mHeader.m_adPrtTenHankei[pen];
            if (pen is >= 100 and <= 356) return mHeader.m_adPrtTenHankei_SXF[pen - 100];
            return 0;
        }

        /// <summary>
        /// The program's line type nearest to the header's pattern of a line type number; solid for
        /// 1, the random lines and any number without a pattern.
        /// </summary>
        private LineType GetLineType(int style)
        {
            if (!mLineTypes.TryGetValue(style, out var type))
            {
                type = LineTypeManager.LineTypeSolid;
                if (style is >= 2 and <= 9 or >= 16 and <= 19)
                {
                    var pattern = Helper.CreateDotPattern(mHeader.m_alLType[style], mHeader.m_anPrtTokushuSenPich[style]);
                    if (pattern != null)
                    {
                        type = LineTypeManager.GetNearLineType(pattern);
                    }
                }
                mLineTypes[style] = type;
            }
            return type;
        }

        /// <summary>
        /// COLORREF (0x00BBGGRR) to opaque ARGB.
        /// </summary>
        internal static int ToArgb(uint colorRef)
        {
            uint r = colorRef & 0xFF, g = (colorRef >> 8) & 0xFF, b = (colorRef >> 16) & 0xFF;
            return unchecked((int)(0xFF000000 | (r << 16) | (g << 8) | b));
        }

        /// <summary>
        /// ARGB to COLORREF (the alpha is dropped).
        /// </summary>
        internal static uint ToColorRef(int argb)
        {
            uint c = unchecked((uint)argb);
            uint r = (c >> 16) & 0xFF, g = (c >> 8) & 0xFF, b = c & 0xFF;
            return r | (g << 8) | (b << 16);
        }
        #endregion
    }
}
