// Working replacement for the maker's P1 common library (Torritix.Pla.P1.Common) that the P1 message client
// (008) builds on: the event base EventProfile, the JSON field list and its transformer, and the folder checks.
// Only the members that 008 calls; the JSON work is handed to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Torritix.Pla.P1.Common.Dto;

namespace Torritix.Pla.P1
{
    /// <summary>Identity and time stamps that every P1 event carries.</summary>
    public class EventProfile
    {
        public Guid EventUniqueId { get; set; }
        public DateTime EventCreatedUtc { get; set; }
        public DateTime EventSentUtc { get; set; }
    }
}

namespace Torritix.Pla.P1.Common.Dto
{
    /// <summary>One field of a JSON message; IsJson marks a value that is itself a JSON document.</summary>
    public class JsonFieldItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public bool IsJson { get; set; }
    }
}

namespace Torritix.Pla.P1.Common
{
    /// <summary>Builds the JSON messages of the P1 events from their field lists.</summary>
    public static class MessageTransformer
    {
        /// <summary>Sets the field named key (adding it when absent).</summary>
        public static void FieldsUpdate(List<JsonFieldItem> fields, string key, string value, bool isJson = false)
        {
            JsonFieldItem field = fields.Find(f => f.Key == key);
            if (field == null)
            {
                fields.Add(field = new JsonFieldItem { Key = key });
            }

            field.Value = value;
            field.IsJson = isJson;
        }

        /// <summary>One JSON object with a property per field, in the order of the list.</summary>
        public static string FieldsToMessage(List<JsonFieldItem> fields)
        {
            var message = new JObject();
            foreach (JsonFieldItem field in fields)
            {
                message[field.Key] = field.IsJson ? JToken.Parse(field.Value) : new JValue(field.Value);
            }

            return message.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}

namespace Torritix.Pla.P1.Common.Fileutilities
{
    public static class FileHelper
    {
        /// <summary>True when a file can be created and deleted in the folder.</summary>
        public static bool CheckPathAccess(string path)
        {
            string probe = Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static bool FileExists(string fileName)
        {
            return File.Exists(fileName);
        }
    }
}
