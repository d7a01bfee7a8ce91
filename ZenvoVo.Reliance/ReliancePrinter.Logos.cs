using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Imaging;
using ZenvoVo.Reliance.Commands;

namespace ZenvoVo.Reliance
{
    public partial class ReliancePrinter
    {
        /// <summary>
        /// Replaces the logos in the printer's logo bank with these, in slot order. Progress runs
        /// over all of them; a logo the bank has no room for fails the store.
        /// </summary>
        public Task<ReturnCode> StoreLogosAsync(IList<IPrintLogo> logos, IProgressMonitor monitor)
        {
            return Task.Run(() =>
            {
                var result = ToReturnCode(Send(RelianceCommands.EraseLogos));
                var rasters = logos.Select(l => l.ToRaster()).ToList();
                var total = rasters.Sum(r => r.Length);
                var sent = 0;
                for (var i = 0; result == ReturnCode.SUCCESS && i < logos.Count; i++)
                {
                    var size = logos[i].Dimensions;
                    var slot = new[] { (byte)i, (byte)(size.WidthDots >> 8), (byte)size.WidthDots, (byte)(size.Height >> 8), (byte)size.Height };
                    var (done, length) = (sent, rasters[i].Length);
                    result = SendImage(RelianceCommands.FlashTargetLogo, slot, rasters[i], percent => monitor.ReportProgress((done + percent / 100 * length) * 100 / total));
                    sent += rasters[i].Length;
                }

                if (result != ReturnCode.SUCCESS)
                    monitor.ReportFailure("Storing logos failed: {0}", result.GetEnumName());

                return result;
            });
        }

        /// <summary>
        /// The number of slots in the logo bank; 0 when the printer does not answer.
        /// </summary>
        public uint GetLogoBankSize() => Query(RelianceCommands.GetLogoBankSize)?.BigEndianToUint() ?? 0;

        /// <summary>
        /// The header of a logo slot; null when the printer does not answer.
        /// </summary>
        public LogoHeader GetLogoHeader(int index)
        {
            var header = ParserFactory.Instance.Create<LogoHeader>().Parse(Send(RelianceCommands.GetLogoHeader, (byte)index));
            if (header != null)
                header.Index = index;

            return header;
        }

        /// <summary>
        /// Reads a stored logo back, in blocks, with progress.
        /// </summary>
        public Task<BasePrintLogo> ReadLogoAsync(LogoHeader header, IProgressMonitor monitor)
        {
            return Task.Run(() =>
            {
                var raster = new List<byte>();
                while (raster.Count < header.Size)
                {
                    var length = (int)System.Math.Min(BlockSize, header.Size - raster.Count);
                    var block = Query(new[] { RelianceCommands.ReadLogo, (byte)header.Index }.Concat(BigEndian(raster.Count)).Concat(new[] { (byte)(length >> 8), (byte)length }));
                    if (block == null || block.Length == 0)
                        throw new System.IO.IOException($"Reading logo {header.Index} failed at byte {raster.Count}");

                    raster.AddRange(block);
                    monitor.ReportProgress(100.0 * raster.Count / header.Size);
                }

                return BasePrintLogo.FromRaster(raster.ToArray(), header.WidthDots, header.Height);
            });
        }

        /// <summary>
        /// Prints the logo in a slot (0 is the first).
        /// </summary>
        public ReturnCode PrintLogo(int index) => ToReturnCode(Send(RelianceCommands.PrintLogo, (byte)index));

        public Task<ReturnCode> PrintLogoAsync(int index) => Task.Run(() => PrintLogo(index));
    }
}
