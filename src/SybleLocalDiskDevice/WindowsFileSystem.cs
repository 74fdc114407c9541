/*
 * Checks access rights on Windows files and directories and looks up logical-disk details through
 * WMI. The Directory* and File* helpers fetch an ACL and pass it, with a fixed rights mask, to
 * QueryFileSystemAccessRight. That method folds every access rule into allow and deny masks and
 * applies a precedence order. The disk lookups run a WQL query against Win32_LogicalDisk, take the
 * first match and convert it into a LogicalDiskInfo. GetRelativePath and GetFullPath split and
 * join paths on the backslash separator.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Management;

namespace SybleLocalDiskDevice
{
    public
    static class WindowsFileSystem
    {
        /// <summary>
        /// Format template for a Win32_LogicalDisk object path keyed by DeviceID; {0} takes a drive
        /// name such as C:.
        /// </summary>
        public static readonly string sWMI_LogicalDiskID = @"Win32_LogicalDisk.DeviceID=""{0}""";
        public static readonly FileSystemRights sDirWriteRight = FileSystemRights.Write;
        /// <summary>
        /// The modify masks extend the matching write mask with delete and append rights, so a
        /// modify check needs every write bit plus these.
        /// </summary>
        public static readonly FileSystemRights sDirModifyRight =
            sDirWriteRight | FileSystemRights.Delete | 
            FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.AppendData;
        public static readonly FileSystemRights sDirReadRight = 
            FileSystemRights.ReadData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes;
        public static readonly FileSystemRights sFileWriteRight =
            FileSystemRights.WriteData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes;
        public static readonly FileSystemRights sFileModifyRight = sFileWriteRight | FileSystemRights.Delete | FileSystemRights.AppendData;
        public static readonly FileSystemRights sFileReadRight = 
            FileSystemRights.ReadData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes;

        public static char PathSeparator
        {
            get { return '\\'; }
        }

        /// <summary>
        /// Decides whether every bit of queryRight is granted by the rules in security. It returns
        /// false when security is null or reading the rules throws. Rules for every account are
        /// merged, not only the current user's.
        /// </summary>
        public static
        bool QueryFileSystemAccessRight(string path, FileSystemSecurity security, FileSystemRights queryRight)
        {
            try
            {
                if (security == null) { return false; }

                FileSystemRights allowedInheritedRights = 0;
                FileSystemRights deniedInheritedRights = 0;
                FileSystemRights allowedInlineRights = 0;
                FileSystemRights deniedInlineRights = 0;

                // Both flags ask for explicit and inherited rules, with identities expressed as
                // NTAccount names.
                AuthorizationRuleCollection rules =
                    security.GetAccessRules(true, true, typeof(NTAccount));

                // Each rule's rights are OR-ed into one of four masks, depending on whether the
                // rule is inherited and whether it allows or denies.
                foreach (FileSystemAccessRule rule in rules)
                {
                    if (rule.IsInherited)
                    {
                        if (rule.AccessControlType == AccessControlType.Allow)
                        {
                            allowedInheritedRights |= rule.FileSystemRights;
                        }
                        else
                        {
                            deniedInheritedRights |= rule.FileSystemRights;
                        }
                    }
                    else
                    {
                        if (rule.AccessControlType == AccessControlType.Allow)
                        {
                            allowedInlineRights |= rule.FileSystemRights;
                        }
                        else
                        {
                            deniedInlineRights |= rule.FileSystemRights;
                        }
                    }
                }

                // 显示声明的写权限优先级高于继承的权限
                bool allowedInlineResult = (queryRight == (allowedInlineRights & queryRight));
                // An allow counts only when the mask covers every bit of queryRight, while a deny
                // counts when it overlaps any bit. For Write (WriteData, AppendData,
                // WriteAttributes, WriteExtendedAttributes), an explicit allow of WriteData alone
                // fails, but an explicit deny of AppendData alone blocks.
                bool deniedInlineResult = ((deniedInlineRights & queryRight) != 0);

                bool allowedResult = (queryRight == (allowedInheritedRights & queryRight));
                bool deniedResult = ((deniedInheritedRights & queryRight) != 0);

                // Precedence runs explicit deny, explicit allow, inherited deny, inherited allow;
                // the first that applies decides, and if none applies the answer is false.
                if (deniedInlineResult) { return false; }
                if(allowedInlineResult) { return true; }
                if (deniedResult) { return false; }
                if (allowedResult) { return true; }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static
        bool DirectoryCanWrite(string path)
        {
            // The read-only shortcut fires only when the entry is read-only and lacks the
            // Directory attribute; otherwise the ACL check against sDirWriteRight decides.
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            // 只读文件不能写文件夹所以需要先判断
            if (dirInfo.Attributes.HasFlag(FileAttributes.ReadOnly) && !dirInfo.Attributes.HasFlag(FileAttributes.Directory))
            {
                return false;
            }

            return QueryFileSystemAccessRight(path, dirInfo.GetAccessControl(), sDirWriteRight);
        }

        public static
        bool DirectoryCanRead(string path)
        {
            // In each Directory* and File* helper, the ACL is fetched before
            // QueryFileSystemAccessRight's try block, so a failure to read it reaches the caller
            // as an exception instead of false.
            return QueryFileSystemAccessRight(path, System.IO.Directory.GetAccessControl(path), sDirReadRight);
        }

        public static
        bool DirectoryCanModify(string path)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            // Unlike DirectoryCanWrite, any read-only attribute here returns false before the ACL
            // is consulted.
            if (dirInfo.Attributes.HasFlag(FileAttributes.ReadOnly))
            {
                return false;
            }

            return QueryFileSystemAccessRight(path, dirInfo.GetAccessControl(), sDirModifyRight);
        }

        public static
        bool FileCanWrite(string path)
        {
            return QueryFileSystemAccessRight(path, System.IO.File.GetAccessControl(path), sFileWriteRight);
        }

        public static
        bool FileCanRead(string path)
        {
            return QueryFileSystemAccessRight(path, System.IO.File.GetAccessControl(path), sFileReadRight);
        }

        public static
        bool FileCanModify(string path)
        {
            return QueryFileSystemAccessRight(path, System.IO.File.GetAccessControl(path), sFileModifyRight);
        }

        /// <summary>
        /// Runs SELECT * on Win32_LogicalDisk filtered by one property and returns the first
        /// non-null result, or null when the query throws or matches nothing.
        /// </summary>
        private static
        ManagementObject WMIGetLogicalDiskBy(string propName, string propValue)
        {
            // Backslashes are doubled and single quotes escaped so the value fits inside a quoted
            // WQL string, e.g. D:\ becomes D:\\; null becomes the empty string, and propName is
            // inserted as given.
            string escapedValue = (propValue ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            ObjectQuery query = new SelectQuery(string.Format("SELECT * FROM Win32_LogicalDisk WHERE {0}='{1}'", propName, escapedValue));
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection moc = null;
            try
            {
                moc = searcher.Get();
            }
            catch (Exception)
            {
                return null;
            }

            if (moc == null) { return null; }

            foreach (ManagementObject mo in moc)
            {
                if (mo != null) { return mo; }
            }
            return null;
        }

        private static
        ManagementObject WMIGetLogicalDiskBySerialNumber(string serialNumb)
        {
            if (String.IsNullOrEmpty(serialNumb)) { return null; }

            return WMIGetLogicalDiskBy("VolumeSerialNumber", serialNumb);
        }

        private static
        ManagementObject WMIGetLogicalDiskByName(string name)
        {
            if (string.IsNullOrEmpty(name)) { return null; }

            return WMIGetLogicalDiskBy("Name", name);
        }

        private static 
        LogicalDiskInfo? GetLDIFromWMILogicalDiskObject(ManagementObject mo)
        {
            if (mo == null) { return null; }
            LogicalDiskInfo info = new LogicalDiskInfo();

            info.Init();

            // Any property that WMI reports as null keeps the value set by Init.
            object propValue = mo.GetPropertyValue("VolumeSerialNumber");
            if (propValue != null)
            {
                info.SerialNumb = propValue.ToString();
            }

            propValue = mo.GetPropertyValue("Name");
            if (propValue != null)
            {
                // The as cast leaves Name null if the property is not a string.
                info.Name = propValue as string;
            }

            propValue = mo.GetPropertyValue("DriveType");

            try
            {
                // WMI reports DriveType as an unsigned integer, so the boxed value is unboxed as
                // uint before the range check. A code outside DeviceType leaves Type as Unknown,
                // and a cast failure is swallowed with the same result.
                if (propValue != null && Enum.IsDefined(typeof(DeviceType), (int)(uint)propValue))
                {
                    info.Type = (DeviceType)(uint)propValue;
                }
            }
            catch (System.Exception) 
            {
            }

            return info;
        }

        /// <summary>
        /// Both public lookups return null when the argument is null or empty, the query fails, or
        /// no disk matches.
        /// </summary>
        public static
        LogicalDiskInfo? GetDeviceInfoBySerialNumber(string serialNumb)
        {
            ManagementObject mo = WMIGetLogicalDiskBySerialNumber(serialNumb);
            return GetLDIFromWMILogicalDiskObject(mo);
        }

        public static
        LogicalDiskInfo? GetDeviceInfoByDeviceName(string devName)
        {
            ManagementObject mo = WMIGetLogicalDiskByName(devName);
            return GetLDIFromWMILogicalDiskObject(mo);
        }

        public static
        string GetRelativePath(string root, string fullPath)
        {
            if (root == null || fullPath == null) { return null; }

            // An empty root leaves fullPath unchanged.
            if (String.IsNullOrEmpty(root)) { return fullPath; }

            // Limiting the search to the first root.Length characters turns it into a
            // case-insensitive prefix test, so a match gives 0. If fullPath is shorter than root,
            // that count is out of range and IndexOf throws ArgumentOutOfRangeException.
            int pos = fullPath.IndexOf(root, 0, root.Length, StringComparison.CurrentCultureIgnoreCase);
            if(pos != 0)
            {
                throw new Exception(string.Format("\"{0}\" is not the root of path \"{1}\"", root, fullPath));
            }

            // Separators left at the joint are trimmed from both ends, e.g. root C:\Sync and path
            // c:\sync\docs\a.txt give docs\a.txt.
            return fullPath.Substring(root.Length).Trim(PathSeparator);
        }

        public static
        string GetFullPath(string root, string relPath)
        {
            // A null part returns the other one unchanged, so two nulls yield null.
            if (root == null) {return relPath;}
            if (relPath == null) { return root; }

            // Both parts lose their leading and trailing backslashes before exactly one is placed
            // between them, e.g. C:\ and \docs\ give C:\docs.
            root = root.Trim(PathSeparator);
            relPath = relPath.Trim(PathSeparator);

            return root + WindowsFileSystem.PathSeparator + relPath;
        }
    }
}
