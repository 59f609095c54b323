/*
 * A one-way binding converter that turns a bool into a monitor-on or monitor-off icon loaded from
 * the application's Resources pack URIs. A null input gives null, and ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using Image = System.Drawing.Image;

namespace PreCad.UI.UIControl
{
    [ValueConversion(typeof(bool), typeof(System.Windows.Controls.Image))]
    class VisibleImageConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;

            // Any value that is neither null nor a bool makes this cast throw. Each call creates a
            // new BitmapImage.
            bool b = (bool)value;
            if (b)
            {
                //Monitor_16x.png
                return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Monitor_16x.png"));
            }
            else
            {
                //MonitorOff_16x.png
                return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/MonitorOff_16x.png"));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
