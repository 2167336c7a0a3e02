using System.Collections.Generic;
using System.Linq;
using System.Xml;
using utilities;
using WinIso2Usb.Models;
using xmlhelper;
using ExcalCloudOSRI = xmlhelper.CloudOSRI;

namespace WinIso2Usb.Utils.ExcaliburUtils
{
    /// <summary>
    /// Checks of the Excalibur bundle download: which lists give its files, and the settings and OSRI manifest files
    /// that the download fetches first (their signature is checked).
    /// </summary>
    public static class ExcalDownloadCheck
    {
        private static readonly Dictionary<string, ExcalFileType> GroupTypes = new Dictionary<string, ExcalFileType>
        {
            { CloudOsriConstant.NodeTagSosSet, ExcalFileType.ServiceOS }, { CloudOsriConstant.NodeTagDrvs, ExcalFileType.Drivers },
            { CloudOsriConstant.NodeTagImages, ExcalFileType.Images }, { CloudOsriConstant.NodeTagApps, ExcalFileType.Apps },
            { CloudOsriConstant.NodeTagConifigSet, ExcalFileType.Configs }
        };

        /// <summary>True when the files come from the support API's lists (ExcalDownloadSettings), false when from the OSRI manifest.</summary>
        public static bool CheckEsupport()
        {
            return Singleton<ExcalSystemInfo>.Instance.ExcaliburDownloadStyle == ExcalSystemInfo.ExcalDownloadStyle.Esupport;
        }

        /// <summary>
        /// Loads the downloaded sys_settings_sos.xml as the settings in force (e.g. sos.drivers.exclude). Null when it
        /// can't be read; else the group of the files it adds to the bundle, none: the manifest lists them.
        /// </summary>
        public static ExcalDownloadSourceGroup CheckOsriSysSettings(string sysSettingsFile)
        {
            if (!UpdateChecker.verifyManifest(sysSettingsFile, false))
            {
                return null;
            }

            SysSosSettingsParser.ReSetFile(sysSettingsFile);
            SysSosSettingsParser.GetInstace().Reload();
            return new ExcalDownloadSourceGroup(ExcalFileType.SysSetting);
        }

        /// <summary>The file list of the OSRI manifest, or null when it can't be read or has no &lt;system&gt;.</summary>
        public static ExcalCloudOSRI.FileListInfo CheckOsriManifest(string manifestFile)
        {
            XmlNode content = UpdateChecker.GetSignedManifestContentNode(manifestFile, false, false);
            return content != null && ExcalCloudOSRI.parse(content, out ExcalCloudOSRI.FileListInfo info) ? info : null;
        }

        /// <summary>The files of the manifest's groups that the download supports (Service OS and drivers), with their URLs and local paths.</summary>
        public static ExcalDownloadInfo GenerateDownloadInfo(ExcalCloudOSRI.FileListInfo osimage)
        {
            var info = new ExcalDownloadInfo();
            foreach (var group in osimage.GroupInfo.Where(g => GroupTypes.ContainsKey(g.Group)))
            {
                ExcalFileType type = GroupTypes[group.Group];
                var files = group.FileList
                    .Select(file => new { file, url = ExcalDownloadSettings.GenerateDownloadUrl(type, file.Url) })
                    .Where(f => !string.IsNullOrEmpty(f.url))
                    .Select(f => new ExcalSourceFileInfo(f.url, ExcalDownloadSettings.GenDownloadFullPath(type, f.url), f.file.AttrList, type))
                    .ToList();
                if (files.Count > 0)
                {
                    info.GroupList.Add(new ExcalDownloadSourceGroup(type, files));
                }
            }

            return info;
        }
    }
}
