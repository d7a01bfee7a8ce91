/*
 * Reads and writes the global template settings. Getter is a single read byte, and Setter puts the
 * write byte in front of Value's serialized bytes. When parsing yields null, ReadGetResponse
 * returns the default GlobalStitoSettings built at construction.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class StitoGlobalConfigurable : IConfigurable<GlobalStitoSettings>
    {
        public GlobalStitoSettings DefaultValue { get; set; } = new();

        public GlobalStitoSettings Value { get; set; }

        public byte[] Getter => [0xB0];

        public byte[] Setter => new byte[] { 0xB1 }.Concat(Value.Serialize()).ToArray();

        public GlobalStitoSettings ReadGetResponse(IPacket resp)
        {
            var parser = ParserFactory.Instance.Create<GlobalStitoSettings>();
            return parser.Parse(resp) ?? DefaultValue;
        }
    }
}
