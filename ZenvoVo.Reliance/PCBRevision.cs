using ZenvoVo.Core;

namespace ZenvoVo.Reliance
{
    /// <summary>
    /// The revision of the printer's circuit board: two characters, e.g. "B1".
    /// </summary>
    public class PCBRevision : IParseable
    {
        public PCBRevision(char major, char minor)
        {
            Major = major;
            Minor = minor;
        }

        /// <summary>
        /// Stands for a revision that could not be read; its characters are not ASCII.
        /// </summary>
        internal static PCBRevision Unreadable => new('\uFFFD', '\uFFFD');

        public char Major { get; }

        public char Minor { get; }

        public byte[] Serialize() => new[] { (byte)Major, (byte)Minor };

        public override string ToString() => $"{Major}{Minor}";

        internal class PCBRevisionParser : BaseModelParser<PCBRevision>
        {
            public override PCBRevision Parse(byte[] data)
            {
                return data?.Length == 2 ? new PCBRevision((char)data[0], (char)data[1]) : null;
            }
        }
    }
}
