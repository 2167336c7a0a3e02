/*
 * Records a backup action event with its status, whether advanced settings were launched and the
 * target media. Each value is sent as a member name or a True/False string, packed with a
 * BACKUP_APP track into additionalData1.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class SosBackup : EvrivexEvent
    {
        #region Backup
        public enum Status
        {
            Pass = 0,
            Fail,
            Canceled,
            Disabled,
        }

        public enum TargetMedia
        { 
            SDCARD = 0,
            USBSTORAGE,
            None
        }

        /// <summary>
        /// Backup Event
        /// </summary>
        /// <param name="status"></param>
        /// <param name="advancedSettingLaunched"></param>
        public SosBackup(Status status, bool advancedSettingLaunched, TargetMedia media)
        {
            Utils.Log.Debug(string.Format("eventinfo: {0},{1},{2}",status.ToString(), advancedSettingLaunched, media.ToString()));
            Event_Name = LogEvent.EventName.ActionCommonName;
            Event_Category = LogEvent.EventCategory.Action;
            eventTypeName = EventType.SOS_ACTION.ToString();
            additionalData1 = BuildAdditionalData(new NameValueCollection() { 
                {"Track", BuildTrackCode2(Type.SOS_APP.ToString(), AppEvent.Type.BACKUP_APP.ToString(), Assembly.GetEntryAssembly().GetName())}, 
                {"Status",status.ToString()} ,
                {"AdvancedSettingLaunched",advancedSettingLaunched.ToString()},
                {"TargetMedia",media.ToString()}
            }, true, true);
        }
        #endregion
    }
}
