/*
 * Turns an HPGL text stream into host shapes. HpglHelper's reader parses the stream against the
 * paper size. Each parsed HpglShape is then mapped by ConvertShape to a line, circle, arc,
 * polyline, text or group, and AddShape places it on a layer named after its pen. Points are
 * shifted by mOrigin, which Read sets to minus half the paper size before any conversion. Polygon
 * parts come back through ConvertShape recursively.
 */
using CadMath2D;

using HpglHelper;
using HpglHelper.Commands;

using PreCad;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;

using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;

namespace ExchangeHpgl;

public class HpglReader
{
    private readonly IImportPluginHost mHost;
    private CadMath2D.CadPoint mOrigin = new();
    /// <summary>
    /// Passed to the parser as its unit scale; nothing else in this class uses it.
    /// </summary>
    private double mmPerUnit = 0.025;

    /// <summary>
    /// Each new pen layer takes its color from this table, indexed by pen number modulo the table
    /// length; with seven entries, pen 8 reuses index 1.
    /// </summary>
    private readonly int[] layerColors = new int[] { unchecked((int)0xFF000000), unchecked((int)0xFF0000FF), unchecked((int)0xFFFF0000), unchecked((int)0xFFFF00FF), unchecked((int)0xFF00FF00), unchecked((int)0xFF00FFFF), unchecked((int)0xFFFFFF00) };


    public HpglReader(IImportPluginHost host)
    {
        mHost = host;
    }

    /// <summary>
    /// Adds a sheet, parses the whole stream, then converts shapes in parse order. Entries that are
    /// not HpglShape, or that convert to null, are skipped.
    /// </summary>
    public void Read(System.IO.TextReader fs, bool originBottomLeft)
    {
        var paperSize = mHost.PaperSize;

        mHost.Sheets.Add(mHost.CreateNewSheet());

        var r = new HpglHelper.HpglReader();
        r.Read(fs, paperSize.GetSize().Width, paperSize.GetSize().Height, mmPerUnit);

        // Example: a 210 by 297 paper gives an origin of (-105, -148.5), so the parsed point (10,
        // 20) becomes (-95, -128.5).
        mOrigin = new CadMath2D.CadPoint(-paperSize.GetSize().Width / 2, -paperSize.GetSize().Height / 2);


        foreach (var c in r.Shapes)
        {
            if (c is HpglShape s)
            {
                var sp = ConvertShape(s);
                if (sp != null)
                {
                    AddShape(sp, s.PenNumber);
                }
            }
        }

    }


