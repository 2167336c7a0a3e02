/*
 * Bridges BIOSiQ telemetry into this program's event posting through one process-wide instance of
 * this class. Startup creates that instance under a lock, and its private constructor builds a
 * CBIOSiQTelemetryEventPosting, handing it this object and the send flag. The info and alert
 * handlers each wrap the received key-value pairs in a BIOSiQEvent and post it at once.
 * handleGameOver drops the poster reference under the same lock that Startup uses.
 */
using System.Collections.Generic;
using BIOSiQ;
using LogWrapper;

namespace SOSDataContract.CommonEvent
{
    public class MakeEventAndCallPostEventForBIOSiQ : IBIOSiQTelemetryEventPosting
    {
        private static MakeEventAndCallPostEventForBIOSiQ s_self = null;
        private static object s_lockForSelf = new object();

        /// <summary>
        /// Only the first call creates the instance; later calls do nothing, and their
        /// shouldSendEvents argument is ignored.
        /// </summary>
        public static void Startup(bool shouldSendEvents = true)
        {
            Logger.Debug("BIOSiQEvent Startup() IN");
            // The lock lets only one of several concurrent Startup calls pass the null check and
            // build the instance.
            lock (s_lockForSelf)
            {
                if (s_self == null)
                {
                    Logger.Debug("BIOSiQEvent Startup() IN1");
                    s_self = new MakeEventAndCallPostEventForBIOSiQ(shouldSendEvents);
                }
            }
            Logger.Debug("BIOSiQEvent Startup() OUT");
        }

        private MakeEventAndCallPostEventForBIOSiQ(bool shouldSendEvents = true)
        {
            Logger.Debug("BIOSiQEvent CMakeEventAndCallPostEvent() IN");
            m_BIOSiQTelemetryEventPosting = new CBIOSiQTelemetryEventPosting(this, shouldSendEvents);
            Logger.Debug("BIOSiQEvent CMakeEventAndCallPostEvent() OUT");
        }

        /// <summary>
        /// The info and alert handlers are identical here; both turn the pairs into one BIOSiQEvent
        /// and post it straight away.
        /// </summary>
        public void handleBIOSiQInfoEvent(List<KeyValuePair<string, string>> keyValuePairs)
        {
            Logger.Debug("BIOSiQEvent handleBIOSiQInfoEvent() IN");
            CommonEvent.BIOSiQEvent t_tempBIOSiQEvent = new CommonEvent.BIOSiQEvent(keyValuePairs);
            if (t_tempBIOSiQEvent != null)
            {
                Logger.Debug("BIOSiQEvent handleBIOSiQInfoEvent() IN1");
                t_tempBIOSiQEvent.PostEvent();
            }
            Logger.Debug("BIOSiQEvent handleBIOSiQInfoEvent() OUT");
        }

        public void handleBIOSiQAlertEvent(List<KeyValuePair<string, string>> keyValuePairs)
        {
            Logger.Debug("BIOSiQEvent handleBIOSiQAlertEvent() IN");
            CommonEvent.BIOSiQEvent t_tempBIOSiQEvent = new CommonEvent.BIOSiQEvent(keyValuePairs);
            if (t_tempBIOSiQEvent != null)
            {
                Logger.Debug("BIOSiQEvent handleBIOSiQAlertEvent() IN1");
                t_tempBIOSiQEvent.PostEvent();
            }
            Logger.Debug("BIOSiQEvent handleBIOSiQAlertEvent() OUT");
        }

        /// <summary>
        /// Only the poster reference is cleared; s_self stays set, so a later Startup call does not
        /// build a new poster.
        /// </summary>
        public void handleGameOver()
        {
            Logger.Debug("BIOSiQEvent handleGameOver() IN");
            lock (s_lockForSelf)
            {
                m_BIOSiQTelemetryEventPosting = null;
            }
            Logger.Debug("BIOSiQEvent handleGameOver() OUT");
        }

        /// <summary>
        /// This private property holds this object's only reference to the poster.
        /// </summary>
        private CBIOSiQTelemetryEventPosting m_BIOSiQTelemetryEventPosting { get; set; }
    }
}
