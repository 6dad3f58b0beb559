/*
 * Markup extension that gives XAML an array of an enum's values, for example as a list source.
 * EnumType must name an enum or a nullable enum; for a nullable enum the array gets one extra
 * leading slot.
 */
using System;
using System.Windows.Markup;

namespace Ralsafen.Pay.MarkupExtensions;

public class EnumBindingSourceExtension : MarkupExtension
{
    private Type _enumType;
    public Type EnumType
    {
        get { return _enumType; }
        // Null is accepted and clears the type, any non-enum type throws, and setting the same
        // type again does nothing.
        set
        {
            if (value != _enumType)
            {
                if (null != value)
                {
                    Type enumType = Nullable.GetUnderlyingType(value) ?? value;
                    if (enumType.IsEnum == false)
                        throw new ArgumentException("Type must be for an Enum.");
                }

                _enumType = value;
            }
        }
    }

    public EnumBindingSourceExtension() { }
    public EnumBindingSourceExtension(Type enumType)
    {
        EnumType = enumType;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        if (null == _enumType)
            throw new InvalidOperationException("The EnumType must be specified.");

        Type actualEnumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
        Array enumValues = Enum.GetValues(actualEnumType);
        if (actualEnumType == _enumType)
            return enumValues;

        // For E? with members A, B and C, the result is an E array of four: slot 0 keeps E's
        // default value, followed by A, B and C.
        Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
        enumValues.CopyTo(tempArray, 1);
        return tempArray;
    }
}
