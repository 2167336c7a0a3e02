using System;
using System.Diagnostics;
using System.IO;
using LogWrapper;
using DorviNor;
using utilities;
using PartitionHelper = utilities.PartitionHelper;

namespace PrisaRix
{
    public class WinreInstaller
    {
        /// <summary>
        /// The order is: find reagentc, enable WinRE, then register the image and boot menu. Only
        /// the registration result decides the return value.
        /// </summary>
        public static bool SetSOSEntryInWinreForMainOS()
        {
            string reCPath = GetReagentCPath();
            if (!File.Exists(reCPath))
            {
                Logger.Error("Cannot find reagentC tool");
                return false;
            }

            EnableWinRE(reCPath);

            return RunReagentcCommand(reCPath);
        }           

        private static string GetReagentCPath()
        {
            string reCPath = null;

            // A 32-bit process on 64-bit Windows has System32 redirected to SysWOW64, so the
            // Sysnative alias is needed to reach the 64-bit reagentc.exe. In every other case
            // System32 is used as is.
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                reCPath = @"Sysnative\reagentc.exe";
            }
            else
            {
                reCPath = @"System32\reagentc.exe";
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), reCPath);
        }
        private static void EnableWinRE(string reagentCPath)
        {
            Logger.Debug("Starting enable WINRE.");
            try
            {
                var arg = " /enable";
                var verb = "runas";
                // The "runas" verb asks for elevation. The exit code is only logged, and
                // exceptions are swallowed so registration still runs.
                var exitCode = ProcessHelper.LaunchApp(reagentCPath, arg, 0, verb, ".", ProcessWindowStyle.Hidden, true, false, false);
                Logger.Info($"enable WINRE process start={reagentCPath} arguments={arg} result {exitCode}");
            }
            catch (Exception ex)
            {
                Logger.Error("Enable WinRE exception: " + ex.Message);
            }
        }

        private static bool RunReagentcCommand(string reagentCPath)
        {
            Logger.Debug("Entering RunReagentcCommand!");
            var retInstall = true;
           
            try
            {
                //1. mount WREToolsPartiton to _strWinreToolsRootPath
                if (!PartitionHelper.TryMountPartition(PartitionHelper.CompID.WRE, _strWinreToolsRootPath))
                {
                    // If mounting with all key files fails, a mount that finds either key file is
                    // accepted instead.
                    Logger.Warn("Fail to mount the WINRETOOLS partition to the mount point with all key files, try either file!");
                    if (!PartitionHelper.TryMountWREPartionWithEitherKeyFile(_strWinreToolsRootPath))
                    {
                        Logger.Error("Fail to mount the WINRETOOLS partition !");
                        // Returning here skips the unmount step below, since nothing was mounted.
                        return false;
                    }
                }
               
                //2. get the OS root path ( normally is: C:\)
                string strOSRootDrive = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.System)).Root.FullName;
                Logger.Debug("_strOSRootPath is: " + strOSRootDrive);

                //3. construct other path based on WINRETOOLS mount point and os root path
                //like this: WINRETOOLS_MOUNT_POINT\recovery\windowsre
                string strWindowsREPath = Path.Combine(_strWinreToolsRootPath, WindowsrePath);
                Logger.Debug("strWindowsREPath is: " + strWindowsREPath);
                
                // like this:  OS_system_drive(normally is C:)\Windows
                string strInstallTarget = Path.Combine(strOSRootDrive, WindowsPath);
                // like this:  OS_system_drive(normally is C:)\Recovery\OEM\bootmenu.xml
                string bootMenufile = Path.Combine(strOSRootDrive, OEMBootMenu);

                // reagentC.exe -SetReImage /Path ${the reload system image folder in WINRETOOLS partition} /Target (OS root folder like C:\Windows
                WinREHelper.RegisterWinREToOS(reagentCPath, strWindowsREPath, strInstallTarget);
                Logger.Debug("RegisterWinREToOS completed");
                // A boot menu failure marks the result as failed but still runs the boot shell
                // link command below.
                if (!CopyBootMenu2OSIfNeed(strOSRootDrive, bootMenufile))
                {
                    Logger.Error("Failed to register the WINRE to the MainOS, because of cannot process boot menu file.");
                    retInstall = false;
                }
               
                // reagentC.exe -SetBootShellLink /Path  {OS boot menu file, like this: C:\Recovery\OEM\bootmenu.xml}  /Target (OS root folder like C:\Windows);
                WinREHelper.RunBootShellLinkCommand(reagentCPath, bootMenufile, strInstallTarget);
                Logger.Debug("RunBootShellLinkCommand completed");
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to register the WINRE to the MainOS with exception: " + ex.Message);
                retInstall = false;
            }
            // Unmounting is in its own try, so it runs even after registration threw. An unmount
            // failure also fails the result.
            try
            {
                if (!PartitionHelper.TryUnmountPartition(PartitionHelper.CompID.WRE, _strWinreToolsRootPath))
                {
                    Logger.Error("Fail to unmount WINRETOOLS partition");
                    retInstall = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to unmount the winre partition with exception: " + ex.Message);
                retInstall = false;
            }
            Logger.Debug("Exiting RunReagentcCommand !");
            return retInstall;
        }
        /// <summary>
        /// In order to sync with WINRE util bootmenu.xml file, here will copy that to OS system root path
        /// After upgrading, the will be seen as a normal operating system
        /// </summary>
        /// <param name="strOSRootPath"></param>
        /// <param name="winBootMenuFile"></param>
        /// <returns></returns>
        private static bool CopyBootMenu2OSIfNeed(string strOSRootPath, string winBootMenuFile)
        {
            // An existing boot menu file is kept and true is returned. Otherwise the result is
            // true only if the copy succeeds.
            bool validResult = true;
            string tempDspMP = Path.Combine(MainOSContents.ExcaliburDataFolder, @"TorritixSupportForWinreUtil");
            string tempUnzipToPath = Path.Combine(Path.GetTempPath(), "WinreUtilUnzip");
            try
            {
                //copy winre_util's bootmenu.xml to bootmenu(recovery/OEM), in order to let finder to fix it later like a OS bootmenu.xml

                if (!File.Exists(winBootMenuFile))
                {
                    validResult = false;
                    if (PartitionHelper.TryMountPartition(PartitionHelper.CompID.SOS, tempDspMP))
                    {
                        string winreUtilFullPath = Path.Combine(tempDspMP,WinreUtilPath);
                        Logger.Debug("[WinService.IsBootMenuFileValid] Winre util full path with DSP mounted is: " + winreUtilFullPath);

                        if (File.Exists(winreUtilFullPath))
                        {
                            //unzip the winreutil to a local temp path
                            new utilities.ZipCompress().ExtractZipFile(winreUtilFullPath, tempUnzipToPath, true);
                            //check winre util's bootmenu on its base path
                            string winreUtilBootMenufile = Path.Combine(tempUnzipToPath, WinreBootMenu);                           

                            if (File.Exists(winreUtilBootMenufile))
                            {
                                Logger.Debug("[WinService.IsBootMenuFileValid] Boot menu file of winre util full path is: " + winreUtilBootMenufile);

                                // The copy runs inside UnlockRecoveryToDoAction for the OS root,
                                // and the lambda sets validResult.
                                LinkHelper.UnlockRecoveryToDoAction(strOSRootPath, () =>
                                {
                                    validResult = FileUtils.CopyFileQuietly(winreUtilBootMenufile, winBootMenuFile);
                                    Logger.Info($"[WinService.IsBootMenuFileValid] Copy boot menu file result: {validResult}, from[{winreUtilBootMenufile}] to[{winBootMenuFile}]");
                                });                                
                            }
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("[WinService.IsBootMenuFileValid] Failed to verify boot munu file:" + winBootMenuFile + " if valid with error: " + ex.ToString());
            }
            finally
            {
                //umount the temp DSP partition quietly no matter success or failed, ignore if failed
                PartitionHelper.TryUnmountPartition(PartitionHelper.CompID.SOS, tempDspMP);

                // The extracted winre_util content is deleted on every path.
                FileUtils.DeleteDirQuietly(tempUnzipToPath);
            }

            return validResult;
        }

        #region WINRE need key relative file path       

        private const string WindowsrePath =@"recovery\windowsre";//hard code, do not changed
        private const string WindowsPath = @"Windows";//hard code, do not changed
        /// <summary>
        /// This path is relative to the OS root drive, e.g. "C:\".
        /// </summary>
        private const string OEMBootMenu = @"Recovery\OEM\bootmenu.xml";//hard code, do not changed
        #endregion

        #region parameters or variables        
        /// <summary>
        /// The WINRETOOLS partition is mounted under CommonApplicationData.
        /// </summary>
        private static readonly string _strWinreToolsRootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Torritix\SARemediation\WinRE"); //mount point

        #endregion

        #region Method dealing with Winre util bootmenu.xml, sync it to OS system root path
        private const string WinreMountPoint = @"Torritix\SARemediation\WinRE";//hard code, do not changed
        private const string WinreUtilPath = @"apps\bin\osri\winre\winre_util.zip";//hard code the relative path of the winre util content on DSP 
        private const string WinreBootMenu= @"bootmenu\bootmenu.xml";//hard code the relative path of the boot menu file under unzip winre util
        #endregion
    }
}