    /// <summary>
    /// Returns null for unhandled types, for a wedge whose polyline comes back null, and for a
    /// polygon that yields nothing.
    /// </summary>
    private CadShape? ConvertShape(HpglShape shape)
    {
        switch (shape)
        {
            case HpglLineShape ss:
                {
                    var v = new LineShape();
                    v.P0.Set(ConvertPoint(ss.P0));
                    v.P1.Set(ConvertPoint(ss.P1));
                    // Outlined shapes get the shared ApplyLineStyle attribute. Filled shapes below
                    // skip it and set their own line color and layer-based fill.
                    ApplyLineStyle(v);
                    return v;
                }

            case HpglCircleShape ss:
                {
                    var v = new CircleShape();
                    v.P0.Set(ConvertPoint(ss.Center));
                    v.Radius = ss.Radius;
                    v.Flatness = ss.Flatness;
                    ApplyLineStyle(v);
                    return v;
                }

            case HpglArcShape ss:
                {
                    var v = new ArcShape();
                    v.P0.Set(ConvertPoint(ss.Center));
                    v.Radius = ss.Radius;
                    v.Flatness = ss.Flatness;
                    v.StartAngle = ss.StartAngleDeg;
                    v.SweepAngle = ss.SweepAngleDeg;
                    ApplyLineStyle(v);
                    return v;
                }
            case HpglEdgeRectangleShape ss:
                {
                    var v = new PolylineShape();
                    v.IsClosed = true;
                    // The rectangle comes from the two opposite corners the command gives and is
                    // traced as a closed four-point polyline.
                    var R = new CadRect(ConvertPoint(ss.P0), ConvertPoint(ss.P1));
                    v.AddPoint(R.BottomLeft());
                    v.AddPoint(R.BottomRight());
                    v.AddPoint(R.TopRight());
                    v.AddPoint(R.TopLeft());
                    ApplyLineStyle(v);
                    return v;
                }
            case HpglFillRectangleShape ss:
                {
                    var v = new PolylineShape() { IsClosed = true };
                    var R = new CadRect(ConvertPoint(ss.P0), ConvertPoint(ss.P1));
                    v.AddPoint(R.BottomLeft());
                    v.AddPoint(R.BottomRight());
                    v.AddPoint(R.TopRight());
                    v.AddPoint(R.TopLeft());

                    // The fill follows the layer color, so the pen's layer decides how the
                    // rectangle is filled.
                    v.LineStyle.Color = 0x00FFFFFF;
                    v.FillStyle.FillColor = FillColorManager.FillByLayerColor; // 塗りつぶしレイヤー
                    return v;
                }
            case HpglEdgeWedgeShape ss:
                {
                    var v = new ArcShape();
                    v.P0.Set(ConvertPoint(ss.Center));
                    v.Radius = ss.Radius;
                    v.Flatness = ss.Flatness;
                    v.StartAngle = ss.StartAngleDeg;
                    v.SweepAngle = ss.SweepAngleDeg;

                    // The arc is flattened with the host draw context, then closed back through
                    // its center, giving a pie-slice outline. A null polyline makes this case
                    // return null.
                    var s = v.GetPolyline(mHost.DrawContext);
                    if (s != null)
                    {
                        s.AddPoint(v.P0.Copy());
                        s.IsClosed = true;
                        ApplyLineStyle(s);
                    }
                    return s;
                }
            case HpglFillWedgeShape ss:
                {
                    var v = new ArcShape();
                    v.P0.Set(ConvertPoint(ss.Center));
                    v.Radius = ss.Radius;
                    v.Flatness = ss.Flatness;
                    v.StartAngle = ss.StartAngleDeg;
                    v.SweepAngle = ss.SweepAngleDeg;

                    // Same pie-slice build as the edge wedge, but filled by layer color instead of
                    // styled as an outline.
                    var s = v.GetPolyline(mHost.DrawContext);
                    if (s != null)
                    {
                        s.AddPoint(v.P0.Copy());
                        s.IsClosed = true;
                        s.LineStyle.Color = 0x00FFFFFF;
                        s.FillStyle.FillColor = FillColorManager.FillByLayerColor; // 塗りつぶしレイヤー
                    }
                    return s;
                }
            case HpglLabelShape ss:
                {
                    var T = new PreCad.Shape.TextShape();
                    // Indexed by the label origin modulo 10; origins 0 and 1 both anchor top-left.
                    ShapeBasis[] origins = new ShapeBasis[] {
                        ShapeBasis.TopLeft,  // 0
		                ShapeBasis.TopLeft,  // 1
		                ShapeBasis.TopCenter, // 2
		                ShapeBasis.TopRight,  // 3
		                ShapeBasis.CenterLeft,//4
		                ShapeBasis.Center,//5
		                ShapeBasis.CenterRight,//6
		                ShapeBasis.BottomLeft,//7
		                ShapeBasis.BottomCenter,//8
		                ShapeBasis.BottomRight,//9
                    };
                    // Offset directions for each origin, in units of half a character cell; they
                    // apply only to origins above 10.
                    double[] ox = new double[] { 0, 1, 0, -1, 1, 0, -1, 1, 0, -1 };
                    double[] oy = new double[] { 0, -1, -1, -1, 0, 0, 0, 1, 1, 1 };

                    T.P0.Set(ConvertPoint(ss.P0));
                    T.Basis = origins[(ss.Origin % 10)];

                    // Example: origin 13 takes basis origins[3] (TopRight), and i = 3 shifts the
                    // anchor by (-0.5 × FontWidth, -0.5 × FontHeight). Origin 3 gets the same
                    // basis with no shift.
                    if (ss.Origin > 10)
                    {
                        int i = ss.Origin - 10;
                        T.P0.Offset(0.5 * ox[i] * ss.FontWidth, 0.5 * oy[i] * ss.FontHeight);
                    }
                    T.Text = ss.Text;
                    T.Angle = ss.AngleDeg;
                    T.TextStyle.FontHeight = (float)ss.FontHeight;
                    // Width is kept as a ratio of height: a height of 4 and a width of 3 give
                    // 0.75. HpglWriter multiplies the ratio back out.
                    T.TextStyle.FontWidthScale = (float)(ss.FontWidth / ss.FontHeight);
                    T.TextStyle.FontSpace = (float)ss.LetterSpace;
                    T.TextStyle.Flag = 1;
                    return T;
                }

            // The group can hold one open outline per polygon buffer plus one merged filled
            // outline. Each buffer's parts are converted recursively and flattened to points with
            // GetLineSegment.
            case HpglPolygonShape ss:
                {
                    var dc = mHost.DrawContext;

                    var g = new GroupShape();

                    if (ss.EdgePen >= 0) // EdgePenが負数の時はEdge描画しない
                    {
                        foreach (var bb in ss.PolygonBufferList)
                        {
                            var p = new List<CadPoint>();
                            foreach (var v in bb)
                            {
                                var s = ConvertShape(v);
                                if (s != null)
                                {
                                    p.AddRange(s.GetLineSegment(dc));
                                }
                            }

                            // 連続する線分がX方向に平行な場合はY方向が異なる線分を削除する(Excellon用，遠いと思う)
                            PolylineHelper.Degenerate(p, true, false);

                            var ps = new PolylineShape();
                            ApplyLineStyle(ps);
                            ps.AddPoints(p);
                            g.Add(ps);
                        }
                    }

                    if (ss.FillPen >= 0) // FillPenが負数の時はFill描画しない
                    {
                        List<IReadOnlyList<CadPoint>> polygons = new();

                        foreach (var bb in ss.PolygonBufferList)
                        {
                            var p = new List<CadPoint>();
                            foreach (var v in bb)
                            {
                                var s = ConvertShape(v);
                                if (s != null)
                                {
                                    p.AddRange(s.GetLineSegment(dc));
                                }
                            }

                            // 連続する線分がX方向に平行な場合はY方向が異なる線分を削除する
                            PolylineHelper.Degenerate(p, true, false);

                            polygons.Add(p);
                        }

                        // All buffers are merged into one point list, producing a single closed
                        // filled polyline; a null result adds no fill.
                        var p2 = PolylineHelper.PolygonsToSinglePolygon(polygons);
                        if (p2 != null)
                        {
                            var ps = new PolylineShape();
                            ps.IsClosed = true;
                            ps.LineStyle.Color = 0x00FFFFFF;
                            ps.FillStyle.FillColor = FillColorManager.FillByLayerColor;

                            foreach (var v in p2)
                            {
                                ps.AddPoint(v);
                            }
                            g.Add(ps);
                        }
                    }

                    // Nothing was drawn for either edge or fill, so null keeps an empty group out
                    // of the drawing.
                    if (g.GetShapes(dc).Count == 0)
                    {
                        return null;
                    }

                    return g;


                }

        }
        return null;
    }

    private CadMath2D.CadPoint ConvertPoint(HpglHelper.HpglPoint p)
    {
        // Only shifts by mOrigin; no scaling happens here.
        return new CadMath2D.CadPoint(p.X + mOrigin.X, p.Y + mOrigin.Y);
    }

    private void ApplyLineStyle(PreCad.Shape.CadShape shape)
    {
        shape.SetAttribute(106, 40961);
    }

    private void AddShape(PreCad.Shape.CadShape shape, int pen)
    {
        // ペン番号だけでは同じ色のペンを使い分けした場合、同じレイヤに配置されてしまう．
        // 色の違いでレイヤー分けできない
        var sheet = mHost.Sheets[0];
        // A layer is found by name equal to the pen number as text. It is created and colored only
        // the first time that pen appears, and later shapes reuse it. Every shape goes to the
        // first sheet in the host's list.
        var layer = mHost.Layers.FirstOrDefault(x => x.Name == pen.ToString());
        if (layer == null)
        {
            layer = mHost.CreateNewLayer(pen.ToString());
            layer.Color = layerColors[pen % layerColors.Length];
            mHost.Layers.Add(layer);
        }
        mHost.AddShape(sheet, layer, shape);
    }



}
