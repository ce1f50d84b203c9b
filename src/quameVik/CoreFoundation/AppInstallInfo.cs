/*
 * Holds the name, version, install path and registry path of one installed application.
 */
using System;

namespace quameVik.CoreFoundation
{
    // 软件安装信息
    public class AppInstallInfo
    {
        // 软件名字
        public string AppName;
        // 版本号
        public string Version;
        // 安装路径
        public string InstallPath;
        // 注册表路径
        public string RegPath;

        /// <summary>
        /// Every field starts non-null, so callers can read them before assigning.
        /// </summary>
        public AppInstallInfo()
        {
            AppName = string.Empty;
            Version = string.Empty;
            InstallPath = string.Empty;
            RegPath = string.Empty;
        }
    }
}
