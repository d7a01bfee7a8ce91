using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Hardware;
using ZenvoVo.Core.Logging;
using ZenvoVo.Core.Transport;
using ZenvoVo.Reliance.Commands;

namespace ZenvoVo.Reliance
{
    /// <summary>
    /// A Reliance printer. Every call sends commands through the transport and waits for the
    /// replies; calls from several threads take turns.
    /// </summary>
    public partial class ReliancePrinter : IDisposable
    {
        public const int VendorId = 0x0425;
        public const int ProductId = 0x8147;

        private static readonly ILog Log = LogProvider.For<ReliancePrinter>();

        private readonly ITransport _transport;
        private readonly object _sync = new();

        /// <summary>
        /// Opens the printer attached by USB; throws IOException when there is none.
        /// </summary>
        public ReliancePrinter() : this(new HidTransport(VendorId, ProductId))
        {
        }

        public ReliancePrinter(ITransport transport)
        {
            _transport = transport;
        }

        /// <summary>
        /// The values read by the last <see cref="ReQuery"/>.
        /// </summary>
        public Revlev Revlev { get; private set; }
        public string SerialNumber { get; set; }
        public string BootId { get; private set; }
        public string UniqueId { get; private set; }
        public RelianceAppModes AppMode { get; private set; }
        public Status PrinterStatus { get; private set; }

        public ReturnCode Ping() => ToReturnCode(Send(RelianceCommands.Ping));

        public Task<ReturnCode> PingAsync() => Task.Run(Ping);

        /// <summary>
        /// Reads the printer's identity and status again. The serial number is left empty where
        /// the printer cannot give it (in its bootloader).
        /// </summary>
        public ReturnCode ReQuery()
        {
            Revlev = GetFirmwareRevision();
            BootId = QueryString(RelianceCommands.GetBootId);
            UniqueId = GetUniqueId();
            SerialNumber = GetSerialNumber() ?? string.Empty;
            var mode = Query(RelianceCommands.GetAppMode);
            AppMode = mode?.Length == 1 ? (RelianceAppModes)mode[0] : 0;
            PrinterStatus = GetStatus();

            return Revlev != null && BootId != null && UniqueId != null && AppMode != 0 && PrinterStatus != null
                ? ReturnCode.SUCCESS
                : ReturnCode.DEVICE_TIMEOUT;
        }

        /// <summary>
        /// Reads the firmware revision; null when the printer does not answer.
        /// </summary>
        public Revlev GetFirmwareRevision()
        {
            var data = Query(RelianceCommands.GetRevlev);
            return data?.Length == 4 ? new Revlev(data[0], data[1], (data[2] << 8) | data[3]) : null;
        }

        public Task<Revlev> GetFirmwareRevisionAsync() => Task.Run(GetFirmwareRevision);

        public string GetSerialNumber() => QueryString(RelianceCommands.GetSerialNumber);

        public Task<string> GetSerialNumberAsync() => Task.Run(GetSerialNumber);

        /// <summary>
        /// Sets the serial number in the printer's working settings; SaveRAMConfig keeps it.
        /// </summary>
        public ReturnCode SetSerialNumber(string sn)
        {
            var result = ToReturnCode(Send(new[] { RelianceCommands.SetSerialNumber }.Concat(new Configuration.Field { Value = sn }.RawData)));
            if (result == ReturnCode.SUCCESS)
                SerialNumber = sn;

            return result;
        }

        public Task<ReturnCode> SetSerialNumberAsync(string sn) => Task.Run(() => SetSerialNumber(sn));

        public string GetUniqueId() => QueryString(RelianceCommands.GetUniqueId);

        public Task<string> GetUniqueIdAsync() => Task.Run(GetUniqueId);

        /// <summary>
        /// Restarts the printer; settings not saved by SaveRAMConfig are lost, but for the Sentry and
        /// STITO settings, which the printer keeps as soon as they are written.
        /// </summary>
        public ReturnCode Reboot() => ToReturnCode(Send(RelianceCommands.Reboot));

        /// <summary>
        /// Restarts the printer into its bootloader, where it stays until Reboot.
        /// </summary>
        public ReturnCode EnterBootloader() => ToReturnCode(Send(RelianceCommands.EnterBootloader));

