/*
 * Reads and writes the font the printer starts with (its size, which font and the codepage) as
 * four bytes.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    /// <summary>
    /// The start-up font; shares the 0x82 prefix with the other font settings.
    /// </summary>
    public class FontConfigurable : IConfigurable<FontConfiguration>
    {
        public FontConfiguration DefaultValue => null;

        public FontConfiguration Value { get; set; }

        public byte[] Getter => [0x82, 0x10];

        /// <summary>
        /// Value must be set first, as Serialize is called on it.
        /// </summary>
        public byte[] Setter => new byte[] { 0x82, 0x0f }.Concat(Value.Serialize()).ToArray();

        public FontConfiguration ReadGetResponse(IPacket resp)
        {
            var parser = ParserFactory.Instance.Create<FontConfiguration>();
            // There is no default, so a reply that is not exactly four bytes gives null.
            return parser.Parse(resp) ?? DefaultValue;
        }
    }
}
