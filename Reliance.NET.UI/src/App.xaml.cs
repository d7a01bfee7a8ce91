using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using Reliance.NET.UI.Properties;

namespace Reliance.NET.UI
{
    /// <summary>
    /// Program start: sets up the working folders and the log, then shows the main window. Start
    /// options are read by MainWindow itself (CLIOptionParser).
    /// </summary>
    public partial class App : Application
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Per-user folder that holds the log file; "Show Logs" opens it.
        /// </summary>
        public static string RelianceToolsDirectory { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Reliance Tools");

        public static string RelianceToolsLogoDirectory { get; } = Path.Combine(RelianceToolsDirectory, "Logos");

        /// <summary>
        /// Address (or file path) of the update description file that the app update check reads;
        /// the environment variable RELIANCE_APP_UPDATE_URL points it elsewhere.
        /// </summary>
        public static string AutoUpdateUrl =>
            Environment.GetEnvironmentVariable("RELIANCE_APP_UPDATE_URL") ?? "https://support.example/tools/update.xml";

        /// <summary>
        /// Keeps the firmware revision of the last connected printer; every later log line
        /// carries it.
        /// </summary>
        public static void SetLastFirmware(string revlev)
        {
            GlobalDiagnosticsContext.Set("firmware", revlev);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            Directory.CreateDirectory(RelianceToolsLogoDirectory);
            ConfigureLogging();

            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += (s, args) =>
                Log.Fatal(args.ExceptionObject as Exception, "Unhandled exception");
            TaskScheduler.UnobservedTaskException += (s, args) =>
            {
                Log.Error(args.Exception, "Unobserved task exception");
                args.SetObserved();
            };

            // Logos copied in by the logo editor go to the per-user logo folder unless the user
            // chose another one.
            if (string.IsNullOrEmpty(Settings.Default.LOGO_ROOT))
                Settings.Default.LOGO_ROOT = RelianceToolsLogoDirectory;

            base.OnStartup(e);
            Log.Info("### START LOG ###");
            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            (MainWindow as IDisposable)?.Dispose();
            LogManager.Shutdown();
            base.OnExit(e);
        }

        private static void ConfigureLogging()
        {
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(RelianceToolsDirectory, "RelianceTools.log"),
                Layout = "${longdate} ${level:uppercase=true} ${logger} [fw ${gdc:item=firmware}] ${message} ${exception:format=tostring}",
                ArchiveAboveSize = 5 * 1024 * 1024,
                MaxArchiveFiles = 3
            };
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, file);
            LogManager.Configuration = config;
        }

        /// <summary>
        /// Errors thrown on the UI thread (mostly from async event handlers) are logged and shown,
        /// and the program keeps running.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Error(e.Exception, "Unhandled UI exception");
            // Application has members named Properties and Resources, hence the full name.
            MessageBox.Show(e.Exception.Message, Reliance.NET.UI.Properties.Resources.STR_ERROR,
                MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }
    }
}
