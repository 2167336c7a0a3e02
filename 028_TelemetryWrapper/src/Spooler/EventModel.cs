/*
 * Holds one telemetry event in a form XmlSerializer can write as an "Event" element, and moves its
 * fields between two list forms. `EventValue` is the working list but is not serialized.
 * `EventValueInternal` is what gets written under Fields/Field. `ConvertToInternalKVList` builds
 * the serializable list from `EventValue`, and `ConvertToKVList` rebuilds pairs from
 * `EventValueInternal` after reading. `ReleaseMultiTriad` expands packed "MultiTriad" entries in a
 * pair list in place.
 */
using LogWrapper;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TelemetryWrapper;
using TelemetryWrapper.CoreData;

namespace TelemetryWrapper.Spooler
{
    [System.Serializable]
    [XmlRoot("Event")]
    public class EventModel
    {
        public string EventID { get; set; }

        public string CreateUTCTime { get; set; }
       
        public string ApplicationName { get; set; }

        /// <summary>
        /// Event name
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Event type
        /// </summary>
        public string EventType { get; set; }

        /// <summary>
        /// XmlSerializer skips this list, so its fields only survive serialization if they have
        /// first been copied into `EventValueInternal` via `ConvertToInternalKVList`.
        /// </summary>
        [XmlIgnore]
        public List<KeyValuePair<string, string>> EventValue { get; set; }
        /// <summary>
        /// AcquireEvents for Reflection
        /// </summary>
        [XmlArray("Fields")]
        [XmlArrayItem("Field")]
        public List<KeyValuePairData<string, string>> EventValueInternal { get; set; }

        /// <summary>
        /// AcquireEvents for Reflection to convert <see cref="List{KeyValuePair{string, string}}" to <see cref="List{KeyValuePairData{string, string}}"/>
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePairData<string, string>> ConvertToInternalKVList()
        {
            var kvList = new List<KeyValuePairData<string, string>>();
            // A null `EventValue` gives an empty list, not null.
            EventValue?.ForEach(p => { kvList.Add(new KeyValuePairData<string, string>(p.Key, p.Value)); });
            return kvList;

        }

        /// <summary>
        /// Expands every "MultiTriad" entry. Its value is split into groups of four: name1, value1,
        /// name2, value2. Each group appends two pairs to the end of the list, with empty values
        /// replaced by "NA". For example, `A\1\B\\C\3\D\4` splits into 8 parts, giving two groups
        /// and the pairs (A,1), (B,NA), (C,3), (D,4). The original entry is then removed.
        /// </summary>
        public void ReleaseMultiTriad(List<KeyValuePair<string, string>> kvList)
        {
            // `Count()` is re-read on each pass, so pairs appended during expansion are also
            // visited; an appended pair keyed "MultiTriad" would be expanded as well.
            for (int i = 0 ; i < kvList.Count() ; i++)
            {
                if (kvList[i].Key == "MultiTriad")
                {
                    LogWrapper.Logger.Debug("MultiTriad found, key={0},value={1}" , kvList[i].Key , kvList[i].Value );
                    if (kvList[i].Value != "NA")
                    {
                        var mtValues = kvList[i].Value.Split('\\');
                        // Integer division drops leftover parts: 7 parts make one group, and the
                        // last three parts are ignored.
                        for (int j = 0 ; j < mtValues.Count() / 4 ; j++)
                        {
                            string val1 = mtValues[j * 4 + 1];
                            if (val1 == string.Empty)
                            {
                                val1 = "NA";
                            }

                            var temp1 = new KeyValuePair<string, string>(mtValues[j * 4 + 0], val1);
                            kvList.Add(temp1);

                            string val2 = mtValues[3 + j * 4];
                            if (val2 == string.Empty)
                            {
                                val2 = "NA";
                            }

                            var temp2 = new KeyValuePair<string, string>(mtValues[2 + j * 4], val2);
                            kvList.Add(temp2);
                        }
                    }
                    // Runs whether or not the value was "NA", so an "NA" entry is simply dropped.
                    // Stepping `i` back re-checks the element that shifted into this slot.
                    kvList.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// AcquireEvents for Reflection to convert <see cref="List{KeyValuePair{TName, TValue}}" to <see cref="List{KeyValuePairData{TName, TValue}}"/>
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<string, string>> ConvertToKVList()
        {
            var kvList = new List<KeyValuePair<string, string>>();
            // A null `EventValueInternal`, as after reading XML with no Fields element, gives an
            // empty list.
            EventValueInternal?.ForEach(p => { kvList.Add(new KeyValuePair<string, string>(p.Name, p.Value)); });
            return kvList;
        }

        /// <summary>
        /// Not serialized, so after deserialization this reverts to MetricBased.
        /// </summary>
        [XmlIgnore]
        public BaseEvent.SoftwareEventTypeEnum SoftwareEventType { get; set; } = BaseEvent.SoftwareEventTypeEnum.MetricBased;
    }

    /// <summary>
    /// KeyValuePair alternative for Reflection as KeyValuePair dont have default constructor.
    /// </summary>
    /// <typeparam name="TName"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    [System.Serializable]
    public class KeyValuePairData<TName, TValue>
    {
        public TName Name { get; set; }
        public TValue Value { get; set; }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create each Field before setting
        /// `Name` and `Value`.
        /// </summary>
        public KeyValuePairData() { }
        public KeyValuePairData(TName name , TValue value)
        {
            Name = name;
            Value = value;
        }
    }
}
