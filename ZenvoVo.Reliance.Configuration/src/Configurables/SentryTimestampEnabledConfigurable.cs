/*
 * Reads and writes a boolean timestamp flag using one-byte read and write commands. Setter sends
 * Value as 1 or 0.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    public class SentryTimestampEnabledConfigurable : IConfigurable<bool>
    {
        public bool DefaultValue => false;

        public bool Value { get; set; }

        public byte[] Getter => [0xAC];

        public byte[] Setter => [0xAD, (byte)(Value ? 01 : 00)];

        public bool ReadGetResponse(IPacket resp)
        {
            // A null or non-ACK reply is not parsed; the cached Value comes back as the result.
            if (resp?.GetPacketType() != PacketTypes.ACK)
                return Value;

            var result = ParserFactory.Instance.Create<PacketedBool>().Parse(resp);

            return result.Value ?? DefaultValue;
        }
    }
}
