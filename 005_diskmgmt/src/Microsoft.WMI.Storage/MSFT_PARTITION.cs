using System;
using System.Management;

namespace Microsoft.WMI.Storage
{
    /// <summary>
    /// Wrapper of the Windows Storage WMI class MSFT_Partition (root\Microsoft\Windows\Storage), in the shape of the
    /// classes that mgmtclassgen generates; only the members that the suite calls.
    /// </summary>
    public class MSFT_PARTITION
    {
        private readonly ManagementObject PrivateLateBoundObject;

        public MSFT_PARTITION(ManagementObject theObject)
        {
            PrivateLateBoundObject = theObject ?? throw new ArgumentNullException(nameof(theObject));
        }

        /// <summary>The partition at the path (as MSFT_PartitionToVolume.Partition names it).</summary>
        public MSFT_PARTITION(ManagementPath path) : this(new ManagementObject(new ManagementScope(diskmgmt.PartitionUtils.StorageScope), path, null))
        {
        }

        public uint DiskNumber
        {
            get { return Convert.ToUInt32(PrivateLateBoundObject["DiskNumber"]); }
        }

        public uint PartitionNumber => Convert.ToUInt32(PrivateLateBoundObject["PartitionNumber"]);

        public char DriveLetter => Convert.ToChar(PrivateLateBoundObject["DriveLetter"]);

        public ulong Offset => Convert.ToUInt64(PrivateLateBoundObject["Offset"]);

        public ulong Size => Convert.ToUInt64(PrivateLateBoundObject["Size"]);

        /// <summary>The GPT type GUID in braces; empty on an MBR disk.</summary>
        public string GptType => Convert.ToString(PrivateLateBoundObject["GptType"]);

        public bool IsActive => Convert.ToBoolean(PrivateLateBoundObject["IsActive"]);

        /// <summary>Every partition of every disk.</summary>
        public static PartitionCollection GetInstances() =>
            StorageQuery.GetInstances<PartitionCollection, MSFT_PARTITION>("MSFT_Partition", o => new MSFT_PARTITION(o));

        /// <summary>Deletes the partition; 0 on success, else the WMI error code.</summary>
        public uint DeleteObject(out ManagementBaseObject ExtendedStatus) => Invoke("DeleteObject", out ExtendedStatus);

        /// <summary>Grows or shrinks the partition to Size bytes; 0 on success, else the WMI error code.</summary>
        public uint Resize(ulong Size, out ManagementBaseObject ExtendedStatus) => Invoke("Resize", out ExtendedStatus, "Size", Size);

        private uint Invoke(string method, out ManagementBaseObject extendedStatus, params object[] nameValues)
        {
            ManagementBaseObject inParams = PrivateLateBoundObject.GetMethodParameters(method);
            for (int i = 0; i < nameValues.Length; i += 2)
                inParams[(string)nameValues[i]] = nameValues[i + 1];
            ManagementBaseObject outParams = PrivateLateBoundObject.InvokeMethod(method, inParams, null);
            extendedStatus = outParams.Properties["ExtendedStatus"].Value as ManagementBaseObject;
            return Convert.ToUInt32(outParams.Properties["ReturnValue"].Value);
        }

        public class PartitionCollection : System.Collections.Generic.List<MSFT_PARTITION>
        {
        }

        /// <summary>Adds a mount point or drive letter ("X:") to the partition; 0 on success, else the WMI error code.</summary>
        public uint AddAccessPath(string AccessPath, bool AssignDriveLetter, out ManagementBaseObject ExtendedStatus) =>
            Invoke("AddAccessPath", out ExtendedStatus, "AccessPath", AccessPath, "AssignDriveLetter", AssignDriveLetter);
    }
}
