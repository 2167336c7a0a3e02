/*
 * Defines plain data objects that describe disks and partitions, plus a logger adapter that the
 * disk library and the cloner write through. DiskInfo and PartitionInfo carry values filled in
 * elsewhere and derive two read-only values from them. JalleroLogger forwards every log level to
 * the shared LogWrapper logger, which its constructor initializes.
 */
using Jallero.DiskMgmt;
using PartitionManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using static PartitionManagement.CallbackReport;
using diskmgmt;

namespace PartitionManagement
{
    public class DiskInfo
    {
        //Disk Id and Disk Number combination is unique for any disk in the system
        //disk a is 0
        //disk b is 1
        //disk c is 2
        public DiskInfo()
        {
            // Partitions starts as an empty list and its setter is private, so callers add to this
            // list rather than replace it.
            Partitions = new List<PartitionInfo>();
        }
        public string DiskDisplayName { get; set; }
        public uint DiskNumber { get; set; }
        public ulong DiskSizeBytes { get; set; }
        public ulong CloneRequiredMinSize { get; set; }
        public ulong FreeDiskSpaceBytes { get; set; }
        public string DiskID { get; set; }
        public string SerialNumber { get; set; }
        public OperatingSystem InstalledOperatingSystem {
            // Returns Windows when any partition reports an installed OS. A null or empty list, or
            // a list with no such partition, gives Unknown.
            get
            {
                if (this.Partitions?.Count > 0)
                {
                    if (this.Partitions.Any(par => par.HasInstalledOS))
                    {
                        return OperatingSystem.Windows;
                    }
                }

                return OperatingSystem.Unknown;
            }
        }
        public DiskType Type { get; set; }
        public bool IsInternalDisk { get; set; }

        public List<PartitionInfo> Partitions { get; private set; }
    }

    public class PartitionInfo
    {
        public string PartitionDisplayName { get; set; }
        public UInt32 PartitionNumber { get; set; }
        public ushort LetterNumber { get; set; }
        public string PartitionLabel { get; set; }
        public bool IsGptLayout { get; set; }
        public bool IsNTFSFormat { get; set; }
        public Guid PartTypeId { get; set; }
        public bool HasInstalledOS { get; set; }
        public string PartitionRootPath
        {
            get
            {
                // LetterNumber is 1-based: 1 is A and 3 is C. A value of 0 or above 26 returns an
                // empty string.
                if (this.LetterNumber == 0 || this.LetterNumber > 26) //only consider 'A' to 'Z'
                {
                    return string.Empty;
                }
                Char driveLetter = (Char)(LetterNumber + 'A' - 1);
                // Path.Combine with a single element returns it unchanged, so 3 yields "C:\".
                return Path.Combine(new[] { driveLetter.ToString() + @":\" });
            }
        }
    }

    public class JalleroLogger : IHdmEngineLogger
    {
        public string LogPath { get; set; }
        public string BluescreenLogDir { get; set; }
        /// <summary>
        /// Each level method passes the format string and arguments straight to LogWrapper.Logger.
        /// </summary>
        public void Debug(string format, params object[] args)
        {
            LogWrapper.Logger.Debug(format, args);
        }

        public void DebugIf(bool condition, string format, params object[] args)
        {
            LogWrapper.Logger.DebugIf(condition, format, args);
        }

        public void Error(string format, params object[] args)
        {
            LogWrapper.Logger.Error(format, args);
        }

        public void ErrorIf(bool condition, string format, params object[] args)
        {
            LogWrapper.Logger.ErrorIf(condition, format, args);
        }

        public void Fatal(string format, params object[] args)
        {
            LogWrapper.Logger.Fatal(format, args);
        }

        public void FatalIf(bool condition, string format, params object[] args)
        {
            LogWrapper.Logger.FatalIf(condition, format, args);
        }

        public void Info(string format, params object[] args)
        {
            LogWrapper.Logger.Info(format, args);
        }

        public void InfoIf(bool condition, string format, params object[] args)
        {
            LogWrapper.Logger.InfoIf(condition, format, args);
        }

        public void Warn(string format, params object[] args)
        {
            LogWrapper.Logger.Warn(format, args);
        }

        public void WarnIf(bool condition, string format, params object[] args)
        {
            LogWrapper.Logger.WarnIf(condition, format, args);
        }

        public JalleroLogger(string logFile)
        {
            // The third argument is true for non-release builds. Both directory properties are set
            // to the folder that contains the log file.
            LogWrapper.Logger.Init(logFile,null,!utilities.Utils.IsReleaseBuild());
            LogPath= Path.GetDirectoryName(logFile);
            BluescreenLogDir = Path.GetDirectoryName(logFile);
        }
    }
}
