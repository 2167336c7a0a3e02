// Plain stand-in for Windows System Image Manager's object model (namespace
// Microsoft.ComponentStudio.ComponentPlatformInterface), part of the Windows ADK and served by no package registry.
// It holds only the calls that 029 UnattendApi makes. An answer file is the unattend XML it was opened from; each
// setting the caller creates is written into it at once, under settings[@pass]/component[@name], and SaveAs writes
// the file. The stand-in reads no image catalog (.clg): it finds no component in one, so callers take their own
// identities, and Validate has no component schemas to check against.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.ComponentStudio.ComponentPlatformInterface
{
    public enum ConfigurationPass { auditSystem, auditUser, oobeSystem }

    public enum CreateOptions { None, CreateIfNotExist }

    public enum SensitiveDataOption { ReEncrypt }

    public enum ConfirmOverwriteResult { NoToAll }

    public class MergeXmlEventArgs : EventArgs
    {
        public ConfirmOverwriteResult ConfirmationResult { get; set; }
    }

    public class Identity
    {
        public Identity(string name, string publicKeyToken, Version version, string processorArchitecture, string language, string versionScope)
        {
            Name = name;
            PublicKeyToken = publicKeyToken;
            ProcessorArchitecture = processorArchitecture;
            Language = language;
            VersionScope = versionScope;
        }

        public string Name { get; }
        public string PublicKeyToken { get; }
        public string ProcessorArchitecture { get; }
        public string Language { get; }
        public string VersionScope { get; }
    }

    public sealed class Cpi
    {
        public static Cpi Instance { get; } = new Cpi();

        public OfflineImage OpenImageCatalog(string catalogPath) => new OfflineImage();

        public AnswerFile OpenAnswerFile(string answerFilePath) => new AnswerFile(XDocument.Load(answerFilePath));

        public AnswerFile OpenAnswerFile(string answerFilePath, string catalogPath) => OpenAnswerFile(answerFilePath);

        /// <summary>The Windows image mounted (or applied) at imagePath; its catalog sits beside the image.</summary>
        public OfflineImageInfo GetOfflineImageInfo(string imagePath)
        {
            if (!System.IO.Directory.Exists(imagePath))
                throw new System.IO.DirectoryNotFoundException(imagePath);
            return new OfflineImageInfo(imagePath);
        }

        /// <summary>Lets go of the servicing stack that reading an image loads, so the image can be unmounted.</summary>
        public static void ReleasePathToServicingStack()
        {
        }
    }

    public class OfflineImageInfo
    {
        internal OfflineImageInfo(string imagePath)
        {
            ImageName = System.IO.Path.GetFileName(imagePath.TrimEnd('\\', '/'));
            CatalogPath = System.IO.Path.Combine(imagePath, ImageName + ".clg");
        }

        public string ImageName { get; }

        public string CatalogPath { get; }

        // Building a catalog needs the image's servicing stack, which only Windows has.
        public void CreateCatalog() => throw new PlatformNotSupportedException("Windows SIM can't build an image catalog here.");
    }

    public class OfflineImage
    {
        // The catalog's binary format is not read here: no component is found in it.
        public Identity FindComponentIdentity(string componentName) => null;
    }

    public class AnswerFile
    {
        internal static readonly XNamespace Unattend = "urn:schemas-microsoft-com:unattend";
        internal static readonly XNamespace Wcm = "http://schemas.microsoft.com/WMIConfig/2002/State";
        private readonly XDocument document;

        internal AnswerFile(XDocument document)
        {
            if (document.Root?.Name != Unattend + "unattend")
            {
                throw new InvalidOperationException("Not an answer file: the root is not unattend.");
            }
            this.document = document;
            if (document.Root.GetPrefixOfNamespace(Wcm) == null)
            {
                document.Root.SetAttributeValue(XNamespace.Xmlns + "wcm", Wcm.NamespaceName);
            }
            SettingOverrides = new AnswerFileSettingOverrides(this);
            ComponentSettings = new AnswerFileComponentSettings(this);
        }

        public event EventHandler<MergeXmlEventArgs> ConfirmOverwriteXml;

        public AnswerFileSettingOverrides SettingOverrides { get; }

        public AnswerFileComponentSettings ComponentSettings { get; }

        public void Validate()
        {
        }

        // Values are written as the caller gave them (a hidden password stays as it was encoded).
        public void SaveAs(string path, SensitiveDataOption option)
        {
            document.Save(path);
        }

        internal XElement Component(Identity identity, ConfigurationPass pass)
        {
            XElement settings = document.Root.Elements(Unattend + "settings").FirstOrDefault(s => (string)s.Attribute("pass") == pass.ToString());
            if (settings == null)
            {
                settings = new XElement(Unattend + "settings", new XAttribute("pass", pass.ToString()));
                document.Root.Add(settings);
            }
            XElement component = settings.Elements(Unattend + "component").FirstOrDefault(c => (string)c.Attribute("name") == identity.Name);
            if (component == null)
            {
                component = new XElement(Unattend + "component",
                    new XAttribute("name", identity.Name),
                    new XAttribute("processorArchitecture", identity.ProcessorArchitecture),
                    new XAttribute("publicKeyToken", identity.PublicKeyToken),
                    new XAttribute("language", identity.Language),
                    new XAttribute("versionScope", identity.VersionScope));
                settings.Add(component);
            }
            return component;
        }
    }

    public class AnswerFileSettingOverrides
    {
        private readonly AnswerFile answerFile;

        internal AnswerFileSettingOverrides(AnswerFile answerFile)
        {
            this.answerFile = answerFile;
        }

        public AnswerFileSettingOverride Create(Identity identity, string path, ConfigurationPass pass, CreateOptions options)
        {
            return new AnswerFileSettingOverride(SettingOverrides.Find(answerFile.Component(identity, pass), path));
        }
    }

    public class AnswerFileComponentSettings
    {
        private readonly AnswerFile answerFile;

        internal AnswerFileComponentSettings(AnswerFile answerFile)
        {
            this.answerFile = answerFile;
        }

        public AnswerFileComponentSetting Create(Identity identity, ConfigurationPass pass, CreateOptions options)
        {
            return new AnswerFileComponentSetting(answerFile.Component(identity, pass));
        }
    }

    public class AnswerFileComponentSetting
    {
        internal AnswerFileComponentSetting(XElement component)
        {
            SettingOverrides = new SettingOverrides(component);
        }

        public SettingOverrides SettingOverrides { get; }
    }

    // A setting path ("UserAccounts/LocalAccounts/LocalAccount") under a component or another setting.
    public class SettingOverrides
    {
        private readonly XElement parent;

        internal SettingOverrides(XElement parent)
        {
            this.parent = parent;
        }

        public SettingOverride Create(string path, CreateOptions options) => new SettingOverride(Find(parent, path));

        internal static XElement Find(XElement parent, string path)
        {
            foreach (string name in path.Split('/'))
            {
                XElement child = parent.Element(AnswerFile.Unattend + name);
                if (child == null)
                {
                    child = new XElement(AnswerFile.Unattend + name);
                    parent.Add(child);
                }
                parent = child;
            }
            return parent;
        }
    }

    public class SettingOverride
    {
        public enum ActionType { None, Add }

        internal SettingOverride(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; set; }

        // A setting needs a value: null throws ArgumentNullException.
        public string Value
        {
            get => Element.Value;
            set => Element.Value = value;
        }
    }

    public class AnswerFileSettingOverride : SettingOverride
    {
        private ActionType action;

        internal AnswerFileSettingOverride(XElement element) : base(element)
        {
        }

        // Add makes the setting a new list item (wcm:action="add") beside those already there.
        public ActionType Action
        {
            get => action;
            set
            {
                action = value;
                if (value == ActionType.Add && Element.HasElements)
                {
                    var item = new XElement(Element.Name);
                    Element.Parent.Elements(Element.Name).Last().AddAfterSelf(item);
                    Element = item;
                }
                if (value == ActionType.Add)
                {
                    Element.SetAttributeValue(AnswerFile.Wcm + "action", "add");
                }
            }
        }

        public SettingOverrides SettingOverrides => new SettingOverrides(Element);
    }
}
