/*
 * Shows and edits the printer's RS-232 settings: baud rate, data bits, parity, stop bits, flow
 * control and the Xon/Xoff byte pair. Refresh reads the serial configuration into the combo boxes
 * and, when Xon/Xoff is active, maps the stored codes to positions in XonXoffCodes.
 * ApplyVisibleSettings parses the selections, writes the serial configuration, writes the Xon/Xoff
 * pair only for Xon/Xoff flow control, saves the printer's RAM configuration and then calls
 * Refresh. ApplyDefaultSettings resets the controls and passes straight to ApplyVisibleSettings.
 * XonIndex and XoffIndex are state shared by the bindings, Refresh and the apply path.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Reliance.NET.UI.Views
{
    /// <summary>
    /// Interaction logic for SerialConfigurationScreen.xaml
    /// </summary>
    public partial class SerialConfigurationScreen : AbstractScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A position in XonXoffCodes, not a byte value: position 15 holds 0x11, because value 10
        /// is skipped before it.
        /// </summary>
        private const int DefaultXonIndex = 15;
        /// <summary>
        /// Position 17 holds 0x13; values 10 and 16 are both skipped before it, so the position
        /// runs two ahead of the byte.
        /// </summary>
        private const int DefaultXoffIndex = 17;
        /// <summary>
        /// Position in cmbBaudRates' item list that ApplyDefaultSettings selects; the rate it means
        /// depends on that list's order.
        /// </summary>
        private readonly int _mDefaultBaudIndex = 3;
        /// <summary>
        /// Selectable Xon/Xoff bytes; XonIndex and XoffIndex are positions in this list.
        /// </summary>
        private ObservableCollection<byte> _mXonXoffCodes;
        private int _mXonIndex;
        private int _mXoffIndex;

        public SerialConfigurationScreen() : base()
        {
            this.InitializeComponent();
            _mXonXoffCodes = new ObservableCollection<byte>();
            // Builds 251 entries, every byte value except the five skipped below. Positions 0 to 9
            // equal their value, position 10 holds 11, and each later skip widens the gap.
            for (int i = 0; i < 256; ++i)
            {
                if (i == 0x10 || i == 0x1b)
                {
                    continue;
                }

                if (i == 0x1c || i == 0x1d || i == 0x0a)
                {
                    continue;
                }

                _mXonXoffCodes.Add((byte)i);
            }
            // Starts on the default pair, 0x11 and 0x13 by the trace at the constants.
            this.XonIndex = DefaultXonIndex;
            this.XoffIndex = DefaultXoffIndex;
            // Bindings in the markup resolve against this screen's own properties, such as
            // XonXoffCodes and the two indices.
            DataContext = this;
        }

        public override string Title
        {
            // Tab caption taken from the localized resources.
            get => Properties.Resources.TAB_SERIAL_CONFIG;
        }

        public override bool CanBeReadonly
        {
            get => true;
        }



        public ObservableCollection<byte> XonXoffCodes
        {
            get => _mXonXoffCodes;
            set
            {
                _mXonXoffCodes = value;
                // Raising the change lets bound controls pick up a replaced list.
                this.NotifyPropertyChanged("XonXoffCodes");
            }

        }

        public int XonIndex
        {
            get => _mXonIndex;
            set
            {
                // Notifying lets the bound selection follow changes made in code, such as the
                // reset to defaults in ApplyVisibleSettings.
                _mXonIndex = value;
                NotifyPropertyChanged("XonIndex");
            }
        }

        public int XoffIndex
        {
            get => _mXoffIndex;
            set
            {
                _mXoffIndex = value;
                NotifyPropertyChanged("XoffIndex");
            }
        }

        /// <param name="printer"></param>
        /// <returns></returns>
        public override async Task<AbstractActionResult> Refresh(ReliancePrinter printer)
        {
            // A null printer yields a null configuration, so the method fails before touching any
            // control; past this check printer is known to be non-null.
            SerialConfiguration serialConfig = printer?.GetConfigurable<SerialConfiguration>(new Rs232Configurable());
            if (serialConfig == null)
            {
                return AbstractActionResult.Failure;
            }

            Log.Info("Read serial config: {0}", serialConfig);
            // Each value is matched as text against the combo box items; a value not in the list
            // leaves the previous selection in place.
            this.safeComboboxSet(cmbBaudRates, string.Format("{0}", serialConfig.BaudRate));
            this.safeComboboxSet(cmbDatabits, string.Format("{0}", serialConfig.Databits));
            this.safeComboboxSet(cmbParity, string.Format("{0}", serialConfig.Parity));
            this.safeComboboxSet(cmbStopbits, string.Format("{0}", serialConfig.Stopbits));

            if (printer.Revlev != null && printer.Revlev.CompareTo(Revlev.From("1.17.145")) < 0)
            {
                // Only the local copy changes, so older firmware shows as NONE and the Xon/Xoff
                // lookup below is skipped.
                serialConfig.Handshake = SerialHandshake.NONE;
            }

            this.safeComboboxSet(cmbFlowControl, serialConfig.Handshake.GetEnumName() ?? "");
            // When flow control is anything else, the indices keep their previous or default
            // positions.
            if (serialConfig.Handshake == SerialHandshake.XON_XOFF)
            {
                XonXoffConfiguration xonxoff = printer.GetConfigurable<XonXoffConfiguration>(new XonXoffConfigurable());
                // IndexOf gives -1 for a code that isn't in the list, such as one of the five
                // skipped bytes, so the index stays as it was.
                int codeIndex = this.XonXoffCodes.IndexOf(xonxoff.Xon);
                if (codeIndex >= 0 && codeIndex < this.XonXoffCodes.Count)
                {
                    this.XonIndex = codeIndex;
                }
                codeIndex = this.XonXoffCodes.IndexOf(xonxoff.Xoff);
                if (codeIndex >= 0 && codeIndex < this.XonXoffCodes.Count)
                {
                    this.XoffIndex = codeIndex;
                }
            }
            // Once the null check passes, the result is always Success.
            return await Task.Factory.StartNew(() => AbstractActionResult.Success);
        }

        /// <param name="printer"></param>
        /// <returns></returns>
        public override async Task<AbstractActionResult> ApplyDefaultSettings(ReliancePrinter printer)
        {
            // Every combo box in the visual tree goes to its first item; the baud rate is set
            // after the loop so the loop doesn't overwrite it.
            foreach (ComboBox combo in UIUtilities.FindVisualChildren<ComboBox>(this))
            {
                combo.SelectedIndex = 0;
            }
            cmbBaudRates.SelectedIndex = _mDefaultBaudIndex;
            this.XonIndex = DefaultXonIndex;
            this.XoffIndex = DefaultXoffIndex;
            // Defaults are written to the printer at once rather than waiting for Apply.
            return await ApplyVisibleSettings(printer);
        }


        /// <param name="printer"></param>
        /// <returns></returns>
        public override async Task<AbstractActionResult> ApplyVisibleSettings(ReliancePrinter printer)
        {
            MetroWindow metroWindow = Application.Current.MainWindow as MetroWindow;
            // Stays Failure unless the RAM save succeeds; it is also what returns after a caught
            // exception.
            AbstractActionResult result = AbstractActionResult.Failure;

            try
            {
                SerialConfigurationBuilder serialConfigurationBuilder = new SerialConfigurationBuilder();

                // A null SelectedValue or non-numeric text throws here and ends in the catch block
                // below.
                int baud = int.Parse(cmbBaudRates.SelectedValue.ToString());
                int databits = int.Parse(cmbDatabits.SelectedValue.ToString());
                SerialParity parity = (SerialParity)System.Enum.Parse(typeof(SerialParity), cmbParity.SelectedValue.ToString());
                SerialStopbits stopbits = (SerialStopbits)System.Enum.Parse(typeof(SerialStopbits), cmbStopbits.SelectedValue.ToString());
                SerialHandshake flowControl = SerialHandshake.NONE;

                // Matches the displayed text; any other text is logged and leaves flow control at
                // NONE.
                switch (cmbFlowControl.SelectedValue.ToString())
                {
                    case "RTS/CTS":
                        flowControl = SerialHandshake.RTS_CTS;
                        break;
                    case "Xon/Xoff":
                        flowControl = SerialHandshake.XON_XOFF;
                        break;
                    case "None":         
                        flowControl = SerialHandshake.NONE;
                        break;
                    default:
                        Log.Error("!!!Hardware control option is not enabled!: {0}", cmbFlowControl.SelectedValue.ToString());
                        break;
                }

                // The same firmware limit as in Refresh: below 1.17.145, flow control is always
                // written as NONE, whatever was picked; an unknown Revlev keeps the choice.
                if (printer.Revlev != null && printer.Revlev.CompareTo(Revlev.From("1.17.145")) < 0)
                {
                    flowControl = SerialHandshake.NONE;
                }

                serialConfigurationBuilder.SetBaudRate(baud)
                    .SetDataBits((byte)databits)
                    .SetParity(parity)
                    .SetStopBits(stopbits)
                    .SetFlowControl(flowControl);

                SerialConfiguration serialConfig = serialConfigurationBuilder.Build();

                // The serial settings are written first; a failure here stops before the Xon/Xoff
                // write and the RAM save.
                ReturnCode rc = printer.SetConfigurable(
                             new Rs232Configurable(serialConfig)
                             );

                if (rc != ReturnCode.Success)
                {
                    await DialogManager.ShowMessageAsync(metroWindow,
                        Properties.Resources.STR_ERROR,
                        Properties.Resources.FAILED_TO_SEND_SERIAL_CONFIG,
                        MessageDialogStyle.Affirmative, null);
                    return AbstractActionResult.Failure;

                }

                // Default stands when flow control isn't Xon/Xoff, and it is what the telemetry
                // records then.
                XonXoffConfiguration xonxoff = XonXoffConfiguration.Default;
                if (serialConfig.Handshake == SerialHandshake.XON_XOFF)
                {
                    // An index outside the list throws and is handled by the catch block.
                    xonxoff = new XonXoffConfiguration()
                    {
                        Xon = XonXoffCodes[_mXonIndex],
                        Xoff = XonXoffCodes[_mXoffIndex]
                    };
                    // If both indices point at the same byte, say both at 20, they reset to 15 and
                    // 17, the bound controls follow, and the default pair is sent.
                    if (xonxoff.Xon == xonxoff.Xoff)
                    {
                        this.XonIndex = DefaultXonIndex;
                        this.XoffIndex = DefaultXoffIndex;
                        Log.Warn("Cannot use matching xon xoff code. Reverting to defaults");
                        xonxoff = XonXoffConfiguration.Default;
                    }
                    rc = printer.SetConfigurable<XonXoffConfiguration>(
                        new XonXoffConfigurable()
                        {
                            Value = xonxoff
                        });
                    if (rc != ReturnCode.Success)
                    {
                        await DialogManager.ShowMessageAsync(metroWindow,
                            Properties.Resources.STR_ERROR,
                            Properties.Resources.FAILED_TO_SEND_SERIAL_CONFIG,
                            MessageDialogStyle.Affirmative, null);
                        return AbstractActionResult.Failure;
                    }
                }

                // Reached only after every write above has succeeded.
                rc = await printer.SaveRAMConfigAsync();

                // Records the return code on both branches; the detailed properties are added only
                // on success.
                PerformanceTracker tel = new PerformanceTracker("SerialConfig", printer.SerialNumber);
                tel.AddProperty("ReturnCode", rc.GetEnumName());
                if (rc == ReturnCode.Success)
                {
                    // Re-reads the printer so the controls show what it now reports; the result of
                    // this call is not checked.
                    await Refresh(printer);
                    await DialogManager.ShowMessageAsync(metroWindow,
                                Properties.Resources.STR_SUCCESS,
                                Properties.Resources.SUCCESS_TO_SEND_SERIAL_CONFIG,
                                MessageDialogStyle.Affirmative, null);
                    result = AbstractActionResult.Success;
                    tel.AddProperty("BaudRate", string.Format("{0}", baud));
                    tel.AddProperty("Databits", string.Format("{0}", databits));
                    tel.AddProperty("Parity", parity.GetEnumName());
                    tel.AddProperty("Stopbits", stopbits.GetEnumName());
                    tel.AddProperty("FlowControl", flowControl.GetEnumName());
                    tel.AddProperty("SerialConfigResult", result.GetEnumName());
                    tel.AddProperty("Xon/Xoff", string.Format("{0}:{1}", xonxoff.Xon, xonxoff.Xoff));
                    tel.AddProperty("Okay", "true");
                }
                else
                {
                    await DialogManager.ShowMessageAsync(metroWindow,
                        Properties.Resources.STR_ERROR,
                        Properties.Resources.FAILED_TO_SAVE_SERIAL_CONFIG,
                        MessageDialogStyle.Affirmative, null);
                    tel.AddProperty("Okay", "false");
                    result = AbstractActionResult.Failure;
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is logged; result is still Failure.
                Log.Error("!!!Error settings configuration: {0}\n", ex.Message);
                await DialogManager.ShowMessageAsync(metroWindow,
                    Properties.Resources.STR_ERROR,
                    Properties.Resources.FAILED_TO_SEND_SERIAL_CONFIG,
                    MessageDialogStyle.Affirmative, null);
            }

            return result;
        }

        /// <summary>
        /// Selects the value only if it is already an item, so a value from the printer never adds
        /// an entry.
        /// </summary>
        private void safeComboboxSet(ComboBox cb, string selectThis)
        {
            if (cb.Items.IndexOf(selectThis) >= 0)
            {
                cb.SelectedValue = selectThis;
            }
        }

        /// <summary>
        /// This flag and the two below all return true.
        /// </summary>
        public override bool ShowDefaultButton => true;

        public override bool ShowApplyButton => true;

        public override bool ShowRefreshButton => true;
    }
}
