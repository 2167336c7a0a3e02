/*
 * Reads and writes XML manifest fragments that describe files to fetch, deletions, registry edits,
 * installer programs, supported locales and a post-install tool. Each node is turned into an info
 * object such as FullFileInfo, DeleteNodeInfo, RegistryChangeInfo or ProgramInfo, and several of
 * these can also be built back into an XElement. FileNodeConfig.Parse drives file lists: it
 * selects matching nodes under a partition root and passes each one to an IFileInfoParser.
 * LeafFileNodeConfig handles plain file nodes; WinInstallerNodeConfig handles installer nodes and
 * reuses ProgramNodeConfig, LeafFileNodeConfig and, for its package list, FileNodeConfig again.
 * PostInstallConfig loads platform-specific settings from a signed manifest, then checks expiry
 * and a persisted run count before it launches its tool.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using utilities;
using Microsoft.Win32;


namespace xmlhelper
{
    public class Common
    {
        /// <summary>
        /// Value that Parse stores as the OS version of a file node when the node has no ifos
        /// attribute.
        /// </summary>
        public const string DefaultBuildBranch = "any";

        // Parse file node configuration which only includes one file, such as file list in
        // each installer node
        public class LeafFileNodeConfig : IFileInfoParser
        {
            private const string NodeTag_fileNode = "filenode"; // simple file node
            private const string NodeTag_File_TargetPath = "target_path";
            private const string NodeTag_File_MD5 = "md5";
            private const string NodeTag_File_URL = "url";
            private const string NodeTag_File_SIZE = "size";
            private const string NodeTag_File_container = "container";
            private const string NodeTag_File_DriverInject = "DriverInject";
            private const string NodeTag_File_PlatformDrvInject = "PlatformDrvInject";
            /// <summary>
            /// Separator for the platform list in PlatformDrvInject; the entries are trimmed before
            /// they are compared.
            /// </summary>
            private const Char  NodeTag_Platform_Split_character = ',';
            private const string NodeAttr_File_OSVersion = "ifos";
            private const string NodeAttr_File_Use2023BootLoader = "use2023bootloader";

            /// <summary>
            /// Finds a direct filenode child of the given element and converts it with GetXmlNode.
            /// It then looks up filenode again under that XmlNode with Utils.SelectSingleNode and
            /// passes the result to Parse. The method returns false with a null fileInfo when the
            /// parent is null, the child is missing, the conversion yields null or Parse rejects
            /// the node. Otherwise it returns true.
            /// </summary>
            public static bool ParseByParentElement(XElement fileInfoParentNode, out FullFileInfo fileInfo)
            {
                fileInfo = null;

                if (fileInfoParentNode != null)
                {
                    XmlNode tempRootNode;
                    XmlNode commonFileNode;
                    XElement fileEleContainer = fileInfoParentNode.Element(NodeTag_fileNode);
                    if (fileEleContainer != null)
                    {
                        tempRootNode = fileEleContainer.GetXmlNode();
                        if (tempRootNode != null)
                        {
                            commonFileNode = Utils.SelectSingleNode(tempRootNode, NodeTag_fileNode);
                            fileInfo = Parse(commonFileNode);
                        }
                    }
                }

                return (fileInfo != null);
            }

            /// <summary>
            /// Builds a FullFileInfo from a filenode's attributes (ifos, container,
            /// use2023bootloader) and child elements (DriverInject, PlatformDrvInject, target_path,
            /// md5, url, size). It returns null for a null node. It also returns null when
            /// DriverInject is true but PlatformDrvInject is absent, and when DriverInject text is
            /// not a boolean. Any other missing child leaves its field null, and a missing size
            /// becomes 0.
            /// </summary>
            public static FullFileInfo Parse(XmlNode fileNode)
            {
                FullFileInfo fileValue = null;
                XmlNode fileNodeItem;
                // Starts true so that nodes without a DriverInject child count as supporting
                // injection. As soon as DriverInject exists, the value drops to false and becomes
                // true again only on a platform match.
                bool support_drvInject = true;
                String target_path = null;
                String md5 = null;
                String url = null;
                String containerName = "";
                string driverInjectVal = "";
                String OSversion = DefaultBuildBranch;
                Boolean DdmInjectFlag = false;
                // Null means the attribute was absent, which callers can tell apart from an
                // explicit false.
                bool? Use2023BootLoader = null;

                if (fileNode != null)
                {
                    XmlAttribute nodeFileAttr = fileNode.Attributes[NodeAttr_File_OSVersion];
                    if (nodeFileAttr != null)
                    {
                        OSversion = nodeFileAttr.Value;
                        if (OSversion == null) OSversion = String.Empty;
                    }

                    XmlAttribute container = fileNode.Attributes[NodeTag_File_container];
                    if (container != null)
                    {
                        containerName = container.Value;
                        LogWrapper.Logger.Info("container :" + containerName);
                    }

                    nodeFileAttr = fileNode.Attributes[NodeAttr_File_Use2023BootLoader];
                    // Boolean.Parse accepts "true" or "false" in any case, with surrounding
                    // whitespace. Any other text throws FormatException, and because this line
                    // sits outside the try below, the exception reaches the caller instead of
                    // producing a null result.
                    Use2023BootLoader = (nodeFileAttr == null) ? (bool?)null : Boolean.Parse(nodeFileAttr.Value);

                    fileNodeItem = Utils.SelectSingleNode(fileNode, NodeTag_File_DriverInject);
                    if (fileNodeItem != null)
                    {
                        driverInjectVal = fileNodeItem.InnerText;
                        support_drvInject = false;

                        try
                        {
                            // Text such as "yes" or "1" makes Boolean.Parse throw. The catch below
                            // then logs the error and rejects the whole file node with null.
                            if (Boolean.Parse(driverInjectVal))
                            {
                                // Set before the platform check and cleared again further down
                                // when the current platform is not in the list.
                                DdmInjectFlag = true;
                                fileNodeItem = Utils.SelectSingleNode(fileNode, NodeTag_File_PlatformDrvInject);
                                if (fileNodeItem != null)
                                {
                                    String platformsDrvInject = fileNodeItem.InnerText;
                                    // Example: PlatformDrvInject "AB1, ab2" with platform ID "AB2"
                                    // splits into "AB1" and " ab2". Trimming and the
                                    // case-insensitive comparison make the second entry match, so
                                    // both flags end up true. The loop does not break, so
                                    // duplicate entries do no harm.
                                    String platformId = SMbios_utils.getPlatformID();
                                    String[] PlatformDrvInjArr = platformsDrvInject.Split(NodeTag_Platform_Split_character);

                                    LogWrapper.Logger.Info("platform ID is" + platformId);
                                    foreach (String item in PlatformDrvInjArr)
                                    {
                                        if (item.Trim().Equals(platformId, StringComparison.OrdinalIgnoreCase))
                                        {
                                            support_drvInject = true;
                                        }
                                    }

                                    if (!support_drvInject)
                                    {
                                        DdmInjectFlag = false;
                                        LogWrapper.Logger.Info(platformId + " is not support driver inject.");
                                    }
                                }
                                else
                                {
                                    LogWrapper.Logger.Error("platform node is not exist");
                                    // A true DriverInject without a platform list rejects the node
                                    // outright. A false DriverInject only logs, leaves both
                                    // injection flags false and lets parsing continue.
                                    return null;
                                }
                            }
                            else
                            {
                                // Reached for DriverInject "false": DdmInjectFlag stays false and
                                // support_drvInject stays false, and the file is still built.
                                LogWrapper.Logger.Error("support driver inject not true.");
                            }
                        }
                        catch(Exception e)
                        {
                            LogWrapper.Logger.Error("driver inject node parse error:" + e);
                            return null;
                        }
                    }

                    // Missing target_path, md5 or url children leave their values null in the
                    // resulting FullFileInfo.
                    fileNodeItem = Utils.SelectSingleNode(fileNode, NodeTag_File_TargetPath);
                    if (fileNodeItem != null)
                    {
                        target_path = fileNodeItem.InnerText;
                    }

                    fileNodeItem = Utils.SelectSingleNode(fileNode, NodeTag_File_MD5);
                    if (fileNodeItem != null)
                    {
                        md5 = fileNodeItem.InnerText;
                    }

                    fileNodeItem = Utils.SelectSingleNode(fileNode, NodeTag_File_URL);
                    if (fileNodeItem != null)
                    {
                        url = fileNodeItem.InnerText;
                    }

                    fileNodeItem = Utils.SelectSingleNode(fileNode, NodeTag_File_SIZE);
                    long size = 0;
                    // A size that is absent, blank or not a valid long falls through to size 0.
                    // Example: "1048576" is stored as 1048576, while "1.5MB" or "-" gives 0.
                    if ((fileNodeItem != null) && !string.IsNullOrWhiteSpace(fileNodeItem.InnerText)
                        && (long.TryParse(fileNodeItem.InnerText, out size)))
                    {
                        fileValue = new FullFileInfo(target_path, md5, url, containerName, DdmInjectFlag, support_drvInject, OSversion, size, Use2023BootLoader);
                    }
                    else
                    {
                        fileValue = new FullFileInfo(target_path, md5, url, containerName, DdmInjectFlag, support_drvInject, OSversion, 0, Use2023BootLoader);
                    }
                }

                return fileValue;
            }

            /// <summary>
            /// Instance form required by IFileInfoParser. It wraps the single result of the static
            /// Parse in a one-element list, or returns false with a null list when that Parse
            /// returned null.
            /// </summary>
            public bool Parse(XmlNode fileNode, out List<FullFileInfo> listWithOnly1File)
            {
                bool validFileFormat = false;
                FullFileInfo file = Parse(fileNode);

                if (file != null)
                {
                    listWithOnly1File = new List<FullFileInfo>();
                    listWithOnly1File.Add(file);
                    validFileFormat = true;
                }
                else
                {
                    listWithOnly1File = null;
                }

                return validFileFormat;
            } 

            // Build file node
            public static bool Build(FullFileInfo fileInfo, out XElement fileNode)
            {
                // The element is created even for a null fileInfo, so callers always get a node;
                // only the return value shows whether it was filled. Only target_path, md5, url
                // and size are written. The container, ifos, driver injection and bootloader
                // values that Parse reads are therefore not carried into the built node.
                fileNode = new XElement(NodeTag_fileNode);
                bool fileInfoValid = false;

                if (fileInfo != null)
                {
                    fileNode.Add(new XElement(NodeTag_File_TargetPath, fileInfo.TargetPath));
                    fileNode.Add(new XElement(NodeTag_File_MD5, fileInfo.MD5));
                    fileNode.Add(new XElement(NodeTag_File_URL, fileInfo.URL));
                    fileNode.Add(new XElement(NodeTag_File_SIZE, fileInfo.Size));
                    fileInfoValid = true;
                }

                return fileInfoValid;
            }
        }

        // Parse delete node configuration which includes one or more file information
        public class DeleteNodeConfig
        {
            /// <summary>
            /// Tag of the delete node element that the list Parse selects under the partition root
            /// and that Build creates.
            /// </summary>
            private const string NodeTag_DeleteNode = "deletenode"; // simple delete node
            private const string NodeTag_Partition = "partition";
            private const string NodeTag_Type = "type";
            private const string NodeTag_TargetPath = "target_path";
            private const string NodeTag_NewData = "newdata";
            private const string NOdeTag_Container = "container";
            private const string NodeTag_Mirror = "shouldmirror";
            private const string NodeTag_IfNewRelease = "ifnewrelease";

            private const string TorritixSupportVal = "TorritixSupport";
            private const string SOSWimVal = "soswim";
            /// <summary>
            /// Compared case-sensitively against the type attribute, so "RegKey" is not treated as
            /// a registry entry. Build writes this same text back.
            /// </summary>
            private const string RegTypeVal = "regkey";

            /// <summary>
            /// Builds an XPath for deletenode elements, filtered by the optional attribute name and
            /// value, with Utils.MakeupAllSubFilesXPathSearchCondition. It selects the nodes and
            /// parses each one, skipping null results. It returns null when nothing matches or
            /// SelectNodes throws. An exception while parsing a later node is logged and leaves the
            /// list holding the nodes already added.
            /// </summary>
            public static List<DeleteNodeInfo> Parse(XmlNode partitionRootNode, string attributeName, string attributeValue)
            {
                List<DeleteNodeInfo> listDelNodes = null;
                string nodePath = Utils.MakeupAllSubFilesXPathSearchCondition(partitionRootNode, NodeTag_DeleteNode, attributeName, attributeValue);

                LogWrapper.Logger.Debug("Parse delete node, node path: " + nodePath);

                try
                {
                    XmlNodeList nodeList = partitionRootNode.SelectNodes(nodePath);
                    if ((nodeList != null) && (0 < nodeList.Count))
                    {
                        LogWrapper.Logger.Debug("Delete nodes count: " + nodeList.Count.ToString());

                        listDelNodes = new List<DeleteNodeInfo>();
                        foreach (XmlNode node in nodeList)
                        {
                            DeleteNodeInfo info = Parse(node);
                            if (info != null)
                            {
                                listDelNodes.Add(info);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWrapper.Logger.Error("Parse deletenode error: " + e);
                }

                return listDelNodes;
            }

            /// <summary>
            /// Reads the partition, container, type, shouldmirror and ifnewrelease attributes, then
            /// the target_path and newdata children. It returns a DeleteNodeInfo for every non-null
            /// node, whatever is missing. An absent partition stays PartitionType.Unknown.
            /// </summary>
            public static DeleteNodeInfo Parse(XmlNode fileNode)
            {
                DeleteNodeInfo deleteNode = null;
                XmlNode nodeFileItem;
                bool isRegKey = false;
                bool isMirror = false;
                bool ifNewRelease = false;

                if (fileNode != null)
                {
                    PartitionType part = PartitionType.Unknown;
                    XmlAttribute nodeFileAttr = fileNode.Attributes[NodeTag_Partition];
                    if ((nodeFileAttr != null) && (!string.IsNullOrEmpty(nodeFileAttr.InnerText)))
                    {
                        part = Backend.convertPart(nodeFileAttr.InnerText);
                    }

                    nodeFileAttr = fileNode.Attributes[NOdeTag_Container];
                    string containerName = null;
                    if ((nodeFileAttr != null) && (!string.IsNullOrEmpty(nodeFileAttr.InnerText)))
                    {
                        containerName = nodeFileAttr.InnerText;

                        // A container on the support partition is redirected to the SOSWIM
                        // partition. Without a container the partition is kept as parsed.
                        if (part == PartitionType.TorritixSupport)
                        {
                            part = PartitionType.SOSWIM;
                        }
                    }

                    nodeFileAttr = fileNode.Attributes[NodeTag_Type];
                    if ((nodeFileAttr != null) && nodeFileAttr.InnerText.Equals(RegTypeVal))
                    {
                        isRegKey = true;
                    }

                    nodeFileAttr = fileNode.Attributes[NodeTag_Mirror];
                    // bool.TryParse accepts "True" or "false" in any case and already yields false
                    // on failure; the assignment keeps that fallback explicit. An absent attribute
                    // also leaves the flag false.
                    if ((nodeFileAttr != null) && (!(bool.TryParse(nodeFileAttr.InnerText, out isMirror))))
                    {
                        isMirror = false;
                    }

                    nodeFileAttr = fileNode.Attributes[NodeTag_IfNewRelease];
                    if ((nodeFileAttr != null) && (!(bool.TryParse(nodeFileAttr.InnerText, out ifNewRelease))))
                    {
                        ifNewRelease = false;
                    }

                    String targetPath = null;
                    nodeFileItem = Utils.SelectSingleNode(fileNode, NodeTag_TargetPath);
                    if (nodeFileItem != null)
                    {
                        targetPath = nodeFileItem.InnerText;
                    }

                    String newData = null;
                    nodeFileItem = Utils.SelectSingleNode(fileNode, NodeTag_NewData);
                    if (nodeFileItem != null)
                    {
                        newData = nodeFileItem.InnerText;
                    }

                    // A missing target_path or newdata child is passed on as null.
                    deleteNode = new DeleteNodeInfo(part, isRegKey, targetPath, newData, containerName, isMirror, ifNewRelease);
                }

                return deleteNode;
            }

            // Build deleteNode node
            public static bool Build(DeleteNodeInfo node, out XElement delNode)
            {
                // Always writes the partition (converted back to text by Backend.convertPart) and
                // writes shouldmirror and ifnewrelease as "True" or "False" via bool.ToString,
                // which the Parse above reads back with bool.TryParse. The type attribute is
                // written only for registry keys. The container is not written, so a rebuilt node
                // loses it.
                delNode = new XElement(NodeTag_DeleteNode);
                bool fileInfoValid = false;

                if (node != null)
                {
                    delNode.SetAttributeValue(NodeTag_Partition, Backend.convertPart(node.Partition));
                    delNode.SetAttributeValue(NodeTag_Mirror, node.IsMirror.ToString());
                    delNode.SetAttributeValue(NodeTag_IfNewRelease, node.IfNewRelease.ToString());
                    if (node.IsRegisterKey)
                    {
                        delNode.SetAttributeValue(NodeTag_Type, RegTypeVal);
                    }
                    
                    delNode.Add(new XElement(NodeTag_TargetPath, node.TargetPath));
                    delNode.Add(new XElement(NodeTag_NewData, node.NewData));
                    fileInfoValid = true;
                }

                return fileInfoValid;
            }

            /// <summary>
            /// Splits a full registry path into hive, key and value name. It fails when the path is
            /// null or empty, has no backslash, starts with a backslash or begins with an
            /// unrecognised hive. Hive names are matched ignoring case, and short forms such as
            /// "HKLM" are not recognised. Key and value name are assigned only on success.
            /// </summary>
            public static bool ParseRegPath(string path, ref RegistryHive hive, ref string key, ref string valName)
            {
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                int index1 = path.IndexOf('\\');
                if (index1 <= 0)
                {
                    return false;
                }

                // Assigned before the prefix is checked, so an unknown prefix returns false after
                // the caller's hive has already been set to LocalMachine.
                hive = RegistryHive.LocalMachine;
                string strHive = path.Substring(0, index1);
                if (string.Compare(strHive, "HKEY_CLASSES_ROOT", true) == 0)
                {
                    hive = RegistryHive.ClassesRoot;
                }
                else if (string.Compare(strHive, "HKEY_CURRENT_USER", true) == 0)
                {
                    hive = RegistryHive.CurrentUser;
                }
                else if (string.Compare(strHive, "HKEY_USERS", true) == 0)
                {
                    hive = RegistryHive.Users;
                }
                else if (string.Compare(strHive, "HKEY_CURRENT_CONFIG", true) == 0)
                {
                    hive = RegistryHive.CurrentConfig;
                }
                else if (string.Compare(strHive, "HKEY_LOCAL_MACHINE", true) == 0)
                {
                    hive = RegistryHive.LocalMachine;
                }
                else
                {
                    return false;
                }

                // Example: "HKEY_LOCAL_MACHINE\Software\Foo\Val" gives index1 18 and index2 31, so
                // valName is "Val" and key is Substring(19, 13), "Software\Foo\", which keeps the
                // trailing backslash. With a single backslash, as in "HKEY_USERS\Val", both
                // indexes are 10 and key becomes the empty string.
                int index2 = path.LastIndexOf('\\');
                valName = path.Substring(index2 + 1);
                key = path.Substring(index1 + 1, index2 - index1);
                return true;
            }
        };

        // Parse registryChange node configuration
        public class RegistryChangeConfig
        {
            /// <summary>
            /// Registry changes nest as registryChange, then target, then action, then object. Each
            /// level is parsed by its own method below.
            /// </summary>
            private const string NodeTag_registryChange = "registryChange";
            private const string NodeTag_target = "target";
            private const string NodeTag_action = "action";
            private const string NodeTag_object = "object";

            private const string NodeTag_Partition = "partition";

            // registryChange
            // target
            private const string NodeTag_TargetHive = "hive";
            private const string NodeTag_TargetPath = "path";
            //action
            private const string NodeTag_ActionName = "name";
            //object
            private const string NodeTag_ObjectType = "type";
            /// <summary>
            /// Uses the same "name" text as NodeTag_ActionName, but an action reads it as an
            /// attribute while an object reads it as a child element.
            /// </summary>
            private const string NodeTag_ObjectName = "name";
            private const string NodeTag_ObjectKind = "kind";
            private const string NodeTag_ObjectValue = "value";
            private const string NodeTag_ObjectOldName = "name_old";

            private const string NodeTag_Container = "container";

            private const string TorritixSupportVal = "TorritixSupport";
            private const string SOSWimVal = "soswim";

            /// <summary>
            /// Same pattern as the delete node list: registryChange elements are selected through
            /// the shared XPath helper, null results are skipped, and exceptions are logged. It
            /// returns null when nothing matches or selection fails, and a partly filled list when
            /// a later node throws.
            /// </summary>
            public static List<RegistryChangeInfo> Parse(XmlNode partitionRootNode, string attributeName, string attributeValue)
            {
                List<RegistryChangeInfo> listRegChagnes = null;
                string nodePath = Utils.MakeupAllSubFilesXPathSearchCondition(partitionRootNode, NodeTag_registryChange, attributeName, attributeValue);

                LogWrapper.Logger.Debug("Parse registry change node, node path: " + nodePath);

                try
                {
                    XmlNodeList nodeList = partitionRootNode.SelectNodes(nodePath);
                    if ((nodeList != null) && (0 < nodeList.Count))
                    {
                        LogWrapper.Logger.Debug("registry change nodes count: " + nodeList.Count.ToString());

                        listRegChagnes = new List<RegistryChangeInfo>();
                        foreach (XmlNode node in nodeList)
                        {
                            RegistryChangeInfo info = Parse(node);
                            if (info != null)
                            {
                                listRegChagnes.Add(info);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogWrapper.Logger.Error("Parse registryChange error: " + e);
                }

                return listRegChagnes;
            }

            /// <summary>
            /// Reads the partition and container the same way as a delete node, including the
            /// support-to-SOSWIM remap when a container is set. It then collects every target
            /// descendant. A RegistryChangeInfo is returned even with zero targets, and target
            /// parsing errors are logged while the targets already added are kept.
            /// </summary>
            public static RegistryChangeInfo Parse(XmlNode fileNode)
            {
                RegistryChangeInfo registryChangeNode = null;
                List<TargetInfo> targetInfos = new List<TargetInfo>();

                if (fileNode != null)
                {
                    // parse partition
                    PartitionType part = PartitionType.Unknown;
                    XmlAttribute nodeFileAttr = fileNode.Attributes[NodeTag_Partition];
                    if ((nodeFileAttr != null) && (!string.IsNullOrEmpty(nodeFileAttr.InnerText)))
                    {
                        part = Backend.convertPart(nodeFileAttr.InnerText);
                    }

                    nodeFileAttr = fileNode.Attributes[NodeTag_Container];
                    string containerName = null;
                    if ((nodeFileAttr != null) && (!string.IsNullOrEmpty(nodeFileAttr.InnerText)))
                    {
                        containerName = nodeFileAttr.InnerText;

                        if (part == PartitionType.TorritixSupport)
                        {
                            part = PartitionType.SOSWIM;
                        }
                    }

                    // parse target node
                    const string searchCondition = NodeTag_target;
                    // Null attribute name and value mean the target search has no attribute
                    // filter.
                    string targetXPath = Utils.MakeupAllSubFilesXPathSearchCondition(fileNode, searchCondition, null, null);
                    try
                    {
                        XmlNodeList nodeList = fileNode.SelectNodes(targetXPath);
                        if ((nodeList != null) && (0 < nodeList.Count))
                        {
                            LogWrapper.Logger.Debug("registry change target nodes count: " + nodeList.Count.ToString());

                            foreach (XmlNode targetNode in nodeList)
                            {
                                TargetInfo info = ParseTargetInfo(targetNode);
                                if (info != null)
                                {
                                    targetInfos.Add(info);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogWrapper.Logger.Error("Parse target nodes error: " + e);
                    }

                    registryChangeNode = new RegistryChangeInfo(part, containerName, targetInfos);
                }

                return registryChangeNode;
            }

            /// <summary>
            /// Hive and path come from attributes of the target element, not from child elements,
            /// and empty attributes are stored as null. The hive stays plain text here;
            /// ParseRegPath is a separate helper. Each action descendant is parsed with
            /// ParseActionInfo, and failures keep the actions already added.
            /// </summary>
            public static TargetInfo ParseTargetInfo(XmlNode fileNode)
            {
                TargetInfo targetInfo = null;
                List<ActionInfo> actionInfos = new List<ActionInfo>();

                if (fileNode != null)
                {
                    // parse Hive
                    string targetHive = null;
                    XmlAttribute nodeFileAttr = fileNode.Attributes[NodeTag_TargetHive];
                    if ((nodeFileAttr != null) && (!string.IsNullOrEmpty(nodeFileAttr.InnerText)))
                    {
                        targetHive = nodeFileAttr.InnerText;
                    }

                    // parse Path
                    string targetPath = null;
                    nodeFileAttr = fileNode.Attributes[NodeTag_TargetPath];
                    if ((nodeFileAttr != null) && (!string.IsNullOrEmpty(nodeFileAttr.InnerText)))
                    {
                        targetPath = nodeFileAttr.InnerText;
                    }

                    // parse action node
                    const string searchCondition = NodeTag_action;
                    string actionXPath = Utils.MakeupAllSubFilesXPathSearchCondition(fileNode, searchCondition, null, null);
                    try
                    {
                        XmlNodeList nodeList = fileNode.SelectNodes(actionXPath);
                        if ((nodeList != null) && (0 < nodeList.Count))
                        {
                            LogWrapper.Logger.Debug("registry change action nodes count: " + nodeList.Count.ToString());

                            foreach (XmlNode actionNode in nodeList)
                            {
                                ActionInfo info = ParseActionInfo(actionNode);
                                if (info != null)
                                {
                                    actionInfos.Add(info);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogWrapper.Logger.Error("Parse action nodes error: " + e);
                    }

                    targetInfo = new TargetInfo(targetHive, targetPath, actionInfos);
                }

                return targetInfo;
            }

            /// <summary>
            /// The action name is an attribute, and an empty attribute gives null. Each object
            /// descendant becomes a RegObjectInfo through ParseObjectInfo. An action is returned
            /// even when it has no objects.
            /// </summary>
            public static ActionInfo ParseActionInfo(XmlNode fileNode)
            {
                ActionInfo actionInfo = null;
                List<RegObjectInfo> objectInfos = new List<RegObjectInfo>();

                if (fileNode != null)
                {
                    // parse name
                    string actionName = null;
                    XmlAttribute nodeFileAttr = fileNode.Attributes[NodeTag_ActionName];
                    if ((nodeFileAttr != null) && (!string.IsNullOrEmpty(nodeFileAttr.InnerText)))
                    {
                        actionName = nodeFileAttr.InnerText;
                    }

                    // parse object node
                    const string searchCondition = NodeTag_object;
                    string objectXPath = Utils.MakeupAllSubFilesXPathSearchCondition(fileNode, searchCondition, null, null);
                    try
                    {
                        XmlNodeList nodeList = fileNode.SelectNodes(objectXPath);
                        if ((nodeList != null) && (0 < nodeList.Count))
                        {
                            LogWrapper.Logger.Debug("registry change object nodes count: " + nodeList.Count.ToString());

                            foreach (XmlNode objectNode in nodeList)
                            {
                                RegObjectInfo info = ParseObjectInfo(objectNode);
                                if (info != null)
                                {
                                    objectInfos.Add(info);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogWrapper.Logger.Error("Parse object nodes error: " + e);
                    }

                    actionInfo = new ActionInfo(actionName, objectInfos);
                }

                return actionInfo;
            }

            /// <summary>
            /// Unlike the other parsers, this one reads only child elements: type, name, kind,
            /// value and name_old. Each missing child leaves its field null, and a RegObjectInfo is
            /// built whatever is absent.
            /// </summary>
            public static RegObjectInfo ParseObjectInfo(XmlNode fileNode)
            {
                XmlNode nodeFileItem;

                // parse objectType
                string objectType = null;
                nodeFileItem = Utils.SelectSingleNode(fileNode, NodeTag_ObjectType);
                if (nodeFileItem != null)
                {
                    objectType = nodeFileItem.InnerText;
                }

                // parse name
                string objectName = null;
                nodeFileItem = Utils.SelectSingleNode(fileNode, NodeTag_ObjectName);
                if (nodeFileItem != null)
                {
                    objectName = nodeFileItem.InnerText;
                }

                // parse kind
                string objectKind = null;
                nodeFileItem = Utils.SelectSingleNode(fileNode, NodeTag_ObjectKind);
                if (nodeFileItem != null)
                {
                    objectKind = nodeFileItem.InnerText;
                }

                // parse value
                string objectValue = null;
                nodeFileItem = Utils.SelectSingleNode(fileNode, NodeTag_ObjectValue);
                if (nodeFileItem != null)
                {
                    objectValue = nodeFileItem.InnerText;
                }

                // parse oldName
                string objectOldName = null;
                nodeFileItem = Utils.SelectSingleNode(fileNode, NodeTag_ObjectOldName);
                if (nodeFileItem != null)
                {
                    objectOldName = nodeFileItem.InnerText;
                }

                return new RegObjectInfo(objectType, objectName, objectKind, objectValue, objectOldName);
            }

        };

        // Parse program node configuration which only includes one program, such as program node in
        // each installer node
        public class ProgramNodeConfig
        {
            /// <summary>
            /// Child element names are matched exactly, so their capitalisation must appear the
            /// same way in the manifest.
            /// </summary>
            private const string NodeTag_Program = "program";
            private const string NodeTag_DisplayName = "DisplayName";
            private const string NodeTag_DisplayVersion = "DisplayVersion";
            private const string NodeTag_Publisher = "Publisher";

            /// <summary>
            /// Same lookup as LeafFileNodeConfig.ParseByParentElement, applied to a program child.
            /// It returns false with a null programInfo when the parent, the child or the converted
            /// node is missing.
            /// </summary>
            public static bool ParseByParentElement(XElement progInfoParentNode, out ProgramInfo programInfo)
            {
                programInfo = null;

                if (progInfoParentNode != null)
                {
                    XmlNode tempRootNode;
                    XmlNode commonProgNode;
                    XElement progEleContainer = progInfoParentNode.Element(NodeTag_Program);
                    if (progEleContainer != null)
                    {
                        tempRootNode = progEleContainer.GetXmlNode();
                        if (tempRootNode != null)
                        {
                            commonProgNode = Utils.SelectSingleNode(tempRootNode, NodeTag_Program);
                            programInfo = Parse(commonProgNode);
                        }
                    }
                }

                return (programInfo != null);
            }

            /// <summary>
            /// Reads the DisplayName, DisplayVersion and Publisher children, with null for any that
            /// are absent. It returns null only for a null node.
            /// </summary>
            public static ProgramInfo Parse(XmlNode programNode)
            {
                ProgramInfo programInfo = null;
                XmlNode nodeFileItem;

                string displayName = null;
                string displayVersion = null;
                string publisher = null;
                if (programNode != null)
                {
                    nodeFileItem = Utils.SelectSingleNode(programNode, NodeTag_DisplayName);
                    if (nodeFileItem != null)
                    {
                        displayName = nodeFileItem.InnerText;
                    }

                    nodeFileItem = Utils.SelectSingleNode(programNode, NodeTag_DisplayVersion);
                    if (nodeFileItem != null)
                    {
                        displayVersion = nodeFileItem.InnerText;
                    }

                    nodeFileItem = Utils.SelectSingleNode(programNode, NodeTag_Publisher);
                    if (nodeFileItem != null)
                    {
                        publisher = nodeFileItem.InnerText;
                    }

                    programInfo = new ProgramInfo(displayName, displayVersion, publisher);
                }

                return programInfo;
            }

            /// <summary>
            /// Always returns a program element, and fills it only when programInfo is non-null. A
            /// null DisplayVersion is written as an empty element.
            /// </summary>
            public static bool Build(ProgramInfo programInfo, out XElement programNode)
            {
                programNode = new XElement(NodeTag_Program); 
                bool nodeInfoValid = false;

                if (programInfo != null)
                {
                    programNode.Add(new XElement(NodeTag_DisplayName, programInfo.DisplayName));
                    string value = programInfo.DisplayVersion;
                    if (value != null)
                    {
                        value = (programInfo.DisplayVersion.Split('.').Length == 4) &&
                                Utils.IsAppendingBuildNumberRequired(programInfo.DisplayVersion) ?
                                        string.Format("{0}.{1}", programInfo.DisplayVersion, Utils.GetBuildNumber()) : programInfo.DisplayVersion;
                    }
                    programNode.Add(new XElement(NodeTag_DisplayVersion, value));
                    programNode.Add(new XElement(NodeTag_Publisher, programInfo.Publisher));
                    nodeInfoValid = true;
                }

                return nodeInfoValid;
            } 
        }

        #region locale info
        public class LocaleInfoWrapper
        {
            /// <summary>
            /// Public static fields that are not readonly. A change made anywhere alters the
            /// element names that Build, BuildInputLocales and Parse use.
            /// </summary>
            public static string NodeTag_supported_locale = "supported_locales";
            public static string NodeTag_supported_locale_node = "locale";

            /// <summary>
            /// Fixed list that Build writes, in this order, as locale children.
            /// </summary>
            private static readonly List<string> supportedLoacaleList = new List<string>(new[] {
                                        "zh-c", "en", "fr", "de", "ja", "pt-br", "pt-pt", "es", "cs", "da", "el",
                                        "fi", "hu", "it", "ko", "nb", "no", "nl", "pl", "ru", "sv", "tr", "zh-t",
                                        "zh-h", "zh-m", "zh-s", "ar", "he", "ro", "sk", "sl", "uk" });

            /// <summary>
            /// Appends one supported_locales element with a locale child for each entry of the
            /// fixed list, and always returns true. A null rootNode throws on Add.
            /// </summary>
            public static bool Build(ref XElement rootNode)
            {
                bool isSuccess = true;
                XElement localesNode = new XElement(NodeTag_supported_locale);
                foreach (string locale in supportedLoacaleList)
                {
                    localesNode.Add(new XElement(NodeTag_supported_locale_node, locale));
                }

                rootNode.Add(localesNode);

                return isSuccess;
            }

            // editor
            public static bool BuildInputLocales(ref XElement rootNode,List<string> localeList)
            {
                bool isSuccess = true;
                // A null or empty list adds nothing, yet the method still returns true, so callers
                // cannot tell whether an element was written.
                if (localeList != null && localeList.Count>0)
                {
                    XElement localesNode = new XElement(NodeTag_supported_locale);
                    foreach (string locale in localeList)
                    {
                        localesNode.Add(new XElement(NodeTag_supported_locale_node, locale));
                    }

                    rootNode.Add(localesNode);
                }

                return isSuccess;
            }


            /// <summary>
            /// Proceeds only when exactly one targetNodeName node exists under the root, then reads
            /// its locale descendants. An entry of "all" or "*" sets IsSupportAllLocale and stops
            /// the loop; any other entry becomes a filter. It returns false when the container node
            /// is missing or duplicated, when it has no locale children, or when an exception
            /// occurs.
            /// </summary>
            public static bool Parse(XmlNode partitionRootNode, string targetNodeName, 
                                            ref SupportedLangFilter langFilter, ref Boolean IsSupportAllLocale)
            {
                Boolean BparseSuccess = false;
                IsSupportAllLocale = false;
                try
                {
                    LangFilters langFilterss = new LangFilters();
                    // Assigned first, so the caller receives a fresh filter even when no locale is
                    // found or parsing fails.
                    langFilter = langFilterss;

                    XmlNodeList localelistNode = Utils.SelectNodes(partitionRootNode, targetNodeName);
                    // xmllist fetching
                    if (localelistNode != null && 1 == localelistNode.Count)
                    {
                        string searchCondition = Utils.MakeupAllSubFilesXPathSearchCondition(localelistNode[0], NodeTag_supported_locale_node, null, null);
                        // parse locale
                        XmlNodeList nodeList = localelistNode[0].SelectNodes(searchCondition);
                        if ((nodeList != null) && (0 < nodeList.Count))
                        {
                            foreach (XmlNode LocaleNode in nodeList)
                            {
                                string locale = LocaleNode.InnerText;
                                // "all" matches in any case, but "*" must match exactly and
                                // surrounding spaces are not trimmed. Example: en, fr, ALL, de
                                // adds en and fr, then sets support-all and never reads de.
                                if (locale.Equals("all", StringComparison.OrdinalIgnoreCase) || locale.Equals("*"))
                                {
                                    BparseSuccess = true;
                                    IsSupportAllLocale = true;
                                    break;
                                }
                                else
                                {
                                    langFilterss.Add(new SupportedLangFilter(locale));
                                }
                            }
                            BparseSuccess = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Fatal("LocaleNodeConfig.Parse failed. Exception:" + ex.ToString());
                }

                return BparseSuccess;
            }
        }
        #endregion locale info

        public class FileNodeConfig
        {
            // simple file node
            public const string NodeTag_Simple_FileNode = "filenode";
            public const string NodeTag_Installer = "installer";


            /// <summary>
            /// Ordinal, case-sensitive comparison, so "Installer" does not select the installer
            /// parser.
            /// </summary>
            public static Boolean IsNodeTagInstaller(string targetNodeName)
            {
                return NodeTag_Installer.Equals(targetNodeName);
            }

            /// <summary>
            /// When no node matches, the method returns true with a null list, meaning there is
            /// nothing to process. Otherwise it picks the installer or leaf parser from the tag and
            /// parses every node. The first failure nulls the list and stops, so three nodes with a
            /// bad second one yield false and no files. Exceptions from SelectNodes are not caught
            /// here.
            /// </summary>
            public static bool Parse(XmlNode partitionRootNode, string targetNodeName, 
                                            string attributeName, string attributeValue,
                                            out List<FullFileInfo> allFiles)
            {
                bool bParseSuccess = false;

                string nodePath = Utils.MakeupAllSubFilesXPathSearchCondition(partitionRootNode, targetNodeName, attributeName, attributeValue);

                XmlNodeList nodeList = partitionRootNode.SelectNodes(nodePath);
                if ((nodeList != null) && (0 < nodeList.Count))
                {
                    IFileInfoParser fileInfoParser;
                    if (IsNodeTagInstaller(targetNodeName))
                    {
                        fileInfoParser = new WinInstallerNodeConfig();
                    }
                    else
                    {
                        fileInfoParser = new LeafFileNodeConfig();
                    }

                    allFiles = new List<FullFileInfo>();
                    List<FullFileInfo> filesFromCurrXmlNode;
                    foreach (XmlNode node in nodeList)
                    {
                        bParseSuccess = fileInfoParser.Parse(node, out filesFromCurrXmlNode);

                        if (bParseSuccess)
                        {
                            // An installer whose program needs no update succeeds with a null list
                            // and contributes no files.
                            if (filesFromCurrXmlNode != null) allFiles.AddRange(filesFromCurrXmlNode);
                        }
                        else
                        {
                            allFiles = null;
                            break;
                        }
                    }
                }
                else
                {
                    allFiles = null;
                    bParseSuccess = true;
                }

                return bParseSuccess;
            }

            private class WinInstallerNodeConfig : IFileInfoParser
            {
                private const string NodeTag_Program = "program";
                private const string NodeTag_Arguments = "arguments";
                private const string NodeTag_PackageList = "package_list";
                private const string NodeTag_Priority = "priority";
                private const string NodeTag_estimated_seconds = "estimated_seconds";
                private const string NodeTag_is_win_installer = "win_installer";

                /// <summary>
                /// Accepts only a node named installer and parses its program. If no update is
                /// needed, it succeeds with no files. Otherwise it requires a valid filenode, reads
                /// the optional settings and puts an InstallerInfo first in the list, followed by
                /// the package_list files. It returns false for a wrong node, a missing or invalid
                /// program or filenode, or any exception.
                /// </summary>
                public bool Parse(XmlNode installerNode, out List<FullFileInfo> allUpdatedFiles)
                {
                    bool bParseSuccess = false;
                    ProgramInfo prog = null;
                    FullFileInfo file;
                    string sArgs = null;
                    List<FullFileInfo> packageFiles = null;
                    int priority = -1;
                    int estimated_seconds = 60;
                    var IsWinInstaller = false;

                    allUpdatedFiles = null;
                    LogWrapper.Logger.FatalIf((installerNode != null) && NodeTag_Installer.Equals(installerNode.Name), "Invalid installerNode:" + installerNode.InnerXml);

                    if ((installerNode != null) && NodeTag_Installer.Equals(installerNode.Name))
                    {
                        try
                        {
                            XmlNode programNode = Utils.SelectSingleNode(installerNode, NodeTag_Program);
                            LogWrapper.Logger.FatalIf(programNode != null, "There isn't node program in installer. Installer:" + installerNode.InnerXml);

                            if (programNode != null)
                            {
                                prog = ProgramNodeConfig.Parse(programNode);
                                if (prog != null)
                                {
                                    // ProgramInfo.IsUpdateNeeded decides whether the installer
                                    // matters. A false result is a successful parse that leaves
                                    // allUpdatedFiles null.
                                    if (!prog.IsUpdateNeeded())
                                    {
                                        bParseSuccess = true;
                                    }
                                    else
                                    {
                                        // parse file, and then the agent will install it this installer exists on the disk.
                                        XmlNode fileNode = Utils.SelectSingleNode(installerNode, NodeTag_Simple_FileNode);
                                        LogWrapper.Logger.FatalIf(fileNode != null, "There isn't node filenode in installer. Installer:" + installerNode.InnerXml);

                                        if (fileNode != null)
                                        {
                                            file = LeafFileNodeConfig.Parse(fileNode);
                                            LogWrapper.Logger.FatalIf(file != null, "Illegal filenode in installer. Installer:" + installerNode.InnerXml);
                                            if (file != null)
                                            {
                                                // Each optional child has its own try. When a child
                                                // is absent, reading InnerText from null throws, and
                                                // the catch keeps the default: sArgs null, priority
                                                // -1, estimated_seconds 60 and IsWinInstaller false.
                                                // Non-numeric priority or seconds values also keep
                                                // their defaults.
                                                try
                                                { sArgs = Utils.SelectSingleNode(installerNode, NodeTag_Arguments).InnerText; }
                                                catch (Exception) { }
                                                try
                                                {
                                                    int priorityTemp;
                                                    if (int.TryParse(Utils.SelectSingleNode(installerNode, NodeTag_Priority).InnerText, out priorityTemp))
                                                        priority = priorityTemp;
                                                }
                                                catch (Exception) { }

                                                try
                                                {
                                                    int estimated_seconds_temp;
                                                    if (int.TryParse(Utils.SelectSingleNode(installerNode, NodeTag_estimated_seconds).InnerText, out estimated_seconds_temp))
                                                        estimated_seconds = estimated_seconds_temp;
                                                }
                                                catch (Exception) { }
                                                try
                                                {
                                                    string isWinInstallerString = Utils.SelectSingleNode(installerNode, NodeTag_is_win_installer).InnerText;
                                                    bool isWinInstallerTemp = false;
                                                    if (Boolean.TryParse(isWinInstallerString, out isWinInstallerTemp))
                                                        IsWinInstaller = isWinInstallerTemp;
                                                }
                                                catch (Exception) { }

                                                // InstallerInfo is stored in a List of FullFileInfo,
                                                // so it is handed on through the same file list as
                                                // plain files.
                                                Win.InstallerInfo installerInfo = new Win.InstallerInfo(prog, file, sArgs,
                                                                                            estimated_seconds, priority, IsWinInstaller);

                                                allUpdatedFiles = new List<FullFileInfo>();
                                                allUpdatedFiles.Add(installerInfo);

                                                XmlNode packageListNode = Utils.SelectSingleNode(installerNode, NodeTag_PackageList);
                                                if (packageListNode != null)
                                                {
                                                    // Recursive call on the package list. Because the
                                                    // tag is filenode, each child goes to
                                                    // LeafFileNodeConfig. A package_list with no
                                                    // filenode children returns true and adds nothing,
                                                    // and a failing package makes this installer fail.
                                                    bParseSuccess = FileNodeConfig.Parse(packageListNode, NodeTag_Simple_FileNode, null, null, out packageFiles);
                                                    if (bParseSuccess && (packageFiles != null))
                                                    {
                                                        allUpdatedFiles.AddRange(packageFiles);
                                                    }
                                                }
                                                else
                                                { bParseSuccess = true; }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            LogWrapper.Logger.Fatal("WinInstallerNodeConfig.Parse failed. Exception:" + e);
                            bParseSuccess = false;
                        }
                    }

                    return bParseSuccess;
                }

                private static string calcInstallerFolderFromFileName(string installerFileName)
                {
                    // Example: "My Setup.exe" becomes "My+Setup_exe\". A null name throws.
                    return installerFileName.Replace('.', '_').Replace(' ', '+') + "\\";
                }

            }
        }

        public class PostInstallConfig
        {
            /// <summary>
            /// Path is what isValid checks. Run instead launches PostInstallToolLocalPath, which
            /// InitFrom never sets, so callers must assign it before Run.
            /// </summary>
            public string Path { get; set; } = String.Empty;
            public string Signature { get; set; } = String.Empty;
            public string Args { get; set; } = String.Empty;
            /// <summary>
            /// MinValue makes hasExpired true at once, so a config read without a valid expireafter
            /// setting is never valid.
            /// </summary>
            public DateTime ExpireAfter { get; set; } = DateTime.MinValue;
            public string Type { get; set; } = String.Empty;
            /// <summary>
            /// Default of one run unless a maxruns setting parses as an unsigned integer.
            /// </summary>
            public UInt32 MaxRuns { get; set; } = 1;
            public long PostInstallToolSize { get; set; }
            public string PostInstallToolLocalPath { get; set; } = String.Empty;
            private const string _nodeTagSetting = "setting";
            private const string _nodeAttributeName = "name";
            private const string _node_Name_Value_Base = "plugin.custom.installer.";
            private const string _node_Name_Value_Path = "plugin.custom.installer.path";
            private const string _node_Name_Value_Signature = "plugin.custom.installer.signature";
            private const string _node_Name_Value_Args = "plugin.custom.installer.args";
            private const string _node_Name_Value_ExpireAfter = "plugin.custom.installer.expireafter";
            private const string _node_Name_Value_Type = "plugin.custom.installer.type";
            private const string _node_Name_Value_MaxRuns = "plugin.custom.installer.maxruns";
            private const string _node_Name_Value_Size = "plugin.custom.installer.size";

            private const string _platform_node_tag = "platform";
            private const string _any_platform_value = "any";

            /// <summary>
            /// Loads the content node of a signed manifest and selects setting elements in its
            /// default namespace whose parent's name attribute equals the platform ID. It falls
            /// back to the parent named "any" when the ID is empty or nothing matches. It returns
            /// null when the file is missing, the content node is null or no settings remain.
            /// </summary>
            public static PostInstallConfig InitFrom(string pathCustomActionXML)
            {
                PostInstallConfig cfg = null;
                if (File.Exists(pathCustomActionXML))
                {
                    XmlNode mainNode = UpdateChecker.GetSignedManifestContentNode(pathCustomActionXML, false, false);

                    string platformId = Backend.ManifestConfig.PlatformID;
                    if (mainNode != null)
                    {
                        XElement doc = mainNode.GetXElement();
                        IEnumerable<XElement> actionSettings = null;
                        XNamespace xmlns = doc.GetDefaultNamespace();
                        if (!String.IsNullOrEmpty(platformId))
                        {
                            // Every setting's parent must carry a name attribute, because the
                            // filter reads its Value directly. The query is deferred, so Count()
                            // here and the loop in InitFrom each run it again.
                            actionSettings = doc.Descendants(xmlns + _nodeTagSetting).Where(setting => setting.Parent.Attribute(_nodeAttributeName).Value == platformId);
                        }
                        if (actionSettings == null || actionSettings.Count() < 1)
                        {
                            actionSettings = doc.Descendants(xmlns + _nodeTagSetting).Where(setting => setting.Parent.Attribute(_nodeAttributeName).Value == _any_platform_value);
                        }
                        cfg = InitFrom(actionSettings);
                    }
                }

                return cfg;
            }

            /// <summary>
            /// Creates a config when at least one setting exists and maps each setting by its
            /// exact, case-sensitive name attribute. Unknown names are ignored, and a repeated name
            /// overwrites the earlier value. Values that fail to parse leave the defaults in place.
            /// </summary>
            private static PostInstallConfig InitFrom(IEnumerable<XElement> actionSettings)
            {
                PostInstallConfig cfg = null;
                if (actionSettings != null && actionSettings.Count() > 0)
                {
                    cfg = new PostInstallConfig();
                    foreach (var setting in actionSettings)
                    {
                        if (setting.HasAttributes)
                        {
                            XAttribute attrName = setting.Attribute(_nodeAttributeName);
                            if (attrName != null)
                            {
                                switch (attrName.Value)
                                {
                                    case _node_Name_Value_Path:
                                        cfg.Path = setting.Value;
                                        break;
                                    case _node_Name_Value_Signature:
                                        cfg.Signature = setting.Value;
                                        break;
                                    case _node_Name_Value_Args:
                                        cfg.Args = setting.Value;
                                        break;
                                    case _node_Name_Value_ExpireAfter:
                                        DateTimeOffset dt = DateTimeOffset.MinValue;
                                        // A timestamp with an offset is normalised to UTC by
                                        // UtcDateTime. Without an offset, DateTimeOffset.TryParse
                                        // assumes the local offset.
                                        if (DateTimeOffset.TryParse(setting.Value, out dt))
                                        {
                                            cfg.ExpireAfter = dt.UtcDateTime;
                                        }
                                        break;
                                    case _node_Name_Value_Type:
                                        cfg.Type = setting.Value;
                                        break;
                                    case _node_Name_Value_MaxRuns:
                                        UInt32 maxruns = 0;
                                        // Negative or non-numeric text fails UInt32.TryParse,
                                        // leaving MaxRuns at 1. An explicit 0 is accepted and
                                        // makes hasRunMaxTimes true from the start.
                                        if (UInt32.TryParse(setting.Value, out maxruns))
                                        {
                                            cfg.MaxRuns = maxruns;
                                        }
                                        break;
                                    case _node_Name_Value_Size:
                                        long size = 0L;
                                        if (long.TryParse(setting.Value, out size))
                                        {
                                            cfg.PostInstallToolSize = size;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }

                return cfg;
            }

            private bool hasExpired()
            {
                // The comparison is strict, so the config is still usable at exactly ExpireAfter
                // and expires afterwards.
                return DateTime.UtcNow > this.ExpireAfter;
            }

            private bool hasRunMaxTimes()
            {
                // Run counts are stored per Signature through UpdaterUtils, so configs sharing a
                // Signature share a count. Example with MaxRuns 1: a count of 0 passes, and after
                // one Run the count is 1 and the check fails.
                return UpdaterUtils.GetPostInstallerRunCount(this.Signature) >= this.MaxRuns;
            }

            public bool isValid()
            {
                // Expiry is checked first, then the stored run count, then that Path is non-empty.
                return !hasExpired() && !hasRunMaxTimes() && !String.IsNullOrEmpty(this.Path);
            }

            /// <summary>
            /// Returns 1 without launching anything unless the local tool exists, passes
            /// Utils.IsSignedByTorritix and matches Signature through Utils.isFileMD5Matched.
            /// Otherwise it returns the launch result from ProcessHelper.LaunchApp, or 1 when the
            /// launch throws.
            /// </summary>
            public int Run(string additionalArgs = null)
            {
                int result = 1;

                if (File.Exists(PostInstallToolLocalPath) && Utils.IsSignedByTorritix(PostInstallToolLocalPath) && Utils.isFileMD5Matched(PostInstallToolLocalPath, Signature))
                {
                    if (!String.IsNullOrEmpty(additionalArgs))
                    {
                        // Formatting with a single "{0}" just copies additionalArgs. The
                        // configured Args are replaced rather than extended, and the replacement
                        // stays on the object for later calls.
                        Args = String.Format("{0}", additionalArgs);
                    }

                    LogWrapper.Logger.Info(String.Format("Ready to run post install action: {0} {1}",PostInstallToolLocalPath, (String.IsNullOrEmpty(Args) ? " " : Args)));

                    try
                    {
                        result = ProcessHelper.LaunchApp(PostInstallToolLocalPath, Args, 60);
                        LogWrapper.Logger.Info(String.Format("Finished to run custom action: {0} {1} with exit code {2}", PostInstallToolLocalPath, (String.IsNullOrEmpty(Args) ? " " : Args), result.ToString()));
                    }
                    catch (Exception e)
                    {
                        LogWrapper.Logger.Error("Error occured while run post install action: " + e.Message);
                    }
                    finally
                    {
                        // The finally block increments the stored count after every launch
                        // attempt, including one that throws, so a failing tool still uses up its
                        // runs.
                        UInt32 count = UpdaterUtils.GetPostInstallerRunCount(Signature);
                        UpdaterUtils.SetPostInstallerRunCount(Signature, ++count);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Lets FileNodeConfig.Parse choose the leaf or installer parser at run time.
        /// Implementations may return true with a null list to mean that a node has nothing to add.
        /// </summary>
        private interface IFileInfoParser
        {
            bool Parse(XmlNode fileNode, out List<FullFileInfo> files);
        }
    }
}
