/*
 * Draws a CadColor swatch through ColorControl's OnDraw hook using System.Drawing. Item and
 * NotInvert both invalidate the visual when they change, so the swatch is redrawn. A null Item
 * draws plain light blue, and a ByLayer color (Flag 1) draws a black "L" on light blue. Any other
 * color is drawn over the background brush, and it is first adjusted against the background color
 * by ColorHelper unless NotInvert is set.
 */
using System.Windows;
using System.Windows.Media;
using PreCad.Shape.Style;
using PreCad.Utility;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// CadControlのサブクラス、サイズを小さくして見やすく。
    /// </summary>
    /// <example>
    /// <code>&lt;uic:CadColorControl Item="{Binding MyProperty}" ToolTip="色" Width="18" Height="18" /&gt;</code>
    /// </example>
    public class CadColorControl : ColorControl
    {
        /// <summary>
        /// 選択状態でもしない色のプロパティ
        /// </summary>
        public static readonly DependencyProperty NotInvertProperty = DependencyProperty.Register(
            "NotInvert", typeof(bool), typeof(CadColorControl),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (s, e) => ((CadColorControl)s).InvalidateVisual()));

        /// <summary>
        /// 表示するアイテムのプロパティ
        /// </summary>
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
            "Item", typeof(CadColor), typeof(CadColorControl),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (s, e) => ((CadColorControl)s).InvalidateVisual(),
                null));

        /// <summary>
        /// Makes the default style lookup use this control's own type as its key.
        /// </summary>
        static CadColorControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CadColorControl),
                new FrameworkPropertyMetadata(typeof(CadColorControl)));
        }

        /// <summary>
        /// 選択状態のときに色を反転しないかどうか
        /// </summary>
        public bool NotInvert
        {
            get => (bool)GetValue(NotInvertProperty);
            set => SetValue(NotInvertProperty, value);
        }

        /// <summary>
        /// 現在選択されている色を取得・設定します
        /// </summary>
        public CadColor Item
        {
            get => (CadColor)GetValue(ItemProperty);
            set => SetValue(ItemProperty, value);
        }

        protected override void OnDraw(System.Drawing.Graphics g, System.Drawing.Brush bg, System.Drawing.Rectangle r)
        {
            if (Item == null)
            {
                g.FillRectangle(System.Drawing.Brushes.LightBlue, r);
                return;
            }
            // The brush is disposed by the using block once drawing ends.
            using (var color = new System.Drawing.SolidBrush(((NotInvert ? Item.Color : ColorHelper.InvertColorByBG(Item.Color, ColorHelper.GetBackgroundColor())).ToFormsColor())))
            {
                if (Item.Flag == 1)
                {
                    // The font size is the shorter side minus 5 pixels, so an 18 by 18 swatch gets
                    // a 13 px "L".
                    int fontsz = System.Math.Min(r.Width, r.Height) - 5; // 適当
                    g.FillRectangle(System.Drawing.Brushes.LightBlue, r);
                    using (System.Drawing.Font fnt = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.Name, fontsz, System.Drawing.GraphicsUnit.Pixel))
                    {
                        System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
                        sf.LineAlignment = System.Drawing.StringAlignment.Center;
                        sf.Alignment = System.Drawing.StringAlignment.Center;
                        g.DrawString("L", fnt, System.Drawing.Brushes.Black, r, sf);
                    }
                }
                else
                {
                    // The background is painted first so that a partly transparent color is
                    // blended over it, not over whatever was drawn there before.
                    g.FillRectangle(bg, r);
                    g.FillRectangle(color, r);
                }
            }
        }
    }
}
