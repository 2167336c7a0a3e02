using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace utilities
{
    /// <summary>
    /// Safe loading of XML files that come from outside (manifests, package information), and objects written as XML files.
    /// </summary>
    public static class XMLHelper
    {
        /// <summary>
        /// A reader of the file with DTD processing and external resolution off, for doc.Load; the document's own
        /// resolver is cleared too. Null when the file can't be opened.
        /// </summary>
        public static XmlReader DisableExternalEntityExpansion(ref XmlDocument doc, string file)
        {
            doc.XmlResolver = null;
            try
            {
                return XmlReader.Create(file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("DisableExternalEntityExpansion: " + file + " could not be opened: " + ex.Message);
                return null;
            }
        }

        /// <summary>Writes the object to the file (created or replaced) with XmlSerializer; indent lays it out on lines.</summary>
        public static void Serialize<T>(T obj, string path, bool indent)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = indent }))
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
        }

        /// <summary>
        /// The XML file's document, or a new one with an empty root element when the file doesn't exist yet; null
        /// when the file can't be read or its root element is not root.
        /// </summary>
        public static XmlDocument LoadXMLFile(string file, string root)
        {
            var doc = new XmlDocument();
            if (!File.Exists(file))
            {
                doc.AppendChild(doc.CreateElement(root));
                return doc;
            }

            try
            {
                using (XmlReader reader = DisableExternalEntityExpansion(ref doc, file))
                {
                    doc.Load(reader);
                }
                return doc.DocumentElement?.Name == root ? doc : null;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("LoadXMLFile: " + file + " can't be read: " + ex.Message);
                return null;
            }
        }

        /// <summary>Appends an element name with the text and the attributes (name to value) to parent.</summary>
        public static XmlNode CreateNode(XmlDocument doc, XmlNode parent, string name, string innerText, Hashtable attributes)
        {
            XmlElement element = doc.CreateElement(name);
            element.InnerText = innerText ?? string.Empty;
            if (attributes != null)
            {
                foreach (DictionaryEntry attribute in attributes)
                    element.SetAttribute(attribute.Key.ToString(), Convert.ToString(attribute.Value));
            }
            return parent.AppendChild(element);
        }

        /// <summary>
        /// Appends the events of the event file fromFile (root Telemetry) to those of intoFile, up to maxEvents in all,
        /// and deletes fromFile; false when there is nothing to merge or it can't be done.
        /// </summary>
        public static bool MergeEventFile(string fromFile, string intoFile, int maxEvents)
        {
            if (string.IsNullOrEmpty(fromFile) || !File.Exists(fromFile) || string.Equals(Path.GetFullPath(fromFile), Path.GetFullPath(intoFile)))
                return false;
            XmlDocument from = LoadXMLFile(fromFile, "Telemetry");
            XmlDocument into = LoadXMLFile(intoFile, "Telemetry");
            if (from == null || into == null)
                return false;
            foreach (XmlNode ev in from.DocumentElement.ChildNodes)
            {
                if (into.DocumentElement.ChildNodes.Count >= maxEvents)
                    break;
                into.DocumentElement.AppendChild(into.ImportNode(ev, true));
            }
            if (!SaveXMLFile(into, intoFile))
                return false;
            File.Delete(fromFile);
            return true;
        }

        /// <summary>Saves the document, creating the file's folder; false when it can't be written.</summary>
        public static bool SaveXMLFile(XmlDocument doc, string file)
        {
            try
            {
                if (!Utils.CreateFileDirectory(file))
                    return false;
                doc.Save(file);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("SaveXMLFile: " + file + " can't be written: " + ex.Message);
                return false;
            }
        }

        /// <summary>The object that the XML file holds (XmlSerializer, no DTD); null when it can't be read.</summary>
        public static T Deserialize<T>(string path) where T : class
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Deserialize " + path + " failed: " + ex.Message);
                return null;
            }
        }
    }
}
