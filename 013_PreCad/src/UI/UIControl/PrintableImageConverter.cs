/*
 * Turns a bool into a print-on or print-off icon loaded from the application's resources, for
 * one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;


namespace PreCad.UI.UIControl
{

    [ValueConversion(typeof(bool), typeof(Image))]

    internal class PrintableImageConverter : IValueConverter

    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields no image.
            if (value is null)
            {
                return null;
            }

            // Any non-null value that is not a bool makes this cast throw.
            if ((bool)value)
            {
                return new BitmapImage(new System.Uri("pack://application:,,,/Resources/Print_16x.png"));
            }

            return new BitmapImage(new System.Uri("pack://application:,,,/Resources/PrintOff_16x.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back is not supported, so bindings using this converter must not write to
            // their source.
            throw new NotImplementedException();
        }
    }
}
