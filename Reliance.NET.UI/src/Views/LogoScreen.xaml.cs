/*
 * Manages the editors for the printer's logo bank and tracks their combined size against a fixed
 * 128 KB budget. Editors come from saved file paths at startup, from base64 strings, from logos
 * read off the printer, or as new blank editors, and every path runs SizeCheck before adding and
 * then refreshes usage, overlay and selection. Each editor calls back into PrintLogo, RemoveLogo
 * and RecalculateTotalLogoSize. ReadSettings pulls headers and logo data from the printer behind a
 * progress dialog, while ApplyVisibleSettings writes the loaded logos, records metrics, saves the
 * file paths and stores the printer's RAM config.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using Reliance.NET.UI.Controls;
using Reliance.NET.UI.Properties;
using ZenvoVo.Imaging;

namespace Reliance.NET.UI.Views
{
    public sealed partial class LogoScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private const string DefaultTag = "Logo";
        /// <summary>
        /// Budget used by SizeCheck, the "used/total" text and the percentage bar.
        /// </summary>
        private const int TotalBankSizeKb = 128;
        private double _percentStorageUsed;
        /// <summary>
        /// Combined size of all editors' logos in KB, kept current by RecalculateTotalLogoSize;
        /// SizeCheck reads it, so it must be recalculated after every change before the next add.
        /// </summary>
        private double _kBUsedForLogos;
        /// <summary>
        /// Index into LogoEditors of the selected editor, or -1 while the list is empty.
        /// </summary>
        private int _selectedEditor;
        private string _sizeInKb;
        private bool _showOverlay;
        private bool _isStorageExceeded;

        public LogoScreen()
        {
            LogoEditors = new ObservableCollection<LogoEditorControl>();
            SelectedEditor = -1;
            SizeInKb = string.Format("0/{0}", TotalBankSizeKb);
            // The handler is attached before InitializeComponent so it is in place when
            // initialization completes; it creates one editor per saved path, indexed in saved
            // order.
            Initialized += (s, e) =>
            {
                var logoPaths = Settings.Default.LOGO_LIST;
                var i = 0;
                foreach (var item in logoPaths)
                {
                    AddLogo(i, item);
                    ++i;
                }
            };
            InitializeComponent();
            DataContext = this;
        }

        public ObservableCollection<LogoEditorControl> LogoEditors { get; set; }

        public bool ShowOverlay
        {
            get => _showOverlay;
            set
            {
                _showOverlay = value;
                NotifyPropertyChanged("ShowOverlay");
            }
        }

        public int SelectedEditor
        {
            get => _selectedEditor;
            set
            {
                _selectedEditor = value;
                NotifyPropertyChanged("SelectedEditor");
            }
        }

        public double KBUsedForLogos
        {
            get => _kBUsedForLogos;
            set
            {
                _kBUsedForLogos = value;
                NotifyPropertyChanged("KBUsedForLogos");
            }
        }

        public double PercentStorageUsed
        {
            get => _percentStorageUsed;
            set
            {
                _percentStorageUsed = value;
                // Exactly 100 percent (128 KB) still counts as within budget.
                IsStorageExceeded = value > 100;
                NotifyPropertyChanged("PercentStorageUsed");
            }
        }

        public bool IsStorageExceeded
        {
            get => _isStorageExceeded;
            set
            {
                _isStorageExceeded = value;
                NotifyPropertyChanged("IsStorageExceeded");
            }
        }

        public string SizeInKb
        {
            get => _sizeInKb;
            set
            {
                _sizeInKb = value;
                NotifyPropertyChanged("SizeInKb");
            }
        }

        /// <summary>
        /// Builds an editor from a file path (empty for a blank new logo), checks its size and adds
        /// it only if it fits. The size is truncated to whole KB, so 1,500 bytes counts as 1 KB.
        /// </summary>
        private async void AddLogo(int index, string logoPath)
        {
            var editor = new LogoEditorControl(logoPath, DefaultTag, index)
            {
                LogoPrintFunc = PrintLogo,
                LogoDeleteFunc = RemoveLogo,
                ImageLoadedFunc = (logo) => { RecalculateTotalLogoSize(); }
            };
            var bytes = editor.Logo?.Dimensions.SizeInBytes ?? 0;
            var okAdd = await SizeCheck(bytes / 1024);
            if (okAdd)
            {
                LogoEditors.Add(editor);
                RecalculateTotalLogoSize();
            }

            // Runs whether or not the editor was accepted: the overlay shows when the list is
            // empty, otherwise the last editor is selected.
            ShowOverlay = LogoEditors.Count == 0;
            SelectedEditor = ShowOverlay ? -1 : LogoEditors.Count - 1;
        }

        public async Task<AbstractActionResult> AddLogosFromEncodedStrings(System.Collections.Generic.List<string> encodedBase64Strings)
        {
            // Replaces all current editors. The index advances for every string, so a string
            // rejected by the size check still uses up its index.
            LogoEditors.Clear();
            var index = 0;

            foreach (var encodedBase64String in encodedBase64Strings)
            {
                await AddLogoFromEncodedString(encodedBase64String, index);
                index++;
            }


            RecalculateTotalLogoSize();
            // Loading is followed straight away by a write to the current printer, so the result
            // is that of ApplyVisibleSettings, which is NoAction with no printer.
            return await ApplyVisibleSettings(PrintManager.Printer);
        }

        private async Task AddLogoFromEncodedString(string encodedBase64String, int index)
        {
            Log.Trace("Adding encoded logo at index {0}: {1}", index, encodedBase64String);

            try
            {
                var editor = new LogoEditorControl(encodedBase64String, index)
                {
                    LogoPrintFunc = PrintLogo,
                    LogoDeleteFunc = RemoveLogo,
                    ImageLoadedFunc = (logo) => { RecalculateTotalLogoSize(); },
                    Tag = DefaultTag
                };
                var bytes = editor.Logo?.Dimensions.SizeInBytes ?? 0;
                var okAdd = await SizeCheck(bytes / 1024);
                // A logo that doesn't fit is dropped; the user sees only the size dialog.
                if (okAdd) LogoEditors.Add(editor);
            }
            catch (Exception ex)
            {
                Log.Error("Unable to add logo, the following exception was thrown: {0}", ex.Message);
                Log.Error(ex.StackTrace);
                // The exception is logged and rethrown, and the finally block still refreshes
                // size, overlay and selection so the screen matches the editors added so far.
                throw ex;
            }
            finally
            {
                RecalculateTotalLogoSize();
                ShowOverlay = LogoEditors.Count == 0;
                SelectedEditor = ShowOverlay ? -1 : LogoEditors.Count - 1;
            }
        }

        public async Task AddLogosFromBasePrintLogos(System.Collections.Generic.IEnumerable<BasePrintLogo> bpls)
        {
            LogoEditors.Clear();
            // The size checks below start from an empty bank, not from the editors just cleared.
            RecalculateTotalLogoSize();
            try
            {
                int index = 0;
                foreach (var bpl in bpls)
                {
                    var editor = new LogoEditorControl(bpl, index)
                    {
                        LogoPrintFunc = PrintLogo,
                        LogoDeleteFunc = RemoveLogo,
                        ImageLoadedFunc = (logo) => { RecalculateTotalLogoSize(); }
                    };
                    var bytes = editor.Logo?.Dimensions.SizeInBytes ?? 0;
                    var okAdd = await SizeCheck(bytes / 1024);
                    if (okAdd)
                    {
                        LogoEditors.Add(editor);
                        // The index advances only for accepted logos, so editor indices stay
                        // 0..Count-1 in list order, the same numbering RemoveLogo restores.
                        index++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unable to recover logos, the following exception was caught: {0}", ex.Message);
                Log.Error(ex.StackTrace);
                throw ex;
            }
            finally
            {
                RecalculateTotalLogoSize();
                ShowOverlay = LogoEditors.Count == 0;
                SelectedEditor = ShowOverlay ? -1 : LogoEditors.Count - 1;
            }
        }

        private void PrintLogo(int index)
        {
            // Printing is by bank slot index; with no printer nothing happens.
            PrintManager.Printer?.PrintLogo(index);
        }

        private void RemoveLogo(int index)
        {
            // Indices outside the list are ignored.
            if (index < 0 || index >= LogoEditors.Count) return;

            LogoEditors.RemoveAt(index);
            // Renumbers the remaining editors so each Index equals its position; removing index 1
            // from three editors turns the old index 2 into 1. SelectedEditor is left unchanged
            // here.
            int i = 0;
            foreach (var editorControl in LogoEditors)
            {
                editorControl.Index = i++;
            }
            RecalculateTotalLogoSize();
            ShowOverlay = LogoEditors.Count == 0;
        }

        private void RecalculateTotalLogoSize()
        {
            // Bytes are summed first and divided once, so partial KB from several logos add up;
            // the text truncates to whole KB. Example: 40,960 + 20,480 bytes = 60 KB, text
            // "60/128", percent 46.875.
            KBUsedForLogos = 0;
            foreach (var editorControl in LogoEditors)
            {
                KBUsedForLogos += editorControl.Logo?.Dimensions.SizeInBytes ?? 0;
            }
            KBUsedForLogos = KBUsedForLogos / 1024;
            SizeInKb = string.Format("{0}/{1}", (int)KBUsedForLogos, TotalBankSizeKb);
            // The percent setter also sets IsStorageExceeded above 100%, which turns the bar
            // red and blocks new logos and writes.
            PercentStorageUsed = 100 * (KBUsedForLogos / TotalBankSizeKb);
        }

        private async void OnNewLogo_Click(object sender, RoutedEventArgs e)
        {
            // New logos are refused while over budget; the same message blocks writes in
            // ApplyVisibleSettings.
            if (IsStorageExceeded)
            {
                await DialogManager.ShowMessageAsync((Application.Current.MainWindow as MetroWindow), Properties.Resources.STR_ERROR, "You are out of space. Delete some logos until the storage bar turns blue.");
                return;
            }

            // The new editor takes the next free index, and the empty path gives a blank editor.
            var index = LogoEditors.Count;
            AddLogo(index, string.Empty);
        }

        /// <summary>
        /// Adds the request to current usage and compares it with the budget. Example: 120 KB used
        /// + 10 requested = 130 &gt; 128, so the dialog reports 2 KB over and false is returned; a
        /// total of exactly 128 passes.
        /// </summary>
        private async Task<bool> SizeCheck(int requestedKb)
        {
            if (KBUsedForLogos + requestedKb > TotalBankSizeKb)
            {
                var over = KBUsedForLogos + requestedKb - TotalBankSizeKb;
                await DialogManager.ShowMessageAsync((Application.Current.MainWindow as MetroWindow), Properties.Resources.STR_NOT_ENOUGH_SPACE,
                    string.Format(Properties.Resources.FMT_EXCEEDED_STORAGE_SPACE, over));
                return false;
            }
            return true;
        }

        public override string Title => Properties.Resources.TAB_LOGO;

        public override bool ShowDefaultButton => false;

        public override bool ShowApplyButton => true;

        public override bool ShowReadButton => true;

        public override bool ShowRefreshButton => false;

        public override async Task<AbstractActionResult> ReadSettings(ReliancePrinter printer)
        {
            if (printer == null)
            {
                Log.Trace("Attempt to read logos has failed, printer is null . . . ");
                return AbstractActionResult.NoAction;
            }

            var progress = new SafeProgressDialog()
            {
                Title = Properties.Resources.STR_READING_LOGO_SETTINGS,
                Message = Properties.Resources.DO_NOT_UNPLUG_PRINTER,
                ShowProgressBar = true
            };
            var metroWindow = Application.Current.MainWindow as MetroWindow;
            if (metroWindow is not null)
            {
                // The progress dialog is shown as a full-window child only when the main window is
                // a MetroWindow; reading goes ahead without it otherwise.
                await Dispatcher.InvokeAsync(async () => { await ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), progress, ChildWindowManager.OverlayFillBehavior.FullWindow); });
            }

            Log.Trace("Attempting to read logos...");
            // One header slot per bank position is queried below.
            var numberOfLogoSpots = printer.GetLogoBankSize();
            Log.Trace("The logobank has {0} header spots available.", numberOfLogoSpots);
            try
            {
                Log.Trace("Getting the logo headers...");
                // Headers that are null or have size zero are empty slots and are skipped.
                var headers = Enumerable
                    .Range(0, (int)numberOfLogoSpots)
                    .Select(i => printer.GetLogoHeader(i))
                    .Where(i => i is not null)
                    .Where(i => i.Size != 0);
                // The byte total is only logged.
                var totalBytesToRead = headers.Sum(h => h.Size);
                Log.Trace("There are {0} bytes of logo data to be read.", totalBytesToRead);
                var logos = new System.Collections.Generic.List<BasePrintLogo>();
                foreach (var header in headers)
                {
                    // Logos are read one at a time in slot order, all reporting to the same
                    // progress dialog.
                    var logo = await printer.ReadLogoAsync(header, progress);
                    logos.Add(logo);
                }

                // Replaces the editors with the logos just read, under the same size checks.
                await AddLogosFromBasePrintLogos(logos);
                // On success the dialog stays open with an exit button; on failure it is closed
                // before the error message appears.
                progress.ExitButtonMessage = "Okay";
                progress.ShowExitButton = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                Log.Error(ex.StackTrace);
                progress.Close();
                await DialogManager.ShowMessageAsync(metroWindow, "There was an error when attempting to load logos...", ex.Message);
                return AbstractActionResult.Failure;
            }

            return AbstractActionResult.Success;
        }

        public override async Task<AbstractActionResult> ApplyVisibleSettings(ReliancePrinter printer)
        {
            // A null argument means NoAction, but the logos are written to PrintManager.Printer,
            // which is checked separately and reported as an error when absent.
            if (printer == null) return AbstractActionResult.NoAction;
            var metroWindow = Application.Current.MainWindow as MetroWindow;
            if (PrintManager.Printer is null)
            {
                await DialogManager.ShowMessageAsync(metroWindow, Properties.Resources.STR_ERROR,
                    Properties.Resources.NO_PRINTER_CONNECTED);
                return AbstractActionResult.Failure;
            }

            if (IsStorageExceeded)
            {
                await DialogManager.ShowMessageAsync(metroWindow, Properties.Resources.STR_ERROR, "You are out of space. Delete some logos until the storage bar turns blue.");
                return AbstractActionResult.Failure;
            }

            var progress = new SafeProgressDialog()
            {
                Title = Properties.Resources.STR_UPDATING,
                Message = Properties.Resources.DO_NOT_UNPLUG_PRINTER,
                ShowProgressBar = true
            };
            // Editors with no loaded logo are skipped; the rest are written in list order.
            var validLogos = LogoEditors.Where(x => x.Logo is not null).Select(x => x.Logo).ToList();

            foreach (var dimension in validLogos.Select(x => x.Dimensions))
            {
                // One tracker per logo records its width in dots and its height.
                var performanceTracker = new PerformanceTracker("LogoDimension", printer.SerialNumber);
                performanceTracker.AddMetric("WidthDots", dimension.WidthDots);
                performanceTracker.AddMetric("Height", dimension.Height);
            }
            
            
            Log.Info("Starting logo update for {0} logos", validLogos.Count);
            var timer = new System.Diagnostics.Stopwatch();

            timer.Start();
            // Printer events stay off for the whole write and are turned back on only after the
            // settings and RAM config are saved.
            PrintManager.SetEventsEnabled(false);
            // If the first store does not return Success it is tried once more, and the second
            // result is the one reported.
            var result = await PrintManager.Printer.StoreLogosAsync(validLogos, progress.Monitor);
            if (result is not ZenvoVo.Core.ReturnCode.Success)
            {
                result = await PrintManager.Printer.StoreLogosAsync(validLogos, progress.Monitor);
            }
            timer.Stop();
            var updateTracker = new PerformanceTracker("LogoUpdate", printer.SerialNumber);
            updateTracker.AddMetric("LogoUpdateCount", validLogos.Count);
            updateTracker.AddProperty("LogoUpdateResult", result.GetEnumName());
            updateTracker.AddMetric("LogoUpdateTime", timer.ElapsedMilliseconds);
           
            Log.Info("Logo write result: {0}", result.GetEnumName());
            Log.Info("Logo update took: {0} seconds", timer.Elapsed.TotalSeconds);
            // The editors' image files are remembered so the logos come back at the next start.
            var logoList = new System.Collections.Specialized.StringCollection();
            // Editors whose OriginalLogoPath is empty are left out of the saved list.
            logoList.AddRange(LogoEditors.Select(x => x.OriginalLogoPath).Where(x => !string.IsNullOrEmpty(x)).ToArray());
            Settings.Default.LOGO_LIST = logoList;
            Settings.Default.Save();
            // The RAM config is saved whatever the store result was.
            PrintManager.Printer.SaveRAMConfig();
            PrintManager.SetEventsEnabled(true);
            progress.ExitButtonMessage = "Okay";
            progress.ShowExitButton = true;
            // Success depends only on the final store attempt.
            return result == ZenvoVo.Core.ReturnCode.Success
                ? AbstractActionResult.Success
                : AbstractActionResult.Failure;
        }
    }
}
