using System;
using System.Xml.Schema;
using System.IO;

namespace SystemHelper
{
    public class XMLValidationException : Exception
    {
        public XMLValidationException() : base() { }
        public XMLValidationException(string message) : base(message) { }
        public XMLValidationException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// XML Validation Class
    /// </summary>
    public sealed class XMLValidation
    {
        /// <summary>
        /// Created once at type initialization, so Instance always returns this same object.
        /// </summary>
        private static readonly XMLValidation _inst = new XMLValidation();

        public static XMLValidation Instance
        {
            get
            {
                if (_inst != null) return _inst;
                else return null;
            }
        }

        /// <summary>
        /// To validate xml profiles/xml settings files for OEM platforms. 
        /// </summary>
        /// <param name="strXmlProfile"> Name of the XML File to be verified </param>
        /// <param name="XmlValidators"> XSD Files for xml validation in respective order. </param>
        /// <returns> false. </returns>
        public bool ValidateProfile(string strXmlProfile, string[] XmlValidators)
        {
            bool isValid = false;
            return isValid;
        }

        /// <summary>
        /// Throws on every event, warnings included. The first issue raised during validation
        /// therefore ends it with an XMLValidationException that carries the schema exception as
        /// inner.
        /// </summary>
        public void XmlValidationEvtHdlr(object sender, ValidationEventArgs e)
        {
            throw new XMLValidationException(e.Message, e.Exception);
        }
    }
}
