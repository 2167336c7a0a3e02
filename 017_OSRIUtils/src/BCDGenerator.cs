using System;
using System.IO;
using utilities;

namespace OSRIUtils
{
    /// <summary>
    /// Makes the boot configuration of the recovered disk: the Windows boot files and BCD on the ESP (bcdboot), and
    /// the Service OS's own BCD store, which its boot manager copy on the ESP (EFI\Torritix\SOS) reads (bcdedit).
    /// </summary>
    public class BCDGenerator : Singleton<BCDGenerator>
    {
        /// <summary>Copies the boot files of the Windows on osPartition to the ESP and makes its BCD (UEFI).</summary>
        public bool GenerateBCD(string osPartition, string espPartition)
        {
            return Run("bcdboot.exe", $"\"{Path.Combine(osPartition, "Windows")}\" /s {espPartition.TrimEnd('\\')} /f UEFI");
        }

        /// <summary>
        /// Makes the BCD store storePath with the entry sosGuid, which starts the Service OS image \sources\sos.wim
        /// of the support partition from a RAM disk (its boot.sdi beside it); entryGuid is that entry.
        /// </summary>
        public bool CreateSOSEntry(string sosGuid, string storePath, string osPartition, string espPartition, out string entryGuid)
        {
            entryGuid = string.Empty;
            FileUtils.DeleteFileQuietly(storePath);
            if (!FileUtils.CreateDirQuietly(Path.GetDirectoryName(storePath), false))
                return false;
            string store = $"/store \"{storePath}\" ";
            string ramdisk = @"ramdisk=[locate]\sources\sos.wim,{ramdiskoptions}";
            string[] commands =
            {
                $"/createstore \"{storePath}\"",
                store + "/create {bootmgr} /d \"Service OS Boot Manager\"",
                store + "/set {bootmgr} device partition=" + espPartition.TrimEnd('\\'),
                store + "/create {ramdiskoptions} /d \"Service OS RAM disk\"",
                store + "/set {ramdiskoptions} ramdisksdidevice locate",
                store + @"/set {ramdiskoptions} ramdisksdipath \sources\boot.sdi",
                store + $"/create {sosGuid} /d \"SupportAssist OS Recovery\" /application osloader",
                store + $"/set {sosGuid} device {ramdisk}",
                store + $"/set {sosGuid} osdevice {ramdisk}",
                store + $@"/set {sosGuid} path \windows\system32\boot\winload.efi",
                store + $@"/set {sosGuid} systemroot \windows",
                store + $"/set {sosGuid} winpe yes",
                store + $"/set {{bootmgr}} default {sosGuid}",
                store + "/set {bootmgr} timeout 0",
            };
            foreach (string command in commands)
            {
                if (!Run("bcdedit.exe", command))
                    return false;
            }
            entryGuid = sosGuid;
            return true;
        }

        /// <summary>
        /// Fits a copy of the Service OS's BCD store (storePath, which holds its entry) to this machine from its main OS at
        /// osRoot (whose bcdedit edits it): the entry sosGuid (empty: the boot manager's default) and the boot manager get
        /// the locale, the boot manager the timeout (seconds).
        /// </summary>
        public bool CreateSOSEntryFromMainOS(string storePath, string osRoot, string sosGuid, uint timeout, string locale)
        {
            string bcdedit = Path.Combine(osRoot, @"Windows\System32\bcdedit.exe");
            string store = $"/store \"{storePath}\" ";
            string entry = string.IsNullOrEmpty(sosGuid) ? "{default}" : sosGuid;
            foreach (string command in new[] { store + "/set {bootmgr} timeout " + timeout, store + "/set {bootmgr} locale " + locale, store + $"/set {entry} locale {locale}" })
            {
                if (!Run(bcdedit, command))
                    return false;
            }
            return true;
        }

        private static bool Run(string tool, string arguments)
        {
            try
            {
                int exitCode = ProcessHelper.LaunchApp(Path.Combine(Environment.SystemDirectory, tool), arguments, 120);
                if (exitCode != 0)
                    LogWrapper.Logger.Error($"{tool} {arguments} returned {exitCode}");
                return exitCode == 0;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error($"{tool} {arguments} failed: {ex.Message}");
                return false;
            }
        }
    }
}
