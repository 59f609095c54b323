/*
 * Converts a CadLineWidth to its display string, and converts text back to a CadLineWidth. Going
 * back, the text is first matched against the UI line width list, then parsed as a number, and
 * otherwise falls back to the list's first entry.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PreCad.Shape.Style;
using PreCad.ViewModel;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// CadLineWidth と文字列とを相互に変換するクラスです
    /// </summary>
    [ValueConversion(typeof(CadLineWidth), typeof(string))]
    internal class CadLineWidthConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            return ((CadLineWidth)value).ToString();
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The match compares ToString results, so text such as a listed width returns that
            // same list instance, not a new object.
            CadLineWidth? item = LineWidthManager.LineWidthListForUI.Find(x => x.ToString() == value.ToString());

            if (item != null)
            {
                return item;
            }

            // float.TryParse without a provider uses the current culture, not the culture
            // argument. A typed value that is not in the list, such as "0.7", becomes a new
            // CadLineWidth.
            if (float.TryParse(value.ToString(), out float visualPx))
            {
                return new CadLineWidth(visualPx, 0);
            }
            // Text that matches no entry and is not a number, such as "abc", yields the first
            // listed width.
            return LineWidthManager.LineWidthListForUI[0];
        }
    }
}
