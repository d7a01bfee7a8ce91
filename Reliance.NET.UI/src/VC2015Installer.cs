/*
 * Downloads the 32- or 64-bit Visual C++ 2015 redistributable to a randomly named temp file, runs
 * it, and returns an error message that is empty on success. Download progress and status go to
 * the supplied IProgressMonitor, and the file is deleted afterwards on every path.
 * DriverVersionInfo, a pair of driver version strings, is also declared here.
 */
using NLog;
using ZenvoVo.Core;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Reliance.NET.UI
{
    public static class VC2015Installer
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private static readonly string Redist86 = "https://downloads.example/apps/redist2015/vc_redist.x86.exe";
        private static readonly string Redist64 = "https://downloads.example/apps/redist2015/vc_redist.x64.exe";

        public static async Task<string> Run(IProgressMonitor progressMonitor)
        {
            string randomName;

            // If the random name cannot be made, the run ends with a message before any download
            // starts.
            try
            {
                randomName = Path.GetRandomFileName() + ".exe";
            }
            catch(Exception e)
            {
                Log.Error(e, "Failed to create temporary installer");
                return "Failed to create temporary installer";
            }

            string tempLocation = Path.GetTempPath();

            string installer = Path.Combine(tempLocation, randomName);

            Log.Info($"Downloading installer for VC++2015 to {tempLocation}");

            // The completion handler also writes install failures into this variable, and it stays
            // empty when every step succeeds.
            string errorMessage = string.Empty;

            try
            {
                using (WebClient wc = new WebClient())
                {
                    // The event gives the percent complete, from 0 to 100.
                    wc.DownloadProgressChanged += (s, e) =>
                    {
						progressMonitor.ReportProgress(e.ProgressPercentage);
                    };
                    wc.DownloadFileCompleted += (sender, args) =>
                    {
                        // A failed or cancelled download is reported by the awaited task below.
                        if (args.Error != null || args.Cancelled)
                            return;
                        try
                        {
                            progressMonitor.ReportMessage("Download Complete. Installing...");
                            Log.Info("Installer download has completed");

                            // The installer starts with no arguments. After the bounded wait the
                            // handler returns even if the installer is still running.
                            ProcessStartInfo info = new ProcessStartInfo();
                            info.FileName = installer;
                            using Process process = Process.Start(info);
                            process?.WaitForExit(15000); //waits a maximum of 15 seconds

                            return;
                        }
                        catch (Win32Exception e)
                        {
                            // Process.Start throws Win32Exception when the downloaded file cannot
                            // be launched.
                            errorMessage = $"There was an issue installing VC++2015 on your machine. This is required for Reliance Tools to function. Certain embedded versions of Windows such as Embedded Standard 7 (ES7) and Windows IoT may not support VC++2015. If you are seeing this error on a machine that is running either of these operating systems, try using a machine that is running a full desktop version of Windows.";
                            Log.Error(e, errorMessage);
                            return;
                        }
                        catch (Exception ex)
                        {
                            errorMessage = "Failed to download and run VC++ 2015 installer";
                            Log.Error(ex, errorMessage);
                            return;
                        }

                    };

                    // The package follows the bitness of the current process, not of the OS, so a
                    // 32-bit process on 64-bit Windows gets the x86 package.
                    var uri = new Uri(Environment.Is64BitProcess ? Redist64 : Redist86);

                    // Download errors, including cancellation, surface as exceptions from this
                    // awaited task and are handled by the outer catch.
                    await wc.DownloadFileTaskAsync(uri, installer);

                    return errorMessage;

                }
            }
            catch(Exception ex)
            {
                errorMessage = "Failed to download and run VC++ 2015 installer";
                Log.Error(ex, errorMessage);
            }
            finally
            {
                // The finally block also runs after the return inside the using block, so a
                // complete or partial installer file is removed. A failed delete is only logged.
                if (File.Exists(installer))
                {
                    try
                    {
                        File.Delete(installer);
                        Log.Debug("Cleaned up the VC++ 2015 installer");
                    }
                    catch(Exception e)
                    {
                        Log.Error(e, "Failed to clean up VC++ 2015 installer");
                    }
                }
            }

            return errorMessage;
        }
    }

    /// <summary>
    /// Contains driver version information
    /// </summary>
    public class DriverVersionInfo
    {
        public string PrintDriverVersion { get; private set; }
        public string CDCDriverVersion { get; private set; }

        /// <summary>
        /// The internal parameterless form sets both versions to string.Empty.
        /// </summary>
        internal DriverVersionInfo() : this(string.Empty, string.Empty)
        { }

        public DriverVersionInfo(string printer, string cdc)
        {
            this.PrintDriverVersion = printer;
            this.CDCDriverVersion = cdc;
        }
    }
}
