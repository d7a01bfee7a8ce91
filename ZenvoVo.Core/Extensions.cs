using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace ZenvoVo.Core
{
    public static class Extensions
    {
        /// <summary>
        /// Gets the display name of an enum value: its EnumMember value, else its Description,
        /// else the member name. A value that is no single member gives its ToString().
        /// </summary>
        public static string GetEnumName(this Enum e)
        {
            var field = e.GetType().GetField(e.ToString());
            if (field == null)
                return e.ToString();

            return field.GetCustomAttribute<EnumMemberAttribute>()?.Value
                ?? field.GetCustomAttribute<DescriptionAttribute>()?.Description
                ?? field.Name;
        }

        /// <summary>
        /// Plain form of <see cref="GetEnumName(Enum)"/> for callers that import this class with
        /// "using static".
        /// </summary>
        public static string GetEnumName<T>(T e) where T : Enum
        {
            return e.GetEnumName();
        }

        /// <summary>
        /// Gets each non-zero flag that is set in a flags value.
        /// </summary>
        public static IEnumerable<Enum> GetFlags(this Enum e)
        {
            return Enum.GetValues(e.GetType()).Cast<Enum>()
                .Where(f => Convert.ToUInt64(f) != 0 && e.HasFlag(f));
        }

        public static bool IsASCII(this string s)
        {
            return s != null && s.All(c => c <= 0x7F);
        }

        public static byte[] ToByteArray(this string s, Format.ByteConversionTypes type)
        {
            switch (type)
            {
                case Format.ByteConversionTypes.CType:
                    return Encoding.ASCII.GetBytes(s + '\0');
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        /// <summary>
        /// Copies length bytes from start; throws when the range is outside the data.
        /// </summary>
        public static byte[] Slice(this byte[] data, int start, int length)
        {
            var ret = new byte[length];
            Array.Copy(data, start, ret, 0, length);
            return ret;
        }

        public static byte[] Concat(this byte[] a, byte[] b)
        {
            var ret = new byte[a.Length + b.Length];
            a.CopyTo(ret, 0);
            b.CopyTo(ret, a.Length);
            return ret;
        }

        public static string ByteArrayToASCIIString(this byte[] data)
        {
            return Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// Reads up to four bytes, most significant first.
        /// </summary>
        public static uint BigEndianToUint(this byte[] data)
        {
            if (data.Length > 4)
                throw new ArgumentException("At most four bytes fit in a uint", nameof(data));

            return data.Aggregate(0u, (acc, b) => (acc << 8) | b);
        }

        public static int BigEndianToInt(this byte[] data)
        {
            return (int)data.BigEndianToUint();
        }
    }
}
