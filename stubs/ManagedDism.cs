// Plain stand-in for ManagedDism (namespace Microsoft.Dism), the managed wrapper of Windows' DISM API (dismapi.dll),
// which is not served by a package registry. It holds only the calls that the parts in the build make
// (utilities.DismUtils). The DISM engine is Windows': Initialize works; reading, mounting or servicing an image throws
// DismException once its arguments are checked, and the callers take their error path.
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Microsoft.Dism
{
    public enum DismLogLevel { LogErrors = 0 }

    public class DismException : Exception
    {
        public DismException(string message) : base(message)
        {
        }
    }

    public sealed class DismImageInfo
    {
        public Version ProductVersion { get; set; }
        public IList<CultureInfo> Languages { get; set; }
        public CultureInfo DefaultLanguage { get; set; }
    }

    /// <summary>How far an operation has come.</summary>
    public sealed class DismProgress
    {
        public int Current { get; set; }
    }

    public delegate void DismProgressCallback(DismProgress progress);

    /// <summary>A servicing session on an offline image (a mounted or applied Windows folder).</summary>
    public sealed class DismSession : IDisposable
    {
        public void Dispose()
        {
        }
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
            throw Unavailable();
        }

        public static void MountImage(string imageFilePath, string mountPath, int imageIndex, bool readOnly,
            DismProgressCallback progressCallback, object userData)
        {
            if (!File.Exists(imageFilePath))
                throw new FileNotFoundException("The image file was not found.", imageFilePath);
            if (!Directory.Exists(mountPath))
                throw new DirectoryNotFoundException(mountPath);
            throw Unavailable();
        }

        public static void UnmountImage(string mountPath, bool commitChanges, DismProgressCallback progressCallback, object userData)
        {
            if (!Directory.Exists(mountPath))
                throw new DirectoryNotFoundException(mountPath);
            throw Unavailable();
        }

        public static DismSession OpenOfflineSession(string imagePath)
        {
            if (!Directory.Exists(imagePath))
                throw new DirectoryNotFoundException(imagePath);
            throw Unavailable();
        }

        public static void CloseSession(DismSession session)
        {
            session?.Dispose();
        }

        public static void CleanupMountpoints() => throw Unavailable();

        /// <summary>Adds the drivers of the folder (and its subfolders when recursive) to the image.</summary>
        public static void AddDriversEx(DismSession session, string driverDirectory, bool forceUnsigned, bool recursive) => throw Unavailable();

        public static void SetProductKey(DismSession session, string productKey) => throw Unavailable();

        private static Exception Unavailable() => new DismException("The DISM API (dismapi.dll) is not available here.");
    }
}
