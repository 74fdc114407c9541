/*
 * Tests LocalDiskDevice in two ways. A subclass exposes the protected extension rule and the
 * device's space and file-name handling without connecting. A device built by Factory is connected
 * to a real folder to check that a rename refused on disk leaves the device's tree unchanged.
 * Paths are joined with backslashes, in the form the device produces.
 */
using System;
using System.IO;
using SybleDevice;
using Xunit;
using ZwSybleCore;

namespace SybleLocalDiskDevice.Tests
{
    public class LocalDiskDeviceTests
    {
        static readonly string sRoot = Path.Combine(Path.GetTempPath(), "syble-device");

        class ExtensionRuleDevice : LocalDiskDevice
        {
            public ExtensionRuleDevice(string[] exts, bool bIgnore)
                : base("id", null, "LocalDisk", sRoot, null, false, true, true, exts, bIgnore, null, null)
            {
            }

            public string Rule(string name)
            {
                // The rule takes a full path under the root and gives back the part after it, or
                // null when the extension setting rejects the file.
                return GetRelativePathWithExtensionSetting(sRoot + "\\" + name);
            }
        }

        [Fact]
        public void SpaceIsReadFromTheFoldersDrive()
        {
            LocalDiskDevice device = new ExtensionRuleDevice(null, false);
            // Capability is the total size of the drive that holds the root, and the free space
            // must lie between 0 and that size.
            Assert.Equal(new DriveInfo(Path.GetPathRoot(sRoot)).TotalSize, device.Capability);
            Assert.InRange(device.AvailableSpace, 0, device.Capability);
        }

        [Fact]
        public void ExtensionSettingKeepsOrIgnoresTheListed()
        {
            ExtensionRuleDevice keep = new ExtensionRuleDevice(new string[] { "txt" }, false);
            // The listed extension matches without regard to case ("TXT" against "txt"), and the
            // returned path keeps its own case. Once a list exists, a name with no extension such
            // as README is rejected.
            Assert.Equal("Docs\\a.TXT", keep.Rule("Docs\\a.TXT"));
            Assert.Null(keep.Rule("b.docx"));
            Assert.Null(keep.Rule("README"));

            ExtensionRuleDevice ignore = new ExtensionRuleDevice(new string[] { "txt" }, true);
            // With bIgnore set, the list is inverted: listed extensions are rejected and all
            // others are kept.
            Assert.Null(ignore.Rule("a.txt"));
            Assert.Equal("b.docx", ignore.Rule("b.docx"));

            ExtensionRuleDevice all = new ExtensionRuleDevice(null, false);
            // With no list at all, every file is kept, even one with no extension.
            Assert.Equal("README", all.Rule("README"));
        }

        [Fact]
        public void WindowsFileSplitsItsNameAndJoinsItsPaths()
        {
            LocalDiskDevice device = new ExtensionRuleDevice(null, false);
            WindowsFile report = new WindowsFile(device, "report.final.docx", "\\Docs\\");
            // The name splits at the last dot, so "report.final.docx" has the name "report.final"
            // and the extension "docx". The relative path drops the directory's leading backslash,
            // while FullName appends the directory as given to the root.
            Assert.Equal("report.final", report.Name);
            Assert.Equal("docx", report.Extension);
            Assert.Equal("Docs\\report.final.docx", report.RelativePathWithName);
            Assert.Equal(sRoot + "\\Docs\\report.final.docx", report.FullName);

            WindowsFile readme = new WindowsFile(device, "README", "");
            Assert.Equal("", readme.Extension);
            // With no extension, the relative path still ends with the dot: "README.".
            Assert.Equal("README.", readme.RelativePathWithName);

            WindowsFile profile = new WindowsFile(device, ".profile", "");
            // A leading dot does not start an extension, so the whole ".profile" is the name.
            Assert.Equal(".profile", profile.Name);
            Assert.Equal("", profile.Extension);
        }

        [Fact]
        public void RenameThatFailsOnDiskLeavesTheTreeAsItWas()
        {
            string parent = Path.Combine(Path.GetTempPath(), "syble-" + Guid.NewGuid().ToString("N"));
            // The Sync\Root folders do not exist yet, and Connect must still succeed.
            string root = Path.Combine(parent, "Sync") + "\\Root";
            Directory.CreateDirectory(parent);
            ConfigSection section = new ConfigSection();
            section.SetValue("Path", root);
            // The serial is taken from the volume that holds the parent folder, so the configured
            // device matches the disk the root is on.
            section.SetValue("SerialNumber", WindowsFileSystem.GetDeviceInfoByDeviceName(Path.GetPathRoot(parent).Trim('\\')).Value.SerialNumb);
            // Only .txt files belong to the device, so c.docx, written straight to disk, stays out
            // of its tree.
            section.SetValue("Extensions", "txt");
            LocalDiskDevice device = new Factory().CreateDevice(section) as LocalDiskDevice;
            try
            {
                Assert.True(device.Connect());
                device.CreateFile("a.txt");
                Assert.True(device.Rename("a.txt", "b.txt"));
                Assert.True(File.Exists(root + "\\b.txt"));

                File.WriteAllText(root + "\\c.docx", "not synced");
                // Renaming or moving onto an existing file fails on disk. Afterwards the tree must
                // still hold b.txt and must not have gained c.docx.
                Assert.False(device.Rename("b.txt", "c.docx"));
                Assert.Null(device.MoveFile("b.txt", "c.docx"));
                Assert.True(device.HasFile("b.txt"));
                Assert.False(device.HasFile("c.docx"));
            }
            finally
            {
                // These run in finally, so the device is disposed and the temp folder deleted even
                // when an assertion fails.
                device.Dispose();
                Directory.Delete(parent, true);
            }
        }
    }
}
