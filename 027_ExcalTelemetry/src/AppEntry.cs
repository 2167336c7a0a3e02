/*
 * Logs a user's entry into an application dialog as an action event. The app name is set under
 * entry_app in Params next to Track, and the packed result goes to additionalData1 when it is
 * non-empty.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class AppEntry : EvrivexEvent
    {
        #region SOS-APP

        protected NameValueCollection Params = new NameValueCollection()
        {
            {"Track", BuildTrackCode(Type.SOS_APP, Assembly.GetEntryAssembly().GetName())}
        };

        /// <summary>
        /// Application Dialog entry
        /// </summary>
        /// <param name="app"></param>
        public AppEntry(string app)
        {
            Utils.Log.Debug("User entry: " + app);
            Event_Name = LogEvent.EventName.ActionCommonName;
            Event_Category = LogEvent.EventCategory.Action;
            eventTypeName = EventType.SOS_APP.ToString();

            string datapack = string.Empty;
            Params.Set("entry_app", app);
            // Passes true for both flags, as RecoveryApp, SosBackup and SosExit do, whereas
            // AccountSummary and EventUpdateFailed pass false for both.
            datapack = BuildAdditionalData(Params, true, true);
            if(!string.IsNullOrEmpty(datapack))
                additionalData1 = datapack;
        }

        #endregion

    }
}
