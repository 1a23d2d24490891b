/*
 * Fails when the integer is below Limit.Minimum. int.TryParse uses the current culture and the
 * integer style, so "2.5" or "1,000" is reported as not a number.
 */
using System.Globalization;
using System.Windows.Controls;

namespace EvsaRio.WPF.Validation
{
    public class IntBellowMaximumValidationRule : ValidationRule
    {
        public IntLimit Limit { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || Limit == null)
                return new ValidationResult(false, "Value is null.");

            var i = 0;
            if (!int.TryParse(value.ToString(), out i))
                return new ValidationResult(false, "Value is not a number.");

            // A value equal to the minimum passes.
            if (i < Limit.Minimum)
                return new ValidationResult(false, "Maximum value is greater than minimum .");

            return ValidationResult.ValidResult;
        }
    }
}
