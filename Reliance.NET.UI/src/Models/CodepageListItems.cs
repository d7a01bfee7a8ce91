using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenvoVo.Reliance.Font;

namespace Reliance.NET.UI.Models
{
    /// <summary>
    /// The codepage grid's rows: every codepage of the catalogue, marked with what the printer
    /// reports.
    /// </summary>
    public class CodepageListItems : ObservableCollection<CodepageListItem>
    {
        private static readonly List<int> CatalogueIds = new FontDetailsMap().Ids.OrderBy(x => x).ToList();

        /// <summary>
        /// Lists every catalogue codepage again (with FontMap's proof images); the installed ones
        /// are checked and the current default codepage is marked as default.
        /// </summary>
        public void Rebuild(ushort current, List<ushort> installed)
        {
            Clear();
            foreach (var id in CatalogueIds)
            {
                Add(new CodepageListItem(FontMap.GetById((ushort)id))
                {
                    IsInstalled = installed.Contains((ushort)id),
                    IsDefault = id == current
                });
            }
        }
    }
}
