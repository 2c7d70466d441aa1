/*
 * Checks LANLETRATranscoderClass end to end by converting short generated videos, then reading
 * back status, paths, sizes, frame sizes and status messages. Most tests queue files, start the
 * queue through the base class and wait for each item to leave pending and encoding; the base
 * class shuts the queue down afterwards. The cases cover output naming by device and quality,
 * inputs that fail, stopping mid-conversion, starting the queue again, dequeuing, encoder checks,
 * the default output folder and shutdown order.
 */
using System;
using System.IO;
using System.Threading;
using FME.Common.Model;
using Xunit;

namespace IxviNo.Tests
{
    public class ConverterTests : ConverterTestBase
    {
        [Fact]
        public void ConvertsEachQueuedFileIntoItsDeviceFolder()
        {
            string first = Queue(MakeVideo("a.avi", 1), eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood);
            string second = Queue(MakeVideo("b.avi", 1), eDeviceType.eiPodiPhone, eFormatType.eAVC, eQualityGroup.eQualityBetter);

            QueueStartup();

            Assert.Equal(eStatusType.eComplete, WaitForEnd(first));
            Assert.Equal(eStatusType.eComplete, WaitForEnd(second));
            // Each expected name is output folder, device folder, then source name plus quality:
            // a.avi as Zune at Good gives Zune\a_good.wmv, and b.avi as iPod/iPhone at Better
            // gives iPod_iPhone\b_better.mp4.
            Assert.Equal(_outFolder + @"\Zune\a_good.wmv", _transcoder.get_QueueConvertedFileName(first));
            Assert.Equal(_outFolder + @"\iPod_iPhone\b_better.mp4", _transcoder.get_QueueConvertedFileName(second));
            string firstOutput = Path.Combine(_outFolder, "Zune", "a_good.wmv");
            string secondOutput = Path.Combine(_outFolder, "iPod_iPhone", "b_better.mp4");
            // The reported size must equal the file's length on disk.
            Assert.Equal(new FileInfo(firstOutput).Length, _transcoder.get_QueueFileSize(first));
            Assert.Equal(new FileInfo(secondOutput).Length, _transcoder.get_QueueFileSize(second));
            // The 160x120 inputs are expected at the device's frame size: 480x272 for Zune and
            // 640x480 for iPod/iPhone.
            Assert.Equal("480x272", FrameSize(firstOutput));
            Assert.Equal("640x480", FrameSize(secondOutput));
            // One completion message per item; the first one must name the first item's output.
            Assert.Equal(2, Messages(MessageStatus.RunOK_Complete_Info).Count);
            Assert.Contains("completed: " + _transcoder.get_QueueConvertedFileName(first), Messages(MessageStatus.RunOK_Complete_Info)[0].Message);
        }

        [Fact]
        public void AnInputThatCannotBeReadOrConvertedEndsInError()
        {
            // This file is never created, so the item fails because its input cannot be read.
            string id = Queue(Path.Combine(_folder, "missing.avi"), eDeviceType.ePSP, eFormatType.eMPEG4, eQualityGroup.eQualityGood);
            // ffprobe reads a subtitle file, but it has no stream that ffmpeg can convert.
            string subtitles = Path.Combine(_folder, "subtitles.srt");
            File.WriteAllText(subtitles, "1\n00:00:00,000 --> 00:00:02,000\nHello\n");
            string unconverted = Queue(subtitles, eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood);

            QueueStartup();

            Assert.Equal(eStatusType.eError, WaitForEnd(id));
            // A failed item keeps a size of zero.
            Assert.Equal(0, _transcoder.get_QueueFileSize(id));
            Assert.Equal(eStatusType.eError, WaitForEnd(unconverted));
            // Each failing item sends one failure message, and no completion message is sent.
            Assert.Equal(2, Messages(MessageStatus.RunFailed_Complete_Error).Count);
            Assert.Contains("failed", Messages(MessageStatus.RunFailed_Complete_Error)[0].Message);
            Assert.Empty(Messages(MessageStatus.RunOK_Complete_Info));
        }

