using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CadMath2D;
using JwwHelper;
using PreCad;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Style;

namespace ExchangeJww
{
    /// <summary>
    /// Writes the host's drawing as a .jww, the reverse of JwwReader and
    /// JwwToPreCadShapeConverter: sheets become layer groups (a 17th and later sheet goes into
    /// group 15), layers the 16 layers of every group (a 17th and later layer into layer 15),
    /// shapes records in the real sizes of their group. Lines, circles, arcs, texts, points and
    /// images are written as they are, groups as blocks, filled triangles and quadrilaterals as
    /// solids; other shapes as the lines and texts they break into.
    /// </summary>
    internal class JwwWriter
    {
        private const ShapeSegment SegmentFlags = ShapeSegment.SHAPESEGMENT_ALLOWOVAL | ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE
            | ShapeSegment.SHAPESEGMENT_ALLOWARC | ShapeSegment.SHAPESEGMENT_ALLOWCIRCLEARC | ShapeSegment.SHAPESEGMENT_ALLOWMULTITEXT
            | ShapeSegment.SHAPESEGMENT_ALLOWMARKER | ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE | ShapeSegment.SHAPESEGMENT_ALLOWGROUP;
        private const int SolidStyle = 1;
        private const int AuxiliaryLineStyle = 9;
        // The SXF colour numbers a drawing may name itself (100 + 17 to 100 + 256).
        private const int FirstUserColor = 17;
        private const int LastUserColor = 256;

        private readonly IExportPluginHost mHost;
        private JwwHelper.JwwWriter mWriter = null!;
        private readonly Dictionary<int, int> mPens = new();
        private int mNextUserColor;
        private List<IReadOnlyList<float>> mPatterns = new();
        private int mNextBlockNumber;

        public JwwWriter(IExportPluginHost host)
        {
            mHost = host;
        }

        public void Write(string path)
        {
            // Layer names and texts are written in Shift_JIS.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            mWriter = new JwwHelper.JwwWriter();
            mPens.Clear();
            mNextUserColor = FirstUserColor;
            mNextBlockNumber = 1;
            var h = mWriter.Header;
            // Line types 2 to 8 as patterns; 9 is kept for construction lines.
            mPatterns = Enumerable.Range(2, 7)
                .Select(n => (IReadOnlyList<float>?)Helper.CreateDotPattern(h.m_alLType[n], h.m_anPrtTokushuSenPich[n]) ?? Array.Empty<float>())
                .ToList();

            h.m_nZumen = Helper.GetPaperSizeCode(mHost.PaperSize.Width, mHost.PaperSize.Height);
            var sheets = mHost.Sheets;
            var layers = mHost.Layers;
            for (int g = 0; g < 16; g++)
            {
                if (g < sheets.Count)
                {
                    var sheet = sheets[g];
                    h.m_aStrGLayName[g] = sheet.Name;
                    h.m_anGLay[g] = GetState(sheet.Visible, sheet.Editable, g == 0);
                    h.m_adScale[g] = ToJwwScale(sheet.GetScale());
                }
                for (int l = 0; l < 16 && l < layers.Count; l++)
                {
                    h.m_aStrLayName[g][l] = layers[l].Name;
                    h.m_aanLay[g][l] = GetState(layers[l].Visible, layers[l].Editable, l == 0);
                }
            }
            h.m_nWriteGLay = 0;

            for (int si = 0; si < sheets.Count; si++)
            {
                int g = Math.Min(si, 15);
                // Paper to real size of the group the sheet goes into.
                double f = 1.0 / GetPaperScale(h.m_adScale[g]);
                for (int li = 0; li < layers.Count; li++)
                {
                    var sheet = sheets[si];
                    var layer = layers[li];
                    var d = mHost.GetDrawContext(sheet, layer);
                    var target = new Target(g, Math.Min(li, 15), f, layer, d);
                    foreach (var shape in mHost.GetShapes(sheet, layer))
                    {
                        WriteShape(shape, target, mWriter.DataList);
                    }
                }
            }
            mWriter.Write(path);
        }

        /// <summary>
        /// Where a shape goes: layer group and layer, the factor from paper to real size, the
        /// layer (for by-layer styles) and the sheet's drawing context.
        /// </summary>
        private record Target(int Group, int Layer, double Factor, CadLayer CadLayer, DrawContext DrawContext);

