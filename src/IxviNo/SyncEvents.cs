/*
 * Groups the auto-reset events that coordinate a worker thread: new item, pause, exit, transcode
 * start, finish and stop, and sync start. All seven start unsignaled. Five of them are also placed
 * in one array that can be passed to WaitHandle.WaitAny, whose returned index maps back through
 * the WaitHandles enum. The array order sets priority, because WaitAny reports the lowest signaled
 * index.
 */
using System.Threading;

namespace IxviNo
{
    public class SyncEvents
    {
        /// <summary>
        /// The indexes of EventArray, as WaitHandle.WaitAny returns them.
        /// </summary>
        public enum WaitHandles
        {
            EXIT = 0,
            NEWITEM,
            PAUSE,
            FINISH,
            STOP,
        };

        private EventWaitHandle _newItemEvent;
        private EventWaitHandle _pauseThreadEvent;

        private EventWaitHandle _exitThreadEvent;

        private EventWaitHandle _transcodeStopEvent;
        private EventWaitHandle _transcodeStartEvent;
        private EventWaitHandle _transcodeFinishEvent;

        private EventWaitHandle _syncStartEvent;

        private WaitHandle[] _eventArray;

        public SyncEvents()
        {
            // Each Set releases one waiting thread and the event then returns to unsignaled. A Set
            // with no waiter stays pending for the next wait, and repeated Sets before that wait
            // count as one.
            _newItemEvent = new AutoResetEvent(false);
            _pauseThreadEvent = new AutoResetEvent(false);
            _exitThreadEvent = new AutoResetEvent(false);

            _transcodeStartEvent = new AutoResetEvent(false);
            _transcodeFinishEvent = new AutoResetEvent(false);
            _transcodeStopEvent = new AutoResetEvent(false);

            _syncStartEvent = new AutoResetEvent(false);
            //
            // Event are prioritized
            //
            _eventArray = new WaitHandle[5];
            _eventArray[(int)WaitHandles.EXIT] = _exitThreadEvent;
            _eventArray[(int)WaitHandles.NEWITEM] = _newItemEvent;
            _eventArray[(int)WaitHandles.PAUSE] = _pauseThreadEvent;
            _eventArray[(int)WaitHandles.FINISH] = _transcodeFinishEvent;
            _eventArray[(int)WaitHandles.STOP] = _transcodeStopEvent;
        }

        public EventWaitHandle NewItemEvent { get { return _newItemEvent; } }
        public EventWaitHandle PauseThreadEvent { get { return _pauseThreadEvent; } }

        public EventWaitHandle TranscodeStartEvent { get { return _transcodeStartEvent; } }
        public EventWaitHandle TranscodeFinishEvent { get { return _transcodeFinishEvent; } }

        public EventWaitHandle ExitThreadEvent { get { return _exitThreadEvent; } }
        public EventWaitHandle TranscodeStopEvent { get { return _transcodeStopEvent; } }

        public EventWaitHandle SyncStartEvent { get { return _syncStartEvent; } }
        /// <summary>
        /// Returns the internal array itself, so replacing an element changes what every waiter on
        /// it watches.
        /// </summary>
        public WaitHandle[] EventArray { get { return _eventArray; } }
    }
}
