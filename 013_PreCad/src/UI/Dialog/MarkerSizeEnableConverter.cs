/*
 * Converts a bound value to true unless its string form is "dot"; converting back is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PreCad.UI.Dialog
{
    [ValueConversion(typeof(string), typeof(bool))]
    class MarkerSizeEnableConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is compared by its ToString text, so any non-"dot" value enables the
            // control.
            return value.ToString() != "dot";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Not Implemented");
        }
    }
}
