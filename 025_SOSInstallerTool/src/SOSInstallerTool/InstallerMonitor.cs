using System;
using System.Windows.Forms;

namespace SOSInstallerTool
{
    /// <summary>
    /// Class to monitor Installer Tool idle time to exit the tool after 3 mins of idleness.
    /// If a certain operation is still going on do not call <see cref="InstallerMonitor.SetLatestActionTime"/> method instead.
    /// call methods in following order once the operation is done: <see cref="InstallerMonitor.OperationStarted"/> -> <see cref="InstallerMonitor.OperationEnded"/> 
    /// </summary>
    class InstallerMonitor
    {
        /// <summary>
        /// One watcher per process: Run creates it, and Stop disposes it and sets it back to null.
        /// </summary>
        private static System.Timers.Timer watchTimer = null;
        private const int _timeInterval = 60*1000; // once every minute
        /// <summary>
        /// The idle limit is only checked on each one-minute tick, so the tool exits between 3 and
        /// about 4 minutes after the last action.
        /// </summary>
        private const int _maxInterval = 3*60*1000; // three minutes

        /// <summary>
        /// Only _operationRunning is guarded by _obj; this timestamp is written without the lock.
        /// </summary>
        private static DateTime _latestActionTime;
        private static Object _obj = new Object();
        private static bool _operationRunning = false;
        
        /// <summary>
        /// Start Installer Tool Monitor
        /// </summary>
        public static void Run()
        {
            LogWrapper.Logger.Info($"[Monitor] Start SOS Installer Tool watcher.");
            _latestActionTime = DateTime.UtcNow;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
            watchTimer = new System.Timers.Timer(_timeInterval);
            watchTimer.Elapsed += new System.Timers.ElapsedEventHandler(WatcherTimeout);
            // Keeps firing every minute until Stop is called.
            watchTimer.AutoReset = true;
            watchTimer.Start();
        }

        /// <summary>
        /// Update the latest Installer Tool latest operation time
        /// </summary>
        public static void SetLatestActionTime()
        {
            _latestActionTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Call this method before starting the operation that'll take some time
        /// </summary>
        public static void OperationStarted()
        {
            // The timestamp is also refreshed in OperationEnded, so the idle period counts from
            // the end of the operation.
            _latestActionTime = DateTime.UtcNow;
            lock (_obj) 
            { 
                _operationRunning = true;
            }
        }

        /// <summary>
        /// Call this method after the operation is ended. This'll re-enable the Installer Tool
        /// to timeout after 3 mins of inactivity
        /// </summary>
        public static void OperationEnded()
        {
            _latestActionTime = DateTime.UtcNow;
            lock (_obj)
            {
                _operationRunning = false;
            }
        }

        public static bool IsOperationStarted()
        {
            bool isRunning = false;
            lock (_obj)
            { 
                isRunning = _operationRunning;
            }
            return isRunning;
        }

        /// <summary>
        /// Stop Installer Tool timeout 
        /// </summary>
        public static void Stop()
        {
            if (watchTimer != null)
            {
                watchTimer.Stop();
                // Unhooking and nulling lets Stop be called more than once, and lets Run start a
                // new watcher afterwards.
                watchTimer.Elapsed -= WatcherTimeout;
                watchTimer.Dispose();
                watchTimer = null;
            }
        }

        /// <summary>
        /// Installer Tool Watcher timeout callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void WatcherTimeout(object sender, System.Timers.ElapsedEventArgs e)
        {
            TimeSpan timeElapsed = DateTime.UtcNow - _latestActionTime;
            LogWrapper.Logger.Debug($"[Monitor] Last action called {Math.Round(timeElapsed.TotalMilliseconds,0)}ms ago.");
            // Installer Tool remains idle for 3 min close the tool
            // unless an operation is still being processed
            if (timeElapsed.TotalMilliseconds > _maxInterval && !IsOperationStarted()) 
            {
                LogWrapper.Logger.Info("[Monitor] Exit SOS Installer Tool (Idle for 3 minutes)");
                // This handler runs off the UI thread, so Exit is marshalled onto it through the
                // first open form when one exists.
                if (System.Windows.Forms.Application.OpenForms.Count > 0)
                {
                    System.Windows.Forms.Application.OpenForms[0].BeginInvoke(new Action(() => {
                        System.Windows.Forms.Application.Exit();
                    }));
                }
                else
                {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }
    }
}
