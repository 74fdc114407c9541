/*
 * DeviceType's values mirror the Win32_LogicalDisk DriveType codes, so the WMI reader can cast
 * them straight in. The other two enums classify access and device state.
 */
namespace SybleLocalDiskDevice
{
    public
    enum DeviceType : int
    {
        Unknown = 0,
        NoRootDirectory = 1,
        RemovableDisk = 2,
        LocalDiskDevice = 3,
        NetworkDrive = 4,
        CompactDisk = 5,
        RAMDisk = 6,
    }

    public
    enum AccessSupport : int
    {
        Unkown = 0,
        Readable = 1,
        Writable = 2,
        ReadAndWrite = 3,
        WriteOnce = 4,
    }

    public
    enum DeviceState : int
    {
        Other = 1,
        Unknown = 2,
        Enabled = 3,
        Disabled = 4,
        NotApplicable = 5,
    }

}
