using System;
using System.Management;

namespace Presenter.Model
{
    /// <summary>
    /// 通过 WMI (Win32_OperatingSystem) 读取操作系统版本
    /// </summary>
    public static class OsVersion
    {
        // 如 "Microsoft Windows 10 专业版 10.0.19045", 读取失败返回空串
        public static string GetVersion()
        {
            string caption = ReadProperty("Caption");
            string version = ReadProperty("Version");
            return (caption + " " + version).Trim();
        }

        // 如 "Service Pack 1", 没有时返回空串
        public static string GetServicePack()
        {
            return ReadProperty("CSDVersion");
        }

        private static string ReadProperty(string name)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + name + " FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementBaseObject os in searcher.Get())
                    {
                        object value = os[name];
                        if (value != null)
                        {
                            return value.ToString().Trim();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // WMI 不可用
            }
            return string.Empty;
        }
    }
}
