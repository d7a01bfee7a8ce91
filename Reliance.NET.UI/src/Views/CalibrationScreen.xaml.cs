/*
 * Guides a factory operator through printer calibration as a fixed sequence of CalibrationOrder
 * steps, shown as pages in a breadcrumb bar. Button handlers and step actions call Transition,
 * which picks the next step from the current one, marks the steps left or skipped as complete, and
 * then runs an automatic action for the new step. Several of those actions call Transition again
 * when they finish, so one click can chain through many steps. Each action reads
 * PrintManager.Printer afresh and stops with a "Lost printer connection" message when it is null.
 * Outcomes are reported through StatusMessage, and long printer operations show a full-window
 * progress child window.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Calibration;
using Reliance.NET.UI.Controls;
using Reliance.NET.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Reliance.NET.UI.Views
{
    /// <summary>
    ///     Interaction logic for CalibrationScreen.xaml
    /// </summary>
    public partial class CalibrationScreen : AbstractScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Installed firmware revisions for which BypassFirmwareUpdate offers to skip the update
        /// whatever revision the firmware file carries. It is filled once by the static
        /// constructor.
        /// </summary>
        private static readonly IList<Revlev> SkipUpdateList = new List<Revlev>();

        static CalibrationScreen()
        {
             // The single entry has the same numbers as the revision that FinishCalibration checks
             // before it skips saving calibration data.
             SkipUpdateList.Add(Revlev.From("1.21.156"));
        }

        /// <summary>
        /// The view model that does the printer work (memory init, flashing, logos, calibration
        /// save). It is created even in design mode.
        /// </summary>
        private readonly CalibrationScreenViewModel _controller;
        /// <summary>
        /// The backing field for CurrentStep. Transition reads it directly to choose its case.
        /// </summary>
        private CalibrationOrder _mCurrentStep;

        public CalibrationScreen()
        {
            InitializeComponent();
            _controller = new CalibrationScreenViewModel();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The screen is its own DataContext, so XAML binds to properties such as
                // CurrentStep. The breadcrumb pages are built only outside the designer.
                DataContext = this;
                // Adds one page per enum value, in the order Enum.GetValues returns them. The page
                // names come from GetEnumName and must match the names later passed to
                // MarkComplete, SetActive and UnMarkComplete.
                foreach (CalibrationOrder caliOrder in Enum.GetValues(typeof(CalibrationOrder)))
                {
                    BreadcrumbBar.AddPage(caliOrder.GetEnumName(), false);
                }
            }
            // Shows the remove-paper instruction from the start. The returned task is already
            // complete, so not awaiting it loses nothing.
            SetCalibrateStatusMsg();
        }

        public CalibrationOrder CurrentStep
        {
            get => _mCurrentStep;
            // Any assignment marks the step being left as complete, even when value equals the
            // current step. RestartCalibration depends on this order and clears the marks
            // afterwards.
            set
            {
                BreadcrumbBar.MarkComplete(_mCurrentStep.GetEnumName());
                _mCurrentStep = value;
                BreadcrumbBar.SetActive(value.GetEnumName());
                NotifyPropertyChanged(nameof(CurrentStep));
            }
        }

        public override string Title => Properties.Resources.TAB_FACTORY;

        /// <summary>
        /// The getter returns Factory no matter what the protected setter passes to the base
        /// property. RequiredPermissionLevel below behaves the same way.
        /// </summary>
        public override RelianceAppModes SupportedModes
        {
            get => RelianceAppModes.Factory;
            protected set => base.SupportedModes = value;
        }

        public override ToolsModes RequiredPermissionLevel
        {
            get => ToolsModes.Factory;
            protected set => base.RequiredPermissionLevel = value;
        }

        /// <summary>
        /// The default, apply and refresh buttons are hidden, so this screen is driven only by its
        /// own buttons.
        /// </summary>
        public override bool ShowDefaultButton => false;
        public override bool ShowApplyButton => false;
        public override bool ShowRefreshButton => false;

        /// <summary>
        /// Serves both the constructor and the automatic action for the Calibrate step, so it
        /// returns a completed Task to fit Func&lt;Task&gt;. TryFindResource returns null for a
        /// missing resource, so plain red is the fallback.
        /// </summary>
        private Task SetCalibrateStatusMsg()
        {
            StatusMessage.Text = Properties.Resources.CAL_REMOVE_PAPER_FROM_PATH;
            if (TryFindResource("DangerRed") is SolidColorBrush brush)
            {
                StatusMessage.Foreground = brush;
            }
            else
            {
                StatusMessage.Foreground = Brushes.Red;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the wizard back to Begin and clears every breadcrumb mark.
        /// </summary>
        private void btnRestartCal_Click(object sender, RoutedEventArgs e)
        {
            RestartCalibration();
        }

        private async void btnBegin_Click(object sender, RoutedEventArgs e)
        {
            // Advances from whatever step is current. For Begin, this starts the whole automatic
            // chain.
            await Transition();
        }

        private async void btnFWUpdate_Click(object sender, RoutedEventArgs e)
        {
            // A manual route into the firmware flash. Transition reaches UpdateFW without starting
            // an action when the firmware lookup reported an error, and this button then shows
            // that error again.
            await UpdateFw();
        }

        private async void btnCalibrate_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the main window is a MetroWindow, because the dialogs below
            // need it.
            if (!(Application.Current.MainWindow is MetroWindow window))
            {
                return;
            }

            // The printer is captured once here; the ping loop below reads PrintManager.Printer
            // again on each pass.
            ReliancePrinter p = PrintManager.Printer;
            if (p == null)
            {
                Log.Error("Cannot begin calibration, lost printer connection");
                StartMessageAnimation("Lost printer connection", false);
                return;
            }

            // StartCalibration runs on a worker thread, which keeps the UI thread free. Its return
            // code is only examined after the wait and the operator's confirmation.
            ReturnCode result = await Task.Factory.StartNew(() =>
            {
                return p.StartCalibration();
            });

            var progress = new SafeProgressDialog
            {
                Title = Properties.Resources.STR_CALIBRATING,
                Message = Properties.Resources.DO_NOT_UNPLUG_PRINTER,
                ShowProgressBar = true,
                IsIndeterminate = true,
                CloseByEscape = true
            };
            await Dispatcher.InvokeAsync(async () => await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), progress, MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow));

            // give the printer 30 seconds to come back alive
            DateTime start = DateTime.Now;
            // Retries PingAsync back to back until it returns SUCCESS or 30,000 ms have passed.
            // The body always runs at least once. A timeout does not change result; the flow
            // simply continues after about 30 s.
            do
            {
                if (PrintManager.Printer != null && await PrintManager.Printer.PingAsync() == ReturnCode.SUCCESS)
                {
                    break;
                }
            } while ((DateTime.Now - start).TotalMilliseconds <= 30000);
            // Closed whether or not the printer answered in time.
            progress.Close();

            // Execute this dialog synchronously
            var tcs = new TaskCompletionSource<bool>();
            // InvokeAsync with an async lambda finishes as soon as the lambda reaches its first
            // await. The TaskCompletionSource is completed only after the operator dismisses the
            // instruction dialog, so awaiting tcs.Task holds this method until then.
            await Dispatcher.InvokeAsync(async () =>
            {
                await DialogManager.ShowMessageAsync(window, Properties.Resources.STR_INSTRUCTION,
                    Properties.Resources.CAL_CLICK_OKAY_WHEN_COMPLETE, MessageDialogStyle.Affirmative);
                tcs.SetResult(true);
            });
            await tcs.Task;

            // SUCCESS reports OK. DEVICE_TIMEOUT lets the operator decide: Yes reports OK, No
            // reports failure. Every other code reports failure.
            switch (result)
            {
                case ReturnCode.SUCCESS:
                    StartMessageAnimation(Properties.Resources.STR_CAL_OK, true);
                    break;
                case ReturnCode.DEVICE_TIMEOUT:
                    var settings = new MetroDialogSettings
                    {
                        AffirmativeButtonText = Properties.Resources.STR_YES,
                        NegativeButtonText = Properties.Resources.STR_NO
                    };
                    if (await DialogManager.ShowMessageAsync(window, Properties.Resources.STR_TIMEOUT,
                            Properties.Resources.UNABLE_TO_PING_TARGET, MessageDialogStyle.AffirmativeAndNegative,
                            settings) == MessageDialogResult.Affirmative)
                    {
                        StartMessageAnimation(Properties.Resources.STR_CAL_OK, true);
                    }
                    else
                    {
                        StartMessageAnimation(Properties.Resources.STR_CAL_FAIL, false);
                    }

                    break;
                default:
                    StartMessageAnimation(Properties.Resources.STR_CAL_FAIL, false);
                    break;
            }

            // Runs for every outcome. From the Calibrate step it moves to CalibrateDone and runs
            // FinishCalibration.
            await Transition();
        }

        private async void btnLogos_Click(object sender, RoutedEventArgs e)
        {
            ReliancePrinter p = PrintManager.Printer;
            if (p == null)
            {
                Log.Error("Cannot store logos, printer connection");
                StartMessageAnimation("Lost printer connection", false);
                return;
            }

            var window = Application.Current.MainWindow as MetroWindow;
            // Unlike the calibrate dialog, this progress bar is not indeterminate. The dialog is
            // handed to StoreLogos together with the logo count of 1.
            var progress = new SafeProgressDialog
            {
                Title = Properties.Resources.STR_UPDATING, Message = Properties.Resources.DO_NOT_UNPLUG_PRINTER, ShowProgressBar = true,
                CloseByEscape = true
            };
            await Dispatcher.InvokeAsync(async () => await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(
                Window.GetWindow(this), progress,
                MahApps.Metro.SimpleChildWindow.ChildWindowManager
                    .OverlayFillBehavior.FullWindow));
            // The cast -1 is not SUCCESS, so an exception from StoreLogos, which is logged and not
            // rethrown, ends in the failure branch.
            ReturnCode ret = (ReturnCode)(-1);
            try
            {
                ret = await _controller.StoreLogos(p, progress, 1);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to calibrate load the default logos: {0}", ex.Message);
            }
            finally
            {
                // Closes the progress dialog whether StoreLogos returned or threw.
                progress.Close();
            }

            // On success, a verification dialog shows the count formatted into CAL_FMT_LOGO_COUNT,
            // and Transition moves from LogoProgram to End. On failure, the step stays put so the
            // operator can retry.
            if (ret == ReturnCode.SUCCESS)
            {
                StartMessageAnimation(Properties.Resources.CAL_LOGO_OK, true);
                await DialogManager.ShowMessageAsync(window, Properties.Resources.STR_VERIFY,
                    string.Format(Properties.Resources.CAL_FMT_LOGO_COUNT, 1));
                await Transition();
            }
            else
            {
                StartMessageAnimation(Properties.Resources.CAL_LOGO_FAIL, false);
            }

            // A connection task is requested after both success and failure.
            RaiseOnRequestConnectionTask(this);
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            RestartCalibration();
        }

        // This is called when autocalibration and a transition is requested
        private async Task Transition()
        {
            ReliancePrinter p = PrintManager.Printer;
            if (p == null)
            {
                Log.Error("Cannot continue calibration, lost printer connection");
                StartMessageAnimation("Lost printer connection", false);
                return;
            }

            // Kept so that the step being left can be marked complete after the switch. When no
            // case changes the step (End, default), nothing is marked here.
            CalibrationOrder previousStep = _mCurrentStep;
            // Steps that are jumped over never become CurrentStep, so the setter never marks them;
            // they are marked explicitly below.
            var skippedSteps = new List<CalibrationOrder>(4);
            // Stays null for steps that wait on an operator button. CalibrateDone moves to
            // LogoProgram and waits for the logo button; LogoProgram moves to End.
            Func<Task> autoStep = null;
            bool canBypass;

            // If the printer already has a non-default serial number, Serialize is skipped and the
            // security block is flashed. Otherwise the serial-number prompt is shown.
            async Task CheckSerialize()
            {
                canBypass = await BypassSerialize();
                if (canBypass)
                {
                    skippedSteps.Add(CalibrationOrder.Serialize);
                    CurrentStep = CalibrationOrder.ProgramSecurity;
                    autoStep = CalibrateSecurity;
                }
                else
                {
                    CurrentStep = CalibrationOrder.Serialize;
                    autoStep = ProgramSerial;
                }
            }

            // Example from Begin, with a valid serial and a serial number already set:
            // InitExtMemory and Serialize are skipped and the step becomes ProgramSecurity.
            // CalibrateSecurity then flashes the security block, and on SUCCESS ExecuteFlashUpdate
            // calls Transition again from ProgramSecurity.
            switch (_mCurrentStep)
            {
                case CalibrationOrder.Begin:
                    canBypass = BypassInitMemory(p);
                    if (canBypass)
                    {
                        skippedSteps.Add(CalibrationOrder.InitExtMemory);
                        await CheckSerialize();
                    }
                    else
                    {
                        CurrentStep = CalibrationOrder.InitExtMemory;
                        autoStep = InitExternalMemory;
                    }

                    break;
                case CalibrationOrder.InitExtMemory:
                    await CheckSerialize();
                    break;
                case CalibrationOrder.Serialize:
                    autoStep = CalibrateSecurity;
                    CurrentStep = CalibrationOrder.ProgramSecurity;
                    break;
                case CalibrationOrder.ProgramSecurity:
                    // An empty errMsg means a firmware file was found. Only then is the operator
                    // asked whether to skip the update.
                    _controller.GetLatestFirmware(out string path, out string errMsg);
                    canBypass = string.IsNullOrEmpty(errMsg);
                    if (canBypass)
                    {
                        canBypass = await BypassFirmwareUpdate(path);
                    }

                    // There are three outcomes. After a skip, the wizard goes to Calibrate and
                    // shows the paper instruction. When a file was found but not skipped, it goes
                    // to UpdateFW and flashes the file. After a lookup error, it goes to UpdateFW
                    // with no action and leaves the firmware button to the operator.
                    if (canBypass)
                    {
                        skippedSteps.Add(CalibrationOrder.UpdateFW);
                        CurrentStep = CalibrationOrder.Calibrate;
                        autoStep = SetCalibrateStatusMsg;
                    }
                    else if (string.IsNullOrEmpty(errMsg))
                    {
                        CurrentStep = CalibrationOrder.UpdateFW;
                        autoStep = UpdateFw;
                    }
                    else
                    {
                        CurrentStep = CalibrationOrder.UpdateFW;
                    }

                    break;
                case CalibrationOrder.UpdateFW:
                    CurrentStep = CalibrationOrder.Calibrate;
                    autoStep = SetCalibrateStatusMsg;
                    break;
                case CalibrationOrder.Calibrate:
                    CurrentStep = CalibrationOrder.CalibrateDone;
                    autoStep = FinishCalibration;
                    break;
                case CalibrationOrder.CalibrateDone:
                    CurrentStep = CalibrationOrder.LogoProgram;
                    break;
                case CalibrationOrder.LogoProgram:
                    CurrentStep = CalibrationOrder.End;
                    break;
                case CalibrationOrder.End:
                    // The step stays End, and RestartCalibration resets it to Begin.
                    autoStep = RestartCalibration;
                    break;
                default:
                    // An unlisted value reports failure and leaves the step unchanged.
                    StartMessageAnimation(Properties.Resources.STR_CAL_FAIL, false);
                    break;
            }

            if (previousStep != CurrentStep)
            {
                BreadcrumbBar.MarkComplete(previousStep.GetEnumName());
            }

            foreach (CalibrationOrder step in skippedSteps)
            {
                BreadcrumbBar.MarkComplete(step.GetEnumName());
            }

            if (autoStep != null)
            {
                // Awaited here, so each action that calls Transition again nests inside this call.
                // A chain such as Begin to Calibrate completes only when its innermost step
                // returns.
                await autoStep();
            }
        }

        private bool BypassInitMemory(ReliancePrinter printer)
        {
            var canBypass = true;

            PrintManager.SetEventsEnabled(false);
            // A null result from IsValidSerialNumber counts as invalid through GetValueOrDefault,
            // so memory is initialised in that case. Printer events are switched off only for the
            // duration of the check.
            if (!_controller.IsValidSerialNumber(printer).GetValueOrDefault())
            {
                canBypass = false;
            }
            PrintManager.SetEventsEnabled(true);

            return canBypass;
        }

        private async Task<bool> BypassFirmwareUpdate(string firmwarePath)
        {
            // Returns true only when the operator confirms the skip. Any missing window, printer
            // or usable revision means the update goes ahead.
            if(!(Application.Current.MainWindow is MetroWindow w))
            {
                return false;
            }
            var p = PrintManager.Printer;

            if (p is null)
            {
                Log.Error("Cannot begin firmware update, lost printer connection");
                StartMessageAnimation("Lost printer connection", false);
                return false;
            }

            // The revision is taken from the firmware file name. It must have exactly three
            // dot-separated parts, as in "1.21.156"; otherwise no prompt is shown and false is
            // returned.
            string newRev = FirmwareNameParser.ExtractRevlevFromFileName(firmwarePath);
            Log.Info("Updating from {0} to {1}", p.Revlev, newRev);
            if (!string.IsNullOrEmpty(newRev) && newRev.Split('.').Length == 3)
            {
                Revlev rev = Revlev.From(newRev);

                // Skipping is offered when the installed revision is not older than the file's and
                // the boot id is "Application", or when the installed revision is in
                // SkipUpdateList regardless of the file.
                if ((p.Revlev.CompareTo(rev) >= 0 && p.BootId.Equals("Application")) || SkipUpdateList.Contains(p.Revlev))
                {
                    var settings = new MetroDialogSettings
                    {
                        AffirmativeButtonText = Properties.Resources.YES_SKIP_UPDATE,
                        NegativeButtonText = Properties.Resources.NO_UPDATE_ANYWAYS,
                        DefaultButtonFocus = MessageDialogResult.Affirmative
                    };
                    // Listed revisions get the update-not-required text; all other cases get the
                    // already-installed text.
                    string warningText = SkipUpdateList.Contains(PrintManager.Printer.Revlev) ? Properties.Resources.FIRMWARE_UPDATE_NOT_REQUIRED : Properties.Resources.LATEST_FW_ALREADY_INSTALLED;
                    // The affirmative button, which has focus by default, skips the update. The
                    // negative button falls through to return false.
                    if (await DialogManager.ShowMessageAsync(w, Properties.Resources.STR_OKAY, warningText,
                            MessageDialogStyle.AffirmativeAndNegative, settings) == MessageDialogResult.Affirmative)
                    {
                        StartMessageAnimation(Properties.Resources.SKIPPING_FW_UPDATE, true);
                        Log.Info(
                            "User chose to skip update (already the latest or installed firmware is marked as 'skip update'");
                        return true;
                    }
                }
            }

            return false;
        }

        private async Task<bool> BypassSerialize()
        {
            if (!(Application.Current.MainWindow is MetroWindow))
            {
                return false;
            }

            ReliancePrinter p = PrintManager.Printer;
            if (p is null)
            {
                Log.Error("Cannot set serial number, lost printer connection");
                StartMessageAnimation("Lost printer connection", false);
                return false;
            }

            var serialNumber = await p.GetSerialNumberAsync();
            // Nine zeros is treated as an unset serial number. Any other returned value, including
            // null, lets Serialize be skipped.
            return serialNumber != "000000000";
        }

        private async Task InitExternalMemory()
        {
            if (!(Application.Current.MainWindow is MetroWindow))
            {
                return;
            }

            ReliancePrinter p = PrintManager.Printer;
            if (p is null)
            {
                Log.Error("Cannot initialize memory, lost printer connection");
                StartMessageAnimation("Lost printer connection", false);
                return;
            }

            // Printer events stay off from here until the memory initialisation and its progress
            // dialog are finished.
            PrintManager.SetEventsEnabled(false);
            var progress = new SafeProgressDialog
            {
                Title = Properties.Resources.STR_ERASING, Message = Properties.Resources.DO_NOT_UNPLUG_PRINTER, ShowProgressBar = true,
                CloseByEscape = true
            };
            await Dispatcher.InvokeAsync(async () => await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), progress, MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow));
            // The result of InitializeMemory is not examined. The success message and Transition
            // follow once it completes, and Transition continues with the serial-number check.
            await _controller.InitializeMemory(p, progress);
            progress.Close();
            StartMessageAnimation(Properties.Resources.STR_MEM_INIT, true);
            PrintManager.SetEventsEnabled(true);
            await Transition();
        }

        private async Task ProgramSerial()
        {
            // Only shows the input dialog and returns. The step continues from
            // SaveSerialNumberInput when the operator clicks save.
            ReliancePrinter p = PrintManager.Printer;
            if (p is null)
            {
                Log.Error("Cannot serialize, lost printer connection");
                StartMessageAnimation("Lost printer connection", false);
                return;
            }

            // Called by the dialog with the entered text. On SUCCESS it saves the RAM config,
            // requests a connection task, and transitions from Serialize to ProgramSecurity. On
            // failure it only reports, and the step stays Serialize.
            async void SaveSerialNumberInput(string s)
            {
                if (await p.SetSerialNumberAsync(s) == ReturnCode.SUCCESS)
                {
                    await p.SaveRAMConfigAsync();
                    RaiseOnRequestConnectionTask(this);
                    StartMessageAnimation(Properties.Resources.CAL_SN_OK, true);
                    await Transition();
                }
                else
                {
                    StartMessageAnimation(Properties.Resources.CAL_SN_FAIL, false);
                }
            }

            // The input box is prefilled with the printer's current serial number and validated by
            // PTISerialNumValidator before the save action is offered.
            await this.Dispatcher.InvokeAsync(async () =>
            {
                await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(
                    Window.GetWindow(this),
                    new GeneralInputDialog
                    {
                        ActionText = Properties.Resources.STR_SAVE,
                        WindowTitle = Properties.Resources.STR_SN,
                        LabelText = Properties.Resources.STR_ENTER_SN,
                        Tip = Properties.Resources.TIP_SN_FORMAT,
                        CloseByEscape = true,
                        IsModal = true,
                        InputBoxString = this.PrintManager.Printer.SerialNumber, // Prefill the box with the most recent SN
                        HandleActionClick = SaveSerialNumberInput,
                        Rule = new PTISerialNumValidator()
                    },
                    MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow);
            });
        }

        private async Task CalibrateSecurity()
        {
            // The security block goes through the same flash path as firmware, with an empty
            // original path.
            BinaryFile file = _controller.GetSecurityBlock();
            await ExecuteFlashUpdate(file, string.Empty);
        }

        private async Task UpdateFw()
        {
            if (!(Application.Current.MainWindow is MetroWindow window))
            {
                return;
            }

            BinaryFile file = _controller.GetLatestFirmware(out string path, out string error);
            // A lookup error is shown in a dialog and the step stays where it is.
            if (!string.IsNullOrEmpty(error))
            {
                await DialogManager.ShowMessageAsync(window, Properties.Resources.STR_ERROR, error);
                return;
            }

            await ExecuteFlashUpdate(file, path);
        }

        private async Task ExecuteFlashUpdate(BinaryFile file, string originalPath)
        {
            if (!(Application.Current.MainWindow is MetroWindow window))
            {
                return;
            }

            // Shared by the security-block flash and the firmware update, so the CAL_SEC status
            // texts are shown for both.
            ReliancePrinter p = PrintManager.Printer;
            if (p is null)
            {
                Log.Error("Cannot begin firmware update, lost printer connection");
                StartMessageAnimation("Lost printer connection", false);
                return;
            }

            // Events are off from here on. On SUCCESS they are re-enabled after a 2000 ms delay;
            // the final call below re-enables them for every other outcome.
            PrintManager.SetEventsEnabled(false);
            var progress = new SafeProgressDialog
            {
                Title = Properties.Resources.STR_UPDATING, Message = Properties.Resources.DO_NOT_UNPLUG_PRINTER, ShowProgressBar = true,
                CloseByEscape = true,
                AutoCloseInterval = 5000
            };
            await Dispatcher.InvokeAsync(async () => await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), progress, MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow));
            // The chosen ReturnCode drives both the message shown and whether the wizard advances.
            // FILE_NOT_FOUND and APPLICATION_RESPONSE_TIMEOUT also open an error dialog.
            ReturnCode ret = await _controller.DoFlashUpdate(p, file, progress, originalPath);
            switch (ret)
            {
                case ReturnCode.FILE_NOT_FOUND:
                    StartMessageAnimation(Properties.Resources.CAL_SEC_FAIL, false);
                    await DialogManager.ShowMessageAsync(window, Properties.Resources.STR_ERROR, Properties.Resources.FILE_NOT_FOUND);
                    break;
                case ReturnCode.DEVICE_NOT_FOUND:
                    StartMessageAnimation("Lost printer connection", false);
                    break;
                case ReturnCode.APPLICATION_RESPONSE_TIMEOUT:
                    StartMessageAnimation(Properties.Resources.CAL_SEC_FAIL, false);
                    await DialogManager.ShowMessageAsync(window, Properties.Resources.STR_ERROR, Properties.Resources.DEVICE_NOT_RESPONDING);
                    break;
                case ReturnCode.SUCCESS:
                    StartMessageAnimation(Properties.Resources.CAL_SEC_OK, true);
                    await Task.Delay(2000);
                    PrintManager.SetEventsEnabled(true);
                    RaiseOnRequestConnectionTask(this);
                    break;
                default:
                    StartMessageAnimation(Properties.Resources.CAL_SEC_FAIL, false);
                    break;
            }

            // The progress dialog is closed before Transition, so the next step's dialogs do not
            // stack on top of it.
            progress.Close();
            if (ret == ReturnCode.SUCCESS)
            {
                await Transition();
            }

            // For SUCCESS this runs only after the whole chain started by Transition has returned.
            PrintManager.SetEventsEnabled(true);
        }


        private async Task FinishCalibration()
        {
            ReliancePrinter p = PrintManager.Printer;
            if (p is null)
            {
                Log.Error("Cannot end calibration, lost printer connection");
                StartMessageAnimation("Lost printer connection", false);
                return;
            }

            // The clock is set before the revision and calibration data are read.
            await _controller.SetUTC(p);

            Revlev rev = await p.GetFirmwareRevisionAsync();

            CalibrationResult data = await p.ReadCalibrationDataAsync();
            // For this revision, saving is skipped with a warning and OK is still reported. For
            // any other revision, missing data reports failure and returns without a transition.
            if (rev == new Revlev(1, 21, 156))
            {
                Log.Warn("This firmware does not support telemetry");
            }
            else
            {
                if (data == null)
                {
                    StartMessageAnimation(Properties.Resources.CAL_SAVE_FAIL, false);
                    return;
                }

                await _controller.SaveCalibration(p, data);
            }

            StartMessageAnimation(Properties.Resources.CAL_SAVE_OK, true);

            // Moves from CalibrateDone to LogoProgram, where the wizard waits for the logo button.
            await Transition();
        }

        private void StartMessageAnimation(string message, bool isOkay)
        {
            // FindResource throws for a missing key, unlike TryFindResource in
            // SetCalibrateStatusMsg. Both brush keys must therefore exist.
            SolidColorBrush color =
                isOkay ? FindResource("OkayGreen") as SolidColorBrush : FindResource("DangerRed") as SolidColorBrush;
            // The text and colour are set through Dispatcher.Invoke. The storyboard starts only
            // when FloatAndFade resolves to a Storyboard.
            Dispatcher.Invoke(() =>
            {
                StatusMessage.Text = message;
                StatusMessage.Foreground = color;
            });
            var sbFade = FindResource("FloatAndFade") as Storyboard;
            if (sbFade != null)
            {
                StatusMessage.BeginStoryboard(sbFade);
            }
        }

        private Task RestartCalibration()
        {
            // Setting Begin first marks the old step complete; the loop then clears every mark, so
            // no page is left marked. The completed Task lets this method serve as an automatic
            // action for End.
            CurrentStep = CalibrationOrder.Begin;
            foreach (CalibrationOrder caliOrder in Enum.GetValues(typeof(CalibrationOrder)))
            {
                BreadcrumbBar.UnMarkComplete(caliOrder.GetEnumName());
            }

            return Task.CompletedTask;
        }
    }
}
