// Stand-in for the Reliance printer, continued: tickets, fonts, firmware and font module images,
// calibration, external flash and lifetime counters.
using System;
using System.Collections.Generic;
using System.Linq;
using ZenvoVo.Core.Transport;
using ZenvoVo.Reliance.Commands;

namespace ReliancePrinterStandIn
{
    public partial class SimulatedPrinter
    {
        private readonly List<ushort> _moduleCodepages = new() { 437, 808, 850, 1252 };
        private readonly List<ushort> _codepages = new() { 437, 1252 };
        private byte[] _fontModule;
        private ushort _fontModuleCrc;
        private List<byte> _image;
        private byte _imageTarget;
        private int _imageSize;
        private DateTime? _calibrated;
        private bool _ticketPresented;

        public uint TicketsPrinted { get; private set; }
        public uint LogosPrinted { get; private set; }
        public uint Reboots { get; private set; }
        public uint FlashUpdates { get; private set; }
        public uint Calibrations { get; private set; }

        /// <summary>
        /// The last firmware image kept, and its CRC.
        /// </summary>
        public byte[] FirmwareImage { get; private set; }
        public ushort FirmwareCrc { get; private set; }

        public bool ExtFlashInitialized { get; private set; }

        /// <summary>
        /// Corrupts a byte of the font module, as a failing flash chip would.
        /// </summary>
        public void DamageFonts()
        {
            lock (_sync)
                _fontModule[_fontModule.Length - 1] ^= 0xFF;
        }

        private void Restart()
        {
            InBootloader = false;
            _ticketPresented = false;
            _ram = new Dictionary<string, byte[]>(_saved);
            Reboots++;
        }

        private IPacket HandleMaintenance(byte command, byte[] args)
        {
            switch (command)
            {
                case RelianceCommands.PrintConfigurationTicket:
                case RelianceCommands.PrintCalibrationTicket:
                case RelianceCommands.PrintInstalledFonts:
                case RelianceCommands.PrintData when args.Length > 0:
                case RelianceCommands.PrintBlankTicket when args.Length == 4 && ((args[2] << 8) | args[3]) > 0:
                    return PrintTicket();
                case RelianceCommands.GetFontModule:
                    return Ack(_fontModule.Take(4).ToArray());
                case RelianceCommands.GetInstalledCodepages:
                    return Ack(_codepages.SelectMany(BigEndian).ToArray());
                case RelianceCommands.CheckFontIntegrity:
                    return Ack((byte)(Crc16.Compute(_fontModule) == _fontModuleCrc ? 1 : 0));
                case RelianceCommands.ClearCodepages:
                    _codepages.Clear();
                    return Ack();
                case RelianceCommands.InstallCodepage when args.Length == 2:
                    var codepage = (ushort)((args[0] << 8) | args[1]);
                    if (!_moduleCodepages.Contains(codepage))
                        return Nak();
                    if (!_codepages.Contains(codepage))
                        _codepages.Add(codepage);
                    return Ack();
                case RelianceCommands.StartCalibration:
                    // Calibration needs paper in the path to measure against.
                    if (!PaperPresent)
                        return Nak();
                    _calibrated = Rtc;
                    Calibrations++;
                    return Ack();
                case RelianceCommands.ReadCalibration:
                    if (_calibrated is not DateTime at)
                        return Ack();
                    return Ack(BigEndian((ushort)at.Year).Concat(new[] { (byte)at.Month, (byte)at.Day, (byte)at.Hour, (byte)at.Minute, (byte)at.Second }).ToArray());
                case RelianceCommands.ReadExtFlashInitFlag:
                    return Ack((byte)(ExtFlashInitialized ? 1 : 0));
                case RelianceCommands.EraseExtFlash:
                    EraseLogoBank();
                    ExtFlashInitialized = true;
                    return Ack();
                case RelianceCommands.ReadLifetimeTelemetry:
                    return Ack(new[] { TicketsPrinted, LogosPrinted, Reboots, FlashUpdates, Calibrations }
                        .SelectMany(c => BigEndian((ushort)(c >> 16)).Concat(BigEndian((ushort)c))).ToArray());
            }

            return HandleLogo(command, args);
        }

        private IPacket PrintTicket()
        {
            if (!PaperPresent || Errors != 0)
                return Nak();

            TicketsPrinted++;
            _ticketPresented = true;
            return Ack();
        }

        /// <summary>
        /// Receives an image: start (target, size), blocks in order each with the CRC of its data,
        /// then the CRC of the whole image. Any mismatch drops the image.
        /// </summary>
        private IPacket HandleFlash(byte command, byte[] args)
        {
            switch (command)
            {
                case RelianceCommands.FlashStart when args.Length >= 5:
                    _imageTarget = args[0];
                    _imageSize = (args[1] << 24) | (args[2] << 16) | (args[3] << 8) | args[4];
                    if (_imageTarget > RelianceCommands.FlashTargetLogo || _imageTarget == RelianceCommands.FlashTargetLogo && (InBootloader || !StartLogo(_imageSize, args.Skip(5).ToArray())))
                        return DropImage();
                    _image = new List<byte>();
                    return Ack();
                case RelianceCommands.FlashBlock when _image != null && args.Length > 6:
                    var offset = (args[0] << 24) | (args[1] << 16) | (args[2] << 8) | args[3];
                    var data = args.Skip(4).Take(args.Length - 6).ToArray();
                    var crc = (ushort)((args[^2] << 8) | args[^1]);
                    if (offset != _image.Count || Crc16.Compute(data) != crc || _image.Count + data.Length > _imageSize)
                        return DropImage();
                    _image.AddRange(data);
                    return Ack();
                case RelianceCommands.FlashFinish when _image != null && args.Length == 2:
                    var image = _image.ToArray();
                    if (image.Length != _imageSize || Crc16.Compute(image) != ((args[0] << 8) | args[1]))
                        return DropImage();
                    _image = null;
                    return _imageTarget switch
                    {
                        RelianceCommands.FlashTargetFirmware => KeepFirmware(image),
                        RelianceCommands.FlashTargetFontModule => KeepFontModule(image),
                        _ => KeepLogo(image),
                    };
            }

            return DropImage();
        }

        private IPacket DropImage()
        {
            _image = null;
            return Nak();
        }

        private IPacket KeepFirmware(byte[] image)
        {
            FirmwareImage = image;
            FirmwareCrc = Crc16.Compute(image);
            FlashUpdates++;
            Restart();
            return Ack();
        }

        /// <summary>
        /// A font module is its id, revision and codepage count, then the codepage numbers, two
        /// bytes each.
        /// </summary>
        private IPacket KeepFontModule(byte[] image)
        {
            if (InBootloader || image.Length < 6)
                return Nak();

            var words = Enumerable.Range(0, image.Length / 2).Select(i => (ushort)((image[2 * i] << 8) | image[2 * i + 1])).ToList();
            if (words.Count < 3 + words[2])
                return Nak();

            _fontModule = image;
            _fontModuleCrc = Crc16.Compute(image);
            _moduleCodepages.Clear();
            _moduleCodepages.AddRange(words.Skip(3).Take(words[2]));
            _codepages.RemoveAll(cp => !_moduleCodepages.Contains(cp));
            return Ack();
        }

        private static byte[] BigEndian(ushort value) => new[] { (byte)(value >> 8), (byte)value };
    }
}
