/*
 * Backs the printer's Sentry payout parsing screen. The Update methods copy printer configuration
 * objects into bindable properties, and the Get methods build new configuration objects from the
 * backing fields. The mapping between view modes and payout parsing modes differs in each
 * direction, so a read-then-write round trip can change the mode. The async methods send commands
 * straight to a ReliancePrinter: they toggle the Sentry timestamp configurable, set the real-time
 * clock from a dialog value or from UTC now, or disable payout parsing and reboot. Every property
 * setter stores its value through the base SetProperty.
 */
using System;
using System.Threading.Tasks;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;
using Reliance.NET.UI.Dialogs;


namespace Reliance.NET.UI.ViewModels
{
    internal class SentryScreenViewModel : BaseViewModel
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private IDialogCoordinator _dialogCoordinator;
        private SentryParsingViews _mode;
        private bool _caseSensitive;
        private int _numberOfOccurrencesToSkip;
        /// <summary>
        /// Starts at 1, and choosing Exact mode resets it to 1.
        /// </summary>
        private int _lineNumberToParseOn = 1;
        private string _keyword;
        private bool _areSentry2ConfigsSupported;
        private bool _isTimestampSupported;
        private string _preSentryKeyword;
        private string _duplicateKeyword;
        private string _duplicateKeyword2;
        private string _duplicateKeyword3;
        private string _duplicateKeyword4;
        private bool _isSentryTimestampEnabled;

        #endregion
        #region Setup

        public SentryScreenViewModel(IDialogCoordinator dialogCoordinator) : base()
        {
            _dialogCoordinator = dialogCoordinator;
        }

        public void UpdateConfiguration(SentryPayoutConfig config)
        {
            if (config == null) return;
            // Disabled and Standard both show as Standard, and Skip and SkipWildCard both show as
            // Skip. GetConfiguration works out the wildcard choice again from the skip count and
            // never produces Disabled. An unlisted mode throws here, and nothing in this method
            // catches it. Mode is assigned before LineNumberToParseOn, so the Exact reset to 1 is
            // overwritten by the config's own line number.
            Mode = config.Mode switch
            {
                SentryPayoutParsingModes.Disabled => SentryParsingViews.Standard,
                SentryPayoutParsingModes.Standard => SentryParsingViews.Standard,
                SentryPayoutParsingModes.Skip => SentryParsingViews.Skip,
                SentryPayoutParsingModes.ExactMatch => SentryParsingViews.Exact,
                SentryPayoutParsingModes.SkipWildCard => SentryParsingViews.Skip,
                _ => throw new ArgumentOutOfRangeException()
            };
            CaseSensitive = config.CaseSensitive;
            NumberOfOccurrencesToSkip = config.NumberOfOccurrencesToSkip;
            LineNumberToParseOn = config.LineNumberToParseOn;
            Keyword = config.Keyword;
        }

        public void UpdateSentry2PreSentryConfiguration(Sentry2PreSentryConfig config)
        {
            // A null config falls back to a default instance, and the ?? below keeps the property
            // non-null.
            if (config == null)
                config = new Sentry2PreSentryConfig();
            PreSentryKeyword = config.PreSentryKeyword ?? "";
        }

        public void UpdateTimestampEnabled(bool isEnabled)
        {
            IsSentryTimestampEnabled = isEnabled;
        }

        public void UpdateSentry2DuplicateConfiguration(Sentry2DuplicateConfig config)
        {
            if (config == null)
                config = new Sentry2DuplicateConfig();
            DuplicateKeyword = config.DuplicateKeyword ?? "";
        }

        public void UpdateSentry2DuplicateWrapperConfiguration(Sentry2DuplicateWrapperConfig config)
        {
            // Needs a non-null config with at least three entries. Slots 0, 1 and 2 fill
            // DuplicateKeyword2, 3 and 4 by position, matching the ids written by
            // GetSentry2DuplicateWrapperConfiguration.
            DuplicateKeyword2 = config.Sentry2MultiDuplicateConfigs[0].DuplicateKeyword ?? "";
            DuplicateKeyword3 = config.Sentry2MultiDuplicateConfigs[1].DuplicateKeyword ?? "";
            DuplicateKeyword4 = config.Sentry2MultiDuplicateConfigs[2].DuplicateKeyword ?? "";
        }

