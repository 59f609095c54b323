/*
 * Converts a packed int color to a CadColor for a binding, and converts a CadColor back to its
 * int.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PreCad.Shape.Style;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// int 値と CadColor とを相互変換するクラス
    /// </summary>
    [ValueConversion(typeof(int), typeof(CadColor))]
    internal class CadColorConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source passes through as null.
            if (value == null)
            {
                return null;
            }
            return CadColor.FromColor((int)value);
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Unchecked is needed because 0xFF000000 is larger than int.MaxValue. The result
                // is fully opaque black as a packed ARGB int.
                return unchecked((int)0xFF000000);
            }
            return ((CadColor)value).Color;
        }
    }
}
