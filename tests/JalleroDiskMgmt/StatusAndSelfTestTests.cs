using System;
using System.Threading;
using Jallero.DiskMgmt;
using Xunit;

namespace Tests.JalleroDiskMgmt
{
    public class StatusAndSelfTestTests
    {
        private sealed class SilentLogger : IHdmEngineLogger
        {
            public string LogPath { get; set; }
            public string BluescreenLogDir { get; set; }
            public void Debug(string format, params object[] args) { }
            public void DebugIf(bool condition, string format, params object[] args) { }
            public void Error(string format, params object[] args) { }
            public void ErrorIf(bool condition, string format, params object[] args) { }
            public void Fatal(string format, params object[] args) { }
            public void FatalIf(bool condition, string format, params object[] args) { }
            public void Info(string format, params object[] args) { }
            public void InfoIf(bool condition, string format, params object[] args) { }
            public void Warn(string format, params object[] args) { }
            public void WarnIf(bool condition, string format, params object[] args) { }
        }

        [Fact]
        public void EngineStatusCodes_MapToTheirNamesAndDescriptions()
        {
            Assert.Equal(DiskMgmtOperationStatus.SERR_NORESTARTLOG, 0x00012001u.ErrorFromStatus());
            Assert.Equal("Operation require restart for completion", DiskMgmtOperationStatus.SERR_NEEDRESTART.ToDescriptionString());
            Assert.Equal(string.Empty, 0x00C0FFEEu.ErrorFromStatus().ToDescriptionString());
        }

        [Fact]
        public void MarshallingSelfTest_RunsItsManagedPartAndStopsAtTheNativeEngine()
        {
            Assert.Equal(0, HdmnativeSelftest.TestStringsArrayToByteArray());
            Assert.Throws<DllNotFoundException>(() => HdmnativeSelftest.TestDiskInfo());
        }

        [Fact]
        public void AnEngineCallThatFindsTheEngineBusy_LeavesItToItsHolder()
        {
            var sync = new JalleroSvcSync(null, null);
            var partition = new Partition(default(PartitionInfoExtracted), null, sync, null, new SilentLogger());
            Assert.True(sync.TryAqquireEngine());

            Assert.Equal(DiskMgmtOperationStatus.SERR_ENGINE_BUSY, OnAnotherThread(() => partition.Delete(null)));
            Assert.Equal(DiskMgmtOperationStatus.SERR_BADPARAM, OnAnotherThread(() => partition.SetMbrType(null, 0)));
            Assert.False(sync.TryAqquireEngine());
            sync.ReleaseEngine();
            Assert.True(sync.TryAqquireEngine());
        }

        // Task.Run(...).Result may run the call inline on the waiting thread, the engine's holder.
        private static DiskMgmtOperationStatus OnAnotherThread(Func<DiskMgmtOperationStatus> call)
        {
            var result = default(DiskMgmtOperationStatus);
            var thread = new Thread(() => result = call());
            thread.Start();
            thread.Join();
            return result;
        }
    }
}
