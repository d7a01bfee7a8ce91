using ZenvoVo.Core;

namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// The font sizes, by characters per inch.
    /// </summary>
    public enum RelianceFontSizes : byte
    {
        CPI11 = 0,
        CPI15 = 1,
        CPI20 = 2,
    }

    /// <summary>
    /// The font the printer starts with: its size, which font ('A' or 'B') and the codepage.
    /// </summary>
    public class FontConfiguration : IParseable
    {
        public RelianceFontSizes FontSize { get; set; }
        public char FontWhich { get; set; } = 'A';
        public ushort CodePage { get; set; }

        public byte[] Serialize()
        {
            return new[] { (byte)FontSize, (byte)FontWhich, (byte)(CodePage >> 8), (byte)CodePage };
        }

        internal class FontConfigurationParser : BaseModelParser<FontConfiguration>
        {
            public override FontConfiguration Parse(byte[] data)
            {
                if (data is null || data.Length != 4)
                    return null;

                return new FontConfiguration { FontSize = (RelianceFontSizes)data[0], FontWhich = (char)data[1], CodePage = (ushort)((data[2] << 8) | data[3]) };
            }
        }
    }
}
