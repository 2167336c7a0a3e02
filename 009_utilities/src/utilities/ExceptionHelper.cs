using System;

namespace utilities
{
    /// <summary>
    /// Last-chance handling of exceptions that nothing caught.
    /// </summary>
    public static class ExceptionHelper
    {
        /// <summary>Handler for AppDomain.UnhandledException: logs the exception before the process ends.</summary>
        public static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            LogWrapper.Logger.Fatal("Unhandled exception (terminating: {0}): {1}", e.IsTerminating, e.ExceptionObject);
        }
    }
}
