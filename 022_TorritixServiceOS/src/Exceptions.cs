namespace Torritix.ServiceOS.Exceptions
{
    using System;

    /// <summary>
    /// Service OS is not supported in current system.
    /// </summary>
    public class NotSupportedSystemException : Exception
    {
        public NotSupportedSystemException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Service OS agent service is not installed.
    /// </summary>
    public class ServiceOSAgentNotInstalledException : Exception
    {
        public ServiceOSAgentNotInstalledException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Service OS agent service is not running.
    /// </summary>
    public class ServiceOSAgentNotRunningException : Exception
    {
        public ServiceOSAgentNotRunningException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Service OS service is not available.
    /// </summary>
    public class ServiceNotAvailableException : Exception
    {
        public ServiceNotAvailableException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Application is not authorized to call the Service OS service.
    /// </summary>
    public class UnauthorizedAccessException : Exception
    {
        public UnauthorizedAccessException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Method is not supported by the Service OS service.
    /// </summary>
    public class NotSupportedMethodException : Exception
    {
        public NotSupportedMethodException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Service OS service hit a critical failure.
    /// </summary>
    public class ServiceCriticalFailureException : Exception
    {
        public ServiceCriticalFailureException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Instant Restore feature is not available.
    /// </summary>
    public class InstantRestoreNotAvailableException : Exception
    {
        public InstantRestoreNotAvailableException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Disk Cloning feature is not available.
    /// </summary>
    public class DiskCloningNotAvailableException : Exception
    {
        public DiskCloningNotAvailableException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Service OS partition is missing.
    /// </summary>
    public class TorritixSupportPartitionIsMissingException : Exception
    {
        public TorritixSupportPartitionIsMissingException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Install Service is not available.
    /// </summary>
    public class InstallServiceNotAvailable : Exception
    {
        public InstallServiceNotAvailable(string message) : base(message)
        {
        }
    }
}
