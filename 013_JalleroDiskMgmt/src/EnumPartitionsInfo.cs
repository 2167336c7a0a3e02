/*
 * Two IntPtr fields, marked out, that native code fills; Pack = 1 leaves no padding between them.
 */
using System;
using System.Runtime.InteropServices;

namespace Jallero.DiskMgmt
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EnumPartitionsInfo
    {
        public IntPtr partitionsCount; //out
        public IntPtr ppPartitionsInfo; //out
    }
}
