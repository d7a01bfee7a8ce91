using ZenvoVo.Core;
using System;
using System.ComponentModel;
using System.Globalization;

namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// Shows an enum value by its EnumMember or Description text instead of its member name.
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum e)
                return e.GetEnumName();

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
