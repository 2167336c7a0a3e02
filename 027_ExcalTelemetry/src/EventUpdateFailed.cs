/*
 * Records a failed manifest update as an action event. The platform ID, manifest URL, DU version
 * and plugin version are placed in Params after Track and packed into additionalData1. No
 * KeyParameters are added here.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class EventUpdateFailed : EvrivexEvent
    {
        #region bootsosupdatefail

        protected NameValueCollection Params = new NameValueCollection()
        {
            {"Track", BuildTrackCode(Type.UPDATER_MISSING_MANIFEST, Assembly.GetEntryAssembly().GetName())},
        };

        public EventUpdateFailed(string url,string pluginversion)
        {
            // The log line writes the plugin version before the URL, the reverse of the parameter
            // order.
            Utils.Log.Debug(string.Format("eventinfo: {0},{1}", pluginversion, url));
            Event_Name = LogEvent.EventName.ManifestFailUpdate;
            Event_Category = LogEvent.EventCategory.Action;
            eventTypeName = EventType.OS_REPAIR.ToString();
            string datapack = string.Empty;

            Params.Set("BIOS_ID", SystemInfo.GetPlatformID());
            Params.Set("Manifest_URL", url);
            // GetDUVersion is called with null, and whatever it returns is stored under
            // DU_version.
            Params.Set("DU_version", SystemInfo.GetDUVersion(null));
            Params.Set("Plugin_version", pluginversion);
            datapack = BuildAdditionalData(Params, false, false);
            if (!string.IsNullOrEmpty(datapack))
                additionalData1 = datapack;
        }

        #endregion
    }
}
