using System.Windows.Controls;

namespace Reliance.NET.UI.Dialogs
{
    /// <summary>
    /// Asks for the date, time and time zone to set the printer's clock to; the owner sets a
    /// DateTimeDialogViewModel as DataContext.
    /// </summary>
    public partial class DateTimeDialog : UserControl
    {
        public DateTimeDialog()
        {
            InitializeComponent();
        }
    }
}
