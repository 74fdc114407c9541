/*
 * Represents one file under a LocalDiskDevice. It stores the name without its extension, the
 * extension, and a root-relative directory path, and builds the absolute path on demand from the
 * device root. Reads, writes, creation and deletion go straight to disk. Changing the last-write
 * time and closing a write stream are done with the device's watcher stopped, under a lock on the
 * device, so these edits are not reported back as watcher events.
 */
using System;
using System.IO;
using System.Text;
using ZwSybleCore.Device;
using ZwSybleCore.File;

namespace SybleLocalDiskDevice
{
    public class WindowsFile : FileBase
	{
		protected string m_name;
		protected string m_path;
		protected string m_extension;
        DateTime m_dtLastModify = DateTime.MinValue;
        private string m_tmpFileName = null;
        /// <summary>
        /// Splits at the last dot only when it is not the first character: "report.v2.txt" gives
        /// name "report.v2" and extension "txt", "notes." gives "notes" with an empty extension,
        /// and ".hidden" stays whole with an empty extension. The path has surrounding backslashes
        /// trimmed, so "\\docs\\" becomes "docs".
        /// </summary>
        public WindowsFile(IStorageDevice dev, string name, string path)
			:base(dev)
		{
			if (!String.IsNullOrEmpty(name))
			{
				int dot = name.LastIndexOf('.');
				if (dot > 0)
				{
					if (dot < name.Length - 1)
					{
						m_extension = name.Substring(dot + 1);
					}
					else
					{
						m_extension = String.Empty;
					}
					name = name.Substring(0, dot);
                }
                else
                {
                    m_extension = String.Empty;
                }
				m_name = name;
			}
			else
			{
				m_name = String.Empty;
				m_extension = string.Empty;
			}
			if (!String.IsNullOrEmpty(path))
			{
                m_path = path.Trim(new char[] {'\\'});
			}
			else
			{
				m_path = String.Empty;
			}
        }
		public override string Name
		{
			get
			{
				return m_name;
			}
		}
        /// <summary>
        /// Null or empty values are ignored, so once a path is set it cannot be cleared this way.
        /// </summary>
        public override string Path { get { return m_path; } set { if (!string.IsNullOrEmpty(value)) m_path = value; } }
        public override string Extension
		{
			get
			{
				return m_extension;
			}
		}
        /// <summary>
        /// The dot is always added, so an empty extension gives a result such as "notes.".
        /// </summary>
        public override string NameWithExtension
		{
			get
			{
				return Name + "." + Extension;
			}
		}
		public override string RelativePathWithName
		{
			get
			{
				if (String.IsNullOrEmpty(Path))
				{
					return NameWithExtension;
				}
				return Path + "\\" + NameWithExtension;
			}
		}
        /// <summary>
        /// Joins the device root, the relative path when present, and name.extension, e.g.
        /// "C:\\Root" + "docs" + "a" + "txt" gives "C:\\Root\\docs\\a.txt".
        /// </summary>
        public override string FullName
		{
			get
			{
                StringBuilder sb = new StringBuilder(512);
                sb.Append(this.SybleDevice.Path);
                sb.Append("\\");
				if (!String.IsNullOrEmpty(Path))
				{
                    sb.Append(Path);
                    sb.Append("\\");
				}
                sb.Append(Name);
                sb.Append(".");
                sb.Append(Extension);
                return sb.ToString();
			}
		}
		public override bool Exists
		{
			get
			{
				return File.Exists(FullName);
			}
		}
        /// <summary>
        /// Returns the later of the disk's write time and the last value set here, and only the
        /// stored value if reading the disk fails.
        /// </summary>
        public override DateTime LastModify
        {
            get
            {
                try
                {
                    DateTime dt = File.GetLastWriteTime(FullName);
                    if(dt < m_dtLastModify)
                    {
                        return m_dtLastModify;
                    }
                    return dt;
                }
                catch( Exception )
                {
                    return m_dtLastModify;
                }
            }
            // The value is stored before the disk write, and a failed write is swallowed, so the
            // getter still reports the value set here.
            set
            {
                if(m_dtLastModify == value)
                {
                    return;
                }
                m_dtLastModify = value;
                // Locks the same object LocalDiskDevice uses with lock(this), so this stop and
                // start cannot interleave with the device's own pairs.
                lock(OwnerDevice)
                {
                    OwnerDevice.StopWatch();
                    try
                    {
                        File.SetLastWriteTime(FullName, value);
					}
					catch (Exception)
					{
					}
					finally
					{ 
						OwnerDevice.StartWatch();
					}					
                }
            }
        }
        public override DateTime Creation
        {
            get
            {
                return File.GetCreationTime(FullName);
            }
        }
        protected LocalDiskDevice OwnerDevice { get { return this.SybleDevice as LocalDiskDevice; } }
        /// <summary>
        /// Opens with shared read first. If that raises IOException, such as when another process
        /// holds the file, it copies the file to a temp file and opens the copy exclusively,
        /// keeping the temp name for SubClose to delete. Other exceptions from the first open
        /// propagate; a failed copy returns null.
        /// </summary>
        protected override Stream SubOpenForRead()
        {
            try
            {
                return File.Open(FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (System.IO.IOException)
            {
            }
            try
            {
                m_tmpFileName = System.IO.Path.GetTempFileName();
                File.Copy(FullName, m_tmpFileName, true);
                return File.Open(m_tmpFileName, FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (Exception)
            {
                m_tmpFileName = null;
                return null;
            }
        }
        protected override Stream SubOpenForWrite()
        {
            return File.OpenWrite(FullName);
        }
        /// <summary>
        /// Creates missing parent directories before the empty file, and returns this whether or
        /// not anything was created.
        /// </summary>
        protected override IFile SubCreate()
        {
            if (!Exists)
            {
                string fullName = FullName;
                if(string.IsNullOrEmpty(fullName))
                {
                    return this;
                }
                string dir = System.IO.Path.GetDirectoryName(fullName);
                if(string.IsNullOrEmpty(dir))
                {
                    return this;
                }
                if(!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.Create(fullName).Close();
            }
            return this;
        }
        /// <summary>
        /// Reports success whether or not the file existed.
        /// </summary>
        protected override bool SubDelete()
        {
            if (Exists)
            {
                File.Delete(FullName);
            }
            return true;
        }
        /// <summary>
        /// Only FileStream instances are handled. The stream is closed with the watcher off, and if
        /// the device's tree no longer contains this file, the disk copy is deleted as well. A temp
        /// copy made by SubOpenForRead is then removed, with failures ignored.
        /// </summary>
        protected override void SubClose()
        {
            if(m_curStream != null)
            {
                FileStream fileStream = m_curStream as FileStream;
                if (fileStream != null)
                {
                    lock (OwnerDevice)
                    {
                        OwnerDevice.StopWatch();
                        fileStream.Close();
                        if (!OwnerDevice.HasFile(RelativePathWithName))
                        {
                            File.Delete(FullName);
                        }
                        OwnerDevice.StartWatch();
                    }
                    if (!String.IsNullOrEmpty(m_tmpFileName))
                    {
                        try
                        {
                            File.Delete(m_tmpFileName);
                        }
                        catch (Exception)
                        {
                        }
                        m_tmpFileName = null;
                    }
                }
            }
        }
        /// <summary>
        /// Returns 0 when the file is missing or cannot be read, since FileInfo.Length throws in
        /// those cases.
        /// </summary>
        public override long Size
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(FullName))
                    {
                        return 0;
                    }
                    FileInfo fi = new FileInfo(FullName);
                    return fi.Length;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
    }
}
