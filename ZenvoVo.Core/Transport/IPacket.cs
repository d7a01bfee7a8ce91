namespace ZenvoVo.Core.Transport
{
    /// <summary>
    /// A reply from the device: its type and its data.
    /// </summary>
    public interface IPacket
    {
        /// <summary>
        /// Number of data bytes.
        /// </summary>
        int Count { get; }

        PacketTypes GetPacketType();

        /// <summary>
        /// The data bytes, without framing.
        /// </summary>
        byte[] GetBytes();
    }
}
