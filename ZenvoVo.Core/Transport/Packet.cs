/*
 * Holds one reply's type and data. Null data counts as empty, so Count is 0, and GetBytes returns
 * a copy.
 */
namespace ZenvoVo.Core.Transport
{
    public class Packet : IPacket
    {
        private readonly PacketTypes _type;
        private readonly byte[] _data;

        public Packet(PacketTypes type, params byte[] data)
        {
            _type = type;
            _data = data ?? new byte[0];
        }

        public int Count => _data.Length;

        public PacketTypes GetPacketType() => _type;

        public byte[] GetBytes() => (byte[])_data.Clone();
    }
}