        /// <summary>
        /// Reads the printer's log of commands it did not know, each as its bytes in hex.
        /// </summary>
        public IEnumerable<string> ReadLogs()
        {
            var data = Query(RelianceCommands.ReadLogs) ?? new byte[0];
            var entries = new List<string>();
            // Each entry is a length byte, then that many command bytes.
            for (var i = 0; i < data.Length; i += 1 + data[i])
                entries.Add(BitConverter.ToString(data, i + 1, Math.Min(data[i], data.Length - i - 1)));

            return entries;
        }

        public ReturnCode EraseLogs() => ToReturnCode(Send(RelianceCommands.EraseLogs));

        /// <summary>
        /// Reads the printer's status now; null when the printer does not answer.
        /// </summary>
        public Status GetStatus() => ParserFactory.Instance.Create<Status>().Parse(Send(RelianceCommands.GetStatus));

        public Task<Status> GetRealtimeStatusAsync() => Task.Run(GetStatus);

        public PrinterType GetPrinterType()
        {
            var data = Query(RelianceCommands.GetPrinterType);
            return data?.Length == 1 ? (PrinterType)data[0] : PrinterType.Unknown;
        }

        /// <summary>
        /// Reads a setting: sends its getter and reads the reply as the setting reads it.
        /// </summary>
        public T GetConfigurable<T>(IConfigurable<T> configurable) => configurable.ReadGetResponse(Send(configurable.Getter));

        public Task<T> GetConfigurableAsync<T>(IConfigurable<T> configurable) => Task.Run(() => GetConfigurable(configurable));

        /// <summary>
        /// Writes a setting's Value into the printer's working settings; SaveRAMConfig keeps it. The
        /// printer keeps Sentry and STITO settings at once.
        /// </summary>
        public ReturnCode SetConfigurable<T>(IConfigurable<T> configurable) => ToReturnCode(Send(configurable.Setter));

        public Task<ReturnCode> SetConfigurableAsync<T>(IConfigurable<T> configurable) => Task.Run(() => SetConfigurable(configurable));

        /// <summary>
        /// Saves the working settings so that they outlast a restart.
        /// </summary>
        public ReturnCode SaveRAMConfig() => ToReturnCode(Send(RelianceCommands.SaveConfig));

        public Task<ReturnCode> SaveRAMConfigAsync() => Task.Run(SaveRAMConfig);

        public Task<ReturnCode> SetRTCAsync(DateTime time)
        {
            return Task.Run(() => ToReturnCode(Send(RelianceCommands.SetRtc, (byte)(time.Year >> 8), (byte)time.Year,
                (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second)));
        }

        /// <summary>
        /// Reads the circuit board revision; one that cannot be read has non-ASCII characters.
        /// </summary>
        public Task<PCBRevision> GetPCBRevisionAsync()
        {
            return Task.Run(() => ParserFactory.Instance.Create<PCBRevision>().Parse(Send(RelianceCommands.GetPcbRevision)) ?? PCBRevision.Unreadable);
        }

        public Task<ReturnCode> SetPCBRevisionAsync(PCBRevision revision)
        {
            return Task.Run(() => ToReturnCode(Send(new[] { RelianceCommands.SetPcbRevision }.Concat(revision.Serialize()))));
        }

        public void Dispose()
        {
            _transport.Dispose();
        }

        /// <summary>
        /// Sends one command; null when the printer does not answer.
        /// </summary>
        private IPacket Send(params byte[] command)
        {
            lock (_sync)
            {
                try
                {
                    return _transport.SendCommand(command);
                }
                catch (Exception e) when (e is IOException || e is TimeoutException || e is ObjectDisposedException)
                {
                    Log.ErrorFormat("No reply to command 0x{0:X2}: {1}", command.FirstOrDefault(), e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends one command; the reply's data when the printer took it, else null.
        /// </summary>
        private byte[] Query(params byte[] command)
        {
            var reply = Send(command);
            return reply?.GetPacketType() == PacketTypes.ACK ? reply.GetBytes() : null;
        }

        private string QueryString(byte command) => Query(command)?.ByteArrayToASCIIString().Trim('\0');

        private static ReturnCode ToReturnCode(IPacket reply)
        {
            if (reply == null)
                return ReturnCode.DEVICE_TIMEOUT;

            return reply.GetPacketType() == PacketTypes.ACK ? ReturnCode.SUCCESS : ReturnCode.COMMAND_ERROR;
        }
    }
}
