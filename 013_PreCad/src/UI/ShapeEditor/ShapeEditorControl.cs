/*
 * Shows a CAD document as a scrollable, zoomable WPF element. The drawing is painted with
 * System.Drawing into off-screen bitmaps, which OnRender turns into image sources and draws over a
 * gray or picture background. Paper and screen are linked by a scale and an origin: IScrollInfo
 * offsets feed CalcOrigin, which recomputes the origin and flags a repaint, while Zoom changes the
 * scale and then scrolls so a chosen paper point stays under the cursor or moves to the centre.
 * One bitmap caches sheets, layers and grid, and the other adds cursor, tool and snap overlays on
 * each normal render; with the placeholder setting, zooming and panning instead stretch the cache
 * until a debounce timer expires. Mouse input goes to the DataContext's DrawController, except
 * middle-button panning, Shift+middle rectangle zoom, wheel zoom and timed scrolling while a
 * captured drag is outside the control.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PreCad.Document;
using PreCad.Properties;
using PreCad.Snap;
using PreCad.Tool;
using PreCad.Utility;
using DrawingContext = System.Windows.Media.DrawingContext;
using Pen = System.Drawing.Pen;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;
using Size = System.Windows.Size;
using SolidBrush = System.Drawing.SolidBrush;
using Color = System.Drawing.Color;
using Brushes = System.Windows.Media.Brushes;
using CadMath2D;
using PreCad.ViewModel;

namespace PreCad.UI.ShapeEditor
{
    /// <summary>
    /// Keeps all view state itself (scale, origin, scroll offsets, bitmaps) and reads document,
    /// snap and tool state through DrawController, so many methods need DataContext to be a
    /// DrawController before they run.
    /// </summary>
    internal class ShapeEditorControl : FrameworkElement, IScrollInfo
    {
        // Dependency Definition
        static ShapeEditorControl()
        {
            // Makes styles keyed by this type apply to it instead of to FrameworkElement's default
            // key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShapeEditorControl), new FrameworkPropertyMetadata(typeof(ShapeEditorControl)));
        }

        /// <summary>
        /// Only hooks the two timers; neither runs until a drag leaves the control or placeholder
        /// rendering begins.
        /// </summary>
        public ShapeEditorControl()
        {
            mOutScrollTimer.Tick += ScrollTimer_Tick;
            mRedrawTimer.Tick += RedrawTimer_Tick;
        }

        // Consts
        private readonly float ScaleMax = 2048.0f;
        /// <summary>
        /// Zoom clamps mScale (screen pixels per paper unit) to the range ScaleMin to ScaleMax
        /// after every change, relative or absolute.
        /// </summary>
        private readonly float ScaleMin = 0.01f;

        /// <summary>
        /// Size of the ortho and tangent snap marks in screen pixels; it is divided by mScale
        /// before use so the marks keep their on-screen size at any zoom.
        /// </summary>
        private readonly int OrthoTangentMarkerSize = 15;

        /// <summary>
        /// Scroll-offset steps in screen pixels, used by the scroll bar buttons, Scroll and the
        /// drag-outside timer.
        /// </summary>
        private const int LineDelta = 20;
        private const int PageDelta = 80;

        // Members
        private readonly Bitmap[] mBitmapScreen = new Bitmap[2];
        /// <summary>
        /// mBitmapScreen[0] caches the drawing and is repainted only while this flag is set;
        /// mBitmapScreen[1] is that cache plus overlays, rebuilt on every full render. Both are
        /// created by OnRenderSizeChanged at the control's size.
        /// </summary>
        private bool mForceUpdate = true;

        private float mScale = 1.0f;

        /// <summary>
        /// Set by an accepted left press and cleared on release or double-click, so a press that
        /// arrives twice is passed on once and only a press seen here is followed by OnLButtonUp.
        /// </summary>
        private bool isLbuttonDown = false;

        private const int mGetPixelBitmapSize = 3;
        /// <summary>
        /// Three-by-three target for GetPixel; the probed point is drawn into the centre pixel,
        /// leaving one pixel on each side.
        /// </summary>
        private Bitmap mGetPixelBitmap = new Bitmap(mGetPixelBitmapSize, mGetPixelBitmapSize);

        // IScrollInfo Impl.

        public bool CanVerticallyScroll { get; set; } = true;

        public bool CanHorizontallyScroll { get; set; } = true;

        /// <summary>
        /// The extent is the whole scrollable area in screen pixels (twice the paper size at the
        /// current scale, set by SetScrollSizes); the viewport is the last size offered to
        /// MeasureOverride.
        /// </summary>
        private readonly CadSize mExtent = new CadSize();
        private readonly CadSize mViewPort = new CadSize();

        // Local Derived Properties
        private DrawController DrawController => (DrawController)DataContext;

        /// <summary>
        /// Last mouse position in control pixels during a middle-button drag: the reference for the
        /// next pan delta, or the moving corner of the zoom rectangle.
        /// </summary>
        private System.Drawing.Point mLastScrollPoint { get; set; }

        // Impl.

        // Computation

        #region BitmapRendering
        private PointF mStartScrollPosition;

        /// <summary>
        /// Drives scrolling while a drag is outside the control; DragOutWindowScroll stops it on
        /// each tick and starts it again only while the drag stays captured outside.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mOutScrollTimer = new DispatcherTimer()
        { Interval = new TimeSpan(0, 0, 0, 0, 250) };

        /// <summary>
        /// Debounce timer for placeholder rendering: every BeginBitmapRender restarts the 500 ms
        /// count, so the full redraw comes half a second after the last zoom or pan step.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mRedrawTimer = new DispatcherTimer()
        { Interval = new TimeSpan(0, 0, 0, 0, 500), IsEnabled = false };

        /// <summary>
        /// True while OnRender shows the stretched cached bitmap in place of a full redraw.
        /// </summary>
        private bool IsBitmapRendering = false;


        /// <summary>
        /// Loaded on first use from the BackgroundImage setting by OnDrawBackgroundImage, and
        /// dropped again when UseBackgroundImage is false.
        /// </summary>
        public ImageSource BackgroundImage = null;

        /// <summary>
        /// Starts or extends a placeholder period. Scale and origin are captured only on the first
        /// call, so OnRender can map the cache from that starting view to the current one however
        /// many zoom or pan steps follow.
        /// </summary>
        private void BeginBitmapRender()
        {
            if (!IsBitmapRendering)
            {
                mStartZoomingScale = mScale;
                mStartScrollPosition = mOrigin;
            }

            IsBitmapRendering = true;

            // Setting IsEnabled starts the timer; the Stop and Start that follow reset its
            // interval, so a call made while it already runs pushes the redraw back a full 500 ms.
            mRedrawTimer.IsEnabled = true;
            mRedrawTimer.Stop();
            mRedrawTimer.Start();
        }

        /// <summary>
        /// Leaves placeholder mode and requests a render, which then goes through DrawToBitmap; any
        /// zoom or pan step that moved the view has already set mForceUpdate through CalcOrigin, so
        /// the cache is repainted.
        /// </summary>
        private void EndBitmapRender()
        {
            mRedrawTimer.Stop();
            mRedrawTimer.IsEnabled = false;
            IsBitmapRendering = false;
            InvalidateVisual();
        }

        /// <summary>
        /// Scale at the start of the current placeholder period; OnRender divides the current scale
        /// by it to stretch the cached bitmap.
        /// </summary>
        private float mStartZoomingScale = 1;
        #endregion

        /// <summary>
        /// Raised by CalcOrigin each time the origin is recomputed, after a scroll, zoom or resize.
        /// </summary>
        public event EventHandler? OnViewCalculated = null;

        /// <summary>
        /// Visible area in whole pixels with its corner at (0, 0); the sizes are truncated from
        /// ActualWidth and ActualHeight.
        /// </summary>
        public Rectangle ClientRectangle
        {
            get
            {
                return new Rectangle(0, 0, (int)ActualWidth, (int)ActualHeight);
            }
        }

        /// <summary>
        /// Requests a repaint of the cached drawing. The setter ORs the value in, so setting false
        /// never cancels a pending request; only DrawToBitmap clears the flag after repainting.
        /// </summary>
        public bool FullScreenUpdate
        {
            get
            {
                return mForceUpdate;
            }
            set
            {
                mForceUpdate |= value;
            }
        }

        public float TranslateScale
        {
            get
            {
                return mScale;
            }
        }

        /// <summary>
        /// True only when the setting is on and an image has actually loaded; OnDrawPaper then
        /// makes the paper partly transparent.
        /// </summary>
        public bool IsEnableBackgroundImage
        {
            get
            {
                return UseBackgroundImage && BackgroundImage != null;
            }
        }

        /// <summary>
        /// Read once from settings when the control is built; OnDrawBackgroundImage sets it false
        /// when the image cannot be loaded.
        /// </summary>
        public bool UseBackgroundImage = Settings.Default.UseBackgroundImage;

        /// <summary>
        /// Current scroll offsets in screen pixels, X horizontal and Y vertical. They are not
        /// clamped to the extent; CalcOrigin uses them only on an axis where the extent exceeds the
        /// control.
        /// </summary>
        private readonly CadMath2D.CadPoint _Offset = new CadMath2D.CadPoint(0, 0);

        /// <summary>
        /// Paper Y grows upward and screen Y downward, hence the sign flip. With mScale 2 and
        /// mOrigin (100, 50), paper (10, 20) maps to ((10 + 100) * 2, -(20 - 50) * 2) = (220, 60);
        /// the ScreenToPaper overloads invert this and give (10, 20) back.
        /// </summary>
        public PointF PaperToScreen(CadPoint p)
        {
            return new PointF((float)((p.X + mOrigin.X) * mScale), -(float)((p.Y - mOrigin.Y) * mScale));
        }

        /// <summary>
        /// Converts a screen length to paper units without the origin, so it suits distances such
        /// as spacings and sizes, not positions.
        /// </summary>
        public double ScreenToPaper(double a)
        {
            return a / mScale;
        }

        public CadPoint ScreenToPaper(Point p)
        {
            return new CadPoint(p.X / mScale - mOrigin.X, -(p.Y / mScale - mOrigin.Y));
        }

        public CadPoint ScreenToPaper(PointF p)
        {
            return new CadPoint(p.X / mScale - mOrigin.X, -(p.Y / mScale - mOrigin.Y));
        }

        /// <summary>
        /// Because of the Y flip, the screen Bottom gives the smaller paper Y and the screen Top
        /// the larger, so the values are passed as left, bottom, right, top in paper terms.
        /// </summary>
        public CadRect ScreenToPaper(RectangleF r)
        {
            return new CadRect(r.Left / mScale - mOrigin.X, -(r.Bottom / mScale - mOrigin.Y), r.Right / mScale - mOrigin.X, -(r.Top / mScale - mOrigin.Y));
        }

        /// <summary>
        /// Same mapping for integer rectangles; used to give DrawContext the visible paper area.
        /// </summary>
        public CadRect ScreenToPaper(Rectangle r)
        {
            return new CadRect(r.Left / mScale - mOrigin.X, -(r.Bottom / mScale - mOrigin.Y), r.Right / mScale - mOrigin.X, -(r.Top / mScale - mOrigin.Y));
        }

        /// <summary>
        /// Zooms about the centre of the control.
        /// </summary>
        public void Zoom(float a, bool bRelative)
        {
            PointF p = new PointF((float)(ActualWidth / 2.0), (float)(ActualHeight / 2.0));

            Zoom(a, p, bRelative);
        }

        /// <summary>
        /// Keeps one paper point fixed. p0 is the paper point under p before the scale changes;
        /// once the new extent and origin are computed it is mapped back to the screen and the view
        /// scrolls by the gap. A relative zoom returns p0 to p, an absolute one moves it to the
        /// control centre. immediately skips the placeholder.
        /// </summary>
        public void Zoom(float a, PointF p, bool bRelative, bool immediately = false)
        {
            // The placeholder begins before the scale changes, so its start scale is the pre-zoom
            // one.
            if (Settings.Default.UsePlaceholder && !immediately)
            {
                BeginBitmapRender();
            }

            CadPoint p0 = ScreenToPaper(p);
            if (bRelative)
            {
                mScale *= a;
            }
            else
            {
                mScale = a;
            }
            if (mScale > ScaleMax)
            {
                mScale = ScaleMax;
            }
            if (mScale < ScaleMin)
            {
                mScale = ScaleMin;
            }
            DebugLog.Log(this, $"Zoom scale:{mScale}");
            // Extent and origin must be updated before PaperToScreen runs, or p0 would be measured
            // with the old origin.
            SetScrollSizes();
            CalcOrigin();
            PointF originPos = PaperToScreen(p0);
            PointF center = bRelative ? p : new PointF(ClientRectangle.Width / 2, ClientRectangle.Height / 2);
            // ScrollOffset moves the view only on an axis where the extent is wider than the
            // control; on other axes CalcOrigin re-centres whatever the offset. Example: zooming
            // by 1.25 at (100, 80), if p0 now maps to (130, 90), the offsets grow by (30, 10) and
            // p0 returns under the cursor.
            ScrollOffset(originPos.X - center.X, originPos.Y - center.Y);
        }

        /// <summary>
        /// The 500 ms passed without another zoom or pan step, so the full redraw is requested.
        /// </summary>
        private void RedrawTimer_Tick(object sender, EventArgs e)
        {
            EndBitmapRender();
        }

        /// <summary>
        /// Shifts both offsets by a screen-pixel delta; each setter runs CalcOrigin, so the origin
        /// can be recomputed twice.
        /// </summary>
        public void ScrollOffset(double dx, double dy)
        {
            SetHorizontalOffset(HorizontalOffset + dx);
            SetVerticalOffset(VerticalOffset + dy);
        }

        /// <summary>
        /// Returns the colour at a paper point by redrawing the document into the tiny bitmap
        /// instead of reading the on-screen cache. The point's screen position is moved to (1.5,
        /// 1.5), the centre of pixel (1, 1). No grid, paper or smoothing is used and the background
        /// is white, so an empty spot reads as white.
        /// </summary>
        public Color GetPixel(CadPoint point)
        {
            var bmp = mGetPixelBitmap;
            var g = Graphics.FromImage(bmp);
            PointF pos = PaperToScreen(point);
            float offset = 1.5f;
            float scale = 1.0f;
            g.ScaleTransform(scale, scale);
            float dx = -pos.X + offset / scale;
            float dy = -pos.Y + offset / scale;
            g.TranslateTransform(dx, dy);
            g.Clear(Color.White);
            // OnDrawDrawing applies the view transform on top of the translation set here, so the
            // point lands on the pixel centre; it also rewrites ClientRect and TranslateScale on
            // the shared DrawContext.
            OnDrawDrawing(g, DrawController.DrawContext, false, System.Drawing.Drawing2D.SmoothingMode.None, false);
            return bmp.GetPixel(1, 1);
        }

        #region DrawingImpl

        /// <summary>
        /// Stores the offered size as the viewport reported to the ScrollViewer, then asks the
        /// owner to re-read the scroll values.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            DebugLog.Log(this, $"MeasureOverride : availableSize=({availableSize}) ({ActualWidth}, {ActualHeight})");
            mViewPort.Width = availableSize.Width;
            mViewPort.Height = availableSize.Height;
            ScrollOwner?.InvalidateScrollInfo();
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Recreates both drawing bitmaps at the new size, then recomputes extent and origin and
        /// flags a full repaint. Nothing happens until DataContext holds a DrawController, since
        /// the pixel format and paper size come from it.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            DebugLog.Log(this, $"OnRenderSizeChanged : {ActualWidth}, {ActualHeight}");
            if (DrawController != null)
            {
                // A zero-sized control keeps its old bitmaps, because a System.Drawing Bitmap
                // cannot have zero width or height.
                if (ActualWidth > 0 && ActualHeight > 0)
                {
                    for (int i = 0; i < mBitmapScreen.Length; ++i)
                    {
                        mBitmapScreen[i]?.Dispose();
                        mBitmapScreen[i] = null;
                        mBitmapScreen[i] = new Bitmap((int)ActualWidth, (int)ActualHeight, DrawController.DrawContext.PixelFormat);
                    }

                    // OnRender draws only when this and the bitmaps exist, so the drawing appears
                    // after the first non-empty resize with a DrawController present.
                    mMainScreen = new WriteableBitmap((int)ActualWidth, (int)ActualHeight, mBitmapScreen[0].HorizontalResolution,
                        mBitmapScreen[0].VerticalResolution, PixelFormats.Pbgra32, null);
                }

                SetScrollSizes();
                CalcOrigin();
                FullScreenUpdate = true;
            }
        }
        /// <summary>
        /// Paints in layers: gray or picture background, the drawing, then the WPF zoom rectangle.
        /// In placeholder mode the cached bitmap [0] is stretched to approximate the new view and
        /// no overlays appear; otherwise DrawToBitmap refreshes bitmap [1], which is drawn at full
        /// size.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (DrawController == null)
            {
                return;
            }
            // The background is painted on every render, before either bitmap path, so transparent
            // parts of the drawing show it.
            OnDrawBackgroundImage(drawingContext);

            if (Settings.Default.UsePlaceholder && IsBitmapRendering)
            {
                var bmp = mBitmapScreen[0];
                if (bmp != null && mMainScreen != null)
                {
                    // A cache pixel at old screen x = (x + X0) * s0 must land at (x + X1) * s1.
                    // Scaling by ratio = s1 / s0 gives (x + X0) * s1, so the image is shifted by
                    // (X1 - X0) * s1; Y works the same way, measured from the start origin kept by
                    // BeginBitmapRender.
                    float ratio = mScale / mStartZoomingScale;

                    PointF pos = new PointF((mOrigin.X - mStartScrollPosition.X), (mOrigin.Y - mStartScrollPosition.Y));
                    var b = BitmapUtility.CreateBitmapSource(bmp);
                    drawingContext.DrawImage(b, new Rect(pos.X * mScale, pos.Y * mScale, bmp.Width * ratio, bmp.Height * ratio));
                }
            }
            else
            {
                DrawToBitmap();
                var bmp = mBitmapScreen[1];
                if (bmp != null && mMainScreen != null)
                {
                    var b = BitmapUtility.CreateBitmapSource(bmp);
                    // Bitmap [1] has the control's size, so it is drawn one to one.
                    drawingContext.DrawImage(b, new Rect(0, 0, ActualWidth, ActualHeight));
                }
            }

            OnDrawZoomRect(drawingContext);
        }

        /// <summary>
        /// Half-transparent magenta (alpha 128) for the print area frame and its label brush.
        /// </summary>
        private Color PrintAreaColor = Color.FromArgb(128, 255, 0, 255);

        /// <summary>
        /// Refreshes the two bitmaps: the cached drawing is repainted only when mForceUpdate is
        /// set, then copied into the second bitmap, where the cursor, tool and snap overlays are
        /// drawn. A render caused only by overlay changes therefore skips redrawing the document.
        /// </summary>
        private void DrawToBitmap()
        {
            if (DrawController == null)
            {
                return;
            }
            // Set on every call, before the early returns, so DrawContext follows ColorHelper's
            // current background colour.
            DrawController.DrawContext.BackgroundColor = ColorHelper.GetBackgroundColor();
            var bitmapScreen = mBitmapScreen[0];
            if (bitmapScreen == null)
            {
                return;
            }
            var bitmapScreen2 = mBitmapScreen[1];
            if (bitmapScreen2 == null)
            {
                return;
            }
            // The grid goes into the cache only when the grid snap flag is on; the paper is drawn
            // too, so the cache is transparent only outside the paper.
            if (mForceUpdate)
            {
                using (var gBitmap = Graphics.FromImage(bitmapScreen))
                {
                    OnDrawDrawing(gBitmap, DrawController.DrawContext, DrawController.SnapViewModel.SnapFlag.HasFlag(SnapFlag.Grid), PreCadConst.DefaultSmoothingMode, true);
                    mForceUpdate = false;
                }
            }

            using (var g = Graphics.FromImage(bitmapScreen2))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
#pragma warning disable CA1416 // プラットフォームの互換性を検証
                // SourceCopy replaces every pixel of the second bitmap, alpha included; with
                // blending, overlays from the previous frame would stay visible through
                // transparent parts of the cache.
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.DrawImage(bitmapScreen, 0, 0);
                // Overlays must blend over the copied drawing, hence SourceOver again.
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

                OnDrawOverlayScreen(g);
#pragma warning restore CA1416 // プラットフォームの互換性を検証
            }
        }

        /// <summary>
        /// Fills the control dark gray and, when enabled, draws the picture centred on top. The
        /// picture is loaded on first use from the path in settings; any load error turns the
        /// feature off for this control.
        /// </summary>
        private void OnDrawBackgroundImage(DrawingContext drawingContext)
        {
            Rect rect = new Rect(0, 0, ActualWidth, ActualHeight);
            drawingContext.DrawRectangle(Brushes.DarkGray, null, rect);
            if (UseBackgroundImage)
            {
                if (BackgroundImage == null)
                {
                    try
                    {
                        BackgroundImage = new BitmapImage(new Uri(Settings.Default.BackgroundImage));
                        if (BackgroundImage == null)
                        {
                            UseBackgroundImage = false;
                        }
                    }
                    catch (Exception)
                    {
                        UseBackgroundImage = false;
                        BackgroundImage = null;
                    }
                }
                if (BackgroundImage != null)
                {
                    double mx = ClientRectangle.Width / BackgroundImage.Width;
                    double my = ClientRectangle.Height / BackgroundImage.Height;
                    // Setting 0 uses the larger ratio, so the picture covers the whole control and
                    // is cropped; 1 uses the smaller, so it fits inside with margins; any other
                    // value keeps both ratios and stretches it to the control. Example: control
                    // 800 x 600 and picture 400 x 400 give ratios 2 and 1.5; 0 draws 800 x 800 at
                    // (0, -100), 1 draws 600 x 600 at (100, 0).
                    switch (Settings.Default.BackgroundArrangement)
                    {
                        case 0: // Fill with Margine
                            {
                                if (mx > my)
                                {
                                    my = mx;
                                }
                                else
                                {
                                    mx = my;
                                }
                                break;
                            }
                        case 1: // Expand
                            {
                                if (mx < my)
                                {
                                    my = mx;
                                }
                                else
                                {
                                    mx = my;
                                }
                                break;
                            }

                    }
                    // Sizes are rounded to whole pixels, and integer division keeps the centring
                    // offsets whole too.
                    var w = (int)(BackgroundImage.Width * mx + 0.5);
                    var h = (int)(BackgroundImage.Height * my + 0.5);
                    drawingContext.DrawImage(BackgroundImage, new Rect((ClientRectangle.Width - w) / 2, (ClientRectangle.Height - h) / 2, w, h));
                }
            }
            else
            {
                // Dropping the image means turning the setting back on reloads it from the current
                // path.
                BackgroundImage = null;
            }
        }

        /// <summary>
        /// Paints the document into g in canvas coordinates. It first stores the visible paper
        /// rectangle and the scale on the DrawContext, applies the view transform, and clears to
        /// transparent with the paper on top or to plain white. It then draws the grid and every
        /// visible sheet and layer; with no current sheet or layer, only the background is painted.
        /// </summary>
        private void OnDrawDrawing(Graphics g, DrawContext d, bool showGrid, System.Drawing.Drawing2D.SmoothingMode smoothingMode, bool drawPaper)
        {
            var scopeState = g.Save();

            g.SmoothingMode = smoothingMode;
            g.InterpolationMode = PreCadConst.DefaultInterpolationMode;
            d.ClientRect = ScreenToPaper(ClientRectangle);
            d.TranslateScale = mScale;

            Translate(g);
            if (drawPaper)
            {
                g.Clear(System.Drawing.Color.Transparent);
                OnDrawPaper(g, d);
            }
            else
            {
                g.Clear(System.Drawing.Color.White);
            }
            if (DrawController.DocumentViewModel.CurrentSheet == null ||
                DrawController.DocumentViewModel.CurrentLayer == null)
            {
                return;
            }

            // draw grid
            if (showGrid)
            {
                // The minimum on-screen grid spacing is converted to paper units for the grid
                // drawer.
                d.MinGridSpacing = ScreenToPaper(SnapFlagManager.MinVisibleGridSpaceOnScreen);

                var r = d.ClientRect;
                var snap = DrawController.SnapViewModel;

                double spacing = snap.GridSizeOnPaper;
                GridDrawer grid = new GridDrawer(snap.GridOrigin, spacing, snap.GridDiv);
                // The grid is drawn rotated by GridAngle about GridOrigin; ir is the visible
                // rectangle passed through SpreadRectByRotate with the opposite angle, giving the
                // area in the grid's unrotated frame that GridDrawer draws.
                var ir = r.SpreadRectByRotate(snap.GridOrigin, -CadMath.DegToRad(snap.GridAngle));
                var gs = g.Save();
                // Rotating about GridOrigin needs the move there and back around RotateTransform;
                // Save and Restore keep the rotation away from the shapes.
                var originPos = DrawContext.PaperToCanvas(snap.GridOrigin);
                g.TranslateTransform(originPos.X, originPos.Y);
                g.RotateTransform((float)(-snap.GridAngle));
                g.TranslateTransform(-originPos.X, -originPos.Y);

                grid.Draw(g, DrawController, ir);

                g.Restore(gs);
            }

            // How other sheets and layers are shown comes from settings, stored as integers and
            // cast to the enums.
            SheetVisibility sv = (SheetVisibility)Settings.Default.SheetVisibility;
            LayerVisibility lv = (LayerVisibility)Settings.Default.LayerVisibility;
            OnDrawDrawing(g, d, sv, lv);

            g.Restore(scopeState);
        }

        /// <summary>
        /// Fills the paper rectangle centred on canvas (0, 0). With a background picture, the alpha
        /// is BackgroundOpacity percent of 255: 50 gives 50 * 255 / 100 = 127 in integer
        /// arithmetic.
        /// </summary>
        private void OnDrawPaper(Graphics g, DrawContext d)
        {
            var sizeF = DrawController.DocumentViewModel.PaperSize.GetSize();
            double width = sizeF.Width;
            double length = sizeF.Height;
            System.Drawing.Color c;
            if (IsEnableBackgroundImage)
            {
                c = System.Drawing.Color.FromArgb(Settings.Default.BackgroundOpacity * 255 / 100,
                    ColorHelper.R(d.PaperColor),
                    ColorHelper.G(d.PaperColor),
                    ColorHelper.B(d.PaperColor));
            }
            else
            {
                c = ColorHelper.ToFormsColor(d.PaperColor);
            }
            var brush = new SolidBrush(c);
            g.FillRectangle(brush, -(float)(width / 2), -(float)(length / 2),
                (float)width, (float)length);

            brush.Dispose();
        }

        /// <summary>
        /// Walks sheets, and layers within them, from bottom to top so upper ones paint over lower
        /// ones. The current sheet, or every sheet when SheetVisibility is Visible, draws its
        /// layers normally: the current layer fully visible, others only if their Visible flag is
        /// set, in the LayerVisibility style. Other sheets are drawn gray when SheetVisibility is
        /// Gray and skipped otherwise.
        /// </summary>
        private void OnDrawDrawing(Graphics g, DrawContext d, SheetVisibility sv, LayerVisibility lv)
        {
            var vm = DrawController.DocumentViewModel;
            var scopeState = g.Save();
            vm.EnumSheet(EnumSheetOrder.BottomToTop, (Sheet s, bool isCurrent) =>
            {
                if (sv == SheetVisibility.Visible || isCurrent)
                {
                    vm.EnumLayer(EnumLayerOrder.BottomToTop, (CadLayer l, bool isCurrent) =>
                    {
                        if (!DocumentHelper.IsVisible(s, l))
                        {
                            return true;
                        }
                        // Layer and Sheet are set on the shared DrawContext before each Draw, so
                        // each call sees the pair being painted.
                        d.Layer = l;
                        d.Sheet = s;
                        // Here isCurrent is the layer's flag from EnumLayer, not the sheet's.
                        if (isCurrent)
                        {
                            s.Draw(g, d, LayerVisibility.Visible);
                        }
                        else
                        {
                            if (l.Visible)
                            {
                                s.Draw(g, d, lv);
                            }
                        }
                        return true;
                    });
                }
                else
                {
                    if (sv == SheetVisibility.Gray)
                    {
                        // DrawTintColor between layers may be distorted, if draws layer by layer.
                        vm.EnumLayer(EnumLayerOrder.BottomToTop, (CadLayer l, bool isCurrent) =>
                        {
                            if (!DocumentHelper.IsVisible(s, l))
                            {
                                return true;
                            }
                            d.Layer = l;
                            d.Sheet = s;
                            // Apart from the IsVisible check, gray sheets ignore each layer's
                            // Visible flag; only an Invisible LayerVisibility hides them, and
                            // everything else is forced to Gray.
                            s.Draw(g, d, lv == LayerVisibility.Invisible ? LayerVisibility.Invisible : LayerVisibility.Gray);
                            return true;
                        });
                    }
                }
                return true;

            });
            g.Restore(scopeState);
        }

        /// <summary>
        /// Draws the interactive layer over the cached drawing with no anti-aliasing: print area,
        /// cross cursor, the current tool's preview, anchor, support line, snap guides, then
        /// MidPointer and Length2Pointer; later items cover earlier ones.
        /// </summary>
        private void OnDrawOverlayScreen(Graphics g)
        {
            if (DrawController.DocumentViewModel.CurrentSheet == null ||
                DrawController.DocumentViewModel.CurrentLayer == null)
            {
                return;
            }

            var scopeState = g.Save();

            var d = DrawController.DrawContext;

            // DrawContext is shared with OnDrawDrawing, so Sheet and ClientRect are reset here to
            // the current sheet and the visible area before the overlays use them.
            d.Sheet = DrawController.DocumentViewModel.CurrentSheet;
            d.ClientRect = ScreenToPaper(ClientRectangle);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

            Translate(g);

            if (DrawController.IsPrintAreaON)
            {
                DrawPrintArea(g);
            }

            DrawController.CrossCursor.Draw(g, DrawController);
            DrawController.CurrentTool.OnDraw(g);
            DrawController.AnchorPointer.Draw(g, DrawController);
            DrawController.SupportLine.Draw(g, d);

            DrawSnapSupport(g);

            DrawController.MidPointer.Draw(g, DrawController);
            DrawController.Length2Pointer.Draw(g, DrawController);

            g.Restore(scopeState);
        }

        /// <summary>
        /// Shows why the cursor snapped: for each of OrthoFrom, Ortho, Tangent and TangentFrom set
        /// on the snap point, a magenta line joins anchor and snap point and a mark is drawn at
        /// whichever point is passed first, the anchor for the From flags and the snap point
        /// otherwise. Nothing is drawn while the anchor is hidden or equals the snap point.
        /// </summary>
        private void DrawSnapSupport(Graphics g)
        {
            ShapeSnapPoint snap = DrawController.CrossCursor.SnapPoint;
            AnchorPointer anchor = DrawController.AnchorPointer;
            if (!anchor.Visible)
            {
                return;
            }
            if (!CadPoint.PointEQ(snap.Point, anchor.Point))
            {
                if (snap.Flag.HasFlag(SnapFlag.OrthoFrom))
                {
                    // A GDI+ pen of width 0 draws one pixel wide whatever the transform's scale.
                    using (var pen = new Pen(System.Drawing.Color.Magenta) { Width = 0 })
                    {
                        DrawSnapSupportLine(g, pen, anchor.Point, snap.Point);
                        DrawSnapSupportOrthoMark(g, pen, anchor.Point, snap.Point);
                    }
                }
                if (snap.Flag.HasFlag(SnapFlag.Ortho))
                {
                    using (var pen = new Pen(System.Drawing.Color.Magenta) { Width = 0 })
                    {
                        DrawSnapSupportLine(g, pen, snap.Point, anchor.Point);
                        DrawSnapSupportOrthoMark(g, pen, snap.Point, anchor.Point);
                    }
                }
                if (snap.Flag.HasFlag(SnapFlag.Tangent))
                {
                    using (var pen = new Pen(System.Drawing.Color.Magenta) { Width = 0 })
                    {
                        DrawSnapSupportLine(g, pen, snap.Point, anchor.Point);
                        DrawSnapSupportTangentMark(g, pen, snap.Point, anchor.Point);
                    }
                }
                if (snap.Flag.HasFlag(SnapFlag.TangentFrom))
                {
                    using (var pen = new Pen(System.Drawing.Color.Magenta) { Width = 0 })
                    {
                        DrawSnapSupportLine(g, pen, anchor.Point, snap.Point);
                        DrawSnapSupportTangentMark(g, pen, anchor.Point, snap.Point);
                    }
                }
            }
        }

        /// <summary>
        /// Both points go to canvas coordinates because g already carries the view transform from
        /// Translate.
        /// </summary>
        private void DrawSnapSupportLine(Graphics g, Pen pen, CadPoint p0, CadPoint p1)
        {
            var pos0 = DrawContext.PaperToCanvas(p0);
            var pos1 = DrawContext.PaperToCanvas(p1);

            g.DrawLine(pen, pos0, pos1);
        }

        /// <summary>
        /// Draws a right-angle square at p0 with one side along p0 toward p1. Its side is
        /// OrthoTangentMarkerSize / mScale, e.g. 15 / 2 = 7.5 at scale 2, which the view
        /// transform's mScale turns back into the marker size. The closed polyline runs p0, p0 +
        /// dir, p0 + dir + dir90, p0 + dir90 and back to p0.
        /// </summary>
        private void DrawSnapSupportOrthoMark(Graphics g, Pen pen, CadPoint p0, CadPoint p1)
        {
            CadPoint dir = p1 - p0;
            dir.Unit();
            dir *= OrthoTangentMarkerSize / mScale;

            // Copied before rotating so dir keeps its direction for the other corners.
            CadPoint dir90 = dir.Copy();
            dir90.Rotate90();

            var pos = new PointF[] {
                DrawContext.PaperToCanvas(p0),
                DrawContext.PaperToCanvas(p0+(dir)),
                DrawContext.PaperToCanvas(p0+(dir90+dir)),
                DrawContext.PaperToCanvas(p0+(dir90)),
                DrawContext.PaperToCanvas(p0),
            };

            g.DrawLines(pen, pos);
        }

        /// <summary>
        /// Draws a small circle with a line beside it, placed a fifth of the way from p0 toward p1
        /// and pushed to one side by the negative quarter-turn. In marker-size units (15 here,
        /// divided by mScale): dir is 7.5, the circle centre sits 9 out (7.5 * 1.2) with radius
        /// 7.5, and the line, parallel to p0 to p1, sits 18 out and is 22.5 long, just clear of the
        /// circle.
        /// </summary>
        private void DrawSnapSupportTangentMark(Graphics g, Pen pen, CadPoint p0, CadPoint p1)
        {
            CadPoint centerPos = (p0 * 0.8 + p1 * 0.2);
            CadPoint dir = (p1 - p0);
            dir.Unit();
            dir *= OrthoTangentMarkerSize / mScale / 2;

            CadPoint dirM90 = dir.Copy();
            dirM90.RotateM90();
            dirM90 *= 1.2;

            var r = OrthoTangentMarkerSize / mScale * 0.5f;
            var pos = DrawContext.PaperToCanvas(centerPos + dirM90);

            g.DrawEllipse(pen, pos.X - r, pos.Y - r, r * 2, r * 2);

            var pos0 = DrawContext.PaperToCanvas(centerPos + dirM90 * 2 - dir * 1.5);
            var pos1 = DrawContext.PaperToCanvas(centerPos + dirM90 * 2 + dir * 1.5);
            g.DrawLine(pen, pos0, pos1);
        }

        /// <summary>
        /// Frames the print area in PrintAreaColor and writes the print scale just above the
        /// rectangle's (X, Y) corner. It changes the width and colour of the shared DrawContext
        /// pen.
        /// </summary>
        private void DrawPrintArea(Graphics g)
        {
            var vm = DrawController.DocumentViewModel;
            var pen = DrawController.DrawContext.Pen;
            pen.Width = 0;
            pen.Color = PrintAreaColor;

            // print area
            var r = DrawContext.PaperToCanvas(DrawController.DocumentViewModel.GetPrintArea());
            g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);

            // scale guide 
            float pal = (float)ScreenToPaper(8.0);

            float scale = DrawController.TranslateScale;
            {
                // pal is 8 / mScale, so when DrawController.TranslateScale equals mScale the size
                // is 12 points times CoordinateFontScalePercent / 100; it is raised to at least 1.
                float fontSize = pal * 1.5f * scale * (float)Settings.Default.CoordinateFontScalePercent * 0.01f;
                if (fontSize < 1)
                {
                    fontSize = 1;
                }

                using (var font = new Font("Arial", fontSize))
                {
                    using (var brush = new SolidBrush(PrintAreaColor))
                    {
                        // print scale
                        {
                            // The "#.##" format drops trailing zeros, so a PrintScale of 0.5 shows
                            // 50% and 1.234 shows 123.4%.
                            var s = $"Print scale:{vm.PrintScale * 100.0:#.##}%";
                            var gs = g.Save();

                            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                            g.TranslateTransform(r.X, r.Y);
                            // Undoing the view scale keeps the text size independent of zoom;
                            // drawing at y = -height places it above the frame corner.
                            g.ScaleTransform(1 / scale, 1 / scale);
                            var size = g.MeasureString(s, font);
                            g.DrawString(s, font, System.Drawing.Brushes.Magenta, 0, -size.Height);

                            g.Restore(gs);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Draws the Shift+middle-drag rectangle directly on the WPF surface in control pixels,
        /// between the anchor (kept in paper units and converted back) and the current mouse point,
        /// with min and max so any drag direction gives positive width and height.
        /// </summary>
        private void OnDrawZoomRect(DrawingContext drawingContext)
        {
            if (mMiddleButtonMode == MiddleButtonMode.RectZoom)
            {
                var m0 = PaperToScreen(mRectZoomAnchor);
                float left = Math.Min(m0.X, mLastScrollPoint.X);
                float right = Math.Max(m0.X, mLastScrollPoint.X);
                float top = Math.Min(m0.Y, mLastScrollPoint.Y);
                float bottom = Math.Max(m0.Y, mLastScrollPoint.Y);

                System.Windows.Media.Pen pen = new System.Windows.Media.Pen(Brushes.Magenta, 1);
                pen.Thickness = 1;
                Rect rect = new Rect(left, top, right - left, bottom - top);
                drawingContext.DrawRectangle(Brushes.Transparent, pen, rect);
            }
        }

        /// <summary>
        /// Sets g to map canvas coordinates to control pixels: a point is shifted by mOrigin and
        /// then scaled by mScale. The scale is written as a zoom about the client centre, whose two
        /// centring moves nearly cancel, so canvas x ends at about (x + mOrigin.X) * mScale. Y is
        /// not flipped here; canvas points come from DrawContext.PaperToCanvas.
        /// </summary>
        private void Translate(Graphics g)
        {
            g.TranslateTransform((ClientRectangle.Left + ClientRectangle.Right) / 2, (ClientRectangle.Top + ClientRectangle.Bottom) / 2);
            g.ScaleTransform(mScale, mScale);    //拡大
            g.TranslateTransform(-(ClientRectangle.Left + ClientRectangle.Right) / mScale / 2, -(ClientRectangle.Top + ClientRectangle.Bottom) / mScale / 2);
            g.TranslateTransform(mOrigin.X, mOrigin.Y);
        }
        #endregion


        #region ScrollBar

        /// <summary>
        /// Extent is twice the paper size in screen pixels, which with CalcOrigin leaves half a
        /// paper of room on each side of it. Example: 297 x 210 paper at scale 2 gives 1188 x 840.
        /// </summary>
        private void SetScrollSizes()
        {
            var paper = DrawController.DocumentViewModel.PaperSize;
            var sz = new CadSize(paper.Width * mScale * 2, paper.Height * mScale * 2);
            mExtent.Width = sz.Width;
            mExtent.Height = sz.Height;
        }

        #endregion


        // Origin Position

        private PointF mOrigin = new PointF();

        /// <summary>
        /// Turns the scroll offsets into mOrigin, the screen position of paper (0, 0) divided by
        /// mScale. On an axis where the extent fits in the control, the paper origin goes to the
        /// control centre and the offset is ignored; otherwise the extent's middle is the paper
        /// origin. Example: paper width 297, scale 1, control 400 wide: extent 594, offset 100 puts
        /// paper x = 0 at 297 - 100 = 197.
        /// </summary>
        private void CalcOrigin()
        {
            var paper = DrawController.DocumentViewModel.PaperSize;
            var sz = new CadSize(paper.Width * mScale * 2, paper.Height * mScale * 2);

            float oWidth = (ClientRectangle.Left + ClientRectangle.Right) / 2f;
            float oHeight = (ClientRectangle.Top + ClientRectangle.Bottom) / 2f;
            double scrollWidth = HorizontalOffset - sz.Width / 2;
            double scrollHeight = VerticalOffset - sz.Height / 2;

            if (ActualWidth < sz.Width)
            {
                oWidth = (float)-scrollWidth;
            }
            if (ActualHeight < sz.Height)
            {
                oHeight = (float)-scrollHeight;
            }

            mOrigin.X = oWidth / mScale;
            mOrigin.Y = oHeight / mScale;

            // Every origin change invalidates the cached drawing, notifies listeners and lets the
            // ScrollViewer re-read offsets and extent.
            mForceUpdate = true;
            OnViewCalculated?.Invoke(this, EventArgs.Empty);
            ScrollOwner?.InvalidateScrollInfo();
        }

        #region MouseEvents
        /// <summary>
        /// Passes a left press to the DrawController once, capturing the mouse so the release and
        /// moves outside the control still arrive here. A double-click is sent only as a
        /// double-click, with capture released and the press state cleared, so the following
        /// release is not sent as OnLButtonUp.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point pScreen = e.GetPosition(this);
            System.Drawing.Point p = WindowHelper.ToDrawingPoint(pScreen);

            if (e.ClickCount == 2)
            {
                // ここに到達するまえに、原因不明な ClickCount = 2 のイベントが発生している
                ReleaseMouseCapture();
                isLbuttonDown = false;      // change state for next click event.
                DrawController.OnLButtonDoubleClick(p);
                DebugLog.Log(this, $"LButtonDblClick : isLbuttonDown={isLbuttonDown}");
                return;
            }

            if (isLbuttonDown)
            {
                // サンプルプログラムでも、リリースビルドでは、ここに到達する前に 'MouseDown' イベントが発生して、CaptureMouse() が発生している。原因不明。
                return;
            }

            DebugLog.Log(this, $"LButtonDown : isLbuttonDown={isLbuttonDown}");

            isLbuttonDown = true;
            CaptureMouse();

            DrawController.OnLButtonDown(p);
        }

        /// <summary>
        /// Hands keyboard focus to a focusable ancestor found through WindowHelper.FindAnchestor,
        /// then starts a middle-button pan, or a rectangle zoom when Shift is held. Other buttons
        /// only get the focus change here.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // テキストボックスなどにフォーカスを移動
            WindowHelper.FindAnchestor(this, x =>
            {
                if (x is UIElement element && element.Focusable)
                {
                    element.Focus();
                    Keyboard.Focus(element);
                    return true;
                }
                return false;
            });

            Point pScreen = e.GetPosition(this);
            System.Drawing.Point p = WindowHelper.ToDrawingPoint(pScreen);

            // The placeholder starts for both modes; for Scroll the second call only restarts the
            // redraw timer.
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                CaptureMouse();
                if (Settings.Default.UsePlaceholder)
                {
                    BeginBitmapRender();
                }
                mLastScrollPoint = p;
                mMiddleButtonMode = ViewModel.DrawController.GetModifierKey().HasFlag(ModifierKey.Shift) ? MiddleButtonMode.RectZoom : MiddleButtonMode.Scroll;
                // Kept in paper units; OnDrawZoomRect and OnMouseUp convert it back with the
                // current view.
                mRectZoomAnchor = ScreenToPaper(mLastScrollPoint);
                if (mMiddleButtonMode == MiddleButtonMode.Scroll)
                {
                    if (Settings.Default.UsePlaceholder)
                    {
                        BeginBitmapRender();
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Sends the release only for a press OnMouseLeftButtonDown accepted, then always clears
        /// the state, releases capture and stops any drag-outside scrolling.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            Point pScreen = e.GetPosition(this);
            System.Drawing.Point p = WindowHelper.ToDrawingPoint(pScreen);

            DebugLog.Log(this, $"LButtonRelease : isLbuttonDown={isLbuttonDown} {e.ClickCount}");


            if (isLbuttonDown)
            {
                DrawController.OnLButtonUp(p);
            }
            isLbuttonDown = false;
            ReleaseMouseCapture();
            EndOutWindowScroll();
        }

        /// <summary>
        /// Any move outside the bounds starts the drag-outside timer, which itself decides whether
        /// to scroll. The point then drives panning, the zoom rectangle's moving corner, or goes to
        /// the DrawController when no middle-button mode is active.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var p0 = e.GetPosition(this);
            if (!General.InRange(p0.X, 0, ActualWidth) ||
                !General.InRange(p0.Y, 0, ActualHeight))
            {
                BeginOutWindowScroll();
            }

            Point pScreen = e.GetPosition(this);
            System.Drawing.Point p = WindowHelper.ToDrawingPoint(e.GetPosition(this));
            switch (mMiddleButtonMode)
            {
                case MiddleButtonMode.Scroll:
                    // Scroll Document
                    ScrollOffset(-p.X + mLastScrollPoint.X, -p.Y + mLastScrollPoint.Y); // use when scrollbar not use
                    // Offsets change by previous minus current point, so the drawing follows the
                    // cursor: dragging 10 pixels right lowers the offset by 10 and moves the paper
                    // 10 pixels right.
                    mLastScrollPoint = p;
                    if (Settings.Default.UsePlaceholder)
                    {
                        BeginBitmapRender();
                    }
                    break;
                case MiddleButtonMode.RectZoom:
                    mLastScrollPoint = p;
                    InvalidateVisual();
                    break;
                default:
                    DrawController.OnMouseMove(p);
                    break;
            }
        }


        /// <summary>
        /// A right release reaches the DrawController only after a right press on this control; the
        /// press time is kept only for the log.
        /// </summary>
        bool mIsRButtonDown = false;
        int mRButtonDownTime = 0;

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            DebugLog.Log(this, $"RButtonDown {e.Timestamp}");
            mRButtonDownTime = e.Timestamp;
            mIsRButtonDown = true;
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);

            if (mIsRButtonDown)
            {
                Point pScreen = e.GetPosition(this);
                System.Drawing.Point p = WindowHelper.ToDrawingPoint(e.GetPosition(this));
                DebugLog.Log(this, $"RButtonUp {e.Timestamp - mRButtonDownTime}");
                DrawController.OnRButtonUp(p);
            }
            mIsRButtonDown = false;
        }

        private MiddleButtonMode mMiddleButtonMode = MiddleButtonMode.None;
        private WriteableBitmap mMainScreen;

        /// <summary>
        /// Finishes middle-button modes: Scroll applies the last delta and ends the pan; RectZoom
        /// zooms to the box or, for a box 4 pixels or narrower in either direction, recentres the
        /// view on the release point.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            Point pScreen = e.GetPosition(this);
            System.Drawing.Point p = WindowHelper.ToDrawingPoint(e.GetPosition(this));
            switch (mMiddleButtonMode)
            {
                case MiddleButtonMode.Scroll:
                    // Scroll Document
                    if (p == mLastScrollPoint)
                    {
                        // Disable auto scroll ,if mouse is released at the same position.
                        InvalidateVisual();
                    }
                    ScrollOffset(-p.X + mLastScrollPoint.X, -p.Y + mLastScrollPoint.Y);
                    mMiddleButtonMode = MiddleButtonMode.None;
                    ReleaseMouseCapture();
                    break;
                case MiddleButtonMode.RectZoom:
                    {
                        var pos0 = PaperToScreen(mRectZoomAnchor);
                        float dx = Math.Abs(pos0.X - p.X);
                        float dy = Math.Abs(pos0.Y - p.Y);
                        if (CadMath.FloatGT(dx, 4) && CadMath.FloatGT(dy, 4))
                        {
                            // m is the largest factor at which the whole box still fits: an 800 x
                            // 600 control and a 200 x 100 box give min(4, 6) = 4.
                            float m = (float)Math.Min(ActualWidth / dx, ActualHeight / dy);
                            PointF a1 = new PointF((pos0.X + p.X) / 2, (pos0.Y + p.Y) / 2);
                            PointF center = WindowHelper.GetCenter(ClientRectangle);
                            // The box centre is scrolled to the control centre first, so the
                            // relative zoom about that centre keeps it there. The mode is cleared
                            // before Zoom so no rectangle is drawn, and immediately skips the
                            // placeholder.
                            ScrollOffset((int)(a1.X - center.X), (int)(a1.Y - center.Y));
                            mMiddleButtonMode = MiddleButtonMode.None;
                            Zoom(m, center, true, true);
                        }
                        else
                        {
                            PointF center = WindowHelper.GetCenter(ClientRectangle);
                            float offsetX = p.X - center.X;
                            float offsetY = p.Y - center.Y;
                            // Offsets by the release point's distance from the centre, so that
                            // point becomes the new centre.
                            ScrollOffset((int)offsetX, (int)offsetY);
                        }

                        mMiddleButtonMode = MiddleButtonMode.None;
                        ReleaseMouseCapture();
                    }
                    break;
            }
        }


        /// <summary>
        /// Called by DragOutWindowScroll; steps the offsets by LineDelta or PageDelta, starting the
        /// placeholder first when enabled.
        /// </summary>
        public void Scroll(ScrollDirection direction)
        {
            if (Settings.Default.UsePlaceholder)
            {
                BeginBitmapRender();
            }
            switch (direction)
            {
                case ScrollDirection.Left:
                    LineLeft();
                    break;
                case ScrollDirection.Right:
                    LineRight();
                    break;
                case ScrollDirection.Up:
                    LineUp();
                    break;
                case ScrollDirection.Down:
                    LineDown();
                    break;
                case ScrollDirection.PageLeft:
                    PageLeft();
                    break;
                case ScrollDirection.PageRight:
                    PageRight();
                    break;
                case ScrollDirection.PageUp:
                    PageUp();
                    break;
                case ScrollDirection.PageDown:
                    PageDown();
                    break;
            }
        }


        // ShapeEditor側、マウスのイベント処理で必要メソッド (VisualのMohusDonw, MouseUpなどがvirtualのため)
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Returns the rectangle unchanged and never scrolls, so bringing a child into view
            // does not move this control.
            DebugLog.Log(this, "MakeVisible");
            return rectangle;
        }

        // スクロールバークリックの場合
        public void LineLeft()
        {
            // Each line step is LineDelta screen pixels and each page step PageDelta; offsets are
            // not clamped to the extent.
            SetHorizontalOffset(HorizontalOffset - LineDelta);
            DebugLog.Log(this, "LineLeft");
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + LineDelta);
            DebugLog.Log(this, "LineRight");
        }

        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - LineDelta);
            DebugLog.Log(this, "LineUp");
        }

        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + LineDelta);
            DebugLog.Log(this, "LineDown");
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - PageDelta);
            DebugLog.Log(this, "PageLeft");
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + PageDelta);
            DebugLog.Log(this, "PageRight");
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - PageDelta);
            DebugLog.Log(this, "PageUp");
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + PageDelta);
            DebugLog.Log(this, "PageDown");
        }

        /// <summary>
        /// The IScrollInfo wheel members only log; wheel zooming is done in OnMouseWheel.
        /// </summary>
        public void MouseWheelDown()
        {
            DebugLog.Log(this, "MouseWheelDown");
        }

        public void MouseWheelLeft()
        {
            DebugLog.Log(this, "MouseWheelLeft");
        }

        public void MouseWheelRight()
        {
            DebugLog.Log(this, "MouseWheelRight");
        }

        /// <summary>
        /// Each wheel event zooms by 1.25 in or 0.8 out about the mouse position relative to
        /// ScrollOwner; the factors are reciprocal, so in then out restores the scale unless a
        /// limit was hit. Only the sign of the scaled delta matters, and a zero result does
        /// nothing.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            DebugLog.Log(this, "OnMouseWheel");
            var p = e.GetPosition(ScrollOwner);
            int a = e.Delta * System.Windows.Forms.SystemInformation.MouseWheelScrollLines / 120;
            PointF pt0 = new PointF((float)p.X, (float)p.Y);
            if (a > 0)
            {
                Zoom(1.25f, pt0, true);
            }
            else
            {
                if (a < 0)
                {
                    Zoom(0.8f, pt0, true);
                }
            }
        }

        public void MouseWheelUp()
        {
            DebugLog.Log(this, "MouseWheelUp");
        }

        /// <summary>
        /// Extent and viewport are in screen pixels, like the offsets.
        /// </summary>
        public double ExtentWidth
        {
            get
            {
                return mExtent.Width;
            }
        }

        public double ExtentHeight
        {
            get
            {
                return mExtent.Height;
            }
        }
        public double ViewportWidth
        {
            get
            {
                return mViewPort.Width;
            }
        }
        public double ViewportHeight
        {
            get
            {
                return mViewPort.Height;
            }
        }

        /// <summary>
        /// Set by the hosting ScrollViewer; when null, the InvalidateScrollInfo calls are skipped.
        /// </summary>
        public ScrollViewer ScrollOwner { get; set; }


        /// <summary>
        /// Ignores NaN, infinities and repeats of the current value; any accepted value is stored
        /// as is, the origin recomputed and a render requested. Because CalcOrigin sets
        /// mForceUpdate, that render repaints the cache unless placeholder mode is active.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if (double.IsFinite(offset) && offset != _Offset.X)
            {
                _Offset.X = (offset);
                CalcOrigin();
                InvalidateVisual();
            }
        }
        public void SetVerticalOffset(double offset)
        {
            if (double.IsFinite(offset) && offset != _Offset.Y)
            {
                _Offset.Y = (offset);
                CalcOrigin();
                InvalidateVisual();
            }
        }

        public double HorizontalOffset
        {
            get
            {
                return _Offset.X;
            }
        }

        public double VerticalOffset
        {
            get
            {
                return _Offset.Y;
            }
        }

        /// <summary>
        /// Paper point where the Shift+middle drag began.
        /// </summary>
        private CadPoint mRectZoomAnchor = new CadPoint();
        #endregion

        #region DragOutSideView
        //---------------------------------------
        // drag outside
        //---------------------------------------

        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            // Each tick performs at most one scroll step per axis.
            DragOutWindowScroll();
        }

        /// <summary>
        /// Does nothing while the timer runs, so repeated moves outside do not keep restarting its
        /// 250 ms period.
        /// </summary>
        private void BeginOutWindowScroll()
        {
            if (mOutScrollTimer.IsEnabled)
            {
                return;
            }
            mOutScrollTimer.Start();
        }

        private void EndOutWindowScroll()
        {
            if (!mOutScrollTimer.IsEnabled)
            {
                return;
            }
            mOutScrollTimer.Stop();
        }


        /// <summary>
        /// Scrolls toward the side the cursor has left while a drag holds capture with no
        /// middle-button mode: a line step within 30 pixels of the edge, a page step beyond.
        /// Horizontal and vertical steps can both happen in one tick. The timer is stopped first
        /// and restarted only at the end of the captured path, so returning inside or losing
        /// capture ends the repetition.
        /// </summary>
        private void DragOutWindowScroll()
        {
            bool bScrolled = false;
            const int PageScrollMargine = 30;
            mOutScrollTimer.Stop();

            var p0 = Mouse.GetPosition(this);
            if (General.InRange(p0.X, 0, ActualWidth) &&
                General.InRange(p0.Y, 0, ActualHeight))
            {
                return;
            }

            if (Mouse.Captured == this && mMiddleButtonMode == MiddleButtonMode.None)
            {
                if (Mouse.GetPosition(this).X < 0)
                {
                    if (Mouse.GetPosition(this).X < -PageScrollMargine)
                    {
                        Scroll(ScrollDirection.PageLeft);
                    }
                    else
                    {
                        Scroll(ScrollDirection.Left);
                    }
                    bScrolled = true;
                }

                if (Mouse.GetPosition(this).X > ActualWidth)
                {
                    if (Mouse.GetPosition(this).X > ActualWidth + PageScrollMargine)
                    {
                        Scroll(ScrollDirection.PageRight);
                    }
                    else
                    {
                        Scroll(ScrollDirection.Right);
                    }
                    bScrolled = true;
                }

                if (Mouse.GetPosition(this).Y < 0)
                {
                    if (Mouse.GetPosition(this).Y < -PageScrollMargine)
                    {
                        Scroll(ScrollDirection.PageUp);
                    }
                    else
                    {
                        Scroll(ScrollDirection.Up);
                    }
                    bScrolled = true;
                }

                if (Mouse.GetPosition(this).Y > ActualHeight)
                {
                    if (Mouse.GetPosition(this).Y > ActualHeight + PageScrollMargine)
                    {
                        Scroll(ScrollDirection.PageDown);
                    }
                    else
                    {
                        Scroll(ScrollDirection.Down);
                    }
                    bScrolled = true;
                }


                // After a scroll the DrawController gets a move at the same screen point, which
                // now lies over different paper, so a tool preview follows.
                if (bScrolled)
                {
                    // drag guide mark
                    DrawController.OnMouseMove(WindowHelper.ToDrawingPoint(Mouse.GetPosition(this)));
                }

                // Restarted on every captured tick outside, scrolled or not.
                mOutScrollTimer.Start();
            }
        }
        #endregion

        /// <summary>
        /// Middle-button state: Scroll pans with the drag, RectZoom draws and applies a zoom box,
        /// and None passes moves on to the DrawController.
        /// </summary>
        private enum MiddleButtonMode
        {
            None,
            Scroll,
            RectZoom,
        }
    }
}
