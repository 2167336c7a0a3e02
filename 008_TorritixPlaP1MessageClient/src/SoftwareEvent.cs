/*
 * Base software event. Its constructor sets a fresh id, creation and sent times in UTC, the given
 * type and telemetry type SW. GetEventJson writes those values as the fields EUID, TS, ESTS, ET
 * and ETT, with times formatted to the millisecond.
 */
using System;
using System.Collections.Generic;
using Torritix.Pla.P1.Common;
using Torritix.Pla.P1.Common.Dto;

namespace Torritix.Pla.P1.MessageClient
{
    class SoftwareEvent : TelemetryEvent
    {
        internal SoftwareEventType EventType { get; set; }

        private SoftwareEvent() : base() { }

        internal SoftwareEvent(SoftwareEventType eventType)
        {
            EventUniqueId = Guid.NewGuid();
            EventCreatedUtc = DateTime.UtcNow;
            EventType = eventType;
            EventTelementryType = EventTelementryType.SW;
            EventSentUtc = DateTime.UtcNow;
        }

        internal string GetEventJson()
        {
            List<JsonFieldItem> fields = new List<JsonFieldItem>();

            MessageTransformer.FieldsUpdate(fields, "EUID", EventUniqueId.ToString());
            MessageTransformer.FieldsUpdate(fields, "TS", EventCreatedUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            MessageTransformer.FieldsUpdate(fields, "ESTS", EventSentUtc.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // Here ET is the enum name, such as HB. The derived counter classes put their tag in
            // ET instead.
            MessageTransformer.FieldsUpdate(fields, "ET", EventType.ToString());
            MessageTransformer.FieldsUpdate(fields, "ETT", this.EventTelementryType.ToString());


            return MessageTransformer.FieldsToMessage(fields);
        }
    }
}
