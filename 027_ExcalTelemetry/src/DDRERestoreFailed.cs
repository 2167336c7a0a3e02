/*
 * Reports a restore outcome as a status event built from five caller-supplied strings: status,
 * date, version, engine and error code. Each string is set in Params after the Track entry and
 * also added as a KeyPair. Params is then packed into additionalData1.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class DDRERestoreFailed : EvrivexEvent
    {
        #region ddre Daily App Failed

        protected NameValueCollection Params = new NameValueCollection()
        {
            {"Track", BuildTrackCode(Type.DDRE_RESTORE, Assembly.GetEntryAssembly().GetName())},
        };

        /// <summary>
        /// All five arguments are stored as given. DATE is not parsed, and no argument is checked
        /// for null or format.
        /// </summary>
        public DDRERestoreFailed(string Status,string DATE ,string Version ,string Engine ,string ErrorCode)
        {
            Utils.Log.Debug(string.Format("eventinfo: {0},{1},{2},{3},{4}", Status, DATE, Version, Engine, ErrorCode));
            Event_Name = LogEvent.EventName.DDRE_RESTORE;
            Event_Category = LogEvent.EventCategory.Status;
            eventTypeName = EventType.OS_REPAIR.ToString();

            string datapack = string.Empty;

            Params.Set("Status", Status);
            Params.Set("DATE", DATE);
            Params.Set("Version", Version);
            Params.Set("Engine", Engine);
            Params.Set("ErrorCode", ErrorCode);

            KeyParameters.Add(new KeyPair("Status", Status));
            KeyParameters.Add(new KeyPair("DATE", DATE));
            KeyParameters.Add(new KeyPair("Version", Version));
            KeyParameters.Add(new KeyPair("Engine", Engine));
            KeyParameters.Add(new KeyPair("ErrorCode", ErrorCode));
            datapack = BuildAdditionalData(Params, false, false);

            // An empty pack leaves additionalData1 unassigned by this constructor.
            if (!string.IsNullOrEmpty(datapack))
                additionalData1 = datapack;
        }

        #endregion
    }
}
