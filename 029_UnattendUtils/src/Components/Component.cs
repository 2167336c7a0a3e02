using System.Xml.Serialization;

namespace UnattendUtils.Components
{
    /// <summary>
    /// The XmlInclude list lets the serializer accept and write the three derived components
    /// wherever ComponentBase is declared. A new component type must be added here too.
    /// </summary>
    [XmlRoot(ElementName = "component")]  // not using Windows-Deployment as rootname
    [XmlInclude(typeof(DeploymentComponent))]
    [XmlInclude(typeof(InternationalCoreComponent))]
    [XmlInclude(typeof(ShellSetupComponent))]
    public class ComponentBase
    {
        /// <summary>
        /// attribute processorArchitecture
        /// </summary>
        [XmlAttribute("processorArchitecture")]
        public string ProcessorArchitecture { get; set; }

        /// <summary>
        /// attribute publicKeyToken
        /// </summary>
        [XmlAttribute("publicKeyToken")]
        public string PublicKeyToken { get; set; }

        /// <summary>
        /// attribute versionScope
        /// </summary>
        [XmlAttribute("versionScope")]
        public string VersionScope { get; set; }

        /// <summary>
        /// attribute name
        /// </summary>
        [XmlAttribute("name")]
        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// attribute language
        /// </summary>
        [XmlAttribute("language")]
        public string Language { get; set; }

        /// <summary>
        /// The base returns UnKnown. Each derived component overrides this so that SetComponentBase
        /// stamps its own type.
        /// </summary>
        public virtual ComponentType GetComponentType()
        {
            return ComponentType.UnKnown;
        }

        /// <summary>
        /// set component base
        /// </summary>
        /// <param name="component"></param>
        public void SetComponentBase(ComponentBase component)
        {
            // A null source clears these four attributes to null instead of throwing.
            this.ProcessorArchitecture = component?.ProcessorArchitecture;
            this.PublicKeyToken = component?.PublicKeyToken;
            this.VersionScope = component?.VersionScope;
            this.Language = component?.Language;
            // The type comes from this object's override, never from the source, so copying from a
            // base of another kind cannot change it.
            this.ComponentType = this.GetComponentType();
        }
    }

    /// <summary>
    /// previous node is Settings + component(s), restore to DeploymentComponent
    /// </summary>
    public class AuditComputerName
    {
        public bool MustReboot { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// previous node is Settings + component(s), restore to DeploymentComponent
    /// </summary>
    public class Reseal
    {
        public ResealMode Mode { get; set; }

        public bool ForceShutdownNow { get; set; }
    }

    /// <summary>
    /// The explicit values and XmlEnum names fix both the numeric and the XML form, so renaming a
    /// member does not change the written text.
    /// </summary>
    public enum ResealMode
    {
        [XmlEnum(Name = "Audit")]
        Audit = 0,

        [XmlEnum(Name = "OOBE")]
        OOBE = 1,
    }

    public class Generalize
    {
        public ResealMode Mode { get; set; }

        public bool ForceShutdownNow { get; set; }
    }

    /// <summary>
    /// previous node is Settings + component(s), restore to DeploymentComponent
    /// </summary>
    public class ExtendOSPartition
    {
        public bool Extend { get; set; }

        public uint Size { get; set; }
    }

    /// <summary>
    /// previous node is Settings + component(s), restore to DeploymentComponent
    /// </summary>
    public class Credentials
    {
        public string Domain { get; set; }

        public string Password { get; set; }

        public string Username { get; set; }
    }

    /// <summary>
    /// previous node is Settings + component(s), restore to DeploymentComponent
    /// </summary>
    public class RunAsynchronousCommand
    {
        /// <summary>
        /// DomainAccount "FQDN\Administrator"
        /// </summary>
        public Credentials Credentials { get; set; }

        /// <summary>
        /// the text value of Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// odrder start with 1
        /// </summary>
        public uint Order { get; set; }

        /// <summary>
        /// the text value of path
        /// </summary>
        public string Path { get; set; }
    }

    /// <summary>
    /// previous node is Settings + component(s), restore to DeploymentComponent
    /// </summary>
    public class RunAsynchronous
    {
        /// <summary>
        /// XmlElement on the array writes each command as a repeated RunAsynchronousCommand element
        /// directly under RunAsynchronous, with no wrapper element.
        /// </summary>
        [XmlElement("RunAsynchronousCommand")]
        public RunAsynchronousCommand[] RunAsynchronousCommands { get; set; }
    }

    /// <summary>
    /// previous node is Settings + component(s), restore to DeploymentComponent
    /// </summary>
    public class RunSynchronousCommand : IPropertyValue
    {
        /// <summary>
        /// DomainAccount "FQDN\Administrator"
        /// </summary>
        public Credentials Credentials { get; set; }

        /// <summary>
        /// the text value of Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// odrder start with 1
        /// </summary>
        public uint Order { get; set; }

        /// <summary>
        /// the text value of path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// WillReboot
        /// </summary>
        public WillReboot WillReboot { get; set; }

        /// <summary>
        /// Matches on Description only, using current-culture case-insensitive comparison through
        /// Common.Equal.
        /// </summary>
        public bool IsEqual(string value)
        {
            return Common.Equal(this.Description, value, System.StringComparison.CurrentCultureIgnoreCase, true);
        }

        /// <summary>
        /// Attribute 'action' is reserved by XmlSerializer and must be matching namespace='http://schemas.microsoft.com/WMIConfig/2002/State'.
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; } = "add";
    }

