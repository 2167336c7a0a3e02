/*
 * Wraps an XDocument tied to a file path and writes a subtree at an XPath, while subclasses supply
 * the namespaces, the path parsing and the content to insert through the abstract hooks. Create
 * builds a fresh document whose root is NewNode and saves it. Update finds the target element and
 * either replaces or appends NewNode's children. When the target is missing, Update climbs through
 * parent paths until it finds an existing ancestor and adds the children there. Every lookup goes
 * through Find, which adds the defaultNS prefix to the path whenever NSManager exists, and the
 * steps of one operation share XPath, parentXPath, CurrentNode and OperType.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using UnattendUtils.Helper;

namespace UnattendUtils
{
    public abstract class XDocBase : IDisposable
    {
        public enum OperationType
        {
            UnKnown,
            CreateNew,
            AddUpdate,
            Replace,
            Append
        }


        public const string DefaultNSPrefix = "defaultNS";

        public string FileName { get; private set; }
        public bool IsCreateNew { get; private set; }
        public XDocument Doc { get; private set; }

        private string defaultNS;
        public string DefaultNS 
        { 
            get
            {
                if (string.IsNullOrEmpty(this.defaultNS))
                {
                    // Read lazily from the root's namespace and then cached. A document without a
                    // default namespace yields an empty string, so the lookup is repeated on each
                    // read. A non-empty value set through the setter takes precedence.
                    this.defaultNS = this.Doc?.Root?.GetDefaultNamespace()?.ToString();
                }

                return this.defaultNS;
            }

            set { this.defaultNS = value; } 
        }

        public XmlSerializerNamespaces SerializeNS;

        private XmlNamespaceManager nsManager;

        public string XPathSource { get; private set; }
        public string XPath { get; private set; }
        public string parentXPath;

        public XElement CurrentNode { get; private set; }

        /// <summary>
        /// Each read calls GetNewNode again; the result is not cached.
        /// </summary>
        protected XElement NewNode => this.GetNewNode();

        private XElement parentNode;

        private bool isReplace;

        private bool isLoop;

        public OperationType OperType { get; private set; }

        public XmlNamespaceManager NSManager
        {
            get
            {
                // Without a namespace, Find uses paths unchanged and passes no manager.
                if (string.IsNullOrWhiteSpace(this.DefaultNS))
                {
                    return null;
                }

                // Built once and kept until Dispose, so a document reloaded by Init still uses the
                // name table and namespace captured on the first read.
                if (nsManager == null)
                {
                    this.nsManager = new XmlNamespaceManager(this.Doc?.CreateNavigator()?.NameTable);

                    this.nsManager.AddNamespace(DefaultNSPrefix, this.DefaultNS);
                }

                return this.nsManager;
            }
        }

        protected abstract void SetDefaultNS();

        protected abstract void SetSerializeNS();

        protected abstract void DecorateCreate();

        protected abstract void DecorateUpdate();

        protected abstract string ParseXPath();

        protected abstract XElement GetNewNode();

        /// <summary>
        /// Construction from a path allows Create by default.
        /// </summary>
        public XDocBase(string fileName) : this(fileName, true) { }

        public XDocBase(string fileName, bool isCreateNew) 
        {
            this.FileName = fileName;

            this.IsCreateNew = isCreateNew;
        }

        /// <summary>
        /// The document is used as given, and FileName stays null with these constructors.
        /// </summary>
        public XDocBase(XDocument doc) : this(doc, true) { }

        public XDocBase(XDocument doc, bool isCreateNew) 
        {
            this.Doc = doc;

            this.IsCreateNew = isCreateNew;

        }

        public virtual bool IsValid()
        {
            return true;
        }

        public bool IsExist()
        {
            return File.Exists(this.FileName);
        }

        /// <summary>
        /// SetDefaultNS is not called here, so DefaultNS comes lazily from the loaded root. On
        /// failure Doc is cleared and false is returned instead of an exception.
        /// </summary>
        public virtual bool Init()
        {
            try
            {
                this.Doc = XDocument.Load(this.FileName);

                this.SetSerializeNS();

                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error($"XDocBase Init error, message is {e.Message}");

                this.Doc = null;

                return false;
            }
        }

        public void SetSerializeNS(XmlSerializerNamespaces serializeNS)
        {
            this.SerializeNS = serializeNS;
        }

        public void SetXPath(string xPath)
        {
            this.XPathSource = this.XPath = xPath;
        }

        protected bool Create(string xPath)
        {
            // When IsCreateNew is false, Create returns without changing any state.
            if (!this.IsCreateNew)
            {
                return false;
            }

            this.XPathSource = this.XPath = xPath;

           
            // Namespaces are set before ParseXPath so the subclass can use them when it rewrites
            // the path. DecorateCreate runs after OperType is set to CreateNew.
            this.SetDefaultNS();

            this.SetSerializeNS();

            this.XPath = this.ParseXPath();

            this.OperType = OperationType.CreateNew;

            this.DecorateCreate();

            return this.internalCreate();
        }

        protected bool Update(string xPath)
        {
            // By default an existing target has its children replaced rather than appended to.
            return this.Update(xPath, true);
        }

        protected bool Update(string xPath, bool isReplace)
        {
            // always recursive backward until to root node.
            return this.Update(xPath, isReplace, true);
        }

        protected bool Update(string xPath, bool isReplace, bool isLoop)
        {
            if (this.Doc == null || string.IsNullOrWhiteSpace(xPath))
            {
                LogWrapper.Logger.Warn($"XDocBase Update, Doc or xPath is null! ");

                return false;
            }

            // XPathSource keeps the caller's path. XPath holds the parsed form and later moves up
            // toward the root during the ancestor search.
            this.XPathSource = this.XPath = xPath;

            this.isReplace = isReplace;

            this.isLoop = isLoop;

            this.XPath = this.ParseXPath();

            return internalUpdate();

        }

        protected bool UpdateAll(string xPath, bool isReplace, bool isLoop)
        {
            return false;
        }


        public XElement Find(string xPath)
        {
            if (this.Doc == null)
            {
                LogWrapper.Logger.Warn($"XDocBase Find, Doc is null! ");

                return null;
            }

            try
            {
                // When a manager exists, each step gets the defaultNS prefix so that unprefixed
                // names such as settings match elements in the default namespace.
                string parsedPath = this.NSManager == null ? xPath : XPathHelper.ParseToXElement(xPath, DefaultNSPrefix);

                // Returns the first matching element or null. An invalid expression throws, is
                // logged below, and also gives null.
                var result = this.Doc.XPathSelectElement(parsedPath, this.NSManager);

                return result;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error($"XDocBase Find error, message is " + e.ToString());

                return null;
            }

        }

        public virtual void Dispose()
        {
            // Clears the operation and namespace state but keeps FileName, IsCreateNew, isReplace
            // and isLoop, so Init can load the file again afterwards.
            this.Doc = null;

            this.defaultNS = string.Empty;

            this.XPathSource = string.Empty;

            this.XPath = string.Empty;

            this.CurrentNode = null;

            this.SerializeNS = null;

            this.OperType = OperationType.UnKnown;

            this.nsManager = null;

            this.parentXPath = string.Empty;

            this.parentNode = null;
        }

        private bool internalCreate()
        {
            try
            {
                // Replaces any loaded document and overwrites the file at FileName.
                this.Doc = new XDocument();

                this.Doc.Add(this.NewNode);

                this.Doc.Save(this.FileName);

                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error($"XDocBase internalCreate error, message is {e.ToString()}");

                return false;
            }
        }

        private bool internalUpdate()
        {
            // The parent path is recomputed on every recursive step, so parentXPath always belongs
            // to the current XPath. A path whose parent cannot be derived ends the climb with
            // false.
            if (string.IsNullOrWhiteSpace(this.XPath) || !parseXPathToParent())
            {
                LogWrapper.Logger.Warn($"XDocBase internalUpdate, XPath or parent xPath is empty! ");

                return false;
            }

            // Called again on every recursion step, before the lookup and before OperType is set.
            this.DecorateUpdate();

            this.CurrentNode = this.Find(this.XPath);

            if (this.CurrentNode == null) // add.
            {
                if (!this.isLoop) 
                {
                    LogWrapper.Logger.Warn($"XDocBase internalUpdate failed, isLoop is false!");

                    return false;
                }

                // Example: for XPath /a/b/c with /a/b missing but /a present, both c and /a/b
                // fail, so XPath becomes /a/b. The next call then finds /a and adds NewNode's
                // children under it.
                if ((this.parentNode = this.Find(this.parentXPath)) == null)
                {
                    this.XPath = this.parentXPath;

                    return internalUpdate();
                }

                this.OperType = OperationType.AddUpdate;

                // Only NewNode's child elements are inserted, not NewNode itself; if NewNode is
                // null, nothing is added.
                this.parentNode.Add(this.NewNode?.Elements());
            }
            else
            {
                if (this.isReplace) // replace all child nodes.
                {
                    this.OperType = OperationType.Replace; 

                    // ReplaceNodes removes all existing children first, so a null NewNode leaves
                    // CurrentNode empty.
                    this.CurrentNode.ReplaceNodes(this.NewNode?.Elements());
                }
                else
                {
                    this.OperType = OperationType.Append;

                    this.CurrentNode.Add(this.NewNode?.Elements());
                }

            }

            try
            {
                // The changes made above stay in Doc even if saving fails.
                this.Doc.Save(this.FileName);

                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error($"XDocBase internalUpdate error, message is {e.ToString()}");

                return false;
            }
        }

        private bool parseXPathToParent()
        {
            // The out argument writes straight into the public parentXPath field.
            return XPathHelper.ParseToParent(this.XPath, out this.parentXPath);

        }
    }
}
