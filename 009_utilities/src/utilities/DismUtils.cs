using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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
            return ReadImageInfo(wimFile)?.ProductVersion.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Mounts image index of the WIM file at mountPath (made when missing); false when it can't be mounted.
        /// </summary>
        public bool MountImage(string wimFile, string mountPath, bool readOnly = false, int index = 1,
            DismProgressCallback progressCallback = null, object userData = null)
        {
            return Run($"MountImage({wimFile}, {mountPath})", () =>
            {
                Directory.CreateDirectory(mountPath);
                DismApi.MountImage(wimFile, mountPath, index, readOnly, progressCallback, userData);
            });
        }

        /// <summary>Unmounts the image at mountPath, saving its changes when commit; false when it can't be unmounted.</summary>
        public bool UnmountImage(string mountPath, bool commit, DismProgressCallback progressCallback = null, object userData = null)
        {
            return Run($"UnmountImage({mountPath})", () => DismApi.UnmountImage(mountPath, commit, progressCallback, userData));
        }

        /// <summary>Unmounts the image at mountPath saving its changes (when commit), then removes the mount folder.</summary>
        public bool UnmountAndClean(string mountPath, DismProgressCallback progressCallback = null, bool commit = true)
        {
            bool result = UnmountImage(mountPath, commit, progressCallback);
            FileUtils.DeleteDirQuietly(mountPath, true);
            return result;
        }

        /// <summary>
        /// Removes stale WIM mounts (DISM's cleanup of mount points) and the mount folders ("...Wim-yyyyMMdd") left under
        /// folder; false when DISM can't clean up.
        /// </summary>
        public bool CleanupWimPoint(string folder)
        {
            bool result = Run("CleanupMountpoints", DismApi.CleanupMountpoints);
            if (Directory.Exists(folder))
                foreach (string mount in Directory.GetDirectories(folder, "*Wim-*"))
                    FileUtils.DeleteDirQuietly(mount, true);
            return result;
        }

        /// <summary>A servicing session on the Windows image at imagePath (a mounted image or an OS partition's root); null on failure.</summary>
        public DismSession OpenSessionForWimImage(string imagePath)
        {
            try
            {
                DismApi.Initialize(DismLogLevel.LogErrors);
                return DismApi.OpenOfflineSession(imagePath);
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"OpenSessionForWimImage({imagePath}) failed: {ex.Message}");
                DismApi.Shutdown();
                return null;
            }
        }

        public void CloseSessionForWimImage(DismSession session)
        {
            DismApi.CloseSession(session);
            DismApi.Shutdown();
        }

        /// <summary>Adds the drivers (.inf) under driverPath to the session's image.</summary>
        public bool AddDriver(DismSession session, string driverPath, bool recursive, bool forceUnsigned = false)
        {
            try
            {
                DismApi.AddDriversEx(session, driverPath, forceUnsigned, recursive);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"AddDriver({driverPath}) failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>Sets the product key of the Windows installed at osRoot.</summary>
        public bool ApplyProductKey(string osRoot, string productKey)
        {
            DismSession session = OpenSessionForWimImage(osRoot);
            if (session == null)
                return false;
            try
            {
                DismApi.SetProductKey(session, productKey);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"ApplyProductKey({osRoot}) failed: {ex.Message}");
                return false;
            }
            finally
            {
                CloseSessionForWimImage(session);
            }
        }

        /// <summary>Rewrites the WIM file with maximum compression (dism /Export-Image), replacing it; false on failure.</summary>
        public bool CompactWim(string wimFile)
        {
            string compacted = wimFile + ".compact";
            try
            {
                string arguments = $"/Export-Image /SourceImageFile:\"{wimFile}\" /SourceIndex:1 /DestinationImageFile:\"{compacted}\" /Compress:max";
                int exitCode = ProcessHelper.LaunchApp(Path.Combine(Environment.SystemDirectory, "dism.exe"), arguments, 0);
                if (exitCode != 0 || !File.Exists(compacted))
                {
                    LogWrapper.Logger.Error($"CompactWim({wimFile}): dism returned {exitCode}");
                    return false;
                }
                File.Replace(compacted, wimFile, null);
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"CompactWim({wimFile}) failed: {ex.Message}");
                FileUtils.DeleteFileQuietly(compacted);
                return false;
            }
        }

        /// <summary>The languages of the first image in the WIM file.</summary>
        public List<CultureInfo> GetWimLanguages(string wimFile)
        {
            return ReadImageInfo(wimFile)?.Languages?.ToList();
        }

        /// <summary>The default language of the first image in the WIM file.</summary>
        public CultureInfo GetWimDefaultLanguage(string wimFile)
        {
            return ReadImageInfo(wimFile)?.DefaultLanguage;
        }

        private DismImageInfo ReadImageInfo(string wimFile)
        {
            DismApi.Initialize(DismLogLevel.LogErrors);
            try
            {
                DismImageInfoCollection images = DismApi.GetImageInfo(wimFile);
                return images.Count > 0 ? images[0] : null;
            }
            finally
            {
                DismApi.Shutdown();
            }
        }

        // Runs a DISM call between Initialize and Shutdown; false (logged) when it throws.
        private static bool Run(string what, Action action)
        {
            try
            {
                DismApi.Initialize(DismLogLevel.LogErrors);
                action();
                return true;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"{what} failed: {ex.Message}");
                return false;
            }
            finally
            {
                DismApi.Shutdown();
            }
        }
    }
}
