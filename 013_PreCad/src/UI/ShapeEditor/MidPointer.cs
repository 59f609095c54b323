/*
 * Helps pick the midpoint of two points. SetBasisPoint stores the first point and turns the mode
 * on. While it is on, SetPoint returns the midpoint with the new point and turns the mode off when
 * reset is true. Otherwise SetPoint returns a copy of the point given. Draw shows the segment and
 * a short perpendicular tick at its midpoint.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using CadMath2D;
using PreCad.ViewModel;

namespace PreCad.UI.ShapeEditor;

/// <summary>
/// 2点の中点決定をアシストする処理のクラス
/// </summary>
internal class MidPointer
{
    public bool IsEnable { get; set; } = false;

    public void Cancel(DrawController dc)
    {
        IsEnable = false;
        dc.InvalidateView(false);
    }

    public void SetBasisPoint(CadPoint p)
    {
        IsEnable = true;
        mP0.Set(p);
        mP1.Set(p);
    }

    public CadPoint SetPoint(CadPoint p, bool reset)
    {
        if (IsEnable)
        {
            if (reset)
            {
                IsEnable = false;
            }
            mP1.Set(p);
            // For example (0,0) and (10,4) give (5,2).
            return (mP1 + mP0) * 0.5;
        }
        else
        {
            return p.Copy();
        }
    }
    private CadPoint mP0 = new CadPoint();
    private CadPoint mP1 = new CadPoint();

    internal void Draw(Graphics g, DrawController dc)
    {
        if (!IsEnable)
        {
            return;
        }
        // The tick's half-length is 5 screen units converted to paper units. Rotate90 makes it
        // perpendicular to the segment, so its total length is 10 screen units.
        var v = (mP1 - mP0).UnitPoint() * dc.ScreenToPaper(5.0);
        v.Rotate90();
        var c = (mP0 + mP1) * 0.5;
        PointF p0 = DrawContext.PaperToCanvas(c + v);
        PointF p1 = DrawContext.PaperToCanvas(c - v);
        PointF d0 = DrawContext.PaperToCanvas(mP0);
        PointF d1 = DrawContext.PaperToCanvas(mP1);
        using (var brush = new Pen(Color.Magenta))
        {
            brush.DashStyle = DashStyle.Solid;
            brush.Width = 0;
            g.DrawLine(brush, d0.X, d0.Y, d1.X, d1.Y);
            g.DrawLine(brush, p0.X, p0.Y, p1.X, p1.Y);
        }
    }
}
