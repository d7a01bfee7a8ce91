/*
 * Supplies XAML with the values of an enum type, leaving out any member named Invalid. The
 * EnumType setter rejects non-enum types up front, and ProvideValue builds the array; a nullable
 * enum gets one extra leading element.
 */
using System;
using System.Linq;
using System.Windows.Markup;

namespace Reliance.NET.UI
{
    public class EnumBindingSourceExtension : MarkupExtension
    {
        private Type? _enumType;

        public Type? EnumType
        {
            get { return this._enumType; }
            set
            {
                if (value == this._enumType)
                {
                    return;
                }
                if (null != value)
                {
                    // A nullable enum passes, because its underlying type is what gets checked.
                    Type type = Nullable.GetUnderlyingType(value) ?? value;
                    if (!type.IsEnum)
                    {
                        throw new ArgumentException("Type must be for an Enum.");
                    }
                }
                this._enumType = value;
            }
        }

        public EnumBindingSourceExtension()
        {
        }

        public EnumBindingSourceExtension(Type enumType)
        {
            this.EnumType = enumType;
        }

        public override object? ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == this._enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            Type? actualEnumType = Nullable.GetUnderlyingType(this._enumType) ?? this._enumType;
            // Members are matched by their ToString text.
            Array enumValues = Enum.GetValues(actualEnumType).Cast<Enum>().Where(e => !e.ToString().Equals("Invalid")).ToArray();

            // Filter out Invalid enum value

            if (actualEnumType == this._enumType)
                return enumValues;

            // The extra first slot holds the enum's zero value: with A = 0 and B = 1, a nullable
            // type yields A, A, B.
            Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
    }
}
