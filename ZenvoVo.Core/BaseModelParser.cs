using ZenvoVo.Core.Transport;

namespace ZenvoVo.Core
{
    /// <summary>
    /// Turns the data of a printer reply into a model.
    /// </summary>
    public abstract class BaseModelParser<T>
    {
        /// <summary>
        /// Parses raw reply data; null stands for a reply that carried no data.
        /// </summary>
        public abstract T Parse(byte[] data);

        /// <summary>
        /// Parses the data of a reply packet. A missing packet, a packet other than ACK or an ACK
        /// without data is parsed as null data.
        /// </summary>
        public T Parse(IPacket packet)
        {
            var hasData = packet != null && packet.GetPacketType() == PacketTypes.ACK && packet.Count > 0;
            return Parse(hasData ? packet.GetBytes() : null);
        }
    }
}
