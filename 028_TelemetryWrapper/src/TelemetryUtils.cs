using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NativeWrapper;
using SOSDataContract;
using SoltaDor;
using TelemetryWrapper.CoreData;
using utilities;

namespace TelemetryWrapper
{
    /// <summary>The machine facts that every event of the suite carries (versions, partitions, BIOS, sender).</summary>
    public class TelemetryUtils
    {
        /// <summary>The version of the running program.</summary>
        public string GetRunningVersion()
        {
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return program.GetName().Version?.ToString() ?? BaseEvent.UNDEFINED;
        }

        /// <summary>The Service OS's version: its own inside it, else the one the installer recorded.</summary>
        public string GetSOSVersion()
        {
            if (Utils.IsSOSEnvironment())
            {
                return GetRunningVersion();
            }

            return UpdaterUtils.GetLocalBaseSOSWimVersion()?.ToString() ?? BaseEvent.UNDEFINED;
        }

        /// <summary>How the Service OS was started (its boot media); "NA" outside it.</summary>
        public string SosInvocationType
        {
            get
            {
                if (!Utils.IsSOSEnvironment())
                {
                    return BaseEvent.UNDEFINED;
                }

                return (PartitionInfoMng.SOSExternalBootDrive == null ? BootupMediaEnum.localsos : BootupMediaEnum.externalsosusb).ToString();
            }
        }

        public string GetAppsessionId(AppEnum app)
        {
            return AppSessionManager.Instance.GetApplicationSessionId(app.ToString());
        }

        /// <summary>Good when the support partition is mounted, Mountable when it can be, else Missing.</summary>
        public string GetDellsupportStatus()
        {
            if (IsMounted(PartitionType.TorritixSupport, PartitionType.HDDTorritixSupport))
            {
                return SOSEnums.PartitionStatus.Good.ToString();
            }

            if (!Utils.IsSOSEnvironment() && PartitionHelper.IsTorritixSupportPartitionExist(new List<string>()))
            {
                return SOSEnums.PartitionStatus.Mountable.ToString();
            }

            return SOSEnums.PartitionStatus.Missing.ToString();
        }

        public string GetWreStatus()
        {
            return (IsMounted(PartitionType.WinreTools) ? SOSEnums.PartitionStatus.Good : SOSEnums.PartitionStatus.Missing).ToString();
        }

        public string GetImagePartitionStatus()
        {
            return (IsMounted(PartitionType.Image) ? SOSEnums.PartitionStatus.Good : SOSEnums.PartitionStatus.Missing).ToString();
        }

        /// <summary>True when the BIOS can run the Service OS (its SMBIOS capability token).</summary>
        public bool GetBiosCapablility()
        {
            try
            {
                return SMbios_utils.isExcaliburCapableBIOS(WinAPI.Provider.RSMB, 0);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Warn("TelemetryUtils.GetBiosCapablility(): " + ex.Message);
                return false;
            }
        }

        /// <summary>True when the BIOS has the Service OS enabled (its token, read once SystemHelperFactory runs).</summary>
        public bool IsSOSEnabled()
        {
            try
            {
                return SystemHelper.SystemHelperFactory.Instance?.BiosInterop?.IsSosEnabled() ?? false;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Warn("TelemetryUtils.IsSOSEnabled(): " + ex.Message);
                return false;
            }
        }

        public string GetSenderName(AppEnum app)
        {
            switch (app)
            {
                case AppEnum.SOSAPP:
                case AppEnum.OSRI:
                    return SOSEnums.SenderEnum.sos.ToString();
                case AppEnum.HelperApp:
                    return SOSEnums.SenderEnum.helper.ToString();
                default:
                    return SOSEnums.SenderEnum.agent.ToString();
            }
        }

        private static bool IsMounted(params PartitionType[] partitions)
        {
            return partitions.Select(PartitionInfoMng.GetMountedDriveRoot).Any(root => root != null && Directory.Exists(root));
        }
    }
}
