/*
 * Holds a two-point helper line and draws it as a thin magenta line only when visible. SetLine
 * copies the given points into the existing P0 and P1 through Set, and sets the visibility.
 */
using CadMath2D;
using System.Drawing;

namespace PreCad.UI.ShapeEditor
{
    internal class SupportLine
    {
        public CadPoint P0 { get; set; } = new();
        public CadPoint P1 { get; set; } = new();
        public bool Visible { get; set; } = false;

        public void SetLine(CadPoint p0, CadPoint p1, bool show)
        {
            P0.Set(p0);
            P1.Set(p1);
            this.Visible = show;
        }

        public void Draw(Graphics g, DrawContext d)
        {
            if (!Visible)
            {
                return;
            }

            using Pen pen = new(Color.Magenta, 0);
            // Width 0 makes GDI+ draw a one-pixel line whatever the scale transform.
            pen.Width = 0;
            var sp0 = DrawContext.PaperToCanvas(P0);
            var sp1 = DrawContext.PaperToCanvas(P1);
            g.DrawLine(pen, sp0.X, sp0.Y, sp1.X, sp1.Y);
        }

        public SupportLine()
        {
        }
    }
}
