/*
 * Runs a firmware update of the connected printer from a screen with a file controller and a
 * recent-files list. A chosen path goes to the string overload, which checks it, derives a
 * revision label and reads the bytes. The byte overload then checks the printer and its current
 * revision, and flashes under a progress child window with printer events switched off. A font
 * check follows and may reinstall fonts and reboot the printer. The result is timed, logged and
 * sent to telemetry, and events are switched back on once the printer has been polled again.
 */
namespace Reliance.NET.UI.Views
{
  using System;
  using System.CodeDom.Compiler;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;

  using MahApps.Metro.Controls;
  using MahApps.Metro.Controls.Dialogs;
  using MahApps.Metro.SimpleChildWindow;

  using NLog;

  using ZenvoVo.Core;
  using ZenvoVo.Core.Flashing;
  using ZenvoVo.Reliance;

  using Reliance.NET.UI.Controls;
  using Reliance.NET.UI.Properties;

  /// <summary>
  /// Interaction logic for FlashUpdateScreen.xaml
  /// </summary>
  public partial class FlashUpdateScreen : AbstractScreen
  {
    #region [] Fields

    /// <summary>
    /// One logger shared by all instances; messages logged by the flash controller are written here
    /// as well.
    /// </summary>
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    #endregion

    public FlashUpdateScreen()
    {
      this.InitializeComponent();

      // In the XAML designer the event wiring below is skipped, so the design surface never
      // attaches printer logic.
      if (DesignerProperties.GetIsInDesignMode(this))
      {
        return;
      }

      this.flashController.OnLoggedMessage += (c, e) => { Log.Info("{0}", e.Message); };
      this.flashController.OnFileActionClicked += (c, e) => { this.DoFlashUpdate(e.FilePath); };
      // Files found by browsing go into the recent list, and picking a recent file sets the
      // controller's path, so both routes lead to the same action button.
      this.flashController.OnFileBrowseCompleted += (c, e) => { this.recentFiles.AddRecentFile(e.FilePath); };
      this.recentFiles.OnRecentFileSelected += (c, e) => { this.flashController.SetSelectedPath(e); };
    }

    #region Properties

    /// <inheritdoc />
    public override string Title => Properties.Resources.TAB_FLASH;

    /// <inheritdoc />
    public override RelianceAppModes SupportedModes
    {
      // The getter always returns Flash, so a value passed to the setter is stored on the base but
      // never read back through this property.
      get => RelianceAppModes.Flash;
      protected set => base.SupportedModes = value;
    }

    #endregion

    #region [] Button Handlers

    /// <summary>
    /// Runs as an async void event handler with no result for its caller; each failed check shows a
    /// message dialog and returns early.
    /// </summary>
    internal async void DoFlashUpdate(string imagePath)
    {
      var mainWindow = Application.Current.MainWindow as MetroWindow;

      // Make sure we have a selected firmware path
      if (string.IsNullOrEmpty(imagePath))
      {
        await DialogManager.ShowMessageAsync(mainWindow, Properties.Resources.STR_ERROR, Properties.Resources.STR_NO_FW_SELECTED);
        this.flashController.ActionButtonEnabled = false;
        return;
      }

      // Example: if no revision can be parsed from "C:\fw\image.bin", the label used for logging
      // and telemetry becomes "image.bin".
      var fileRevision = FirmwareNameParser.ExtractRevlevFromFileName(imagePath);
      if (string.IsNullOrEmpty(fileRevision))
      {
        // If we can't extract a revlev from the filename, just use the filename
        fileRevision = Path.GetFileName(imagePath);
      }

      if (File.Exists(imagePath))
      {
        // Read in the image
        var image = File.ReadAllBytes(imagePath);
        this.DoFlashUpdate(image, fileRevision);
      }
      else
      {
        // The selected path is cleared when the file no longer exists, so the stale path is not
        // kept for another attempt.
        this.flashController.ClearSelectedPath();
        await DialogManager.ShowMessageAsync(mainWindow, Properties.Resources.STR_ERROR, Properties.Resources.STR_FW_NOT_FOUND);
      }
    }

    internal async void DoFlashUpdate(byte[] image, string fileRevision)
    {
      var mainWindow = Application.Current.MainWindow as MetroWindow;
      // Without a MetroWindow there is nowhere to host the dialogs, so nothing happens and no
      // message is shown.
      if (mainWindow == null)
      {
        return;
      }

      var printer = PrintManager.Printer;
      if (printer == null)
      {
        await DialogManager.ShowMessageAsync(mainWindow, Properties.Resources.STR_ERROR, Properties.Resources.NO_PRINTER_CONNECTED);
        this.flashController.ActionButtonEnabled = false;
        return;
      }

      // A null revision is treated as the device not responding, and the update stops before
      // anything is written.
      var currentRevlev = this.GetCurrentRevlev();
      if (currentRevlev == null)
      {
        await DialogManager.ShowMessageAsync(mainWindow, Properties.Resources.STR_ERROR, Properties.Resources.DEVICE_NOT_RESPONDING);
        this.flashController.ActionButtonEnabled = false;
        return;
      }

      Log.Info("Update from {0} to {1}", currentRevlev, fileRevision);

      var progress = new SafeProgressDialog { Title = Properties.Resources.STR_UPDATING, Message = Properties.Resources.DO_NOT_UNPLUG_PRINTER, ShowProgressBar = true };
      // The progress window is shown on this screen's window through the dispatcher; its Monitor
      // then receives progress from the flash call.
      await this.Dispatcher.InvokeAsync(async () => { await ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), progress); });

