using System.Collections.Concurrent;
using OSRIUtils;
using Xunit;

namespace Tests.OSRIUtils
{
    public class CloudRestoreTests
    {
        [Fact]
        public void RestoreNeedsItsPreparationAndStopsWhenNoPartitionsCanBeMade()
        {
            CloudOSRIWrapper wrapper = CloudOSRIWrapper.Instance;
            var progress = new BlockingCollection<CloudOSRIProgressArgument>();
            wrapper.CloudRestoreUpdateProgressCallback = progress.Add;
            var tag = CloudOSRIMsgTag.EmptyMessage;
            Assert.False(wrapper.CloudOSRI(ref tag));
            Assert.Equal(CloudOSRIMsgTag.PreImageRestoreFailed, tag);

            // Prepared, it backs up the ESP's BIOS files and asks for the partitions of the schema: here there is
            // neither a Service OS session nor a schema.
            wrapper.PreCloudOSRI();
            Assert.False(wrapper.CloudOSRI(ref tag));
            Assert.Equal(CloudOSRIMsgTag.PartitionRecreatingError, tag);
            Assert.True(progress.TryTake(out CloudOSRIProgressArgument step, 30000));
            Assert.Equal(CloudOSRIStepNames.FORMAT_DISK_BACKUP_ESP_BIOS, step.ProgressSetpName);
            Assert.Equal(100d, step.ProgressValue);
        }
    }
}
