/*
 * Decodes the reply to a command that arrives as a raw byte array. Each struct's constructor
 * passes the bytes to DACmdWmiBuffer.GetObj, copies the returned CmdBuffer's cbRes1 into Result,
 * and maps its cbRes2 and cbRes3 words onto typed fields, sometimes splitting a word into bytes or
 * bit fields. The structs share no state and can be built in any order from separate buffers. A
 * separate exception type carries errors with an optional message and inner exception.
 */
using System;
using System.Management;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

using System.Security.Principal;
using NativeWrapper;

namespace SystemHelper
{
public struct DACmdPasswordProps
{
    public Int32 Result;
    public PwdInstallFlag InstallFlag;
    public byte MaximumLength;
    public byte MinimumLength;
    public PwdCharacteristics Characteristics;

    public byte MinimumAlpha;
    public byte MinimumNumeric;
    public byte MinimumSpecial;
    public byte MaximumRepeat;

    public DACmdPasswordProps(byte[] byteBuffer)
    {
        DACmdWmiBuffer Buffer = DACmdWmiBuffer.GetObj(byteBuffer);
        Result = Buffer.CmdBuffer.cbRes1;
        // BitConverter splits the 32-bit word into four bytes in host byte order. On a
        // little-endian machine, cbRes2 = 0x02081001 gives InstallFlag 1, MaximumLength 16,
        // MinimumLength 8 and Characteristics 2.
        byte [] bytes = BitConverter.GetBytes(Buffer.CmdBuffer.cbRes2);
        InstallFlag = (PwdInstallFlag)bytes[0];
        MaximumLength = bytes[1];  
        MinimumLength = bytes[2];
        Characteristics = (PwdCharacteristics)bytes[3];
        // cbRes3 is split the same way, lowest byte first on little-endian hosts, into the four
        // character-count limits.
        bytes = BitConverter.GetBytes(Buffer.CmdBuffer.cbRes3);
        MinimumAlpha = bytes[0];
        MinimumNumeric = bytes[1];
        MinimumSpecial = bytes[2];
        MaximumRepeat = bytes[3];
    }
}
 
public struct DACmdPasswordVerify
{
    public Int32 Result;
    public UInt32 SecurityKey;

    public DACmdPasswordVerify(byte[] byteBuffer)
    {
        DACmdWmiBuffer Buffer = DACmdWmiBuffer.GetObj(byteBuffer);
        Result = Buffer.CmdBuffer.cbRes1;
        SecurityKey = Buffer.CmdBuffer.cbRes2;
    }
}

public struct DACmdNVStorageProps
{
    public Int32 Result;
    public UInt32 NumOfPages;
    public UInt32 PageSize;

    public DACmdNVStorageProps(byte[] byteBuffer)
    {
        DACmdWmiBuffer Buffer = DACmdWmiBuffer.GetObj(byteBuffer);
        Result = Buffer.CmdBuffer.cbRes1;
        NumOfPages = Buffer.CmdBuffer.cbRes2;
        PageSize = Buffer.CmdBuffer.cbRes3;
    }
}

public struct BIOSToolDACmdSosEnabledProps
{
    public Int32 Result;
    public bool Enabled;
    public UInt32 Value;

    public BIOSToolDACmdSosEnabledProps(byte[] byteBuffer)
    {
        DACmdWmiBuffer Buffer = DACmdWmiBuffer.GetObj(byteBuffer);
        Result = Buffer.CmdBuffer.cbRes1;
        uint res2 = Buffer.CmdBuffer.cbRes2;
        // Any nonzero word counts as enabled, and Value still holds the exact raw word.
        Enabled = (res2 != 0);
        Value = Buffer.CmdBuffer.cbRes2;
    }
}

public struct DACmdBCActivateStateProps
{
    public Int32 Result;
    public UInt32 State;

    public DACmdBCActivateStateProps(byte[] byteBuffer)
    {
        DACmdWmiBuffer Buffer = DACmdWmiBuffer.GetObj(byteBuffer);
        Result = Buffer.CmdBuffer.cbRes1;
        State = Buffer.CmdBuffer.cbRes2;
    }
}

public struct BIOSCapsForExcaliburProps
{
    public Int32 Result;
    public UInt32 MajorVer;
    public UInt32 MinorVer;

    public BIOSCapsForExcaliburProps(byte[] byteBuffer)
    {
        DACmdWmiBuffer Buffer = DACmdWmiBuffer.GetObj(byteBuffer);

        Result = Buffer.CmdBuffer.cbRes1;
        // Only the low 16 bits are used. For example, cbRes2 = 0x00010203 gives MajorVer 2 and
        // MinorVer 3, and the higher bits are dropped.
        MajorVer = (Buffer.CmdBuffer.cbRes2 >> 8) & 0xFF;
        MinorVer = Buffer.CmdBuffer.cbRes2 & 0xFF;
    }
}

    public class TorritixBiosCommandsException : System.Exception
    {
        public TorritixBiosCommandsException() : base()
        {
        }

        public TorritixBiosCommandsException(string msg) : base(msg)
        {
        }

        public TorritixBiosCommandsException(string msg, System.Exception inner) :
            base(msg, inner)
        {
        }
    }
}
