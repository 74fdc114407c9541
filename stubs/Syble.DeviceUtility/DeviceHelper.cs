// Stand-in for the Syble host's library Syble.DeviceUtility: a device's settings read
// from its config section, written from their callers in src/. Not the host's code.
using System;
using ZwSybleCore;

namespace Syble.DeviceUtility
{
    public class ConfigData
    {
        public string id;
        public string name;
        public string path;
        public string desc;
        public bool bTopDirOnly;
        public bool bCanWrite;
        public bool bSyncDelete;
        public string[] exts;
        public bool bIgnore;
        public string appTokenFilePath;
        public string userTokenFilePath;
        private IConfigSectionProtocol m_section;

        public ConfigData(IConfigSectionProtocol section)
        {
            m_section = section;
        }

        // Any value of the section, null where it has none.
        public string GetValueByName(string name)
        {
            return m_section.GetValue(name);
        }
    }

    public static class DeviceHelper
    {
        // Null for no section, or one without a Path.
        public static ConfigData GetConfig(IConfigSectionProtocol section)
        {
            if (section == null || string.IsNullOrEmpty(section.GetValue("Path")))
            {
                return null;
            }
            ConfigData data = new ConfigData(section);
            data.id = section.GetValue("ID");
            data.name = section.GetValue("Name");
            data.path = section.GetValue("Path");
            data.desc = section.GetValue("Description");
            data.bTopDirOnly = IsTrue(section, "TopDirOnly");
            data.bCanWrite = IsTrue(section, "CanWrite");
            data.bSyncDelete = IsTrue(section, "SyncDelete");
            data.bIgnore = IsTrue(section, "IgnoreExtensions");
            string[] exts = (section.GetValue("Extensions") ?? string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (exts.Length > 0)
            {
                data.exts = exts;
            }
            return data;
        }

        private static bool IsTrue(IConfigSectionProtocol section, string name)
        {
            return string.Equals(section.GetValue(name), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
