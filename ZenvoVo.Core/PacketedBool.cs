namespace ZenvoVo.Core
{
    /// <summary>
    /// A flag carried as one byte in a reply; Value is null when the reply carried no data.
    /// </summary>
    public struct PacketedBool : IParseable
    {
        public bool? Value { get; set; }

        public byte[] Serialize()
        {
            return Value.HasValue ? new[] { (byte)(Value.Value ? 1 : 0) } : new byte[0];
        }

        internal class PacketedBoolParser : BaseModelParser<PacketedBool>
        {
            public override PacketedBool Parse(byte[] data)
            {
                return new PacketedBool { Value = data?.Length > 0 ? data[0] != 0 : null };
            }
        }
    }
}
