/*
 * XML-serializable root that maps an unattend element to its settings elements.
 */
using System.Xml.Serialization;

namespace UnattendUtils
{
    [XmlRoot(ElementName = "unattend")]
    public class UnattendSchema
    {

        [XmlElement("settings")]
        public Settings[] Settings { get; set; }
    }
}
