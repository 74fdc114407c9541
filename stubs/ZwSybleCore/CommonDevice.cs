// Stand-in for the Syble host's library ZwSybleCore: the base of a storage device and
// its file tree, written from its callers in src/. Not the host's code.
using System;
using ZwSybleCore.File;

namespace ZwSybleCore.Device
{
    public abstract class CommonDevice : IStorageDevice
    {
        private string m_id;
        private string m_name;
        private string m_path;
        private string[] m_extensions;
        private bool m_ignoreExtension;
        private bool m_topDirectoryOnly;
        private bool m_canWrite;
        private bool m_syncDelete;
        private DeviceEventQueue m_eventQueue = new DeviceEventQueue();

        // desc and the token files serve the host's other devices: nothing here reads them.
        protected CommonDevice(string id, string name, string path, string desc, string[] exts, bool bIgnore,
            bool bTopDirOnly, bool bCanWrite, bool bSyncDelete, string appTokenFilePath, string userTokenFilePath)
        {
            m_id = id;
            m_name = name;
            m_path = path;
            m_extensions = exts;
            m_ignoreExtension = bIgnore;
            m_topDirectoryOnly = bTopDirOnly;
            m_canWrite = bCanWrite;
            m_syncDelete = bSyncDelete;
        }

        public string ID { get { return m_id; } }
        public string Name { get { return m_name; } }
        public string Path { get { return m_path; } }
        public string[] Extensions { get { return m_extensions; } }
        public bool IgnoreExtension { get { return m_ignoreExtension; } }
        public bool TopDirectoryOnly { get { return m_topDirectoryOnly; } }
        public bool SyncDelete { get { return m_syncDelete; } }
        public bool CanWrite { get { return m_canWrite && SubCanWrite; } }
        protected DeviceEventQueue EventQueue { get { return m_eventQueue; } }

        // Null while the device is disconnected.
        protected abstract FileTree Tree { get; }
        protected abstract bool SubCanWrite { get; }
        public abstract char PathSeparator { get; }
        public abstract bool CanRead { get; }
        public abstract bool CanRiseEnvent { get; }
        public abstract FileSystemEvent FileEventHandler { get; set; }
        public abstract bool IsConnected { get; }
        public abstract long Capability { get; }
        public abstract long AvailableSpace { get; }
        public abstract bool Connect();
        public abstract void Disconnect();
        public abstract void Pulse();
        public abstract bool HasFile(string path);
        public abstract IFile GetFile(string path);
        public abstract IFile CreateFile(string path);
        public abstract void DeleteFile(IFile file);
        public abstract void DeleteFile(string path);
        public abstract IFile MoveFile(string orgPath, string destPath);
        public abstract void MoveDirectory(string orgPath, string destPath);
        public abstract void DeleteDirectory(string path);
        public abstract bool Rename(string originalPath, string name);
        protected abstract string GetFileName(string path);
        protected abstract string GetDirectoryName(string path);
        protected abstract IFile CreateFileObject(string filename, string filePath);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected FileTree TreeCreate(string rootPath)
        {
            return new FileTree();
        }

        protected IFile TreeFindFile(string path)
        {
            FileNode node = FindNode(path) as FileNode;
            if (node == null)
            {
                return null;
            }
            return node.FileObject;
        }

        // Puts a new file object at path, over any that stands there: after a rename or a
        // folder move, the old one points at the old place.
        protected IFile TreeCreateFile(string path)
        {
            FileTree tree = Tree;
            if (tree == null || string.IsNullOrEmpty(path))
            {
                return null;
            }
            string name = GetFileName(path);
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            DirectoryNode dir = tree.Root;
            string dirPath = GetDirectoryName(path) ?? string.Empty;
            foreach (string part in dirPath.Split(new char[] { PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                FileSystemNode sub = dir.GetSubNode(part);
                if (sub == null)
                {
                    sub = new DirectoryNode(dir, part);
                    dir.AddSubNode(sub);
                }
                dir = sub as DirectoryNode;
                if (dir == null)
                {
                    return null;
                }
            }
            FileSystemNode old = dir.GetSubNode(name);
            if (old != null)
            {
                if (!old.IsFile)
                {
                    return null;
                }
                dir.RemoveSubNode(old);
            }
            IFile file = CreateFileObject(name, dir.GetNodePath(PathSeparator));
            dir.AddSubNode(new FileNode(dir, file));
            return file;
        }

        protected IFile TreeRemoveFile(IFile file)
        {
            if (file == null)
            {
                return null;
            }
            return TreeRemoveFile(file.RelativePathWithName);
        }

        protected IFile TreeRemoveFile(string path)
        {
            FileNode node = FindNode(path) as FileNode;
            if (node == null)
            {
                return null;
            }
            node.Parent.RemoveSubNode(node);
            return node.FileObject;
        }

        // Takes out the node at path, a file or a folder with all below it.
        protected void TreeRemovePath(string path)
        {
            FileSystemNode node = FindNode(path);
            if (node == null || node.Parent == null)
            {
                return;
            }
            node.Parent.RemoveSubNode(node);
        }

        protected void TreeRenamePath(string path, string name)
        {
            FileSystemNode node = FindNode(path);
            if (node == null)
            {
                return;
            }
            node.Rename(name);
        }

        protected NodeType TreeGetNodeType(string path)
        {
            FileSystemNode node = FindNode(path);
            if (node == null)
            {
                return NodeType.None;
            }
            if (node.Parent == null)
            {
                return NodeType.Root;
            }
            return node.IsFile ? NodeType.File : NodeType.Directory;
        }

        // No list: every file; no extension: none; else whether it is listed, reversed when ignored.
        protected bool IsThisTheFileTypeICare(string name)
        {
            if (m_extensions == null)
            {
                return true;
            }
            string ext = System.IO.Path.GetExtension(name);
            if (string.IsNullOrEmpty(ext))
            {
                return false;
            }
            ext = ext.Trim('.');
            foreach (string extInSetting in m_extensions)
            {
                if (ext.Equals(extInSetting, StringComparison.CurrentCultureIgnoreCase))
                {
                    return !m_ignoreExtension;
                }
            }
            return m_ignoreExtension;
        }

        // Nothing in the LocalDisk driver queues a task, so the stand-in has none to retry.
        protected void RetryFailedTasks()
        {
        }

        private FileSystemNode FindNode(string path)
        {
            FileTree tree = Tree;
            if (tree == null)
            {
                return null;
            }
            return tree.FindNode(path);
        }
    }
}
