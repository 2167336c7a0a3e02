/*
 * Reports, as an Error-type event, that update manifests were not found. The constructor records
 * the manifest URL and the DUVer string given to it, and both are flagged as status data.
 */
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;

namespace SOSDataContract.CommonEvent
{
    public class MissingPlatformManifestEvent : SOSBaseEvent
    {
        private const string EVENT_NAME = "ERR_UPDATE_MISSING_MANIFESTS";
        [TelemetryEvent(Name = "ManifestURL", IsEventData = true, IsStatusEvent = true)]
        public string ManifestURL { get; set; }

        [TelemetryEvent(Name = "DUVer", IsEventData = true, IsStatusEvent = true)]
        public string DUVer { get; set; }

        public MissingPlatformManifestEvent(string manifestUrl, string duVer) : base()
        {
            EventName = EVENT_NAME;
            EventType = TelemetryWrapper.CoreData.EventTypeEnum.Error;
            ManifestURL = manifestUrl;
            DUVer = duVer;
        }
        /// <summary>
        /// Replaces both values with a fixed sample URL and version string; the name and type stay
        /// as the constructor set them.
        /// </summary>
        public override void GenerateDummyData()
        {
            ManifestURL = "https://downloads.example/FOLDER05033630M/1/86hy2mulwt4_Win10-x64.zip?uid=10efcf24-fcca-4234-a0a2-215ddd289788";
            DUVer = "4.4.0.1122";
        }
    }
}
