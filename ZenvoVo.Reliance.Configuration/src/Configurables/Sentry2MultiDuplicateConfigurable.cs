/*
 * Reads and writes one of the three further Sentry 2 duplicate keyword slots, picked by id, which
 * both commands send as their second byte; every result of ReadGetResponse carries that id.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class Sentry2MultiDuplicateConfigurable : IConfigurable<Sentry2MultiDuplicateConfig>
    {
        /// <summary>
        /// The slot (0 to 2) that is read or written.
        /// </summary>
        public int id { get; set; }

        public Sentry2MultiDuplicateConfig DefaultValue => new() { id = id };

        public Sentry2MultiDuplicateConfig Value { get; set; }

        public byte[] Getter => [0xB8, (byte)id];

        public byte[] Setter => new byte[] { 0xB9, (byte)id }.Concat(Value.Serialize()).ToArray();

        public Sentry2MultiDuplicateConfig ReadGetResponse(IPacket resp)
        {
            var config = ParserFactory.Instance.Create<Sentry2MultiDuplicateConfig>().Parse(resp) ?? DefaultValue;
            // The parser leaves id at 0, so it is copied here: with id 2 the read sends [0xB8,
            // 0x02] and the result has id 2.
            config.id = id;
            return config;
        }
    }
}
