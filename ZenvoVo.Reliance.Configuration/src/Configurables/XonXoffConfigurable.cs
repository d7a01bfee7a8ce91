/*
 * Reads and writes the Xon and Xoff codes with commands 0x91 0x04 (read) and 0x91 0x03 (write); a
 * reply that fails to parse gives XonXoffConfiguration.Default, which is a new object holding DC1
 * and DC3 on each call.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class XonXoffConfigurable : IConfigurable<XonXoffConfiguration>
    {
        public XonXoffConfiguration DefaultValue => XonXoffConfiguration.Default;

        public XonXoffConfiguration Value { get; set; }

        public byte[] Getter => [0x91, 0x04];

        public byte[] Setter => new byte[] { 0x91, 0x03 }.Concat(Value.Serialize()).ToArray();

        public XonXoffConfiguration ReadGetResponse(IPacket resp)
        {
            var parser = ParserFactory.Instance.Create<XonXoffConfiguration>();
            return parser.Parse(resp) ?? DefaultValue;
        }
    }
}
