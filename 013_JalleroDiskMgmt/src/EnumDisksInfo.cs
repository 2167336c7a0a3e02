/*
 * Two IntPtr fields, marked out, that native code fills; Pack = 1 leaves no padding between them.
 */
using System;
using System.Runtime.InteropServices;

namespace Jallero.DiskMgmt
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EnumDisksInfo
    {
        public IntPtr disksCount; //out
        public IntPtr ppDisksInfo; //out
    }
}
