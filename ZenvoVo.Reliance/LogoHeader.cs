using ZenvoVo.Core;

namespace ZenvoVo.Reliance
{
    /// <summary>
    /// A slot of the printer's logo bank: which slot, the logo's size in dots and its raster size
    /// in bytes (0 for an empty slot).
    /// </summary>
    public class LogoHeader
    {
        public int Index { get; internal set; }
        public int WidthDots { get; internal set; }
        public int Height { get; internal set; }
        public uint Size { get; internal set; }

        /// <summary>
        /// Reads width and height (two bytes each) and size (four bytes), most significant first.
        /// </summary>
        internal class LogoHeaderParser : BaseModelParser<LogoHeader>
        {
            public override LogoHeader Parse(byte[] data)
            {
                if (data is null || data.Length != 8)
                    return null;

                return new LogoHeader
                {
                    WidthDots = data.Slice(0, 2).BigEndianToInt(),
                    Height = data.Slice(2, 2).BigEndianToInt(),
                    Size = data.Slice(4, 4).BigEndianToUint(),
                };
            }
        }
    }
}
