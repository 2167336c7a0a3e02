/*
 * Holds relative file and folder paths, file names, window message ids and window names for the
 * WinRE-side programs. Most paths are relative, with no drive root. One method joins the mailbox
 * id file path onto the root of the mounted TorritixSupport partition, which it gets from
 * PartitionInfoMng.
 */
using System;
using System.Collections.Generic;
using System.IO;

using utilities;

namespace SoltaDor
{
    /// <summary>
    /// this is a cross-program class which defines constants for under WinRE folders and key paths etc.
    /// </summary>
    public static class SharedConstantsWinRE
    {
        #region export to SOSServiceStatus.exe

        public const string TORRITIX_IMG_PATH = @"apps\bin\Images\";
        public const string TORRITIX_SAOS_ICONNAME = "SAOS.ico";
        public const string TORRITIX_SAOS_AUTORUNNAME = "AUTORUN.inf";

        /// <summary>
        /// Joins at compile time to apps\bin\Images\SAOS.ico. The image folder keeps its trailing
        /// backslash, so plain concatenation gives a valid path.
        /// </summary>
        public const string TORRITIX_SAOS_ICONPATH = TORRITIX_IMG_PATH + TORRITIX_SAOS_ICONNAME;          
        public const string TORRITIX_SAOS_AUTORUNPATH = TORRITIX_IMG_PATH + TORRITIX_SAOS_AUTORUNNAME;
        public const string SAOS_CYBEREL_ICONNAME = "SAOSCyberel.ico";
        public const string SAOS_CYBEREL_ICONPATH = TORRITIX_IMG_PATH + SAOS_CYBEREL_ICONNAME;

        /// <summary>
        /// get the file path of mailbox storage in the local disk
        /// </summary>
        /// <returns>file name or NULL</returns>
        public static string GetMailboxLocalFilePath()
        {
            // Stays null unless a partition root is found, so callers get null rather than an
            // exception when that partition is not mounted.
            string retFilePath = null;

            string partitionRoot = PartitionInfoMng.GetMountedDriveRoot(PartitionType.TorritixSupport);
            // With a root such as E:\, Path.Combine gives a path that starts with
            // E:\data\mailbox\.
            if (partitionRoot != null)
                retFilePath = Path.Combine(partitionRoot, local_mailbox_id_file);

            return retFilePath;
        }
        #endregion

        #region export to SOSService.exe

        private static readonly string APPS = "apps";
        private static readonly string BIN = "bin";
        private static readonly string SOURCES = "sources";
        private static readonly string RECOVERY = "recovery";

        /// <summary>
        /// Evaluates to apps\bin. Static fields initialize in declaration order, so this must stay
        /// below APPS and BIN and above the executable paths and dsp_key_files built from it, or
        /// they would see null.
        /// </summary>
        public static string APPS_BIN_PATH = Path.Combine(APPS, BIN);

        public static readonly string EXE_PATH_BootupSOS = Path.Combine(APPS_BIN_PATH, @"BootupSOS.exe");
        public static readonly string EXE_PATH_MainUI = Path.Combine(APPS_BIN_PATH, @"MainUI.exe");
        public static readonly string EXE_PATH_BiosUtil = Path.Combine(APPS_BIN_PATH, @"platformconfig64.exe");
        public static readonly string EXE_PATH_SOSLauncher = Path.Combine(APPS_BIN_PATH, @"networktestlauncher.exe");

        public static readonly string FONT_PATH = APPS + @"\fonts";
        /// <summary>
        /// Starts with a backslash, so if it is the second argument to Path.Combine, the first
        /// argument is dropped and this path is returned as it is.
        /// </summary>
        public static readonly string BackupManifestFilePath = @"\logs\last_backup.xml";

        public const int WM_HEARBEAT_ID = 1034;
        public const int WM_SOS_STARTED_ID = 1035;
        public const int WM_SOS_SELFUPDATE_ID = 1036;
        public const int WM_AUDIT_FINISHED_ID = (WM_SOS_SELFUPDATE_ID);
        public const int WM_SECURE_RESET_ID = 1037;

        /// <summary>
        /// The standard Win32 activation message number, unlike the custom ids above.
        /// </summary>
        public const int WM_ACTIVATEAPP = 0x001C;

        public const string watchdogWindowName = "BootupSOS";
        public const string bootupInitWindowName = "BootupInit";
        public const string customAuditWindowName = "CustomAudit";

        /// <summary>
        /// An absolute path under the machine-wide common application data folder, computed once
        /// when the type initializes.
        /// </summary>
        public static readonly string AvartarDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"torritix\SARemediation\avatars");

        public const string UserPictureDir = "pictures";

        //local mailbox file path
        private static readonly string local_mailbox_folder = @"data\mailbox";
        private static readonly string local_mailbox_id_file = local_mailbox_folder + @"\IDFile12329I87yh6uiuy12jh4bfdsf#sshet2hdppofa-fmngJjddcv---";
        private static readonly string local_mailbox_filepath = local_mailbox_folder + @"\mailbox.data";

        //WinRE DSP protection files
        public static readonly List<string> dsp_key_files  = new List<string>()
        {
            SOURCES + @"\sos.wim",
            SOURCES + @"\boot.sdi",
            APPS_BIN_PATH + @"\BootupSOS.exe",
            APPS_BIN_PATH + @"\MainUI.exe"
        };

        public static readonly List<string> winre_key_files = new List<string>()
        {
            RECOVERY + @"\windowsre\winre.wim",
            RECOVERY + @"\windowsre\boot.sdi"
        };

        public const string DO_NOT_DELETE_DIR = "Do_Not_Delete";
        public const string BACKUP_SECOND_DIR = "backup";
        public static readonly string OSREPAIR_LOG_FILE = "osRepair.log";
        public const string SOS_LOGS_PATH = "logs";
        #endregion
    }
}
