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

        /// <summary>Adds a mount point or drive letter ("X:") to the partition; 0 on success, else the WMI error code.</summary>
        public uint AddAccessPath(string AccessPath, bool AssignDriveLetter, out ManagementBaseObject ExtendedStatus)
        {
            ManagementBaseObject inParams = PrivateLateBoundObject.GetMethodParameters("AddAccessPath");
            inParams["AccessPath"] = AccessPath;
            inParams["AssignDriveLetter"] = AssignDriveLetter;
            ManagementBaseObject outParams = PrivateLateBoundObject.InvokeMethod("AddAccessPath", inParams, null);
            ExtendedStatus = outParams.Properties["ExtendedStatus"].Value as ManagementBaseObject;
            return Convert.ToUInt32(outParams.Properties["ReturnValue"].Value);
        }
    }
}
