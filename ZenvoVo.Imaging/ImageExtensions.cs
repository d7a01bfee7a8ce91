using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ZenvoVo.Imaging
{
    public static class ImageExtensions
    {
        /// <summary>
        /// The image as PNG file bytes (lossless, so the pixels survive a reload).
        /// </summary>
        public static byte[] ToByteArray(this Image img)
        {
            using (var stream = new MemoryStream())
            {
                img.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public static string ToBase64String(this Image img)
        {
            return Convert.ToBase64String(img.ToByteArray());
        }
    }
}
