using System;
using System.Collections;
using System.Management;
using System.IO;
using System.Runtime.InteropServices;

namespace IxviNo
{
    /// <summary>
    /// Copies each converted file to the first attached USB disk whose caption matches, reporting
    /// progress and status to the work queue under _guidID.
    /// </summary>
    public class Sync 
    {
        WorkQueue       _wq;
        SyncEvents      _syncEvents;
        string          _guidID;

        LANLETRATranscoderWrapper.LANLETRATranscoder _LANLETRATranscoder;


        public Sync(WorkQueue wq, SyncEvents e)
        {
            this._wq = wq;
            this._syncEvents = e;
        }

        /// <summary>
        /// This must be set before the thread starts, because every queue lookup and status update
        /// in ThreadRun is keyed on it.
        /// </summary>
        public void SetGuidID( string guidID )
        {
            this._guidID = guidID;
        }
        
		public CopyFileCallbackAction  SyncCallback(FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred, IntPtr data)
		{
            
            // A zero total would make the percentage below divide by zero, so this call frees data
            // and returns Quiet instead of reporting.
            if( totalFileSize == 0 ) {                          // First call back we free up the ptr
                //Scanner processing might hold file stream , cleanly ignore the first transfer callback with 0 filesize
                Marshal.FreeHGlobal(data);
                return CopyFileCallbackAction.Quiet;
            }

            // The data pointer holds a UTF-16 string, the master file name used as the progress
            // key.
            string masterFile = Marshal.PtrToStringUni(data);    // Convert the ptr to a managed string

            // Multiplies before dividing in long arithmetic so small fractions survive, e.g. 512
            // of 2048 bytes gives 100*512/2048 = 25; partial results truncate, so only a full
            // transfer reaches 100.
            int percentComplete = (int)(100 * totalBytesTransferred / totalFileSize);    // calculate the %copied
            this._wq.SetSyncProgress(masterFile, percentComplete);

            // The final callback frees data and returns Quiet.
            if( percentComplete == 100 ) {
                Marshal.FreeHGlobal(data);                      // on last transfer free up this ptr
                return CopyFileCallbackAction.Quiet;
            }
            else 
                return CopyFileCallbackAction.Continue;
		}

        public void ThreadRun()
        {
            bool running = true;

            // running is never cleared, so the loop ends only when the thread is aborted.
            while (running == true)
            {   
                // Blocks until signalled, and each signal syncs one file.
                _syncEvents.SyncStartEvent.WaitOne();       

                try
                {
                    ArrayList DriveLetters = new ArrayList();

                    //all video files go into this directory on GPS, this way it doesn't need a FW upgrade
                    string targetDir = "\\Video\\"; 

                    //grab filename to be copied
                    string sourceFile = _wq.get_QueueConvertedFileName(_guidID);

                    //extract filename for use in construction <Target>
                    string sourceFilename = Path.GetFileName(sourceFile);

                    // pick up a list of all USB attached disk drives
                    ManagementObjectSearcher       DiskLister = new ManagementObjectSearcher("SELECT Caption, DeviceID FROM Win32_DiskDrive WHERE InterfaceType='USB'");

                    ManagementObjectCollection DiskCollection = DiskLister.Get();

                    foreach (ManagementObject DiskDrive in DiskCollection)
                    {   
                        // grab the disk name
                        string diskcaption = DiskDrive["CAPTION"].ToString();

                        // The length check keeps Substring(6, 3) from throwing on short captions;
                        // the comparison is case-sensitive.
                        if (diskcaption.Length >= 9 && String.Compare(diskcaption.Substring(6, 3), "PSP") == 0)
                        {   
                            // get the partitions on the drive
                            ManagementObjectSearcher PartLister = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + DiskDrive["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition");

                            ManagementObjectCollection PartCollection = PartLister.Get();
                
                            foreach (ManagementObject DiskPart in PartCollection)
                            {   
                                // find the drive letter we need
                                ManagementObjectSearcher LogLister = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + DiskPart["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition");

                                ManagementObjectCollection LogCollection = LogLister.Get();

                                foreach (ManagementObject LogDrive in LogCollection)
                                {   
                                    // snag relevant info from the drive
                                    DriveInfo InfoClass = new DriveInfo();

                                    // get the drive type
                                    UInt32 drivetype = (UInt32)LogDrive.GetPropertyValue("DriveType");

                                    //define a generic for a disk
                                    InfoClass.Capacity = (UInt64)LogDrive.GetPropertyValue("Size");
                                    InfoClass.FreeSpace = (UInt64)LogDrive.GetPropertyValue("FreeSpace");
                                    // Holds the logical disk's device ID, which is joined directly
                                    // with targetDir to build the destination path.
                                    InfoClass.DriveLetter = LogDrive["DeviceID"].ToString();
                                    InfoClass.DriveType = drivetype;
                                    // Holds the disk caption, not the WMI device ID.
                                    InfoClass.DeviceID = diskcaption;

                                    DriveLetters.Add(InfoClass);   // add this entry to the arrayList

                                }   // end for each logical disk associated with this partition

                            }   // end for each partition on a PSP drive

                        }   // end if a PSP drive is found
                
                    }   // end if each device on the system

                    // Copy file to the first found device
                    DriveInfo DeviceInfo = (DriveInfo)DriveLetters[0];

                        Console.WriteLine("Copy {0} to {1}", sourceFile, DeviceInfo.DriveLetter + targetDir + sourceFilename);

                        FileInfo  source =  new FileInfo(sourceFile);

                        // Only the first matching logical disk is checked, and when space is short
                        // the status is set without copying.
                        if (DeviceInfo.FreeSpace < (ulong)source.Length)
                        {
                            _wq.SetSyncStatus(_guidID, eSyncStatusType.eSyncErrorNoRoom);
                            Console.WriteLine("Error - not enough free space to copy the file.");
                        }
                        else
                        {   
                            FileInfo  destFI = new FileInfo(DeviceInfo.DriveLetter + targetDir + sourceFilename);
                        
                            // Syncing is set before the copy, and Complete only after CopyFile
                            // returns.
                            _wq.SetSyncStatus(_guidID, eSyncStatusType.eSyncSyncing);

                            // Copy file
                            FileRoutines.CopyFile(_guidID, source, destFI, CopyFileOptions.All, 
                                new CopyFileCallback(SyncCallback));

                            _wq.SetSyncStatus(_guidID, eSyncStatusType.eSyncComplete);
                        }

                }
                catch (Exception ex)
                {
                    // Any exception, including indexing an empty drive list when no matching device
                    // is attached, fails this sync only; the thread then waits for the next one.
                    Console.WriteLine("{0}", ex.ToString()); 
                    _wq.SetSyncStatus(_guidID, eSyncStatusType.eSyncError);
                }
            }   // end Running thread

            Console.WriteLine("Sync Terminated");
        }

        ~Sync()
        {
        }

    }	// end class Sync

}  // end namespace
