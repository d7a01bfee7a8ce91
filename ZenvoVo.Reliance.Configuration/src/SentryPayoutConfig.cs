/*
 * Holds the Sentry payout search settings and converts them to and from a layout of four setting
 * bytes (mode, case flag, line, skip count) followed by the keyword. MakeTruncatedCopy fits the
 * keyword to the printer's 20-character limit and leaves this object unchanged.
 */
using ZenvoVo.Core;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration
{
    public class SentryPayoutConfig : IParseable
    {
        /// <summary>
        /// The longest keyword the printer stores.
        /// </summary>
        public const int MaxKeywordLength = 20;

        public SentryPayoutParsingModes Mode { get; set; }
        public bool CaseSensitive { get; set; }
        public string Keyword { get; set; }
        public byte LineNumberToParseOn { get; set; }
        public byte NumberOfOccurrencesToSkip { get; set; }

        /// <summary>
        /// A copy whose keyword is cut to the length the printer stores.
        /// </summary>
        public SentryPayoutConfig MakeTruncatedCopy()
        {
            // MemberwiseClone copies every property, and strings can't change, so replacing the
            // copy's Keyword leaves the original untouched.
            var copy = (SentryPayoutConfig)MemberwiseClone();
            // A null keyword makes this test false and stays null; a 25-character keyword becomes
            // its first 20 characters.
            if (copy.Keyword?.Length > MaxKeywordLength)
                copy.Keyword = copy.Keyword.Substring(0, MaxKeywordLength);

            return copy;
        }

        public byte[] Serialize()
        {
            // Four setting bytes, then the keyword's ASCII bytes to the end.
            var bytes = new List<byte> { (byte)Mode, (byte)(CaseSensitive ? 0x01 : 0x00), LineNumberToParseOn, NumberOfOccurrencesToSkip };
            bytes.AddRange(new Field { Value = Keyword ?? string.Empty }.RawData);

            return bytes.ToArray();
        }

        public override string ToString()
        {
            return $"Mode={Mode}, CaseSensitive={CaseSensitive}, Keyword={Keyword}, Line={LineNumberToParseOn}, Skip={NumberOfOccurrencesToSkip}";
        }

        internal class SentryPayoutConfigParser : BaseModelParser<SentryPayoutConfig>
        {
            public override SentryPayoutConfig Parse(byte[] data)
            {
                // Fewer than four bytes can't hold the setting bytes, so null is returned and
                // SentryPayoutConfigurable falls back to its default.
                if (data is null || data.Length < 4)
                    return null;

                // Only a case byte of exactly 1 means case sensitive, and the keyword is read from
                // the array itself, from byte 4 on.
                using (var stream = new MemoryStream(data))
                using (var reader = new BinaryReader(stream))
                    return new SentryPayoutConfig
                    {
                        Mode = (SentryPayoutParsingModes)reader.ReadByte(),
                        CaseSensitive = reader.ReadByte() == 1,
                        LineNumberToParseOn = reader.ReadByte(),
                        NumberOfOccurrencesToSkip = reader.ReadByte(),
                        Keyword = data.Skip(4).ToArray().ByteArrayToASCIIString().Trim('\0'),
                    };
            }
        }
    }
}