        #endregion
        #region Methods

        public SentryPayoutConfig GetConfiguration()
        {
            try
            {
                // In Skip view the skip count picks the device mode: 2 gives SkipWildCard and 0
                // gives Skip.
                var mode = Mode switch
                {

                    SentryParsingViews.Standard => SentryPayoutParsingModes.Standard,
                    SentryParsingViews.Skip => _numberOfOccurrencesToSkip > 0
                        ? SentryPayoutParsingModes.SkipWildCard : SentryPayoutParsingModes.Skip,
                    SentryParsingViews.Exact => SentryPayoutParsingModes.ExactMatch,
                    _ => throw new ArgumentOutOfRangeException()
                };
                // Both counts are narrowed to byte, so in an unchecked context a value of 300 is
                // sent as 44.
                return new SentryPayoutConfig()
                {
                    Mode = mode,
                    CaseSensitive = _caseSensitive,
                    Keyword = _keyword,
                    LineNumberToParseOn = (byte)_lineNumberToParseOn,
                    NumberOfOccurrencesToSkip = (byte)_numberOfOccurrencesToSkip
                };
            }
            catch (ArgumentException e)
            {
                // ArgumentOutOfRangeException derives from ArgumentException, so an unmapped Mode
                // lands here, and callers must handle the null result.
                Logger.Error("Exception thrown attempting to get Sentry payout config: {0}", e);
                return null;
            }
        }


        /// <summary>
        /// Sends the keyword as stored, which is null if nothing has been loaded or typed yet.
        /// </summary>
        public Sentry2PreSentryConfig GetSentry2PreSentryConfiguration()
        {
            return new Sentry2PreSentryConfig()
            {
                PreSentryKeyword = _preSentryKeyword
            };
        }
        public Sentry2DuplicateConfig GetSentry2DuplicateConfiguration()
        {
            return new Sentry2DuplicateConfig()
            {
                DuplicateKeyword = _duplicateKeyword
            };
        }


        #endregion

        #region Properties

        /// <summary>
        /// Filled by UpdateTimestampEnabled. The printer commands below do not update it.
        /// </summary>
        public bool IsSentryTimestampEnabled
        {
            get => _isSentryTimestampEnabled;
            set => SetProperty(ref _isSentryTimestampEnabled, value);
        }

        /// <summary>
        /// Stored in _isTimestampSupported. Nothing in this class sets it, so it is set by outside
        /// callers.
        /// </summary>
        public bool IsSentryTimestampSupported
        {
            get => _isTimestampSupported;
            set => SetProperty(ref _isTimestampSupported, value);
        }


        public async Task SetDateTime(ReliancePrinter printer)
        {

            // Waits until the dialog completes its result before any command is sent to the
            // printer.
            var result = await ShowDateTimePickerDialog(_dialogCoordinator);
            // Timestamping is switched on before the clock is set. The return codes of both
            // printer calls are ignored.
            await printer.SetConfigurableAsync(new SentryTimestampEnabledConfigurable()
            {
                Value = true
            });
            // DateTime.Parse uses the current culture and throws FormatException if the dialog
            // string cannot be parsed. By then timestamping has already been enabled.
            await printer.SetRTCAsync(DateTime.Parse(result));
        }
        public async Task TurnOffRTC(ReliancePrinter printer)
        {
            // Only turns timestamping off, and leaves the printer clock as it is.
            await printer.SetConfigurableAsync(new SentryTimestampEnabledConfigurable()
            {
                Value = false
            });
        }
        public async Task SetUTC(ReliancePrinter printer)
        {
            await printer.SetConfigurableAsync(new SentryTimestampEnabledConfigurable()
            {
                Value = true
            });
            // Same order as SetDateTime, but the clock is set from UTC now with no dialog.
            await printer.SetRTCAsync(DateTime.UtcNow);
        }
        private async Task<string> ShowDateTimePickerDialog(IDialogCoordinator dialogCoordinator)
        {
            // The dialog view model completes this source. If it is never completed, the awaits
            // below never finish and the dialog stays open.
            TaskCompletionSource<string> tcs = new();

            DateTimeDialogViewModel dialogViewModel = new(tcs);
            CustomDialog dialog = new()
            {
                Content = new DateTimeDialog()
                {
                    DataContext = dialogViewModel
                }
            };

            // Passing this as the context ties the dialog to the view bound to this view model.
            await dialogCoordinator.ShowMetroDialogAsync(this, dialog);

            var result = await tcs.Task;

            // Hidden only after the result arrives, so the dialog closes once a value has been
            // chosen.
            await dialogCoordinator.HideMetroDialogAsync(this, dialog);

            return result;
        }

