/*
 * Writes two boolean settings as a two-byte payload and reads them back, with the nested parser
 * consuming the bytes in the same order that Serialize writes them.
 */
using ZenvoVo.Core;
using System.Collections.Generic;
using System.IO;

namespace ZenvoVo.Reliance.Configuration
{
    public class GlobalStitoSettings : IParseable
    {
        /// <summary>
        /// Parsing defaults to enabled, while case sensitivity defaults to false.
        /// </summary>
        public bool EnableParsing { get; set; } = true;
        public bool CaseSensitive { get; set; }

        public byte[] Serialize()
        {
            var bytes = new List<byte>();

            // Two flag bytes in fixed order: parsing enabled, then case sensitivity; the parser
            // reads them back in the same order.
            bytes.Add((byte)(EnableParsing ? 0x01 : 0x00));
            bytes.Add((byte)(CaseSensitive ? 0x01 : 0x00));

            return bytes.ToArray();
        }

        internal class GlobalStitoParser : BaseModelParser<GlobalStitoSettings>
        {
            public override GlobalStitoSettings Parse(byte[] data)
            {
                // A null payload gives null, not an instance holding the defaults.
                if (data is null)
                    return null;

                GlobalStitoSettings ret;

                // Only a byte equal to 1 reads as true, so a byte of 2 parses as false. A payload
                // shorter than two bytes makes ReadByte throw EndOfStreamException.
                using (var stream = new MemoryStream(data))
                using (var reader = new BinaryReader(stream))
                    ret = new GlobalStitoSettings
                    {
                        EnableParsing = reader.ReadByte() == 1,
                        CaseSensitive = reader.ReadByte() == 1,
                    };

                return ret;
            }
        }
    }
}
