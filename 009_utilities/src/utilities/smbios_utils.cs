/*
 * Reads the raw SMBIOS firmware table through GetSystemFirmwareTable and scans its structures for
 * specific values. Each public reader calls the API twice, first with a null buffer to learn the
 * required size, then into an unmanaged buffer allocated from that size. It then walks the
 * structures: each one is a formatted area whose length is given in its header, followed by a
 * string set that ends with two zero bytes. getBIOSTableString reads from such a string set, and
 * isValidDataSpace checks that a marshalled structure fits before the end pointer. No state is
 * shared between calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using NativeWrapper;
using LogWrapper;

namespace utilities
{
	public static class SMbios_utils
	{
		/// <summary>
		/// Returns the stringIndex-th null-terminated ANSI string, counting from 1, by reading each
		/// earlier string and stepping past it and its terminator. For example, the bytes "A\0BC\0"
		/// with index 2 give "BC", and an index below 1 returns the empty string.
		/// </summary>
		static public string getBIOSTableString(IntPtr startPtr, int stringIndex)
		{
			string value = String.Empty;

			for (int i=1; i<=stringIndex; i++)
			{
				value = Marshal.PtrToStringAnsi(startPtr);
				startPtr += (value.Length + 1);
			}
			return value;
		}

		/// <summary>
		/// Returns the text inside the brackets of the first OEM Strings (type 11) string that
		/// matches 1[...], so "1[XYZ]" gives "XYZ". It returns an empty string when the API is
		/// missing, the size is invalid, the call fails or nothing matches.
		/// </summary>
		static public string getPlatformID()
		{
			WinAPI.RawSMBIOSData smBiosData = new WinAPI.RawSMBIOSData();
			WinAPI.SMBIOSHEADER	smBiosHeader = new WinAPI.SMBIOSHEADER();
			WinAPI.OEMString oemString = new WinAPI.OEMString();
			WinAPI.Provider RSMB = WinAPI.Provider.RSMB;
			int ret = 0;

            try
            {
                // With a null buffer and zero size, the call only reports how many bytes the table
                // needs.
                ret = WinAPI.GetSystemFirmwareTable(
                    RSMB,
                    0,
                    IntPtr.Zero,
                    0
                );
            }
            catch (DllNotFoundException)
            {
                Logger.Error("getPlatformID Dll not found");
                return String.Empty;
            }
            catch (EntryPointNotFoundException)
            {
                Logger.Error("getPlatformID EntryPoint not found");
                return String.Empty;
            }

			
			// A non-positive size means there is no table to read, so nothing is allocated.
			if ( ret <= 0 )
			{
				Logger.Error("getPlatformID GetSystemFirmwareTable return illegal size:" + ret.ToString());
				return String.Empty;
			}

			IntPtr intPtr = Marshal.AllocHGlobal(ret);

			WinAPI.GetSystemFirmwareTable(
				RSMB,
				0,
				intPtr,
				ret
			);

			// A failed second call is detected through the last Win32 error rather than through
			// its return value.
			if (	Marshal.GetLastWin32Error() != 0	)
			{
				Logger.Error(String.Format("getPlatformID GetSystemFirmwareTable failed Get Last Win32 Error {0}",Marshal.GetLastWin32Error()));
				Marshal.FreeHGlobal(intPtr);
				return String.Empty;
			}

			smBiosData = (WinAPI.RawSMBIOSData) Marshal.PtrToStructure(intPtr, typeof(WinAPI.RawSMBIOSData));
			
			// skip data in front the 1st structure
			IntPtr dataPtr	= new IntPtr(intPtr.ToInt64() +8);
			// lastPtr is the bound that isValidDataSpace checks each header against.
			IntPtr lastPtr	= new IntPtr(intPtr.ToInt64() + smBiosData.Length);

			while ( isValidDataSpace(dataPtr, typeof(WinAPI.SMBIOSHEADER), lastPtr ) ) 
			{
				smBiosHeader = (WinAPI.SMBIOSHEADER) Marshal.PtrToStructure(dataPtr, typeof(WinAPI.SMBIOSHEADER));
				
				// 0x0B =11
				if ( smBiosHeader.Type.Equals(11) )
				{
					oemString = (WinAPI.OEMString) Marshal.PtrToStructure(dataPtr, typeof(WinAPI.OEMString));

					// The offset of unformatted area
					IntPtr unformatted_ptr = dataPtr + (Int32)oemString.Length;					
					
					string strTmp = String.Empty;

					// Count comes from the structure itself, and each index walks the string set
					// again from its start through getBIOSTableString.
					for (int i=1; i<=oemString.Count; i++)
					{
						strTmp = getBIOSTableString(unformatted_ptr, i);
						// A string that starts with "1" but has no bracketed part does not stop
						// the search; the remaining strings are still tried.
						if (strTmp.StartsWith("1") )
						{
							Regex reg = new Regex(@"1\[(.*)\]",RegexOptions.IgnoreCase);
							Match match = reg.Match(strTmp);

							if (match.Success)
							{
								return match.Groups[1].ToString();
							}
						}
					}

				}
				// Goto structure end
				dataPtr += smBiosHeader.Length;

				// The ends with "00 00"
				while ((Marshal.ReadByte( dataPtr ) | Marshal.ReadByte( dataPtr+1 ))!=0 )
					dataPtr += 1;

				// Skip 2 bytes
				dataPtr += 2;
			}
			Marshal.FreeHGlobal(intPtr);
			return String.Empty;
		}

		/// <summary>
		/// Returns true when a type 218 structure in the requested provider and table holds a token
		/// entry with TokenID 0x800F. The token list follows the TORRITIXCallingInterface block and
		/// ends at TokenID 0xFFFF. API failures and out-of-bounds reads are logged and give false.
		/// </summary>
		static public bool isExcaliburCapableBIOS(WinAPI.Provider provider, int table)
		{
			WinAPI.RawSMBIOSData smBiosData = new WinAPI.RawSMBIOSData();
			WinAPI.SMBIOSHEADER smBiosHeader = new WinAPI.SMBIOSHEADER();
			WinAPI.TokenEntry tokenEntry = new WinAPI.TokenEntry();
			int ret = 0;

            try
            {
                ret = WinAPI.GetSystemFirmwareTable(
                    provider,
                    table,
                    IntPtr.Zero,
                    0
                );
			}
			catch(DllNotFoundException)
            {
                Logger.Error("isExcaliburCapableBIOS Dll not found");
                return false;
            }
			catch (EntryPointNotFoundException)
			{
				Logger.Error("isExcaliburCapableBIOS EntryPoint not found");
				return false;
			}

            if (ret <= 0)
			{
                Logger.Error("isExcaliburCapableBIOS GetSystemFirmwareTable return illegal size:" + ret.ToString());
                return false;
            }

            IntPtr intPtr = Marshal.AllocHGlobal(ret);

			WinAPI.GetSystemFirmwareTable(
				provider,
				table,
				intPtr,
				ret
			);

			if (Marshal.GetLastWin32Error() != 0)
			{
				Logger.Error(String.Format("isExcaliburCapableBIOS GetSystemFirmwareTable failed. Last Win32 Error {0}", Marshal.GetLastWin32Error()));
				Marshal.FreeHGlobal(intPtr);
				return false;
			}

			smBiosData = (WinAPI.RawSMBIOSData)Marshal.PtrToStructure(intPtr, typeof(WinAPI.RawSMBIOSData));

			//skip data in front the 1st structure
			IntPtr dataPtr = new IntPtr(intPtr.ToInt64() + Marshal.SizeOf(typeof(WinAPI.RawSMBIOSData)));
			// Here the end is measured from the first structure, which begins after a header the
			// size of RawSMBIOSData.
			IntPtr lastPtr = new IntPtr(dataPtr.ToInt64() + smBiosData.Length);
            while (isValidDataSpace(dataPtr, typeof(WinAPI.SMBIOSHEADER), lastPtr))
            {
                smBiosHeader = (WinAPI.SMBIOSHEADER)Marshal.PtrToStructure(dataPtr, typeof(WinAPI.SMBIOSHEADER));

				//0xda
				if (smBiosHeader.Type.Equals(218) )
				{
					// If the fixed block would cross lastPtr, this break ends the whole scan, and
					// the method frees the buffer and returns false.
					if (!isValidDataSpace(dataPtr, typeof(WinAPI.TORRITIXCallingInterface), lastPtr))
					{
						Logger.Error("isExcaliburCapableBIOS tried to access illegal address TORRITIXCallingInterface! offset:" + ((dataPtr.ToInt64() - intPtr.ToInt64())).ToString() + ", lastoffset:" + ((lastPtr.ToInt64() - intPtr.ToInt64())).ToString() + ", SMbiosHeader.Type:" + smBiosHeader.Type.ToString() + ", WholeStarter:" + intPtr.ToInt64().ToString());
						break;
					}

					IntPtr nextTokenPtr = dataPtr + Marshal.SizeOf(typeof(WinAPI.TORRITIXCallingInterface));
					tokenEntry = (WinAPI.TokenEntry)Marshal.PtrToStructure(nextTokenPtr, typeof(WinAPI.TokenEntry));

					if (!isValidDataSpace(nextTokenPtr, typeof(WinAPI.TokenEntry), lastPtr))
					{
						Logger.Error("isExcaliburCapableBIOS tried to access illegal address TokenEntry1 ! tokenEntry_offset:" + ((nextTokenPtr.ToInt64() - intPtr.ToInt64())).ToString() + "," + " lastoffset:" + ((lastPtr.ToInt64() - intPtr.ToInt64())).ToString() + ", tokenEntry.TokenID:" + tokenEntry.TokenID.ToString() + ", WholeStarter:" + intPtr.ToInt64().ToString());
						break;
					}

					while (tokenEntry.TokenID != 0xFFFF)
					{
						// This break leaves only the token loop, so the scan goes on with the next
						// structure.
						if (!isValidDataSpace(nextTokenPtr, typeof(WinAPI.TokenEntry), lastPtr))
						{
							Logger.Error("isExcaliburCapableBIOS tried to access illegal address TokenEntry2 ! tokenEntry_offset:" + ((nextTokenPtr.ToInt64() - intPtr.ToInt64())).ToString() + ", lastoffset:" + ((lastPtr.ToInt64() - intPtr.ToInt64())).ToString() + ", tokenEntry.TokenID:" + tokenEntry.TokenID.ToString() + ", WholeStarter:" + intPtr.ToInt64().ToString());
							break;
						}

                        if (tokenEntry.TokenID.Equals(0x800F))
                        {
                            Marshal.FreeHGlobal(intPtr);
							return true;
                        }
                        // Entries are a fixed 6 bytes apart.
                        nextTokenPtr += 6;
                        tokenEntry = (WinAPI.TokenEntry)Marshal.PtrToStructure(nextTokenPtr, typeof(WinAPI.TokenEntry));

					}
				}

                //go to structure end
                dataPtr += smBiosHeader.Length;

				//unformatted sting part 
				byte byte_one = Marshal.ReadByte(dataPtr);
				byte byte_two = Marshal.ReadByte(dataPtr + 1);
				// A zero followed by a non-zero byte is logged as unexpected, but the skip loop
				// below still runs.
				if ((byte_one == 0) && (byte_two != 0))
					Logger.Fatal("isExcaliburCapableBIOS start offset 1st byte is 0 but 2nd isn't 0! " + "start offset: " + ((dataPtr.ToInt64() - intPtr.ToInt64())).ToString() + ", byte2: " + byte_two.ToString() + ", WholeStarter:" + intPtr.ToInt64().ToString());
				
				//while start with 0
				while ((byte_one | byte_two) != 0)
				{
					dataPtr += 1;
					// The skip stops once the next byte pair would pass lastPtr. The later += 2
					// then moves dataPtr beyond lastPtr, so the outer isValidDataSpace check ends
					// the scan.
					if ((dataPtr.ToInt64() + 1) > lastPtr.ToInt64())
					{
						Logger.Fatal("isExcaliburCapableBIOS tried to access illegal address when skip double 0 in loop! string_offset:" + ((dataPtr.ToInt64() - intPtr.ToInt64())).ToString() + ", lastoffset:" + ((lastPtr.ToInt64() - intPtr.ToInt64())).ToString() + ", byte1:" + byte_one.ToString() + ", byte2:" + byte_two.ToString() + ", WholeStarter:" + intPtr.ToInt64().ToString());
						break;
					}
					byte_one = Marshal.ReadByte(dataPtr);
					byte_two = Marshal.ReadByte(dataPtr + 1);
				}
				//goto the structure end
				dataPtr += 2;

			}

			Marshal.FreeHGlobal(intPtr);
			return false;
		}

		/// <summary>
		/// Fills the two out strings from the first type 208 structure, reading each as a
		/// zero-terminated run of at most 8 characters. Both stay empty when the table, the second
		/// call or the structure is missing.
		/// </summary>
		static public void GetManufacturingDate(out string manufacture_date, out string first_poweron_date)
		{
			WinAPI.RawSMBIOSData smBiosData = new WinAPI.RawSMBIOSData();
			WinAPI.SMBIOSHEADER	smBiosHeader = new WinAPI.SMBIOSHEADER();
			WinAPI.Provider RSMB = WinAPI.Provider.RSMB;

			manufacture_date = String.Empty;
			first_poweron_date = String.Empty;
			
			int ret = WinAPI.GetSystemFirmwareTable(
				RSMB,
				0,
				IntPtr.Zero,
				0
			);
			
			if ( ret <= 0 )
			{
				return;
			}
			
			IntPtr intPtr = Marshal.AllocHGlobal(ret);

			WinAPI.GetSystemFirmwareTable(
				RSMB,
				0,
				intPtr,
				ret
			);

			if (	Marshal.GetLastWin32Error() != 0	)
			{
				Logger.Error(String.Format("GetManufacturingDate GetSystemFirmwareTable failed {0}",Marshal.GetLastWin32Error()));
				Marshal.FreeHGlobal(intPtr);
				return;
			}

			smBiosData = (WinAPI.RawSMBIOSData) Marshal.PtrToStructure(intPtr, typeof(WinAPI.RawSMBIOSData));

			// skip data in front the 1st structure
			IntPtr dataPtr	= new IntPtr(intPtr.ToInt64() +8);
			
			IntPtr lastPtr	= new IntPtr(intPtr.ToInt64() + smBiosData.Length);

			// This loop checks only that dataPtr is still before lastPtr, not that a whole header
			// fits.
			while (dataPtr.ToInt64() < lastPtr.ToInt64())
			{
				byte[] buff = new byte[1];

				smBiosHeader = (WinAPI.SMBIOSHEADER) Marshal.PtrToStructure(dataPtr, typeof(WinAPI.SMBIOSHEADER));

				// 0xD0 = 208
				if ( smBiosHeader.Type.Equals(208) )
				{
					// The first string starts 4 + 12 = 16 bytes into the structure.
					dataPtr += 4+12;

					// Each byte is decoded on its own as UTF-8, and reading stops at a zero byte
					// or after 8 characters. For example, the bytes "AB\0" give "AB".
					while (manufacture_date.Length < 8){
						Marshal.Copy(dataPtr, buff, 0, 1);
						if (buff[0] == 0)
							break;
						
						manufacture_date += Encoding.UTF8.GetString(buff, 0, 1);
						dataPtr += 1;
					}
					// This steps over the terminator. If 8 characters were read without reaching a
					// zero, it skips the ninth byte instead.
					dataPtr += 1;
					while (first_poweron_date.Length < 8){
						Marshal.Copy(dataPtr, buff, 0, 1);
						if (buff[0] == 0)
							break;

						first_poweron_date += Encoding.UTF8.GetString(buff, 0, 1);
						dataPtr += 1;
					}
					dataPtr += 1;
					// Only the first type 208 structure is read; the scan stops here.
					break;
				}
				// Goto structure end
				dataPtr += smBiosHeader.Length;

				// The ends with "00 00"
				while ((Marshal.ReadByte( dataPtr ) | Marshal.ReadByte( dataPtr+1 ))!=0 )
					dataPtr += 1;

				// Skip 2 bytes
				dataPtr += 2;
			}

			Marshal.FreeHGlobal(intPtr);
		}

		/// <summary>
		/// The fit is start + marshalled size &lt;= last. For example, with a 4-byte type, a start
		/// of 100 and a last of 104 is valid, but a last of 103 is not.
		/// </summary>
		static bool isValidDataSpace ( IntPtr startOffset, Type targetType, IntPtr lastOffset )
		{
			return ( startOffset.ToInt64()+Marshal.SizeOf(targetType) <= lastOffset.ToInt64() );
		}
	}
}
