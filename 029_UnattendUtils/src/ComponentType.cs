/*
 * Names the components handled here; each XmlEnum gives the text written to a component element's
 * name attribute.
 */
using System.Xml.Serialization;

namespace UnattendUtils
{
    public enum ComponentType
    {
        [XmlEnum(Name = "UnKnown")]
        UnKnown,

        [XmlEnum(Name = "Microsoft-Windows-Deployment")]
        Deployment = 1,

        [XmlEnum(Name = "Microsoft-Windows-International-Core")]
        InternationalCore = 2,

        [XmlEnum(Name = "Microsoft-Windows-Shell-Setup")]
        ShellSetup = 3,
    }
}
