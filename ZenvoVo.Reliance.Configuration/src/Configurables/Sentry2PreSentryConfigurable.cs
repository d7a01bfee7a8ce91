/*
 * Reads and writes the Sentry 2 pre-Sentry setting with command 0xAA (read) and 0xAB (write,
 * followed by Value's serialized bytes); a reply the parser can't read gives DefaultValue.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class Sentry2PreSentryConfigurable : IConfigurable<Sentry2PreSentryConfig>
    {
        public Sentry2PreSentryConfig DefaultValue { get; } = new();

        public Sentry2PreSentryConfig Value { get; set; }

        public byte[] Getter => [0xAA];

        public byte[] Setter => new byte[] { 0xAB }.Concat(Value.Serialize()).ToArray();

        public Sentry2PreSentryConfig ReadGetResponse(IPacket resp)
        {
            var parser = ParserFactory.Instance.Create<Sentry2PreSentryConfig>();
            return parser.Parse(resp) ?? DefaultValue;
        }
    }
}
