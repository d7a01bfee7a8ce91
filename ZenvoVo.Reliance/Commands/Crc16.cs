namespace ZenvoVo.Reliance.Commands
{
    /// <summary>
    /// The CRC that guards image blocks and whole images: CRC-16/CCITT (polynomial 0x1021,
    /// start value 0xFFFF).
    /// </summary>
    public static class Crc16
    {
        public static ushort Compute(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= (ushort)(b << 8);
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }

            return crc;
        }
    }
}
