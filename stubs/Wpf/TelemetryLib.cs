// Working replacement for the maker's TelemetryLib, which 003 (the OS Recovery Tool) logs its telemetry events with:
// a Platinum service whose client queues each event, with the device it describes, through the P1 message client
// (008's QueueMessageClient, which posts the queue in batches to the web service). Only the members that 003 calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torritix.Pla.P1.MessageClient;

namespace TelemetryLib
{
    public class PlatinumClient
    {
        private readonly QueueMessageClient _queue;

        public PlatinumClient(QueueMessageClient queue)
        {
            _queue = queue;
        }

        /// <summary>The event values as they are sent: unchanged (the encryptor handed to the message client).</summary>
        public static string DummyHelper(string message) => message;

        /// <summary>Queues the event with the device's service tag, manufacturer and model (when known); false when it can't be queued.</summary>
        public bool LogEvent(string eventName, List<KeyValuePair<string, string>> values, DeviceProfile device)
        {
            var all = values.ToList();
            if (device != null)
            {
                all.Add(new KeyValuePair<string, string>("ServiceTag", device.ServiceTag ?? string.Empty));
                all.Add(new KeyValuePair<string, string>("Manufacturer", device.Manufacturer ?? string.Empty));
                all.Add(new KeyValuePair<string, string>("Model", device.Model ?? string.Empty));
            }

            return _queue.PostLogEvent(eventName, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), all);
        }

        /// <summary>(Re)starts posting the queued events in batches.</summary>
        public void SendBatchEvents() => _queue.ScheduleStart();

        internal void Stop() => _queue.ScheduleStop();
    }

    /// <summary>The program's telemetry service: one client for the application that the configuration names.</summary>
    public class PlatinumService
    {
        /// <summary>Throws ArgumentException for an incomplete configuration (see QueueMessageClient.GetInstance).</summary>
        public PlatinumService(MessageClientConfiguration configuration)
        {
            Client = new PlatinumClient(QueueMessageClient.GetInstance(configuration, PlatinumClient.DummyHelper));
            Client.SendBatchEvents();
        }

        public PlatinumClient Client { get; }

        /// <summary>Stops posting; the queued events stay for the next run.</summary>
        public void StopClient() => Client.Stop();
    }
}
