/*
 * IntLimit carries the bindable integer bounds for the integer rules.
 * IntAboveMaximumValidationRule fails when a parsed integer is above Limit.Maximum. A null value
 * or a missing Limit fails first.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaRio.WPF.Validation
{
    public class IntLimit : DependencyObject
    {
        /// <summary>
        /// The defaults span the whole int range, so a bound that is never set never rejects a
        /// value.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(int), typeof(IntLimit), new FrameworkPropertyMetadata(int.MinValue));
        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(int), typeof(IntLimit), new FrameworkPropertyMetadata(int.MaxValue));
        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
    }

    public class IntAboveMaximumValidationRule : ValidationRule
    {
        public IntLimit Limit { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (value == null || Limit == null)
                return new ValidationResult(false, "Value is null.");

            var i = 0;
            // Plain int.TryParse with the current culture: decimals and group separators fail as
            // not a number.
            if (!int.TryParse(value.ToString(), out i))
                return new ValidationResult(false, "Value is not a number.");

            // A value equal to the maximum passes.
            if (i > Limit.Maximum)
                return new ValidationResult(false, "Minimum value is greater than maximum.");

            return ValidationResult.ValidResult;
        }
    }
}