        /// <summary>
        /// 0 hidden, 1 shown only, 2 editable, 3 the group or layer written to.
        /// </summary>
        private static int GetState(bool visible, bool editable, bool isWrite)
        {
            if (!visible) return 0;
            if (!editable) return 1;
            return isWrite ? 3 : 2;
        }

        /// <summary>
        /// A sheet scale (paper / real) as a group scale: the denominator 1/k up to 1:1, -k
        /// beyond (the reader's rule reversed).
        /// </summary>
        private static double ToJwwScale(double k)
        {
            if (k <= 0) return 1;
            return k <= 1 ? 1.0 / k : -k;
        }

        private static double GetPaperScale(double s) => s > 0 ? 1.0 / s : s < 0 ? -s : 1;

        private void WriteShape(CadShape shape, Target t, List<JwwData> list)
        {
            // An image does not break into segments.
            if (shape is ImageShape image)
            {
                WriteImage(image, t, list);
                return;
            }
            var parts = new List<CadShape>();
            shape.GetShapeSegment(t.DrawContext, parts, SegmentFlags);
            foreach (var s in parts)
            {
                switch (s)
                {
                    case GroupShape x:
                        WriteBlock(x, t, list);
                        break;
                    case LineShape x:
                        WriteLine(x.P0, x.P1, x.LineStyle, t, list);
                        break;
                    case CircleShape x:
                        WriteCircle(x, t, list);
                        break;
                    case TextShape x:
                        WriteText(x, t, list);
                        break;
                    case MarkerShape x:
                        WritePoint(x, t, list);
                        break;
                    case PolylineShape x:
                        WritePolyline(x, t, list);
                        break;
                    case ImageShape x:
                        WriteImage(x, t, list);
                        break;
                }
            }
        }

        private T Record<T>(T rec, Target t) where T : JwwData
        {
            rec.m_nGLayer = t.Group;
            rec.m_nLayer = t.Layer;
            return rec;
        }

        /// <summary>
        /// Pen of a line style (by-layer parts from the layer); false for a transparent line,
        /// which is not written.
        /// </summary>
        private bool SetPen(JwwData rec, LineStyle ls, Target t)
        {
            int color = ls.IsColorByLayer ? t.CadLayer.Color : ls.Color;
            if (IsTransparent(color)) return false;
            rec.m_nPenColor = GetPen(color);
            float width = ls.IsWidthByLayer ? t.CadLayer.LineWidth : ls.Width;
            rec.m_nPenWidth = (int)Math.Round(Math.Max(0, width) * 100);
            var type = ls.IsTypeByLayer ? t.CadLayer.LineType : ls.LineType;
            rec.m_nPenStyle = ls.IsConstruction ? AuxiliaryLineStyle : GetStyle(type);
            return true;
        }

        private static bool IsTransparent(int argb) => ((uint)argb >> 24) == 0;

        private void WriteLine(CadPoint p0, CadPoint p1, LineStyle ls, Target t, List<JwwData> list)
        {
            var rec = Record(new JwwSen
            {
                m_start_x = p0.X * t.Factor,
                m_start_y = p0.Y * t.Factor,
                m_end_x = p1.X * t.Factor,
                m_end_y = p1.Y * t.Factor,
            }, t);
            if (SetPen(rec, ls, t)) list.Add(rec);
        }

        /// <summary>
        /// A circle or ellipse, or an arc turned counter-clockwise (Jw_cad's direction).
        /// </summary>
        private void WriteCircle(CircleShape c, Target t, List<JwwData> list)
        {
            var rec = Record(new JwwEnko
            {
                m_start_x = c.P0.X * t.Factor,
                m_start_y = c.P0.Y * t.Factor,
                m_dHankei = c.Radius * t.Factor,
                m_dHenpeiRitsu = c.Flatness,
                m_radKatamukiKaku = CadMath.DegToRad(c.Angle),
            }, t);
            if (c is ArcShape arc)
            {
                arc = (ArcShape)arc.Clone();
                arc.Normalize();
                rec.m_radKaishiKaku = CadMath.DegToRad(arc.StartAngle);
                rec.m_radEnkoKaku = CadMath.DegToRad(arc.SweepAngle);
            }
            else
            {
                rec.m_bZenEnFlg = 1;
                rec.m_radEnkoKaku = 2 * Math.PI;
            }
            if (SetPen(rec, c.LineStyle, t)) list.Add(rec);
        }

