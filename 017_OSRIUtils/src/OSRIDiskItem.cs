/*
 * Disk record used by the restore disk picker; it adds selection results and display text to the
 * inherited disk data.
 */
using System;
using System.Management;
using diskmgmt;
using utilities;
using SoltaDor;
using Microsoft.WMI.Storage;

namespace OSRIUtils
{
    public class OSRIDiskItem : Disk
    {
        private OSRIDiskDataType m_dataType;

        public OSRIDiskItem(MSFT_DISK argMSFTDiskObj, MSFT_PHYSICALDISK argPhysicalDiskObj)
            : base(argMSFTDiskObj, argPhysicalDiskObj)
        {
        }

        public OSRIDiskItem(Win32_Diskdrive argWin32DiskDriveObj, MSFT_PHYSICALDISK argPhysicalDiskObj)
            : base(argWin32DiskDriveObj, argPhysicalDiskObj)
        {
        }

        /// <summary>
        /// Set to Windows10 by OSRIDiskDetector.GetValidDisks when a Windows 10 critical file is
        /// found on the disk.
        /// </summary>
        public OSRIDiskDataType DataType
        {
            get { return m_dataType; }
            set { m_dataType = value; }
        }

        /// <summary>
        /// Set true only on the default choice that GetValidDisks picks.
        /// </summary>
        public Boolean IsRecommended { get; set; } = false;

        public UInt64 UsedSize { get; set; }

        public String FreeOfTotal { get; set; }

        public String DiskTypeDesc { get; set; }

        public String OSDesc { get; set; }

        /// <summary>
        /// Shows the model followed by the size in display form.
        /// </summary>
        public override string ToString()
        {
            return $"{base.Model}, " + $"{FileUtils.GetFileSizeDisplayName((Int64)base.Size)}";
        }
    }
}
