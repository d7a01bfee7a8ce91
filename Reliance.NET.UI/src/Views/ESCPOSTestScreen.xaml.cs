using NLog;
using System.Text;
using System.Windows;
using ZenvoVo.Core;

namespace Reliance.NET.UI.Views
{
    /// <summary>
    /// Prints an editable ESC/POS sample on the connected printer. In the text, the word ESC
    /// stands for the escape byte (0x1B); everything else is sent as it is written.
    /// </summary>
    public partial class ESCPOSTestScreen : AbstractScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private string _mSample;

        public ESCPOSTestScreen()
        {
            InitializeComponent();
            // ESC a 1 centres the line, ESC a 0 goes back to the left; ESC 4 and ESC 5 turn italics
            // on and off.
            Sample = string.Join("\n",
                "ESC a1" + Properties.Resources.ESCPOS_HELLO_WORLD,
                "ESC a0" + Properties.Resources.ESCPOS_CENTER,
                "ESC 4" + Properties.Resources.ESCPOS_ITALIC + "ESC 5") + Properties.Resources.ESCPOS_TRAILER;
            DataContext = this;
        }

        public override string Title => Properties.Resources.TAB_ESCPOS;

        public string SyntaxText => Properties.Resources.ESCPOS_SYNTAX;

        public string PrintText => Properties.Resources.STR_PRINT;

        public string Sample
        {
            get => _mSample;
            set
            {
                _mSample = value;
                NotifyPropertyChanged(nameof(Sample));
            }
        }

        /// <summary>
        /// The sample as the printer gets it: ESC becomes the escape byte, line ends become LF.
        /// </summary>
        public static byte[] Encode(string sample)
        {
            var text = (sample ?? string.Empty).Replace("\r\n", "\n").Replace("ESC ", "\u001b").Replace("ESC", "\u001b");
            return Encoding.ASCII.GetBytes(text + "\n");
        }

        private async void Print_Click(object sender, RoutedEventArgs e)
        {
            var printer = PrintManager.Printer;
            if (printer == null)
            {
                ShowMessage(Properties.Resources.STR_ERROR, Properties.Resources.NO_PRINTER_CONNECTED);
                return;
            }

            var result = await printer.PrintDataAsync(Encode(Sample));
            Log.Info("ESC/POS test print: {0}", result.GetEnumName());
            if (result == ReturnCode.SUCCESS)
                ShowMessage(Properties.Resources.STR_SUCCESS, Properties.Resources.STR_TEST_PAGE_OKAY);
            else
                ShowMessage(Properties.Resources.STR_ERROR, string.Format(Properties.Resources.FMT_TEST_PAGE_ERROR, result.GetEnumName()));
        }
    }
}
