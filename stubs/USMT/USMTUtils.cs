// Plain stand-in for USMTUtils, the maker's library that drives Windows' User State Migration Tool (scanstate /
// loadstate) when the OS recovery keeps the users' data. It holds the migration choices that the recovery UI makes
// (whether USMT is used, where the store is, which users and settings are kept) as plain settable state, and the
// user look-ups that OSRIUtils asks of it; it scans and exports nothing (the Wi-Fi export writes no file). Compiled
// into SARemediation.dll, since its users are utilities.LocalUser.
using System.Collections.Generic;
using System.Linq;
using System.Security;
using utilities;

namespace USMTUtils
{
    /// <summary>A user chosen for migration, with the password typed for the new OS.</summary>
    public class LocalUserWithPassword
    {
        public LocalUser UserInfo { get; set; }

        public SecureString SecurePassword { get; set; }

        public bool IsSelected { get; set; }
    }

    /// <summary>The locales and options of the migration.</summary>
    public class MigrationConfig
    {
        public string SystemLocale { get; set; }

        public string UserLocale { get; set; }

        public string SecondInputLocale { get; set; }

        public bool IncludeWifi { get; set; }
    }

    /// <summary>The migration choices of the running recovery.</summary>
    public class DataMigration
    {
        public static DataMigration Instance { get; } = new DataMigration();

        public bool IsUSMT { get; set; }

        public bool IsExternalDeviceUsed { get; set; }

        public string ExternalDriveUniqueID { get; set; }

        public string MigrationStorePath { get; set; }

        public string USMTWorkPath { get; set; }

        public bool IncludeAvatar { get; set; }

        public bool IncludePrivacySettings { get; set; }

        public bool IncludeLockScreen { get; set; }

        public bool IncludeWallPaper { get; set; }

        public bool TransferPrinterDrivertoTempPathComplete { get; set; }

        public MigrationConfig CurrentMigrationConfig { get; set; } = new MigrationConfig();

        public List<LocalUserWithPassword> MigUserInfo { get; set; } = new List<LocalUserWithPassword>();

        /// <summary>The selected users of the Administrators group.</summary>
        public List<LocalUserWithPassword> GetAdminUsers() =>
            MigUserInfo.Where(u => u.IsSelected && u.UserInfo?.Group == "Administrators").ToList();

        /// <summary>The selected users that sign in with a Microsoft account.</summary>
        public List<LocalUserWithPassword> GetMSAUsers() => MigUserInfo.Where(u => u.IsSelected && IsMSAUser(u)).ToList();

        /// <summary>The user that the new OS logs on automatically: the first selected administrator.</summary>
        public LocalUserWithPassword GetAutoLogonUser() => GetAdminUsers().FirstOrDefault();

        public static bool IsMSAUser(LocalUserWithPassword user) => !string.IsNullOrEmpty(user?.UserInfo?.MSAEmail);
    }

    /// <summary>Moves the Wi-Fi profiles of the old OS to the new one.</summary>
    public static class WifiSettingsMigration
    {
        /// <summary>Writes the WLAN service's profiles as a protobuf file; the stand-in has no WLAN service and writes none.</summary>
        public static void GenerateWifiProtoBufferFile(string path)
        {
        }
    }
}
