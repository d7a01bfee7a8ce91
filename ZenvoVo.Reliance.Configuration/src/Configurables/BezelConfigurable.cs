/*
 * Reads the bezel light settings of the printer state named by Mode and writes those of Value, for
 * one state at a time.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class BezelConfigurable : IConfigurable<BezelConfiguration>
    {
        /// <summary>
        /// The printer state whose bezel light is read; a write takes the mode from Value.
        /// </summary>
        public BezelModes Mode { get; set; }

        public BezelConfiguration DefaultValue => null;

        public BezelConfiguration Value { get; set; }

        public byte[] Getter => [0x91, 0x08, (byte)Mode];

        /// <summary>
        /// Value must be set first; its Serialize gives mode, duty cycle and the interval as four
        /// big-endian bytes.
        /// </summary>
        public byte[] Setter => new byte[] { 0x91, 0x07 }.Concat(Value.Serialize()).ToArray();

        public BezelConfiguration ReadGetResponse(IPacket resp)
        {
            var config = ParserFactory.Instance.Create<BezelConfiguration>().Parse(resp) ?? DefaultValue;
            // The reply holds no mode, so the one asked for is stamped on; with no default, a
            // reply that does not parse stays null.
            if (config != null)
                config.BezelMode = Mode;

            return config;
        }
    }
}
