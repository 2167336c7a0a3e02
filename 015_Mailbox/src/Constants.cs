/*
 * Defines the size and count limits that mailbox data is checked against, and the types that hold
 * account, user, network, proxy, chat and Windows version settings. WinAcctLocal, WinAcctMSA and
 * WindowsUserSettings implement IAccountInfo, and a WindowsUserSettings wraps one of the other two
 * as its AccountInfo. Their main constructors end by calling IsValid, which reports through
 * LogWrapper's FatalIf and whose result is discarded, so bad input does not stop construction.
 * Most types override Equals and GetHashCode so settings can be compared field by field, and
 * several offer CopyContent to overwrite an existing instance in place. Wi-Fi and proxy passwords
 * sit in a SecureString and are converted to and from plain strings through CryptoUtils on each
 * property access.
 */
namespace Mailbox
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Windows;

    /// <summary>
    /// Holds the limits used by the IsValid methods below, where string limits are compared with
    /// string.Length, so they count UTF-16 characters rather than bytes; MAILBOX_FLUSH_INTERVAL_MS
    /// is 1,800,000 ms, which is 30 minutes.
    /// </summary>
    public class Constants
    {
        /// <summary>Mailbox flush interval</summary>
        public const int MAILBOX_FLUSH_INTERVAL_MS = 1800000;
        /// <summary>Common Variable Value Begins</summary>

        public const string MailboxFormatString_JSON = "json";

        /// <summary>
        /// MailboxHeader maps this tag and "json" to MailboxType.ProtoBuffer and MailboxType.Json,
        /// and writes one of them as the first header field.
        /// </summary>
        public const string MailboxFormatString_GoogleProtoBuffer = "gpb";

        /// <summary>
        /// Caps on how many entries each list may hold; the MaxStringLength values that follow cap
        /// individual string lengths.
        /// </summary>
        public const int MaxCountUsers = 12;
        public const int MaxCountIPv4Settings = 2;
        public const int MaxCountIPv6Settings = 2;
        public const int MaxCountDns = 4;
        public const int MaxCountWifiSettings = 12;
        public const int MaxCountDDVAlertCodes = 5;
        public const int MaxCountSOSReasonCodes = 5;
        public const int MaxCountMiscFlags = 14;
        public const int MaxStringLengthDDVAlertCode = 18;
        public const int MaxStringLengthHostName = 255;
        public const int MaxStringLengthUserSID = 68;
        public const int MaxStringLengthUserHashCode = 128;
        /// <summary>
        /// Together with the maximum above, this bounds a user hash code to between 32 and 128
        /// characters.
        /// </summary>
        public const int MinStringLengthUserHashCode = 32;
        public const int MaxStringLengthUserName = 64;
        public const int MaxStringLengthUserPassword = 128;
        /// <summary>
        /// WinAcctMSA.IsValid rejects an Email longer than this.
        /// </summary>
        public const int MaxStringLengthEmail = 254;
        public const int MaxStringLengthMSAUserID = 32;
        /// <summary>
        /// This is static readonly rather than const because a const initializer cannot call
        /// Math.Max; it evaluates to Math.Max(64, 32) = 64, the longer of a local user name and an
        /// MSA ID.
        /// </summary>
        public static readonly int MaxStringLengthDisplayName = Math.Max(MaxStringLengthUserName, MaxStringLengthMSAUserID);
        public const int MaxStringLengthWIFISSID = 32;
        public const int MaxStringLengthWIFIPassword = 64;
        public const int MaxStringLengthWIFIUserName = 64;
        public const int MaxStringLengthMyAccountRefreshToken = 256;
        public const int MaxStringLengthUserActivityLogPath = 64;
        public const int MaxStringLengthURLWebPortal = 128;
        public const int MaxStringLengthChatContinuityToken = 64;
        public const int MaxStringLengthURLChatSpec = 128;

        public const int MaxStringLengthMailboxHeader = 64; //fixed in 64 bytes, see MailboxHeader structure for details
        public const int MailBoxHeaderSubSectionNum = 5;   //MailboxHeader is divided into fixed 5 subsections, see MailboxHeader structure for details
        /// <summary>
        /// Split on ':', a header reads format:version:signature:length:secureNo, for example
        /// "json:1:sig:120:7", where the length field is 120 and the secure number is 7.
        /// </summary>
        public const int MailBoxHeaderSubSectionIndex_Format = 0;   //First is format string in MailboxHeader
        public const int MailBoxHeaderSubSectionIndex_Version = 1;   //Sec is version string in MailboxHeader
        public const int MailBoxHeaderSubSectionIndex_Signature = 2;   //Third is signature in MailboxHeader
        public const int MailBoxHeaderSubSectionIndex_Length = 3;   //Fourth is mailbox length in MailboxHeader
        public const int MailBoxHeaderSubSectionIndex_SecureNo = 4;   //Fifth is signature secureNo in MailboxHeader

        /// <summary>
        /// ProxyConfiguration.IsValid uses these limits: a server name of 1 to 128 characters, a
        /// login of at most 32 characters and a password of at most 64 characters.
        /// </summary>
        public const int MaxStringLengthProxyServer = 128;
        public const int MaxStringLengthProxyLoginName = 32;
        public const int MaxStringLengthProxyLoginPasswd = 64;
        /// <summary>
        /// 65535 is the largest value a 16-bit TCP or UDP port number can hold.
        /// </summary>
        public const int MaxProxyPortNum = 65535;

        public const int MaxDiagsLogNumLen = 10;

        /// <summary>What the repair-session getters answer when the mailbox gives no value</summary>
        public const uint SELF_HEAL_SESSION_ID_ERROR = uint.MaxValue;

        /// <summary>Common Variable Values Ends</summary>
    }

    /// <summary>
    /// A local Windows account identified by user name. Equals compares UserName and Password,
    /// while GetHashCode uses UserName alone, so equal objects still hash alike.
    /// </summary>
    public class WinAcctLocal : IAccountInfo
    {
        /// <summary>
        /// Number of leading characters that DisplayName strips from UserName.
        /// </summary>
        private const int leading_domain_len = 2;

        /// <summary>
        /// Password is compared in Equals, but ToString prints only its length.
        /// </summary>
        public string Password { get; private set; }
        public string UserName { get; private set; }
        public string CredHashCode { get; private set; }

        /// <summary>
        /// The user name is trimmed, and a null name stays null; the password is stored as given,
        /// without trimming.
        /// </summary>
        public WinAcctLocal(string userName, string password, string credHashCode = null)
        {
            /// <remarks>dummy password is only used to load windows credential. Not saved, setup from AUTLVault/CredHashCode</remarks>
            if (userName != null)
            {
                this.UserName = userName.Trim();
            }

            this.Password = password;
            this.CredHashCode = null;/// set from AUTLVault

            IsValid();
        }

        public AccountType GetAcctType()
        {
            return AccountType.Local;
        }

        /// <summary>
        /// Skip first 2 chars "S-", they are fixed and doesn't display properly
        /// </summary>
        public string DisplayName
        {
            get
            {
                // For UserName "S-1234" this returns "1234"; Substring needs UserName to be
                // non-null and at least two characters long.
                return this.UserName.Substring(leading_domain_len);
            }
        }

        public bool IsValid()
        {
            // Valid when UserName holds non-whitespace text of at most 64 characters; Password is
            // not checked. The same result is passed to FatalIf and returned.
            bool validity = !string.IsNullOrWhiteSpace(this.UserName) && (Constants.MaxStringLengthUserName >= this.UserName.Length);
            LogWrapper.Logger.FatalIf(validity, "Invalid WinAcctLocal object! " + this);
            return validity;
        }

        public override bool Equals(object obj)
        {
            var equal = false;

            // The as cast yields null for any other type, including other IAccountInfo
            // implementations, so comparing a local account with an MSA account gives false.
            var winAcctLocal = obj as WinAcctLocal;
            if (winAcctLocal != null)
            {
                equal = string.Equals(UserName, winAcctLocal.UserName);
                // string.Equals is ordinal and treats two nulls as equal; &= keeps the result
                // false once the user names differ.
                equal &= string.Equals(Password, winAcctLocal.Password);
            }

            return equal;
        }

        /// <summary>
        /// Returns false when accountInfo is not a WinAcctLocal or userName is blank. Otherwise it
        /// asks the AuthManager singleton to check the name and password against the stored
        /// CredHashCode, and the ?? also yields false when that singleton's Instance is null.
        /// </summary>
        public static bool hasSameCredential(IAccountInfo accountInfo, string userName, string password)
        {
            var acctLocalInfo = accountInfo as WinAcctLocal;
            var userName_obfuscate = utilities.Utils.ObfuscateMsg.ObfuscateUsername(userName);
            LogWrapper.Logger.Debug(string.Format("acctLocalInfo.CredHashCode[{0}], username[{1}]", acctLocalInfo == null ? "Null" : (string.IsNullOrEmpty(acctLocalInfo.CredHashCode) ? "Empty" : "***"), userName_obfuscate));
            return (acctLocalInfo == null || string.IsNullOrWhiteSpace(userName)) ? false : utilities.Singleton<Authentication.AuthManager>.Instance?.CheckUserCredential(userName, acctLocalInfo.CredHashCode, password) ?? false;
        }

        /// <summary>
        /// Prefers an existing non-blank user hash code. Without one, it derives a credential from
        /// the name and password through AuthManager. If neither is available (a blank hash
        /// together with a blank name or a null password), it logs and returns null. An empty but
        /// non-null password still counts as present.
        /// </summary>
        private static string generateSOSCredential(string userHashCode, string name, string pwd)
        {
            string userSOSCredential;
            if (!string.IsNullOrWhiteSpace(userHashCode))
            {
                userSOSCredential = userHashCode;
            }
            else if (!string.IsNullOrWhiteSpace(name) && null != pwd)
            {
                userSOSCredential = generateSOSCredential(name, pwd);
            }
            else
            {
                userSOSCredential = null;
                var Account = utilities.Utils.ObfuscateMsg.ObfuscateUsername(name);
                // Only whether the password is null is logged, never its value.
                LogWrapper.Logger.Fatal("userHashCode(" + userHashCode + ") or userName(" + Account + ") or password(" + (null == pwd) + ") are wrong, unable to generate credential!");
            }

            return userSOSCredential;
        }

        private static string generateSOSCredential(string name, string pwd)
        {
            return utilities.Singleton<Authentication.AuthManager>.Instance.GenerateSOSCredential(name, pwd);
        }

        /// <summary>
        /// A null UserName hashes to 0; hashing the name alone matches Equals, because equal
        /// accounts have equal names.
        /// </summary>
        public override int GetHashCode()
        {
            int hash;
            if (UserName != null)
            {
                hash = UserName.GetHashCode();
            }
            else
            {
                hash = 0;
            }
            return hash;
        }

        public override string ToString()
        {
            // Prints the password's length, or "null", instead of its text.
            return string.Format("WinAcctLocal (UserName:{0}, P:{1})", UserName, Password == null ? "null" : Password.Length.ToString());
        }
    }

    /// <summary>
    /// An account identified by Email and an optional ID; Email also serves as the DisplayName.
    /// </summary>
    public class WinAcctMSA : IAccountInfo
    {
        public string Email { get; private set; }
        public string ID { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public WinAcctMSA(string email, string id)
        {
            // Both values are trimmed when present, and nulls stay null; IsValid's result is
            // discarded.
            if (email != null)
            {
                Email = email.Trim();
            }
            if (id != null)
            {
                ID = id.Trim();
            }

            IsValid();
        }

        public AccountType GetAcctType()
        {
            return AccountType.MSA;
        }

        public string DisplayName
        {
            get
            {
                return this.Email;
            }
        }

        /// <summary>
        /// IsValid
        /// </summary>
        public bool IsValid()
        {
            bool validity = !string.IsNullOrWhiteSpace(Email)
                && (Constants.MaxStringLengthEmail >= Email.Length)
                && (string.IsNullOrWhiteSpace(ID) || (Constants.MaxStringLengthMSAUserID >= ID.Length));
            LogWrapper.Logger.FatalIf(validity, "Invalid WinAcctMSA object! " + this);
            return validity;
        }

        public override bool Equals(object obj)
        {
            var equal = false;

            var winAcctMSA = obj as WinAcctMSA;

            if (winAcctMSA != null)
            {
                // Both fields are compared ordinally, so a different ID makes otherwise identical
                // accounts unequal.
                equal = string.Equals(Email, winAcctMSA.Email)
                      && string.Equals(ID, winAcctMSA.ID);
            }

            return equal;
        }

        public override int GetHashCode()
        {
            // Hashes Email only, which matches Equals because equal accounts share the same Email;
            // this requires Email to be non-null.
            return Email.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("WinAcctMSA (Email:{0}, ID:{1})", Email, ID);
        }
    }

    /// <summary>
    /// Windows user settings
    /// </summary>
    public class WindowsUserSettings : IAccountInfo
    {
        /// <summary>
        /// The explicitly set display name; when it is blank, the DisplayName getter falls back to
        /// the wrapped account.
        /// </summary>
        private string _displayName;
        public string SID { get; private set; }
        public string DisplayName
        {
            get
            { 
                // The fallback order is: the stored name, then an empty string with a fatal log
                // when no AccountInfo exists, then the account's own DisplayName. For example, a
                // stored "" with a WinAcctLocal named "S-abc" yields "abc".
                if (!string.IsNullOrWhiteSpace(_displayName))
                {
                    return _displayName;
                }
                else if (AccountInfo == null)
                {
                    var lclUserName_obfuscate = utilities.Utils.ObfuscateMsg.ObfuscateUsername(LocalUserName);
                    LogWrapper.Logger.Fatal("WindowsUserSettings.DisplayName.get() AccountInfo shouldn't be null! LocalUserName:" + lclUserName_obfuscate);
                    return string.Empty;
                }
                else
                {
                    return AccountInfo.DisplayName;
                }
            }
            private set
            {
                _displayName = value;
            }
        }
        public string LocalUserName { get; private set; }
        public UserRole SOSRole { get; private set; }
        public int KeyBoard { get; private set; }
        public int Language { get; private set; }
        public IAccountInfo AccountInfo { get; private set; }

        /// <summary>
        /// Overwrites every field from fromUser, which must be non-null. AccountInfo is shared by
        /// reference, not cloned, and IsValid is not run again.
        /// </summary>
        public void CopyContent(WindowsUserSettings fromUser)
        {
            SID = fromUser.SID;
            // The raw field is copied instead of the DisplayName getter, so a blank name keeps
            // falling back to the account instead of freezing the value the fallback returned at
            // copy time.
            _displayName = fromUser._displayName;
            LocalUserName = fromUser.LocalUserName;
            SOSRole = fromUser.SOSRole;
            KeyBoard = fromUser.KeyBoard;
            Language = fromUser.Language;
            AccountInfo = fromUser.AccountInfo;
        }

        /// <summary>
        /// Copy constructor
        /// always want to use the same constructing logics
        /// </summary>
        public WindowsUserSettings(WindowsUserSettings setting)
        {
            // Reuses CopyContent so both copy paths assign the same fields; unlike the main
            // constructor, this one does not call IsValid.
            CopyContent(setting);
        }

        public WindowsUserSettings(
            string SID,
            string displayName,
            string localUserName,
            UserRole SOSRole,
            int keyBoard,
            int language,
            IAccountInfo accountInfo)
        {
            this.SID = SID;
            // Assignment goes through the private setter, which stores displayName exactly as
            // given, even when it is null or blank.
            this.DisplayName = displayName;
            this.LocalUserName = localUserName;
            this.SOSRole = SOSRole;
            this.KeyBoard = keyBoard;
            this.Language = language;
            this.AccountInfo = accountInfo;

            IsValid();
        }

        public AccountType GetAcctType()
        {
            // Delegates to the wrapped account, or answers AccountType.Unkonwn when none is set.
            return AccountInfo == null ? AccountType.Unkonwn : AccountInfo.GetAcctType();
        }

        /// <summary>
        /// Object Validation
        /// </summary>
        public bool IsValid()
        {
            // Requires a non-blank SID of at most 68 characters, a non-blank local user name of at
            // most 64 characters, an SOSRole strictly between 0 and UserRole.MaximumCount, and a
            // non-null AccountInfo that itself validates.
            bool validity = !string.IsNullOrWhiteSpace(SID)
                && (Constants.MaxStringLengthUserSID >= SID.Length)
                && !string.IsNullOrWhiteSpace(LocalUserName)
                && (Constants.MaxStringLengthUserName >= LocalUserName.Length)
                /// @remarks - display name is allowed to be empty or even null if provider read fails
                && SOSRole.IsValid()
                && (null != AccountInfo)
                && AccountInfo.IsValid();
            LogWrapper.Logger.FatalIf(validity, "Invalid WindowsUserSettings object! " + this);
            return validity;
        }

        public override bool Equals(object obj)
        {
            bool equal = false;

            if (obj != null)
            {
                WindowsUserSettings windowUserSettings = obj as WindowsUserSettings;

                if (null != windowUserSettings)
                {
                    // SID is compared ordinally, but LocalUserName ignores case. DisplayName is
                    // compared through its getter, so the fallback values from AccountInfo count.
                    equal = string.Equals(SID, windowUserSettings.SID)
                       && utilities.Utils.isStringEqualIgoreCase(LocalUserName, windowUserSettings.LocalUserName)
                       && SOSRole.Equals(windowUserSettings.SOSRole)
                       && KeyBoard == windowUserSettings.KeyBoard
                       && Language == windowUserSettings.Language
                       && DisplayName == windowUserSettings.DisplayName;

                    // Runs even when the fields above already differ, and calls Equals on this
                    // object's AccountInfo, so this side needs a non-null account, as IsValid also
                    // demands.
                    equal &= AccountInfo.Equals(windowUserSettings.AccountInfo);
                }
            }

            return equal;
        }

        public override int GetHashCode()
        {
            // Hashes SID only, which matches Equals because equal settings share the same SID.
            return SID.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("WindowsUserSettings SID:{0}, DisplayName:{1}, LocalUserName:{2}, SOSRole:{3}, KeyBoard:{4}, Language:{5} AccountInfo:{6}",
                SID, DisplayName, LocalUserName, SOSRole, KeyBoard, Language, AccountInfo);
        }
    }

    /// <summary>
    /// A wired IPv4 setup that keeps addresses as raw uint values, with an optional proxy.
    /// </summary>
    public class IPV4Configuration
    {
        private bool _DHCP;
        private uint _IP;
        private uint _Mask;
        private uint _Gateway;
        private ulong _MacAddress;
        /// <summary>
        /// Both the constructor and CopyContent assign a new list here and replace null input with
        /// an empty list, so the field is non-null after construction.
        /// </summary>
        private List<uint> _DNSs;
        public bool DHCP
        {
            get { return _DHCP; }
        }
        public uint IP
        {
            get { return _IP; }
        }
        public uint Mask
        {
            get { return _Mask; }
        }
        public uint Gateway
        {
            get { return _Gateway; }
        }
        public ulong MacAddress
        {
            get { return _MacAddress; }
        }
        public List<uint> DNSs
        {
            // ToList copies the list on each read, so changes to the returned list never reach the
            // stored one.
            get { return _DNSs.ToList(); }
        }

        public ProxyConfiguration WiredProxy { get; set; }

        /// <summary>
        /// IP, Mask and Gateway default to 0 when omitted; DNSs is copied into a new list, so later
        /// changes by the caller do not show here.
        /// </summary>
        public IPV4Configuration(bool DHCP, ulong MacAddress, IList<uint> DNSs = null,
            uint IP = 0, uint Mask = 0, uint Gateway = 0, ProxyConfiguration wiredProxy = null)
        {
            this._DHCP = DHCP;
            this._IP = IP;
            this._MacAddress = MacAddress;
            this._Mask = Mask;
            this._Gateway = Gateway;
            if (DNSs == null)
                this._DNSs = new List<uint>();
            else
                this._DNSs = new List<uint>(DNSs);

            this.WiredProxy = wiredProxy;
        }

        /// <summary>
        /// Copies the values, plus a fresh copy of the DNS list, from toBeCopied; WiredProxy is
        /// shared by reference.
        /// </summary>
        public void CopyContent(IPV4Configuration toBeCopied)
        {
            _DHCP = toBeCopied.DHCP;
            _IP = toBeCopied.IP;
            _MacAddress = toBeCopied.MacAddress;
            _Mask = toBeCopied.Mask;
            _Gateway = toBeCopied.Gateway;
            if (toBeCopied.DNSs == null)
                this._DNSs = new List<uint>();
            else
                this._DNSs = new List<uint>(toBeCopied.DNSs);

            WiredProxy = toBeCopied.WiredProxy;
        }

        public override bool Equals(object obj)
        {
            bool equal = false;
            if (obj != null)
            {
                IPV4Configuration otherSetting = obj as IPV4Configuration;
                if (otherSetting != null)
                {
                    // Compares the scalar fields and the DNS list in order, so [a, b] and [b, a]
                    // are different.
                    equal = this.DHCP.Equals(otherSetting.DHCP) &&
                            this.IP.Equals(otherSetting.IP) &&
                            this.Mask.Equals(otherSetting.Mask) &&
                            this.Gateway.Equals(otherSetting.Gateway) &&
                            this.MacAddress.Equals(otherSetting.MacAddress) &&
                            this._DNSs != null && this._DNSs.SequenceEqual(otherSetting.DNSs);

                    // Proxies match when both are null or when ProxyConfiguration.Equal accepts
                    // the pair; one null and one set gives false.
                    if (WiredProxy != null)
                    {
                        equal = equal && WiredProxy.Equal(otherSetting.WiredProxy);
                    }
                    else
                    {
                        equal = equal && otherSetting.WiredProxy == null;
                    }
                }
            }
            return equal;
        }

        public override int GetHashCode()
        {
            // XORs the field hashes and then folds in each DNS value. WiredProxy is left out,
            // which still keeps equal objects hashing alike. Because XOR cancels pairs, a DNS list
            // [x, x] hashes the same as an empty list.
            int hash = DHCP.GetHashCode() ^
                   IP.GetHashCode() ^
                   Mask.GetHashCode() ^
                   Gateway.GetHashCode() ^
                   MacAddress.GetHashCode();
            foreach (uint dns in DNSs)
            {
                hash ^= (int)dns;
            }
            return hash;
        }
    }

    /// <summary>
    /// A Wi-Fi profile with its password held in a SecureString. The constructors trim SSID and
    /// User and replace nulls with empty strings, while the public setters store whatever they are
    /// given.
    /// </summary>
    public class WifiNetwork
    {
        private System.Security.SecureString _password;
        public string SSID { get; set; }
        public string Password
        {
            get
            {
                // Converts the SecureString back to text through CryptoUtils on each read; Equals
                // and GetHashCode read the password this way too.
                return CryptoUtilities.CryptoUtils.SecureStringToString(_password);
            }
            set
            {
                _password = CryptoUtilities.CryptoUtils.StringToSecureString(value);
                // Assigning to value only changes the setter's own parameter; the caller's string
                // variable is unaffected.
                value = null; //dereference
            }
        }
        public WifiSecurity Security { get; set; }
        public string User { get; set; }
        public bool AutoConnect { get; set; }
        public bool IsHidden { get; set; }

        public ProxyConfiguration WifiProxy { get; set; }

        /// <summary>
        /// These convenience overloads forward with autoConnect set to true and isHidden set to
        /// false.
        /// </summary>
        public WifiNetwork(string SSID, string Password, WifiSecurity Security = WifiSecurity.WPA2PSK
            , string User = "", ProxyConfiguration wifiProxy = null)
            : this(SSID, Password, Security, true, false, User, wifiProxy)
        {
        }
        public WifiNetwork(string SSID, System.Security.SecureString Password, WifiSecurity Security = WifiSecurity.WPA2PSK
            , string User = "", ProxyConfiguration wifiProxy = null)
            : this(SSID, Password, Security, true, false, User, wifiProxy)
        {
        }

        /// <param name="autoConnect">Specifies whether you want Windows to automatically connect to the network when it's in range. The default is true</param>
        /// <param name="isHidden">Specifies whether the network's service set identifier (SSID) is not broadcast and therefore hidden from discovery by Windows. The default is false.</param>
        public WifiNetwork(string SSID, System.Security.SecureString Password, WifiSecurity Security, bool autoConnect, bool isHidden
            , string User = "", ProxyConfiguration wifiProxy = null)
        {
            // The condition passed holds for a non-blank SSID and a non-null User; the next lines
            // replace a null SSID or User with an empty string.
            LogWrapper.Logger.FatalIf(null != SSID && 0 < SSID.Trim().Length && null != User, "public WifiNetwork() parameter error!");
            this.SSID = SSID == null ? string.Empty : SSID.Trim();
            // Keeps the caller's SecureString object itself, so disposing it elsewhere affects
            // this network. A null Password stays null here, whereas the string overload stores an
            // empty string.
            this._password = Password;
            this.User = User == null ? string.Empty : User.Trim();
            this.Security = Security;
            this.AutoConnect = autoConnect;
            this.IsHidden = isHidden;

            this.WifiProxy = wifiProxy;
        }

        /// <param name="autoConnect">Specifies whether you want Windows to automatically connect to the network when it's in range. The default is true</param>
        /// <param name="isHidden">Specifies whether the network's service set identifier (SSID) is not broadcast and therefore hidden from discovery by Windows. The default is false.</param>
        public WifiNetwork(string SSID, string Password, WifiSecurity Security, bool autoConnect, bool isHidden
            , string User = "", ProxyConfiguration wifiProxy = null)
        {
            LogWrapper.Logger.FatalIf(null != SSID && 0 < SSID.Trim().Length && null != User, "public WifiNetwork() parameter error!");
            this.SSID = SSID == null ? string.Empty : SSID.Trim();
            // A null password is stored as empty text through the Password setter, which wraps it
            // in a SecureString.
            this.Password = Password == null ? string.Empty : Password;
            this.User = User == null ? string.Empty : User.Trim();
            this.Security = Security;
            this.AutoConnect = autoConnect;
            this.IsHidden = isHidden;

            this.WifiProxy = wifiProxy;
        }

        public void CopyContent(WifiNetwork fromUser)
        {
            SSID = fromUser.SSID;
            // Round-trips the password through plain text into a new SecureString instead of
            // sharing fromUser's; WifiProxy is shared by reference.
            Password = fromUser.Password;
            User = fromUser.User;
            Security = fromUser.Security;
            AutoConnect = fromUser.AutoConnect;
            IsHidden = fromUser.IsHidden;
            WifiProxy = fromUser.WifiProxy;
        }

        public override bool Equals(object obj)
        {
            bool equal = false;

            if (obj != null)
            {
                WifiNetwork wifiNetwork = obj as WifiNetwork;

                if (null != wifiNetwork)
                {
                    // SSID, Password and User are compared ordinally, so a difference in case
                    // makes two networks unequal; the proxy rule matches the one in
                    // IPV4Configuration.Equals.
                    equal = this.SSID.Equals(wifiNetwork.SSID)
                        && this.Password.Equals(wifiNetwork.Password)
                        && this.User.Equals(wifiNetwork.User)
                        && this.Security == wifiNetwork.Security
                        && this.AutoConnect == wifiNetwork.AutoConnect
                        && this.IsHidden == wifiNetwork.IsHidden
                        && (WifiProxy == null ? wifiNetwork.WifiProxy == null : WifiProxy.Equal(wifiNetwork.WifiProxy));
                }
            }

            return equal;
        }

        public override int GetHashCode()
        {
            // WifiProxy is not hashed, which is consistent with Equals because equal networks
            // still produce equal hashes.
            return SSID.GetHashCode()
                ^ Password.GetHashCode()
                ^ User.GetHashCode()
                ^ Security.GetHashCode()
                ^ AutoConnect.GetHashCode()
                ^ IsHidden.GetHashCode();
        }

        // @privacy - do not output password
        public override string ToString()
        {
            return string.Format("WifiNetwork, SSID={0}, User={1}, AutoConnect={2}, IsHidden={3}"
               , SSID
               , User
               , AutoConnect
               , IsHidden);
        }
    }

    /// <summary>
    /// data structure for last chat history (FRS-105908 Harmless to customers)
    /// </summary>
    public class ChatSettings
    {
        /// <summary>
        /// These are public fields, so callers can change them or set them to null after
        /// construction.
        /// </summary>
        public String ChatContinuityToken;
        public String ChatSpecURL;

        public ChatSettings(String ChatContinuityToken, String ChatSpecURL)
        {
            this.ChatContinuityToken = ChatContinuityToken;
            this.ChatSpecURL = ChatSpecURL;
        }


        public override bool Equals(Object obj)
        {
            bool equal = false;

            if (obj != null)
            {
                ChatSettings objOutside = obj as ChatSettings;

                if (null != objOutside)
                {
                    //@compatibility, Mailboxes are always created with ChatContinuityToken, compatibility is concern with null
                    if (null != this.ChatContinuityToken)
                    {
                        // With a non-null token on this side, the tokens must match ordinally, so
                        // "" here does not equal a null token on the other side.
                        equal = String.Equals(ChatContinuityToken, objOutside.ChatContinuityToken);
                    }
                    else if (null != objOutside && string.IsNullOrEmpty(objOutside.ChatContinuityToken))
                    {
                        // A null token on this side matches a null or empty token on the other
                        // side; for example, null against "" is equal, while "" against null is
                        // not.
                        equal = true;
                    }

                    if (equal)
                    {
                        // When this URL is null or empty, it matches only a null or empty URL;
                        // otherwise ordinal equality decides.
                        if (String.IsNullOrEmpty(this.ChatSpecURL))
                        {
                            if (!String.IsNullOrEmpty(objOutside.ChatSpecURL))
                            {
                                equal = false;               // Except for the situation this.ChatSpecUrl == null and objOutside.ChatSpecUrl == null, all others are false
                            }
                        }
                        else
                        {
                            equal = ChatSpecURL.Equals(objOutside.ChatSpecURL);
                        }
                    }
                }
            }

            return equal;
        }

        public override int GetHashCode()
        {
            // Combines both fields by XOR, so both must be non-null when this runs.
            return ChatContinuityToken.GetHashCode() ^ ChatSpecURL.GetHashCode();
        }
    }

    /// <summary>
    /// Proxy settings used by both the wired and the Wi-Fi configurations; the password sits in a
    /// SecureString and is compared as plain text.
    /// </summary>
    public class ProxyConfiguration
    {
        private System.Security.SecureString _passwd;

        public String proxyName { get; private set; }
        public int port { get; private set; }
        public bool authFlag { get; private set; }
        public string loginName { get; private set; }
        public string passwd
        {
            get
            {
                return CryptoUtilities.CryptoUtils.SecureStringToString(_passwd);
            }
            set
            {
                _passwd = CryptoUtilities.CryptoUtils.StringToSecureString(value);
            }
        }
        public bool enableProxy { get; private set; }

        /// <summary>
        /// A null server, user or password is stored as an empty string; the port defaults to 80
        /// and authentication defaults to off.
        /// </summary>
        public ProxyConfiguration(bool enableProxy, string server, int port = 80, bool authFlag = false, string user = "", string passwd = "")
        {
            this.enableProxy = enableProxy;

            this.proxyName = (server == null) ? string.Empty : server;
            this.port = port;
            this.authFlag = authFlag;
            this.loginName = (user == null) ? string.Empty : user;
            this.passwd = (passwd == null) ? string.Empty : passwd;
        }

        /// <summary>
        /// Equal, which is not an Equals override, matches name, port and authFlag, and compares
        /// login and password only when authFlag is set. So two unauthenticated proxies with
        /// different stored credentials still match. enableProxy is not compared.
        /// </summary>
        public bool Equal(ProxyConfiguration proxy)
        {
            bool ret = false;

            if (proxy != null)
            {
                if (this.proxyName.Equals(proxy.proxyName) && this.port == proxy.port
                && this.authFlag == proxy.authFlag)
                {
                    if (this.authFlag)
                    {
                        if (this.loginName.Equals(proxy.loginName) && this.passwd.Equals(proxy.passwd))
                        {
                            ret = true;
                        }
                    }
                    else
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Checks in this order: a server name of 1 to 128 characters, a port of at most 65535,
        /// then, with authFlag set, a login or password present, with a login of at most 32 and a
        /// password of at most 64 characters. For example, authFlag true with login "" and password
        /// "x" passes. enableProxy is not checked.
        /// </summary>
        public bool IsValid()
        {
            bool ret = true;

            //server
            if (proxyName.Length <= 0 || proxyName.Length > Constants.MaxStringLengthProxyServer)
            {
                ret = false;
            }
            else if (port > Constants.MaxProxyPortNum)
            {
                ret = false;
            }
            else
            {
                if (authFlag)
                {
                    if (loginName.Length == 0 && passwd.Length == 0)
                    {
                        ret = false;
                    }
                    else if (loginName.Length > Constants.MaxStringLengthProxyLoginName
                        || passwd.Length > Constants.MaxStringLengthProxyLoginPasswd)
                    {
                        ret = false;
                    }
                }
            }

            return ret;
        }

        public override string ToString()
        {
            // Leaves the password out of the text.
            return string.Format("ProxyConfiguration info, {0}@{1}:{2}", loginName, proxyName, port);
        }
    }

    /// <summary>
    /// A snapshot of Windows version strings; IsValid requires every field except OSName to be
    /// non-blank.
    /// </summary>
    public class WindowsVersionInfo
    {
        public string ProductName { get; private set; }
        public string CurrentVersion { get; private set; }
        public string CurrentBuildNumber { get; private set; }
        public string CurrentMajorVersion { get; private set; }
        public string CurrentMinorVersion { get; private set; }
        public string EditionID { get; private set; }
        public string PathName { get; private set; }
        public string SystemRoot { get; private set; }
        public string OSName { get; private set; }

        public WindowsVersionInfo(string productName, string currentVersion, string currentBuildNumber
            , string editionID, string pathName, string systemRoot, string currentMajorVersion, string currentMinorVersion, string osName)
        {
            ProductName = productName;
            CurrentVersion = currentVersion;
            CurrentBuildNumber = currentBuildNumber;
            CurrentMajorVersion = currentMajorVersion;
            CurrentMinorVersion = currentMinorVersion;
            EditionID = editionID;
            PathName = pathName;
            SystemRoot = systemRoot;
            OSName = osName;
        }

        public bool IsValid()
        {
            return (!string.IsNullOrWhiteSpace(ProductName)
                && !string.IsNullOrWhiteSpace(CurrentVersion)
                && !string.IsNullOrWhiteSpace(CurrentBuildNumber)
                && !string.IsNullOrWhiteSpace(CurrentMajorVersion)
                && !string.IsNullOrWhiteSpace(CurrentMinorVersion)
                && !string.IsNullOrWhiteSpace(EditionID)
                && !string.IsNullOrWhiteSpace(PathName)
                && !string.IsNullOrWhiteSpace(SystemRoot));
        }

        /// <summary>
        /// Lets callers validate a reference that may be null; a null reference gives false.
        /// </summary>
        public static bool IsValid(WindowsVersionInfo winVer)
        {
            return winVer != null && winVer.IsValid();
        }

        public override bool Equals(object obj)
        {
            bool equal = false;

            WindowsVersionInfo sourceObject = obj as WindowsVersionInfo;
            if (sourceObject != null)
            {
                // The class defines no == operator, so this is reference equality, a shortcut for
                // comparing an object with itself.
                if (this == sourceObject)
                {
                    equal = true;
                }
                else
                {
                    equal = this.ProductName == sourceObject.ProductName
                        && this.CurrentVersion == sourceObject.CurrentVersion
                        && this.CurrentBuildNumber == sourceObject.CurrentBuildNumber
                        && this.CurrentMajorVersion == sourceObject.CurrentMajorVersion
                        && this.CurrentMinorVersion == sourceObject.CurrentMinorVersion
                        && this.EditionID == sourceObject.EditionID
                        && this.PathName == sourceObject.PathName
                        && this.SystemRoot == sourceObject.SystemRoot
                        && this.OSName == sourceObject.OSName;
                }
            }

            return equal;
        }

        public override int GetHashCode()
        {
            // Combines all nine fields that Equals compares, so each of them must be non-null
            // here.
            return ProductName.GetHashCode()
                ^ CurrentVersion.GetHashCode()
                ^ CurrentBuildNumber.GetHashCode()
                ^ EditionID.GetHashCode()
                ^ PathName.GetHashCode()
                ^ SystemRoot.GetHashCode()
                ^ CurrentMajorVersion.GetHashCode()
                ^ CurrentMinorVersion.GetHashCode()
                ^ OSName.GetHashCode();
        }

        public override string ToString()
        {
            // The text starts with a space before the type name.
            StringBuilder builder = new StringBuilder(" WindowsVersionInfo{");
            builder.Append("ProductName:").Append(ProductName)
                    .Append(", CurrentVersion:").Append(CurrentVersion)
                    .Append(", CurrentBuildNumber:").Append(CurrentBuildNumber)
                    .Append(", CurrentMajorVersion:").Append(CurrentMajorVersion)
                    .Append(", CurrentMinorVersion:").Append(CurrentMinorVersion)
                    .Append(", EditionID:").Append(EditionID)
                    .Append(", PathName:").Append(PathName)
                    .Append(", SystemRoot:").Append(SystemRoot)
                    .Append(", OSName:").Append(OSName)
                    .Append("}");

            return builder.ToString();
        }
    }
}
