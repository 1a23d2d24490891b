/*
 * Fails when the parsed number is below Limit.Minimum; a value equal to the minimum passes.
 * Parsing turns commas into dots and uses the invariant culture, as in the float maximum rule.
 */
using System.Globalization;
using System.Windows.Controls;

namespace EvsaRio.WPF.Validation
{
    public class FloatBellowMaximumValidationRule : ValidationRule
    {
        public FloatLimit Limit { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A missing limit is reported with the same message as a null value.
            if (value == null || Limit == null)
                return new ValidationResult(false, "Value is null.");

            var valueStr = value.ToString().Replace(',', '.');
            float i = 0;
            if (!float.TryParse(valueStr, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out i))
                return new ValidationResult(false, "Value is not a number.");

            if (i < Limit.Minimum)
                return new ValidationResult(false, "Maximum value is greater than minimum .");

            return ValidationResult.ValidResult;
        }
    }
}
