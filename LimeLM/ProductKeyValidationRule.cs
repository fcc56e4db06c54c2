using System.Globalization;
using System.Windows.Controls;
using Localization;

namespace LimeLM
{
    /// <summary>
    /// Checks a product key typed into a field: an empty field is not an error yet; any other text must be
    /// a key the licensing library accepts.
    /// </summary>
    public class ProductKeyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string productKey = (value as string)?.Trim();
            if (string.IsNullOrEmpty(productKey) || LimeLMProvider.Instance?.IsProductKeyValid(productKey) == true)
            {
                return ValidationResult.ValidResult;
            }
            return new ValidationResult(false, Hedge.LicenseErrorInvalidKey);
        }
    }
}
