using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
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

            // GetPending claims the first pending item in queue order and marks it encoding; later
            // items stay pending.
            Assert.Equal(first, wq.GetPending().MGuid.ToString());
            Assert.Equal(eStatusType.eEncoding, wq.get_QueueStatus(first));
            Assert.Equal(eStatusType.ePending, wq.get_QueueStatus(second));
            Assert.Equal(second, wq.GetPending().MGuid.ToString());
            // With nothing pending, GetPending returns an entry whose status is eUnknown instead
            // of null.
            Assert.Equal(eStatusType.eUnknown, wq.GetPending().Status);

            wq.DequeueFile(first);
            Assert.Equal(1, wq.Count);
            Assert.Equal(second, wq.get_QueueItemID(0));
            // Lookups by a dequeued id give defaults: eUnknown status, a null file name and
            // eUnknown sync status.
            Assert.Equal(eStatusType.eUnknown, wq.get_QueueStatus(first));
            Assert.Null(wq.get_QueueConvertedFileName(first));
            Assert.Equal(eSyncStatusType.eUnknown, wq.GetSyncStatus(first));
        }

        [Fact]
        public void TheQueueIsWrittenIntoANewFolderAndReadBackByTheNextQueue()
        {
            SyncEvents events = new SyncEvents();
            WorkQueue wq = new WorkQueue(events);
            string first = wq.QueueFile("a.avi", "A", eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood, eConvertFlagsType.eNeverSync);
            string second = wq.QueueFile("b.avi", "B", eDeviceType.ePSP, eFormatType.eMPEG4, eQualityGroup.eQualityBest, eConvertFlagsType.eNeverSync);
            wq.GetPending().OutFileName = @"out\Zune\a_good.wmv";
            wq.SetStatus(first, eStatusType.eComplete);
            wq.SetFileSize(first, 12345);
            // This claims the second item, so it is saved while encoding. It reads back below as
            // pending.
            wq.GetPending();

            wq.WriteWorkQueueToXML();
            // The constructor reads back the queue that was just written.
            WorkQueue next = new WorkQueue(events);

            Assert.Equal(2, next.Count);
            Assert.Equal(first, next.get_QueueItemID(0));
            Assert.Equal(second, next.get_QueueItemID(1));
            Assert.Equal("a.avi", next.get_QueueFileName(first));
            Assert.Equal(@"out\Zune\a_good.wmv", next.get_QueueConvertedFileName(first));
            Assert.Equal(eStatusType.eComplete, next.get_QueueStatus(first));
            Assert.Equal(12345, next.get_QueueFileSize(first));
            Assert.Equal("b.avi", next.get_QueueFileName(second));
            Assert.Equal(eStatusType.ePending, next.get_QueueStatus(second));
            Assert.Equal(eDeviceType.ePSP, next.get_QueueDeviceType(second));
        }

        [Fact]
        public void ASavedQueueWithWhiteSpaceAnUnknownChildAndABadValueIsReadBack()
        {
            SyncEvents events = new SyncEvents();
            WorkQueue wq = new WorkQueue(events);
            string first = wq.QueueFile("a.avi", "A", eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood, eConvertFlagsType.eNeverSync);
            string second = wq.QueueFile("b.avi", "B", eDeviceType.ePSP, eFormatType.eMPEG4, eQualityGroup.eQualityBest, eConvertFlagsType.eNeverSync);
            wq.SetFileSize(first, 12345);
            wq.WriteWorkQueueToXML();
            // The saved file is looked for anywhere below the test folder.
            string file = Directory.GetFiles(_folder, "Queue.xml", SearchOption.AllDirectories)[0];
            // This adds an element the reader does not know and gives FileSize a value that is not
            // a number.
            string xml = File.ReadAllText(file).Replace("<FileSize>12345</FileSize>", "<Extra>1</Extra><FileSize>none</FileSize>");
            // Each element is moved onto its own indented line, and the file is written as UTF-16.
            File.WriteAllText(file, xml.Replace("><", ">\n  <"), Encoding.Unicode);

            // Reading runs on a task with a 30-second wait, so a reader that never reaches the end
            // fails the test instead of hanging it.
            Task<WorkQueue> read = Task.Run(() => new WorkQueue(events));

            Assert.True(read.Wait(TimeSpan.FromSeconds(30)), "the saved queue was not read to its end");
            Assert.Equal(2, read.Result.Count);
            Assert.Equal(second, read.Result.get_QueueItemID(1));
            // The bad size reads back as 0, while the other fields and the second item are still
            // read.
            Assert.Equal(0, read.Result.get_QueueFileSize(first));
            Assert.Equal(eDeviceType.eZune, read.Result.get_QueueDeviceType(first));
            Assert.Equal(eDeviceType.ePSP, read.Result.get_QueueDeviceType(second));
        }

        [Fact]
        public void TheQueueIsWrittenWhileAnotherThreadQueuesAndDequeues()
        {
            WorkQueue wq = new WorkQueue(new SyncEvents());
            // With 1000 items, each write lasts long enough to overlap the other thread's changes.
            for (int i = 0; i < 1000; i++)
            {
                wq.QueueFile(i + ".avi", "A", eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood, eConvertFlagsType.eNeverSync);
            }
            ManualResetEvent stop = new ManualResetEvent(false);
            Thread queueing = new Thread(() =>
            {
                while (!stop.WaitOne(0))
                {
                    // Each item is dequeued right after it is queued, so the count stays near 1000
                    // while the list keeps changing.
                    wq.DequeueFile(wq.QueueFile("b.avi", "B", eDeviceType.ePSP, eFormatType.eMPEG4, eQualityGroup.eQualityBest, eConvertFlagsType.eNeverSync));
                }
            });
            queueing.Start();

            try
            {
                // The test passes only if none of the writes throws.
                for (int i = 0; i < 20; i++)
                {
                    wq.WriteWorkQueueToXML();
                }
            }
            finally
            {
                // The queueing thread is stopped and joined even when a write throws.
                stop.Set();
                queueing.Join();
            }
        }
    }
}
