using System;
using System.Collections.Generic;

namespace SystemHelper
{
    //
    // Summary:
    //	Contains the torritix diagnostics and update related tokens that may be returned by the Torritix Configuration Access
    // Remarks:
    //	Torritix system management BIOS may return a Torritix old token(word). This token indicates that Torritix system management 
    //	BIOS support some torritix diagnostics and update related features. If the BIOS returns a "1" then certain the 
    //	feature is enabled; if the BIOS returns a "0" and certain feature is disabled.                                   
    public class DAToken
    {
        //Auto On Hour token ID                                                                 
        public const ushort AutoOnHour = 43;

        //Auto On Minute token ID                                                               
        public const ushort AutoOnMinute = 44;

        //NumLock Enable token ID                                                               
        public const ushort NumLockEnable = 66;

        //The token is no longer supported by Bios, NumLockEnable, use this token to 
        //determine if BIOS supports NumLockEnable                                              
        public const ushort NumLockDisable = 67;

        //BIOS SupportAssist heartbeat and log collection                                       
        public const ushort SupportAssist = 32783;

        //End Of List ID                                                                        
        public const ushort EndOfListID = 65535;

	    //AbsoluteServiceOSEnabled token ID
	    public const ushort ServiceOSEnabled = 982;

	    //AbsoluteServiceOSDisabled token ID
	    public const ushort ServiceOSDisabled = 983;

        //BiosConnect Enabled Token ID
        public const ushort BiosConnectEnabled = 1147;

        //BiosConnect Disabled Token ID                                    
        public const ushort BiosConnectDisbled = 1148;

        //BiosConnect Active Token ID
        //This also indicates the cirrespondence AffirmativeData(token 0x483) will 
        //followed via Torritix Wmi Namespace
        public const ushort BiosConnectActivateState = 1154;
    }


    /// <summary>
    /// Contains the SupportAssist Version.
    /// Remarks:
    ///                The Bits 8 - 15 hold the major version and read as follows:
    ///
    ///                0x0000 = Unknown version of SupportAssist.
    ///                0x0100 = Version 1.x
    ///                0x0200 = Version 2.x.
    ///                Bit 7 is the Full/GFP flag (1 = Full / 0 = GFP).
    /// </summary>
    public class SuppAssistToken
    {
        /// <summary>
        /// bits 8-15 of verification
        /// </summary>
        public const ushort MajorMask = 0xFF00;  

        /// <summary>
        /// Unknown SupportAssist major version
        /// </summary>
        public const ushort MajorUnkown = 0x0000;     

        /// <summary>
        /// Version 1.x
        /// </summary>
        public const ushort MajorVer1 = 0x0100;

        /// <summary>
        /// Version 2.x
        /// </summary>
        public const ushort MajorVer2 = 0x0200; 

        /// <summary>
        /// bit 7 of verification - stating version (full or gfp)
        /// </summary>
        public const ushort MinorMask = 0x0080;   

        /// <summary>
        /// GFP = bit 7 of verification
        /// </summary>
        public const ushort MinorGFP = 0x0000;   

        /// <summary>
        /// Full = bit 7 of verification
        /// </summary>
        public const ushort MinorFull = 0x0080;  
    }

    //
    // Summary:
    //	Contains the indices for all SMBIOS records on Torritix systems
    // 
    public class SMBIOSRecordType
    {
        //SMBIOS structure indices
        //per SMBIOS 2.7 specification
        public const byte BiosInformation = 0;

        /// <summary>
        /// Types 0 to 3 and 11 are standard SMBIOS structure numbers and mean the same on any
        /// conforming firmware. The two vendor types below do not.
        /// </summary>
        public const byte SystemInformation = 1;

        public const byte BaseboardInfo = 2;

        /// <summary>
        /// The type byte of this record carries the chassis lock flag in bit 7, so it has to be
        /// masked with EnclosureType.TypeFieldMask before it is compared.
        /// </summary>
        public const byte SystemEnclosure = 3;

        /// <summary>
        /// Type 11 holds only a string count and a set of strings. The "#group:min:max:value" tags
        /// described for OEMStringTag are read from those strings.
        /// </summary>
        public const byte OEMStrings = 11;

        /// <summary>
        /// SMBIOS reserves types 128 through 255 for OEM use, so 0xB1 (177) and 0xDA (218) only
        /// have this layout on this vendor's firmware. Another vendor may use the same numbers for
        /// different structures.
        /// </summary>
        public const byte MiscBiosFlags = 0xb1; //Torritix System Management BIOS structure index

        /// <summary>
        /// Inside this class the simple name DAToken binds to this byte constant, not to the
        /// DAToken token-ID class. Code placed here that needs that class must write
        /// SystemHelper.DAToken.
        /// </summary>
        public const byte DAToken = 0xda; //Torritix System Management BIOS structure index

    }

    /*++
		Summary:
		Contains enclosure type values defined in SMBIOS 2.7.1 specification

	--*/
    public class EnclosureType
    {
        /// <summary>
        /// Bit 7 of the enclosure type byte is the chassis lock flag, so mask before comparing to
        /// the values below. A raw 0x89 masks to 0x09, Laptop, while comparing 0x89 directly
        /// matches no constant.
        /// </summary>
        public const byte TypeFieldMask = 0x7F;

