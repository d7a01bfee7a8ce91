/*
 * A child window that binds to itself. Both version texts start as a placeholder, and the Loaded
 * handler awaits one query that returns both driver versions. Each private setter raises
 * PropertyChanged so the bound text refreshes.
 */
using System.ComponentModel;
using System.Windows;
using MahApps.Metro.SimpleChildWindow;

namespace Reliance.NET.UI.Controls
{
    /// <summary>
    /// Shows the versions of the installed print driver and USB CDC (serial port) driver.
    /// </summary>
    public partial class DriverInfoControl : ChildWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Checking is the first text of both fields; NotInstalled replaces any empty version once
        /// the query returns.
        /// </summary>
        private const string Checking = "Checking...";
        private const string NotInstalled = "Not installed";

        private string _mPrintDriverVersion = Checking;
        private string _mCdcDriverVersion = Checking;

        public DriverInfoControl()
        {
            InitializeComponent();
            // With the control as its own DataContext, bindings resolve against these version
            // properties.
            DataContext = this;
        }

        public string PrintDriverVersion
        {
            get => _mPrintDriverVersion;
            // The setters are private: only the Loaded handler assigns them, and each change
            // notifies.
            private set
            {
                _mPrintDriverVersion = value;
                NotifyPropertyChanged(nameof(PrintDriverVersion));
            }
        }

        public string CdcDriverVersion
        {
            get => _mCdcDriverVersion;
            private set
            {
                _mCdcDriverVersion = value;
                NotifyPropertyChanged(nameof(CdcDriverVersion));
            }
        }

        /// <summary>
        /// The query runs off the UI thread; a driver that was not found shows as not installed.
        /// </summary>
        private async void DriverInfoControl_Loaded(object sender, RoutedEventArgs e)
        {
            var info = await WindowsServiceEx.CheckDriverVersionsAsync();
            // An empty string is treated like null, so a blank version also shows as not
            // installed.
            PrintDriverVersion = string.IsNullOrEmpty(info.PrintDriverVersion) ? NotInstalled : info.PrintDriverVersion;
            CdcDriverVersion = string.IsNullOrEmpty(info.CDCDriverVersion) ? NotInstalled : info.CDCDriverVersion;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Nothing is raised while no binding has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
