using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using PreCad.Utility;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// Shows a System.Drawing.Bitmap of the resources in WPF, for example
    /// <c>Source="{Binding Source={x:Static p:Resources.Save_16x}, Converter={StaticResource BitmapImageSourceConverter}}"</c>.
    /// </summary>
    [ValueConversion(typeof(System.Drawing.Bitmap), typeof(ImageSource))]
    internal class BitmapImageSourceConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing bitmap gives no image.
            return value is System.Drawing.Bitmap bitmap ? BitmapUtility.BitmapToImageSource(bitmap) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: an image cannot be turned back into a resource bitmap.
            throw new NotSupportedException();
        }
    }
}
