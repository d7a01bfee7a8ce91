using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using ZenvoVo.Core;

namespace ZenvoVo.Imaging
{
    /// <summary>
    /// A logo held as a 32-bit ARGB bitmap that this object owns: every operation replaces it with
    /// a new bitmap and disposes the old one.
    /// </summary>
    public class BasePrintLogo : IPrintLogo
    {
        private const int Black = unchecked((int)0xFF000000);
        private const int White = unchecked((int)0xFFFFFFFF);

        private Bitmap _image;

        /// <summary>
        /// Reads an image file (PNG, BMP, JPEG, GIF...). The pixels are copied, so nothing keeps the
        /// file's stream open.
        /// </summary>
        public BasePrintLogo(BinaryFile file)
        {
            Ensure.IsNotNull(nameof(file), file);

            using (var stream = new MemoryStream(file.GetData()))
            using (var image = Image.FromStream(stream))
            {
                _image = new Bitmap(image);
            }
        }

        /// <summary>
        /// Like BasePrintLogo(file), then scaled down, keeping the aspect ratio, to fit maxWidth by
        /// maxHeight. A limit of 0 or less leaves that side free; a smaller image keeps its size.
        /// </summary>
        public BasePrintLogo(BinaryFile file, int maxWidth, int maxHeight) : this(file)
        {
            var width = _image.Width;
            var height = _image.Height;
            var scale = Math.Min(
                maxWidth > 0 ? (double)maxWidth / width : 1,
                maxHeight > 0 ? (double)maxHeight / height : 1);

            if (scale < 1)
            {
                Resize(new Size(
                    Math.Max(1, (int)Math.Round(width * scale)),
                    Math.Max(1, (int)Math.Round(height * scale))));
            }
        }

        private BasePrintLogo(Bitmap image)
        {
            _image = image;
        }

        public LogoDimensions Dimensions => new LogoDimensions(_image.Width, _image.Height);

        /// <summary>
        /// The logo's own bitmap: Resize, ApplyDithering and ApplyColorInversion dispose it, so a
        /// caller keeping the image past them should clone it.
        /// </summary>
        public Bitmap ImageData => _image;

        public static BasePrintLogo NewFromBase64String(string s)
        {
            Ensure.IsNotNull(nameof(s), s);

            return new BasePrintLogo(BinaryFile.From(Convert.FromBase64String(s)));
        }

        /// <summary>
        /// Builds a black and white logo from the printer's raster (see IPrintLogo.ToRaster). Bytes
        /// past the last row, such as packet padding, are ignored.
        /// </summary>
        public static BasePrintLogo FromRaster(byte[] raster, int widthDots, int height)
        {
            Ensure.IsNotNull(nameof(raster), raster);

            var size = new LogoDimensions(widthDots, height).SizeInBytes;
            if (widthDots <= 0 || height <= 0 || raster.Length < size)
            {
                throw new ArgumentException(
                    $"A {widthDots}x{height} logo needs {size} raster bytes, got {raster.Length}");
            }

            var rowBytes = (widthDots + 7) / 8;
            var pixels = new int[widthDots * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < widthDots; x++)
                {
                    var isDot = (raster[y * rowBytes + x / 8] & (0x80 >> (x % 8))) != 0;
                    pixels[y * widthDots + x] = isDot ? Black : White;
                }
            }

            return new BasePrintLogo(FromPixels(pixels, widthDots, height));
        }

        public void Resize(Size size)
        {
            var resized = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);

            using (var graphics = Graphics.FromImage(resized))
            using (var edges = new ImageAttributes())
            {
                // Mirrored edges keep the border pixels from fading into transparency.
                edges.SetWrapMode(WrapMode.TileFlipXY);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(
                    _image,
                    new Rectangle(0, 0, size.Width, size.Height),
                    0, 0, _image.Width, _image.Height,
                    GraphicsUnit.Pixel,
                    edges);
            }

