/*
 * Lazily creates one shared factory, which maps an AgentEnum value to a new telemetry backend on
 * every call, with no caching of backends.
 */
namespace TelemetryWrapper
{
    using System;
    using TelemetryBackend;

    internal class TelemetryBackendFactory
    {
        private static object _mutex = new Object();
        private static TelemetryBackendFactory _instance;

        internal static TelemetryBackendFactory Instance
        {
            get
            {
                // The double check means the lock is taken only while the instance is still unset,
                // and a second thread that was waiting does not create another one.
                if (_instance == null)
                {
                    lock (_mutex)
                    {
                        if (_instance == null)
                        {
                            _instance = new TelemetryBackendFactory();
                        }
                    }
                }
                return _instance;
            }
        }

        internal ITelemetryBackend CreateTelemetryBackend(AgentEnum agentEnum)
        {
            ITelemetryBackend ret = null;
            switch (agentEnum)
            {
                case AgentEnum.PLATINUM:
                    ret = new PlatinumTelemetryBackend();
                    break;
                case AgentEnum.RENLABEX:
                    ret = new RENLABEXBackend();
                    break;
                case AgentEnum.DAWS:
                    // DAWS yields null, so callers must check the result before using it.
                    ret = null;
                    break;
                default:
                    // Any value not listed falls back to the RENLABEX backend.
                    ret = new RENLABEXBackend();
                    break;
            }
            return ret;
        }
    }
}
