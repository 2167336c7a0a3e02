/*
 * Models the International-Core component with its locale settings and preset component
 * attributes, and rebinds an already built instance to another component's attributes.
 */
using System.Xml.Serialization;

namespace UnattendUtils.Components
{
    public enum DeviceForm
    {
        Unknown,
        Phone,
        Tablet,
        Desktop,
        Notebook,
        Convertible,
    }

    public enum ExpressSettings
    {
        On1 = 1,
        On2 = 2,
        Off = 3,
    }

    public enum NtLocation
    {
        Home,
        Work,
        Other,
    }

    public class InternationalCoreComponent : ComponentBase
    {
        /// <summary>
        /// the system language and locale of the current Windows installation
        /// </summary>
        public string SystemLocale { get; set; }

        /// <summary>
        /// the default user interface language
        /// </summary>
        public string UILanguage { get; set; }

        /// <summary>
        /// user locale
        /// </summary>
        public string UserLocale { get; set; }

        /// <summary>
        /// input locale
        /// </summary>
        public string InputLocale { get; set; }

        /// <summary>
        /// Presets every attribute so a freshly built instance serializes with complete component
        /// attributes; SetComponentBase later overwrites all four string values, with null if its
        /// argument is null.
        /// </summary>
        public InternationalCoreComponent()
        {
            this.ComponentType = ComponentType.InternationalCore;
            this.ProcessorArchitecture = "amd64";
            this.PublicKeyToken = "31bf3856ad364e35";
            this.VersionScope = "nonSxS";
            this.Language = "neutral";
        }

        /// <summary>
        /// Returns node itself, not a copy, after SetComponentBase copies the attributes of
        /// component onto it and resets ComponentType; any node that is not an
        /// InternationalCoreComponent, null included, yields null and component is ignored.
        /// </summary>
        public InternationalCoreComponent GetComponent(ComponentBase component, object node)
        {
            var result = node as InternationalCoreComponent;
            var comp = node as InternationalCoreComponent;
            if (!(node is InternationalCoreComponent))
            {
                return result;
            }

            comp.SetComponentBase(component);
            return result;
        }

        public override ComponentType GetComponentType()
        {
            return ComponentType.InternationalCore;
        }
    }
}
