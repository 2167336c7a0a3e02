using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using diskmgmt;
using OSRIUtils;
using utilities;
using Xunit;

namespace Tests.OSRIUtils
{
    public class PartitionSchemaTests
    {
        private const long MB = 1024 * 1024, GB = 1024 * MB;

        private static string Schema(string layouts)
        {
            string path = Path.Combine(TestDirs.Create(), "partition_schema_manifest.xml");
            File.WriteAllText(path, "<PartitionSchemaManifest><Object><disklayouts>" + layouts + "</disklayouts></Object></PartitionSchemaManifest>");
            return path;
        }

        private static List<Disklayout> Parse(string path)
        {
            var parser = new PartitionManifestParser();
            Assert.True(parser.Parse(path));
            return parser.DisklayoutsData.DisklayoutList;
        }

        // The steps that OSRIPartitionWrapper.RecreatePartitions takes before it touches the disk (WMI).
        private static object Call(OSRIPartitionWrapper wrapper, string method, params object[] args)
        {
            try
            {
                return typeof(OSRIPartitionWrapper).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wrapper, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        [Fact]
        public void SchemaLayoutAndSizeRulesGiveThePartitions()
        {
            List<Disklayout> layouts = Parse(Schema(
                "<disklayout minversion='99.0'><partition label='OS' type='PRIMARY' kind='EXPAND' FSType='NTFS'/></disklayout>" +
                "<disklayout minversion='1.0'>" +
                "<partition label='ESP' type='SYSTEM' kind='CALCULATE' FSType='FAT32'/>" +
                "<partition label='MSR' type='RESERVED' size='16MB' FSType='RAW'/>" +
                "<partition label='OS' type='PRIMARY' kind='EXPAND' weight='75%' FSType='NTFS'/>" +
                "<partition label='DATA' type='PRIMARY' kind='EXPAND' FSType='ntfs'/>" +
                "<partition label='Image' type='RECOVERY' kind='CALCULATE' size='+1G' FSType='NTFS'/>" +
                "<partition label='DELLSUPPORT' type='RECOVERY' kind='CALCULATE' size='+512K' weight='10%' FSType='NTFS'/>" +
                "<partition type='PRIMARY' kind='CALCULATE' FSType='RAW'/>" +
                "</disklayout>"));
            var wrapper = new OSRIPartitionWrapper();

            int index = (int)Call(wrapper, "GetDiskLayoutIndex", layouts);
            Assert.Equal(1, index);
            List<PartitionSchema> schemas = layouts[index].PartionList;
            Assert.Equal("C12A7328-F81F-11D2-BA4B-00A0C93EC93B", schemas[0].GUID);

            long memory = SystemInfo.GetTotalMemSize() * MB;
            long[] fixedSizes = { 500 * MB, 16 * MB, 0, 0, 13 * GB, 512 * 1024, memory };
            long total = (long)Call(wrapper, "FormatPartitionSchemas", schemas, null);
            Assert.Equal(fixedSizes.Select(s => s.ToString()), schemas.Select(s => s.Size));
            Assert.Equal(fixedSizes.Sum() + 64 * GB, total);

            var args = new object[] { schemas, 500 * GB, 3, null };
            var partitions = (List<Partition>)Call(wrapper, "FormatPartitions", args);
            long expand = 500 * GB - fixedSizes.Sum();
            long os = Convert.ToInt64(expand * 0.75f);
            long[] sizes = { 500 * MB, 16 * MB, os, expand - os, 13 * GB, 512 * 1024, memory };
            Assert.Equal(sizes, partitions.Select(p => p.Size));
            Assert.Equal(sizes.Select((s, i) => sizes.Take(i).Sum()), partitions.Select(p => p.Offset));
            Assert.Equal(new[] { GptType.System_Partition, GptType.Microsoft_Reserved, GptType.Basic_data, GptType.Basic_data,
                GptType.Microsoft_Recovery, GptType.Microsoft_Recovery, GptType.Basic_data }, partitions.Select(p => p.GptType).ToArray());
            Assert.Equal(new[] { FileSystem.FAT32, FileSystem.None, FileSystem.NTFS, FileSystem.NTFS, FileSystem.NTFS, FileSystem.NTFS, FileSystem.None },
                partitions.Select(p => p.FileSystem).ToArray());
            Assert.All(partitions, p => Assert.Equal(3, p.DiskIndex));
        }

        [Fact]
        public void LayoutChoiceAndSchemaErrors()
        {
            var wrapper = new OSRIPartitionWrapper();
            string two = "<disklayout><partition label='OS'/></disklayout><disklayout default='true'><partition label='ESP'/></disklayout>";
            Assert.Equal(1, (int)Call(wrapper, "GetDiskLayoutIndex", Parse(Schema(two))));
            Assert.Equal(0, (int)Call(wrapper, "GetDiskLayoutIndex", Parse(Schema(two.Replace("<disklayout>", "<disklayout minversion='99.0'>")))));
            Assert.False(new PartitionManifestParser().Parse(Path.Combine(TestDirs.Create(), "missing.xml")));

            // The Image partition takes the size of the on-box restore content when it is set.
            OSRIPartitionWrapper.SetOnboxCloudRestoreRequitedSize(3 * GB);
            try
            {
                var image = new List<PartitionSchema> { new PartitionSchema { Label = "Image", Kind = "calculate", Size = "+1G", FSType = "NTFS", Type = "RECOVERY" } };
                Assert.Equal(4 * GB, (long)Call(wrapper, "FormatPartitionSchemas", image, null));
            }
            finally
            {
                OSRIPartitionWrapper.SetOnboxCloudRestoreRequitedSize(0);
            }

            var half = new List<PartitionSchema> { new PartitionSchema { Label = "X", Size = "1.5G", FSType = "NTFS", Type = "PRIMARY" } };
            Assert.Equal(3 * GB / 2, (long)Call(wrapper, "FormatPartitionSchemas", half, null));

            var noGuid = new List<PartitionSchema> { new PartitionSchema { Label = "X", Size = "1G", FSType = "NTFS", Type = "UNKNOWN" } };
            Assert.Equal("GUID", Assert.Throws<OSRIBlankSchemaException>(() => Call(wrapper, "FormatPartitionSchemas", noGuid, null)).ParameterName);
            var noLabel = new List<PartitionSchema> { new PartitionSchema { Kind = "CALCULATE", FSType = "NTFS", Type = "PRIMARY" } };
            Assert.Equal("Label", Assert.Throws<OSRIBlankSchemaException>(() => Call(wrapper, "FormatPartitionSchemas", noLabel, null)).ParameterName);
        }
    }
}
