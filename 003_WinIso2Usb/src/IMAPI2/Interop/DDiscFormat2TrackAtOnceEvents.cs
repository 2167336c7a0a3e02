/*
 * COM dispatch event interface for IMAPI2 track-at-once CD writing; its Update call, DISPID 0x200,
 * passes the sender and a progress object as IDispatch.
 */
namespace IMAPI2.Interop
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable), Guid("2735413F-7F64-5B0F-8F00-5D77AFBE261E")]
    public interface DDiscFormat2TrackAtOnceEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x200)]
        void Update([MarshalAs(UnmanagedType.IDispatch), In] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress);
    }
}
