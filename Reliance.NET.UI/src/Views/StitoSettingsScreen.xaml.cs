/*
 * Presents a settings screen for STITO ticket parsing on a Reliance printer: a global enable flag,
 * a case-sensitivity flag, three force-disable keywords and three ticket template layouts. These
 * are exposed as bindable properties, with the screen acting as its own data context. Every
 * property write goes through SetField, which raises change notification and marks the screen
 * dirty, and each layout's LayoutChanged event does the same. Refresh reads the values from the
 * printer, while ApplyVisibleSettings writes them back after first switching the printer's Sentry
 * payout parsing to the STITO mode; ApplyDefaultSettings resets only the screen. The same values
 * can be exported to or imported from a JSON file through StitoTabSettings, with SetLayoutFields
 * and CreateTemplate copying between layouts and templates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;
using Reliance.NET.UI.Controls;
using Reliance.NET.UI.Models;

namespace Reliance.NET.UI.Views
{
	public partial class StitoSettingsScreen : AbstractScreen, INotifyPropertyChanged
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		private int _selectedTicket = 0; // Tab index 0 = Ticket 1
		private bool _enableParsing = false; // Default off
		private bool _caseSensitive = false; // Default off
		/// <summary>
		/// Set true by any change made through SetField or by a layout edit, and cleared only after
		/// a successful Refresh or Apply.
		/// </summary>
		private bool _isDirty = false;
		
		public override string Title => "STITO";
		
		public bool IsDirty
		{
			get => _isDirty;
			set => SetField(ref _isDirty, value);
		}
		
		public bool EnableParsing
		{
			get => _enableParsing;
			set
			{
				// The first layout is switched on whenever true is assigned while every layout is
				// off, so enabling parsing never leaves every template off.
				SetField(ref _enableParsing, value);
				
				// When enabled, ensure the first ticket layout is also enabled
				if (value && !StitoTicketLayouts.Any(x => x.LayoutEnabled))
				{
					StitoTicketLayouts[0].LayoutEnabled = true;
				}
			}
		}
		
		public bool CaseSensitive
		{
			get => _caseSensitive;
			set => SetField(ref _caseSensitive, value);
		}
		
		private string _forceDisableKeyword1 = string.Empty;
		public string ForceDisableKeyword1
		{
			get => _forceDisableKeyword1;
			set => SetField(ref _forceDisableKeyword1, value);
		}
		
		private string _forceDisableKeyword2 = string.Empty;
		public string ForceDisableKeyword2
		{
			get => _forceDisableKeyword2;
			set => SetField(ref _forceDisableKeyword2, value);
		}
		
		private string _forceDisableKeyword3 = string.Empty;
		public string ForceDisableKeyword3
		{
			get => _forceDisableKeyword3;
			set => SetField(ref _forceDisableKeyword3, value);
		}
		
	/// <summary>
	/// The constructor fills this with exactly three layouts, and Refresh, Apply, file load and
	/// file save index positions 0 to 2 directly, so the count must stay three.
	/// </summary>
	public ObservableCollection<StitoTicketLayout> StitoTicketLayouts { get; set; } = new ObservableCollection<StitoTicketLayout>();
		
		public StitoSettingsScreen()
		{
			InitializeComponent();
			DataContext = this;
			MinimumVersion = new Revlev("1.62.0");
			
			// Initialize 3 ticket layouts
			for (int i = 0; i < 3; i++)
			{
				StitoTicketLayout layout = new StitoTicketLayout
				{
					TabIndex = i,
					TabName = string.Format("Template {0}", (i + 1).ToString())
				};
			// Edits inside a layout don't pass through this screen's SetField, so this handler is
			// what marks the screen dirty for them.
			layout.LayoutChanged += (s, e) =>
			{
				IsDirty = true;
			};
				StitoTicketLayouts.Add(layout);
			}
		}
		
		/// <summary>
		/// Shows a sample ticket image from the application's pack resources in a modal 800 by 700
		/// window, scaled uniformly; ShowDialog blocks until the window is closed.
		/// </summary>
		private void OpenExampleTicket(object sender, RoutedEventArgs e)
		{
			// Open popup window with example ticket image
			Window popup = new Window
			{
				Title = "Example STITO Ticket",
				Width = 800,
				Height = 700,
				Content = new System.Windows.Controls.Image
				{
					Source = new BitmapImage(new Uri("pack://application:,,,/Reliance.NET.UI;component/Resources/stito_example_ticket.png")),
					Stretch = Stretch.Uniform
				}
			};
			popup.ShowDialog();
		}
		
		private void OpenFromFile(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
			{
				Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
				Title = "Open STITO Configuration"
			};
			
			if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					var json = System.IO.File.ReadAllText(openFileDialog.FileName);
					// A null parse result is turned into an exception so it reaches the same catch
					// and error message as a read or format failure; any exception thrown while
					// copying values below ends up there too.
					var config = StitoTabSettings.FromJson(json) ?? throw new Exception("Failed to parse STITO configuration from file.");
					
					// Each assignment goes through a property setter, so a successful load marks
					// the screen dirty and the values still have to be applied to reach the
					// printer. EnableParsing is assigned before the layouts, so if it switches on
					// layout 1 because all layouts were off, the file's own LayoutEnabled values
					// then override that.
					EnableParsing = config.IsEnabled;
					CaseSensitive = config.CaseSensitive;
					ForceDisableKeyword1 = config.DisableKeyword1;
					ForceDisableKeyword2 = config.DisableKeyword2;
					ForceDisableKeyword3 = config.DisableKeyword3;
					
					SetLayoutFields(StitoTicketLayouts[0], config.Layout1);
					SetLayoutFields(StitoTicketLayouts[1], config.Layout2);
					SetLayoutFields(StitoTicketLayouts[2], config.Layout3);
					
					// Raises a change notice for the collection property itself; the collection
					// instance is unchanged, only the layouts' own fields changed.
					OnPropertyChanged("StitoTicketLayouts");
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error loading STITO configuration from file");
					ShowErrorMessage("Failed to load STITO configuration from file.");
				}
			}
		}
		
		/// <summary>
		/// Reads the global settings, the three disable keywords and each layout's data, and only
		/// then copies the values into the properties. Because those setters mark the screen dirty,
		/// IsDirty is cleared at the end; if an exception is caught, Failure is returned and the
		/// dirty flag is not cleared.
		/// </summary>
		public override async Task<AbstractActionResult> Refresh(ReliancePrinter printer)
		{
			// Load global settings
			var globalConfig = await printer.GetConfigurableAsync(new StitoGlobalConfigurable());
			try
			{
				// The Index in each request selects which of the three keyword slots, 0 to 2, is
				// read.
				var disable0 = await printer.GetConfigurableAsync(new DisableKeywordConfigurable { Value = new DisableKeywordConfiguration { Index = 0, Keyword = new Field() } });
				var disable1 = await printer.GetConfigurableAsync(new DisableKeywordConfigurable { Value = new DisableKeywordConfiguration { Index = 1, Keyword = new Field() } });
				var disable2 = await printer.GetConfigurableAsync(new DisableKeywordConfigurable { Value = new DisableKeywordConfiguration { Index = 2, Keyword = new Field() } });
				
				// Load ticket layouts
				foreach (var layout in StitoTicketLayouts)
				{
					await layout.GetData(printer);
				}
				
				// Update UI
				EnableParsing = globalConfig.EnableParsing;
				CaseSensitive = globalConfig.CaseSensitive;
				ForceDisableKeyword1 = disable0.Keyword.Value;
				ForceDisableKeyword2 = disable1.Keyword.Value;
				ForceDisableKeyword3 = disable2.Keyword.Value;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error loading STITO settings");
				return AbstractActionResult.Failure;
			}
			
			IsDirty = false;
			return AbstractActionResult.Success;
		}
		
		/// <summary>
		/// Changes only the on-screen values; nothing is sent to the printer until Apply, which is
		/// why the screen is left dirty.
		/// </summary>
		public override Task<AbstractActionResult> ApplyDefaultSettings(ReliancePrinter printer)
		{
			// Reset to defaults
			EnableParsing = true;
			CaseSensitive = false; // Default off
			ForceDisableKeyword1 = string.Empty;
			ForceDisableKeyword2 = string.Empty;
			ForceDisableKeyword3 = string.Empty;
			
			foreach (var layout in StitoTicketLayouts)
			{
				layout.ResetToDefaults();
			}
			
			IsDirty = true;
			return Task.FromResult(AbstractActionResult.Success);
		}
		
		/// <summary>
		/// Returns Failure without writing anything when there is no printer or it is in the
		/// nonfunctional mode.
		/// </summary>
		public override async Task<AbstractActionResult> ApplyVisibleSettings(ReliancePrinter printer)
		{
		var window = System.Windows.Application.Current.MainWindow as MetroWindow;
		if (printer == null || printer.AppMode == RelianceAppModes.Nonfunctional)
		{
			return AbstractActionResult.Failure;
		}
		
		// Explicitly set Sentry configuration to use STITO mode (mode 5)
		var sentryConfig = new SentryPayoutConfig
		{
			Mode = SentryPayoutParsingModes.Stito
		};
		// The Sentry mode is written first, and a failure there stops the method before any STITO
		// value is sent.
		var sentryConfigurable = new SentryPayoutConfigurable { Value = sentryConfig };
		var sentryResult = await printer.SetConfigurableAsync(sentryConfigurable);
		if (sentryResult != ZenvoVo.Core.ReturnCode.Success)
		{
			await window.ShowMessageAsync("Error", "Failed to set Sentry configuration for STITO. Please ensure the printer has Sentry Firmware installed.");
			return AbstractActionResult.Failure;
		}
		
		// Each write adds a label and a success flag; later writes are still attempted after a
		// failure, so the message can list every failing item.
		var results = new List<Tuple<string, bool>>();
		
		// Apply global config
		var globalConfig = new StitoGlobalConfigurable
		{
			Value = new GlobalStitoSettings
			{
				EnableParsing = EnableParsing,
				CaseSensitive = CaseSensitive
			}
		};
		results.Add(new Tuple<string, bool>("Global Config", await printer.SetConfigurableAsync(globalConfig) == ZenvoVo.Core.ReturnCode.Success));
		
		// Apply disable keywords
		var disableKeywords = new[] { ForceDisableKeyword1, ForceDisableKeyword2, ForceDisableKeyword3 }
			.Select((keyword, index) => new DisableKeywordConfigurable 
			{ 
				Value = new DisableKeywordConfiguration 
				{ 
					Index = index, 
					Keyword = new Field { Value = keyword }
				}
			})
			.ToList();
		
		// disableKeywords holds one request per keyword, and Select's index gives slots 0, 1 and
		// 2, the same slots Refresh reads.
		results.Add(new Tuple<string, bool>("Disable 1", await printer.SetConfigurableAsync(disableKeywords[0]) == ZenvoVo.Core.ReturnCode.Success));
		results.Add(new Tuple<string, bool>("Disable 2", await printer.SetConfigurableAsync(disableKeywords[1]) == ZenvoVo.Core.ReturnCode.Success));
		results.Add(new Tuple<string, bool>("Disable 3", await printer.SetConfigurableAsync(disableKeywords[2]) == ZenvoVo.Core.ReturnCode.Success));
		
		// Apply ticket layouts
		var template1Results = await StitoTicketLayouts[0].Save(printer);
		var template2Results = await StitoTicketLayouts[1].Save(printer);
		var template3Results = await StitoTicketLayouts[2].Save(printer);
		
		// Each layout's Save returns its own labelled results, which are merged into the shared
		// list in template order.
		var templateResults = new List<Tuple<string, bool>>();
		templateResults.AddRange(template1Results);
		templateResults.AddRange(template2Results);
		templateResults.AddRange(template3Results);
		results.AddRange(templateResults);
		
		// For example, if only Disable 2 and one template entry fail, the message lists those two
		// labels, Failure is returned and IsDirty stays true.
		if (results.Any(r => !r.Item2))
		{
			var failures = results.Where(r => !r.Item2).Select(r => r.Item1).ToList();
			var message = "Failed to apply the following STITO settings:\n\n" + string.Join("\n", failures);
			await window.ShowMessageAsync("Error", message);
			return AbstractActionResult.Failure;
		}
		
		// On full success the dirty flag is cleared and the values are read back from the printer,
		// so the screen shows what the printer now holds.
		IsDirty = false;
		
		// Refresh to confirm values
		await Refresh(printer);
		
		return AbstractActionResult.Success;
	}
		
		/// <summary>
		/// Builds a StitoTabSettings snapshot of the current properties and the three layouts and
		/// writes its JSON to the chosen path, replacing any existing file; errors are logged and
		/// shown rather than thrown.
		/// </summary>
		private void SaveToFile(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
			{
				Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
				Title = "Save STITO Configuration"
			};
			
			if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					StitoTabSettings config = new StitoTabSettings
					{
						IsEnabled = EnableParsing,
						CaseSensitive = CaseSensitive,
						DisableKeyword1 = ForceDisableKeyword1,
						DisableKeyword2 = ForceDisableKeyword2,
						DisableKeyword3 = ForceDisableKeyword3,
						Layout1 = CreateTemplate(StitoTicketLayouts[0]),
						Layout2 = CreateTemplate(StitoTicketLayouts[1]),
						Layout3 = CreateTemplate(StitoTicketLayouts[2])
					};
					
					var json = config.ToJson();
					System.IO.File.WriteAllText(saveFileDialog.FileName, json);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error saving STITO configuration to file");
					ShowErrorMessage("Failed to save STITO configuration to file.");
				}
			}
		}
		
		/// <summary>
		/// Null strings in the template become empty strings, so the bound layout fields never hold
		/// null.
		/// </summary>
		private void SetLayoutFields(StitoTicketLayout layout, StitoTemplate template)
		{
			layout.SentryKeyword = template.SentryKeyword ?? string.Empty;
			layout.Field1 = template.Field1 ?? string.Empty;
			layout.Field2 = template.Field2 ?? string.Empty;
			layout.Field3 = template.Field3 ?? string.Empty;
			layout.Field4 = template.Field4 ?? string.Empty;
			layout.Field5 = template.Field5 ?? string.Empty;
			layout.Field6 = template.Field6 ?? string.Empty;
			layout.Field7 = template.Field7 ?? string.Empty;
			layout.Field8 = template.Field8 ?? string.Empty;
			layout.LayoutEnabled = template.LayoutEnabled;
		}
		
		/// <summary>
		/// The inverse of SetLayoutFields, which also carries each layout's tab index and name into
		/// the file.
		/// </summary>
		private StitoTemplate CreateTemplate(StitoTicketLayout layout)
		{
			return new StitoTemplate
			{
				TabIndex = layout.TabIndex,
				TabName = layout.TabName,
				SentryKeyword = layout.SentryKeyword,
				Field1 = layout.Field1,
				Field2 = layout.Field2,
				Field3 = layout.Field3,
				Field4 = layout.Field4,
				Field5 = layout.Field5,
				Field6 = layout.Field6,
				Field7 = layout.Field7,
				Field8 = layout.Field8,
				LayoutEnabled = layout.LayoutEnabled
			};
		}
		
		/// <summary>
		/// Does nothing when the main window is not a MetroWindow; the dialog task is started but
		/// not awaited because the callers are synchronous event handlers.
		/// </summary>
		private void ShowErrorMessage(string message)
		{
			var window = System.Windows.Application.Current.MainWindow as MetroWindow;
			if (window == null) return;
			
			_ = window.ShowMessageAsync("Error", message);
		}
		
		/// <summary>
		/// Tells the base screen that it may be shown read-only and that the Default, Apply and
		/// Refresh buttons are all shown.
		/// </summary>
		public override bool CanBeReadonly => true;
		public override bool ShowDefaultButton => true;
		public override bool ShowApplyButton => true;
		public override bool ShowRefreshButton => true;

		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		
		/// <summary>
		/// Returns false and raises nothing when the new value equals the old one under the default
		/// comparer, so re-assigning the same value neither notifies nor dirties. IsDirty is
		/// excluded from the dirty step because otherwise setting it to false would immediately set
		/// it back to true, and the flag could never be cleared.
		/// </summary>
		protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			OnPropertyChanged(propertyName);
			
			// Only mark as dirty for non-internal properties
			if (propertyName != nameof(IsDirty))
			{
				IsDirty = true;
			}
			
			return true;
		}
	}
}
