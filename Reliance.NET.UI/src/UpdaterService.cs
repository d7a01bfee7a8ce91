/*
 * Asks a cloud firmware service for newer printer firmware and fetches the file.
 * CheckForFirmwareUpdate reads the installed revision and requests the latest release for the
 * model's product id. It compares the two revisions, raises OnUpdateAvailable when the remote one
 * is newer, and remembers the answer per revision and model. DownloadFirmwareAsync takes the event
 * data from that raise and downloads the file, keeping each successful download in memory for the
 * life of the instance.
 */
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Reliance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Reliance.NET.UI {
    internal class UpdaterService {
        private const String ApiKey = "YOUR_API_KEY";
        private readonly PTIFirmwareSdkClient _mClient;
        private readonly Dictionary<String, Boolean> _mHasUpdateCache;
        private readonly Dictionary<String, Byte[]> _mFileCache;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Installed revisions listed here are never reported as updatable, whatever the cloud
        /// offers.
        /// </summary>
        private static readonly IList<Revlev> IgnoreUpdates = new List<Revlev> {
            Revlev.From("1.21.157"),
            Revlev.From("1.21.156"),
            Revlev.From("1.21.155"),
            Revlev.From("1.16.143"),
            Revlev.From("1.14.134"),
        };
        /// <summary>
        /// Maps a model to the product id sent to the service; Base is the only entry and the only
        /// model the check uses.
        /// </summary>
        private static readonly Dictionary<RelianceModels, String> ModelMap = new Dictionary<RelianceModels, String> {
            { RelianceModels.Base, "rel_base" },
        };

        public UpdaterService() {
            _mClient = new PTIFirmwareSdkClient(ApiKey);
            _mHasUpdateCache = new Dictionary<String, Boolean>();
            _mFileCache = new Dictionary<String, Byte[]>();

            // The check starts enabled or disabled from the application setting, and callers can
            // change it afterwards.
            this.IsCheckEnabled = Properties.Settings.Default.ENABLE_FW_UPDATE_CHECK;
        }

        public event EventHandler<UpdateEventArgs> OnUpdateAvailable;
        public Boolean IsCheckEnabled { get; set; }

        protected void RaiseUpdateAvailable(UpdateEventArgs args) {
            OnUpdateAvailable?.Invoke(this, args);
        }

        public async Task<Boolean> CheckForFirmwareUpdate(ReliancePrinter printer) {
            var currentRevlev = printer.GetFirmwareRevision();
            return await CheckForFirmwareUpdate(currentRevlev);
        }

        public async Task<Boolean> CheckForFirmwareUpdate(Revlev currentRevlev) {
            if (IsCheckEnabled == false) {
                return false;
            }

            // A printer that reports no revision is treated as having no update.
            if (currentRevlev == null) {
                return false;
            }

            var model = RelianceModels.Base;
            String cacheKey = MakeCacheString(currentRevlev, model);
            if (this._mHasUpdateCache.ContainsKey(cacheKey)) {
                Log.Debug("Using firmware info from local cache: {0}", cacheKey);
                return this._mHasUpdateCache[cacheKey];
            }

            // Storing false before the request means a failed, empty or ineligible lookup stays
            // cached as no update, so later calls for this revision do not ask the service again.
            _mHasUpdateCache.Add(cacheKey, false);

            String productId = ModelMap[model];
            CloudFirmwareInfo fwInfo = null;
            try {
                fwInfo = await this._mClient.GetFirmwareInfo(productId);
            } catch (Exception e) {
                Log.Error(e, "Failed to get latest firmware information");
            }

            if (fwInfo == null) {
                return false;
            }

            var latestRevlev = Revlev.From(fwInfo.Revision);
            Log.Debug("The latest firmware for this model is: {0}", latestRevlev);

            // don't update certain firmwares
            if (IgnoreUpdates.Contains(currentRevlev)) {
                Log.Info("This installed firmware is not eligible for auto-update. Abort.");
                return false;
            }

            // True only when the cloud revision compares greater than the installed one; an equal
            // or older revision gives false.
            Boolean doUpdate = latestRevlev.CompareTo(currentRevlev) > 0;
            _mHasUpdateCache[cacheKey] = doUpdate;
            if (doUpdate) {
                var args = new UpdateEventArgs {
                    DownloadLink = fwInfo.Link,
                    LocalDeviceRevlev = currentRevlev,
                    RemoteFileRevlev = latestRevlev,
                    CommonModel = model,
                    FirmwareInfo = fwInfo,
                };

                RaiseUpdateAvailable(args);
            }

            return doUpdate;
        }

        /// <summary>
        /// Returns cached bytes for the remote revision and model when present; a failed download
        /// is logged and yields an empty array that is not cached, so the next call tries again.
        /// </summary>
        internal async Task<Byte[]> DownloadFirmwareAsync(UpdateEventArgs e) {
            String cacheString = MakeCacheString(e.RemoteFileRevlev, e.CommonModel);
            if (this._mFileCache.ContainsKey(cacheString)) {
                return this._mFileCache[cacheString];
            }

            try {
                var data = await this._mClient.DownloadFirmware(e.FirmwareInfo);
                this._mFileCache[cacheString] = data;
                Log.Debug("Finished download of: {0}", e.FirmwareInfo.Revision);
                return data;
            } catch (Exception ex) {
                Log.Error(ex, "Failed to download new firmware");
                return new Byte[] { };
            }
        }

        /// <summary>
        /// The key is the revision's string form followed by the model's enum name, so both caches
        /// key on the same shape.
        /// </summary>
        private static String MakeCacheString(Revlev revlev, RelianceModels model) {
            return revlev + model.GetEnumName();
        }
    }
}
