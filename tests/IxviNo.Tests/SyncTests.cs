/*
 * Checks copying converted files to an attached player, with attached disks modelled as
 * sub-folders of a "usb" folder in the test's folder. The first test goes through the transcoder's
 * public calls. The second drives SyncEvents, WorkQueue and Sync directly on a background thread
 * and signals SyncStartEvent itself to sync one entry twice.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace IxviNo.Tests
{
    public class SyncTests : ConverterTestBase
    {
        private readonly string _disks;

        public SyncTests()
        {
            // The WMI stand-in answers each sub-folder of this folder as an attached USB disk.
            _disks = Path.Combine(_folder, "usb");
            Directory.CreateDirectory(_disks);
            // The disks folder is looked up whenever disks are queried, so this variable must be
            // set before any sync runs.
            Environment.SetEnvironmentVariable("WMI_USB_DISKS", _disks);
        }

        private string AttachPlayer()
        {
            // The sub-folder's name, two spaces included, becomes the drive's Caption; synced
            // files are expected in its Video folder.
            string video = Path.Combine(_disks, "Sony  PSP Memory Stick", "Video");
            Directory.CreateDirectory(video);
            return video;
        }

        [Fact]
        public void CopiesAConvertedFileToThePlayersVideoFolder()
        {
            string video = AttachPlayer();
            // A second disk with another caption is attached alongside the player.
            Directory.CreateDirectory(Path.Combine(_disks, "Kingston DataTraveler"));
            string id = Queue(MakeVideo("a.avi", 1), eDeviceType.ePSP, eFormatType.eMPEG4, eQualityGroup.eQualityGood);
            QueueStartup();
            Assert.Equal(eStatusType.eComplete, WaitForEnd(id));

            _transcoder.SyncQueueItem(id);

            WaitUntil(() => _transcoder.get_SyncStatus(id) == eSyncStatusType.eSyncComplete);
            // The copy on the player must match the converted file byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_outFolder, "PSP", "a_good.mp4")), File.ReadAllBytes(Path.Combine(video, "a_good.mp4")));
        }

        [Fact]
        public void ASyncWithNoPlayerFailsAndTheNextOneStillCompletes()
        {
            SyncEvents events = new SyncEvents();
            WorkQueue wq = new WorkQueue(events);
            Sync sync = new Sync(wq, events);
            // A background thread, so a Sync loop still waiting at the end of the test does not
            // keep the process alive.
            Thread thread = new Thread(sync.ThreadRun);
            thread.IsBackground = true;
            thread.Start();
            string id = wq.QueueFile("a.avi", "a.avi", eDeviceType.ePSP, eFormatType.eMPEG4, eQualityGroup.eQualityGood, eConvertFlagsType.eSyncAfterConvert);
            // The entry just queued is taken back and given an output name and file directly, with
            // no conversion; its 300000 bytes are more than four 64 KB blocks.
            Entry entry = wq.GetPending();
            entry.OutFileName = Path.Combine(_folder, "a_good.mp4");
            File.WriteAllBytes(entry.OutFileName, new byte[300000]);

            // The id is set before the start event is signalled, and the same id is reused for the
            // second sync below.
            sync.SetGuidID(id);
            events.SyncStartEvent.Set();
            // No player folder exists yet, so this first sync is expected to end in eSyncError.
            WaitUntil(() => entry.Sync == eSyncStatusType.eSyncError);

            string video = AttachPlayer();
            // After the player is attached, signalling again retries the same entry, which must
            // now complete at 100 percent with all 300000 bytes copied.
            events.SyncStartEvent.Set();
            WaitUntil(() => entry.Sync == eSyncStatusType.eSyncComplete);
            Assert.Equal(100, entry.SyncProgress);
            Assert.Equal(300000, new FileInfo(Path.Combine(video, "a_good.mp4")).Length);
        }
    }
}
