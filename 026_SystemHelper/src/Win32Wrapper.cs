using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SystemHelper
{
    /// <summary>Return codes of Win32 and of the storage WMI methods: zero is success.</summary>
    public static class Win32Result
    {
        public static bool SUCCEEDED(int code) => code == 0;

        public static bool FAILED(int code) => code != 0;
    }

    /// <summary>
    /// Windows calls that PartitionHelper makes outside WMI: directory symbolic links to partition devices,
    /// diskpart scripts and the symbolic-link privilege.
    /// </summary>
    public static class Win32Wrapper
    {
        /// <summary>The line that the tasks' results end with when the operation succeeded.</summary>
        public const string ResultOK = "Win32Wrapper: OK";

        private const uint SYMBOLIC_LINK_FLAG_DIRECTORY = 0x1;
        private const uint SE_PRIVILEGE_ENABLED = 0x2;
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const uint TOKEN_QUERY = 0x8;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAll, ref TOKEN_PRIVILEGES newState,
            int bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>Makes <paramref name="link"/> a directory symbolic link to <paramref name="target"/>.</summary>
        public static Task<string> CreateSymLink(string link, string target)
        {
            return Task.Run(() =>
            {
                if (Directory.Exists(link))
                    Directory.Delete(link);
                return CreateSymbolicLink(link, target, SYMBOLIC_LINK_FLAG_DIRECTORY)
                    ? string.Format("symbolic link created for {0} <<===>> {1}{2}{3}", link, target, Environment.NewLine, ResultOK)
                    : string.Format("CreateSymbolicLink failed, error {0}", Marshal.GetLastWin32Error());
            });
        }

        /// <summary>Runs the lines as a diskpart script (SoltaDor.DiskPartWrapper); the result is diskpart's output.</summary>
        public static Task<string> InvokeDiskPartScript(string[] lines)
        {
            return Task.Run(() => SoltaDor.DiskPartWrapper.ExecuteCmd(lines, out int exitCode, out string output)
                ? output + Environment.NewLine + ResultOK : output);
        }

        /// <summary>Enables SeCreateSymbolicLinkPrivilege in the process token.</summary>
        public static bool EnableSymlinkPrivilege()
        {
            IntPtr token;
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
                return false;
            try
            {
                var privileges = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = SE_PRIVILEGE_ENABLED };
                if (!LookupPrivilegeValue(null, "SeCreateSymbolicLinkPrivilege", out privileges.Luid))
                    return false;
                return AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero)
                    && Marshal.GetLastWin32Error() == 0;
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}
