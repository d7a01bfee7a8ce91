/*
 * Drives ReliancePrinter's maintenance operations against a simulated device. The tests copy a
 * configuration file to a second printer, name the settings a printer refuses, and check that
 * protected mode blocks a file. They also flash firmware with block and image checks and progress,
 * install fonts, count tickets and calibrations in telemetry, erase external flash and parse
 * firmware file names. xUnit builds a new instance for each test, so every test starts with a
 * fresh device. Results are checked by reading the device's own state, such as FirmwareImage,
 * besides the printer's replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ReliancePrinterStandIn;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Core.Transport;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Commands;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;
using ZenvoVo.Reliance.Font;

namespace ZenvoVo.Tests
{
    public class PrinterMaintenanceTests
    {
        /// <summary>
        /// The simulated device, kept so tests can change its state (paper, fonts) and inspect what
        /// the printer wrote to it.
        /// </summary>
        private readonly SimulatedPrinter _device = new();
        private readonly ReliancePrinter _printer;

        public PrinterMaintenanceTests()
        {
            _printer = new ReliancePrinter(_device);
        }

        /// <summary>
        /// Flips a data byte of the first image block on its way to the printer.
        /// </summary>
        private class CorruptingTransport : ITransport
        {
            private readonly ITransport _inner;
            /// <summary>
            /// Set once the first FlashBlock command has been altered, so every later block and
            /// retry passes through unchanged.
            /// </summary>
            private bool _done;

            public CorruptingTransport(ITransport inner) => _inner = inner;

            public IPacket SendCommand(params byte[] command)
            {
                if (command[0] == RelianceCommands.FlashBlock && !_done)
                {
                    // Only a clone is altered, so the caller's buffer keeps its bytes; byte 7 is
                    // inverted with XOR 0xFF.
                    command = (byte[])command.Clone();
                    command[7] ^= 0xFF;
                    _done = true;
                }

                return _inner.SendCommand(command);
            }

            public void Dispose() => _inner.Dispose();
        }

        /// <summary>
        /// BitConverter.ToString writes uppercase hex pairs joined by hyphens, e.g. {0xEE, 0x01}
        /// gives "EE-01". This is the form the tests write into the file's Settings entries.
        /// </summary>
        private static string Hex(byte[] command) => BitConverter.ToString(command);

        [Fact]
        public async Task ConfigurationSavedOnOnePrinterLoadsOnAnother()
        {
            var serial = new SerialConfigurationBuilder().SetBaudRate(38400).SetDataBits(8).SetParity(SerialParity.Odd)
                .SetStopBits(SerialStopbits.One).SetFlowControl(SerialHandshake.RTS_CTS).Build();
            _printer.SetConfigurable(new Rs232Configurable(serial));
            _printer.SetConfigurable(new PrintSettingConfigurable(PrintSetting.PaperSize) { Value = (ushort)PaperSizes.Size58mm });
            _printer.SetConfigurable(new StitoTemplateConfigurable { Value = new StitoTemplateConfiguration { Index = 2, Enabled = true, Keyword = new Field { Value = "PAYOUT" } } });
            _printer.SetConfigurable(new StitoFieldConfigurable { Value = new StitoFieldConfiguration { TemplateIndex = 2, FieldIndex = 7, Keyword = new Field { Value = "TOTAL" } } });
            _printer.SetBezelConfiguration(new[] { new BezelConfiguration { BezelMode = BezelModes.Presented, DutyCycle = 40, FlashInterval = 750 } });
            _printer.Base64Logos = new List<string> { "iVBORw0KGgo=" };
            // Reads every setting, bezel and logo set above into one configuration file.
            var file = await _printer.ReadConfigurationAsync();

            var other = new SimulatedPrinter();
            var second = new ReliancePrinter(other);
            // Item1 is the overall return code and Item2 lists the names of the settings the
            // printer refused.
            var result = await second.WriteConfigurationWithErrorsAsync(file);
            // The values are read back after a reboot, so the checks below see what outlasted the
            // restart.
            second.Reboot();

            Assert.Equal(ReturnCode.SUCCESS, result.Item1);
            Assert.Empty(result.Item2);
            Assert.Equal(serial.ToString(), second.GetConfigurable(new Rs232Configurable()).ToString());
            Assert.Equal((ushort)PaperSizes.Size58mm, second.GetConfigurable(new PrintSettingConfigurable(PrintSetting.PaperSize)));
            var template = second.GetConfigurable(new StitoTemplateConfigurable { Value = new StitoTemplateConfiguration { Index = 2 } });
            // The template keyword comes back padded with zero characters, which are trimmed
            // before comparing.
            Assert.Equal("PAYOUT", template.Keyword.Value.TrimEnd((char)0));
            Assert.Equal("TOTAL", second.GetConfigurable(new StitoFieldConfigurable { Value = new StitoFieldConfiguration { TemplateIndex = 2, FieldIndex = 7 } }).Keyword.Value);
            var bezel = (await second.GetBezelConfigurationAsync()).Single(b => b.BezelMode == BezelModes.Presented);
            Assert.Equal((40, 750u), (bezel.DutyCycle, bezel.FlashInterval));
            Assert.Equal(new[] { "iVBORw0KGgo=" }, second.Base64Logos);
        }

        [Fact]
        public async Task RefusedSettingsAreNamedAndOtherFilesFail()
        {
            var file = JObject.Parse(Encoding.UTF8.GetString((await _printer.ReadConfigurationAsync()).GetData()));
            var tooLong = new DisableKeywordConfigurable { Value = new DisableKeywordConfiguration { Index = 0, Keyword = new Field { Value = new string('K', 30) } } };
            // A 30-character keyword is too long for the printer; its setter bytes, in hex,
            // replace the saved entry.
            file["Settings"]["DisableKeyword 0"] = Hex(tooLong.Setter);
            // This entry carries the erase-external-flash command. The test expects it to be
            // refused and the flash init flag to stay false.
            file["Settings"]["Sneaky"] = Hex(new[] { RelianceCommands.EraseExtFlash });
            // "ZZ" is not hex, so this entry cannot be turned into command bytes.
            file["Settings"]["Garbled"] = "ZZ-01";

            var result = await _printer.WriteConfigurationWithErrorsAsync(BinaryFile.From(Encoding.UTF8.GetBytes(file.ToString())));

            Assert.Equal(ReturnCode.BUFFER_TOO_SMALL, result.Item1);
            // All three bad entries are named in file order, and the overall code is
            // BUFFER_TOO_SMALL.
            Assert.Equal(new[] { "DisableKeyword 0", "Sneaky", "Garbled" }, result.Item2);
            Assert.False(_printer.ReadExtFlashInitFlag());

            var notConfig = await _printer.WriteConfigurationWithErrorsAsync(BinaryFile.From(Encoding.ASCII.GetBytes("not a configuration")));
            Assert.Equal(ReturnCode.PARSE_ERROR, notConfig.Item1);
            // A path to a file that does not exist also ends in PARSE_ERROR.
            Assert.Equal(ReturnCode.PARSE_ERROR, (await _printer.WriteConfigurationWithErrorsAsync(BinaryFile.From("missing.rfg"))).Item1);
        }

        [Fact]
        public async Task ProtectedPrinterTakesNoConfiguration()
        {
            // The file is captured before CPI is set to 9 and protected mode is turned on.
            var file = await _printer.ReadConfigurationAsync();
            _printer.SetConfigurable(new CustomCpiConfigurable { Value = 9 });
            _printer.SetConfigurable(new ProtectedModeConfigurable { Value = true });

            var result = await _printer.WriteConfigurationWithErrorsAsync(file);

            Assert.Equal(ReturnCode.COMMAND_SECURITY_ERROR, result.Item1);
            // The CPI is still 9, so none of the saved values were applied once protected mode
            // refused the file.
            Assert.Equal(9, _printer.GetConfigurable(new CustomCpiConfigurable()));
        }

        [Fact]
        public async Task FirmwareFlashChecksEveryBlockAndTheWholeImage()
        {
            // 1000 bytes, each i*7 cut to a byte, e.g. i=37 gives 259, stored as 3.
            var image = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            var corrupted = new ReliancePrinter(new CorruptingTransport(_device));
            // The corrupted first block must fail the flash and leave the device with no firmware
            // image at all.
            Assert.NotEqual(ReturnCode.SUCCESS, await corrupted.FlashUpdateTargetAsync(BinaryFile.From(image), new DevNullMonitor()));
            Assert.Null(_device.FirmwareImage);

            var progress = new List<double>();
            var monitor = new ProgressMonitor();
            monitor.OnFlashProgressUpdated += (s, e) => progress.Add(e.Progress);
            Assert.Equal(ReturnCode.SUCCESS, await _printer.FlashUpdateTargetAsync(BinaryFile.From(image), monitor));

            Assert.Equal(image, _device.FirmwareImage);
            Assert.Equal(Crc16.Compute(image), _device.FirmwareCrc);
            // Four updates fit 256-byte blocks: 256/1000 = 25.6%, 512 gives 51.2, 768 gives 76.8,
            // and the last 232 bytes reach 100.
            Assert.Equal(new[] { 25.6, 51.2, 76.8, 100.0 }, progress);
            // Only the successful flash is counted; the corrupted attempt above does not add to
            // FlashUpdates.
            Assert.Equal(1u, (await _printer.ReadLifetimeTelemetryAsync()).FlashUpdates);
            // An empty image is rejected with INVALID_VALUE.
            Assert.Equal(ReturnCode.INVALID_VALUE, await _printer.FlashUpdateTargetAsync(BinaryFile.From(new byte[0]), new DevNullMonitor()));
        }

        [Fact]
        public async Task FontsInstalledThenListed()
        {
            // The device starts at font module revision 2, and installing a codepage fails until
            // the default module is installed.
            Assert.Equal(2, _printer.GetFontModuleRev());
            Assert.NotEqual(ReturnCode.SUCCESS, await _printer.InstallFontsAsync(new List<int> { 4256 }, new DevNullMonitor()));

            Assert.Equal(ReturnCode.SUCCESS, await _printer.InstallDefaultFontModule(new DevNullMonitor()));
            Assert.Equal((FontDetailsMap.ModuleId, FontDetailsMap.ModuleRevision), (_printer.GetFontModuleId(), _printer.GetFontModuleRev()));
            Assert.Equal(ReturnCode.SUCCESS, await _printer.InstallFontsAsync(new List<int> { 1252, 4256, 32 }, new DevNullMonitor()));
            // The installed codepages are listed in the order they were installed.
            Assert.Equal(new ushort[] { 1252, 4256, 32 }, _printer.GetInstalledCodepages());

            var config = new FontConfiguration { FontSize = RelianceFontSizes.CPI20, FontWhich = 'B', CodePage = 4256 };
            Assert.Equal(ReturnCode.SUCCESS, await _printer.SetFontConfigurationAsync(config));
            var read = await _printer.GetFontConfigurationAsync();
            Assert.Equal((RelianceFontSizes.CPI20, 'B', (ushort)4256), (read.FontSize, read.FontWhich, read.CodePage));

            Assert.Equal(ReturnCode.SUCCESS, _printer.IsFontIntegrityOkay());
            // DamageFonts makes the printer's font CRC check report an error.
            _device.DamageFonts();
            Assert.Equal(ReturnCode.ZENVOVO_FONT_CRC_ERROR, _printer.IsFontIntegrityOkay());
        }

        [Fact]
        public async Task TicketsAreCountedInTelemetry()
        {
            Assert.Equal(ReturnCode.SUCCESS, await _printer.PrintConfigurationTicketAsync());
            Assert.Equal(ReturnCode.SUCCESS, _printer.PrintBlankTicket(100, 1057));
            Assert.Equal(ReturnCode.SUCCESS, _printer.PrintCalibrationTicket());
            Assert.Equal(ReturnCode.SUCCESS, await _printer.PrintDataAsync(Encoding.ASCII.GetBytes("\u001ba1Hello World!\n")));
            Assert.Equal(TicketStatuses.Presented, _printer.GetStatus().TicketStatus);
            _device.PaperPresent = false;
            // With no paper, printing the font list fails, and this ticket is not counted.
            Assert.Equal(ReturnCode.COMMAND_ERROR, _printer.PrintInstalledFonts());
            _printer.Reboot();

            var telemetry = await _printer.ReadLifetimeTelemetryAsync();

            // Four tickets were printed (configuration, blank, calibration and data) and there was
            // one reboot.
            Assert.Equal((4u, 1u), (telemetry.TicketsPrinted, telemetry.Reboots));
        }

        [Fact]
        public async Task CalibrationIsReadBackAfterItRan()
        {
            // There is no calibration data before any calibration has run.
            Assert.Null(await _printer.ReadCalibrationDataAsync());
            var clock = new DateTime(2030, 1, 2, 3, 4, 5);
            await _printer.SetRTCAsync(clock);

            Assert.Equal(ReturnCode.SUCCESS, _printer.StartCalibration());

            // The calibration timestamp comes from the clock set above, allowing up to a minute
            // for the run.
            Assert.InRange((await _printer.ReadCalibrationDataAsync()).Timestamp, clock, clock.AddMinutes(1));
            Assert.Equal(1u, (await _printer.ReadLifetimeTelemetryAsync()).Calibrations);
            _device.PaperPresent = false;
            // Calibration needs paper, so it fails once the device reports none.
            Assert.Equal(ReturnCode.COMMAND_ERROR, _printer.StartCalibration());
        }

        [Fact]
        public async Task ExternalFlashIsInitializedByErasing()
        {
            Assert.False(_printer.ReadExtFlashInitFlag());
            Assert.Equal(ReturnCode.SUCCESS, await _printer.EraseExternalFlashAsync());
            Assert.True(_printer.ReadExtFlashInitFlag());
        }

        [Fact]
        public void FirmwareNameParserFindsTheRevision()
        {
            // The revision is the dotted number inside the file name; a name without one and a
            // null name both give an empty string.
            Assert.Equal("1.28.172", FirmwareNameParser.ExtractRevlevFromFileName(@"C:\fw\reliance_1.28.172_release.ptix"));
            Assert.Equal(string.Empty, FirmwareNameParser.ExtractRevlevFromFileName("reliance.ptix"));
            Assert.Equal(string.Empty, FirmwareNameParser.ExtractRevlevFromFileName(null));
        }
    }
}
