/*
 * Builds a local-disk storage device from a configuration section by passing the extracted config
 * data to LocalDiskDevice, or returns null when no data comes back.
 */
using ZwSybleCore.Device;
using ZwSybleCore;
using Syble.DeviceUtility;


namespace SybleDevice
{
    public
    class Factory : IStorageDeviceFactory
    {
        public 
        IStorageDevice CreateDevice(IConfigSectionProtocol config)
        {
            ConfigData data = DeviceHelper.GetConfig(config);
            if (data == null) { return null; }
            return new SybleLocalDiskDevice.LocalDiskDevice(data);
        }
    }
}
