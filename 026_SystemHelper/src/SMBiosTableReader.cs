/*
 * Reads the raw SMBIOS firmware table through two GetSystemFirmwareTable calls, the first for the
 * size and the second to fill a buffer of that size. It then splits the table bytes into records,
 * each a type, length and handle header followed by a formatted area and a string set that ends in
 * a double null. The records are kept in a multi-value dictionary keyed by type byte. The query
 * methods read from that dictionary, so Initializer must have loaded it before they are called.
 * The string helpers then take fields out of a record's data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using NativeWrapper;


namespace SystemHelper
{
    #region SMBiosTableReader Class
    public class SMBiosTableReaderException : Exception
    {
        public SMBiosTableReaderException() : base()
        {
        }

        public SMBiosTableReaderException(String msg) : base(msg)
        {
        }

        public SMBiosTableReaderException(String msg, Exception inner) : base(msg, inner)
        {
        }
    }
    
    public sealed class SMBiosTableReader
    {
        private static readonly SMBiosTableReader _inst = new SMBiosTableReader();

        /// <summary>
        /// Holds every record of each SMBIOS type, so several records with the same type byte are
        /// all kept; it stays null until Initializer parses a table.
        /// </summary>
        private SimpleMultiVaulesDict<byte, SMBiosRecord> mdictRecords = null;
        private SMBiosTableHeader SMBTableHeader;

        /// <summary>
        /// Singleton instance.
        /// </summary>
        internal static SMBiosTableReader Instance
        {
            get { return ((_inst != null) ? _inst : null); }
        }

        #region Public Methods.

        //! Initialize object function.
        /*!
        Get the binary smbios table and save all the raw data into the mdictRecords.
        *///----------------------------------------------
        internal void Initializer()
        {
            SystemHelperFactory.Log("SMBiosTableReader.Initializer enter");
            int tablesz = 0;
            int BytesCopied = 0;
            IntPtr pBuff = IntPtr.Zero;
            // Determine System Firmware Table Buffer Size ('RSMB' provider)
            tablesz = WinAPI.GetSystemFirmwareTable((WinAPI.Provider)0x52534D42, 0, IntPtr.Zero, 0);

            SystemHelperFactory.Log("SMBiosTableReader.Initializer called GetSystemFirmwareTable TableSize:" + tablesz.ToString());

            // A size of zero means the table could not be read, so no buffer is allocated and the
            // whole parse below is skipped, leaving no records loaded.
            if (tablesz != 0)
            {
                pBuff = Marshal.AllocHGlobal(tablesz);
            }

            if (pBuff != IntPtr.Zero)
            {
                uint Length = 0;

                SMBTableHeader = new SMBiosTableHeader();

                byte[] SMBIOSTableData = null;

                // Copy the System Firmware Table into the buffer
                BytesCopied = WinAPI.GetSystemFirmwareTable((WinAPI.Provider)0x52534D42, 0, pBuff, tablesz);

                SystemHelperFactory.Log("SMBiosTableReader.Initializer called GetSystemFirmwareTable again BytesCopied:" + BytesCopied.ToString());

                // Parsing happens only when the second call copies exactly the size reported by
                // the first; otherwise SMBIOSTableData stays null and no records are added.
                if (BytesCopied == tablesz)
                {
                    IntPtr pCurrIP = pBuff;

                    mdictRecords = new SimpleMultiVaulesDict<byte, SMBiosRecord>();
                    SMBTableHeader = (SMBiosTableHeader)Marshal.PtrToStructure(pCurrIP, typeof(SMBiosTableHeader));

                    // The buffer is laid out as the header struct, then a 32-bit length, then that
                    // many bytes of table data, so the pointer is moved past each part in turn.
                    pCurrIP += Marshal.SizeOf(typeof(SMBiosTableHeader));
                    Length = (uint)Marshal.ReadInt32(pCurrIP);

                    pCurrIP += Marshal.SizeOf(typeof(int));
                    SMBIOSTableData = new byte[Length];

                    Marshal.Copy(pCurrIP, SMBIOSTableData, 0, (int)Length);
                }

                SystemHelperFactory.Log("SMBiosTableReader.Initializer called Marshal.Copy(CurrIP, SMBIOSTableData");

                if (SMBIOSTableData != null)
                {
                    using (BinaryReader br = new BinaryReader(new MemoryStream(SMBIOSTableData, false)))
                    {
                        while (br.BaseStream.Position < br.BaseStream.Length)
                        {
                            // Stops when too few bytes remain for another record header, so
                            // trailing padding does not produce a partial record.
                            if (((br.BaseStream.Position + Marshal.SizeOf(typeof(SMBiosRecordHdr))) > br.BaseStream.Length))
                            {
                                break;
                            }

                            SMBiosRecord smbRecord = new SMBiosRecord();

                            // The size is worked out before the header is read, because
                            // DetermineRecordSize uses the stream's current position as the record
                            // start within the same byte array.
                            uint nRecordSize = DetermineRecordSize(br, SMBIOSTableData);
                            if ((br.BaseStream.Position + nRecordSize) > br.BaseStream.Length)
                            {
                                break;
                            }
                            // A record must hold at least the four header bytes read below plus
                            // the two-byte double-null terminator, so a smaller size ends the
                            // walk.
                            if (6u > nRecordSize)
                            {
                                 break;
                            }

                            smbRecord.RecordHdr.TypeID = br.ReadByte();
                            smbRecord.RecordHdr.Length = br.ReadByte();
                            smbRecord.RecordHdr.Handle = br.ReadUInt16();

                            // RecordData is the rest of the record after the header struct,
                            // meaning the formatted area plus the whole string set and its double
                            // null; for a 19-byte record it is 19 bytes minus the header size.
                            int dataLen = (int)(nRecordSize - Marshal.SizeOf(typeof(SMBiosRecordHdr)));
                            smbRecord.RecordData = br.ReadBytes(dataLen);

                            // Records of a type already seen are added to that type's collection
                            // rather than replacing it.
                            mdictRecords.Add(smbRecord.RecordHdr.TypeID, smbRecord);
                        }
                    }
                    SMBIOSTableData = null;
                }

                SystemHelperFactory.Log("SMBiosTableReader.Initializer called MemoryStream");
            }

            SystemHelperFactory.Log("SMBiosTableReader.Initializer leave");
        }
        #endregion

        #region Private Methods.

        //! DetermineRecordSize().
        /*!
        This function determines the record size: the formatted area plus the string set ending with a double null.
        *///----------------------------------------------
        uint DetermineRecordSize(BinaryReader parser, byte[] smbTable)
        {
            // The record starts at the stream's position, and the byte after its type byte is the
            // formatted-area length (the same byte later read as RecordHdr.Length).
            long offset = (long)parser.BaseStream.Position;
            // Jumps past the formatted area to the first byte of the string set.
            offset += smbTable[offset + 1];

            while (smbTable[offset++] != 0 || smbTable[offset] != 0) ;

            // The loop leaves offset on the second null, so adding one counts it. Example:
            // formatted length 16 followed by "A\0\0": offset starts at +16, stops at +18, and 18
            // + 1 = 19 bytes.
            return ((uint)offset + 1 - (uint)parser.BaseStream.Position);
        }
        #endregion

        #region Public API Methods

        //! GetRecordsOfTypeID function.
        /*!
        For a specific SMBiosTypeID get all the records of the SMbios table.<br>
        Based on the TypeID it's a collection of records and not a single record. so need for the dict type<br>
        as <SimpleMultiVaulesDict<byte, SMBiosRecord>.<br>
        This function would a single TypeID is the input and get all the records associated with the ID.
        *///----------------------------------------------
        public IReadOnlyCollection<SMBiosRecord> GetRecordsOfTypeID(byte TypeID)
        {
            IReadOnlyCollection<SMBiosRecord> smbRecords = null;
            // Returns null, not an empty collection, when no record of that type was loaded, so
            // callers have to check for null.
            if (mdictRecords.ContainsKey(TypeID))
                smbRecords = mdictRecords[TypeID];

            return smbRecords;
        }

        //! GetDATokenInstance function.
        /*!
        We have a collection of Token ID and its type, this function returns a matched SMBiosDAToken<br>
        *///----------------------------------------------
        public SMBiosDAToken? GetDATokenInstance(UInt16 TokenId)
        {
            SMBiosDAToken? smbDAToken = null;

            IReadOnlyCollection<SMBiosRecord> smbRecords = null;
            bool bExit = false;

            // Only records of the DA token type are searched; without any, the result is null.
            smbRecords = GetRecordsOfTypeID((byte)SMBiosTypeID.SMBiosDATableTypeID);

            if(smbRecords != null)
            {
                foreach (SMBiosRecord smbRecord in smbRecords)
                {
                    using (BinaryReader br = new BinaryReader(new MemoryStream(smbRecord.RecordData, false)))
                    {
                        // Skip these unknown fields
                        UInt16 unknown_u16 = br.ReadUInt16();
                        // The first seven bytes of each record's data (a 16-bit, an 8-bit and a
                        // 32-bit field) come before the token list and are read only to move past
                        // them.
                        byte unknown_b = br.ReadByte();
                        UInt32 unknown_u32 = br.ReadUInt32();

                        // Each token entry is six bytes: 16-bit ID, 16-bit location and 16-bit
                        // value; an incomplete entry at the end is ignored.
                        while (br.BaseStream.Position < br.BaseStream.Length)
                        {
                            if (((br.BaseStream.Position + 6) > br.BaseStream.Length))
                            {
                                break;
                            }
                            UInt16 TokenID = br.ReadUInt16();
                            UInt16 Location = br.ReadUInt16();
                            UInt16 Value = br.ReadUInt16();
                            // An ID of 0xffff ends the token list of this record, and the search
                            // goes on with the next record.
                            if (TokenID == 0xffff)
                            {
                                break;
                            }

                            if (TokenID == TokenId)
                            {
                                smbDAToken = new SMBiosDAToken()
                                {
                                    TokenID = TokenID,
                                    TokenLocation = Location,
                                    TokenValue = Value
                                };
                                // The first match in record order wins; bExit also leaves the
                                // outer loop over records.
                                bExit = true;
                                break;
                            }
                        }
                    }
                    if(bExit)
                        break;
                }
            }
            return smbDAToken;
        }
        #endregion
        
        #region Helper Public Methods

        //! getRecStrByIdx function.
        /*!
        Public Interface to get a SMBios Record String with it's string Index
        *///----------------------------------------------
        public string getRecStrByIdx(byte[] recData, int strOfs, byte strIdx)
        {
            string reqStr = null;

            int nPos = strOfs;
            // Strings are numbered from 1 and are walked one by one from strOfs, each ending in a
            // null; the value returned is the last one read. Example: "AB\0CD\0\0" with strIdx 2
            // gives "CD", and strIdx 0 skips the loop and gives null.
            for(byte nCnt = 1; nCnt <= strIdx; nCnt ++)
            {
                if (nPos > recData.Length)
                {
                    reqStr = null;
                    break;
                }

                // IndexOf returns -1 when no further null exists, so the loop stops and returns
                // whatever string the previous step read, or null on the first step.
                int idx = Array.IndexOf<byte>(recData, (byte)(0x00), nPos);
                if (idx < nPos)
                    break;

                reqStr = Encoding.ASCII.GetString(recData, nPos, idx - nPos);
                nPos = idx + 1;
            }
            return reqStr;
        }
 
        //! GetOemStrByTag function.
        /*!
        For OemStringsFlg Get specific Oem Sting Data by Tag.
        *///----------------------------------------------
        public String GetOemStrByTag(byte[] OemStrData, string strTag)
        {
           string reqStr = null;

            string Oem0StrBuff = null;

            int nPos = 1;
            // The first byte is the count of strings, and the strings themselves start right after
            // it at index 1.
            int sCnt = OemStrData[0];

            for(byte nOemSegmentIdx = 1; nOemSegmentIdx <= sCnt; nOemSegmentIdx ++)
            {
                if (nPos > OemStrData.Length)
                {
                    reqStr = null;
                    break;
                }

                int idx = Array.IndexOf<byte>(OemStrData, (byte)(0x00), nPos);
                if (idx < nPos)
                    break;

                Oem0StrBuff = Encoding.ASCII.GetString(OemStrData, nPos, idx - nPos);
                // Only strings beginning with the tag are matched against the pattern; the others
                // are skipped by moving to the next null.
                if (Oem0StrBuff.StartsWith(strTag))
                {
                    // Takes the text inside brackets after the tag, with the greedy match running
                    // to the last ']'. Example: tag "SN" and string "SN[1234]" give "1234"; no
                    // match gives null.
                    string strRegEx = string.Format(@"{0}\[(.*)\]", strTag);
                    Regex myRegex = new Regex(strRegEx, RegexOptions.IgnoreCase);
                    Match m2 = myRegex.Match(Oem0StrBuff);
                    if (m2.Success)
                    {
                        reqStr = m2.Groups[1].ToString();
                        break;
                    }
                }

                nPos = idx + 1;
            }

            return reqStr;
 
        }

        #endregion
    }
    #endregion
}
