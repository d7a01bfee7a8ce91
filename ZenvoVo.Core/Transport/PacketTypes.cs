namespace ZenvoVo.Core.Transport
{
    /// <summary>
    /// The kind of a reply: ACK carries the requested data, NAK refuses the command.
    /// </summary>
    public enum PacketTypes : byte
    {
        ACK = 0xAA,
        NAK = 0xAC,
    }
}
