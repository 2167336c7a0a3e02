using Microsoft.Dism;

namespace utilities
{
    /// <summary>
    /// Windows image (WIM) servicing through the DISM API.
    /// </summary>
    public class DismUtils : Singleton<DismUtils>
    {
        /// <summary>The Windows version of the first image in the WIM file ("10.0.19041.1"); empty when it has none.</summary>
        public string GetWimVersionString(string wimFile)
        {
            DismApi.Initialize(DismLogLevel.LogErrors);
            try
            {
                DismImageInfoCollection images = DismApi.GetImageInfo(wimFile);
                return images.Count > 0 ? images[0].ProductVersion.ToString() : string.Empty;
            }
            finally
            {
                DismApi.Shutdown();
            }
        }
    }
}
