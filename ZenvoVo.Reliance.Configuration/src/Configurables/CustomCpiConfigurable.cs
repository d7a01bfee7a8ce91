/*
 * Reads and writes one byte setting: Setter appends Value to a two-byte command, and
 * ReadGetResponse returns the parsed byte, or 0 when the reply holds none.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.Reliance.Configuration.Configurables;

public struct CustomCpiConfigurable : IConfigurable<byte>
{
    public byte DefaultValue => 0;

    public byte Value { get; set; }

    public byte[] Getter => new byte[] { 0x82, 0x0c };

    public byte[] Setter => new byte[] { 0x82, 0x0b, Value };

    public byte ReadGetResponse(IPacket resp)
    {
        var data = ParserFactory.Instance.Create<PacketedByte>().Parse(resp);
        return data.Value ?? DefaultValue;
    }
}
