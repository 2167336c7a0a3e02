/*
 * Reads and writes mailbox data as JSON bytes, and can blank stored secrets on either path. One
 * flag, set through ExcludePrivateFieldsFromSave before use, decides whether InitFromByteArray and
 * AsByteArray pass the data through ExcludeSensitiveInfo. The version string is what Storage
 * writes into the header.
 */
using System.Collections.Generic; 
using utilities;

namespace Mailbox
{
    internal class JsonPersistableMailbox : IPersistableMailbox
    {
        private const string _version = "1.0";
        public static string VersionInfo { get { return _version; } }

        /// <summary>
        /// Off until ExcludePrivateFieldsFromSave sets it; despite its name it affects loading as
        /// well as saving.
        /// </summary>
        private bool _excludePrivateFields;
        public string GetMailboxVersion()
        {
            return _version;
        }

        public IMailBox InitFromByteArray(byte[] buffer)
        {
            // The cast uses "as", so bytes that deserialize to something other than an IMailBox
            // give null here.
            IMailBox data = Utils.AsJSONObject(buffer, typeof(MailboxData)) as IMailBox;
            if (ShouldExcludePrivateFieldsFromSave)
            {
                data = ExcludeSensitiveInfo(data);
            }
            return data;
        }

        /// <summary>
        /// Calling this with no argument turns exclusion off, because the default value is false.
        /// </summary>
        public void ExcludePrivateFieldsFromSave(bool excludePrivateFields = false)
        {
            _excludePrivateFields = excludePrivateFields;
        }

        public bool ShouldExcludePrivateFieldsFromSave { get { return _excludePrivateFields; } }

        public byte[] AsByteArray(IMailBox data)
        {
            if (ShouldExcludePrivateFieldsFromSave)
            {
                // The mailbox is first rebuilt from its own JSON, so passwords are cleared on a
                // fresh object and the caller's mailbox keeps them.
                data = ExcludeSensitiveInfo(Utils.AsJSONObject(Utils.AsJSONBytes(data), typeof(MailboxData)) as IMailBox);
            }
            return Utils.AsJSONBytes(data);
        }

        private IMailBox ExcludeSensitiveInfo(IMailBox data)
        {
            List <WifiNetwork> wifiNetworks = data.GetWifiNetworks();
            foreach (WifiNetwork wifi in wifiNetworks )
            {
                wifi.Password = "";
            }
            data.SetWifiNetworks(wifiNetworks);

            List<WindowsUserSettings> users = data.GetWindowsUsers();
            List<WindowsUserSettings> exclueuserinfo = new List<WindowsUserSettings>();
            // A null user list is treated as empty, so the mailbox ends up with an empty list
            // rather than null.
            foreach (WindowsUserSettings user in users ?? new List<WindowsUserSettings>())
            {
                WinAcctLocal winAcct = user.AccountInfo as WinAcctLocal;
                if (winAcct != null && winAcct.GetAcctType() == AccountType.Local)
                {
                    LogWrapper.Logger.Debug("Empty password for user name: " + winAcct.DisplayName);
                    // Local accounts are replaced by a new account that keeps only the user name;
                    // every other account is passed through unchanged.
                    WinAcctLocal localWinAcct = new WinAcctLocal(winAcct.UserName, "", "");
                    WindowsUserSettings exludedUserInfo = new WindowsUserSettings(user.SID, user.DisplayName, user.LocalUserName, user.SOSRole, user.KeyBoard, user.Language, localWinAcct);
                    exclueuserinfo.Add(exludedUserInfo);
                }
                else
                {
                    exclueuserinfo.Add(user);
                }
            }
            data.SetWindowsUsers(exclueuserinfo);
            return data;
        }
    }
}
