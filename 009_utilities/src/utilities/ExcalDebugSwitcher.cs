/*
 * Reads and writes debug override values under two HKLM registry subkeys, always through Utils in
 * the 64-bit registry view. The typed getters fall back to the caller's default when the value is
 * missing or cannot be parsed, and most of them also fall back on release builds. The named
 * wrappers each bind one value name to one of the two subkeys. The setters store values as
 * strings. One static flag, settable in code, takes priority over the registry when choosing the
 * staging DAWS backend.
 */
using System.Diagnostics;
using utilities;

namespace utilities
{
    public class ExcalDebugSwitcher
    {
        /// <summary>
        /// Subkey for agent-side switches, used as a path under the local machine hive; the Common
        /// entry below holds shared ones.
        /// </summary>
        public const string Agent_Debug_HKLM_Regsitry_Entry = @"SOFTWARE\TORRITIX\SARemediation\Agent\Debug";
        public const string Common_Debug_HKLM_Regsitry_Entry = @"SOFTWARE\TORRITIX\SARemediation\Common\Debug";
        /// <summary>
        /// Value names for the DAWS and in-app backend switches, read and written only inside this
        /// class.
        /// </summary>
        private const string DawsKey = "StagingDawsBackend";
        private const string InAppStage = "InAppStage";

        /// <summary>
        /// Process-wide and unsynchronized; once set to true, GetDawsBackendType returns true
        /// without reading the registry.
        /// </summary>
        private static bool _isSosStagingDawsServer = false;
        
        public static bool IsSosStagingDawsServer
        {
            get
            {
                return _isSosStagingDawsServer;
            }
            set
            { 
                _isSosStagingDawsServer= value;
            }
        }

        #region "TelemetryUtility"

        public const string TelemetryUtilityInterval                        = "TelemetryUtilityInterval";
        public const string TelemetryUtilityDelay                           = "TelemetryUtilityDelay";
        public const string ManiSignatureName                               = "Manifestsignature";
        public const string ManiUpdateCountName                             = "Manifestupdatecount";
        public const string ErrorCodeName                                   = "DeployErrorCode";
        public const string ManiBuildName                                   = "BuildString";

        #endregion

        /// <summary>
        /// The 64-bit view makes a 32-bit process read the same keys as a 64-bit one instead of the
        /// WOW6432Node copy.
        /// </summary>
        public static bool GetDebugRegistryValue(string path, string keyName, out object value)
        {
            return Utils.GetLocalMachineRegistryString(path, keyName, out value, Microsoft.Win32.RegistryView.Registry64);
        }

        public static bool SetDebugRegistryValue(string path, string keyName, object value, Microsoft.Win32.RegistryValueKind valueKind)
        {
            return Utils.SetLocalMachineRegistryKey(path, keyName, value, valueKind, Microsoft.Win32.RegistryView.Registry64);
        }

