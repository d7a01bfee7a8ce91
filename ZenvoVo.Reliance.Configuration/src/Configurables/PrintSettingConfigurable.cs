using ZenvoVo.Core;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    /// <summary>
    /// One of the print settings, chosen by Setting; its value is a 16-bit number (a flag, an enum
    /// value or a length) sent most significant byte first.
    /// </summary>
    public class PrintSettingConfigurable : IConfigurable<ushort>
    {
        public PrintSettingConfigurable(PrintSetting setting)
        {
            Setting = setting;
        }

        public PrintSetting Setting { get; }

        public ushort DefaultValue => 0;

        public ushort Value { get; set; }

        public byte[] Getter => [0x91, 0x06, (byte)Setting];

        public byte[] Setter => [0x91, 0x05, (byte)Setting, (byte)(Value >> 8), (byte)Value];

        public ushort ReadGetResponse(IPacket resp)
        {
            var data = resp?.GetPacketType() == PacketTypes.ACK ? resp.GetBytes() : null;
            return data?.Length == 2 ? (ushort)data.BigEndianToUint() : DefaultValue;
        }
    }
}
