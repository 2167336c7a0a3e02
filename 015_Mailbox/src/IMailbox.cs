using System;
using System.Collections.Generic;

namespace Mailbox
{
    /// <summary>
    /// Setters report failure through Results. Getters return values directly and have no failure
    /// code.
    /// </summary>
    public interface IMailBox
    {
        // Wired connections settings and status
        Results SetWindowsUsers(List<WindowsUserSettings> users);
        List<WindowsUserSettings> GetWindowsUsers();
        Results SetIpv4Configurations(List<IPV4Configuration> settings);
        List<IPV4Configuration> GetIpv4Configurations();

        ProxyConfiguration GetWiredProxy();
        Results SetWiredProxy(ProxyConfiguration proxy);

        // Wi-Fi settings and status
        Results SetWifiNetworks(List<WifiNetwork> settings);
        List<WifiNetwork> GetWifiNetworks();

        // Chat settings
        Results SetChatSettings(ChatSettings settings);
        ChatSettings GetChatSettings();
        // Windows Version
        Results SetWinVersion(WindowsVersionInfo winVer);
        WindowsVersionInfo GetWinVersion();

        // Timezone
        Results SetTimeZone(TimeZoneInfo timeZone);
        TimeZoneInfo GetTimeZone();

        // Host name
        Results SetHostName(string hostName);
        string GetHostName();

        // System Locale
        Results SetLocale(int locale);
        int GetLocale();

        // WinRE disabled by repair flag
        Results SetWinREDisabledByRepair(bool bDisabledByRepair);
        bool IsWinREDisabledByRepair();

        // MyAccount refresh token
        Results SetMyAccountRefreshToken(string token);
        string GetMyAccountRefreshToken();

        // Diagnostic Alert Codes
        Results SetDDVAlterCodes(IList<string> alerts);
        List<string> GetDDVAlterCodes();

        // SOS Reason Codes
        Results SetSOSReasonCodes(IList<uint> codes);
        List<uint> GetSOSReasonCodes();

        Results SetRAIDEnabledFlag(bool flag);
        bool IsRAIDEnabled();

        Results SetSoftwareBasedEncryptionFlag(bool flag);
        bool IsUsingSoftwareBasedEncryption();

        /// <summary>
        /// Its getter, GetDBarLastStatus, is declared further down.
        /// </summary>
        Results SetDBarLastStatus(uint state);
        uint GetSOSRepairSessionID();
        Results SetSOSRepairSessionID(uint sessionID);

        // Time stamp
        long GetSOSRepairTimeStamp();
        /// <summary>
        /// Takes UTC ticks, so GetSOSRepairTimeStamp is read back in the same unit.
        /// </summary>
        Results SetSOSRepairTimeStamp(long utcTimeTicks);

        // Repair Attempts
        uint GetSOSRepairAttempts();
        Results SetSOSRepairAttempts(uint attempt);

        SosRepairStatus GetSOSRepairStatus();
        /// <summary>
        /// Uses Mailbox.SosRepairStatus, which includes SelfHealType_Unknown.
        /// </summary>
        Results SetSOSRepairStatus(SosRepairStatus type);

        // Last Passed SOS Repair Session ID - to be used when SOS is successful
        // To know if user opted for repair and it was a sessions success
        uint GetLastPassedRepairSessionID();
        /// <summary>
        /// The getter is named GetLastPassedRepairSessionID, without "SOS", so search for both
        /// names.
        /// </summary>
        Results SetLastPassedSOSRepairSessionID(uint sessionID);

        uint GetDBarLastStatus();

        Results SetUserActivityLogPath(string path);
        string GetUserActivityLogPath();

        // Web Portal URl
        Results SetWebPortalURL(string url);
        string GetWebPortalURL();

        // Resell flow changes
        Results SetHasUserAcceptedEULAFlag(bool flag);
        bool HasUserAcceptedEULA();
        Results SetIsSAEulaAcceptedFlag(bool flag);
        bool IsSAEulaAccepted();

        string GetHeartbeatMsgHash();
        Results SetHeartbeatMsgHash(string hearbeatMsg);

        // Diagnostics Log Number
        Results SetDiagsLogNumber(string nr);
        string GetDiagsLogNumber();

        Results SetRequireEnableBL(bool required);
        bool GetRequireEnableBL();

        // Remote Log Request ID
        Results SetRemoteLogRequestID(string requestID);
        string GetRemoteLogRequestID();

        // Warranty End Date
        Results SetWarrantyEndDate(string endDateTimeOffset);
        string GetWarrantyEndDate();
        string GetLastWarrantyCallDate ();
        Results SetLastWarrantyCallDate(string lastWarrantyCallDateTimeOffset);
    }
}
