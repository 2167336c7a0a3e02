/*
 * Inserts, updates and replaces nodes of an answer-file style XML document by turning typed schema
 * objects of type TInput into XElements and handing them to the XDocBase operations. Create and
 * Update store the input object in the node field, and the overridden hooks (ParseXPath,
 * DecorateCreate, DecorateUpdate, GetNewNode) read it together with XPath to work out the pass,
 * the component and the output node type. GetNewNode then builds an object of that output type,
 * wrapping the input in parent objects where needed, and serializes it according to OperType. The
 * InsertSubNodes family reads the element at an XPath back into TInput, splices new child items
 * into its list property through reflection and writes it back with Update.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnattendUtils.Helper;
using UnattendUtils.Components;

namespace UnattendUtils
{
    /// <summary>
    /// TInput is the schema class handled by one instance, for example a component or a settings
    /// container; it must be a reference type so the null checks and the ref delegate work on it.
    /// </summary>
    public class XDocOperation<TInput> : XDocBase where TInput : class
    {
        /// <summary>
        /// Subscribers receive the current child count and may replace or edit the node by
        /// reference before it is serialized in Append mode.
        /// </summary>
        public delegate void RefreshEventHandler(int count, ref TInput node);
        /// <summary>
        /// Read only by appendXElement; a null value skips the callback.
        /// </summary>
        public RefreshEventHandler RefreshEventHandled;

        /// <summary>
        /// Input object for the current Create or Update; ParseXPath, getXmlObject and the
        /// component builders all read it, so it must be set before the base operation runs.
        /// </summary>
        private TInput node = null;
        /// <summary>
        /// Set by the InsertSubNodes methods from checkMatchedType; Init resets it to false.
        /// </summary>
        private bool isMatchedType = false;
        /// <summary>
        /// Cache behind InputType; UnKnown means it has not been resolved yet.
        /// </summary>
        private NodeType inputType = NodeType.UnKnown;

        public NodeType InputType
        {
            get
            {
                // The type is resolved lazily from the node object on the first read while it is
                // still UnKnown, and the result is kept until the setter changes it.
                if (NodeType.UnKnown == inputType)
                {
                    inputType = EnumHelper<NodeType>.GetEnumValue(node, true);
                }
                return inputType;
            }
            set
            {
                inputType = value;
            }
        }
        /// <summary>
        /// These three stay public fields because ParseXPath passes them as out arguments, which a
        /// property cannot receive.
        /// </summary>
        public NodeType OutType = NodeType.UnKnown;
        public SettingType SettingType = SettingType.UnKnown;
        public ComponentType ComponentType = ComponentType.UnKnown;

        #region Constructor

        public XDocOperation(XDocument doc) : base(doc) { }

        public XDocOperation(string fileName) : base(fileName) { }

        public XDocOperation(XDocument doc, bool isCreateNew) : base(doc, isCreateNew) { }

        public XDocOperation(string fileName, bool isCreateNew) : base(fileName, isCreateNew) { }

        #endregion

        /// <summary>
        /// Clears the type-match flag before the base initialisation runs, so a previous insert
        /// result does not carry over.
        /// </summary>
        public override bool Init()
        {
            isMatchedType = false;

            return base.Init();
        }

        public override bool IsValid()
        {
            return base.IsValid();
        }

        /// <summary>
        /// Fails before touching the document when node is null; otherwise the node is stored and
        /// the xPath-only Create does the work.
        /// </summary>
        public bool Create(string xPath, TInput node)
        {
            if (null == node)
            {
                LogWrapper.Logger.Warn("XDocOperation Create failed, node is empty!");
                return false;
            }

            // Must be stored first, because the hooks called during the create read this field
            // rather than a parameter.
            this.node = node;
            return Create(xPath);
        }

        /// <summary>
        /// Shortcut for replacing with looping enabled, that is isReplace true and isLoop true.
        /// </summary>
        public bool Update(string xPath, TInput node)
        {
            return Update(xPath, true, node); 
        }

        public bool Update(string xPath, bool isReplace, TInput node)
        {
            return Update(xPath, isReplace, true, node);
        }

        /// <summary>
        /// Full form: isReplace and isLoop are passed straight to the base Update, and a null node
        /// returns false without changing the stored node.
        /// </summary>
        public bool Update(string xPath, bool isReplace, bool isLoop, TInput node)
        {
            if (null == node)
            {
                LogWrapper.Logger.Warn("XDocOperation Update failed, node is empty!");
                return false;
            }

            this.node = node;
            return base.Update(xPath, isReplace, isLoop);
        }

        /// <summary>
        /// Inserts the sub nodes before the first existing child whose IsEqual matches nodeValue.
        /// When no child matches, the index is -1 and insertSet falls back to findLastIndex.
        /// </summary>
        public bool InsertSubNodes<TSubNode>(string xPath, string nodeValue, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            SetXPath(xPath);
            LogWrapper.Logger.Info(string.Format("XDocOperation InsertSubNodes, nodeValue is [{0}].", nodeValue));

            if (null == subNodes || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, subNodes with nodeValue are empty!");
                return false;
            }

            // Rejects a TSubNode that is not the element type of any generic property on TInput,
            // because the list could not be written back otherwise.
            isMatchedType = checkMatchedType(typeof(TInput), typeof(TSubNode));
            if (!isMatchedType)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, isMatchedType with nodeValue is false!");
                return false;
            }

            // The current element at xPath is read back into a TInput so its child list can be
            // edited as objects; an element that cannot be deserialized ends the call with false.
            TInput input = SerializerHelper.Deserialize<TInput>(Find(xPath), DefaultNS);
            if (null == input)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, input with nodeValue is null!");
                return false;
            }

            // Zero-based position of the first matching child, or -1 when none matches.
            int index = getNodeIndex<TSubNode>(input, nodeValue);

            return insertSet<TSubNode>(input, subNodes, index);
        }

        /// <summary>
        /// Inserts at a zero-based position. An index below zero or above the current count is
        /// replaced in insertSet by findLastIndex.
        /// </summary>
        public bool InsertSubNodes<TSubNode>(string xPath, int nodeIndex, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            SetXPath(xPath);
            LogWrapper.Logger.Info(string.Format("XDocOperation InsertSubNodes, nodeIndex is [{0}].", nodeIndex));

            if (null == subNodes || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, subNodes with nodeIndex are empty!");
                return false;
            }

            isMatchedType = checkMatchedType(typeof(TInput), typeof(TSubNode));
            if (!isMatchedType)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, isMatchedType with nodeIndex is false!");
                return false;
            }

            TInput input = SerializerHelper.Deserialize<TInput>(Find(xPath), DefaultNS);
            if (null == input)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodes failed, input with nodeIndex is null!");
                return false;
            }

            return insertSet<TSubNode>(input, subNodes, nodeIndex);
        }

        /// <summary>
        /// Like the value-based InsertSubNodes, but the new nodes go after the matched child.
        /// </summary>
        public bool InsertSubNodesAfter<TSubNode>(string xPath, string nodeValue, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            SetXPath(xPath);
            LogWrapper.Logger.Info(string.Format("XDocOperation InsertSubNodesAfter, nodeValue is [{0}].", nodeValue));

            if (null == subNodes || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesAfter failed, subNodes are empty!");
                return false;
            }

            isMatchedType = checkMatchedType(typeof(TInput), typeof(TSubNode));
            if (!isMatchedType)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesAfter failed, isMatchedType is false!");
                return false;
            }

            TInput input = SerializerHelper.Deserialize<TInput>(Find(xPath), DefaultNS);
            if (null == input)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesAfter failed, input is null!");
                return false;
            }

            int index = getNodeIndex<TSubNode>(input, nodeValue);

            // A found index is shifted by one to insert after the match; -1 is passed through
            // unchanged so insertSet uses its default position instead of index 0.
            return insertSet<TSubNode>(input, subNodes, -1 != index ? ++index : -1);
        }

        /// <summary>
        /// Shifts the position by one and reuses the index overload. For example nodeIndex 2
        /// inserts at 3, and -1 becomes 0, which inserts at the front.
        /// </summary>
        public bool InsertSubNodesAfter<TSubNode>(string xPath, int nodeIndex, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            return InsertSubNodes<TSubNode>(xPath, ++nodeIndex, subNodes);
        }

        /// <summary>
        /// Always inserts at index 0; when the container's list is empty, 0 is still in range.
        /// </summary>
        public bool InsertSubNodesFirst<TSubNode>(string xPath, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue 
        {
            SetXPath(xPath);

            if (null == subNodes || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesFirst failed, subNodes are empty!");
                return false;
            }

            isMatchedType = checkMatchedType(typeof(TInput), typeof(TSubNode));
            if (!isMatchedType)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesFirst failed, isMatchedType is false!");
                return false;
            }

            TInput input = SerializerHelper.Deserialize<TInput>(Find(xPath), DefaultNS);
            if (null == input)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesFirst failed, input is null!");
                return false;
            }

            return insertSet<TSubNode>(input, subNodes, 0);
        }

        /// <summary>
        /// Inserts before the first child that carries one of the marker values checked in
        /// findLastIndex, or at the end when none is present.
        /// </summary>
        public bool InsertSubNodesLast<TSubNode>(string xPath, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            SetXPath(xPath);

            if (null == subNodes || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesLast failed, subNodes are empty!");
                return false;
            }

            isMatchedType = checkMatchedType(typeof(TInput), typeof(TSubNode));
            if (!isMatchedType)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesLast failed, isMatchedType is false!");
                return false;
            }

            TInput input = SerializerHelper.Deserialize<TInput>(Find(xPath), DefaultNS);
            if (null == input)
            {
                LogWrapper.Logger.Warn("XDocOperation InsertSubNodesLast failed, input is null!");
                return false;
            }

            // The position is computed from the current children, so the new nodes land ahead of
            // the marker child. For example markers at positions 4 and 6 give index 4.
            int index = findLastIndex<TSubNode>(getSubNodeValues<TSubNode>(input, typeof(TSubNode)));

            return insertSet<TSubNode>(input, subNodes, index);
        }

        /// <summary>
        /// Clears the callback, the stored node and the derived types so a disposed instance holds
        /// no input object.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            RefreshEventHandled = null;
            node = null;
            OutType = NodeType.UnKnown;

            SettingType = SettingType.UnKnown;
            ComponentType = ComponentType.UnKnown;
        }

        /// <summary>
        /// Returns the attribute set for a component element. Defaults are used when a whole
        /// document is being built (OutType Unattend) or when no component element exists yet;
        /// otherwise the attributes of the first existing component are copied.
        /// </summary>
        public ComponentBase GetComponentBase()
        {
            // A new document has no component element to copy from, so fixed defaults are returned
            // before Doc is even checked.
            if (NodeType.Unattend == OutType)
            {
                LogWrapper.Logger.Info("XDocOperation GetComponentBase, OutType is Unattend of NodeType.");
                return new ComponentBase
                {
                    ProcessorArchitecture = "amd64",
                    PublicKeyToken = "31bf3856ad364e35",
                    VersionScope = "nonSxS",
                    Language = "neutral",
                    ComponentType = ComponentType
                };
            }

            if (null == Doc)
            {
                LogWrapper.Logger.Warn("XDocOperation GetComponentBase, Doc is null!");
                return null;
            }

            try
            {
                // Only the first settings/component match is used, whatever pass or component name
                // the current XPath names.
                XElement element = Find("//settings/component");
                if(null == element)
                {
                    LogWrapper.Logger.Info("XDocOperation GetComponentBase, element is empty, use default value of component!");
                    return new ComponentBase
                    {
                        ProcessorArchitecture = "amd64",
                        PublicKeyToken = "31bf3856ad364e35",
                        VersionScope = "nonSxS",
                        Language = "neutral",
                        ComponentType = ComponentType
                    };
                }

                // The explicit string cast of a missing XAttribute gives null, so an absent
                // attribute leaves that property null instead of throwing.
                return new ComponentBase
                {
                    ProcessorArchitecture = (string)element.Attribute("processorArchitecture"),
                    PublicKeyToken = (string)element.Attribute("publicKeyToken"),
                    VersionScope = (string)element.Attribute("versionScope"),
                    Language = (string)element.Attribute("language"),
                    ComponentType = ComponentType
                };
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error(string.Format("XDocOperation GetComponentBase error, message is {0}", e.ToString()));

                return null;
            }
        }

        /// <summary>
        /// Namespace into which elements are serialized and in which Find and Deserialize look up
        /// nodes.
        /// </summary>
        protected override void SetDefaultNS()
        {
            DefaultNS = "urn:schemas-microsoft-com:unattend";
        }

        /// <summary>
        /// The xsi and wcm prefixes are registered for serialization; if building the set throws,
        /// SerializeNS is left null.
        /// </summary>
        protected override void SetSerializeNS()
        {
            try
            {
                SerializeNS = new XmlSerializerNamespaces();
                SerializeNS.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                SerializeNS.Add("wcm", "http://schemas.microsoft.com/WMIConfig/2002/State");
            }
            catch(Exception e)
            {
                LogWrapper.Logger.Error(string.Format("XDocOperation SetSerializeNS error, message is {0}", e.ToString()));

                SerializeNS = null;
            }
        }

        /// <summary>
        /// A create produces a complete document, so the output is always the root type and
        /// getXmlObject wraps the input up to that level.
        /// </summary>
        protected override void DecorateCreate()
        {
            OutType = NodeType.Unattend;
        }

        /// <summary>
        /// For an update the output type follows the last node name in XPath, so the new element
        /// matches the element it replaces.
        /// </summary>
        protected override void DecorateUpdate()
        {
            getOutType();
        }

        /// <summary>
        /// Fills SettingType from the pass predicate and ComponentType from the name predicate of
        /// XPath, then turns the path into the XPath that is actually evaluated.
        /// </summary>
        protected override string ParseXPath()
        {
            EnumHelper<SettingType>.GetEnumValue(XPath, "pass", out SettingType);
            EnumHelper<ComponentType>.GetEnumValue(XPath, "name", out ComponentType, true);

            // When XPath carries no pass predicate, the value is taken from the node object
            // itself.
            if(SettingType.UnKnown == SettingType)
            {
                SettingType = EnumHelper<SettingType>.GetEnumValue(node);
            }

            if(ComponentType.UnKnown == ComponentType)
            {
                ComponentType = EnumHelper<ComponentType>.GetEnumValue(node);
            }

            // The relative path is resolved against the settings/component base, with the
            // RootXPaths constants passed in for the helper.
            return XPathHelper.ParseToXmlXPath(XPath, "/unattend/settings/component", Constants.RootXPaths);
        }

        /// <summary>
        /// Builds the object to write, then chooses the serializer by operation: CreateNew
        /// serializes a full schema, AddUpdate wraps the object in its parent first, and Replace
        /// and Append serialize the stored node directly.
        /// </summary>
        protected override XElement GetNewNode()
        {
            object obj = getXmlObject();
            if(null == obj)
            {
                LogWrapper.Logger.Warn("XDocOperation GetNewNode, obj is null!");
                return null;
            }

            XElement element = null;
            // An unknown operation returns null; the same happens when getXmlObject gives null.
            switch (OperType)
            {
               case OperationType.CreateNew:
                    element = SerializerHelper.Serialize<UnattendSchema>(obj as UnattendSchema, SerializeNS, DefaultNS, ComponentType);
                    break;
                case OperationType.AddUpdate:
                    element = addUpdateXElement(obj);
                    break;
                case OperationType.Replace:
                    element = replaceXElement();
                    break;
                case OperationType.Append:
                    element = appendXElement();
                    break;
                case OperationType.UnKnown:
                default:
                    LogWrapper.Logger.Warn("XDocOperation GetNewNode, OperType is UnKnown!");
                    break;
            }

            return element;
        }

        /// <summary>
        /// Maps the last node name of XPath to a NodeType through the values in
        /// Constants.NodeDicts, compared case-insensitively.
        /// </summary>
        private void getOutType()
        {
            string currentNodeName = string.Empty;

            // A name that cannot be extracted sets OutType to UnKnown; a name with no dictionary
            // entry logs and leaves OutType unchanged.
            if (XPathHelper.GetNodeNameWithoutProperty(XPath, out currentNodeName))
            {
                var query = Constants.NodeDicts?.Where(p => p.Value.ToLower().Equals(currentNodeName.ToLower()));
                if (query != null && query.Any())
                { 
                    // With a single matching entry its key is used directly.
                    if (query.Count() == 1)
                    {
                        OutType = Constants.NodeDicts.FirstOrDefault(p => 0 == string.Compare(p.Value, currentNodeName, true)).Key;
                        return;
                    }

                    //query mutiple node dict
                    foreach(KeyValuePair<NodeType, string> pair in query)
                    {
                        // Several types can share one element name, so the one whose enum name
                        // equals the current ComponentType wins. If none does, OutType keeps its
                        // earlier value.
                        if(0 == string.Compare(pair.Key.ToString(), ComponentType.ToString(), true))
                        {
                            OutType = pair.Key;
                            return;
                        }
                    }
                }
                else
                {
                    LogWrapper.Logger.Warn(string.Format("XDocOperation getOutType, type of [{0}] doesn't exist in Constants.NodeDicts!", currentNodeName));
                    return;
                }
            }
            else
            {
                LogWrapper.Logger.Warn("XDocOperation getOutType, OutType is UnKnown!");
                OutType = NodeType.UnKnown;
            }
        }

        /// <summary>
        /// Builds the object for the output level. The input is returned unchanged when it already
        /// has the output type; container levels are built from the input, and leaf levels pass the
        /// node through.
        /// </summary>
        private object getXmlObject()
        {
            //if input is same as out, return it as it is.
            if (InputType == OutType)
            {
                LogWrapper.Logger.Info("XDocOperation getXmlObject, InputType is equal to OutType.");
                return node;
            }

            object obj = null;
            // Unattend gets a schema with one Settings entry, Settings gets that entry alone, and
            // component levels get a component filled from the node.
            switch (OutType)
            {
                case NodeType.Unattend:
                    obj = new UnattendSchema
                    {
                        Settings = new Settings[] { getSetting() }
                    };
                    break;
                case NodeType.Settings:
                    obj = getSetting();
                    break;
                case NodeType.Deployment:
                    obj = getConcreteComponent();
                    break;
                case NodeType.InternationalCore:
                    obj = getConcreteComponent();
                    break;
                // For these leaf types the node is returned as it is, and any wrapping is left to
                // addUpdateXElement.
                case NodeType.Reseal:
                    obj = node;
                    break;
                case NodeType.UserAccounts:
                    obj = node;
                    break;
                case NodeType.OOBE:
                    obj = node;
                    break;
                case NodeType.AutoLogon:
                    obj = node;
                    break;
                case NodeType.RunSynchronous:
                    obj = node;
                    break;
                case NodeType.ShellSetup:
                    obj = getConcreteComponent();
                    break;
                case NodeType.UnKnown:
                default:
                    LogWrapper.Logger.Warn("XDocOperation getXmlObject, OutType is UnKnown!");
                    break;
            }

            return obj;
        }

        /// <summary>
        /// Builds one Settings entry for the current pass. Its ComponentBases holds a single
        /// concrete component for the three known component types, and stays unset when
        /// ComponentType is UnKnown.
        /// </summary>
        private Settings getSetting()
        {
            Settings setting = new Settings()
            {
                Pass = SettingType
            };

            switch (ComponentType)
            {
                case ComponentType.Deployment:
                    setting.ComponentBases = new ComponentBase[] { getConcreteComponent() };
                    break;
                case ComponentType.InternationalCore:
                    setting.ComponentBases = new ComponentBase[] { getConcreteComponent() };
                    break;
                case ComponentType.ShellSetup:
                    setting.ComponentBases = new ComponentBase[] { getConcreteComponent() };
                    break;
                case ComponentType.UnKnown:
                    break;
            }

            return setting;
        }

        /// <summary>
        /// Starts from the attribute set GetComponentBase returns and lets the concrete component
        /// class merge node into it. Deployment also receives a reseal mode derived from
        /// SettingType and the input type.
        /// </summary>
        private ComponentBase getConcreteComponent()
        {
            // This can be null when Doc is missing or reading the element fails; it is still
            // passed to the concrete builder.
            ComponentBase component = GetComponentBase();

            switch (ComponentType)
            {
                case ComponentType.Deployment:
                    component = new DeploymentComponent().GetComponent(component, Converter.GetResealMode(SettingType), InputType, node);
                    break;
                case ComponentType.InternationalCore:
                    component = new InternationalCoreComponent().GetComponent(component, node);
                    break;
                case ComponentType.ShellSetup:
                    component = new ShellSetupComponent().GetComponent(component, InputType, node);
                    break;
                case ComponentType.UnKnown:
                    break;
            }

            return component;
        }

        /// <summary>
        /// Serializes obj inside its direct parent so the produced element sits one level above the
        /// target. For example a Reseal object is wrapped in an otherwise empty
        /// DeploymentComponent, and a component is wrapped in a Settings entry.
        /// </summary>
        private XElement addUpdateXElement(object obj)
        {
            if(null == obj)
            {
                LogWrapper.Logger.Warn("XDocOperation addUpdateXElement, obj is null!");
                return null;
            }

            XElement element = null;
            // A Settings object is wrapped in an UnattendSchema; component objects are wrapped in
            // a Settings instance whose Pass is left at its default.
            switch (OutType)
            {
                case NodeType.Unattend:
                    element = SerializerHelper.Serialize<UnattendSchema>(obj as UnattendSchema, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Settings:
                    UnattendSchema unattendl = new UnattendSchema()
                    {
                        Settings = new Settings[] { obj as Settings }
                    };

                    element = SerializerHelper.Serialize<UnattendSchema>(unattendl, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Deployment:
                    Settings setting = new Settings()
                    {
                        ComponentBases = new ComponentBase[] { obj as ComponentBase }
                    };

                    element = SerializerHelper.Serialize<Settings>(setting, SerializeNS, DefaultNS, ComponentType);
                    break;
                // Reseal and RunSynchronous are children of the deployment component, so each is
                // placed alone in a new DeploymentComponent.
                case NodeType.Reseal:
                    DeploymentComponent dComponentSr085 = new DeploymentComponent
                    {
                        Reseal = obj as Reseal
                    };

                    element = SerializerHelper.Serialize<DeploymentComponent>(dComponentSr085, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.RunSynchronous:
                    DeploymentComponent dComponentSrSync = new DeploymentComponent
                    {
                        RunSynchronous = obj as RunSynchronous
                    };

                    element = SerializerHelper.Serialize<DeploymentComponent>(dComponentSrSync, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.InternationalCore:
                    Settings settingI = new Settings()
                    {
                        ComponentBases = new ComponentBase[] { obj as ComponentBase}
                    };

                    element = SerializerHelper.Serialize<Settings>(settingI, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.ShellSetup:
                    Settings settingS = new Settings()
                    {
                        ComponentBases = new ComponentBase[] { obj as ComponentBase}
                    };

                    element = SerializerHelper.Serialize<Settings>(settingS, SerializeNS, DefaultNS, ComponentType);
                    break;
                // UserAccounts, OOBE and AutoLogon are children of the shell setup component, so
                // each is placed alone in a new ShellSetupComponent.
                case NodeType.UserAccounts:
                    ShellSetupComponent sComponentSrU = new ShellSetupComponent
                    {
                        UserAccounts = obj as UserAccounts
                    };

                    element = SerializerHelper.Serialize<ShellSetupComponent>(sComponentSrU, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.OOBE:
                    ShellSetupComponent sComponentSrO = new ShellSetupComponent
                    {
                        OOBE = obj as OobeBehavior
                    };

                    element = SerializerHelper.Serialize<ShellSetupComponent>(sComponentSrO, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.AutoLogon:
                    ShellSetupComponent sComponentSrC = new ShellSetupComponent
                    {
                        AutoLogon = obj as AutoLogon
                    };

                    element = SerializerHelper.Serialize<ShellSetupComponent>(sComponentSrC, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.UnKnown:
                default:
                    LogWrapper.Logger.Warn("XDocOperation addUpdateXElement, OutType is UnKnown!");
                    break;
            }

            return element;
        }

        /// <summary>
        /// Serializes the stored node as the type OutType names, with no wrapper, so the element
        /// replaces the target one for one.
        /// </summary>
        private XElement replaceXElement()
        {
            if(null == node)
            {
                LogWrapper.Logger.Warn("XDocOperation addUpdateXElement, node is null!");
                return null;
            }

            XElement element = null;

            // Each case casts with as; a node of another type yields null, and that null is what
            // gets passed to Serialize.
            switch (OutType)
            {
                case NodeType.Unattend:
                    element = SerializerHelper.Serialize<UnattendSchema>(node as UnattendSchema, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Settings:
                    element = SerializerHelper.Serialize<Settings>(node as Settings, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Deployment:
                    element = SerializerHelper.Serialize<DeploymentComponent>(node as DeploymentComponent, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.Reseal:
                    element = SerializerHelper.Serialize<Reseal>(node as Reseal, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.RunSynchronous:
                    element = SerializerHelper.Serialize<RunSynchronous>(node as RunSynchronous, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.InternationalCore:
                    element = SerializerHelper.Serialize<InternationalCoreComponent>(node as InternationalCoreComponent, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.ShellSetup:
                    element = SerializerHelper.Serialize<ShellSetupComponent>(node as ShellSetupComponent, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.UserAccounts:
                    element = SerializerHelper.Serialize<UserAccounts>(node as UserAccounts, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.OOBE:
                    element = SerializerHelper.Serialize<OobeBehavior>(node as OobeBehavior, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.AutoLogon:
                    element = SerializerHelper.Serialize<AutoLogon>(node as AutoLogon, SerializeNS, DefaultNS, ComponentType);
                    break;
                case NodeType.UnKnown:
                default:
                    LogWrapper.Logger.Warn("XDocOperation replaceXElement, OutType is UnKnown!");
                    break;
            }

            return element;
        }

        /// <summary>
        /// Lets a subscriber adjust the node for its position before it is serialized like a
        /// replace. The count is the number of child elements under CurrentNode, or 0 when there is
        /// no current node.
        /// </summary>
        private XElement appendXElement()
        {
            //get child count, assign it to subnode
            if (null != RefreshEventHandled)
                RefreshEventHandled(CurrentNode?.Elements()?.Count() ?? 0, ref node);

            return replaceXElement();
        }

        /// <summary>
        /// decide whether the type is matched node, which is container with child node
        /// </summary>
        /// <param name="parentType"></param>
        /// <param name="subType"></param>
        /// <returns></returns>
        private bool checkMatchedType(Type parentType, Type subType)
        {
            // Requires a public parameterless constructor on parentType; this call runs outside
            // the try block.
            object parentObject = Activator.CreateInstance(parentType);
            PropertyInfo[] pInfos = parentType.GetProperties();
            
            try
            {
                // A property matches when it is generic and its first type argument has the same
                // full name as subType. For example, List of RunSynchronousCommand matches
                // TSubNode RunSynchronousCommand.
                foreach (PropertyInfo pInfo in pInfos)
                {
                    if (true == pInfo.PropertyType.IsGenericType)
                    {
                        if (pInfo.PropertyType.GenericTypeArguments[0].FullName.Equals(subType.FullName))
                        {
                            LogWrapper.Logger.Info(string.Format("XDocOperation checkMatchedType, type FullName is [{0}]", subType.FullName));
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error(string.Format("XDocOperation checkMatchedType error, message is {0}", e.ToString()));
            }

            return false;
        }

        /// <summary>
        /// Returns the value of the first generic property whose element type is subType, cast to a
        /// sequence of TSubNode; null when there is no such property or its value is null.
        /// </summary>
        private IEnumerable<TSubNode> getSubNodeValues<TSubNode>(TInput input, Type subType)
        {
            if (null == input)
            {
                LogWrapper.Logger.Warn("XDocOperation getSubNodeValues failed, input is null!");
                return null;
            }

            TInput parent = input;
            PropertyInfo[] pInfos = typeof(TInput).GetProperties();
            
            try
            {
                foreach (PropertyInfo pInfo in pInfos)
                {
                    if(true == pInfo.PropertyType.IsGenericType)
                    {
                        if (pInfo.PropertyType.GenericTypeArguments[0].FullName.Equals(subType.FullName))
                        {
                            // The cast requires the property value to implement IEnumerable of
                            // TSubNode; if it does not, the exception is caught and logged, and
                            // null is returned.
                            return (IEnumerable<TSubNode>)pInfo.GetValue(parent, null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error(string.Format("XDocOperation getSubNodeValues error, message is {0}", e.ToString()));
            }

            return null;
        }

        /// <summary>
        /// Writes the sequence into every matching list property of input as a new List,
        /// renumbering it first through updateSet.
        /// </summary>
        private void setSubNodeValues<TSubNode>(ref TInput input, IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            if (null == input)
            {
                LogWrapper.Logger.Warn("XDocOperation setSubNodeValues failed, input is null! set input to default.");
                input = default(TInput);
            }

            Type subType = typeof(TSubNode);
            PropertyInfo[] pInfos = typeof(TInput).GetProperties();

            try
            {
                foreach (PropertyInfo pInfo in pInfos)
                {
                    if(true == pInfo.PropertyType.IsGenericType && pInfo.PropertyType.GenericTypeArguments[0].FullName.Equals(subType.FullName))
                    {
                        // Renumbering happens on the sequence before ToList, so the list that gets
                        // stored holds the updated items.
                        updateSet(ref subNodes);
                        pInfo.SetValue(input, subNodes?.ToList());
                        LogWrapper.Logger.Info("XDocOperation setSubNodeValues success!");
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error(string.Format("XDocOperation setSubNodeValues error, message is {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Linear scan in list order; the first child whose IsEqual accepts nodeValue gives the
        /// result. For example, matching the third child returns 2.
        /// </summary>
        private int getNodeIndex<TSubNode>(TInput input, string nodeValue) where TSubNode : IPropertyValue
        {
            if (null == input)
            {
                LogWrapper.Logger.Warn("XDocOperation getNodeIndex failed, input is null!");
                return -1;
            }

            IEnumerable<TSubNode> nodes = getSubNodeValues<TSubNode>(input, typeof(TSubNode));
            if (null == nodes || !nodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation getNodeIndex failed, nodes are empty!");
                return -1;
            }

            int index = -1;
            foreach (TSubNode node in nodes)
            {
                ++index;
                if (isExistIndex(node, nodeValue))
                {
                    LogWrapper.Logger.Info(string.Format("XDocOperation getNodeIndex, index is [{0}].", index));
                    return index;
                }
            }

            LogWrapper.Logger.Warn("XDocOperation getNodeIndex failed!");

            return -1;
        }
        
        /// <summary>
        /// Matching is delegated to the child's own IsEqual, so what counts as equal to nodeValue
        /// is defined by each IPropertyValue type.
        /// </summary>
        private bool isExistIndex<TSubNode>(TSubNode childNode, string nodeValue) where TSubNode : IPropertyValue
        {
            if (null == childNode)
            {
                LogWrapper.Logger.Warn("XDocOperation isExistIndex, childNode is null!");
                return false;
            }

            return childNode.IsEqual(nodeValue);
        }

        /// <summary>
        /// Finds the default insertion point: the index of the first child equal to any of the
        /// three marker values, or the child count, which means the end of the list.
        /// </summary>
        private int findLastIndex<TSubNode>(IEnumerable<TSubNode> nodes) where TSubNode : IPropertyValue
        {
            if (null == nodes || !nodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation findLastIndex, nodes are empty!");
                return -1;
            }

            int index = -1;
            foreach (TSubNode node in nodes)
            {
                ++index;
                // Each child is tested against all three markers, and the earliest child matching
                // any of them wins, whatever the marker order.
                if (isExistIndex(node, "Clear Installation Folder") || 
                    isExistIndex(node, "Log System Time") ||
                    isExistIndex(node, "OOBE"))
                {
                    LogWrapper.Logger.Info(string.Format("XDocOperation findLastIndex, index is [{0}].", index));
                    return index;
                }
            }

            LogWrapper.Logger.Warn("XDocOperation findLastIndex failed! return the index value of the last node.");

            // With no marker present the count is returned. For example, four children give 4, and
            // inserting there appends.
            return nodes.ToList().Count;
        }

        /// <summary>
        /// Splits the existing children at nodeIndex, puts the new nodes between the two halves and
        /// writes the container back. For example, children A B C with index 1 and new X Y become A
        /// X Y B C.
        /// </summary>
        private bool insertSet<TSubNode>(TInput input, IEnumerable<TSubNode> subNodes, int nodeIndex) where TSubNode : IPropertyValue
        {
            if (null == subNodes || !subNodes.Any())
            {
                LogWrapper.Logger.Warn("XDocOperation insertSet, subNodes are empty!");
                return false;
            }

            if (null == input)
            {
                LogWrapper.Logger.Info("XDocOperation insertSet failed! parent node doesn't exist.");
                return false;
            }

            IEnumerable<TSubNode> nodes;
            IEnumerable<TSubNode> other = null;
            IEnumerable<TSubNode> current = null;

            IEnumerable<TSubNode> originalNodes = getSubNodeValues<TSubNode>(input, typeof(TSubNode));

            try
            {
                // An index outside 0 to count, such as the -1 from a failed lookup, is replaced by
                // the marker-based default. If the container has no list, ToList throws and the
                // catch returns false.
                if (nodeIndex < 0 || nodeIndex > originalNodes.ToList().Count)
                {
                    nodeIndex = findLastIndex<TSubNode>(originalNodes);

                    other = originalNodes.Take(nodeIndex);
                    current = originalNodes.Skip(nodeIndex);
                }
                else
                {
                    other = originalNodes.Take(nodeIndex);
                    current = originalNodes.Skip(nodeIndex);
                }

                // Union keeps only the first occurrence of items that are equal under their
                // default equality, so a new node equal to an existing one is not added a second
                // time.
                nodes = other.Union(subNodes).Union(current);
                // The edited list is assigned to the deserialized container before it is written
                // back.
                setSubNodeValues<TSubNode>(ref input, nodes);

                // The whole container is serialized again and replaces the element at XPathSource,
                // so the spliced list reaches the document in one update.
                return Update(XPathSource, true, input);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error(string.Format("XDocOperation insertSet error, message is {0}", e.ToString()));
            }

            return false;
        }

        /// <summary>
        /// Only RunSynchronousCommand sequences are changed: each command gets Order 1, 2, 3 and so
        /// on in sequence order. Other types are logged and left as they are.
        /// </summary>
        private void updateSet<TSubNode>(ref IEnumerable<TSubNode> subNodes) where TSubNode : IPropertyValue
        {
            try
            {
                if (typeof(TSubNode).FullName.Equals(typeof(RunSynchronousCommand).FullName))
                {
                    int k = 0;
                    if (subNodes is IEnumerable<RunSynchronousCommand> rsNodes)
                    {
                        foreach (RunSynchronousCommand r in rsNodes)
                        {
                            // The numbering follows the merged order. For example, inserting one
                            // command at position 1 of three gives the four commands Orders 1 to
                            // 4, so the new one is 2.
                            r.Order = (uint)++k;
                        }
                    }
                }
                else
                {
                    LogWrapper.Logger.Warn("XDocOperation updateSet failed! there is no specified type.");
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error(string.Format("XDocOperation updateSet error, message is {0}", e.ToString()));
            }
        }
    }
}
