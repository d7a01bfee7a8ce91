/*
 * Reads and programs a Reliance printer's font settings: the default font size, the default
 * codepage, the installed codepage maps, the glyph scaling mode and a custom CPI byte. Refresh
 * re-queries the printer and then calls ReadCurrentConfig, which first checks font integrity and
 * may reinstall a font module before it fills the size combo box, the codepage list, the scaling
 * flag and the CPI fields. Applying defaults and the test button both go through
 * SendConfiguration, which shows a progress dialog, updates the font module when needed, installs
 * the chosen maps, writes the settings via WriteCurrentConfig and saves the RAM configuration.
 * SelectedCpi and CustomCpi are kept in step by SetCustomCpi and ParseCustomCpi. Clicks in the
 * codepage grid run ValidateGridState, which pushes back against zero or more than four installed
 * maps.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;
using Reliance.NET.UI.Controls;
using Reliance.NET.UI.Models;
using Reliance.NET.UI.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Reliance.NET.UI.Views
{

    public partial class FontConfigScreen : AbstractScreen
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Index of the printer's default codepage within the installed codepage list, or -1 when
        /// that codepage is not installed.
        /// </summary>
        private int _selectedCodepage;
        private string _aboutText;
        private string _previewText;
        private bool _isIdealScalingEnabled;
        private bool _advancedOptions;
        /// <summary>
        /// Index chosen in the CPI combo box; SetCustomCpi turns it into the printer byte kept in
        /// _customCpi.
        /// </summary>
        private int _selectedCpi;
        private byte _customCpi;

        public FontConfigScreen()
        {
            InitializeComponent();
            CodepageMapList = new CodepageListItems();
            // Going through the setter also sets CustomCpi to 7, so both CPI fields start out
            // consistent.
            SelectedCpi = 7;
            // The XAML bindings resolve against this screen's own properties.
            DataContext = this;
            AboutText = Properties.Resources.CONFIGURE_FONT_CPI_AND_CODEPAGE;
            MinimumVersion = Revlev.From("1.22.159");
        }

        public override string Title => Properties.Resources.TAB_FONT_CONFIG;
        public override bool CanBeReadonly => true;
        public override bool ShowDefaultButton => true;
        /// <summary>
        /// The host hides the Apply button; settings reach the printer only through the default
        /// action and the test button.
        /// </summary>
        public override bool ShowApplyButton => false;
        public override bool ShowRefreshButton => true;

        public int SelectedCodepage
        {
            get => _selectedCodepage;
            set
            {
                _selectedCodepage = value;
                NotifyPropertyChanged(nameof(SelectedCodepage));
            }
        }

        public string AboutText
        {
            get => _aboutText;
            set
            {
                _aboutText = value;
                NotifyPropertyChanged(nameof(AboutText));
            }
        }

        public string PreviewText
        {
            get
            {
                return _previewText;
            }
            set
            {
                _previewText = value;
                NotifyPropertyChanged(nameof(PreviewText));
            }
        }

        public bool IsIdealScalingEnabled
        {
            get
            {
                return _isIdealScalingEnabled;
            }
            set
            {
                _isIdealScalingEnabled = value;
                NotifyPropertyChanged(nameof(IsIdealScalingEnabled));
            }
        }

        public bool AdvancedOptions
        {
            get => _advancedOptions;
            set
            {
                _advancedOptions = value;
                NotifyPropertyChanged(nameof(AdvancedOptions));
            }
        }

        /// <summary>
        /// The setter calls SetCustomCpi before it raises its own notification, so a change to
        /// CustomCpi is announced first; an index outside 1–10 leaves CustomCpi as it was.
        /// </summary>
        public int SelectedCpi
        {
            get => _selectedCpi;
            set
            {
                _selectedCpi = value;
                SetCustomCpi(value);
                NotifyPropertyChanged(nameof(SelectedCpi));
            }
        }

        public byte CustomCpi
        {
            get => _customCpi;
            set
            {
                _customCpi = value;
                NotifyPropertyChanged(nameof(CustomCpi));
            }
        }

        public CodepageListItems CodepageMapList { get; set; }

        /// <summary>
        /// Registered as a dependency property, so bindings see changes without a
        /// NotifyPropertyChanged call.
        /// </summary>
        public static readonly DependencyProperty ProofImageUriProperty =
            DependencyProperty.Register("ProofImageUri", typeof(string), typeof(FontConfigScreen));

        public string ProofImageUri
        {
            get => (string)GetValue(ProofImageUriProperty);
            set => SetValue(ProofImageUriProperty, value);
        }

        /// <summary>
        /// Sets CustomCpi value for binding
        /// </summary>
        /// <param name="value">Selected CPI index</param>
        public void SetCustomCpi(int value)
        {
            // Indices 1–6 map in reverse onto codes 6–1, index 7 stays 7, and indices 8–10 map
            // onto 255, 254, 253. For example, index 9 gives 254 and index 2 gives 5. Any other
            // index, including 0, leaves CustomCpi untouched.
            switch(value)
            {
                case 10:
                    CustomCpi = 253;
                    break;
                case 9:
                    CustomCpi = 254;
                    break;
                case 8:
                    CustomCpi = 255;
                    break;
                case 7:
                    CustomCpi = 7;
                    break;
                case 6:
                    CustomCpi = 1;
                    break;
                case 5:
                    CustomCpi = 2;
                    break;
                case 4:
                    CustomCpi = 3;
                    break;
                case 3:
                    CustomCpi = 4;
                    break;
                case 2:
                    CustomCpi = 5;
                    break;
                case 1:
                    CustomCpi = 6;
                    break;
                default:
                    // Invalid
                    break;
            }
        }

        /// <summary>
        /// Set the combobox value and Advanced Options fields by examining
        /// custom CPI.  For any value other than 0 or 240, the code assumes Advanced
        /// Options is enabled.
        /// </summary>
        /// <param name="value"></param>
        public void ParseCustomCpi(byte value)
        {
            // Inverse of the SetCustomCpi table; for example, 254 sets SelectedCpi to 9, whose
            // setter then writes 254 back into CustomCpi. Bytes outside the table, such as 0 or
            // 240, leave SelectedCpi on its previous index.
            switch(value)
            {
                case 253:
                    SelectedCpi = 10;
                    break;
                case 254:
                    SelectedCpi = 9;
                    break;
                case 255:
                    SelectedCpi = 8;
                    break;
                case 7:
                    SelectedCpi = 7;
                    break;
                case 1:
                    SelectedCpi = 6;
                    break;
                case 2:
                    SelectedCpi = 5;
                    break;
                case 3:
                    SelectedCpi = 4;
                    break;
                case 4:
                    SelectedCpi = 3;
                    break;
                case 5:
                    SelectedCpi = 2;
                    break;
                case 6:
                    SelectedCpi = 1;
                    break;
            }

            // WriteCurrentConfig writes 0 when advanced options are off, so reading that value
            // back keeps AdvancedOptions off.
            if(value == 0 || value == 240)
            {
                AdvancedOptions = false;
            }
            else
            {
                AdvancedOptions = true;
            }
        }

        /// <summary>
        /// Reads the font state and default codepage from the printer.
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        public override async Task<AbstractActionResult> Refresh(ReliancePrinter printer)
        {
            // A null printer fails at once, without touching the device.
            if (printer == null)
            {
                return AbstractActionResult.Failure;
            }

            if (printer.ReQuery() != ReturnCode.SUCCESS)
            {
                return await Task.Factory.StartNew(
                    () => AbstractActionResult.Failure);
            }

            // ReadCurrentConfig reads through PrintManager.Printer, not through the printer
            // argument.
            var result = await ReadCurrentConfig() ? AbstractActionResult.Success : AbstractActionResult.Failure;
            Log.Info("Refresh font info: {0}", result.GetEnumName());
            return result;
        }

        /// <summary>
        /// Resets the font size selection and sends the current configuration.
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        public override async Task<AbstractActionResult> ApplyDefaultSettings(ReliancePrinter printer)
        {
            // reset to default values, then send
            cmbFontSizes.SelectedIndex = 0;
            // Only the font size is reset; the codepage selections, the scaling flag and the CPI
            // values are sent as they are currently shown.
            var result = await SendConfiguration(printer);
            Log.Info("Apply default font info: {0}", result.GetEnumName());
            return result == ReturnCode.SUCCESS ? AbstractActionResult.Success : AbstractActionResult.Failure;
        }

        private async Task<ReturnCode> SendConfiguration(ReliancePrinter printer, bool showDialog = true)
        {
            // Both the dialogs and the progress overlay need the main window to be a MetroWindow;
            // without one, or without a printer, nothing is sent.
            if (!(Application.Current.MainWindow is MetroWindow window) || printer == null)
            {
                return await Task.Factory.StartNew(() => ReturnCode.FAILURE);
            }

            var progress = new SafeProgressDialog
            {
                Title = Properties.Resources.STR_UPDATING,
                Message = Properties.Resources.DO_NOT_UNPLUG_PRINTER,
                ShowProgressBar = true
            };
            // The outer await finishes with the lambda's task rather than waiting for the dialog
            // to close, so the steps below run while the overlay stays up. Both returns after this
            // point close it with progress.Close.
            await Dispatcher.InvokeAsync(async () =>
            {
                await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(
                    Window.GetWindow(this),
                    progress,
                    MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow);
            });
            // A missing default closes the progress dialog opened above and reports FAILURE.
            var userChoice = CodepageMapList.FirstOrDefault(x => x.IsDefault);
            if (userChoice == null)
            {
                Log.Error("A default font must be selected");
                progress.Close(null);
                return ReturnCode.FAILURE;
            }

            // Collects the installed maps other than the default. The default is excluded here, so
            // it is never listed twice.
            var mapFiles = CodepageMapList
                .Where(x => !x.IsDefault && x.IsInstalled)
                .Select(x => x.Id)
                .ToList();

            // The default codepage always goes first, even if it is not marked installed. For
            // example, default A with B and C installed gives [A, B, C].
            mapFiles.Insert(0, userChoice.Id);

            Log.Info("Selected {0} codepage maps", mapFiles.Count);

            // The module ID, revision and integrity result feed the update check below and are
            // logged.
            var fontId = printer.GetFontModuleId();
            var fontRev = printer.GetFontModuleRev();
            var intOk = printer.IsFontIntegrityOkay();
            Log.Info("Font info: ID {0} Rev {1} Integrity Okay {2}",
                fontId, fontRev, intOk.GetEnumName());
            var result = ReturnCode.SUCCESS;
            {
                // Heuristics to see if the font module needs to be updated.
                // First, if there is at least one selected codepage map that
                // has a rev equal or greater than the printer, then update.
                // If the printer failed the font integrity check, update.
                if (CodepageMapList.Any(x => x.ModuleRequiresUpdate(fontId, fontRev)) || intOk != ReturnCode.SUCCESS)
                {
                    Log.Info("One or more codepage maps require an update font module");
                    // The progress dialog's monitor reports install progress; a failure here skips
                    // every later step.
                    result = await printer.InstallDefaultFontModule(progress.Monitor);
                    if (result != ReturnCode.SUCCESS)
                    {
                        // When showDialog is set, this specific error is shown and then followed
                        // by the generic save error at the end.
                        if (showDialog)
                        {
                            var message = string.Format(Properties.Resources.FMT_FONT_MODULE_UPDATE_ERR, result.GetEnumName());
                            ShowMessage(Properties.Resources.STR_ERROR, message);
                        }
                    }
                }
            }

            // Each later step runs only if every earlier one succeeded, so result holds the first
            // failing code.
            if (result == ReturnCode.SUCCESS)
            {
                result = await printer.InstallFontsAsync(mapFiles, progress.Monitor);
                Log.Info("Apply new font maps: {0}", result.GetEnumName());
            }

            if (result == ReturnCode.SUCCESS)
            {
                result = await WriteCurrentConfig();
                Log.Info("Apply new font info: {0}", result.GetEnumName());
            }

            if (result == ReturnCode.SUCCESS)
            {
                // Runs after the new maps and settings have been written, so that they are saved
                // with SaveRAMConfig.
                result = printer.SaveRAMConfig();
            }

            if (showDialog)
            {
                if (result == ReturnCode.SUCCESS)
                {
                    await window.ShowMessageAsync(Properties.Resources.STR_SUCCESS, Properties.Resources.SUCCESS_SAVED_SETTINGS);
                }
                else
                {
                    await window.ShowMessageAsync(Properties.Resources.STR_ERROR, Properties.Resources.ERROR_SAVED_SETTINGS);
                }
            }

            // Runs whatever the result, so failed attempts are recorded too.
            ReportTelemetry(printer);

            progress.Close(null);
            return result;
        }

        /// <summary>
        /// Builds a "FontConfig" performance record keyed by the serial number, or by an empty
        /// string when there is none, and adds the font module ID and revision, the installed
        /// codepages and the current font configuration.
        /// </summary>
        private static void ReportTelemetry(ReliancePrinter printer)
        {
            var versionId = printer.GetFontModuleId();
            var versionRev = printer.GetFontModuleRev();

            var telemetry = new PerformanceTracker("FontConfig", 
                string.IsNullOrEmpty(printer.SerialNumber) ? string.Empty : printer.SerialNumber);
            telemetry.AddProperty("font_module_rev", versionRev.ToString());
            telemetry.AddProperty("font_module_id", versionId.ToString());

            var codepages = printer.GetInstalledCodepages();
            // The codepage and configuration properties are added only when the printer returns
            // them.
            if (codepages != null)
            {
                telemetry.AddProperty("codepages", 
                    string.Join(",", codepages.Select(x => x.ToString()).ToArray()));
            }

            var info = printer.GetFontConfiguration();
            if (info != null)
            {
                telemetry.AddProperty("font_size", info.FontSize.GetEnumName());
                telemetry.AddProperty("font_which", info.FontWhich.ToString());
                telemetry.AddProperty("default_codepage", info.CodePage.ToString());
            }
        }

        /// <summary>
        /// Returns false when there is no printer, when integrity recovery fails or when the font
        /// configuration cannot be read; otherwise it fills every bound field and returns true.
        /// </summary>
        private async Task<bool> ReadCurrentConfig()
        {
            var printer = PrintManager.Printer;
            if (printer == null)
            {
                return false;
            }

            // A failed integrity check triggers reinstallation inside CheckFontIntegrity; only a
            // failed reinstall stops the read.
            if (!await CheckFontIntegrity(printer))
            {
                Log.Error("Failed to reinstall font module");
                return false;
            }

            var info = await printer.GetFontConfigurationAsync();
            if (info == null)
            {
                Log.Error("Failed to read font configuration");
                return false;
            }

            // Treats the FontSize enum value as the combo box index, so the enum order must match
            // the combo box items.
            cmbFontSizes.SelectedIndex = (int)info.FontSize;
            var installedCodepages = printer
                .GetInstalledCodepages()
                .ToList();

            CodepageMapList.Rebuild(info.CodePage, installedCodepages);
            // IndexOf gives -1 when the printer's default codepage is not among the installed
            // ones.
            SelectedCodepage = installedCodepages.IndexOf(info.CodePage);
            // Falls back to the first installed codepage, makes it the printer's default through
            // SetFontConfiguration and selects index 0. If nothing is installed, the index stays
            // -1.
            if (SelectedCodepage == -1 && installedCodepages.Count > 0)
            {
                var first = installedCodepages.First();
                info.CodePage = first;
                printer.SetFontConfiguration(info);
                SelectedCodepage = 0;
            }

            // Load the glyph scalar mode
            var mode = await printer.GetConfigurableAsync<RelianceScalarMode>(
                new EscPosFontScalingConfigurable());

            IsIdealScalingEnabled = mode == RelianceScalarMode.IDEAL;

            // Load the index and custom CPI
            var cpi = await printer.GetConfigurableAsync<byte>(
                new CustomCpiConfigurable());
            // The raw byte is kept even when ParseCustomCpi finds no matching index; for a byte in
            // its table, the SelectedCpi setter writes the same value again.
            CustomCpi = cpi;

            // Set index
            ParseCustomCpi(cpi);
            return true;
        }

        /// <summary>
        /// Programs the printer with the current font configuration.
        /// </summary>
        /// <returns></returns>
        private async Task<ReturnCode> WriteCurrentConfig()
        {
            // Returns INPUT_ERROR when no codepage is the default, FAILURE when the font text is
            // empty, and otherwise the result of the font configuration write. The scaling and CPI
            // results are only logged.
            var info = new FontConfiguration();
            var font = cmbFontSizes.SelectedValue;
            var userChoice = CodepageMapList.FirstOrDefault(x => x.IsDefault);
            if (userChoice == null)
            {
                Log.Error("No codepage is selected");
                return ReturnCode.INPUT_ERROR;
            }

            // With no selection, the first combo box item's text is used.
            var strFont = font == null ? cmbFontSizes.Items[0].ToString() : font.ToString();
            if (string.IsNullOrEmpty(strFont))
            {
                return ReturnCode.FAILURE;
            }

            // If the text does not parse as a byte, FontSize keeps its value from the new
            // FontConfiguration.
            if (byte.TryParse(strFont, out var fontNum))
            {
                info.FontSize = (RelianceFontSizes)fontNum;
            }

            // The default font is always written as 'A'.
            info.FontWhich = 'A';
            info.CodePage = (ushort) userChoice.Id;
            Log.Info("Programming font default: Size {0}, Codepage {1}", info.FontSize, info.CodePage);

            var scaling = IsIdealScalingEnabled ? RelianceScalarMode.IDEAL : RelianceScalarMode.PURE;
            var modeResult = await PrintManager.Printer.SetConfigurableAsync<RelianceScalarMode>(
                new EscPosFontScalingConfigurable
                {
                    Value = scaling,
                });

            Log.Info("Setting glyph scalar mode {0}: {1}", scaling, modeResult.GetEnumName());

            // The custom CPI byte is sent only in advanced mode; otherwise 0 is written, which
            // ParseCustomCpi later reads as advanced off.
            if(AdvancedOptions)
            {
                var advancedResult = await PrintManager.Printer.SetConfigurableAsync<byte>(
                    new CustomCpiConfigurable
                    {
                        Value = CustomCpi,
                    });
                Log.Info("Setting extra narrow mode {0}: {1}", AdvancedOptions, advancedResult.GetEnumName());
            }
            else
            {
                var advancedResult = await PrintManager.Printer.SetConfigurableAsync<byte>(
                    new CustomCpiConfigurable
                    {
                        Value = 0,
                    });
                Log.Info("Setting extra narrow mode {0}: {1}", AdvancedOptions, advancedResult.GetEnumName());
            }

            var result = await PrintManager.Printer.SetFontConfigurationAsync(info);

            return result;
        }

        /// <summary>
        /// Called after a grid checkbox or radio button click. It flips the clicked toggle back
        /// when no map or more than four maps are installed, and it moves the default to the first
        /// installed map when the selected default row is not installed.
        /// </summary>
        private void ValidateGridState(ToggleButton button)
        {
            if (button == null)
            {
                // no selected item
                return;
            }
            // The grid's selected row is taken as the row that was clicked.
            var selectedIndex = CodepageMapGrid.SelectedIndex;
            if (selectedIndex < 0 || selectedIndex >= CodepageMapList.Count)
            {
                Log.Error("Font codepage map - there are more rows that map entries");
                return;
            }

            var installedCt = CodepageMapList.Count(x => x.IsInstalled);
            if (installedCt <= 0)
            {
                // With zero maps installed, the clicked toggle is set back to checked and the
                // minimum message is shown; the checks below still run.
                button.IsChecked = true;
                ShowMessage(Properties.Resources.STR_ERROR, Properties.Resources.STR_CODEPAGE_MIN);
            }
            else if (installedCt > 4)
            {
                // Above four installed maps, the clicked toggle is unchecked and the maximum
                // message is shown.
                button.IsChecked = false;
                ShowMessage(Properties.Resources.STR_ERROR, Properties.Resources.STR_CODEPAGE_MAX);
            }

            var item = CodepageMapList[selectedIndex];
            // Only a row that is the default but not installed needs the default moved.
            if (item.IsInstalled || !item.IsDefault)
            {
                return;
            }

            var first = CodepageMapList.FirstOrDefault(x => x.IsInstalled);
            if (first == null)
            {
                return;
            }

            // For example, if the default row is uninstalled while another map is installed, that
            // first installed map becomes the default.
            first.IsDefault = true;
            ShowMessage(Properties.Resources.STR_ERROR, Properties.Resources.STR_CODEPAGE_INSTALLED_DEFAULT);
        }

        /// <summary>
        /// Returns NOT_READY when no printer is connected, otherwise the result of
        /// PrintInstalledFonts.
        /// </summary>
        private ReturnCode DoPrintTestFontPage()
        {
            var printer = PrintManager.Printer;
            if (printer != null)
            {
                return printer.PrintInstalledFonts();
            }

            Log.Warn("Not connected to printer, cannot test font and codepages");
            return ReturnCode.NOT_READY;
        }

        /// <summary>
        /// Reports font integrity errors; downloads the original font module.
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        private async Task<bool> CheckFontIntegrity(ReliancePrinter printer)
        {
            // Returns true at once when integrity is already fine, and false without repairing
            // anything when there is no printer or no MetroWindow to host the progress dialog.
            if (printer == null)
            {
                return false;
            }
            if (!(Application.Current.MainWindow is MetroWindow window))
            {
                return false;
            }

            if (printer.IsFontIntegrityOkay() == ReturnCode.SUCCESS)
            {
                return true;
            }

            Log.Info("Font is not okay, reprogramming font module");
            var progress = new SafeProgressDialog
            {
                Title = Properties.Resources.STR_UPDATING_FONT_MODULE,
                Message = Properties.Resources.DO_NOT_UNPLUG_PRINTER,
                ShowProgressBar = true
            };
            await Dispatcher.InvokeAsync(async () => await MahApps.Metro.SimpleChildWindow.ChildWindowManager.ShowChildWindowAsync(
                Window.GetWindow(window),
                progress,
                MahApps.Metro.SimpleChildWindow.ChildWindowManager.OverlayFillBehavior.FullWindow));

            // These two codepage IDs are installed before the module; this install's result is
            // ignored, and only the module install decides the return value.
            var ids = new List<int>() { 808, 1252 };
            await printer.InstallFontsAsync(ids, progress.Monitor);
            var result = await printer.InstallDefaultFontModule(progress.Monitor);
            progress.Close(null);
            // On success, the log shows a fresh integrity check instead of the install code.
            Log.Info(
                "Font recovery status: {0}",
                result != ReturnCode.SUCCESS
                    ? result.GetEnumName()
                    : printer.IsFontIntegrityOkay().GetEnumName());
            return result == ReturnCode.SUCCESS;
        }


        /// <summary>
        /// Shows the chosen map's comments and proof image; the preview label appears only when a
        /// proof path exists.
        /// </summary>
        private void CodepageMap_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            // A row that is not a CodepageListItem restores the generic help text and clears the
            // preview label.
            var addedItem = e.AddedItems[0] as CodepageListItem;
            if (addedItem == null)
            {
                AboutText = Properties.Resources.CONFIGURE_FONT_CPI_AND_CODEPAGE;
                PreviewText = string.Empty;
                return;
            }

            AboutText = addedItem.Comments;
            ProofImageUri = addedItem.ProofPath;
            PreviewText = string.IsNullOrEmpty(ProofImageUri) ? string.Empty : Properties.Resources.STR_PREVIEW;
        }

        /// <summary>
        /// Only a CheckBox sender is passed on to the grid validation.
        /// </summary>
        private void IsInstalledCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox button))
            {
                return; // must be an item selection
            }

            ValidateGridState(button);
        }

        /// <summary>
        /// Only a RadioButton sender is passed on to the grid validation.
        /// </summary>
        private void IsDefaultRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadioButton button))
            {
                return; // must be an item selection
            }

            ValidateGridState(button);
        }

        /// <summary>
        /// Sends the full configuration without its own dialogs, prints the installed fonts page
        /// only if that succeeds, and then shows one success or error message naming the failing
        /// code.
        /// </summary>
        private async void btnTest_Click(object sender, RoutedEventArgs e)
        {
            var printer = PrintManager.Printer;
            if (printer == null)
            {
                Log.Error("Printer not connected, cannot test codepage maps");
                return;
            }

            var result = await SendConfiguration(printer, false);
            if (result == ReturnCode.SUCCESS)
            {
                result = DoPrintTestFontPage();
            }

            if (result == ReturnCode.SUCCESS)
            {
                ShowMessage(Properties.Resources.STR_SUCCESS, Properties.Resources.STR_TEST_PAGE_OKAY);
            }
            else
            {
                ShowMessage(Properties.Resources.STR_ERROR, string.Format(Properties.Resources.FMT_TEST_PAGE_ERROR, result.GetEnumName()));
            }
        }
    }
}
