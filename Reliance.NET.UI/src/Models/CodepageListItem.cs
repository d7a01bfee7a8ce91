using System.ComponentModel;
using ZenvoVo.Reliance.Font;

namespace Reliance.NET.UI.Models
{
    /// <summary>
    /// One row of the codepage grid: a catalogue font and whether the printer has it installed
    /// and uses it as its default.
    /// </summary>
    public class CodepageListItem : INotifyPropertyChanged
    {
        private readonly FontDetails _details;
        private bool _isInstalled;
        private bool _isDefault;

        public CodepageListItem(FontDetails details)
        {
            _details = details;
        }

        public int Id => _details.Id;
        public string Comments => _details.Comments;
        public string ProofPath => _details.ProofPath;

        public bool IsInstalled
        {
            get => _isInstalled;
            set
            {
                _isInstalled = value;
                NotifyPropertyChanged(nameof(IsInstalled));
            }
        }

        public bool IsDefault
        {
            get => _isDefault;
            set
            {
                _isDefault = value;
                NotifyPropertyChanged(nameof(IsDefault));
            }
        }

        /// <summary>
        /// An installed map needs the font module written again when the printer's module is not the
        /// default one that carries the catalogue, or is an older revision of it.
        /// </summary>
        public bool ModuleRequiresUpdate(ushort id, ushort rev)
        {
            return IsInstalled && (id != FontDetailsMap.ModuleId || rev < FontDetailsMap.ModuleRevision);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
