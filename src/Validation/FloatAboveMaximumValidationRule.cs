/*
 * FloatLimit carries the bindable float bounds that the float validation rules read. This rule
 * fails when the entered number is above Limit.Maximum. A missing value or a missing Limit also
 * fails.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace EvsaRio.WPF.Validation
{
    public class FloatLimit : DependencyObject
    {
        /// <summary>
        /// The defaults cover the full float range, so a bound that is never set never rejects a
        /// value.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(float), typeof(FloatLimit), new FrameworkPropertyMetadata(float.MinValue));
        public float Minimum
        {
            get => (float)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(float), typeof(FloatLimit), new FrameworkPropertyMetadata(float.MaxValue));
        public float Maximum
        {
            get => (float)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
    }

    public class FloatAboveMaximumValidationRule : ValidationRule
    {
        public FloatLimit Limit { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || Limit == null)
                return new ValidationResult(false, "Value is null.");

            // Commas become dots before an invariant parse. So "2,5" reads as 2.5, and "1,234"
            // reads as 1.234 rather than one thousand.
            var valueStr = value.ToString().Replace(',', '.');
            float i = 0;
            if (!float.TryParse(valueStr, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out i))
                return new ValidationResult(false, "Value is not a number.");

            // A value equal to the maximum passes.
            if (i > Limit.Maximum)
                return new ValidationResult(false, "Minimum value is greater than maximum.");

            return ValidationResult.ValidResult;
        }
    }
}
