/*
 * Shows the connected printer's health as an image and a text list of problems. Refresh re-queries
 * the printer, switches the image between the wireframe (no printer) and the full frame, and
 * builds ErrorCodes from the set error flags plus a paper check, using the fully-operational text
 * when nothing is wrong. Clicking the banner opens a web page through the shell.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AutoUpdaterDotNET;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Imaging;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Calibration;
using Reliance.NET.UI.Properties;
using Extensions = ZenvoVo.Core.Extensions;
using System.Windows.Controls;

namespace Reliance.NET.UI.Views
{
    public partial class HomeStatusScreen
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        private string mErrorCodes = string.Empty;

        /// <summary>
        /// Registered as a dependency property, so bindings see ImageUri changes without
        /// NotifyPropertyChanged, unlike ErrorCodes.
        /// </summary>
        public static readonly DependencyProperty ImageUriProperty =
            DependencyProperty.Register("ImageUri", typeof(string), typeof(HomeStatusScreen));

        private static readonly string relianceWireFrame = "pack://application:,,,/Resources/reliance_wireframe.png";
        private static readonly string relianceFullFrame = "pack://application:,,,/Resources/reliance_fullframe.png";
        public string SentryImageUri { get; } = "pack://application:,,,/Resources/sentry-security-module.png"; 

        public HomeStatusScreen()
        {
            InitializeComponent();
            // The XAML binds to this instance's own properties, such as ImageUri, ErrorCodes and
            // SentryImageUri.
            DataContext = this;
            ImageUri = relianceWireFrame;
        }

        public override string Title => Properties.Resources.TAB_HOME;

        public string ErrorCodes
        {
            get => mErrorCodes;
            set
            {
                mErrorCodes = value;
                NotifyPropertyChanged("ErrorCodes");
            }
        }

        public override async Task<AbstractActionResult> Refresh(ReliancePrinter printer)
        {
            if (printer == null)
            {
                ImageUri = relianceWireFrame;
                return await Task.Factory.StartNew(() => AbstractActionResult.NoAction);
            }

            // A failed requery or missing status returns Failure before the image is switched, so
            // the screen keeps its previous image and text.
            if (printer.ReQuery() != ZenvoVo.Core.ReturnCode.Success || printer.PrinterStatus == null)
            {
                Log.Error("Failed to requery printer");
                return AbstractActionResult.Failure;
            }

            ImageUri = relianceFullFrame;

            // When the boot id reads "Bootloader", no status flags are examined and the screen
            // reports fully operational.
            if (printer.BootId.Equals("Bootloader"))
            {
                ErrorCodes = Properties.Resources.STR_FULLY_OPERATIONAL;
                return await Task.Factory.StartNew(() => AbstractActionResult.NoAction);
            }


            // Each set error flag becomes its enum name on its own line; for example, two flags
            // set plus missing paper give three lines.
            var errorList = printer.PrinterStatus.PrinterErrors.GetFlags().Select(x => x.GetEnumName())
                .ToList();

            // A sensor status without the Note flag is treated as no paper present.
            if (!printer.PrinterStatus.SensorStatus.HasFlag(SensorStatuses.Note))
            {
                errorList.Add("Paper Missing");
            }

            ErrorCodes = string.Join("\n", errorList);

            // Empty only when no error flag is set and the paper check passed.
            if (string.IsNullOrEmpty(ErrorCodes))
            {
                ErrorCodes = Properties.Resources.STR_FULLY_OPERATIONAL;
            }

            return await Task.Factory.StartNew(() => AbstractActionResult.Success);
        }

        public override bool ShowDefaultButton => false;

        public override bool ShowApplyButton => false;

        public override bool ShowRefreshButton => true;

        public string ImageUri
        {
            get => (string)GetValue(ImageUriProperty);
            set => SetValue(ImageUriProperty, value);
        }

        private void SentryBanner_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the operating system open the address in its default
                // handler; any failure is only logged, so the click never throws.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example/products/sentry-security-module") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception thrown attempting to open Sentry web page.");
            }
        }
    }
}
