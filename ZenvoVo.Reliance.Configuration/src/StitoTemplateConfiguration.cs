/*
 * Holds one template entry (index, enabled flag and keyword) and converts it to and from device
 * bytes. Serialize sanitizes the keyword in place, then writes the index, the flag, a length byte
 * and the keyword bytes. The nested parser reads a reply whose first byte is the enabled flag and
 * whose remaining bytes are the keyword.
 */
using ZenvoVo.Core;
using System.Collections.Generic;
using System.IO;

namespace ZenvoVo.Reliance.Configuration
{
    public class StitoTemplateConfiguration : IParseable
    {
        public int Index { get; set; }
        public bool Enabled { get; set; }
        public Field Keyword { get; set; } = new();
        public int Length
        {
            get { return Keyword.Value.Length; }
        }

        public byte[] Serialize()
        {
            var bytes = new List<byte>();

            // Sanitize rewrites Keyword.RawData, so serializing changes this object, and Length
            // afterwards counts only the printable characters.
            Keyword.Sanitize();

            bytes.Add((byte)Index);
            bytes.Add((byte)(Enabled ? 0x01 : 0x00));
            // The length counts the bytes GetValue writes: one for the date-time placeholder.
            bytes.Add((byte)Keyword.GetValue().Length);
            bytes.AddRange(Keyword.GetValue());

            return bytes.ToArray();
        }

        internal class StitoTemplateConfigurationParser : BaseModelParser<StitoTemplateConfiguration>
        {
            public override StitoTemplateConfiguration Parse(byte[] data)
            {
                if (data is null)
                    return null;

                StitoTemplateConfiguration ret;

                using (var stream = new MemoryStream(data))
                using (var reader = new BinaryReader(stream))
                {
                    // Only a flag byte equal to 1 counts as enabled; 0x02 reads as false.
                    ret = new StitoTemplateConfiguration
                    {
                        Enabled = reader.ReadByte() == 1,
                    };
                    // The bytes after the flag become the keyword. Index is not part of the reply
                    // and stays 0.
                    ret.Keyword.Value = new string(reader.ReadChars(data.Length - 1));
                }

                return ret;
            }
        }
    }
}
