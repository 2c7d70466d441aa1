/*
 * Gives converter and sync tests a transcoder that writes into an "out" sub-folder of the test's
 * folder, and a list that collects every status message. Tests queue files and call QueueStartup
 * through this class, which lets Dispose know whether to shut the queue down. They wait on polling
 * helpers that give up after two minutes. Inputs are made by running ffmpeg and outputs are
 * measured with ffprobe, so both programs must be on the path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FME.Common.Model;
using FME.Common.Utility.Mediator;
using Xunit;

namespace IxviNo.Tests
{
    /// <summary>
    /// A LANLETRATranscoderClass converting into this test's folder, the status messages it sends,
    /// and short videos made with ffmpeg's lavfi sources.
    /// </summary>
    public class ConverterTestBase : TestFolder
    {
        protected readonly LANLETRATranscoderClass _transcoder;
        protected readonly string _outFolder;
        /// <summary>
        /// Written by the Mediator callback and read by test code, so every access takes a lock on
        /// the list.
        /// </summary>
        protected readonly List<StatusMessageModel> _messages = new List<StatusMessageModel>();
        private bool _started;

        public ConverterTestBase()
        {
            _transcoder = new LANLETRATranscoderClass();
            _outFolder = Path.Combine(_folder, "out");
            _transcoder.TranscodePath = _outFolder;
            Mediator.Instance.Register(MediatorTopic.StatusMessage, message =>
            {
                lock (_messages)
                {
                    _messages.Add((StatusMessageModel)message);
                }
            });
        }

        protected void QueueStartup()
        {
            _transcoder.QueueStartup();
            // Dispose calls QueueShutdown only when this flag is set, so tests that never start
            // the queue skip it.
            _started = true;
        }

        public override void Dispose()
        {
            if (_started)
            {
                _transcoder.QueueShutdown();
            }
            base.Dispose();
        }

        /// <summary>
        /// Runs a program without a shell and returns its trimmed standard output; a non-zero exit
        /// code fails the test. Output is read to the end before WaitForExit, so a full pipe cannot
        /// block the child.
        /// </summary>
        protected static string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output.Trim();
            }
        }

        protected string MakeVideo(string name, int seconds)
        {
            string path = Path.Combine(_folder, name);
            // Makes a 160x120 test pattern at 30 frames per second with a sine tone of the same
            // length; -y overwrites an earlier file, and -shortest ends the output at the shorter
            // stream.
            Run("ffmpeg", string.Format("-v error -y -f lavfi -i testsrc=duration={0}:size=160x120:rate=30 -f lavfi -i sine=duration={0} -shortest \"{1}\"", seconds, path));
            return path;
        }

        /// <summary>
        /// The frame size of a video's first stream, for example "480x272".
        /// </summary>
        protected static string FrameSize(string path)
        {
            // csv=s=x:p=0 prints width and height joined by "x" with no section name.
            return Run("ffprobe", "-v error -select_streams v:0 -show_entries stream=width,height -of csv=s=x:p=0 \"" + path + "\"");
        }

        protected string Queue(string file, eDeviceType device, eFormatType format, eQualityGroup quality)
        {
            return _transcoder.QueueFile(file, Path.GetFileName(file), device, format, quality, eConvertFlagsType.eNeverSync);
        }

        protected static void WaitUntil(Func<bool> condition)
        {
            // Checks every 100 ms for up to two minutes, then checks once more, so a timeout fails
            // with "timed out".
            DateTime deadline = DateTime.Now.AddMinutes(2);
            while (!condition() && (DateTime.Now < deadline))
            {
                Thread.Sleep(100);
            }
            Assert.True(condition(), "timed out");
        }

        /// <summary>
        /// Waits until the item is no longer pending or encoding, and a completed one has its size.
        /// </summary>
        protected eStatusType WaitForEnd(string id)
        {
            WaitUntil(() =>
            {
                eStatusType status = _transcoder.get_QueueStatus(id);
                // An item counts as ended only when it is neither pending nor encoding; a
                // completed one must also report a size above zero before the wait ends.
                return (status != eStatusType.ePending) && (status != eStatusType.eEncoding)
                    && ((status != eStatusType.eComplete) || (_transcoder.get_QueueFileSize(id) > 0));
            });
            return _transcoder.get_QueueStatus(id);
        }

        protected List<StatusMessageModel> Messages(MessageStatus status)
        {
            lock (_messages)
            {
                // FindAll returns a new list, so callers can use the result after the lock is
                // released.
                return _messages.FindAll(message => message.Status == status);
            }
        }
    }
}