      var timer = new Stopwatch();
      timer.Start();

      // Printer events stay off for the flash, the font check and the polling wait, and are
      // switched back on only after the polling.
      PrintManager.SetEventsEnabled(false);
      var binaryFile = BinaryFile.From(image);
      // The flash result is kept, and the font check below runs whether or not the flash
      // succeeded.
      var result = await printer.FlashUpdateTargetAsync(binaryFile, progress.Monitor);

      // Do the font check first because the user shouldn't be allowed to cancel out of the progress without checking fonts
      await this.DoFontCheck(printer);

      timer.Stop();

      // Success is shown only when the flash succeeded; the result is also recorded in telemetry
      // and the log.
      progress.Message = result == ReturnCode.SUCCESS ? "Success! Rebooting Reliance..." : Properties.Resources.STR_FW_UPDATE_FAIL;

      // The elapsed time includes the font check and any font reinstall, because the stopwatch
      // stops after it.
      this.TelemetryHandler(result, timer.ElapsedMilliseconds, fileRevision, currentRevlev);

      // The ping result is only logged as a warning; the screen still re-enables events and
      // closes the progress even if the printer is still busy.
      var pingResult = await this.IncrementalBackoff();
      if (pingResult != ReturnCode.SUCCESS)
      {
        Log.Warn("Target is still busy after flash update!");
      }

      // Re-enable events, and force a refresh
      PrintManager.SetEventsEnabled(true);
      this.RaiseOnRequestConnectionTask(this);

      // The progress window stays open through the polling and the reconnection request, and is
      // closed only at the end.
      progress.Close();
    }

    /// <summary>
    /// Acts only when the integrity check returns the font CRC error; any other code, a null
    /// printer or a missing MetroWindow leaves the fonts alone.
    /// </summary>
    private async Task DoFontCheck(ReliancePrinter printer)
    {
      if (printer == null)
      {
        return;
      }

      var mainWindow = Application.Current.MainWindow as MetroWindow;
      if (mainWindow == null)
      {
        return;
      }

      Log.Info("Attempting to check font integrity . . .");
      var fontCheck = printer.IsFontIntegrityOkay();
      Log.Info("Font integrity check returned {0}", fontCheck);
      if (fontCheck != ReturnCode.ZENVOVO_FONT_CRC_ERROR)
      {
        return;
      }

      // CRC error, this indicates a font corruption
      Log.Info("Font is corrupt, attempting to fix");

      var fontsToInstall = new System.Collections.Generic.List<int> { 808, 1252 };
      Log.Info("Attempting to install fonts");
      // This first install reports its progress to a DevNullMonitor, which discards it. Its result
      // is only logged, and the default module install runs whatever it returned.
      var installResult = await printer.InstallFontsAsync(fontsToInstall, new DevNullMonitor());
      Log.Info("Attempt to install font returned {0}", installResult);

      var progress = new SafeProgressDialog { Title = Properties.Resources.STR_UPDATING_FONT_MODULE, Message = Properties.Resources.DO_NOT_UNPLUG_PRINTER, ShowProgressBar = true };
      await this.Dispatcher.InvokeAsync(async () => { await ChildWindowManager.ShowChildWindowAsync(Window.GetWindow(this), progress); });

      Log.Info("Attempting to install default fonts");
      installResult = await printer.InstallDefaultFontModule(progress);
      Log.Info("Attempting to install default font module returned {0}", installResult);

      progress.Close();

      // The reboot is issued even if either install failed, since both results are only logged.
      printer.Reboot();
    }

    #endregion

    /// <summary>
    /// Determines whether the default Tray button is enabled/displayed.
    /// </summary>
    public override bool ShowDefaultButton => false;

    /// <summary>
    /// Determines whether the Apply Changes tray button is enabled/displayed.
    /// </summary>
    public override bool ShowApplyButton => false;

    /// <summary>
    /// Determines whether the Reload button is enabled/displayed.
    /// </summary>
    public override bool ShowRefreshButton => false;

    #region [] Helpers

    /// <summary>
    /// Records nothing when there is no printer, no serial number or no current revision; the
    /// serial number identifies the tracker.
    /// </summary>
    private void TelemetryHandler(ReturnCode result, long elapsedMilliseconds, string fileRevision, Revlev revlev)
    {
      var printer = PrintManager.Printer;
      if (printer == null || string.IsNullOrEmpty(printer.SerialNumber) || revlev == null)
      {
        return;
      }

      var telemetry = new PerformanceTracker("FlashUpdate", printer.SerialNumber);
      // A missing unique id is sent as an empty string, not null.
      telemetry.AddProperty("HWID", string.IsNullOrEmpty(printer.UniqueId) ? string.Empty : printer.UniqueId);
      telemetry.AddProperty("FlashUpdateCurrentRev", revlev.ToString());
      telemetry.AddProperty("FlashUpdateNewFile", fileRevision);
      telemetry.AddProperty("FlashUpdateResult", result.GetEnumName());
      telemetry.AddMetric("FlashUpdateTime", elapsedMilliseconds);

      Log.Info("Flash result: {0}", result.GetEnumName());
      // Example: 45250 ms is logged as 45.25 seconds.
      Log.Info("Flash update took: {0} seconds", elapsedMilliseconds / 1000.0);
    }

    #endregion
  }
}
