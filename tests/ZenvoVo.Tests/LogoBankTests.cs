/*
 * Exercises a SimulatedPrinter's logo bank through ReliancePrinter: storing a list of logos while
 * reporting progress, reading headers and logo data back, printing from a slot, refusing a set too
 * large for the bank, and erasing the external flash. The constructor builds a new device and
 * printer for each test and keeps the device in a field, so tests can read LogoBytesUsed directly.
 * Blank makes an all-zero, all-white raster of (width + 7) / 8 bytes per row; a width of 576 gives
 * 72.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ReliancePrinterStandIn;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Imaging;
using ZenvoVo.Reliance;

namespace ZenvoVo.Tests
{
    public class LogoBankTests
    {
        private readonly SimulatedPrinter _device = new();
        private readonly ReliancePrinter _printer;

        public LogoBankTests()
        {
            _printer = new ReliancePrinter(_device);
        }

        private static IPrintLogo Blank(int width, int height) => BasePrintLogo.FromRaster(new byte[(width + 7) / 8 * height], width, height);

        [Fact]
        public async Task LogoIsStoredReadBackAndPrinted()
        {
            // A diagonal split: dark below the diagonal, light above it, dithered and inverted.
            var logo = new BasePrintLogo(ImagingTests.PngFile(37, 20, (x, y) => x < y * 2 ? Color.FromArgb(30, 30, 30) : Color.FromArgb(220, 220, 220)));
            logo.ApplyDithering(DitherAlgorithms.FloydSteinberg, 128);
            logo.ApplyColorInversion();
            var progress = new List<double>();
            var monitor = new ProgressMonitor();
            monitor.OnFlashProgressUpdated += (s, e) => progress.Add(e.Progress);

            // Logos go into slots in list order, so slot 0 holds the 8 x 1 blank and slot 1 holds
            // the drawn logo.
            Assert.Equal(ReturnCode.SUCCESS, await _printer.StoreLogosAsync(new List<IPrintLogo> { Blank(8, 1), logo }, monitor));

            // The progress reported through the monitor must end at 100 percent.
            Assert.Equal(100.0, progress.Last(), 6);
            Assert.Equal((uint)SimulatedPrinter.LogoSlots, _printer.GetLogoBankSize());
            var header = _printer.GetLogoHeader(1);
            Assert.Equal(((uint)logo.Dimensions.SizeInBytes, 37, 20), (header.Size, header.WidthDots, header.Height));
            // Slot 2 was not filled, so it reports a size of 0.
            Assert.Equal(0u, _printer.GetLogoHeader(2).Size);

            var read = await _printer.ReadLogoAsync(header, new DevNullMonitor());
            Assert.Equal(logo.ToRaster(), read.ToRaster());
            // The top-right pixel lies above the diagonal and was light before the inversion, so
            // it reads back black.
            Assert.True(read.ImageData.GetPixel(36, 0).ToArgb() == Color.Black.ToArgb());

            Assert.Equal(ReturnCode.SUCCESS, await _printer.PrintLogoAsync(1));
            // Slot 5 holds no stored logo, so printing it gives COMMAND_ERROR.
            Assert.Equal(ReturnCode.COMMAND_ERROR, _printer.PrintLogo(5));
            // Only the successful print of slot 1 counts toward the lifetime telemetry.
            Assert.Equal(1u, (await _printer.ReadLifetimeTelemetryAsync()).LogosPrinted);
        }

        [Fact]
        public async Task BankRefusesMoreThanItHolds()
        {
            // 576 dots wide is 72 bytes a row; 1000 rows is 72,000 bytes, so two do not fit in 128 KiB.
            var oneFits = new List<IPrintLogo> { Blank(576, 1000) };
            Assert.Equal(ReturnCode.SUCCESS, await _printer.StoreLogosAsync(oneFits, new DevNullMonitor()));
            Assert.Equal(72000, _device.LogoBytesUsed);

            // Two logos need 144,000 bytes, more than the bank holds, so the store fails. The
            // bytes used still read 72,000 and slot 1 stays empty.
            Assert.NotEqual(ReturnCode.SUCCESS, await _printer.StoreLogosAsync(new List<IPrintLogo> { Blank(576, 1000), Blank(576, 1000) }, new DevNullMonitor()));
            Assert.Equal(72000, _device.LogoBytesUsed);
            Assert.Equal(0u, _printer.GetLogoHeader(1).Size);
        }

        [Fact]
        public async Task ErasingExternalFlashEmptiesTheBank()
        {
            await _printer.StoreLogosAsync(new List<IPrintLogo> { Blank(16, 16) }, new DevNullMonitor());

            await _printer.EraseExternalFlashAsync();

            // Slot 0 held the blank before the erase and now reports a size of 0.
            Assert.Equal(0u, _printer.GetLogoHeader(0).Size);
        }
    }
}
