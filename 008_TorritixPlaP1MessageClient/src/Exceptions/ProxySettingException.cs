using System;
using System.Net;

namespace Torritix.Pla.P1.MessageClient.Exceptions
{
    /// <summary>
    /// Represents a Proxy Setting Exception in client configuration
    /// </summary>
    [Serializable()]
    public class ProxySettingException : System.Net.WebException
    {
        /// <summary>
        /// Initializes a new instance of the ProxySettingException class with no message string or reference to inner exceptions.
        /// </summary>
        public ProxySettingException() : base() { }

        /// <summary>
        /// Initializes a new instance of the ProxySettingException class with the specified error message.
        /// </summary>
        /// <param name="message">Error that explain the reason for the exception.</param>
        public ProxySettingException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the ProxySettingException class with the specified error message and a reference to the method that caused the exception.
        /// </summary>
        /// <param name="message">The error message that explain the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public ProxySettingException(string message, Exception inner) : base(message, inner) { }

    }
}
