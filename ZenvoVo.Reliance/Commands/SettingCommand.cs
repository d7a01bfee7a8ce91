using System.Collections.Generic;
using System.Linq;

namespace ZenvoVo.Reliance.Commands
{
    /// <summary>
    /// A setting the printer keeps: the command that writes it and the one that reads it back.
    /// A write is the set prefix, KeyLength key bytes (an index), then the value; a read is the get
    /// prefix and the same key bytes, and the reply is the stored value. Where LengthByteAt is not
    /// negative, the value carries a length byte at that offset that the reply leaves out. Where
    /// PadTo is above zero, the reply is the value padded with zeros to that length, as the printer
    /// keeps such values in fixed-size fields (an unset one reads as all zeros). Where SavedAtOnce,
    /// the printer keeps a write at once, as if saved; other writes last only until a restart
    /// unless the configuration is saved.
    /// </summary>
    public class SettingCommand
    {
        public SettingCommand(byte[] setPrefix, byte[] getPrefix, int keyLength = 0, int maxValueLength = 255, int lengthByteAt = -1, int padTo = 0, bool savedAtOnce = false)
        {
            SetPrefix = setPrefix;
            GetPrefix = getPrefix;
            KeyLength = keyLength;
            MaxValueLength = maxValueLength;
            LengthByteAt = lengthByteAt;
            PadTo = padTo;
            SavedAtOnce = savedAtOnce;
        }

        public byte[] SetPrefix { get; }

        public byte[] GetPrefix { get; }

        public int KeyLength { get; }

        /// <summary>
        /// The most value bytes the printer has room for; a longer write is refused.
        /// </summary>
        public int MaxValueLength { get; }

        public int LengthByteAt { get; }

        public int PadTo { get; }

        public bool SavedAtOnce { get; }

        public static IReadOnlyList<SettingCommand> All { get; } = new List<SettingCommand>
        {
            new([0x82, 0x0b], [0x82, 0x0c], maxValueLength: 1),
            new([0x82, 0x0d], [0x82, 0x0e], maxValueLength: 1),
            new([0x82, 0x0f], [0x82, 0x10], maxValueLength: 4),
            new([0x91, 0x01], [0x91, 0x02], maxValueLength: 8),
            new([0x91, 0x03], [0x91, 0x04], maxValueLength: 2),
            new([0x91, 0x05], [0x91, 0x06], keyLength: 1, maxValueLength: 2),
            new([0x91, 0x07], [0x91, 0x08], keyLength: 1, maxValueLength: 5),
            new([0x91, 0x1b], [0x91, 0x1c], maxValueLength: 1),
            new([0xA9], [0xA8], maxValueLength: 24, padTo: 24, savedAtOnce: true),
            new([0xAB], [0xAA], maxValueLength: 20, padTo: 20, savedAtOnce: true),
            new([0xAD], [0xAC], maxValueLength: 1, savedAtOnce: true),
            new([0xAF], [0xAE], maxValueLength: 20, padTo: 20, savedAtOnce: true),
            new([0xB1], [0xB0], maxValueLength: 2, savedAtOnce: true),
            new([0xB3], [0xB2], keyLength: 1, maxValueLength: 21, lengthByteAt: 0, padTo: 20, savedAtOnce: true),
            new([0xB5], [0xB4], keyLength: 1, maxValueLength: 22, lengthByteAt: 1, padTo: 21, savedAtOnce: true),
            new([0xB7], [0xB6], keyLength: 2, maxValueLength: 21, lengthByteAt: 0, padTo: 20, savedAtOnce: true),
            new([0xB9], [0xB8], keyLength: 1, maxValueLength: 20, padTo: 20, savedAtOnce: true),
        };

        public bool IsSetter(byte[] command) => Matches(command, SetPrefix);

        public bool IsGetter(byte[] command) => Matches(command, GetPrefix) && command.Length == GetPrefix.Length + KeyLength;

        private bool Matches(byte[] command, byte[] prefix) =>
            command.Length >= prefix.Length + KeyLength && command.Take(prefix.Length).SequenceEqual(prefix);
    }
}
