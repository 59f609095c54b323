using System.Globalization;
using System.Text;

using HpglHelper.Commands;

namespace HpglHelper;

/// <summary>
/// Writes shapes (millimetres from the plotter origin) as HP-GL/2 commands in plotter units of
/// 0.025 mm. Strokes that join are written as one PD run; a pen change writes SP.
/// </summary>
public class HpglWriter
{
    // The plotter unit of HP-GL: 40 units to the millimetre.
    private const double MmPerUnit = 0.025;
    private const char ETX = '\x03';

    private readonly List<HpglShape> mShapes = new();

    private TextWriter mWriter = TextWriter.Null;
    private int mPen;
    private string? mCurrent;          // pen position as written, null = unknown
    private bool mIsPenDown;
    private readonly List<string> mRun = new();
    // Label settings written last (null = not written yet).
    private string? mCharSize, mDirection, mExtraSpace;
    private int mLabelOrigin;

    /// <summary>
    /// Adds a shape to write, in drawing order.
    /// </summary>
    public void AddShape(HpglShape s) => mShapes.Add(s);

    /// <summary>
    /// Writes the shapes added so far. With initialize the plot starts with IN (the plotter's
    /// defaults) and ends with the pen lifted and put away (PU;SP0;), as a whole plot file;
    /// without it only the drawing commands are written, to go inside another plot.
    /// </summary>
    public void Write(TextWriter w, bool initialize)
    {
        mWriter = w;
        mPen = -1;
        mCurrent = null;
        mIsPenDown = false;
        mRun.Clear();
        mCharSize = null;
        mDirection = null;
        mExtraSpace = null;
        mLabelOrigin = 0;

        if (initialize)
        {
            w.WriteLine("IN;");
            mCurrent = Coord(new HpglPoint(0, 0));
        }
        foreach (var s in mShapes)
        {
            SelectPen(s.PenNumber);
            switch (s)
            {
                case HpglLabelShape l:
                    WriteLabel(l);
                    break;
                case HpglEdgeRectangleShape r:
                    MoveTo(Coord(r.P0));
                    w.WriteLine($"EA{Coord(r.P1)};");
                    break;
                case HpglFillRectangleShape r:
                    MoveTo(Coord(r.P0));
                    w.WriteLine($"RA{Coord(r.P1)};");
                    break;
                case HpglEdgeWedgeShape g:
                    WriteWedge(g.Center, g.Radius, g.Flatness, g.StartAngleDeg, g.SweepAngleDeg, false);
                    break;
                case HpglFillWedgeShape g:
                    WriteWedge(g.Center, g.Radius, g.Flatness, g.StartAngleDeg, g.SweepAngleDeg, true);
                    break;
                case HpglPolygonShape p:
                    WritePolygon(p);
                    break;
                default:
                    WriteStroke(s);
                    break;
            }
        }
        FlushRun();
        if (initialize)
        {
            w.WriteLine("PU;SP0;");
        }
    }

    #region Output helpers

    private static string Number(double v)
    {
        string s = Math.Round(v, 3).ToString("0.###", CultureInfo.InvariantCulture);
        return s == "-0" ? "0" : s;
    }

    // Run and rise of DI, precise enough to keep the angle.
    private static string Direction(double v)
    {
        string s = Math.Round(v, 6).ToString("0.######", CultureInfo.InvariantCulture);
        return s == "-0" ? "0" : s;
    }

    private static string Coord(HpglPoint p) => $"{Number(p.X / MmPerUnit)},{Number(p.Y / MmPerUnit)}";

    private static bool IsRound(double flatness) => Math.Abs(flatness - 1) < 1e-9;

    private static HpglPoint PointOn(HpglPoint c, double r, double flatness, double deg)
    {
        double rad = deg * Math.PI / 180;
        return new HpglPoint(c.X + r * Math.Cos(rad), c.Y + r * flatness * Math.Sin(rad));
    }

