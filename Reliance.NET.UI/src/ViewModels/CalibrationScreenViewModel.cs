/*
 * Holds the printer work behind the calibration screen: serial checks, external flash erase,
 * firmware and security-block loading, flash updates, telemetry, clock setting and logo storage.
 * Every call takes the printer as an argument and the class keeps no per-printer state. A
 * security-block update and a firmware update both go through DoFlashUpdate. An empty original
 * path marks the security-block case. Most methods take no action and return InvalidParameter,
 * null or nothing when no printer is given. StoreLogos is the exception.
 */
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Calibration;
using ZenvoVo.Reliance.Configuration.Configurables;
using Reliance.NET.UI.Properties;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Reliance.NET.UI.ViewModels
{
    public class CalibrationScreenViewModel : BaseViewModel
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A serial equal to this value counts as unassigned even if the validator accepts its
        /// format.
        /// </summary>
        private const string DefaultSerial = "000000000";
        private const string RootDir = @"R:\Reliance\Base";

        /// <summary>
        /// Tri-state result: null means no printer, false means a bad or unassigned serial, and
        /// true means a valid, assigned one.
        /// </summary>
        public bool? IsValidSerialNumber(ReliancePrinter printer)
        {
            if (printer == null) { return null; }

            PTISerialNumValidator validator = new PTISerialNumValidator();

            bool isValidSerial = validator.Validate(printer.SerialNumber, CultureInfo.CurrentCulture).IsValid;
            bool serialNumberIsAssigned = !printer.SerialNumber.Equals(DefaultSerial);

            return isValidSerial && serialNumberIsAssigned;
        }

        public async Task<ReturnCode> InitializeMemory(ReliancePrinter printer, IProgressMonitor progress)
        {
            if (printer == null) { return ReturnCode.InvalidParameter; }

            // When the init flag is already set, the erase and the progress loop are both skipped
            // and Success is returned at once.
            if (printer.ReadExtFlashInitFlag())
            {
                Log.Trace("External flash memory has been previously initialized, skipping 12 second erase . . .");
                return ReturnCode.Success;
            }

            ReturnCode result = await printer.EraseExternalFlashAsync();

            // The bar is timed, not driven by the printer. Steps of 100/480 percent every 25 ms
            // take roughly 480 steps, about 12 s, matching the erase time logged above. It runs
            // after the erase returns, whatever its result.
            double total = 0;
            while (total < 100)
            {
                await Task.Delay(25);
                total += 0.20833333333333333;
                progress.ReportProgress(total);
            }

            return result;
        }

        /// <summary>
        /// Writes the embedded block resource to a new randomly named .ptix file in
        /// LocalApplicationData and loads it with BinaryFile.From. It then deletes that file and
        /// every other .ptix file in the folder. Write errors propagate, but cleanup errors are
        /// only logged and the loaded file is still returned.
        /// </summary>
        public BinaryFile GetSecurityBlock()
        {
            string tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetRandomFileName());
            tempPath += ".ptix";
            // CreateNew throws if a file with the random name already exists, so an existing file
            // is never overwritten.
            using (FileStream fs = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write))
            {
                byte[] block = Resources.block_bin;
                fs.Write(block, 0, block.Length);
            }
            BinaryFile file = BinaryFile.From(tempPath);
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                File.Delete(tempPath);
                string[] oldTokenFiles = Directory.GetFiles(appData, @"*.ptix");
                Log.Info("Found {0} keys left over from older versions... cleaning up.", oldTokenFiles.Length);

                foreach (var oldToken in oldTokenFiles)
                {
                    File.Delete(oldToken);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to cleanup key file: {0}", ex.Message);
            }
            return file;
        }

        /// <summary>
        /// Succeeds only when RootDir holds exactly one .ptix file. Zero or several files, or any
        /// exception while listing, leave originalPath empty and set a message in error.
        /// BinaryFile.From is still called, with the empty path in those cases.
        /// </summary>
        public BinaryFile GetLatestFirmware(out string originalPath, out string error)
        {
            originalPath = String.Empty;

            try
            {
                var files = Directory.EnumerateFiles(RootDir, @"*.ptix").ToList();
                Log.Info("Found {0} firmwares for calibration update", files.Count);

                if (files.Count < 1)
                {
                    error = Resources.STR_NO_FW_ON_NETWORK;
                }
                else if (files.Count > 1)
                {
                    error = Resources.FMT_FW_DISOVER_ERR_TOO_MANY;
                }
                else
                {
                    originalPath = files.First();
                    error = String.Empty;
                }
            }
            catch (Exception ex)
            {
                error = String.Format(Resources.FMT_ERROR_LOADING_FW, ex.Message);
            }

            return BinaryFile.From(originalPath);
        }

        public async Task<ReturnCode> DoFlashUpdate(ReliancePrinter printer, BinaryFile file, IProgressMonitor progress, string originalFilePath)
        {
            if (printer == null) { return ReturnCode.InvalidParameter; }
            // The revision is read before flashing so telemetry can record the current version,
            // and a failed read aborts the update without touching the printer.
            if (file.Empty) { return ReturnCode.MissingFileArgument; }

            Revlev printerRevlev = await TryGetRevlev(printer);
            if (printerRevlev == null) { return ReturnCode.AbortedCommand; }

            // An empty path means the file came from GetSecurityBlock, which has no on-disk
            // original. The path is then tagged as AES instead of parsing a revision from a file
            // name.
            bool aesUpdate = string.IsNullOrEmpty(originalFilePath);

            string tagName = aesUpdate ? "AESFlashUpdate" : "FlashUpdate";

            PerformanceTracker tel = new PerformanceTracker(tagName, printer.SerialNumber);
            tel.AddProperty("FlashUpdateCurrentRev", printerRevlev.ToString());
            tel.AddProperty("FlashUpdateNewFile", aesUpdate ? "AES" : FirmwareNameParser.ExtractRevlevFromFileName(originalFilePath));

            // The stopwatch covers only the flash call, not the revision lookup or telemetry
            // setup.
            System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            var result = await printer.FlashUpdateTargetAsync(file, progress);
            timer.Stop();

            tel.AddProperty("FlashUpdateResult", result.GetEnumName());
            tel.AddMetric("FlashUpdateTime", timer.ElapsedMilliseconds);

            Log.Info("Flash update took: {0}", timer.Elapsed.TotalSeconds);
            return result;
        }

        public async Task<Revlev> TryGetRevlev(ReliancePrinter printer)
        {
            if (printer == null) { return null; }
            // A revision cached on the printer is used first, and the device is queried only when
            // none is cached.
            Revlev printerRevlev = printer.Revlev;
            if (printerRevlev == null)
            {
                printerRevlev = await printer.GetFirmwareRevisionAsync();
            }
            return printerRevlev;
        }

        /// <summary>
        /// Fills a Calibration telemetry record with the serial, hardware id, calibration time in
        /// invariant format and the logged-in Windows user. Any failure, including the hardware-id
        /// query, is swallowed.
        /// </summary>
        public async Task SaveCalibration(ReliancePrinter printer, CalibrationResult calResult)
        {
            if (printer == null) { return; }

            try
            {
                PerformanceTracker tel = new PerformanceTracker("Calibration", printer.SerialNumber);
                tel.AddProperty("SerialNumber", printer.SerialNumber);
                tel.AddProperty("HWID", await printer.GetUniqueIdAsync());
                tel.AddProperty("CalibrationTimestamp", calResult.Timestamp.ToString(CultureInfo.InvariantCulture));
                tel.AddProperty("Technician", Environment.UserName);
            }
            catch (Exception) { } // if we fail to enqueue, do nothing, who cares.
        }

        public async Task SetUTC(ReliancePrinter printer)
        {
            // Firmware whose revision lacks timestamp support is left untouched.
            if (printer == null || !ZenvoVo.Reliance.Configuration.VersionMap.GetSupportsSentryTimestamp(printer.Revlev))
            {
                // if nothing to do, carry on.
                return;
            }

            // try to set config
            var result = await printer.SetConfigurableAsync(new SentryTimestampEnabledConfigurable() { Value = true });
            // The clock is set only after the timestamp option was enabled, so a failed config
            // write leaves the RTC unchanged.
            if (result != ReturnCode.Success)
            {
                Log.Error("Failed to set Sentry Timestamp: {0}", result.GetEnumName());
                return;
            }

            // Set the UTC time
            result = await printer.SetRTCAsync(DateTime.UtcNow);
            if (result != ReturnCode.Success)
            {
                Log.Error("Failed to set UTC time: {0}", result.GetEnumName());
            }
        }

        /// <summary>
        /// Stores count copies of the embedded ticket image, each as its own BinaryFile at offset
        /// 0,0. On success it saves the RAM config and prints each stored logo in order.
        /// </summary>
        public async Task<ReturnCode> StoreLogos(ReliancePrinter printer, IProgressMonitor progress, int count)
        {
            var logos = new System.Collections.Generic.List<ZenvoVo.Imaging.IPrintLogo>();

            var img = Resources.reliance_default_ticket;
            byte[] bytes = EmbeddedImageConverter.ToByteArray(img);
            if (bytes == null)
            {
                Log.Error("Failed to create default logo");
                return ReturnCode.Unsuccessful;
            }

            for (int i = 0; i < count; i++)
            {
                BinaryFile file = BinaryFile.From(bytes);
                logos.Add(new ZenvoVo.Imaging.BasePrintLogo(file, 0, 0));
            }

            ReturnCode storeLogosRes = await printer.StoreLogosAsync(logos, progress);

            if (storeLogosRes == ReturnCode.Success)
            {
                // The save result replaces the store result, so a failed save is what the caller
                // sees. The print results below are not checked.
                storeLogosRes = printer.SaveRAMConfig();
                for (int i = 0; i < count; i++)
                {
                    await printer.PrintLogoAsync(i);
                    // For count = 3 it prints logos 0, 1 and 2 with two 3 s pauses, about 6 s of
                    // waiting in total.
                    if (i < count - 1) // 3 second delay for all but last
                    {
                        await Task.Delay(3000);
                    }
                }
            }

            return storeLogosRes;
        }
    }
}
