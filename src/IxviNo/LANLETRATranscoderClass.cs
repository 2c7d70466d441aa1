namespace IxviNo
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using FME.Common.Utility;
    using FME.Common.Utility.Mediator;
    using FME.Common.Model;
    using LANLETRATranscoderWrapper;


    /* the transcoder thread class which encapsulates the worker thread */
    public class Transcoder
    {
        SyncEvents _syncEvents;
        WorkQueue _wq;
        Entry _queueEntry;
        LANLETRATranscoder _LANLETRATranscoder;
        LANLETRATranscoderClass _LANLETRATranscoderClass;

        [DllImport("shell32.dll")]
        static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)]Guid rfid, 
            uint dwFlags, 
            IntPtr hToken, 
            out IntPtr pszPath);

        public Transcoder(WorkQueue wq, SyncEvents e, LANLETRATranscoder amdtx, LANLETRATranscoderClass lanletraTxClass)
        {
            _syncEvents = e;
            _wq = wq;
            _LANLETRATranscoder = amdtx;
            _LANLETRATranscoderClass = lanletraTxClass;
            _queueEntry = null;
        }
	
        /* allows the consumer thread to set the entry this transcoder thread should use */
        public void SetQueueEntry(Entry qe)
        {
            _queueEntry = qe;
        }

        public Entry GetQueueEntry()
        {
            return _queueEntry;
        }

        /* gets a know PC Folder - uses Marshalling to execute SHGetKnownFolderPath.  The GUIDS are the folder types defined in KnownFolders.html */
        public string GetKnownFolderPath(Guid guid)
        {
            IntPtr pPath;
            int ret = SHGetKnownFolderPath(guid, 0, IntPtr.Zero, out pPath);
            // A nonzero HRESULT returns null, and callers then append to null. The string buffer
            // is freed only on success.
            if (ret == 0)
            {
                String path = Marshal.PtrToStringUni(pPath);
                Marshal.FreeCoTaskMem(pPath);
                return path;
            }
            return null;
        }

        private string GetOutputFileName(ref LANLETRA_TranscodeConfig config)
        {
            string outFileName;

            // An empty TranscodePath falls back to the same known folder that the constructor
            // uses.
            if (string.IsNullOrEmpty(_LANLETRATranscoderClass.TranscodePath))
            {
                outFileName = GetKnownFolderPath(new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC"));
                outFileName += @"\LANLETRAConvertedVideos";
            }
            else
            {
                outFileName = _LANLETRATranscoderClass.TranscodePath;
            }

            switch (_queueEntry.DeviceType)
            {
                case eDeviceType.eGigabeat:
                    outFileName += @"\GigaBeat";
                    break;
                case eDeviceType.eiPodiPhone:
                    outFileName += @"\iPod_iPhone";
                    break;
                case eDeviceType.eLaptop:
                    outFileName += @"\Laptop";
                    break;
                case eDeviceType.ePocketPC:
                    outFileName += @"\PocketPC";
                    break;
                case eDeviceType.ePSP:
                    outFileName += @"\PSP";
                    break;
                case eDeviceType.eTVArchive:
                    outFileName += @"\TVArchive";
                    break;
                case eDeviceType.eZune:
                    outFileName += @"\Zune";
                    break;
            }

            // Only the device folder is created; the file name and its suffixes are appended
            // afterwards. An unlisted device type writes straight into the base folder.
            Directory.CreateDirectory(outFileName);
            // The source name keeps no extension. Quality and format suffixes are added, so the
            // same source converted for one device at several qualities or formats gives distinct
            // files.
            outFileName += @"\" + Path.GetFileNameWithoutExtension(_queueEntry.FileName);

            switch (_queueEntry.Quality)
            {
                case eQualityGroup.eQualityBetter:
                    outFileName += @"_better";
                    break;
                case eQualityGroup.eQualityBest:
                    outFileName += @"_best";
                    break;
                case eQualityGroup.eQualityGood:
                default:
                    outFileName += @"_good";
                    break;
            }

            // The profile string and the file extension are set together. Any format not listed is
            // encoded as MPEG-4 with MP3 audio.
            switch (_queueEntry.FormatType)
            {
                case eFormatType.eAVC:
                    config.pszProfile = "mp4:h264:aac";
                    outFileName += @".mp4";
                    break;
                case eFormatType.eWMV:
                    config.pszProfile = "asf:wmv9:wma";
                    outFileName += @".wmv";
                    break;
                case eFormatType.eMPEG4:
                default:
                    config.pszProfile = "mp4:mpeg4:mp3";
                    outFileName += @".mp4";
                    break;
            }
            return outFileName;
        }

        private int RunLANLETRATranscode()
        {
            int returnStatus = 0;

            /* we do not want to run transcoder when thread is first created. Only when SetQueueEntry has been called by the Consumer thread */
            if (_queueEntry != null)
            {
                LANLETRA_TranscodeConfig config = new LANLETRA_TranscodeConfig();
                _queueEntry.OutFileName = GetOutputFileName(ref config);

                if (MediaProfiles.profileTablePopulated)
                {
                    MediaProfiles profile = new MediaProfiles();

                    // A device or quality that the table lacks (the built-in table has no PocketPC)
                    // keeps the default profile made above.
                    profile = MediaProfiles.QueryProfileTable((int)_queueEntry.DeviceType, (int)_queueEntry.Quality) ?? profile;

                    config.uiVProfile = profile.VideoProfile;
                    config.uiVWidth = profile.VideoResolutionX;
                    config.uiVHeight = profile.VideoResolutionY;
                    config.uiVTargetBitrate = profile.VideoBitRate;
                    // The transcoder takes the frame rate times 100, e.g. 30 fps becomes 3000.
                    config.uiVFrameRate100 = profile.VideoFrameRate * 100;
                    config.uiAChannels = profile.AudioChannels;
                    config.uiATargetBitrate = profile.AudioBitRate;
                }
                else
                {
                    // These are the fallback settings when no profile table is available: 320x240,
                    // 900000 bps video, 30 fps (3000 / 100), and stereo audio at 96000 bps with a
                    // 128000 bps peak.
                    config.uiVWidth = 320;
                    config.uiVHeight = 240;
                    config.uiVTargetBitrate = 900000;
                    config.uiVPeakBitrate = 900000;
                    config.uiVFrameRate100 = 3000;
                    config.uiAChannels = 2;
                    config.uiATargetBitrate = 96000;
                    config.uiAPeakBitrate = 128000;
                }

                // This result is overwritten by the SetTranscodeConfig call below, so a failure
                // from SetFileNames alone does not stop the session from being opened.
                returnStatus = _LANLETRATranscoder.SetFileNames(_queueEntry.FileName, _queueEntry.OutFileName);

                // The MFT engine is tried first; any other nonzero result from SetTranscodeConfig
                // or OpenSession falls back to the DirectShow engine with the same config.
                config.pszEngine = "MFT";
                returnStatus = _LANLETRATranscoder.SetTranscodeConfig(config);

                if (returnStatus == 0)
                {
                    returnStatus = _LANLETRATranscoder.OpenSession();
                }

                // eHR_PBDA_CONTENT is excluded from the DirectShow retry, so it reaches ThreadRun
                // unchanged and is recorded there as eError_PBDA instead of a plain eError.
                if ((returnStatus != 0) && (returnStatus != (int)eHResult.eHR_PBDA_CONTENT))
                {
                    config.pszEngine = "DirectShow";
                    returnStatus = _LANLETRATranscoder.SetTranscodeConfig(config);
                    if (returnStatus == 0)
                    {
                        returnStatus = _LANLETRATranscoder.OpenSession();
                    }
                }

                if (returnStatus == 0)
                {
                    LANLETRA_TranscodeProgress progress = new LANLETRA_TranscodeProgress();

                    /* Log an info message since Transcoding is starting */
                    Mediator.Instance.NotifyColleagues(MediatorTopic.StatusMessage, new StatusMessageModel { Category = "transcoder", Message = "Converting: " + _queueEntry.OutFileName, Status = MessageStatus.RunOK_Info, Flags = MessageFlags.NoPreProcess });

                    returnStatus = _LANLETRATranscoder.StartSession(false);
                    if (returnStatus == 0)
                    {

                        // Each pass waits up to 2000 ms and then polls progress. The loop ends
                        // only when bBusy is false, so a failed progress query keeps the previous
                        // bBusy value. On the first pass that is the freshly constructed struct's
                        // value.
                        do
                        {
                            int ret = -1;
                            _LANLETRATranscoder.WaitSession(2000);

                            ret = _LANLETRATranscoder.GetTranscodeProgress(out progress);

                            if ((ret == 0) && (progress.uiEndPos != 0))
                            {
                                // uiEndPos is checked for zero before this division. The result is
                                // clamped to 100 because the current position can pass the end
                                // position, e.g. current 1050 of end 1000 gives 105, reported as
                                // 100.
                                int percentComplete = (int)((progress.uiCurrentPos * 100) / progress.uiEndPos);
                                if (percentComplete > 100)
                                {
                                    percentComplete = 100;
                                }
                                _wq.SetConvertProgress(_queueEntry.MGuid.ToString(), percentComplete);
                                System.Console.WriteLine("CurrPos: {0}, EndPos: {1}, Progress: {2} percent", progress.uiCurrentPos, progress.uiEndPos, percentComplete);
                            }
                        } while (progress.bBusy);

                        // A session that ended without completing, because it failed or was
                        // aborted, reports its last error rather than success.
                        if (!progress.bCompleted)
                        {
                            returnStatus = (progress.uiLastError != 0) ? (int)progress.uiLastError : -1;
                        }
                    }

                    // The opened session is shut down whether or not it started.
                    _LANLETRATranscoder.Shutdown();
                }

                // Error if failure occured
                if (returnStatus != 0)
                {
                    Mediator.Instance.NotifyColleagues(MediatorTopic.StatusMessage, new StatusMessageModel { Category = "transcoder", Message = "Video conversion failed: " + _queueEntry.OutFileName, Status = MessageStatus.RunFailed_Complete_Error, Flags = MessageFlags.NoPreProcess | MessageFlags.NoPostProcess });
                }
                else
                {
                    Mediator.Instance.NotifyColleagues(MediatorTopic.StatusMessage, new StatusMessageModel { Category = "transcoder", Message = "Video conversion completed: " + _queueEntry.OutFileName, Status = MessageStatus.RunOK_Complete_Info, Flags = MessageFlags.NoPreProcess | MessageFlags.NoPostProcess });
                }
            }
            return returnStatus;
        }

        public void ThreadRun()
        {
            try
            {
                while (true)
                {
                    int ret = -1;
                    /* avoid race conditions when creating thread and the TranscodeStartEvent is the first event.  Make sure m_iQueueEntry has been set first before doing work */
                    _syncEvents.TranscodeStartEvent.WaitOne(Timeout.Infinite);

                    ret = RunLANLETRATranscode();


                    /* Only set status if you were not told to stop transcoding */
                    if ((_queueEntry != null) && (_queueEntry.Status != eStatusType.eStopped))
                    {
                        if (ret == 0)
                        {
                            _queueEntry.Status = eStatusType.eComplete;
                        }
                        else if (ret == (int)eHResult.eHR_PBDA_CONTENT)
                        {
                            _queueEntry.Status = eStatusType.eError_PBDA;
                        }
                        else
                        {
                            _queueEntry.Status = eStatusType.eError;
                        }
                    }

                    /* let the Consumer thread know we completed.  Set to nonsignaled in Consumer thread when it reads status */
                    _syncEvents.TranscodeFinishEvent.Set();
                }
            }
            catch (ThreadAbortException e)
            {
                System.Console.WriteLine((string)e.ExceptionState);
            }
        }

    };

    /* Consumer thread class - consumes items produced by the Producer thread(s) */
    public class Consumer
    {
        WorkQueue _wq;
        SyncEvents _syncEvents;
        Transcoder _transcoder;
        Thread _transcoderThread;
        LANLETRATranscoder _LANLETRATranscoder;

        /* default constructor for consumer threads */
        public Consumer(WorkQueue wq, SyncEvents e, LANLETRATranscoder amdtx, LANLETRATranscoderClass lanletraTxClass)
        {
            _wq = wq;
            _syncEvents = e;
            _LANLETRATranscoder = amdtx;

            _transcoder = new Transcoder(wq, _syncEvents, _LANLETRATranscoder, lanletraTxClass);
            _transcoderThread = new Thread(_transcoder.ThreadRun);

            // run as a background thread.  Otherwise the UI will not close until finished converting
            _transcoderThread.IsBackground = true;
            _transcoderThread.Start();

            // The profile table is filled after the transcoder thread starts. A transcode that
            // runs before it is populated uses the fixed 320x240 settings in RunLANLETRATranscode.
            MediaProfiles.PopulateProfileTable();
        }

        private void TranscodeWorkItem()
        {
            // GetPending's result is dereferenced without a null check, so this relies on
            // WorkQueue always returning an entry. Only an entry already in eEncoding status is
            // sent to the transcoder.
            Entry p = _wq.GetPending();

            // Have some work to process.
            if (eStatusType.eEncoding == p.Status)
            {
                // Find next entry to process
                System.Console.WriteLine("Transcoding: {0}", p.FileName);
                _transcoder.SetQueueEntry(p);
                _syncEvents.TranscodeStartEvent.Set();
            }
        }

        public void ThreadRun()
        {
            int ret = -1;
            bool bRunning = true;

            try
            {
                while (bRunning)
                {
                    // The index returned by WaitAny is matched against SyncEvents.WaitHandles, so
                    // EventArray must keep the same order as that enum. When several events are
                    // signalled, the lowest index wins.
                    ret = WaitHandle.WaitAny(_syncEvents.EventArray, Timeout.Infinite, false);

                    // This is read before the switch, so every case sees the entry last handed to
                    // the Transcoder. That entry stays set after it finishes.
                    Entry item = _transcoder.GetQueueEntry();

                    // Wait for exit event or work event
                    switch (ret)
                    {
                        case ((int)SyncEvents.WaitHandles.EXIT):
                            /* abort the thread, not an elegant kill, and then joint with the main thread to shut it all down */
                            _transcoderThread.Abort();
                            _transcoderThread.Join();
                            bRunning = false;
                            break;
                        case ((int)SyncEvents.WaitHandles.STOP):
                            // The session is aborted even when nothing is transcoding; item is
                            // null only before the first entry is handed out, and stays set to
                            // the last entry after that one has finished.
                            _LANLETRATranscoder.AbortSession();

                            /* Only set as stopped if I was transcoding. Might not be transcoding if someone clicked stop transcoding when queue was empty */
                            if ((item != null) && (item.Status == eStatusType.eEncoding))
                            {
                                item.Status = eStatusType.eStopped;
                            }
                            break;
                        case ((int)SyncEvents.WaitHandles.FINISH):
                            if (item != null)
                            {
                                // The output size is recorded only for completed entries. A
                                // missing output file records 0 rather than throwing.
                                if (item.Status == eStatusType.eComplete)
                                {
                                    FileInfo fi = new FileInfo(item.OutFileName);
                                    _wq.SetFileSize(item.MGuid.ToString(), fi.Exists ? fi.Length : 0);
                                }
                                else
                                {
                                    _wq.SetFileSize(item.MGuid.ToString(), 0);
                                }
                                // The queue's status is updated before the next pending item is
                                // started, so the finished entry's result is stored before
                                // _queueEntry is replaced.
                                _wq.SetStatus(item.MGuid.ToString(), item.Status);
                                TranscodeWorkItem();
                            }
                            break;
                        case ((int)SyncEvents.WaitHandles.NEWITEM):
                            // New items are ignored while an entry is encoding; the next item is
                            // picked up from the FINISH case instead.
                            if ((item == null) || (eStatusType.eEncoding != item.Status))
                            {
                                TranscodeWorkItem();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (ThreadAbortException e)
            {
                System.Console.WriteLine((string)e.ExceptionState);
            }
        }

        ~Consumer()
        {
            // The finalizer runs on the finalizer thread and persists the queue when the Consumer
            // is collected.
            if (_wq != null)
            {
                _wq.WriteWorkQueueToXML();
            }
        }
    };

    /* Information about a particular drive */
    public class DriveInfo
    {
        private string modelNo;
        private string serialNo;
        private uint driveType;
        private ulong capacity;
        private ulong freeSpace;
        private string driveLetter;
        private string deviceID;
        public DriveInfo() { }

        public string ModelNo
        {
            get { return modelNo; }
            set { modelNo = value; }
        }

        public string SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }

        public uint DriveType
        {
            get { return driveType; }
            set { driveType = value; }
        }

        public string DriveLetter
        {
            get { return driveLetter; }
            set { driveLetter = value; }
        }

        public string DeviceID
        {
            get { return deviceID; }
            set { deviceID = value; }
        }

        public ulong Capacity
        {
            get { return capacity; }
            set { capacity = value; }
        }

        public ulong FreeSpace
        {
            get { return freeSpace; }
            set { freeSpace = value; }
        }

    };

    /* Main class which the GUI interacts with to create consumer and sync threads. */
    public class LANLETRATranscoderClass
    {
        private LANLETRATranscoder _LANLETRATranscoder;
        private WorkQueue _workQueue;
        private SyncEvents _syncEvents;
        private Consumer _consumer;
        private Thread _consumerThread;
        private Sync _sync;
        private Thread _syncThread;
        private String _transcodePath;
        [DllImport("shell32.dll")]
        static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)]Guid rfid, 
            uint dwFlags, 
            IntPtr hToken, 
            out IntPtr pszPath);

        public LANLETRATranscoderClass()
        {
            try
            {
                _LANLETRATranscoder = new LANLETRATranscoder();
                _syncEvents = new SyncEvents();
                _workQueue = new WorkQueue(_syncEvents);

                /* create the sync object */
                _sync = new Sync(_workQueue, _syncEvents);

                /* create the sync thread an kick it off */
                _syncThread = new Thread(_sync.ThreadRun);
                _syncThread.IsBackground = true;
                _syncThread.Start();

                /* consumer threads are NOT kicked off here.  Only create the object variable and consumer was consumed by Queue Startup */
                _consumer = null;
                _consumerThread = null;

                // The default output path is computed once here.
                _transcodePath = GetKnownFolderPath(new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC"));
                _transcodePath += @"\LANLETRAConvertedVideos";
            }
            catch (Exception)
            {
                // A part that cannot be made, such as the native transcoder, fails the
                // construction, rather than leaving an instance whose calls all fail.
                throw;
            }
        }

        public string TranscodePath
        {
            get { return _transcodePath; }
            set { _transcodePath = value; }
        }

        /* gets a know PC Folder - uses Marshalling to execute SHGetKnownFolderPath.  The GUIDS are the folder types defined in KnownFolders.html */
        public string GetKnownFolderPath(Guid guid)
        {
            IntPtr pPath;
            int ret = SHGetKnownFolderPath(guid, 0, IntPtr.Zero, out pPath);
            if (ret == 0)
            {
                String path = Marshal.PtrToStringUni(pPath);
                Marshal.FreeCoTaskMem(pPath);
                return path;
            }
            return null;
        }

        /* 
             * This function starts the consumer thread.  
             * This is done to only consume CPU when user has added Items to the Queue and is ready to Start the Queue 
             */
        public void QueueStartup()
        {

            /* 
                  * since "QueueStartup" may be called again, set the transcode thread to running state 
                  * if the "look" isn't created then create it
                  */
            _syncEvents.ExitThreadEvent.Reset();
            if (_consumer == null)
            {
                _consumer = new Consumer(_workQueue, _syncEvents, _LANLETRATranscoder, this);
                _consumerThread = new Thread(_consumer.ThreadRun);
                // run as a background thread.  Otherwise the UI will not close until finished converting
                _consumerThread.IsBackground = true;
            }

            /* don't start looping in the thread until you call Start explicitly, so just in case the thread is null check first */
            if ((_consumerThread != null) && ((_consumerThread.ThreadState & ThreadState.Unstarted) != 0))
            {
                // A thread can be started only once; a second QueueStartup call while the queue
                // runs only signals the new items below.
                _consumerThread.Start();
            }

            /* Indicate to the consumer that new items exist to work on and the consumer can start converting */
            _syncEvents.NewItemEvent.Set();
        }

        public bool EncoderCheck(eEncodeCheck EncoderType)
        {
            int ret = -1;
            if (EncoderType == eEncodeCheck.eCheckAC3)
            {
                ret = _LANLETRATranscoder.CheckSupport("AC3Filter");
            }
            else if (EncoderType == eEncodeCheck.eCheckAvivo)
            {
                ret = _LANLETRATranscoder.CheckSupport("AVIVOEncoder");
            }
            else if (EncoderType == eEncodeCheck.eCheckWtv)
            {
                // WTV support is always reported true without querying the transcoder. An unlisted
                // check type keeps ret at -1 and returns false.
                ret = 0;
            }

            if (ret != 0)
            {
                return false;
            }
            return true;
        }

        /*
             * All of the below simply pass through and wrap the WorkQueue object 
             */
        public int QueueEncodeProgress(out string ID)
        {
            return _workQueue.GetConvertProgress(out ID);
        }

        public void QueueShutdown()
        {
            _syncEvents.ExitThreadEvent.Set();
            /* this will block until the consumer thread has exited.  Meaning it can be killed in the middle of converting a video */
            // Before the first QueueStartup there is no consumer thread to wait for.
            if (_consumerThread != null)
            {
                _consumerThread.Join();
            }
        }

        public int QueueItemCount()
        {
            return _workQueue.Count;
        }

        public int SyncProgress(out string ID)
        {
            return _workQueue.GetSyncProgress(out ID);
        }

        public eSyncStatusType get_SyncStatus(string ID)
        {
            return _workQueue.GetSyncStatus(ID);
        }

        public string get_QueueItemID(int index)
        {
            return _workQueue.get_QueueItemID(index);
        }

        public eStatusType get_QueueStatus(string ID)
        {
            return _workQueue.get_QueueStatus(ID);
        }

        public DateTime get_QueueDateEncoded(string ID)
        {
            return _workQueue.get_QueueDateEncoded(ID);
        }

        public Int64 get_QueueFileSize(string ID)
        {
            return _workQueue.get_QueueFileSize(ID);
        }

        public string get_QueueFileName(string ID)
        {
            return _workQueue.get_QueueFileName(ID);
        }

        public eQualityGroup get_QueueQuality(string ID)
        {
            return _workQueue.get_QueueQuality(ID);
        }

        public eDeviceType get_QueueDeviceType(string ID)
        {
            return _workQueue.get_QueueDeviceType(ID);
        }

        public eFormatType get_QueueFormatType(string ID)
        {
            return _workQueue.get_QueueFormatType(ID);
        }

        public string QueueFile(string FileName,
                string MediaName,
                eDeviceType DeviceType,
                eFormatType FormatType,
                eQualityGroup Quality,
                eConvertFlagsType Flags)
        {
            return _workQueue.QueueFile(FileName,
                MediaName,
                DeviceType,
                FormatType,
                Quality,
                Flags);
        }

        public void SyncQueueItem(string srcID)
        {
            _sync.SetGuidID(srcID);
            // The ID is set before the event is signalled so the sync thread reads the new ID.
            _syncEvents.SyncStartEvent.Set();
        }

        public string get_QueueConvertedFileName(string ID)
        {
            return _workQueue.get_QueueConvertedFileName(ID);
        }

        public void DequeueFile(string ID)
        {
            _workQueue.DequeueFile(ID);
        }

        public void QueueStopOperation()
        {
            _syncEvents.TranscodeStopEvent.Set();
        }
    };
}
