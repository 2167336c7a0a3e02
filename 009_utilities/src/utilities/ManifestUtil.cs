using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Text;
using System.Xml.Linq;

namespace utilities
{
    /// <summary>
    /// Utility to operate the manifest use serialization
    /// </summary>
    /// <seealso cref="https://msdn.microsoft.com/en-us/library/system.xml.serialization.xmlserializer.aspx"/>
    public class ManifestUtil
    {
        /// <summary>
        /// Serialize object to xml file
        /// </summary>
        /// <param name="obj">The object to be serialized</param>
        /// <param name="file">The file to be stored</param>
        /// <param name="overwrite">true:overwirte the file if existed; false:skip if existed</param>
        /// <returns>true:succeed false:file already exist or serialize failed</returns>
        /// <exception cref="System.Exception"/>
        public static bool Serialize<T>(T obj, string file, bool overwrite) where T: class
        {
            // Created outside the try, so a type that XmlSerializer cannot handle throws instead
            // of returning false.
            bool rtn = false;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            try
            {
                // An existing file with overwrite off returns false without logging.
                if(File.Exists(file) && overwrite == false)
                {
                    return false;
                }

                // File.Create truncates an existing file. A failure during serialization leaves a
                // partial file and returns false.
                using(FileStream fs = File.Create(file))
                {
                    // Encoding.UTF8 writes a byte order mark at the start of the file.
                    using(TextWriter tw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        serializer.Serialize(tw, obj);
                        rtn = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("Failed to Serialize object to xml : {0}", ex));
            }

            return rtn;
        }

        /// <summary>
        /// Deserialize xml file to object
        /// </summary>
        /// <param name="xmlfile">The xml file to be deserialized</param>
        /// <returns>Return the object parsed from xml if succeed; return null if failed</returns>
        /// <exception cref=" System.Exception"/>
        public static T Deserialize<T>(string xmlfile) where T: class
        {
            // Created outside the try, so an unsupported type throws instead of returning null.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            object obj = null;
            try
            {
                // A missing file returns null without logging. Parse errors are logged and also
                // return null.
                if (!File.Exists(xmlfile))
                    return null;

                using (TextReader reader = new StreamReader(xmlfile))
                {
                    obj = serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("Failed to deserialize xml to object : {0}", ex));
            }

            // Casting a null object to a reference type yields null, so failure reaches the caller
            // as null.
            return (T)obj;
        }

        /// <summary>
        /// Serialize object to xml data
        /// </summary>
        /// <typeparam name="T">The type of obj</typeparam>
        /// <param name="obj">The object to be serialized</param>
        /// <param name="ns">XmlSerializerNamespaces object of needed XmlQualifiedName, normaly use "" as prefix and "" as namespace</param>
        /// <returns>return serialized xml data, empty string if faield</returns>
        /// <exception cref="System.Exception"/>
        public static string SerializeToXmlData<T>(T obj, XmlSerializerNamespaces ns = null) where T: class
        {
            string xmlData = string.Empty;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            try
            {
                using (StringWriter sw = new StringWriter())
                {
                    // Because a StringWriter is UTF-16, the XML declaration in the result reads
                    // encoding="utf-16".
                    using (XmlWriter xw = XmlWriter.Create(sw))
                    {
                        serializer.Serialize(xw, obj, ns);
                        xmlData = sw.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("Failed to Serialize object to xml data : {0}", ex));
            }

            return xmlData;
        }

        /// <summary>
        /// Deserialize object from xml data, for xml data it's supposed to have root start tag and end tag 
        /// </summary>
        /// <typeparam name="T">The object to be stored data</typeparam>
        /// <param name="xelement">Xml data with root start tag and end tag, can us XDocument.Parse("xmldata").Root to get xelement from XmlString</param>
        /// <param name="defaultNamespace">The default namespace for the Xml document has to match the particular namespace in xdata</param>
        /// <returns>The dserialized object from xdata, null if failed</returns>
        /// <exception cref="System.Exception"/>
        public static T DeserializeForXmlData<T>(XElement xelement, string defaultNamespace = null) where T : class
        {
            // defaultNamespace applies to elements of T that have no namespace of their own, so it
            // must match the namespace in the data or deserialization fails.
            XmlSerializer serializer = new XmlSerializer(typeof(T), defaultNamespace);
            object obj = null;
            try
            {
                using(XmlReader xreader = xelement.CreateReader())
                {
                    obj = serializer.Deserialize(xreader);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error(string.Format("Failed to deserialize xml from xml data to object: {0}", ex));
            }

            return (T)obj;
        }
    }
}
