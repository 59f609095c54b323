/*
 * Converts System.Drawing bitmaps into WPF image types and detects image formats from their
 * leading bytes. Three of the converters go through a GDI bitmap handle from GetHbitmap and delete
 * that handle in a finally block. BitmapToBitmapSource instead locks the pixels as 32bpp ARGB and
 * builds a Bgra32 source from the locked buffer. CopyBitmapToWritableBitmap copies locked rows
 * straight into the back buffer of an existing WriteableBitmap. GetImageTypeName stands apart from
 * the rest and compares a byte array against fixed signatures.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrawingColor = System.Drawing.Color;
using DrawingImage = System.Drawing.Image;
using DrawingPoint = System.Drawing.Point;
using DrawingRectangle = System.Drawing.Rectangle;
using MediaColor = System.Windows.Media.Color;
using MediaPoint = System.Windows.Point;
using WpfImage = System.Windows.Controls.Image;

namespace PreCad.Utility
{
    public static class BitmapUtility
    {
        /// <summary>
        /// Frees the GDI object behind each handle that GetHbitmap returns, because the garbage
        /// collector does not reclaim those handles.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Copies raw bytes between unmanaged pointers and is used once per row by
        /// CopyBitmapToWritableBitmap. It checks no bounds, so the caller must choose a length that
        /// fits both buffers.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private extern static void CopyMemory(IntPtr dest, IntPtr source, int Length);


        /// <summary>
        /// Returns a BitmapSource covering the whole bitmap. The GDI handle is deleted whether
        /// creation succeeds or throws.
        /// </summary>
        internal static BitmapSource CreateBitmapSource(System.Drawing.Bitmap src)
        {
            var hbmp = src.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbmp, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hbmp);
            }
        }

        /// <summary>
        /// Both bitmaps stay locked during the copy and are unlocked in reverse order. Each of the
        /// src.Height rows is copied up to the smaller of the two strides, so dst needs at least
        /// src.Height rows. The dirty rect is added before Unlock so that WPF repaints the area.
        /// </summary>
        internal static void CopyBitmapToWritableBitmap(WriteableBitmap dst, System.Drawing.Bitmap src)
        {
            var srcData = src.LockBits(new System.Drawing.Rectangle(0, 0, src.Width, src.Height),
                    ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            dst.Lock();
            for (int y = 0; y < src.Height; y++)
            {
                // Each row is addressed through its own buffer's stride. Taking the smaller stride
                // keeps every row copy inside both buffers. For example, a 100 px wide src
                // (400-byte stride) copied into a 120 px dst (480-byte stride) copies 400 bytes
                // per row.
                CopyMemory(dst.BackBuffer + y * dst.BackBufferStride, srcData.Scan0 + y * srcData.Stride,
                    Math.Min(dst.BackBufferStride, srcData.Stride));
            }
            dst.AddDirtyRect(new System.Windows.Int32Rect(0, 0, src.Width, src.Height));
            dst.Unlock();
            src.UnlockBits(srcData);
        }
        
        /// <summary>
        /// Uses the same handle-based conversion as CreateBitmapSource but wraps the result in a
        /// new Image control. If the conversion throws, the exception propagates and no control is
        /// returned.
        /// </summary>
        internal static WpfImage BitmapToControlsImage(System.Drawing.Bitmap original)
        {
            IntPtr hBitmapSource = original.GetHbitmap();
            var image = new WpfImage();
            try
            {
                image.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmapSource,
                        IntPtr.Zero,
                        System.Windows.Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions()
                        );
            }
            finally
            {
                DeleteObject(hBitmapSource);
            }
            return image;
        }

        /// <summary>
        /// Drawing.Bitmap -> BitmapSource
        /// 
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        internal static BitmapSource BitmapToBitmapSource(this System.Drawing.Bitmap bitmap)
        {
            // Locking with Format32bppArgb makes GDI+ present the pixels in that format whatever
            // the bitmap's stored format is, so the stride is width × 4 bytes.
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(
                new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // Format32bppArgb lays its bytes out in memory as B, G, R, A, which is the Bgra32
            // layout, so no channel swap is needed. The buffer size is stride × height; for
            // example, 10×5 px gives 40 × 5 = 200 bytes. The bits are unlocked only after Create
            // returns.
            try
            {
                // Bgra32を使用してBitmapSourceを生成する
                return System.Windows.Media.Imaging.BitmapSource.Create(
                    bitmapData.Width,
                    bitmapData.Height,
                    bitmap.HorizontalResolution,
                    bitmap.VerticalResolution,
                    System.Windows.Media.PixelFormats.Bgra32,
                    null,
                    bitmapData.Scan0,
                    bitmapData.Stride * bitmapData.Height, // Bgra32は4バイト/ピクセル
                    bitmapData.Stride);
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// Does the same handle-based conversion as CreateBitmapSource, typed as ImageSource.
        /// </summary>
        internal static ImageSource BitmapToImageSource(System.Drawing.Bitmap original)
        {
            IntPtr hBitmapSource = original.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmapSource,
                        IntPtr.Zero,
                        System.Windows.Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions()
                        );
            }
            finally
            {
                DeleteObject(hBitmapSource);
            }
        }
        /// <summary>
        /// Returns the name of the first signature that is a prefix of imageBytes, checking jpg,
        /// then png, then bmp, or null when none matches. An input shorter than a signature cannot
        /// match it, so an empty array yields null.
        /// </summary>
        public static string? GetImageTypeName(byte[] imageBytes)
        {
            var SIGNATURE = new[]
            {
            new
            {
                Name = "jpg",
                Bytes     = new byte[] { 0xFF, 0xD8 },
            },
            new
            {
                Name          = "png",
                Bytes     = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 },
            },
            new
            {
                Name          = "bmp",
                Bytes         = new byte[] { 66, 77 },
            }
        };
            foreach (var signature in SIGNATURE)
            {
                var Match = true;
                for (int i = 0; i < signature.Bytes.Length; i++)
                {
                    // The length test comes first, so a short input ends the comparison instead of
                    // indexing past its end.
                    if ((i >= imageBytes.Length) || (imageBytes[i] != signature.Bytes[i]))
                    {
                        Match = false;
                        break;
                    }
                }
                if (Match)
                {
                    return signature.Name;
                }
            }
            return null;
        }
    }
}
