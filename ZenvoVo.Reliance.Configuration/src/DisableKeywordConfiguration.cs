/*
 * Holds one disable-keyword entry, made up of an index and a keyword, and converts it to and from
 * device bytes. Serialize writes the index, a length byte and the keyword bytes. The nested parser
 * rebuilds only the keyword from a reply.
 */
using ZenvoVo.Core;
using System.Collections.Generic;

namespace ZenvoVo.Reliance.Configuration
{
    public class DisableKeywordConfiguration : IParseable
    {
        public int Index { get; set; }
        public int KeywordLength
        {
            get
            {
                return Keyword?.Value.Length ?? 0;
            }
        }
        public Field Keyword { get; set; }

        public byte[] Serialize()
        {
            var bytes = new List<byte>();

            // Index and length are each cast to one byte, so values above 255 wrap.
            bytes.Add((byte)Index);
            bytes.Add((byte)Keyword.Value.Length);
            bytes.AddRange(Keyword.GetValue());

            return bytes.ToArray();
        }

        internal class DisableKeywordsConfigurationParser : BaseModelParser<DisableKeywordConfiguration>
        {
            public override DisableKeywordConfiguration Parse(byte[] data)
            {
                if (data is null)
                    return null;

                // Index is not read from the reply and stays 0. NUL characters at either end of
                // the keyword are removed.
                return new DisableKeywordConfiguration
                {
                    Keyword = new Field { Value = data.ByteArrayToASCIIString().Trim('\0') }
                };
            }
        }
    }
}
