namespace Torritix.Pla.P1.MessageClient.Exceptions
{
    using System;

    /// <summary>
    /// Represents a Wmi exception in client configuration
    /// </summary>
    [Serializable()]
    public class WmiException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the WmiException class with no message string or reference to inner exceptions.
        /// </summary>
        public WmiException() : base() { }

        /// <summary>
        /// Initializes a new instance of the WmiException class with the specified error message.
        /// </summary>
        /// <param name="message">Error that explain the reason for the exception.</param>
        public WmiException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the WmiException class with the specified error message and a reference to the method that caused the exception.
        /// </summary>
        /// <param name="message">The error message that explain the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public WmiException(string message, Exception inner) : base(message, inner) { }
    }
}
