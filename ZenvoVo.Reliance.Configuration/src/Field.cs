/*
 * Holds a keyword as raw ASCII bytes with a string view over them. GetValue swaps a date-time
 * placeholder for a single marker byte, and Sanitize keeps only printable characters.
 */
using System.Linq;
using System.Text;

namespace ZenvoVo.Reliance.Configuration
{
    public class Field
    {
        public byte[] RawData;
        public int Index;
        public string Value
        {
            get
            {
                return Encoding.ASCII.GetString(RawData);
            }
            set
            {
                RawData = Encoding.ASCII.GetBytes(value);
            }
        }

        public byte[] GetValue()
        {
            // Surrounding whitespace is ignored, so " <date-time> " also matches.
            if (Value.Trim() == "<date-time>")
                return new byte[] { 0x0F };

            return RawData;
        }

        public void Sanitize()
        {
            // Keeps bytes from 0x20 to 0x7E, so a tab or NUL is dropped: "A\tB" becomes "AB".
            RawData = RawData.Where(b => b >= 0x20 && b <= 0x7E).ToArray();
        }
    }
}
