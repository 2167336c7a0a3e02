/*
 * Serializes one hard drive device path node into an array of exactly Len bytes. The array holds a
 * type byte, a subtype byte, the 16-bit Len, and then the partition number, start, size,
 * signature, format and signature type in that order. GetBytes takes all partition values from the
 * HardDevicePath object, which must be set before the call, and not from this class's own fields
 * of the same names. The lengths of that object's byte arrays decide where each later field lands.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace utilities
{
    public class EFIDevicePathInfo
    {
        public EFIDevicePathTypeEnum Type;
        public EFIMediaSubTypeEnum SubType;
        public UInt16 Len;
        public HardDriveMediaDevicePath HardDevicePath;
        public UInt32 PartitionNumber;
        public byte[] PartitionStart = new byte[8];
        public byte[] PartitionSize = new byte[8];
        public byte[] PartitionSignature = new byte[16];
        public byte[] PartitionFormat = new byte[1];
        public byte[] SignatureType = new byte[1];
        public byte[] dpend;

        public byte[] GetBytes()
        {
            // Len sets the array size and must cover every byte written below, or CopyTo throws;
            // with the default array sizes that is 4 + 4 + 8 + 8 + 16 + 1 + 1 = 42 bytes.
            Byte[] buffer = new byte[Len];
            Byte[] tmpBytes = null;
            // EndofHardwareDevicePath and any value not listed both give 0x7f.
            switch (Type)
            {
                case EFIDevicePathTypeEnum.HarderWareDevicePath:
                    buffer[0] = 0x1;
                    break;
                case EFIDevicePathTypeEnum.ACPIDevicePat:
                    buffer[0] = 0x2;
                    break;
                case EFIDevicePathTypeEnum.MessagingDevicePathType:
                    buffer[0] = 0x3;
                    break;
                case EFIDevicePathTypeEnum.MediaDevicePathType:
                    buffer[0] = 0x4;
                    break;
                case EFIDevicePathTypeEnum.BIOSBootSpecificationDevicePathType:
                    buffer[0] = 0x5;
                    break;
                case EFIDevicePathTypeEnum.EndofHardwareDevicePath:
                default:
                    buffer[0] = 0x7f;
                    break;
            }
            Int32 CurrentIndex = 1;
            // HardDrive gives 0x01, FilePath gives 0x04, and any other subtype gives 0xff.
            switch (SubType)
            {

                case EFIMediaSubTypeEnum.HardDrive:
                    buffer[1] = 0x01;
                    break;

                case EFIMediaSubTypeEnum.FilePath:
                    buffer[1] = 0x04;
                    break;

                default:
                    buffer[1] = 0xff;
                    break;
            }
            CurrentIndex = 2;

            // Len sits at offsets 2-3 and counts the whole node, header included; BitConverter
            // uses the machine's byte order, so it is written low byte first on little-endian
            // hosts.
            tmpBytes = BitConverter.GetBytes(Len);
            tmpBytes.CopyTo(buffer, CurrentIndex);
            CurrentIndex += tmpBytes.Length;


            tmpBytes = BitConverter.GetBytes(HardDevicePath.PartitionNumber);
            tmpBytes.CopyTo(buffer, CurrentIndex);
            CurrentIndex += tmpBytes.Length;


            // Arrays are copied whole, so with default sizes start lands at 8, size at 16,
            // signature at 24, format at 40 and signature type at 41.
            tmpBytes = new byte[HardDevicePath.PartitionStart.Length];
            HardDevicePath.PartitionStart.CopyTo(tmpBytes, 0);
            tmpBytes.CopyTo(buffer, CurrentIndex);
            CurrentIndex += tmpBytes.Length;

            tmpBytes = new byte[HardDevicePath.PartitionSize.Length];
            HardDevicePath.PartitionSize.CopyTo(tmpBytes, 0);
            tmpBytes.CopyTo(buffer, CurrentIndex);
            CurrentIndex += tmpBytes.Length;

            tmpBytes = new byte[HardDevicePath.PartitionSignature.Length];
            HardDevicePath.PartitionSignature.CopyTo(tmpBytes, 0);
            tmpBytes.CopyTo(buffer, CurrentIndex);
            CurrentIndex += tmpBytes.Length;

            tmpBytes = new byte[HardDevicePath.PartitionFormat.Length];
            HardDevicePath.PartitionFormat.CopyTo(tmpBytes, 0);
            tmpBytes.CopyTo(buffer, CurrentIndex);
            CurrentIndex += tmpBytes.Length;



            HardDevicePath.SignatureType.CopyTo(tmpBytes, 0);
            tmpBytes.CopyTo(buffer, CurrentIndex);
            CurrentIndex += tmpBytes.Length;

            return buffer;
        }
    }
}
