/*
 * COM dispatch event interface for IMAPI2 raw CD writing; its single Update call, DISPID 0x200,
 * passes the sender and a progress object as IDispatch.
 */
namespace IMAPI2.Interop
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("27354142-7F64-5B0F-8F00-5D77AFBE261E"), TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable)]
    public interface DDiscFormat2RawCDEvents
    {
        [DispId(0x200), MethodImpl(MethodImplOptions.InternalCall)]
        void Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress);
    }
}
