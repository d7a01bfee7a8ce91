/*
 * Screen that shows bezel configurations, starting from the library defaults, and can reload them
 * from the printer, write the edited list, or restore defaults. Refresh reads the printer's list
 * into BezelConfigs. ApplyVisibleSettings and ApplyDefaultSettings both go through
 * ApplyBezelConfigs, which sets the configuration and then saves the RAM configuration.
 * SetHelpText builds the help block from resource text, bolding listed keywords.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;


namespace Reliance.NET.UI.Views
{
    /// <summary>
    /// Interaction logic for BezelScreen.xaml
    /// </summary>
    public partial class BezelScreen : AbstractScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private ObservableCollection<BezelListItem> _mBezelConfigs;

        public BezelScreen()
        {
            // Defaults fill the list before InitializeComponent, so bindings made while loading
            // the XAML find a populated collection.
            var configs = BezelConfiguration.GetDefaults();
            _mBezelConfigs = new ObservableCollection<BezelListItem>(BezelListItem.FromList(configs));
            InitializeComponent();
            DataContext = this;
            // IsScreenSupportedByTarget now rejects revisions below 1.20.151.
            MinimumVersion = Revlev.From("1.20.151");
            SetHelpText();
        }

        public override string Title => Properties.Resources.TAB_BEZEL;

        public override bool CanBeReadonly => true;

        public ObservableCollection<BezelListItem> BezelConfigs
        {
            // Each get returns a new collection, so adding or removing entries on it leaves the
            // stored list alone, while the BezelListItem objects are shared and edits to them
            // persist.
            get => new ObservableCollection<BezelListItem>(_mBezelConfigs);
            set
            {
                _mBezelConfigs = value;
                NotifyPropertyChanged(nameof(BezelConfigs));
            }
        }

        public override bool ShowApplyButton => true;

        public override bool ShowRefreshButton => true;

        public override bool ShowDefaultButton => true;

        public override async Task<AbstractActionResult> ApplyDefaultSettings(ReliancePrinter printer)
        {
            // Fails before touching the list when no printer is attached.
            if (PrintManager.Printer == null) return AbstractActionResult.Failure;

            var defaults = BezelConfiguration.GetDefaults();
            // The visible list is replaced before sending, so it shows defaults whether or not the
            // write succeeds.
            BezelConfigs = new ObservableCollection<BezelListItem>(BezelListItem.FromList(defaults));
            var ret = await ApplyBezelConfigs(defaults);
            if (ret == ReturnCode.OK)
            {
                ShowMessage(Properties.Resources.STR_SUCCESS, Properties.Resources.SUCCESS_RESTORE_DEFAULTS);
                return AbstractActionResult.Success;
            }

            ShowMessage(Properties.Resources.STR_ERROR, Properties.Resources.ERROR_RESTORE_DEFAULTS);
            return AbstractActionResult.Failure;
        }

        public override async Task<AbstractActionResult> Refresh(ReliancePrinter printer)
        {
            if (PrintManager.Printer == null) return AbstractActionResult.Failure;

            var configs = await PrintManager.Printer.GetBezelConfigurationAsync();
            BezelConfigs = new ObservableCollection<BezelListItem>(BezelListItem.FromList(configs));
            return BezelConfigs.Count > 0 ? AbstractActionResult.Success : AbstractActionResult.Failure;
        }

        public override async Task<AbstractActionResult> ApplyVisibleSettings(ReliancePrinter printer)
        {
            // A missing printer or an empty list comes back as a non-OK code from
            // ApplyBezelConfigs and shows the error message.
            var ret = await ApplyBezelConfigs(BezelConfigs.Select(x => x.Bezel).ToList());
            if (ret == ReturnCode.OK)
            {
                ShowMessage(Properties.Resources.STR_SUCCESS, Properties.Resources.SUCCESS_SAVED_SETTINGS);
                return AbstractActionResult.Success;
            }

            ShowMessage(Properties.Resources.STR_ERROR, Properties.Resources.ERROR_SAVED_SETTINGS);
            return AbstractActionResult.Failure;
        }

        private async Task<ReturnCode> ApplyBezelConfigs(IList<BezelConfiguration> bezels)
        {
            // PARSE_ERROR marks an empty list and BAD_URL a missing printer.
            if (bezels.Count == 0) return ReturnCode.PARSE_ERROR;
            if (PrintManager.Printer == null) return ReturnCode.BAD_URL;
            // Saving runs only when setting succeeds; otherwise the set failure is logged and
            // returned unsaved.
            var retVal = PrintManager.Printer.SetBezelConfiguration(bezels);
            if (retVal == ReturnCode.OK)
                return await PrintManager.Printer.SaveRAMConfigAsync();
            Log.Error("Failed to save bezel config: {0}", retVal.GetEnumName());
            return retVal;
        }

        private void SetHelpText()
        {
            AboutBlock.Inlines.Clear();
            var cmp = new StringCompareIgnoreSpaceAndCase();
            // Split() with no arguments splits on whitespace, so each word is added separately
            // followed by one space.
            var words = Properties.Resources.BEZEL_HELP.Split();
            var keywords = Properties.Resources.BEZEL_HELP_KEYWORDS.Split().ToList();

            foreach (var word in words)
            {
                var text = word;
                // A token starting with the two characters \n becomes a blank line, and Replace
                // strips every such marker, e.g. \nSetup yields a paragraph break then Setup.
                if (text.StartsWith("\\n"))
                {
                    AboutBlock.Inlines.Add("\n\n");
                    text = text.Replace("\\n", "");
                }

                // Matching uses StringCompareIgnoreSpaceAndCase rather than plain equality.
                if (keywords.Contains(text, cmp))
                {
                    AboutBlock.Inlines.Add(new System.Windows.Documents.Run(text + " ") { FontWeight = FontWeights.Bold });
                }
                else
                {
                    AboutBlock.Inlines.Add(text + " ");
                }
            }
        }

        private void Test_Click(object sender, RoutedEventArgs e)
        {
            // Returns silently when no printer is attached.
            if (PrintManager.Printer == null) return;
            PrintManager.Printer.PrintBlankTicket(100, 1057);
        }
    }
}
