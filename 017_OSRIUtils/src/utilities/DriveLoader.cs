using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace utilities
{
    public class DriveLoader : IDisposable
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ = 1;
        private const uint FILE_SHARE_WRITE = 2;
        private const uint OPEN_EXISTING = 3;
        private const int SECTOR_SIZE = 512;

        [DllImport("kernel32.dll", SetLastError = true)] // MSDN: http://msdn.microsoft.com/en-us/library/aa363858.aspx
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        private FileStream _DriveStream;
        private SafeFileHandle _DriveHandle;
        /// <summary>
        /// Real DRIVE INDEX
        /// </summary>
        private int _diskIndex = -1;
        bool _initialized ;
        /// <summary>
        /// return true if handle is valid
        /// </summary>
        public bool IsInValidHandle { get { return _DriveHandle.IsInvalid; } }

        string DEVICE_PHSYICAL_DRIVE_PRE = "\\\\.\\PhysicalDrive";

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="diskIndex">该值设置为在Mini\CreateofflinePE.cs-》AddRemovableDriversToPE方法中计算的 DriveLetter_DiskIndex _diskIndex</param>
        public DriveLoader(int diskIndex)
        {
            
            _diskIndex = diskIndex;
            string diskPhysicalName = $"{DEVICE_PHSYICAL_DRIVE_PRE}{diskIndex}";
            _DriveHandle = CreateFile(diskPhysicalName, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            _DriveStream = new FileStream(_DriveHandle, FileAccess.Read);

            _initialized = true;
            
        }

        public byte[] ReadSector(long SectorIndex)
        {
            byte[] tempbyte = new byte[SECTOR_SIZE];
            try
            {
                if (!_initialized)
                {
                    return tempbyte;
                }
                _DriveStream.Position = SectorIndex * SECTOR_SIZE;
                _DriveStream.Read(tempbyte, 0, SECTOR_SIZE);
            }
            catch (Exception)
            {
                tempbyte = null;               
            }
            return tempbyte;
        }

        public void Close()
        {
            _DriveStream?.Close();
        }

        public void Dispose()
        {
            Close();
        }

    }
}
