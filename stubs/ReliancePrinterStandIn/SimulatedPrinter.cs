// Stand-in for the Reliance USB thermal printer (the device itself), for tests and tries without
// hardware. It plugs into ReliancePrinter in place of the USB HID transport, keeps a printer's
// state and answers each command from that state; a command it does not know is logged and
// refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Commands;
using ZenvoVo.Reliance.Configuration;

namespace ReliancePrinterStandIn
{
    public partial class SimulatedPrinter : ITransport
    {
        private const string SerialNumberKey = "SN";

        private readonly object _sync = new();
        private readonly List<byte[]> _log = new();
        private Dictionary<string, byte[]> _ram;
        private Dictionary<string, byte[]> _saved;
        private TimeSpan _rtcOffset;
        private bool _disposed;

        public SimulatedPrinter(Revlev firmware = null, string serialNumber = "000000000")
        {
            Firmware = firmware ?? new Revlev(1, 62, 0);
            UniqueId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
            _saved = new Dictionary<string, byte[]>
            {
                [SerialNumberKey] = Encoding.ASCII.GetBytes(serialNumber),
                [Key(RelianceCommands.GetPcbRevision)] = Encoding.ASCII.GetBytes("A0"),
                [Key(0x91, 0x02)] = new SerialConfigurationBuilder().SetBaudRate(9600).SetDataBits(8)
                    .SetParity(SerialParity.None).SetStopBits(SerialStopbits.One).SetFlowControl(SerialHandshake.NONE).Build().Serialize(),
            };
            _saved[Key(0x82, 0x10)] = new FontConfiguration { FontSize = RelianceFontSizes.CPI11, FontWhich = 'A', CodePage = 437 }.Serialize();
            // Each bezel is kept under its mode: duty cycle and interval, without the mode byte.
            foreach (var bezel in BezelConfiguration.GetDefaults())
                _saved[Key(0x91, 0x08, (byte)bezel.BezelMode)] = bezel.Serialize().Skip(1).ToArray();
            _ram = new Dictionary<string, byte[]>(_saved);
            // A font module of an older revision than the library's default one.
            _fontModule = new ushort[] { 0x0001, 0x0002, (ushort)_moduleCodepages.Count }.Concat(_moduleCodepages).SelectMany(BigEndian).ToArray();
            _fontModuleCrc = Crc16.Compute(_fontModule);
        }

        public Revlev Firmware { get; private set; }

        public string UniqueId { get; }

        public PrinterType Type { get; set; } = PrinterType.ThermalOne;

        public bool InBootloader { get; private set; }

        public bool PaperPresent { get; set; } = true;

        public ErrorStatuses Errors { get; set; }

        /// <summary>
        /// The printer's clock.
        /// </summary>
        public DateTime Rtc => DateTime.Now + _rtcOffset;

        /// <summary>
        /// When set, the printer stops answering, as one that was unplugged.
        /// </summary>
        public bool Unplugged { get; set; }

        public IPacket SendCommand(params byte[] command)
        {
            lock (_sync)
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(SimulatedPrinter));
                if (Unplugged)
                    throw new TimeoutException("The printer does not answer");

                return Handle(command);
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }

