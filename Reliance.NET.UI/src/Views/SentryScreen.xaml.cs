/*
 * Code-behind for a WPF screen that reads a printer's payout-parsing settings into a shared view
 * model and writes edited values back. Refresh clears the error overlay, gates on the firmware
 * revision through VersionMap, and stops with a dialog or an overlay when the base payout
 * configuration cannot be read or is unpaired. It then loads the Sentry 2 and timestamp settings
 * the firmware supports and resizes grid rows to match. ApplyVisibleSettings writes only the
 * values that differ from the printer, stops at the first failed write, then saves RAM config and
 * reports per group. It relies on flags that Refresh stored on the view model, so Refresh must run
 * first.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Reliance.NET.UI.ViewModels;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;

namespace Reliance.NET.UI.Views
{
    /// <summary>
    /// Interaction logic for SentryScreen.xaml
    /// </summary>
    public partial class SentryScreen : AbstractScreen
    {
        /// <summary>
        /// One NLog logger shared by every instance of the screen.
        /// </summary>
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Target of the error overlay's hyperlink for both the firmware and the pairing errors;
        /// Hyperlink_RequestNavigate opens it.
        /// </summary>
        private const string SentryProductPageLink = @"https://vendor.example/products/sentry-security-module";

        /// <summary>
        /// Supplies the parent window and settings for the dialogs; the unpair dialogs use only its
        /// Parent.
        /// </summary>
        private readonly CustomDialogHelper _dialoger;
        /// <summary>
        /// The only state carried from Refresh to ApplyVisibleSettings: read values, edited values
        /// and the support flags.
        /// </summary>
        private readonly SentryScreenViewModel _viewModel;

        public SentryScreen()
        {
            // Must run first so named elements such as SentryGrid and ErrorOverlay exist before
            // anything touches them.
            InitializeComponent();

            _viewModel = new SentryScreenViewModel(DialogCoordinator.Instance);

            // The as cast gives null when the main window is not a MetroWindow, and that null is
            // passed on unchanged.
            var parent = Application.Current.MainWindow as MetroWindow;
            _dialoger = new CustomDialogHelper(parent);

            // Set last, so bindings resolve against a fully built view model.
            DataContext = _viewModel;
        }

        /// <summary>
        /// The tab header; without it the Sentry tab is blank.
        /// </summary>
        public override string Title => "Sentry";

        public override bool ShowRefreshButton => true;

        /// <summary>
        /// Returns Failure at the first read it cannot use, leaving the view model as it was; it
        /// returns Success only after every supported group is pushed to the view model.
        /// </summary>
        public override async Task<AbstractActionResult> Refresh(ReliancePrinter printer)
        {
            // Resets the overlay and re-enables apply, so every refresh starts clean; each failure
            // path below sets its own error state.
            ClearError();

            Log.Debug("Attempting to read Sentry parsing configuration");

            //Did not receive the real printer information
            if (printer == null)
            {
                // A null printer gets a dialog rather than the overlay, so the apply button stays
                // visible after the ClearError call above.
                await DialogManager.ShowMessageAsync(_dialoger.Parent,
                    "Error",
                    "Failed to read Sentry Payout Configuration. Firmware version may not be supported.",
                    MessageDialogStyle.Affirmative,
                    _dialoger.Settings);
                Log.Error("Failed to read Sentry Payout Configuration. Firmware version may not be supported.");
                return AbstractActionResult.Failure;
            }

            // Unsupported firmware shows the overlay, which also hides the apply button.
            if (!VersionMap.GetSupportsSentry(printer.Revlev))
            {
                SetError("Current Firmware Does Not Support Sentry",
                    "Your firmware does not support Reliance Sentry. Upgrade to the latest firmware in order to have access to the latest Reliance features.",
                    "Visit https://vendor.example/products/sentry-security-module to learn more about your printer's Sentry capabilities.",
                    SentryProductPageLink);
                Log.Error("Your firmware does not support Reliance Sentry. Upgrade to the latest firmware in order to have access to the latest Reliance features.");
                return AbstractActionResult.Failure;
            }

            //Read current Sentry Payout Configuration
            var current = printer.GetConfigurable(new SentryPayoutConfigurable());

            // An Unused mode is treated like a failed read, since both mean the unit has not been
            // paired, and both get the same overlay.
            if (current == null || current.Mode == SentryPayoutParsingModes.Unused) //Value was null or that it was likely uninitialized
            {
                SetError("Reliance Sentry Requires Pairing",
                    "The connected printer must be paired prior to configuring the setting for Sentry.\nTo generate a pairing ticket, press and hold the push button located on the rear of the unit for a minimum of 10 seconds.",
                    "Visit https://vendor.example/products/sentry-security-module to learn more about your printer's Sentry capabilities.",
                    SentryProductPageLink);
                Log.Error("The connected printer must be paired prior to configuring the setting for Sentry.\nTo generate a pairing ticket, press and hold the push button located on the rear of the unit for a minimum of 10 seconds.");
                return AbstractActionResult.Failure;
            }

            // Stored on the view model because ApplyVisibleSettings checks
            // AreSentry2ConfigsSupported later; its writes follow the support found by the last
            // refresh.
            _viewModel.AreSentry2ConfigsSupported = VersionMap.GetSupportsSentry2(printer.Revlev);

            _viewModel.IsSentryTimestampSupported = VersionMap.GetSupportsSentryTimestamp(printer.Revlev);

            if (_viewModel.AreSentry2ConfigsSupported)
            {
                // Both configs are read before the null check, and the three slot reads below run
                // regardless of its result.
                var pre_sentry = printer.GetConfigurable(new Sentry2PreSentryConfigurable());
                var sentry2dup = printer.GetConfigurable(new Sentry2DuplicateConfigurable());

                var sentry2MultiDuplicateConfigWrapper = new Sentry2DuplicateWrapperConfig();

                // Slots 0, 1 and 2 fill the wrapper's array by index, so the array needs at least
                // three entries; ApplyVisibleSettings walks the same three ids.
                for (var i = 0; i < 3; ++i)
                {
                    var sentry2MultiDupConfig = printer.GetConfigurable(new Sentry2MultiDuplicateConfigurable { id = i });
                    sentry2MultiDuplicateConfigWrapper.Sentry2MultiDuplicateConfigs[i] = sentry2MultiDupConfig;
                }

                // Returning here leaves the view model with the previous refresh's values, though
                // the two support flags set above are already updated.
                if (pre_sentry == null || sentry2dup == null)
                {
                    await DialogManager.ShowMessageAsync(_dialoger.Parent,
                        "Error",
                        "Failed to read Sentry Payout Configuration.",
                        MessageDialogStyle.Affirmative,
                        _dialoger.Settings);
                    Log.Error("Failed to read Sentry Payout Configuration.");
                    return AbstractActionResult.Failure;
                }

                Log.Debug("Sentry2PreSentryConfig: " + pre_sentry);
                Log.Debug("Sentry2DuplicateConfig: " + sentry2dup);

                _viewModel.UpdateSentry2PreSentryConfiguration(pre_sentry);
                _viewModel.UpdateSentry2DuplicateConfiguration(sentry2dup);
                _viewModel.UpdateSentry2DuplicateWrapperConfiguration(sentry2MultiDuplicateConfigWrapper);
                // Auto sizes row 0 to fit the Sentry 2 controls; the else branch gives it a star
                // height, so it takes the remaining space.
                SentryGrid.RowDefinitions[0].Height = GridLength.Auto;

            }
            else
            {
                SentryGrid.RowDefinitions[0].Height = new GridLength(1d, GridUnitType.Star);
            }

            if (_viewModel.IsSentryTimestampSupported)
            {
                var rtcEnabled = printer.GetConfigurable(new SentryTimestampEnabledConfigurable());
                Log.Debug("SentryTimestampConfig: " + rtcEnabled);
                _viewModel.UpdateTimestampEnabled(rtcEnabled);
                // Row 1 holds the timestamp controls: it is Auto when supported and zero pixels
                // high, so hidden, when not.
                SentryGrid.RowDefinitions[1].Height = GridLength.Auto;
            }
            else
            {
                // hide the rtc enabled row
                SentryGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
            }

            Log.Debug("SentryPayoutConfig: " + current);
            // The base configuration goes to the view model last, after the optional groups.
            _viewModel.UpdateConfiguration(current);

            return AbstractActionResult.Success;
        }

        /// <summary>
        /// Writes each group only when it differs from a fresh read from the printer, returns
        /// Failure at the first failed write, then saves RAM config and shows one summary dialog.
        /// </summary>
        public override async Task<AbstractActionResult> ApplyVisibleSettings(ReliancePrinter printer)
        {
            Log.Debug("Attempting to write Sentry parsing configuration");
            // These flags only feed the summary message; none of them affects which writes run.
            bool sentryUpdated = false;
            bool sentry2PreSentryUpdated = false;
            bool sentry2DuplicateUpdated = false;
            bool sentry2MultipleUpdated = false;

            // Joins Refresh's first two checks into one dialog; no overlay is used on this path.
            if (printer == null || !VersionMap.GetSupportsSentry(printer.Revlev))
            {
                await DialogManager.ShowMessageAsync(_dialoger.Parent,
                    "Error",
                    "Failed to read Sentry Payout Configuration. Firmware version may not be supported.",
                    MessageDialogStyle.Affirmative,
                    _dialoger.Settings);
                Log.Error("Failed to read Sentry Payout Configuration. Firmware version may not be supported.");
                return AbstractActionResult.Failure;
            }

            // Reused for every write and for the save, so it always holds the last call's code.
            var returnValue = ReturnCode.Success;
            var config = _viewModel.GetConfiguration();

            // Only null or empty is rejected here, though the message states a length range; the
            // copy made next is what gets compared and written.
            if (config == null || string.IsNullOrEmpty(config.Keyword))
            {
                await DialogManager.ShowMessageAsync(_dialoger.Parent,
                    "Error",
                    "Error: Please verify your keyword is 1 to 20 ASCII characters in length.",
                    MessageDialogStyle.Affirmative,
                    _dialoger.Settings);
                Log.Error("Error: Please verify your keyword is 1 to 20 ASCII characters in length.");
                return AbstractActionResult.Failure;
            }
            Log.Debug("SentryPayoutConfig: " + config);

            // The string forms are compared. A null read gives null through ?., which differs from
            // any non-null string, so the write goes ahead. Identical strings skip the write, and
            // sentryUpdated stays false.
            var truncated = config.MakeTruncatedCopy();
            if (truncated.ToString() != printer
                .GetConfigurable(new SentryPayoutConfigurable())?.ToString())
            {
                returnValue = await printer.SetConfigurableAsync(new SentryPayoutConfigurable { Value = truncated });
                Log.Debug("SetSentryPayoutConfig returned: " + returnValue);
                // Any failure returns at once, before the SaveRAMConfig below; settings written
                // earlier in this call are kept all the same, and the success dialog is not shown.
                if (returnValue is not ReturnCode.Success)
                {
                    var message = $"Failed to write Sentry Payout Configuration: {returnValue}";
                    await DialogManager.ShowMessageAsync(_dialoger.Parent,
                        "Error",
                        message,
                        MessageDialogStyle.Affirmative,
                        _dialoger.Settings);
                    Log.Error(message);
                    return AbstractActionResult.Failure;
                }

                sentryUpdated = true;
            }

            // Uses the flag from the last Refresh, not a new firmware check.
            if (_viewModel.AreSentry2ConfigsSupported)
            {
                var preSentry2Config = _viewModel.GetSentry2PreSentryConfiguration();
                var sentry2DuplicateConfig = _viewModel.GetSentry2DuplicateConfiguration();
                var sentry2MultiDuplicateConfigWrapper = _viewModel.GetSentry2DuplicateWrapperConfiguration();
                Log.Debug("Sentry 2 Pre-Sentry Config: " + preSentry2Config);
                Log.Debug("Sentry 2 Duplicate Config: " + sentry2DuplicateConfig);

                // Only the keyword decides whether to write; when it differs, the whole pre-sentry
                // config from the view model is written.
                if (preSentry2Config.PreSentryKeyword != printer
                    .GetConfigurable(new Sentry2PreSentryConfigurable()).PreSentryKeyword)
                {
                    returnValue = await printer.SetConfigurableAsync(new Sentry2PreSentryConfigurable
                    { Value = preSentry2Config });
                    Log.Debug("SetSentry2PreSentryConfig returned: " + returnValue);

                    if (returnValue is not ReturnCode.Success)
                    {
                        var message = $"Failed to write Sentry 2 Pre-Sentry Configuration: {returnValue}";
                        await DialogManager.ShowMessageAsync(_dialoger.Parent,
                            "Error",
                            message,
                            MessageDialogStyle.Affirmative,
                            _dialoger.Settings);
                        Log.Error(message);
                        return AbstractActionResult.Failure;
                    }

                    sentry2PreSentryUpdated = true;
                }

                // The same keyword-only comparison, for the single duplicate config.
                if (sentry2DuplicateConfig.DuplicateKeyword != printer
                        .GetConfigurable(new Sentry2DuplicateConfigurable()).DuplicateKeyword)
                {
                    returnValue = await printer.SetConfigurableAsync(new Sentry2DuplicateConfigurable
                    { Value = sentry2DuplicateConfig });
                    Log.Debug("SetSentry2DuplicateConfig returned: " + returnValue);

                    if (returnValue is not ReturnCode.Success)
                    {
                        var message = $"Failed to write Sentry 2 Duplicate Configuration: {returnValue}";
                        await DialogManager.ShowMessageAsync(_dialoger.Parent,
                            "Error",
                            message,
                            MessageDialogStyle.Affirmative,
                            _dialoger.Settings);
                        Log.Error(message);
                        return AbstractActionResult.Failure;
                    }

                    sentry2DuplicateUpdated = true;
                }

                for (var i = 0; i < 3; ++i)
                {
                    var sentry2MultiDuplicateConfig = sentry2MultiDuplicateConfigWrapper.Sentry2MultiDuplicateConfigs[i];

                    // A slot is written when its keyword differs from that slot on the printer or
                    // is empty. For example, slot 1 with "" on both sides is still written, so the
                    // summary reports the group as updated.
                    if (sentry2MultiDuplicateConfig.DuplicateKeyword != printer
                            .GetConfigurable(new Sentry2MultiDuplicateConfigurable { id = i }).DuplicateKeyword
                        || sentry2MultiDuplicateConfig.DuplicateKeyword == "")
                    {
                        var dupConfig = printer.GetConfigurable(new Sentry2MultiDuplicateConfigurable()).DuplicateKeyword;

                        // The id carries the slot index, so each of the three writes targets its
                        // own slot.
                        returnValue = await printer.SetConfigurableAsync(new Sentry2MultiDuplicateConfigurable
                        { Value = sentry2MultiDuplicateConfig, id = i });
                        Log.Debug("SetSentry2DuplicateConfig returned: " + returnValue);

                        if (returnValue is not ReturnCode.Success)
                        {
                            var message = $"Failed to write Sentry 2 Duplicate Configuration: {returnValue}";
                            await DialogManager.ShowMessageAsync(_dialoger.Parent,
                                "Error",
                                message,
                                MessageDialogStyle.Affirmative,
                                _dialoger.Settings);
                            Log.Error(message);
                            return AbstractActionResult.Failure;
                        }

                        // One flag covers all three slots; any slot written sets it.
                        sentry2MultipleUpdated = true;
                    }
                }
            }

            //Save RAM Config
            returnValue = await printer.SaveRAMConfigAsync();
            Log.Debug("SaveRAMConfig returned: " + returnValue);
            // The save runs even when no setting was written, so an apply with no changes still
            // makes this call and can still fail here.
            if (returnValue is not ReturnCode.Success)
            {
                var message = $"Failed to save Sentry Payout Configuration: {returnValue}";
                await DialogManager.ShowMessageAsync(_dialoger.Parent,
                    "Error",
                    message,
                    MessageDialogStyle.Affirmative,
                    _dialoger.Settings);
                Log.Error(message);
                return AbstractActionResult.Failure;
            }

            // One line per flag, always four lines. On firmware without Sentry 2, the last three
            // flags stay false and report "not updated due to same settings".
            var successMsg = sentryUpdated ? "Sentry Payout Configuration was successfully updated." : "Sentry Payout Configuration was not updated due to same settings.";
            successMsg += "\n" + (sentry2PreSentryUpdated ? "Sentry 2 Pre-Sentry Configuration was successfully updated." : "Sentry 2 Pre-Sentry Configuration was not updated due to same settings.");
            successMsg += "\n" + (sentry2DuplicateUpdated ? "Sentry 2 Duplicate Configuration was successfully updated." : "Sentry 2 Duplicate Configuration was not updated due to same settings.");
            successMsg += "\n" + (sentry2MultipleUpdated ? "Sentry 2 Multiple Duplicate Configuration was successfully updated." : "Sentry 2 Multiple Duplicate Configuration was not updated due to same settings.");
            Log.Trace("sentry2PreSentryUpdated={0}, sentry2DuplicateUpdated={1}", sentry2PreSentryUpdated, sentry2DuplicateUpdated);

            await DialogManager.ShowMessageAsync(_dialoger.Parent,
                "Success",
                successMsg,
                MessageDialogStyle.Affirmative,
                _dialoger.Settings);
            Log.Info(successMsg);

            return AbstractActionResult.Success;
        }

        /// <summary>
        /// Shows the error overlay with the given details and hides the apply button.
        /// </summary>
        /// <param name="title">The Title to Display</param>
        /// <param name="message">The Message to Display</param>
        private void SetError(string title, string message, string tagLine = "", string tagLineLink = null)
        {
            // Without an explicit tagLineLink, the link keeps whatever URI it had; ClearError sets
            // it to null at the start of each refresh.
            ErrorOverlay.Visibility = Visibility.Visible;

            ShowApplyButton = false;
            // Raised by hand so the binding on ShowApplyButton picks up the change.
            NotifyPropertyChanged(nameof(ShowApplyButton));

            ErrorTextBlockHeader.Text = title;
            ErrorTextBlockMessage.Text = message;
            ErrorTagLineText.Text = tagLine;
            if (tagLineLink != null)
            {
                ErrorTagLineLink.NavigateUri = new Uri(tagLineLink);
            }
        }

        /// <summary>
        /// Hides the error overlay, clears its texts and shows the apply button again.
        /// </summary>
        private void ClearError()
        {
            // Hidden rather than Collapsed, so the overlay keeps its layout space.
            ErrorOverlay.Visibility = Visibility.Hidden;

            ShowApplyButton = true;
            NotifyPropertyChanged(nameof(ShowApplyButton));

            ErrorTextBlockHeader.Text = ErrorTextBlockMessage.Text = ErrorTagLineText.Text = string.Empty;
            ErrorTagLineLink.NavigateUri = null;
        }

        /// <summary>
        /// Uses PrintManager.Printer rather than a passed printer, and does not refresh afterwards,
        /// so the screen keeps its old values after unpairing.
        /// </summary>
        private async void UnpairButton_OnClick(object sender, RoutedEventArgs e)
        {
            var result = await DialogManager.ShowMessageAsync(_dialoger.Parent,
                "Are you sure you want to unpair?",
                "Unpairing the Reliance Sentry unit will require generating a new pairing ticket in order to access this screen."
                + " This also means that any Sentry product currently paired to this printer will also need to be re-paired."
                + " Do you wish to continue?",
                MessageDialogStyle.AffirmativeAndNegative);

            // Any answer other than Affirmative, including a dismissed dialog, leaves the pairing
            // untouched.
            if (result is not MessageDialogResult.Affirmative)
            {
                return;
            }

            var returnCode = await _viewModel.DisableConfiguration(PrintManager.Printer);
            // NotConnected gets its own message; any code other than Success or NotConnected is
            // shown with its value.
            var message = returnCode switch
            {
                ReturnCode.Success => "Sentry has been successfully unpaired.",
                ReturnCode.NotConnected => "Unable to unpair unit, connection has been lost.",
                _ => $"Unknown error occurred while unpairing Sentry: {returnCode}.",
            };

            await DialogManager.ShowMessageAsync(_dialoger.Parent,
                "Sentry Unpairing Status",
                message);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute lets the system's default handler open the URL; a plain
                // Process.Start on a URL fails without it on .NET Core.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Failures are only logged; the user sees nothing.
                Log.Error(ex, "Failed to open hyperlink.");
            }
        }

        /// <summary>
        /// Exceptions are caught here because an async void handler has no caller to receive them.
        /// Refresh then re-reads the printer so the timestamp row shows the new state; its result
        /// is not checked.
        /// </summary>
        private async void Set_Custom_Time(object sender, RoutedEventArgs e)
        {
            try
            {
                await _viewModel.SetDateTime(PrintManager.Printer);
                await Refresh(PrintManager.Printer);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while setting custom time.");
            }
        }

        /// <summary>
        /// Same pattern as Set_Custom_Time: the view model writes the setting to
        /// PrintManager.Printer, then Refresh re-reads the printer.
        /// </summary>
        private async void Set_Default_UTC(object sender, RoutedEventArgs e)
        {
            try
            {
                await _viewModel.SetUTC(PrintManager.Printer);
                await Refresh(PrintManager.Printer);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while setting default UTC.");
            }
        }

        /// <summary>
        /// Same pattern again: the view model's TurnOffRTC acts on PrintManager.Printer, and
        /// Refresh reloads the screen afterwards.
        /// </summary>
        private async void Turn_Off_RTC(object sender, RoutedEventArgs e)
        {
            try
            {
                await _viewModel.TurnOffRTC(PrintManager.Printer);
                await Refresh(PrintManager.Printer);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred while turning off RTC.");
            }
        }
    }
}
