/*
 * Writes the host's drawing as HPGL. For each sheet and layer, the host splits every shape into
 * lines, arcs, circles, polylines and texts. ConvertShape maps these parts to HpglHelper commands,
 * which are queued on one HpglHelper writer and emitted in a single Write at the end. Pens are
 * assigned by layer order, and points are shifted by mOrigin.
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
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExchangeHpgl;

class HpglWriter
{
    private readonly IExportPluginHost mHost;
    /// <summary>
    /// Stays at (0, 0) unless Write is asked for a bottom-left origin; it is subtracted from every
    /// point.
    /// </summary>
    private CadMath2D.CadPoint mOrigin = new();


    public HpglWriter(PreCad.Plugin.IExportPluginHost host)
    {
        mHost = host;
    }

    public void Write(System.IO.TextWriter tw, bool originBottomLeft, bool circleToLines, bool arcToLines)
    {
        if (originBottomLeft)
        {
            var size = mHost.PaperSize.GetSize();
            // Example: a 210 by 297 paper gives an origin of (-105, -148.5), so the paper corner
            // (-105, -148.5) is written as (0, 0).
            mOrigin.Set(-size.Width / 2, -size.Height / 2);
        }

        var w = new HpglHelper.HpglWriter();
        var dst = new List<HpglHelper.Commands.HpglShape>();
        var sheets = mHost.Sheets;
        foreach (var s in sheets)
        {
            // Pen numbers follow layer order and restart on each sheet. The first layer uses pen
            // 1, the second pen 2, and so on, whether or not a layer holds shapes.
            int pen = 1;    // HPGL penは1からスタートしていると考える
            foreach (var l in mHost.Layers)
            {
                var dc = mHost.GetDrawContext(s, l);
                foreach (var shape in mHost.GetShapes(s, l))
                {
                    // dst is reused for every shape, so it must be emptied before each conversion.
                    dst.Clear();
                    ConvertShape(dst, shape, pen, dc, circleToLines, arcToLines);
                    foreach (var d in dst)
                    {
                        w.AddShape(d);
                    }
                }
                pen++;
            }
        }
        // Output happens once, after every sheet has been queued.
        w.Write(tw, true);
    }

    private HpglPoint ConvertPoint(CadPoint p)
    {
        return new HpglPoint(p.X - mOrigin.X, p.Y - mOrigin.Y);
    }


    /// <summary>
    /// Appends the HPGL commands for one shape to dst; any part of a kind not matched below is
    /// dropped.
    /// </summary>
    private void ConvertShape(List<HpglHelper.Commands.HpglShape> dst, PreCad.Shape.CadShape shape, int hpglPen, DrawContext d, bool circleToLines, bool arcToLines)
    {
        var s = new List<CadShape>();

        // Lines, polylines and texts (kept whole for the label case below) are always requested;
        // circles and arcs of circles come natively unless the flags ask for them as lines.
        ShapeSegment segments = ShapeSegment.SHAPESEGMENT_ALLOWMULTITEXT | ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE;
        if (!circleToLines)
        {
            segments |= ShapeSegment.SHAPESEGMENT_ALLOWCIRCLE;
        }
        if (!arcToLines)
        {
            segments |= ShapeSegment.SHAPESEGMENT_ALLOWCIRCLEARC;
        }
        shape.GetShapeSegment(d, s, segments);

        foreach (var ss in s)
        {
            switch (ss)
            {
                case LineShape ls:
                    dst.Add(new HpglLineShape()
                    {
                        P0 = ConvertPoint(ls.P0),
                        P1 = ConvertPoint(ls.P1),
                        PenNumber = hpglPen
                    });
                    break;

                case ArcShape arc:
                    dst.Add(new HpglArcShape()
                    {
                        Center = ConvertPoint(arc.P0),
                        Radius = arc.Radius,
                        StartAngleDeg = arc.StartAngle + arc.Angle,
                        SweepAngleDeg = arc.SweepAngle,
                        PenNumber = hpglPen
                    });
                    break;
                case CircleShape circle:
                    dst.Add(new HpglCircleShape()
                    {
                        Center = ConvertPoint(circle.P0),
                        Radius = circle.Radius,
                        PenNumber = hpglPen
                    });
                    break;
                case PolylineShape poly:
                    {
                        // Polylines with fewer than two points produce nothing. Others are split
                        // again, and only their LineShape pieces become HPGL lines.
                        if (poly.Points.Count < 2)
                        {
                            break;
                        }

                        var sc = new List<CadShape>();
                        poly.GetShapeSegment(d, sc, 0);
                        foreach (var sss in sc)
                        {
                            if (sss is LineShape l)
                            {
                                dst.Add(new HpglLineShape()
                                {
                                    P0 = ConvertPoint(l.P0),
                                    P1 = ConvertPoint(l.P1),
                                    PenNumber = hpglPen
                                });
                            }
                        }
                        break;
                    }
                case TextShape t:
                    {
                        // 出力の必要がない制御コードは削除
                        var text = ShapeHelper.ConvertToPrintText(d, t.Text);

                        dst.Add(new HpglLabelShape()
                        {
                            Text = text,
                            P0 = ConvertPoint(t.P0),
                            FontHeight = (double)t.TextStyle.FontHeight,
                            FontWidth = (double)(t.TextStyle.FontHeight * t.TextStyle.FontWidthScale),
                            AngleDeg = t.Angle,
                            LetterSpace = (double)t.TextStyle.FontSpace,
                            Origin = t.Basis switch
                            {
                                ShapeBasis.TopLeft => 1,
                                ShapeBasis.TopCenter => 2,
                                ShapeBasis.TopRight => 3,

                                ShapeBasis.CenterLeft => 4,
                                ShapeBasis.Center => 5,
                                ShapeBasis.CenterRight => 6,

                                ShapeBasis.BottomLeft => 7,
                                ShapeBasis.BottomCenter => 8,
                                ShapeBasis.BottomRight => 9,
                                _ => 5
                            },
                            PenNumber = hpglPen
                        });
                        break;
                    }
            }
        }

    }


}
