// Stand-in for the Syble host's library ZwSybleCore: a device's config section,
// written from its callers in src/. Not the host's code.
using System;
using System.Collections.Generic;

namespace ZwSybleCore
{
    public interface IConfigSectionProtocol
    {
        string GetValue(string name);
        void SetValue(string name, string value);
    }

    // The in-memory section that the host hands over.
    public class ConfigSection : IConfigSectionProtocol
    {
        private Dictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string GetValue(string name)
        {
            string value;
            if (!m_values.TryGetValue(name, out value))
            {
                return null;
            }
            return value;
        }

        public void SetValue(string name, string value)
        {
            m_values[name] = value;
        }
    }
}
