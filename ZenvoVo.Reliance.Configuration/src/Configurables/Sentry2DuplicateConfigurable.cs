/*
 * Reads and writes the Sentry 2 duplicate keyword with command 0xAE (read) and 0xAF (write,
 * followed by the keyword bytes); a reply the parser can't read gives DefaultValue.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class Sentry2DuplicateConfigurable : IConfigurable<Sentry2DuplicateConfig>
    {
        /// <summary>
        /// This single instance is handed out on every failed read, so a change made to it shows up
        /// in later results.
        /// </summary>
        public Sentry2DuplicateConfig DefaultValue { get; } = new();

        public Sentry2DuplicateConfig Value { get; set; }

        public byte[] Getter => [0xAE];

        public byte[] Setter => new byte[] { 0xAF }.Concat(Value.Serialize()).ToArray();

        public Sentry2DuplicateConfig ReadGetResponse(IPacket resp)
        {
            var parser = ParserFactory.Instance.Create<Sentry2DuplicateConfig>();
            return parser.Parse(resp) ?? DefaultValue;
        }
    }
}
