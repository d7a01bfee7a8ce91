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
        /// An installed map needs the font module written again when the printer reports no
        /// usable module: an id or revision of 0 (never written) or 0xFFFF (erased flash).
        /// </summary>
        public bool ModuleRequiresUpdate(ushort id, ushort rev)
        {
            return IsInstalled && (id == 0 || id == ushort.MaxValue || rev == 0 || rev == ushort.MaxValue);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
