/*
 * Records an SOS boot action with the entry path, a manual flag and optional diagnostics-log data.
 * These are added to Params after Track, and the packed result goes into additionalData1 when it
 * is non-empty.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class SosBoot : EvrivexEvent
    {
        #region Boot

        public enum Entry
        {
            Automatic = 0,
            WINRE = 1,
            Manual = 2,
            CloudSOS = 3,
            ExternalSOS = 4
        }

        protected NameValueCollection Params = new NameValueCollection()
        {
            {"Track", BuildTrackCode(Type.SOS_BOOT, Assembly.GetEntryAssembly().GetName())}
        };

        public SosBoot(DiagsLog dlog, bool isManual, Entry bootupEntry)
        {
            Utils.Log.Debug(string.Format("eventinfo: {0},{1},{2}", dlog, isManual, bootupEntry.ToString()));
            Event_Name = LogEvent.EventName.ActionCommonName;
            Event_Category = LogEvent.EventCategory.Action;
            eventTypeName = EventType.SOS_BOOT.ToString();

            string datapack = string.Empty;
            // isManual and bootupEntry are independent inputs: Entry.Manual with isManual false is
            // sent exactly as given.
            Params.Set("IsManual", isManual.ToString());
            // Yes appears only for Entry.CloudSOS. For example, WINRE gives IsCloudBoot No with
            // boot_source WINRE.
            Params.Set("IsCloudBoot", bootupEntry == Entry.CloudSOS ? "Yes" : "No");
            Params.Set("boot_source", bootupEntry.ToString());

            // When dlog is null this step is skipped, so the payload simply has no diagnostics
            // entries.
            if (dlog != null)
                Params.Add(BuildDiagsLogData(dlog));

            datapack = BuildAdditionalData(Params, true, true);
            if (!string.IsNullOrEmpty(datapack))
                additionalData1 = datapack;
        }

        #endregion
    }
}