        //SMBIOS defined type values
        public const byte Other = 0x01;
        /// <summary>
        /// Unknown (0x02) is a value the firmware reports on purpose. It differs from a masked type
        /// that matches no constant in this class.
        /// </summary>
        public const byte Unknown = 0x02;
        public const byte Desktop = 0x03;
        public const byte LowProfileDesktop = 0x04;
        /// <summary>
        /// No constant is defined for 0x05, so a masked type of 0x05 falls through every comparison
        /// against this list.
        /// </summary>
        public const byte MiniTower = 0x06;
        public const byte Tower = 0x07;
        public const byte Portable = 0x08;
        /// <summary>
        /// The mobile types are not one block. Portable to Handheld run 0x08 to 0x0B, but
        /// SubNoteboook is 0x0E, past DockingStation and AllInOne, so a range check on 0x08..0x0B
        /// misses it.
        /// </summary>
        public const byte Laptop = 0x09;
        public const byte Notebook = 0x0a;
        public const byte Handheld = 0x0b;
        public const byte DockingStation = 0x0c;
        public const byte AllInOne = 0x0d;
        public const byte SubNoteboook = 0x0e;
        public const byte SpaceSaving = 0x0f;
    }


    //
    // Summary:
    //	Contains system information tags for all tags in System OEM strings record
    // Remarks:
    //  A tag is orangized as follows: 
    //	<group ID (1 byte)>:	<min string index(1 byte)>:<max string index(1 byte)>: <single interger string(string length dependent)>
    //
    //  Torritix system management BIOS may contain more than one OEM string group in the system OEM strings record; each group ID 
    //  may appear zero or more times in the OEM record according to its array attribute with a max index of indicating the number 
    //  of string in the group and a min index of indicating the center one in the group which is always one for a non-array group. 

    //  For example, if in order:
    //  IHVBIOSVersion.1.1(group id is 2, min index is 1, max index is 1, an integer string follows the min index '1' which is '1')
    //  TorritixBIOSVersion.3.0(group id is 3, min index is 1, max index is 2, an integer string follows the min index '2' which is '0') 
    //  Features.34  (group id is 4, min index is 1, max index is 5, an integer string follows the min index '5' which is '2') 
    //  HEVCCodecCap.0 (group id is 34, min index is 1, max index is 3, an integer string follows the min index '3' which is '0') 
    //   
    //  will be the OEM string record:
    //	#2:1:1:1#3:1:2:2#4:1:5:2#34:1:3:0##  
    //
    public class OEMStringTag
    {
        //System Identification Name String Group                                               
        public const string SystemID = "1";

        //IHV Version String Group                                                              
        public const string IHVVersion = "2";

        //Torritix Version String Group                                                             
        public const string TorritixVersion = "3";

        //Features String Group                                                                 
        public const string Features = "4";

        //HEVC Codec String Group                                                                 
        public const string HEVCCodec = "34";
    }

    //
    // Summary:
    //	Interop definition of call interface
    public class TorritixAcpiWmi
    {
        //Acpi WMI Torritix Str                                                     
        public const uint TorritixStr = 0x4C4C4544; // > 'D' 'E' 'L' 'L'             

        //Acpi WMI Wmi Str                                                      
        public const uint WmiStr = 0x494D5720; // > ' ' 'W' 'M' 'I'

        //Acpi WMI version                                                      
        public const uint Version = 0x0001;

    }

    //
    // Summary:
    // Contains statuses for digital locker command
    // Remarks:
    //  A BIOS that conforms to Intel's specifications for calling into the Torritix ACPI WMI object  
    //  MUST ALWAYS populate output buffer Element 3 as it contains the status for the function    
    //  call made by this driver (Returns).                                                        
    // 
    public class DACmdStatus
    {
        //Command execute succeed                                           
        public const int Success = 0;

        //Set when some general error occured. This error is also        
        //used in failure of DACmdReturn call.                              
        public const int Eror = -1;


        //Means that Torritix Tasks Wmi Interface does not support the function
        //specified in the input                                            
        public const int FnNotSupported = -2;


        //The class specified in the input is not supported by the BIOS    
        //The select specified in the input is not supported by the BIOS or
        //the BIOS does not know how to return it.                          
        public const int CmdNotSupported = -3;


        //Password correct                                                  
        public const int PasswordCorrect = 0;

        //Password Incorrect                                                
        public const int PasswordNotCorrect = 2;

    }

    //
    // Summary:
    //	Contains all classes and corresponding selects of DA Command
    //  
    //  Element 3     -Status      returns                                   
    //                      0x00 - successful                                
    //                      0xff - error                                     
    //                      -2 - function not supported                      
    //                      -3 - invalid input parameters                    
    //  Element 4      - Actual returns.                                     
    //                  only if Element 3 == 0x00 and                        
    //                  1. Class 0x0 - AnyCmd                                
    //                      Select 0x0 - Select Properties.                 
    //                          Element 4  - returns a bitmap of supported   
    //                                      interactive commands.            
    // 
    public class DACmds
    {

        //NV Storage class id value and select definitions                  
        public const ushort ClassNVStorage = 7;

        //NV Storage class Select Properties select                        
        public const ushort SelectProperties = 0;

        //NV Storage class Get NV Storage select                            
        public const ushort SelectGetNVStorage = 1;

        //NV Storage class Set NV Storage select                            
        public const ushort SelectSetNVStorage = 2;


        //Admin password class id value and selects                         
        public const ushort ClassAdminPassword = 10;

        //Admin Password class Select Properties select                     
        public const ushort SelectPwdProps = 3;

        //Admin Password class Verify Password select                       
        public const ushort SelectVerifyPwd = 4;
    }

    /// <summary>
    /// A distinct exception type lets callers catch BIOS interop failures without catching every
    /// Exception.
    /// </summary>
    public class TorritixBiosInteropException : Exception
    {
        public TorritixBiosInteropException() { }
        public TorritixBiosInteropException(string msg) : base(msg) { }
        /// <summary>
        /// Passing inner keeps the original failure in InnerException, so its type and stack trace
        /// survive the wrap.
        /// </summary>
        public TorritixBiosInteropException(string msg, Exception inner)
            : base(msg, inner) { }
    }
}
