using System.Collections.Generic;

namespace WinIso2Usb.Telemetry
{
    /// <summary>The telemetry of one page: its data as key-value pairs, queued or logged by Send.</summary>
    public interface IManager
    {
        List<KeyValuePair<string, string>> GenerateTelemetryData();

        void Reset();

        void Send();
    }
}
