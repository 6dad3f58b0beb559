/*
 * Makes a property required only when another property of the same object, named by PropertyName,
 * equals Value. When it does, null, a blank string or an int 0 fails with ErrorMessage, and any
 * other value passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralsafen.Pay.Validators
{
    public class RequiredWhenAttribute : ValidationAttribute
    {
        public RequiredWhenAttribute(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }

        public string PropertyName { get; }
        public object Value { get; }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (validationContext.ObjectInstance is object model)
            {
                // A missing property gives null, and Value.Equals(null) is false, so the check
                // passes. Value is dereferenced here and must not be null.
                object dependentValue = model.GetType().GetProperty(PropertyName)?.GetValue(model);
                if (Value.Equals(dependentValue))
                {
                    // Example: with RequiredWhen("Kind", 1) and Kind equal to 1, an int 0 fails. A
                    // long or double 0 passes, because only int is matched.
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
