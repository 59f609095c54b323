/*
 * Renders a scaled-down view of the whole paper inside a WPF control, and lets the user drag on it
 * to scroll or zoom the main editor. Drawing happens off-screen in two GDI+ bitmaps. Slot 0 caches
 * the document image and is repainted only while the force-update flag is set. Slot 1 is rebuilt
 * on every render by copying slot 0 and adding a red overlay rectangle. OnRender then copies slot
 * 1 into a WriteableBitmap and draws it. The bitmaps exist only after OnRenderSizeChanged has run
 * with a DrawController as DataContext, and CalcOrigin must run first so that scale and origin
 * match the current size.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.UI.ShapeEditor;
using PreCad.Utility;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PreCad.UI.DocumentControl
{
    /// <summary>
    /// 図面プレビュー
    /// </summary>
    internal class DrawingPreviewControl : Control
    {
        static DrawingPreviewControl()
        {
            // Points the default style key at this type, so the control uses its own theme style
            // instead of the base Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawingPreviewControl), new FrameworkPropertyMetadata(typeof(DrawingPreviewControl)));
        }

        /// <summary>
        /// Minimum width and height; below 5 in either direction, nothing is rendered into the
        /// bitmaps and only the background is filled.
        /// </summary>
        public readonly int DisplaySizeMin = 5;

        /// <summary>
        /// Slot 0 holds the cached document drawing and slot 1 the composed frame with the overlay;
        /// both are disposed and recreated at the control's size on every usable resize.
        /// </summary>
        private readonly System.Drawing.Bitmap?[] mBitmapScreen = new System.Drawing.Bitmap[2];
        /// <summary>
        /// WPF target that receives slot 1's pixels on each render; it is created with slot 0's
        /// DPI.
        /// </summary>
        private WriteableBitmap? mMainScreen;

        private DrawingPreviewMode mPreviewMode = DrawingPreviewMode.Page;

        private readonly DrawContext mDrawContext = DrawContext.CreateDrawDC();
        /// <summary>
        /// Starts true so that the first DrawToBitmap paints the document into slot 0.
        /// </summary>
        private bool mForceUpdate = true;

        /// <summary>
        /// Pixels per paper unit, computed by CalcOrigin.
        /// </summary>
        private float mScale = 1.0f;
        /// <summary>
        /// Margin factor: the paper is fitted to 1/1.25 = 80% of whichever client dimension limits
        /// it.
        /// </summary>
        private readonly double mViewScale = 1.25;

        private System.Drawing.Point mDragAnchor;   // ドラッグ開始点
        private System.Drawing.Point mDraggingPoint;    // ドラッグ中の点
        private bool mDragging = false;             // ドラッグ中

        /// <summary>
        /// Casts DataContext directly, so a DataContext of another non-null type throws here
        /// instead of giving null.
        /// </summary>
        private PreCad.ViewModel.DrawController? DrawController { get => (PreCad.ViewModel.DrawController?)(this.DataContext); }

        /// <summary>
        /// Client center in paper units (center pixel divided by mScale); the transforms use it so
        /// that paper (0,0) sits at the control's center.
        /// </summary>
        private PointF mOrigin;

        public DrawingPreviewControl()
        {
        }

        public System.Drawing.Rectangle ClientRectangle => new(0, 0, (int)this.ActualWidth, (int)this.ActualHeight);

        /// <summary>
        /// The setter ORs, so assigning false never cancels a pending repaint; only DrawToBitmap
        /// clears the flag, after slot 0 has been repainted.
        /// </summary>
        public bool FullScreenUpdate { get => mForceUpdate; set => mForceUpdate |= value; }

        private bool IsDisplayable
        {
            get
            {
                return this.ActualWidth >= DisplaySizeMin && this.ActualHeight >= DisplaySizeMin;
            }
        }

        public DrawingPreviewMode PreviewMode
        {
            get => mPreviewMode;
            set
            {
                if (mPreviewMode == value)
                {
                    return;
                }
                // A new mode needs a fresh document image, so slot 0 is marked for repaint before
                // the render request.
                mPreviewMode = value;
                FullScreenUpdate = true;
                InvalidateVisual();
            }
        }

        public void InitView()
        {
            // Recomputes scale and origin from the current size and paper size, which also flags
            // slot 0 for repaint.
            CalcOrigin();
        }


        public void UpdateDrawing()
        {
            // Passes the current scale, and the visible area in paper coordinates, into the shared
            // draw context before painting, so the context matches the transform this control
            // applies.
            mDrawContext.TranslateScale = mScale;
            mDrawContext.ClientRect = ScreenToPaper(ClientRectangle);
            DrawToBitmap();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            DebugLog.Log(this, $"OnRenderSizeChanged : {ActualWidth}, {ActualHeight}");
            // A control with zero size has no usable bitmap size, so nothing is recreated.
            if (ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }

            if (DrawController != null && IsDisplayable)
            {
                // Old bitmaps are disposed because GDI+ bitmaps hold unmanaged memory. Both slots
                // must share the client size, because DrawToBitmap copies slot 0 onto slot 1 at
                // (0,0).
                for (int i = 0; i < mBitmapScreen.Length; i++)
                {
                    mBitmapScreen[i]?.Dispose();
                    mBitmapScreen[i] = null;
                    mBitmapScreen[i] = new System.Drawing.Bitmap((int)ActualWidth, (int)ActualHeight);
                }
                mMainScreen = new WriteableBitmap((int)ActualWidth, (int)ActualHeight, mBitmapScreen[0]!.HorizontalResolution, mBitmapScreen[0]!.VerticalResolution, PixelFormats.Pbgra32, null);
                // A new size means a new scale; CalcOrigin also forces slot 0 to repaint.
                CalcOrigin();
            }
        }

        // マウス押下
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Capturing the mouse keeps move and release events coming even if the pointer leaves
            // the control during the drag.
            CaptureMouse();
            // Anchor and current point start equal, so a click without movement gives a zero-size
            // rectangle.
            mDragAnchor = e.GetPosition(this).ToDrawingPoint();
            mDraggingPoint = e.GetPosition(this).ToDrawingPoint();
            mDragging = true;
            InvalidateVisual();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (mDragging)
            {
                mDraggingPoint = e.GetPosition(this).ToDrawingPoint();
                InvalidateVisual();
            }
        }

        // マウス押上
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
            if (mDragging)
            {
                mDragging = false;
                mDraggingPoint = e.GetPosition(this).ToDrawingPoint();
                var dragRect = new CadRect(ScreenToPaper(mDragAnchor), ScreenToPaper(mDraggingPoint));
                // A drag under 4 pixels in either direction counts as a click and scrolls the
                // editor to the rectangle's center. Example: anchor (10,10) and release (12,60)
                // give dx 2, so the editor scrolls; a release at (40,60) gives 30 by 50 and zooms
                // to that paper rectangle.
                if (Math.Abs(mDraggingPoint.X - mDragAnchor.X) < 4 || Math.Abs(mDraggingPoint.Y - mDragAnchor.Y) < 4)
                {
                    DrawController.UIManager.ScrollTo(dragRect.Center());
                }
                else
                {
                    DrawController.UIManager.Zoom(dragRect);
                }
                InvalidateVisual();
            }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (DrawController == null)
            {
                return;
            }
            // UpdateDrawing runs on every render, so slot 1 and its overlay are rebuilt each time;
            // slot 0 is repainted only when the force flag is set.
            if (IsDisplayable)
            {
                UpdateDrawing();
            }
            Rect rect = new(0, 0, this.ActualWidth, this.ActualHeight);
            // The background is filled first, so a control too small to display still shows the
            // background color.
            SolidColorBrush brush = new(mDrawContext.BackgroundColor.ToWpfColor());
            drawingContext.DrawRectangle(brush, null, rect);
            // 描画
            if (IsDisplayable)
            {
                var b = mBitmapScreen[1];
                if (b != null && mMainScreen != null)
                {
                    // WPF cannot draw a System.Drawing bitmap directly, so the GDI+ frame is
                    // copied into the WriteableBitmap on each render.
                    BitmapUtility.CopyBitmapToWritableBitmap(mMainScreen, b);
                    drawingContext?.DrawImage(mMainScreen, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
                }
            }
        }

        private void DrawToBitmap()
        {
            // With no current sheet or layer nothing is drawn, and the force flag stays set for a
            // later call.
            if (DrawController.DocumentViewModel.CurrentSheet == null || DrawController.DocumentViewModel.CurrentLayer == null)
            {
                return;
            }

            mDrawContext.BackgroundColor = ColorHelper.GetBackgroundColor();

            // BitmapDataを使わないやり方
            // 図面を描く
            var b1 = this.mBitmapScreen[0];
            if (b1 == null)
            {
                return;
            }
            var b2 = this.mBitmapScreen[1];
            if (b2 == null)
            {
                return;
            }
            if (mForceUpdate)
            {
                DebugLog.Log(this, "ForceUpdate");
                using var dg = Graphics.FromImage(b1);
                OnDrawDrawing(dg);
                // Later renders reuse slot 0 until a resize, a mode change or FullScreenUpdate
                // sets the flag again; drag feedback therefore costs only a bitmap copy.
                mForceUpdate = false;
            }
            using var g = Graphics.FromImage(b2);
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            // SourceCopy replaces slot 1's pixels, alpha included, so nothing from the previous
            // overlay survives; SourceOver is restored so the overlay blends over the copied
            // image.
            g.CompositingMode = CompositingMode.SourceCopy;
            g.DrawImage(b1, 0, 0);
            g.CompositingMode = CompositingMode.SourceOver;
            OnDrawOverlayScreen(g);
        }

        private void OnDrawOverlayScreen(Graphics g)
        {
            // Draws a red rectangle: the rubber-band box while dragging, and otherwise the area
            // the editor view currently shows.
            GraphicsState s = g.Save();
            g.SmoothingMode = SmoothingMode.None;

            Translate(g);
            // ドラッグ表示
            if (mDragging)
            {
                // The drag corners are converted to paper units and then back through
                // PaperToCanvas, so the box is drawn under the same transform as the document.
                var p0 = ScreenToPaper(mDragAnchor);
                var p1 = ScreenToPaper(mDraggingPoint);
                var rect = DrawContext.PaperToCanvas(new CadRect(p0, p1));
                g.DrawRectangle(Pens.Red, rect.X, rect.Y, rect.Width, rect.Height);
            }
            else
            {
                var worldRect = DrawController.UIManager.GetEditorViewClientRect();
                var rect = DrawContext.PaperToCanvas(worldRect);
                g.DrawRectangle(Pens.Red, rect.X, rect.Y, rect.Width, rect.Height);
            }
            g.Restore(s);
        }

        private void OnDrawDrawing(Graphics g)
        {
            GraphicsState s = g.Save();
            g.SmoothingMode = PreCadConst.DefaultSmoothingMode;

            Translate(g);

            // Dark gray fills everything outside the paper rectangle.
            g.Clear(System.Drawing.Color.DarkGray);

            var sampleSizePaperSize = DrawController.DocumentViewModel.PaperSize.GetSize();
            int w = (int)sampleSizePaperSize.Width;
            int h = (int)sampleSizePaperSize.Height;
            using SolidBrush br = new(mDrawContext.PaperColor.ToFormsColor());
            // Paper (0,0) sits at the control's center (see Translate), so the paper is filled
            // centered on it; for example, 400 by 200 paper is filled from (-200,-100).
            g.FillRectangle(br, -w / 2, -h / 2, w, h);

            SheetVisibility sheetVisibility = (SheetVisibility)PreCad.Properties.Settings.Default.SheetVisibility;
            LayerVisibility layerVisibility = (LayerVisibility)PreCad.Properties.Settings.Default.LayerVisibility;
            // The PreviewDrawingON setting overrides the preview mode and always draws the full
            // document.
            if (PreCad.Properties.Settings.Default.PreviewDrawingON)
            {
                // 新しい描画
                OnDrawDrawing(g, mDrawContext, sheetVisibility, layerVisibility);
            }
            else
            {
                switch (PreviewMode)
                {
                    case DrawingPreviewMode.Layer:
                        OnDrawLayer(g, mDrawContext, sheetVisibility, layerVisibility);
                        break;
                    case DrawingPreviewMode.Sheet:
                        OnDrawSheet(g, mDrawContext, sheetVisibility, layerVisibility);
                        break;
                    case DrawingPreviewMode.Page:
                        OnDrawDrawing(g, mDrawContext, sheetVisibility, layerVisibility);
                        break;
                }
            }
            g.Restore(s);
        }

        /// <summary>
        /// フルカラーモードで図面全体を描画する
        /// </summary>
        private void OnDrawDrawing(System.Drawing.Graphics g, DrawContext d, PreCad.UI.ShapeEditor.SheetVisibility sv, PreCad.UI.ShapeEditor.LayerVisibility lv)
        {
            // Sheets are walked bottom to top, and within a drawn sheet its visible layers bottom
            // to top. The current sheet, or every sheet when sheets are Visible, draws with the
            // current layer forced Visible and the other layers using lv. Under Gray, non-current
            // sheets draw every visible layer in gray; any other setting skips them.
            var dvm = DrawController.DocumentViewModel;
            var _ = g.Save();
            dvm.EnumSheet(EnumSheetOrder.BottomToTop, (sheet, isCurrent) =>
            {
                if (sv == SheetVisibility.Visible || isCurrent)
                {
                    dvm.EnumLayer(EnumLayerOrder.BottomToTop, (layer, isCurrentLayer) =>
                    {
                        if (!DocumentHelper.IsVisible(sheet, layer))
                        {
                            return true;
                        }

                        // A single DrawContext is reused for every sheet and layer pair, so its
                        // Layer and Sheet are set before each Draw call.
                        d.Layer = layer;
                        d.Sheet = sheet;
                        if (isCurrentLayer)
                        { // CurrentLayer
                            sheet.Draw(g, d, LayerVisibility.Visible);
                        }
                        else
                        {
                            sheet.Draw(g, d, lv);
                        }
                        return true;
                    });
                }
                else if (sv == SheetVisibility.Gray)
                {
                    dvm.EnumLayer(EnumLayerOrder.BottomToTop, (layer, isCurrentLayer) =>
                    {
                        if (!DocumentHelper.IsVisible(sheet, layer))
                        {
                            return true;
                        }

                        d.Layer = layer;
                        d.Sheet = sheet;
                        sheet.Draw(g, d, LayerVisibility.Gray);
                        return true;
                    });
                }
                return true;
            });

            g.Restore(_);
        }

        /// <summary>
        /// フルカラーモードでレイヤーを描画する
        /// </summary>
        private void OnDrawLayer(System.Drawing.Graphics g, DrawContext d, PreCad.UI.ShapeEditor.SheetVisibility sv, PreCad.UI.ShapeEditor.LayerVisibility lv)
        {
            var dvm = DrawController.DocumentViewModel;
            var gs = g.Save();

            // Only the current layer is drawn, once for each visible sheet. The current sheet, or
            // every sheet when sheets are Visible, draws in full color; other sheets draw in gray
            // under Gray and are skipped otherwise.
            var layer = dvm.CurrentLayer;
            dvm.EnumSheet(EnumSheetOrder.BottomToTop, (sheet, isCurrent) =>
            {
                if (!sheet.Visible)
                {
                    return true;
                }

                d.Layer = layer;
                d.Sheet = sheet;
                if (isCurrent || sv == SheetVisibility.Visible)
                {
                    sheet.Draw(g, d, LayerVisibility.Visible);
                }
                else
                {
                    if (sv == SheetVisibility.Gray)
                    {
                        sheet.Draw(g, d, LayerVisibility.Gray);
                    }
                }
                return true;
            });

            g.Restore(gs);
        }

        /// <summary>
        /// フルカラーモードで現在図面を描画する
        /// </summary>
        private void OnDrawSheet(System.Drawing.Graphics g, DrawContext d, PreCad.UI.ShapeEditor.SheetVisibility sv, PreCad.UI.ShapeEditor.LayerVisibility lv)
        {
            var dvm = DrawController.DocumentViewModel;
            var gs = g.Save();
            // Only the current sheet is drawn. Its visible layers go bottom to top, with the
            // current layer forced Visible and the other layers using lv.
            var sheet = dvm.CurrentSheet;
            if (sheet == null)
            {
                return;
            }
            dvm.EnumLayer(EnumLayerOrder.BottomToTop, (layer, isCurrent) =>
            {
                if (!layer.Visible)
                {
                    return true;
                }

                d.Layer = layer;
                d.Sheet = sheet;
                if (isCurrent)
                {
                    sheet.Draw(g, d, LayerVisibility.Visible);
                    return true;
                }

                sheet.Draw(g, d, lv);
                return true;
            });

            g.Restore(gs);
        }

        // 座標系 用紙を中心とする Y は上向き
        //  DrawContext を使う方法
        private void CalcOrigin()
        {
            // Example: a 500x400 client and 400x200 paper give 500/(400*1.25)=1.0 and
            // 400/(200*1.25)=1.6, so mScale is 1.0 (width limits) and mOrigin is (250,200).
            CadSize paperSize = DrawController.DocumentViewModel.PaperSize.GetSize();

            float cx = (ClientRectangle.Left + ClientRectangle.Right) / 2f;
            float cy = (ClientRectangle.Top + ClientRectangle.Bottom) / 2f;
            // スケール
            this.mScale = (float)Math.Min(ClientRectangle.Width / (paperSize.Width * mViewScale), ClientRectangle.Height / (paperSize.Height * mViewScale));
            //原点
            mOrigin.X = (float)(cx / mScale);
            mOrigin.Y = (float)(cy / mScale);

            mForceUpdate = true;
        }

        private void Translate(Graphics g)
        {
            // The transforms are prepended, so a paper point p maps to ((p + mOrigin) -
            // center/mScale)*mScale + center, which is (p + mOrigin)*mScale; since mOrigin =
            // center/mScale, paper (0,0) lands on the control's center.
            g.TranslateTransform((ClientRectangle.Left + ClientRectangle.Right) / 2, (ClientRectangle.Top + ClientRectangle.Bottom) / 2);
            g.ScaleTransform(mScale, mScale);
            g.TranslateTransform(-((float)(ClientRectangle.Left + ClientRectangle.Right) / mScale) / 2f, -((float)(ClientRectangle.Top + ClientRectangle.Bottom) / mScale) / 2f);
            g.TranslateTransform(mOrigin.X, mOrigin.Y);
        }

        private CadPoint ScreenToPaper(PointF p)
        {
            // Inverse of Translate for a pixel, with Y negated so that paper Y grows upward.
            // Example with scale 1 and origin (250,200): pixel (250,200) gives (0,0), and pixel
            // (300,100) gives (50,100).
            return new CadPoint(p.X / mScale - mOrigin.X, -(p.Y / mScale - mOrigin.Y));
        }

        private CadRect ScreenToPaper(System.Drawing.Rectangle r)
        {
            // Because Y is flipped, the rectangle's bottom edge gives the smaller paper Y and its
            // top edge the larger.
            return new CadRect(r.Left / mScale - mOrigin.X, -(r.Bottom / mScale - mOrigin.Y), r.Right / mScale - mOrigin.X, -(r.Top / mScale - mOrigin.Y));
        }
    }
}
