using System.Threading.Tasks;

namespace diskmgmt
{
    /// <summary>
    /// Partition changes that Storage WMI does not offer, made with diskpart (SoltaDor.DiskPartWrapper).
    /// </summary>
    public static class DiskPart
    {
        public static Task<bool> SetPartitionGPTType(uint diskIndex, uint partitionIndex, string gptType)
        {
            return Run(diskIndex, partitionIndex, $"set id={gptType} override");
        }

        public static Task<bool> SetPartitionGPTAttributes(uint diskIndex, uint partitionIndex, string attributes)
        {
            return Run(diskIndex, partitionIndex, $"gpt attributes={attributes}");
        }

        private static Task<bool> Run(uint diskIndex, uint partitionIndex, string command)
        {
            return Task.Run(() =>
            {
                int exitCode;
                string output;
                bool result = SoltaDor.DiskPartWrapper.ExecuteCmd(
                    new[] { $"select disk {diskIndex}", $"select partition {partitionIndex}", command }, out exitCode, out output);
                if (!result)
                {
                    LogWrapper.Logger.Error($"diskpart '{command}' on {diskIndex}:{partitionIndex} failed ({exitCode}): {output}");
                }
                return result;
            });
        }
    }
}
