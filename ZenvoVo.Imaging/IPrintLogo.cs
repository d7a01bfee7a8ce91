using System.Drawing;

namespace ZenvoVo.Imaging
{
    public interface IPrintLogo
    {
        LogoDimensions Dimensions { get; }

        Bitmap ImageData { get; }

        void Save(string path);

        /// <summary>
        /// The printer's 1-bit raster: rows top to bottom, each row ceil(WidthDots / 8) bytes, most
        /// significant bit = leftmost pixel, bit set = black (printed) dot.
        /// </summary>
        byte[] ToRaster();
    }
}
