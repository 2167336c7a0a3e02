/*
 * Reports that a helper application was installed or uninstalled. Three small subclasses each set
 * a fixed AppName and read AppVer from TorritixApplicationInfoHelper. The abstract base picks
 * EventName from the Operation it is given and always sets the type to Status.
 */
using SOSDataContract.BusinessData;
using TelemetryWrapper.CoreData;
using utilities;

namespace SOSDataContract.CommonEvent
{
    /// <summary>
    /// AppVer is read once, when the object is built.
    /// </summary>
    public class AgentOperation : AppOperationBaseEvent
    {
        public AgentOperation(Operation operation) : base(operation)
        {
            AppName = "AGENT";
            AppVer = TorritixApplicationInfoHelper.GetAgentVersion();
        }

        /// <summary>
        /// Only AppName is reset; AppVer keeps the version read in the constructor.
        /// </summary>
        public override void GenerateDummyData()
        {
            AppName = "AGENT";
        }
    }

    /// <summary>
    /// Built the same way as AgentOperation, but with its own name and version getter.
    /// </summary>
    public class PluginOperation : AppOperationBaseEvent
    {
        public PluginOperation(Operation operation) : base(operation)
        {
            AppName = "PLUGIN";
            AppVer = TorritixApplicationInfoHelper.GetPluginVersion();
        }

        public override void GenerateDummyData()
        {
            AppName = "PLUGIN";
        }
    }

    /// <summary>
    /// Same as the other two subclasses, with its own name and version getter.
    /// </summary>
    public class HelpToolOperation : AppOperationBaseEvent
    {
        public HelpToolOperation(Operation operation) : base(operation)
        {
            AppName = "HELPAPP";
            AppVer = TorritixApplicationInfoHelper.GetHelpToolVersion();
        }

        public override void GenerateDummyData()
        {
            AppName = "HELPAPP";
        }
    }

    public abstract class AppOperationBaseEvent : SOSBaseEvent
    {
        [TelemetryEvent(Name = "app_name", IsEventData = true)]
        public string AppName { get; set; }

        /// <summary>
        /// Unlike AppName, this attribute gives no Name.
        /// </summary>
        [TelemetryEvent(IsEventData = true)]
        public string AppVer { get; set; }

        public enum Operation
        {
            Install,
            Uninstall
        }

        /// <summary>
        /// Install sets no EventName, so it keeps whatever the SOSBaseEvent constructor left.
        /// Uninstall gives APP_UNINSTALL, and a value outside the enum, such as (Operation)5, gives
        /// NA.
        /// </summary>
        public AppOperationBaseEvent(Operation operation)
        {
            switch (operation)
            {
                case Operation.Install:
                    {
                        break;
                    }
                case Operation.Uninstall:
                    {
                        EventName = "APP_UNINSTALL";
                        break;
                    }
                default:
                    {
                        EventName = "NA";
                        break;
                    }
            }
            EventType = EventTypeEnum.Status;
        }
    }

    
}