    /// <summary>
    /// Points along an elliptic arc (at most 5 degrees apart), for what HP-GL cannot draw as an
    /// arc: circles and arcs of an ellipse.
    /// </summary>
    private static List<HpglPoint> ArcPoints(HpglPoint c, double r, double flatness, double start, double sweep)
    {
        int n = Math.Max(8, (int)Math.Ceiling(Math.Abs(sweep) / 5));
        var list = new List<HpglPoint>();
        for (int i = 0; i <= n; i++)
        {
            list.Add(PointOn(c, r, flatness, start + sweep * i / n));
        }
        return list;
    }

    private void SelectPen(int pen)
    {
        if (pen != mPen)
        {
            FlushRun();
            mWriter.WriteLine($"SP{pen};");
            mPen = pen;
        }
    }

    private void FlushRun()
    {
        if (mRun.Count > 0)
        {
            mWriter.WriteLine($"PD{string.Join(",", mRun)};");
            mRun.Clear();
        }
    }

    /// <summary>
    /// Lifts the pen and moves it, unless it is already there with the pen up.
    /// </summary>
    private void MoveTo(string p)
    {
        FlushRun();
        if (mCurrent != p || mIsPenDown)
        {
            mWriter.Write($"PU{p};");
        }
        mCurrent = p;
        mIsPenDown = false;
    }

    private void LineTo(string p)
    {
        mRun.Add(p);
        mCurrent = p;
        mIsPenDown = true;
    }

    private void Line(string p0, string p1)
    {
        if (!mIsPenDown || mCurrent != p0)
        {
            MoveTo(p0);
        }
        LineTo(p1);
    }

    private void Lines(List<HpglPoint> points)
    {
        for (int i = 1; i < points.Count; i++)
        {
            Line(Coord(points[i - 1]), Coord(points[i]));
        }
    }

    #endregion

    #region Shapes

    /// <summary>
    /// Lines, circles and arcs: the strokes a plot and a polygon's subpolygons are made of.
    /// </summary>
    private void WriteStroke(HpglShape s)
    {
        switch (s)
        {
            case HpglLineShape l:
                Line(Coord(l.P0), Coord(l.P1));
                break;
            case HpglCircleShape c:
                if (IsRound(c.Flatness))
                {
                    MoveTo(Coord(c.Center));
                    mWriter.WriteLine($"CI{Number(c.Radius / MmPerUnit)};");
                }
                else
                {
                    Lines(ArcPoints(c.Center, c.Radius, c.Flatness, 0, 360));
                }
                break;
            case HpglArcShape a:
                if (IsRound(a.Flatness))
                {
                    string start = Coord(PointOn(a.Center, a.Radius, 1, a.StartAngleDeg));
                    if (!mIsPenDown || mCurrent != start)
                    {
                        MoveTo(start);
                    }
                    FlushRun();
                    if (!mIsPenDown)
                    {
                        mWriter.Write("PD;");
                    }
                    mWriter.WriteLine($"AA{Coord(a.Center)},{Number(a.SweepAngleDeg)};");
                    mCurrent = Coord(PointOn(a.Center, a.Radius, 1, a.StartAngleDeg + a.SweepAngleDeg));
                    mIsPenDown = true;
                }
                else
                {
                    Lines(ArcPoints(a.Center, a.Radius, a.Flatness, a.StartAngleDeg, a.SweepAngleDeg));
                }
                break;
        }
    }

    private void WriteWedge(HpglPoint center, double radius, double flatness, double start, double sweep, bool fill)
    {
        if (IsRound(flatness))
        {
            MoveTo(Coord(center));
            mWriter.WriteLine($"{(fill ? "WG" : "EW")}{Number(radius / MmPerUnit)},{Number(start)},{Number(sweep)};");
            return;
        }
        // The slice of an ellipse as a polygon: the arc and the two radii.
        var points = ArcPoints(center, radius, flatness, start, sweep);
        points.Insert(0, center);
        points.Add(center);
        if (fill)
        {
            MoveTo(Coord(center));
            mWriter.Write("PM0;");
            Lines(points);
            FlushRun();
            mWriter.WriteLine("PM2;FP;");
        }
        else
        {
            Lines(points);
        }
    }

