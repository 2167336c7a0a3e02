using diskmgmt;
using Xunit;

namespace Tests.DiskMgmt
{
    public class PartitionTests
    {
        private const string Esp = "{c12a7328-f81f-11d2-ba4b-00a0c93ec93b}";
        private const string Recovery = "{de94bba4-06d1-4d40-a16a-bfd50179d6ac}";

        // A partition as Storage WMI describes it (MSFT_Partition/MSFT_Volume values), without its WMI objects.
        private static Partition Describe(string fileSystem, string gptType, string label)
        {
            return new Partition(false, 0, "C", fileSystem, 1L << 29, "{4f0e3b49-6d4e-4c3a-9b7a-1c2d3e4f5a6b}", label,
                1L << 20, 3, 1L << 30, gptType, null, null);
        }

        [Fact]
        public void Partition_WorksOutTypeAndFileSystemFromWmiValues()
        {
            Partition os = Describe("NTFS", "{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}", "OS");

            Assert.Equal(GptType.Basic_data, os.GptType);
            Assert.Equal(FileSystem.NTFS, os.FileSystem);

            Partition other = Describe("CSVFS", "{00000000-0000-0000-0000-000000000001}", "OS");
            Assert.Equal(GptType.Unknown, other.GptType);
            Assert.Equal(FileSystem.Unknown, other.FileSystem);
        }

        [Theory]
        [InlineData(Esp, "ESP", PartitionClass.ESP)]
        [InlineData(Esp, "DELLSUPPORT", PartitionClass.Other)]
        [InlineData("{E3C9E316-0B5C-4DB8-817D-F92DF00215AE}", null, PartitionClass.MSR)]
        [InlineData(Recovery, "Image", PartitionClass.Image)]
        [InlineData(Recovery, "winretools", PartitionClass.WinreTools)]
        [InlineData(Recovery, "DELLSUPPORT", PartitionClass.TorritixSupport)]
        [InlineData("{79ff1bc4-300c-4cea-9781-9c6f07b8f382}", "DellSupport", PartitionClass.TorritixSupport)]
        [InlineData("{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}", "DATA", PartitionClass.Other)]
        [InlineData("{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}", "OS", PartitionClass.OS)]
        [InlineData("{00000000-0000-0000-0000-000000000001}", "OS", PartitionClass.Other)]
        public void PartitionClass_FollowsTheGptTypeAndTheLabel(string gptType, string label, PartitionClass expected)
        {
            Assert.Equal(expected, Describe("FAT32", gptType, label).PartitionClass);
        }

        [Fact]
        public void Changes_FailWhenWindowsStorageCannotBeReached()
        {
            Partition data = Describe("NTFS", "{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}", "DATA");

            // Storage WMI (Resize) and diskpart (Format first sets the Basic data type) are not here.
            Assert.False(data.Resize(1L << 31));
            Assert.False(data.Format(FileSystem.NTFS, "DATA", true));
        }
    }
}
