using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace utilities
{
    /// <summary>
    /// Mounts the suite's partitions of the boot disk at a folder and unmounts them again (Windows Storage WMI:
    /// MSFT_Partition access paths). Not SystemHelper.PartitionHelper, which mounts at temporary symbolic links.
    /// </summary>
    public static class PartitionHelper
    {
        /// <summary>The partitions that the suite mounts.</summary>
        public enum CompID
        {
            SOS,
            ESP,
            WRE, // the WinRE tools partition (WINRETOOLS)
            Dsp = SOS, // the Torritix support partition ("DELLSUPPORT") is the Service OS partition
            MainOS = SOS, // 021 mounts the support partition under this name (its apps\bin\MainUI.exe)
            WINRE = WRE
        }

        private static readonly Dictionary<CompID, Guid> GptTypes = new Dictionary<CompID, Guid>
        {
            { CompID.SOS, SOSProfile.TORRITIX_SUPPORT_OEM_GUID },
            { CompID.ESP, SOSProfile.PARTITION_SYSTEM_GUID },
            { CompID.WRE, SOSProfile.PARTITION_MSFT_RECOVERY_GUID }
        };

        /// <summary>Finds the support partition and mounts it at its default mount point.</summary>
        public class TorritixSupportFinder
        {
            public static readonly string default_mp_dellsupport = Path.Combine(DorviNor.MainOSContents.ExcaliburDataFolder, @"plugin\sosinstaller\dellsupport");
            public string access_path { get; private set; } = default_mp_dellsupport;
            public ManagementObject partition_obj { get; private set; }

            /// <summary>Mounts it at access_path; unless skipKeyFilesCheck, sources\sos.wim and sources\boot.sdi must be on it. Throws IOException when not.</summary>
            public void find(bool skipKeyFilesCheck = false)
            {
                partition_obj = FindPartition(CompID.SOS);
                mount_dellsupport(access_path, partition_obj, !skipKeyFilesCheck,
                    new List<string> { SOSProfile.TORRITIX_SUPPORT_KEY_FILE_SOS, SOSProfile.TORRITIX_SUPPORT_KEY_FILE_BOOT });
            }
        }

        /// <summary>Finds the EFI system partition and mounts it at its default mount point.</summary>
        public class ESPFinder
        {
            public static readonly string default_mp_esp = Path.Combine(DorviNor.MainOSContents.ExcaliburDataFolder, @"plugin\sosinstaller\esp");
            public string access_path { get; private set; } = default_mp_esp;

            /// <summary>Mounts it at access_path; throws IOException when it can't.</summary>
            public void find() => mount_esp(access_path);
        }

        /// <summary>
        /// Adds the firmware boot entry that starts the Service OS (its image on the support partition that ds found) from the
        /// ESP that esp mounted (its EFI\Microsoft\Boot\BCD); throws InvalidOperationException when bcdedit fails.
        /// </summary>
        public static void customize_boot_config(TorritixSupportFinder ds, ESPFinder esp)
        {
            if (!OSUtilities.CreateSOSBootEntry(Path.Combine(esp.access_path, @"EFI\Microsoft\Boot\BCD")))
                throw new InvalidOperationException("The Service OS boot entry can't be made on " + esp.access_path);
        }

        /// <summary>True when path is a drive's root ("X:\").</summary>
        public static bool isDriveletter(string path) => path != null && path.TrimEnd('\\').Length == 2 && path[1] == ':';

        /// <summary>True when a volume is mounted at the folder path (a mount point is a reparse point).</summary>
        public static bool isMounted(string path) =>
            isDriveletter(path) ? Directory.Exists(path) : Directory.Exists(path) && new DirectoryInfo(path).Attributes.HasFlag(FileAttributes.ReparsePoint);

        /// <summary>Mounts the WinRE tools partition at mountPoint; each of keyFiles must be on it. Throws IOException when not.</summary>
        public static void mount_wre(string mountPoint, List<string> keyFiles = null)
        {
            Mount(CompID.WRE, "WinRE tools partition", mountPoint, null, keyFiles);
        }

        /// <summary>Unmounts the WinRE tools partition from mountPoint; throws IOException when it stays mounted.</summary>
        public static void umount_wre(string mountPoint)
        {
            Unmount(CompID.WRE, "WinRE tools partition", mountPoint);
        }

        /// <summary>Mounts the WinRE tools partition at path when either of its key files (winre.wim, boot.sdi) is on it.</summary>
        public static bool TryMountWREPartionWithEitherKeyFile(string path)
        {
            if (!TryMountPartition(CompID.WRE, path))
                return false;
            if (SOSProfile.wre_crit_paths.Exists(file => File.Exists(Path.Combine(path, file))))
                return true;
            TryUnmountPartition(CompID.WRE, path);
            return false;
        }

        /// <summary>True when the support partition can be mounted and holds each of keyFiles.</summary>
        public static bool IsTorritixSupportPartitionExist(List<string> keyFiles) => HasKeyFiles(CompID.SOS, keyFiles);

        /// <summary>True when the WinRE tools partition can be mounted and holds each of keyFiles.</summary>
        public static bool IsWinREPartitionExist(List<string> keyFiles) => HasKeyFiles(CompID.WRE, keyFiles);

        private static bool HasKeyFiles(CompID part, List<string> keyFiles)
        {
            string path = Path.Combine(Path.GetTempPath(), "sar-" + part + "-" + Guid.NewGuid().ToString("N"));
            if (!TryMountPartition(part, path))
                return false;
            bool found = keyFiles.TrueForAll(file => File.Exists(Path.Combine(path, file)));
            TryUnmountPartition(part, path);
            return found;
        }

        /// <summary>
        /// Mounts the partition at path (an empty folder, created when missing). The partition is found by its GPT
        /// type unless the caller hands in its MSFT_Partition object. False when it can't be mounted.
        /// </summary>
        public static bool TryMountPartition(CompID part, string path, ManagementObject partition = null)
        {
            try
            {
                partition = partition ?? FindPartition(part);
                if (partition == null)
                {
                    LogWrapper.Logger.Error("TryMountPartition: no " + part + " partition found");
                    return false;
                }
                Directory.CreateDirectory(path);
                string accessPath = path.TrimEnd('\\') + "\\";
                uint result = (uint)partition.InvokeMethod("AddAccessPath", new object[] { accessPath, false });
                LogWrapper.Logger.Info(string.Format("TryMountPartition {0} at {1}: {2}", part, path, result));
                return result == 0;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("TryMountPartition {0} at {1} failed: {2}", part, path, ex.Message));
                return false;
            }
        }

        /// <summary>Removes the mount of the partition at path and the folder; true when nothing is mounted there afterwards.</summary>
        public static bool TryUnmountPartition(CompID part, string path)
        {
            try
            {
                if (!Directory.Exists(path))
                    return true;
                ManagementObject partition = FindPartition(part);
                if (partition != null)
                    partition.InvokeMethod("RemoveAccessPath", new object[] { path.TrimEnd('\\') + "\\" });
                Directory.Delete(path, false);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("TryUnmountPartition {0} at {1} failed: {2}", part, path, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Mounts the support partition at mountPoint; with checkKeyFiles, each of keyFiles (relative paths) must be
        /// on it. Throws IOException when it can't be mounted or a key file is missing (it is unmounted again).
        /// </summary>
        public static void mount_dellsupport(string mountPoint, ManagementObject partition = null, bool checkKeyFiles = false, List<string> keyFiles = null)
        {
            Mount(CompID.SOS, "support partition", mountPoint, partition, checkKeyFiles ? keyFiles : null);
        }

        private static void Mount(CompID part, string name, string mountPoint, ManagementObject partition, List<string> keyFiles)
        {
            if (!TryMountPartition(part, mountPoint, partition))
                throw new IOException("The " + name + " can't be mounted at " + mountPoint);
            string missing = keyFiles?.Find(file => !File.Exists(Path.Combine(mountPoint, file)));
            if (missing != null)
            {
                TryUnmountPartition(part, mountPoint);
                throw new IOException("The " + name + " lacks " + missing);
            }
        }

        private static void Unmount(CompID part, string name, string mountPoint)
        {
            if (!TryUnmountPartition(part, mountPoint))
                throw new IOException("The " + name + " can't be unmounted from " + mountPoint);
        }

        /// <summary>Mounts the EFI system partition at mountPoint; throws IOException when it can't.</summary>
        public static void mount_esp(string mountPoint)
        {
            Mount(CompID.ESP, "EFI system partition", mountPoint, null, null);
        }

        /// <summary>Unmounts the support partition from mountPoint; throws IOException when it stays mounted.</summary>
        public static void umount_dellsupport(string mountPoint)
        {
            Unmount(CompID.SOS, "support partition", mountPoint);
        }

        /// <summary>Unmounts the EFI system partition from mountPoint; throws IOException when it stays mounted.</summary>
        public static void umount_esp(string mountPoint)
        {
            Unmount(CompID.ESP, "EFI system partition", mountPoint);
        }

        private static ManagementObject FindPartition(CompID part)
        {
            string query = "SELECT * FROM MSFT_Partition WHERE GptType = '{" + GptTypes[part] + "}'";
            using (var searcher = new ManagementObjectSearcher(new ManagementScope(diskmgmt.PartitionUtils.StorageScope), new ObjectQuery(query)))
            {
                foreach (ManagementObject partition in searcher.Get())
                    return partition;
            }
            return null;
        }
    }
}
