// Stand-in for the Syble host's library ZwSybleConfiger: what a device's configurer
// implements and is handed, written from its callers in src/. Not the host's code.
using System.Collections.Generic;
using ZwSybleCore;

namespace ZwSybleConfiger
{
    public enum ErrorCode
    {
        NoError = 0,
    }

    // The host's application token; nothing in the LocalDisk driver reads it.
    public class ApplicationAuthID
    {
    }

    public interface IDeviceConfigContract
    {
        string AssemblyGUID { get; }
        string Description { get; }
        string DeviceID { get; }
        char PathSeparator { get; }
        string SerialNumber { get; }
        string DriverProvider { get; }
        string DeviceProvider { get; }
        int GetLastErrorCode();
        void ForceLogoff();
        bool SetConfigInfo(string name, string value);
        void ModifyConfigWithDeviceInfo(DeviceConfigService dcs);
        bool GetAuthorizedUserInfo(Dictionary<string, string> info);
        bool IsAuthorizationRequired(DeviceConfigService dcs);
        bool RequireAuthorization(ApplicationAuthID appAut, DeviceConfigService dcs);
    }

    // Writes a configured device's identity into its section, under the names
    // that Syble.DeviceUtility and the device read back.
    public class DeviceConfigService
    {
        private IConfigSectionProtocol m_section;

        public DeviceConfigService(IConfigSectionProtocol section)
        {
            m_section = section;
        }

        public void CreateID(string id)
        {
            m_section.SetValue("ID", id);
        }

        public void CreateSerialNumber(string serialNumber)
        {
            m_section.SetValue("SerialNumber", serialNumber);
        }
    }
}
