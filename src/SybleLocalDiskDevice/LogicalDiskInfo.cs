/*
 * Holds one logical disk's volume serial, name and drive type; Init resets these to null and
 * Unknown.
 */
namespace SybleLocalDiskDevice
{
    public struct LogicalDiskInfo
    {
        public string SerialNumb;
        public string Name;
        public DeviceType Type;
        public void Init()
        {
            SerialNumb = null;
            Name = null;
            Type = DeviceType.Unknown;
        }
    }
}
