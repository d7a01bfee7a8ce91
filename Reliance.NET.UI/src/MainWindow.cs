/*
 * Hosts the main window: it watches Windows device-change messages for the printer's USB vendor
 * and product IDs, and each attach, removal or manual reconnect releases a semaphore that wakes
 * one async loop. That loop re-fetches the printer from the connection manager, pings and
 * re-queries it, and then publishes Printer and ConnectionState to the tab view and status bar.
 * SaveConfig hands the logo editors' images to the printer as base64 strings before reading the
 * configuration into an .rfg file, and LoadConfig applies the printer's base64 logos to the logo
 * screen after writing one. Firmware update offers are routed to the flash update screen. Startup
 * order matters: OnSourceInitialized hooks the window procedure and starts the loop, then Loaded
 * wires the menu, tabs and status bar and reads the access mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using NLog;
using ZenvoVo.Dongle;
using ZenvoVo.Imaging;
using ZenvoVo.Reliance.Calibration;
using Reliance.NET.UI;
using Reliance.NET.UI.Controls;
using Reliance.NET.UI.Properties;
using Reliance.NET.UI.Views;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Win32;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

namespace Reliance.NET.UI
{
    public partial class MainWindow : MetroWindow, IDisposable, IPrintManager, System.ComponentModel.INotifyPropertyChanged
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set when a device was sent into its bootloader but did not answer the follow-up ping;
        /// the next CheckBootloaderDriver call that finds it in bootloader mode then records and
        /// reboots it.
        /// </summary>
        private bool _isCheckingBootloader;
        /// <summary>
        /// Keeps EventLoop iterating; it is cleared on closing, but the loop only sees the change
        /// after its next semaphore release.
        /// </summary>
        private bool _eventLoopRunning;
        /// <summary>
        /// Created in EventLoop with one free slot, so the first pass runs at once; each later
        /// Release from a USB event or Reconnect grants exactly one more pass.
        /// </summary>
        private SemaphoreSlim _connSemaphore;
        private ConnectionManager _mConnectionManager;
        private bool mIsBusy;
        /// <summary>
        /// Read and written only under _stateMacLock, through the ConnectionState property.
        /// </summary>
        private ConnectionStates mConnectionState;
        private ToolsModes _mAccessMode;
        private UpdaterService _mUpdateService;
        private CLIOptions _mCliOpts;
        private HwndSource _mWindowHandle;
        /// <summary>
        /// Keeps the AutoUpdater result handler from being added again on later update-check
        /// clicks.
        /// </summary>
        private bool _mUpdateCheckSubscribed;
        private readonly object _stateMacLock = new object();
        private readonly object mSync = new object();

        public MainWindow()
        {
            // Command-line options are parsed before the XAML is built; later they gate automatic
            // firmware checks and an immediate flash update.
            _mCliOpts = CLIOptionParser.Parse();
            InitializeComponent();
            // The window is its own binding source, so IsBusy, ConnectionState and AccessMode
            // reach the UI through PropertyChanged.
            this.DataContext = this;
        }
        
        /// <summary>
        /// Appends the name of the first matching flag, checked in the order production, service,
        /// support. A mode carrying both SERVICE and SUPPORT gets only the service suffix, and a
        /// mode with none of the three leaves the title as it was.
        /// </summary>
        private void SetVersion(ToolsModes mode)
        {
            var title = this.Title;
            if (mode.HasFlag(ToolsModes.PRODUCTION))
            {
                this.Title = string.Format("{0} {1}", title, ToolsModes.PRODUCTION.GetEnumName());
                return;
            }
            if (mode.HasFlag(ToolsModes.SERVICE))
            {
                this.Title = string.Format("{0} {1}", title, ToolsModes.SERVICE.GetEnumName());
                return;
            }
            if (mode.HasFlag(ToolsModes.SUPPORT))
            {
                this.Title = string.Format("{0} {1}", title, ToolsModes.SUPPORT.GetEnumName());
                return;
            }
            this.Title = title;
        }

        public void BringToForeground()
        {
            // A minimized or hidden window is shown and restored first, so that it is visible
            // before it is activated.
            if (WindowState == WindowState.Minimized || Visibility == Visibility.Hidden)
            {
                Show();
                WindowState = WindowState.Normal;
            }
            
            // According to some sources these steps gurantee that an app will be brought to foreground.
            Activate();
            Topmost = true;
            Topmost = false;
            Focus();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the printer is released here; with Printer null, the config menu actions report
        /// that no printer is connected.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Printer != null)
                {
                    Printer.Dispose();
                    Printer = null;
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. Every failure after the file dialog, including
        /// an empty read, ends up as text in the progress dialog instead of being thrown.
        /// </summary>
        private async void SaveConfig()
        {
            if (this.Printer == null)
            {
                await this.ShowMessageAsync(
                    Properties.Resources.STR_ERROR, 
                    Properties.Resources.NO_PRINTER_CONNECTED
                );
                return;
            }
            
            // The suggested name is the serial number plus _conf.rfg, e.g. serial 12345 gives
            // 12345_conf.rfg.
            var dlg = new SaveFileDialog
            {
                FileName = string.Format("{0}_conf.rfg", Printer.SerialNumber),
                DefaultExt = ".rfg", 
                Filter = "Reliance Configuration (*.rfg;)|*.rfg"
            };
            
            // A dialog closed without choosing a file returns null, which GetValueOrDefault turns
            // into false.
            if (!dlg.ShowDialog().GetValueOrDefault()) return;

            var buttonSettings = new MetroDialogSettings
            {
                NegativeButtonText = Properties.Resources.STR_OKAY
            };
            
            // The progress dialog opens non-cancelable; its negative button, labelled OK, only
            // becomes usable once the result is shown.
            var controller = await this.ShowProgressAsync(
                Properties.Resources.STR_SAVING, 
                Properties.Resources.STR_PLEASE_WAIT, 
                false, 
                buttonSettings);

            controller.SetIndeterminate();
            string title;
            string content;
            try
            {
                // Logo images are attached to the printer object before the configuration is read.
                Printer.Base64Logos = RetrieveEncodedLogos();
                var binaryFile = await Printer.ReadConfigurationAsync();
                // An empty read is turned into an exception so that the catch branch reports it.
                if (binaryFile.Empty) throw new Exception("Failed to read configuration");
                System.IO.File.WriteAllBytes(dlg.FileName, binaryFile.GetData());
                title = Properties.Resources.STR_SUCCESS;
                content = string.Format(Properties.Resources.FMT_SAVE_CONFIG_OK, dlg.FileName);
                // The ticket prints after the file is written. An exception here still leaves the
                // file on disk, while the dialog shows the error text.
                await Printer.PrintConfigurationTicketAsync();
            }
            catch (Exception ex)
            {
                title = Properties.Resources.STR_ERROR;
                content = string.Format(Properties.Resources.FMT_SAVE_CONFIG_ERR, ex.Message);
                Log.Error(content);
            }

            controller.SetTitle(title);
            controller.SetProgress(1.0d);
            controller.SetMessage(content);
            controller.SetCancelable(true);
            // Pressing OK closes the dialog and grants the event loop one pass, so the printer is
            // re-read.
            controller.Canceled += async (s, e1) =>
            {
                await controller.CloseAsync();
                Reconnect();
            };
        }

        /// <summary>
        /// Collects the image of every logo editor on every logo screen as a base64 string, in the
        /// order the screens and their editors are listed.
        /// </summary>
        private List<string> RetrieveEncodedLogos()
        {
            var encoded = new List<string>();
            var screens = TabView?.Screens?.OfType<LogoScreen>();
            var editors = new List<LogoEditorControl>();
            foreach (var screen in screens)
            {
                editors.AddRange(screen.LogoEditors);
            }

            foreach (var editor in editors)
            {
                var img = editor.Logo.ImageData;
                var base64 = img.ToBase64String();
                encoded.Add(base64);
            }

            return encoded;
        }

        /// <summary>
        /// In service mode the serial-number check runs before any file is chosen, so a device with
        /// a placeholder serial must get a real one first. async void; results and errors are shown
        /// in the progress dialog.
        /// </summary>
        private async void LoadConfig()
        {
            if (Printer == null)
            {
                await this.ShowMessageAsync(
                    Properties.Resources.STR_ERROR, 
                    Properties.Resources.NO_PRINTER_CONNECTED
                );
                return;
            }

            if ((await CheckAndPromptSerialNumber(Printer)) != ReturnCode.SUCCESS)
            {
                await this.ShowMessageAsync(Properties.Resources.STR_ERROR, "Failed to load configuration file");
                return;
            }

            var dlg = new OpenFileDialog
            {
                DefaultExt = ".rfg",
                Filter = "Reliance Configuration (*.rfg;)|*.rfg",
            };

            if (!dlg.ShowDialog().GetValueOrDefault()) return;

            var buttonSettings = new MetroDialogSettings
            {
                NegativeButtonText = Properties.Resources.STR_OKAY
            };

            var controller = await this.ShowProgressAsync(
                Properties.Resources.STR_LOADING, 
                Properties.Resources.STR_PLEASE_WAIT, 
                false, 
                buttonSettings);

            controller.SetIndeterminate();
            string title;
            string content;
            try
            {
                var data = BinaryFile.From(dlg.FileName);
                var result = await Printer.WriteConfigurationWithErrorsAsync(data);
                // Item1 is the overall code and Item2 lists the settings that could not be
                // written. Only SUCCESS and BUFFER_TOO_SMALL go on to apply logos and print a
                // ticket.
                switch (result.Item1)
                {
                    // A security error shows the WHITEGLOVE resource text rather than the code
                    // name.
                    case ReturnCode.COMMAND_SECURITY_ERROR:
                        title = Properties.Resources.STR_ERROR;
                        content = Properties.Resources.WHITEGLOVE;
                        break;
                    case ReturnCode.SUCCESS:
                        // Reconnect only releases the semaphore. The event loop's re-read
                        // therefore interleaves with the awaited steps below rather than finishing
                        // first.
                        Reconnect();
                        title = Properties.Resources.STR_SUCCESS;
                        content = string.Format(Properties.Resources.FMT_LOAD_CONFIG_OK, dlg.FileName);
                        await this.SetLogosFromBase64Encoding();
                        await Task.Delay(500);
                        await Printer.PrintConfigurationTicketAsync();
                        break;
                    // Reported as a partial success. The message is the file path, then "Failed to
                    // set:", then each failed setting on its own line, e.g. two names on two
                    // lines.
                    case ReturnCode.BUFFER_TOO_SMALL:
                        Reconnect();
                        title = "Partial Success";
                        content = dlg.FileName +
                                  "\nFailed to set: \n" + string.Join(Environment.NewLine, result.Item2.ToList());
                        await this.SetLogosFromBase64Encoding();
                        await Task.Delay(500);
                        await Printer.PrintConfigurationTicketAsync();
                        break;
                    default:
                        title = Properties.Resources.STR_ERROR;
                        // Any other code shows its enum name inside the error text.
                        content = string.Format(Properties.Resources.FMT_LOAD_CONFIG_ERR, result.Item1.GetEnumName());
                        break;
                }
            }
            catch (Exception ex)
            {
                title = Properties.Resources.STR_ERROR;
                content = string.Format(Properties.Resources.FMT_LOAD_CONFIG_ERR, ex.Message);
            }

            controller.SetTitle(title);
            controller.SetProgress(1.0d);
            controller.SetMessage(content);
            controller.SetCancelable(true);
            controller.Canceled += async (s, e1) =>
            {
                await controller.CloseAsync();
                // After OK the dialog closes and waits 1.5 seconds before granting the event loop
                // a pass.
                await Task.Delay(TimeSpan.FromSeconds(1.5));
                Reconnect();
            };
        }

        /// <summary>
        /// Applies the printer's Base64Logos to the first logo screen only. A null list becomes an
        /// empty one. The result is SUCCESS only when the screen reports Success, and COMMAND_ERROR
        /// otherwise, including when no logo screen exists.
        /// </summary>
        private async Task<ReturnCode> SetLogosFromBase64Encoding()
        {
            Log.Trace("Setting logos from Base 64 string encodings . . .");
            var screen =
                TabView?.Screens?
                    .OfType<LogoScreen>()
                    .FirstOrDefault();

            if (screen is not null)
            {
                var encoded = Printer?.Base64Logos ?? new List<string>();
                var result = await screen.AddLogosFromEncodedStrings(encoded);
                return result == AbstractActionResult.Success
                    ? ReturnCode.SUCCESS
                    : ReturnCode.COMMAND_ERROR;
            }
            else
            {
                Log.Warn("Unable to find the logo screen . . .");
                return ReturnCode.COMMAND_ERROR;
            }
        }

        /// <summary>
        /// If the device has the default serial number, we can prompt user to enter a new one
        /// </summary>
        /// <returns>ReturnCode - .SUCCESS if current value is valid or change was made OK</returns>
        private async Task<ReturnCode> CheckAndPromptSerialNumber(ReliancePrinter printer)
        {
            // Outside service mode the check is skipped and counts as success.
            if (!AccessMode.HasFlag(ToolsModes.SERVICE))
            {
                return ReturnCode.SUCCESS;
            }

            if (printer is null)
            {
                return ReturnCode.INTERNAL_ERROR;
            }

            // The cached serial is used first; only an empty one triggers a query to the device.
            var sn = printer.SerialNumber;
            if (string.IsNullOrEmpty(sn))
            {
                sn = printer.GetSerialNumber();
                if (string.IsNullOrEmpty(sn))
                {
                    Log.Error("Failed to read device serial number");
                    return ReturnCode.COMMAND_ERROR;
                }
            }

            // A serial starting with '*' or '0' counts as a default and prompts for a new one.
            // E.g. '*000000' or '0123' prompt, while 'A12345' returns SUCCESS at once.
            if (!sn.StartsWith("*") && !sn.StartsWith("0"))
            {
                return ReturnCode.SUCCESS;
            }

            // The dialog's action callback runs asynchronously. This event holds the method until
            // SetSerialNumberAsync has finished and serialNumberResult holds its code. A dialog
            // closed without saving leaves saving false and the result COMMAND_ERROR.
            var endEvent = new AutoResetEvent(false);
            var saving = false;
            var serialNumberResult = ReturnCode.COMMAND_ERROR;
            // The dialog opens prefilled with the current serial and checks input with the
            // attached validation rule.
            await ChildWindowManager.ShowChildWindowAsync(
                Window.GetWindow(this), 
                new GeneralInputDialog
                {
                    ActionText = Properties.Resources.STR_SAVE,
                    WindowTitle = Properties.Resources.STR_SN,
                    LabelText = Properties.Resources.STR_ENTER_SN,
                    Tip = Properties.Resources.TIP_SN_FORMAT,
                    IsModal = true,
                    InputBoxString = sn,
                    HandleActionClick = async (s) =>
                    {
                        saving = true;
                        serialNumberResult = await printer.SetSerialNumberAsync(s);
                        endEvent.Set();
                    },
                    Rule = new PTIFinalSerialNumValidator(),
                },
                ChildWindowManager.OverlayFillBehavior.FullWindow); 

            if (saving)
                await endEvent.WaitOneAsync();
            return serialNumberResult;
        }
        
        /// <summary>
        /// Runs for the window's lifetime. Each pass waits for one semaphore release, then either
        /// clears the printer after a USB removal or fetches it again, pings and re-queries it,
        /// sets ConnectionState, refreshes the current tab and status bar, and filters screens by
        /// firmware level. It returns true only after _eventLoopRunning is cleared and one more
        /// release arrives.
        /// </summary>
        private async Task<bool> EventLoop()
        {
            _connSemaphore = new SemaphoreSlim(1);
            _eventLoopRunning = true;
            
            while (_eventLoopRunning)
            {
                await _connSemaphore.WaitAsync();
                Log.Trace("Connection semaphore acquired");

                // A removal clears Printer and the state without talking to the device.
                if (this.USBState == USBState.Removed)
                {
                    Printer = null;
                    ConnectionState = ConnectionStates.Disconnected;
                    continue;
                }

                Printer = _mConnectionManager.GetPrinter();
                // With no printer available, the state is set to disconnected and the loop waits
                // for the next release.
                if (Printer == null)
                {
                    ConnectionState = ConnectionStates.Disconnected;
                    UpdateConnectionDetails();
                    continue;
                }

                // Sometimes, a PING command can pass even while the 
                // device is not quite ready to accept other commands.
                // Re-query will ensure the device is ready to accept
                // further commands.
                var ping = Printer.Ping();
                if (ping != ReturnCode.SUCCESS)
                {
                    ConnectionState = ConnectionStates.Disconnected;
                    Log.Error("Failed to query device on reconnect: {0}",
                        ping.GetEnumName());
                }
                else if (Printer.ReQuery() == ReturnCode.SUCCESS)
                {
                    ConnectionState = ConnectionStates.Connected;
                }
                else
                {
                    ConnectionState = ConnectionStates.Disconnected;
                }

                // The refresh task is not awaited, so the loop continues while the current screen
                // updates.
                _ = TabView.RefreshCurrent();
                UpdateConnectionDetails();

                // Screens are filtered by Revlev even when the ping or re-query failed, since
                // Printer is non-null at this point.
                TabView.FilterUsableScreens(Printer.Revlev);

                // The following steps run only on a verified connection: firmware telemetry, an
                // update check in updater mode, storing the last firmware, and logging the unique
                // ID.
                if (ConnectionState == ConnectionStates.Connected)
                {
                    // Log Firmware Version
                    var perf = new PerformanceTracker("OnDiscover", Printer.SerialNumber);
                    perf.AddProperty("firmware", Printer.GetFirmwareRevision()?.ToString() ?? string.Empty);
                    Log.Info("Firmware version: {0}", Printer.Revlev);

                    // Check for firmware updates if we're in updater/bootloader mode
                    if (Printer.AppMode == RelianceAppModes.UPDATER)
                        CheckFirmwareUpdates(Printer);

                    // Store the last known firmware for future reference
                    App.SetLastFirmware(Printer.Revlev.ToString());

                    // Some useful device metrics
                    var uniqueId = await Printer.GetUniqueIdAsync();
                    Log.Info("Device reconnected: {0}", uniqueId);
                }
            }

            return true;
        }

        /// <summary>
        /// Makes each device, keyed by unique ID in the SeenSerialNumbers setting, go through the
        /// bootloader once. An application-mode device is sent into the bootloader. If it still
        /// answers a ping, it is recorded and rebooted at once; otherwise _isCheckingBootloader is
        /// set, and the next call that finds it in bootloader mode finishes the job. A device
        /// already seen returns early.
        /// </summary>
        private void CheckBootloaderDriver(ReliancePrinter printer)
        {
            if (printer is null)
            {
                Log.Error("CheckBootloaderDriver: printer is null");
                return;
            }

            lock (mSync)
            {
                // The collection is created lazily under mSync, so the Contains and Add calls
                // below never see null.
                Settings.Default.SeenSerialNumbers ??= new System.Collections.Specialized.StringCollection();
            }

            var bootId = printer.BootId;
            if (string.IsNullOrEmpty(bootId))
            {
                Log.Error("Failed to query device");
                return;
            }

            var uniqueId = printer.GetUniqueId();
            if (Settings.Default.SeenSerialNumbers.Contains(uniqueId)) return;

            // A bootloader device seen for the first time is recorded even with no check pending,
            // but it is rebooted only if _isCheckingBootloader was set.
            if (bootId.Equals("Bootloader"))
            {
                lock (mSync)
                {
                    Settings.Default.SeenSerialNumbers.Add(uniqueId);
                    Settings.Default.Save();
                    if (_isCheckingBootloader)
                    {
                        Log.Info("{0} bootloader check has been completed", uniqueId);
                        _isCheckingBootloader = false;
                        printer.Reboot();
                    }
                }

                return;
            }

            if (bootId.Equals("Application"))
            {
                printer.EnterBootloader();
                if (printer.Ping() != ReturnCode.SUCCESS)
                {
                    // Wait for reconnect and retry
                    // This will make sure that the device has entered bootloader! 
                    lock (mSync)
                    {
                        _isCheckingBootloader = true;
                    }
                }
                else
                {
                    lock (mSync)
                    {
                        Settings.Default.SeenSerialNumbers.Add(uniqueId);
                        Settings.Default.Save();
                        _isCheckingBootloader = false;

                        Log.Info("{0} bootloader check has been completed", uniqueId);
                        printer.Reboot();
                    }
                }
            }
            else
            {
                // Any boot ID other than the two literal strings is logged, and the device is
                // neither recorded nor rebooted.
                Log.Error("Unknown Boot ID: {0}", bootId);
            }
        }

        /// <summary>
        /// A command-line firmware path takes priority: the flash screen is selected and flashed
        /// from that path without asking the update service. Otherwise the device's Revlev goes to
        /// the update service, whose OnUpdateAvailable event drives the prompt; a null Revlev skips
        /// the check.
        /// </summary>
        private async void CheckFirmwareUpdates(ReliancePrinter printer)
        {
            if (!string.IsNullOrEmpty(_mCliOpts.ImmediateFirmwareUpdate))
            {
                var flashTab = Main_OnShowFlashTab();
                if (flashTab == null) return;
                flashTab.DoFlashUpdate(_mCliOpts.ImmediateFirmwareUpdate);
                return;
            }

            var revlev = printer.Revlev;
            if (revlev != null) await _mUpdateService.CheckForFirmwareUpdate(revlev);
        }

        public ReliancePrinter Printer { get; set; }

        public bool IsBusy
        {
            get { return mIsBusy; }
            set
            {
                mIsBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Guarded by _stateMacLock because both the event loop and the ghost-mode menu set it. The
        /// change notification is raised outside the lock.
        /// </summary>
        public ConnectionStates ConnectionState
        {
            get
            {
                lock (_stateMacLock)
                {
                    return mConnectionState;
                }
            }
            set
            {
                if (Log.IsDebugEnabled) Log.Debug("USBEventState: {0}", value);
                lock (_stateMacLock)
                {
                    mConnectionState = value;
                }
                NotifyPropertyChanged("ConnectionState");
            }
        }

        /// <summary>
        /// The setter also pushes the mode into the tab view, so TabView must exist by then. Loaded
        /// sets it only after RegisterTabView.
        /// </summary>
        public ToolsModes AccessMode
        {
            get
            {
                return _mAccessMode;
            }
            set
            {
                _mAccessMode = value;
                this.TabView.AccessMode = value;
                NotifyPropertyChanged("AccessMode");
            }
        }

        public void SetEventsEnabled(bool enabled)
        {
            _mConnectionManager.EventsEnabled = enabled;
        }

        protected void UpdateConnectionDetails()
        {
            StatusMenu.UpdateConnectionDetails();
        }

        /// <summary>
        /// Reads the device's unknown-command log, erases it, and records the count and list in a
        /// PerformanceTracker. An empty log returns before anything is erased or tracked. A failed
        /// erase is logged, and the metrics are still recorded.
        /// </summary>
        private void CheckAndReportUnknownCommands(ReliancePrinter printer)
        {
            if (printer is null) return;

            var commands = printer.ReadLogs().ToList();
            if (commands.Count == 0)
            {
                Log.Info("No unknown log entries captured by Reliance");
                return;
            }

            // Clear the list
            var result = printer.EraseLogs();
            if (result == ReturnCode.SUCCESS)
            {
                Log.Info("Cleared unknown command logs");
            }
            else
            {
                Log.Error("Failed to clear unknown command logs: Error {0}\n", result);
            }

            // Track the unknown command count - this will help up reveal versions (old PC-Talk users) vs "tools" land
            var perf = new PerformanceTracker("UnknownCommands", printer.SerialNumber);
            perf.AddMetric("UnknownCommandCount", commands.Count);
            // Entries are joined with comma and space, e.g. three entries become "a, b, c".
            perf.AddProperty("UnknownCommandList", 
                string.Join(", ", commands.Select(s => s.ToString()).ToList()));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /*
         * Enforce UI thread operations for Application Shell
         */
        private void DoOnUIThread(Action action)
        {
            // Off the UI thread the action goes through Dispatcher.Invoke, which blocks the caller
            // until the action completes. On the UI thread it runs inline.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(action);
                return;
            }
            action();
        }

        /// <summary>
        /// Enforce UI thread operations for Application Shell
        /// </summary>

        private void DoOnUIThread<T>(Action<T> action, T arg)
        {
            // Same rule as the parameterless overload, with arg passed through to the action.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(action, arg);
                return;
            }
            action(arg);
        }

        /// <summary>
        /// ProgressDialog tends to crash if it gets closed due to an already closed dialog
        /// </summary>

        private async Task SafeCloseDialog(ProgressDialogController controller)
        {
            // Only a non-null controller that is still open is closed, so an already closed dialog
            // is not closed again.
            if (controller != null)
            {
                if (controller.IsOpen)
                {
                    await controller.CloseAsync();
                }

                controller = null;
            }
        }

        #region Events

        /// <summary>
        /// Needs the native window handle, which exists from this point on, to register for
        /// device-change notifications. The hook and the vendor/product filter are set before the
        /// USB handler. EventLoop, which creates the semaphore that the handler releases, is
        /// awaited last and does not return until closing.
        /// </summary>
        protected override async void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (PresentationSource.FromVisual(this) is not HwndSource source)
            {
                Log.Fatal("Failed to get MainWindow handle");
                return;
            }

            RegisterUSBBroadcastHandle(source);
            SpyVID = ReliancePrinter.VendorId;
            SpyPID = ReliancePrinter.ProductId;
            // Every matching device event, attach or removal, records the new USBState and grants
            // one event-loop pass.
            OnUSBEvent = (s, arg) =>
            {
                Log.Trace("USBEvent: ({0:X4},{1:X4}):{2}", arg.PID, arg.VID, arg.State.GetEnumName());
                this.USBState = arg.State;
                Log.Trace(this.USBState == USBState.Atached 
                    ? "(ATTACHED) Connection semaphore signaled" 
                    : "(REMOVED) Connection semaphore signaled");
                _connSemaphore.Release(); // This will cause EventLoop to poll
            };
            // Automatic firmware checks need both the saved setting and the command-line option to
            // be on.
            _mUpdateService = new UpdaterService()
            {
                IsCheckEnabled = Settings.Default.ENABLE_FW_UPDATE_CHECK && _mCliOpts.EnableFirmwareAutoUpdate
            };
            _mUpdateService.OnUpdateAvailable += _mUpdateService_OnUpdateAvailable;
            await EventLoop();
        }

        /// <summary>
        /// Appends the application version to the title, then wires the menu, tabs and status bar
        /// before reading the access level, because setting AccessMode writes into the tab view.
        /// </summary>
        private async void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Title = string.Format("{0} {1}", this.Title, ApplicationInformation.GetApplicationVersion());
            Log.Info("Loading Reliance Tools: {0}", ApplicationInformation.GetApplicationVersion());
            RegisterMenuBar();
            RegisterTabView();
            RegisterStatusBar();

            try
            {
                // A missing security library raises DllNotFoundException, which is swallowed
                // without logging; AccessMode stays as it was and the title gets no mode suffix.
                // Other failures are logged.
                this.AccessMode = await Authorizer.GetAccessLevel();
                SetVersion(this.AccessMode);
            }
            catch (System.DllNotFoundException)
            {
            }
            catch (Exception ex)
            {
                Log.Error("Error loading security module: {0}", ex.Message);
            }

            Log.Info("Main Window Loaded!");
        }

        /// <summary>
        /// User manually requesting reconnection to physical device
        /// </summary>

        private void Reconnect()
        {
            // Only grants one event-loop pass; the re-read happens later on that loop, so callers
            // never wait for it.
            Log.Trace("(RECONNECT) Connection semaphore signaled");
            _connSemaphore.Release();
        }

        /// <summary>
        ///  You need a new firmware? Trust me you do . .
        /// </summary>

        private async void _mUpdateService_OnUpdateAvailable(object sender, UpdateEventArgs e)
        {
            // If we get to this point, a more up-to-date version might be available.
            if (!_mUpdateService.IsCheckEnabled) return;
            var title = Properties.Resources.AUTOUPDATE_UPDATE_AVAILABLE;
            var message = Properties.Resources.AUTOUPDATE_UPDATE_AVAILABLE_PROMPT;
            var updateDialogStyle = MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary;
            var fwDialogSettings = new MetroDialogSettings
            {
                AffirmativeButtonText = Properties.Resources.AUTOUPDATE_UPDATE_NOW,
                NegativeButtonText = Properties.Resources.AUTOUPDATE_UPDATE_LATER,
                FirstAuxiliaryButtonText = Properties.Resources.AUTOUPDATE_NO_STOP_ASKING
            };
            
            // Devices below revision 1.40.0 get a stronger message and only two buttons, so the
            // stop-asking choice is not offered. E.g. 1.39.x gets the recommendation, while 1.40.0
            // gets the normal prompt.
            if (e.LocalDeviceRevlev < new Revlev(1, 40, 0))
            {
                title = "Firmware update is recommended";
                message = "A firmware update critical to the longevity of this device is available. " +
                          "It is strongly recommended that you update your firmware immediately.";
                updateDialogStyle = MessageDialogStyle.AffirmativeAndNegative;
            }
            
            var result = await this.ShowMessageAsync(title, message, updateDialogStyle, fwDialogSettings);


            // Negative defers the update, and FirstAuxiliary turns checks off in the saved
            // settings. Every other result, including the affirmative button, downloads the
            // firmware and starts flashing.
            switch (result)
            {
                case MessageDialogResult.Negative:
                    return;
                case MessageDialogResult.FirstAuxiliary:
                    Settings.Default.ENABLE_FW_UPDATE_CHECK = false;
                    Settings.Default.Save();
                    return;
                default:
                    var payload = await _mUpdateService.DownloadFirmwareAsync(e);
                    var fwName = System.IO.Path.GetFileName(e.FirmwareInfo.Link);
                    // The version label is taken from the firmware file name; when that yields
                    // nothing, the file name itself is used.
                    var versionName = FirmwareNameParser.ExtractRevlevFromFileName(fwName);
                    if (string.IsNullOrEmpty(versionName)) versionName = System.IO.Path.GetFileName(fwName);
                    // Dispatch To Flash Update
                    Main_OnShowFlashTab()?.DoFlashUpdate(payload, versionName);
                    break;
            }
        }

        /// <summary>
        /// Duration is in seconds, e.g. 3 delays 3000 ms before clearing. Each call clears on its
        /// own timer, so an earlier message's timer can clear a later message shown before it ran
        /// out.
        /// </summary>
        private async Task<ReturnCode> OnShowTickerMessage(TickerEventArgs args)
        {
            // Always set the message
            this.DoOnUIThread(() => { StatusMenu.TickerMessage = args.Message; });
            // If the message is not empty, then wait to remove it.
            if (!string.IsNullOrEmpty(args.Message))
            {
                await Task.Delay(args.Duration * 1000);
                // After duration clear the message
                this.DoOnUIThread(() => { StatusMenu.TickerMessage = string.Empty; });
            }

            return ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Selecting the flash screen is a side effect of this lookup. It returns null if the tab
        /// view has no flash screen, and callers then skip flashing.
        /// </summary>
        private FlashUpdateScreen Main_OnShowFlashTab()
        {
            var flash = TabView.GetScreenByType<FlashUpdateScreen>();
            if (flash is null) return null;
            TabView.SelectedScreen = flash;
            return flash;
        }

        private void Menu_OnShowLogs_Clicked(object sender, EventArgs e)
        {
            // Opening the install path helps us open the log properly.
            try
            {
                // UseShellExecute lets the shell open the folder path instead of trying to run it
                // as a program.
                Process.Start(new ProcessStartInfo(App.RelianceToolsDirectory) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to open logging directory.");
            }
        }

        private async void Menu_OnAbout_Clicked(object sender, EventArgs e)
        {
            var deviceLibVersion = string.Format("Version: {0}", ZenvoVo.Reliance.Library.Version);
            // The UI build line shows the compile time as month-day-year with milliseconds,
            // followed by the version.
            var uiVersion = string.Format("{0:MM-dd-yyyy HH:mm:ss:fff}\nVersion: {1}",
                ApplicationInformation.CompileDate,
                ApplicationInformation.GetApplicationVersion());

            var allVersions = string.Format("Core Build: {0}\n\nUI Build: {1}",
                deviceLibVersion, uiVersion);

            await this.ShowMessageAsync(Properties.Resources.STR_ABOUT, allVersions);
        }

        private async void Menu_OnLicenses_Clicked(object sender, EventArgs e)
        {
            await this.ShowMessageAsync(Properties.Resources.STR_LICENSES, Properties.Resources.LICENSES);
        }

        private void Menu_OnLoadConfig_Clicked(object sender, EventArgs e)
        {
            LoadConfig();

            // The loop grants the event loop one pass per failed check and stops after the sixth;
            // e.g. with no printer at all, i reaches 6 and breaks. The selected screen is then
            // refreshed with whatever Printer holds.
            var i = 0;
            while (Printer is null || Printer.Ping() != ReturnCode.SUCCESS)
            {
                i++;
                Reconnect();
                if (i > 5) break;
            }
            TabView.SelectedScreen?.Refresh(this.Printer);
        }

        private async void Menu_OnUpdateCheck_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Mandatory is set before every check. The handler resets it to false when an
                // update is found, so the form it shows lets the user skip.
                AutoUpdaterDotNET.AutoUpdater.Mandatory = true;
                // With CheckForUpdateEvent subscribed, AutoUpdater.NET shows no UI of its own, so
                // this handler shows the update form or the up-to-date message itself.
                // The handler is added on the first click only, so each check shows one result.
                if (!_mUpdateCheckSubscribed)
                {
                    _mUpdateCheckSubscribed = true;
                    AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent += async (args) =>
                    {
                        if (args == null)
                        {
                            Log.Info("Received null args from autoupdater check");
                            return; // Something wrong with the requested update URL
                        }

                        if (args.IsUpdateAvailable)
                        {
                            Log.Info($"Installed version is older than latest version: {args.InstalledVersion} < {args.CurrentVersion}");
                            AutoUpdaterDotNET.AutoUpdater.ShowSkipButton = true;
                            AutoUpdaterDotNET.AutoUpdater.Mandatory = false;
                            AutoUpdaterDotNET.AutoUpdater.ShowUpdateForm(args);
                        }
                        else
                        {
                            Log.Info("No update available at this time");
                            await this.ShowMessageAsync(
                                Properties.Resources.HELP_UP_TO_DATE, 
                                Properties.Resources.HELP_UPDATE_LATEST
                            );
                        }
                    };
                }

                AutoUpdaterDotNET.AutoUpdater.Start(App.AutoUpdateUrl);
            }
            catch (Exception ex)
            {
               // Any exception while setting up or starting the check shows a generic
               // update-failure message.
               await this.ShowMessageAsync(
                   Properties.Resources.ERROR, 
                   Properties.Resources.HELP_UPDATE_FAILURE
               );
            }
        }

        private async void Menu_OnDriverCheck_Clicked(object sender, EventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(
                Window.GetWindow(this),
                new DriverInfoControl
                {
                    IsModal = true,
                },
                ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void Menu_OnSaveConfig_Clicked(object sender, EventArgs e)
        {
            SaveConfig();
        }

        private void Menu_OnHelp_Clicked(object sender, EventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://support.example/documentation/tools-instructions") { UseShellExecute = true });
        }

        /// <summary>
        /// If serial not found, ask the user if user if they want the computer
        /// to be guided the installation
        /// </summary>
        private async void MenuOnConnectHelpClicked(object sender, EventArgs e)
        {
            // Affirmative runs the runtime installer with a progress window; any other answer
            // opens the support page in the browser.
            var result = await this.ShowMessageAsync(
                "VC++ 2015 Required", 
                "Automatically install the required runtime?", 
                MessageDialogStyle.AffirmativeAndNegative);
            if (result == MessageDialogResult.Affirmative)
            {
                Log.Info("Attempting to instal VC++ 2015");
                var progress = new SafeProgressDialog
                {
                    Title = "Downloading...",
                    Message = "Please wait...",
                    ShowProgressBar = true
                };

                // The progress child window is shown through the dispatcher before the installer
                // starts, and the installer reports into its Monitor.
                await Dispatcher.InvokeAsync(async () => await ChildWindowManager.ShowChildWindowAsync(
                    Window.GetWindow(this), 
                    progress, 
                    ChildWindowManager.OverlayFillBehavior.FullWindow));

                // A null or empty error string means success; anything else is shown to the user
                // after the progress window closes.
                var errorMsg = await VC2015Installer.Run(progress.Monitor);
                Log.Info($"VC++2015 Installation Success: {string.IsNullOrEmpty(errorMsg)}");

                progress.Close();

                if (!string.IsNullOrEmpty(errorMsg))
                {
                    await this.ShowMessageAsync("Error Installing VC++2015", errorMsg);
                }

                // Reconnect runs whether or not the install succeeded, so the event loop tries the
                // device again.
                this.Reconnect();
            }
            else
            {
                Process.Start(new ProcessStartInfo("https://support.example/support#tools-help") { UseShellExecute = true });
            }
        }

        private void Menu_OnBugReport_Clicked(object sender, EventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://support.example") { UseShellExecute = true });
        }

        private void Menu_OnReleaseNotes_Clicked(object sender, EventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://support.example") { UseShellExecute = true });
        }

        private async void Menu_OnSettings_Clicked(object sender, EventArgs e)
        {
            await ChildWindowManager.ShowChildWindowAsync(
                Window.GetWindow(this),
                new SettingsControl(),
                ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void Menu_OnReboot_Clicked(object sender, EventArgs e)
        {
            Printer?.Reboot();
        }

        private void Menu_OnExit_Clicked(object sender, EventArgs e)
        {
            Close();
        }

        private void NotConnectedControl_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Reconnect();
        }

        private void Menu_OnReconnect_Click(object sender, EventArgs e)
        {
            this.Reconnect();
        }

        /*
 * If it ain't broke, don't fix it!
 * Display connect/disconnect button based on connection state
 */
        private void MenuOnGhostModeClicked(object sender, bool enabled)
        {
            // Sets the state without talking to any device, so the connected and disconnected
            // displays can be toggled with no printer attached.
            ConnectionState = (enabled ? ConnectionStates.Connected : ConnectionStates.Disconnected);
        }

        /// <summary>
        /// Tries a dongle upgrade if Ctrl-Shift-U is pressed
        /// </summary>

        private void MainWindow_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Either Ctrl and either Shift must be held along with U. The check runs on every
            // key-down, so any key pressed while all three are down triggers the upgrade.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)) return;
            if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) return;
            if (Keyboard.IsKeyDown(Key.U))
            {
                var result = DongleUpgrade.TryUpgrade();
                Log.Info($"Try upgrade result: {result}");
            }
        }

        /// <summary>
        /// The vendor ID that WndProc matches against; OnSourceInitialized copies it from the
        /// printer library.
        /// </summary>
        private int SpyVID { get; set; }
        private int SpyPID { get; set; }
        /// <summary>
        /// Last state from a matching USB event, which EventLoop reads to tell a removal from an
        /// attach or a reconnect. A manual Reconnect after a removal still sees Removed until an
        /// attach event arrives.
        /// </summary>
        private USBState USBState { get; set; }

        private void RaiseUSBEvent(UsbNotifyEventArgs args)
        {
            OnUSBEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Hooks WndProc into this window's message loop and registers the same handle for USB
        /// device notifications, so it needs a live HwndSource.
        /// </summary>
        internal void RegisterUSBBroadcastHandle(HwndSource source)
        {
            _mWindowHandle = source;
            _mWindowHandle.AddHook(WndProc);
            ZenvoVo.Reliance.NativeMethods.RegisterUsbDeviceNotification(source.Handle);
        }

        /// <summary>
        /// Parses device-change messages that carry both wParam and lParam, pulls the vendor and
        /// product IDs out of the device path string, and raises OnUSBEvent only for the printer's
        /// IDs. Errors are logged and never thrown into the message loop. handled stays false so
        /// other processing still sees each message.
        /// </summary>
        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            try
            {
                // Check for register message
                if (msg == 0x219 && lParam != IntPtr.Zero && wParam != IntPtr.Zero)
                {
                    // Retrieve the line of data registered
                    var strData = Marshal.PtrToStringAuto(lParam + 28);
                    Log.Info("WndProc::Device Change>{0}", strData);

                    // Now, try to parse out our Vendor ID and Product ID
                    var usbArgs = ExtractPIDVID(strData);

                    // Check if we're listening for or not
                    var wParamInt = (int)wParam;
                    // Only the two codes below set a state. Any other code leaves the state as
                    // constructed, yet still raises the event when the IDs match.
                    switch (wParamInt)
                    {
                        case 0x8000: //DBT_DEVICEARRIVAL:
                            Log.Info("WndProc::Arrival>Attached");
                            usbArgs.State = USBState.Atached;
                            break;

                        case 0x8004: //DBT_DEVICEREMOVECOMPLETE:
                            Log.Info("WndProc::Detached");
                            usbArgs.State = USBState.Removed;
                            break;
                    }

                    // Check if this is our device . . . if so raise USB event
                    if (usbArgs.PID == SpyPID && usbArgs.VID == SpyVID)
                    {
                        RaiseUSBEvent(usbArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("WndProc::Error processing USB Event>{0}", ex.Message);
            }

            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Finds the first case-sensitive "VID_" and "PID_" markers and parses the four characters
        /// after each as hex. E.g. a path containing "VID_1A2B&amp;PID_0C0D" gives VID 0x1A2B =
        /// 6699 and PID 0x0C0D = 3085. A missing marker, too few characters, or a failed parse of
        /// either value leaves both IDs as constructed.
        /// </summary>
        private UsbNotifyEventArgs ExtractPIDVID(string raw)
        {
            var result = new UsbNotifyEventArgs();
            if (string.IsNullOrEmpty(raw)) return result;
            var vidIdx = raw.IndexOf("VID_");
            var pidIdx = raw.IndexOf("PID_");
            if (vidIdx == -1 || pidIdx == -1) return result;
            // Each marker needs four characters beyond its own four, hence the +8 bound before
            // Substring.
            if (vidIdx + 8 > raw.Length || pidIdx + 8 > raw.Length) return result;

            var pid = 0;
            var vid = 0;
            if (
                int.TryParse(raw.Substring(vidIdx + 4, 4), System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.CurrentCulture, out vid) &&
                int.TryParse(raw.Substring(pidIdx + 4, 4), System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.CurrentCulture, out pid)
            )
            {
                result.VID = vid;
                result.PID = pid;
            }

            return result;
        }

        #endregion

        #region Inline XAML Events

        #endregion

        #region Delegates

        /// <summary>
        /// Assigned in OnSourceInitialized; until then, RaiseUSBEvent does nothing.
        /// </summary>
        private EventHandler<UsbNotifyEventArgs> OnUSBEvent;

        #endregion

        #region Register Event Handlers

        /// <summary>
        /// Called once from Loaded; a second call would add every handler again, so each menu
        /// action would fire twice.
        /// </summary>
        private void RegisterMenuBar()
        {
            Menu.OnReboot_Clicked += Menu_OnReboot_Clicked;
            Menu.OnExit_Clicked += Menu_OnExit_Clicked;
            Menu.OnReconnect_Click += Menu_OnReconnect_Click;
            Menu.OnSettings_Clicked += Menu_OnSettings_Clicked;
            Menu.OnReleaseNotes_Clicked += Menu_OnReleaseNotes_Clicked;
            Menu.OnBugReport_Clicked += Menu_OnBugReport_Clicked;
            Menu.OnHelp_Clicked += Menu_OnHelp_Clicked;
            Menu.OnConnectHelp_Clicked += MenuOnConnectHelpClicked;
            Menu.OnAbout_Clicked += Menu_OnAbout_Clicked;
            Menu.OnLicenses_Clicked += Menu_OnLicenses_Clicked;
            Menu.OnShowLogs_Clicked += Menu_OnShowLogs_Clicked;
            Menu.OnSaveConfig_Clicked += Menu_OnSaveConfig_Clicked;
            Menu.OnLoadConfig_Clicked += Menu_OnLoadConfig_Clicked;
            Menu.OnUpdateCheck_Clicked += Menu_OnUpdateCheck_Clicked;
            Menu.OnDriverCheck_Clicked += Menu_OnDriverCheck_Clicked;
            Menu.OnGhostMode_Clicked += MenuOnGhostModeClicked;
        }

        private void RegisterTabView()
        {
            // Ticker requests are not awaited by the sender, and connection requests only grant an
            // event-loop pass. PrinterManager is set before RegisterScreens.
            TabView.OnRequestShowTickerMessage += (async (s, o) => { await OnShowTickerMessage(o); });
            TabView.OnRequestConnectionTaskHandler += ((s, o) => { Reconnect(); });
            TabView.PrinterManager = this;
            TabView.RegisterScreens();
        }

        private void RegisterStatusBar()
        {
            StatusMenu.PrinterManager = this;
            // The event loop's first pass ran in OnSourceInitialized, before this manager was set.
            UpdateConnectionDetails();
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // EventLoop is blocked on the semaphore, so clearing the flag stops it only after one
            // more release. Settings are saved as the window closes.
            _eventLoopRunning = false;
            Properties.Settings.Default.Save();
            Log.Info("### END LOG ###");
        }

        #endregion
    }
}
