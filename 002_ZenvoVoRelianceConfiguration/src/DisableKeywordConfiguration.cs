using ZenvoVo.Core;
using System.Collections.Generic;
using System.IO;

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
            var l = new List<byte>();

            // Wire layout is index byte, length byte, then keyword bytes; index and length are
            // truncated to one byte, so values above 255 wrap.
            l.Add((byte)Index);
            // Throws if Keyword is null, even though KeywordLength tolerates null.
            l.AddRange(new byte[] { (byte)Keyword.Value.Length });
            l.AddRange(Keyword.GetValue());

            return l.ToArray();
        }

        internal class DisableKeywordsConfigurationParser : BaseModelParser<DisableKeywordConfiguration>
        {
            public override DisableKeywordConfiguration Parse(byte[] data)
            {
                if (data is null)
                    return null;

                var ret = new DisableKeywordConfiguration();

                using (var stream = new MemoryStream(data))
                using (var reader = new BinaryReader(stream))
                    ret = new DisableKeywordConfiguration
                    {
                        Keyword = new Field { Value = data.ByteArrayToASCIIString().Trim('\0') }
                    };

                return ret;
            }
        }
    }
}
