/*
 * Keeps a table of byte sizes for reserved partitions and answers size lookups by label. The
 * parameterless constructor seeds the ESP, WINRETOOLS, IMAGE and DSP defaults. The dictionary
 * constructor runs it first and then replaces or adds entries. MatchPartitionSize returns the size
 * of the first entry whose label matches regardless of case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using diskmgmt;
using utilities;

namespace OSRIUtils
{
    public class PartitionCalculatingSettingReader : Singleton<PartitionCalculatingSettingReader>
    {
        private List<PartitionSetting> m_partitionSettings;

        public PartitionCalculatingSettingReader()
        {
            // Defaults in bytes: ESP is 500 MiB, WINRETOOLS is 459 MiB, IMAGE is 12 GiB and DSP is
            // 1092 MiB.
            m_partitionSettings = new List<PartitionSetting>();
            //init partitons here
            PartitionSetting esp = new PartitionSetting(ReservedPartitionNames.ESP, 524288000L);
            PartitionSetting winreTools = new PartitionSetting(ReservedPartitionNames.WINRETOOLS, 481296384L);
            PartitionSetting image = new PartitionSetting(ReservedPartitionNames.IMAGE, 12884901888L);
            PartitionSetting dsp = new PartitionSetting(ReservedPartitionNames.DSP, 1145044992L);
            m_partitionSettings.Add(esp);
            m_partitionSettings.Add(winreTools);
            m_partitionSettings.Add(image);
            m_partitionSettings.Add(dsp);

        }

        /// <summary>
        /// Calling new with no argument picks the parameterless constructor, so the optional
        /// parameter matters only when a dictionary is passed. Each key replaces any entry whose
        /// label matches in any case, keeping the key's own casing, and an unknown key is appended
        /// as a new entry. For example, an 'image' entry of 10737418240 swaps the 12 GiB default
        /// for 10 GiB. For a new label, the log shows an empty previous size.
        /// </summary>
        public PartitionCalculatingSettingReader(Dictionary<string, long> specialPartitionSizes = null): this()
        {
            if (specialPartitionSizes != null && specialPartitionSizes.Count > 0)
            {
                foreach (var specialPartitionSize in specialPartitionSizes)
                {
                    var partitionSetting = m_partitionSettings.FirstOrDefault(setting => string.Equals(specialPartitionSize.Key, setting.PartitionLabel, StringComparison.InvariantCultureIgnoreCase));
                    if (partitionSetting != null)
                    {
                        m_partitionSettings.Remove(partitionSetting);
                    }
                    m_partitionSettings.Add(new PartitionSetting(specialPartitionSize.Key, specialPartitionSize.Value));
                    LogWrapper.Logger.Info(string.Format("The size of the {0} partition setting has been changed to: {1} to replace the predefined setting value: {2}!", specialPartitionSize.Key, specialPartitionSize.Value, partitionSetting?.TotalSize));
                }
            }
            else
            {
                LogWrapper.Logger.Info("No special partition sizes passed in. We will keep all the Torritix partition size to predefined values in the setting.");
            }

        }

        /// <summary>
        /// Check if the partition is in partition setting.
        /// If yes, set targetSize to the TotalSize attribute.
        /// If no, return false;
        /// </summary>
        public bool MatchPartitionSize(string argLabel, out long targetSizeInByte)
        {
            // An empty label returns false with a size of 0, and the size is also 0 when no entry
            // matches. For example, ReservedPartitionNames.IMAGE in any letter case yields
            // 12884901888 unless a constructor override changed it.
            targetSizeInByte = 0;
            if (argLabel == string.Empty)
            {
                return false;
            }
            else
            {
                bool result = false;
                for (int i = 0; i < m_partitionSettings.Count; i++)
                {
                    if (m_partitionSettings[i].PartitionLabel.ToUpper() == argLabel.ToUpper())
                    {
                        targetSizeInByte = m_partitionSettings[i].TotalSize;
                        result = true;
                        break;
                    }
                }
                return result;
            }
        }
    }
}
