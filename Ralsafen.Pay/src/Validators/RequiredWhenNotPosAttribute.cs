/*
 * Applies the same emptiness rules as RequiredWhenAttribute. The condition here is that the named
 * property holds a FiscalPrinterFamily whose Id, cast to int, is 100 or less.
 */
using Ralsafen.Payment.Data.Entities;
using System.ComponentModel.DataAnnotations;

namespace Ralsafen.Pay.Validators
{
    public class RequiredWhenNotPosAttribute : ValidationAttribute
    {
        public RequiredWhenNotPosAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (validationContext.ObjectInstance is object model)
            {
                // A missing property, a null value or a value that is not a FiscalPrinterFamily
                // passes. Example: a family with Id 5 makes the field required, while Id 101 lets
                // it stay empty.
                if (model.GetType().GetProperty(PropertyName)?.GetValue(model) is FiscalPrinterFamily family
                    && (int)family.Id <= 100)
                {
                    return value switch
                    {
                        null => new ValidationResult(ErrorMessage),
                        string s when string.IsNullOrWhiteSpace(s) => new ValidationResult(ErrorMessage),
                        int i when i == 0 => new ValidationResult(ErrorMessage),
                        _ => ValidationResult.Success
                    };
                }
            }
            return ValidationResult.Success;
        }
    }
}
