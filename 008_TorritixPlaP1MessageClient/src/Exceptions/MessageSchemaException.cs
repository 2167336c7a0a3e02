namespace Torritix.Pla.P1.MessageClient.Exceptions
{
    using System;

    /// <summary>
    /// Represents a exception between the platinum website and client 
    /// </summary>
    [Serializable()]
    public class MessageSchemaException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the MessageSchemaException class with no message string or reference to inner exceptions.
        /// </summary>
        public MessageSchemaException() : base() { }

        /// <summary>
        /// Initializes a new instance of the MessageSchemaException class with the specified error message.
        /// </summary>
        /// <param name="message">Error that explain the reason for the exception.</param>
        public MessageSchemaException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the MessageSchemaException class with the specified error message and a reference to the method that caused the exception.
        /// </summary>
        /// <param name="message">The error message that explain the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public MessageSchemaException(string message, Exception inner) : base(message, inner) { }

       
    }
}
