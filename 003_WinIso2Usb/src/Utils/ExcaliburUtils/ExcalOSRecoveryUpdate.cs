/*
 * Decides whether this build is older than the minimum version the backend allows.
 * IsLessThanMinVersion calls GetMinVersionWithinTime, which runs GetBackEndMinVersion on a
 * background thread and polls for its result for about SplashTimeOut milliseconds. The worker
 * downloads a settings file to the temp folder, reads the osritool.minversion value and deletes
 * the file. The download handler and the fetched value are static and shared by the two threads,
 * so the poller can cancel a slow download; the value is read and written under a lock.
 */
using System;
using System.Reflection;
using System.Threading;
using Toqe.Downloader.Business.DownloadManagerAPI;
using utilities;

namespace WinIso2Usb.Utils.ExcaliburUtils
{
    /// <summary>
    /// Excalibur For MinVersion control
    /// </summary>
    public class ExcalOSRecoveryUpdate
    {
        /// <summary>
        ///  IndividualDownloadHandler
        /// </summary>
        private static IndividualDownloadHandler _downloadHandler;

        /// <summary>
        ///  Get SysSettings.xml from backend inteval time
        /// </summary>
        private const int SplashTimeOut = 7000;

        /// <summary>
        /// Get back end min version
        /// </summary>
        private static string GetBackEndMinVersion()
        {
            // Any failure, including an unsuccessful download or a missing file, returns an empty
            // string, which callers treat as having no minimum.
            var getBackEndMinVersion = string.Empty;
            try
            {
                _downloadHandler = new IndividualDownloadHandler();
                // The same 7000 ms limits the file-size request as well as the caller's overall
                // wait.
                _downloadHandler.RequestFileSizeTimeOut = SplashTimeOut;
                var downloadLocation = System.IO.Path.GetTempPath();

                _downloadHandler.SetUp(downloadLocation);

                var downloadPath = ExcalDownloadSettings.GenerateDownloadUrl(ExcalFileType.SysSetting);
                var downloadResult = _downloadHandler.DoDownload(downloadPath, null, null, false, 0.0, null, 1, 1);
                if (downloadResult == DownloadResult.Success)
                {
                    var file = _downloadHandler.GetDownloadFile();
                    if (System.IO.File.Exists(file))
                    {
                        SysSosSettingsParser.ReSetFile(file);
                        SysSosSettingsParser.GetInstace().Reload();
                        getBackEndMinVersion = SysSosSettingsParser.GetInstace().GetValue("osritool.minversion");
                        System.IO.File.Delete(file);
                    }
                }

                _downloadHandler = null;
                LogWrapper.Logger.Info(string.Format("GetBackEndMinVersion:downloadResult={0} minVersion={1}", downloadResult.ToString(), getBackEndMinVersion));
            }
            catch (System.Exception ex)
            {
                LogWrapper.Logger.Fatal("Exception occurred when get GetBackEndMinVersion." + ex.ToString());
            }

            return getBackEndMinVersion;
        }

        /// <summary>
        /// Is app less than min acceptable version
        /// </summary>
        public static bool IsLessThanMinVersion()
        {
            var result = false;
            var currentVersion = Assembly.GetExecutingAssembly()?.GetName()?.Version;
            if (currentVersion == null)
            {
                LogWrapper.Logger.Warn("IsLessThanMinVersion, currentVersion is null!");
                return true;
            }

            var minVersion = GetMinVersionWithinTime();
            if (!string.IsNullOrEmpty(minVersion))
            {
                var minVer = new Version(minVersion);
                result = currentVersion.CompareTo(minVer) < 0;
            }

            LogWrapper.Logger.Info(string.Format("IsLessThanMinVersion, minVersion is {0}, currentVersion is {1} result is {2}.", minVersion, currentVersion.ToString(), result));
            return result;
        }

        /// <summary>
        /// Guards _minVersion, which the worker thread writes while the calling thread polls it.
        /// </summary>
        private static object _lock = new object();
        private static string _minVersion = string.Empty;
        private static string MinVersion
        {
            get
            {
                lock (_lock)
                {
                    return _minVersion;
                }
            }
            set
            {
                lock (_lock)
                {
                    _minVersion = value;
                }
            }
        }

        private static string GetMinVersionWithinTime()
        {
            try
            {
                // An empty result looks the same as no result yet, so a failed lookup keeps the
                // loop running until the timeout. Because MinVersion is static, a value left from
                // an earlier call ends the loop at once.
                var lastTime = DateTime.Now;
                var thread = new Thread(() => {
                    MinVersion = GetBackEndMinVersion();
                }
                )
                {
                    IsBackground = true
                };
                thread.Start();

                while (string.IsNullOrEmpty(MinVersion))
                {
                    // The check runs every 500 ms, so the loop gives up at the first check past
                    // 7000 ms, after roughly 7 to 7.5 s.
                    Thread.Sleep(500);
                    if ((DateTime.Now - lastTime).TotalMilliseconds > SplashTimeOut)
                    {
                        // Cancels the worker's download through the shared handler; the worker
                        // thread itself is not waited for.
                        _downloadHandler?.Cancel();
                        _downloadHandler = null;
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogWrapper.Logger.Fatal("Exception occurred when start GetMinVersionWithinTime:" + ex.ToString());
            }
            return MinVersion;
        }
    }
}