        /// <summary>
        /// In release builds the registry is never read and defaultValue is returned. Otherwise the
        /// value must be a string that bool.TryParse accepts: "TRUE" or "false" parse, but "1" or a
        /// DWORD value (not a string, so the as-cast gives null) leave the default.
        /// </summary>
        public static bool getKeyAsBoolean(string path, string keyName, bool defaultValue)
        {
            bool ret = defaultValue;
            if (!Utils.IsReleaseBuild())
            {
                object val;
                if (GetDebugRegistryValue(path, keyName, out val))
                {
                    bool valuevalue;
                    if (bool.TryParse(val as string, out valuevalue))
                    {
                        ret = valuevalue;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The defaultValue parameter is the value actually written, as "True" or "False" in a
        /// string value, so getKeyAsBoolean can parse it back. On release builds nothing is written
        /// and false is returned.
        /// </summary>
        public static bool setKeyAsBoolean(string path, string keyName, bool defaultValue)
        {
            bool ret = false;
            if (!Utils.IsReleaseBuild())
            {
                ret = SetDebugRegistryValue(path, keyName, defaultValue.ToString(), Microsoft.Win32.RegistryValueKind.String);
            }
            return ret;
        }

        /// <summary>
        /// Unlike setKeyAsBoolean, this writes on release builds as well.
        /// </summary>
        public static bool setKeyAsString(string path, string keyName, object value)
        {
            bool ret = SetDebugRegistryValue(path, keyName, value, Microsoft.Win32.RegistryValueKind.String);
            return ret;
        }

        /// <summary>
        /// Same flow as getKeyAsBoolean: a stored "42" yields 42, while "abc", a DWORD value, a
        /// missing value or a release build yield defaultValue.
        /// </summary>
        public static int getKeyAsInt(string path, string keyName, int defaultValue)
        {
            int ret = defaultValue;
            if (!Utils.IsReleaseBuild())
            {
                object val;
                if (GetDebugRegistryValue(path, keyName, out val))
                {
                    int valuevalue;
                    if (int.TryParse(val as string, out valuevalue))
                    {
                        ret = valuevalue;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the stored text unchanged; a non-string value, such as a DWORD, keeps
        /// defaultValue.
        /// </summary>
        public static string getKeyAsString(string path, string keyName, string defaultValue)
        {
            string ret = defaultValue;
            if (!Utils.IsReleaseBuild())
            {
                object val;
                if (GetDebugRegistryValue(path, keyName, out val))
                {
                    if(val is string)
                    {
                        ret = val as string;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes "True" or "False" to the Common subkey on any build type.
        /// </summary>
        public static bool SetDawsBackendType(bool StagingDaws)
        {
            bool ret = SetDebugRegistryValue(Common_Debug_HKLM_Regsitry_Entry, DawsKey, StagingDaws.ToString(), Microsoft.Win32.RegistryValueKind.String);
            return ret;
        }

        /// <summary>
        /// Has no release-build check. The in-memory flag wins; the registry is consulted only when
        /// the flag is false, so the result is true if either the flag is set or the stored string
        /// parses as true.
        /// </summary>
        public static bool GetDawsBackendType()
        {
            bool useStagingServer = IsSosStagingDawsServer;
            if (!(useStagingServer))
            {
                object val;
                if (GetDebugRegistryValue(Common_Debug_HKLM_Regsitry_Entry, DawsKey, out val))         
                {
                    bool valuevalue;
                    if (bool.TryParse(val as string, out valuevalue))
                    {
                        useStagingServer = valuevalue;
                    }
                }
            }
            return (useStagingServer);
        }

        public static bool SetInAppBackendType(bool isStaging)
        {
            bool ret = SetDebugRegistryValue(Common_Debug_HKLM_Regsitry_Entry, InAppStage, isStaging.ToString(), Microsoft.Win32.RegistryValueKind.String);
            return ret;
        }

        /// <summary>
        /// Also has no release-build check: false unless the Common subkey holds a string that
        /// parses as true.
        /// </summary>
        public static bool IsInAppStageType()
        {
            bool useStagingServer = false;
            object val;
            if (GetDebugRegistryValue(Common_Debug_HKLM_Regsitry_Entry, InAppStage, out val))
            {
                bool valuevalue;
                if (bool.TryParse(val as string, out valuevalue))
                {
                    useStagingServer = valuevalue;
                }
            }
            return (useStagingServer);
        }

        public static bool ShouldUseLocalFileSysForMailbox(bool defaultValue)
        {
            return getKeyAsBoolean(Agent_Debug_HKLM_Regsitry_Entry, "UseLocalFileSysForMailbox", defaultValue);
        }

        public static bool ShouldAgentAttachToDebugger()
        {
            return getKeyAsBoolean(Agent_Debug_HKLM_Regsitry_Entry, "agent.debuggeron", false);
        }

        public static bool SetUseLocalFileSysForMailbox(bool value)
        {
            // Writes the same value name that ShouldUseLocalFileSysForMailbox reads.
            return setKeyAsString(Agent_Debug_HKLM_Regsitry_Entry, "UseLocalFileSysForMailbox", value);
        }

        /// <summary>
        /// Pairs with ShouldUseLocalProfile, which reads the same value name.
        /// </summary>
        public static bool SetUseLocalProfile(bool value)
        {
            return setKeyAsString(Agent_Debug_HKLM_Regsitry_Entry, "ShouldUseLocalProfile", value);
        }


        public static bool DoNotCheckPlatformSupport(bool defaultValue)
        {
            return getKeyAsBoolean(Common_Debug_HKLM_Regsitry_Entry, "DoNotCheckPlatformSupport", defaultValue);
        }
        public static bool SetNotCheckPlatformSupport(bool value)
        {
            // Pairs with DoNotCheckPlatformSupport above.
            return setKeyAsString(Common_Debug_HKLM_Regsitry_Entry, "DoNotCheckPlatformSupport", value);
        }

        public static bool DoNotCheckOSSupport(bool defaultValue)
        {
            return getKeyAsBoolean(Common_Debug_HKLM_Regsitry_Entry, "DoNotCheckOSSupport", defaultValue);
        }

        public static bool SetDoNotCheckOSSupport(bool value)
        {
            return setKeyAsString(Common_Debug_HKLM_Regsitry_Entry, "DoNotCheckOSSupport", value);
        }

        public static bool EnableDebugAssetInUtilsLog(bool defaultValue)
        {
            return getKeyAsBoolean(Common_Debug_HKLM_Regsitry_Entry, "EnableDebugAssetInUtilsLog", defaultValue);
        }
        /// <summary>
        /// Only the process whose executable path ends with the named service file reads the
        /// registry switch; any other process gets defaultValue. EndsWith here is case-sensitive,
        /// so a path differing only in letter case also falls back to the default.
        /// </summary>
        public static bool FlushMailboxDataAtOnceIfChanged(bool defaultValue)
        {
            bool ret;
            // The Process object returned for the current process is disposed as soon as its path
            // has been read.
            using(Process curProc = System.Diagnostics.Process.GetCurrentProcess())
            {
                string path = curProc.MainModule.FileName;
                if (path.EndsWith("\\TorritixSupportAssistRemedationService.exe"))
                {
                    ret = getKeyAsBoolean(Agent_Debug_HKLM_Regsitry_Entry, "FlushMailboxDataAtOnceIfChanged", defaultValue);
                }
                else
                {
                    ret = defaultValue;
                }
            }
            return ret;
        }

        public static bool ShouldUseLocalTelemetry(bool defaultValue = false)
        {
            return getKeyAsBoolean(Agent_Debug_HKLM_Regsitry_Entry, "ShouldUseLocalTelemetry", defaultValue);
        }

        public static bool ShouldUseLocalProfile(bool defaultValue = false)
        {
            return getKeyAsBoolean(Agent_Debug_HKLM_Regsitry_Entry, "ShouldUseLocalProfile", defaultValue);
        }

        public static bool ShouldKeepOldProfiles(bool defaultValue = false)
        {
            return getKeyAsBoolean(Agent_Debug_HKLM_Regsitry_Entry, "ShouldKeepOldProfiles", defaultValue);
        }

        /// <summary>
        /// With no registry override, or on release builds, the ratio is 1.
        /// </summary>
        public static int ProfileCheckFrequencyRatio(int defaultVRatio = 1)
        {
            return getKeyAsInt(Agent_Debug_HKLM_Regsitry_Entry, "ProfileCheckFrequencyRatio", defaultVRatio);
        }

        public static bool ShouldInstallInstantRestoreInPerformanceMode(bool defaultValue = false)
        {
            // The registry value name, ShouldUsePerfMode, differs from the method name.
            return getKeyAsBoolean(Agent_Debug_HKLM_Regsitry_Entry, "ShouldUsePerfMode", defaultValue);
        }

        public static bool LogSeeds(bool defaultValue = false)
        {
            return getKeyAsBoolean(Common_Debug_HKLM_Regsitry_Entry, "LogSeeds", defaultValue);
        }

     
        /// <summary>
        /// Attach to the debugger before continue
        /// </summary>
        /// <param name="attach">Break into the debugger and attach if the debugger not already attached</param>
        public static void AttachToDebugger(bool attach)
        {
            if (!attach)
                return; 
            if (Debugger.IsAttached)
                return;
            // Prompts for a debugger to attach and blocks this thread until it has been handled.
            Debugger.Launch();
        }
    }
}
