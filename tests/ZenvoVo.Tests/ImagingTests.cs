/*
 * Checks BasePrintLogo's image operations on small PNGs drawn pixel by pixel: dithering to pure
 * black and white, colour inversion, scaling within a width limit, packing into a 1-bit raster and
 * back, and base64 round trips. PngFile writes each drawing to a temporary file and loads it
 * through BinaryFile, and LogoBankTests reuses it to make its logos. Pixels flattens an image so
 * that whole images compare in one assert.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Imaging;

namespace ZenvoVo.Tests
{
    public class ImagingTests
    {
        /// <summary>
        /// Colours are compared as ARGB ints because Color equality also compares names, and a
        /// pixel read back never equals the named Color.Black.
        /// </summary>
        private static readonly int Black = Color.Black.ToArgb();
        private static readonly int White = Color.White.ToArgb();

        /// <summary>
        /// Draws an image, saves it as a PNG file and reads the file back as the UI does.
        /// </summary>
        internal static BinaryFile PngFile(int width, int height, Func<int, int, Color> colorAt)
        {
            // A GUID in the file name keeps tests that run in parallel from writing to the same
            // file.
            var path = Path.Combine(Path.GetTempPath(), $"logo_{Guid.NewGuid():N}.png");
            using (var image = new Bitmap(width, height))
            {
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                        image.SetPixel(x, y, colorAt(x, y));
                image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }

            var file = BinaryFile.From(path);
            File.Delete(path);
            return file;
        }

        private static int[] Pixels(Bitmap image)
        {
            // Index i maps to column i % width and row i / width, so the array is row-major: for a
            // width of 48, index 50 is the pixel (2, 1).
            return Enumerable.Range(0, image.Width * image.Height)
                .Select(i => image.GetPixel(i % image.Width, i / image.Width).ToArgb())
                .ToArray();
        }

        private static Color Grey(int level) => Color.FromArgb(level, level, level);

        // Columns 0-15 black, 16-31 mid-grey (128), 32-47 white.
        private static BinaryFile ThreeBands() =>
            PngFile(48, 16, (x, y) => x < 16 ? Color.Black : x < 32 ? Grey(128) : Color.White);

        [Fact]
        public void EveryDitherGivesBlackAndWhiteAndOnlyDiffusionBreaksUpMidGrey()
        {
            // Loops over every DitherAlgorithms member, so any member added later is checked too.
            // Each algorithm gets a fresh logo.
            foreach (DitherAlgorithms algorithm in Enum.GetValues(typeof(DitherAlgorithms)))
            {
                var logo = new BasePrintLogo(ThreeBands());

                // With threshold 127, plain thresholding turns the whole grey band of 128 white,
                // as the count below asserts.
                logo.ApplyDithering(algorithm, 127);

                var image = logo.ImageData;
                var pixels = Pixels(image);
                Assert.All(pixels, p => Assert.True(p == Black || p == White, $"{algorithm}: {p:X8}"));
                for (var y = 0; y < 16; y++)
                {
                    // Columns 2 and 45 lie inside the pure black and pure white bands, which every
                    // algorithm must leave as they are.
                    Assert.Equal(Black, image.GetPixel(2, y).ToArgb());
                    Assert.Equal(White, image.GetPixel(45, y).ToArgb());
                }

                // Counts the black pixels in columns 16 to 31. That band has 16 x 16 = 256 pixels,
                // and every diffusion algorithm must turn between a quarter (64) and three
                // quarters (192) of them black.
                var greyBlack = pixels.Where((p, i) => i % 48 is >= 16 and < 32 && p == Black).Count();
                if (algorithm == DitherAlgorithms.Threshold)
                    Assert.Equal(0, greyBlack);
                else
                    Assert.InRange(greyBlack, 256 / 4, 256 * 3 / 4);
            }
        }

        [Fact]
        public void InversionComplementsColoursAndTurnsTransparencyBlack()
        {
            var logo = new BasePrintLogo(PngFile(3, 1, (x, y) =>
                x == 0 ? Color.Black : x == 1 ? Grey(100) : Color.FromArgb(0, 0, 0, 0)));

            logo.ApplyColorInversion();

            // Black becomes white, grey 100 becomes 255 - 100 = 155, and the fully transparent
            // pixel ends up opaque black.
            Assert.Equal(new[] { White, Grey(155).ToArgb(), Black }, Pixels(logo.ImageData));
        }

        [Fact]
        public void BoundedConstructorScalesDownKeepingAspectAndZeroMeansNoLimit()
        {
            var file = PngFile(200, 50, (x, y) => Color.Black);

            // A width limit of 100 scales 200 x 50 down to 100 x 25, halving both sides to keep
            // the aspect ratio, while limits of 0 leave the size as it is.
            var limited = new BasePrintLogo(file, 100, 0).Dimensions;
            var free = new BasePrintLogo(file, 0, 0).Dimensions;

            Assert.Equal((100, 25), (limited.WidthDots, limited.Height));
            Assert.Equal((200, 50), (free.WidthDots, free.Height));
        }

        [Fact]
        public void RasterPacksRowsMsbFirstAndRoundTrips()
        {
            // 10 dots wide: each row takes 2 bytes. Dark dots on the diagonal and in column 9;
            // the transparent pixel (1, 0) counts as white.
            var logo = new BasePrintLogo(PngFile(10, 3, (x, y) =>
                x == y || x == 9 ? Grey(60) : x == 1 && y == 0 ? Color.Transparent : Color.White));

            var raster = logo.ToRaster();

            // Row 0 has dark dots at x 0 and x 9. Bit 7 of byte 0 gives 0x80, and x 9 is the
            // second bit of byte 1, which gives 0x40. Row 1 has x 1 (0x40) and row 2 has x 2
            // (0x20), each with 0x40 for column 9. Grey 60 counts as dark, and the padding bits
            // after x 9 stay zero.
            Assert.Equal(new byte[] { 0x80, 0x40, 0x40, 0x40, 0x20, 0x40 }, raster);
            // SizeInBytes equals the rows times the bytes per row, 3 x 2 = 6.
            Assert.Equal(logo.Dimensions.SizeInBytes, raster.Length);
            var back = BasePrintLogo.FromRaster(raster, 10, 3);
            Assert.Equal(raster, back.ToRaster());
            Assert.Equal(Black, back.ImageData.GetPixel(9, 2).ToArgb());
            // Five bytes are fewer than the six a 10 x 3 raster needs, so FromRaster throws.
            Assert.Throws<ArgumentException>(() => BasePrintLogo.FromRaster(raster.Take(5).ToArray(), 10, 3));
        }

        [Fact]
        public void Base64RoundTripKeepsEveryPixel()
        {
            // Every channel varies with x or y, so a pixel lost or moved in the base64 round trip
            // would change the comparison.
            var logo = new BasePrintLogo(PngFile(20, 7, (x, y) => Color.FromArgb(x * 12, y * 30, 255 - x * y)));

            var back = BasePrintLogo.NewFromBase64String(logo.ImageData.ToBase64String());

            Assert.Equal(Pixels(logo.ImageData), Pixels(back.ImageData));
        }
    }
}
