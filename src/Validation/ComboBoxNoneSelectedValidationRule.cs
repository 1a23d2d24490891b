/*
 * Fails only for a null value, as when nothing is selected; any non-null selection passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace EvsaRio.WPF.Validation
{
    public class ComboBoxNoneSelectedValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                return new ValidationResult(false, "Selection cannot be empty.");

            return ValidationResult.ValidResult;
        }
    }
}
