using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Reliance.Calibration;
using ZenvoVo.Reliance.Commands;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;
using ZenvoVo.Reliance.Font;
using ZenvoVo.Reliance.Telemetry;

namespace ZenvoVo.Reliance
{
    /// <summary>
    /// Tickets, bezels, fonts, firmware images, calibration and counters.
    /// </summary>
    public partial class ReliancePrinter
    {
        /// <summary>
        /// Image bytes sent per block.
        /// </summary>
        private const int BlockSize = 256;

        public Task<ReturnCode> PrintConfigurationTicketAsync() => Task.Run(() => ToReturnCode(Send(RelianceCommands.PrintConfigurationTicket)));

        /// <summary>
        /// Prints an empty ticket of the given length and presents it by presentLength; both in
        /// dot lines.
        /// </summary>
        public ReturnCode PrintBlankTicket(int presentLength, int length)
        {
            return ToReturnCode(Send(RelianceCommands.PrintBlankTicket, (byte)(presentLength >> 8), (byte)presentLength, (byte)(length >> 8), (byte)length));
        }

        public ReturnCode PrintCalibrationTicket() => ToReturnCode(Send(RelianceCommands.PrintCalibrationTicket));

        public ReturnCode PrintInstalledFonts() => ToReturnCode(Send(RelianceCommands.PrintInstalledFonts));

        /// <summary>
        /// Prints data as the printer's ESC/POS interpreter reads it: text and escape commands.
        /// </summary>
        public Task<ReturnCode> PrintDataAsync(byte[] data)
        {
            return Task.Run(() => ToReturnCode(Send(new[] { RelianceCommands.PrintData }.Concat(data))));
        }

        /// <summary>
        /// Reads the bezel light of each printer state; states that could not be read are left out.
        /// </summary>
        public Task<IList<BezelConfiguration>> GetBezelConfigurationAsync()
        {
            return Task.Run(() => (IList<BezelConfiguration>)Enum.GetValues<BezelModes>()
                .Select(mode => GetConfigurable(new BezelConfigurable { Mode = mode }))
                .Where(config => config != null)
                .ToList());
        }

        /// <summary>
        /// Writes each bezel; the first failure stops and is returned.
        /// </summary>
        public ReturnCode SetBezelConfiguration(IList<BezelConfiguration> bezels)
        {
            foreach (var bezel in bezels)
            {
                var result = SetConfigurable(new BezelConfigurable { Value = bezel });
                if (result != ReturnCode.SUCCESS)
                    return result;
            }

            return ReturnCode.SUCCESS;
        }

        public FontConfiguration GetFontConfiguration() => GetConfigurable(new FontConfigurable());

        public Task<FontConfiguration> GetFontConfigurationAsync() => Task.Run(GetFontConfiguration);

        public ReturnCode SetFontConfiguration(FontConfiguration info) => SetConfigurable(new FontConfigurable { Value = info });

        public Task<ReturnCode> SetFontConfigurationAsync(FontConfiguration info) => Task.Run(() => SetFontConfiguration(info));

        /// <summary>
        /// The id of the installed font module; 0 when there is none or the printer does not answer.
        /// </summary>
        public ushort GetFontModuleId() => (ushort)(Query(RelianceCommands.GetFontModule)?.Take(2).ToArray().BigEndianToUint() ?? 0);

        public ushort GetFontModuleRev() => (ushort)(Query(RelianceCommands.GetFontModule)?.Skip(2).ToArray().BigEndianToUint() ?? 0);

        public IEnumerable<ushort> GetInstalledCodepages()
        {
            var data = Query(RelianceCommands.GetInstalledCodepages) ?? new byte[0];
            return Enumerable.Range(0, data.Length / 2).Select(i => (ushort)data.Slice(i * 2, 2).BigEndianToUint()).ToList();
        }

        /// <summary>
        /// SUCCESS when the font module's data match its CRC, ZENVOVO_FONT_CRC_ERROR when not.
        /// </summary>
        public ReturnCode IsFontIntegrityOkay()
        {
            var reply = Send(RelianceCommands.CheckFontIntegrity);
            var result = ToReturnCode(reply);
            if (result != ReturnCode.SUCCESS)
                return result;

            return reply.GetBytes().FirstOrDefault() == 1 ? ReturnCode.SUCCESS : ReturnCode.ZENVOVO_FONT_CRC_ERROR;
        }

