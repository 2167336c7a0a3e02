using System;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace utilities
{
    /// <summary>
    /// Windows user accounts: the user of the active console session, SIDs and account state.
    /// </summary>
    public static class AccountUtils
    {
        private const string ProfileListKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
        internal const uint NoSession = 0xFFFFFFFF;
        private const int WTSUserName = 5;
        private const int WTSDomainName = 7;

        [DllImport("kernel32.dll")]
        internal static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, uint sessionId, int infoClass, out IntPtr buffer, out uint bytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes,
            IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory,
            ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// The user logged on at the console: domain, name, SID, profile folder, the profile's registry node
        /// (HKLM\...\ProfileList\SID) and the session id. False when no user is logged on there.
        /// </summary>
        public static bool GetActiveAccount(out string userDomain, out string userName, out string userSID,
            out string userPath, out string userProfileNode, out int sessionId)
        {
            userDomain = userName = userSID = userPath = userProfileNode = null;
            sessionId = -1;
            try
            {
                uint session = WTSGetActiveConsoleSessionId();
                if (session == NoSession)
                    return false;
                sessionId = (int)session;
                userName = QuerySessionString(session, WTSUserName);
                userDomain = QuerySessionString(session, WTSDomainName);
                if (string.IsNullOrEmpty(userName))
                    return false;

                userSID = new NTAccount(userDomain, userName).Translate(typeof(SecurityIdentifier)).Value;
                userProfileNode = ProfileListKey + "\\" + userSID;
                using (RegistryKey profile = Registry.LocalMachine.OpenSubKey(userProfileNode))
                    userPath = profile?.GetValue("ProfileImagePath") as string;
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("GetActiveAccount failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>The SID of a local or domain user and whether the account is enabled; false when it isn't found.</summary>
        public static bool ParseUserSIDActiveStatus(string userDomain, string userName, out string userSID, out bool isActive)
        {
            userSID = null;
            isActive = false;
            try
            {
                ContextType contextType = string.IsNullOrEmpty(userDomain) ||
                    string.Equals(userDomain, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                    ? ContextType.Machine : ContextType.Domain;
                using (var context = new PrincipalContext(contextType))
                using (UserPrincipal user = UserPrincipal.FindByIdentity(context, userName))
                {
                    if (user == null)
                        return false;
                    userSID = user.Sid.Value;
                    isActive = user.Enabled ?? false;
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("ParseUserSIDActiveStatus failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs a command line (the program's path first) as a local user of the running Windows (WinRE): logs the user
        /// on and creates the process with the user's token on the interactive desktop. False when either fails.
        /// </summary>
        public static bool CreateProcessAsUserInWinRE(string userName, string password, string commandLine)
        {
            IntPtr token = IntPtr.Zero;
            try
            {
                if (!LogonUser(userName, ".", password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
                {
                    LogWrapper.Logger.Error("CreateProcessAsUserInWinRE: LogonUser failed, error " + Marshal.GetLastWin32Error());
                    return false;
                }
                if (!CreateProcessOnUserDesktop(token, commandLine, null, false, null))
                {
                    LogWrapper.Logger.Error("CreateProcessAsUserInWinRE: CreateProcessAsUser failed, error " + Marshal.GetLastWin32Error());
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("CreateProcessAsUserInWinRE failed: " + ex.Message);
                return false;
            }
            finally
            {
                if (token != IntPtr.Zero)
                    CloseHandle(token);
            }
        }

        /// <summary>
        /// Creates the process of the command line with the user's token on the interactive desktop (winsta0\default),
        /// its first window not shown when hidden; hands the process handle to whileOpen (when given), then closes the
        /// process's handles. False when CreateProcessAsUser fails (its error in Marshal.GetLastWin32Error).
        /// </summary>
        internal static bool CreateProcessOnUserDesktop(IntPtr token, string commandLine, string currentDirectory, bool hidden,
            Action<IntPtr> whileOpen)
        {
            var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
            if (hidden)
            {
                startupInfo.dwFlags = 1; // STARTF_USESHOWWINDOW, SW_HIDE
            }
            PROCESS_INFORMATION process;
            if (!CreateProcessAsUser(token, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, currentDirectory,
                ref startupInfo, out process))
                return false;
            whileOpen?.Invoke(process.hProcess);
            CloseHandle(process.hThread);
            CloseHandle(process.hProcess);
            return true;
        }

        private static string QuerySessionString(uint sessionId, int infoClass)
        {
            IntPtr buffer;
            uint length;
            if (!WTSQuerySessionInformation(IntPtr.Zero, sessionId, infoClass, out buffer, out length))
                return null;
            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }
    
        /// <summary>Grants the user full control of the file; false when its ACL can't be changed.</summary>
        public static bool AddFullControlToUser(string filePath, SecurityIdentifier user)
        {
            try
            {
                FileSecurity security = File.GetAccessControl(filePath);
                security.AddAccessRule(new FileSystemAccessRule(user, FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(filePath, security);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Warn(string.Format("AddFullControlToUser {0} failed: {1}", filePath, ex.Message));
                return false;
            }
        }
    }
}
