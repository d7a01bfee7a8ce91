using ZenvoVo.Core;

namespace ZenvoVo.Reliance.Telemetry
{
    /// <summary>
    /// The counters the printer keeps over its life.
    /// </summary>
    public class LifetimeTelemetry
    {
        public uint TicketsPrinted { get; set; }
        public uint LogosPrinted { get; set; }
        public uint Reboots { get; set; }
        public uint FlashUpdates { get; set; }
        public uint Calibrations { get; set; }

        /// <summary>
        /// Reads the counters, each four bytes, most significant first, in the order above.
        /// </summary>
        internal class LifetimeTelemetryParser : BaseModelParser<LifetimeTelemetry>
        {
            public override LifetimeTelemetry Parse(byte[] data)
            {
                if (data is null || data.Length != 20)
                    return null;

                var counters = new uint[5];
                for (var i = 0; i < counters.Length; i++)
                    counters[i] = data.Slice(i * 4, 4).BigEndianToUint();

                return new LifetimeTelemetry
                {
                    TicketsPrinted = counters[0],
                    LogosPrinted = counters[1],
                    Reboots = counters[2],
                    FlashUpdates = counters[3],
                    Calibrations = counters[4],
                };
            }
        }
    }
}
