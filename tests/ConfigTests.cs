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
            Assert.Equal((int)ErrorCode.NoError, contract.GetLastErrorCode());
        }

        [Fact]
        public void FactoryCreatesTheDeviceFromItsSection()
        {
            ConfigSection section = new ConfigSection();
            section.SetValue("ID", "C:");
            Assert.Null(new Factory().CreateDevice(section));

            string root = Path.Combine(Path.GetTempPath(), "syble-factory");
            section.SetValue("Path", root);
            section.SetValue("Extensions", "txt;docx");
            section.SetValue("SyncDelete", "true");
            LocalDiskDevice device = new Factory().CreateDevice(section) as LocalDiskDevice;
            Assert.NotNull(device);
            Assert.Equal(root, device.Path);
            Assert.Equal("C:", device.ID);
            Assert.Equal(new string[] { "txt", "docx" }, device.Extensions);
            Assert.True(device.SyncDelete);
        }
    }
}
