/*
 * Shows a printer's status readings, error and sensor flags and lifetime telemetry on a WPF
 * screen. Refresh, or a once-per-second timer started from the monitor button, fetches a Status
 * object. Setting Status runs through DoOnUIThread and either fills the bound display strings and
 * the error icon or resets them all to a placeholder. While a calibration runs, IsCalibrating
 * makes Refresh skip the printer and blank the fields. The telemetry buttons read the printer's
 * lifetime counters and either render them as a tree or save them as JSON through a save dialog.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Imaging;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Calibration;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Reliance.NET.UI.Properties;

namespace Reliance.NET.UI.Views
{
    /// <summary>
    ///     Diagnostic screen showing printer status.
    /// </summary>
    public partial class DiagnosticsScreen : AbstractScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     ADC unit conversion constant
        /// </summary>
        private const float AdcConstant = 0.000806f;

        /// <summary>
        ///     DC voltage symbol
        /// </summary>
        private const string Vdc = "V DC";

        /// <summary>
        ///     Placeholder shown when no value is available
        /// </summary>
        private const string None = " -- ";

        /// <summary>
        /// Built once in the constructor from named resources and reused by SetStatusIcon as
        /// opacity masks, so each status change only swaps brushes.
        /// </summary>
        private readonly VisualBrush _mQuestionMark;
        private readonly VisualBrush _mCheckMark;
        private readonly VisualBrush _mErrorMark;

        /// <summary>
        /// Backing fields for the bound display strings. Each public setter raises a change
        /// notification under the property's own name, so a renamed property must keep its
        /// notification string in step with the XAML binding.
        /// </summary>
        private string _mHeadTempC;
        private string _mHeadTempF;
        private string _mHeadVoltage;
        private string _mPresenterRaw;
        private string _mPathRaw;
        private string _mPaperRaw;
        private string _mNotchRaw;
        private string _mArmRaw;
        private string _mTicketStatus;
        private string _mPrinterErrors;
        private string _mErrorCodes;
        private string _mSensorCodes;
        private bool _mIsMonitorRunning;
        private Status _mStatus;
        private bool _mIsCalibrating;
        private string _mRunningMessage;
        private ToolsModes _accessMode;

        /// <summary>
        /// Static, so one timer is shared by every instance of this screen. A non-null value is how
        /// the start button knows polling is already running, and a StopPolling call from any
        /// instance ends it.
        /// </summary>
        private static Timer _mStatusPoll;

        /// <summary>
        ///     Constructor
        /// </summary>
        public DiagnosticsScreen()
        {
            InitializeComponent();

            // FindResource throws if a key is missing, and the "as Visual" cast leaves Visual null
            // if the resource is not a Visual.
            _mQuestionMark = new VisualBrush { Visual = FindResource("appbar_question") as Visual };
            _mCheckMark = new VisualBrush { Visual = FindResource("appbar_check") as Visual };
            _mErrorMark = new VisualBrush { Visual = FindResource("appbar_checkmark_cross") as Visual };

            // reset
            IsMonitorRunning = false;

            // Binds the XAML to this screen's own properties.
            DataContext = this;

            Loaded += async (s, e) =>
            {
                // The access level is read on every Loaded event, not in the constructor, so it is
                // fetched again each time the screen is shown.
                AccessMode = await Authorizer.GetAccessLevel(false);

                var window = Window.GetWindow(this);
                // When the screen is hosted outside a window there is no Closing hook, and only
                // Unloaded or the stop button end polling. StopPolling's null check makes repeated
                // Closing handlers harmless.
                if (window != null)
                    window.Closing += (s1, e1) => { StopPolling(); };
            };
        }


        /// <inheritdoc />
        public override async Task<AbstractActionResult> Refresh(ReliancePrinter printer)
        {
            // GetStatus runs on a pool thread so the UI stays responsive. The Status setter then
            // applies the result through DoOnUIThread.
            return await Task.Factory.StartNew(() =>
            {
                // With no printer, or during calibration, Status is set to null, which blanks
                // every field, and Failure is returned.
                if (printer != null && !IsCalibrating)
                {
                    Status = printer.GetStatus();
                    return AbstractActionResult.Success;
                }
                else
                    Status = null;
                return AbstractActionResult.Failure;
            });
        }

        /// <summary>
        /// The current telemetry access level
        /// </summary>
        public ToolsModes AccessMode
        {
            get => _accessMode;
            private set
            {
                _accessMode = value;
                NotifyPropertyChanged("AccessMode");
            }
        }

        /// <summary>
        /// Of the shared screen buttons, only Refresh is shown here.
        /// </summary>
        public override string Title => Properties.Resources.TAB_DIAGNOSTICS;
        public override bool ShowDefaultButton => false;
        public override bool ShowApplyButton => false;
        public override bool ShowRefreshButton => true;

        /// <summary>
        /// Celsius heat temp.
        /// </summary>
        public string HeadTempC
        {
            get => _mHeadTempC;
            set
            {
                _mHeadTempC = value;
                NotifyPropertyChanged("HeadTempC");
            }
        }

        /// <summary>
        /// Fahrenheit heat temp.
        /// </summary>
        public string HeadTempF
        {
            get => _mHeadTempF;
            set
            {
                _mHeadTempF = value;
                NotifyPropertyChanged("HeadTempF");
            }
        }

        /// <summary>
        /// Head voltage.
        /// </summary>
        public string HeadVoltage
        {
            get => _mHeadVoltage;
            set
            {
                _mHeadVoltage = value;
                NotifyPropertyChanged("HeadVoltage");
            }
        }

        /// <summary>
        /// Optix presenter status.
        /// </summary>
        public string PresenterRaw
        {
            get => _mPresenterRaw;
            set
            {
                _mPresenterRaw = value;
                NotifyPropertyChanged("PresenterRaw");
            }
        }

        /// <summary>
        /// Optix path status.
        /// </summary>
        public string PathRaw
        {
            get => _mPathRaw;
            set
            {
                _mPathRaw = value;
                NotifyPropertyChanged("PathRaw");
            }
        }

        /// <summary>
        /// Optix paper status.
        /// </summary>
        public string PaperRaw
        {
            get => _mPaperRaw;
            set
            {
                _mPaperRaw = value;
                NotifyPropertyChanged("PaperRaw");
            }
        }

        /// <summary>
        /// Optix notch status.
        /// </summary>
        public string NotchRaw
        {
            get => _mNotchRaw;
            set
            {
                _mNotchRaw = value;
                NotifyPropertyChanged("NotchRaw");
            }
        }

        /// <summary>
        /// Optix arm status.
        /// </summary>
        public string ArmRaw
        {
            get => _mArmRaw;
            set
            {
                _mArmRaw = value;
                NotifyPropertyChanged("ArmRaw");
            }
        }

        /// <summary>
        /// Is a ticket present in the printer.
        /// </summary>
        public string TicketStatus
        {
            get => _mTicketStatus;
            set
            {
                _mTicketStatus = value;
                NotifyPropertyChanged("TicketStatus");
            }
        }

        /// <summary>
        /// Printer errors.
        /// </summary>
        public string PrinterErrors
        {
            get => _mPrinterErrors;
            set
            {
                _mPrinterErrors = value;
                NotifyPropertyChanged("PrinterErrors");
            }
        }

        public string ErrorCodes
        {
            get => _mErrorCodes;
            set
            {
                _mErrorCodes = value;
                NotifyPropertyChanged("ErrorCodes");
            }
        }

        /// <summary>
        /// Optix sensor errors.
        /// </summary>
        public string SensorCodes
        {
            get => _mSensorCodes;
            set
            {
                _mSensorCodes = value;
                NotifyPropertyChanged("SensorCodes");
            }
        }

        /// <summary>
        /// Is the monitor currently running
        /// </summary>
        public bool IsMonitorRunning
        {
            get => _mIsMonitorRunning;
            set
            {
                _mIsMonitorRunning = value;
                NotifyPropertyChanged("IsMonitorRunning");
            }
        }

        /// <summary>
        /// Is printer currently calibrating.
        /// </summary>
        public bool IsCalibrating
        {
            get => _mIsCalibrating;
            set
            {
                _mIsCalibrating = value;
                NotifyPropertyChanged("IsCalibrating");
            }
        }

        /// <summary>
        /// User message to be shown when monitor or calibration is running.
        /// </summary>
        public string RunningMessage
        {
            get => _mRunningMessage;
            set
            {
                _mRunningMessage = value;
                NotifyPropertyChanged("RunningMessage");
            }
        }

        /// <summary>
        /// Current printer status object.
        /// </summary>
        public Status Status
        {
            get => _mStatus;
            private set
            {
                // Both the derived strings and the icon Rectangle are changed inside this
                // callback, and WPF only lets an element be touched on the thread that owns it.
                DoOnUIThread(() =>
                {
                    _mStatus = value;
                    if (_mStatus != null)
                        UpdateProperties();
                    else
                        EmptyOutProperties();
                    // Raised after the derived strings are updated, so anything bound to Status
                    // sees them already consistent.
                    NotifyPropertyChanged("Status");
                });
            }
        }

        private void EmptyOutProperties()
        {
            // Sets all twelve display strings to the " -- " placeholder in one chained assignment.
            SensorCodes 
                = TicketStatus 
                = PresenterRaw 
                = PathRaw 
                = PaperRaw
                = NotchRaw
                = ArmRaw
                = PrinterErrors 
                = ErrorCodes
                = HeadVoltage
                = HeadTempC
                = HeadTempF
                = None;
            // A blue question mark marks the state as unknown instead of leaving the last reading
            // on screen.
            SetStatusIcon(statusErrors, ActionStatus.Unknown);
        }

        private void UpdateProperties()
        {
            HeadVoltage = $"{Status.HeadVoltage} {Vdc}";
            HeadTempC = $"{Status.HeadTemp} °C";
            // The leading space and parentheses let this follow the Celsius text. For example, 40
            // becomes 40 * 1.8 + 32 = 104, shown as " (104 °F)". No format specifier is used, so a
            // fractional result shows all its digits.
            HeadTempF = $" ({Status.HeadTemp * 1.8 + 32} °F)";
            // For example, a raw value of 2000 gives 2000 * 0.000806 = 1.612, shown as "1.61 V
            // DC".
            PresenterRaw = $"{Status.PresenterRaw * AdcConstant:0.00} {Vdc}";
            PathRaw = $"{Status.PathRaw * AdcConstant:0.00} {Vdc}";
            PaperRaw = $"{Status.PaperRaw * AdcConstant:0.00} {Vdc}";
            NotchRaw = $"{Status.NotchRaw * AdcConstant:0.00} {Vdc}";
            ArmRaw = $"{Status.ArmRaw * AdcConstant:0.00} {Vdc}";
            TicketStatus = Status.TicketStatus.GetEnumName();

            // Only PrinterErrors drives the statusErrors icon. With no error flags it shows the
            // fully operational text and a green check.
            if (Status.PrinterErrors == ErrorStatuses.None)
            {
                ErrorCodes = Properties.Resources.STR_FULLY_OPERATIONAL;
                SetStatusIcon(statusErrors, ActionStatus.Okay);
            }
            else
            {
                // Each flag returned by GetFlags is turned into its name, and the names are joined
                // with ", ", so two set flags read as "A, B". Any set flag switches the icon to a
                // red cross.
                ErrorCodes = string.Join(", ", Status.PrinterErrors.GetFlags().Select(x => x.GetEnumName()).ToList());
                SetStatusIcon(statusErrors, ActionStatus.Failed);
            }

            // Sensor flags are listed the same way but leave the icon unchanged.
            if (Status.SensorStatus != SensorStatuses.None)
                SensorCodes = string.Join(", ", Status.SensorStatus.GetFlags().Select(x => x.GetEnumName()).ToList());
            else
                SensorCodes = Properties.Resources.STR_NONE;
        }

        /// <summary>
        /// Fills the rectangle with a color and masks it with a glyph, so the rectangle shows the
        /// glyph in that color. Unknown and any unlisted status both give the blue question mark.
        /// </summary>
        private void SetStatusIcon(Rectangle rect, ActionStatus status)
        {
            SolidColorBrush brush;
            VisualBrush mask;
            switch (status)
            {
                case ActionStatus.Okay:
                    brush = FindResource("OkayGreen") as SolidColorBrush;
                    mask = _mCheckMark;
                    break;
                case ActionStatus.Failed:
                    brush = FindResource("DangerRed") as SolidColorBrush;
                    mask = _mErrorMark;
                    break;
                case ActionStatus.Unknown:
                    brush = FindResource("InfoBlue") as SolidColorBrush;
                    mask = _mQuestionMark;
                    break;
                default:
                    brush = FindResource("InfoBlue") as SolidColorBrush;
                    mask = _mQuestionMark;
                    break;
            }

            rect.Fill = brush;
            rect.OpacityMask = mask;
        }

        private void btnStartRealtimeMonitor_Click(object sender, RoutedEventArgs e)
        {
            // The static field is the guard, so repeated clicks never create a second timer.
            if (_mStatusPoll == null)
            {
                IsMonitorRunning = true;
                RunningMessage = Properties.Resources.STR_MONITOR_RUNNING;
                // Fires at once, then every 1000 ms on a pool thread. The "minute clock" state
                // object is never read by the callback. Because PollStatus is async void, the
                // timer does not wait for the previous poll to finish.
                _mStatusPoll = new Timer(e1 => { PollStatus(); }, "minute clock", TimeSpan.FromSeconds(0),
                    TimeSpan.FromMilliseconds(1000));
                Log.Info("started polling diagnostic device info");
            }
            else
                Log.Info("Already polling diagnostic device info");
        }

        /// <summary>
        /// Poll status function.
        /// </summary>
        private async void PollStatus()
        {
            // When the printer goes away, polling stops itself instead of setting Status to null,
            // so the last reading stays on screen.
            var printer = PrintManager.Printer;
            if (printer != null)
            {
                // The awaited status is handed to DoOnUIThread, and the Status setter then
                // dispatches once more for its own updates.
                var offThreadStatus = await printer.GetRealtimeStatusAsync();
                DoOnUIThread(() => { Status = offThreadStatus; });
            }
            else
                StopPolling();
        }

        private void btnStopRealtimeMonitor_Click(object sender, RoutedEventArgs e) => StopPolling();

        /// <summary>
        /// Safe to call repeatedly because of the null check. It is reached from the stop button,
        /// Unloaded, window Closing and PollStatus.
        /// </summary>
        private void StopPolling()
        {
            if (_mStatusPoll != null)
            {
                IsMonitorRunning = false;
                RunningMessage = string.Empty;
                // Dispose stops further callbacks, but a poll already in flight can still finish
                // and set Status after the monitor is shown as stopped.
                _mStatusPoll.Dispose();
                // Cleared so the start button can create a new timer later.
                _mStatusPoll = null;

                Log.Info("Stopped polling diagnostic device info");
            }
        }

        private void AbstractScreen_Unloaded(object sender, RoutedEventArgs e) => StopPolling();

        /// <summary>
        /// Start calibration event handler.
        /// </summary>
        private async void btnStartCalibration_Click(object sender, RoutedEventArgs e)
        {
            // Setting this first makes any Refresh that runs during calibration skip the printer
            // and blank the fields.
            IsCalibrating = true;
            RunningMessage = Properties.Resources.STR_CALIBRATING;

            // With no printer nothing starts, but the flags below are still set and cleared.
            PrintManager.Printer?.StartCalibration();

            // The ping's result is awaited as a wait for the printer to answer after calibration.
            // The flags are cleared whether or not it succeeds, and success is only logged.
            if (PrintManager.Printer != null &&
                await PrintManager.Printer?.PingAsync() == ReturnCode.Success)
                Log.Info("Printer has returned from calibration");

            IsCalibrating = false;
            RunningMessage = string.Empty;

            // Runs after IsCalibrating is cleared, so this Refresh actually queries the printer
            // when one is present.
            await Refresh(PrintManager.Printer);
        }

        /// <summary>
        /// Telemetry read event handler.
        /// </summary>
        private async void TelemRead_Click(object sender, RoutedEventArgs e)
        {
            // Each header gets a unit suffix before SplitCamelCase: "AvgCutTime" becomes
            // "AvgCutTimeMs" and "PaperMovedCount" becomes "PaperMovedCountSteps". Other names
            // pass through unchanged.
            var treeGen = new JsonToTreeViewer<ZenvoVo.Reliance.Telemetry.LifetimeTelemetry>
            {
                ExpandAll = true,
                PreHeaderName = name =>
                {
                    switch (name)
                    {
                        case "AvgCutTime":
                        case "AvgTimePresented":
                            name += "Ms";
                            break;
                        case "PaperMovedCount":
                            name += "Steps";
                            break;
                    }
                    
                    return name.SplitCamelCase();
                }   
            };
            var printer = PrintManager.Printer;

            // Without a printer the method only logs, and any tree already shown stays as it is.
            if (printer == null)
            {
                Log.Warn("No printer connected");
                return;
            }

            // The tree is cleared only after the read succeeds, so a failed read or tree
            // generation keeps the previous tree and is only logged.
            try
            {
                ZenvoVo.Reliance.Telemetry.LifetimeTelemetry usage = await printer.ReadLifetimeTelemetryAsync();
                UsageTree.Children.Clear();
                UsageTree.Children.Add(treeGen.Generate(usage));
                    
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to generate usage tree");
            }
        }

        /// <summary>
        /// The export button event handler.
        /// </summary>
        private async void TelemExport_Click(object sender, RoutedEventArgs e)
        {
            // Without a printer the method only logs and returns, and no dialog is shown.
            var printer = PrintManager.Printer;
            if (printer == null)
            {
                Log.Warn("No printer connected");
                return;
            }

            try
            {
                // The telemetry is read before the dialog opens, so a read failure never shows the
                // dialog, and cancelling discards data already read.
                ZenvoVo.Reliance.Telemetry.LifetimeTelemetry usage = await printer.ReadLifetimeTelemetryAsync();

                // configure save file dialog box
                var dlg = new SaveFileDialog
                {
                    FileName = $"{printer.SerialNumber}_usage.json",
                    DefaultExt = ".json",
                    Filter = "Reliance Usage Report (*.json;)|*.json"
                };

                // show save file dialog box
                var dialogResult = dlg.ShowDialog();
                // ShowDialog returns a nullable bool, and both false and null count as a cancel.
                if (dialogResult != true)
                    return;

                // convert object to string
                var json = JsonConvert.SerializeObject(usage);

                // save string to file
                File.WriteAllText(dlg.FileName, json);
            }
            catch (Exception exception)
            {
                // A failed read, serialization or file write is only logged, and the user is shown
                // no message.
                Log.Error(exception, "Failed to export telemetry");
            }
        }
    }
}
