/*
 * Reads and writes the printer's RS-232 port settings. Getter is the read request, and Setter is
 * the write prefix followed by the eight bytes that SerialConfiguration.Serialize gives.
 * ReadGetResponse parses the reply and gives null when parsing fails.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class Rs232Configurable : IConfigurable<SerialConfiguration>
    {
        public Rs232Configurable()
        {
        }

        public Rs232Configurable(SerialConfiguration config)
        {
            Value = config;
        }

        /// <summary>
        /// No default: a failed read gives null.
        /// </summary>
        public SerialConfiguration DefaultValue => null;

        public SerialConfiguration Value { get; set; }

        public byte[] Getter => [0x91, 0x02];

        /// <summary>
        /// Value must be set before this is read. The bytes are built anew on each access, so later
        /// changes to Value show up.
        /// </summary>
        public byte[] Setter => new byte[] { 0x91, 0x01 }.Concat(Value.Serialize()).ToArray();

        public SerialConfiguration ReadGetResponse(IPacket resp)
        {
            var parser = ParserFactory.Instance.Create<SerialConfiguration>();
            return parser.Parse(resp) ?? DefaultValue;
        }
    }
}
