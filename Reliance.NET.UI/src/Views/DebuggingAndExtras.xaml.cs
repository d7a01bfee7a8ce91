/*
 * Backs a factory-level Extras screen that shows the connected printer's serial number and PCB
 * revision, lets the user edit them in input dialogs, and writes them to the device. An edit only
 * updates the bound property, plus an immediate SetSerialNumber call for the serial. Save All
 * later programs both values, saves the RAM config and revalidates. Validation reads values back
 * from PrintManager.Printer and colours a status rectangle for each one. Other buttons send single
 * printer commands, and most outcomes are reported through one floating, fading message label.
 */
using MahApps.Metro.SimpleChildWindow;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Calibration;
using ZenvoVo.Dongle;
using Reliance.NET.UI.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Reliance.NET.UI.Views
{
    /// <summary>
    /// Interaction logic for DebuggingAndExtras.xaml
    /// </summary>
    public partial class DebuggingAndExtras : AbstractScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The first three labels below stand in for a serial number on screen.
        /// DoProgramSerialNumber refuses to program InvalidSerialNumber or NotSet.
        /// </summary>
        private const string InvalidSerialNumber = "Invalid";
        private const string CoreSerialNumber = "Core Unit";
        private const string FailedToProgram = "Failed to Program";
        /// <summary>
        /// A serial that passes validation but equals this value is shown as NotSet rather than as
        /// a real serial.
        /// </summary>
        private const string DefaultSerial = "000000000";
        private const string NotSet = "Not Set";
        private const string NotOkay = "Not Okay";
        private const string Okay = "Okay";
        private const string Success = "Saved Succesfully";
        private const string Failure = "Failed to Save";

        /// <summary>
        /// The three glyphs are built once here and reused as opacity masks by SetIconState. If a
        /// resource is not a Visual, the cast yields null and the brush draws nothing.
        /// </summary>
        private readonly VisualBrush _questionMark;
        private readonly VisualBrush _checkMark;
        private readonly VisualBrush _errorMark;

        public DebuggingAndExtras()
        {
            // Init Struct
            InitializeComponent();

            // Cache resources for markings
            _questionMark = new VisualBrush
            {
                Visual = FindResource("appbar_question") as Visual
            };

            _checkMark = new VisualBrush
            {
                Visual = FindResource("appbar_check") as Visual
            };

            _errorMark = new VisualBrush
            {
                Visual = FindResource("appbar_checkmark_cross") as Visual
            };

            // Set Data Context for bindings
            DataContext = this;
        }

        #region Base Class Overrides

        public override string Title => "Extras";

        /// <summary>
        /// The getter returns the fixed Tech and EP flags, so a value written through the setter
        /// does not change what this property reports.
        /// </summary>
        public override RelianceAppModes SupportedModes { get => RelianceAppModes.Tech | RelianceAppModes.EP; protected set => base.SupportedModes = value; }

        public override ToolsModes RequiredPermissionLevel { get => ToolsModes.Factory; protected set => base.RequiredPermissionLevel = value; }

        public override bool ShowDefaultButton => false;

        public override bool ShowApplyButton => false;

        public override bool ShowRefreshButton => false;

        #endregion

        #region Properties 

        private string _serialNumber = NotSet;
        /// <summary>
        /// Holds display text, not only real serials: it may be NotSet, InvalidSerialNumber or "No
        /// printer attached".
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                NotifyPropertyChanged("SerialNumber");
            }
        }

        private string _pcbRev = NotSet;
        public string PCBRevision
        {
            get
            {
                return _pcbRev;
            }
            set
            {
                _pcbRev = value;
                NotifyPropertyChanged("PCBRevision");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns Failure for a null printer without touching the screen; otherwise it always
        /// returns Success. ValidateCurrentConfig is async void, so Refresh resumes at its first
        /// await and shows "Read Okay" before the PCB revision has been read back. Errors inside it
        /// are only logged.
        /// </summary>
        public override Task<AbstractActionResult> Refresh(ReliancePrinter printer)
        {
            if (printer is null)
            {
                return Task.FromResult(AbstractActionResult.Failure);
            }

            // Get Screen Config
            ValidateCurrentConfig();

            // Success animation
            StartMessageAnimation(true, "Read Okay");

            return Task.FromResult(AbstractActionResult.Success);
        }

        private async void btnModifySerialNumber_Click(object sender, RoutedEventArgs e)
        {
            if (PrintManager.Printer == null)
            {
                Log.Warn("PrintManager.Printer is null. Cannot serialize.");
                return;
            }

            // The input box is prefilled from the printer's stored serial, while the change check
            // below compares against the displayed SerialNumber.
            GeneralInputDialog dialog = new GeneralInputDialog()
            {
                ActionText = "Save",
                WindowTitle = "Serial Number",
                LabelText = "Scan or Type Device Serial Number",
                Tip = Properties.Resources.TIP_SN_FORMAT,
                IsModal = true,
                Rule = new PTISerialNumValidator(),
                InputBoxString = PrintManager.Printer.SerialNumber,
                HandleActionClick = (string s) =>
                {
                    if (SerialNumber.Equals(s))
                    {
                        return;
                    }
                    // The value goes to the printer at once through SetSerialNumber and is
                    // programmed again by Save All. The icon is reset to the blue question mark
                    // until the next validation.
                    SerialNumber = s;
                    PrintManager.Printer?.SetSerialNumber(s);
                    SetIconState(statusSerialNumber, ActionReturnCodes.Unknown);
                },
            };

            var window = Window.GetWindow(this);
            await window.ShowChildWindowAsync(dialog, ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private async void btnModifyPCBRev_Click(object sender, RoutedEventArgs e)
        {
            GeneralInputDialog dialog = new GeneralInputDialog()
            {
                ActionText = "Save",
                WindowTitle = "PCB Revision",
                LabelText = "Scan or Type PCB Revision Code",
                Tip = Properties.Resources.TIP_PCB_FORMAT,
                IsModal = true,
                InputBoxString = PCBRevision,
                HandleActionClick = (string s) =>
                {
                    // The padded, upper-case form is compared and stored, so "a" becomes "A0".
                    string pcbCode = s.PadRight(2, '0').ToUpper();
                    if (PCBRevision.Equals(pcbCode))
                    {
                        return;
                    }
                    PCBRevision = pcbCode;
                    SetIconState(statusPCBRev, ActionReturnCodes.Unknown);
                },
                Rule = new ASCIINByteString() { Min = 2, Max = 2 }
            };

            var window = Window.GetWindow(this);
            await window.ShowChildWindowAsync(dialog, ChildWindowManager.OverlayFillBehavior.FullWindow);
        }

        private void btnPrintCalibration_Click(object sender, RoutedEventArgs e)
        {
            if (PrintManager.Printer is null)
            {
                return;
            }

            PrintManager.Printer.PrintCalibrationTicket();

            StartMessageAnimation(true, "Printing Current Calibration");
        }

        private void BootBootloader_Click(object sender, RoutedEventArgs e)
        {
            if (PrintManager.Printer is null)
            {
                return;
            }

            PrintManager.Printer.EnterBootloader();

            StartMessageAnimation(true, "Booting Into Bootloader");
        }

        private void btnPrintFontText_Click(object sender, RoutedEventArgs e)
        {
            if (PrintManager.Printer is null)
            {
                return;
            }

            PrintManager.Printer.PrintInstalledFonts();

            StartMessageAnimation(true, "Test Page Printing");
        }

        private void btnEraseExtFlash_Click(object sender, RoutedEventArgs e)
        {
            DoEraseExtFlash();
        }

        private void btnStartCalibration_Click(object sender, RoutedEventArgs e)
        {
            if (PrintManager.Printer is null)
            {
                return;
            }

            PrintManager.Printer.StartCalibration();
            StartMessageAnimation(true, "Calibration Started");

        }

        private void btnReadCalibration_Click(object sender, RoutedEventArgs e)
        {
            DoReadCalibration();
        }

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await Refresh(PrintManager.Printer);
        }

        /// <summary>
        /// Order matters: both values are programmed before SaveRAMConfigAsync. A failure in either
        /// is only logged and does not stop the save, so a partial write can still be saved.
        /// </summary>
        private async void btnSaveAll_Click(object sender, RoutedEventArgs e)
        {
            if (PrintManager.Printer is null)
            {
                return;
            }

            // Write to flash
            try
            {
                ReturnCode progSN = await DoProgramSerialNumber();
                if (progSN != ReturnCode.OKAY)
                {
                    Log.Warn("DoProgramSerialNumber Failed");
                }

                ReturnCode progRev = await DoProgramPCBRev();
                if (progRev != ReturnCode.OKAY)
                {
                    Log.Warn("DoProgramPCBRev Failed");
                }

                // Report back
                ReturnCode save = await PrintManager.Printer.SaveRAMConfigAsync();
                if (save == ReturnCode.OKAY)
                {
                    // Revalidate current configuration
                    ValidateCurrentConfig();

                    // Notify
                    StartMessageAnimation(true, "Saved!");
                }
                else
                {
                    StartMessageAnimation(false, null, Failure);
                }

                // The connection request is raised after the short delay whether or not the save
                // succeeded. It is skipped only when an exception reaches the catch below.
                await Task.Delay(250);
                RaiseOnRequestConnectionTask(this);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save extras config: {0}", ex.Message);
                StartMessageAnimation(false, null, Failure);
            }
        }

        #endregion

        #region Helpers

        private async Task<ReturnCode> DoProgramSerialNumber()
        {
            // The placeholder labels are display text, never a serial number to program.
            if (SerialNumber.Equals(NotSet) || SerialNumber.Equals(InvalidSerialNumber))
            {
                Log.Error("No serial number to program");
                return ReturnCode.INVALID_VALUE;
            }

            Log.Info("Programming serial number: {0}", SerialNumber);
            return await PrintManager.Printer.SetSerialNumberAsync(SerialNumber);
        }

        private async Task<ReturnCode> DoProgramPCBRev()
        {
            string code = PCBRevision;
            // "00" is what the PCB dialog stores when it is saved with blank input, because
            // padding turns "" into "00".
            if (code.Equals("00"))
            {
                Log.Error("Invalid PCB revision");
                return ReturnCode.INVALID_VALUE;
            }

            // Building
            Log.Info("Programming PCB Revision: {0}", code);
            // The first two characters become the two parts of the revision. For example, "B3"
            // gives 'B' and '3'.
            PCBRevision rev = new PCBRevision(code[0], code[1]);

            // Program onto device
            return await PrintManager.Printer.SetPCBRevisionAsync(rev);
        }

        private async void DoEraseExtFlash()
        {
            if (PrintManager.Printer is null)
            {
                Log.Warn("Not connected to printer, cannot erase ext flash");
                return;
            }

            // The erase starts here and runs while the dialog and bar that follow pace the user;
            // its result is awaited before the dialog closes.
            Task<ReturnCode> erase = PrintManager.Printer.EraseExternalFlashAsync();
            SafeProgressDialog progress = new SafeProgressDialog();
            progress.Title = "Erasing";
            progress.Message = "Do not unplug the printer";
            progress.ShowProgressBar = true;

            // The dialog is shown only when the main window is a MetroWindow. Otherwise the
            // progress loop still runs, reporting to a dialog that was never shown.
            if (Application.Current.MainWindow is MahApps.Metro.Controls.MetroWindow main)
            {
                // Awaiting the dispatcher operation only yields the inner task without awaiting
                // it, so the loop below starts while the dialog is still on screen.
                await Dispatcher.InvokeAsync(async () => await main.ShowChildWindowAsync(progress, ChildWindowManager.OverlayFillBehavior.FullWindow));
            }

            double progressBar = 0;
            while (progressBar < 100)
            {
                // Erase takes ~4 seconds
                await Task.Delay(25);
                // Each 25 ms tick adds 0.3125 percent, so the bar needs 320 ticks to reach 100.
                // That is at least 8 seconds plus the scheduling overhead of each Task.Delay.
                progressBar += 0.3125; // approximation
                progress.ReportProgress(progressBar);
            }
            // The erase may finish long before the bar does, but the dialog closes only after both
            // the loop and the erase have completed.
            ReturnCode result = await erase;
            progress.Close();
            // The message reflects the erase result, not the progress loop.
            StartMessageAnimation(result == ReturnCode.OKAY, "Erased Okay", "Erase Failed");
        }

        #region Calibration

        /// <summary>
        /// Perform the low level read routine, then package into a calibration result object
        /// That result object is then added to performance statistics collection
        /// </summary>
        private async void DoReadCalibration()
        {
            if (PrintManager.Printer is null)
            {
                Log.Warn("Not connected to printer, cannot start calibration\n");
                return;
            }

            CalibrationResult calResult = await PrintManager.Printer.ReadCalibrationDataAsync();
            // A null result is the only case that shows a failure message here.
            if (calResult is null)
            {
                StartMessageAnimation(false, null, "Calibration save failed");
                return;
            }

            try
            {
                // Telemetry errors, including a failed GetUniqueIdAsync, are swallowed by the
                // empty catch, so the success message below still shows.
                PerformanceTracker tel = new PerformanceTracker("Calibration", PrintManager.Printer.SerialNumber);
                tel.AddProperty("SerialNumber", PrintManager.Printer.SerialNumber);
                tel.AddProperty("HWID", await PrintManager.Printer.GetUniqueIdAsync());
                tel.AddProperty("CalibrationTimestamp", calResult.Timestamp.ToString());
                tel.AddProperty("Technician", Environment.UserName);
            }
            catch (Exception)
            {
            }

            // Notify
            StartMessageAnimation(true, "Calibration Results Collected", "Failed to Read");
        }

        #endregion

        /// <summary>
        /// Async void: callers cannot await it, and any exception is caught and logged inside. The
        /// serial is checked synchronously first; if that throws, the PCB read is skipped and both
        /// icons keep their previous state.
        /// </summary>
        private async void ValidateCurrentConfig()
        {
            if (PrintManager.Printer is null)
            {
                // Only SerialNumber gets the notice; PCBRevision keeps whatever it last showed.
                SerialNumber = "No printer attached";
                Log.Warn("Not connected to printer, cannot validate settings");
                return;
            }

            // Grab values from onboard
            try
            {
                // Serial Number
                SimpleDebugResult<string> check = ValidateSerialNumber();
                SerialNumber = check.Content;
                SetIconState(statusSerialNumber, check.Status);

                // PCB Revision
                check = await ValidatePCBRev();
                PCBRevision = check.Content;
                SetIconState(statusPCBRev, check.Status);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to validate configuration: {0}", ex.Message);
            }
        }

        #region Validation functions

        /// <summary>
        /// This is a value type, so a copy is returned. Reassigning check in ValidateCurrentConfig
        /// replaces the whole result.
        /// </summary>
        private struct SimpleDebugResult<T>
        {
            public T Content { get; set; }
            public ActionReturnCodes Status { get; set; }
        }

        /// <summary>
        /// Just verify the master has a serial number and the corresponding icon should be visible
        /// </summary>
        private SimpleDebugResult<string> ValidateSerialNumber()
        {
            SimpleDebugResult<string> ret = new SimpleDebugResult<string>();

            // The validator reads PrintManager.Printer.SerialNumber directly, so this line runs
            // before the null-conditional read below can guard anything.
            var validateResult = new PTISerialNumValidator().Validate(PrintManager.Printer.SerialNumber, System.Globalization.CultureInfo.CurrentCulture);
            ret.Status = validateResult.IsValid ? ActionReturnCodes.Okay : ActionReturnCodes.Unknown;

            string cached = PrintManager?.Printer?.SerialNumber;
            if (string.IsNullOrEmpty(cached))
            {
                ret.Content = InvalidSerialNumber;
            }
            else if (validateResult.IsValid && !cached.Equals(DefaultSerial))
            {
                ret.Content = cached;
            }
            else if (cached.StartsWith("*"))
            {
                ret.Content = cached;
            }
            else if (validateResult.IsValid)
            {
                ret.Content = NotSet;
            }
            else
            {
                ret.Content = InvalidSerialNumber;
            }
            return ret;
        }

        private async Task<SimpleDebugResult<string>> ValidatePCBRev()
        {
            SimpleDebugResult<string> result = new SimpleDebugResult<string>();
            PCBRevision rev = await PrintManager.Printer.GetPCBRevisionAsync();
            result.Content = rev.ToString();
            // Status is Failed only when the revision text does not pass IsASCII. No other check
            // is made on the value read back.
            result.Status = result.Content.IsASCII() ? ActionReturnCodes.Okay : ActionReturnCodes.Failed;
            return result;
        }

        #endregion

        /// <summary>
        /// Fill sets the colour and OpacityMask cuts it to the glyph, so one rectangle shows both.
        /// Okay gives a green check, Failed a red cross, and any other code a blue question mark.
        /// </summary>
        private void SetIconState(System.Windows.Shapes.Rectangle rect, ActionReturnCodes act)
        {
            if (rect is null)
            {
                return;
            }
            rect.Fill = Action2Color(act);
            rect.OpacityMask = Action2Shape(act);
        }

        /// <summary>
        /// Each call looks the brush up again with FindResource. Any code other than Okay or
        /// Failed, including ones added later, falls through to InfoBlue.
        /// </summary>
        private SolidColorBrush Action2Color(ActionReturnCodes act)
        {
            return act switch
            {
                ActionReturnCodes.Okay => FindResource("OkayGreen") as SolidColorBrush,
                ActionReturnCodes.Failed => FindResource("DangerRed") as SolidColorBrush,
                ActionReturnCodes.Unknown => FindResource("InfoBlue") as SolidColorBrush,
                _ => FindResource("InfoBlue") as SolidColorBrush,
            };
        }

        private VisualBrush Action2Shape(ActionReturnCodes act)
        {
            return act switch
            {
                ActionReturnCodes.Okay => _checkMark,
                ActionReturnCodes.Failed => _errorMark,
                ActionReturnCodes.Unknown => _questionMark,
                _ => _questionMark,
            };
        }

        /// <summary>
        /// Null or empty text is replaced by the Success or Failure label. This is why callers can
        /// pass null as the pass text when reporting a failure.
        /// </summary>
        private void StartMessageAnimation(bool success, string pass = "", string fail = "")
        {
            if (string.IsNullOrEmpty(pass))
            {
                pass = Success;
            }
            if (string.IsNullOrEmpty(fail))
            {
                fail = Failure;
            }

            // If the resource is not a Storyboard, nothing is shown at all. Beginning the
            // storyboard again restarts the float-and-fade for each new message.
            if (FindResource("FloatAndFade") is Storyboard story)
            {
                txtResultMessage.Content = success ? pass : fail;
                txtResultMessage.Foreground = Action2Color(success ? ActionReturnCodes.Okay : ActionReturnCodes.Failed);
                txtResultMessage.BeginStoryboard(story);
            }
        }

        #endregion
    }
}
