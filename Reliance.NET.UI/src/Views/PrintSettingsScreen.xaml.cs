/*
 * Shows the printer configuration settings that the connected printer's firmware supports, reads
 * their current values from the printer, and writes edited or default values back. Refresh,
 * ApplyVisibleSettings and ApplyDefaultSettings each rebuild the filtered list through
 * GetFirmwareSupportedCommands, bind it to SettingsList, then loop over the items and dispatch
 * each one through dynamic to the ReadValue, WriteValue or DefaultValue overload for its concrete
 * type. Both apply paths stop at the first failed write and call SaveRAMConfigAsync only after
 * every write succeeded. Selecting a list entry renders that setting's About text in AboutBlock,
 * with its keywords in bold.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZenvoVo.Core;
using MahApps.Metro.Controls.Dialogs;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;
using Reliance.NET.UI.Models;

namespace Reliance.NET.UI.Views
{
	/// <summary>
	/// Interaction logic for PrintSettingsScreen.xaml
	/// </summary>
	public partial class PrintSettingsScreen : AbstractScreen
	{
		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		public PrintSettingsScreen()
		{
			InitializeComponent();
			// Requests the first entry as selected; SelectionChanged fills the About panel from it
			// and returns early while the index stays negative.
			SettingsList.SelectedIndex = 0;
		}

		/// <summary>
		/// Static, so it is shared by every instance; it starts empty and is replaced only by
		/// GetFirmwareSupportedCommands when the firmware revision is not the default Revlev.
		/// </summary>
		public static IEnumerable<NewTicketAction> AvailableNewTicketActions { get; private set; } = new List<NewTicketAction>();

		public override string Title => Properties.Resources.TAB_PRINT_CONFIG;
		public override bool CanBeReadonly => true;

		/// <summary>
		/// A null printer or one in bootloader mode fails without touching the list. A read that
		/// returns false is only logged and the loop continues. Any exception ends the loop and
		/// returns Failure, and items read before it keep their new values.
		/// </summary>
		public override async Task<AbstractActionResult> Refresh(ReliancePrinter printer)
		{
			if (printer == null || printer.AppMode == RelianceAppModes.Bootloader)
				return AbstractActionResult.Failure;

			var firmwareSupported = GetFirmwareSupportedCommands(printer);
			// Materialises the possibly lazy filtered sequence once, so the bound list and the
			// loop below work on the same items.
			var settingItems = firmwareSupported as IList<IPrintSettingItem> ?? firmwareSupported.ToList();

			SettingsList.ItemsSource = settingItems;

			try
			{
				foreach (var eachItem in settingItems)
				{
					// The dynamic cast resolves the overload at run time from the item's concrete
					// type. An item type with no matching overload throws, and the catch below
					// turns that into Failure.
					var readResult = await ReadValue((dynamic)eachItem, printer);
					Log.Info($"Read config value for {eachItem.LabelText} to {eachItem.CurrentValue}: Success? {readResult}");

					if (!readResult)
						Log.Info($"Failed to read value for: {eachItem}");
				}
			}
			catch (System.Exception e)
			{
				Log.Error(e, $"Failed to read printer configuration");
				return AbstractActionResult.Failure;
			}

			return AbstractActionResult.Success;
		}

		/// <summary>
		/// Writes each item's current Value to the printer. On the first failed write it shows an
		/// error and returns; writes already sent stay sent, and SaveRAMConfigAsync is not called.
		/// </summary>
		public override async Task<AbstractActionResult> ApplyVisibleSettings(ReliancePrinter printer)
		{
			var mainWindow = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;

			if (printer == null || printer.AppMode == RelianceAppModes.Bootloader)
				return AbstractActionResult.Failure;

			var supportedCommands = GetFirmwareSupportedCommands(printer);
			var firmwareSupported = supportedCommands as IList<IPrintSettingItem> ?? supportedCommands.ToList();
			foreach (var eachItem in firmwareSupported)
			{
				var writeResult = await WriteValue((dynamic)eachItem, printer);

				Log.Info($"Set config value for {eachItem.LabelText} to {eachItem.CurrentValue}: Success? {writeResult}");

				if (!writeResult)
				{
					Log.Error($"!!!Failed to set: {eachItem.LabelText}");
					string formattedMessage = string.Format(Properties.Resources.FMT_FAILED_TO_SET, eachItem.LabelText);

					await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(mainWindow, Properties.Resources.STR_ERROR, formattedMessage);

					return AbstractActionResult.Failure;
				}
			}

			// Update entire list so that values get binded properly
			SettingsList.ItemsSource = firmwareSupported;

			// Reached only when every write returned true.
			var commandResult = await printer.SaveRAMConfigAsync();

			// Re-reads all values before the result dialog, whatever the save returned; Refresh's
			// own result is ignored.
			await Refresh(printer);

			if (commandResult == ReturnCode.SUCCESS)
			{
				await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(mainWindow, Properties.Resources.STR_SUCCESS, Properties.Resources.SUCCESS_SAVED_SETTINGS);
				return AbstractActionResult.Success;
			}
			else
			{
				await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(mainWindow, Properties.Resources.STR_ERROR, Properties.Resources.ERROR_SAVED_SETTINGS);

				return AbstractActionResult.Failure;
			}
		}

		/// <summary>
		/// Resets each item's Value to its DefaultValue and writes it, binding the list before the
		/// loop. Unlike ApplyVisibleSettings there is no Refresh afterwards, and exceptions from
		/// the writes are not caught here.
		/// </summary>
		public override async Task<AbstractActionResult> ApplyDefaultSettings(ReliancePrinter printer)
		{
			var mainWindow = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;

			if (printer == null || printer.AppMode == RelianceAppModes.Bootloader)
				return AbstractActionResult.Failure;

			var supportedCommands = GetFirmwareSupportedCommands(printer);
			var firmwareSupported = supportedCommands as IList<IPrintSettingItem> ?? supportedCommands.ToList();

			SettingsList.ItemsSource = firmwareSupported;

			foreach (var eachItem in firmwareSupported)
			{
				var writeResult = await DefaultValue((dynamic)eachItem, printer);

				Log.Info($"Set config value for {eachItem.LabelText} to {eachItem.CurrentValue}: Success? {writeResult}");

				if (!writeResult)
				{
					Log.Error($"!!!Failed to set: {eachItem.LabelText}");
					string formattedMessage = string.Format(Properties.Resources.FMT_FAILED_TO_SET, eachItem.LabelText);

					await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(mainWindow, Properties.Resources.STR_ERROR, formattedMessage);

					return AbstractActionResult.Failure;
				}
			}

			// Saves only after every default was written; a failed write returns earlier with its
			// own error dialog.
			var commandResult = await printer.SaveRAMConfigAsync();

			if (commandResult == ReturnCode.SUCCESS)
			{
				await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(mainWindow, Properties.Resources.STR_SUCCESS, Properties.Resources.SUCCESS_RESTORE_DEFAULTS);
				return AbstractActionResult.Success;
			}
			else
			{
				await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(mainWindow, Properties.Resources.STR_ERROR, Properties.Resources.ERROR_RESTORE_DEFAULTS);
				return AbstractActionResult.Failure;
			}
		}

		/// <summary>
		/// Rebuilds the About text word by word from the selected setting.
		/// </summary>
		private void SettingsList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// The index is -1 when nothing is selected, for example after ItemsSource is replaced.
			if (SettingsList.SelectedIndex < 0)
				return;

			// The bound list may be filtered by firmware support, so the item is taken from it.
			var selectedItem = (IPrintSettingItem)SettingsList.SelectedItem;

			AboutBlock.Inlines.Clear();

			var stringComparator = new StringCompareIgnoreSpaceAndCase();
			// Split() with no arguments splits on whitespace. A token that starts with the two
			// characters backslash and n adds a blank line, and every such pair is stripped from
			// the token. Words found in Keywords under StringCompareIgnoreSpaceAndCase are bold.
			// For example, About "Sets speed \nDefault fast" with keyword "speed" gives "Sets ",
			// bold "speed ", a blank line, then "Default " and "fast ". Two spaces in a row yield
			// an empty token, which adds a single space.
			foreach (var eachWord in selectedItem.About.Split())
			{
				var wordToAdd = eachWord;
				if (wordToAdd.StartsWith(@"\n"))
				{
					AboutBlock.Inlines.Add("\n\n");
					wordToAdd = wordToAdd.Replace(@"\n", "");
				}

				if (selectedItem.Keywords.Contains(wordToAdd, stringComparator))
				{
					AboutBlock.Inlines.Add(new System.Windows.Documents.Run(wordToAdd + " ")
					{
						FontWeight = FontWeights.Bold
					});
				}
				else
				{
					AboutBlock.Inlines.Add(wordToAdd + " ");
				}
			}
		}

		/// <summary>
		/// Resizes the two grid columns once the screen is loaded, skipping the designer and a
		/// screen that is not yet inside a window.
		/// </summary>
		private void AbstractScreen_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
				return;

			var containingWindow = Window.GetWindow(this);

			if (containingWindow == null)
				return;

			// The About column gets a quarter of the window width, capped at 200. With a 600-wide
			// window and 500 across both columns, About gets 150 and data gets 350. Both become
			// star weights, so the ratio holds on resize.
			var aboutWidth = Math.Min(200, containingWindow.ActualWidth / 4);
			var dataWidth = colAbout.ActualWidth + colData.ActualWidth;

			// A combined width of zero means the columns are not laid out yet, so nothing is
			// changed.
			if (Math.Abs(dataWidth) < 0.001)
				return;

			colAbout.Width = new GridLength(aboutWidth, GridUnitType.Star);
			colData.Width = new GridLength(dataWidth - aboutWidth, GridUnitType.Star);
		}

		/// <summary>
		/// The overloads for each item type share one pattern. ReadValue stores the getter's result
		/// and always returns true. WriteValue returns whatever the setter returns. DefaultValue
		/// sets Value to DefaultValue first, so the item shows the default even when the write then
		/// fails.
		/// </summary>
		private async Task<bool> ReadValue(NumericRangePrintSettingItem item, ReliancePrinter printer)
		{
			item.Value = await item.SettingGetter.Invoke(printer);
			return true;
		}
		private async Task<bool> WriteValue(NumericRangePrintSettingItem item, ReliancePrinter printer) { return await item.SettingSetter.Invoke(printer, item.Value); }
		private async Task<bool> DefaultValue(NumericRangePrintSettingItem item, ReliancePrinter printer)
		{
			item.Value = item.DefaultValue;
			return await WriteValue(item, printer);
		}

		private async Task<bool> ReadValue(TogglePrintSettingItem item, ReliancePrinter printer)
		{
			item.Value = await item.SettingGetter.Invoke(printer);
			return true;
		}
		private async Task<bool> WriteValue(TogglePrintSettingItem item, ReliancePrinter printer) { return await item.SettingSetter.Invoke(printer, item.Value); }
		private async Task<bool> DefaultValue(TogglePrintSettingItem item, ReliancePrinter printer)
		{
			item.Value = item.DefaultValue;
			return await WriteValue(item, printer);
		}

		private async Task<bool> ReadValue(XAMLComboEjector item, ReliancePrinter printer)
		{
			item.Value = await item.SettingGetter.Invoke(printer);
			return true;
		}
		private async Task<bool> WriteValue(XAMLComboEjector item, ReliancePrinter printer) { return await item.SettingSetter.Invoke(printer, item.Value); }
		private async Task<bool> DefaultValue(XAMLComboEjector item, ReliancePrinter printer)
		{
			item.Value = item.DefaultValue;
			return await WriteValue(item, printer);
		}

		private async Task<bool> ReadValue(XAMLComboNewTicketAction item, ReliancePrinter printer)
		{
			item.Value = await item.SettingGetter.Invoke(printer);
			return true;
		}
		private async Task<bool> WriteValue(XAMLComboNewTicketAction item, ReliancePrinter printer) { return await item.SettingSetter.Invoke(printer, item.Value); }
		private async Task<bool> DefaultValue(XAMLComboNewTicketAction item, ReliancePrinter printer)
		{
			item.Value = item.DefaultValue;
			return await WriteValue(item, printer);
		}

		private async Task<bool> ReadValue(XAMLComboPrintQuality item, ReliancePrinter printer)
		{
			item.Value = await item.SettingGetter.Invoke(printer);
			return true;
		}
		private async Task<bool> WriteValue(XAMLComboPrintQuality item, ReliancePrinter printer) { return await item.SettingSetter.Invoke(printer, item.Value); }
		private async Task<bool> DefaultValue(XAMLComboPrintQuality item, ReliancePrinter printer)
		{
			item.Value = item.DefaultValue;
			return await WriteValue(item, printer);
		}

		private async Task<bool> ReadValue(XAMLComboPaperSize item, ReliancePrinter printer)
		{
			item.Value = await item.SettingGetter.Invoke(printer);
			return true;
		}
		private async Task<bool> WriteValue(XAMLComboPaperSize item, ReliancePrinter printer) { return await item.SettingSetter.Invoke(printer, item.Value); }
		private async Task<bool> DefaultValue(XAMLComboPaperSize item, ReliancePrinter printer)
		{
			item.Value = item.DefaultValue;
			return await WriteValue(item, printer);
		}

		private async Task<bool> ReadValue(XAMLComboTicketTimeoutAction item, ReliancePrinter printer)
		{
			item.Value = await item.SettingGetter.Invoke(printer);
			return true;
		}
		private async Task<bool> WriteValue(XAMLComboTicketTimeoutAction item, ReliancePrinter printer) { return await item.SettingSetter.Invoke(printer, item.Value); }
		private async Task<bool> DefaultValue(XAMLComboTicketTimeoutAction item, ReliancePrinter printer)
		{
			item.Value = item.DefaultValue;
			return await WriteValue(item, printer);
		}

		private async Task<bool> ReadValue(XAMLComboDotlineInches item, ReliancePrinter printer)
		{
			item.Value = await item.SettingGetter.Invoke(printer);
			return true;
		}
		private async Task<bool> WriteValue(XAMLComboDotlineInches item, ReliancePrinter printer) { return await item.SettingSetter.Invoke(printer, item.Value); }
		private async Task<bool> DefaultValue(XAMLComboDotlineInches item, ReliancePrinter printer)
		{
			item.Value = item.DefaultValue;
			return await WriteValue(item, printer);
		}

		public override bool ShowDefaultButton => true;
		public override bool ShowApplyButton => true;
		public override bool ShowRefreshButton => true;

		/// <summary>
		/// A null printer gives an empty list. A firmware revision equal to the default Revlev
		/// returns every setting unfiltered and leaves AvailableNewTicketActions unchanged.
		/// </summary>
		private static IEnumerable<IPrintSettingItem> GetFirmwareSupportedCommands(ReliancePrinter printer)
		{
			if (printer == null)
				return Enumerable.Empty<IPrintSettingItem>();
			var fwVersion = printer.GetFirmwareRevision();

			if (fwVersion == new Revlev())
				return PrintSettingItems.AllSettings;

			// Runs as a side effect of each Refresh or apply call, replacing the shared list of
			// new-ticket actions for this firmware.
			AvailableNewTicketActions = VersionMap.GetSupportedNewTicketActions(fwVersion);
			// Keeps settings whose MinRevision is at or below the firmware revision. The result is
			// a lazy query, which callers materialise once.
			return PrintSettingItems.AllSettings.Where(x => x.MinRevision.CompareTo(fwVersion) <= 0);
		}
	}
}
