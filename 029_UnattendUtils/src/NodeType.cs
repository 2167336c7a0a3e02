/*
 * Declares the setting pass enum, the node kinds that select how a component is rebuilt, and an
 * internal node-access interface.
 */
using System.Xml.Serialization;

namespace UnattendUtils
{
    internal interface IGetNodes
    {
        object GetTNodes();
    }

    /// <summary>
    /// XmlEnum gives the pass names written to XML; an ignore-case parse also maps them, e.g.
    /// "oobeSystem" to OOBESystem.
    /// </summary>
    public enum SettingType
    {
        [XmlEnum(Name = "UnKnown")]
        UnKnown,

        [XmlEnum(Name = "auditSystem")]
        AuditSystem = 1,

        [XmlEnum(Name = "auditUser")]
        AuditUser = 2,

        [XmlEnum(Name = "generalize")]
        Generalize = 3,

        [XmlEnum(Name = "offlineServicing")]
        OfflineServicing = 4,

        [XmlEnum(Name = "oobeSystem")]
        OOBESystem = 5,

        [XmlEnum(Name = "specialize")]
        Specialize = 6,

        [XmlEnum(Name = "windowsPE")]
        WindowsPE = 7,
    }

    /// <summary>
    /// DeploymentComponent.GetComponent handles Deployment, Reseal and RunSynchronous;
    /// ShellSetupComponent.GetComponent handles ShellSetup, AutoLogon, OOBE and UserAccounts.
    /// </summary>
    public enum NodeType
    {
        UnKnown,
        Unattend,
        Settings,
        Deployment,
        Reseal,
        InternationalCore,
        ShellSetup,
        UserAccounts,
        OOBE,
        AutoLogon,
        RunSynchronous,
    }
}
