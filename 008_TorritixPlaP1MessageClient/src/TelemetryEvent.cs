/*
 * Holds the telemetry event base and the enums that classify events; their names are written into
 * message fields such as ET and ETT.
 */
namespace Torritix.Pla.P1.MessageClient
{
    class TelemetryEvent : EventProfile
    {
        internal EventTelementryType EventTelementryType { get; set; }
    }

    internal interface IEventMetric
    {
        string EventValue { get; set; }
    }

    internal enum SoftwareEventType
    {
        HB,
        OTP,
        EventCounter,
        MetricBased
    }

    internal enum EventTelementryType
    {
        SW,
        HW,
        SWC
    }

    internal enum HardwareEventType
    {
        DdvSummaryDaily,
        DdvAlert
    }
}
