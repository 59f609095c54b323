/*
 * Stores and draws one marker point: SetPoint records a position, its visibility and a copy of an
 * optional snap point, and Draw renders it as a magenta cross inside a circle whose radius is
 * Radius converted from screen to paper units.
 */
using CadMath2D;
using PreCad.Shape.Style;
using PreCad.Snap;
using PreCad.ViewModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PreCad.UI.ShapeEditor
{
    internal class AnchorPointer
    {

        public double Radius { get; set; } = 5;
        public CadPoint Point { get; } = new CadPoint();

        public ShapeSnapPoint ShapeSnapPoint { get; private set; }

        public bool Visible { get; set; }

        public AnchorPointer()
        {
        }

        public void SetPoint(CadPoint p, bool visible, ShapeSnapPoint shapeSnapPoint = null)
        {
            this.Point.Set(p);
            this.Visible = visible;
            // Stores a copy, so later changes to the caller's snap point don't reach this marker;
            // null stays null.
            this.ShapeSnapPoint = shapeSnapPoint?.Copy();
        }

        internal void Draw(Graphics g, DrawController dc)
        {
            // A hidden marker draws nothing, though its point and snap data are kept.
            if (Visible == false)
            {
                return;
            }

            var p = this.Point;
            var r = (float)dc.ScreenToPaper(this.Radius);
            var pp = DrawContext.PaperToCanvas(p);
            using (var pen = new Pen(Color.Magenta))
            {
                pen.DashStyle = DashStyle.Solid;
                // A zero-width GDI+ pen draws one-pixel lines whatever the current transform.
                pen.Width = 0;

                g.DrawLine(pen, pp.X - r, pp.Y, pp.X + r, pp.Y);
                g.DrawLine(pen, pp.X, pp.Y - r, pp.X, pp.Y + r);
                g.DrawEllipse(pen, pp.X - r, pp.Y - r, r + r, r + r);
            }

        }
    }
}
