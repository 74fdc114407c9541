/*
 * Checks how WindowsFileSystem answers access-right queries against a directory security
 * descriptor, and how it strips or joins a sync root on paths.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using Xunit;

namespace SybleLocalDiskDevice.Tests
{
    public class WindowsFileSystemTests
    {
        /// <summary>
        /// Fixes the path so each check varies only the security object and the requested right.
        /// </summary>
        static bool Query(FileSystemSecurity security, FileSystemRights right)
        {
            return WindowsFileSystem.QueryFileSystemAccessRight("C:\\Sync", security, right);
        }

        [Fact]
        public void AccessRightNeedsAllItsBitsAndNoInlineDeny()
        {
            // With no security object, no right is granted.
            Assert.False(Query(null, FileSystemRights.Write));

            DirectorySecurity security = new DirectorySecurity();
            SecurityIdentifier user = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            security.AddAccessRule(new FileSystemAccessRule(user, FileSystemRights.Write, AccessControlType.Allow));
            Assert.True(Query(security, FileSystemRights.Write));
            // An Allow rule for Write alone must not satisfy sDirModifyRight, so every bit of the
            // requested right must be allowed.
            Assert.False(Query(security, WindowsFileSystem.sDirModifyRight));

            // Denying WriteData, one bit of Write, must veto Write even though the Allow rule
            // stays.
            security.AddAccessRule(new FileSystemAccessRule(user, FileSystemRights.WriteData, AccessControlType.Deny));
            Assert.False(Query(security, FileSystemRights.Write));
        }

        [Fact]
        public void RelativePathDropsTheRootIgnoringCase()
        {
            // The root matches case-insensitively, but the remainder keeps its own casing.
            Assert.Equal("Docs\\a.txt", WindowsFileSystem.GetRelativePath("C:\\Sync", "c:\\SYNC\\Docs\\a.txt"));
            // An empty root returns the path unchanged.
            Assert.Equal("C:\\Sync\\a.txt", WindowsFileSystem.GetRelativePath("", "C:\\Sync\\a.txt"));
            Assert.ThrowsAny<Exception>(() => WindowsFileSystem.GetRelativePath("C:\\Sync", "D:\\Sync\\a.txt"));
        }

        [Fact]
        public void FullPathJoinsWithOneSeparator()
        {
            // The root's trailing separator and the relative path's leading separator merge into
            // one.
            Assert.Equal("C:\\Sync\\Docs\\a.txt", WindowsFileSystem.GetFullPath("C:\\Sync\\", "\\Docs\\a.txt"));
        }
    }
}
