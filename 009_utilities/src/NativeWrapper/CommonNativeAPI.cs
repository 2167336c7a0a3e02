using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace NativeWrapper
{
    /// <summary>
    /// Native queries that the parts make: the storage bus of a SCSI port (RAID or AHCI) and whether sound plays.
    /// </summary>
    public static class CommonNativeAPI
    {
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_SHARE_READ_WRITE = 3;
        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
        private const int StorageAdapterProperty = 1;
        private const int PropertyStandardQuery = 0;
        // STORAGE_ADAPTER_DESCRIPTOR.BusType
        private const int BusTypeOffset = 24;

        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_PROPERTY_QUERY
        {
            public int PropertyId;
            public int QueryType;
            public byte AdditionalParameters;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
            uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, ref STORAGE_PROPERTY_QUERY inBuffer, int inBufferSize,
            byte[] outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

        /// <summary>
        /// The STORAGE_BUS_TYPE of the adapter behind \\.\ScsiN: (8 RAID, 11 SATA/AHCI, 17 NVMe ...), or -1 when it
        /// can't be read.
        /// </summary>
        public static int GetRaidMode(int scsiPort)
        {
            return GetBusType(@"\\.\Scsi" + scsiPort + ":");
        }

        /// <summary>The STORAGE_BUS_TYPE of the adapter behind a device or volume (\\.\E:): 7 USB, 12 SD, ...; -1 when it can't be read.</summary>
        public static int GetBusType(string devicePath)
        {
            try
            {
                using (SafeFileHandle device = CreateFile(devicePath, 0, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero))
                {
                    if (device.IsInvalid)
                        return -1;
                    var query = new STORAGE_PROPERTY_QUERY { PropertyId = StorageAdapterProperty, QueryType = PropertyStandardQuery };
                    byte[] descriptor = new byte[64];
                    int returned;
                    if (!DeviceIoControl(device, IOCTL_STORAGE_QUERY_PROPERTY, ref query, Marshal.SizeOf(query), descriptor, descriptor.Length, out returned, IntPtr.Zero)
                        || returned <= BusTypeOffset)
                        return -1;
                    return descriptor[BusTypeOffset];
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Sets isPlaying to whether the default playback device outputs sound (its peak meter is above zero).
        /// False when the device can't be asked.
        /// </summary>
        public static bool IsAudioPlaying(ref bool isPlaying)
        {
            try
            {
                var enumerator = (IMMDeviceEnumerator)new MMDeviceEnumerator();
                IMMDevice device;
                if (enumerator.GetDefaultAudioEndpoint(0 /* eRender */, 1 /* eMultimedia */, out device) != 0)
                    return false;
                Guid meterId = typeof(IAudioMeterInformation).GUID;
                object meter;
                if (device.Activate(ref meterId, 1 /* CLSCTX_INPROC_SERVER */, IntPtr.Zero, out meter) != 0)
                    return false;
                float peak;
                if (((IAudioMeterInformation)meter).GetPeakValue(out peak) != 0)
                    return false;
                isPlaying = peak > 0;
                return true;
            }
            catch (Exception ex) when (ex is COMException || ex is DllNotFoundException || ex is InvalidCastException)
            {
                return false;
            }
        }

        [ComImport, Guid("BCDE0395-E52F-467C-8E3D-C4579291692E")]
        private class MMDeviceEnumerator
        {
        }

        [ComImport, Guid("A95664D2-9614-4F35-A746-DE8DB63617E6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMMDeviceEnumerator
        {
            [PreserveSig] int EnumAudioEndpoints(int dataFlow, int stateMask, out IntPtr devices);
            [PreserveSig] int GetDefaultAudioEndpoint(int dataFlow, int role, out IMMDevice endpoint);
        }

        [ComImport, Guid("D666063F-1587-4E43-81F1-B948E807363F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMMDevice
        {
            [PreserveSig] int Activate(ref Guid interfaceId, int classContext, IntPtr activationParams, [MarshalAs(UnmanagedType.IUnknown)] out object instance);
        }

        [ComImport, Guid("C02216F6-8C67-4B5B-9D00-D008E73E0064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IAudioMeterInformation
        {
            [PreserveSig] int GetPeakValue(out float peak);
        }
    }
}
