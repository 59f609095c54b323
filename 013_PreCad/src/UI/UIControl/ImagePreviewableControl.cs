/*
 * A WPF control that draws its Item by letting the item paint into a GDI+ bitmap the size of the
 * control. The bitmap is converted to a BitmapSource and drawn into the render output. Item is
 * registered with AffectsRender, so assigning a new item triggers a fresh OnRender. The static
 * constructor points the default style key at this type so its template from the theme is picked
 * up.
 */
using PreCad.Utility;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#nullable enable

namespace PreCad.UI.UIControl
{
    public class ImagePreviewableControl : Control
    {
        /// <summary>
        /// The change callback does nothing; re-rendering comes from the AffectsRender flag alone.
        /// </summary>
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register(nameof(Item), typeof(IImagePreviewable), typeof(ImagePreviewableControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback((d, e) => { return; })));

        static ImagePreviewableControl()
        {
            // テンプレートのTargetType指定が効かないので指定しておく
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImagePreviewableControl), new FrameworkPropertyMetadata(typeof(ImagePreviewableControl)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Size is truncated to whole pixels; a Bitmap needs a width and height of at least 1,
            // so a zero-size control draws nothing.
            int width = (int)ActualWidth;
            int height = (int)ActualHeight;
            if (width <= 0 || height <= 0)
            {
                return;
            }
            // A new bitmap is allocated on every render and disposed when the render ends.
            using (Bitmap canvas = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(canvas))
                {
                    // With no Item the bitmap stays blank and is still drawn.
                    Item?.Preview(g, new Rectangle(0, 0, width, height));
                    // The conversion happens inside the using blocks, while the bitmap and
                    // graphics are still alive.
                    BitmapSource image = canvas.BitmapToBitmapSource();
                    drawingContext.DrawImage(image, new Rect(0, 0, width, height));
                }
            }
        }

        public IImagePreviewable Item
        {
            get { return (IImagePreviewable)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
    }
}
