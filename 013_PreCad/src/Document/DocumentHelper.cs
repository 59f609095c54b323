using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using CadMath2D;

namespace PreCad.Document
{
    /// <summary>
    /// Helpers over the open document: which sheets and layers take part in hit tests, snapping
    /// and display, tidying duplicate sheet and layer names, and drawing the current page for
    /// printing, images and metafiles.
    /// </summary>
    public static class DocumentHelper
    {
        #region 表示・選択・スナップの可否

        /// <summary>
        /// Shapes on the sheet can be picked when it is shown and editable.
        /// </summary>
        public static bool IsHitTestable(Sheet sheet)
        {
            return sheet.Visible && sheet.Editable;
        }

        /// <summary>
        /// Shapes on the layer can be picked when it is shown and editable.
        /// </summary>
        public static bool IsHitTestable(CadLayer layer)
        {
            return layer.Visible && layer.Editable;
        }

        /// <summary>
        /// The cursor snaps to shapes of a shown sheet, editable or not.
        /// </summary>
        public static bool IsSnappable(Sheet sheet)
        {
            return sheet.Visible;
        }

        /// <summary>
        /// The cursor snaps to shapes of a shown layer, editable or not.
        /// </summary>
        public static bool IsSnappable(CadLayer layer)
        {
            return layer.Visible;
        }

        /// <summary>
        /// The shapes of the layer on the sheet are drawn when both are shown.
        /// </summary>
        public static bool IsVisible(Sheet sheet, CadLayer layer)
        {
            return sheet.Visible && layer.Visible;
        }

        #endregion

        #region シート・レイヤーの正規化

