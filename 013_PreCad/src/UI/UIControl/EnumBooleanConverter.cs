using System;
using System.Globalization;
using System.Windows.Data;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// Checks an enum value against the member named by the converter parameter: for a [Flags]
    /// enum whether that flag is set (snap toggles), otherwise whether the value is that member
    /// (radio buttons). Back from a checked box it gives the member; for flags and for an unchecked
    /// box it leaves the source alone, the command behind the button making the change.
    /// </summary>
    /// <example>
    /// <code>IsChecked="{Binding LayerVisibility, Converter={StaticResource EnumBooleanConverter}, ConverterParameter=Gray}"</code>
    /// </example>
    internal class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not Enum e || parameter is not string name)
            {
                return false;
            }
            var member = (Enum)Enum.Parse(e.GetType(), name);
            if (e.GetType().IsDefined(typeof(FlagsAttribute), false))
            {
                return e.HasFlag(member);
            }
            return e.Equals(member);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is true && parameter is string name && targetType.IsEnum && !targetType.IsDefined(typeof(FlagsAttribute), false))
            {
                return Enum.Parse(targetType, name);
            }
            return Binding.DoNothing;
        }
    }
}
