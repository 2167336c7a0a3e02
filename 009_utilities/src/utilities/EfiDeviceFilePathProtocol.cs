/*
 * Serializes a device path node that carries a path string: a type byte, a subtype byte, the
 * 16-bit Len, and then PathName as UTF-16 little-endian bytes. Len sets the array size, so it must
 * be at least 4 plus two bytes per character of PathName, and any bytes beyond the path stay zero.
 * EFIBootEntry declares one of these as OSDevicePath.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace utilities
{
    public class EfiDeviceFilePathProtocol
    {
        private const byte UEFI_DEVICE_PATH_TYPE_01 = 0x01;
        private const byte UEFI_DEVICE_PATH_TYPE_02 = 0x02;
        private const byte UEFI_DEVICE_PATH_TYPE_03 = 0x03;
        private const byte UEFI_DEVICE_PATH_TYPE_04 = 0x04;
        private const byte UEFI_DEVICE_PATH_TYPE_05 = 0x05;
        private const byte UEFI_DEVICE_PATH_TYPE_7F = 0x7f;

        private const byte UEFI_DEVICE_PATH_SUB_TYPE_01 = 0x01;
        private const byte UEFI_DEVICE_PATH_SUB_TYPE_02 = 0x02;
        private const byte UEFI_DEVICE_PATH_SUB_TYPE_03 = 0x03;
        private const byte UEFI_DEVICE_PATH_SUB_TYPE_04 = 0x04;
        private const byte UEFI_DEVICE_PATH_SUB_TYPE_05 = 0x05;
        private const byte UEFI_DEVICE_PATH_SUB_TYPE_06 = 0x06;
        private const byte UEFI_DEVICE_PATH_SUB_TYPE_07 = 0x07;
        private const byte UEFI_DEVICE_PATH_SUB_TYPE_08 = 0x08;
        private const byte UEFI_DEVICE_PATH_SUB_TYPE_09 = 0x09;
        private const byte UEFI_DEVICE_PATH_SUB_TYPE_FF = 0xFF;

        public EFIDevicePathTypeEnum Type;
        public EFIMediaSubTypeEnum SubType;
        public UInt16 Len;
        public string PathName;
        public byte[] dpend;

        public byte[] GetBytes()
        {
            Byte[] buffer = new byte[Len];
            Byte[] tmpBytes = null;
            // Only the ACPI and media types get their own byte here; every other Type becomes
            // 0x7f, including those that EFIDevicePathInfo maps to 0x01, 0x03 or 0x05.
            switch (Type)
            {
                case EFIDevicePathTypeEnum.ACPIDevicePat:
                    buffer[0] = UEFI_DEVICE_PATH_TYPE_02;
                    break;

                case EFIDevicePathTypeEnum.MediaDevicePathType:
                    buffer[0] = UEFI_DEVICE_PATH_TYPE_04;
                    break;

                default:
                    buffer[0] = UEFI_DEVICE_PATH_TYPE_7F;
                    break;
            }
            Int32 CurrentIndex = 1;
            switch (SubType)
            {

                case EFIMediaSubTypeEnum.HardDrive:
                    buffer[1] = UEFI_DEVICE_PATH_SUB_TYPE_01;
                    break;

                case EFIMediaSubTypeEnum.FilePath:
                    buffer[1] = UEFI_DEVICE_PATH_SUB_TYPE_04;
                    break;

                default:
                    buffer[1] = UEFI_DEVICE_PATH_SUB_TYPE_FF;
                    break;
            }
            CurrentIndex = 2;

            // Len is written at offset 2, and CurrentIndex moves from 2 to 4 so the path starts
            // right after the header.
            tmpBytes = BitConverter.GetBytes(Len);
            tmpBytes.CopyTo(buffer, 2);
            CurrentIndex += tmpBytes.Length;


            // A null or empty PathName leaves the payload zero-filled; "ab" writes four bytes at
            // offsets 4-7, and a zero terminator exists only if Len leaves spare room, e.g. Len 10
            // leaves bytes 8-9 zero.
            if (!String.IsNullOrEmpty(PathName))
            {
                tmpBytes = Encoding.Unicode.GetBytes(PathName);
                tmpBytes.CopyTo(buffer, CurrentIndex);
                CurrentIndex += tmpBytes.Length;

            }
            return buffer;
        }
    }
}
