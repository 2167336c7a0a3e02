/*
 * Implements the telemetry backend by delegating to process-wide singletons. `PlatinumHelper`
 * handles setup, the event folder, direct sends, the proxy and disposal. `SpoolerLib` queues
 * events for later posting, and `SpoolerWorker` reports posting state and send counts. `AddEvent`
 * only spools, while `SendEvent` first merges the event's field collection into `EventValue` and
 * then sends at once.
 */
using LogWrapper;
using System;
using System.Collections.Generic;
using System.Net;
using TelemetryWrapper.CoreData;
using TelemetryWrapper.PlatinumWrapper;
using TelemetryWrapper.Spooler;
using utilities;

namespace TelemetryWrapper.TelemetryBackend
{
    public class PlatinumTelemetryBackend : ITelemetryBackend, IDisposable
    {
        public string EventPath { get { return Singleton<PlatinumHelper>.Instance.EventFolder; } }

        public bool Init(IDictionary<string, string> configData)
        {
            return Singleton<PlatinumHelper>.Instance.Init(configData);
        }

        public bool AddEvent(BaseEvent eventData)
        {
            if (eventData == null)
            {
                return false;
            }

            return Singleton<SpoolerLib>.Instance.SpoolEvent(eventData);
        }

        public bool SendEvent(BaseEvent eventData)
        {
            if (eventData == null)
            {
                return false;
            }

            // Mutates the caller's event: calling `SendEvent` twice on the same event appends the
            // field collection a second time.
            var internalKvList = eventData.GetFieldCollection();
            if (eventData.EventValue != null)
            {
                eventData.EventValue.AddRange(internalKvList);
            }
            else
            {
                eventData.EventValue = internalKvList;
            }

            return Singleton<PlatinumHelper>.Instance.SendEvent(eventData.EventName, eventData.CreationTimeUTC, eventData.EventValue);
        }

        public bool MoveEventPath(string path)
        {
            bool ret = false;
            if (string.IsNullOrEmpty(path))
            {
                return ret;
            }

            try
            {
                // Exceptions from the helper are logged and reported as false; a null or empty
                // path returns false without calling it.
                ret = Singleton<PlatinumHelper>.Instance.MoveEventPath(path);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("PlatinumHellper EventPathMove error:" + ex);
            }

            return ret;
        }

        public bool IsPostRunning
        {
            // The getter reads `SpoolerWorker` while the setter writes `PlatinumHelper`, so a
            // value set here is not what the getter returns.
            get { return Singleton<SpoolerWorker>.Instance.IsInPostWork; }
            set { Singleton<PlatinumHelper>.Instance.IsInPostWork = value; }
        }

        public int GetSendTimes()
        {
            return Singleton<SpoolerWorker>.Instance.SendEventTimes;
        }

        public void SetProxy(IWebProxy webProxy)
        {
            Singleton<PlatinumHelper>.Instance.SetProxy(webProxy);
        }

        /// <summary>
        /// Disposes the shared `PlatinumHelper` singleton, which affects every other user of it in
        /// the process.
        /// </summary>
        public void Dispose()
        {
            LogWrapper.Logger.Info(string.Format("PlatinumTelemetryBackend Dispose"));
            Singleton<PlatinumHelper>.Instance.Dispose();
            GC.SuppressFinalize(this);
        }

    }
}
