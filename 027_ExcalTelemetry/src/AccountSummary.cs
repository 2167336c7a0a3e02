/*
 * Builds an account-information status event from four account counts and a validity flag. The
 * constructor writes each value into the per-instance Params collection, along with the OS
 * friendly name and the installed UI culture name. Params already holds a Track entry at that
 * point. It then packs Params through BuildAdditionalData into additionalData1 and adds the same
 * seven values again as KeyParameters pairs.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Management;
using System.Reflection;

using DawsClient;

using utilities;

namespace Excal.Telemetry
{
    public class AccountSummary : EvrivexEvent
    {
        #region account
        /// <summary>
        /// The field initializer runs before the constructor body, so Track is already in the
        /// collection when the constructor adds the other keys.
        /// </summary>
        protected NameValueCollection Params = new NameValueCollection() {
            {"Track", BuildTrackCode(Type.MAINOS_APP, Assembly.GetEntryAssembly().GetName())},
        };

        public AccountSummary(int lac, int mac, int mbLac, int mbMac,bool localResult)
        {
            Utils.Log.Debug(string.Format("eventinfo: {0},{1},{2},{3},{4}",lac,mac,mbLac,mbMac,localResult));
            Event_Name = LogEvent.EventName.AccountInfo;
            Event_Category = LogEvent.EventCategory.Status;
            eventTypeName = EventType.SOS_NETWORK.ToString();
            string datapack = string.Empty;

            // Set replaces any value already under the key instead of appending, so each key holds
            // a single value.
            Params.Set("LocalAdmCount", lac.ToString());
            Params.Set("MSAAdmCount", mac.ToString());
            Params.Set("MBLocalAdmCount", mbLac.ToString());
            Params.Set("MBMSAAdmCount", mbMac.ToString());
            Params.Set("OSFriendlyName", SystemInfo.GetOSFriendlyName());
            Params.Set("SystemLocale", CultureInfo.InstalledUICulture.Name);
            Params.Set("LocalAccountValid", localResult.ToString());

            // The packed string is stored below only when it is non-empty. Otherwise this
            // constructor leaves additionalData1 unassigned.
            datapack = BuildAdditionalData(Params, false, false);

            KeyParameters.Add(new KeyPair("LocalAdmCount", lac.ToString()));
            KeyParameters.Add(new KeyPair("MSAAdmCount", mac.ToString()));
            KeyParameters.Add(new KeyPair("MBLocalAdmCount", mbLac.ToString()));
            KeyParameters.Add(new KeyPair("MBMSAAdmCount", mbMac.ToString()));
            KeyParameters.Add(new KeyPair("OSFriendlyName", SystemInfo.GetOSFriendlyName()));
            KeyParameters.Add(new KeyPair("SystemLocale", CultureInfo.InstalledUICulture.Name));
            KeyParameters.Add(new KeyPair("LocalAccountValid",localResult.ToString()));

            if (!string.IsNullOrEmpty(datapack))
                additionalData1 = datapack;
        }
        #endregion
    }
}
