/*
 * Writes the SOS copy, delete and registry-change instructions into actions.xml under a given
 * folder, and reads them back into the same item types. Build turns each list into a fixed element
 * tree under an action root. Parse walks that tree using the same tag constants, so changing a tag
 * changes the file format in both directions at once. Partition values are written and read back
 * through Backend.convertPart. Parse reports success only when at least one of the three sections
 * is present and none of them failed.
 */
using LogWrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace xmlhelper
{
    public class SOSAction
    {
        private const string FileName = "actions.xml";

        #region XML definition
        /// <summary>
        /// This is the same tag as NodeTag_registry_action_node. The two never clash because Parse
        /// always looks each one up from its own parent element.
        /// </summary>
        private const string NodeTag_root = "action";

        private const string NodeTag_copies = "copies";
        private const string NodeTag_copies_copy = "copy";

        private const string NodeTag_copy_source_file = "source_file";
        private const string NodeTag_copy_source_directory = "source_directory";
        private const string NodeTag_copy_target_path = "target_path";
        private const string NodeTag_target_path_attribute_partition = "partition";
        private const string NodeTag_copy_container = "container";
        private const string NodeTag_driverInject = "driverInject";

        private const string NodeTag_delete_nodes = "deletenodes";
        private const string NodeTag_delete_node = "deletenode";
        private const string NodeTag_partition = "partition";
        private const string NodeTag_ShouldMirror = "ShouldMirror";
        private const string NodeTag_register = "register";
        private const string NodeTag_target_path = "target_path";
        private const string NodeTag_new_data = "newdata";

        private const string NodeTag_registry_change_nodes = "registryChanges";
        private const string NodeTag_registry_change_node = "registryChange";
        private const string NodeTag_registry_target_node = "target";
        private const string NodeTag_registry_action_node = "action";
        private const string NodeTag_registry_object_node = "object";

        private const string NodeTag_registry_hive = "hive";
        private const string NodeTag_registry_path = "path";


        /// <summary>
        /// ActionName and ObjectName share the tag name, but one sits under action elements and the
        /// other under object elements.
        /// </summary>
        private const string NodeTag_registry_ActionName = "name";
        private const string NodeTag_registry_ObjectType = "type";
        private const string NodeTag_registry_ObjectName = "name";
        private const string NodeTag_registry_ObjectKind = "kind";
        private const string NodeTag_registry_ObjectValue = "value";
        private const string NodeTag_registry_ObjectOldName = "name_old";

        #endregion

        /// <summary>
        /// Writes the three lists as actions.xml inside sosFullPath and returns whether the file
        /// was saved. A null copies list still produces an empty copies element. A null delNodes or
        /// regChangeNodes list leaves its section out completely, and Parse reads that back as a
        /// null list.
        /// </summary>
        public static bool Build(string sosFullPath, List<SOSCopyItem> copies, List<DeleteNodeInfo> delNodes, List<RegistryChangeInfo> regChangeNodes)
        {
            //SOS's download folder, %sosroot%\Download, made sure it would be exist always.
            Directory.CreateDirectory(sosFullPath);
            // Parse builds the same path, so Build and Parse must receive the same sosFullPath for
            // a round trip.
            string xmlFilePath = utilities.Utils.UnifyFileFullName(sosFullPath + utilities.Utils.PATH_SEPARATOR_WINDOWS_STRING + FileName);
            // A null copies list is replaced with an empty one so that the copies element is still
            // written.
            if (copies == null)
            {
                copies = new List<SOSCopyItem>();
                Logger.Info("SOSAction copies is null!");
            }
            // If the file's folder cannot be prepared, nothing is written and false is returned.
            bool isSuccess = utilities.Utils.CreateFileDirectory(xmlFilePath);
            if (isSuccess)
            {
                XElement copiesElement = new XElement(NodeTag_copies);

                foreach (SOSCopyItem item in copies)
                {
                    // The element name records whether the source is a file or a directory; Parse
                    // rebuilds IsFile from whichever of the two it finds.
                    string strSourcePath = item.IsFile ? NodeTag_copy_source_file : NodeTag_copy_source_directory;

                    XElement sourcePathElement = new XElement(strSourcePath, item.SourcePath);
                    XElement containerElement = new XElement(NodeTag_copy_container, item.Container);
                    // XElement writes bool content as lowercase true or false, which bool.Parse
                    // reads back.
                    XElement driverInjectElement = new XElement(NodeTag_driverInject, item.DriverInject);
                    // The partition goes into an attribute of target_path and the path goes into
                    // its text, e.g. <target_path partition="P">\a\b</target_path>.
                    XElement targetPathElement = new XElement(NodeTag_copy_target_path, new XAttribute(NodeTag_target_path_attribute_partition, item.TargetPartition), item.TargetPath);

                    XElement copyElement = new XElement(NodeTag_copies_copy);
                    copyElement.Add(sourcePathElement);
                    copyElement.Add(containerElement);
                    copyElement.Add(driverInjectElement);
                    copyElement.Add(targetPathElement);

                    copiesElement.Add(copyElement);
                }
                // The root always holds the copies element, even when it is empty.
                XElement rootElement = new XElement(NodeTag_root, copiesElement);

                XElement delElement = new XElement(NodeTag_delete_nodes);
                if (delNodes != null)
                {
                    Logger.Debug("deletecount " + delNodes.Count);
                    foreach (DeleteNodeInfo item in delNodes)
                    {
                        // The partition is written in converted form; Parse turns the element text
                        // back with Backend.convertPart.
                        XElement PartitionElement = new XElement(NodeTag_partition, Backend.convertPart(item.Partition));
                        XElement containerElement = new XElement(NodeTag_copy_container, item.Container);
                        // ToString gives True or False, and bool.Parse accepts either case when
                        // reading.
                        XElement registerElement = new XElement(NodeTag_register, item.IsRegisterKey.ToString());
                        XElement targetPathElement = new XElement(NodeTag_target_path, item.TargetPath);
                        XElement newdataElement = new XElement(NodeTag_new_data, item.NewData);
                        XElement mirrorElement = new XElement(NodeTag_ShouldMirror, item.IsMirror.ToString());

                        XElement deleteElement = new XElement(NodeTag_delete_node);
                        deleteElement.Add(PartitionElement);
                        deleteElement.Add(containerElement);
                        deleteElement.Add(registerElement);
                        deleteElement.Add(targetPathElement);
                        deleteElement.Add(newdataElement);
                        deleteElement.Add(mirrorElement);

                        delElement.Add(deleteElement);
                    }
                    // Added whenever the list is non-null, so an empty list still writes an empty
                    // deletenodes element, which Parse reads as a present section with a null
                    // list.
                    rootElement.Add(delElement);
                }

                XElement registryChangesElement = new XElement(NodeTag_registry_change_nodes);
                if (regChangeNodes != null)
                {
                    Logger.Debug("regChangecount " + regChangeNodes.Count);
                    foreach (RegistryChangeInfo item in regChangeNodes)
                    {
                        XElement PartitionElement = new XElement(NodeTag_partition, Backend.convertPart(item.Partition));
                        XElement containerElement = new XElement(NodeTag_copy_container, item.Container);
                        XElement registryChangeElement = new XElement(NodeTag_registry_change_node);

                        registryChangeElement.Add(PartitionElement);
                        registryChangeElement.Add(containerElement);

                        // Each registry change holds target elements with a hive and a path. Each
                        // target holds action elements with a name, and each action holds object
                        // elements. These loops follow that same nesting.
                        foreach (TargetInfo targetInfo in item.TargetInfos)
                        {
                            XElement hiveElement = new XElement(NodeTag_registry_hive, targetInfo.Hive);
                            XElement targetPathElement = new XElement(NodeTag_registry_path, targetInfo.Path);
                            XElement targetElement = new XElement(NodeTag_registry_target_node);
                            targetElement.Add(hiveElement);
                            targetElement.Add(targetPathElement);

                            foreach (ActionInfo actionItem in targetInfo.ActionInfos)
                            {
                                // Each action gets exactly one name element, written before its
                                // object elements.
                                XElement ActionNameElement = new XElement(NodeTag_registry_ActionName, actionItem.Name);
                                XElement actionElement = new XElement(NodeTag_registry_action_node);
                                actionElement.Add(ActionNameElement);

                                foreach (RegObjectInfo regInfoItem in actionItem.ObjInfos)
                                {
                                    XElement objItemElement = new XElement(NodeTag_registry_object_node);

                                    // Object fields that are null or whitespace are left out, and
                                    // Parse then sets the matching field to null. So a
                                    // whitespace-only value comes back as null after a round trip.
                                    if (!string.IsNullOrWhiteSpace(regInfoItem.Type))
                                    {
                                        XElement typeElement = new XElement(NodeTag_registry_ObjectType, regInfoItem.Type);
                                        objItemElement.Add(typeElement);
                                    }
                                    if (!string.IsNullOrWhiteSpace(regInfoItem.Name))
                                    {
                                        XElement nameElement = new XElement(NodeTag_registry_ObjectName, regInfoItem.Name);
                                        objItemElement.Add(nameElement);
                                    }
                                    if (!string.IsNullOrWhiteSpace(regInfoItem.Kind))
                                    {
                                        XElement typeElement = new XElement(NodeTag_registry_ObjectKind, regInfoItem.Kind);
                                        objItemElement.Add(typeElement);
                                    }
                                    if (!string.IsNullOrWhiteSpace(regInfoItem.Value))
                                    {
                                        XElement typeElement = new XElement(NodeTag_registry_ObjectValue, regInfoItem.Value);
                                        objItemElement.Add(typeElement);
                                    }
                                    if (!string.IsNullOrWhiteSpace(regInfoItem.OldName))
                                    {
                                        XElement typeElement = new XElement(NodeTag_registry_ObjectOldName, regInfoItem.OldName);
                                        objItemElement.Add(typeElement);
                                    }

                                    actionElement.Add(objItemElement);
                                }

                                targetElement.Add(actionElement);
                            }
                            registryChangeElement.Add(targetElement);
                        }

                        registryChangesElement.Add(registryChangeElement);

                    }
                    // Like deletenodes, this section is added only for a non-null list.
                    rootElement.Add(registryChangesElement);
                }

                XDocument doc = new XDocument(rootElement);

                try
                {
                    // Save creates or replaces actions.xml at this path.
                    doc.Save(xmlFilePath);

                    isSuccess = true;
                }
                catch (System.Exception ex)//it will generate dirs by itself, but if the directory contains the file not accessable, will get exception.
                {
                    isSuccess = false;
                    Logger.Fatal("doc.Save exception:" + ex?.ToString());
                }
            }
            else
            {
                Logger.Fatal("CreateFileDirectory(xmlFileFullPath) failed Path:" + xmlFilePath);
            }

            Logger.Info("SOSAction.Build isSuccessful:" + isSuccess);
            return isSuccess;
        }

        /// <summary>
        /// Reads actions.xml from sosFullPath into the three lists. Each list is left null when its
        /// section is absent, has no children, or failed to parse. Returns false when the file is
        /// missing, when no section is present, or when any section hit a parse error. A failure in
        /// one section does not stop later sections from being read, so a false result can still
        /// come with filled lists.
        /// </summary>
        public static bool Parse(string sosFullPath, out List<SOSCopyItem> copies, out List<DeleteNodeInfo> delNodes, out List<RegistryChangeInfo> registryChanges)
        {
            string xmlFilePath = utilities.Utils.UnifyFileFullName(sosFullPath + utilities.Utils.PATH_SEPARATOR_WINDOWS_STRING + FileName);

            bool isSuccess = false;
            copies = null;
            delNodes = null;
            registryChanges = null;

            // A missing file only logs a warning; all outputs stay null and false is returned.
            if (!File.Exists(xmlFilePath))
            {
                Logger.Warn("SOS Actions xml doesn't exist:" + xmlFilePath);
            }
            else
            {
                // The load and the root lookup are outside any try, so a file that cannot be read
                // as XML throws out of Parse instead of returning false.
                XElement root = XDocument.Load(xmlFilePath).Root;
                // Each section is looked up directly under the root; an absent section leaves its
                // list null.
                XElement copiesElement = root.Element(NodeTag_copies);
                if (copiesElement != null)
                {
                    var copyNodes = copiesElement.Elements(NodeTag_copies_copy);
                    // A present copies element counts as success even when it has no copy
                    // children, in which case copies stays null.
                    isSuccess = true;
                    Logger.InfoIf(copyNodes != null, "copyNodes is null");
                    if (copyNodes != null)
                    {
                        List<XElement> copyNodesList = copyNodes.ToList();
                        Logger.InfoIf(copyNodesList != null && 0 < copyNodesList.Count, "copyNodesList is empty");
                        if (copyNodesList != null && 0 < copyNodesList.Count)
                        {
                            copies = new List<SOSCopyItem>();

                            foreach (XElement item in copyNodesList)
                            {
                                try
                                {
                                    XElement sourceFileElement = item.Element(NodeTag_copy_source_file);
                                    // source_file wins when both elements are present. With
                                    // neither present, the null dereference throws and the catch
                                    // below drops the whole list.
                                    string sourcePath = (sourceFileElement ?? item.Element(NodeTag_copy_source_directory)).Value;
                                    XElement targetPahtElement = item.Element(NodeTag_copy_target_path);
                                    string container = item.Element(NodeTag_copy_container).Value;
                                    // driverInject is optional and defaults to false. An
                                    // unparseable value is logged and also read as false, without
                                    // failing the item.
                                    XElement driverInjectElement = item.Element(NodeTag_driverInject);
                                    bool driverInjectValue = false;
                                    if (driverInjectElement != null)
                                    {
                                        try
                                        {
                                            driverInjectValue = bool.Parse(driverInjectElement.Value);
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Logger.Error("driver inject node value parse error:" + ex);
                                        }
                                    }
                                    string targetPath = targetPahtElement.Value;
                                    // Both the target_path element and its partition attribute are
                                    // required; a missing one throws into the catch.
                                    string targetPartition = targetPahtElement.Attribute(NodeTag_target_path_attribute_partition).Value;

                                    // IsFile is true exactly when a source_file element was found,
                                    // matching how Build chose the tag.
                                    SOSCopyItem copyItem = new SOSCopyItem(sourcePath, targetPartition, targetPath, container, driverInjectValue, sourceFileElement != null);
                                    driverInjectValue = false;
                                    copies.Add(copyItem);
                                }
                                catch (System.Exception ex)
                                {
                                    // One bad copy element discards all copies read so far, not
                                    // just that item.
                                    copies = null;
                                    isSuccess = false;
                                    Logger.Fatal("Parse CopyItem Exception:" + ex);
                                    break;
                                }
                            }
                        }
                    }
                }

                XElement delNodeElement = root.Element(NodeTag_delete_nodes);
                if (delNodeElement != null)
                {
                    var nodes = delNodeElement.Elements(NodeTag_delete_node);
                    // With no copies section, a present deletenodes element sets success. After a
                    // copies failure the result stays false.
                    isSuccess = copiesElement == null || isSuccess;
                    if (nodes != null)
                    {
                        List<XElement> nodesList = nodes.ToList();
                        if (nodesList != null && 0 < nodesList.Count)
                        {
                            delNodes = new List<DeleteNodeInfo>();
                            foreach (XElement item in nodesList)
                            {
                                try
                                {
                                    // Here partition is a child element, not the attribute used by
                                    // copy items; convertPart turns its text back into a
                                    // PartitionType.
                                    PartitionType partition = Backend.convertPart(item.Element(NodeTag_partition).Value);
                                    string container = item.Element(NodeTag_copy_container).Value;
                                    // register must hold a valid bool; a bad value throws and
                                    // drops the whole delete list.
                                    bool isRegKey = bool.Parse(item.Element(NodeTag_register).Value);
                                    string targetPath = item.Element(NodeTag_target_path).Value;
                                    string newData = item.Element(NodeTag_new_data).Value;
                                    bool isMirror = false;
                                    // The ShouldMirror element must exist, because reading Value
                                    // from a missing one throws, but a value that is not a bool is
                                    // read as false.
                                    if (!bool.TryParse(item.Element(NodeTag_ShouldMirror).Value, out isMirror))
                                        isMirror = false;

                                    Logger.Debug("IsMirror: " + isMirror);
                                    // The last constructor argument is always false for nodes read
                                    // from this file.
                                    DeleteNodeInfo nodeInfo = new DeleteNodeInfo(partition, isRegKey, targetPath, newData, container, isMirror, false);

                                    delNodes.Add(nodeInfo);
                                }
                                catch (System.Exception ex)
                                {
                                    delNodes = null;
                                    isSuccess = false;
                                    Logger.Fatal("Parse CopyItem Exception:" + ex);
                                    break;
                                }
                            }

                        }
                    }
                }

                XElement regChangesElement = root.Element(NodeTag_registry_change_nodes);
                if (regChangesElement != null)
                {
                    var regChangesRootNodes = regChangesElement.Elements(NodeTag_registry_change_node);
                    // Success is forced true only when neither earlier section exists. For
                    // example, a file with only registryChanges returns true, while a failed
                    // copies or deletenodes section keeps the result false.
                    isSuccess = (copiesElement == null && delNodeElement == null) || isSuccess;
                    if (regChangesRootNodes != null)
                    {
                        List<XElement> regRootList = regChangesRootNodes.ToList();
                        if (regRootList != null && 0 < regRootList.Count)
                        {
                            registryChanges = new List<RegistryChangeInfo>();
                            foreach (XElement item in regRootList)
                            {
                                try
                                {
                                    // Each registry change requires partition and container, each
                                    // target requires hive and path, and each action requires
                                    // name; every object field is optional.
                                    PartitionType partition = Backend.convertPart(item.Element(NodeTag_partition).Value);
                                    string container = item.Element(NodeTag_copy_container).Value;
                                    List<TargetInfo> targetInfos = new List<TargetInfo>();

                                    var targetNodes = item.Elements(NodeTag_registry_target_node);
                                    if (targetNodes != null)
                                    {
                                        List<XElement> targetList = targetNodes.ToList();
                                        if (targetList != null && 0 < targetList.Count)
                                        {
                                            foreach (XElement tItemElement in targetList)
                                            {
                                                string hive = tItemElement.Element(NodeTag_registry_hive).Value;
                                                string path = tItemElement.Element(NodeTag_registry_path).Value;
                                                List<ActionInfo> actionInfos = new List<ActionInfo>();

                                                var actionNodes = tItemElement.Elements(NodeTag_registry_action_node);
                                                if (actionNodes != null)
                                                {
                                                    List<XElement> actionList = actionNodes.ToList();
                                                    if (actionList != null && 0 < actionList.Count)
                                                    {
                                                        foreach (XElement subItemElement in actionList)
                                                        {
                                                            string actionKind = subItemElement.Element(NodeTag_registry_ActionName).Value;
                                                            List<RegObjectInfo> objInfos = new List<RegObjectInfo>();
                                                            var objNodes = subItemElement.Elements(NodeTag_registry_object_node);
                                                            if (objNodes != null)
                                                            {
                                                                List<XElement> objList = objNodes.ToList();
                                                                if (objList != null && 0 < objList.Count)
                                                                {
                                                                    foreach (XElement objElement in objList)
                                                                    {
                                                                        // Missing object fields stay null, matching Build,
                                                                        // which leaves out blank ones.
                                                                        string type = null;
                                                                        string name = null;
                                                                        string kind = null;
                                                                        string value = null;
                                                                        string name_old = null;

                                                                        if (objElement.Element(NodeTag_registry_ObjectType) != null)
                                                                            type = objElement.Element(NodeTag_registry_ObjectType).Value;

                                                                        if (objElement.Element(NodeTag_registry_ObjectName) != null)
                                                                            name = objElement.Element(NodeTag_registry_ObjectName).Value;

                                                                        if (objElement.Element(NodeTag_registry_ObjectKind) != null)
                                                                            kind = objElement.Element(NodeTag_registry_ObjectKind).Value;

                                                                        if (objElement.Element(NodeTag_registry_ObjectValue) != null)
                                                                            value = objElement.Element(NodeTag_registry_ObjectValue).Value;
                                                                        
                                                                        if (objElement.Element(NodeTag_registry_ObjectOldName) != null)
                                                                            name_old = objElement.Element(NodeTag_registry_ObjectOldName).Value;

                                                                        RegObjectInfo regInfo = new RegObjectInfo(type, name, kind, value, name_old);
                                                                        objInfos.Add(regInfo);
                                                                    }
                                                                }
                                                            }

                                                            ActionInfo actInfo = new ActionInfo(actionKind, objInfos);
                                                            actionInfos.Add(actInfo);
                                                        }
                                                    }
                                                }

                                                // Targets and actions with no child elements still
                                                // produce entries, holding empty lists.
                                                TargetInfo target = new TargetInfo(hive, path, actionInfos);
                                                targetInfos.Add(target);

                                            }
                                        }
                                    }

                                    RegistryChangeInfo regItem = new RegistryChangeInfo(partition, container, targetInfos);
                                    registryChanges.Add(regItem);
                                }
                                catch (System.Exception ex)
                                {
                                    // Any error at the target, action or object level discards
                                    // every registry change read so far.
                                    registryChanges = null;
                                    isSuccess = false;
                                    Logger.Fatal("Parse registry change items Exception:" + ex);
                                    break;
                                }
                            }

                        }
                    }

                }
            }

            Logger.Info("SOSAction.Parse isSuccessful:" + isSuccess);
            return isSuccess;
        }

    }





}
