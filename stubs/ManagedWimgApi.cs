// Plain stand-in for ManagedWimgApi (namespace Microsoft.Wim), the managed wrapper of Windows' imaging library
// wimgapi.dll, which is not served by a package registry. It holds only the calls that the parts in the build make
// (utilities.WimgUtils.ApplyImage). Opening an existing image file works; everything that needs the imaging
// engine itself throws PlatformNotSupportedException, and the callers take their error path.
using System;
using System.ComponentModel;
using System.IO;

namespace Microsoft.Wim
{
    public enum WimFileAccess : uint { Read = 0x80000000 }

    public enum WimCreationDisposition : uint { OpenExisting = 3 }

    [Flags]
    public enum WimCreateFileOptions : uint { None = 0, Verify = 0x00000002 }

    public enum WimCompressionType : uint { None = 0 }

    public enum WimSetReferenceMode : uint { Append = 0 }

    [Flags]
    public enum WimSetReferenceOptions : uint { None = 0 }

    [Flags]
    public enum WimApplyImageOptions : uint { None = 0 }

    public enum WimMessageType : uint { Progress = 0x9476 }

    public enum WimMessageResult : uint { Success = 0 }

    /// <summary>The message of WimMessageType.Progress.</summary>
    public sealed class WimMessageProgress
    {
        public int PercentComplete { get; set; }
    }

    public delegate WimMessageResult WimMessageCallback(WimMessageType messageType, object message, object userData);

    /// <summary>An open image file, or an image loaded from one.</summary>
    public sealed class WimHandle : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>The attributes of an image file.</summary>
    public sealed class WimInfo
    {
        public int TotalParts { get; set; }
    }

    public static class WimgApi
    {
        public static WimHandle CreateFile(string path, WimFileAccess desiredAccess, WimCreationDisposition creationDisposition,
            WimCreateFileOptions options, WimCompressionType compressionType)
        {
            if (creationDisposition == WimCreationDisposition.OpenExisting && !File.Exists(path))
                throw new Win32Exception(2, "The image file was not found: " + path);
            return new WimHandle();
        }

        public static void SetTemporaryPath(WimHandle wimHandle, string path)
        {
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException(path);
        }

        public static WimInfo GetAttributes(WimHandle wimHandle) => throw Unavailable();

        public static void SetReferenceFile(WimHandle wimHandle, string path, WimSetReferenceMode mode, WimSetReferenceOptions options) => throw Unavailable();

        public static void RegisterMessageCallback(WimMessageCallback messageCallback)
        {
        }

        public static void UnregisterMessageCallback(WimMessageCallback messageCallback)
        {
        }

        public static WimHandle LoadImage(WimHandle wimHandle, int index) => throw Unavailable();

        public static void ApplyImage(WimHandle imageHandle, string path, WimApplyImageOptions options) => throw Unavailable();

        private static Exception Unavailable() =>
            new PlatformNotSupportedException("The Windows imaging library (wimgapi.dll) is not available here.");
    }
}
