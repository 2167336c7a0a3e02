/*
 * Lists seven application kinds as an enum whose values count up from zero.
 */
namespace TelemetryWrapper.CoreData
{
    /// <summary>
    /// Application type
    /// </summary>
    public enum AppEnum
    {
        SOSAPP,
        AgentService,
        PostOnce,
        Utility,
        OSRI,
        HelperApp,
        Plugin
    }
}
