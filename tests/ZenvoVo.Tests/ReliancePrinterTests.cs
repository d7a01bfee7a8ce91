/*
 * Tests ReliancePrinter's core commands against a simulated device built with revision 1.62.7 and
 * serial "123456789". They cover cached identity and status after a re-query, saved versus unsaved
 * settings across a reboot, and bootloader mode. They also cover logging of unknown commands,
 * failures from refused or unanswered commands, real-time status, the clock, board revision
 * writes, and Revlev parsing and ordering.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ReliancePrinterStandIn;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;

namespace ZenvoVo.Tests
{
    public class ReliancePrinterTests
    {
        /// <summary>
        /// The revision and serial given here are what ReQuery is expected to read back.
        /// </summary>
        private readonly SimulatedPrinter _device = new(new Revlev(1, 62, 7), "123456789");
        private readonly ReliancePrinter _printer;

        public ReliancePrinterTests()
        {
            _printer = new ReliancePrinter(_device);
        }

        /// <summary>
        /// A setting with a command the printer does not know.
        /// </summary>
        private class UnknownConfigurable : IConfigurable<bool>
        {
            public bool DefaultValue => false;
            public bool Value { get; set; }
            /// <summary>
            /// The printer knows neither the getter 0xEE 0x01 nor the setter 0xEF, so both are
            /// refused and logged.
            /// </summary>
            public byte[] Getter => [0xEE, 0x01];
            public byte[] Setter => [0xEF];
            /// <summary>
            /// True only on an ACK, so a refused get reads as false.
            /// </summary>
            public bool ReadGetResponse(IPacket resp) => resp.GetPacketType() == PacketTypes.ACK;
        }

        [Fact]
        public void ReQueryReadsAndCachesIdentityAndStatus()
        {
            Assert.Equal(ReturnCode.SUCCESS, _printer.Ping());
            // ReQuery refreshes the cached identity and status properties checked below.
            Assert.Equal(ReturnCode.SUCCESS, _printer.ReQuery());

            Assert.Equal("1.62.7", _printer.Revlev.ToString());
            Assert.Equal("Application", _printer.BootId);
            Assert.Equal(RelianceAppModes.SERVICE, _printer.AppMode);
            Assert.Equal("123456789", _printer.SerialNumber);
            Assert.Equal(_device.UniqueId, _printer.UniqueId);
            Assert.True(_printer.PrinterStatus.SensorStatus.HasFlag(SensorStatuses.Note));
            Assert.Equal(PrinterType.ThermalOne, _printer.GetPrinterType());
        }

        [Fact]
        public async Task SavedSettingsOutlastRebootAndUnsavedOnesDoNot()
        {
            Assert.Equal(ReturnCode.SUCCESS, await _printer.SetSerialNumberAsync("987654321"));
            Assert.Equal(ReturnCode.SUCCESS, _printer.SetConfigurable(new ProtectedModeConfigurable { Value = true }));
            // The save stores the serial number and protected mode; the CPI set afterwards is
            // never saved, so it reads 0 after the reboot.
            Assert.Equal(ReturnCode.SUCCESS, await _printer.SaveRAMConfigAsync());
            Assert.Equal(ReturnCode.SUCCESS, await _printer.SetConfigurableAsync<byte>(new CustomCpiConfigurable { Value = 5 }));
            Assert.Equal(5, _printer.GetConfigurable(new CustomCpiConfigurable()));

            Assert.Equal(ReturnCode.SUCCESS, _printer.Reboot());

            Assert.Equal("987654321", await _printer.GetSerialNumberAsync());
            Assert.True(_printer.GetConfigurable(new ProtectedModeConfigurable()));
            Assert.Equal(0, _printer.GetConfigurable(new CustomCpiConfigurable()));
        }

        [Fact]
        public void BootloaderIsReportedUntilReboot()
        {
            Assert.Equal(ReturnCode.SUCCESS, _printer.EnterBootloader());
            // The bootloader is seen only after a re-query. In it the serial reads empty and
            // settings are refused.
            Assert.Equal(ReturnCode.SUCCESS, _printer.ReQuery());
            Assert.Equal("Bootloader", _printer.BootId);
            Assert.Equal(RelianceAppModes.Bootloader, _printer.AppMode);
            Assert.Equal(string.Empty, _printer.SerialNumber);
            Assert.Equal(ReturnCode.COMMAND_ERROR, _printer.SetConfigurable(new ProtectedModeConfigurable { Value = true }));

            _printer.Reboot();
            _printer.ReQuery();
            Assert.Equal("Application", _printer.BootId);
        }

        [Fact]
        public void UnknownCommandsAreLoggedUntilErased()
        {
            Assert.False(_printer.GetConfigurable(new UnknownConfigurable()));
            Assert.Equal(ReturnCode.COMMAND_ERROR, _printer.SetConfigurable(new UnknownConfigurable()));

            // Each refused command is logged as hyphenated hex, the get first and then the set.
            Assert.Equal(new[] { "EE-01", "EF" }, _printer.ReadLogs());
            Assert.Equal(ReturnCode.SUCCESS, _printer.EraseLogs());
            Assert.Empty(_printer.ReadLogs());
        }

        [Fact]
        public async Task RefusedAndUnansweredCommandsFail()
        {
            // An empty serial is refused, and the previous serial is kept.
            Assert.Equal(ReturnCode.COMMAND_ERROR, _printer.SetSerialNumber(string.Empty));
            Assert.Equal("123456789", _printer.GetSerialNumber());
            Assert.Equal(ReturnCode.COMMAND_ERROR, await _printer.SetConfigurableAsync(new DisableKeywordConfigurable
            {
                Value = new DisableKeywordConfiguration { Index = 0, Keyword = new Field { Value = new string('K', 30) } }
            }));

            // Once the device is unplugged, the ping times out and queries return null instead of
            // values.
            _device.Unplugged = true;
            Assert.Equal(ReturnCode.DEVICE_TIMEOUT, await _printer.PingAsync());
            Assert.NotEqual(ReturnCode.SUCCESS, _printer.ReQuery());
            Assert.Null(_printer.GetFirmwareRevision());
            Assert.Null(await _printer.GetRealtimeStatusAsync());
        }

        [Fact]
        public async Task StatusFollowsTheDevice()
        {
            _device.PaperPresent = false;
            _device.Errors = ErrorStatuses.PaperJam | ErrorStatuses.PlatenOpen;

            var status = await _printer.GetRealtimeStatusAsync();

            Assert.Equal(SensorStatuses.None, status.SensorStatus);
            // GetFlags lists each flag that is set, here the two errors placed on the device.
            Assert.Equal(new Enum[] { ErrorStatuses.PaperJam, ErrorStatuses.PlatenOpen }, status.PrinterErrors.GetFlags());
            // The head voltage is compared to three decimal places.
            Assert.Equal(24.1f, status.HeadVoltage, 3);
        }

        [Fact]
        public async Task ClockAndBoardRevisionAreWritten()
        {
            var time = new DateTime(2031, 5, 17, 8, 30, 0);
            Assert.Equal(ReturnCode.SUCCESS, await _printer.SetRTCAsync(time));
            // The device clock must land within a minute of the time sent.
            Assert.InRange(_device.Rtc, time, time.AddMinutes(1));

            Assert.Equal("A0", (await _printer.GetPCBRevisionAsync()).ToString());
            Assert.Equal(ReturnCode.SUCCESS, await _printer.SetPCBRevisionAsync(new PCBRevision('C', '2')));
            Assert.Equal("C2", (await _printer.GetPCBRevisionAsync()).ToString());

            _printer.EnterBootloader();
            // In the bootloader the board revision reply is not ASCII text.
            Assert.False((await _printer.GetPCBRevisionAsync()).ToString().IsASCII());
        }

        [Fact]
        public void RevlevParsesAndOrders()
        {
            // "1.2" has no third part, so the build defaults to 0.
            Assert.Equal(new Revlev(1, 2, 0), Revlev.From("1.2"));
            Assert.Equal("1.21.156", new Revlev("1.21.156").ToString());
            // The parts compare as numbers, so 10 beats 9 even though "1.10" sorts first as text.
            Assert.True(Revlev.From("1.10.0") > Revlev.From("1.9.5"));
            Assert.True(Revlev.From("1.9.5") <= Revlev.From("1.9.5"));
            Assert.True(new Revlev(1, 40, 0) != null);
            // Null sorts below any Revlev, and CompareTo(null) returns 1.
            Assert.True(null < new Revlev());
            Assert.Equal(1, new Revlev().CompareTo(null));
            Assert.Contains(Revlev.From("1.21.156"), new[] { new Revlev(1, 21, 156) });
            // A single part, or a part that is not a number, throws FormatException.
            Assert.Throws<FormatException>(() => Revlev.From("1"));
            Assert.Throws<FormatException>(() => Revlev.From("1.x.3"));
        }
    }
}
