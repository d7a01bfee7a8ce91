using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
#if RDI
using ThermalTalk.Imaging;
#else
using ZenvoVo.Imaging;
#endif

namespace Reliance.NET.UI.Controls
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

    /// <summary>
    ///     Interaction logic for MenuBarControl.xaml
    /// </summary>
    public partial class MenuBarControl : UserControl
    {
        public MenuBarControl()
        {
            InitializeComponent();
        }

#region Events
        /// <summary>
        ///     Callback event for Reboot.
        /// </summary>
        public event EventHandler OnReboot_Clicked;

        /// <summary>
        ///     Callback event for Exit.
        /// </summary>
        public event EventHandler OnExit_Clicked;

        /// <summary>
        ///     Callback event for Reconnect.
        /// </summary>
        public event EventHandler OnReconnect_Click;

        /// <summary>
        ///     Callback event for Settings.
        /// </summary>
        public event EventHandler OnSettings_Clicked;

        /// <summary>
        ///     Callback event for Release Notes.
        /// </summary>
        public event EventHandler OnReleaseNotes_Clicked;

        /// <summary>
        ///     Callback event for ShowLogs.
        /// </summary>
        public event EventHandler OnShowLogs_Clicked;

        /// <summary>
        ///     Callback event for Bug Report.
        /// </summary>
        public event EventHandler OnBugReport_Clicked;

        /// <summary>
        ///     Callback event for Feedback.
        /// </summary>
        public event EventHandler OnFeedback_Clicked;

        /// <summary>
        ///     Callback event for Help.
        /// </summary>
        public event EventHandler OnHelp_Clicked;

        /// <summary>
        ///     Callback event for Connect Help.
        /// </summary>
        public event EventHandler OnConnectHelp_Clicked;

        /// <summary>
        ///     Callback event for About.
        /// </summary>
        public event EventHandler OnAbout_Clicked;

        /// <summary>
        ///     Callback event for Licenses.
        /// </summary>
        public event EventHandler OnLicenses_Clicked;

        /// <summary>
        ///     Callback event for Save Config.
        /// </summary>
        public event EventHandler OnSaveConfig_Clicked;

        /// <summary>
        ///     Callback event for Load Config.
        /// </summary>
        public event EventHandler OnLoadConfig_Clicked;

        /// <summary>
        ///     Callback event for Update Check.
        /// </summary>
        public event EventHandler OnUpdateCheck_Clicked;

        /// <summary>
        ///     Callback event for Driver Check.
        /// </summary>
        public event EventHandler OnDriverCheck_Clicked;

        /// <summary>
        ///     Callback event when ghost mode is clicked.
        /// </summary>
        public event EventHandler<bool> OnGhostMode_Clicked;
#endregion

#region Events

        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnReboot_Clicked, EventArgs.Empty);
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnExit_Clicked, EventArgs.Empty);
        }
        private void Reconnect_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnReconnect_Click, EventArgs.Empty);
        }
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnSettings_Clicked, EventArgs.Empty);
        }
        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnFeedback_Clicked, EventArgs.Empty);
        }

        private void btn_releaseNotes_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnReleaseNotes_Clicked, EventArgs.Empty);
        }
        private void Bug_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnBugReport_Clicked, EventArgs.Empty);
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnHelp_Clicked, EventArgs.Empty);
        }

        private void ConnectHelp_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnConnectHelp_Clicked, EventArgs.Empty);
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnAbout_Clicked, EventArgs.Empty);
        }

        private void Licenses_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnLicenses_Clicked, EventArgs.Empty);
        }

        private void ShowLogs_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnShowLogs_Clicked, EventArgs.Empty);
        }

        private void btn_saveCfg_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnSaveConfig_Clicked, EventArgs.Empty);
        }

        private void btn_loadCfg_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnLoadConfig_Clicked, EventArgs.Empty);
        }

        private void UpdateCheck_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnUpdateCheck_Clicked, EventArgs.Empty);
        }

        private void DriverCheck_Click(object sender, RoutedEventArgs e)
        {
            SafelyHandle(OnDriverCheck_Clicked, EventArgs.Empty);
        }

        #region Ghost Mode
        private void GhostMode_Clicked(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem item))
                return;
            OnGhostMode_Clicked?.Invoke(this, item.IsChecked);
        }

        /// <summary>
        ///     Safely handles calling attached handlers.
        /// </summary>
        /// <param name="handler">The Event Handler(s) to call, if any</param>
        /// <param name="e">The event args.</param>
        private void SafelyHandle(EventHandler handler, EventArgs e)
        {
            if (handler == null)
                return;
            handler(this, e);
        }
        #endregion
#endregion 
    }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
}
