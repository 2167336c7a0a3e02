/*
 * Reads a platforms XML file into a PlatformListInfo. For each platform it records the id,
 * description, alias ids, whether plugin and OSRI launch are enabled with their wave numbers, the
 * partition layout, and a media key built from USB and DVD support. ParseFile loads the root
 * "platforms" element through GetRootNode. It then reads the per-wave language lists and the OSRI
 * wave list under "launch", and the platform entries, with separate private helpers. Missing or
 * malformed parts mostly turn into null or empty values rather than errors. The file also defines
 * language prefix filters, a single one and an OR-combination of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using utilities;
using xmlhelper;

namespace xmlhelper
{
    /// <summary>
    /// Matches a language tag against one prefix. The parameterless constructor leaves the prefix
    /// null, so such a filter never qualifies anything.
    /// </summary>
    public class SupportedLangFilter
    {
        protected string _lang = string.Empty;
        public SupportedLangFilter(string lang)
        {
            _lang = lang;
        }
        public SupportedLangFilter()
        {
            _lang = null;
        }
        public virtual bool Qualify(string lang)
        {
            if (string.IsNullOrEmpty(_lang) || string.IsNullOrEmpty(lang))
            {
                return false;
            }
            // Case-insensitive prefix test: a filter for "en" accepts "en-US" and "EN", but
            // rejects "eng" only if it does not start with "en" (it does, so it is accepted too).
            // A null or empty value on either side returns false.
            return lang.StartsWith(_lang, StringComparison.OrdinalIgnoreCase);
        }
    }
    /// <summary>
    /// Composite filter that qualifies a language if any added filter does. Its own inherited
    /// prefix is never set and is not consulted.
    /// </summary>
    class LangFilters : SupportedLangFilter
    {
        protected List<SupportedLangFilter> _filters;

        public void Add(SupportedLangFilter filter)
        {
            if (_filters == null)
            {
                _filters = new List<SupportedLangFilter>();
            }
            _filters.Add(filter);
        }
        public override bool Qualify(string lang)
        {
            // With no filters added, every language is rejected.
            if (_filters == null)
                return false;

            foreach (SupportedLangFilter filter in _filters)
            {
                if (filter.Qualify(lang))
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// One platform entry as parsed by SupportedPlatforms.GetPlatformList. The wave and alias lists
    /// may be null when the XML gives no values.
    /// </summary>
    public class PlatformInfo
    {
        public string BiosId;
        public string PhId;
        public string Description;
        public bool IsSupportPlugin;
        public List<int> PluginWaveList;
        public bool IsSupportOsri;
        public List<int> OsriWaveList;
        public List<string> AliasIdList;
        public string PartitionLayout;
        public string MediaKey;
        public PlatformInfo(
            string Id,
            bool isSupportPlugin,
            bool isSupportOsri,
            string partionlayout)
        {
            BiosId = Id;
            IsSupportPlugin = isSupportPlugin;
            IsSupportOsri = isSupportOsri;
            PartitionLayout = partionlayout;
        }
    }

    public class WaveLanguageListItem
    {
        public List<string> LanguageList;
        /// <summary>
        /// -1 marks an item whose number was not given; the constructor always overwrites it.
        /// </summary>
        public int Number = -1;
        public WaveLanguageListItem(int num, List<string> lanList)
        {
            Number = num;
            LanguageList = lanList;
        }
    }
    public class PlatformListInfo
    {
        public List<PlatformInfo> PlatformList;
        public List<WaveLanguageListItem> WaveLanguageList;
        public List<int> OsriWaveList;
    }
    public class SupportedPlatforms
    {
        #region XML configuration
        private const string NodeRootName = "platforms";
        private const string NodePlatformName = "platform";
        private const string AttrPlatformIdName = "id";
        private const string AttrPhIdName = "phid";
        private const string AttrPlaformDescname = "description";
        private const string NodeAliasName = "alias";
        private const string NodePluginSupportName = "pluginsupport";
        private const string NodeOsriSupportName = "osrisupport";
        private const string NodeMediaKeyName = "mediakey";
        private const string NodeAliasIdName = "alternateid";
        private const string AttrLauchName = "launch";
        private const string NodeLanguageName = "language";
        private const string NodeWaveName = "wave";
        private const string NodeUsbName = "usb";
        private const string NodeDvdName = "dvd";
        private const string NodeLauchName = "launch";
        private const string NodePluginWavesName = "pluginwaves";
        private const string AttrWaveName = "wave";
        private const string AttrsupportedName = "supported";
        private const string NodeLaunchWaveName = "launchwave";
        private const string NodeOsriWavesName = "osriwaves";
        private const string PartionLayoutName = "partionlayout";

        /// <summary>
        /// Returned when an OSRI-enabled platform has no partionlayout element at all.
        /// </summary>
        private const string DefaultPartionlayoutPath = "config/partition_schema_manifest.xml";
        #endregion
        #region private methods
        /// <summary>
        /// Returns the first element named rootName in the file. It returns null when the file is
        /// missing, when the reader cannot be created, when no such element exists, or when loading
        /// throws; the exception is logged.
        /// </summary>
        private static XmlNode GetRootNode(string fileName, string rootName)
        {
            XmlNode rootNode = null;
            if (!File.Exists(fileName)) return null;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Loading goes through a reader from utilities.XMLHelper, with the document's
                // resolver cleared, instead of loading the path directly.
                xmlDoc.XmlResolver = null;
                using (XmlReader reader = utilities.XMLHelper.DisableExternalEntityExpansion(ref xmlDoc, fileName))
                {
                    if (reader == null)
                    {
                        LogWrapper.Logger.Error(string.Format("SupportedPlatforms get rootName error: xmlreader is null,Load file {0} failed", fileName));
                        return rootNode;
                    }
                    xmlDoc.Load(reader);
                    // The XmlNodeList indexer returns null for an index out of range, so a
                    // document with no matching element gives null here rather than throwing.
                    rootNode =  xmlDoc.GetElementsByTagName(rootName)[0];
                }              
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error("SupportedPlatforms get rootName error: " + e);
                rootNode = null;
            }
            return rootNode;
        }
        /// <summary>
        /// Builds one WaveLanguageListItem per launch/pluginwaves/launchwave element. Its wave
        /// attribute gives the number and its language children give the list. It returns an empty
        /// list, never null, when any of these levels is missing.
        /// </summary>
        private static List<WaveLanguageListItem> GetLanguageList(XmlNode baseNode)
        {
            List<WaveLanguageListItem> list = new List<WaveLanguageListItem>();
            if (baseNode == null) return list;
            XmlNode node = Utils.SelectSingleNode(baseNode, NodeLauchName);
            if (node == null) return list;
            XmlNode pluginNode = Utils.SelectSingleNode(node, NodePluginWavesName);
            //only launch
            if (pluginNode != null)
            {
                XmlNodeList lnodes = Utils.SelectNodes(pluginNode, NodeLaunchWaveName);
                if (lnodes != null)
                {
                    list = new List<WaveLanguageListItem>();
                    int number = 0;
                    foreach (XmlNode lnode in lnodes)
                    {
                        List<string> langlist = new List<string>();
                        // Waves whose attribute is not an integer are dropped entirely. A valid
                        // wave with no non-blank languages is still added, with an empty list.
                        if (Int32.TryParse(lnode.Attributes[AttrWaveName].Value?.Trim(), out number))
                        {
                            XmlNodeList lannodes = Utils.SelectNodes(lnode, NodeLanguageName);
                            if (lannodes != null)
                            {
                                foreach (XmlNode lannode in lannodes)
                                {
                                    string lan = lannode.InnerText?.Trim();
                                    if (!string.IsNullOrEmpty(lan))
                                    {
                                        langlist.Add(lan);
                                    }
                                }
                            }
                            list.Add(new WaveLanguageListItem(number, langlist));
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Collects integer wave attributes from launch/osriwaves/launchwave. Unlike
        /// GetLanguageList, it returns null when the base or launch node is missing, but an empty
        /// list when only osriwaves is absent.
        /// </summary>
        private static List<int> GetOsriLaunchWaveList(XmlNode baseNode)
        {
            List<int> list = new List<int>();
            if (baseNode == null) return null;
            XmlNode node = Utils.SelectSingleNode(baseNode, NodeLauchName);
            if (node == null) return null;
            XmlNode osriNode = Utils.SelectSingleNode(node, NodeOsriWavesName);
            if (osriNode != null)
            {
                XmlNodeList lnodes = Utils.SelectNodes(osriNode, NodeLaunchWaveName);
                if(lnodes != null)
                {
                    int number = 0;
                    foreach (XmlNode lnode in lnodes)
                    {
                        // The null-conditional means a missing wave attribute just fails TryParse
                        // and the entry is skipped.
                        if (Int32.TryParse(lnode.Attributes[AttrWaveName]?.Value, out number))
                        {
                            list.Add(number);
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Returns null when there is no alias element; otherwise it returns the trimmed, non-blank
        /// alternateid texts, which may be an empty list.
        /// </summary>
        private static List<string> GetAliasIdList(XmlNode baseNode)
        {
            List<string> list = null;
            if (baseNode == null) return null;
            XmlNode anode = Utils.SelectSingleNode(baseNode, NodeAliasName);
            if (anode == null) return null;
            list = new List<string>();
            XmlNodeList idnodes = Utils.SelectNodes(anode, NodeAliasIdName);
            if (idnodes != null)
            {
                string id = null;
                foreach (XmlNode idnode in idnodes)
                {
                    id = idnode.InnerText?.Trim();
                    if (!string.IsNullOrEmpty(id))
                    {
                        list.Add(id);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Reads integer texts of the wave children. It returns null when there are no wave
        /// children; entries that do not parse are skipped. For example,
        /// &lt;wave&gt;3&lt;/wave&gt;&lt;wave&gt;x&lt;/wave&gt; gives [3].
        /// </summary>
        private static List<int> GetWaveList(XmlNode baseNode)
        {
            List<int> list = null;
            if (baseNode != null)
            {
                XmlNodeList lnodes = Utils.SelectNodes(baseNode, NodeWaveName);
                if (lnodes != null && lnodes.Count > 0)
                {
                    list = new List<int>();
                    int number = 0;
                    foreach (XmlNode lnode in lnodes)
                    {
                        if (Int32.TryParse(lnode.InnerText?.Trim(), out number))
                        {
                            list.Add(number);
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case and yields false for anything else,
        /// so a missing usb node, a missing attribute or a value like "yes" all count as
        /// unsupported.
        /// </summary>
        private static bool GetIsUsbSupported(XmlNode mediaKeyNode)
        {
            bool isSupported = false;
            if (mediaKeyNode != null)
            {
                XmlNode usbNode = Utils.SelectSingleNode(mediaKeyNode, NodeUsbName);
                if (usbNode != null)
                {
                    bool.TryParse(
                        usbNode.Attributes[AttrsupportedName]?.Value,
                        out isSupported);
                }
            }
            return isSupported;
        }
        private static bool GetIsDvdSupported(XmlNode mediaKeyNode)
        {
            bool isSupported = false;
            if (mediaKeyNode != null)
            {
                XmlNode dvdNode = Utils.SelectSingleNode(mediaKeyNode, NodeDvdName);
                if (dvdNode != null)
                {
                    bool.TryParse(
                        dvdNode.Attributes[AttrsupportedName]?.Value,
                        out isSupported);
                }
            }
            return isSupported;
        }
        /// <summary>
        /// Builds a PlatformInfo for every platform element with a non-blank id; entries without an
        /// id are skipped silently. The loop variables are declared once and the per-platform ones
        /// are reset at the top of each pass, so one platform's values do not leak into the next.
        /// </summary>
        private static List<PlatformInfo> GetPlatformList(XmlNode rootNode)
        {
            List<PlatformInfo> list = null;
            if (rootNode == null) return null;
            XmlNodeList lnodes = Utils.SelectNodes(rootNode, NodePlatformName);
            if (lnodes == null) return null;
            string id = null;
            string phId = null;
            string desc = null;
            bool isPluginSupported = false;
            bool isUsbSupported = false;
            bool isDvdSupported = false;
            List<int> pluginWaveList = null;
            List<int> osriWaveList = null;
            bool isOsriSupported = false;
            XmlAttribute attrlaunch = null;
            string layout = null;
            list = new List<PlatformInfo>();

            foreach (XmlNode lnode in lnodes)
            {
                isPluginSupported = false;
                pluginWaveList = null;
                isOsriSupported = false;
                osriWaveList = null;
                layout = null;
                id = lnode.Attributes[AttrPlatformIdName]?.Value?.Trim();
                phId = lnode.Attributes[AttrPhIdName]?.Value?.Trim();
                desc = lnode.Attributes[AttrPlaformDescname]?.Value?.Trim();
                if (!string.IsNullOrEmpty(id))
                {
                    //PluignSupport
                    XmlNode node = Utils.SelectSingleNode(lnode, NodePluginSupportName);
                    if (node != null)
                    {
                        attrlaunch = node.Attributes[AttrLauchName];
                        if (attrlaunch != null)
                        {
                            // Wave numbers are read only when launch parses as true; otherwise
                            // PluginWaveList stays null.
                            bool.TryParse(attrlaunch.Value?.Trim(), out isPluginSupported);
                            if (isPluginSupported)
                            {
                                pluginWaveList = GetWaveList(node);
                            }
                        }
                    }
                    XmlNode onode = Utils.SelectSingleNode(lnode, NodeOsriSupportName);
                    if (onode != null)
                    {
                        attrlaunch = onode.Attributes[AttrLauchName];
                        if (attrlaunch != null)
                        {
                            bool.TryParse(attrlaunch.Value?.Trim(), out isOsriSupported);
                            if (isOsriSupported)
                            {
                                osriWaveList = GetWaveList(onode);
                                // The layout is read only for OSRI-enabled platforms, so every
                                // other platform gets a null PartitionLayout.
                                layout = GetPartitionLayout(onode);
                            }
                        }
                    }

                    //MediaKey
                    node = Utils.SelectSingleNode(lnode, NodeMediaKeyName);
                    string mediaKey = null;
                    if (node != null)
                    {
                        isUsbSupported = GetIsUsbSupported(node);
                        isDvdSupported = GetIsDvdSupported(node);
                        // Truth table: USB and DVD give ALL, neither gives NONE, and exactly one
                        // gives USB or DVD. The usb and dvd flags are assigned only inside this
                        // branch and read only here, so leftovers from an earlier platform do not
                        // matter.
                        if (isUsbSupported && isDvdSupported)
                        {
                            mediaKey = MediaKey.ALL.ToString();
                        }
                        else if (!isUsbSupported && !isDvdSupported)
                        {
                            mediaKey = MediaKey.NONE.ToString();
                        }
                        else
                        {
                            mediaKey = isUsbSupported ? MediaKey.USB.ToString() : MediaKey.DVD.ToString();
                        }
                    }
                    // PhId and Description default to empty strings, and MediaKey defaults to NONE
                    // when there is no mediakey element.
                    PlatformInfo info = new PlatformInfo(id, isPluginSupported, isOsriSupported, layout)
                    {
                        PhId = phId ?? string.Empty,
                        Description = desc ?? string.Empty,
                        MediaKey = mediaKey ?? MediaKey.NONE.ToString()
                    };                    

                    List<string> aliasIdlList = GetAliasIdList(lnode);
                    // An alias element with no usable ids leaves AliasIdList null rather than
                    // empty.
                    if (aliasIdlList != null && aliasIdlList.Any())
                    {
                        info.AliasIdList = aliasIdlList;
                    }
                    info.PluginWaveList = pluginWaveList;
                    info.OsriWaveList = osriWaveList;
                    list.Add(info);
                }
            }

            return list;
        }
        /// <summary>
        /// Three outcomes: no partionlayout child gives the default manifest path; a child with
        /// blank text gives null; otherwise it gives the trimmed text. A null baseNode also gives
        /// null.
        /// </summary>
        private static string GetPartitionLayout(XmlNode baseNode)
        {
            if (baseNode != null)
            {
                var layoutNode = Utils.SelectSingleNode(baseNode, PartionLayoutName);
                if (layoutNode != null)
                {
                    string plName = layoutNode.InnerText?.Trim();
                    if (!string.IsNullOrWhiteSpace(plName))
                    {
                        return plName;
                    }
                }
                else
                {
                    return DefaultPartionlayoutPath;
                }
            }
            return null;
        }
        #endregion

        #region public methods
        /*<platforms>
              <platform id="03BB"/>
              <platform id="03BE">
                <alias><alternateid>03BF</alternateid></alias>
              </platform>
            </platforms>*/
        public static PlatformListInfo ParseFile(string fileName)
        {
            // The result is null when the file or root is missing, when no platform has an id, or
            // when any helper throws; exceptions are logged as fatal. The language and OSRI lists
            // are attached only if at least one platform was parsed.
            PlatformListInfo info = null;
            try
            {
                XmlNode baseNode = SupportedPlatforms.GetRootNode(fileName, NodeRootName);
                if (baseNode != null)
                {
                    List<WaveLanguageListItem> lanList = GetLanguageList(baseNode);
                    List<int> osriWaveList = GetOsriLaunchWaveList(baseNode);
                    List<PlatformInfo> plaformList = GetPlatformList(baseNode);
                    if (plaformList != null && plaformList.Any())
                    {
                        info = new PlatformListInfo();
                        info.WaveLanguageList = lanList;
                        info.PlatformList = plaformList;
                        info.OsriWaveList = osriWaveList;
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Fatal("Exception ParseFile:" + e);
                info = null;
            }
            return info;
        }
        #endregion
    }
}
