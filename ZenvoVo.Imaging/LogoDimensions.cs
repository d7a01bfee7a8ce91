namespace ZenvoVo.Imaging
{
    public class LogoDimensions
    {
        public LogoDimensions(int widthDots, int height)
        {
            WidthDots = widthDots;
            Height = height;
        }

        public int WidthDots { get; }

        public int Height { get; }

        /// <summary>
        /// Size of the 1-bit raster: each row is padded to whole bytes, so 10 dots wide and 3 high
        /// take 2 * 3 = 6 bytes.
        /// </summary>
        public int SizeInBytes => (WidthDots + 7) / 8 * Height;
    }
}
