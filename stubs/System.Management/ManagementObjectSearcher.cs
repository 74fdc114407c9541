// Stand-in, off Windows only, for the framework's System.Management (WMI), which Mono leaves
// unimplemented: the members that WindowsFileSystem calls. It answers the Win32_LogicalDisk
// queries from this machine's mounts (/proc/self/mountinfo); any other query throws.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        private string m_queryString;

        public ObjectQuery(string query)
        {
            m_queryString = query;
        }

        public string QueryString { get { return m_queryString; } }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string query)
            : base(query)
        {
        }
    }

    public class ManagementObject
    {
        private Dictionary<string, object> m_properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(string name, string serialNumber, uint driveType)
        {
            m_properties["Name"] = name;
            m_properties["VolumeSerialNumber"] = serialNumber;
            m_properties["DriveType"] = driveType;
        }

        public object GetPropertyValue(string name)
        {
            return m_properties[name];
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> m_objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return m_objects.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private static readonly Regex sLogicalDiskQuery = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s+Win32_LogicalDisk\s+WHERE\s+(\w+)\s*=\s*'((?:[^'\\]|\\.)*)'\s*$", RegexOptions.IgnoreCase);
        private ObjectQuery m_query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            m_query = query;
        }

        // The disks whose property equals the WHERE clause's value, case ignored as WMI does.
        public ManagementObjectCollection Get()
        {
            Match match = sLogicalDiskQuery.Match(m_query.QueryString);
            if (!match.Success)
            {
                throw new NotSupportedException("the WMI stand-in answers only \"SELECT * FROM Win32_LogicalDisk WHERE Property='value'\"");
            }
            string property = match.Groups[1].Value;
            string value = Regex.Replace(match.Groups[2].Value, @"\\(.)", "$1");
            List<ManagementObject> found = new List<ManagementObject>();
            foreach (ManagementObject disk in GetLogicalDisks())
            {
                if (string.Equals(Convert.ToString(disk.GetPropertyValue(property)), value, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(disk);
                }
            }
            return new ManagementObjectCollection(found);
        }

        // A disk a mount point: Name is the mount point, VolumeSerialNumber its device number
        // (major in the high four hex digits, minor in the low four). Where several mounts stand
        // on one point, the last one hides the others.
        private static List<ManagementObject> GetLogicalDisks()
        {
            List<string> names = new List<string>();
            List<ManagementObject> disks = new List<ManagementObject>();
            foreach (string line in System.IO.File.ReadAllLines("/proc/self/mountinfo"))
            {
                string[] fields = line.Split(' ');
                string[] device = fields[2].Split(':');
                uint serial = (uint.Parse(device[0]) << 16) | uint.Parse(device[1]);
                string name = Regex.Replace(fields[4], @"\\([0-7]{3})", new MatchEvaluator(UnescapeOctal));
                int index = names.IndexOf(name);
                if (index >= 0)
                {
                    names.RemoveAt(index);
                    disks.RemoveAt(index);
                }
                names.Add(name);
                disks.Add(new ManagementObject(name, serial.ToString("X8"), (uint)new DriveInfo(name).DriveType));
            }
            return disks;
        }

        // mountinfo writes a space, tab, newline or backslash in a path as \ and three octal digits.
        private static string UnescapeOctal(Match match)
        {
            return ((char)Convert.ToInt32(match.Groups[1].Value, 8)).ToString();
        }
    }
}
