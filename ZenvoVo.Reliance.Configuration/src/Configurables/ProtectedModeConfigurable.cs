/*
 * Reads and writes a boolean flag. Setter encodes Value as byte 1 or 0 after a two-byte command,
 * and ReadGetResponse yields the parsed flag, or false when the reply holds none.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class ProtectedModeConfigurable : IConfigurable<bool>
    {
        public bool DefaultValue => false;

        public bool Value { get; set; }

        public byte[] Getter => [0x91, 0x1c];

        public byte[] Setter => [0x91, 0x1b, (byte)(Value ? 01 : 00)];

        public bool ReadGetResponse(IPacket resp)
        {
            var result = ParserFactory.Instance.Create<PacketedBool>().Parse(resp);
            return result.Value ?? DefaultValue;
        }
    }
}
