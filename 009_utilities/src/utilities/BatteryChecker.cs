using System;
using NativeWrapper;

namespace utilities
{
    /// <summary>The machine's power source and battery charge (kernel32 GetSystemPowerStatus).</summary>
    public static class BatteryChecker
    {
        /// <summary>True when the machine runs on AC power.</summary>
        public static bool IsACPowerPluggedIn() => GetPowerStatus().ACLineStatus == 1;

        /// <summary>The battery's charge in percent; 255 when unknown (no battery).</summary>
        public static int GetBatteryLifePercent() => GetPowerStatus().BatteryLifePercent;

        /// <summary>
        /// The power status; where Windows' power API is missing (Mono) the answer of a machine without battery: on AC,
        /// no system battery, charge unknown.
        /// </summary>
        internal static WinAPI.SYSTEM_POWER_STATUS GetPowerStatus()
        {
            try
            {
                WinAPI.SYSTEM_POWER_STATUS status;
                if (WinAPI.GetSystemPowerStatus(out status))
                    return status;
                throw new System.ComponentModel.Win32Exception();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                LogWrapper.Logger.Warn("GetPowerStatus: no power API here: " + ex.Message);
                return new WinAPI.SYSTEM_POWER_STATUS { ACLineStatus = 1, BatteryFlag = 128, BatteryLifePercent = 255 };
            }
        }
    }
}