            Replace(resized);
        }

        /// <summary>
        /// Makes every pixel opaque black or white: grey (transparency shown over white) below level
        /// becomes black. The error diffusion algorithms add to each grey the shares of its
        /// neighbours' errors (the grey less the 0 or 255 it became) before comparing.
        /// </summary>
        public void ApplyDithering(DitherAlgorithms algorithm, byte level)
        {
            var (taps, divisor) = Kernel(algorithm);
            var width = _image.Width;
            var height = _image.Height;
            var pixels = ReadPixels(_image);
            var grey = new float[pixels.Length];
            for (var i = 0; i < pixels.Length; i++)
            {
                grey[i] = Grey(pixels[i]);
            }

            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var i = y * width + x;
                    var isBlack = grey[i] < level;
                    pixels[i] = isBlack ? Black : White;
                    var error = (grey[i] - (isBlack ? 0 : 255)) / divisor;

                    for (var t = 0; t < taps.Length; t += 3)
                    {
                        int nx = x + taps[t], ny = y + taps[t + 1];
                        if (nx >= 0 && nx < width && ny < height)
                        {
                            grey[ny * width + nx] += error * taps[t + 2];
                        }
                    }
                }
            }

            Replace(FromPixels(pixels, width, height));
        }

        /// <summary>
        /// Swaps light and dark: each pixel, shown over white, gets its colour's complement and
        /// becomes opaque, so transparent areas turn black.
        /// </summary>
        public void ApplyColorInversion()
        {
            var pixels = ReadPixels(_image);
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = ~OverWhite(pixels[i]) | Black;
            }

            Replace(FromPixels(pixels, _image.Width, _image.Height));
        }

        public void Save(string path)
        {
            _image.Save(path, ImageFormat.Png);
        }

        /// <summary>
        /// A pixel darker than mid-grey (transparency shown over white) is a printed dot.
        /// </summary>
        public byte[] ToRaster()
        {
            var width = _image.Width;
            var rowBytes = (width + 7) / 8;
            var raster = new byte[Dimensions.SizeInBytes];
            var pixels = ReadPixels(_image);
            for (var i = 0; i < pixels.Length; i++)
            {
                if (Grey(pixels[i]) < 128)
                {
                    int x = i % width, y = i / width;
                    raster[y * rowBytes + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            }

            return raster;
        }

        /// <summary>
        /// Error shares as (dx, dy, weight) triples towards pixels not yet visited, and the sum the
        /// weights are divided by. Atkinson passes on only 6/8 of the error.
        /// </summary>
        private static (int[] Taps, int Divisor) Kernel(DitherAlgorithms algorithm)
        {
            switch (algorithm)
            {
                case DitherAlgorithms.Threshold:
                    return (new int[0], 1);
                case DitherAlgorithms.FloydSteinberg:
                    return (new[] { 1, 0, 7, -1, 1, 3, 0, 1, 5, 1, 1, 1 }, 16);
                case DitherAlgorithms.Atkinson:
                    return (new[] { 1, 0, 1, 2, 0, 1, -1, 1, 1, 0, 1, 1, 1, 1, 1, 0, 2, 1 }, 8);
                case DitherAlgorithms.JarvisJudiceNinke:
                    return (new[] { 1, 0, 7, 2, 0, 5, -2, 1, 3, -1, 1, 5, 0, 1, 7, 1, 1, 5, 2, 1, 3,
                        -2, 2, 1, -1, 2, 3, 0, 2, 5, 1, 2, 3, 2, 2, 1 }, 48);
                case DitherAlgorithms.Stucki:
                    return (new[] { 1, 0, 8, 2, 0, 4, -2, 1, 2, -1, 1, 4, 0, 1, 8, 1, 1, 4, 2, 1, 2,
                        -2, 2, 1, -1, 2, 2, 0, 2, 4, 1, 2, 2, 2, 2, 1 }, 42);
                case DitherAlgorithms.Burkes:
                    return (new[] { 1, 0, 8, 2, 0, 4, -2, 1, 2, -1, 1, 4, 0, 1, 8, 1, 1, 4, 2, 1, 2 }, 32);
                case DitherAlgorithms.Sierra:
                    return (new[] { 1, 0, 5, 2, 0, 3, -2, 1, 2, -1, 1, 4, 0, 1, 5, 1, 1, 4, 2, 1, 2,
                        -1, 2, 2, 0, 2, 3, 1, 2, 2 }, 32);
                default:
                    throw new ArgumentOutOfRangeException(nameof(algorithm), algorithm, null);
            }
        }

        /// <summary>
        /// The pixel's colour blended over white by its alpha, as an opaque ARGB value.
        /// </summary>
        private static int OverWhite(int argb)
        {
            var alpha = (argb >> 24) & 0xFF;
            var result = Black;
            for (var shift = 0; shift < 24; shift += 8)
            {
                var channel = (argb >> shift) & 0xFF;
                result |= (channel * alpha + 255 * (255 - alpha)) / 255 << shift;
            }

            return result;
        }

        /// <summary>
        /// Luminance 0 (black) to 255 (white) of the pixel shown over white.
        /// </summary>
        private static int Grey(int argb)
        {
            var c = OverWhite(argb);
            return (299 * ((c >> 16) & 0xFF) + 587 * ((c >> 8) & 0xFF) + 114 * (c & 0xFF)) / 1000;
        }

        private static int[] ReadPixels(Bitmap image)
        {
            var pixels = new int[image.Width * image.Height];
            var data = image.LockBits(
                new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (var y = 0; y < image.Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * image.Width, image.Width);
                }
            }
            finally
            {
                image.UnlockBits(data);
            }

            return pixels;
        }

        private static Bitmap FromPixels(int[] pixels, int width, int height)
        {
            var image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var data = image.LockBits(
                new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (var y = 0; y < height; y++)
                {
                    Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);
                }
            }
            finally
            {
                image.UnlockBits(data);
            }

            return image;
        }

        private void Replace(Bitmap image)
        {
            var old = _image;
            _image = image;
            old.Dispose();
        }
    }
}
