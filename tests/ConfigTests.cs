/*
 * Checks how the LocalDisk driver is configured: the configurer's SetConfigInfo and
 * GetLastErrorCode, the Factory that builds a LocalDiskDevice from a config section, and
 * WindowsFileSystem's volume lookups by drive name and serial number. The RootPath test creates a
 * real folder under the temp directory and compares against the volume that holds it, so its
 * values come from the machine it runs on.
 */
using System;
using System.IO;
using SybleDevice;
using SybleDeviceConfiger;
using Xunit;
using ZwSybleConfiger;
using ZwSybleCore;

namespace SybleLocalDiskDevice.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SetConfigInfoTakesOnlyARootedRootPath()
        {
            DeviceConfigContract contract = new DeviceConfigContract();
            // An empty name, an empty value, or a name other than RootPath (even with a valid
            // folder) gives false. A relative RootPath throws InvalidOperationException instead.
            Assert.False(contract.SetConfigInfo("", "x"));
            Assert.False(contract.SetConfigInfo("RootPath", ""));
            Assert.False(contract.SetConfigInfo("Name", Path.GetTempPath()));
            Assert.Throws<InvalidOperationException>(() => contract.SetConfigInfo("RootPath", "relative"));
        }

        [Fact]
        public void GetLastErrorCodeHandsTheCodeBackOnce()
        {
            DeviceConfigContract contract = new DeviceConfigContract();
            contract.LastErrorCode = (ErrorCode)5;
            Assert.Equal(5, contract.GetLastErrorCode());
            // The second read gives NoError because reading the code resets it.
            Assert.Equal((int)ErrorCode.NoError, contract.GetLastErrorCode());
        }

        [Fact]
        public void FactoryCreatesTheDeviceFromItsSection()
        {
            ConfigSection section = new ConfigSection();
            section.SetValue("ID", "C:");
            // With an ID but no Path, the factory makes no device.
            Assert.Null(new Factory().CreateDevice(section));

            string root = Path.Combine(Path.GetTempPath(), "syble-factory");
            section.SetValue("Path", root);
            // The semicolon-separated list becomes the two-element array that is checked below.
            section.SetValue("Extensions", "txt;docx");
            section.SetValue("SyncDelete", "true");
            LocalDiskDevice device = new Factory().CreateDevice(section) as LocalDiskDevice;
            Assert.NotNull(device);
            Assert.Equal(root, device.Path);
            Assert.Equal("C:", device.ID);
            Assert.Equal(new string[] { "txt", "docx" }, device.Extensions);
            Assert.True(device.SyncDelete);
        }

        [Fact]
        public void RootPathIsConfiguredWithItsVolume()
        {
            // The GUID makes a fresh parent folder on each run, so the check that SetConfigInfo
            // creates the folder cannot pass on something left over from an earlier run.
            string parent = Path.Combine(Path.GetTempPath(), "syble-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(parent, "root");
            DeviceConfigContract contract = new DeviceConfigContract();
            Assert.True(contract.SetConfigInfo("RootPath", folder));
            Assert.True(Directory.Exists(folder));
            Directory.Delete(parent, true);

            // GetPathRoot gives the drive with its backslash, e.g. "C:\" becomes "C:" after the
            // trim, and that is the form the lookup takes. The lookup's result is nullable, hence
            // .Value here and Assert.Null below.
            LogicalDiskInfo volume = WindowsFileSystem.GetDeviceInfoByDeviceName(Path.GetPathRoot(folder).Trim('\\')).Value;
            Assert.Equal(volume.Name, contract.DeviceID);
            Assert.Equal(volume.SerialNumb, contract.SerialNumber);
            ConfigSection section = new ConfigSection();
            // The volume's name and serial must reach the section under "ID" and "SerialNumber",
            // the names the factory reads back.
            contract.ModifyConfigWithDeviceInfo(new DeviceConfigService(section));
            Assert.Equal(volume.Name, section.GetValue("ID"));
            Assert.Equal(volume.SerialNumb, section.GetValue("SerialNumber"));

            // Looking the volume up by its serial must find the same drive name and type, which
            // makes this a round trip of the lookup above.
            LogicalDiskInfo again = WindowsFileSystem.GetDeviceInfoBySerialNumber(volume.SerialNumb).Value;
            Assert.Equal(volume.Name, again.Name);
            Assert.Equal(volume.Type, again.Type);
            // An unknown serial gives null rather than throwing.
            Assert.Null(WindowsFileSystem.GetDeviceInfoBySerialNumber("NOSERIAL"));
        }
    }
}
