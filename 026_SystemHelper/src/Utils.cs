/*
 * Converts a byte buffer into a marshalled structure, and writes a block of unmanaged memory to a
 * file. Failures in the dump are reported through Log.Info rather than thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace SystemHelper
{
    class Utils
    {
        /// <summary>
        /// Converts a byte buffer into a structure of the given type.
        /// </summary>

        public static object DeserializeObj(byte[] buffer, Type type)
        {
            // The unmanaged layout size sets the minimum buffer length; any bytes past it are
            // ignored.
            int rawsize = System.Runtime.InteropServices.Marshal.SizeOf(type);

            if (buffer == null || buffer.Length < rawsize)
            {
                return null;
            }

            object retobj = new object();

            // The bytes are copied to a temporary unmanaged block because PtrToStructure reads
            // from a pointer, and the block is freed once the structure is built.
            IntPtr p_buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(buffer, 0, p_buffer, rawsize);

            retobj = Marshal.PtrToStructure(p_buffer, type);
            Marshal.FreeHGlobal(p_buffer);

            return retobj;
        }
    }

    public class ODMUtils
    {
        public static bool DumpCppMemory(IntPtr memPtr, int sizeBytes, string dumpFileFullName)
        {
            // Bad arguments are logged and reported as false without touching memory or the file
            // system.
            if (IntPtr.Zero == memPtr || 0 >= sizeBytes || String.IsNullOrWhiteSpace(dumpFileFullName))
            {
                Log.Info("DumpCppMemory wrong paramters");
                return false;
            }
            bool result = false;
            byte[] data = new byte[sizeBytes];
            try
            {
                // The nested try blocks log a failed memory copy apart from a failed file write;
                // result becomes true only after the write, and FileMode.Create replaces any
                // existing file.
                Marshal.Copy(memPtr, data, 0, sizeBytes);
                try
                {
                    using (BinaryWriter bw = new BinaryWriter(new FileStream(dumpFileFullName, FileMode.Create)))
                    {
                        bw.Write(data);
                        result = true;
                    }
                }
                catch (Exception ex_write_file)
                {
                    Log.Info("DumpCppMemory failed to dump data !!! Exception:" + ex_write_file);
                }
            }
            catch (Exception ex_cpy_mem)
            {
                Log.Info("DumpCppMemory failed to copy bytes!!! Exception:" + ex_cpy_mem);
            }
            return result;
        }
    }
}
