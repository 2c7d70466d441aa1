/*
 * Keeps a list of media conversion jobs. Each job is an Entry keyed by a Guid, and callers add,
 * query, update and remove jobs by the Guid's string form. Every read and change of the list after
 * construction takes a lock on the list's SyncRoot, so QueueFile, GetPending and the progress
 * setters can run on different threads. QueueFile appends a job and sets NewItemEvent; a worker
 * then claims the job with GetPending and reports through SetStatus, SetConvertProgress and the
 * sync setters. The list is loaded from Queue.xml when the queue is built, and WriteWorkQueueToXML
 * saves it back to the same file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Configuration;

namespace IxviNo
{

    public class WorkQueue
    {
        /// <summary>
        /// Jobs in queue order: QueueFile appends at the tail and every lookup scans from the head,
        /// so the first match by Guid or by status wins. The list's ICollection.SyncRoot is the one
        /// lock object that all methods here share.
        /// </summary>
        private LinkedList<Entry> _wq;
        /// <summary>
        /// Holds the events shared with the worker; here only NewItemEvent is used, and it is set
        /// after each QueueFile.
        /// </summary>
        private SyncEvents _syncEvents;

        public int Count
        {
            get
            {
                // The count is read under the same lock as adds and removes, so it is never taken
                // in the middle of one.
                lock (((System.Collections.ICollection)_wq).SyncRoot)
                {
                    return _wq.Count;
                }
            }
        }

        /// <summary>
        /// Claims the first ePending entry by switching it to eEncoding while still holding the lock,
        /// so two callers can never claim the same entry. When nothing is pending it returns a
        /// freshly constructed Entry rather than null.
        /// </summary>
        public Entry GetPending()
        {
            // The fallback Entry is built before the lock, so the lock covers only the scan.
            Entry pendingEntry = new Entry();

            lock (((System.Collections.ICollection)_wq).SyncRoot)
            {
                foreach (Entry entry in _wq)
                {
                    if (entry.Status == eStatusType.ePending)
                    {
                        entry.Status = eStatusType.eEncoding;
                        pendingEntry = entry;
                        break;
                    }
                }
            }
            return pendingEntry;
        }

        /// <summary>
        /// Sets the status of the entry with this ID and stamps DateAndTime with local time, which
        /// is what get_QueueDateEncoded returns, so that value is the time of the last status
        /// change. An ID not in the queue is ignored; a string that is not a Guid makes the Guid
        /// constructor throw before the lock is taken.
        /// </summary>
        public void SetStatus(string guidString, eStatusType status)
        {
            Guid guid = new Guid(guidString);

            lock (((System.Collections.ICollection)_wq).SyncRoot)
            {
                foreach (Entry entry in _wq)
                {
                    if (guid == entry.MGuid)
                    {
                        entry.Status = status;
                        entry.DateAndTime = DateTime.Now;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Records the size for the entry with this ID; unlike SetStatus it leaves DateAndTime
        /// unchanged. An unknown ID is ignored.
        /// </summary>
        public void SetFileSize(string guidString, long fileSize)
        {
            Guid guid = new Guid(guidString);

            lock (((System.Collections.ICollection)_wq).SyncRoot)
            {
                foreach (Entry entry in _wq)
                {
                    if (guid == entry.MGuid)
                    {
                        entry.FileSize = fileSize;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the sync state that GetSyncProgress scans for: an entry set to eSyncSyncing becomes
        /// a candidate there. An unknown ID is ignored.
        /// </summary>
        public void SetSyncStatus(string guidString, eSyncStatusType status)
        {
            Guid guid = new Guid(guidString);

            lock (((System.Collections.ICollection)_wq).SyncRoot)
            {
                foreach (Entry entry in _wq)
                {
                    if (guid == entry.MGuid)
                    {
                        entry.Sync = status;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry with this Guid, and does nothing if the Guid is not queued. The search
        /// and the removal share one lock, so no other thread can change the list between them.
        /// </summary>
        public void DeQueue(Guid guid)
        {
            Entry entry = null;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
            {
                // Find the entry.
                foreach (Entry EntryLoop in _wq)
                {
                    if (guid == EntryLoop.MGuid)
                    {
                        entry = EntryLoop;
                        break;
                    }
                }

                // Remove the entry from the list.
                if (entry != null)
                {
                    _wq.Remove(entry);
                }
            }
        }

        /// <summary>
        /// Loads the saved queue before the object can be reached by another thread, so the load
        /// runs without the lock. _syncEvents is assigned after the load, which does not use it.
        /// </summary>
        public WorkQueue(SyncEvents s)
        {
            _wq = new LinkedList<Entry>();
            ReadWorkQueueFromXML(_wq);
            _syncEvents = s;
        }

        /// <summary>
        /// Appends a new job at the tail, so GetPending offers jobs in the order they were queued.
        /// The event is set after the add and outside the lock, so a worker woken by it finds the
        /// entry. The returned Guid string is the ID that the string-taking methods expect.
        /// </summary>
        public string QueueFile(string FileName, string MediaName, eDeviceType DeviceType, eFormatType FormatType, eQualityGroup Quality, eConvertFlagsType Flags)
        {
            Entry entry = new Entry(FileName, MediaName, DeviceType, FormatType, Quality, Flags);

            lock (((System.Collections.ICollection)_wq).SyncRoot)
                _wq.AddLast(entry);

            // Signal the converter thread that there is work.
            _syncEvents.NewItemEvent.Set();

            return entry.MGuid.ToString();
        }

        /// <summary>
        /// index counts from the head in queue order. ElementAt walks the list, and an index below
        /// zero or at or past Count throws ArgumentOutOfRangeException. Other threads may add or
        /// remove between calls, so the same index can name a different entry on the next call.
        /// </summary>
        public string get_QueueItemID(int index)
        {
            string ID;
            lock (((System.Collections.ICollection)_wq).SyncRoot)
                ID = _wq.ElementAt(index).MGuid.ToString();
            return ID;
        }

        /// <summary>
        /// This getter and the ones below read an ID that is not in the queue, dequeued or never
        /// queued, as a new Entry: eUnknown, a null name, size 0.
        /// </summary>
        public eStatusType get_QueueStatus(string ID)
        {
            Guid guid = new Guid(ID);
            eStatusType Status;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
                Status = (_wq.FirstOrDefault(entry => entry.MGuid == guid) ?? new Entry()).Status;

            return Status;
        }

        /// <summary>
        /// Reports the ID and progress of the first eEncoding entry in queue order. With no such
        /// entry, ID stays null and 0 is returned; only the null ID tells this apart from an entry
        /// whose progress is 0.
        /// </summary>
        public int GetConvertProgress(out String ID)
        {
            ID = null;
            Entry entry;
            int Progress = 0;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
            {
                entry = _wq.FirstOrDefault(en => en.Status == eStatusType.eEncoding);
                if (entry != null)
                {
                    ID = entry.MGuid.ToString();
                    Progress = entry.ConvertProgress;
                }
            }

            return Progress;
        }

        /// <summary>
        /// Stores progress on the entry with this ID. An unknown ID is ignored, so a report for a
        /// job that has since been dequeued is dropped.
        /// </summary>
        public void SetConvertProgress(String ID, int iProgress)
        {
            Guid guid = new Guid(ID);

            lock (((System.Collections.ICollection)_wq).SyncRoot)
            {
                Entry entry = _wq.FirstOrDefault(en => en.MGuid == guid);

                if (entry != null)
                {
                    entry.ConvertProgress = iProgress;
                }
            }
        }

        /// <summary>
        /// Returns the DateAndTime last set by SetStatus or read from Queue.xml for this entry.
        /// </summary>
        public DateTime get_QueueDateEncoded(string ID)
        {
            Guid guid = new Guid(ID);
            DateTime Time;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
                Time = (_wq.FirstOrDefault(entry => entry.MGuid == guid) ?? new Entry()).DateAndTime;

            return Time;
        }

        public long get_QueueFileSize(string ID)
        {
            Guid guid = new Guid(ID);
            long size;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
                size = (_wq.FirstOrDefault(entry => entry.MGuid == guid) ?? new Entry()).FileSize;

            return size;
        }

        public String get_QueueFileName(string ID)
        {
            Guid guid = new Guid(ID);
            string name;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
                name = (_wq.FirstOrDefault(entry => entry.MGuid == guid) ?? new Entry()).FileName;

            return name;
        }

        public eQualityGroup get_QueueQuality(string ID)
        {
            Guid guid = new Guid(ID);
            eQualityGroup Quality;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
                Quality = (_wq.FirstOrDefault(entry => entry.MGuid == guid) ?? new Entry()).Quality;

            return Quality;
        }

        public eDeviceType get_QueueDeviceType(string ID)
        {
            Guid guid = new Guid(ID);
            eDeviceType DeviceType;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
                DeviceType = (_wq.FirstOrDefault(entry => entry.MGuid == guid) ?? new Entry()).DeviceType;

            return DeviceType;
        }

        public eFormatType get_QueueFormatType(string ID)
        {
            Guid guid = new Guid(ID);
            eFormatType FormatType;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
                FormatType = (_wq.FirstOrDefault(entry => entry.MGuid == guid) ?? new Entry()).FormatType;

            return FormatType;
        }

        public string get_QueueConvertedFileName(string ID)
        {
            Guid guid = new Guid(ID);
            string strConvertedFileName;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
                strConvertedFileName = (_wq.FirstOrDefault(entry => entry.MGuid == guid) ?? new Entry()).OutFileName;

            return strConvertedFileName;
        }

        /// <summary>
        /// Does what DeQueue does but takes the ID string. FirstOrDefault picks the first entry
        /// with the Guid, and a missing ID does nothing.
        /// </summary>
        public void DequeueFile(String ID)
        {
            Guid guid = new Guid(ID);

            lock (((System.Collections.ICollection)_wq).SyncRoot)
            {
                Entry entry = _wq.FirstOrDefault(en => en.MGuid == guid);

                // Remove the entry from the list.
                if (entry != null)
                {
                    _wq.Remove(entry);
                }
            }
        }

        /// <summary>
        /// Works like GetConvertProgress for the sync stage: it reports the first entry whose Sync
        /// is eSyncSyncing, or a null ID and 0 if there is none.
        /// </summary>
        public int GetSyncProgress(out String ID)
        {
            ID = null;
            Entry entry;
            int Progress = 0;

            lock (((System.Collections.ICollection)_wq).SyncRoot)
            {
                entry = _wq.FirstOrDefault(en => en.Sync == eSyncStatusType.eSyncSyncing);
                if (entry != null)
                {
                    ID = entry.MGuid.ToString();
                    Progress = entry.SyncProgress;
                }
            }

            return Progress;
        }

        /// <summary>
        /// Stores sync progress on the entry with this ID; an unknown ID is ignored.
        /// </summary>
        public void SetSyncProgress(String ID, int iProgress)
        {
            Guid guid = new Guid(ID);

            lock (((System.Collections.ICollection)_wq).SyncRoot)
            {
                Entry entry = _wq.FirstOrDefault(en => en.MGuid == guid);

                if (entry != null)
                {
                    entry.SyncProgress = iProgress;
                }
            }
        }

        /// <summary>
        /// An unknown ID yields the Sync value of a newly constructed Entry.
        /// </summary>
        public eSyncStatusType GetSyncStatus(string ID)
        {
            Guid guid = new Guid(ID);
            Entry entry;
            lock (((System.Collections.ICollection)_wq).SyncRoot)
                entry = _wq.FirstOrDefault(en => en.MGuid == guid) ?? new Entry();

            return entry.Sync;
        }

        /// <summary>
        /// Saves the queue to Queue.xml in the folder of the per-user roaming-and-local config
        /// file, the same path ReadWorkQueueFromXML loads from, so a later start gets the queue
        /// back. Each call writes the file anew in UTF-16.
        /// </summary>
        public void WriteWorkQueueToXML()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            string PathToXML = Path.Combine(Path.GetDirectoryName(config.FilePath), "Queue.xml");
            // The folder does not exist until something is saved there.
            Directory.CreateDirectory(Path.GetDirectoryName(PathToXML));

            XmlTextWriter textWriter = new XmlTextWriter(PathToXML, Encoding.Unicode);
            int indx = 0;

            if (textWriter != null)
            {
                try
                {
                    // Write xml data.
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("WorkQueue");

                    if (_wq != null)
                    {
                        // The entries are copied under the lock, so other threads may queue and
                        // dequeue while they are written.
                        Entry[] items;
                        lock (((System.Collections.ICollection)_wq).SyncRoot)
                            items = _wq.ToArray();

                        foreach (Entry item in items)
                        {
                            textWriter.WriteStartElement("Item");
                            // id is the entry's position in this snapshot, counting from 0; the
                            // reader does not use it.
                            textWriter.WriteAttributeString("id", indx.ToString());
                            indx++;

                            textWriter.WriteStartElement("GUID");
                            textWriter.WriteValue(item.MGuid.ToString());
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("FileName");
                            textWriter.WriteString(item.FileName);
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("MediaName");
                            textWriter.WriteString(item.MediaName);
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("FileSize");
                            textWriter.WriteValue(item.FileSize);
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("DeviceType");
                            // Enums are stored as their integer values and cast back on load, so
                            // renumbering an enum changes what saved files mean.
                            textWriter.WriteValue((int)item.DeviceType);
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("DateAndTime");
                            // WriteValue writes the DateTime in XML Schema form, which
                            // ReadElementContentAsDateTime parses on load.
                            textWriter.WriteValue(item.DateAndTime);
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("Format");
                            textWriter.WriteValue((int)item.FormatType);
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("OutFileName");
                            textWriter.WriteString(item.OutFileName);
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("Quality");
                            textWriter.WriteValue((int)item.Quality);
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("Status");

                            // If are in encoding state then write it out as new state.  So that they get picked up
                            // again on startup.
                            if (eStatusType.eEncoding == item.Status)
                                textWriter.WriteValue((int)eStatusType.ePending);
                            else
                                textWriter.WriteValue((int)item.Status);
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("Sync");
                            textWriter.WriteValue((int)item.Sync);
                            textWriter.WriteEndElement();

                            textWriter.WriteStartElement("Flags");
                            textWriter.WriteValue((int)item.Flags);
                            textWriter.WriteEndElement();

                            // Closes Item. The reader ends its child loop on this end tag.
                            textWriter.WriteEndElement();
                        }
                        textWriter.WriteEndElement();
                        textWriter.WriteEndDocument();
                    }
                }
                finally
                {
                    // The file is closed, and so not left locked, also when a write fails.
                    textWriter.Close();
                }
            }
        }

        /// <summary>
        /// Appends each Item in Queue.xml to the given list in file order. It takes no lock, which
        /// holds up only while no other thread can reach the list, as in the constructor. With no
        /// file, the list is left unchanged.
        /// </summary>
        public void ReadWorkQueueFromXML(LinkedList<Entry> _wq)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            string PathToXML = Path.Combine(Path.GetDirectoryName(config.FilePath), "Queue.xml");

            if (File.Exists(PathToXML))
            {
                XmlTextReader textReader = new XmlTextReader(PathToXML);
                // DTDs are ignored and no resolver is set, so reading fetches no external
                // entities.
                textReader.DtdProcessing = DtdProcessing.Ignore;
                textReader.XmlResolver = null;

                try
                {
                    while (textReader.Read())
                    {
                        XmlNodeType nType = textReader.NodeType;

                        if ((nType == XmlNodeType.Element) && (string.Compare(textReader.Name, "Item") == 0))
                        {
                            // Steps from the Item start tag onto its first child node, so the
                            // inner loop begins inside the element.
                            textReader.Read();
                            Entry entry =  new Entry();

                            // The inner loop ends when the reader stands on a node named Item,
                            // which in a well-formed file is this Item's end tag.
                            while (string.Compare(textReader.Name, "Item") != 0)
                            {
                                try
                                {
                                    // Child elements are matched by name, so their order in the file
                                    // does not matter. A child that is absent leaves that field at the
                                    // Entry constructor's default. Only a start tag is matched: a value
                                    // that does not parse leaves the reader on its end tag.
                                    switch ((textReader.NodeType == XmlNodeType.Element) ? textReader.Name : string.Empty)
                                    {
                                        case "GUID":
                                            // Each ReadElementContentAs call reads the text and
                                            // moves past the end tag, so the next turn of the loop
                                            // sees the next child. A GUID string that does not
                                            // parse throws FormatException, which the catch below
                                            // handles.
                                            entry.MGuid = new Guid(textReader.ReadElementContentAsString());
                                            break;

                                        case "FileName":
                                            entry.FileName = textReader.ReadElementContentAsString();
                                            break;

                                        case "MediaName":
                                            entry.MediaName = textReader.ReadElementContentAsString();
                                            break;

                                        case "FileSize":
                                            entry.FileSize = textReader.ReadElementContentAsLong();
                                            break;

                                        case "DeviceType":
                                            entry.DeviceType = (eDeviceType)textReader.ReadElementContentAsInt();
                                            break;

                                        case "DateAndTime":
                                            entry.DateAndTime = textReader.ReadElementContentAsDateTime();
                                            break;

                                        case "Format":
                                            entry.FormatType = (eFormatType)textReader.ReadElementContentAsInt();
                                            break;

                                        case "OutFileName":
                                            entry.OutFileName = textReader.ReadElementContentAsString();
                                            break;

                                        case "Quality":
                                            entry.Quality = (eQualityGroup)textReader.ReadElementContentAsInt();
                                            break;

                                        case "Status":
                                            // A job that was encoding when saved was written as
                                            // ePending, so GetPending offers it again.
                                            entry.Status = (eStatusType)textReader.ReadElementContentAsInt();
                                            break;

                                        case "Sync":
                                            entry.Sync = (eSyncStatusType)textReader.ReadElementContentAsInt();
                                            break;

                                        case "Flags":
                                            entry.Flags = (eConvertFlagsType)textReader.ReadElementContentAsInt();
                                            break;

                                        default:
                                            // White space, comments, end tags and unknown children are
                                            // stepped over, so the loop reaches the Item end tag.
                                            textReader.Skip();
                                            break;
                                    }
                                }
                                catch (Exception ex) when (textReader.ReadState != ReadState.Error)
                                {
                                    // A child whose content does not parse is logged. The entry is
                                    // still added with that field left at its default. A file that is
                                    // not well-formed is not caught here: as in the outer Read, its
                                    // error goes out to the caller.
                                    Console.WriteLine("Error reading xml nodes\n" + ex.ToString());
                                }
                            }
                            try
                            {
                               // Adds to the list passed in, which shadows the field of the same
                               // name.
                               _wq.AddLast(entry);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Error adding video item to work queue\n" + ex.ToString());
                            }
                        }
                    }
                }
                finally
                {
                    // The file is closed whether it was read to its end or was not well-formed.
                    textReader.Close();
                }
            }
        }
    }
}
