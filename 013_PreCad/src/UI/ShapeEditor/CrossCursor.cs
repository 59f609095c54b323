/*
 * Draws the editor cursor: a crosshair, a circle when the cursor is snapped, and text with
 * coordinates and the snap label. SetPoint runs a supplied snap search at the effective snap
 * radius and moves the cursor to the point it returns. Draw then rotates the canvas about that
 * point by the grid angle, so the crosshair and both text boxes line up with the grid. Line
 * colours, crosshair extent and whether coordinates appear come from application settings, read
 * again on every draw.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Text;
using PreCad.Shape.Style;
using PreCad.ViewModel;

namespace PreCad.UI.ShapeEditor
{
    internal class CrossCursor
    {
        /// <summary>
        /// The first two colours are for the unsnapped crosshair on black and white backgrounds;
        /// the third is for the snapped crosshair.
        /// </summary>
        private readonly Color CrossCursolColorBgB = Color.FromArgb(255, 255, 255, 0);
        private readonly Color CrossCursolColorBgW = Color.FromArgb(255, 0, 0, 255);
        private readonly Color CrossCursolColorSnap = Color.FromArgb(255, 255, 0, 0);
        /// <summary>
        /// The array is rewritten on each draw so the dash lengths follow TranslateScale.
        /// </summary>
        private readonly float[] CrossCursolPattern = { 1f, 1f };

        private readonly CadMath2D.CadPoint mCursorPoint = new CadMath2D.CadPoint();
        /// <summary>
        /// SetPoint replaces this with each search result; a Flag of None means the cursor is not
        /// on a snap point.
        /// </summary>
        private PreCad.Snap.ShapeSnapPoint mSnapPoint = new PreCad.Snap.ShapeSnapPoint();
        /// <summary>
        /// FractionDigits is overwritten from settings before each text draw.
        /// </summary>
        private readonly DimensionFormat mFormat = new DimensionFormat(2, false, "", "");


        public CrossCursor()
        {
        }

        public PreCad.Snap.ShapeSnapPoint SnapPoint => this.mSnapPoint;

        public CadMath2D.CadPoint CurrentPoint => this.mCursorPoint;

        public CadMath2D.CadPoint SetPoint(DrawController dc, CadMath2D.CadPoint p, Func<CadMath2D.CadPoint, double, Snap.ShapeSnapPoint> func)
        {
            var searchRadius = dc.SnapViewModel.EffectiveSnapRadius;

            // The search result becomes the cursor position even when nothing snapped, so func
            // must return a non-null point, usually the input point itself.
            mSnapPoint = func(p, searchRadius);
            mCursorPoint.Set(this.mSnapPoint.Point);

            // Returns a copy, so the caller cannot move the cursor by editing the result.
            return mCursorPoint.Copy();
        }

        public void Draw(Graphics g, DrawController dc)
        {
            var snapViewModel = dc.SnapViewModel;
            // This area is used only as the extent of the full-screen crosshair lines; the grid
            // angle is converted to radians here, but RotateTransform below takes degrees.
            var area = dc.DrawContext.ClientRect.SpreadRectByRotate(this.mCursorPoint, -CadMath2D.CadMath.DegToRad(snapViewModel.GridAngle));

            // The saved state is restored after drawing, so the rotation doesn't affect later
            // drawing.
            var gstate = g.Save();
            var cp = DrawContext.PaperToCanvas(this.mCursorPoint);
            // Translate, rotate, then translate back turns the canvas about the cursor's canvas
            // point, which stays fixed while the lines and text rotate around it.
            g.TranslateTransform(cp.X, cp.Y);
            g.RotateTransform((float)-snapViewModel.GridAngle);
            g.TranslateTransform(-cp.X, -cp.Y);

            this.DrawCrossCursor(g, dc, cp, area);
            this.DrawCursorInfo(g, dc, cp);

            g.Restore(gstate);
        }

        private void DrawCrossCursor(Graphics g, DrawController dc, PointF p, CadMath2D.CadRect area)
        {
            var drawContext = dc.DrawContext;
            // This is the shared DrawContext pen, so its width, dash style and colour stay changed
            // after this method.
            var pen = drawContext.Pen;
            pen.Width = 0;
            pen.DashStyle = DashStyle.Solid;

            if (SnapPoint.Flag != Snap.SnapFlag.None)
            {
                // Radius shrinks as TranslateScale grows, e.g. 4 / 2 = 2 canvas units at a scale
                // of 2.
                var r = 4.0f / dc.TranslateScale;
                pen.Color = this.CrossCursolColorSnap;
                g.DrawEllipse(pen, p.X - r, p.Y - r, r * 2, r * 2);
            }
            else
            {
                pen.DashStyle = DashStyle.Dot;
                pen.Color = Properties.Settings.Default.BlackBackgroundON ? this.CrossCursolColorBgB : this.CrossCursolColorBgW;
            }

            pen.DashStyle = DashStyle.Custom;
            // Dash and gap are both 1 / TranslateScale, e.g. 0.25 at a scale of 4.
            this.CrossCursolPattern[0] = 1 / dc.TranslateScale;
            this.CrossCursolPattern[1] = 1 / dc.TranslateScale;
            pen.DashPattern = this.CrossCursolPattern;

            //スクリーン全体に十字線を描画する場合
            if (Properties.Settings.Default.FulllScreenCrossCursor)
            {
                // The lines run across the whole rotated area, so they reach the screen edges at
                // any grid angle.
                var rect = DrawContext.PaperToCanvas(area);
                g.DrawLine(drawContext.Pen, rect.Left, p.Y, rect.Right, p.Y);
                g.DrawLine(drawContext.Pen, p.X, rect.Top, p.X, rect.Bottom);
            }
            else
            {
                //カーソルのみ十字線を描画する場合
                var len = 32.0f / dc.TranslateScale;
                // Arm length is 32 / TranslateScale on each side of the cursor, e.g. 16 at a scale
                // of 2.
                g.DrawLine(drawContext.Pen, p.X - len, p.Y, p.X + len, p.Y);
                g.DrawLine(drawContext.Pen, p.X, p.Y - len, p.X, p.Y + len);
            }
        }

        public static Font GetInfoFont(DrawController dc)
        {
            // Size is ScreenToPaper(7) × 1.5 × TranslateScale × percent / 100, e.g. 2 × 1.5 × 3 ×
            // 100 / 100 = 9, and it is raised to at least 1. The caller owns and must dispose the
            // returned font.
            var px = (float)dc.ScreenToPaper(7);
            var tscale = dc.TranslateScale;
            var size = px * 1.5f * tscale * (float)Properties.Settings.Default.CoordinateFontScalePercent / 100;
            if (size < 1)
            {
                size = 1;
            }

            return new Font("Arial", size);
        }

        private void DrawCursorInfo(Graphics g, DrawController dc, PointF p)
        {
            // The digit count is reread from settings so changes show on the next draw.
            mFormat.FractionDigits = Properties.Settings.Default.CoordinateFractionDigits;
            var tscale = dc.TranslateScale;
            using (var font = GetInfoFont(dc))
            {
                // The backdrop is white or black at alpha 96, so the drawing stays faintly visible
                // behind the text.
                var back = Properties.Settings.Default.BlackBackgroundON ? Color.FromArgb(96, 0, 0, 0) : Color.FromArgb(96, 255, 255, 255);
                using (var fillBrush = new SolidBrush(Properties.Settings.Default.BlackBackgroundON ? Color.FromArgb(255, 255, 255, 0) : Color.FromArgb(255, 0, 0, 255)))
                using (var backBrush = new SolidBrush(back))
                {
                    //座標値を表示し、必要に応じてスナップ点を表示する
                    if (Properties.Settings.Default.ShowCoordinateValue)
                    {
                        var cp = dc.PaperToGrid(this.mCursorPoint);//グリッド補正された座標
                        var startPointInfo = dc.PaperToGrid(dc.LastClickedPoint);

                        var cpDoc = dc.PaperToDoc(cp, true);//本来はDrapでスナップ補正された座標を使うべきと思うが、PaperでOKとする。
                        var infoDoc = dc.PaperToDoc(cp - startPointInfo, true);//同上

                        // The text has two lines: the cursor position, then its offset from the
                        // last clicked point. Both are grid-corrected and converted to document
                        // units, each as " X, Y".
                        var sb = new StringBuilder();
                        sb.Append(" " + mFormat.Convert(cpDoc.X));
                        sb.Append(", ");
                        sb.AppendLine(mFormat.Convert(cpDoc.Y));
                        sb.Append(" " + mFormat.Convert(infoDoc.X));
                        sb.Append(", ");
                        sb.AppendLine(mFormat.Convert(infoDoc.Y));

                        var gstate = g.Save();
                        var text = sb.ToString();
                        g.TranslateTransform(p.X, p.Y);
                        // The font size already includes TranslateScale, so scaling by 1 / tscale
                        // cancels it and the text height doesn't change with zoom.
                        g.ScaleTransform(1 / tscale, 1 / tscale);
                        
                        var rect = g.MeasureString(text, font);
                        // The box spans y from -Height to 0 and x from 0 to Width, placing the
                        // coordinates above and right of the cursor.
                        g.FillRectangle(backBrush, 0, -rect.Height, rect.Width, rect.Height);

                        g.TextRenderingHint = TextRenderingHint.AntiAlias;
                        g.DrawString(sb.ToString(), font, fillBrush, 0, -rect.Height);

                        g.Restore(gstate);
                    }

                    //スナップ点があれば、スナップ点のラベルを表示する。
                    if (SnapPoint.Flag != Snap.SnapFlag.None)
                    {
                        var gstate = g.Save();
                        g.TranslateTransform(p.X, p.Y);
                        g.ScaleTransform(1 / tscale, 1 / tscale);
                        var text = SnapPoint.GetLabel();
                        var rect = g.MeasureString(text, font);
                        var sf = new StringFormat();
                        sf.Alignment = StringAlignment.Far;

                        // The box starts at -Width, and Far alignment ends the text at x = 0, so
                        // the snap label sits above and left of the cursor, on the other side from
                        // the coordinates.
                        g.FillRectangle(backBrush, -rect.Width, -rect.Height, rect.Width, rect.Height);

                        g.TextRenderingHint = TextRenderingHint.AntiAlias;
                        g.DrawString(SnapPoint.GetLabel(), font, fillBrush, 0, -rect.Height, sf);


                        g.Restore(gstate);
                    }
                }
            }
        }
    }
}
