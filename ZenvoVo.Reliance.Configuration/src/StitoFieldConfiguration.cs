/*
 * Encodes one template field as template index, field index, length and keyword bytes, and parses
 * a reply into a configuration that holds only the keyword. Field.GetValue swaps the date-time
 * placeholder for one 0x0F byte, and the parser turns any reply containing 0x0F back into that
 * placeholder text.
 */
using ZenvoVo.Core;
using System.Collections.Generic;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration
{
    public class StitoFieldConfiguration : IParseable
    {
        public int TemplateIndex { get; set; }
        public int FieldIndex { get; set; }

        public Field Keyword { get; set; }
        public int Length
        {
            // This throws if Keyword is null.
            get { return Keyword.Value.Length; }
        }

        public byte[] Serialize()
        {
            var bytes = new List<byte>();

            // Both indexes are cut to one byte, so a value of 256 is sent as 0.
            bytes.Add((byte)TemplateIndex);
            bytes.Add((byte)FieldIndex);
            // The date-time placeholder is sent with length 1 to match the single 0x0F byte that
            // GetValue writes; any other keyword sends its character count.
            bytes.Add((byte)(Keyword.Value == "<date-time>" ? 0x1 : Keyword.Value.Length));
            bytes.AddRange(Keyword.GetValue());

            return bytes.ToArray();
        }

        internal class StitoFieldConfigurationParser : BaseModelParser<StitoFieldConfiguration>
        {
            public override StitoFieldConfiguration Parse(byte[] data)
            {
                if (data is null)
                    return null;

                // TemplateIndex and FieldIndex stay 0. NULs and then whitespace are trimmed, so a
                // reply of "A\0\0" gives "A".
                return new StitoFieldConfiguration
                {
                    Keyword = new Field { Value = data.ByteArrayToASCIIString().Trim('\0').Trim().Contains('\u000F') ? "<date-time>" : data.ByteArrayToASCIIString().Trim('\0').Trim() }
                };
            }
        }
    }
}
