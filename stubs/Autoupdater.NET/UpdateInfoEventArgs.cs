// Stand-in for Autoupdater.NET's UpdateInfoEventArgs: what one update check found.
using System;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class UpdateInfoEventArgs : EventArgs
    {
        /// <summary>
        /// True when the update file offers a newer version than the one installed.
        /// </summary>
        public bool IsUpdateAvailable { get; internal set; }

        /// <summary>
        /// The running program's version.
        /// </summary>
        public Version InstalledVersion { get; internal set; }

        /// <summary>
        /// The version the update file offers.
        /// </summary>
        public string CurrentVersion { get; internal set; }

        /// <summary>
        /// Where the offered version can be downloaded.
        /// </summary>
        public string DownloadURL { get; internal set; }
    }
}
