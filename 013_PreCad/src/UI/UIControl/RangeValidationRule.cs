using System.Globalization;
using System.Windows.Controls;

namespace PreCad.UI.UIControl
{
    /// <summary>
    /// Accepts text that is a whole number from Min to Max; the up-down controls keep their limits
    /// here, so the buttons and the typed text obey the same range.
    /// </summary>
    public class RangeValidationRule : ValidationRule
    {
        public int Min { get; set; } = int.MinValue;

        public int Max { get; set; } = int.MaxValue;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!int.TryParse(value?.ToString(), NumberStyles.Integer, cultureInfo, out var i))
            {
                return new ValidationResult(false, "Please input an integer.");
            }
            if (i < Min || i > Max)
            {
                return new ValidationResult(false, $"Please input a value from {Min} to {Max}.");
            }
            return ValidationResult.ValidResult;
        }
    }
}
