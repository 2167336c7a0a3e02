/*
 * Parses a raw byte buffer into an EFIBootEntry by reading, in order, a 32-bit attributes value, a
 * 16-bit file path list length, and a description made of UTF-16 code units that ends at a zero
 * unit. After each read bufferIndex holds the offset where the next field would end, and a field
 * is read only if the given length still covers that offset. Only these three fields are set; the
 * other fields keep their defaults.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace utilities
{
    public class EFIBootEntry
    {
        public UInt32 Attributes;
        public UInt16 FilePathListLength;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Description;
        public EfiDeviceFilePathProtocol OSDevicePath;
        public UInt16 Id;//id of boot option in bootorder
        public byte[] FilePathList;
        public byte[] OptionalData;
        public static EFIBootEntry ParseBuffer(byte[] buffer, int lenght)
        {
            EFIBootEntry beInfo = new EFIBootEntry();
            using (MemoryStream stream = new MemoryStream(buffer, 0, lenght))
            {
                BinaryReader br = new BinaryReader(stream);

                // bufferIndex is the end offset of the field about to be read, so a length under
                // 4, or under 6 for the next field, makes the method return null instead of
                // reading past the stated length.
                Int32 bufferIndex = 4;//Attributes
                if (lenght < bufferIndex)
                {
                    return null;
                }
                beInfo.Attributes = br.ReadUInt32();


                bufferIndex += 2;//FilePathListLength
                if (lenght < bufferIndex)
                {
                    return null;
                }
                beInfo.FilePathListLength = br.ReadUInt16();



                StringBuilder sb = new StringBuilder();
                // Stops at a zero code unit or when fewer than two bytes remain, e.g. with length
                // 10 the units at bytes 6-7 and 8-9 are read and the check at 12 ends the loop.
                while (true)
                {
                    bufferIndex += 2;//Description
                    if (lenght < bufferIndex)
                    {
                        break;
                    }
                    UInt16 val = br.ReadUInt16();
                    if (val == 0)
                    {
                        break;//string end
                    }
                    sb.Append(Convert.ToChar(val));
                }
                beInfo.Description = sb.ToString();



            }

            return beInfo;

        }
    }
}
