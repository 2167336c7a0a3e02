using System;
using System.Collections.Generic;
using TelemetryWrapper.CoreData;
using TelemetryWrapper.Spooler;
using TelemetryWrapper.TelemetryBackend;
using utilities;

namespace TelemetryWrapper
{
    /// <summary>
    /// The application's telemetry. Init picks the backend from the configuration through TelemetryBackendFactory
    /// (Platinum, the P1 message client, when the configuration names its apikey and webSvcEndPoint; RENLABEX
    /// otherwise), initialises the spooler and its worker and starts the worker. Events are spooled (AddEvent) for
    /// the worker to send, or sent at once (DirectSendEvent). When the program ends, the worker stops, what is
    /// still spooled is sent once and the backend is disposed, so a short-lived program's events leave with it.
    /// </summary>
    public sealed class TelemetryService
    {
        private static readonly TelemetryService s_instance = new TelemetryService();
        private readonly object _mutex = new object();
        private ITelemetryBackend _backend;
        private bool _ready;

        private TelemetryService()
        {
        }

        public static TelemetryService Instance
        {
            get { return s_instance; }
        }

        /// <summary>The application that Init named (configuration APP_ENUM_NAME).</summary>
        public AppEnum CurrentApp { get; private set; }

        /// <summary>True when the backend is ready; events are spooled even when it is not.</summary>
        public bool Init(IDictionary<string, string> configData)
        {
            if (configData == null)
            {
                LogWrapper.Logger.Warn("TelemetryService.Init(): config data is null");
                return false;
            }

            lock (_mutex)
            {
                if (_backend != null)
                {
                    LogWrapper.Logger.Warn("TelemetryService.Init(): initialized already");
                    return _ready;
                }

                string value;
                AppEnum app;
                if (configData.TryGetValue(TelemetryConstants.APP_ENUM_NAME, out value) && Enum.TryParse(value, out app))
                {
                    CurrentApp = app;
                }

                string apiKey, endPoint;
                configData.TryGetValue(TelemetryConstants.CONFIG_API_KEY_NAME, out apiKey);
                configData.TryGetValue(TelemetryConstants.CONFIG_WEB_SVC_END_POINT, out endPoint);
                AgentEnum agent = string.IsNullOrWhiteSpace(apiKey) || string.IsNullOrWhiteSpace(endPoint) ? AgentEnum.RENLABEX : AgentEnum.PLATINUM;

                SpoolerLib.Instance.Init(configData);
                _backend = TelemetryBackendFactory.Instance.CreateTelemetryBackend(agent);
                bool ready = _backend.Init(configData);
                _ready = ready;
                LogWrapper.Logger.Info(string.Format("TelemetryService.Init(): app={0} backend={1} ready={2}", CurrentApp, agent, ready));
                if (ready && SpoolerWorker.Instance.Init(configData))
                {
                    _backend.IsPostRunning = true;
                    SpoolerWorker.Instance.StartWorker();
                    AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
                }

                return ready;
            }
        }

        /// <summary>Spools the event for the worker; false before Init or when it can't be stored.</summary>
        public bool AddEvent(BaseEvent eventData)
        {
            ITelemetryBackend backend = _backend;
            if (backend == null)
            {
                LogWrapper.Logger.Warn("TelemetryService.AddEvent(): not initialized, " + eventData?.EventName + " dropped");
                return false;
            }

            return backend.AddEvent(eventData);
        }

        /// <summary>Sends the event through the backend now; false before Init or when it isn't sent.</summary>
        public bool DirectSendEvent(BaseEvent eventData)
        {
            ITelemetryBackend backend = _backend;
            return backend != null && backend.SendEvent(eventData);
        }

        private void OnProcessExit(object sender, EventArgs e)
        {
            SpoolerWorker.Instance.StopWorker();
            SpoolerLib.Instance.SpoolerEventQueue.Clear();
            if (!(Utils.ShouldDisableTelemetryPosting() || Utils.IsAdaptCFIRestore || Utils.IsAdaptCFIRestoreInWin))
            {
                foreach (EventModel spooled in SpoolerLib.Instance.GetAllEvents())
                {
                    if (!DirectSendEvent(SpoolerWorker.Instance.SetBaseEventData(spooled)))
                    {
                        break;
                    }

                    SpoolerLib.Instance.DeleteEvent(spooled);
                }
            }

            _backend.Dispose();
            LogWrapper.Logger.Info("TelemetryService: stopped");
        }
    }
}
