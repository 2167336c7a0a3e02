namespace Excal.Telemetry
{
    /// <summary>The program that sends this process's events; its name goes into each event's data (sender=...).</summary>
    public class Telemetry
    {
        public enum App
        {
            Invalid,
            Agent,
            Sos,
            Helper,
            Audit
        }

        private static readonly Telemetry s_instance = new Telemetry();

        public static Telemetry GetInstance()
        {
            return s_instance;
        }

        public App SenderApp { get; set; }
    }
}
