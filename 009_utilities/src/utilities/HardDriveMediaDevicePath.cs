/*
 * Holds the partition values that EFIDevicePathInfo.GetBytes serializes; the arrays start at 8, 8,
 * 16, 1 and 1 bytes, and these lengths fix the offsets GetBytes writes to.
 */
using System;

namespace utilities
{
    public class HardDriveMediaDevicePath
    {
        public Int32 DiskIndex;
        public Int32 PartIndex;
        public Int32 PartitionStyle;
        public Boolean SignatureTypeExisted;

        public UInt32 PartitionNumber;
        public byte[] PartitionStart = new byte[8];
        public byte[] PartitionSize = new byte[8];
        public byte[] PartitionSignature = new byte[16];
        public byte[] PartitionFormat = new byte[1];
        public byte[] SignatureType = new byte[1];

    }
}
