// Plain stand-in for ManagedDism (namespace Microsoft.Dism), the managed wrapper of Windows' DISM API (dismapi.dll),
// which is not served by a package registry. It holds only the calls that the parts in the build make
// (utilities.DismUtils). The DISM engine is Windows': Initialize works, reading an image throws DismException, and
// the callers take their error path.
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Dism
{
    public enum DismLogLevel { LogErrors = 0, LogErrorsWarnings = 1, LogErrorsWarningsInfo = 2 }

    public class DismException : Exception
    {
        public DismException(string message) : base(message)
        {
        }
    }

    public sealed class DismImageInfo
    {
        public int ImageIndex { get; set; }
        public Version ProductVersion { get; set; }
    }

    public sealed class DismImageInfoCollection : ReadOnlyCollection<DismImageInfo>
    {
        public DismImageInfoCollection(IList<DismImageInfo> list) : base(list)
        {
        }
    }

    public static class DismApi
    {
        public static void Initialize(DismLogLevel logLevel)
        {
        }

        public static void Shutdown()
        {
        }

        public static DismImageInfoCollection GetImageInfo(string imageFilePath)
        {
            if (!File.Exists(imageFilePath))
                throw new FileNotFoundException("The image file was not found.", imageFilePath);
            throw new DismException("The DISM API (dismapi.dll) is not available here.");
        }
    }
}
