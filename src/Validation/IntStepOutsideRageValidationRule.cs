/*
 * Rejects an integer step larger than its limit's Maximum minus Minimum. For example, bounds 0 and
 * 10 allow steps up to 10.
 */
using System.Globalization;
using System.Windows.Controls;

namespace EvsaRio.WPF.Validation
{
    public class IntStepOutsideRageValidationRule : ValidationRule
    {
        public IntLimit Limit { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || Limit == null)
                return new ValidationResult(false, "Value is null.");

            var i = 0;
            if (!int.TryParse(value.ToString(), out i))
                return new ValidationResult(false, "Value is not a number.");

            // Widening to long keeps the default span, 4294967295, from overflowing int.
            if (((long)Limit.Maximum - Limit.Minimum) < i)
                return new ValidationResult(false, "Step value is outside a valid range.");

            return ValidationResult.ValidResult;
        }
    }
}
