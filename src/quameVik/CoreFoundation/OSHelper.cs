/*
 * Holds process-wide static facts about the operating system: platform type, Windows tier flags,
 * Windows 10 release details and the OS version. The static constructor sets the platform to
 * MacOS. _JudgmentWin10 reads the HKLM CurrentVersion registry key and fills the release ID and
 * display version. It also changes the platform to Win11 when the build number is high enough. The
 * tier setters cascade: setting a higher tier true also sets every lower tier true, which keeps
 * the flags ordered. Setting a tier false clears only that tier.
 */
using System;
using Microsoft.Win32;

using Utility = GarroVik.Utility;

namespace quameVik.CoreFoundation
{
    public class OSHelper
    {
        // 系统平台类型，windows、OSX
        private static OSType _OSType = OSType.Other;

        // 系统标志
        // 7以上版本;
        private static bool _OverWin7 = false;
        // 8以上版本;
        private static bool _OverWin8 = false;
        // 10以上版本;
        private static bool _OverWin10 = false;

        // Win10版本详细信息
        private static int _Win10ReleaseID = 0;
        private static string _Win10DisplayVersion = string.Empty;

        /// <summary>
        /// Backs OsVersion; it is null until something assigns it.
        /// </summary>
        private static Version _OsVersionString = null;

        static OSHelper() {
            _OSType = OSType.MacOS;
        }

        // 判断Win10信息
        private static void _JudgmentWin10() {
            string currentVersion = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";

            try {
                // IntPtr.Size is 8 only in a 64-bit process. That process opens the 64-bit
                // registry view; any other process opens the 32-bit view.
                RegistryKey64.RegWow64Options options = IntPtr.Size == 8 ? RegistryKey64.RegWow64Options.KEY_WOW64_64KEY
                : RegistryKey64.RegWow64Options.KEY_WOW64_32KEY;

                // 打开注册表
                RegistryKey64 regKey =
                    RegistryKey64.OpenKey(RegistryHive.LocalMachine, currentVersion, false, options);

                // If the key cannot be opened, the release ID stays 0, the display version stays
                // empty and the platform type is unchanged.
                if (regKey != null) {
                    // 获取 ReleaseID
                    object ReleaseID = regKey.GetValue("ReleaseID");
                    if (ReleaseID != null) {
                        string releaseIdText = ReleaseID.ToString();

                        // 版本号
                        int releaseId = 0;
                        // A ReleaseID that is not an integer leaves _Win10ReleaseID at its
                        // previous value, which starts at 0.
                        if (int.TryParse(releaseIdText, out releaseId)) {
                            _Win10ReleaseID = releaseId;
                        }
                    }

                    // 获取 DisplayVersion
                    object DisplayVersion = regKey.GetValue("DisplayVersion");
                    if (DisplayVersion != null) {
                        _Win10DisplayVersion = DisplayVersion.ToString();
                    }

                    // 获取 CurrentBuildNumber
                    object CurrentBuildNumber = regKey.GetValue("CurrentBuildNumber");
                    if (CurrentBuildNumber != null) {
                        string buildNumberText = CurrentBuildNumber.ToString();

                        // 版本号
                        int buildNumber = 0;
                        // For example, build "22621" parses to 22621, which is at least 22000, so
                        // the platform becomes Win11. Build "19045" leaves the platform type as it
                        // was.
                        if (int.TryParse(buildNumberText, out buildNumber) && buildNumber >= 22000) {
                            // 更新Windows系统为Windows 11
                            _OSType = OSType.Win11;
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Any failure is logged and swallowed. Values already read before the exception
                // stay set, so results can be partial.
                Utility.LogException(ex.ToString(), "JudgmentWin10");
            }
        }

        // 类属性
        // 应用程序运行的操作系统的版本。
        public static Version OsVersion {
            get { return _OsVersionString; }
        }

        // 系统类型
        public static OSType OSType {
            get { return _OSType; }
        }

        // 7以上版本;
        public static bool OverWin7 {
            get { return _OverWin7; }
            private set { _OverWin7 = value; }
        }

        // 8以上版本;
        public static bool OverWin8 {
            get { return _OverWin8; }
            private set {
                _OverWin8 = value;

                // Only true cascades. Setting OverWin8 false does not clear OverWin7.
                if (value) {
                    _OverWin7 = value;
                }
            }
        }

        // 10以上版本;
        public static bool OverWin10 {
            get { return _OverWin10; }
            private set {
                _OverWin10 = value;

                // Setting OverWin10 true also sets OverWin7 and OverWin8. Setting it false leaves
                // both lower flags untouched.
                if (value) {
                    _OverWin7 = value;
                    _OverWin8 = value;
                }
            }
        }

        // Win10 ReleaseID
        public static int Win10ReleaseID {
            get { return _Win10ReleaseID; }
        }

        // Win10 DisplayVersion
        public static string Win10DisplayVersion {
            get { return _Win10DisplayVersion; }
        }
    }
}
