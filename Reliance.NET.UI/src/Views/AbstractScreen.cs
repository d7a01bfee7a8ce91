/*
 * Base screen control whose action methods each return a completed NoAction task by default.
 * Subclasses override these, the capability flags and the mode properties, and may raise
 * MinimumVersion. Subclasses reach the device through PrintManager.Printer, report results through
 * ShowMessage, and ask listeners for work through the two request events. IsReadOnlyEnabled raises
 * PropertyChanged on every set.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;


namespace Reliance.NET.UI.Views
{
    public class AbstractScreen : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A subclass may assign a higher value in its constructor; IsScreenSupportedByTarget
        /// compares targets against it.
        /// </summary>
        public Revlev MinimumVersion = Revlev.From("1.0.0");

        private bool _mIsReadOnlyEnabled;

        public AbstractScreen()
        {
            // In design mode construction stops here, leaving PrintManager null.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            if (!(Application.Current.MainWindow is MetroWindow)) Log.Error("!!!No main window found!");
            // A NullPrintManager is installed until a real manager is assigned through
            // PrintManager.
            PrintManager = new NullPrintManager();
        }

        public IPrintManager PrintManager { get; set; }
        public virtual string Title { get; protected set; }
        public virtual bool ShowDefaultButton { get; protected set; }
        public virtual bool ShowApplyButton { get; protected set; }
        public virtual bool ShowReadButton { get; protected set; }
        public virtual bool CanBeReadonly { get; protected set; }

        public bool IsReadOnlyEnabled
        {
            get => _mIsReadOnlyEnabled;
            set
            {
                _mIsReadOnlyEnabled = value;
                NotifyPropertyChanged(nameof(IsReadOnlyEnabled));
            }
        }

        public virtual bool ShowRefreshButton { get; protected set; }

        /// <summary>
        /// Both this and SupportedModes have empty setters, so assigned values are discarded and a
        /// subclass changes them only by overriding the getter.
        /// </summary>
        public virtual ToolsModes RequiredPermissionLevel
        {
            get => ToolsModes.SUPPORT;
            protected set { }
        }

        public virtual RelianceAppModes SupportedModes
        {
            get => RelianceAppModes.SERVICE;
            protected set { }
        }

        public virtual Task<AbstractActionResult> Refresh(ReliancePrinter printer)
        {
            return Task.Factory.StartNew(() => AbstractActionResult.NoAction);
        }

        public virtual Task<AbstractActionResult> ApplyDefaultSettings(ReliancePrinter printer)
        {
            return Task.Factory.StartNew(() => AbstractActionResult.NoAction);
        }

        public virtual Task<AbstractActionResult> ApplyVisibleSettings(ReliancePrinter printer)
        {
            return Task.Factory.StartNew(() => AbstractActionResult.NoAction);
        }

        public virtual Task<AbstractActionResult> ReadSettings(ReliancePrinter printer)
        {
            return Task.Factory.StartNew(() => AbstractActionResult.NoAction);
        }

        public virtual bool IsScreenSupportedByTarget(Revlev target)
        {
            // A null revision counts as unsupported instead of throwing.
            if (target == null) return false;
            return MinimumVersion <= target;
        }

        /// <summary>
        /// Being async void, callers continue at once and never await the dialog; it is shown only
        /// when the main window is a MetroWindow.
        /// </summary>
        protected async void ShowMessage(string title, string message)
        {
            if (!(Application.Current.MainWindow is MetroWindow window))
            {
                Log.Warn("Could not find window handle, unable to show message");
                return;
            }

            // Null titles and messages become empty strings before reaching the dialog.
            title = string.IsNullOrEmpty(title) ? string.Empty : title;
            message = string.IsNullOrEmpty(message) ? string.Empty : message;
            await DialogManager.ShowMessageAsync(window, title, message);
        }

        protected Revlev GetCurrentRevlev()
        {
            // Uses the cached Revlev when present and queries the firmware only when it is null;
            // PrintManager.Printer must be non-null.
            return PrintManager.Printer.Revlev ?? PrintManager.Printer.GetFirmwareRevision();
        }

        protected async Task<ReturnCode> IncrementalBackoff()
        {
            // Returned unchanged if no ping ever runs, such as when Printer is null on every pass.
            var retVal = ReturnCode.PRINTER_NOT_SUPPORTED;

            //backoff loop below waits for a while, then tests the connection by issuing a 
            //`get firmware revision` command...
            //We'll wait and retry up to 13 times, then give up
            var backoff = 1;
            // Delays double from 1 ms: 1, 2, 4 … 4096 ms across the 13 passes, 8191 ms of waiting
            // in total.
            var retry = 13;
            while (retry-- > 0)
            {
                // A null Printer skips the ping but still uses up a pass and its delay.
                if (null != PrintManager.Printer)
                {
                    retVal = await PrintManager.Printer.PingAsync();
                    // The first OK ends the loop; otherwise retVal keeps the last ping's failure
                    // code.
                    if (ReturnCode.OK == retVal)
                        break;
                    Log.Info("Flash reconnect... backing off");
                }

                // Yields the calling thread, and also runs after the last failed ping.
                await Task.Delay(backoff);
                backoff *= 2;
            }

            return retVal;
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public event EventHandler OnRequestConnectionTask;
        public event EventHandler<TickerEventArgs> OnRequestShowTickerMessage;
        /// <summary>
        /// A null sender is replaced by this screen, so handlers get a non-null sender; ticker
        /// requests follow the same rule.
        /// </summary>
        protected void RaiseOnRequestConnectionTask(object sender)
        {
            OnRequestConnectionTask?.Invoke(sender ?? this, EventArgs.Empty);
        }

        protected void RaiseOnRequestShowTickerMessage(object sender, TickerEventArgs args)
        {
            OnRequestShowTickerMessage?.Invoke(sender ?? this, args);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs action synchronously; from a background thread Dispatcher.Invoke blocks the caller
        /// until it finishes on the dispatcher thread.
        /// </summary>
        protected void DoOnUIThread(Action action)
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(action);
            else
                action();
        }
    }
}
