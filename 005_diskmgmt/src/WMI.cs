using System;
using System.Management;
using System.Threading.Tasks;

namespace diskmgmt
{
    /// <summary>
    /// Partition and volume changes through Windows Storage WMI (methods of MSFT_Partition and MSFT_Volume).
    /// Each answers true when WMI reports success (ReturnValue 0), false on an error or when WMI can't be reached.
    /// </summary>
    public static class WMI
    {
        public static Task<bool> FormatPartition(ManagementObject volume, string label, FileSystem fs, bool quickFormat)
        {
            return Invoke(volume, "Format", "FileSystem", fs.ToString(), "FileSystemLabel", label, "Full", !quickFormat);
        }

        public static Task<bool> ResizePartition(ManagementObject partition, ulong sizeInBytes)
        {
            return Invoke(partition, "Resize", "Size", sizeInBytes);
        }

        public static Task<bool> DeletePartition(ManagementObject partition)
        {
            return Invoke(partition, "DeleteObject");
        }

        public static Task<bool> MountPartition(ManagementObject partition, string mountPoint)
        {
            return Invoke(partition, "AddAccessPath", "AccessPath", mountPoint);
        }

        /// <summary>Removes the mount point, or the partition's drive letter when none is given.</summary>
        public static Task<bool> UnMountPartition(ManagementObject partition, string mountPoint)
        {
            if (string.IsNullOrEmpty(mountPoint) && partition != null)
            {
                mountPoint = Convert.ToChar(partition["DriveLetter"]) + @":\";
            }
            return Invoke(partition, "RemoveAccessPath", "AccessPath", mountPoint);
        }

        public static Task<bool> SetFileSystemLabel(ManagementObject volume, string label)
        {
            return Invoke(volume, "SetFileSystemLabel", "FileSystemLabel", label);
        }

        public static Task<bool> SetPartitionAttributes(ManagementObject partition, bool isReadOnly, bool noDefaultDriveLetter, bool isActive, bool isHidden)
        {
            return Invoke(partition, "SetAttributes", "IsReadOnly", isReadOnly, "NoDefaultDriveLetter", noDefaultDriveLetter,
                "IsActive", isActive, "IsHidden", isHidden);
        }

        // Calls the WMI method with the given (name, value) pairs as its input parameters.
        private static Task<bool> Invoke(ManagementObject target, string method, params object[] nameValues)
        {
            return Task.Run(() =>
            {
                try
                {
                    ManagementBaseObject inParams = target.GetMethodParameters(method);
                    for (int i = 0; i < nameValues.Length; i += 2)
                    {
                        inParams[(string)nameValues[i]] = nameValues[i + 1];
                    }
                    ManagementBaseObject outParams = target.InvokeMethod(method, inParams, null);
                    uint result = Convert.ToUInt32(outParams["ReturnValue"]);
                    if (result != 0)
                    {
                        LogWrapper.Logger.Error($"WMI {method} returned {result}");
                    }
                    return result == 0;
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error($"WMI {method} failed: {ex.Message}");
                    return false;
                }
            });
        }
    }
}
