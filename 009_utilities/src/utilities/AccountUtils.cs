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
        private const uint NoSession = 0xFFFFFFFF;
        private const int WTSUserName = 5;
        private const int WTSDomainName = 7;

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, uint sessionId, int infoClass, out IntPtr buffer, out uint bytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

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
