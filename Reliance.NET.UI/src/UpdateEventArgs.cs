/*
 * Event data describing an available firmware update: the cloud record, the installed and remote
 * revisions, the model and the download link.
 */
using ZenvoVo.Dongle;
using ZenvoVo.Reliance;
using System;

namespace Reliance.NET.UI {
    public class UpdateEventArgs : EventArgs {
        public CloudFirmwareInfo FirmwareInfo { get; internal set; }

        public Revlev LocalDeviceRevlev { get; internal set; }
        public Revlev RemoteFileRevlev { get; internal set; }

        public RelianceModels CommonModel { get; internal set; }

        public String DownloadLink { get; internal set; }
    }
}
