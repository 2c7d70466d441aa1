using Xunit;

namespace IxviNo.Tests
{
    public class WorkQueueTests : TestFolder
    {
        [Fact]
        public void QueuedFilesAreReadBackClaimedInOrderAndDequeued()
        {
            WorkQueue wq = new WorkQueue(new SyncEvents());
            string first = wq.QueueFile("a.avi", "A", eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood, eConvertFlagsType.eNeverSync);
            string second = wq.QueueFile("b.avi", "B", eDeviceType.ePSP, eFormatType.eMPEG4, eQualityGroup.eQualityBest, eConvertFlagsType.eSyncAfterConvert);

            Assert.Equal(2, wq.Count);
            Assert.Equal(first, wq.get_QueueItemID(0));
            Assert.Equal(second, wq.get_QueueItemID(1));
            Assert.Equal("b.avi", wq.get_QueueFileName(second));
            Assert.Equal(eDeviceType.ePSP, wq.get_QueueDeviceType(second));
            Assert.Equal(eFormatType.eMPEG4, wq.get_QueueFormatType(second));
            Assert.Equal(eQualityGroup.eQualityBest, wq.get_QueueQuality(second));
            Assert.Equal(eStatusType.ePending, wq.get_QueueStatus(second));

            Assert.Equal(first, wq.GetPending().MGuid.ToString());
            Assert.Equal(eStatusType.eEncoding, wq.get_QueueStatus(first));
            Assert.Equal(eStatusType.ePending, wq.get_QueueStatus(second));
            Assert.Equal(second, wq.GetPending().MGuid.ToString());
            Assert.Equal(eStatusType.eUnknown, wq.GetPending().Status);

            wq.DequeueFile(first);
            Assert.Equal(1, wq.Count);
            Assert.Equal(second, wq.get_QueueItemID(0));
        }
    }
}
