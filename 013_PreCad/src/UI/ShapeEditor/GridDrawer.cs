/*
 * Draws the editor's background grid in canvas coordinates. Main points sit every mSize from
 * mOrigin, and each main interval is cut into mDiv sub-intervals. Draw converts the origin and the
 * visible area to canvas points. DrawGrid then draws either small crosses or, when the GridType
 * setting is 0, full lines through DrawLineGrid, and DrawOrigin draws the origin axes on top. All
 * colours go through ConvertColor so they invert on a black background. Any level whose spacing is
 * not above DrawContext.MinGridSpacing is left out.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using CadMath2D;

namespace PreCad.UI.ShapeEditor;

/// <summary>
/// グリッド描画ツール
/// </summary>
internal class GridDrawer
{
    private readonly CadPoint mOrigin;
    private readonly double mSize;
    private readonly int mDiv;
    /// <summary>
    /// Half-length of each cross arm for main points; 136 is the same for sub points, in canvas
    /// units.
    /// </summary>
    private readonly double mainGridRadius = 1.0;
    private readonly double subGridRadius = 0.16;
    private readonly Color subGridColor = Color.FromArgb(255, 224, 224, 224);
    private readonly Color gridColor = Color.FromArgb(255, 192, 192, 192);
    private readonly Color originColor = Color.FromArgb(255, 128, 128, 192);

    /// <summary>
    /// A non-positive size becomes 1.0 and a non-positive div becomes 1, each with a log entry, so
    /// later divisions never use zero. With div 1 the sub grid falls on the main grid.
    /// </summary>
    public GridDrawer(CadPoint origin, double size, int div)
    {
        mOrigin = origin;
        mSize = size;
        mDiv = div;
        if (mSize <= 0)
        {
            mSize = 1.0;
            Utility.DebugLog.Log(this, "Size <= 0");
        }
        if (mDiv <= 0)
        {
            mDiv = 1;
            Utility.DebugLog.Log(this, "mDiv <= 0");
        }
    }

    public void Draw(Graphics g, ViewModel.DrawController dc, CadRect area)
    {
        // The Graphics state is saved and restored so pens and transforms set here do not leak to
        // later drawing.
        GraphicsState state = g.Save();
        PointF p0 = DrawContext.PaperToCanvas(mOrigin);
        PointF topLeft = DrawContext.PaperToCanvas(area.TopLeft());
        PointF bottopRight = DrawContext.PaperToCanvas(area.BottomRight());
        DrawGrid(g, dc.DrawContext, p0, mSize, topLeft, bottopRight);
        // The origin is drawn after the grid so it lies on top of it. It is drawn even when the
        // grid was skipped for being too dense.
        DrawOrigin(g, p0, topLeft, bottopRight);
        g.Restore(state);
    }

    /// <summary>
    /// モノクロ反転画面を考慮して、色の指定を補正する
    /// </summary>
    /// <param name="color"></param>
    /// <returns></returns>
    private Color ConvertColor(Color color)
    {
        if (Properties.Settings.Default.BlackBackgroundON)
        {
            // Each channel is inverted, for example subGridColor (224,224,224) becomes (31,31,31).
            // FromArgb with three values gives full alpha.
            return Color.FromArgb(255 - color.R, 255 - color.G, 255 - color.B);
        }
        else
        {
            return color;
        }
    }

    /// <summary>
    /// グリッド描画
    /// </summary>
    /// <param name="g"></param>
    /// <param name="d"></param>
    /// <param name="p0"></param>
    /// <param name="ds"></param>
    /// <param name="topLeft"></param>
    /// <param name="bottopRight"></param>
    private void DrawGrid(Graphics g, DrawContext d, PointF p0, double ds, PointF topLeft, PointF bottopRight)
    {
        // If the main spacing is below the minimum, the method returns at once, so no sub grid is
        // drawn either.
        if (Math.Abs(ds) < d.MinGridSpacing)
        {
            return;
        }
        // Only GridType 0 gives lines; any other value draws crosses.
        if (Properties.Settings.Default.GridType == 0)
        {
            DrawLineGrid(g, d, p0, ds, topLeft, bottopRight);
            return;
        }
        // For example ds 10 and mDiv 4 give subSize 2.5, which is drawn only if 2.5 exceeds
        // MinGridSpacing.
        double subSize = ds / mDiv;
        if (Math.Abs(subSize) > d.MinGridSpacing)
        {
            using (var subPen = new Pen(ConvertColor(subGridColor), 0f))
            {
                subPen.Width = 0;
                // The int cast truncates toward zero. An offset of 8 with step 2.5 gives index 3
                // (7.5), and -8 gives -3 (-7.5), so the range can start just outside the area on
                // one side. The inclusive loops draw nothing if a top-left index is greater than
                // the bottom-right one.
                int y0 = (int)((topLeft.Y - p0.Y) / subSize);
                int x0 = (int)((topLeft.X - p0.X) / subSize);
                int y1 = (int)((bottopRight.Y - p0.Y) / subSize);
                int x1 = (int)((bottopRight.X - p0.X) / subSize);
                for (int h = y0; h <= y1; h++)
                {
                    float Y = (float)(h * subSize + p0.Y);
                    for (int i = x0; i <= x1; i++)
                    {
                        float X = (float)(i * subSize + p0.X);
                        // Each sub point becomes a small plus sign, one horizontal and one
                        // vertical stroke.
                        g.DrawLine(subPen, (float)(X - subGridRadius), Y, (float)(X + subGridRadius), Y);
                        g.DrawLine(subPen, X, (float)(Y - subGridRadius), X, (float)(Y + subGridRadius));
                    }
                }
            }

        }
        // Main points are drawn after the sub points so they cover them. A GDI+ pen of width 0
        // draws one pixel wide at any zoom.
        using (var pen = new Pen(ConvertColor(gridColor), 0f))
        {
            pen.Width = 0;
            int y = (int)((topLeft.Y - p0.Y) / ds);
            int x = (int)((topLeft.X - p0.X) / ds);
            int Y1 = (int)((bottopRight.Y - p0.Y) / ds);
            int X1 = (int)((bottopRight.X - p0.X) / ds);
            for (int h = y; h <= Y1; h++)
            {
                float Y = (float)(h * ds + p0.Y);
                for (int i = x; i <= X1; i++)
                {
                    float X = (float)(i * ds + p0.X);
                    g.DrawLine(pen, (float)(X - mainGridRadius), Y, (float)(X + mainGridRadius), Y);
                    g.DrawLine(pen, X, (float)(Y - mainGridRadius), X, (float)(Y + mainGridRadius));
                }
            }
        }
    }
    /// <summary>
    /// Same index arithmetic as DrawGrid, but each index becomes a line across the whole area. The
    /// main-spacing check has already been done by the caller.
    /// </summary>
    private void DrawLineGrid(Graphics g, DrawContext d, PointF p0, double ds, PointF topLeft, PointF bottopRight)
    {
        double subSize = ds / mDiv;
        if (Math.Abs(subSize) > d.MinGridSpacing)
        {
            using (var subPen = new Pen(ConvertColor(subGridColor), 0f))
            {
                subPen.Width = 0;
                int y0 = (int)((topLeft.Y - p0.Y) / subSize);
                int x0 = (int)((topLeft.X - p0.X) / subSize);
                int y1 = (int)((bottopRight.Y - p0.Y) / subSize);
                int x1 = (int)((bottopRight.X - p0.X) / subSize);
                for (int h = y0; h <= y1; h++)
                {
                    float Y = (float)(h * subSize + p0.Y);
                    g.DrawLine(subPen, topLeft.X, Y, bottopRight.X, Y);
                }
                for (int i = x0; i <= x1; i++)
                {
                    float X = (float)(i * subSize + p0.X);
                    g.DrawLine(subPen, X, topLeft.Y, X, bottopRight.Y);
                }
            }
        }
        using (var pen = new Pen(ConvertColor(gridColor), 0f))
        {
            pen.Width = 0;
            int y = (int)((topLeft.Y - p0.Y) / ds);
            int x = (int)((topLeft.X - p0.X) / ds);
            int Y1 = (int)((bottopRight.Y - p0.Y) / ds);
            int X1 = (int)((bottopRight.X - p0.X) / ds);
            for (int h = y; h <= Y1; h++)
            {
                float Y = (float)(h * ds + p0.Y);
                g.DrawLine(pen, topLeft.X, Y, bottopRight.X, Y);
            }
            for (int i = x; i <= X1; i++)
            {
                float X = (float)(i * ds + p0.X);
                g.DrawLine(pen, X, topLeft.Y, X, bottopRight.Y);
            }
        }
    }

    /// <summary>
    /// 原点図示
    /// </summary>
    /// <param name="g"></param>
    /// <param name="p0"></param>
    private void DrawOrigin(Graphics g, PointF p0, PointF topLeft, PointF bottomRight)
    {
        // Two strokes of length 2 × mSize cross at the origin, with a 0.5 width pen rather than
        // the grid's width 0.
        using (var pen = new Pen(ConvertColor(originColor), 0f))
        {
            pen.Width = 0.5f;
            g.DrawLine(pen, (float)(p0.X - mSize), p0.Y, (float)(p0.X + mSize), p0.Y);
            g.DrawLine(pen, p0.X, (float)(p0.Y - mSize), p0.X, (float)(p0.Y + mSize));
        }
    }
}