        [Fact]
        public void StopLeavesTheCurrentItemStoppedAndGoesOnWithTheNext()
        {
            // The 120-second Best input gives time to stop mid-conversion; the wait below holds
            // until this item, not the other one, reports progress above zero.
            string longer = Queue(MakeVideo("long.avi", 120), eDeviceType.eiPodiPhone, eFormatType.eAVC, eQualityGroup.eQualityBest);
            string next = Queue(MakeVideo("next.avi", 1), eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood);

            QueueStartup();
            string encoding = null;
            WaitUntil(() => (_transcoder.QueueEncodeProgress(out encoding) > 0) && (encoding == longer));
            _transcoder.QueueStopOperation();

            Assert.Equal(eStatusType.eStopped, WaitForEnd(longer));
            // The stop ends only the current item, and the queue goes on with the next one.
            Assert.Equal(eStatusType.eComplete, WaitForEnd(next));
            // A stop while nothing converts leaves the item that converted last as it is.
            _transcoder.QueueStopOperation();
            // The pause gives the second stop time to act before the status is read again.
            Thread.Sleep(1000);
            Assert.Equal(eStatusType.eComplete, _transcoder.get_QueueStatus(next));
            // The stopped output is kept, and its duration must be under 60 seconds of the
            // 120-second source, which shows that conversion ended early.
            string duration = Run("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + Path.Combine(_outFolder, "iPod_iPhone", "long_best.mp4") + "\"");
            Assert.True(double.Parse(duration, System.Globalization.CultureInfo.InvariantCulture) < 60, duration);
        }

        [Fact]
        public void QueueStartupAgainConvertsTheNewlyQueuedFiles()
        {
            string first = Queue(MakeVideo("a.avi", 1), eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood);
            QueueStartup();
            Assert.Equal(eStatusType.eComplete, WaitForEnd(first));

            string second = Queue(MakeVideo("b.avi", 1), eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood);
            // A second startup after the first batch has finished must pick up the item queued in
            // between.
            QueueStartup();

            Assert.Equal(eStatusType.eComplete, WaitForEnd(second));
        }

        [Fact]
        public void ADequeuedFileIsNotConverted()
        {
            string kept = Queue(MakeVideo("a.avi", 1), eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood);
            string removed = Queue(MakeVideo("b.avi", 1), eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood);

            // Dequeued before the queue starts, so the item is removed from the list and no output
            // is written for it.
            _transcoder.DequeueFile(removed);
            QueueStartup();

            Assert.Equal(eStatusType.eComplete, WaitForEnd(kept));
            Assert.Equal(1, _transcoder.QueueItemCount());
            Assert.Equal(kept, _transcoder.get_QueueItemID(0));
            Assert.False(File.Exists(Path.Combine(_outFolder, "Zune", "b_good.wmv")));
        }

        [Fact]
        public void EncoderCheckReportsWhatThisMachineSupports()
        {
            Assert.True(_transcoder.EncoderCheck(eEncodeCheck.eCheckAC3));
            // Avivo is expected to be unsupported; AC3 and WTV are expected to be supported.
            Assert.False(_transcoder.EncoderCheck(eEncodeCheck.eCheckAvivo));
            Assert.True(_transcoder.EncoderCheck(eEncodeCheck.eCheckWtv));
        }

        [Fact]
        public void TheOutputFolderIsInTheUsersVideosFolderByDefault()
        {
            LANLETRATranscoderClass transcoder = new LANLETRATranscoderClass();

            // The expected path is HOME followed by /Videos, then a backslash and
            // LANLETRAConvertedVideos.
            Assert.Equal(Environment.GetEnvironmentVariable("HOME") + @"/Videos\LANLETRAConvertedVideos", transcoder.TranscodePath);
        }

        [Fact]
        public void QueueShutdownReturnsBeforeAndAfterQueueStartup()
        {
            // Shutdown must return even before any startup. The second shutdown runs on its own
            // thread, so a hang fails the 30-second Join instead of stalling the run. QueueStartup
            // is called directly here, so Dispose does not shut down a third time.
            _transcoder.QueueShutdown();
            _transcoder.QueueStartup();
            Thread shutdown = new Thread(_transcoder.QueueShutdown);
            shutdown.Start();

            Assert.True(shutdown.Join(TimeSpan.FromSeconds(30)));
        }
    }
}
