/*
 * Defines three software event kinds that become flat field messages: a counter that has only a
 * tag, a metric with one string value, and a complex event with a list of key/value pairs. Each
 * constructor chains to its base, which already sets a new id, creation and sent UTC times and a
 * type, and then assigns them again, so the most derived constructor's values are the ones kept.
 * Each class has its own GetEventJson, which fills a JsonFieldItem list and passes it to
 * MessageTransformer.FieldsToMessage.
 */
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.Common.Dto;
using Torritix.Pla.P1.MessageClient.Exceptions;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// Implemented by SoftwareComplexEvent, whose value is a list of key/value pairs rather than a
    /// single string.
    /// </summary>
    internal interface IComplexEvent
    {
        IList<KeyValuePair<string, string>> EventValue { get; set; }

    }
    internal interface IEventTagCounter
    {
        string EventTag { get; set; }
    }

    /// <summary>
    /// Metric event: a counter plus one string value. Its constructor replaces the EventCounter
    /// type set by the base with MetricBased, and encryption support defaults to false.
    /// </summary>
    internal class SoftwareMetricEvent : SoftwareEventCounter, IEventMetric
    {
        public string EventValue
        {
            get; set;
        }
        public bool IsEncryptionSupported { get; set; }

        internal SoftwareMetricEvent(string customEventTag, string eventValue, bool isEncryptionSupported = false) : base(customEventTag)
        {
            EventUniqueId = Guid.NewGuid();
            EventCreatedUtc = DateTime.UtcNow;
            EventType = SoftwareEventType.MetricBased;
            EventTelementryType = EventTelementryType.SW;
            EventSentUtc = DateTime.UtcNow;
            EventTag = customEventTag;
            EventValue = eventValue;
            IsEncryptionSupported = isEncryptionSupported;
        }

        /// <summary>
        /// Adds EV and IsEncryptionSupported to the counter's fields. GetEventJson is not virtual,
        /// so the declared type of the variable decides which version runs: through a
        /// SoftwareEventCounter reference, this object would be written without EV.
        /// </summary>
        internal string GetEventJson()
        {
            List<JsonFieldItem> fields = new List<JsonFieldItem>();

            MessageTransformer.FieldsUpdate(fields, "EUID", EventUniqueId.ToString());
            MessageTransformer.FieldsUpdate(fields, "TS", EventCreatedUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            MessageTransformer.FieldsUpdate(fields, "ESTS", EventSentUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            MessageTransformer.FieldsUpdate(fields, "ET", EventTag);
            MessageTransformer.FieldsUpdate(fields, "EV", EventValue);
            MessageTransformer.FieldsUpdate(fields, "ETT", this.EventTelementryType.ToString());
            MessageTransformer.FieldsUpdate(fields, "IsEncryptionSupported", IsEncryptionSupported.ToString());

            return MessageTransformer.FieldsToMessage(fields);
        }
    }
    /// <summary>
    /// Tag-based counter whose base constructor always receives EventCounter. The private
    /// parameterless constructor means code outside the class must supply a tag.
    /// </summary>
    internal class SoftwareEventCounter : SoftwareEvent, IEventTagCounter
    {
        public string EventTag { get; set; }

        private SoftwareEventCounter() : base(SoftwareEventType.EventCounter) { }
        
        internal SoftwareEventCounter(string customEventTag) : base(SoftwareEventType.EventCounter)
        {
            EventUniqueId = Guid.NewGuid();
            EventCreatedUtc = DateTime.UtcNow;
            EventType = SoftwareEventType.EventCounter;
            EventTelementryType = EventTelementryType.SW;
            EventSentUtc = DateTime.UtcNow;
            EventTag = customEventTag;
        }

        /// <summary>
        /// Writes the same five fields as SoftwareEvent.GetEventJson, but ET holds the custom tag
        /// instead of the event type name.
        /// </summary>
        internal string GetEventJson()
        {
            List<JsonFieldItem> fields = new List<JsonFieldItem>();

            MessageTransformer.FieldsUpdate(fields, "EUID", EventUniqueId.ToString());
            MessageTransformer.FieldsUpdate(fields, "TS", EventCreatedUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            MessageTransformer.FieldsUpdate(fields, "ESTS", EventSentUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            MessageTransformer.FieldsUpdate(fields, "ET", EventTag);
            MessageTransformer.FieldsUpdate(fields, "ETT", this.EventTelementryType.ToString());

            return MessageTransformer.FieldsToMessage(fields);
        }
    }

    /// <summary>
    /// Complex event: encryption support defaults to true, the telemetry type is SWC and the
    /// constructor always sets IsComplexEvent to true.
    /// </summary>
    internal class SoftwareComplexEvent : SoftwareEventCounter, IComplexEvent
    {
        public IList<KeyValuePair<string, string>> EventValue
        {
            get; set;
        }
        public bool IsEncryptionSupported { get; set; }
        public bool IsComplexEvent { get; set; }

        internal SoftwareComplexEvent(string customEventTag, IList<KeyValuePair<string, string>> eventValue, bool isEncryptionSupported = true) : base(customEventTag)
        {
            EventUniqueId = Guid.NewGuid();
            EventCreatedUtc = DateTime.UtcNow;
            EventType = SoftwareEventType.MetricBased;
            EventTelementryType = EventTelementryType.SWC;
            EventSentUtc = DateTime.UtcNow;
            EventTag = customEventTag;
            EventValue = eventValue;
            IsEncryptionSupported = isEncryptionSupported;
            IsComplexEvent = true;
        }

        internal string GetEventJson()
        {
            List<JsonFieldItem> fields = new List<JsonFieldItem>();

            MessageTransformer.FieldsUpdate(fields, "EUID", EventUniqueId.ToString());
            MessageTransformer.FieldsUpdate(fields, "TS", EventCreatedUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            MessageTransformer.FieldsUpdate(fields, "ESTS", EventSentUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            MessageTransformer.FieldsUpdate(fields, "ET", EventTag);
            MessageTransformer.FieldsUpdate(fields, "ETT", this.EventTelementryType.ToString());
            MessageTransformer.FieldsUpdate(fields, "IsEncryptionSupported", IsEncryptionSupported.ToString());
            MessageTransformer.FieldsUpdate(fields, "IsComplexEvent", IsComplexEvent.ToString());

            // The pairs are first built into a separate message, which then becomes the single EV
            // field of the outer message. For example, pairs (a,1) and (b,2) produce one inner
            // message with fields a and b, embedded under EV.
            List<JsonFieldItem> jsonEvent = new List<JsonFieldItem>();

            // A null EventValue throws here. An empty list produces an inner message built from no
            // fields.
            foreach (var item in EventValue)
            {
                MessageTransformer.FieldsUpdate(jsonEvent, item.Key, item.Value);
            }

            // The trailing true is passed only for this nested value.
            MessageTransformer.FieldsUpdate(fields, "EV", MessageTransformer.FieldsToMessage(jsonEvent), true);

            return MessageTransformer.FieldsToMessage(fields);
        }
    }
}
