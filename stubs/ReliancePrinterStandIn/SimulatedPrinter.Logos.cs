// Stand-in for the Reliance printer, continued: the logo bank in its external flash.
using System;
using System.Linq;
using ZenvoVo.Core.Transport;
using ZenvoVo.Reliance.Commands;

namespace ReliancePrinterStandIn
{
    public partial class SimulatedPrinter
    {
        public const int LogoSlots = 16;
        public const int LogoBankBytes = 128 * 1024;

        private readonly (int Width, int Height, byte[] Raster)[] _logos = new (int, int, byte[])[LogoSlots];
        private (int Slot, int Width, int Height) _pendingLogo;

        /// <summary>
        /// Bytes of the logo bank in use.
        /// </summary>
        public int LogoBytesUsed => _logos.Sum(l => l.Raster?.Length ?? 0);

        private IPacket HandleLogo(byte command, byte[] args)
        {
            switch (command)
            {
                case RelianceCommands.GetLogoBankSize:
                    return Ack(BigEndian(LogoSlots));
                case RelianceCommands.GetLogoHeader when args.Length == 1 && args[0] < LogoSlots:
                    var logo = _logos[args[0]];
                    return Ack(BigEndian((ushort)logo.Width).Concat(BigEndian((ushort)logo.Height)).Concat(BigEndian(logo.Raster?.Length ?? 0)).ToArray());
                case RelianceCommands.EraseLogos:
                    EraseLogoBank();
                    return Ack();
                case RelianceCommands.ReadLogo when args.Length == 7 && args[0] < LogoSlots && _logos[args[0]].Raster != null:
                    var raster = _logos[args[0]].Raster;
                    var offset = (args[1] << 24) | (args[2] << 16) | (args[3] << 8) | args[4];
                    return Ack(raster.Skip(offset).Take((args[5] << 8) | args[6]).ToArray());
                case RelianceCommands.PrintLogo when args.Length == 1 && args[0] < LogoSlots && _logos[args[0]].Raster != null:
                    if (!PaperPresent || Errors != 0)
                        return Nak();
                    LogosPrinted++;
                    _ticketPresented = true;
                    return Ack();
            }

            return null;
        }

        private void EraseLogoBank()
        {
            Array.Clear(_logos);
        }

        /// <summary>
        /// A logo image names its slot, width and height at its start; it is refused when the slot
        /// does not exist, the size does not match, or the bank has no room for it.
        /// </summary>
        private bool StartLogo(int size, byte[] startArgs)
        {
            if (startArgs.Length != 5 || startArgs[0] >= LogoSlots)
                return false;

            var width = (startArgs[1] << 8) | startArgs[2];
            var height = (startArgs[3] << 8) | startArgs[4];
            var free = LogoBankBytes - LogoBytesUsed + (_logos[startArgs[0]].Raster?.Length ?? 0);
            if (size != (width + 7) / 8 * height || size > free)
                return false;

            _pendingLogo = (startArgs[0], width, height);
            return true;
        }

        private IPacket KeepLogo(byte[] raster)
        {
            _logos[_pendingLogo.Slot] = (_pendingLogo.Width, _pendingLogo.Height, raster);
            return Ack();
        }

        private static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }
}
