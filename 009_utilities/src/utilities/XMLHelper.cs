using System;
using System.Xml;

namespace utilities
{
    /// <summary>
    /// Safe loading of XML files that come from outside (manifests, package information).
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
    }
}