        private IPacket Handle(byte[] command)
        {
            var args = command.Skip(1).ToArray();
            switch (command.FirstOrDefault())
            {
                case RelianceCommands.Ping:
                    return Ack();
                case RelianceCommands.GetRevlev:
                    return Ack((byte)Firmware.Major, (byte)Firmware.Minor, (byte)(Firmware.Build >> 8), (byte)Firmware.Build);
                case RelianceCommands.GetBootId:
                    return Ack(Encoding.ASCII.GetBytes(InBootloader ? "Bootloader" : "Application"));
                case RelianceCommands.GetUniqueId:
                    return Ack(Encoding.ASCII.GetBytes(UniqueId));
                case RelianceCommands.GetAppMode:
                    return Ack((byte)(InBootloader ? RelianceAppModes.Bootloader : RelianceAppModes.SERVICE));
                case RelianceCommands.GetPrinterType:
                    return Ack((byte)Type);
                case RelianceCommands.GetStatus:
                    return Ack(CurrentStatus().Serialize());
                case RelianceCommands.Reboot:
                    Restart();
                    return Ack();
                case RelianceCommands.EnterBootloader:
                    InBootloader = true;
                    _ram = new Dictionary<string, byte[]>(_saved);
                    return Ack();
                case RelianceCommands.ReadLogs:
                    return Ack(_log.SelectMany(entry => new[] { (byte)entry.Length }.Concat(entry)).ToArray());
                case RelianceCommands.EraseLogs:
                    _log.Clear();
                    return Ack();
                case RelianceCommands.FlashStart:
                case RelianceCommands.FlashBlock:
                case RelianceCommands.FlashFinish:
                    return HandleFlash(command[0], args);
            }

            // What follows needs the application firmware.
            if (InBootloader)
                return Nak();

            switch (command.FirstOrDefault())
            {
                case RelianceCommands.GetSerialNumber:
                    return Ack(_ram[SerialNumberKey]);
                case RelianceCommands.SetSerialNumber:
                    return Store(SerialNumberKey, args, 1, 20);
                case RelianceCommands.GetPcbRevision:
                    return Ack(_ram[Key(command)]);
                case RelianceCommands.SetPcbRevision:
                    return Store(Key(RelianceCommands.GetPcbRevision), args, 2, 2);
                case RelianceCommands.SaveConfig:
                    _saved = new Dictionary<string, byte[]>(_ram);
                    return Ack();
                case RelianceCommands.SetRtc when args.Length == 7:
                    var time = new DateTime((args[0] << 8) | args[1], args[2], args[3], args[4], args[5], args[6]);
                    _rtcOffset = time - DateTime.Now;
                    return Ack();
            }

            return HandleMaintenance(command[0], args) ?? HandleSetting(command) ?? Unknown(command);
        }

        /// <summary>
        /// Writes or reads a setting of <see cref="SettingCommand.All"/>; null for other commands.
        /// </summary>
        private IPacket HandleSetting(byte[] command)
        {
            foreach (var setting in SettingCommand.All)
            {
                if (setting.IsGetter(command))
                {
                    var stored = _ram.TryGetValue(Key(command), out var value) ? value : new byte[0];
                    return Ack(stored.Concat(new byte[Math.Max(0, setting.PadTo - stored.Length)]).ToArray());
                }

                if (!setting.IsSetter(command))
                    continue;

                var key = Key(setting.GetPrefix.Concat(command.Skip(setting.SetPrefix.Length).Take(setting.KeyLength)).ToArray());
                var written = command.Skip(setting.SetPrefix.Length + setting.KeyLength).ToList();
                if (written.Count > setting.MaxValueLength)
                    return Nak();

                if (setting.LengthByteAt >= 0 && setting.LengthByteAt < written.Count)
                    written.RemoveAt(setting.LengthByteAt);

                _ram[key] = written.ToArray();
                if (setting.SavedAtOnce)
                    _saved[key] = _ram[key];
                return Ack();
            }

            return null;
        }

        private IPacket Store(string key, byte[] value, int minLength, int maxLength)
        {
            if (value.Length < minLength || value.Length > maxLength)
                return Nak();

            _ram[key] = value;
            return Ack();
        }

        private Status CurrentStatus()
        {
            return new Status
            {
                PrinterErrors = Errors,
                SensorStatus = PaperPresent ? SensorStatuses.Note | SensorStatuses.Path : SensorStatuses.None,
                TicketStatus = _ticketPresented ? TicketStatuses.Presented : TicketStatuses.Idle,
                HeadVoltage = 24.1f,
                HeadTemp = 31,
                PaperRaw = PaperPresent ? 410 : 3650,
                PathRaw = PaperPresent ? 420 : 3600,
                PresenterRaw = 3610,
                NotchRaw = 3620,
                ArmRaw = 3630,
            };
        }

        private IPacket Unknown(byte[] command)
        {
            _log.Add(command);
            return Nak();
        }

        private static string Key(params byte[] command) => BitConverter.ToString(command);

        private static IPacket Ack(params byte[] data) => new Packet(PacketTypes.ACK, data);

        private static IPacket Nak() => new Packet(PacketTypes.NAK);
    }
}
