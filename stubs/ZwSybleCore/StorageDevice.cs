// Stand-in for the Syble host's library ZwSybleCore: the device interface and its
// change events, written from their callers in src/. Not the host's code.
using System;
using System.Collections.Generic;
using ZwSybleCore.File;

namespace ZwSybleCore.Device
{
    public interface IStorageDevice : IDisposable
    {
        string Path { get; }
        char PathSeparator { get; }
        bool CanRead { get; }
        bool CanWrite { get; }
        bool CanRiseEnvent { get; }
        FileSystemEvent FileEventHandler { get; set; }
        bool IsConnected { get; }
        long Capability { get; }
        long AvailableSpace { get; }
        bool Connect();
        void Disconnect();
        void Pulse();
        bool HasFile(string path);
        IFile GetFile(string path);
        IFile CreateFile(string path);
        void DeleteFile(IFile file);
        void DeleteFile(string path);
        IFile MoveFile(string orgPath, string destPath);
        void MoveDirectory(string orgPath, string destPath);
        void DeleteDirectory(string path);
        bool Rename(string originalPath, string name);
    }

    public interface IStorageDeviceFactory
    {
        IStorageDevice CreateDevice(IConfigSectionProtocol config);
    }

    public delegate void FileSystemEvent(IStorageDevice sender, DeviceEvent e);

    public enum DeviceEventType
    {
        FileCreated,
        FileModified,
        FileDeleted,
        DirectoryCreated,
        DirectoryDeleted,
    }

    public class DeviceEvent
    {
        private DeviceEventType m_type;
        private string m_path;
        private IFile m_file;

        public DeviceEvent(DeviceEventType type, string path, IFile file)
        {
            m_type = type;
            m_path = path;
            m_file = file;
        }

        public DeviceEventType Type { get { return m_type; } }

        // The path relative to the root, as it was when the event was recorded.
        public string Path { get { return m_path; } }

        // Null for the events of a folder.
        public IFile File { get { return m_file; } }
    }

    // The watcher's threads record while Pulse holds lock (EventQueue): every member locks the queue itself.
    public class DeviceEventQueue
    {
        private List<DeviceEvent> m_events = new List<DeviceEvent>();

        public void RecordEventFileCreate(IFile file)
        {
            Record(DeviceEventType.FileCreated, file.RelativePathWithName, file);
        }

        public void RecordEventFileModify(IFile file)
        {
            Record(DeviceEventType.FileModified, file.RelativePathWithName, file);
        }

        public void RecordEventFileDelete(IFile file)
        {
            Record(DeviceEventType.FileDeleted, file.RelativePathWithName, file);
        }

        public void RecordEventDirCreate(string path)
        {
            Record(DeviceEventType.DirectoryCreated, path, null);
        }

        public void RecordEventDirDelete(string path)
        {
            Record(DeviceEventType.DirectoryDeleted, path, null);
        }

        // A snapshot: the handlers that Pulse calls may record more while it walks this.
        public DeviceEvent[] Events
        {
            get
            {
                lock (this)
                {
                    return m_events.ToArray();
                }
            }
        }

        public void Clear(int count)
        {
            lock (this)
            {
                m_events.RemoveRange(0, Math.Min(count, m_events.Count));
            }
        }

        private void Record(DeviceEventType type, string path, IFile file)
        {
            lock (this)
            {
                m_events.Add(new DeviceEvent(type, path, file));
            }
        }
    }
}
