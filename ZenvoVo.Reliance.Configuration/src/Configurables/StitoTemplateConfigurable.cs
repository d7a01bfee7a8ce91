/*
 * Reads and writes one template by index. Getter requests the template at Value.Index, and Setter
 * sends the write byte followed by Value.Serialize(), which strips non-printable keyword bytes
 * first.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class StitoTemplateConfigurable : IConfigurable<StitoTemplateConfiguration>
    {
        public StitoTemplateConfiguration DefaultValue { get; } = new();

        public StitoTemplateConfiguration Value { get; set; }

        public byte[] Getter => [0xB4, (byte)Value.Index];

        public byte[] Setter => new byte[] { 0xB5 }.Concat(Value.Serialize()).ToArray();

        public StitoTemplateConfiguration ReadGetResponse(IPacket resp)
        {
            var parser = ParserFactory.Instance.Create<StitoTemplateConfiguration>();
            // A null parse returns the same DefaultValue instance every time.
            return parser.Parse(resp) ?? DefaultValue;
        }
    }
}
