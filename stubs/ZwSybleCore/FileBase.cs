// Stand-in for the Syble host's library ZwSybleCore: a device's file, written from
// its callers in src/. Not the host's code.
using System;
using System.IO;
using ZwSybleCore.Device;

namespace ZwSybleCore.File
{
    public interface IFile
    {
        string Name { get; }
        string Path { get; set; }
        string Extension { get; }
        string NameWithExtension { get; }
        string RelativePathWithName { get; }
        string FullName { get; }
        bool Exists { get; }
        DateTime LastModify { get; set; }
        DateTime Creation { get; }
        long Size { get; }
        IFile Create();
        bool Delete();
        Stream OpenForRead();
        Stream OpenForWrite();
        void Close();
    }

    public abstract class FileBase : IFile
    {
        private IStorageDevice m_device;
        protected Stream m_curStream;

        protected FileBase(IStorageDevice dev)
        {
            m_device = dev;
        }

        public IStorageDevice SybleDevice { get { return m_device; } }

        public abstract string Name { get; }
        public abstract string Path { get; set; }
        public abstract string Extension { get; }
        public abstract string NameWithExtension { get; }
        public abstract string RelativePathWithName { get; }
        public abstract string FullName { get; }
        public abstract bool Exists { get; }
        public abstract DateTime LastModify { get; set; }
        public abstract DateTime Creation { get; }
        public abstract long Size { get; }

        protected abstract Stream SubOpenForRead();
        protected abstract Stream SubOpenForWrite();
        protected abstract IFile SubCreate();
        protected abstract bool SubDelete();
        protected abstract void SubClose();

        public IFile Create()
        {
            return SubCreate();
        }

        public bool Delete()
        {
            return SubDelete();
        }

        public Stream OpenForRead()
        {
            m_curStream = SubOpenForRead();
            return m_curStream;
        }

        public Stream OpenForWrite()
        {
            m_curStream = SubOpenForWrite();
            return m_curStream;
        }

        public void Close()
        {
            SubClose();
            m_curStream = null;
        }
    }
}
