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
            Dsp = SOS // the Torritix support partition ("DELLSUPPORT") is the Service OS partition
        }

        private const string StorageScope = @"\\.\root\Microsoft\Windows\Storage";

        private static readonly Dictionary<CompID, Guid> GptTypes = new Dictionary<CompID, Guid>
        {
            { CompID.SOS, SOSProfile.TORRITIX_SUPPORT_OEM_GUID },
            { CompID.ESP, SOSProfile.PARTITION_SYSTEM_GUID }
        };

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
            if (!TryMountPartition(CompID.SOS, mountPoint, partition))
                throw new IOException("The support partition can't be mounted at " + mountPoint);
            string missing = checkKeyFiles && keyFiles != null ? keyFiles.Find(file => !File.Exists(Path.Combine(mountPoint, file))) : null;
            if (missing != null)
            {
                TryUnmountPartition(CompID.SOS, mountPoint);
                throw new IOException("The support partition lacks " + missing);
            }
        }

        /// <summary>Mounts the EFI system partition at mountPoint; throws IOException when it can't.</summary>
        public static void mount_esp(string mountPoint)
        {
            if (!TryMountPartition(CompID.ESP, mountPoint))
                throw new IOException("The EFI system partition can't be mounted at " + mountPoint);
        }

        /// <summary>Unmounts the support partition from mountPoint; throws IOException when it stays mounted.</summary>
        public static void umount_dellsupport(string mountPoint)
        {
            if (!TryUnmountPartition(CompID.SOS, mountPoint))
                throw new IOException("The support partition can't be unmounted from " + mountPoint);
        }

        /// <summary>Unmounts the EFI system partition from mountPoint; throws IOException when it stays mounted.</summary>
        public static void umount_esp(string mountPoint)
        {
            if (!TryUnmountPartition(CompID.ESP, mountPoint))
                throw new IOException("The EFI system partition can't be unmounted from " + mountPoint);
        }

        private static ManagementObject FindPartition(CompID part)
        {
            string query = "SELECT * FROM MSFT_Partition WHERE GptType = '{" + GptTypes[part] + "}'";
            using (var searcher = new ManagementObjectSearcher(new ManagementScope(StorageScope), new ObjectQuery(query)))
            {
                foreach (ManagementObject partition in searcher.Get())
                    return partition;
            }
            return null;
        }
    }
}
