namespace Torritix.Pla.P1.MessageClient.Exceptions
{
    using System;
    using System.Security;

    /// <summary>
    /// Represents a Folder Path Exception in client configuration
    /// </summary>
    [Serializable()]
    public class FolderPathException : System.AccessViolationException
    {
        /// <summary>
        /// Initializes a new instance of the FolderPathException class with no message string or reference to inner exceptions.
        /// </summary>
        public FolderPathException() : base() { }

        /// <summary>
        /// Initializes a new instance of the FolderPathException class with the specified error message.
        /// </summary>
        /// <param name="message">Error that explain the reason for the exception.</param>
        public FolderPathException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the FolderPathException class with the specified error message and a reference to the method that caused the exception.
        /// </summary>
        /// <param name="message">The error message that explain the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public FolderPathException(string message, Exception inner) : base(message, inner) { }
    }
}
