/*
 * Converts an in-memory mailbox (IMailBox) to and from a protocol-buffer byte array. The data
 * covers the OS profile, wired and Wi-Fi network settings with their proxies, repair-session
 * status, EULA flags, the remote log request and warranty dates. AsByteArray copies each field
 * into MailboxProtobuf builders and serializes the result, while InitFromByteArray parses the
 * bytes and fills a new MailboxData through its setters. Wi-Fi and local-account passwords pass
 * through MBoxCipher, and enums cross between the two type systems through switch converters with
 * fallback defaults. A static flag, shared by every instance, decides whether passwords are
 * written and read, so it must be set before a save or load.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Google.ProtocolBuffers;

using MailboxProtobuf;
using CryptoUtilities;

using utilities;


namespace Mailbox
{
    /// <summary>
    /// Holds no state of its own apart from the static exclusion flag, and every conversion is done
    /// per call, so one instance can serve both directions.
    /// </summary>
    class GProtoBufferPersistableMailbox : IPersistableMailbox
    {
        /// <summary>
        /// Version string reported by GetMailboxVersion; it is not written into the byte array
        /// itself.
        /// </summary>
        const string _version = "1.0";
        /// <summary>
        /// Static, so a call to ExcludePrivateFieldsFromSave on any instance changes every instance
        /// and every later save and load. When true, Wi-Fi and proxy passwords are left out of
        /// saved bytes. Stored Wi-Fi passwords are also not decrypted on load, and local-account
        /// credentials read back as empty strings.
        /// </summary>
        static bool _excludePrivateFields = false;

        /// <summary>
        /// Fallback used by ConvertRoleWin2Proto when a role has no protobuf match.
        /// </summary>
        const MailboxProtobuf.UserRole Default_Proto_Role = MailboxProtobuf.UserRole.Guest;
        const UserRole Default_Win_Role = UserRole.Guest;
        const MailboxProtobuf.AcctType Default_Proto_AcctType = MailboxProtobuf.AcctType.Unknown;
        const AccountType Default_Win_AcctType = AccountType.Unkonwn;
        /// <summary>
        /// Fallback used by ConvertWifiSecurityWin2Proto for an unmatched security value;
        /// ConvertSecurityProto2Win likewise falls back to WPA2PSK in the reverse direction.
        /// </summary>
        const MailboxProtobuf.WifiSecurity Default_Proto_WifiSec = MailboxProtobuf.WifiSecurity.WPA2PSK;

        #region IPersistableMailbox Interface
        public string GetMailboxVersion()
        {
            return _version;
        }

        /// <summary>
        /// Writes the shared static flag, so the setting outlives this instance; calling it with no
        /// argument turns exclusion off.
        /// </summary>
        public void ExcludePrivateFieldsFromSave(bool excludePrivateFields = false)
        {
            _excludePrivateFields = excludePrivateFields;
        }

        /// <summary>
        /// Read by the save and load paths and by the static helpers, which have no instance to
        /// consult.
        /// </summary>
        public static bool ShouldExcludePrivateFieldsFromSave
        {
            get { return _excludePrivateFields; }
        }
        #endregion IPersistableMailbox Interface

        #region IMailboxStorage Interface

        /// <summary>
        /// Returns null when the bytes cannot be parsed, so callers must check the result before
        /// use; otherwise every section is copied into a fresh MailboxData. Sections are read in
        /// this order: OS profile, wired IPv4 list, Wi-Fi list, repair session, then the scalar
        /// flags and strings. A Wi-Fi entry whose password fails to decrypt is left out of the
        /// result instead of failing the whole load.
        /// </summary>
        public IMailBox InitFromByteArray(byte[] buffer)
        {
            LogWrapper.Logger.Debug("GProtoBufferMailbox InitFromByteArray enter");

            MailboxData mboxData = new MailboxData();
            MailboxProtobuf.Mailbox.Builder mboxBld = MailboxProtobuf.Mailbox.CreateBuilder();
            MailboxProtobuf.Mailbox mbox;
            try
            {
                // MergeFrom followed by Build throws on malformed or incomplete input; the catch
                // below turns that into a logged fatal message and a null result.
                mbox = mboxBld.MergeFrom(buffer).Build();
            }
            catch (Exception e)
            {
                string msg = "mailboxBld.MergeFrom(buffer).Build() failed. Exception:" + e?.ToString();
                LogWrapper.Logger.Fatal(msg);
                return null;
            }
            LogWrapper.Logger.Debug("GProtoBufferMailbox InitFromByteArray after build mailboxData");

            LogWrapper.Logger.FatalIf(mbox.MainOSProfile != null, "InitFromByteArray mailboxData.MainOSProfile is null!");
            LogWrapper.Logger.FatalIf(mbox.MainOSProfile.WinVersion != null, "InitFromByteArray mailboxData.MainOSProfile.WinVersion is null!");
            MailboxProtobuf.WindowsVersion winVer = mbox.MainOSProfile.WinVersion;
            LogWrapper.Logger.FatalIf(winVer != null, "mailboxData.MainOSProfile.WinVersion shouldn't be null!");
            LogWrapper.Logger.Debug("OSFriendlyName:" + winVer.OsName);
            // Builds the Windows version record from nine fields in the order the
            // WindowsVersionInfo constructor takes them; AsByteArray copies the same nine fields
            // back.
            WindowsVersionInfo winVerInfo = new WindowsVersionInfo(winVer.ProductName, winVer.CurrentVersion, winVer.CurrentBuildNumber,
                        winVer.EditionID, winVer.PathName, winVer.SystemRoot, winVer.CurrentMajorVersion, winVer.CurrentMinorVersion, winVer.OsName);

            mboxData.SetWinVersion(winVerInfo);

            LogWrapper.Logger.FatalIf(mbox.MainOSProfile.TimeZone != null, "InitFromByteArray mailboxData.MainOSProfile.TimeZone is null!");
            // The time zone is stored as one serialized string and rebuilt by
            // TimeZoneSARemediation, the counterpart of GenSerializedString used when saving.
            TimeZoneInfo tz = TimeZoneSARemediation.FromSerializedString(mbox.MainOSProfile.TimeZone.SerializedData);
            mboxData.SetTimeZone(tz);

            string hostName = mbox.MainOSProfile.HostName;
            mboxData.SetHostName(hostName);

            int locale = mbox.MainOSProfile.Locale;
            mboxData.SetLocale(locale);

            bool isWinREDisabledByRepair = mbox.MainOSProfile.IsWinREDisabledByRepair;
            mboxData.SetWinREDisabledByRepair(isWinREDisabledByRepair);

            // Network configurations
            MailboxProtobuf.NetworkConfig netConfig = mbox.NetConfig;
            LogWrapper.Logger.FatalIf(netConfig != null, "Coding miss: netConfig is null in protobuf mailboxData");

            // Ethernet ipV4 configurations
            IList<MailboxProtobuf.IPV4Configuration> ipConfigs = netConfig.WiredIPv4List;
            // An empty or missing list leaves MailboxData's IPv4 configurations untouched rather
            // than setting an empty list.
            if (ipConfigs != null && 0 < ipConfigs.Count)
            {
                List<IPV4Configuration> ipv4Configs = new List<IPV4Configuration>();
                foreach (MailboxProtobuf.IPV4Configuration ipConfig in ipConfigs)
                {
                    IPV4Configuration ipV4Config = new IPV4Configuration(ipConfig.ShouldUseDHCP, ipConfig.MacAddress, ipConfig.DNSList,
                        ipConfig.IP, ipConfig.Mask, ipConfig.Gateway);
                    ProxyConfiguration proxyCfg = null;
                    // The proxy is attached only when ConvertProxyFromBytes yields a configuration
                    // that passes IsValid; otherwise WiredProxy keeps whatever the constructor
                    // gave it.
                    if (ConvertProxyFromBytes(ipConfig.WiredProxy, out proxyCfg))
                    {
                        ipV4Config.WiredProxy = proxyCfg;
                    }
                    ipv4Configs.Add(ipV4Config);
                }

                mboxData.SetIpv4Configurations(ipv4Configs);
            }

            // Wifi networks configurations
            IList<MailboxProtobuf.WifiNetwork> wifiConfigs = netConfig.WIFIConnectionList;
            if (wifiConfigs != null && 0 < wifiConfigs.Count)
            {
                List<WifiNetwork> wifiNetworks = new List<WifiNetwork>();
                foreach (MailboxProtobuf.WifiNetwork w in wifiConfigs)
                {
                    string tempPwd = null;
                    bool decryptWifiPwdSucess = false;
                    // With exclusion on, or with no stored password, the network is still loaded,
                    // but with a null password. That branch counts as success so the entry is
                    // kept. With exclusion on, a stored password is not even decrypted.
                    if (!ShouldExcludePrivateFieldsFromSave && null != w.Password && 0 < w.Password.Length)
                    {
                        decryptWifiPwdSucess = DecryptString(w.Password.ToByteArray(), out tempPwd);
                    }
                    else
                    {
                        decryptWifiPwdSucess = true;
                        tempPwd = null;
                    }

                    // Only networks that decrypted, or needed no decryption, are added; a failed
                    // one is dropped and an error is logged.
                    if(true == decryptWifiPwdSucess)
                    {
                        WifiNetwork wifiNetwork = new WifiNetwork(w.SSID, tempPwd, ConvertSecurityProto2Win(w.Security),
                                                    w.AutoConnect, w.IsHidden, w.UserName);

                        ProxyConfiguration proxyCfg = null;
                        if (ConvertProxyFromBytes(w.WifiProxy, out proxyCfg))
                        {
                            wifiNetwork.WifiProxy = proxyCfg;
                        }

                        wifiNetworks.Add(wifiNetwork);
                    }
                    else
                    {
                        string frindlyName = Utils.ObfuscateMsg.ObfuscateAPname(w.SSID);
                        LogWrapper.Logger.Error("DecryptString failed for WIFI SSID:" + frindlyName);
                    }
                }

                mboxData.SetWifiNetworks(wifiNetworks);
            }

            // Repair session info
            MailboxProtobuf.SosRepairSessionInfo repairSessionInfo = mbox.SosRepairSessionInfo;
            // The repair-session fields are copied one to one; the status goes through
            // CovertRepairStatusProto2Win, which maps unknown values to Notstarted.
            mboxData.SetSOSRepairSessionID(repairSessionInfo.Repairsessionid);
            mboxData.SetSOSRepairStatus(CovertRepairStatusProto2Win(repairSessionInfo.Repairstatus));
            mboxData.SetSOSRepairTimeStamp(repairSessionInfo.Repairtimestamp);
            mboxData.SetSOSRepairAttempts(repairSessionInfo.Repairattempts);
            mboxData.SetLastPassedSOSRepairSessionID(repairSessionInfo.Lastpassedrepairid);

            string urlStr = mbox.WebportalURL;
            mboxData.SetWebPortalURL(urlStr);

            mboxData.SetHasUserAcceptedEULAFlag(mbox.HasUserAcceptedEULA);

            mboxData.SetIsSAEulaAcceptedFlag(mbox.IsSAEulaAccepted);
            // The global Utils.IsEulaAccepted is only ever raised here, never cleared, so loading
            // a mailbox with the flag false leaves an earlier true in place.
            if (mbox.IsSAEulaAccepted)
            {
                Utils.IsEulaAccepted = true;
            }

            // Strings that AsByteArray skipped because they were blank read back as the message's
            // default value.
            mboxData.SetRemoteLogRequestID(mbox.RemoteLogRequestID);

            mboxData.SetWarrantyEndDate(mbox.WarrantyEndDate);
            mboxData.SetLastWarrantyCallDate(mbox.LastWarrantyCallDate);

            return mboxData;
        }

        /// <summary>
        /// Returns true only when the protobuf proxy is present and the resulting
        /// ProxyConfiguration passes IsValid. The out value can still be non-null when false is
        /// returned for an invalid configuration. The server name is trimmed before use.
        /// </summary>
        private bool ConvertProxyFromBytes(MailboxProtobuf.ProxyConfig proxyConfig, out ProxyConfiguration proxyCfg)
        {
            proxyCfg = null;
            if (null == proxyConfig)
            {
                return false;
            }

            // An auth flag with both user name and password empty is downgraded to no
            // authentication with empty credentials. Example: AuthFlag true, UserName "" and
            // Passwd "" take the else branch and build a config with authFlag false.
            if (proxyConfig.AuthFlag)
            { 
                // Either credential alone keeps authentication on, and both are passed through
                // exactly as stored.
                if (!String.IsNullOrEmpty(proxyConfig.UserName) ||
                    !String.IsNullOrEmpty(proxyConfig.Passwd))
                {
                    proxyCfg = new ProxyConfiguration(proxyConfig.EnableProxy, proxyConfig.ProxyServer.Trim(),
                                proxyConfig.PortNum, true,
                                proxyConfig.UserName, proxyConfig.Passwd);
                }
                else
                {
                    proxyCfg = new ProxyConfiguration(proxyConfig.EnableProxy, proxyConfig.ProxyServer.Trim(),
                                proxyConfig.PortNum, false,
                                "", "");
                }
            }
            else
            {
                proxyCfg = new ProxyConfiguration(proxyConfig.EnableProxy, proxyConfig.ProxyServer.Trim(),
                                proxyConfig.PortNum, false,
                                "", "");                
            }
        
            // Validity decides the result, so callers attach the proxy only when this returns
            // true.
            return proxyCfg != null && proxyCfg.IsValid();
        }

        /// <summary>
        /// Mirror of ConvertProxyFromBytes: a null or invalid configuration produces no message and
        /// returns false, so the caller attaches nothing.
        /// </summary>
        private bool ConvertProxyToBytes(ProxyConfiguration proxyCfg, out MailboxProtobuf.ProxyConfig proxyConfig)
        {
            proxyConfig = null;

            if (null == proxyCfg || false == proxyCfg.IsValid())
            {
                return false;
            }

            MailboxProtobuf.ProxyConfig.Builder proxyBld = MailboxProtobuf.ProxyConfig.CreateBuilder();
            proxyBld.SetEnableProxy(proxyCfg.enableProxy);
            proxyBld.SetProxyServer(proxyCfg.proxyName);
            proxyBld.SetPortNum(proxyCfg.port);
            proxyBld.SetAuthFlag(proxyCfg.authFlag);
            // User name and password are written only for authenticated proxies, and the password
            // is also left out when the shared exclusion flag is on. In that case the loaded copy
            // keeps the auth flag, because the user name is non-empty, but has an empty password.
            if(proxyCfg.authFlag)
            {
                proxyBld.SetUserName(proxyCfg.loginName);
                if (false == ShouldExcludePrivateFieldsFromSave)
                {
                    proxyBld.SetPasswd(proxyCfg.passwd);
                }
            }

            proxyConfig = proxyBld.Build();

            return true;
        }

        /// <summary>
        /// Builds the whole mailbox message section by section from the IMailBox getters, then
        /// serializes it. If building or serialization throws, it logs and returns null. Each child
        /// builder must be built and set on its parent before the parent itself is built.
        /// </summary>
        public byte[] AsByteArray(IMailBox mailboxData)
        {
            // Init Mailbox::Mailbox instance
            MailboxProtobuf.Mailbox.Builder mboxBld = MailboxProtobuf.Mailbox.CreateBuilder();

            // Network configurations
            MailboxProtobuf.NetworkConfig.Builder netBld = MailboxProtobuf.NetworkConfig.CreateBuilder();

            // ethernet ipv4 configurations
            MailboxProtobuf.IPV4Configuration.Builder ipV4Bld;
            List<IPV4Configuration> ipV4Configs = mailboxData.GetIpv4Configurations();

            // A null or empty list adds nothing; InitFromByteArray reads that back as an empty
            // repeated field and skips it.
            if (null != ipV4Configs && 0 < ipV4Configs.Count)
            {
                foreach (IPV4Configuration i in ipV4Configs)
                {
                    ipV4Bld = MailboxProtobuf.IPV4Configuration.CreateBuilder();
                    ipV4Bld.SetShouldUseDHCP(i.DHCP);
                    // Each address field is set only when the Utils validity check passes, so an
                    // invalid value is omitted and reads back as the protobuf default.
                    if (Utils.IsValidIPv4AddressUInt32(i.IP))
                        ipV4Bld.SetIP(i.IP);
                    if (Utils.IsValidIPv4AddressUInt32(i.Mask))
                        ipV4Bld.SetMask(i.Mask);
                    if (Utils.IsValidIPv4AddressUInt32(i.Gateway))
                        ipV4Bld.SetGateway(i.Gateway);
                    if (Utils.IsValidMacAddressUInt64(i.MacAddress))
                        ipV4Bld.SetMacAddress(i.MacAddress);
                    if (null != i.DNSs)
                        ipV4Bld.AddRangeDNS(i.DNSs);

                    MailboxProtobuf.ProxyConfig proxyConfig;
                    // An absent or invalid proxy leaves WiredProxy unset on this entry.
                    if (ConvertProxyToBytes(i.WiredProxy, out proxyConfig))
                    {
                        ipV4Bld.SetWiredProxy(proxyConfig);
                    }

                    netBld.AddWiredIPv4(ipV4Bld.Build());
                }
            }

            // wifi network configurations
            MailboxProtobuf.WifiNetwork.Builder wnBld;
            List<WifiNetwork> wifiNetworks = mailboxData.GetWifiNetworks();

            if(null != wifiNetworks && 0 < wifiNetworks.Count)
            {
                foreach (WifiNetwork wn in wifiNetworks)
                {
                    wnBld = MailboxProtobuf.WifiNetwork.CreateBuilder();
                    wnBld.SetSSID(wn.SSID);
                    // With exclusion on, the password field is omitted entirely; on load an empty
                    // password field means "no password" and the network is kept.
                    if (false == ShouldExcludePrivateFieldsFromSave)
                    {
                        if (false == String.IsNullOrEmpty(wn.Password))
                        {
                            // The password is stored encrypted as raw bytes in a ByteString, which
                            // InitFromByteArray turns back into a byte array for DecryptString.
                            Google.ProtocolBuffers.ByteString encPwdBS = Google.ProtocolBuffers.ByteString.CopyFrom(EncryptString(wn.Password));
                            wnBld.SetPassword(encPwdBS);
                        }
                    }

                    // An empty user name is left unset rather than written as an empty string.
                    if (false == String.IsNullOrEmpty(wn.User))
                    {
                        wnBld.SetUserName(wn.User);
                    }

                    // Unmapped security values fall back to WPA2PSK through Default_Proto_WifiSec.
                    wnBld.SetSecurity(ConvertWifiSecurityWin2Proto(wn.Security));
                    wnBld.SetAutoConnect(wn.AutoConnect);
                    wnBld.SetIsHidden(wn.IsHidden);
                    
                    MailboxProtobuf.ProxyConfig proxyConfig;
                    if (ConvertProxyToBytes(wn.WifiProxy, out proxyConfig))
                    {
                        wnBld.SetWifiProxy(proxyConfig);
                    }

                    netBld.AddWIFIConnection(wnBld.Build());
                }
            }
            
            MailboxProtobuf.NetworkConfig net = netBld.Build();

            mboxBld.SetNetConfig(net);

            // Repair Session Info
            MailboxProtobuf.SosRepairSessionInfo.Builder repairSessionInfoBld = MailboxProtobuf.SosRepairSessionInfo.CreateBuilder();
            // The status goes through CovertRepairStatusWin2Proto, so an unknown value is saved as
            // Notstarted.
            repairSessionInfoBld.Repairsessionid = mailboxData.GetSOSRepairSessionID();
            repairSessionInfoBld.Repairtimestamp = mailboxData.GetSOSRepairTimeStamp();
            repairSessionInfoBld.Repairattempts = mailboxData.GetSOSRepairAttempts();
            repairSessionInfoBld.Repairstatus = CovertRepairStatusWin2Proto(mailboxData.GetSOSRepairStatus());
            repairSessionInfoBld.Lastpassedrepairid = mailboxData.GetLastPassedRepairSessionID();

            mboxBld.SetSosRepairSessionInfo(repairSessionInfoBld.Build());
            
            // Main OS profile
            MailboxProtobuf.WindowsVersion.Builder winVerBld = MailboxProtobuf.WindowsVersion.CreateBuilder();
            
            // Copies the same nine fields that InitFromByteArray later passes to the
            // WindowsVersionInfo constructor.
            WindowsVersionInfo winVerWin = mailboxData.GetWinVersion();
            winVerBld.ProductName = winVerWin.ProductName;
            winVerBld.CurrentVersion = winVerWin.CurrentVersion;
            winVerBld.CurrentBuildNumber = winVerWin.CurrentBuildNumber;
            winVerBld.EditionID = winVerWin.EditionID;
            winVerBld.PathName = winVerWin.PathName;
            winVerBld.SystemRoot = winVerWin.SystemRoot;
            winVerBld.CurrentMajorVersion = winVerWin.CurrentMajorVersion;
            winVerBld.CurrentMinorVersion = winVerWin.CurrentMinorVersion;
            winVerBld.OsName = winVerWin.OSName;

            MailboxProtobuf.TimeZoneInformation.Builder timezoneBld = MailboxProtobuf.TimeZoneInformation.CreateBuilder();
            // Counterpart of TimeZoneSARemediation.FromSerializedString used on load; the time
            // zone travels only as this string.
            timezoneBld.SetSerializedData(TimeZoneSARemediation.GenSerializedString(mailboxData.GetTimeZone()));

            string hostName = mailboxData.GetHostName();
            // Null is replaced by an empty string so the host name setter always receives a value;
            // it reads back as empty, not null.
            if (null == hostName)
            {
                hostName = string.Empty;
            }

            int locale = mailboxData.GetLocale();
            bool isWinREDisabledByRepair = mailboxData.IsWinREDisabledByRepair();
            // The OS profile bundles version, time zone, host name, locale and the WinRE flag, and
            // InitFromByteArray reads all of these back from MainOSProfile.
            MailboxProtobuf.MainOSProfile.Builder osProfile = MailboxProtobuf.MainOSProfile.CreateBuilder();
            osProfile.WinVersion = winVerBld.Build();
            osProfile.TimeZone = timezoneBld.Build();
            osProfile.SetHostName(hostName);
            osProfile.SetLocale(locale);
            osProfile.SetIsWinREDisabledByRepair(isWinREDisabledByRepair);

            mboxBld.MainOSProfile = osProfile.Build();

            //User: settings
            List<WindowsUserSettings> windowsUsers = mailboxData.GetWindowsUsers();
            if (null != windowsUsers && 0 < windowsUsers.Count)
            {
                foreach (WindowsUserSettings u in windowsUsers)
                {
                    if (GProtoBufferPersistableMailbox.ShouldExcludePrivateFieldsFromSave && u.AccountInfo.GetAcctType() == AccountType.Local)
                    {
                        LogWrapper.Logger.Debug("Empty password for user name: " + u.DisplayName);
                        WinAcctLocal ui = u.AccountInfo as WinAcctLocal;
                        if (ui != null)
                        {
                            WinAcctLocal ui1 = new WinAcctLocal(ui.UserName, "", "");
                            WindowsUserSettings user1 = new WindowsUserSettings(u.SID, u.DisplayName, u.LocalUserName, u.SOSRole,
                                                                            u.KeyBoard, u.Language, ui1);
                        }
                    }
                }
            }

            // webPortal URL
            string webPortalURL = mailboxData.GetWebPortalURL();
            // Blank strings are skipped here, as are the log request ID and warranty dates below,
            // so such fields are absent from the bytes.
            if (false == String.IsNullOrWhiteSpace(webPortalURL))
            {
                mboxBld.SetWebportalURL(webPortalURL);
            }

            // hasUserAcceptedELULA
            bool hasUserAcceptedELULA = mailboxData.HasUserAcceptedEULA();
            mboxBld.SetHasUserAcceptedEULA(hasUserAcceptedELULA);

            // isSAEulaAccepted
            bool isSAEulaAccepted = mailboxData.IsSAEulaAccepted();
            mboxBld.SetIsSAEulaAccepted(isSAEulaAccepted);
            
            // remote log request ID
            string logRequestID = mailboxData.GetRemoteLogRequestID();
            if (false == String.IsNullOrWhiteSpace(logRequestID))
            {
                mboxBld.SetRemoteLogRequestID(logRequestID);
            }

            //warranty info
            string wEndDate = mailboxData.GetWarrantyEndDate();
            if (false == String.IsNullOrWhiteSpace(wEndDate))
            {
                mboxBld.SetWarrantyEndDate(wEndDate);
            }

            string callWDate = mailboxData.GetLastWarrantyCallDate();
            if (false == String.IsNullOrWhiteSpace(callWDate))
            {
                mboxBld.SetLastWarrantyCallDate(callWDate);
            }

            // Build mailbox byte array

            byte[] mailbox = null;
            // create mailbox buffer for saving from mboxBld
            try
            {
                // Build throws if a required field is missing; that case, like a serialization
                // failure, yields a null return instead of an exception.
                mailbox = mboxBld.Build().ToByteArray();
            }
            catch (Exception e)
            {
                mailbox = null;

                string msg = "mailboxBld.Build().ToByteArray() failed. Exception:" + e?.ToString();
                LogWrapper.Logger.Fatal(msg);
            }
            return mailbox;
        }

        #endregion IMailboxStorage Interface

        #region Convert Status help functions

        /// <summary>
        /// Maps each of the five repair states by name, and any other value becomes Notstarted. The
        /// reverse mapping has the same fallback, so a round trip keeps only these five.
        /// </summary>
        static MailboxProtobuf.SosRepairStatus CovertRepairStatusWin2Proto(SosRepairStatus repairStatus)
        {
            MailboxProtobuf.SosRepairStatus statusPB;

            switch (repairStatus)
            {
                case SosRepairStatus.Notstarted:
                    statusPB = MailboxProtobuf.SosRepairStatus.Notstarted;
                    break;
                case SosRepairStatus.Passed:
                    statusPB = MailboxProtobuf.SosRepairStatus.Passed;
                    break;
                case SosRepairStatus.Inprogress:
                    statusPB = MailboxProtobuf.SosRepairStatus.Inprogress;
                    break;
                case SosRepairStatus.Failed:
                    statusPB = MailboxProtobuf.SosRepairStatus.Failed;
                    break;
                case SosRepairStatus.Canceled:
                    statusPB = MailboxProtobuf.SosRepairStatus.Canceled;
                    break;
                default:
                    statusPB = MailboxProtobuf.SosRepairStatus.Notstarted;
                    break;
            }
            return statusPB;
        }

        /// <summary>
        /// Inverse of CovertRepairStatusWin2Proto, with the same Notstarted fallback.
        /// </summary>
        static SosRepairStatus CovertRepairStatusProto2Win(MailboxProtobuf.SosRepairStatus repairStatus)
        {
            SosRepairStatus statusWin;

            switch (repairStatus)
            {
                case MailboxProtobuf.SosRepairStatus.Notstarted:
                    statusWin = SosRepairStatus.Notstarted;
                    break;
                case MailboxProtobuf.SosRepairStatus.Passed:
                    statusWin = SosRepairStatus.Passed;
                    break;
                case MailboxProtobuf.SosRepairStatus.Inprogress:
                    statusWin = SosRepairStatus.Inprogress;
                    break;
                case MailboxProtobuf.SosRepairStatus.Failed:
                    statusWin = SosRepairStatus.Failed;
                    break;
                case MailboxProtobuf.SosRepairStatus.Canceled:
                    statusWin = SosRepairStatus.Canceled;
                    break;
                default:
                    statusWin = SosRepairStatus.Notstarted;
                    break;
            }
            return statusWin;
        }

        #endregion

        #region Encrypt Functions

        /// <summary>
        /// Returns null for null or empty input without touching the cipher; otherwise returns the
        /// bytes from MBoxCipher.Encrypt. Debug logging runs only outside release builds.
        /// </summary>
        static byte[] EncryptString(string plainText)
        {
            if (false == Utils.IsReleaseBuild())
            {
                LogWrapper.Logger.Debug("Enter into GProtoBufferPersistableMailbox.EncryptString");
            }
            byte[] cipherText = null;
            if (false == String.IsNullOrEmpty(plainText))
            {
                MBoxCipher cipher = MBoxCipher.GetInstance();
                cipherText = cipher.Encrypt(plainText);
                if (false == Utils.IsReleaseBuild())
                {
                    LogWrapper.Logger.DebugIf(cipherText != null, "GProtoBufferPersistableMailbox.EncryptString Encrypt() failed!");
                }
                LogWrapper.Logger.FatalIf(cipherText != null, "GProtoBufferPersistableMailbox.EncryptString Encrypt() failed!");
            }

            return cipherText;
        }

        /// <summary>
        /// Returns true with a null string when the input is null or empty, so "no password stored"
        /// is not an error. Otherwise the bytes are decrypted by MBoxCipher and decoded as UTF-8. A
        /// null result or any exception yields false with a null string.
        /// </summary>
        static bool DecryptString(byte[] encryptedBytes, out string decryptedString)
        {
            bool decryptSuccess = false;
            decryptedString = null;
            if (null != encryptedBytes && 0 < encryptedBytes.Length)
            {
                try
                {
                    MBoxCipher cipher = MBoxCipher.GetInstance();
                    byte[] decryptedBytes = cipher.Decrypt(encryptedBytes);
                    LogWrapper.Logger.FatalIf(decryptedBytes != null, "GProtoBufferPersistableMailbox.DecryptString DecryptData() failed!");

                    // Only a non-null decryption counts as success; the out value stays null
                    // otherwise.
                    if (null != decryptedBytes)
                    {
                        decryptedString = Encoding.UTF8.GetString(decryptedBytes);
                        decryptSuccess = true;
                    }
                }
                catch (Exception e)
                {
                    // The exception text is logged only outside release builds; release builds log
                    // a fixed message.
                    if (false == Utils.IsReleaseBuild())
                    {
                        LogWrapper.Logger.Debug("GProtoBufferPersistableMailbox.DecryptString failed with Exception: " + e?.ToString());
                    }
                    LogWrapper.Logger.Fatal("GProtoBufferPersistableMailbox.DecryptString failed with Exception!");
                }
            }
            else
            {
                decryptSuccess = true;
            }
            return decryptSuccess;
        }

        #endregion


        #region Convert role functions & local user struct functions

        /// <summary>
        /// Admin, User and Guest map by name; anything else is logged and saved as Guest.
        /// </summary>
        static MailboxProtobuf.UserRole ConvertRoleWin2Proto(UserRole roleWin)
        {
            MailboxProtobuf.UserRole rolePB;
            switch (roleWin)
            {
                case (UserRole.Admin):
                    rolePB = MailboxProtobuf.UserRole.Admin;
                    break;
                case (UserRole.User):
                    rolePB = MailboxProtobuf.UserRole.User;
                    break;
                case (UserRole.Guest):
                    rolePB = MailboxProtobuf.UserRole.Guest;
                    break;
                default:
                    LogWrapper.Logger.Fatal("ConvertRoleWin2Proto failed. roleWin:" + roleWin.ToString());
                    rolePB = Default_Proto_Role;
                    break;
            }
            return rolePB;
        }

        /// <summary>
        /// Unlike the save direction, an unmatched protobuf role becomes UserRole.Invalid rather
        /// than Guest, so an unexpected stored role does not turn into a valid one.
        /// </summary>
        static UserRole ConvertRoleProto2Win(MailboxProtobuf.UserRole rolePB)
        {
            UserRole roleWin;
            switch (rolePB)
            {
                case (MailboxProtobuf.UserRole.Admin):
                    roleWin = UserRole.Admin;
                    break;
                case (MailboxProtobuf.UserRole.User):
                    roleWin = UserRole.User;
                    break;
                case (MailboxProtobuf.UserRole.Guest):
                    roleWin = UserRole.Guest;
                    break;
                default:
                    LogWrapper.Logger.Fatal("ConvertRoleProto2Win failed. roleWin:" + rolePB.ToString());
                    roleWin = UserRole.Invalid;
                    break;
            }
            return roleWin;
        }

        /// <summary>
        /// Four security values map by name; the rest are logged and replaced with WPA2PSK.
        /// </summary>
        static MailboxProtobuf.WifiSecurity ConvertWifiSecurityWin2Proto(WifiSecurity secWin)
        {
            MailboxProtobuf.WifiSecurity secPB;
            switch (secWin)
            {
                case (WifiSecurity.None):
                    secPB = MailboxProtobuf.WifiSecurity.None;
                    break;
                case (WifiSecurity.WEP):
                    secPB = MailboxProtobuf.WifiSecurity.WEP;
                    break;
                case (WifiSecurity.WPA2PSK):
                    secPB = MailboxProtobuf.WifiSecurity.WPA2PSK;
                    break;
                case (WifiSecurity.WPAPSK):
                    secPB = MailboxProtobuf.WifiSecurity.WPAPSK;
                    break;
                default:
                    LogWrapper.Logger.Fatal("ConvertWifiSecurityWin2Proto failed. secWin:" + secWin.ToString());
                    secPB = Default_Proto_WifiSec;
                    break;
            }
            return secPB;
        }

        /// <summary>
        /// Inverse of ConvertWifiSecurityWin2Proto; an unmatched value is logged and read as
        /// WPA2PSK.
        /// </summary>
        static WifiSecurity ConvertSecurityProto2Win(MailboxProtobuf.WifiSecurity secPB)
        {
            WifiSecurity secWin;
            switch (secPB)
            {
                case (MailboxProtobuf.WifiSecurity.None):
                    secWin = WifiSecurity.None;
                    break;
                case (MailboxProtobuf.WifiSecurity.WEP):
                    secWin = WifiSecurity.WEP;
                    break;
                case (MailboxProtobuf.WifiSecurity.WPA2PSK):
                    secWin = WifiSecurity.WPA2PSK;
                    break;
                case (MailboxProtobuf.WifiSecurity.WPAPSK):
                    secWin = WifiSecurity.WPAPSK;
                    break;
                default:
                    LogWrapper.Logger.Fatal("ConvertSecurityProto2Win failed. secPB:" + secPB.ToString());
                    secWin = WifiSecurity.WPA2PSK;
                    break;
            }
            return secWin;
        }

        /// <summary>
        /// Converts one user into a UserPreference message, or returns null when AccountInfo is
        /// missing. Local accounts store the encrypted password as base64 text in CredHashCode, and
        /// MSA accounts store email and ID. The common fields and the role, via
        /// ConvertRoleWin2Proto, are set for every account type.
        /// </summary>
        static MailboxProtobuf.UserPreference getPBUser(WindowsUserSettings userWin)
        {
            if (null == userWin.AccountInfo)
            {
                LogWrapper.Logger.Fatal("getPBUser() userWin.AccountInfo is null!");
                return null;
            }

            MailboxProtobuf.UserPreference.Builder userBld = MailboxProtobuf.UserPreference.CreateBuilder();
            MailboxProtobuf.AcctType acctTypePB;
            AccountType acctTypeWin = userWin.AccountInfo.GetAcctType();

            switch (acctTypeWin)
            {
                case (AccountType.Local):
                    acctTypePB = MailboxProtobuf.AcctType.Local;
                    MailboxProtobuf.AcctLocal.Builder acctLocalBld = new MailboxProtobuf.AcctLocal.Builder();
                    try
                    {
                        WinAcctLocal acctLocal = userWin.AccountInfo as WinAcctLocal;
                        if (acctLocal != null)
                        {
                            // A null or empty password encrypts to null and is stored as an empty
                            // string, which getWinUser decodes back to a null password. Example:
                            // password "" gives null bytes, so CredHashCode is "".
                            byte[] credHashCode_byteArr = EncryptString(acctLocal.Password);
                            string credHashCode_str = string.Empty;
                            if (credHashCode_byteArr != null)
                            {
                                credHashCode_str = Convert.ToBase64String(credHashCode_byteArr);
                            }

                            acctLocalBld.SetCredHashCode(credHashCode_str);
                            userBld.SetAcctLocal(acctLocalBld.Build());
                        }
                    }
                    catch (Exception e)
                    {
                        if (Utils.IsReleaseBuild())
                        {
                            LogWrapper.Logger.Fatal("Encrypt credhashcode throw a exception.");
                        }
                        else
                        {
                            LogWrapper.Logger.Fatal("Encrypt credhashcode throw a exception." + e.ToString());
                        }
                    }
                    break;
                case (AccountType.MSA):
                    acctTypePB = MailboxProtobuf.AcctType.MSA;
                    MailboxProtobuf.AcctMSA.Builder acctMSABld = new MailboxProtobuf.AcctMSA.Builder();
                    WinAcctMSA acctMSA = userWin.AccountInfo as WinAcctMSA;
                    if (acctMSA != null)
                    {
                        acctMSABld.SetEmail(acctMSA.Email);
                        acctMSABld.SetID(acctMSA.ID);
                    }
                    // The MSA sub-message is set even when the cast fails, in which case it is
                    // empty.
                    userBld.SetAcctMSA(acctMSABld.Build());
                    break;
                // Unknown account types get AcctType.Unknown and no account sub-message;
                // getWinUser returns null for those.
                default:
                    LogWrapper.Logger.Fatal("getPBUser() failed. acctTypeWin:" + acctTypeWin.ToString());
                    acctTypePB = MailboxProtobuf.AcctType.Unknown;
                    break;
            }

            userBld.SetAcctType(acctTypePB);
            userBld.SetSID(userWin.SID);
            userBld.SetDisplayName(userWin.DisplayName);
            userBld.SetLocalUserName(userWin.LocalUserName);
            MailboxProtobuf.UserRole rolePB = ConvertRoleWin2Proto(userWin.SOSRole);
            userBld.SetRole(rolePB);
            userBld.SetKeyboard(userWin.KeyBoard);
            userBld.SetLanguage(userWin.Language);
            return userBld.Build();
        }

        /// <summary>
        /// Returns null whenever no account information can be rebuilt: a missing sub-message, an
        /// unknown account type, or an exception while decoding a local credential. A credential
        /// that decodes but fails to decrypt still produces a user, with a null password.
        /// </summary>
        static WindowsUserSettings getWinUser(MailboxProtobuf.UserPreference userPB)
        {
            WindowsUserSettings userWin = null;
            IAccountInfo acctInfoWin = null;
            MailboxProtobuf.AcctType acctTypePB = userPB.AcctType;
            switch (acctTypePB)
            {
                case (MailboxProtobuf.AcctType.Local):
                    if (null != userPB.AcctLocal)
                    {
                        try
                        {
                            string chashcode = "";
                            // The stored text is base64-decoded and then decrypted. An empty
                            // CredHashCode decodes to no bytes, which DecryptString treats as
                            // success with a null result. Malformed base64 throws and is caught
                            // below.
                            if (false == DecryptString(Convert.FromBase64String(userPB.AcctLocal.CredHashCode), out chashcode))
                            {
                                LogWrapper.Logger.Fatal("Decrypt credHashcode fail.");
                            }

                            // With exclusion on, the loaded password is always replaced by an
                            // empty string, whatever was stored.
                            if (GProtoBufferPersistableMailbox.ShouldExcludePrivateFieldsFromSave)
                                chashcode = "";

                            // The account's user name comes from the user's LocalUserName, not
                            // from the AcctLocal message.
                            acctInfoWin = new WinAcctLocal(userPB.LocalUserName, chashcode, null);
                        }
                        catch (Exception e)
                        {
                            if (Utils.IsReleaseBuild())
                            {
                                LogWrapper.Logger.Fatal("Decrypt hash code throw a exception.");
                            }
                            else
                            {
                                LogWrapper.Logger.Fatal("Decrypt hash code throw a exception." + e.ToString());
                            }
                        }
                    }
                    else
                    {
                        LogWrapper.Logger.Fatal("getWinUser() failed. AcctLocal is null for AcctType.Local");
                    }
                    break;
                case (MailboxProtobuf.AcctType.MSA):
                    if (null != userPB.AcctMSA)
                    {
                        acctInfoWin = new WinAcctMSA(userPB.AcctMSA.Email, userPB.AcctMSA.ID);
                    }
                    else
                    {
                        LogWrapper.Logger.Fatal("getWinUser() failed. AcctMSA is null for AcctType.MSA");
                    }
                    break;
                default:
                    LogWrapper.Logger.Fatal("getWinUser() failed. Unknown acctTypePB:" + userPB.AcctType.ToString());
                    break;
            }

            // Role conversion happens only when an account was rebuilt; an unknown stored role
            // yields UserRole.Invalid.
            if (null != acctInfoWin)
            {
                userWin = new WindowsUserSettings(userPB.SID, userPB.DisplayName, userPB.LocalUserName,
                                          ConvertRoleProto2Win(userPB.Role), userPB.Keyboard, userPB.Language,
                                          acctInfoWin);
            }

            return userWin;
        }

        /// <summary>
        /// Overload on account type despite its name: Local and MSA map by name, and anything else
        /// is logged and becomes AccountType.Unkonwn.
        /// </summary>
        static AccountType ConvertRoleProto2Win(MailboxProtobuf.AcctType acctTypePB)
        {
            AccountType acctTypeWin;
            switch (acctTypePB)
            {
                case (MailboxProtobuf.AcctType.Local):
                    acctTypeWin = AccountType.Local;
                    break;
                case (MailboxProtobuf.AcctType.MSA):
                    acctTypeWin = AccountType.MSA;
                    break;
                default:
                    LogWrapper.Logger.Fatal("ConvertRoleProto2Win failed. acctTypePB:" + acctTypePB.ToString());
                    acctTypeWin = AccountType.Unkonwn;
                    break;
            }
            return acctTypeWin;
        }

        #endregion
    }
}
