/*
 * Adapts the SDK Lite `Logger` onto `LogWrapper.Logger`. Each override forwards a non-empty
 * message at the same level and drops null or empty ones. The private constructor means the only
 * instance is the one created lazily by `Instance`.
 */
using LogWrapper;

namespace TelemetryWrapper.TelemetryBackend
{
    public class DTMSDKLiteLogger : Torritix.RENLABEX.Client.PlatinumLite.Logger
    {
        static Torritix.RENLABEX.Client.PlatinumLite.Logger _log = null;
        static readonly object _lock = new object();
        private DTMSDKLiteLogger() { }

        public override void Debug(string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                LogWrapper.Logger.Debug(msg);
            }
        }

        public override void Error(string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                LogWrapper.Logger.Error(msg);
            }
        }

        public override Torritix.RENLABEX.Client.PlatinumLite.Logger Info(string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                LogWrapper.Logger.Info(msg);
            }
            // Unlike the other overrides, `Info` returns this logger so calls can be chained.
            return this;
        }

        public override void Warn(string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                LogWrapper.Logger.Warn(msg);
            }
        }

        public static Torritix.RENLABEX.Client.PlatinumLite.Logger Instance
        {
            get
            {
                // The outer check avoids taking the lock once the logger exists; the inner check
                // stops two threads that both passed the first check from each creating a logger.
                if (_log == null)
                {
                    lock (_lock)
                    {
                        if (_log == null)
                        {
                            _log = new DTMSDKLiteLogger();
                        }
                    }
                }
                return _log;
            }
        }
    }
}
