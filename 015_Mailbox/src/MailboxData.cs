/*
 * Holds a device's saved settings and moves them between caller-facing types and private
 * [DataContract] types that a DataContractSerializer writes and reads back. Each public Set method
 * checks counts and string lengths first and returns a Results code. SetWindowsUsers,
 * SetIpv4Configurations, SetWifiNetworks, SetDDVAlterCodes and SetSOSReasonCodes build or check
 * the whole input before the stored list changes, so a failed call leaves the old list in place.
 * Each Get method converts stored data back, for example ExcaliburUser to WindowsUserSettings and
 * WifiAccess to WifiNetwork. Passwords, the hash code and the two tokens stay as plain text in
 * memory; private DataMember properties encrypt them through EncryptJSONString when written and
 * decrypt them through DecryptJSONString when read. Lazy getters create empty lists or objects on
 * demand, because the serializer does not run constructors or field initializers when it reads
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using CryptoUtilities;
using LogWrapper;
using utilities;

namespace Mailbox
{
    /// <summary>
    /// Root contract object: every [DataMember] below, including the private ones, is written under
    /// its Name key, so renaming a key stops existing stored data from being read back into that
    /// member.
    /// </summary>
    [DataContract]
    internal class MailboxData : IMailBox
    {
        /// <summary>
        /// Backing list for userPreferences; it is null on a fresh instance and also after reading
        /// data that has no userPreferences key, until the getter first runs.
        /// </summary>
        private List<ExcaliburUser> _userPreferences;

        /// <summary>
        /// The getter creates an empty list when the backing field is null, so SetWindowsUsers,
        /// GetWindowsUsers and ToString can call Clear, AddRange and Count without a null check.
        /// </summary>
        [DataMember(Name = "userPreferences", IsRequired = false)]
        private List<ExcaliburUser> userPreferences
        {
            get
            {
                if (_userPreferences == null)
                {
                    _userPreferences = new List<ExcaliburUser>();
                }

                return _userPreferences;
            }

            set
            {
                _userPreferences = value;
            }
        }

        /// <summary>
        /// Serializable copy of WindowsVersionInfo with nine string properties, all IsRequired, so
        /// reading data that lacks any one of the keys fails with a SerializationException. The
        /// setters are private, so only the constructors and the serializer assign them.
        /// </summary>
        [DataContract]
        public class WindowsVersionDC
        {
            [DataMember(Name = "ProductName", IsRequired = true)]
            public string ProductName { get; private set; }

            [DataMember(Name = "CurrentVersion", IsRequired = true)]
            public string CurrentVersion { get; private set; }

            [DataMember(Name = "CurrentBuildNumber", IsRequired = true)]
            public string CurrentBuildNumber { get; private set; }

            [DataMember(Name = "CurrentMajorVersion", IsRequired = true)]
            public string CurrentMajorVersion { get; private set; }

            [DataMember(Name = "CurrentMinorVersion", IsRequired = true)]
            public string CurrentMinorVersion { get; private set; }

            [DataMember(Name = "EditionID", IsRequired = true)]
            public string EditionID { get; private set; }

            [DataMember(Name = "PathName", IsRequired = true)]
            public string PathName { get; private set; }

            [DataMember(Name = "SystemRoot", IsRequired = true)]
            public string SystemRoot { get; private set; }

            [DataMember(Name = "OSName", IsRequired = true)]
            public string OSName { get; private set; }

            /// <summary>
            /// The parameter order differs from the order of the properties: editionID, pathName
            /// and systemRoot come before currentMajorVersion and currentMinorVersion. Callers must
            /// follow this order, because every parameter is a string and the compiler cannot catch
            /// a swap.
            /// </summary>
            public WindowsVersionDC(string productName, string currentVersion,
                string currentBuildNumber, string editionID, string pathName,
                string systemRoot, string currentMajorVersion, string currentMinorVersion, string osName)
            {
                this.ProductName = productName;
                this.CurrentVersion = currentVersion;
                this.CurrentBuildNumber = currentBuildNumber;
                this.CurrentMajorVersion = currentMajorVersion;
                this.CurrentMinorVersion = currentMinorVersion;
                this.EditionID = editionID;
                this.PathName = pathName;
                this.SystemRoot = systemRoot;
                this.OSName = osName;
            }

            /// <summary>
            /// Copies a WindowsVersionInfo field by field in the constructor's parameter order;
            /// commWinVer is read in the initializer before the body runs, so a null argument
            /// throws NullReferenceException.
            /// </summary>
            public WindowsVersionDC(WindowsVersionInfo commWinVer)
                : this(commWinVer.ProductName, commWinVer.CurrentVersion, commWinVer.CurrentBuildNumber,
                commWinVer.EditionID, commWinVer.PathName, commWinVer.SystemRoot, commWinVer.CurrentMajorVersion, commWinVer.CurrentMinorVersion, commWinVer.OSName)
            {
                return;
            }

            /// <summary>
            /// Sets all nine values to empty strings; MainOSProfileInfo uses this constructor so
            /// that a fresh profile has a non-null version object.
            /// </summary>
            public WindowsVersionDC()
                : this("", "", "", "", "", "", "", "", "")
            {
            }

            /// <summary>
            /// Builds a new WindowsVersionInfo on each call, passing the values in the same order
            /// as the nine-argument constructor, so GetWinVersion hands out a new object each time.
            /// </summary>
            public WindowsVersionInfo toCommWinVer()
            {
                return new WindowsVersionInfo(this.ProductName, this.CurrentVersion, this.CurrentBuildNumber,
                    this.EditionID, this.PathName, this.SystemRoot, this.CurrentMajorVersion, this.CurrentMinorVersion, this.OSName);
            }

            /// <summary>
            /// Writes every field as a labelled pair for logging; none of these values is
            /// encrypted.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder(" WindowsVersionDC (");
                sb.Append("ProductName:").Append(this.ProductName);
                sb.Append(", CurrentVersion:").Append(this.CurrentVersion);
                sb.Append(", CurrentBuildNumber:").Append(this.CurrentBuildNumber);
                sb.Append(", CurrentMajorVersion:").Append(this.CurrentMajorVersion);
                sb.Append(", CurrentMinorVersion:").Append(this.CurrentMinorVersion);
                sb.Append(", EditionID:").Append(this.EditionID);
                sb.Append(", PathName:").Append(this.PathName);
                sb.Append(", SystemRoot:").Append(this.SystemRoot);
                sb.Append(", OSName:").Append(this.OSName);
                sb.Append(")");
                return sb.ToString();
            }
        }
        /// <summary>
        /// Holds the state of the current SOS repair session: its ID, the last passed session ID,
        /// the UTC timestamp, the attempt count and the status. Only RepairSessionID and
        /// RepairStatus are required when reading data back.
        /// </summary>
        [DataContract]
        public class SosRepairSessionInfo
        {
            /// <summary>
            /// The properties below wrap these private fields one-to-one; the fields carry no
            /// attributes, so the serializer stores the values under the property names.
            /// </summary>
            private uint SessionID;
            private uint LastPassedSessionID;
            private long TimeStamp;
            private uint repairAttempts;
            private SosRepairStatus repairStatus;

            /// <summary>
            /// Key "RepairSessionID" is IsRequired, so stored data without it cannot be read back.
            /// </summary>
            [DataMember(Name = "RepairSessionID", IsRequired = true)]
            public uint RepairSessionID
            {
                get
                {
                    return SessionID;
                }
                set
                {
                    SessionID = value;
                }
            }

            /// <summary>
            /// Per the caller docs below it holds UTC time in ticks; nothing here checks or
            /// converts the value.
            /// </summary>
            [DataMember(Name = "RepairUtcTimeStamp", IsRequired = false)]
            public long RepairUtcTimeStamp
            {
                get
                {
                    return TimeStamp;
                }
                set
                {
                    TimeStamp = value;
                }
            }

            /// <summary>
            /// Attempt count for the current session, stored as given; no code here increments or
            /// resets it.
            /// </summary>
            [DataMember(Name = "RepairAttempts", IsRequired = false)]
            public uint RepairAttempts
            {
                get
                {
                    return repairAttempts;
                }
                set
                {
                    repairAttempts = value;
                }
            }

            /// <summary>
            /// Second required key; it must be present in stored data for reading to succeed.
            /// </summary>
            [DataMember(Name = "RepairStatus", IsRequired = true)]
            public SosRepairStatus RepairStatus
            {
                get
                {
                    return repairStatus;
                }
                set
                {
                    repairStatus = value;
                }
            }

            /// <summary>
            /// Optional key; when it is absent from stored data the value stays 0.
            /// </summary>
            [DataMember(Name = "LastPassedRepairSessionID", IsRequired = false)]
            public uint LastPassedRepairSessionID
            {
                get
                {
                    return LastPassedSessionID;
                }
                set
                {
                    LastPassedSessionID = value;
                }
            }

            /// <summary>
            /// Logs all five values; the status goes through the enum's ToString, so a log shows
            /// its name rather than its number.
            /// </summary>
            public override string ToString()
            {

                return String.Format("SosRepairSessionInfo " +
                    "(repairSessionID:{0} LastPassedRepairSessionID:{1}, repairTimeStamp:{2}, repairAttempts:{3}, repairStatus:{4})",
                    SessionID, LastPassedSessionID, TimeStamp, repairAttempts, repairStatus.ToString());
            }
            /// <summary>
            /// Leaves every field at its default: 0 for the numbers and the zero value of
            /// SosRepairStatus.
            /// </summary>
            public SosRepairSessionInfo()
            {

            }
        }

        /// <summary>
        /// Profile of the main OS: version, time zone, host name, locale and the WinRE flag. The
        /// MailboxData get and set methods for these values all go through the single
        /// _mainOSProfile instance.
        /// </summary>
        [DataContract]
        private class MainOSProfileInfo
        {
            /// <summary>
            /// Starts as an all-empty WindowsVersionDC so that GetWinVersion has an object to
            /// convert before SetWinVersion is first called.
            /// </summary>
            [DataMember(Name = "windowsVersion", IsRequired = true)]
            public WindowsVersionDC WinVersionValue = new WindowsVersionDC();

            /// <summary>
            /// Not a DataMember itself; it is written and read only as the string form produced by
            /// TimezoneSerializedData.
            /// </summary>
            public TimeZoneInfo TimeZoneValue;
            /// <summary>
            /// 0x0409 equals 1033, the same value the Locale getter returns for 0, so a fresh
            /// profile and a zero locale read back the same.
            /// </summary>
            private int _locale = 0x0409;
            private string _hostName;
            private bool _isWinREDisabledByRepair = false;

            /// <summary>
            /// Converts TimeZoneValue to and from a string through TimeZoneSARemediation whenever
            /// the serializer reads or writes the profile; the key is IsRequired.
            /// </summary>
            [DataMember(Name = "timezoneSerializedData", IsRequired = true)]
            private string TimezoneSerializedData
            {
                get
                {
                    return TimeZoneSARemediation.GenSerializedString(TimeZoneValue);
                }

                set
                {
                    TimeZoneValue = TimeZoneSARemediation.FromSerializedString(value);
                }
            }

            /// <summary>
            /// A stored 0 is read back as 1033, for example SetLocale(0) followed by GetLocale()
            /// returns 1033, while any non-zero value is returned unchanged.
            /// </summary>
            [DataMember(Name = "locale", IsRequired = false)]
            public int Locale
            {
                get
                {
                    if (_locale == 0)
                    {
                        return 1033;
                    }

                    return _locale;
                }

                set
                {
                    _locale = value;
                    Logger.WarnIf(value != 0, "locale is invalid:" + _locale);
                }
            }

            /// <summary>
            /// The getter returns an empty string rather than null when no host name has been set.
            /// </summary>
            [DataMember(Name = "hostName", IsRequired = false)]
            public string HostName
            {
                get
                {
                    if (_hostName == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return _hostName;
                    }
                }

                // Null becomes an empty string and other input is trimmed before the length check.
                // If the trimmed name is longer than 255 characters it is logged and dropped, and
                // the earlier name stays: a 300-character name leaves HostName unchanged while
                // SetHostName still returns Success.
                set
                {
                    string tempHostName = value == null ? string.Empty : value.Trim();
                    if (tempHostName.Length > 255)
                    {
                        Logger.Warn("Invalid host name (too long!). Skip the name: " + tempHostName);
                        return;
                    }
                    _hostName = tempHostName;
                }
            }

            /// <summary>
            /// Flag kept as given; the key is optional, so older data without it reads back as
            /// false.
            /// </summary>
            [DataMember(Name = "isWinREDisabledByRepair", IsRequired = false)]
            public bool IsWinREDisabledByRepair
            {
                get
                {
                    return _isWinREDisabledByRepair;
                }
                set
                {
                    _isWinREDisabledByRepair = value;
                }
            }

            public override string ToString()
            {
                return string.Format("MainOSProfileInfo (\n{0} \nTimeZone:{1}, HostName:{2}, Locale:{3}, IsWinREDisabledByRepair:{4} )",
                WinVersionValue, TimeZoneValue, HostName, Locale, IsWinREDisabledByRepair);
            }
        }

        /// <summary>
        /// Local account record kept inside ExcaliburUser. Password and HashCode are plain text in
        /// memory, and only their serialized forms under "password" and "hashCode" are encrypted.
        /// </summary>
        [DataContract]
        public class AcctLocal : IDataAccountInfo
        {
            /// <summary>
            /// The serializer calls this getter when writing, which encrypts the current Password,
            /// and calls the setter when reading, which decrypts the stored text back into
            /// Password.
            /// </summary>
            [DataMember(Name = "password", IsRequired = false)]
            private string EncryptedPassword
            {
                get
                {
                    return EncryptJSONString(Password);
                }

                set
                {
                    Password = DecryptJSONString(value);
                }
            }
            public string Password { get; private set; }

            /// <summary>
            /// Same encrypt-on-write and decrypt-on-read pattern as the password, but the key is
            /// IsRequired, so a local account entry without "hashCode" cannot be read back.
            /// </summary>
            [DataMember(Name = "hashCode", IsRequired = true)]
            private string EncryptedHashCode
            {
                get
                {
                    return EncryptJSONString(HashCode);
                }

                set
                {
                    HashCode = DecryptJSONString(value);
                }
            }
            public string HashCode { get; private set; }

            [DataMember(Name = "userName", IsRequired = false)]
            public string UserName { get; private set; }

            /// <summary>
            /// Stores the three values unchanged; no trimming or length checks happen here.
            /// </summary>
            public AcctLocal(string userName, string password, string hashCode)
            {
                Password = password;
                UserName = userName;
                HashCode = hashCode;
            }
            /// <summary>
            /// Maps WinAcctLocal.CredHashCode onto HashCode; winAcct is dereferenced straight away,
            /// so it must not be null.
            /// </summary>
            public AcctLocal(WinAcctLocal winAcct)
            {
                Logger.FatalIf(winAcct != null, "winAcct is null! in AcctLocal()");

                UserName = winAcct.UserName;
                HashCode = winAcct.CredHashCode;
                Password = winAcct.Password;
            }

            /// <summary>
            /// Passes null in place of the third argument, so the stored HashCode does not go into
            /// the WinAcctLocal that comes back.
            /// </summary>
            public IAccountInfo ToWinAccount()
            {
                return new WinAcctLocal(UserName, Password, null);
            }

            /// <summary>
            /// Logs only the length of the password (or "null"), never its text, and leaves
            /// HashCode out.
            /// </summary>
            public override string ToString()
            {
                return string.Format("AcctLocal (UserName:{0}, P:{1})", UserName, Password == null ? "null" : Password.Length.ToString());
            }
        }

        /// <summary>
        /// Account record identified by email, the other kind of account an ExcaliburUser can hold.
        /// The email key is required when reading; ID is optional.
        /// </summary>
        [DataContract]
        public class AcctMSA : IDataAccountInfo
        {
            [DataMember(Name = "email", IsRequired = true)]
            public string Email { get; private set; }

            [DataMember(Name = "ID", IsRequired = false)]
            public string ID { get; private set; }

            public AcctMSA(string email, string id)
            {
                Email = email;
                ID = id;
            }
            /// <summary>
            /// Copies Email and ID from the given account; winAcct is dereferenced directly, so a
            /// null argument throws.
            /// </summary>
            public AcctMSA(WinAcctMSA winAcct)
            {
                Logger.FatalIf(winAcct != null, "winAcct is null! in AcctMSA()");

                Email = winAcct.Email;
                ID = winAcct.ID;
            }
            /// <summary>
            /// Converts back by creating a new WinAcctMSA from the two stored strings.
            /// </summary>
            public IAccountInfo ToWinAccount()
            {
                return new WinAcctMSA(Email, ID);
            }

            public override string ToString()
            {
                return string.Format("AcctMSA (Email:{0}, ID:{1})", Email, ID);
            }
        }

        /// <summary>
        /// Stored form of one WindowsUserSettings entry. SID, LocalUserName and role are required
        /// keys, and the account is held in one of two typed fields so that the serializer can
        /// write the concrete type.
        /// </summary>
        [DataContract]
        private class ExcaliburUser
        {
            [DataMember(Name = "SID", IsRequired = true)]
            public string SID { get; private set; }

            [DataMember(Name = "DisplayName", IsRequired = false)]
            public string DisplayName { get; private set; }

            [DataMember(Name = "LocalUserName", IsRequired = true)]
            public string LocalUserName { get; private set; }

            [DataMember(Name = "role", IsRequired = true)]
            public string Role { get; private set; }

            /// <summary>
            /// Raw keyboard value; 0 means unset and is read back through the Keyboard getter as
            /// 1033.
            /// </summary>
            private int _keyboard;

            /// <summary>
            /// The getter maps 0 to 1033, the same fallback Language uses. The setter is private,
            /// so only the constructor and the serializer set the value.
            /// </summary>
            [DataMember(Name = "keyboard", IsRequired = false)]
            public int Keyboard
            {
                get
                {
                    if (_keyboard == 0)
                    {
                        return 1033;
                    }

                    return _keyboard;
                }

                private set
                {
                    _keyboard = value;
                    Logger.WarnIf(value != 0, "keyboard is invalid:" + _keyboard);
                }
            }


            /// <summary>
            /// At most one of acctLocalInfo and acctMSAInfo is non-null once the AccountInfo setter
            /// has run, and AccountInfo reads them in the order local first, then MSA.
            /// </summary>
            [DataMember(Name = "acctLocalInfo", IsRequired = false)]
            private AcctLocal acctLocalInfo { get; set; }
            [DataMember(Name = "acctMSAInfo", IsRequired = false)]
            private AcctMSA acctMSAInfo { get; set; }


            /// <summary>
            /// Starts at 1033 for new objects; data read back without a "language" key does not run
            /// this initializer, so the getter's 0-to-1033 mapping covers that case.
            /// </summary>
            private int _language = 1033;

            [DataMember(Name = "language", IsRequired = false)]
            public int Language
            {
                get
                {
                    if (_language == 0)
                    {
                        return 1033;
                    }

                    return _language;
                }

                set
                {
                    _language = value;
                }
            }

            /// <summary>
            /// Carried through serialization under "lastSOSLoginTime" and printed by ToString.
            /// </summary>
            [DataMember(Name = "lastSOSLoginTime", IsRequired = false)]
            private long _lastSOSLoginTime { get; set; }


            /// <summary>
            /// The getter returns the local account if one is set, otherwise the MSA account,
            /// otherwise null with a fatal log. The setter checks the runtime type, stores the
            /// value in the matching field and clears the other; null or any other type clears
            /// both.
            /// </summary>
            private IDataAccountInfo AccountInfo
            {
                get
                {
                    IDataAccountInfo acctInfo;
                    if (acctLocalInfo != null)
                    {
                        acctInfo = acctLocalInfo;
                    }
                    else if (acctMSAInfo != null)
                    {
                        acctInfo = acctMSAInfo;
                    }
                    else
                    {
                        acctInfo = null;
                        Logger.Fatal("SARemiUser.AccountInfo.AccountInfo.get() acctLocalInfo is unknown! "
                            + acctLocalInfo?.ToString());
                    }

                    return acctInfo;
                }

                set
                {
                    if (value is MailboxData.AcctLocal)
                    {
                        acctLocalInfo = value as MailboxData.AcctLocal;
                        acctMSAInfo = null;
                    }
                    else if (value is MailboxData.AcctMSA)
                    {
                        acctLocalInfo = null;
                        acctMSAInfo = value as MailboxData.AcctMSA;
                    }
                    else
                    {
                        acctLocalInfo = null;
                        acctMSAInfo = null;
                        Logger.Fatal("SARemiUser.AccountInfo.AccountInfo.set() unknown type! " + value?.ToString());
                    }

                }
            }

            /// <summary>
            /// Keyboard and Language pass through their setters, and the account passes through the
            /// AccountInfo setter, which decides which typed field receives it.
            /// </summary>
            public ExcaliburUser(
                string SID, string displayName, string localUserName,
                string SOSRole, int keyBoard, int language, IDataAccountInfo accountInfo)
            {
                this.SID = SID;
                this.DisplayName = displayName;
                this.LocalUserName = localUserName;
                this.Role = SOSRole;
                this.Keyboard = keyBoard;
                this.Language = language;
                AccountInfo = accountInfo;
            }


            /// <summary>
            /// Converts a WindowsUserSettings: the role enum becomes its stored name (null for a
            /// role missing from _role2Name) and the account becomes AcctLocal or AcctMSA through
            /// convertUserWin2Data.
            /// </summary>
            public ExcaliburUser(WindowsUserSettings winUser)
                : this(winUser.SID, winUser.DisplayName, winUser.LocalUserName,
                UserRole2String(winUser.SOSRole), winUser.KeyBoard, winUser.Language, convertUserWin2Data(winUser.AccountInfo))
            {
            }
            /// <summary>
            /// Reverse conversion: the role name goes back through String2UserRole, which yields
            /// UserRole.Invalid when no entry matches, and the account goes through ToWinAccount.
            /// </summary>
            public WindowsUserSettings ToWindowsUserSettings()
            {
                return new WindowsUserSettings(SID, DisplayName, LocalUserName, String2UserRole(Role), Keyboard, Language, convertUserData2Win(AccountInfo));
            }

            /// <summary>
            /// AccountInfo is formatted through the account's own ToString, so a local account
            /// shows only its password length.
            /// </summary>
            public override string ToString()
            {
                return string.Format(
                    "WindowsUserSettings SID:{0}, DisplayName:{1}, LocalUserName:{2}, SOSRole:{3}, KeyBoard:{4}, AccountInfo:{5}, language:{6}, lastSOSLoginTime:{7}",
                    SID,
                    DisplayName,
                    LocalUserName,
                    Role,
                    Keyboard,
                    AccountInfo,
                    Language,
                    _lastSOSLoginTime
                    );
            }
        }

        /// <summary>
        /// Maps each supported role to the string stored in the "role" key. UserRole2String,
        /// String2UserRole (by searching its values) and SetWindowsUsers all read this table.
        /// </summary>
        private static readonly Dictionary<UserRole, string> _role2Name = new Dictionary<UserRole, string>
        {
            { UserRole.Admin, "admin" },
            { UserRole.User, "standard" },
            { UserRole.Guest, "guest" },
        };

        /// <summary>
        /// Maps each WifiSecurity value to the string stored in a WifiAccess; String2WifiSecurity
        /// searches it in reverse.
        /// </summary>
        private static readonly Dictionary<WifiSecurity, string> _security2Name = new Dictionary<WifiSecurity, string>
        {
            { WifiSecurity.None, "none" },
            { WifiSecurity.WEP, "wep" },
            { WifiSecurity.WPA2PSK, "wpa2" },
            { WifiSecurity.WPAPSK, "wpa" },
            { WifiSecurity.WPA3, "wpa3" },
            { WifiSecurity.WPA3SAE, "wpa3sae" }
        };

        /// <summary>
        /// Returns the stored name for a role, or null after logging an error when the role is not
        /// in _role2Name, for example UserRole.Invalid.
        /// </summary>
        private static string UserRole2String(UserRole role)
        {
            string ret;
            if (_role2Name.ContainsKey(role))
            {
                ret = _role2Name[role];
            }
            else
            {
                Logger.Error("Invalid user role! " + role.ToString());
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Holds the same three pairs as _role2Name.
        /// </summary>
        private static readonly Dictionary<UserRole, string> _role2NameDictList = new Dictionary<UserRole, string>
        {
            { UserRole.Admin, "admin" },
            { UserRole.User, "standard" },
            { UserRole.Guest, "guest" },
        };

        /// <summary>
        /// Reverse of _role2Name, keyed by stored role name with the default case-sensitive string
        /// comparison, so "Admin" does not match "admin". GetWindowsUsers uses it to decide which
        /// records to return.
        /// </summary>
        private static readonly Dictionary<string, UserRole> _name2RoleDictList = new Dictionary<string, UserRole>
        {
            { "admin", UserRole.Admin},
            { "standard", UserRole.User },
            { "guest", UserRole.Guest},
        };

        /// <summary>
        /// Finds a role by scanning _role2Name for an entry whose value equals roleStr. First
        /// throws InvalidOperationException when nothing matches, and the catch turns that into
        /// UserRole.Invalid; a null roleStr matches no entry and ends the same way.
        /// </summary>
        private static UserRole String2UserRole(string roleStr)
        {
            UserRole ret;
            try
            {
                ret = _role2Name.First(e => e.Value.Equals(roleStr)).Key;
            }
            catch (InvalidOperationException ioe)
            {
                Logger.Fatal("String2UserRole() Invliad role string! " + roleStr + ", exception:" + ioe);
                ret = UserRole.Invalid;
            }

            return ret;
        }

        /// <summary>
        /// Returns the stored name for a security type, or null with an error log for a value
        /// missing from _security2Name; that null is what WifiAccess then stores.
        /// </summary>
        private static string WifiSecurity2String(WifiSecurity security)
        {
            string ret;
            if (_security2Name.ContainsKey(security))
            {
                ret = _security2Name[security];
            }
            else
            {
                Logger.Error("Invalid wifi security! " + security.ToString());
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Looks up the security type by its stored string. When nothing matches, including a null
        /// string saved for an unknown type, the result falls back to WPA2PSK: "wpa2" gives
        /// WPA2PSK, "wpa3" gives WPA3, and null gives WPA2PSK.
        /// </summary>
        private static WifiSecurity String2WifiSecurity(string secStr)
        {
            WifiSecurity ret;
            try
            {
                ret = _security2Name.First(e => e.Value.Equals(secStr)).Key;
            }
            catch (InvalidOperationException ioe)
            {
                Logger.Fatal("String2WifiSecurity() Invliad wifi security string! " + secStr + ", exception:" + ioe);
                ret = WifiSecurity.WPA2PSK;
            }

            return ret;
        }

        /// <summary>
        /// Common type of AcctLocal and AcctMSA, so that ExcaliburUser.AccountInfo can hold either
        /// kind and turn it back into an IAccountInfo.
        /// </summary>
        public interface IDataAccountInfo
        {
            IAccountInfo ToWinAccount();
        }

        /// <summary>
        /// Selects the data type by the runtime type of the Windows account. Null or an
        /// unrecognised type returns null with a fatal log, and the ExcaliburUser's AccountInfo
        /// setter then clears both account fields.
        /// </summary>
        private static IDataAccountInfo convertUserWin2Data(IAccountInfo winAcctInfo)
        {
            IDataAccountInfo retAcct;
            if (winAcctInfo == null)
            {
                retAcct = null;
                Logger.Fatal("convertUserWin2Data() winAcctInfo is null!");
            }
            else if (winAcctInfo is WinAcctLocal)
            {
                retAcct = new MailboxData.AcctLocal(winAcctInfo as WinAcctLocal);
            }
            else if (winAcctInfo is WinAcctMSA)
            {
                retAcct = new MailboxData.AcctMSA(winAcctInfo as WinAcctMSA);
            }
            else
            {
                retAcct = null;
                Logger.Fatal("convertUserWin2Data() invalid parameter! winAcctInfo:" + winAcctInfo);
            }

            return retAcct;
        }

        /// <summary>
        /// Delegates to the account's own ToWinAccount; a null input returns null with a fatal log
        /// rather than throwing.
        /// </summary>
        private static IAccountInfo convertUserData2Win(IDataAccountInfo dataAcctInfo)
        {
            IAccountInfo retWinAcctInfo;
            if (dataAcctInfo != null)
            {
                retWinAcctInfo = dataAcctInfo.ToWinAccount();
            }
            else
            {
                retWinAcctInfo = null;
                Logger.Fatal("convertUserData2Win() invalid parameter! dataAcctInfo:" + dataAcctInfo);
            }

            return retWinAcctInfo;
        }

        /// <summary>
        /// Null or an empty list clears all users and returns Success. More than 12 entries returns
        /// Overflow and changes nothing. Otherwise the entries are converted into a temporary list,
        /// and the stored list is replaced only if the whole pass ends with Success.
        /// </summary>
        public Results SetWindowsUsers(List<WindowsUserSettings> users)
        {
            Results ret;

            if (users == null || users.Count() == 0)
            {
                userPreferences.Clear();
                ret = Results.Success;
            }
            else if (users.Count() > 12)
            {
                ret = Results.Overflow;
                Logger.Error("users.Count(" + users.Count().ToString()
                    + ") exceeds limit " + 12);
            }
            else
            {
                ret = Results.Success;
                List<ExcaliburUser> tempList = new List<ExcaliburUser>();
                foreach (WindowsUserSettings user in users)
                {
                    string roleStr = string.Empty;
                    // A role missing from _role2Name skips just this entry and the call can still
                    // succeed: three users whose second has an unknown role leaves two stored
                    // users and returns Success.
                    if (!_role2Name.TryGetValue(user.SOSRole, out roleStr))
                    {
                        Logger.Error("Invalid user role, skip this record. " + user.SOSRole.ToString());
                        continue;
                    }

                    // Duplicates are checked only against entries already accepted in this call,
                    // and the first duplicate SID stops the loop with Existed.
                    if (tempList.FindIndex(x => x.SID == user.SID) >= 0)
                    {
                        Logger.Error("Duplicated SID was added. " + user.SID);
                        ret = Results.Existed;
                        break;
                    }

                    // IsValid is WindowsUserSettings' own check; the first entry that fails it
                    // stops the loop with StringOverflow.
                    if (user.IsValid())
                    {
                        ExcaliburUser tempUser = new ExcaliburUser(user);
                        tempList.Add(tempUser);
                    }
                    else
                    {
                        Logger.Error("SetWindowsUsers() found Invalid user!");
                        ret = Results.StringOverflow;
                        break;
                    }
                }

                // Clear followed by AddRange runs only on Success, so Existed or StringOverflow
                // leaves the previous users in place.
                if (ret == Results.Success)
                {
                    userPreferences.Clear();
                    userPreferences.AddRange(tempList);
                }
            }

            return ret;
        }


        /// <summary>
        /// Returns null, not an empty list, when no users are stored. Records whose role string is
        /// missing from _name2RoleDictList are skipped, and the rest are converted with
        /// ToWindowsUserSettings in stored order.
        /// </summary>
        public List<WindowsUserSettings> GetWindowsUsers()
        {
            List<WindowsUserSettings> ret;
            if (userPreferences.Count() == 0)
            {
                ret = null;
                Logger.Info("No user credential");
            }
            else
            {
                ret = new List<WindowsUserSettings>();
                foreach (var user in userPreferences)
                {
                    UserRole tempRole = UserRole.Guest;
                    if (!_name2RoleDictList.TryGetValue(user.Role, out tempRole))
                    {
                        Logger.Error("Invalid user role, skip this record. " + user.Role);
                        continue;
                    }

                    WindowsUserSettings settings;
                    settings = user.ToWindowsUserSettings();

                    ret.Add(settings);
                }
            }

            return ret;
        }

        /// <summary>
        /// Wired IPv4 settings held as numbers in memory. Each address has a private string
        /// property that the serializer uses, so the stored data holds dotted or MAC text produced
        /// by the Utils converters.
        /// </summary>
        [DataContract]
        private class IPV4AdderssConfig
        {
            /// <summary>
            /// Starts as an empty list; the DNSList setter keeps it non-null, but the DNSStrList
            /// setter can set it to null when it reads an empty or missing "DNS" value.
            /// </summary>
            private List<uint> _dnsList = new List<uint>();
            private uint _IP;
            private uint _mask;
            private uint _gateway;
            private ulong _mac;

            [DataMember(Name = "shouldUseDHCP", IsRequired = true)]
            public bool DHCP { get; set; }

            /// <summary>
            /// Serialized form of _IP: the getter formats the number as an IPv4 string, and the
            /// setter parses the stored string back through Utils.
            /// </summary>
            [DataMember(Name = "IP", IsRequired = false)]
            private string IPString
            {
                get
                {
                    return Utils.ConvertUInt32ToIPv4String(_IP);
                }

                set
                {
                    uint tempIP = Utils.ConvertIPv4StringToUInt32(value);
                    _IP = tempIP;
                }
            }
            /// <summary>
            /// Numeric view of the same _IP field that IPString formats; callers and the
            /// constructor use this one.
            /// </summary>
            public uint IP
            {
                get
                {
                    return _IP;
                }

                set
                {
                    _IP = value;
                }
            }

            /// <summary>
            /// Serialized form of _mask, converted the same way as IPString.
            /// </summary>
            [DataMember(Name = "mask", IsRequired = false)]
            private string maskString
            {
                get
                {
                    return Utils.ConvertUInt32ToIPv4String(_mask);
                }

                set
                {
                    uint tempMask = Utils.ConvertIPv4StringToUInt32(value);
                    _mask = tempMask;
                }
            }
            public uint Mask
            {
                get
                {
                    return _mask;
                }

                set
                {
                    _mask = value;
                }
            }

            /// <summary>
            /// Serialized form of _gateway, converted the same way as IPString.
            /// </summary>
            [DataMember(Name = "gateway", IsRequired = false)]
            private string gatewayString
            {
                get
                {
                    return Utils.ConvertUInt32ToIPv4String(_gateway);
                }

                set
                {
                    uint tempGateway = Utils.ConvertIPv4StringToUInt32(value);
                    _gateway = tempGateway;
                }
            }
            public uint Gateway
            {
                get
                {
                    return _gateway;
                }

                set
                {
                    _gateway = value;
                }
            }

            /// <summary>
            /// Serialized form of the 64-bit _mac, converted to and from text by the Utils MAC
            /// helpers.
            /// </summary>
            [DataMember(Name = "macAddress", IsRequired = false)]
            private string macString
            {
                get
                {
                    return Utils.ConvertUInt64ToMacString(_mac);
                }

                set
                {
                    ulong tempMac = Utils.ConvertMacStringToUInt64(value);
                    _mac = tempMac;
                    Logger.WarnIf(Utils.IsValidMacAddressUInt64(tempMac), "MAC string is invalid:" + value);
                }
            }
            /// <summary>
            /// Numeric view of _mac that Equals, GetHashCode and GetIpv4Configurations read.
            /// </summary>
            public ulong MacAddress
            {
                get
                {
                    return _mac;
                }

                set
                {
                    _mac = value;
                }
            }

            /// <summary>
            /// Serialized DNS list. The getter returns null rather than an empty list when there
            /// are no servers, and drops any numeric entry that Utils.IsValidIPv4AddressUInt32
            /// rejects. The setter parses each string, skips entries that fail the same check, and
            /// sets _dnsList to null for a null or empty list.
            /// </summary>
            [DataMember(Name = "DNS", IsRequired = false)]
            private List<string> DNSStrList
            {
                get
                {
                    List<string> dnsStr;

                    if (_dnsList != null && _dnsList.Count > 0)
                    {
                        dnsStr = new List<string>();

                        foreach (uint inDNS in _dnsList)
                        {
                            if (Utils.IsValidIPv4AddressUInt32(inDNS))
                            {
                                string tempStr = Utils.ConvertUInt32ToIPv4String(inDNS);
                                dnsStr.Add(tempStr);
                            }
                            else
                            {
                                Logger.Fatal("DNS int is invalid :" + inDNS);
                            }
                        }
                    }
                    else
                    {
                        dnsStr = null;
                    }

                    return dnsStr;
                }

                set
                {
                    List<uint> dnss;

                    if (value != null && value.Count > 0)
                    {
                        Logger.FatalIf(4 >= value.Count, "Constants.MaxCountDns >= value.Count");
                        dnss = new List<uint>();

                        foreach (string strDNS in value)
                        {
                            uint tempUInt32 = Utils.ConvertIPv4StringToUInt32(strDNS);
                            if (!Utils.IsValidIPv4AddressUInt32(tempUInt32))
                            {
                                Logger.Fatal("DNS string is invalid:" + strDNS);
                                continue;
                            }

                            dnss.Add(tempUInt32);
                        }
                    }
                    else
                    {
                        dnss = null;
                    }

                    _dnsList = dnss;
                }
            }
            /// <summary>
            /// The getter returns the stored list itself, so callers that change it change this
            /// config. The setter copies its input and turns null into an empty list.
            /// </summary>
            public List<uint> DNSList
            {
                get
                {
                    return _dnsList;
                }

                set
                {
                    if (value == null)
                    {
                        _dnsList = new List<uint>();
                    }
                    else
                    {
                        _dnsList = new List<uint>(value);
                    }
                }
            }

            /// <summary>
            /// Not a DataMember, so the proxy lives only in memory and is absent after the config
            /// is read back from stored data.
            /// </summary>
            public ProxyConfiguration WiredProxy { get; set; }

            /// <summary>
            /// Every parameter has a default, so the bare call gives a static config with zero
            /// addresses and an empty DNS list; DNSs is copied, so later changes to the caller's
            /// list do not reach this config.
            /// </summary>
            public IPV4AdderssConfig(bool DHCP = false, uint IP = 0, uint Mask = 0, uint Gateway = 0, ulong MacAddress = 0, List<uint> DNSs = null, ProxyConfiguration wiredProxy = null)
            {
                this.DHCP = DHCP;
                this.IP = IP;
                this.MacAddress = MacAddress;
                this.Mask = Mask;
                this.Gateway = Gateway;
                if (DNSs == null)
                {
                    DNSList = new List<uint>();
                }
                else
                {
                    DNSList = new List<uint>(DNSs);
                }

                WiredProxy = wiredProxy;
            }

            /// <summary>
            /// Appends the DNS servers only when there are any; each server is followed by a space.
            /// </summary>
            public override string ToString()
            {
                string dnsStr;
                if (DNSList != null && DNSList.Count > 0)
                {
                    dnsStr = ", DNSs:";
                    foreach (var dns in DNSList)
                    {
                        dnsStr = dnsStr + Utils.ConvertUInt32ToIPv4String(dns) + " ";
                    }
                }
                else
                {
                    dnsStr = string.Empty;
                }

                return
                    "IPV4AdderssConfig DHCP:" + DHCP
                    + ", IP:" + Utils.ConvertUInt32ToIPv4String(IP)
                    + ", MacAddress:" + Utils.ConvertUInt64ToMacString(MacAddress)
                    + ", Mask:" + Utils.ConvertUInt32ToIPv4String(Mask)
                    + ", Gateway:" + Utils.ConvertUInt32ToIPv4String(Gateway)
                    + dnsStr;
            }

            /// <summary>
            /// Compares DHCP, IP, mask, gateway, MAC and the DNS list in order (SequenceEqual), but
            /// leaves WiredProxy out. SetIpv4Configurations relies on this for its duplicate check,
            /// so two entries that differ only in proxy count as duplicates.
            /// </summary>
            public override bool Equals(object obj)
            {
                bool ret = false;

                if (obj != null)
                {
                    IPV4AdderssConfig other = obj as IPV4AdderssConfig;

                    if (other != null)
                    {
                        ret = DHCP.Equals(other.DHCP) && IP.Equals(other.IP) &&
                            Mask.Equals(other.Mask) && Gateway.Equals(other.Gateway) && MacAddress.Equals(other.MacAddress) &&
                            DNSList.SequenceEqual(other.DNSList);
                    }
                }

                return ret;
            }

            /// <summary>
            /// XORs the same scalar fields that Equals compares but leaves the DNS list out;
            /// objects that are equal still get equal hashes, since the DNS list only narrows
            /// equality.
            /// </summary>
            public override int GetHashCode()
            {
                return DHCP.GetHashCode() ^ IP.GetHashCode() ^ Mask.GetHashCode() ^ Gateway.GetHashCode() ^ MacAddress.GetHashCode();
            }
        }

        [DataContract]
        private class IPV6AdderssConfig
        {
            private IPV6AdderssConfig()
            {
                Logger.Fatal("Hadn't been realized method!");
            }

            public override string ToString()
            {
                Logger.Fatal("Hadn't been realized method!");
                return null;
            }
        }

        /// <summary>
        /// Proxy settings with public fields, written under the keys shown. NetworkConfig keeps one
        /// instance for the wired connection.
        /// </summary>
        [DataContract]
        public class ExcalProxySet
        {
            [DataMember(Name = "proxyName", IsRequired = true)]
            public string proxyName;

            [DataMember(Name = "port", IsRequired = true)]
            public int port;

            [DataMember(Name = "authFlag", IsRequired = false)]
            public bool authFlag;

            [DataMember(Name = "loginName", IsRequired = false)]
            public string loginName;

            [DataMember(Name = "loginPasswd", IsRequired = false)]
            public string loginPasswd;

            [DataMember(Name = "bondSSID", IsRequired = false)]
            public string bondSSID;

            [DataMember(Name = "enableProxy", IsRequired = false)]
            public bool enableProxy;

            /// <summary>
            /// Fills every string with empty text, so an unset proxy has no nulls in it.
            /// </summary>
            public ExcalProxySet()
            {
                this.proxyName = string.Empty;
                this.port = 0;
                this.authFlag = false;
                this.loginName = string.Empty;
                this.loginPasswd = string.Empty;
                this.bondSSID = string.Empty;
                this.enableProxy = false;
            }

            /// <summary>
            /// Leaves loginPasswd and enableProxy out of the log line.
            /// </summary>
            public override string ToString()
            {
                return String.Format("ExcalProxySet (proxyName:{0}, port{1}, authFlag:{2}, loginName:{3}, bondSSID:{4})",
                    this.proxyName, this.port, this.authFlag, this.loginName, this.bondSSID);
            }
        }

        /// <summary>
        /// One saved Wi-Fi network. The password is a SecureString in memory and is written as
        /// encrypted text under "password"; ProxyConfig is not a DataMember and is therefore not
        /// written out.
        /// </summary>
        [DataContract]
        private class WifiAccess
        {
            /// <summary>
            /// Backing SecureString that Password exposes directly; EncryptedPassword converts it
            /// to and from a plain string only while the serializer runs.
            /// </summary>
            private System.Security.SecureString _password;

            [DataMember(Name = "SSID", IsRequired = true)]
            public string SSID { get; set; }

            /// <summary>
            /// When writing, the SecureString is turned into a plain string and encrypted; when
            /// reading, the text is decrypted and wrapped in a new SecureString.
            /// </summary>
            [DataMember(Name = "password", IsRequired = false)]
            private string EncryptedPassword
            {
                get
                {
                    return EncryptJSONString(CryptoUtils.SecureStringToString(_password));
                }

                set
                {
                    _password = CryptoUtils.StringToSecureString(DecryptJSONString(value));
                }
            }
            public System.Security.SecureString Password
            {
                get
                {
                    return _password;
                }

                set
                {
                    _password = value;
                }
            }

            /// <summary>
            /// Holds a name from _security2Name, or null when WifiSecurity2String did not recognise
            /// the value.
            /// </summary>
            [DataMember(Name = "security", IsRequired = false)]
            public string Security { get; set; }

            [DataMember(Name = "userName", IsRequired = false)]
            public string UserName { get; set; }

            [DataMember(Name = "autoConnect", IsRequired = false)]
            public bool AutoConnect { get; set; }

            [DataMember(Name = "isHidden", IsRequired = false)]
            public bool IsHidden { get; set; }

            public ProxyConfiguration ProxyConfig { get; set; }

            /// <summary>
            /// SSID, user name and security text are trimmed and null becomes an empty string. The
            /// password is not trimmed, and a null password becomes an empty SecureString.
            /// </summary>
            public WifiAccess(string SSID, string Password, string Security, string User, bool autoConnect, bool isHidden, ProxyConfiguration proxyConfig = null)
            {
                Logger.FatalIf((SSID != null && SSID.Trim().Length > 0 && Password != null && string.Empty.Equals(User)),
                    "public WifiAccess() parameter error!");
                this.SSID = (SSID == null) ? string.Empty : SSID.Trim();
                this.Password = CryptoUtils.StringToSecureString(Password == null ? string.Empty : Password);
                this.UserName = (User == null) ? string.Empty : User.Trim();
                this.Security = (Security == null) ? string.Empty : Security.Trim();
                this.AutoConnect = autoConnect;
                this.IsHidden = isHidden;

                // "?.IsValid() == true" is false both for a null proxy (the null-conditional
                // yields null) and for one that fails IsValid, so either case stores null.
                this.ProxyConfig = proxyConfig?.IsValid() == true ? proxyConfig : null;
            }

            public override string ToString()
            {
                return string.Format("WifiAccess, SSID={0}, UserName={1}, AutoConnect={2}, IsHidden={3}", SSID, UserName, AutoConnect, IsHidden);
            }
        }

        /// <summary>
        /// Container for all network settings stored under the required "netConfig" key: the wired
        /// IPv4 list, the single wired proxy and the Wi-Fi list.
        /// </summary>
        [DataContract]
        private class NetworkConfig
        {
            /// <summary>
            /// Replaced as a whole by SetIpv4Configurations and emptied by Clear when it receives
            /// null or an empty list.
            /// </summary>
            [DataMember(Name = "wiredIPv4", IsRequired = false)]
            public List<IPV4AdderssConfig> wiredIPv4 = new List<IPV4AdderssConfig>();

            [DataMember(Name = "wiredProxy", IsRequired = false)]
            public ExcalProxySet wiredProxy = new ExcalProxySet();

            /// <summary>
            /// Replaced as a whole by SetWifiNetworks once every entry passes its checks.
            /// </summary>
            [DataMember(Name = "WIFIConnection", IsRequired = false)]
            public List<WifiAccess> WIFIConnection = new List<WifiAccess>();

            public override string ToString()
            {
                // Uses ?. on both lists, so a null list after reading leaves its count blank
                // instead of throwing.
                return $"NetworkConfig, wiredIPv4 count is {wiredIPv4?.Count}, WIFIConnection count is {WIFIConnection?.Count}";
            }
        }

        /// <summary>
        /// Required key, so stored data without "netConfig" cannot be read back; a new object
        /// starts with empty lists.
        /// </summary>
        [DataMember(Name = "netConfig", IsRequired = true)]
        private NetworkConfig netConfig = new NetworkConfig();

        /// <summary>
        /// Null or empty clears the wired list with Success. More than 2 entries returns Overflow.
        /// Otherwise each entry is checked for at most 4 DNS servers and for a duplicate under
        /// IPV4AdderssConfig.Equals, and the first failure stops the loop.
        /// </summary>
        public Results SetIpv4Configurations(List<IPV4Configuration> ipv4s)
        {
            Results ret;
            if (ipv4s == null || ipv4s.Count() == 0)
            {
                netConfig.wiredIPv4.Clear();
                ret = Results.Success;
            }
            else if (ipv4s.Count > 2)
            {
                ret = Results.Overflow;
                Logger.Fatal("ipv4s.Count(" + ipv4s.Count + ") exceeds limit " + 2);
            }
            else
            {
                ret = Results.Success;
                List<IPV4AdderssConfig> tempList = new List<IPV4AdderssConfig>();
                foreach (var wiredIPv4 in ipv4s)
                {
                    if (wiredIPv4.DNSs != null && wiredIPv4.DNSs.Count > 4)
                    {
                        ret = Results.Overflow;
                        Logger.Fatal("DNS.Count(" + wiredIPv4.DNSs.Count + ") exceeds limit " + 4);
                        break;
                    }

                    IPV4AdderssConfig item = new IPV4AdderssConfig(
                            wiredIPv4.DHCP,
                            wiredIPv4.IP,
                            wiredIPv4.Mask,
                            wiredIPv4.Gateway,
                            wiredIPv4.MacAddress,
                            wiredIPv4.DNSs,
                            wiredIPv4.WiredProxy);

                    // Contains uses the Equals override, so two entries with the same addresses
                    // and DNS order but different proxies end the call with Existed.
                    if (tempList.Contains(item))
                    {
                        ret = Results.Existed;
                        break;
                    }

                    tempList.Add(item);
                }

                if (ret == Results.Success)
                {
                    // Stores the new list in place of the old one only on Success; on Overflow or
                    // Existed the previous configurations remain.
                    netConfig.wiredIPv4 = tempList;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns an empty list, never null, when nothing is stored. A config read back from
        /// stored data has a null WiredProxy, because that property is not serialized.
        /// </summary>
        public List<IPV4Configuration> GetIpv4Configurations()
        {
            List<IPV4Configuration> ret = new List<IPV4Configuration>();
            List<IPV4AdderssConfig> configs = netConfig.wiredIPv4;
            if (configs != null && configs.Count > 0)
            {
                configs.ForEach(config => ret.Add(new IPV4Configuration(
                    config.DHCP,
                    config.MacAddress,
                    config.DNSList,
                    config.IP,
                    config.Mask,
                    config.Gateway,
                    config.WiredProxy)));
            }
            return ret;
        }

        public ProxyConfiguration GetWiredProxy()
        {
            // since eWMI Network_Config_Wired_IPv4_Setting doesn't tell us if a wired proxy is set or not,We will just return null
            // as to be consistent with windows. in future if Watchdog has a feature to return correct values for proxy settings, we can return
            // the value depending on proxy values in mailbox.
            return null;
        }

        public Results SetWiredProxy(ProxyConfiguration proxy)
        {
            return Results.Success;
        }

        /// <summary>
        /// Null or empty clears the Wi-Fi list and more than 12 entries returns Overflow. Each
        /// entry is then checked in turn, and any failure returns at once, before
        /// netConfig.WIFIConnection is assigned, so the stored list stays as it was.
        /// </summary>
        public Results SetWifiNetworks(List<WifiNetwork> settings)
        {
            Results ret;
            if (settings == null || settings.Count() == 0)
            {
                netConfig.WIFIConnection.Clear();
                ret = Results.Success;
            }
            else if (settings.Count() > 12)
            {
                ret = Results.Overflow;
                Logger.Error("settings.Count(" + settings.Count().ToString()
                    + ") exceeds limit " + 12);
            }
            else
            {
                List<WifiAccess> wifiItem = new List<WifiAccess>();
                foreach (WifiNetwork wifiSettings in settings)
                {
                    if (null == wifiSettings || string.IsNullOrEmpty(wifiSettings.SSID))
                    {
                        return Results.BadParameter;
                    }

                    // Lengths are measured on the raw, untrimmed SSID and password: 33 SSID
                    // characters or a 65-character password returns StringOverflow.
                    if (wifiSettings.SSID.Length > 32
                        || (wifiSettings.Password != null && wifiSettings.Password.Length > 64))
                    {
                        return Results.StringOverflow;
                    }

                    // Compares against the SSIDs already built in this call, which WifiAccess has
                    // trimmed: " home" followed by "home" stores "home" first, then finds "home"
                    // again and returns Existed.
                    if (wifiItem.FindIndex(x => x.SSID == wifiSettings.SSID) >= 0)
                    {
                        return Results.Existed;
                    }

                    // An unknown security value becomes a null string here and reads back as
                    // WPA2PSK through String2WifiSecurity.
                    WifiAccess item = new WifiAccess(
                        wifiSettings.SSID,
                        wifiSettings.Password,
                        WifiSecurity2String(wifiSettings.Security),
                        wifiSettings.User,
                        wifiSettings.AutoConnect,
                        wifiSettings.IsHidden,
                        wifiSettings.WifiProxy);
                    wifiItem.Add(item);
                }
                netConfig.WIFIConnection = wifiItem;
                ret = Results.Success;
            }

            return ret;
        }

        /// <summary>
        /// Returns an empty list rather than null when none are stored. Each entry's security
        /// string maps back through String2WifiSecurity, and the stored SecureString is passed on
        /// as is.
        /// </summary>
        public List<WifiNetwork> GetWifiNetworks()
        {
            var WIFIConnections = netConfig.WIFIConnection;
            if (WIFIConnections == null || !WIFIConnections.Any())
            {
                return new List<WifiNetwork>();
            }

            List<WifiNetwork> ret = new List<WifiNetwork>();
            WifiNetwork tempSettings;
            foreach (var wifiAccess in WIFIConnections)
            {
                tempSettings = new WifiNetwork(
                wifiAccess.SSID,
                wifiAccess.Password,
                String2WifiSecurity(wifiAccess.Security),
                wifiAccess.AutoConnect,
                wifiAccess.IsHidden,
                wifiAccess.UserName,
                wifiAccess.ProxyConfig);
                ret.Add(tempSettings);
            }
            return ret;
        }

        /// <summary>
        /// Null settings returns BadParameter. A token over 64 characters or a URL over 128 returns
        /// StringOverflow and changes nothing; null values for either pass the checks and are
        /// stored.
        /// </summary>
        public Results SetChatSettings(ChatSettings settings)
        {
            Results result;
            if (settings == null)
            {
                result = Results.BadParameter;
                Logger.Warn("settings == null");
            }
            else if (settings.ChatContinuityToken != null && settings.ChatContinuityToken.Length > 64)
            {
                result = Results.StringOverflow;
                Logger.Error("settings.ChatContinuityToken.Length(" + settings.ChatContinuityToken.Length.ToString()
                    + " exceeds limit " + 64);
            }
            else if (settings.ChatSpecURL != null && settings.ChatSpecURL.Length > 128)
            {
                Logger.Error("settings.ChatSpecURL.Length(" + settings.ChatSpecURL.Length.ToString()
                    + " exceeds limit " + 128);
                result = Results.StringOverflow;
            }
            else
            {
                // Storing a null ChatSpecURL makes its getter return DEFAULT_chatSpecURL again.
                this.ChatContinuityToken = settings.ChatContinuityToken;
                this.ChatSpecURL = settings.ChatSpecURL;
                result = Results.Success;
            }

            return result;
        }

        /// <summary>
        /// ChatSpecURL is never null here, because its getter substitutes the default; the token
        /// can be null.
        /// </summary>
        public ChatSettings GetChatSettings()
        {
            ChatSettings chatSettings = new ChatSettings(ChatContinuityToken, ChatSpecURL);
            return chatSettings;
        }

        /// <summary>
        /// Required key; new instances start with a default profile whose version fields are empty
        /// strings.
        /// </summary>
        [DataMember(Name = "mainOSProfile", IsRequired = true)]
        private MainOSProfileInfo _mainOSProfile = new MainOSProfileInfo();

        /// <summary>
        /// Always returns Success; winVer is passed to the WindowsVersionDC constructor, which
        /// reads its fields, so a null winVer throws there.
        /// </summary>
        public Results SetWinVersion(WindowsVersionInfo winVer)
        {
            Logger.FatalIf(_mainOSProfile != null, "_mainOSProfile shouldn't be null!");
            _mainOSProfile.WinVersionValue = new WindowsVersionDC(winVer);
            return Results.Success;
        }

        /// <summary>
        /// Returns a new WindowsVersionInfo built from the stored copy, so changing the result does
        /// not change the stored version.
        /// </summary>
        public WindowsVersionInfo GetWinVersion()
        {
            Logger.FatalIf(_mainOSProfile != null, "_mainOSProfile shouldn't be null!");
            Logger.FatalIf(_mainOSProfile.WinVersionValue != null, "_mainOSProfile.WinVersionValue shouldn't be null!");
            return _mainOSProfile.WinVersionValue.toCommWinVer();
        }

        /// <summary>
        /// Stores the reference as given, null included; it is converted to text only when the
        /// mailbox is serialized.
        /// </summary>
        public Results SetTimeZone(TimeZoneInfo timeZone)
        {
            Logger.FatalIf(_mainOSProfile != null, "_mainOSProfile shouldn't be null!");
            _mainOSProfile.TimeZoneValue = timeZone;
            return Results.Success;
        }

        /// <summary>
        /// Optional key holding the repair session; each get and set below reads or writes one of
        /// its properties without any checks.
        /// </summary>
        [DataMember(Name = "sosRepairSessionInfo", IsRequired = false)]
        private SosRepairSessionInfo _sosRepairSessionInfo = new SosRepairSessionInfo();

        /// <summary>
        /// Returns 0 when no value has been set, the default of the uint field.
        /// </summary>
        public uint GetLastPassedRepairSessionID()
        {
            return _sosRepairSessionInfo.LastPassedRepairSessionID;
        }

        /// <summary>
        /// SARemediation will invoke this function to set Last Passed SOSRepairSessionID to mailbox
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public Results SetLastPassedSOSRepairSessionID(uint sessionID)
        {
            _sosRepairSessionInfo.LastPassedRepairSessionID = sessionID;
            return Results.Success;
        }
        /// <summary>
        /// SARemediation will invoke this function to set new SOSRepairSessionID to mailbox.
        /// </summary>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        public Results SetSOSRepairSessionID(uint sessionID)
        {
            _sosRepairSessionInfo.RepairSessionID = sessionID;
            return Results.Success;
        }
        /// <summary>
        /// SARemediation can call this function to get the current session id for the repair session.
        /// </summary>
        /// <returns></returns>
        public uint GetSOSRepairSessionID()
        {
            return _sosRepairSessionInfo.RepairSessionID;
        }

        /// <summary>
        /// SARemediation will call this to get the TimeStamp when the repair started in UTC.
        /// </summary>
        /// <returns>UTCTime in ticks</returns>
        public long GetSOSRepairTimeStamp()
        {
            return _sosRepairSessionInfo.RepairUtcTimeStamp;
        }

        /// <summary>
        /// SARemediation will call this function to set the repair time in UTC
        /// </summary>
        /// <param name="utcTimeTicks"></param>
        /// <returns>UTC time in ticks</returns>
        public Results SetSOSRepairTimeStamp(long utcTimeTicks)
        {
            _sosRepairSessionInfo.RepairUtcTimeStamp = utcTimeTicks;
            return Results.Success;
        }

        /// <summary>
        /// SARemediation can call this function to get the number of repair attempts of the current Session
        /// </summary>
        /// <returns></returns>
        public uint GetSOSRepairAttempts()
        {
            return _sosRepairSessionInfo.RepairAttempts;
        }

        /// <summary>
        /// SARemediation will call this function to set the repair attempt in the mailbox for the current session.
        /// </summary>
        /// <returns></returns>
        public Results SetSOSRepairAttempts(uint attempt)
        {
            _sosRepairSessionInfo.RepairAttempts = attempt;
            return Results.Success;
        }

        /// <summary>
        /// SARemediation can call this function to get the Repair status 
        /// </summary>
        /// <returns></returns>
        public SosRepairStatus GetSOSRepairStatus()
        {
            return _sosRepairSessionInfo.RepairStatus;
        }

        /// <summary>
        /// SARemediation uses this function to set the repair status to mailbox.
        /// </summary>
        /// <returns></returns>
        public Results SetSOSRepairStatus(SosRepairStatus type)
        {
            _sosRepairSessionInfo.RepairStatus = type;
            return Results.Success;
        }

        /// <summary>
        /// Null on a new instance until SetTimeZone is called; after reading, it holds whatever
        /// TimeZoneSARemediation.FromSerializedString returned.
        /// </summary>
        public TimeZoneInfo GetTimeZone()
        {
            Logger.FatalIf(_mainOSProfile != null, "_mainOSProfile shouldn't be null!");
            return _mainOSProfile.TimeZoneValue;
        }

        /// <summary>
        /// Returns Success even when the HostName setter drops a name longer than 255 characters
        /// after trimming.
        /// </summary>
        public Results SetHostName(string hostName)
        {
            Logger.FatalIf(_mainOSProfile != null, "_mainOSProfile shouldn't be null!");
            _mainOSProfile.HostName = hostName;
            return Results.Success;
        }

        public string GetHostName()
        {
            Logger.FatalIf(_mainOSProfile != null, "_mainOSProfile shouldn't be null!");
            return _mainOSProfile.HostName;
        }

        /// <summary>
        /// A value of 0 is stored as given but reads back as 1033 through the Locale getter.
        /// </summary>
        public Results SetLocale(int local)
        {
            Logger.FatalIf(_mainOSProfile != null, "_mainOSProfile shouldn't be null!");
            _mainOSProfile.Locale = local;
            return Results.Success;
        }

        public int GetLocale()
        {
            Logger.FatalIf(_mainOSProfile != null, "_mainOSProfile shouldn't be null!");
            return _mainOSProfile.Locale;
        }

        public Results SetWinREDisabledByRepair(bool bByRepair)
        {
            Logger.FatalIf(_mainOSProfile != null, "_mainOSProfile shouldn't be null!");
            _mainOSProfile.IsWinREDisabledByRepair = bByRepair;
            return Results.Success;
        }

        public bool IsWinREDisabledByRepair()
        {
            Logger.FatalIf(_mainOSProfile != null, "_mainOSProfile shouldn't be null!");
            return _mainOSProfile.IsWinREDisabledByRepair;
        }

        /// <summary>
        /// Null is stored as an empty string with Success. A token over 256 characters returns
        /// StringOverflow, is logged at Info level, and leaves the previous token in place.
        /// </summary>
        public Results SetMyAccountRefreshToken(string myAccountRefreshToken)
        {
            Results result;

            if (myAccountRefreshToken == null)
            {
                MyAccountRefreshToken = string.Empty;
                result = Results.Success;
            }
            else if (myAccountRefreshToken.Length > 256)
            {
                result = Results.StringOverflow;
                Logger.Info("myAccountRefreshToken.Length(" + myAccountRefreshToken.Length.ToString()
                    + ") exceeds limit " + 256);
            }
            else
            {
                MyAccountRefreshToken = myAccountRefreshToken;
                result = Results.Success;
            }

            return result;
        }

        public string GetMyAccountRefreshToken()
        {
            return MyAccountRefreshToken;
        }

        /// <summary>
        /// Serialized form of the chat continuity token: the getter encrypts the in-memory value
        /// when writing and the setter decrypts it into the backing field when reading.
        /// </summary>
        [DataMember(Name = "chatContinuityToken", IsRequired = false)]
        private string EncryptedJSONChatContinuityToken
        {
            get
            {
                return EncryptJSONString(_chatContinuityToken);
            }

            set
            {
                _chatContinuityToken = DecryptJSONString(value);
            }
        }

        /// <summary>
        /// Plain-text token in memory; only its encrypted form is written out.
        /// </summary>
        private string _chatContinuityToken = null;
        public string ChatContinuityToken
        {
            get
            {
                return _chatContinuityToken;
            }

            set
            {
                _chatContinuityToken = value;
            }
        }

        /// <summary>
        /// Fallback that ChatSpecURL returns while _chatSpecURL is null.
        /// </summary>
        private const string DEFAULT_chatSpecURL = "https://support.vendor.example/supportassist/chat";
        private string _chatSpecURL = null;

        /// <summary>
        /// Unlike the tokens, this property is itself the DataMember, so writing stores the
        /// getter's result: when no URL was set, the default text is written and reads back as a
        /// real value rather than null.
        /// </summary>
        [DataMember(Name = "chatSpecURL", IsRequired = false)]
        public string ChatSpecURL
        {
            get
            {
                if (_chatSpecURL == null)
                {
                    return DEFAULT_chatSpecURL;
                }

                return _chatSpecURL;
            }

            set
            {
                _chatSpecURL = value;
            }
        }

        /// <summary>
        /// Fallback that WebPortalURL returns while _webPortalURL is null.
        /// </summary>
        private const string DEFAULT_webPortalURL = "https://support.vendor.example/supportassist/webconsole";
        private string _webPortalURL = null;

        /// <summary>
        /// Only null selects the default. SetWebPortalURL(null) stores an empty string, which this
        /// getter then returns as is, so the result is empty rather than the default.
        /// </summary>
        [DataMember(Name = "webportalURL", IsRequired = false)]
        private string WebPortalURL
        {
            get
            {
                if (_webPortalURL == null)
                {
                    return DEFAULT_webPortalURL;
                }

                return _webPortalURL;
            }

            set
            {
                _webPortalURL = value;
            }
        }

        /// <summary>
        /// Encrypted serialized form of the refresh token, using the same write and read pattern as
        /// the chat continuity token.
        /// </summary>
        [DataMember(Name = "MyAccountRefreshToken", IsRequired = false)]
        private string EncryptedJSONMyAccountRefreshToken
        {
            get
            {
                return EncryptJSONString(_myAccountRefreshToken);
            }

            set
            {
                _myAccountRefreshToken = DecryptJSONString(value);
            }
        }

        /// <summary>
        /// Plain-text refresh token in memory; null until it is set or read back.
        /// </summary>
        private string _myAccountRefreshToken = null;

        public string MyAccountRefreshToken
        {
            get
            {
                return _myAccountRefreshToken;
            }

            set
            {
                _myAccountRefreshToken = value;
            }
        }

        /// <summary>
        /// Backing list for DDVAlterCodes, created on demand by the getter.
        /// </summary>
        private List<string> _DDVAlterCodes;

        /// <summary>
        /// Lazy getter: the set, get and ToString methods can use the list without a null check,
        /// even after reading data that has no "DDVAlterCodes" key.
        /// </summary>
        [DataMember(Name = "DDVAlterCodes", IsRequired = false)]
        private List<string> DDVAlterCodes
        {
            get
            {
                if (_DDVAlterCodes == null)
                {
                    _DDVAlterCodes = new List<string>();
                }

                return _DDVAlterCodes;
            }

            set
            {
                _DDVAlterCodes = value;
            }
        }

        /// <summary>
        /// Sets the DDV alert codes that are received from DDF in heartbeat alertds field
        /// as comma seperated string with max limit of 18 unicode chars to mailbox.
        /// </summary>
        /// <param name="alerts">code list received from DDF</param>
        /// <returns>Success if the action is successful; otherwise returns appropriate failure code.</returns>
        public Results SetDDVAlterCodes(IList<string> alerts)
        {
            // Null clears the codes. More than 5 returns Overflow. Otherwise every code is checked
            // before anything is stored, and the first null (BadParameter) or one longer than 18
            // characters (StringOverflow) stops the call with the old codes kept; an empty list
            // passes and leaves no codes.
            Results result;
            if (alerts == null)
            {
                this.DDVAlterCodes.Clear();
                result = Results.Success;
            }
            else if (alerts.Count() > 5)
            {
                result = Results.Overflow;
                Logger.Info("alerts.Count(" + alerts.Count().ToString()
                    + ") exceeds limit " + 5);
            }
            else
            {
                result = Results.Success;
                // check each alert code length before adding to mailbox
                foreach (string alert in alerts)
                {
                    if (null == alert)
                    {
                        result = Results.BadParameter;
                        Logger.Error("null == alert");
                        break;
                    }
                    else if (alert.Length > 18)
                    {
                        result = Results.StringOverflow;
                        Logger.Error("alert.Length(" + alert.Length.ToString()
                            + ") exceeds limit " + 18);
                        break;
                    }
                }

                // Clear followed by AddRange runs only when every code passed, so a rejected call
                // never leaves a partly written list.
                if (result == Results.Success)
                {
                    this.DDVAlterCodes.Clear();
                    this.DDVAlterCodes.AddRange(alerts);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the ComCode data from mailbox as List which has common codes from DDF as heartbeat alerts received during current OS boot session.
        /// </summary>
        /// <returns>A list of unprocessed com codes from DDF</returns>
        public List<string> GetDDVAlterCodes()
        {
            // Returns a copy, so callers can change the result without touching the stored codes.
            List<string> alerts = new List<string>();
            alerts.AddRange(this.DDVAlterCodes);
            return alerts;
        }

        /// <summary>
        /// Lazy getter like DDVAlterCodes, so the list is never null when read through this
        /// property.
        /// </summary>
        [DataMember(Name = "SOSReasonCodes", IsRequired = false)]
        private List<uint> SOSReasonCodes
        {
            get
            {
                if (_SOSReasonCodes == null)
                {
                    _SOSReasonCodes = new List<uint>();
                }

                return _SOSReasonCodes;
            }

            set
            {
                _SOSReasonCodes = value;
            }
        }

        /// <summary>
        /// Backing list for SOSReasonCodes; null until the getter first runs.
        /// </summary>
        private List<uint> _SOSReasonCodes;

        /// <summary>
        /// Sets the SOSReason codes to mailbox receied from DDF as comma separated list.
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        public Results SetSOSReasonCodes(IList<uint> codes)
        {
            // Null clears the codes and more than 5 returns Overflow. Individual values are not
            // checked, and an empty list clears the stored codes.
            Results result;
            if (codes == null)
            {
                this.SOSReasonCodes.Clear();
                result = Results.Success;
            }
            else if (codes.Count() > 5)
            {
                result = Results.Overflow;
                Logger.Info("codes.Count(" + codes.Count().ToString()
                    + ") exceeds limit " + 5);
            }
            else
            {
                this.SOSReasonCodes.Clear();
                this.SOSReasonCodes.AddRange(codes);
                result = Results.Success;
            }

            return result;
        }

        /// <summary>
        /// The SOSReasonCodes getter creates the list when needed, so this returns a new copy of
        /// it; changing the result does not change the stored codes.
        /// </summary>
        public List<uint> GetSOSReasonCodes()
        {
            List<uint> retCodes;
            if (SOSReasonCodes == null)
            {
                retCodes = null;
            }
            else
            {
                retCodes = new List<uint>(SOSReasonCodes);
            }

            return retCodes;
        }

        /// <summary>
        /// Three independent flags grouped under the optional "miscFlags" key; each defaults to
        /// false or 0.
        /// </summary>
        [DataContract]
        private class MiscFlags
        {
            [DataMember(Name = "isRaidActivated", IsRequired = false)]
            public bool IsRaidActivated { get; set; }

            [DataMember(Name = "isSoftBasedEncryptionUsed", IsRequired = false)]
            public bool IsSoftBasedEncryptionUsed { get; set; }

            [DataMember(Name = "DBarStatusCode", IsRequired = false)]
            public uint DBarStatusCode { get; set; }
        }

        /// <summary>
        /// Backing object for miscFlags; null until the getter creates it.
        /// </summary>
        private MiscFlags _miscFlags;

        /// <summary>
        /// Lazy getter, so each flag method and ToString can write or read a field without a null
        /// check.
        /// </summary>
        [DataMember(Name = "miscFlags", IsRequired = false)]
        private MiscFlags miscFlags
        {
            get
            {
                if (_miscFlags == null)
                {
                    _miscFlags = new MiscFlags();
                }

                return _miscFlags;
            }

            set
            {
                _miscFlags = value;
            }
        }

        /// <summary>
        /// Always returns Success; the flag goes straight into miscFlags.
        /// </summary>
        public Results SetRAIDEnabledFlag(bool flag)
        {
            miscFlags.IsRaidActivated = flag;
            return Results.Success;
        }

        public bool IsRAIDEnabled()
        {
            return miscFlags.IsRaidActivated;
        }

        public Results SetSoftwareBasedEncryptionFlag(bool flag)
        {
            miscFlags.IsSoftBasedEncryptionUsed = flag;
            return Results.Success;
        }

        public bool IsUsingSoftwareBasedEncryption()
        {
            return miscFlags.IsSoftBasedEncryptionUsed;
        }

        /// <summary>
        /// Stores the status code as given; no range check is made.
        /// </summary>
        public Results SetDBarLastStatus(uint state)
        {
            miscFlags.DBarStatusCode = state;
            return Results.Success;
        }

        public uint GetDBarLastStatus()
        {
            return miscFlags.DBarStatusCode;
        }

        /// <summary>
        /// Optional string; it stays null until SetUserActivityLogPath is called or it is read back
        /// from stored data.
        /// </summary>
        [DataMember(Name = "userActivityLogPath", IsRequired = false)]
        private string UserActivityLogPath { get; set; }

        /// <summary>
        /// Null becomes an empty string with Success. A path over 64 characters returns
        /// StringOverflow, is logged, and leaves the old path.
        /// </summary>
        public Results SetUserActivityLogPath(string path)
        {
            Results result;

            if (path == null)
            {
                UserActivityLogPath = string.Empty;
                result = Results.Success;
            }
            else if (path.Length > 64)
            {
                result = Results.StringOverflow;
                Logger.Error("path.Length(" + path.Length.ToString()
                    + ") exceeds limit " + 64);
            }
            else
            {
                UserActivityLogPath = path;
                result = Results.Success;
            }

            return result;
        }

        public string GetUserActivityLogPath()
        {
            return UserActivityLogPath;
        }

        /// <summary>
        /// Same null and length rules as the other URL setters: null becomes an empty string, and a
        /// URL over 128 characters returns StringOverflow without a change.
        /// </summary>
        public Results SetWebPortalURL(string url)
        {
            Results result;
            if (url == null)
            {
                WebPortalURL = string.Empty;
                result = Results.Success;
            }
            else if (url.Length > 128)
            {
                result = Results.StringOverflow;
                Logger.Error("url.Length(" + url.Length.ToString()
                    + ") exceeds limit " + 128);
            }
            else
            {
                WebPortalURL = url;
                result = Results.Success;
            }

            return result;
        }

        public string GetWebPortalURL()
        {
            return WebPortalURL;
        }

        /// <summary>
        /// Stored under its own key, separate from isSAEulaAccepted; the two flags are set and read
        /// independently.
        /// </summary>
        [DataMember(Name = "hasUserAcceptedEULA", IsRequired = false)]
        private bool hasUserAcceptedEULA { get; set; }

        public Results SetHasUserAcceptedEULAFlag(bool hasUserAcceptedEULA)
        {
            this.hasUserAcceptedEULA = hasUserAcceptedEULA;
            return Results.Success;
        }

        public bool HasUserAcceptedEULA()
        {
            return this.hasUserAcceptedEULA;
        }

        /// <summary>
        /// Stored under "IsSAEulaAccepted"; no method here links it to hasUserAcceptedEULA.
        /// </summary>
        [DataMember(Name = "IsSAEulaAccepted", IsRequired = false)]
        private bool isSAEulaAccepted { get; set; }

        public Results SetIsSAEulaAcceptedFlag(bool isSAEulaAccepted)
        {
            this.isSAEulaAccepted = isSAEulaAccepted;
            return Results.Success;
        }

        public bool IsSAEulaAccepted()
        {
            return this.isSAEulaAccepted;
        }

        /// <summary>
        /// Stored as given, null included; no length or format check.
        /// </summary>
        [DataMember(Name = "heartbeatMsgHash", IsRequired = false)]
        private string heartbeatMsgHash { get; set; }

        public string GetHeartbeatMsgHash()
        {
            return this.heartbeatMsgHash;
        }

        public Results SetHeartbeatMsgHash(string heartbeatMsgHash)
        {
            this.heartbeatMsgHash = heartbeatMsgHash;
            return Results.Success;
        }

        [DataMember(Name = "DiagsLogNumber", IsRequired = false)]
        private string DiagsLogNumber { get; set; }

        public string GetDiagsLogNumber()
        {
            return this.DiagsLogNumber;
        }

        /// <summary>
        /// nr is nvarchar(10)
        /// and is either NULL, empty string or a string of digits.
        /// </summary>
        /// <param name="nr"></param>
        /// <returns></returns>
        public Results SetDiagsLogNumber(string nr)
        {
            // Null, or more than 10 characters, returns Failure and keeps the old value, while an
            // empty string is accepted; only the length is checked, not whether the characters are
            // digits.
            if ((nr == null) || ((nr != null) && (nr.Length > 10)))
            {
                // error.
                return Results.Failure;
            }
            this.DiagsLogNumber = nr;
            return Results.Success;
        }

        /// <summary>
        /// Plain flag with Success-only setter and direct getter; false until set or read back.
        /// </summary>
        [DataMember(Name = "RequireEnableBL", IsRequired = false)]
        private bool RequireEnableBL { get; set; }
        public Results SetRequireEnableBL(bool required)
        {
            this.RequireEnableBL = required;
            return Results.Success;
        }
        public bool GetRequireEnableBL()
        {
            return this.RequireEnableBL;
        }

        [DataMember(Name = "remoteLogRequestID", IsRequired = false)]
        private string RemoteLogRequestID { get; set; }
        /// <summary>
        /// Null becomes an empty string; there is no length limit, and every call returns Success.
        /// </summary>
        public Results SetRemoteLogRequestID(string requestID)
        {
            Results result;
            if (requestID == null)
            {
                RemoteLogRequestID = string.Empty;
                result = Results.Success;
            }
            else
            {
                RemoteLogRequestID = requestID;
                result = Results.Success;
            }

            return result;
        }
        public string GetRemoteLogRequestID()
        {
            return RemoteLogRequestID;
        }

        /// <summary>
        /// Kept as text and never parsed, so its format is whatever the caller passes, after
        /// trimming.
        /// </summary>
        [DataMember(Name = "WarrantyEndDate", IsRequired = false)]
        private string WarrantyEndDateTimeOffset { get; set; }
        /// <summary>
        /// Set warranty end date
        /// </summary>
        /// <param name="endDateTimeOffset"> Example: 2020/05/21 15:23:53</param>
        /// <returns></returns>
        public Results SetWarrantyEndDate(string endDateTimeOffset)
        {
            Results retuls = Results.Success;
            // Null and empty become an empty string. Other input is trimmed, so a whitespace-only
            // value such as "   " is also stored as an empty string.
            if (string.IsNullOrEmpty(endDateTimeOffset))
            {
                WarrantyEndDateTimeOffset = string.Empty;
            }
            else
            {
                WarrantyEndDateTimeOffset = endDateTimeOffset.Trim();
            }
            return retuls;
        }

        public string GetWarrantyEndDate()
        {
            return WarrantyEndDateTimeOffset;
        }

        /// <summary>
        /// Optional text value; it stays null until set or read back from stored data.
        /// </summary>
        [DataMember(Name = "LastWarrantyCallDate", IsRequired = false)]
        private string LastWarrantyCallDateTimeOffset { get; set; }

        /// <summary>
        /// LastWarrantyCallDate is the report sent date when call warranty cloud APi successfully.
        /// </summary>
        /// <returns></returns>
        public string GetLastWarrantyCallDate()
        {
            return LastWarrantyCallDateTimeOffset;
        }

        /// <summary>
        /// Set last warranty call date.
        /// </summary>
        /// <param name="lastWarrantyCallDateTimeOffset"> Example: 2020/05/21 15:23:53</param>
        /// <returns></returns>
        public Results SetLastWarrantyCallDate(string lastWarrantyCallDateTimeOffset)
        {
            Results retuls = Results.Success;
            // Same rules as SetWarrantyEndDate: null or empty becomes empty, otherwise the trimmed
            // text is stored, and the call always returns Success.
            if (string.IsNullOrEmpty(lastWarrantyCallDateTimeOffset))
            {
                LastWarrantyCallDateTimeOffset = string.Empty;
            }
            else
            {
                LastWarrantyCallDateTimeOffset = lastWarrantyCallDateTimeOffset.Trim();
            }
            return retuls;
        }

        /// <summary>
        /// Every encrypted DataMember goes through here. In non-release builds it logs only the
        /// plain text's length, then hands the text to the shared MBoxCipher instance.
        /// </summary>
        private static string EncryptJSONString(string plainText)
        {
            if (!Utils.IsReleaseBuild())
            {
                Logger.Debug("Enter into MailboxData.EncryptJSONString plainText.Length=" + (plainText == null ? "null" : plainText.Length.ToString()));
            }

            return MBoxCipher.GetInstance().EncryptToString(plainText);
        }

        /// <summary>
        /// Reverse of EncryptJSONString, called from the DataMember setters while reading. In
        /// non-release builds it logs the encrypted input text itself.
        /// </summary>
        private static string DecryptJSONString(string encryptedBytes)
        {
            if (!Utils.IsReleaseBuild())
            {
                Logger.Debug("Enter into MailboxData.DecryptJSONString encryptedBytes=" + encryptedBytes);
            }

            return MBoxCipher.GetInstance().DecryptFromString(encryptedBytes);
        }

        /// <summary>
        /// Prints the two tokens only as lengths and the proxy and Wi-Fi details only through
        /// NetworkConfig's counts. Reading DDVAlterCodes, SOSReasonCodes and miscFlags through
        /// their lazy getters can create empty instances as a side effect.
        /// </summary>
        public override string ToString()
        {
            StringBuilder allInfo = new StringBuilder("MailboxData ");
            allInfo.Append("\nMainOSProfile:").Append(_mainOSProfile).Append("\n");
            if (userPreferences != null && userPreferences.Count > 0)
            {
                allInfo.Append(userPreferences.Count).Append(" users.\n");
                foreach (ExcaliburUser user in userPreferences)
                {
                    allInfo.Append(user.ToString()).Append("\n");
                }
            }
            else
            {
                allInfo.Append("No user.\n");
            }

            if (netConfig != null)
            {
                allInfo.Append(netConfig.ToString());
            }
            else
            {
                allInfo.Append("No NetWorkConfig.\n");
            }

            allInfo.Append("\nChat config. ContinuityToken length:" + (_chatContinuityToken?.Length ?? 0) + ", ChatSpecURL:" + this.ChatSpecURL);

            if (DDVAlterCodes != null && DDVAlterCodes.Count > 0)
            {
                allInfo.Append(DDVAlterCodes.Count).Append(" DDVAlerts. ").Append(string.Join(" ", DDVAlterCodes) + "\n");
            }
            else
            {
                allInfo.Append("No DDVAlert.\n");
            }
            if (_myAccountRefreshToken != null)
            {
                allInfo.Append("MyAccountRefreshToken length:").Append(_myAccountRefreshToken.Length).Append("\n");
            }
            else
            {
                allInfo.Append("No MyAccountRefreshToken.\n");
            }

            if (SOSReasonCodes != null && SOSReasonCodes.Count > 0)
            {
                allInfo.Append(SOSReasonCodes.Count).Append(" SOSReasonCodes. ").Append(string.Join(" ", SOSReasonCodes) + "\n");
            }
            else
            {
                allInfo.Append("No SOSReasonCode.\n");
            }

            allInfo.Append("IsRaidActivated:").Append(miscFlags.IsRaidActivated).Append("\n");
            allInfo.Append("IsSoftBasedEncryptionUsed:").Append(miscFlags.IsSoftBasedEncryptionUsed).Append("\n");
            allInfo.Append("DBarStatusCode:").Append(miscFlags.DBarStatusCode).Append("\n");
            allInfo.Append("UserActivityLogPath:").Append(UserActivityLogPath).Append("\n");
            allInfo.Append("WebPortalURL:").Append(WebPortalURL).Append("\n");
            allInfo.Append("hasUserAcceptedEULA:").Append(hasUserAcceptedEULA).Append("\n");
            allInfo.Append("isSAEulaAccepted:").Append(isSAEulaAccepted).Append("\n");
            allInfo.Append("WarrantyEndDateTimeOffset:").Append(WarrantyEndDateTimeOffset).Append("\n");
            allInfo.Append("LastWarrantyCallDateTimeOffset:").Append(LastWarrantyCallDateTimeOffset).Append("\n");
            return allInfo.ToString();
        }
    }
}
