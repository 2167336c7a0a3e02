/*
 * COM dispatch event interface for IMAPI2 erasing; its Update call, DISPID 0x200, reports elapsed
 * and estimated total seconds as plain ints rather than a progress object.
 */
namespace IMAPI2.Interop
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable), Guid("2735413A-7F64-5B0F-8F00-5D77AFBE261E")]
    public interface DDiscFormat2EraseEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x200)]
        void Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In] int elapsedSeconds, [In] int estimatedTotalSeconds);
    }
}
