using ZenvoVo.Core;

namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// The codes that pause (Xoff) and resume (Xon) the host under software flow control.
    /// </summary>
    public class XonXoffConfiguration : IParseable
    {
        public byte Xon { get; set; }
        public byte Xoff { get; set; }

        /// <summary>
        /// The standard codes DC1 (0x11) and DC3 (0x13).
        /// </summary>
        public static XonXoffConfiguration Default => new() { Xon = 0x11, Xoff = 0x13 };

        public byte[] Serialize()
        {
            return new[] { Xon, Xoff };
        }

        internal class XonXoffConfigurationParser : BaseModelParser<XonXoffConfiguration>
        {
            public override XonXoffConfiguration Parse(byte[] data)
            {
                if (data is null || data.Length != 2)
                    return null;

                return new XonXoffConfiguration { Xon = data[0], Xoff = data[1] };
            }
        }
    }
}
