/*
 * Describes the printer's RS-232 port as an eight-byte value: the baud rate as four big-endian
 * bytes, then data bits, parity, stop bits and handshake at one byte each. Serialize and the
 * parser use the same order. The parser builds its result through SerialConfigurationBuilder,
 * because the other settings have internal setters.
 */
using ZenvoVo.Core;
using System.Linq;
using System.Runtime.Serialization;

namespace ZenvoVo.Reliance.Configuration
{
    public enum SerialParity : byte
    {
        None = 0,
        Even = 1,
        Odd = 2,
    }

    public enum SerialStopbits : byte
    {
        One = 1,
        Two = 2,
    }

    /// <summary>
    /// Flow control; the EnumMember values are the names the program shows.
    /// </summary>
    public enum SerialHandshake : byte
    {
        [EnumMember(Value = "None")]
        NONE = 0,
        [EnumMember(Value = "Xon/Xoff")]
        XON_XOFF = 1,
        [EnumMember(Value = "RTS/CTS")]
        RTS_CTS = 2,
    }

    /// <summary>
    /// The printer's RS-232 port settings. Made by <see cref="SerialConfigurationBuilder"/>.
    /// </summary>
    public class SerialConfiguration : IParseable
    {
        /// <summary>
        /// With an internal constructor, code outside this assembly can get an instance only
        /// through the builder or the parser.
        /// </summary>
        internal SerialConfiguration()
        {
        }

        public int BaudRate { get; internal set; }
        public byte Databits { get; internal set; }
        public SerialParity Parity { get; internal set; }
        public SerialStopbits Stopbits { get; internal set; }
        public SerialHandshake Handshake { get; set; }

        /// <summary>
        /// For 9600 baud the first four bytes are 0x00 0x00 0x25 0x80; each enum is written as its
        /// numeric value, so Odd parity becomes 2.
        /// </summary>
        public byte[] Serialize()
        {
            // Baud rate as four big-endian bytes, then one byte each for the rest.
            return new[] { (byte)(BaudRate >> 24), (byte)(BaudRate >> 16), (byte)(BaudRate >> 8), (byte)BaudRate, Databits, (byte)Parity, (byte)Stopbits, (byte)Handshake };
        }

        public override string ToString()
        {
            return $"{BaudRate} {Databits}-{Parity}-{Stopbits} {Handshake}";
        }

        internal class SerialConfigurationParser : BaseModelParser<SerialConfiguration>
        {
            public override SerialConfiguration Parse(byte[] data)
            {
                // Any length other than eight gives null, which Rs232Configurable passes on
                // unchanged because its default is null.
                if (data is null || data.Length != 8)
                    return null;

                return new SerialConfigurationBuilder()
                    .SetBaudRate(data.Take(4).ToArray().BigEndianToInt())
                    .SetDataBits(data[4])
                    .SetParity((SerialParity)data[5])
                    .SetStopBits((SerialStopbits)data[6])
                    .SetFlowControl((SerialHandshake)data[7])
                    .Build();
            }
        }
    }
}
