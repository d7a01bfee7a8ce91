/*
 * Status bar that binds to itself and turns the connected printer's state into display text and a
 * status colour. Printer is read through PrinterManager on every get. The derived properties raise
 * no change notifications of their own, so UpdateConnectionDetails must be called after the
 * printer or its state changes for bound text to refresh. IsBusy and TickerMessage notify on every
 * assignment, even when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZenvoVo.Reliance;
using Reliance.NET.UI.Properties;

namespace Reliance.NET.UI.Controls
{
    public partial class StatusBarControl : UserControl, INotifyPropertyChanged
    {
        private bool _isBusy;
        private string _tickerMessage;

        public StatusBarControl()
        {
            InitializeComponent();
            // A placeholder manager keeps PrinterManager non-null until a real one is assigned.
            PrinterManager = new NullPrintManager();
            DataContext = this;
        }

        public IPrintManager PrinterManager {get; set; }

        public ReliancePrinter Printer
        {
            get => PrinterManager.Printer;
            private set { }
        }

        public bool IsBusy 
        {
            get => _isBusy;

            set
            {
                _isBusy = value;
                NotifyPropertyChanged("IsBusy");
            }
        }

        public string BootId
        {
            get
            {
                // "Application" maps to the thermal model name, or to empty text for other printer
                // types, and "Bootloader" maps to its own label. Any other non-empty id gives the
                // unknown-mode text, and a missing printer or an empty id gives not connected.
                if (Printer != null && !string.IsNullOrEmpty(Printer.BootId))
                {
                    switch (Printer.BootId)
                    {
                        case "Application":

                            if (Printer == null) return string.Empty;

                            switch (Printer?.GetPrinterType())
                            {
                                case PrinterType.ThermalOne:
                                    return Properties.Resources.STR_REL_ONE_THERMAL_PRINTER;

                                case PrinterType.ThermalTwo:
                                    return Properties.Resources.STR_REL_TWO_THERMAL_PRINTER;

                                default:
                                    return string.Empty;
                            }

                        case "Bootloader":

                            return Properties.Resources.STR_BOOTLOADER;
                    }

                    return Properties.Resources.STR_UNKNOWN_BOOT_MODE;
                }

                return Properties.Resources.STR_NOT_CONNECTED;
            }
        }

        public string CurrentFirmware => Printer?.Revlev != null ? $"{Printer.Revlev}" : string.Empty;

        public string SerialNumber
        {
            get
            {
                if (Printer == null) return string.Empty;
                // No serial number is shown while the printer reports bootloader mode.
                if ("Bootloader".Equals(Printer.BootId))
                    return string.Empty;
                return string.Format(Properties.Resources.FMT_SN_NUM, Printer.SerialNumber);
            }
        }

        public string TickerMessage
        {
            get => _tickerMessage;

            set
            {
                _tickerMessage = value;
                NotifyPropertyChanged("TickerMessage");
            }
        }

        public SolidColorBrush StatusColor 
        {
            get
            {
                // The colour is orange when no status is available and red when the error value is
                // nonzero. Otherwise it is the accent brush. FindResource throws if a key is
                // missing.
                if (Printer?.PrinterStatus == null)
                    return FindResource("WarningOrange") as SolidColorBrush;

                if (Printer.PrinterStatus.PrinterErrors != 0)
                    return FindResource("DangerRed") as SolidColorBrush;

                return FindResource("AccentColorBrush") as SolidColorBrush;
            }   
        }

        public string PrinterNow { get; set; }

        internal void UpdateConnectionDetails()
        {
            NotifyPropertyChanged("CurrentFirmware");
            NotifyPropertyChanged("SerialNumber");
            NotifyPropertyChanged("StatusColor");
            NotifyPropertyChanged("BootId");
            // PrinterNow has no logic of its own, so this only makes bindings reread whatever was
            // last assigned to it.
            NotifyPropertyChanged("PrinterNow");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
