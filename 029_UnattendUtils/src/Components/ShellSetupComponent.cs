using System.Xml.Serialization;

namespace UnattendUtils.Components
{
    /// <summary>
    /// Used for account, administrator and autologon passwords. PlainText tells how Value is to be
    /// read.
    /// </summary>
    public class AccountPassword
    {
        /// <summary>
        /// text value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// true: plantex false: encrypted
        /// </summary>
        public bool PlainText { get; set; }
    }

    /// <summary>
    /// local account
    /// </summary>
    public class LocalAccount
    {
        /// <summary>
        /// the action attributes value PreserveGroupOnMove must be add or remove
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; }

        /// <summary>
        /// This specifies a description for the local user.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// This specifies the display name of the local user. The display name is the text that is shown to users on Windows operating systems.
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// This specifies the group that is associated with the local user.
        /// </summary>
        public string Group { get; set; } = string.Empty;

        /// <summary>
        /// This specifies the login name that the user must provide to access the computer.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This specifies the password that the user must enter to log on to the computer.
        /// </summary>
        public AccountPassword Password { get; set; }
    }

    /// <summary>
    /// XmlElement writes each account as a repeated LocalAccount element under LocalAccounts. The
    /// name LocalAccountInfos never appears in the XML.
    /// </summary>
    public class LocalAccounts
    {
        [XmlElement("LocalAccount")]
        public System.Collections.Generic.List<LocalAccount> LocalAccountInfos { get; set; }
    }

    /// <summary>
    /// domain account
    /// </summary>
    public class DomainAccount
    {
        /// <summary>
        /// the action attributes value PreserveGroupOnMove must be add or remove
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// This specifies the group that is associated with the local user.
        /// </summary>
        public string Group { get; set; }
    }

    /// <summary>
    /// domain account list
    /// </summary>
    public class DomainAccountList
    {
        /// <summary>
        /// the action attributes value PreserveGroupOnMove must be add or remove
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; }

        /// <summary>
        /// The accounts are written as repeated DomainAccount elements directly inside
        /// DomainAccountList, next to Domain.
        /// </summary>
        [XmlElement("DomainAccount")]
        public System.Collections.Generic.List<DomainAccount> DomainAccount { get; set; }

        public string Domain { get; set; }
    }

    public class DomainAccounts
    {
        /// <summary>
        /// Each list is a repeated DomainAccountList element under DomainAccounts, with no extra
        /// wrapper.
        /// </summary>
        [XmlElement("DomainAccountList")]
        public System.Collections.Generic.List<DomainAccountList> DomainAccountList { get; set; }
    }

    public class UserAccounts
    {
        public LocalAccounts LocalAccounts { get; set; }

        public DomainAccounts DomainAccounts { get; set; }

        /// <summary>
        /// the administrator password
        /// </summary>
        public AccountPassword AdministratorPassword { get; set; }
    }

    /// <summary>
    /// All three flags default to true, and bool values are always written, so a new instance emits
    /// true for each one.
    /// </summary>
    public class VMMode
    {
        public bool SkipAdministratorProfileRemoval { get; set; } = true;

        public bool SkipNotifyUILanguageChange { get; set; } = true;

        public bool SkipWinREInitialization { get; set; } = true;
    }

    /// <summary>
    /// The defaults hide every listed page. XmlSerializer always writes these values, so an unset
    /// instance emits them as they stand.
    /// </summary>
    public class OobeBehavior
    {
        public bool HideEULAPage { get; set; } = true;

        public bool HideLocalAccountScreen { get; set; } = true;

        public bool HideOEMRegistrationScreen { get; set; } = true;

        public bool HideOnlineAccountScreens { get; set; } = true;

        public bool HideWirelessSetupInOOBE { get; set; } = true;

        /// <summary>
        /// Defaults to 3 when not set.
        /// </summary>
        public int ProtectYourPC { get; set; } = 3;
    }

    /// <summary>
    /// Enabled defaults to true and LogonCount to 1, so a new instance writes a single automatic
    /// logon unless these are changed.
    /// </summary>
    public class AutoLogon
    {
        public bool Enabled { get; set; } = true;

        public int LogonCount { get; set; } = 1;

        public AccountPassword Password { get; set; }

        public string Username { get; set; }
    }

    /// <summary>
    /// Action has no default, so it is null unless set, and XmlSerializer then leaves the attribute
    /// out.
    /// </summary>
    public class SynchronousCommand : IPropertyValue
    {
        /// <summary>
        /// the action attributes value PreserveGroupOnMove must be add or remove
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; }

        /// <summary>
        /// the text value of cmd
        /// </summary>
        public string CommandLine { get; set; }

        /// <summary>
        /// the text value of Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// the text value of order
        /// </summary>
        public uint Order { get; set; }

        /// <summary>
        /// the text value of RequiresUserInput
        /// </summary>
        public bool RequiresUserInput { get; set; }

        /// <summary>
        /// Items are keyed by Description with current-culture case-insensitive comparison. Two
        /// commands with the same Description text match the same key.
        /// </summary>
        public bool IsEqual(string value)
        {
            return Common.Equal(this.Description, value, System.StringComparison.CurrentCultureIgnoreCase, true);
        }
    }

    public class FirstLogonCommands
    {
        /// <summary>
        /// Commands are written as repeated SynchronousCommand elements directly under
        /// FirstLogonCommands.
        /// </summary>
        [XmlElement("SynchronousCommand")]
        public System.Collections.Generic.List<SynchronousCommand> SynchronousCommands { get; set; }
    }

    /// <summary>
    /// Has the same shape as SynchronousCommand but serializes as AsynchronousCommand inside
    /// LogonCommands.
    /// </summary>
    public class AsynchronousCommand : IPropertyValue
    {
        /// <summary>
        /// the action attributes value PreserveGroupOnMove must be add or remove
        /// </summary>
        [XmlAttribute(AttributeName = "action", Namespace = "http://schemas.microsoft.com/WMIConfig/2002/State")]
        public string Action { get; set; }

        /// <summary>
        /// the text value of cmd
        /// </summary>
        public string CommandLine { get; set; }

        /// <summary>
        /// the text value of Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// the text value of order
        /// </summary>
        public uint Order { get; set; }

        /// <summary>
        /// the text value of RequiresUserInput
        /// </summary>
        public bool RequiresUserInput { get; set; }

        /// <summary>
        /// Keyed by Description in the same way as SynchronousCommand.
        /// </summary>
        public bool IsEqual(string value)
        {
            return Common.Equal(this.Description, value, System.StringComparison.CurrentCultureIgnoreCase, true);
        }
    }

    public class LogonCommands
    {
        /// <summary>
        /// Commands are written as repeated AsynchronousCommand elements directly under
        /// LogonCommands.
        /// </summary>
        [XmlElement("AsynchronousCommand")]
        public System.Collections.Generic.List<AsynchronousCommand> AsynchronousCommands { get; set; }
    }

    /// <summary>
    /// Overrides GetComponentType so that copies and serialization carry ShellSetup.
    /// </summary>
    public class ShellSetupComponent : ComponentBase
    {
        public AutoLogon AutoLogon { get; set; }

        public OobeBehavior OOBE { get; set; }

        public UserAccounts UserAccounts { get; set; }

        public override ComponentType GetComponentType()
        {
            return ComponentType.ShellSetup;
        }

        /// <summary>
        /// Follows the same rules as the Deployment version. A null component gives null. A null
        /// node gives the component only if it already is a ShellSetupComponent. A node that does
        /// not match inputType gives null. Unlike Deployment, an unhandled inputType returns null
        /// without a log entry.
        /// </summary>
        public ShellSetupComponent GetComponent(ComponentBase component, NodeType inputType, object node)
        {
            if (component == null)
            {
                return null;
            }

            if (node == null)
            {
                return component as ShellSetupComponent;
            }

            ShellSetupComponent temp = null;
            switch (inputType)
            {
                case NodeType.ShellSetup:
                    // Changes and returns the passed node itself, not a copy.
                    temp = node as ShellSetupComponent;
                    temp?.SetComponentBase(component);
                    break;
                case NodeType.AutoLogon:
                    temp = this.GetComponent(component, node as AutoLogon);
                    break;
                case NodeType.OOBE:
                    temp = this.GetComponent(component, node as OobeBehavior);
                    break;
                case NodeType.UserAccounts:
                    temp = this.GetComponent(component, node as UserAccounts);
                    break;
                default:
                    break;
            }
            return temp;
        }

        /// <summary>
        /// get shell component with userAccounts
        /// </summary>
        /// <param name="component"></param>
        /// <param name="userAccounts"></param>
        /// <returns></returns>
        private ShellSetupComponent GetComponent(ComponentBase component, UserAccounts userAccounts)
        {
            // The new component carries only UserAccounts. AutoLogon and OOBE stay null, so
            // XmlSerializer leaves them out.
            return new ShellSetupComponent()
            {
                ProcessorArchitecture = component?.ProcessorArchitecture,
                PublicKeyToken = component?.PublicKeyToken,
                VersionScope = component?.VersionScope,
                Language = component?.Language,
                ComponentType = ComponentType.ShellSetup,
                UserAccounts = userAccounts,
            };
        }

        /// <summary>
        /// get shell component with autoLogon
        /// </summary>
        /// <param name="component"></param>
        /// <param name="autoLogon"></param>
        /// <returns></returns>
        private ShellSetupComponent GetComponent(ComponentBase component, AutoLogon autoLogon)
        {
            // The new component carries only AutoLogon. The other sections stay null.
            return new ShellSetupComponent()
            {
                ProcessorArchitecture = component?.ProcessorArchitecture,
                PublicKeyToken = component?.PublicKeyToken,
                VersionScope = component?.VersionScope,
                Language = component?.Language,
                ComponentType = ComponentType.ShellSetup,
                AutoLogon = autoLogon,
            };
        }

        /// <summary>
        /// get shell component with oobeBehavior
        /// </summary>
        /// <param name="component"></param>
        /// <param name="oobe"></param>
        /// <returns></returns>
        private ShellSetupComponent GetComponent(ComponentBase component, OobeBehavior oobe)
        {
            // The new component carries only OOBE. The other sections stay null.
            return new ShellSetupComponent()
            {
                ProcessorArchitecture = component?.ProcessorArchitecture,
                PublicKeyToken = component?.PublicKeyToken,
                VersionScope = component?.VersionScope,
                Language = component?.Language,
                ComponentType = ComponentType.ShellSetup,
                OOBE = oobe,
            };
        }
    }
}
