/*
 * Hosts the tool's screens as tabs and routes the Apply, Refresh, Read and Defaults buttons to the
 * selected screen. RegisterScreens creates the screens and passes each one the container's current
 * ticker and connection handlers and its PrinterManager. Because event handlers are copied at that
 * moment, subscribers and PrinterManager must be set before the call. On a tab change,
 * FilterUsableScreens checks screens against the printer's mode and firmware. A selection that
 * needs newer firmware shows a dialog, and otherwise the new screen is refreshed. RefreshCurrent
 * then sets read-only mode from AccessMode.
 */
using MahApps.Metro.Controls.Dialogs;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration.Configurables;
using Reliance.NET.UI.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Reliance.NET.UI.Views
{
    public partial class TabContainer : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        private ObservableCollection<AbstractScreen> _screens;
        private AbstractScreen _selectedScreen;
        private ZenvoVo.Dongle.ToolsModes _mAccessMode;

        public TabContainer()
        {
            this.InitializeComponent();
            this._screens = new ObservableCollection<AbstractScreen>();
            this.DataContext = this;
        }

        public IPrintManager PrinterManager { get; set; }
        public ObservableCollection<AbstractScreen> Screens { get => this._screens; set { this._screens = value; NotifyPropertyChanged(nameof(Screens)); } }
        public AbstractScreen SelectedScreen { get => this._selectedScreen; set { this._selectedScreen = value; NotifyPropertyChanged(nameof(SelectedScreen)); } }
        /// <summary>
        /// With no printer the mode is 0. HasFlag(0) is always true, so the mode check then passes
        /// for every screen.
        /// </summary>
        public ZenvoVo.Reliance.RelianceAppModes AppMode => this.PrinterManager.Printer?.AppMode ?? 0;
        public ZenvoVo.Dongle.ToolsModes AccessMode { get => this._mAccessMode; set { this._mAccessMode = value; NotifyPropertyChanged(nameof(AccessMode)); } }

        public event EventHandler OnRequestConnectionTaskHandler;
        public event EventHandler<TickerEventArgs> OnRequestShowTickerMessage;

        /// <summary>
        /// Returns the first registered screen of that type, or null if none is registered.
        /// </summary>
        public T GetScreenByType<T>() where T : AbstractScreen => Screens.OfType<T>().FirstOrDefault();

        public void RegisterScreens()
        {
            Screens.Add(new HomeStatusScreen());
            Screens.Add(new SerialConfigurationScreen());
            Screens.Add(new PrintSettingsScreen());
            Screens.Add(new FontConfigScreen());
            Screens.Add(new LogoScreen());
            Screens.Add(new FlashUpdateScreen());
            Screens.Add(new BezelScreen());
            Screens.Add(new ESCPOSTestScreen());
            Screens.Add(new DiagnosticsScreen());
            Screens.Add(new CalibrationScreen());
            Screens.Add(new StitoSettingsScreen());
            Screens.Add(new DebuggingAndExtras());
            Screens.Add(new SentryScreen());

            foreach (AbstractScreen screen in Screens)
            {
                // These lines add the container's handler lists as they are now. Handlers added to
                // the container later are not forwarded to screens already registered.
                screen.OnRequestShowTickerMessage += this.OnRequestShowTickerMessage;
                screen.OnRequestConnectionTask += this.OnRequestConnectionTaskHandler;
                screen.PrintManager = this.PrinterManager;
            }
        }

        /// <summary>
        /// Returns the selected screen's MinimumVersion only when that screen is not usable while
        /// some others are, and at least one screen is. In every other case it returns 1.0.0, and
        /// the ticker warning shows for 20 s only in the first case.
        /// </summary>
        public Revlev FilterUsableScreens(Revlev target)
        {
            // A screen is usable when the current app mode's flags are among its supported modes
            // and the screen accepts the target firmware revision.
            List<AbstractScreen> usableScreens = Screens.Where(x => x.SupportedModes.HasFlag(AppMode) && x.IsScreenSupportedByTarget(target)).ToList();
            Revlev earliest = ZenvoVo.Reliance.Revlev.From("1.0.0");

            if (!usableScreens.Contains(SelectedScreen) && usableScreens.Count != Screens.Count && usableScreens.Count > 0)
            {
                earliest = SelectedScreen.MinimumVersion;
                OnRequestShowTickerMessage?.Invoke(this, new TickerEventArgs()
                {
                    Message = Reliance.NET.UI.Properties.Resources.ONE_OR_MORE_SCREENS_UNAVAILABLE,
                    Duration = 20
                });
            }

            // AppMode is computed from the printer, so it is re-announced here to refresh bindings
            // after a printer or mode change.
            NotifyPropertyChanged(nameof(AppMode));
            return earliest;
        }

        public async Task RefreshCurrent()
        {
            if (SelectedScreen == null) { return; }

            await SelectedScreen.Refresh(PrinterManager.Printer);

            // Read-only applies only to screens marked CanBeReadonly, and only for calibrator
            // access without technician access. For example, Calibrator alone gives read-only,
            // while Calibrator plus Technician gives editable.
            if (Screens.Where(x => x.CanBeReadonly).ToList().Contains(SelectedScreen) && AccessMode.HasFlag(ZenvoVo.Dongle.ToolsModes.ModeCalibrator) && !AccessMode.HasFlag(ZenvoVo.Dongle.ToolsModes.ModeTechnician))
            {
                SelectedScreen.IsReadOnlyEnabled = true;
            }
            else
            {
                SelectedScreen.IsReadOnlyEnabled = false;
            }
        }

        /// <summary>
        /// A null sender is replaced with this container so handlers always receive a source.
        /// </summary>
        protected void RequestConnectionTask(object sender) => OnRequestConnectionTaskHandler?.Invoke(sender ?? this, EventArgs.Empty);

        private async void TabItemHost_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the tabs, such as lists and combo
            // boxes. Only changes raised by the tab control itself are acted on.
            if (!(e.Source is TabControl) || e.AddedItems.Count <= 0) { return; }
            if (!(e.AddedItems[0] is AbstractScreen tabSelected)) { return; }

            Revlev firmwareRevision = PrinterManager.Printer?.GetFirmwareRevision();
            Revlev unlockedAt = FilterUsableScreens(firmwareRevision);

            // A version above 1.0 from FilterUsableScreens means the selection needs newer
            // firmware. The dialog shows that version, and the new screen is not refreshed.
            if (unlockedAt > Revlev.From("1.0"))
            {
                var revResult = await DialogManager.ShowMessageAsync(Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow, Reliance.NET.UI.Properties.Resources.STR_NOT_SUPPORTED, string.Format(Reliance.NET.UI.Properties.Resources.FMT_FEATURE_REQUIRES_FW, unlockedAt));
                if (revResult == MessageDialogResult.Affirmative)
                {
                    // When the dialog is accepted, the selection returns to the previously
                    // selected tab.
                    SelectedScreen = e.RemovedItems[0] as AbstractScreen;
                }
            }
            else
            {
                try
                {
                    SelectedScreen = tabSelected;
                    await RefreshCurrent();
                }
                catch (Exception ex)
                {
                    Log.Error("!!!Failed to refresh screen: {0} :: {1}", SelectedScreen.Title, ex.Message);
                }
            }

            // Marking the event handled stops it from bubbling further.
            e.Handled = true;
        }

        private async void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Button thisButton = sender as Button;
            if (thisButton == null) { return; }
            // The button is disabled while the call runs. Exceptions are caught and logged, so the
            // button is re-enabled whether the call succeeds or fails.
            this.btnApply.IsEnabled = false;
            // The screen is captured once, so the null check and the call use the same screen.
            AbstractScreen screen = SelectedScreen;
            try
            {
                if (screen != null) { await screen.ApplyVisibleSettings(this.PrinterManager.Printer); }
            }
            catch (Exception ex)
            {
                Log.Error("!!!Failed to apply settings: {0}", ex.Message);
            }
            this.btnApply.IsEnabled = true;
        }

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Button thisButton = sender as Button;
            if (thisButton == null) { return; }
            // This refresh does not go through RefreshCurrent, so the read-only state is not
            // recalculated here.
            this.btnRefresh.IsEnabled = false;
            AbstractScreen screen = SelectedScreen;
            try
            {
                if (screen != null) { await screen.Refresh(this.PrinterManager.Printer); }
            }
            catch (Exception ex)
            {
                Log.Error("!!!Failed to refresh screen: {0}", ex.Message);
            }
            this.btnRefresh.IsEnabled = true;
        }

        private async void btnRead_Click(object sender, RoutedEventArgs e)
        {
            Button thisButton = sender as Button;
            if (thisButton == null) { return; }
            this.btnRead.IsEnabled = false;
            AbstractScreen screen = SelectedScreen;
            try
            {
                if (screen != null) { await screen.ReadSettings(this.PrinterManager.Printer); }
            }
            catch (Exception ex)
            {
                Log.Error("!!!Failed to read settings: {0}", ex.Message);
            }
            this.btnRead.IsEnabled = true;
        }

        private async void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            Button thisButton = sender as Button;
            if (thisButton == null) { return; }
            this.btnDefaults.IsEnabled = false;
            AbstractScreen screen = SelectedScreen;
            try
            {
                if (screen != null) { await screen.ApplyDefaultSettings(this.PrinterManager.Printer); }
            }
            catch (Exception ex)
            {
                Log.Error("!!!Failed to apply default settings: {0}", ex.Message);
            }
            this.btnDefaults.IsEnabled = true;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
