/*
 * When an enum is converted to a string, this converter shows the member's DescriptionAttribute
 * text; every other target type goes to EnumConverter.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Reliance.NET.UI
{
    public class EnumDescriptionConverter : EnumConverter
    {
        public EnumDescriptionConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string))
                return base.ConvertTo(context, culture, value, destinationType);

            if (value == null)
                return "";

            // A value whose name is not a single member has no matching field, so it gives "".
            // Examples are an undefined 5 or a flags combination such as "Read, Write".
            var fi = value.GetType().GetField(value.ToString());
            if (fi == null)
            {
                return "";
            }
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                return value.ToString();
            }

            // Only the first attribute is read, and an empty description falls back to the member
            // name.
            var actual = attributes.First().Description;
            if (!string.IsNullOrEmpty(actual))
                return actual;

            return value.ToString();
        }
    }
}
