using System.Xml.Serialization;
using UnattendUtils.Components;

namespace UnattendUtils
{
    // Specifies the configuration pass during which Windows Setup acts on a setting.
    public class Settings
    {
        [XmlAttribute("wasPassProcessed")]
        public bool WasPassProcessed { get; set; } = false;

        // Specifies the configuration pass during which Windows Setup takes actions.
        [XmlAttribute("pass")]
        public SettingType Pass { get; set; }

        /// <summary>
        /// This property has no XML attribute, so the serializer names the wrapping element after
        /// the property.
        /// </summary>
        public ComponentBase[] ComponentBases { get; set; }
    }
}
