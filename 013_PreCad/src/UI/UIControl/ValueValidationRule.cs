/*
 * Rejects a bound value when the supplied check function returns a message for it, using that
 * message as the error text. A null return means the value passes.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace PreCad.UI.UIControl
{
    public class ValueValidationRule : ValidationRule
    {
        private readonly Func<double, string> doubleValidator;

        public ValueValidationRule(Func<double, string> doubleValidator)
        {
            this.doubleValidator = doubleValidator;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if(value is double d1 && this.doubleValidator!=null)
            {
                string err = doubleValidator(d1);
                if (err != null) return new ValidationResult(false, err);
            }
            // Non-double values, and any value when no check function was given, always pass.
            return new ValidationResult(true, null);
        }
    }
}
