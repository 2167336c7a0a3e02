/*
 * Holds the file names and folder paths used for installers, the service OS and the remediation
 * tools. Constants hold drive-less relative paths, while the static fields resolve against Program
 * Files or the system drive when the class is first used. The properties join a folder field with
 * a file name on each read, so reassigning a non-readonly folder field changes what they return.
 */
using System;
using System.IO;

namespace DorviNor
{
    public static class ProgramsInfo
    {
        public const string AppsInstallerZip = "installers.zip";
        public const string AgentInstaller = "TorritixSupportAssistRemediationServiceInstaller.exe";
        public const string PluginInstaller = "PrisaRixSupportAssistPlugin.exe";
        /// <summary>
        /// Joined with literal backslashes at compile time and without a drive letter, so callers
        /// must prepend a root themselves.
        /// </summary>
        public const string SOSMainosPath = "apps" + "\\" + "bin" + "\\" + "osri" + "\\" + "mainos";
        public const string SOSBinPath = "apps" + "\\" + "bin";
        public const string SOSLogsPath = "logs";
        /// <summary>
        /// Path.Combine with no root yields a relative path such as
        /// ProgramData\Torritix\SARemediation\cloudsos, and the field is not readonly.
        /// </summary>
        public static string CloudSOSFolderPath = Path.Combine("ProgramData", "Torritix", "SARemediation", "cloudsos");
        public const string RemediationFolder = "ProgramData" + "\\" + "Torritix" + "\\" + "SARemediation";
        public const string TORRITIX_FOLDER = "ProgramData" + "\\" + "Torritix";
        /// <summary>
        /// Unlike the other folder constants this one ends in a backslash, so a file name can be
        /// appended directly.
        /// </summary>
        public const string TORRITIX_POSTOSRI_FOLDER = "ProgramData" + "\\" + "Torritix" + "\\" + "SARemediation" + "\\" + "POSTOSRI\\";
        public const string MainUIName = "MainUI.exe";
        public const string BuildInfoName = "buildinfo.txt";
        public const string SOSVersionPrefix = "Service OS";
        public const string DiskSignatureName = "disksignature.dat";

        public static readonly string HelperToolInstallationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Torritix", "SARemediation", "postosri");

        /// <summary>
        /// GetPathRoot takes the system folder's drive root, e.g. C:\Windows\system32 gives C:\, so
        /// the result is C:\ProgramData\Torritix\SARemediation\downloads\osri.
        /// </summary>
        public static string CloudSOSDefaultDownloadPath = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), @"ProgramData\Torritix\SARemediation","downloads","osri");

        public static string AgentRemediationInstallerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Torritix", "SARemediation", "agent");
        public static string PluginRemediationInstallerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Torritix", "SARemediation", "plugin");
                
        /// <summary>
        ///File names and full paths of installer and helper executables
        /// </summary>
        
        public static readonly string AgentRemedationServiceExecutableName = "TorritixSupportAssistRemedationService.exe";
        /// <summary>
        /// Rebuilt on every read, so it follows any reassignment of AgentRemediationInstallerPath.
        /// </summary>
        public static string AgentRemedationServiceExecutableFullName
        {
            get
            {
                return Path.Combine(AgentRemediationInstallerPath, AgentRemedationServiceExecutableName);
            }
        }

        public static readonly string PluginRemediationEntryFileName = "SADUPlugin.dll";
        public static string PluginRemediationEntryFileFullName
        {
            get
            {
                return Path.Combine(PluginRemediationInstallerPath, PluginRemediationEntryFileName);
            }
        }

        public static readonly string HelperToolExecutableName = "osrecoveryagent.exe";
        /// <summary>
        /// HelperToolInstallationPath is readonly, so this value stays fixed once the type is
        /// initialized.
        /// </summary>
        public static string HelperToolFullName
        {
            get
            {
                return Path.Combine(HelperToolInstallationPath, HelperToolExecutableName);
            }
        }


        /// <summary>
        /// Command-line argument text.
        /// </summary>
        public const string SelfUpdateDeployerParams = "-selfupdate";

    }
}
