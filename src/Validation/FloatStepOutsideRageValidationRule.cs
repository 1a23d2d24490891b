/*
 * Rejects a step larger than the span between its limit's minimum and maximum. With bounds 1 and
 * 5, a step of 4 passes and 4.5 fails.
 */
using System.Globalization;
using System.Windows.Controls;

namespace EvsaRio.WPF.Validation
{
    public class FloatStepOutsideRageValidationRule : ValidationRule
    {
        public FloatLimit Limit { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || Limit == null)
                return new ValidationResult(false, "Value is null.");

            var valueStr = value.ToString().Replace(',', '.');
            float i = 0;
            if (!float.TryParse(valueStr, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out i))
                return new ValidationResult(false, "Value is not a number.");

            // With the default limits, float.MaxValue minus float.MinValue overflows to infinity,
            // so no step fails.
            if ((Limit.Maximum - Limit.Minimum) < i)
                return new ValidationResult(false, "Step value is outside a valid range.");

            return ValidationResult.ValidResult;
        }
    }
}
