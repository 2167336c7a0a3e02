namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>The device that the events describe.</summary>
    public class DeviceProfile
    {
        public string ServiceTag { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }
    }
}
