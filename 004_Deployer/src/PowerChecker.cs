/*
 * Decides whether there is enough power to run an update. On AC power the answer is yes. On
 * battery it is no only when the downloads include either of two SOS folders and the charge is at
 * or below MIN_UPDATE_POWER. Any exception while reading the power state also gives no.
 */
using System;
using System.IO;
using LogWrapper;
using utilities;

namespace Deployer
{
    class PowerChecker
    {
        public static int MIN_UPDATE_POWER = 50;

        private static bool isUpdatingSOS(string downloadBase)
        {
            string sosDownloadDir = Path.Combine(downloadBase, "SOS/TorritixSupport");
            string espDownloadDir = Path.Combine(downloadBase, "SOS/ESP");
            if (Directory.Exists(sosDownloadDir) || Directory.Exists(espDownloadDir))
            {
                return true;
            }
            return false;
        }

        public static bool isPowerSupportUpdate(string downloadBase)
        {
            bool isOk = true;
            try
            {
                if (!BatteryChecker.IsACPowerPluggedIn())
                {
                    Logger.Info("PowerChecker.isPowerSupportUpdate(): power is not plugged in");
                    if (isUpdatingSOS(downloadBase))
                    {
                        int percentage = BatteryChecker.GetBatteryLifePercent();
                        // The limit is inclusive: with the default 50, a battery at 50% blocks the
                        // update and 51% allows it.
                        if (percentage <= MIN_UPDATE_POWER)
                        {
                            Logger.Warn(
                                string.Format("PowerChecker.isPowerSupportUpdate(): battery life percent <= {0}",
                                    MIN_UPDATE_POWER));
                            isOk = false;
                        }
                    }
                }
                else
                {
                    Logger.Info("PowerChecker.isPowerSupportUpdate(): power is plugged in");
                }
            }
            catch (Exception e)
            {
                Logger.Info(string.Format("PowerChecker.isPowerSupportUpdate(): Got exception {0}", e));
                // A failure to read the AC or battery state is treated as not enough power.
                isOk = false;
            }

            return isOk;
        }
    }
}