        /// <summary>
        /// Each line of a text becomes a text record from its bottom-left corner along the base
        /// line; lines stack down from the frame's top by the font height.
        /// </summary>
        private void WriteText(TextShape text, Target t, List<JwwData> list)
        {
            var ts = text.TextStyle;
            int color = ts.IsColorByLayer ? t.CadLayer.Color : ts.Color;
            if (IsTransparent(color) || string.IsNullOrEmpty(text.Text)) return;
            var lines = text.Text.Replace("\r\n", "\n").Split('\n');
            // BottomLeft, BottomRight, TopLeft, TopRight of the frame.
            var pts = text.GetTextPoints(t.DrawContext);
            var along = pts[1] - pts[0];
            var down = (pts[0] - pts[2]).UnitPoint();
            int shu = 11 + (ts.IsFontItalic ? JwwMoji.MojiShuItalic : 0) + (ts.IsFontBold ? JwwMoji.MojiShuBold : 0);
            for (int i = 0; i < lines.Length; i++)
            {
                var start = lines.Length == 1 ? pts[0] : pts[2] + down * (ts.FontHeight * (i + 1));
                var end = start + along;
                var rec = Record(new JwwMoji
                {
                    m_start_x = start.X * t.Factor,
                    m_start_y = start.Y * t.Factor,
                    m_end_x = end.X * t.Factor,
                    m_end_y = end.Y * t.Factor,
                    m_nMojiShu = shu,
                    m_dSizeX = ts.FontHeight * ts.FontWidthScale,
                    m_dSizeY = ts.FontHeight,
                    m_dKankaku = ts.FontSpace,
                    m_degKakudo = text.Angle,
                    m_strFontName = ts.IsTextVertical ? "@" + ts.FontName : ts.FontName,
                    m_string = lines[i],
                    m_nPenColor = GetPen(color),
                }, t);
                list.Add(rec);
            }
        }

        private void WritePoint(MarkerShape m, Target t, List<JwwData> list)
        {
            var rec = Record(new JwwTen
            {
                m_start_x = m.P0.X * t.Factor,
                m_start_y = m.P0.Y * t.Factor,
                m_bKariten = m.LineStyle.IsConstruction ? 1 : 0,
            }, t);
            if (SetPen(rec, m.LineStyle, t))
            {
                // A point has no line type of its own.
                rec.m_nPenStyle = SolidStyle;
                list.Add(rec);
            }
        }

        /// <summary>
        /// The edges as lines; a closed triangle or quadrilateral with a solid fill also as a solid
        /// of its own colour.
        /// </summary>
        private void WritePolyline(PolylineShape p, Target t, List<JwwData> list)
        {
            var pts = p.Points;
            if (p.IsClosed && pts.Count is 3 or 4 && p.FillStyle.FillColor is FillSolid fill && !IsTransparent(fill.Color))
            {
                var p3 = pts[pts.Count - 1];
                list.Add(Record(new JwwSolid
                {
                    m_start_x = pts[0].X * t.Factor,
                    m_start_y = pts[0].Y * t.Factor,
                    m_end_x = pts[1].X * t.Factor,
                    m_end_y = pts[1].Y * t.Factor,
                    m_DPoint2_x = pts[2].X * t.Factor,
                    m_DPoint2_y = pts[2].Y * t.Factor,
                    m_DPoint3_x = p3.X * t.Factor,
                    m_DPoint3_y = p3.Y * t.Factor,
                    m_nPenColor = JwwSolid.OwnColor,
                    m_Color = JwwToPreCadShapeConverter.ToColorRef(fill.Color),
                }, t));
            }
            int n = p.IsClosed ? pts.Count : pts.Count - 1;
            for (int i = 0; i < n; i++)
            {
                WriteLine(pts[i], pts[(i + 1) % pts.Count], p.LineStyle, t, list);
            }
        }

