/*
 * Drives one LANLETRATranscoderClass from the command line. Options come first, then an optional
 * device, format and quality followed by the files to queue. Status messages reach the console
 * through a callback registered with the shared Mediator before any work starts. After
 * QueueStartup the main thread polls progress until no item is pending or encoding, then prints
 * the queue. With -sync it then syncs each of this run's completed items, one at a time, and it
 * ends with QueueShutdown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FME.Common.Model;
using FME.Common.Utility.Mediator;

namespace IxviNo.Example
{
    /// <summary>
    /// Plays the desktop front end: queues the files named on the command line, converts them and
    /// prints what the library reports.
    /// Usage: IxviNo.Example.exe [-o OUTPUT_FOLDER] [-sync] [DEVICE FORMAT QUALITY FILE...]
    /// for example: IxviNo.Example.exe Zune WMV Good a.avi b.avi
    /// With -sync, each file converted is then copied to the attached player.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Index of the first argument not yet consumed; options advance it, and the positional
            // part starts where it stops.
            int next = 0;
            bool sync = false;
            List<string> queued = new List<string>();
            LANLETRATranscoderClass transcoder = new LANLETRATranscoderClass();

            // Registered before anything is queued, so messages sent while queueing or converting
            // are printed; the cast expects every StatusMessage payload to be a
            // StatusMessageModel.
            Mediator.Instance.Register(MediatorTopic.StatusMessage, message =>
            {
                StatusMessageModel status = (StatusMessageModel)message;
                Console.WriteLine("[{0}] {1}: {2}", status.Category, status.Status, status.Message);
            });

            // Options are read only while arguments begin with a dash, so an option placed after
            // the device name is taken as a positional argument.
            for (; (args.Length > next) && args[next].StartsWith("-"); next++)
            {
                if (args[next] == "-sync")
                {
                    sync = true;
                }
                else if ((args[next] == "-o") && (args.Length > next + 1))
                {
                    // -o consumes the following argument; a trailing -o with no folder fails the
                    // length test and falls through to usage.
                    transcoder.TranscodePath = args[++next];
                }
                else
                {
                    return Usage();
                }
            }
            Console.WriteLine("Output folder: {0}", transcoder.TranscodePath);

            // Shows the queue as the transcoder reports it before this run queues any file.
            Console.WriteLine("Queue: {0} items", transcoder.QueueItemCount());
            PrintItems(transcoder);

            foreach (eEncodeCheck check in new[] { eEncodeCheck.eCheckAC3, eEncodeCheck.eCheckAvivo, eEncodeCheck.eCheckWtv })
            {
                Console.WriteLine("EncoderCheck {0}: {1}", check, transcoder.EncoderCheck(check));
            }

            if (args.Length > next)
            {
                // Device, format, quality and at least one file are needed: with next = 0, four
                // arguments is the minimum, so "Zune WMV Good" alone prints usage.
                if (args.Length < next + 4)
                {
                    return Usage();
                }
                // The enum names carry a prefix, so "Zune" is looked up as eZune and "Good" as
                // eQualityGood; case is ignored, and an unknown name throws instead of printing
                // usage.
                eDeviceType device = (eDeviceType)Enum.Parse(typeof(eDeviceType), "e" + args[next], true);
                eFormatType format = (eFormatType)Enum.Parse(typeof(eFormatType), "e" + args[next + 1], true);
                eQualityGroup quality = (eQualityGroup)Enum.Parse(typeof(eQualityGroup), "eQuality" + args[next + 2], true);
                for (int i = next + 3; i < args.Length; i++)
                {
                    // eNeverSync is passed here; syncing happens separately below, and only with
                    // -sync.
                    string id = transcoder.QueueFile(args[i], System.IO.Path.GetFileName(args[i]), device, format, quality, eConvertFlagsType.eNeverSync);
                    Console.WriteLine("Queued {0}: {1}", id, args[i]);
                    // Only the ids queued by this run are synced later, not items that were
                    // already in the queue.
                    queued.Add(id);
                }
            }

            transcoder.QueueStartup();
            // Polled as a front end's timer would; the size of a converted file is recorded
            // just after its status changes.
            string progress = null;
            do
            {
                // The sleep comes before the first check, so Busy is first asked at least 250 ms
                // after QueueStartup.
                Thread.Sleep(250);
                string id;
                // id comes back null when no item reports progress, and nothing is printed then.
                int percent = transcoder.QueueEncodeProgress(out id);
                // progress holds id and percent joined as text (id "x" at 40 gives "x40"), so a
                // line is printed only when either of them changes.
                if ((id != null) && (progress != id + percent))
                {
                    progress = id + percent;
                    Console.WriteLine("Progress {0}: {1}%", id, percent);
                }
            } while (Busy(transcoder));

            PrintItems(transcoder);

            if (sync)
            {
                foreach (string id in queued)
                {
                    // Items that ended in error or were stopped are not synced.
                    if (transcoder.get_QueueStatus(id) == eStatusType.eComplete)
                    {
                        SyncItem(transcoder, id);
                    }
                }
            }

            transcoder.QueueShutdown();
            return 0;
        }

        static int Usage()
        {
            Console.Error.WriteLine("Usage: IxviNo.Example.exe [-o OUTPUT_FOLDER] [-sync] [DEVICE FORMAT QUALITY FILE...]");
            // Exit code 2 marks bad arguments, apart from the 0 returned by a finished run.
            return 2;
        }

        /// <summary>
        /// Syncs one item and waits, a minute at the most, until its sync has ended.
        /// </summary>
        static void SyncItem(LANLETRATranscoderClass transcoder, string id)
        {
            // The deadline is fixed before the sync is requested, so the whole wait, including
            // time spent in eSyncNone, counts toward the minute.
            DateTime deadline = DateTime.Now.AddMinutes(1);
            eSyncStatusType status;

            transcoder.SyncQueueItem(id);
            // Waiting goes on while the status is eSyncNone (not yet picked up) or eSyncSyncing;
            // any other status, or the deadline, ends the loop, and status keeps the last value
            // read for the final line.
            while ((((status = transcoder.get_SyncStatus(id)) == eSyncStatusType.eSyncNone) || (status == eSyncStatusType.eSyncSyncing))
                && (DateTime.Now < deadline))
            {
                Thread.Sleep(200);
                string syncing;
                int percent = transcoder.SyncProgress(out syncing);
                if (syncing != null)
                {
                    Console.WriteLine("Sync progress {0}: {1}%", syncing, percent);
                }
            }
            Console.WriteLine("Sync {0}: {1}", id, status);
        }

        static bool Busy(LANLETRATranscoderClass transcoder)
        {
            // The count is re-read on every pass. The first pending or encoding item returns true,
            // so an empty queue counts as idle.
            for (int i = 0; i < transcoder.QueueItemCount(); i++)
            {
                eStatusType status = transcoder.get_QueueStatus(transcoder.get_QueueItemID(i));
                if ((status == eStatusType.ePending) || (status == eStatusType.eEncoding))
                {
                    return true;
                }
            }
            return false;
        }

        static void PrintItems(LANLETRATranscoderClass transcoder)
        {
            for (int i = 0; i < transcoder.QueueItemCount(); i++)
            {
                string id = transcoder.get_QueueItemID(i);
                Console.WriteLine("{0} {1} {2} -> {3} {4} bytes {5}", id, transcoder.get_QueueStatus(id),
                    transcoder.get_QueueFileName(id), transcoder.get_QueueConvertedFileName(id),
                    transcoder.get_QueueFileSize(id), transcoder.get_QueueDateEncoded(id));
            }
        }
    }
}
