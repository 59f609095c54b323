/*
 * Base for controls that paint a color preview with System.Drawing and show it in WPF. Each render
 * makes a GDI+ bitmap the size of the control and gives a derived class a textured background
 * brush to paint with. It then frames the result in dark blue, converts it to a BitmapSource and
 * draws it. Layout takes all the finite space it is offered.
 */
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media;
using PreCad.Properties;
using PreCad.Utility;
using WPFpoint = System.Windows.Point;
using WPFrect = System.Windows.Rect;
using DSize = System.Drawing.Size;
using DPoint = System.Drawing.Point;
using DImage = System.Drawing.Image;
using DRect = System.Drawing.Rectangle;
using DBitmap = System.Drawing.Bitmap;
using DColor = System.Drawing.Color;
using DGraphics = System.Drawing.Graphics;
using DTextureBrush = System.Drawing.TextureBrush;
using DPen = System.Drawing.Pen;
using DBrush = System.Drawing.Brush;
using DPens = System.Drawing.Pens;
using DBrushes = System.Drawing.Brushes;
using WPFsize = System.Windows.Size;
using WPFImageSource = System.Windows.Media.ImageSource;


namespace PreCad.UI.UIControl;

public abstract class ColorControl : Control
{
    protected override WPFsize MeasureOverride(WPFsize availableSize)
    {
        DebugLog.Log(this, $"MeasureOverride : availableSize=({availableSize}) ({ActualWidth}, {ActualHeight})");
        // With an unbounded dimension the base measurement is used. Otherwise the control asks for
        // exactly the space available.
        if (availableSize.Width == double.PositiveInfinity || availableSize.Height == double.PositiveInfinity)
            return base.MeasureOverride(availableSize);

        return availableSize;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        // Actual sizes are truncated to whole pixels, and nothing is drawn when either one comes
        // to 0.
        var bmpWidth = (int)ActualWidth;
        var bmpHeight = (int)ActualHeight;
        if (bmpWidth == 0 || bmpHeight == 0) return;

        var tex = PreCad.Properties.Resources.cpv_alpha;
        using var tmp = new DBitmap(bmpWidth, bmpHeight);
        using var dc = DGraphics.FromImage(tmp);

        // A brush tiled from the cpv_alpha resource image, passed to OnDraw as the background the
        // derived class can fill with.
        using var back = new DTextureBrush(tex);
        var r = new DRect(0, 0, bmpWidth, bmpHeight);
        OnDraw(dc, back, r);
        // The border is drawn after OnDraw so it always appears on top of the derived class's
        // painting.
        dc.DrawRectangle(DPens.DarkBlue, r);

        var bitmapSource = BitmapUtility.BitmapToBitmapSource(tmp);
        drawingContext.DrawImage(bitmapSource, new WPFrect(x: 0, y: 0, bmpWidth, bmpHeight));
    }

    /// <summary>
    /// Derived classes paint into g over the rectangle r, which covers the whole bitmap starting at
    /// (0, 0).
    /// </summary>
    protected abstract void OnDraw(DGraphics g, DBrush bg, DRect r);
}
