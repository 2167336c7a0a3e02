/*
 * Installs files from an array of InstallEntry records onto three targets: the support partition
 * located by _ds_finder, the ESP located by _esp_finder, and paths on the running MainOS. It then
 * writes an install result file through the shared InstallResultGenerator. start checks every
 * entry's MD5 and then runs install_to_dellsupport, install_to_mainos and install_to_esp in that
 * order, each gated on the previous result being SUCCESS or GENERATE_LOCAL_MANIFEST_FAIL. Each
 * try_mount_* call stores the found access path in a static field, which copies, manifest dumps
 * and unmounts then read, so a partition step always mounts first and unmounts after. The class
 * also offers forced manifest rescans, a BaseSOS wim update, and removal of nodes on the support
 * partition that keeps files named in a backend list.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using DorviNor;
using utilities;
using xmlhelper;
using Result = xmlhelper.Result;

namespace PrisaRix
{
    /// <summary>
    /// Every member is static, so the mount paths, finders and result generator are process-wide
    /// state shared by every caller of this class.
    /// </summary>
    public class sosinstaller
    {
        /// <summary>
        /// install event
        /// </summary>
        public struct InstallEntry
        {
            /// <summary>
            /// Selects the target step by a case-insensitive match against "MainOS",
            /// "TorritixSupport" or "ESP"; an entry with any other value is counted by none of the
            /// install methods and is never copied.
            /// </summary>
            public string partition;
            /// <summary>
            /// Local file copied by Utils.copy_entry; needStartInstall hashes it against md5 before
            /// any partition is touched.
            /// </summary>
            public string src;
            /// <summary>
            /// Destination relative to the target; one leading directory separator is stripped
            /// before it is joined to a mount path or resolved on MainOS.
            /// </summary>
            public string dest;
            public string md5;
            public bool DriverInject;

            public InstallEntry(string in_part, string in_src, string in_dest, string in_md5, bool in_driverInject)
            {
                partition = in_part;
                src = in_src;
                dest = in_dest;
                md5 = in_md5;
                DriverInject = in_driverInject;
            }

            /// <summary>
            /// Uses the same current-culture, case-insensitive comparison as the loop in
            /// install_to_mainos, so the count taken there and the entries copied there agree.
            /// </summary>
            public bool IsMainOSInstallation()
            {
                return (String.Equals(this.partition, "MainOS", StringComparison.CurrentCultureIgnoreCase));
            }
        }

        /// <summary>
        /// internal installation result
        /// </summary>
        public enum InternalInstallResult
        {
            /// <summary>
            /// Success is zero and every failure is negative; start treats only SUCCESS and
            /// GENERATE_LOCAL_MANIFEST_FAIL as allowing the next partition step.
            /// </summary>
            SUCCESS = 0,
            MOUNT_FAIL = -1,
            INSTALL_DELLSUPPORT_FAIL = -2,
            INSTALL_ESP_FAIL = -3,
            GENERATE_LOCAL_MANIFEST_FAIL = -4,
            SET_SOSENABLE_FLAG_FAIL = -5,
            INSTALL_SOSWIM_FAIL = -6,
            INSTALL_WINREWIM_FAIL = -7,
            INSTALL_MAINOS_FAIL = -8,
            UPDATE_BASESOS_FAIL = -9
        }

        private const string _global_log_pref = "[SOSINSTALLER] ";

        /// <summary>
        /// After a successful find(), each finder's access_path is copied into the matching _mp_*
        /// field; try_cust_boot_config also passes the finders themselves on, so it depends on
        /// earlier finds.
        /// </summary>
        private static PartitionHelper.TorritixSupportFinder _ds_finder = new PartitionHelper.TorritixSupportFinder();
        private static PartitionHelper.ESPFinder _esp_finder = new PartitionHelper.ESPFinder();
        /// <summary>
        /// Starts at the finder's default mount point and is overwritten after each successful
        /// find; if find throws, the previous value stays, and the next unmount acts on that path.
        /// </summary>
        private static string _mp_dellsupport = PartitionHelper.TorritixSupportFinder.default_mp_dellsupport;
        private static string _mp_esp = PartitionHelper.ESPFinder.default_mp_esp;
        /// <summary>
        /// Guards the partition steps in start so that two threads calling start do not mount, copy
        /// and unmount the shared mount points at the same time.
        /// </summary>
        private static object _mutex = new object();
        /// <summary>
        /// Accumulates program info, return codes, fail reasons and warnings across every call in
        /// the process; only start writes it out, through dump().
        /// </summary>
        private static InstallResultGenerator _gentor = new InstallResultGenerator();

        /// <summary>
        /// Try to find and mount TorritixSupport partition, This will try to unmount before every mount.
        /// </summary>
        /// <returns>Returns InternalInstallResult.SUCCESS if succeeds.</returns>

        public static InternalInstallResult try_mount_dellsupport(bool skipKeyFilesCheck = false)
        {
            string _global_log_pref = "[SOSINSTALLER] ";
            string _local_log_pref = "TRYMOUNT-DELLSUPPORT: ";

            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            try
            {
                // A leftover mount-point directory means an earlier mount is still present, so it
                // is unmounted first and find() starts from a clean state.
                if(Directory.Exists(_mp_dellsupport))
                {
                    try_umount_dellsupport();
                }

                // With skipKeyFilesCheck set to true, the flag is handed to the finder;
                // StartBaseSOSWimUpdate uses this as a second attempt after a normal find fails.
                _ds_finder.find(skipKeyFilesCheck);
                _mp_dellsupport = _ds_finder.access_path;
            }
            catch (Exception e)
            {
                // Only the log is written here; callers decide whether a MOUNT_FAIL becomes a
                // return code or a fail reason in _gentor.
                LogWrapper.Logger.Error(
                    string.Format(_global_log_pref + _local_log_pref + "{0}\r\n{1}",
                    e.Message, e.StackTrace));
                ir = InternalInstallResult.MOUNT_FAIL;
            }
            return ir;
        }

        /// <summary>
        /// Returns -1 until a find has set partition_obj; otherwise the byte count in the "Size"
        /// property is divided by Utils.SIZE_MB with integer division, so a partial megabyte is
        /// dropped.
        /// </summary>
        public static long GetTorritixSupportPartitionSizeMB()
        {
            if (_ds_finder.partition_obj == null)
                return -1;
            return (Convert.ToInt64(_ds_finder.partition_obj["Size"])) / Utils.SIZE_MB;
        }

        /// <summary>
        /// Try to find and mount ESP partition, This will try to unmount before every mount.
        /// </summary>
        /// <returns>Returns InternalInstallResult.SUCCESS if succeeds.</returns>

        public static InternalInstallResult try_mount_esp()
        {
            string _global_log_pref = "[SOSINSTALLER] ";
            string _local_log_pref = "TRYMOUNT-ESP: ";

            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            try
            {
                // Mirrors try_mount_dellsupport: a stale ESP mount point is unmounted first, and
                // the access path is stored in _mp_esp only when find() does not throw.
                if (Directory.Exists(_mp_esp))
                {
                    try_umount_esp();
                }                

                _esp_finder.find();
                _mp_esp = _esp_finder.access_path;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Fatal(
                    string.Format(_global_log_pref + _local_log_pref + "{0}\r\n{1}",
                    e.Message, e.StackTrace));
                ir = InternalInstallResult.MOUNT_FAIL;
            }
            return ir;
        }

        /// <summary>
        /// Unmount TorritixSupport partition.
        /// </summary>
        /// <returns>void</returns>
        public static void try_umount_dellsupport()
        {
            try
            {
                // Exceptions are swallowed, so callers never learn whether the unmount worked;
                // this is why the method can be called freely from failure paths and finally
                // blocks.
                PartitionHelper.umount_dellsupport(_mp_dellsupport);
            }
            catch (Exception e)
            {
                // Removing the mount-point folder after a failed unmount keeps the next
                // try_mount_dellsupport from treating it as an existing mount.
                utilities.FileUtils.DeleteDirQuietly(_mp_dellsupport, true);
                LogWrapper.Logger.Fatal(
                    string.Format(_global_log_pref + "UMOUNT-FAIL: {0}\r\n{1}",
                    e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Unmount ESP partition.
        /// </summary>
        /// <returns>void</returns>
        public static void try_umount_esp()
        {
            try
            {
                PartitionHelper.umount_esp(_mp_esp);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Fatal(
                    string.Format(_global_log_pref + "UMOUNT-FAIL: {0}\r\n{1}",
                    e.Message, e.StackTrace));

                // The ESP variant logs before deleting the mount-point folder; the effect on the
                // next try_mount_esp is the same.
                utilities.FileUtils.DeleteDirQuietly(_mp_esp, true);
            }
        }

        /// <summary>
        /// Try to dump ESP manifest.
        /// </summary>
        /// <returns>Returns InternalInstallResult.SUCCESS if succeeds.</returns>
        public static InternalInstallResult try_dump_esp()
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "TRYDUMP-ESP: ";

            try
            {
                // Reads from _mp_esp, so the ESP must be mounted first. A failure is only a
                // warning in _gentor and returns GENERATE_LOCAL_MANIFEST_FAIL, which start does
                // not treat as fatal.
                ManifestDumper.dump_esp(_mp_esp);
            }
            catch (Exception e)
            {
                ir = InternalInstallResult.GENERATE_LOCAL_MANIFEST_FAIL;
                _gentor.add_warning_message(_global_log_pref + _local_log_pref + ir.ToString());
                LogWrapper.Logger.Warn(String.Format(
                    "{0} {1}\r\n{2}", _global_log_pref + _local_log_pref, e.Message, e.StackTrace));
            }
            return ir;
        }

        /// <summary>
        /// Try to dump BaseSOS manifest.
        /// </summary>
        /// <returns>Returns InternalInstallResult.SUCCESS if succeeds.</returns>
        public static InternalInstallResult try_dump_basesos(bool genEmptyMainfest = false)
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "TRYDUMP-BASESOS: ";
            LogWrapper.Logger.Info(String.Format(
                   _global_log_pref + _local_log_pref + " start with genEmptyMainfest = {0}",
                   genEmptyMainfest));

            try
            {
                // A null path is what is handed to the dumper when genEmptyMainfest is true;
                // force_scan_basesos uses this when the support partition cannot be mounted and
                // logs it as generating the empty manifest.
                string mp_dellsupp = null;
                if (!genEmptyMainfest)
                {
                    mp_dellsupp = sosinstaller._mp_dellsupport;
                }
                // The null-or-mount-path value decides which manifest the dumper produces; any
                // exception it throws becomes GENERATE_LOCAL_MANIFEST_FAIL plus a warning.
                ManifestDumper.dump_basesos(mp_dellsupp);
            }
            catch (Exception e)
            {
                ir = InternalInstallResult.GENERATE_LOCAL_MANIFEST_FAIL;
                _gentor.add_warning_message(_global_log_pref + _local_log_pref + ir.ToString());
                LogWrapper.Logger.Warn(String.Format(
                   "{0} {1}\r\n{2}", _global_log_pref + _local_log_pref, e.Message, e.StackTrace));
            }
            LogWrapper.Logger.Info(String.Format(
                   _global_log_pref + _local_log_pref + " end with genEmptyMainfest = {0}",
                   genEmptyMainfest));
            return ir;
        }

        /// <summary>
        /// Try to dump TorritixSupport manifest.
        /// </summary>
        /// <returns>Returns InternalInstallResult.SUCCESS if succeeds.</returns>
        public static InternalInstallResult try_dump_dellsupport(bool genEmptyMainfest = false)
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "TRYDUMP-DELLSUPPORT: ";
            try
            {
                string mp_dellsupp = null;
                // Same selection as try_dump_basesos: the current mount path is passed only when
                // an empty manifest was not asked for.
                if(!genEmptyMainfest)
                {
                    mp_dellsupp = sosinstaller._mp_dellsupport;
                }
                ManifestDumper.dump_dellsupport(mp_dellsupp);

            }
            catch (Exception e)
            {
                ir = InternalInstallResult.GENERATE_LOCAL_MANIFEST_FAIL;
                _gentor.add_warning_message(_global_log_pref + _local_log_pref + ir.ToString());
                LogWrapper.Logger.Warn(String.Format("{0} {1}\r\n{2}", _global_log_pref + _local_log_pref, e.Message, e.StackTrace));
            }
            return ir;
        }
        
        /// <summary>
        /// BaseSOS wim files are swapped while SOS designed to dump the BaseSOS manifest through the BaseSOS wim files inside. 
        /// This may cause BaseSOS wim manifest and BaseSOS content mismatch. 
        /// This api is designed to remedy such scenario by dumping the BaseSOS manifest to TorritixSupport partition.
        /// </summary>
        /// <returns>Returns InternalInstallResult.SUCCESS if succeeds.</returns>
        public static InternalInstallResult force_scan_basesos()
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "FORCE-SCAN-BASESOS: ";
            LogWrapper.Logger.Info(String.Format( 
                _global_log_pref + _local_log_pref + "begin"));

            // The assignment inside the condition keeps the mount result, but both branches then
            // overwrite ir with the dump result. A mount failure therefore still returns SUCCESS
            // if the empty manifest is written.
            if (InternalInstallResult.SUCCESS != (ir = try_mount_dellsupport()))
            {
                LogWrapper.Logger.Warn(String.Format(
                    _global_log_pref + _local_log_pref 
                    + "mount dsp failed. Now try to generate the empty manifest."));
                // Unmount runs before the empty dump on the failure path, and after the real dump
                // on the success path, because the real dump reads from the mount point.
                try_umount_dellsupport();
                ir = try_dump_basesos(true);
            }
            else
            {
                LogWrapper.Logger.Info(String.Format(
                    _global_log_pref + _local_log_pref + "mount dsp finished. Now try to generate the basesos manifest."));
                ir = try_dump_basesos();
                try_umount_dellsupport();
            }
            LogWrapper.Logger.Info(String.Format(
                    _global_log_pref + _local_log_pref + "end"));
            return ir;
        }

        public static InternalInstallResult force_scan_dellsupport()
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "FORCE-SCAN-DELLSUPPORT: ";
            LogWrapper.Logger.Info(String.Format(
                _global_log_pref + _local_log_pref + "begin"));
            // When the mount fails, an empty manifest is dumped instead; the unmount below runs on
            // both paths, and the method returns the dump's result.
            if (InternalInstallResult.SUCCESS != (ir = try_mount_dellsupport()))
            {
                ir = try_dump_dellsupport(true);
            }
            else
            {
                ir = try_dump_dellsupport();
            }

            try_umount_dellsupport();
            LogWrapper.Logger.Info(String.Format(
                    _global_log_pref + _local_log_pref + "end"));

            return ir;
        }

        /// <summary>
        /// ESP wims are swapped while SOS designed to dump the ESP manifest through the ESP wims inside. 
        /// This may cause ESP wim manifest and ESP content mismatch. 
        /// This api is designed to remedy such scenario by dumping the ESP manifest to TorritixSupport partition.
        /// </summary>
        /// <returns>Returns InternalInstallResult.SUCCESS if succeeds.</returns>

        public static InternalInstallResult force_scan_esp()
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "FORCE-SCAN-ESP: ";
            LogWrapper.Logger.Info(String.Format(
                    _global_log_pref + _local_log_pref + "begin"));
            // Unlike the other rescans, a failed ESP mount returns MOUNT_FAIL at once, with no
            // empty manifest and no "end" log line.
            if (InternalInstallResult.SUCCESS != (ir = try_mount_esp()))
            {
                try_umount_esp();
                return ir;
            }

            // The dump must run while the ESP is still mounted, so the unmount comes after it.
            ir = try_dump_esp();
            try_umount_esp();
            LogWrapper.Logger.Info(String.Format(
                    _global_log_pref + _local_log_pref + "end"));

            return ir;
        }

        /// <summary>
        /// check precondition before starting the installation.
        /// </summary>
        public static bool needStartInstall(InstallEntry[] install_entries)
        {
            string _local_log_pref = "PRECHECK: ";
            try
            {
                // check basic: entries
                if (install_entries == null || install_entries.Length == 0)
                {
                    LogWrapper.Logger.Warn(String.Format(
                        _global_log_pref + _local_log_pref + "no entry to install"));
                    _gentor.add_returncode(Result.InstallResultCode.FAIL_NO_INSTALL_ENTRIES);
                    return false;
                }

                // check: md5
                foreach (InstallEntry entry in install_entries)
                {
                    if (false == utilities.Utils.isFileMD5Matched(entry.src, entry.md5))
                    {
                        LogWrapper.Logger.Error(
                            _global_log_pref + _local_log_pref + "MD5 mismatch @ " + entry.src);
                        _gentor.add_returncode(Result.InstallResultCode.FAIL_CHECKSUM_ERROR);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Error(String.Format(
                    "{0} {1}\r\n{2}", _global_log_pref + _local_log_pref, e.Message, e.StackTrace));
                return false;
            }
            return true;
        }

        public static InternalInstallResult set_enablesos_flag(bool need_enablesos)
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "SET-SOSENABLER: ";
            string registry_path = string.Empty;
            // The key lives under HKLM; NeedEnable is set to false when start skips installing and
            // to true only after a fully successful run.
            registry_path = "SOFTWARE\\TORRITIX\\SARemediation\\SOSEnabler";

            try
            {
                // The key is opened writable first; only when it is missing is it created. A null
                // from CreateSubKey is turned into an exception, so both failure kinds reach the
                // catch below.
                using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(registry_path, true))
                {
                    if (subkey != null)
                    {
                        LogWrapper.Logger.Info(String.Format(
                            "{0} {1} exists,  update value."
                            , _global_log_pref + _local_log_pref, registry_path));
                        // SetValue is given a bool, which is not int, byte[] or string[], so the
                        // registry stores its string form, "True" or "False".
                        subkey.SetValue("NeedEnable", need_enablesos);
                    }
                    else
                    {
                        LogWrapper.Logger.Info(String.Format(
                            "{0} creating {1}"
                            , _global_log_pref + _local_log_pref, registry_path));
                        using (RegistryKey keybase = Registry.LocalMachine.CreateSubKey(registry_path))
                        {
                            if (keybase != null)
                            {
                                keybase.SetValue("NeedEnable", need_enablesos);
                            }
                            else
                            {
                                throw new Exception("create subkey fail @ " + registry_path);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is recorded in _gentor both as a warning and as
                // FAIL_SET_SOS_ENABLE_FLAG; start ignores the returned value, so only the result
                // file shows it.
                ir = InternalInstallResult.SET_SOSENABLE_FLAG_FAIL;
                LogWrapper.Logger.Error(String.Format(
                    "{0} {1}\r\n{2}", _global_log_pref + _local_log_pref, e.Message, e.StackTrace));

                _gentor.add_warning_message(_global_log_pref + _local_log_pref + ir.ToString());
                _gentor.add_returncode(Result.InstallResultCode.FAIL_SET_SOS_ENABLE_FLAG);
            }

            return ir;
        }

        /// <summary>
        /// Send install entries to MainOS partition.
        /// </summary>
        /// <returns>Returns InternalInstallResult.SUCCESS if succeeds.</returns>
        public static InternalInstallResult install_to_mainos(InstallEntry[] install_entries)
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "INST-MAINOS: ";
            //count entries need to be installed
            int cnt_entries = install_entries != null
                ? install_entries.Count(e => e.IsMainOSInstallation())
                : 0;
            LogWrapper.Logger.Info(_global_log_pref + _local_log_pref + "begin, count:" + cnt_entries);
            if (cnt_entries == 0)
            {
                return InternalInstallResult.SUCCESS;
            }

            try
            {
                foreach (InstallEntry entry in install_entries)
                {
                    if (entry.partition.Equals("MainOS", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        //remove possible leading '\' to be joined
                        //('\' will stop Path.Combine() during normalization if presented first)
                        string destPath = entry.dest;
                        // Only one separator is removed; for example "\Windows\x.dll" becomes
                        // "Windows\x.dll" before MainOSPartition checks and resolves it.
                        if (destPath.StartsWith(Path.DirectorySeparatorChar.ToString()))   //verify containing separator type
                        {
                            destPath = destPath.Substring(1);
                        }

                        // An entry whose destination MainOSPartition rejects is skipped without
                        // any error or log, and ir stays SUCCESS.
                        if (MainOSPartition.IsVaildMainOSFile(destPath))
                        {
                            destPath = MainOSPartition.GetLocalFullPath(destPath);
                            if (!Directory.Exists(Path.GetDirectoryName(destPath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(destPath));
                            }
                            // An exception on any entry ends the loop; files copied before it stay
                            // in place, and the whole step reports INSTALL_MAINOS_FAIL.
                            utilities.Utils.copy_entry(entry.src, destPath);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                ir = InternalInstallResult.INSTALL_MAINOS_FAIL;
                _gentor.add_returncode(Result.InstallResultCode.FAIL_INSTALL_TO_MAIN_OS);
                LogWrapper.Logger.Error(String.Format(
               "{0} {1}\r\n{2}", _global_log_pref + _local_log_pref, e.Message, e.StackTrace));
            }

            LogWrapper.Logger.Info(_global_log_pref + _local_log_pref + "end");

            return ir;
        }

        /// <summary>
        /// Send install entries to TorritixSupport partition.
        /// </summary>
        /// <returns>Returns InternalInstallResult.SUCCESS if succeeds.</returns>
        public static InternalInstallResult install_to_dellsupport(InstallEntry[] install_entries, bool isDelActed = false)
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "INST-DELLSUPPORT: ";
            //count entries need to be installed
            int cnt_entries = install_entries.Count(e => e.partition.Equals("TorritixSupport", System.StringComparison.OrdinalIgnoreCase));

            LogWrapper.Logger.Info(_global_log_pref + _local_log_pref + "begin, count:" + cnt_entries);

            if (cnt_entries == 0)
            {
                // With nothing to copy but a delete already carried out, the manifest is still
                // regenerated through force_scan_dellsupport; its result is discarded and SUCCESS
                // is returned.
                if (isDelActed)
                {
                    force_scan_dellsupport();
                }
                return ir;
            }

            // A mount failure is recorded as FAIL_SOS_PARTITION_MOUNT with a fail reason, and
            // MOUNT_FAIL is returned, which makes start skip the MainOS and ESP steps.
            if (InternalInstallResult.SUCCESS != (ir = try_mount_dellsupport()))
            {
                _gentor.add_returncode(Result.InstallResultCode.FAIL_SOS_PARTITION_MOUNT);
                _gentor.add_fail_reason(_global_log_pref + _local_log_pref + ir.ToString());

                try_umount_dellsupport();
                return ir;
            }

            try
            {
                foreach (InstallEntry entry in install_entries)
                {
                    if (entry.partition.Equals("TorritixSupport", System.StringComparison.OrdinalIgnoreCase))
                    {
                        //remove possible leading '\' to be joined
                        //('\' will stop Path.Combine() during normalization if presented first)
                        string destPath = entry.dest;
                        if(entry.dest.StartsWith(Path.DirectorySeparatorChar.ToString()))   //verify containing separator type
                        {
                            destPath = entry.dest.Substring(1);
                        }
                        // Path.Combine returns the second part unchanged when it is rooted, and
                        // GetFullPath resolves "..". Either way a destination outside the mount
                        // point, such as "..\x", fails IsPathUnderBase and aborts the step.
                        destPath = Path.Combine(_mp_dellsupport, destPath);
                        if (!IsPathUnderBase(_mp_dellsupport, destPath))
                        {
                            throw new Exception("Invalid destination path: " + entry.dest);
                        }

                        // A drive-letter mount point is not re-checked. A folder mount point is
                        // confirmed mounted before each copy, so files are not written into an
                        // empty folder on the host volume.
                        if (!PartitionHelper.isDriveletter(_mp_dellsupport))
                        {
                            if (!PartitionHelper.isMounted(_mp_dellsupport))
                            {
                                throw new Exception("Partition not mounted");
                            }
                        }
                        Utils.copy_entry(entry.src, destPath);
                    }
                }

                // Runs only after all copies succeed; the version read from the newly copied
                // MainUI.exe is written to the registry before the manifest dump.
                _registerSOSVersion(Path.Combine(_mp_dellsupport, "apps\\bin", "MainUI.exe"));
                // A failed dump makes the step return GENERATE_LOCAL_MANIFEST_FAIL, which start
                // still treats as allowing the next step.
                ir = try_dump_dellsupport();
            }
            catch (Exception e)
            {
                ir = InternalInstallResult.INSTALL_DELLSUPPORT_FAIL;
                _gentor.add_returncode(Result.InstallResultCode.FAIL_INSTALL_TO_DSP);
                LogWrapper.Logger.Error(String.Format(
                    "{0} {1}\r\n{2}", _global_log_pref + _local_log_pref, e.Message, e.StackTrace));
            }

            // Runs after both success and exception paths, so the partition is unmounted whenever
            // the mount above succeeded.
            try_umount_dellsupport();
            LogWrapper.Logger.Info(_global_log_pref + _local_log_pref + "end");
            return ir;
        }

        /// <summary>
        /// Returns a bool rather than an InternalInstallResult. Both partitions must be mounted,
        /// because UpdateBaseSOS receives both mount paths; a failed final manifest dump makes this
        /// return false.
        /// </summary>
        public static bool StartBaseSOSWimUpdate(string sourceFileSavePath, bool shouldRebuildESPFolder)
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "UPDATE-BASESOS: ";
            LogWrapper.Logger.Info(_global_log_pref + _local_log_pref + "begin:");
          
            // A normal find is tried first, then a second find with the key-file check skipped;
            // only when both fail is the update abandoned with FAIL_SOS_PARTITION_MOUNT.
            if (InternalInstallResult.SUCCESS != (ir = try_mount_dellsupport()))
            {
                LogWrapper.Logger.Warn(_global_log_pref + _local_log_pref
                    + "cannot find dsp partition now try to use the method without keyfiles check:");

                /// no Key files check
                if (InternalInstallResult.SUCCESS != (ir = try_mount_dellsupport(true)))
                {
                    LogWrapper.Logger.Error(_global_log_pref + _local_log_pref
                   + "failed to find dsp partition and give up the update.");

                    _gentor.add_returncode(Result.InstallResultCode.FAIL_SOS_PARTITION_MOUNT);
                    _gentor.add_fail_reason(_global_log_pref + _local_log_pref + ir.ToString());
                       
                    try_umount_dellsupport();
                    return false;
                }
            }

            // The ESP is mounted only after the support partition, and only the ESP is unmounted
            // on this failure path.
            if (InternalInstallResult.SUCCESS !=  (ir = try_mount_esp()))
            {
                LogWrapper.Logger.Error(_global_log_pref + _local_log_pref
               + "failed to find esp partition and give up the update.");

                _gentor.add_returncode(Result.InstallResultCode.FAIL_ESP_PARTITION_MOUNT);
                _gentor.add_fail_reason(_global_log_pref + _local_log_pref + ir.ToString());

                try_umount_esp();
                return false;
            }

            try
            {
                LogWrapper.Logger.Info(_global_log_pref + _local_log_pref
                   + "find dsp successfully now start the update operation.");
                // The BaseSOS manifest is dumped only when UpdateBaseSOS reports SUCCESS and while
                // the support partition is still mounted; any exception becomes
                // UPDATE_BASESOS_FAIL with FAIL_UPDATE_BASE_WIM.
                ir =  BaseSOSUpdater.UpdateBaseSOS(sourceFileSavePath,
                    _mp_dellsupport, _mp_esp, shouldRebuildESPFolder);
                if (ir == InternalInstallResult.SUCCESS)
                {
                    ir = try_dump_basesos();
                }
            }
            catch (Exception e)
            {
                ir = InternalInstallResult.UPDATE_BASESOS_FAIL;
                _gentor.add_returncode(Result.InstallResultCode.FAIL_UPDATE_BASE_WIM);
                LogWrapper.Logger.Error(String.Format(
                "{0} {1}\r\n{2}", _global_log_pref + _local_log_pref, e.Message, e.StackTrace));
            }

            // Both unmounts run after the success and exception paths alike, in reverse order of
            // mounting.
            try_umount_esp();
            try_umount_dellsupport();
            LogWrapper.Logger.Info(_global_log_pref + _local_log_pref + "end");
            return ir == InternalInstallResult.SUCCESS;
        }

        /// <summary>
        /// Send install entries to ESP partition.
        /// </summary>
        /// <returns>Returns InternalInstallResult.SUCCESS if succeeds.</returns>
        public static InternalInstallResult install_to_esp(InstallEntry[] install_entries, bool isDelActed)
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "INST-ESP: ";
            //count entries need to be installed
            int cnt_entries = install_entries.Count(e => e.partition.Equals("ESP", StringComparison.OrdinalIgnoreCase));
            LogWrapper.Logger.Info(_global_log_pref + _local_log_pref + "begin, count:" + cnt_entries);
            if (cnt_entries == 0)
            {
                // With no ESP entries but a delete carried out, the ESP manifest is rescanned; the
                // rescan's result is ignored and SUCCESS is returned.
                if (isDelActed)
                {
                    force_scan_esp();
                }
                return ir;
            }

            if (InternalInstallResult.SUCCESS != (ir = try_mount_esp()))
            {
                _gentor.add_returncode(Result.InstallResultCode.FAIL_ESP_PARTITION_MOUNT);
                _gentor.add_fail_reason(_global_log_pref + _local_log_pref + ir.ToString());

                try_umount_esp();
                return ir;
            }

            try
            {
                foreach (InstallEntry entry in install_entries)
                {
                    if (entry.partition.Equals("ESP", StringComparison.OrdinalIgnoreCase))
                    {
                        //remove possible leading '\' to be joined
                        //('\' will stop Path.Combine() during normalization if presented first)
                        string destPath = entry.dest;
                        if (entry.dest.StartsWith(Path.DirectorySeparatorChar.ToString()))   //verify containing separator type
                        {
                            destPath = entry.dest.Substring(1);
                        }
                        // Same containment rule as the support partition: a rooted destination or
                        // one that climbs out of _mp_esp throws, and the whole step fails.
                        destPath = Path.Combine(_mp_esp, destPath);
                        if (!IsPathUnderBase(_mp_esp, destPath))
                        {
                            throw new Exception(_global_log_pref + _local_log_pref + "Invalid destination path: " + entry.dest);
                        }

                        // Unlike the support partition, there is no drive-letter exemption; the
                        // ESP mount is confirmed before every copy.
                        if (!PartitionHelper.isMounted(_mp_esp))
                        {
                            throw new Exception(_global_log_pref + _local_log_pref + "Partition not mounted");
                        }
                        Utils.copy_entry(entry.src, destPath);
                    }

                }

                // Runs after every ESP entry has been copied; its GENERATE_LOCAL_MANIFEST_FAIL
                // result lets start return true but keeps the enable flag from being set.
                ir = try_dump_esp();
            }
            catch (Exception e)
            {
                ir = InternalInstallResult.INSTALL_ESP_FAIL;
                _gentor.add_returncode(Result.InstallResultCode.FAIL_INSTALL_TO_ESP);
                // The failure is written at Info level, while the FAIL_INSTALL_TO_ESP code in
                // _gentor still marks the step as failed.
                LogWrapper.Logger.Info(String.Format(
                "{0} {1}\r\n{2}", _global_log_pref + _local_log_pref, e.Message, e.StackTrace));
            }

            try_umount_esp();
            LogWrapper.Logger.Info(_global_log_pref + _local_log_pref + "end");
            return ir;
        }

        public static InternalInstallResult try_cust_boot_config()
        {
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            string _local_log_pref = "BOOT-CONFIG: ";
            try
            {
                // Both finders are passed as objects, so the state from their last find() calls is
                // what gets used. A failure is recorded as a warning and returned as
                // INSTALL_ESP_FAIL.
                utilities.PartitionHelper.customize_boot_config(_ds_finder, _esp_finder);
            }
            catch (Exception e)
            {
                _gentor.add_warning_message("Exception on customizing boot configuration");
                LogWrapper.Logger.Error(String.Format(
                    "{0} {1}\r\n{2}", _global_log_pref + _local_log_pref, e.Message, e.StackTrace));
                ir = InternalInstallResult.INSTALL_ESP_FAIL;
            }

            return ir;
        }

        /// <summary>
        /// Returns true only when the final step ends in SUCCESS or GENERATE_LOCAL_MANIFEST_FAIL;
        /// the result file at install_result_path is written on both the early-exit and the full
        /// paths.
        /// </summary>
        public static bool start(InstallEntry[] install_entries, string install_result_path
            , bool isDelDsp = false, bool isDelESP = false)
        {
            bool ret = false;
            // The handler is added on every call, so calling start more than once registers it
            // again.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ExceptionHelper.GlobalExceptionHandler);

            // StreamWriter creates or truncates the lock file in the temp folder and shares it for
            // reading only. A second start that opens it while this one runs throws IOException,
            // and start does not catch it.
            using (StreamWriter sw = new StreamWriter(
                Path.Combine(Path.GetTempPath(), "SOSInstaller.lock")))
            {
                InternalInstallResult ir = InternalInstallResult.SUCCESS;

                _gentor.add_program_info(PartitionType.TorritixSupport.ToString()
                   , Assembly.GetExecutingAssembly().GetName().Version.ToString(), "Torritix Inc.");
                _gentor.add_need_restart(false);
                // SUCCESS is recorded up front; later failures add their own return codes to
                // _gentor on top of it.
                _gentor.add_returncode(Result.InstallResultCode.SUCCESS);

                // When the precheck fails, no files are copied, but requested rescans still run,
                // the enable flag is cleared, and the result file is written before returning
                // false.
                if (!needStartInstall(install_entries))
                {
                    //No action needed
                    lock (_mutex)
                    {
                        if (isDelDsp)
                        {
                            force_scan_dellsupport();
                        }
                        if (isDelESP)
                        {
                            force_scan_esp();
                        }
                    }

                    set_enablesos_flag(false);
                    if (install_entries == null || install_entries.Length == 0) _gentor.add_returncode(Result.InstallResultCode.SUCCESS); // nothing to install; a checksum error stays
                    _gentor.dump(install_result_path);
                    return ret;
                }

                // Each partition step takes the lock on its own, so the lock is released between
                // steps.
                lock (_mutex)
                {
                    ir = install_to_dellsupport(install_entries, isDelDsp);
                }

                // Each gate looks only at the previous step's result. For example, if the support
                // step returns GENERATE_LOCAL_MANIFEST_FAIL, MainOS runs and returns SUCCESS, and
                // then the ESP step runs.
                if (ir == InternalInstallResult.SUCCESS
                    || ir == InternalInstallResult.GENERATE_LOCAL_MANIFEST_FAIL)
                {
                    lock (_mutex)
                    {
                        ir = install_to_mainos(install_entries);
                    }
                }

                if (ir == InternalInstallResult.SUCCESS
                    || ir == InternalInstallResult.GENERATE_LOCAL_MANIFEST_FAIL)
                {
                    lock (_mutex)
                    {
                        ir = install_to_esp(install_entries, isDelESP);
                    }
                }

                // Only the last executed step's result matters here. A manifest failure in the
                // support step followed by ESP SUCCESS still sets the flag, while an ESP manifest
                // failure leaves it unset even though start returns true.
                if (ir == InternalInstallResult.SUCCESS)
                {
                    set_enablesos_flag(true);
                }

                if (ir == InternalInstallResult.SUCCESS
                    || ir == InternalInstallResult.GENERATE_LOCAL_MANIFEST_FAIL)
                {
                    ret = true;
                }

                // The result file is written whether or not the steps succeeded, with every code
                // and reason the steps added.
                _gentor.dump(install_result_path);
            }
            return ret;
        }

        /// <summary>
        /// Mounts and unmounts the ESP on each call; a failed mount returns false, and the unmount
        /// still runs. All leading separators are trimmed, so "\EFI\x" is looked up as "EFI\x"
        /// under the mount point.
        /// </summary>
        public static bool IsEspFileExist(string fullName)
        {
            bool ret = false;
            if (fullName is null)
            {
                return false;
            }

            if (try_mount_esp() == InternalInstallResult.SUCCESS)
            {
                string filePathName = Path.Combine(_mp_esp, fullName.TrimStart(Path.DirectorySeparatorChar));
                if (File.Exists(filePathName))
                {
                    ret = true;
                }

                LogWrapper.Logger.Info("ESP: " + filePathName + " existed:" + ret);
            }

            try_umount_esp();

            return ret;
        }

        /// <summary>
        /// Recursively deletes files under target that do not appear in backendLists, then removes
        /// each folder left empty. A missing target counts as success; a target outside preDir by
        /// prefix returns false.
        /// </summary>
        private static bool UninstallMirrorDir(string preDir, string target, List<BackendFileInfo> backendLists)
        {
            bool ret = true;
            if (!Directory.Exists(target))
            {
                return true;
            }

            if (!target.StartsWith(preDir, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }

            // With no backend list, the target is deleted with a non-recursive Directory.Delete,
            // which succeeds only for an empty folder; UninstallSimpleNode avoids this call by
            // deleting recursively itself when the list is empty.
            if (null == backendLists || backendLists.Count == 0)
            {
                Directory.Delete(target);
                return true;
            }

            bool isRelative = false;

            // The first entry decides whether backend paths start with a separator, and every file
            // path built below is given the same form before comparison.
            if (backendLists[0].FileInfo.TargetPath[0] == Path.DirectorySeparatorChar)
            {
                isRelative = true;
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(target);
            DirectoryInfo[] directoryInfos = directoryInfo.GetDirectories();            

            if (directoryInfos is not null && directoryInfos.Length > 0)
            {
                foreach (var subDir in directoryInfos)
                {
                    // Subfolders are processed first, so their emptied folders are already gone
                    // when this folder's emptiness is checked; ret keeps only the last subfolder's
                    // result.
                    ret = UninstallMirrorDir(preDir, subDir.FullName, backendLists);
                }
            }
            var fileInfos = directoryInfo.GetFiles();
            if (fileInfos is not null && fileInfos.Length > 0)
            {
                foreach (var file in fileInfos)
                {
                    var path = file.FullName;
                    // Removes the mount prefix to match the backend form. For example, with preDir
                    // "D:\mnt", file "D:\mnt\apps\a.txt" becomes "\apps\a.txt", or "apps\a.txt"
                    // when backend paths are not separator-led.
                    path = path.Replace(preDir, string.Empty);
                    if(!isRelative)
                    {
                        path = path.TrimStart(Path.DirectorySeparatorChar);
                    }
                    else if(path[0] != Path.DirectorySeparatorChar)
                    {
                        path = Path.DirectorySeparatorChar + path;
                    }

                    // Matching is case-insensitive on the whole relative path; a listed file is
                    // kept and every other file is deleted.
                    if (!backendLists.Exists(e => e.FileInfo.TargetPath.Equals(path, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        file.Delete();
                        LogWrapper.Logger.Debug("delte file: " + path);
                    }
                }

            }

            // The contents are re-read after the deletions, so a folder is removed only if no kept
            // files or subfolders remain.
            directoryInfos = directoryInfo.GetDirectories();
            if (directoryInfos is null || directoryInfos.Length == 0)
            {
                fileInfos = directoryInfo.GetFiles();
                if (fileInfos is null || fileInfos.Length == 0)
                {
                   directoryInfo.Delete();
                }
            }

            return ret;
        }

        /// <summary>
        /// Deletes one node under preDir: a file directly, a normal folder recursively, and a
        /// mirror folder by keeping the files in backendFiles. A null node counts as success;
        /// exceptions and out-of-base paths return false.
        /// </summary>
        public static bool UninstallSimpleNode(string preDir, DeleteNodeInfo node, List<BackendFileInfo> backendFiles)
        {
            //overall flag
            bool ret = true;            

            if(node is null)
            {
                return ret;
            }

            //construct to be deleted file or dir path
            string path = Path.Combine(preDir, node.TargetPath);
            LogWrapper.Logger.Info("Try to delete file or directory on TorritixSupport, path: " + path);

            try
            {
                // A rooted TargetPath makes Path.Combine drop preDir, and ".." can climb out of
                // it; both are refused here before anything is deleted.
                if (!IsPathUnderBase(preDir, path))
                {
                    LogWrapper.Logger.Error("Delete node refused, path outside of " + preDir + ": " + node.TargetPath);
                    return false;
                }

                //file check
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                //directory check
                else if (Directory.Exists(path))
                {
                    //mirror folder
                    if (node.IsMirror)
                    {
                        // A mirror folder with no backend list has nothing to keep, so it is
                        // removed recursively like a normal folder.
                        if (null == backendFiles || backendFiles.Count == 0)
                        {
                            Directory.Delete(path, true);
                        }
                        else
                        {
                            LogWrapper.Logger.Debug("Remove Mirror Dir, preDir: " + preDir + " target:" + node.TargetPath);
                            // The boolean result of UninstallMirrorDir is not checked, so a
                            // partial mirror cleanup still leaves ret true.
                            UninstallMirrorDir(preDir, path, backendFiles);
                        }
                    }
                    //normal folder
                    else
                    {
                        Directory.Delete(path, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Delete node failed: " + ex);
                ret = false;
            }
            
            return ret;
        }

        /// <summary>
        /// Mounts the support partition, deletes the qualifying nodes, and unmounts in finally.
        /// isDeleted becomes true once any node qualifies, even if its deletion fails. Per-node
        /// results are ignored, so after a successful mount the return value stays SUCCESS.
        /// </summary>
        public static InternalInstallResult uninstall(List<DeleteNodeInfo> delNodes, Dictionary<PartitionType, List<BackendFileInfo>> partitionFiles, out bool isDeleted)
        {
            //overall return code & result flag
            InternalInstallResult ir = InternalInstallResult.SUCCESS;
            isDeleted = false;

            if(null == delNodes || delNodes.Count == 0)
            {
                return ir;
            }

            // A mount failure is reported as INSTALL_DELLSUPPORT_FAIL rather than MOUNT_FAIL, and
            // no unmount is tried on this path.
            if (InternalInstallResult.SUCCESS != (ir = try_mount_dellsupport()))
            {
                ir = InternalInstallResult.INSTALL_DELLSUPPORT_FAIL;
                return ir;
            }

            try
            {
                List<BackendFileInfo> backendFiles = null;
                // Only the support partition's backend list is used; it decides which files inside
                // mirror folders survive.
                if (null != partitionFiles && partitionFiles.ContainsKey(PartitionType.TorritixSupport))
                {
                    backendFiles = partitionFiles[PartitionType.TorritixSupport];
                }

                //iterate over to be deleted items
                foreach (var node in delNodes)
                {
                    //(the specified partition thru registry or com or sfc can't be trusted)
                    if (node.Partition == PartitionType.TorritixSupport && !node.IsRegisterKey && string.IsNullOrEmpty(node.Container))
                    {
                        isDeleted = true;
                        //construct to be deleted file or dir path
                        string path = Path.Combine(_mp_dellsupport, node.TargetPath);
                        LogWrapper.Logger.Info("Try to delete file or directory on TorritixSupport, path: " + path);

                        UninstallSimpleNode(_mp_dellsupport, node, backendFiles);                       
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Delete node failed: " + ex);
            }
            finally
            {
                try_umount_dellsupport();
            }         

            return ir;
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath, so ".." segments are resolved before
        /// comparing. The trailing separator keeps "D:\mnt2\x" from passing for base "D:\mnt", and
        /// the base folder itself also fails, since "D:\mnt" does not start with "D:\mnt\".
        /// </summary>
        private static bool IsPathUnderBase(string basePath, string fullPath)
        {
            string root = Path.GetFullPath(basePath);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(fullPath);
            // The comparison ignores case, which matches case-insensitive Windows file systems.
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads ProductVersion from the given MainUI.exe and writes it under the SOS registry
        /// entry. A missing file is logged as an error, and registry failures are logged without
        /// being passed to the caller.
        /// </summary>
        private static void _registerSOSVersion(string mainUIPath)
        {
            FileInfo mainUI = null;
            try
            {
                mainUI = new FileInfo(mainUIPath);
            }
            catch(Exception e)
            {
                LogWrapper.Logger.Error("Exception occurs when retrieving MainUI.exe file infor: " + e);
            }

            if(mainUI is not null && mainUI.Exists)
            {
                var mainUIVersionInfo = FileVersionInfo.GetVersionInfo(mainUIPath);
                string mainUIVersion = mainUIVersionInfo.ProductVersion;
                RegistryKey hklmView = null, hklmSos = null;
                try
                {
                    // The 32-bit registry view is opened explicitly, so on 64-bit Windows the
                    // value lands in the WOW6432Node branch whatever the process bitness.
                    hklmView = RegistryKey.OpenBaseKey(
                        RegistryHive.LocalMachine, RegistryView.Registry32);
                    if (hklmView != null)
                    {
                        // The key is opened writable and created only if it is missing; the
                        // finally block closes whichever keys were opened, including when SetValue
                        // throws.
                        hklmSos = hklmView.OpenSubKey(RegistryContents.SOS_HKLM_Regsitry_Entry, true);
                        if (hklmSos is null)
                        {
                            hklmSos = hklmView.CreateSubKey(RegistryContents.SOS_HKLM_Regsitry_Entry);
                        }
                        hklmSos.SetValue(RegistryContents.SOSVersion, mainUIVersion);
                    }
                }catch (Exception ex)
                {
                    LogWrapper.Logger.Info("Fail to register SOS verion: " + ex);
                }
                finally
                {
                    if(hklmSos is not null)
                    {
                        hklmSos.Close();
                    }
                    if(hklmView is not null)
                    {
                        hklmView.Close();
                    }
                }
            }
            else
            {
                LogWrapper.Logger.Error("MainUI.exe doesnot exist, path: " + mainUIPath);
            }
        }
    }
}