        public Sentry2DuplicateWrapperConfig GetSentry2DuplicateWrapperConfiguration()
        {
            //Hardcoded for 3 dupe types only
            var wrapperConfig = new Sentry2DuplicateWrapperConfig();
            // Ids 0 to 2 pair with DuplicateKeyword2 to 4, the same order
            // UpdateSentry2DuplicateWrapperConfiguration reads.
            wrapperConfig.Sentry2MultiDuplicateConfigs = new Sentry2MultiDuplicateConfig[]{
                new Sentry2MultiDuplicateConfig() { DuplicateKeyword = _duplicateKeyword2, id = 0 },
                new Sentry2MultiDuplicateConfig() { DuplicateKeyword = _duplicateKeyword3, id = 1 },
                new Sentry2MultiDuplicateConfig() { DuplicateKeyword = _duplicateKeyword4, id = 2 }
            };
            return wrapperConfig;
        }

        public async Task<ReturnCode> DisableConfiguration(ReliancePrinter printer)
        {
            // A null printer returns PRINTER_UNREACHABLE without sending anything.
            if (printer == null)
            {
                Logger.Error("Failed to unpair printer, printer is null.");
                return ReturnCode.PRINTER_UNREACHABLE;
            }
            // A config with only Disabled set turns payout parsing off. Other fields keep the
            // config's defaults.
            var result = await printer.SetConfigurableAsync(new SentryPayoutConfigurable()
            {
                Value = new SentryPayoutConfig()
                {
                    Mode = SentryPayoutParsingModes.Disabled
                }
            });
            if (result == ReturnCode.OK)
            {
                // Reboots only after OK. Reboot is not awaited, and any other code is returned
                // unchanged with no reboot.
                printer.Reboot();
            }
            Logger.Debug("Unpairing printer returned: {code}", result);

            return result;
        }

        public SentryParsingViews Mode
        {
            get => _mode;
            set
            {
                // The line number is forced to 1 before the mode is stored, even when Exact is
                // already the current mode.
                if (value == SentryParsingViews.Exact)
                {
                    LineNumberToParseOn = 1;
                }
                SetProperty(ref _mode, value);
            }
        }

        public bool CaseSensitive
        {
            get => _caseSensitive;
            set => SetProperty(ref _caseSensitive, value);
        }

        /// <summary>
        /// Used by GetConfiguration to choose between Skip and SkipWildCard, and narrowed to byte
        /// there.
        /// </summary>
        public int NumberOfOccurrencesToSkip
        {
            get => _numberOfOccurrencesToSkip;
            set => SetProperty(ref _numberOfOccurrencesToSkip, value);
        }

        /// <summary>
        /// Narrowed to byte in GetConfiguration.
        /// </summary>
        public int LineNumberToParseOn
        {
            get => _lineNumberToParseOn;
            set => SetProperty(ref _lineNumberToParseOn, value);
        }

        public string Keyword
        {
            get => _keyword;
            set => SetProperty(ref _keyword, value);

        }
        public bool AreSentry2ConfigsSupported
        {
            get => _areSentry2ConfigsSupported;
            set => SetProperty(ref _areSentry2ConfigsSupported, value);
        }
        public string PreSentryKeyword
        {
            get => _preSentryKeyword;
            set => SetProperty(ref _preSentryKeyword, value);
        }
        public string DuplicateKeyword
        {
            get => _duplicateKeyword;
            set => SetProperty(ref _duplicateKeyword, value);
        }
        public string DuplicateKeyword2
        {
            get => _duplicateKeyword2;
            set => SetProperty(ref _duplicateKeyword2, value);
        }
        public string DuplicateKeyword3
        {
            get => _duplicateKeyword3;
            set => SetProperty(ref _duplicateKeyword3, value);
        }
        public string DuplicateKeyword4
        {
            get => _duplicateKeyword4;
            set => SetProperty(ref _duplicateKeyword4, value);
        }

        #endregion
    }
}
