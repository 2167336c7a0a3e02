using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using utilities;

namespace Excal.Telemetry
{
    /// <summary>
    /// The key parameters of the last status event of each name, kept in an XML file (Last_Posted.xml), so that a
    /// status that has not changed is not sent again.
    /// </summary>
    public class LastStatus
    {
        private readonly string _path;
        private readonly Dictionary<string, List<KeyPair>> _last = new Dictionary<string, List<KeyPair>>();

        public LastStatus(string path)
        {
            _path = path;
            load(path);
        }

        /// <summary>Takes the statuses recorded in the file (they replace those of the same names).</summary>
        public void load(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }

            try
            {
                foreach (XElement status in XDocument.Load(file).Root.Elements("Event"))
                {
                    _last[(string)status.Attribute("name")] = status.Elements("Param")
                        .Select(param => new KeyPair((string)param.Attribute("key"), (string)param.Attribute("value"))).ToList();
                }
            }
            catch (Exception ex)
            {
                Utils.Log.Error("LastStatus.load(" + file + "): " + ex.Message);
            }
        }

        /// <summary>
        /// True when the key parameters equal the last ones of the event (or, before any, their default values);
        /// else they become the last ones.
        /// </summary>
        public bool IsSameAsLastStatus(string eventName, List<KeyPair> keyParameters)
        {
            List<KeyPair> last;
            if (!_last.TryGetValue(eventName, out last))
            {
                // Nothing recorded yet: the parameters that name a default value start from it.
                last = keyParameters.All(pair => pair.DefaultValue != null) ? keyParameters.Select(pair => new KeyPair(pair.Key, pair.DefaultValue)).ToList() : null;
            }

            if (last != null && last.Count == keyParameters.Count &&
                last.Zip(keyParameters, (a, b) => a.Key == b.Key && a.Value == b.Value).All(same => same))
            {
                return true;
            }

            _last[eventName] = keyParameters.Select(pair => new KeyPair(pair.Key, pair.Value)).ToList();
            Save();
            return false;
        }

        private void Save()
        {
            if (string.IsNullOrEmpty(_path))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                new XDocument(new XElement("LastStatus", _last.Select(status => new XElement("Event", new XAttribute("name", status.Key),
                    status.Value.Select(pair => new XElement("Param", new XAttribute("key", pair.Key ?? string.Empty), new XAttribute("value", pair.Value ?? string.Empty)))))))
                    .Save(_path);
            }
            catch (Exception ex)
            {
                Utils.Log.Error("LastStatus: " + _path + " can't be written: " + ex.Message);
            }
        }
    }
}
