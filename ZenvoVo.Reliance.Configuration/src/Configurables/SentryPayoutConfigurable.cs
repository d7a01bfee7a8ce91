/*
 * Reads and writes the Sentry payout settings with command 0xA8 (read) and 0xA9 (write, followed
 * by Value's bytes); a reply the parser can't read gives DefaultValue, whose mode is Unused (0).
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class SentryPayoutConfigurable : IConfigurable<SentryPayoutConfig>
    {
        /// <summary>
        /// A failed read gives an unused configuration, as an unpaired printer reports.
        /// </summary>
        public SentryPayoutConfig DefaultValue { get; } = new();

        public SentryPayoutConfig Value { get; set; }

        public byte[] Getter => [0xA8];

        /// <summary>
        /// Value is serialized as it stands, keyword included; MakeTruncatedCopy gives a copy whose
        /// keyword is cut to the 20 characters the printer stores.
        /// </summary>
        public byte[] Setter => new byte[] { 0xA9 }.Concat(Value.Serialize()).ToArray();

        public SentryPayoutConfig ReadGetResponse(IPacket resp)
        {
            var parser = ParserFactory.Instance.Create<SentryPayoutConfig>();
            return parser.Parse(resp) ?? DefaultValue;
        }
    }
}
