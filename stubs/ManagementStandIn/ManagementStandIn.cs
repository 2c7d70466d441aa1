/*
 * Stand-in for WMI (System.Management), which is a Windows service; Mono's System.Management
 * throws NotImplementedException. It answers only the three queries that Sync.cs makes, from
 * the folder that the environment variable WMI_USB_DISKS names: each sub-folder of it plays one
 * attached USB disk drive whose Caption is the sub-folder's name, with one partition and one
 * logical disk. The sub-folder's full path is the DeviceID of all three (it plays the drive
 * letter), and the logical disk is removable (DriveType 2) with the Size and FreeSpace of the
 * file system that holds the sub-folder. No variable, or no sub-folder: no drives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObject
    {
        // WMI matches property names without regard to case.
        private Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string deviceID)
        {
            _properties["DeviceID"] = deviceID;
        }

        internal Dictionary<string, object> Properties { get { return _properties; } }

        public object this[string propertyName] { get { return GetPropertyValue(propertyName); } }

        public object GetPropertyValue(string propertyName)
        {
            return _properties[propertyName];
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        public const string DisksVariable = "WMI_USB_DISKS";

        private string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            List<ManagementObject> found = new List<ManagementObject>();
            string disks = Environment.GetEnvironmentVariable(DisksVariable);

            if (_query.Contains("AssocClass = Win32_DiskDriveToDiskPartition"))
            {
                // ASSOCIATORS OF {Win32_DiskDrive.DeviceID='...'}: the drive's one partition
                string deviceID = AssociatedDeviceID();
                if (Directory.Exists(deviceID))
                {
                    found.Add(new ManagementObject(deviceID));
                }
            }
            else if (_query.Contains("AssocClass = Win32_LogicalDiskToPartition"))
            {
                // ASSOCIATORS OF {Win32_DiskPartition.DeviceID='...'}: the partition's logical disk
                string deviceID = AssociatedDeviceID();
                if (Directory.Exists(deviceID))
                {
                    System.IO.DriveInfo fileSystem = new System.IO.DriveInfo(deviceID);
                    ManagementObject logicalDisk = new ManagementObject(deviceID);
                    logicalDisk.Properties["DriveType"] = (UInt32)2;
                    logicalDisk.Properties["Size"] = (UInt64)fileSystem.TotalSize;
                    logicalDisk.Properties["FreeSpace"] = (UInt64)fileSystem.AvailableFreeSpace;
                    found.Add(logicalDisk);
                }
            }
            else if (_query.StartsWith("SELECT Caption, DeviceID FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
            {
                if (!string.IsNullOrEmpty(disks) && Directory.Exists(disks))
                {
                    foreach (string folder in Directory.GetDirectories(disks))
                    {
                        ManagementObject drive = new ManagementObject(Path.GetFullPath(folder));
                        drive.Properties["Caption"] = Path.GetFileName(folder);
                        found.Add(drive);
                    }
                }
            }
            else
            {
                throw new NotSupportedException("The WMI stand-in does not answer: " + _query);
            }
            return new ManagementObjectCollection(found);
        }

        /// <summary>
        /// The DeviceID in the query's {Class.DeviceID='...'}.
        /// </summary>
        private string AssociatedDeviceID()
        {
            int start = _query.IndexOf("DeviceID='") + "DeviceID='".Length;
            return _query.Substring(start, _query.IndexOf("'}", start) - start);
        }
    }
}
