using ZenvoVo.Core;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.Reliance.Configuration.Configurables
{
    /// <summary>
    /// How ESC/POS scales glyphs; shares the 0x82 prefix with the custom CPI setting.
    /// </summary>
    public class EscPosFontScalingConfigurable : IConfigurable<RelianceScalarMode>
    {
        public RelianceScalarMode DefaultValue => RelianceScalarMode.PURE;

        public RelianceScalarMode Value { get; set; }

        public byte[] Getter => [0x82, 0x0e];

        public byte[] Setter => [0x82, 0x0d, (byte)Value];

        public RelianceScalarMode ReadGetResponse(IPacket resp)
        {
            var data = ParserFactory.Instance.Create<PacketedByte>().Parse(resp);
            return data.Value.HasValue ? (RelianceScalarMode)data.Value.Value : DefaultValue;
        }
    }
}
