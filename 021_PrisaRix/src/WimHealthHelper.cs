/*
 * Runs a periodic background check that restores recovery WIM images on the support partition and
 * the WinRE partition. A single shared instance, created lazily under a lock, owns a
 * System.Timers.Timer that ticks only after Start is called. Each tick does nothing while checking
 * is disabled or an earlier tick is still running. Otherwise, for each partition that was present
 * at construction and has a prepared "ready" WIM, it mounts the partition at a common folder. If
 * the target WIM there is missing, it copies the ready file in and deletes the ready copy, then
 * unmounts.
 */
using LogWrapper;
using System;
using System.Collections.Concurrent;
using System.IO;
using DorviNor;
using utilities;
using System.Threading;
using System.Timers;

namespace PrisaRix
{
    public class WimHealthHelper:IDisposable
    {
        private static readonly object syncLock = new object();
        private static WimHealthHelper instance;
        private System.Timers.Timer _timer;
        private bool checkSos;
        private bool checkWre;
        /// <summary>
        /// The flags are ints holding 0 or 1 because Interlocked.Exchange has no bool overload;
        /// timer threads and public callers both touch them.
        /// </summary>
        private int _isDisabled;
        private int _isInProgress;
        /// <summary>
        /// Both partitions mount at this one folder, and each Check unmounts in its finally block
        /// before the next partition mounts.
        /// </summary>
        private static string wimRecoveryMP = Path.Combine(MainOSContents.ExcaliburDataFolder, "recovery");
        public static WimHealthHelper GetInstance()
        {
            // Use double-check locking (DCL) to ensure thread-safe singleton initialization
            if (instance == null)
            {
                lock (syncLock)
                {
                    if (instance == null)
                    {
                        // Create the singleton instance
                        instance = new WimHealthHelper();
                    }
                }
            }

            return instance;
        }
        /// <summary>
        /// Defaults to 30 minutes. The field initializer runs before the constructor body, so
        /// LoadConfiguration can replace the value before the timer reads it.
        /// </summary>
        private int interval = 30 * 60 * 1000; // minutes in milliseconds

        private WimHealthHelper()
        {
            // Configuration must load first, because the timer Interval is copied from the field
            // only here.
            LoadConfiguration();

            _timer = new System.Timers.Timer();
            _timer.Interval = interval;
            _timer.Elapsed += _timer_Elapsed;

            // Partition presence is decided once, at construction; a partition that appears later
            // is not checked by this instance.
            checkSos = PartitionHelper.IsTorritixSupportPartitionExist(SOSProfile.dsp_wim_check_paths);
            checkWre = PartitionHelper.IsWinREPartitionExist(SOSProfile.wre_wim_check_paths);

            // Starts in the enabled state and logs that; the timer stays idle until Start is
            // called.
            this.DisableWimHealthCheck(false);
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool isDisabled = Convert.ToBoolean(_isDisabled);
            bool isInProgress = Convert.ToBoolean(_isInProgress);
            // System.Timers.Timer raises Elapsed on thread-pool threads, so a slow check may still
            // be running when the next tick fires; such a tick returns at once.
            if (isDisabled || isInProgress) return;
            try
            {
                Interlocked.Exchange(ref _isInProgress, 1);
                WimHealthCheck();
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("_timer_Elapsed throw exception {0}", ex.Message));
            }
            finally
            {
                Interlocked.Exchange(ref _isInProgress, 0);
            }
        }

        public void Start()
        {
            this._timer.Start();
        }

        private void LoadConfiguration()
        {
            // A missing or non-positive setting keeps the 30-minute default; for example, a value
            // of 5 gives 5 * 60 * 1000 = 300000 ms.
            int readMinutes = SysWinSettingsParser.GetInstace().GetIntValue("wimhealthcheck.interval", -1);
            if (readMinutes > 0)
            {
                interval = readMinutes * 60 *1000;
                Logger.Info(string.Format("Loaded {0} interval value from setting for wim health check", readMinutes));
            }
        }

        private void WimHealthCheck()
        {
            ///////////////////////////
            // Perform SOS WIM Check //
            ///////////////////////////
            if(checkSos)
            {
                Check(WimScanner.SosWimReadyFullPath, PartitionHelper.CompID.SOS);
            }

            /////////////////////////
            // Perform WRE Wim Check
            /////////////////////////
            if (checkWre)
            {
                Check(WimScanner.WreWimReadyFullPath, PartitionHelper.CompID.WINRE);
            }
        }

        private void Check(string readyPath, PartitionHelper.CompID partitionID)
        {
            string wimTargetPath = string.Empty;
            try
            {
                // Without a ready WIM there is nothing to restore, so the check ends before
                // mounting; the finally block still calls TryUnmountPartition.
                if (!File.Exists(readyPath)) { return; }

                switch (partitionID)
                {
                    case PartitionHelper.CompID.SOS:
                        PartitionHelper.mount_dellsupport(wimRecoveryMP, null, true,
                            SOSProfile.dsp_wim_check_paths);
                        wimTargetPath = Path.Combine(wimRecoveryMP, WimScanner.SosWimRelPath);
                        break;
                    case PartitionHelper.CompID.WINRE:
                        PartitionHelper.mount_wre(wimRecoveryMP, SOSProfile.wre_wim_check_paths);
                        wimTargetPath = Path.Combine(wimRecoveryMP, WimScanner.WreWimRelPath);
                        break;
                }

                // Only a missing target starts recovery; an existing target WIM is left alone,
                // whatever its content.
                if (!File.Exists(wimTargetPath))
                {
                    // The ready file is checked again because time has passed while the partition
                    // was mounted.
                    if(File.Exists(readyPath))
                    {
                        // The ready copy is deleted only after a successful copy, so a failed copy
                        // keeps it for the next tick; a failed delete is not logged.
                        if (!FileUtils.CopyFileQuietly(readyPath, wimTargetPath))
                        {
                            Logger.Warn(string.Format("Failed to recover target wim: {0}", wimTargetPath));
                        }
                        else if (FileUtils.DeleteFileQuietly(readyPath))
                        {
                            Logger.Info(string.Format("Recovered target wim: {0} and deleted ready wim {1}", wimTargetPath, readyPath));
                        }
                    }
                    else
                    {
                        Logger.Fatal(string.Format("No ready wim found to recovery: {0}", wimTargetPath));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Fatal(string.Format("Failed to run health check target wim {0} - {1}", wimTargetPath, ex.Message));
            }
            finally
            {
                // Runs on every path, including the early return and exceptions, so the shared
                // mount folder is free for the next partition.
                PartitionHelper.TryUnmountPartition(partitionID, wimRecoveryMP);
            }
        }
        
        /// <summary>
        /// Takes effect at the next tick; a check that is already running is not interrupted.
        /// </summary>
        public void DisableWimHealthCheck(bool disabled)
        {
            Interlocked.Exchange(ref _isDisabled, Convert.ToInt32(disabled));
            Logger.Info(string.Format("wim health check is {0}", disabled ? "disabled" : "enabled"));
        }

        public bool IsInProgress()
        {
            return Convert.ToBoolean(_isInProgress);
        }

        public void Dispose()
        {
            try
            {
                _timer?.Stop();
                _timer?.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Fatal("aborting wim health check exception" + ex.Message);
            }
        }
    }
}
