using System;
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
    }
}
