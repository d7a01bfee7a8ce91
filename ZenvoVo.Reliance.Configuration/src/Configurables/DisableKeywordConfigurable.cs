/*
 * Reads and writes one disable-keyword entry. Getter asks for the entry at Value.Index, and Setter
 * puts a command byte in front of Value's serialized bytes.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class DisableKeywordConfigurable : IConfigurable<DisableKeywordConfiguration>
    {
        public DisableKeywordConfiguration DefaultValue { get; set; }

        public DisableKeywordConfiguration Value { get; set; }

        /// <summary>
        /// Value must be set before Getter is read, because its Index picks the entry.
        /// </summary>
        public byte[] Getter => new byte[] { 0xB2, (byte)Value.Index };

        public byte[] Setter => new byte[] { 0xB3 }.Concat(Value.Serialize()).ToArray();

        public DisableKeywordConfiguration ReadGetResponse(IPacket resp)
        {
            var parser = ParserFactory.Instance.Create<DisableKeywordConfiguration>();
            return parser.Parse(resp) ?? DefaultValue;
        }
    }
}
