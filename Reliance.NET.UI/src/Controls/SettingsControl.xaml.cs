/*
 * Handles the settings child window buttons. Apply saves the current settings, Default resets and
 * saves them, and Close only closes the window. The de-duplicate button removes duplicate printers
 * on a background task behind a progress dialog shown on the main window.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using Reliance.NET.UI.Properties;

namespace Reliance.NET.UI.Controls
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : ChildWindow
    {
        public SettingsControl()
        {
            InitializeComponent();
        }

        private async void btnDeDuplicate_Click(object sender, RoutedEventArgs e)
        {
            MahApps.Metro.Controls.MetroWindow window = Application.Current.MainWindow as MahApps.Metro.Controls.MetroWindow;

            // The negative button becomes the way to dismiss the dialog once it is made cancelable
            // at the end.
            var settings = new MetroDialogSettings() { NegativeButtonText = Properties.Resources.STR_OKAY };
            var waiting = await window.ShowProgressAsync(Properties.Resources.STR_WORKING, Properties.Resources.STR_PLEASE_WAIT, settings: settings);

            waiting.SetIndeterminate();

            // The cleanup runs on a worker task so the UI keeps responding. Its returned count
            // decides which message is shown.
            int count = await Task.Factory.StartNew<int>(
                WindowsServiceEx.CleanOutReliancePrinters
                );

            string title;
            string message;
            if (count > 0)
            {
                title = Properties.Resources.STR_INFORMATION;
                message = string.Format(Properties.Resources.FMT_DUPLICATE_PRINTER_COUNT, count);
            }
            else  
            {
                title = Properties.Resources.STR_INFORMATION;
                message = Properties.Resources.NO_DUPLICATE_PRINTERS_FOUND;
            }

            // The same dialog is reused to show the result, with the progress bar set to full
            // instead of indeterminate.
            waiting.SetTitle(title);
            waiting.SetProgress(1.0);
            waiting.SetMessage(message);
            waiting.SetCancelable(true);

            // Pressing the button closes the dialog. Until then it stays open.
            waiting.Canceled += async (s, e1) => await waiting.CloseAsync();
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            // Reset restores the defaults in memory only, and Save then persists them.
            Settings.Default.Reset();
            Settings.Default.Save();

            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.Save();

            Close();
        }
    }
}