    /// <summary>
    /// PM0, the subpolygons (PM1 between them), PM2, then EP with the edge pen and FP with the
    /// fill pen.
    /// </summary>
    private void WritePolygon(HpglPolygonShape p)
    {
        bool first = true;
        foreach (var sub in p.PolygonBufferList)
        {
            if (sub.Count == 0)
            {
                continue;
            }
            var start = sub[0] switch
            {
                HpglLineShape l => l.P0,
                HpglArcShape a => PointOn(a.Center, a.Radius, a.Flatness, a.StartAngleDeg),
                HpglCircleShape c => c.Center,
                _ => new HpglPoint(0, 0),
            };
            if (first)
            {
                MoveTo(Coord(start));
                mWriter.Write("PM0;");
                first = false;
            }
            else
            {
                FlushRun();
                mWriter.Write("PM1;");
                MoveTo(Coord(start));
            }
            foreach (var s in sub)
            {
                WriteStroke(s);
            }
        }
        if (first)
        {
            return;
        }
        FlushRun();
        mWriter.WriteLine("PM2;");
        if (p.EdgePen >= 0)
        {
            SelectPen(p.EdgePen);
            mWriter.WriteLine("EP;");
        }
        if (p.FillPen >= 0)
        {
            SelectPen(p.FillPen);
            mWriter.WriteLine("FP;");
        }
    }

    /// <summary>
    /// LB at P0, after the size (SI, cm), direction (DI), origin (LO) and extra space (ES) when
    /// they changed. Lines are broken with CR LF.
    /// </summary>
    private void WriteLabel(HpglLabelShape l)
    {
        MoveTo(Coord(l.P0));

        string size = $"{Number(l.FontWidth / 10)},{Number(l.FontHeight / 10)}";
        if (size != mCharSize)
        {
            mWriter.Write($"SI{size};");
            mCharSize = size;
        }
        double rad = l.AngleDeg * Math.PI / 180;
        string direction = $"{Direction(Math.Cos(rad))},{Direction(Math.Sin(rad))}";
        if (direction != mDirection)
        {
            mWriter.Write($"DI{direction};");
            mDirection = direction;
        }
        int lo = ToLabelOrigin(l.Origin);
        if (lo != mLabelOrigin)
        {
            mWriter.Write($"LO{lo};");
            mLabelOrigin = lo;
        }
        // ES counts character cells, 1.5 character widths each.
        string space = Number(l.FontWidth > 0 ? l.LetterSpace / (1.5 * l.FontWidth) : 0);
        if (space != mExtraSpace)
        {
            mWriter.Write($"ES{space};");
            mExtraSpace = space;
        }

        var text = new StringBuilder();
        foreach (char c in l.Text.Replace("\r\n", "\n"))
        {
            if (c == '\n' || c == '\r')
            {
                text.Append("\r\n");
            }
            else if (c >= ' ' && c != '\x7F')
            {
                text.Append(c);
            }
        }
        mWriter.WriteLine($"LB{text}{ETX}");
        // The plotter leaves the pen at the end of the label.
        mCurrent = null;
    }

    /// <summary>
    /// The shapes' reading-order origin (1 top left ... 9 bottom right, 11-19 offset; 0 taken as
    /// 1) as HP-GL's LO number (1 left bottom, 2 left middle, 3 left top ... 9 right top).
    /// </summary>
    private static int ToLabelOrigin(int origin)
    {
        int offset = origin > 10 ? 10 : 0;
        int n = (origin - offset) % 10;
        if (n <= 0)
        {
            n = 1;
        }
        int rowFromTop = (n - 1) / 3;
        int column = (n - 1) % 3;
        return column * 3 + (2 - rowFromTop) + 1 + offset;
    }

    #endregion
}
