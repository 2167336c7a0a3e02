using System.Collections.Generic;

namespace utilities
{
    /// <summary>A file whose presence under a volume's root tells which OS the volume holds.</summary>
    public class OSIdentityDatum
    {
        public OSIdentityDatum(string fileRelativePath)
        {
            FileRelativePath = fileRelativePath;
        }

        public string FileRelativePath { get; }
    }

    /// <summary>
    /// The identity files of each OS the recovery knows, by OS name ("Win10": files that Windows 10 and later have
    /// and earlier versions lack).
    /// </summary>
    public class OSCriticalFileSettings : Dictionary<string, List<OSIdentityDatum>>
    {
        public OSCriticalFileSettings()
        {
            Add("Win10", new List<OSIdentityDatum>
            {
                new OSIdentityDatum(@"Windows\System32\ApplicationFrameHost.exe"),
                new OSIdentityDatum(@"Windows\System32\Windows.UI.Xaml.dll"),
            });
        }
    }
}
