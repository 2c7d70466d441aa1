/*
 * Holds the state of one conversion entry: the source and output file names, media name, device,
 * format, quality, convert flags, progress and status for both converting and syncing, a timestamp
 * and a byte size. The two constructors give different starting states. The parameterless one
 * leaves every enum at eUnknown and assigns no identifier. The parameterized one assigns a new
 * Guid and marks the entry ePending with sync eSyncNone. Every field sits behind a plain
 * read/write property with no checks, so callers keep progress values in range and Status
 * consistent with Sync.
 */
using System;

namespace IxviNo
{
    public class Entry
    {
        // unique identifier of the entry
        private Guid _guid;

        //
        // list of files used for Convert
        //
        private string _FileName;
        private string _OutFileName;
        private string _MediaName;
        private eDeviceType _DeviceType;
        private eFormatType _FormatType;

        // video size selection
        private int _VideoProfile;
        private eQualityGroup _Quality;
        private eConvertFlagsType _Flags;
        private int _ConvertProgress;
        private eSyncStatusType _Sync;
        private int _SyncProgress;
        private eStatusType _Status;
        private DateTime _DateTime;

        private long _fileSize;

        // constructors
        public Entry()
        {
            _FileName = null;
            _OutFileName = null;
            _MediaName = null;

            _DeviceType = eDeviceType.eUnknown;
            _FormatType = eFormatType.eUnknown;
            _VideoProfile = 0;
             _Quality = eQualityGroup.eUnknown;
            _Flags = eConvertFlagsType.eUnknown;
            _Status = eStatusType.eUnknown;
            _Sync = eSyncStatusType.eUnknown;
            _SyncProgress = 0;
            _ConvertProgress = 0;
            // Stamped with local time at construction, not UTC.
            _DateTime = DateTime.Now;

            _fileSize = 0;
        }

        /// <summary>
        /// OutFileName, VideoProfile and both progress values are not set here, so they stay null
        /// or 0 until assigned through their properties.
        /// </summary>
        public Entry(string FileName,
                     string MediaName,
                     eDeviceType DeviceType, 
                     eFormatType FormatType,
                     eQualityGroup Quality,
                     eConvertFlagsType Flags)
        {
            // A fresh Guid per call, so two entries built from the same file with identical
            // settings still differ by MGuid.
            _guid = Guid.NewGuid();

            _FileName = FileName;
            _MediaName = MediaName;
            _DeviceType = DeviceType;
            _FormatType = FormatType;
            _Quality = Quality;
            _Flags = Flags;
            _Status = eStatusType.ePending;
            _Sync = eSyncStatusType.eSyncNone;
            _DateTime = DateTime.Now;

            _fileSize = 0;
        }

        //
        // Getter/Setter methods
        //

        public Guid MGuid { get { return _guid; } set { _guid = value; } }
        
        public string FileName { get { return _FileName; } set { _FileName = value; } }
        public string OutFileName { get { return _OutFileName; } set { _OutFileName = value; } }
        
        public string MediaName { get { return _MediaName; } set { _MediaName = value; } }
        public eDeviceType DeviceType  { get { return _DeviceType; } set { _DeviceType = value; } }

        public eFormatType FormatType { get { return _FormatType; } set { _FormatType = value; } }

        public eQualityGroup Quality { get { return _Quality; } set { _Quality = value; } }
        public eConvertFlagsType Flags { get { return _Flags; } set { _Flags = value; } }
        public int VideoProfile { get { return _VideoProfile; } set { _VideoProfile = value; } }
        public int ConvertProgress { get { return _ConvertProgress; } set { _ConvertProgress = value; } }
        public eStatusType Status { get { return _Status; } set { _Status = value; } }

        public eSyncStatusType Sync { get { return _Sync; } set { _Sync = value; } }

        public int SyncProgress { get { return _SyncProgress; } set { _SyncProgress = value; } }
        
        public DateTime DateAndTime { get { return _DateTime; } set { _DateTime = value; } }

        // file size in bytes
        public long FileSize { get { return _fileSize; } set { _fileSize = value; } }
    }
}
