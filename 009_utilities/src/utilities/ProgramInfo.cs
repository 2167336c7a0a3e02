using System.Diagnostics;
using System.Reflection;

namespace utilities
{
    /// <summary>
    /// Information about a program: the running one, or one installed on the machine.
    /// </summary>
    public class ProgramInfo
    {
        /// <summary>The full path of the running program's executable.</summary>
        public static string GetCurrentProcessFileName()
        {
            string location = Assembly.GetEntryAssembly()?.Location;
            return string.IsNullOrEmpty(location) ? Process.GetCurrentProcess().MainModule.FileName : location;
        }
    }
}
