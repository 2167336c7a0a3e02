namespace Torritix.Pla.P1.MessageClient.Exceptions
{
    using System;

    /// <summary>
    /// Custom exception arguments
    /// </summary>
    public class ExceptionReachedEventArgs : EventArgs
    {
        /// <summary>
        /// Thrown exception
        /// </summary>
        private Exception exception;

        /// <summary>
        /// Initializes a new instance of the ExceptionReachedEventArgs class
        /// </summary>
        /// <param name="exception">Thrown exception object</param>
        public ExceptionReachedEventArgs(Exception exception)
        {
            // The exception is stored as given, null included, and is exposed read-only through
            // ExceptionDetails for event handlers.
            this.exception = exception;
        }

        /// <summary>
        /// Gets exception details
        /// </summary>
        public Exception ExceptionDetails
        {
            get
            {
                return this.exception;
            }
        }  
    }
}
