/*
 * Exposes a local directory, tied to a disk found by its serial number, as a storage device. Its
 * file tree mirrors the directory and is kept current by a FileSystemWatcher. Connect builds the
 * tree by recursively scanning the root through the extension filter, then turns the watcher on.
 * Watcher callbacks update the tree and record create, modify, delete and directory events in
 * EventQueue, which Pulse later hands to FileEventHandler. Operations that change the disk
 * themselves (delete, create, setting times, closing streams) turn the watcher off under
 * lock(this) around the change, so their own edits are not reported back as events.
 */
using System;
using System.IO;
using Syble.DeviceUtility;
using ZwSybleCore;
using ZwSybleCore.Device;
using ZwSybleCore.File;

namespace SybleLocalDiskDevice
{
    public class LocalDiskDevice: CommonDevice
    {
        /// <summary>
        /// Null until Connect succeeds and reset to null by Disconnect; IsConnected and Connect use
        /// null to mean "not connected".
        /// </summary>
        FileTree m_tree;
        string m_rootDirName;
        string m_lowerRootPath;
        /// <summary>
        /// Used to look up the logical disk; IsConnected and Connect both return false when that
        /// lookup yields no value.
        /// </summary>
        string m_serialNum;
        FileSystemEvent m_eventReporter = null;
        protected override FileTree Tree { get { return m_tree; } }
        public override char PathSeparator { get { return '\\'; } }
        public override bool CanRiseEnvent { get { return true; } }
        public override FileSystemEvent FileEventHandler { get { return m_eventReporter; } set { m_eventReporter = value; } }
        /// <summary>
        /// Created once in the constructor; FileSystemWatcher starts with EnableRaisingEvents
        /// false, so no callbacks arrive until StartWatch. After Dispose it is null and StartWatch
        /// and StopWatch do nothing.
        /// </summary>
        FileSystemWatcher m_fsWatcher = null;
        /// <summary>
        /// All three must hold: the disk with the stored serial number is present, the root
        /// directory exists, and a tree has been built.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                LogicalDiskInfo? disk = WindowsFileSystem.GetDeviceInfoBySerialNumber(m_serialNum);
                if (!disk.HasValue)
                {
                    return false;
                }
                return Directory.Exists(Path) && m_tree != null;
            }
        }
        /// <summary>
        /// Total size of the drive holding the root, e.g. Path "C:\\Data\\Sync" gives root "C:\\"
        /// and that drive's TotalSize.
        /// </summary>
        public override long Capability
        {
            get
            {
                DriveInfo diskInfo = new DriveInfo(
                        Directory.GetDirectoryRoot(Path));
                return diskInfo.TotalSize;
            }
        }
        public override long AvailableSpace
        {
            get
            {
                DriveInfo diskInfo = new DriveInfo(
                        Directory.GetDirectoryRoot(Path));
                return diskInfo.AvailableFreeSpace;
            }
        }
        /// <summary>
        /// Builds the device from configuration; the serial number is read as the value named
        /// "SerialNumber".
        /// </summary>
        public LocalDiskDevice(ConfigData cfg)
            :this(cfg.id, cfg.GetValueByName("SerialNumber"),cfg.name, cfg.path, cfg.desc, cfg.bTopDirOnly, cfg.bCanWrite, cfg.bSyncDelete, cfg.exts, cfg.bIgnore, cfg.appTokenFilePath, cfg.userTokenFilePath)
        {
        }
        /// <summary>
        /// The root directory name is the last segment of Path: "C:\\Data\\Sync\\" trims to
        /// "C:\\Data\\Sync", the last backslash is found, and rootDirName becomes "Sync". A path
        /// with no backslash, such as "C:", returns early, leaving the serial number, root name and
        /// watcher unset.
        /// </summary>
        public LocalDiskDevice(string id, string serialNumb, string name, string path, string desc, bool bTopDirOnly, bool bCanWrite, bool bSyncDelete, string[] exts, bool bIgnore, string appTokenFilePath, string userTokenFilePath)
        :base(id, name, path, desc, exts, bIgnore, bTopDirOnly, bCanWrite, bSyncDelete, appTokenFilePath, userTokenFilePath)
        {
            string newPath = Path.Trim(new char[] { '\\' });
            int pos = newPath.LastIndexOf('\\');
            if (pos < 0)
            {
                return;
            }
            string rootDirName = newPath.Substring(pos + 1);
            if(string.IsNullOrEmpty(rootDirName))
            {
                return;
            }
            m_lowerRootPath = Path.ToLower(System.Globalization.CultureInfo.CurrentCulture);
            m_rootDirName = rootDirName;
            m_serialNum = serialNumb;
            // The root is created before the watcher, because FileSystemWatcher throws when its
            // directory does not exist.
            createRootIfNotExists(Path);
            m_fsWatcher = SetupFileSystemWatcher(path, bTopDirOnly, exts, bIgnore);
            if (m_fsWatcher == null)
            {
                throw new Exception("fail to setup file system watcher");
            }
        }
        void createRootIfNotExists(string rootPath)
        {
            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }
        }
        /// <summary>
        /// Renames the tree node first, then derives the new relative path from the renamed node
        /// and moves the item on disk. If the disk move fails, the node gets its old name back, so
        /// the tree and the disk keep matching. Any exception returns false.
        /// </summary>
        public override bool Rename(string originalPath, string name)
        {
            try
            {
                FileSystemNode node = Tree.FindNode(originalPath);
                if (node == null)
                {
                    return false;
                }
                string orgName = node.Name;
                if (!node.Rename(name))
                {
                    return false;
                }
                string newPath = node.GetNodePath(PathSeparator);
                bool moved;
                if (node.IsFile)
                {
                    moved = MoveFile(originalPath, newPath) != null;
                }
                else
                {
                    // MoveDirectory returns nothing, so success is judged by the original
                    // directory no longer existing on disk.
                    MoveDirectory(originalPath, newPath);
                    moved = !Directory.Exists(WindowsFileSystem.GetFullPath(Path, originalPath));
                }
                if (!moved)
                {
                    node.Rename(orgName);
                }
                return moved;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Requires the disk to be present and Path to be non-empty. A tree that already exists is
        /// returned as connected with no rescan. Otherwise the tree is built and filled from disk,
        /// and only after that is the watcher enabled, so callbacks never run against a half-built
        /// tree.
        /// </summary>
        public override bool Connect()
        {
            LogicalDiskInfo? disk = WindowsFileSystem.GetDeviceInfoBySerialNumber(m_serialNum);
            if (!disk.HasValue)
            {
                return false;
            }
            if (string.IsNullOrEmpty(Path))
            {
                return false;
            }
            createRootIfNotExists(Path);
            if (m_tree != null)
            {
                return true;
            }
            if (string.IsNullOrEmpty(Path))
            {
                return false;
            }
            try
            {
                if (m_tree == null)
                {
                    m_tree = TreeCreate(Path);
                }
                // Gives the tree this device's backslash separator before the scan adds nodes.
                m_tree.PathSeparator = this.PathSeparator;
                RefreshTreeDirectoryWithFileSystem(Path);
            }
            catch (Exception)
            {
                // A failure while building the tree returns false; the watcher stays off, but
                // m_tree may already be set, so a later Connect returns true early.
                return false;
            }
            lock (this)
            {
                StartWatch();
            }
            return true;
        }
        /// <summary>
        /// Stops the watcher under the same lock the write operations use, then drops the tree so
        /// IsConnected becomes false.
        /// </summary>
        public override void Disconnect()
        {
            lock(this)
            {
                StopWatch();
            }
            if (m_tree != null)
            {
                m_tree = null;
                System.GC.Collect();
            }
        }
        /// <summary>
        /// Delivers queued events only while connected and while a handler is set; otherwise they
        /// stay queued. Events are delivered in queue order while holding the EventQueue lock.
        /// </summary>
        public override void Pulse()
        {
            if (!IsConnected)
            {
                return;
            }
            if(FileEventHandler == null)
            {
                return;
            }
            createRootIfNotExists(Path);
            int cnt = 0;
            lock (this.EventQueue)
            {
                foreach (var e in EventQueue.Events)
                {
                    // The counter includes null entries, so the count passed to Clear covers every
                    // entry visited, delivered or not.
                    cnt++;
                    if (e == null)
                        continue;
                    try
                    {
                        // Exceptions from the handler are swallowed so one failing event does not
                        // stop delivery of the rest.
                        FileEventHandler(this, e);
                    }
                    catch (Exception)
                    {
                    }
                }
                EventQueue.Clear(cnt);
            }
            RetryFailedTasks();
        }
        public override bool HasFile(string path)
        {
            return TreeFindFile(path) != null;
        }
        public override IFile GetFile(string path)
        {
            return TreeFindFile(path);
        }
        /// <summary>
        /// Does nothing unless SyncDelete is on. The file is removed from the tree first and then
        /// from disk with the watcher off, so the device does not record its own delete.
        /// </summary>
        public override void DeleteFile(IFile file)
        {
            if (!SyncDelete)
            {
                return;
            }
            IFile removedFile = base.TreeRemoveFile(file);
            if (removedFile == null)
            {
                return;
            }
            if (removedFile.Exists)
            {
                lock (this)
                {
                    StopWatch();
                    try
                    {
                        removedFile.Delete();
                    }
                    catch (Exception)
                    {
                        // If the disk delete fails, the file is put back into the tree before
                        // rethrowing, so the tree still matches the disk.
                        TreeCreateFile(removedFile.RelativePathWithName);
                        throw;
                    }
                    finally
                    {
                        // Runs on success and on failure, so a failed delete never leaves the
                        // watcher off.
                        StartWatch();
                    }
                }
            }
        }
        public override void DeleteFile(string path)
        {
            DeleteFile(GetFile(path));
        }
        /// <summary>
        /// Returns the tree entry for path, adding one if needed, and creates the file on disk only
        /// when it is missing. The watcher is off during creation, so the new file raises no
        /// Created callback. Returns null when the tree cannot add the path.
        /// </summary>
        public override IFile CreateFile(string path)
        {
            IFile fileInTree = TreeFindFile(path);
            if (fileInTree != null)
            {
                if (!fileInTree.Exists)
                {
                    lock (this)
                    {
                        StopWatch();
                        fileInTree.Create();
                        StartWatch();
                    }
                }
                return fileInTree;
            }
            fileInTree = TreeCreateFile(path);
            if (fileInTree == null)
            {
                return null;
            }
            if (!fileInTree.Exists)
            {
                lock (this)
                {
                    StopWatch();
                    fileInTree.Create();
                    StartWatch();
                }
            }
            return fileInTree;
        }
        /// <summary>
        /// Takes a full path and converts it to a root-relative path only if the extension settings
        /// accept it. A create event is recorded only when the file was not already in the tree, so
        /// rescanning known files adds no duplicate events.
        /// </summary>
        protected void CreateFileWithExtSetting(string path)
        {
            path = GetRelativePathWithExtensionSetting(path);
            if (String.IsNullOrEmpty(path) || !IsThisTheFileTypeICare(path))
            {
                return;
            }

            bool fileExists = TreeFindFile(path) != null;
            var f = TreeCreateFile(path);
            if (!fileExists && f != null)
            {
                EventQueue.RecordEventFileCreate(f);
            }
        }
        /// <summary>
        /// Both paths are relative to the root and are resolved to full paths; the destination
        /// directory is created when missing. If the source is not a file on disk, nothing moves,
        /// but the tree is still updated. Any exception returns null and leaves the tree unchanged.
        /// Returns the tree entry for the destination.
        /// </summary>
        public override IFile MoveFile(string orgPath, string destPath)
        {
            if (string.IsNullOrEmpty(orgPath) || string.IsNullOrEmpty(destPath))
            {
                return null;
            }
            try
            {
                string fileToMove = WindowsFileSystem.GetFullPath(Path, orgPath);
                string destName = WindowsFileSystem.GetFullPath(Path, destPath);
                if (string.IsNullOrEmpty(fileToMove) || string.IsNullOrEmpty(destName))
                {
                    return null;
                }
                string destDir = System.IO.Path.GetDirectoryName(destName);
                if (System.IO.File.Exists(fileToMove))
                {
                    if (!System.IO.Directory.Exists(destDir))
                    {
                        System.IO.Directory.CreateDirectory(destDir);
                    }
                    System.IO.File.Move(fileToMove, destName);
                }
            }
            catch (Exception)
            {
                return null;
            }
            TreeRemoveFile(orgPath);
            return TreeCreateFile(destPath);
        }
        /// <summary>
        /// Recursively adds every file under path that passes the extension settings.
        /// Subdirectories are scanned only when TopDirectoryOnly is off.
        /// </summary>
        protected void RefreshTreeDirectoryWithFileSystem(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            if (!Directory.Exists(path))
            {
                return;
            }
            try
            {
                foreach (string file in Directory.GetFiles(path, "*.*", System.IO.SearchOption.TopDirectoryOnly))
                {
                    if(string.IsNullOrEmpty(file))
                    {
                        continue;
                    }
                    // Errors for a single file are swallowed so the rest of the directory is still
                    // scanned.
                    try
                    {
                        CreateFileWithExtSetting(file);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (!TopDirectoryOnly)
                {
                    foreach (string dir in Directory.GetDirectories(path))
                    {
                        RefreshTreeDirectoryWithFileSystem(dir);
                    }
                }
            }
            catch( Exception )
            {
            }
        }
        /// <summary>
        /// Moves the directory on disk, drops the old subtree from the tree, and rescans the new
        /// location, so the files under it are added and recorded as created. Returns silently on
        /// every failure, which is why Rename checks the disk afterwards.
        /// </summary>
        public override void MoveDirectory(string orgPath, string destPath)
        {
            if (String.IsNullOrEmpty(orgPath) || string.IsNullOrEmpty(destPath))
            {
                return;
            }
            string orgDir = WindowsFileSystem.GetFullPath(Path, orgPath);
            string destDir = WindowsFileSystem.GetFullPath(Path, destPath);
            if (string.IsNullOrEmpty(orgDir) || string.IsNullOrEmpty(destDir))
            {
                return;
            }
            try
            {
                if (!Directory.Exists(orgDir))
                {
                    return;
                }
                Directory.Move(orgDir, destDir);
            }
            catch (Exception)
            {
                return;
            }
            TreeRemovePath(orgPath);
            RefreshTreeDirectoryWithFileSystem(destDir);
        }
        /// <summary>
        /// Does nothing unless SyncDelete is on. Deletes recursively with the watcher off, then
        /// drops the subtree from the tree even when the directory was already gone. If the delete
        /// throws, the watcher is restarted, the exception propagates, and the tree is not touched.
        /// </summary>
        public override void DeleteDirectory(string path)
        {
            if(string.IsNullOrEmpty(path))
            {
                return;
            }
            if (!SyncDelete)
                return;
            string fullPath = WindowsFileSystem.GetFullPath(Path, path);
            if (Directory.Exists(fullPath))
            {
                lock (this)
                {
                    StopWatch();
                    try
                    {
                        Directory.Delete(fullPath, true);
                    }
                    finally
                    {
                        StartWatch();
                    }
                }
            }
            TreeRemovePath(path);
        }
        /// <summary>
        /// Returns the root-relative path if the file passes the extension settings, otherwise
        /// null. With no Extensions set, everything passes. With IgnoreExtension on, the list
        /// excludes extensions; with it off, the list is the only extensions allowed. When a list
        /// is set, files without an extension never pass. Example: "C:\\Root\\a.TXT" with
        /// Extensions {"txt"} has its extension trimmed to "TXT", which matches case-insensitively:
        /// it passes with IgnoreExtension off and yields null with it on.
        /// </summary>
        protected string GetRelativePathWithExtensionSetting(string filename)
        {
            if (String.IsNullOrEmpty(filename))
            {
                return null;
            }
            if (this.Extensions == null)
            {
                return WindowsFileSystem.GetRelativePath(Path, filename);
            }
            string ext = System.IO.Path.GetExtension(filename);
            if (String.IsNullOrEmpty(ext))
            {
                return null;
            }
            ext = ext.Trim(new char[] { '.' });

            if (this.IgnoreExtension)
            {
                foreach (var extInSetting in this.Extensions)
                {
                    if (String.IsNullOrEmpty(extInSetting))
                        continue;
                    if (ext.Equals(extInSetting, StringComparison.CurrentCultureIgnoreCase))
                        return null;
                }
                return WindowsFileSystem.GetRelativePath(Path, filename);
            }
            else
            {
                foreach (var extInSetting in this.Extensions)
                {
                    if (String.IsNullOrEmpty(extInSetting))
                        continue;
                    if (ext.Equals(extInSetting, StringComparison.CurrentCultureIgnoreCase))
                        return WindowsFileSystem.GetRelativePath(Path, filename);
                }
                return null;
            }
        }
        protected string GetRelativePathWithExtensionFilter(string filename)
        {
            return GetRelativePathWithExtensionSetting(filename);
        }
        protected void OnFileSystemError(object sender, ErrorEventArgs e)
        {
        }
        /// <summary>
        /// Builds the path by recursion up to the root, which contributes an empty string, so the
        /// result starts with a separator: "b.txt" under "docs" gives "\\docs\\b.txt".
        /// </summary>
        string GetNodePath(FileSystemNode node)
        {
            if (node.Parent == null)
            {
                return string.Empty;
            }
            return GetNodePath(node.Parent) + PathSeparator + node.Name;
        }
        /// <summary>
        /// Brings the tree and event queue in line with a rename. A file node is removed and
        /// recorded as deleted. If the new name is a type the device tracks, a new file node is
        /// added under the same parent and recorded as modified. A directory is renamed in the tree
        /// and recorded as a directory delete. Each child is then reprocessed under its own name,
        /// and finally a directory create is recorded for the new path.
        /// </summary>
        void ScanReName(FileSystemNode node, string name )
        {
            if (node == null)
            {
                return;
            }
            DirectoryNode parent = node.Parent;
            if (node.IsFile)
            {
                WindowsFile file = (node as FileNode).FileObject as WindowsFile;
                parent.RemoveSubNode(node);
                EventQueue.RecordEventFileDelete(file);
                if (this.IsThisTheFileTypeICare(name))
                {
                    // The parent path starts with a separator, which is trimmed to give the
                    // relative form WindowsFile expects.
                    WindowsFile newf = new WindowsFile(this, name, (GetNodePath(parent).Trim(new char[] { this.PathSeparator })));
                    parent.AddSubNode(new FileNode(parent, newf));
                    EventQueue.RecordEventFileModify(newf);
                }
            }
            else
            {
                var orgPath = GetNodePath(node);
                TreeRenamePath(orgPath, name);
                EventQueue.RecordEventDirDelete(orgPath);
                foreach (var childNode in (node as DirectoryNode).GetSubNodes())
                {
                    ScanReName(childNode, childNode.Name);
                }
                var newPath = GetNodePath(parent.GetSubNode(name));
                EventQueue.RecordEventDirCreate(newPath);
            }
        }
        /// <summary>
        /// Takes the new name as the last segment of the new path: "C:\\Root\\docs\\b.txt" gives
        /// Substring "\\b.txt", trimmed to "b.txt". If the old path is not in the tree, for example
        /// because it was filtered out, the event is handled as a creation of the new path. Renames
        /// that only change letter case are ignored. All exceptions are swallowed.
        /// </summary>
        protected void OnFileSystemRenamed( object sender, RenamedEventArgs e )
        {
            try
            {
                string orgPath = WindowsFileSystem.GetRelativePath(Path, e.OldFullPath);
                int pos = e.FullPath.LastIndexOf(PathSeparator);
                string name = e.FullPath.Substring(pos).Trim(new char[] { this.PathSeparator });
                if (String.IsNullOrEmpty(name))
                {
                    return;
                }
                FileSystemNode cur = Tree.FindNode(orgPath);
                if (cur == null)
                {
                    HandleFileSystemCreateEvent(e.FullPath);
                    return;
                }
                if (cur.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                ScanReName(cur, name);
            }
            catch( Exception )
            {
            }
        }
        protected void OnFileSystemMoved(string oldPath, string newPath)
        {
        }
        /// <summary>
        /// The item is already gone, so the tree, not the disk, decides whether it was a file or a
        /// directory. If the extension filter rejects the name, the unfiltered relative path is
        /// used, so directories and other names without a passing extension still resolve. The root
        /// is never removed, and any type other than File is treated as a directory.
        /// </summary>
        protected void OnFileSystemDeleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                string shortName = GetRelativePathWithExtensionFilter(e.FullPath);
                if (shortName == null)
                {
                    shortName = WindowsFileSystem.GetRelativePath(Path, e.FullPath);
                    if (String.IsNullOrEmpty(shortName))
                    {
                        return;
                    }
                }
                NodeType type = TreeGetNodeType(shortName);
                if (NodeType.Root == type)
                    return;
                if (type == NodeType.File)
                {
                    IFile fileDeleted = TreeFindFile(shortName);
                    if (fileDeleted == null)
                    {
                        return;
                    }
                    TreeRemoveFile(fileDeleted);
                    EventQueue.RecordEventFileDelete(fileDeleted);
                }
                else
                {
                    TreeRemovePath(shortName);
                    EventQueue.RecordEventDirDelete(shortName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks the disk to tell a file from a directory. A directory is scanned recursively, so
        /// files inside it are added too. A path that no longer exists is ignored.
        /// </summary>
        protected void HandleFileSystemCreateEvent(string fullPath)
        {
            if (String.IsNullOrEmpty(fullPath))
            {
                return;
            }
            if (File.Exists(fullPath))
            {
                CreateFileWithExtSetting(fullPath);
            }
            else
            {
                if (Directory.Exists(fullPath))
                {
                    RefreshTreeDirectoryWithFileSystem(fullPath);
                }
            }
        }
        protected void OnFileSystemCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                HandleFileSystemCreateEvent(e.FullPath);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Records a modify event only for files that pass the filter and are already in the tree;
        /// changes reported for directories are ignored.
        /// </summary>
        protected void OnFileSystemChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                string shortName = GetRelativePathWithExtensionFilter(e.FullPath);
                if (shortName == null)
                {
                    return;
                }
                NodeType type = TreeGetNodeType(shortName);
                if (NodeType.Root == type)
                    return;
                if (type == NodeType.File)
                {
                    IFile fileChanged = TreeFindFile(shortName);
                    if (fileChanged == null)
                    {
                        return;
                    }
                    EventQueue.RecordEventFileModify(fileChanged);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Internal so WindowsFile can pause the watcher while it writes; callers pair StopWatch
        /// and StartWatch inside a lock on the device.
        /// </summary>
        internal void StartWatch()
        {
            if (m_fsWatcher == null)
            {
                return;
            }
            m_fsWatcher.EnableRaisingEvents = true;
        }
        internal void StopWatch()
        {

            if (m_fsWatcher == null)
            {
                return;
            }
            m_fsWatcher.EnableRaisingEvents = false;
        }
        protected bool IsWatching()
        {
            if (m_fsWatcher == null)
            {
                return false;
            }
            return m_fsWatcher.EnableRaisingEvents;
        }
        /// <summary>
        /// Watches subdirectories unless the device is top-directory only, and reports name changes
        /// for files and directories plus last-write changes. The exts and bIgnore arguments do not
        /// configure the watcher; extension filtering happens in the handlers.
        /// </summary>
        protected FileSystemWatcher SetupFileSystemWatcher(string path, bool bTopDirOnly, string[] exts, bool bIgnore)
        {
            FileSystemWatcher watcher = new FileSystemWatcher(path)
            {
                IncludeSubdirectories = !bTopDirOnly,
                NotifyFilter = (NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite)
            };
            watcher.Changed += new FileSystemEventHandler(OnFileSystemChanged);
            watcher.Created += new FileSystemEventHandler(OnFileSystemCreated);
            watcher.Deleted += new FileSystemEventHandler(OnFileSystemDeleted);
            watcher.Renamed += new RenamedEventHandler(OnFileSystemRenamed);
            watcher.Error += new ErrorEventHandler(this.OnFileSystemError);
            return watcher;
        }

        /// <summary>
        /// Any exception while checking access counts as not writable; CanRead below follows the
        /// same rule.
        /// </summary>
        protected override bool SubCanWrite { get {
                try
                {
                    return WindowsFileSystem.DirectoryCanWrite(Path);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        public override bool CanRead
        {
            get
            {
                try
                {
                    return WindowsFileSystem.DirectoryCanRead(Path);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        /// <summary>
        /// Null or empty input gives an empty string rather than being passed to System.IO.Path;
        /// GetDirectoryName below does the same.
        /// </summary>
        protected override string GetFileName(string path)
        {
            if(string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            return System.IO.Path.GetFileName(path);
        }
        protected override string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            return System.IO.Path.GetDirectoryName(path);
        }
        protected override IFile CreateFileObject(string filename, string filePath)
        {
            return new WindowsFile(this, filename, filePath);
        }
        /// <summary>
        /// Turns events off before disposing the watcher, then nulls it so later StartWatch and
        /// StopWatch calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(m_fsWatcher != null)
                {
                    m_fsWatcher.EnableRaisingEvents = false;
                    m_fsWatcher.Dispose();
                    m_fsWatcher = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
