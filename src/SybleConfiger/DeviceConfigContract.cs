/*
 * Describes a local-disk sync device to the configuration layer. It reports fixed identity strings
 * and accepts a root path through SetConfigInfo. From that path it derives the volume name and
 * serial number, which DeviceID, SerialNumber and ModifyConfigWithDeviceInfo later expose, so
 * SetConfigInfo has to succeed first; until then those members give null. Authorization is not
 * needed, so the related members return constant answers. Serialization writes and reads no
 * fields, so a deserialized instance starts with a null ID and serial number.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Runtime.Serialization;

using ZwSybleConfiger;
using SybleLocalDiskDevice;

namespace SybleDeviceConfiger
{
    [Serializable]
    public
    partial class DeviceConfigContract : IDeviceConfigContract, ISerializable
    {
        internal static string sDriverGUID = "{deb0799e-216a-4ded-89c4-9cf49e30aa0d}";

        private string m_ID = null;
        private string m_SerialNumb = null;
        
        public ErrorCode LastErrorCode;
        /// <summary>
        /// Reading the code also resets it to NoError, so a second call with no new error in
        /// between returns NoError's value.
        /// </summary>
        public int GetLastErrorCode()
        {
            ErrorCode code = LastErrorCode;
            LastErrorCode = ErrorCode.NoError;
            return (int)code;
        }

        public
        void ForceLogoff()
        {
            // do nothing because all operations on LocalDisk are local, no
            // need to logoff.
        }

        public DeviceConfigContract() { }

        protected
        DeviceConfigContract(SerializationInfo info, StreamingContext context)
        {
        }

        public
        string AssemblyGUID
        {
            get { return sDriverGUID; }
        }

        public
        string Description
        {
            get { return "Provide a local storage device for syble to synchronize with any remote devices"; }
        }

        public
        string DeviceID
        {
            get { return m_ID; }
        }

        public
        char PathSeparator
        {
            get { return '\\'; }
        }

        public
        string SerialNumber
        {
            get { return m_SerialNumb; }
        }

        public
        string DriverProvider
        {
            get { return "EvnoTec"; }
        }

        public
        string DeviceProvider
        {
            get { return "LocalDisk"; }
        }

        public
        bool SetConfigInfo(string name, string value)
        {
            // A null or empty name or value returns false and leaves the stored ID and serial
            // unchanged.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Only the RootPath key is recognised, matched ignoring case; any other key returns
            // false.
            if (name.Equals("RootPath", StringComparison.CurrentCultureIgnoreCase))
            {
                // GetPathRoot yields "D:\" for D:\Sync and an empty string for a relative path
                // such as Sync, which is rejected by the throw below.
                string rootPath = Path.GetPathRoot(value);
                if (string.IsNullOrEmpty(rootPath))
                {
                    throw new InvalidOperationException(string.Format("\"{0}\" is not a rooted path", value));
                }

                if (System.IO.Directory.Exists(value))
                {
                    // 如果路径已经存在，检查是否可用
                    if (!WindowsFileSystem.DirectoryCanWrite(value))
                    {
                        throw new InvalidOperationException(string.Format("Path '{0}' is not writable", value));
                    }
                }
                else
                {
                    // 如果路径不存在，尝试创建
                    System.IO.Directory.CreateDirectory(value);
                }

                // 根路径的ID 应该不能包含末尾的路径分隔符
                rootPath = rootPath.Trim(WindowsFileSystem.PathSeparator);


                // 如果路径可用，获得这个根路径所在分区的信息
                LogicalDiskInfo? di = WindowsFileSystem.GetDeviceInfoByDeviceName(rootPath);

                // The lookup matches the trimmed root against the logical disk's Name, so "D:\"
                // becomes "D:". Null means the WMI query failed or no disk matched.
                if (!di.HasValue)
                {
                    throw new InvalidOperationException(string.Format("unable to get device info by name \"{0}\"", rootPath));
                }

                // Both fields are written only after every check passes, so an exception above
                // leaves the earlier values in place.
                m_ID = di.Value.Name;
                m_SerialNumb = di.Value.SerialNumb;
                return true;
            }
            else
            {
                return false;
            }
        }

        public
        void ModifyConfigWithDeviceInfo(DeviceConfigService dcs)
        {
            // Passes the stored ID and serial to the service; both are null if SetConfigInfo has
            // not yet succeeded.
            dcs.CreateID(m_ID);
            dcs.CreateSerialNumber(m_SerialNumb);
        }

        public
        bool GetAuthorizedUserInfo(Dictionary<string, string> info)
        {
            // LocalDisk 设备不需要用户授权的信息
            return true;
        }

        public bool IsAuthorizationRequired(DeviceConfigService dcs)
        {
            return false;
        }

        /// <summary>
        /// Reports success without using appAut or dcs, in line with IsAuthorizationRequired
        /// returning false.
        /// </summary>
        public bool RequireAuthorization(ApplicationAuthID appAut, DeviceConfigService dcs)
        {
            return true;
        }

        /// <summary>
        /// The LinkDemand requires callers to hold serialization-formatter permission. Nothing is
        /// added to info, matching the serialization constructor that reads nothing back.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
