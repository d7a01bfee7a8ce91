/*
 * Reads and writes one field of a template. Getter addresses the field by the template and field
 * indices in Value, and Setter puts a command byte in front of Value's serialized bytes.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class StitoFieldConfigurable : IConfigurable<StitoFieldConfiguration>
    {
        public StitoFieldConfiguration DefaultValue { get; }

        public StitoFieldConfiguration Value { get; set; }

        /// <summary>
        /// Value must be set first; each index is cast to a single byte.
        /// </summary>
        public byte[] Getter => [0xB6, (byte)Value.TemplateIndex, (byte)Value.FieldIndex];

        public byte[] Setter => new byte[] { 0xB7 }.Concat(Value.Serialize()).ToArray();

        public StitoFieldConfiguration ReadGetResponse(IPacket resp)
        {
            var parser = ParserFactory.Instance.Create<StitoFieldConfiguration>();
            return parser.Parse(resp) ?? DefaultValue;
        }
    }
}