        /// <summary>
        /// Resolves sheets of the current page that share a name. AddSuffixNumber gives the later
        /// ones bracketed numbers ("name[1]" ...); Unification moves their shapes onto the first
        /// sheet of that name (rescaled to its scale) and removes them; None leaves them as they
        /// are.
        /// </summary>
        internal static void NormalizeSheets(PageManager pm, SheetsNormalizeMode mode)
        {
            var sheets = pm.Sheets;
            for (int i = 0; i < sheets.Count; i++)
            {
                var sheet = sheets[i];
                var first = sheets.First(s => s.Name == sheet.Name);
                if (first == sheet)
                {
                    continue;
                }
                switch (mode)
                {
                    case SheetsNormalizeMode.AddSuffixNumber:
                        sheet.Name = PageManager.GetUniqueName(sheet.Name, name => sheets.Any(s => s != sheet && s.Name == name));
                        break;

                    case SheetsNormalizeMode.Unification:
                        if (!CadMath.FloatEQ(sheet.GetScale(), first.GetScale()))
                        {
                            // 統合先の縮尺に合わせてから図形を移す
                            sheet.Editable = true;
                            sheet.SetScale(first.GetScale(), true);
                        }
                        foreach (var layer in pm.Layers)
                        {
                            first.GetShapes(layer).AddRange(sheet.RemoveLayer(layer));
                        }
                        sheets.RemoveAt(i);
                        i--;
                        if (pm.CurrentSheet == sheet)
                        {
                            pm.CurrentSheet = first;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves layers of the current page that share a name. AddSuffixNumber gives the later
        /// ones bracketed numbers ("name[1]" ...); Unification moves their shapes, on every sheet,
        /// onto the first layer of that name and removes them; None leaves them as they are.
        /// </summary>
        internal static void NormalizeLayers(PageManager pm, LayersNormalizeMode mode)
        {
            var layers = pm.Layers;
            for (int i = 0; i < layers.Count; i++)
            {
                var layer = layers[i];
                var first = layers.First(l => l.Name == layer.Name);
                if (first == layer)
                {
                    continue;
                }
                switch (mode)
                {
                    case LayersNormalizeMode.AddSuffixNumber:
                        layer.Name = PageManager.GetUniqueName(layer.Name, name => layers.Any(l => l != layer && l.Name == name));
                        break;

                    case LayersNormalizeMode.Unification:
                        foreach (var sheet in pm.Sheets)
                        {
                            sheet.GetShapes(first).AddRange(sheet.RemoveLayer(layer));
                        }
                        layers.RemoveAt(i);
                        i--;
                        if (pm.CurrentLayer == layer)
                        {
                            pm.CurrentLayer = first;
                        }
                        break;
                }
            }
        }

        #endregion

        #region 出力

        /// <summary>
        /// Draws the sheets and layers of the current page, bottom to top, in print mode with the
        /// context the caller set up. With printableOnly only printable sheets and layers are
        /// drawn, otherwise the shown ones.
        /// </summary>
        internal static void Print(Graphics g, DrawContext d, PageManager pm, bool printableOnly)
        {
            foreach (var sheet in pm.Sheets)
            {
                foreach (var layer in pm.Layers)
                {
                    bool target = printableOnly ? (sheet.Printable && layer.Printable) : IsVisible(sheet, layer);
                    if (!target)
                    {
                        continue;
                    }
                    d.Layer = layer;
                    sheet.Print(g, d);
                }
            }
        }

        /// <summary>
        /// An image of the area rect (paper coordinates) of the current page at dpi, on the
        /// background colour; printable sheets and layers only.
        /// </summary>
        internal static Bitmap CreateBitmap(CadDocument doc, CadRect rect, int dpi, Color background, bool blackAndWhite, bool smoothing)
        {
            // 1 mm あたりのピクセル数
            double scale = dpi / 25.4;
            int width = Math.Max(1, (int)Math.Round(Math.Abs(rect.Width()) * scale));
            int height = Math.Max(1, (int)Math.Round(Math.Abs(rect.Height()) * scale));

            var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            bmp.SetResolution(dpi, dpi);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(background);
                g.SmoothingMode = smoothing ? SmoothingMode.AntiAlias : SmoothingMode.None;
                DrawArea(g, CreateOutputDC(doc, rect, scale, blackAndWhite), doc, rect, (float)scale);
            }
            return bmp;
        }

        /// <summary>
        /// A metafile of the area rect (paper coordinates) of the current page, in millimetres, on
        /// the background colour (nothing drawn for a transparent one); printable sheets and layers
        /// only. dpi sets how wide a hairline is.
        /// </summary>
        internal static Metafile CreateMetafile(CadDocument doc, CadRect rect, int dpi, Color background, bool blackAndWhite, EmfType emfType)
        {
            float width = (float)Math.Abs(rect.Width());
            float height = (float)Math.Abs(rect.Height());

            Metafile mf;
            using (var refBitmap = new Bitmap(1, 1))
            using (var refGraphics = Graphics.FromImage(refBitmap))
            {
                IntPtr hdc = refGraphics.GetHdc();
                try
                {
                    mf = new Metafile(hdc, new RectangleF(0, 0, width, height), MetafileFrameUnit.Millimeter, emfType);
                }
                finally
                {
                    refGraphics.ReleaseHdc(hdc);
                }
            }

            using (var g = Graphics.FromImage(mf))
            {
                g.PageUnit = GraphicsUnit.Millimeter;
                if (background.A != 0)
                {
                    using var brush = new SolidBrush(background);
                    g.FillRectangle(brush, 0, 0, width, height);
                }
                var d = CreateOutputDC(doc, rect, dpi / 25.4, blackAndWhite);
                DrawArea(g, d, doc, rect, 1.0f);
            }
            return mf;
        }

        private static DrawContext CreateOutputDC(CadDocument doc, CadRect rect, double pixelsPerMillimeter, bool blackAndWhite)
        {
            var d = DrawContext.CreateBitmapDC(rect);
            d.VariableManager = doc.VariableManager;
            d.DrawBlackAndWhite = blackAndWhite;
            d.IsEnablePrintString = true;
            d.TranslateScale = (float)pixelsPerMillimeter;
            return d;
        }

        /// <summary>
        /// Scales paper millimetres by scale and puts the top left corner of rect at the origin of
        /// g, then draws the page.
        /// </summary>
        private static void DrawArea(Graphics g, DrawContext d, CadDocument doc, CadRect rect, float scale)
        {
            var state = g.Save();
            g.ScaleTransform(scale, scale);
            var topLeft = DrawContext.PaperToCanvas(new CadPoint(Math.Min(rect.Left, rect.Right), Math.Max(rect.Top, rect.Bottom)));
            g.TranslateTransform(-topLeft.X, -topLeft.Y);
            Print(g, d, doc.PageManager, true);
            g.Restore(state);
        }

        #endregion
    }
}
