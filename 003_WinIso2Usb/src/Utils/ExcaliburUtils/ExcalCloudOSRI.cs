using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace WinIso2Usb.Utils.ExcaliburUtils
{
    /// <summary>
    /// The file list of an OSRI manifest (osri_manifest-&lt;biosid&gt;.xml): under &lt;system&gt;, groups such as
    /// &lt;serviceos&gt;&lt;sospart sha256=".."&gt;url&lt;/sospart&gt;&lt;/serviceos&gt; and &lt;drivers&gt;&lt;driver category=".."&gt;url&lt;/driver&gt;&lt;/drivers&gt;.
    /// </summary>
    public static class ExcalCloudOSRI
    {
        private static readonly Dictionary<string, string> Groups = new Dictionary<string, string>
        {
            { "images", "image" }, { "drivers", "driver" }, { "apps", "app" }, { "configs", "config" }, { "serviceos", "sospart" }, { "winresets", "winre" }
        };

        public class CloudFileInfo
        {
            public string NodeName;
            public Dictionary<string, string> AttrList;
            public string Url;
        }

        public class GroupInfo
        {
            public string Group;
            public List<CloudFileInfo> FileList = new List<CloudFileInfo>();
        }

        public class FileListInfo
        {
            public List<GroupInfo> GroupInfo = new List<GroupInfo>();
        }

        /// <summary>Reads the groups below rootNode's &lt;system&gt; element; false when there is none.</summary>
        public static bool parse(XmlNode rootNode, out FileListInfo infos)
        {
            infos = new FileListInfo();
            XmlNode system = rootNode?.SelectSingleNode("*[local-name()='system']");
            if (system == null)
            {
                LogWrapper.Logger.Error("failed to find root node system");
                return false;
            }

            foreach (KeyValuePair<string, string> group in Groups)
            {
                var info = new GroupInfo { Group = group.Key };
                foreach (XmlNode file in system.SelectNodes("*[local-name()='" + group.Key + "']/*[local-name()='" + group.Value + "']"))
                {
                    string url = file.InnerText?.Trim();
                    if (!string.IsNullOrEmpty(url))
                    {
                        info.FileList.Add(new CloudFileInfo
                        {
                            NodeName = group.Value,
                            Url = url,
                            AttrList = file.Attributes.Cast<XmlAttribute>().GroupBy(a => a.Name).ToDictionary(a => a.Key, a => a.First().Value)
                        });
                    }
                }

                if (info.FileList.Any())
                {
                    infos.GroupInfo.Add(info);
                }
            }

            return true;
        }
    }
}
