/*
 * Gathers the download folder, the Sos, Soswim and Winre base folders, the installer, copy, delete
 * and registry lists, the per-partition backend files and three copy time estimates into one
 * object. It can also render all of these as a single string for logging.
 */
using xmlhelper.Win;
using System.Collections.Generic;
using System.Text;

namespace xmlhelper
{
    public class DUPluginParameters
    {
        public string DownloadDir { get; set; }
        public string Sos_base_folder { get; set; }
        public string Soswim_base_folder { get; set; }
        public string Winre_base_folder { get; set; }
        public List<InstallerInfo> WindowsInstallers { get; set; }

        public List<SOSCopyItem> Copies { get; set; }
        public List<DeleteNodeInfo> DelNodes { get; set; }
        public List<RegistryChangeInfo> RegistryChanges { get; set; }
        public Dictionary<PartitionType, List<BackendFileInfo>> PartitionFiles { get; set; }

        public int SOSCopyEstimatedSeconds { get; set; }
        public int SoswimCopyEstimatedSeconds { get; set; }
        public int WinrewimCopyEstimatedSeconds { get; set; }

        /// <summary>
        /// Only DownloadDir is set here. Every list stays null until something assigns it, and
        /// ToString prints a null list as a count of 0.
        /// </summary>
        public DUPluginParameters(string downloadDir = null)
        {
            DownloadDir = downloadDir;
        }

        /// <summary>
        /// Writes name:value pairs joined by &amp;, showing each list as its count. For example,
        /// DownloadDir D:\dl with two Copies and nothing else set gives
        /// DownloadDir:D:\dl&amp;Sos_base_folder:&amp;...&amp;Copies:2&amp;...&amp;WinrewimCopyEstimatedSeconds:0.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Null folder strings print as empty text, and no separator follows the last pair.
            string strSpliter = "&";
            sb.Append("DownloadDir:" + DownloadDir + strSpliter)
                .Append("Sos_base_folder:" + Sos_base_folder + strSpliter)
                .Append("Soswim_base_folder:" + Soswim_base_folder + strSpliter)
                .Append("Winre_base_folder:" + Winre_base_folder + strSpliter)
                .Append("WindowsInstallers:" + (null == WindowsInstallers ? 0 : WindowsInstallers.Count) + strSpliter)
                .Append("Copies:" + (null == Copies ? 0 : Copies.Count) + strSpliter)
                .Append("DelNodes:" + (null == DelNodes ? 0 : DelNodes.Count) + strSpliter)
                .Append("RegistryChanges:" + (null == RegistryChanges ? 0 : RegistryChanges.Count) + strSpliter)
                .Append("PartitionFiles:" + (null == PartitionFiles ? 0 : PartitionFiles.Count) + strSpliter)
                .Append("SOSCopyEstimatedSeconds:" + SOSCopyEstimatedSeconds + strSpliter)
                .Append("SoswimCopyEstimatedSeconds:" + SoswimCopyEstimatedSeconds + strSpliter)
                .Append("WinrewimCopyEstimatedSeconds:" + WinrewimCopyEstimatedSeconds);
            return sb.ToString();
        }
    }

}
