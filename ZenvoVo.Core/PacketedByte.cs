namespace ZenvoVo.Core
{
    /// <summary>
    /// A single byte carried in a reply; Value is null when the reply carried no data.
    /// </summary>
    public struct PacketedByte : IParseable
    {
        public byte? Value { get; set; }

        public byte[] Serialize()
        {
            return Value.HasValue ? new[] { Value.Value } : new byte[0];
        }

        internal class PacketedByteParser : BaseModelParser<PacketedByte>
        {
            public override PacketedByte Parse(byte[] data)
            {
                return new PacketedByte { Value = data?.Length > 0 ? data[0] : null };
            }
        }
    }
}
