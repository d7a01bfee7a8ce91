/*
 * Lists the dotline heights that can be selected, as fractions of an inch, with a type converter
 * attached for turning a value into text.
 */
using ZenvoVo.Reliance.Configuration;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Reliance.NET.UI.Models
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum DotlineInches
    {
        /// <summary>
        /// EnumMember sets the text used when data-contract serializers write the value, so
        /// Height16th is written as 1/16". Declaration order gives the numbers 0 to 6, so
        /// Height16th is 0 and Height4th is 6.
        /// </summary>
        [EnumMember(Value = "1/16\"")]
        Height16th,
        [EnumMember(Value = "1/14\"")]
        Height14th,
        [EnumMember(Value = "1/12\"")]
        Height12th,
        [EnumMember(Value = "1/10\"")]
        Height10th,
        [EnumMember(Value = "1/8\"")]
        Height8th,
        [EnumMember(Value = "1/6\"")]

        Height6th,
        [EnumMember(Value = "1/4\"")]
        Height4th,
    }
}