        /// <summary>
        /// Makes the given codepages the installed ones, in order; the first is the default.
        /// </summary>
        public Task<ReturnCode> InstallFontsAsync(IList<int> codepages, IProgressMonitor monitor)
        {
            return Task.Run(() =>
            {
                var result = ToReturnCode(Send(RelianceCommands.ClearCodepages));
                for (var i = 0; result == ReturnCode.SUCCESS && i < codepages.Count; i++)
                {
                    result = ToReturnCode(Send(RelianceCommands.InstallCodepage, (byte)(codepages[i] >> 8), (byte)codepages[i]));
                    monitor.ReportProgress(100.0 * (i + 1) / codepages.Count);
                }

                if (result != ReturnCode.SUCCESS)
                    monitor.ReportFailure("Installing codepages failed: {0}", result.GetEnumName());

                return result;
            });
        }

        /// <summary>
        /// Writes the default font module, which carries every codepage of the catalogue.
        /// </summary>
        public Task<ReturnCode> InstallDefaultFontModule(IProgressMonitor monitor)
        {
            // Module id, revision, codepage count, then each codepage number; two bytes each.
            var codepages = new FontDetailsMap().Ids.ToList();
            var header = new[] { FontDetailsMap.ModuleId, FontDetailsMap.ModuleRevision, (ushort)codepages.Count };
            var image = header.Concat(codepages.Select(cp => (ushort)cp)).SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray();

            return Task.Run(() => FlashImage(RelianceCommands.FlashTargetFontModule, image, monitor));
        }

        /// <summary>
        /// Writes a firmware image in blocks, each with its CRC, then the CRC of the whole image; the
        /// printer keeps it only when all match, then restarts.
        /// </summary>
        public Task<ReturnCode> FlashUpdateTargetAsync(BinaryFile file, IProgressMonitor monitor)
        {
            return Task.Run(() => FlashImage(RelianceCommands.FlashTargetFirmware, file.GetData(), monitor));
        }

        private ReturnCode FlashImage(byte target, byte[] image, IProgressMonitor monitor)
        {
            if (image.Length == 0)
            {
                monitor.ReportFailure("The image is empty");
                return ReturnCode.INVALID_VALUE;
            }

            var result = SendImage(target, new byte[0], image, monitor.ReportProgress);
            if (result != ReturnCode.SUCCESS)
                monitor.ReportFailure("The update failed: {0}", result.GetEnumName());

            return result;
        }

        /// <summary>
        /// Sends an image: its start (target, size, then what the target needs to know), its
        /// blocks each with its CRC, then the CRC of the whole image. Reports progress 0 to 100.
        /// </summary>
        private ReturnCode SendImage(byte target, byte[] startArgs, byte[] image, System.Action<double> progress)
        {
            var result = ToReturnCode(Send(new[] { RelianceCommands.FlashStart, target }.Concat(BigEndian(image.Length)).Concat(startArgs)));
            for (var offset = 0; result == ReturnCode.SUCCESS && offset < image.Length; offset += BlockSize)
            {
                var block = image.Skip(offset).Take(BlockSize).ToArray();
                var command = new[] { RelianceCommands.FlashBlock }.Concat(BigEndian(offset)).Concat(block).Concat(Crc(block));
                result = ToReturnCode(Send(command));
                progress(100.0 * (offset + block.Length) / image.Length);
            }

            return result == ReturnCode.SUCCESS ? ToReturnCode(Send(new[] { RelianceCommands.FlashFinish }.Concat(Crc(image)))) : result;
        }

        private static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        private static byte[] Crc(byte[] data)
        {
            var crc = Crc16.Compute(data);
            return new[] { (byte)(crc >> 8), (byte)crc };
        }

        /// <summary>
        /// Calibrates the paper sensors to the paper now loaded.
        /// </summary>
        public ReturnCode StartCalibration() => ToReturnCode(Send(RelianceCommands.StartCalibration));

        /// <summary>
        /// The last calibration; null when the printer has none or does not answer.
        /// </summary>
        public Task<CalibrationResult> ReadCalibrationDataAsync()
        {
            return Task.Run(() => ParserFactory.Instance.Create<CalibrationResult>().Parse(Send(RelianceCommands.ReadCalibration)));
        }

        /// <summary>
        /// Whether the external flash has been erased for use since the board was made.
        /// </summary>
        public bool ReadExtFlashInitFlag() => Query(RelianceCommands.ReadExtFlashInitFlag)?.FirstOrDefault() == 1;

        public Task<ReturnCode> EraseExternalFlashAsync() => Task.Run(() => ToReturnCode(Send(RelianceCommands.EraseExtFlash)));

        public Task<LifetimeTelemetry> ReadLifetimeTelemetryAsync()
        {
            return Task.Run(() => ParserFactory.Instance.Create<LifetimeTelemetry>().Parse(Send(RelianceCommands.ReadLifetimeTelemetry)));
        }
    }
}
