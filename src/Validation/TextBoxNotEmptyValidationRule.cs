/*
 * Passes only a non-empty string. Null, an empty string or any non-string value fails, while
 * whitespace such as " " passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace EvsaRio.WPF.Validation
{
    public class TextBoxNotEmptyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string strText = value as string;
            if (!string.IsNullOrEmpty(strText) && strText.Length > 0)
                return ValidationResult.ValidResult;
            return new ValidationResult(false, "Value cannot be empty.");
        }
    }
}
