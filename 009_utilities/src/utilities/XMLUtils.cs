/*
 * Reads a child element's text or a boolean attribute from an XElement, logging when the element
 * is missing or the attribute is malformed.
 */
using System.Xml.Linq;
using LogWrapper;

namespace utilities
{
    public static class XMLUtils
    {
        /// <summary>
        /// Only direct children are searched and the first match is used; Value joins all
        /// descendant text. Returns null, after a warning, when no such child exists.
        /// </summary>
        public static string ParseElementNodeString(XElement baseElement, string nodeTag)
        {
            string ret = null;
            XElement node = baseElement.Element(nodeTag);
            if(node != null)
            {
                ret = node.Value;
            }
            else
            {
                Logger.Warn("This element hasn't sub node with tag:" + nodeTag + ", element:" + baseElement);
            }
            return ret;
        }

        /// <summary>
        /// Returns true when the attribute is absent (value becomes defaultValue) or parses. It
        /// returns false only when present but not "true" or "false": for example, "yes" logs an
        /// error and leaves value false.
        /// </summary>
        public static bool ParseElementAttributeBool(XElement baseElement, string attrTag, bool defaultValue, out bool value)
        {
            bool ret = false;
            XAttribute attri = baseElement.Attribute(attrTag);
            if (attri == null) {
                value = defaultValue;
                ret = true;
            }
            else {
                ret = bool.TryParse(attri.Value, out value);
                if (!ret) {
                    Logger.Error("This attribute should be bool! Tag:" + attrTag + ", baseElement:" + baseElement);
                }
            }
            return ret;
        }
    }
}
