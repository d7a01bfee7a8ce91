/*
 * Holds the keyword of the Sentry 2 module's pre-payout check; it is written out through Field and
 * read back from the reply's ASCII bytes.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// The keyword that marks a ticket the Sentry 2 module checks before its payout.
    /// </summary>
    public class Sentry2PreSentryConfig : IParseable
    {
        public string PreSentryKeyword { get; set; }

        public byte[] Serialize()
        {
            // A null keyword is written as an empty one.
            return new Field { Value = PreSentryKeyword ?? string.Empty }.RawData;
        }

        internal class Sentry2PreSentryConfigParser : BaseModelParser<Sentry2PreSentryConfig>
        {
            public override Sentry2PreSentryConfig Parse(byte[] data)
            {
                if (data is null)
                    return null;

                // Trimming the zero padding makes a keyword slot that was never set read as an
                // empty string.
                return new Sentry2PreSentryConfig { PreSentryKeyword = data.ByteArrayToASCIIString().Trim('\0') };
            }
        }
    }
}
