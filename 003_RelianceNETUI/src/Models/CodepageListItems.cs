using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenvoVo.Reliance.Font;

namespace Reliance.NET.UI.Models
{
    /// <summary>
    /// The codepage grid's rows: every font of the catalogue (FontMap's, with its proof images),
    /// marked with what the printer reports.
    /// </summary>
    public class CodepageListItems : ObservableCollection<CodepageListItem>
    {
        private static readonly Catalogue Fonts = new Catalogue();

        /// <summary>
        /// Lists every catalogue font again; the installed ones are checked and the current
        /// default codepage is marked as default.
        /// </summary>
        public void Rebuild(ushort current, List<ushort> installed)
        {
            Clear();
            foreach (var details in Fonts.All)
            {
                Add(new CodepageListItem(details)
                {
                    IsInstalled = installed.Contains((ushort)details.Id),
                    IsDefault = details.Id == current
                });
            }
        }

        /// <summary>
        /// Opens up the catalogue's font table, which FontDetailsMap keeps protected.
        /// </summary>
        private sealed class Catalogue : MyFontDetailsMap
        {
            public IEnumerable<FontDetails> All => FontDetails.Values.OrderBy(x => x.Id);
        }
    }
}
