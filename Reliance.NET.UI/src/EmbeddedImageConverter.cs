/*
 * Turns a Bitmap into a byte array through System.Drawing's ImageConverter, after passing the
 * image argument to Ensure.IsNotNull.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ZenvoVo.Core;
using ImageConverter=System.Drawing.ImageConverter;

namespace Reliance.NET.UI
{
    public static class EmbeddedImageConverter
    {
        public static byte[] ToByteArray(Bitmap image)
        {
            Ensure.IsNotNull("image", image);

            ImageConverter converter = new ImageConverter();
            return ((byte[])converter.ConvertTo(image, typeof(byte[])));
        }
    }
}
