/*
 * Holds the Sentry 2 duplicate keyword and turns it into the bytes the printer stores, and back
 * again; the parser takes every byte of the reply as keyword text and trims zero characters from
 * both ends.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// The keyword that marks a duplicate ticket for the Sentry 2 module.
    /// </summary>
    public class Sentry2DuplicateConfig : IParseable
    {
        public string DuplicateKeyword { get; set; }

        public byte[] Serialize()
        {
            // A null keyword is written as an empty one.
            return new Field { Value = DuplicateKeyword ?? string.Empty }.RawData;
        }

        internal class Sentry2DuplicateConfigParser : BaseModelParser<Sentry2DuplicateConfig>
        {
            public override Sentry2DuplicateConfig Parse(byte[] data)
            {
                if (data is null)
                    return null;

                return new Sentry2DuplicateConfig { DuplicateKeyword = data.ByteArrayToASCIIString().Trim('\0') };
            }
        }
    }
}
