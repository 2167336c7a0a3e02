/*
 * Turns a driver bundle XML file into a flat list of Platform records. Parse checks the path and
 * loads the first component element, then GetPlatforms hands each version child to ParseVersion.
 * ParseVersion reads the revision attribute, the url text with its sha256 attribute and the
 * category, then emits one Platform for each ID that GetPlatformIDs finds under platforms. A
 * version with an unreadable revision or no platform IDs contributes nothing, and exceptions are
 * logged rather than thrown.
 */
using DorviNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using excaliburehelper;
using utilities;
using static xmlhelper.SOSRelException;

namespace excaliburehelper
{
    public class DriverBundle
    {
        #region Tag
        private const string Root_Component = "component";
        private const string Node_Version = "version";
        private const string Node_Platforms = "platforms";
        private const string Node_Platform = "platform";
        private const string Node_Category = "category";
        private const string Node_URL = "url";
        private const string Attr_Revision = "revision";
        private const string Attr_Sha256 = "sha256";
        #endregion

        /// <summary>
        /// Returns null for a blank name, a missing file or no component element; otherwise it
        /// returns the list from GetPlatforms, which can be empty.
        /// </summary>
        public static List<Platform> Parse(string fileName)
        {
            if(string.IsNullOrWhiteSpace(fileName))
            {
                LogWrapper.Logger.Warn("DriverBundle Parse, fileName is null!");
                return null;
            }

            if(!File.Exists(fileName))
            {
                LogWrapper.Logger.Warn("DriverBundle Parse, fileName doesn't exist!");
                return null;
            }

            XmlNode rootNode = GetRootNode(fileName, Root_Component);
            if(rootNode == null)
            {
                return null;
            }

            return GetPlatforms(rootNode);
        }

        /// <summary>
        /// Loads the whole file and returns the first rootName element found anywhere in it; a load
        /// error or a missing element is logged and gives null.
        /// </summary>
        private static XmlNode GetRootNode(string fileName, string rootName)
        {
            if (!File.Exists(fileName))
            {
                LogWrapper.Logger.Warn("DriverBundle GetRootNode, fileName doesn't exist!");
                return null;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                XmlNodeList xlist = doc.GetElementsByTagName(rootName);
                if (xlist == null || (xlist != null && xlist.Count <= 0))
                {
                    LogWrapper.Logger.Warn("DriverBundle GetRootNode, root is empty!");
                    return null;
                }
                else
                {
                    return xlist[0];
                }
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error("DriverBundle GetRootNode, exception is " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Collects the platform texts under the platforms child, trimmed and uppercased, and drops
        /// blank ones; e.g. " ab12 " becomes "AB12".
        /// </summary>
        private static List<string> GetPlatformIDs(XmlNode node)
        {
            if (node == null)
            {
                LogWrapper.Logger.Warn("DriverBundle GetPlatformID, node is null!");
                return null;
            }

            XmlNodeList ndList = utilities.Utils.SelectNodes(utilities.Utils.SelectSingleNode(node, Node_Platforms), Node_Platform);
            if (ndList == null)
            {
                LogWrapper.Logger.Warn("DriverBundle GetPlatformID, platforms is empty!");
                return null;
            }

            List<string> listBiosIDs = new List<string>();

            try
            {
                foreach (XmlNode ndPlatform in ndList)
            {
                var biosId = ndPlatform.InnerText?.Trim().ToUpper();
                if (!string.IsNullOrWhiteSpace(biosId))
                {
                        listBiosIDs.Add(biosId);
                    }
                }
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error("DriverBundle GetPlatformIDs, exception is " + ex.ToString());
            }

            return listBiosIDs;
        }

        /// <summary>
        /// Expands one version into one Platform per platform ID, all sharing the same revision,
        /// category, url and sha256. E.g. revision="7" with platforms x1 and X2 gives two records,
        /// BiosID X1 and X2, both with Revision 7.
        /// </summary>
        private static List<Platform> ParseVersion(XmlNode node)
        {
            List<Platform> list = new List<Platform>();
            List<string> listBios = null;
            uint revision = 0;
            string category = string.Empty;
            string url = string.Empty;
            string sha256 = string.Empty;

            // A missing attribute passes null to TryParse, which fails, so versions without a
            // valid unsigned revision are skipped; negative or non-numeric values fail the same
            // way.
            if (!uint.TryParse(node.Attributes[Attr_Revision]?.Value?.Trim(), out revision))
            {
                LogWrapper.Logger.Error("DriverBundle ParseVersion, revision get failed!");
                return null;
            }

            //获取URL
            try
            {
                // A missing url element leaves url and sha256 null rather than empty, and category
                // is lowercased; none of these stops the record from being built.
                var urlNode = utilities.Utils.SelectSingleNode(node, Node_URL);
                url = urlNode?.InnerText?.Trim();
                sha256 = urlNode?.Attributes[Attr_Sha256]?.Value?.Trim();
                //获取Category
                category = utilities.Utils.SelectSingleNode(node, Node_Category)?.InnerText?.Trim()?.ToLower();
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error("DriverBundle ParseVersion of urlNode, exception is " + ex.ToString());
                return null;
            }

            listBios = GetPlatformIDs(node);
            // Versions with no platform IDs return null, so GetPlatforms skips them.
            if(listBios == null || !listBios.Any())
            {
                LogWrapper.Logger.Warn("DriverBundle ParseVersion, platformIDs is empty!");
                return null;
            }


            try
            {
                foreach(var bios in listBios)
            {
                list.Add(new Platform
                {
                        BiosID = bios,
                    Revision = revision,
                    Category = category,
                    URL = url,
                    Sha256 = sha256
                });
            }
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error("DriverBundle ParseVersion, exception is " + ex.ToString());
            }
           
            return list;
        }

        /// <summary>
        /// Concatenates the records of every version child; a version that ParseVersion rejects is
        /// left out.
        /// </summary>
        private static List<Platform> GetPlatforms(XmlNode node)
        {
            if (node == null)
            {
                LogWrapper.Logger.Warn("DriverBundle GetPlatforms, node is null!");
                return null;
            }

            XmlNodeList ndList = utilities.Utils.SelectNodes(node, Node_Version);
            if (ndList == null)
            {
                LogWrapper.Logger.Warn("DriverBundle GetPlatforms, versions is null!");
                return null;
            }

            List<Platform> list = new List<Platform>();
            try
            {
                foreach (XmlNode ndVersion in ndList)
            {
                List<Platform> platforms = ParseVersion(ndVersion);
                if (platforms != null)
                {
                    list.AddRange(platforms);
                }
            }
            }
            catch(Exception ex)
            {
                LogWrapper.Logger.Error("DriverBundle GetPlatforms, exception is " + ex.ToString());
            }
            
            return list;
        }

    }

}