        /// <summary>
        /// A group becomes a block definition of its shapes (at the drawing's own coordinates)
        /// and an insertion of it at 0,0 without magnification or turn.
        /// </summary>
        private void WriteBlock(GroupShape group, Target t, List<JwwData> list)
        {
            var def = Record(new JwwDataList
            {
                m_nNumber = mNextBlockNumber++,
                m_bReffered = 1,
                m_time = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            }, t);
            def.m_strName = "Block" + def.m_nNumber.ToString(CultureInfo.InvariantCulture);
            foreach (var s in group.Shapes)
            {
                WriteShape(s, t, def.m_DataList);
            }
            if (def.m_DataList.Count == 0) return;
            mWriter.DataListList.Add(def);
            list.Add(Record(new JwwBlock { m_nNumber = def.m_nNumber }, t));
        }

        /// <summary>
        /// An image is kept in the drawing and placed by an image record from its bottom-left
        /// corner, its size in real millimetres.
        /// </summary>
        private void WriteImage(ImageShape image, Target t, List<JwwData> list)
        {
            if (image.Bytes == null || image.Bytes.Length == 0) return;
            var name = "image" + (mWriter.Images.Count + 1).ToString(CultureInfo.InvariantCulture) + GetImageExtension(image.Bytes);
            mWriter.Images.Add(new JwwImage(name, image.Bytes));
            var half = new CadPoint(image.Width / 2, image.Height / 2).RotatePoint(CadMath.DegToRad(image.Angle));
            var corner = (image.P0 - half) * t.Factor;
            var h = mWriter.Header;
            list.Add(Record(new JwwMoji
            {
                m_start_x = corner.X,
                m_start_y = corner.Y,
                m_end_x = corner.X,
                m_end_y = corner.Y,
                m_dSizeX = h.m_dMojiSizeX,
                m_dSizeY = h.m_dMojiSizeY,
                m_degKakudo = image.Angle,
                m_string = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2},{3:R},{4:R}",
                    JwwMoji.ImagePrefix, JwwImage.TempFolderPrefix, name, image.Width * t.Factor, image.Height * t.Factor),
            }, t));
        }

        private static string GetImageExtension(byte[] b)
        {
            if (b.Length >= 4 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return ".png";
            if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xD8) return ".jpg";
            if (b.Length >= 2 && b[0] == 'B' && b[1] == 'M') return ".bmp";
            if (b.Length >= 3 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F') return ".gif";
            return ".bin";
        }

        /// <summary>
        /// The pen of a colour: a header pen of exactly that colour, else an SXF colour of the
        /// drawing's own (named after its RGB), else, when all are taken, the nearest pen.
        /// </summary>
        private int GetPen(int argb)
        {
            int rgb = argb & 0xFFFFFF;
            if (mPens.TryGetValue(rgb, out var pen)) return pen;
            var h = mWriter.Header;
            pen = -1;
            for (int n = 1; n <= 9 && pen < 0; n++)
            {
                if ((JwwToPreCadShapeConverter.ToArgb(h.m_aPenColor[n]) & 0xFFFFFF) == rgb) pen = n;
            }
            if (pen < 0 && mNextUserColor <= LastUserColor)
            {
                int n = mNextUserColor++;
                h.m_aPenColor_SXF[n] = JwwToPreCadShapeConverter.ToColorRef(argb);
                h.m_aPrtPenColor_SXF[n] = h.m_aPenColor_SXF[n];
                h.m_astrUDColorName[n] = "#" + rgb.ToString("X6", CultureInfo.InvariantCulture);
                pen = 100 + n;
            }
            if (pen < 0)
            {
                pen = Enumerable.Range(1, 9).MinBy(n => ColorDistance(JwwToPreCadShapeConverter.ToArgb(h.m_aPenColor[n]), argb));
            }
            mPens[rgb] = pen;
            return pen;
        }

        private static int ColorDistance(int a, int b)
        {
            int dr = ((a >> 16) & 0xFF) - ((b >> 16) & 0xFF);
            int dg = ((a >> 8) & 0xFF) - ((b >> 8) & 0xFF);
            int db = (a & 0xFF) - (b & 0xFF);
            return dr * dr + dg * dg + db * db;
        }

        /// <summary>
        /// The line type number whose pattern is nearest to a line type; 1 (solid) for a solid
        /// one or when none is near.
        /// </summary>
        private int GetStyle(LineType type)
        {
            int i = LineTypeManager.GetNearLinePattern(type, mPatterns);
            return i < 0 ? SolidStyle : i + 2;
        }
    }
}
