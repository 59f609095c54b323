/*
 * A hatching style made of parallel lines at one angle, or at two angles 90 degrees apart when
 * cross is set, with NumLine lines in each repeat. Preview paints a small sample into a GDI+
 * rectangle. MakeHatching turns the outline shapes into polylines, joins them, and adds the
 * resulting LineShape objects to a GroupShape. Each generated line takes its style from the
 * template line in _tmpLine, so SetLineStyle needs to be called before MakeHatching.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using CadMath2D;
using CadMath2D.Hatching;
using CadMath2D.Parameters;

namespace PreCad.Shape.Style;
public class SimpleHatchingStyle : HatchingStyle
{
    readonly int _numLine;
    readonly bool _isCross;

    public int NumLine => _numLine;
    public bool IsCross => _isCross;

    /// <summary>
    /// Only its LineStyle is used, as the template applied to every generated line.
    /// </summary>
    readonly LineShape _tmpLine = new LineShape();

    public SimpleHatchingStyle(string name, int numLine, bool isCross) : base(name)
    {
        _numLine = numLine;
        _isCross = isCross;
    }

    public override void Preview(Graphics g, Rectangle extent)
    {
        var pen = Pens.Black;

        DrawSingleHatching(g, pen, extent, 45f);
        if (_isCross)
        {
            DrawSingleHatching(g, pen, extent, 135f);
        }
    }

    /// <summary>
    /// Draws in a frame rotated about the extent's center. A 20-pixel-high extent gives pitch 8 and
    /// space 2, so with NumLine 3 the lines sit at x, x+2 and x+4 every 8 units. Lines span plus
    /// and minus half the diagonal so they cover the extent at any angle, and the saved graphics
    /// state is restored on both exits.
    /// </summary>
    private void DrawSingleHatching(Graphics g, Pen pen, Rectangle extent, float angle)
    {
        var st = g.Save();

        float pitch = extent.Height / 2.5f;
        float space = pitch / 4f;
        if (pitch <= 0)
        {
            g.Restore(st);
            return;
        }

        double diagonalsize = CadMath.Hypot(extent.Width, extent.Height) / 2;

        g.TranslateTransform((extent.Left + extent.Right) / 2, (extent.Top + extent.Bottom) / 2);
        g.RotateTransform(angle);

        for (double x = -diagonalsize; x < diagonalsize; x += pitch)
        {
            for (int i = 0; i < _numLine; i++)
            {
                double xx = x + i * space;
                g.DrawLine(pen, (float)xx, (float)-diagonalsize, (float)xx, (float)diagonalsize);
            }
        }

        g.Restore(st);
    }

    public override void SetLineStyle(LineStyle lineStyle)
    {
        _tmpLine.LineStyle.Set(lineStyle);
    }

    public override void MakeHatching(GroupShape dst, IReadOnlyList<CadShape> src
                    , CadPoint p0, double pitch, double space, double angleDeg
                    , DrawContext d)
    {
        // Returns with nothing added when pitch is zero or negative within CadMath's float
        // tolerance.
        if (CadMath.FloatLE(pitch, 0))
        {
            return;
        }

        var lines = new List<IReadOnlyList<CadPoint>>();

        var shapes = new List<CadShape>();
        foreach(var shape in src)
        {
            // Breaks each source shape into segments, allowing polylines, and appends them all to
            // one list.
            shape.GetShapeSegment(d, shapes, ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE);
        }

        foreach (var sh in shapes)
        {
            var src_lines = sh.GetPolyline(d);
            // Segments that yield no polyline are skipped.
            if (src_lines != null)
            {
                lines.Add(src_lines.Points);
            }
        }
        // Joins polylines whose ends lie within 0.1 of each other into the boundary handed to
        // SimpleHatching.
        var connLines = PolylineHelper.GetConnectedLines(lines, 0.1);

        // Runs one pass, or two when cross is set. angleDeg is a local copy of the argument, so
        // adding 90 after the first pass turns the second pass without affecting the caller.
        for (int crossCount = 0; crossCount < (_isCross ? 2 : 1); crossCount++)
        {
            var hatch = new SimpleHatching(connLines, p0, angleDeg);
            double sp = 0;

            // Each of the NumLine sets is offset by one more space than the previous; NumLine 2
            // and space 1.5 give offsets 0 and 1.5 within each pitch.
            for (int i = 0; i < _numLine; i++)
            {
                foreach (var dstLine in hatch.CreateHatching(pitch, sp))
                {
                    var dstLineShape = new LineShape();
                    dstLineShape.LineStyle.Set(_tmpLine.LineStyle);
                    dstLineShape.P0.Set(dstLine.P0);
                    dstLineShape.P1.Set(dstLine.P1);

                    // Lines that IsValid rejects for this context are dropped instead of added to
                    // dst.
                    if (dstLineShape.IsValid(d))
                    {
                        dst.Add(dstLineShape);
                    }
                }

                sp += space;
            }

            angleDeg += 90;
        }
    }
}