    /// <summary>
    /// There are no XmlEnum names, so the member names are the XML text and renaming one changes
    /// the output.
    /// </summary>
    public enum WillReboot
    {
        Never,
        Always,
        OnRequest,
    }

    /// <summary>
    /// previous node is Settings + component(s), restore to DeploymentComponent
    /// </summary>
    public class RunSynchronous
    {
        /// <summary>
        /// As with RunAsynchronous, the list items are written as repeated RunSynchronousCommand
        /// elements with no wrapper element.
        /// </summary>
        [XmlElement("RunSynchronousCommand")]
        public System.Collections.Generic.List<RunSynchronousCommand> RunSynchronousCommands { get; set; }
    }

    /// <summary>
    /// Overrides GetComponentType so that copies and serialization carry Deployment.
    /// </summary>
    public class DeploymentComponent : ComponentBase
    {
        public AuditComputerName AuditComputerName { get; set; }

        public string DuplicatorDescription { get; set; }

        public ExtendOSPartition ExtendOSPartition { get; set; }

        public override ComponentType GetComponentType()
        {
            return ComponentType.Deployment;
        }

        public Reseal Reseal { get; set; }

        public Generalize Generalize { get; set; }

        public RunAsynchronous RunAsynchronous { get; set; }

        public RunSynchronous RunSynchronous { get; set; }


        /// <summary>
        /// Builds a Deployment component from the attributes of a base component and one node,
        /// picked by inputType. A null component gives null. A null node gives the component itself
        /// only if it already is a DeploymentComponent, otherwise null. A node that does not match
        /// inputType becomes null through the cast.
        /// </summary>
        public DeploymentComponent GetComponent(ComponentBase component, ResealMode resealMode, NodeType inputType, object node)
        {
            if (component == null)
            {
                return null;
            }

            if (node == null)
            {
                return component as DeploymentComponent;
            }

            DeploymentComponent temp = null;
            switch (inputType)
            {
                case NodeType.Deployment:
                    // This case changes and returns the passed node itself rather than a copy, so
                    // the caller's object gets the base attributes.
                    temp = node as DeploymentComponent;
                    temp?.SetComponentBase(component);
                    break;
                case NodeType.Reseal:
                    temp = this.GetComponent(component, resealMode, node as Reseal);
                    break;
                case NodeType.RunSynchronous:
                    temp = this.GetComponent(component, resealMode, node as RunSynchronous);
                    break;
                default:
                    // Any other inputType is logged and returns null.
                    LogWrapper.Logger.Warn("");
                    break;
            }
            return temp;
        }

        /// <summary>
        /// get deployment component with reseal
        /// </summary>
        /// <param name="component"></param>
        /// <param name="resealMode"></param>
        /// <param name="reseal"></param>
        /// <returns></returns>
        private DeploymentComponent GetComponent(ComponentBase component, ResealMode resealMode, Reseal reseal)
        {
            // Returns a new component holding only Reseal. The attributes are copied field by
            // field, and a null component leaves them null.
            return new DeploymentComponent()
            {
                ProcessorArchitecture = component?.ProcessorArchitecture,
                PublicKeyToken = component?.PublicKeyToken,
                VersionScope = component?.VersionScope,
                Language = component?.Language,
                ComponentType = ComponentType.Deployment,
                Reseal = reseal,
            };
        }

        /// <summary>
        /// get deployment component with runSync
        /// </summary>
        /// <param name="component"></param>
        /// <param name="resealMode"></param>
        /// <param name="runSync"></param>
        /// <returns></returns>
        private DeploymentComponent GetComponent(ComponentBase component, ResealMode resealMode, RunSynchronous runSync)
        {
            // A Reseal with the given mode and ForceShutdownNow false is always added next to the
            // RunSynchronous node. For example, passing OOBE writes Reseal Mode OOBE together with
            // the commands.
            return new DeploymentComponent()
            {
                ProcessorArchitecture = component?.ProcessorArchitecture,
                PublicKeyToken = component?.PublicKeyToken,
                VersionScope = component?.VersionScope,
                Language = component?.Language,
                ComponentType = ComponentType.Deployment,
                Reseal = new Reseal()
                {
                    Mode = resealMode,
                    ForceShutdownNow = false,
                },
                RunSynchronous = runSync,
            };
        }
    }
}
