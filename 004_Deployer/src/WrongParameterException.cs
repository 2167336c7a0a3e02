using System;

namespace Deployer
{
    /// <summary>The command line does not name a download folder, or holds an unknown option.</summary>
    public class WrongParameterException : Exception
    {
        public WrongParameterException(string message) : base(message)
        {
        }
    }
}
