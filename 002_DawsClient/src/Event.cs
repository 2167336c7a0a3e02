using System;

namespace DawsClient
{
    /// <summary>One event for the DAWS backend, with the keys of the application that sends it.</summary>
    public class Event
    {
        public string ApiKey { get; set; }
        public string SecretKey { get; set; }
        public EventType EventType { get; set; }
        public DateTime EventDateTime { get; set; }
        public string AppVersion { get; set; }
        public string Url { get; set; }
        public string Filename { get; set; }
        public string FileVersion { get; set; }
        public long FileSize { get; set; }
        public int ExitCode { get; set; }
        public string ItemName { get; set; }
        public string AdditionalData1 { get; set; }
        public string AdditionalData2 { get; set; }
        public string EventTrackingCode { get; set; }
    }
}
