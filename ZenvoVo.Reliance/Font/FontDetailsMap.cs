using System.Collections.Generic;
using System.Linq;

namespace ZenvoVo.Reliance.Font
{
    /// <summary>
    /// The catalogue of codepages, keyed by codepage number: every codepage the default font module
    /// carries.
    /// </summary>
    public class FontDetailsMap
    {
        /// <summary>
        /// The id and revision of the default font module, which carries every codepage here.
        /// </summary>
        public const ushort ModuleId = 0x0001;
        public const ushort ModuleRevision = 0x0003;

        protected Dictionary<int, FontDetails> FontDetails { get; } = new List<FontDetails>
        {
            new(32, "Space", "Blank characters only"),
            new(100, "PTI 100", "Printer codepage 100"),
            new(101, "PTI 101", "Printer codepage 101"),
            new(437, "CP437", "United States, DOS Latin US"),
            new(600, "CP600", "Codepage 600"),
            new(771, "CP771", "Lithuanian, KBL"),
            new(808, "CP808", "Cyrillic, Russian with euro sign"),
            new(850, "CP850", "Western Europe, DOS Latin 1"),
            new(863, "CP863", "French Canadian"),
            new(1252, "CP1252", "Western Europe, Windows Latin 1"),
            new(1328, "CP1328", "Codepage 1328"),
            new(4256, "CP4256", "Codepage 4256"),
        }.ToDictionary(f => f.Id);

        public bool Has(int id) => FontDetails.ContainsKey(id);

        public FontDetails this[int id] => FontDetails[id];

        /// <summary>
        /// The codepage of that name (ignoring case); null when there is none.
        /// </summary>
        public FontDetails FindByName(string name)
        {
            return FontDetails.Values.FirstOrDefault(f => string.Equals(f.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The codepage numbers of the catalogue.
        /// </summary>
        public IEnumerable<int> Ids => FontDetails.Keys;
    }
}
