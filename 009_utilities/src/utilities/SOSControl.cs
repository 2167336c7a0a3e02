/*
 * Manages an on/off switch kept as a marker file on a separately mounted partition, plus two
 * counters kept as string values under one HKLM registry key. ConfigSOSStatus mounts the partition
 * into a local folder, removes any existing marker file, writes a new one only when the status is
 * false, and calls unmount in its finally block. The counter methods open the same registry key
 * with write access; most create it when missing. UpdateSosEnableTimes reads the disable counter
 * first and, if it is above zero, clears it instead of incrementing the enable counter.
 * GetSosEnableMaxTimes reports whether the enable counter has reached its limit, and
 * ResetSosEnableTimes writes zero to both.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace utilities
{
    public class SOSControl
    {
        /// <summary>
        /// Name of the marker file: after ConfigSOSStatus(false) it exists and holds sosDisabled,
        /// and after a successful ConfigSOSStatus(true) it is absent.
        /// </summary>
        public const string sosOffFile = "SAOS_Off.txt";
        public const string sosDirPath = "logs";
        public const string sosDisabled = "Disabled";

        /// <summary>
        /// Lets only one thread at a time mount, edit and unmount the shared folder; only
        /// ConfigSOSStatus takes this lock, not the registry counter methods.
        /// </summary>
        static private object _mutex = new object();
        public static void ConfigSOSStatus(bool status)
        {
            lock (_mutex)
            {
                // Mount point for the partition; the same path is handed to unmount in the finally
                // block, so both calls must keep using it.
                string localPath = System.IO.Path.Combine(DorviNor.MainOSContents.ExcaliburDataFolder, "dellsupporttest");
                try
                {
                    // On mount failure only a warning is logged, but the finally block still calls
                    // unmount on this path.
                    if (PartitionHelper.TryMountPartition(PartitionHelper.CompID.SOS, localPath, null))
                    {
                        string directoryPath = Path.Combine(localPath, sosDirPath);
                        string filePath = Path.Combine(directoryPath, sosOffFile);
                        LogWrapper.Logger.Info("SOSStatus Config update: " + status.ToString() + ", file: " + filePath);

                        if (!Directory.Exists(directoryPath))
                        {
                            Directory.CreateDirectory(directoryPath);
                        }

                        // Deleting first means a true status leaves no file, and a false status
                        // starts from an empty file, since FileMode.OpenOrCreate alone would keep
                        // the trailing bytes of a longer old file.
                        if (Directory.Exists(directoryPath) && File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }

                        if (!status)
                        {
                            // Create a file to write to. 
                            using (FileStream fs = File.Open(filePath, FileMode.OpenOrCreate))
                            {
                                using (StreamWriter sw = new StreamWriter(fs))
                                {
                                    // Add some text to file    
                                    sw.WriteLine(sosDisabled);

                                }
                            }
                        }

                        LogWrapper.Logger.Info("SOSStatus Config update done");

                    }
                    else
                    {
                        LogWrapper.Logger.Warn("SOSStatus partiton mount failed ");
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from mounting, directory or file work are logged and swallowed,
                    // so the caller gets no signal that the switch was not applied.
                    LogWrapper.Logger.Fatal("ConfigSOSStatus exception occurred : " + e);
                }
                finally
                {
                    PartitionHelper.TryUnmountPartition(PartitionHelper.CompID.SOS, localPath);
                }
            }
        }

        /// <summary>
        /// Returns true only when the enable counter value exists, parses as an integer and is at
        /// least SosMaxCount; with a limit of 3, a stored "3" or "5" gives true, while "2", "abc"
        /// or a missing value give false.
        /// </summary>
        public static bool GetSosEnableMaxTimes()
        {
            Int32 value = 0;
            bool bResult = false;
            RegistryKey subkey = null;
            try
            {
                // Unlike the writer methods, a missing key is not created here; a null result
                // leads to a false return.
                subkey = Registry.LocalMachine.OpenSubKey(
                     DorviNor.RegistryContents.Agent_HKLM_Regsitry_Entry,
                     true);
            }
            catch (Exception)
            {
                LogWrapper.Logger.Info("Sosenable registrykey open error");
                return bResult;
            }

            if (subkey == null)
            {
                LogWrapper.Logger.Info("Sosenable registrykey is null");
                return bResult;
            }

            // Checking the value names first keeps GetValue from returning null for a missing
            // value, which the ToString call below would throw on; the match is an exact,
            // case-sensitive string comparison.
            string[] names = subkey.GetValueNames();
            bool hasKey = false;
            foreach (var name in names)
            {
                if (name.Equals(DorviNor.RegistryContents.EnableSosCount))
                {
                    hasKey = true;
                    break;
                }
            }
            if (hasKey)
            {
                // ToString lets a value stored either as a string or as a number parse the same
                // way.
                if (Int32.TryParse(subkey.GetValue(DorviNor.RegistryContents.EnableSosCount).ToString(),
                    out value))
                {
                    if (value >= DorviNor.RegistryContents.SosMaxCount)
                    {
                        LogWrapper.Logger.Info("Sosenable count:" + value.ToString() 
                            + " max is " + DorviNor.RegistryContents.SosMaxCount.ToString());
                        bResult = true;
                    }
                    LogWrapper.Logger.Info("Sosenable count:" + value.ToString());
                }
                else
                {
                    LogWrapper.Logger.Info("Sosenable count value error Parse");
                }
            }
            else
            {
                LogWrapper.Logger.Info("Sosenable  no name and value");
            }
            return bResult;
        }

        /// <summary>
        /// The disable counter works as a one-shot skip: with disable "1" and enable "2", a call
        /// leaves enable at 2 and resets disable to 0, and the next call raises enable to 3.
        /// </summary>
        public static void UpdateSosEnableTimes()
        {
            //If SOS Disable by code, do not update enable value
            if (GetSosDisableTimes() > 0)
            {
                LogWrapper.Logger.Info("SOSStatus disable by code, do not add enable times");
                CountSosDisableTimes(0);
                return;
            }

            LogWrapper.Logger.Info("SOSStatus add enable times");
            CountSosEnableTimes();
            return;
        }

        /// <summary>
        /// Despite the name, this sets the disable counter to the given value rather than adding to
        /// it, writing it as a string; it returns true only when the write succeeds.
        /// </summary>
        public static bool CountSosDisableTimes(int value)
        {
            bool bOK = false;
            RegistryKey subkey = null;
            try
            {
                subkey = Registry.LocalMachine.OpenSubKey(
                     DorviNor.RegistryContents.Agent_HKLM_Regsitry_Entry,
                     true);

            }
            catch (Exception)
            {
                LogWrapper.Logger.Info("Agent registrykey open error");
            }

            // Also reached when OpenSubKey threw, because subkey stays null in that case, so the
            // key is created and the value written.
            if (subkey == null)
            {
                try
                {
                    subkey = Registry.LocalMachine.CreateSubKey(
                            DorviNor.RegistryContents.Agent_HKLM_Regsitry_Entry);
                    subkey.SetValue(DorviNor.RegistryContents.DisableSosCount, value.ToString());
                    bOK = true;
                    LogWrapper.Logger.Info("Agent registrykey create " +
                        DorviNor.RegistryContents.DisableSosCount + ",value:" + value.ToString());
                }
                catch (Exception)
                {
                    LogWrapper.Logger.Info("Agent registrykey create error");
                }
            }
            else
            {
                // open succeed, update the registry
                try
                {
                    subkey.SetValue(DorviNor.RegistryContents.DisableSosCount, value.ToString());
                    LogWrapper.Logger.Info("Agent registrykey set " +
                        DorviNor.RegistryContents.DisableSosCount + ",value:" + value.ToString());
                    bOK = true;
                }
                catch (Exception e)
                {
                    LogWrapper.Logger.Info("Agent registrykey set " + 
                        DorviNor.RegistryContents.DisableSosCount + " exception:" + e.Message);
                }
            }
            return bOK;
        }

        /// <summary>
        /// Clears the disable counter first and ignores whether that worked, then writes "0" to the
        /// enable counter, creating the key if needed; a failure there is logged and ends the
        /// method.
        /// </summary>
        public static void ResetSosEnableTimes()
        {
            CountSosDisableTimes(0);
            Int32 value = 0;
            RegistryKey subkey = null;
            try
            {
                subkey = Registry.LocalMachine.OpenSubKey(
                     DorviNor.RegistryContents.Agent_HKLM_Regsitry_Entry,
                     true);
                if (subkey == null)
                {
                    subkey = Registry.LocalMachine.CreateSubKey(
                            DorviNor.RegistryContents.Agent_HKLM_Regsitry_Entry);
                }
                subkey.SetValue(DorviNor.RegistryContents.EnableSosCount, value.ToString());
            }
            catch (Exception)
            {
                LogWrapper.Logger.Info("Sosenable registrykey create error");
                return;
            }
            LogWrapper.Logger.Info("Sosenablecount registrykey reset");
        }

        /// <summary>
        /// Returns 0 when the key cannot be created, when the value is missing (GetValue gives null
        /// and ToString throws, caught below) or when it does not parse; it creates the key as a
        /// side effect.
        /// </summary>
        static private int GetSosDisableTimes()
        {
            int value = 0;
            RegistryKey subkey = null;
            try
            {
                subkey = Registry.LocalMachine.OpenSubKey(
                         DorviNor.RegistryContents.Agent_HKLM_Regsitry_Entry,
                         true);
            }
            catch (Exception)
            {
                LogWrapper.Logger.Info("Agent registrykey open error");
            }

            if (subkey == null)
            {
                try
                {
                    // A freshly created key holds no values, so the default 0 falls through to the
                    // return.
                    subkey = Registry.LocalMachine.CreateSubKey(
                            DorviNor.RegistryContents.Agent_HKLM_Regsitry_Entry);
                }
                catch (Exception)
                {
                    LogWrapper.Logger.Info("Agent registrykey create error, use default 0");
                    return value;
                }
            }
            else
            {
                string disablecount;
                try
                {
                    disablecount = subkey.GetValue(DorviNor.RegistryContents.DisableSosCount).ToString();
                }
                catch(Exception e)
                {
                    LogWrapper.Logger.Warn("SosDisable key DisableSosCount get error exception:" + e.Message);
                    disablecount = "0";
                }
                if (!Int32.TryParse(disablecount, out value))
                {
                    value = 0;
                    LogWrapper.Logger.Info("SosDisable key get error, use default 0");
                }
            }
            return value;
        }

        /// <summary>
        /// Reads the enable counter, adds one and writes it back as a string: "4" becomes "5", and
        /// a missing or unparsable value becomes "1"; it returns false only when the key can be
        /// neither opened nor created.
        /// </summary>
        static private bool CountSosEnableTimes()
        {
            Int32 count = 0;
            RegistryKey subkey = null;
            try
            {
                subkey = Registry.LocalMachine.OpenSubKey(
                     DorviNor.RegistryContents.Agent_HKLM_Regsitry_Entry,
                     true);

            }
            catch (Exception)
            {
                LogWrapper.Logger.Info("Sosenable registrykey open error");
            }

            if (subkey == null)
            {  try
                {
                    subkey = Registry.LocalMachine.CreateSubKey(
                            DorviNor.RegistryContents.Agent_HKLM_Regsitry_Entry);
                }
                catch (Exception)
                {
                    LogWrapper.Logger.Info("Sosenable registrykey create error");
                    return false;
                }

            }
            string[] names = subkey.GetValueNames();
            bool hasKey = false;
            foreach (var name in names)
            {
                if (name.Equals(DorviNor.RegistryContents.EnableSosCount))
                {
                    hasKey = true;
                    break;
                }
            }
            if (hasKey)
            {
                if (Int32.TryParse(subkey.GetValue(DorviNor.RegistryContents.EnableSosCount).ToString(), out count))
                {
                    count += 1;
                    LogWrapper.Logger.Info("Sosenable set count:" + count.ToString());
                }
                else
                {
                    count = 1;
                    LogWrapper.Logger.Info("Sosenable count error reset 1");

                }
            }
            else
            {
                count = 1;
                LogWrapper.Logger.Info("Change SOS no key reset to 1");
            }

            // Unlike the reads above, this write has no try block, so a registry error here
            // propagates to UpdateSosEnableTimes and on to its caller.
            subkey.SetValue(DorviNor.RegistryContents.EnableSosCount, count.ToString());
            return true;
        }
    }
}
