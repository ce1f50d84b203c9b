/*
 * Gathers a macOS app's shared helpers into one static class: machine and OS identity, flag-file
 * switches, hashing and DES encryption, binary serialization with a byte shift, HTTP downloads,
 * text and version parsing, and logging. Most getters fill a private static field on first use and
 * return it afterwards. An empty result counts as not yet read, so a failed lookup is tried again
 * on the next call. The static constructor turns on file logging from flag files and writes two
 * shell scripts into the cache folder; the UUID, serial-number, OS-mode and kill helpers run those
 * scripts through RunShellScript, so they depend on that step having worked. Serialize and
 * Deserialize are a matched pair: writing encrypts and then shifts every byte up by one, and
 * reading undoes the shift before decrypting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using AppKit;
using Foundation;
using System.Runtime.InteropServices;
using System.Xml;
using System.Web;
using System.Net;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Data;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CoreGraphics;
using ICSharpCode.SharpZipLib.Zip;
using quameVik.CoreFoundation.SevenZip;
using CompressionMethod = quameVik.CoreFoundation.SevenZip.CompressionMethod;
using JsonArray = GarroVik.JsonArray;
using JsonObject = GarroVik.JsonObject;
using JsonParser = GarroVik.JsonParser;
using JsonWriter = GarroVik.JsonWriter;
using GarroVik;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 通用方法
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Launch role returned by GetStartType. It is decided purely by which marker file exists
        /// in the app folder, checked in a fixed order.
        /// </summary>
        public enum StartType
        {
            Others,
            Server,
            Client,
            Crack,
            Charge,
            ChargeUpdate
        }

        /// <summary>
        /// Read once by the static constructor. While it is false, Log writes nothing to disk
        /// unless the caller forces output, so creating the flag files later has no effect until
        /// the process restarts.
        /// </summary>
        private static bool _isLogOutput = false;
        /// <summary>
        /// Cache for GetApplicationName. An empty string means "not read yet", so a bundle without
        /// the display-name key is queried again on every call.
        /// </summary>
        private static string m_strAppName = "";
        /// <summary>
        /// Cache for GetAppSKU. It follows the same empty-means-unread rule as the application
        /// name.
        /// </summary>
        private static string m_strAppSKU = "";
        /// <summary>
        /// Filled by GetMacUUID from the platform script's output. An empty script result is not
        /// cached, so the script runs again on the next call.
        /// </summary>
        private static string m_uuid = string.Empty;
        /// <summary>
        /// Filled by GetMacSerialNumber. It stays empty, and is retried, when the script returns
        /// nothing.
        /// </summary>
        private static string m_serialNumber = string.Empty;
        /// <summary>
        /// Shared by GetMacAddress and GetMacAddressOld. Whichever path fills it first decides the
        /// value every later GetMacAddress call returns.
        /// </summary>
        private static string m_MacAddress = "";
        /// <summary>
        /// Separate cache used only by GetMacAddressFixed, so it can differ from m_MacAddress when
        /// the two lookups take different paths.
        /// </summary>
        private static string m_MacAddressFixed = "";
        private static string m_HardDiskId = "";
        /// <summary>
        /// Cache for GetMacOSName. An unmapped version leaves it empty, so the plist is read again
        /// on the next call.
        /// </summary>
        private static string m_osName = "";
        /// <summary>
        /// Cache for GetOsMode, stored with angle brackets already stripped.
        /// </summary>
        private static string m_OsMode = string.Empty;
        /// <summary>
        /// Raw ProductVersion string cached by GetOsVersion.
        /// </summary>
        private static string m_osVersion = string.Empty;
        /// <summary>
        /// Cache for GetSoftVersion, which GetVersionNumber and GetSoftVersionInt both read
        /// through.
        /// </summary>
        private static string m_softVersion = "";
        /// <summary>
        /// Cache for GetSoftVersionInt. Any value of zero or less is treated as not computed, so a
        /// failed parse is retried on the next call.
        /// </summary>
        private static int m_verInt = 0;
        /// <summary>
        /// The text "-1" marks the browser version as not yet read. If the plist lacks the key,
        /// "-1" is kept and returned to callers.
        /// </summary>
        private static string m_ieVersion = "-1";
        /// <summary>
        /// Captured once at type initialization from the current culture. Setting CultureName
        /// replaces only this copy and does not change any thread culture.
        /// </summary>
        private static string m_CultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
        /// <summary>
        /// Serializes LogTest so concurrent callers don't interleave writes to the same daily file.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Reference point for the Unix-time conversions. The parsed value has
        /// DateTimeKind.Unspecified, and no time-zone adjustment is applied to it anywhere in this
        /// class.
        /// </summary>
        private static DateTime TIME_19700101 = DateTime.Parse("1970-01-01");
        private static string m_ChannelID = "";
        private static string m_channelPath = "";
        private static string sDiskDriveSN = "";
        private static string sBaseBoardSN = "";
        private static string sProcessorId = "";
        private static string sBIOSId = "";
        private static string sHardDiskId1 = "";
        private static string sHardDiskId2 = "";
        /// <summary>
        /// Cache for GetComputerID, an MD5 hex string built from the serial number and UUID.
        /// </summary>
        private static string m_computerId = "";
        /// <summary>
        /// Cache for GetComputerIDNew, filled the same way as m_computerId but kept independently.
        /// </summary>
        private static string m_computerIdNew = "";
        /// <summary>
        /// Cache for GetComputerUDID, holding the UUID returned by GetMacUUID.
        /// </summary>
        private static string m_computerUdid = "";
        private static string m_computerUdidNew = "";
        /// <summary>
        /// Cache for GetComputerSN, holding the value returned by GetMacSerialNumber.
        /// </summary>
        private static string m_computerSN = "";

        /// <summary>
        /// Block size used by EncryptIPA. The 128-byte header is encrypted only when it sits
        /// entirely inside one 4096-byte block of the file.
        /// </summary>
        private const long SIZE_GROUP = 4096;

        /// <summary>
        /// Runs once, before the first use of any member. Its own try/catch means a failure here is
        /// printed to the debug output rather than breaking type initialization.
        /// </summary>
        static Common()
        {
            try
            {
                // Either marker file turns on file logging for the lifetime of the process. The
                // flag is never re-read after this point.
                _isLogOutput = File.Exists(Path.Combine(Folder.AppFolder, "testmode.txt")) || File.Exists(Path.Combine(Folder.AppFolder, "logdebug.txt"));
                // Has to run before GetMacUUID, GetMacSerialNumber, GetOsMode or KillProcess,
                // because those pass ScriptIOPlatform or ScriptKillApp to RunShellScript. If it
                // fails, those properties stay null.
                UpdateScriptPath();
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
            }
        }

        #region 系统信息
        /// <summary>
        /// 当前操作系统的版本信息
        /// </summary>
        public static Version OSVersion
        {
            get
            {
                return Utility.OSVersion;
            }
        }

        /// <summary>
        /// 获取操作系统的详细信息
        /// </summary>
        public static string GetOSVersion()
        {
            return global::GarroVik.Common.GetOSVersion();
        }

        /// <summary>
        /// 获取主版本号(V10中版本号为1030，表示3.0版，最末尾一位预留修正版本号)
        /// </summary>
        /// <returns></returns>
        public static int GetVersionNumber()
        {
            // Drops every dot and parses what is left, e.g. "3.0.3" becomes "303" and then 303. A
            // version string with letters makes TryParse fail, which leaves 0.
            string strVerNumber = GetSoftVersion().Replace(".", "");
            int verNum = 0;

            int.TryParse(strVerNumber, out verNum);

            return verNum;
        }

        /// <summary>
        /// 获取版本号.
        /// </summary>
        /// <param name="strVer"></param>
        /// <returns></returns>
        public static int GetVersion(string strVer)
        {
            //V3.99 => 399
            int iVer = 0;
            // A null or empty input returns 0 without trying to parse.
            if (String.IsNullOrEmpty(strVer))
                return iVer;
            try
            {
                // Works the same way as GetVersionNumber, e.g. "3.99" gives 399. A FormatException
                // or OverflowException is swallowed and the method returns 0.
                iVer = int.Parse(strVer.Replace(".", ""));
            }
            catch (Exception)
            {
            }
            return iVer;
        }

        /// <summary>
        /// 获取应用的名称
        /// </summary>
        /// <returns></returns>
        public static string GetApplicationName()
        {
            // Reads the bundle's display name on first use. The value is cached only when it is
            // non-empty.
            if (String.IsNullOrEmpty(m_strAppName))
            {
                Foundation.NSObject oRes = null;
                // TryGetValue leaves oRes null when the key is missing, and the null check below
                // then keeps the cache empty.
                NSBundle.MainBundle.InfoDictionary.TryGetValue(new NSString("CFBundleDisplayName"), out oRes);

                if (oRes != null)
                    m_strAppName = oRes.ToString();
            }

            return m_strAppName;
        }

        /// <summary>
        /// 获取App SKU
        /// </summary>
        /// <returns></returns>
        public static string GetAppSKU()
        {
            // Same lazy lookup as GetApplicationName, but for the custom "App SKU" key in the
            // bundle's info dictionary.
            if (String.IsNullOrEmpty(m_strAppSKU))
            {
                Foundation.NSObject oRes = null;
                NSBundle.MainBundle.InfoDictionary.TryGetValue(new NSString("App SKU"), out oRes);

                if (oRes != null)
                    m_strAppSKU = oRes.ToString();
            }

            return m_strAppSKU;
        }
        
        /// <summary>
        /// Silk转Mp3脚本路径
        /// </summary>
        public static string ScriptSilkToMp3 { get; private set; }

        /// <summary>
        /// Amr道Mp3脚本路径
        /// </summary>
        public static string ScriptArmToMp3 { get; private set; }

        /// <summary>
        /// kill -15 脚本路径
        /// </summary>
        public static string ScriptKillApp { get; private set; }

        /// <summary>
        /// 获取机器码脚本路径
        /// </summary>
        public static string ScriptIOPlatform { get; private set; }

        /// <summary>
        /// 备份当前目录
        /// </summary>
        public static string ScriptFindData { get; private set; }

        /// <summary>
        /// 微信助手名
        /// </summary>
        public static string WechatHelper
        {
            get
            {
                return IOHelper.AppWeChatHelper;
            }
        }

        /// <summary>
        /// FFmpeg
        /// </summary>
        public static string Ffmpeg
        {
            get
            {
                return IOHelper.AppFfmpeg;
            }
        }

        /// <summary>
        /// Decoder
        /// </summary>
        public static string Decoder
        {
            get
            {
                return IOHelper.AppDecoder;
            }
        }
        #endregion

        #region 执行脚本

        /// <summary>
        /// 微信助手路径
        /// </summary>
        public static string PathWechatHelper { get; private set; }

        /// <summary>
        /// PathFfmpeg
        /// </summary>
        public static string PathFfmpeg { get; private set; }

        /// <summary>
        /// PathDecoder
        /// </summary>
        public static string PathDecoder { get; private set; }

        /// <summary>
        /// 临时文件夹shell脚本
        /// </summary>
        private static void UpdateScriptPath()
        {
            try
            {
                // Scripts live in a "scripts" subfolder of the cache folder. CheckFolder runs
                // before any write so the folder exists.
                string strCacheFolder = Path.Combine(Folder.CacheFolder, "scripts");
                Folder.CheckFolder(strCacheFolder);

                // The paths are assigned even when the files already exist, so the properties are
                // set on every startup that reaches this line.
                ScriptKillApp = Path.Combine(strCacheFolder, "kill15_self.sh");
                ScriptIOPlatform = Path.Combine(strCacheFolder, "getiosstr.sh");

                // An existing script is not overwritten. A change to the script text below only
                // reaches machines where the file is deleted first.
                if (!File.Exists(ScriptKillApp))
                {
                    // The script lists processes, keeps lines that contain a space, the first
                    // argument and a slash, drops grep and killall lines, and pipes "kill -15
                    // PID;" commands into /bin/sh.
                    File.WriteAllText(ScriptKillApp, "ps -e |grep \" $1/\"|grep -v \"grep\"|grep -v \"killall\"|awk '{if ($4!=\"grep\"){print \"kill -15 \"$1\";\"}}'|/bin/sh");
                    // Chmod is fire-and-forget. RunShellScript starts scripts as arguments to
                    // /bin/sh, so they still run if the executable bit has not been set yet.
                    Chmod(ScriptKillApp);
                }

                if (!File.Exists(ScriptIOPlatform))
                {
                    // The script prints three lines, one for each ioreg key it greps: the platform
                    // serial number, the platform UUID and the board id. Each line is the fourth
                    // whitespace field of the matching ioreg line.
                    File.WriteAllText(ScriptIOPlatform, "ioreg -l | grep -e \"IOPlatformSerialNumber\" | awk '{print $4}' | tr -d '\\n'; echo; ioreg -l | grep -e \"IOPlatformUUID\" | awk '{print $4}' | tr -d '\\n'; echo; ioreg -l | grep -e \"board-id\" | awk '{print $4}' | tr -d '\\n'");
                    Chmod(ScriptIOPlatform);
                }
            }
            catch (Exception ex)
            {
                // Failures only reach the log, and the static constructor continues with the
                // Script properties possibly left null.
                LogException(ex.ToString(), "UpdateScriptPath");
            }
        }

        /// <summary>
        /// Chmod
        /// </summary>
        public static void Chmod(string fname)
        {
            try
            {
                // Runs chmod +x on the quoted path and returns without waiting for it to finish,
                // so the bit may not be set yet when this method returns.
                Process.Start("/bin/chmod", string.Format("+x \"{0}\"", fname));
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "Chmod");
            }
        }

        /// <summary>
        /// 执行shell脚本
        /// </summary>
        /// <param name="pathScript"></param>
        /// <param name="arrParas"></param>
        /// <returns></returns>
        public static string RunShellScript(string pathScript, params string[] arrParas)
        {
            // If the task can't launch, the method returns this empty string. A failure after the
            // read returns whatever output was captured.
            string outRuslt = String.Empty;
            try
            {
                // The pipe becomes the task's standard output. Standard error is not captured.
                NSPipe pipe = new NSPipe();
                List<string> lstParams = new List<string>();
                lstParams.Add(pathScript);
                foreach (string arg in arrParas)
                    lstParams.Add(arg);
                // The script path is the first argument to /bin/sh and the remaining parameters
                // follow it, so inside the script they are $1, $2 and so on.
                NSTask task = new NSTask()
                {
                    LaunchPath = "/bin/sh",
                    Arguments = lstParams.ToArray(),
                    StandardOutput = pipe
                };
                task.Launch(); 
                // ReadDataToEndOfFile blocks until the script closes its output, so this call
                // lasts as long as the script runs.
                outRuslt = pipe.ReadHandle.ReadDataToEndOfFile().ToString();
                // The trimmed output loses a literal file-handle description and all angle
                // brackets, then is split on '='. For example, the text "key = <value>" gives the
                // parts "key " and " value".
                string[] arrResult = outRuslt.Trim().Replace("<NSConcreteFileHandle: 0x0>", "")
                                                .Replace("<", "")
                                                .Replace(">", "")
                                                .Split(new char[] { '=' }, StringSplitOptions.None);
                // When there was an '=', only the trimmed text after the first '=' is kept.
                // Otherwise the raw output is returned as read, untrimmed and with any trailing
                // newline.
                if (arrResult != null && arrResult.Length > 1)
                    outRuslt = arrResult[1].Trim();
               
                task.Dispose();
                pipe.Dispose();
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "RunShellScript");
            }
            return outRuslt;
        }

        /// <summary>
        /// 获得机器码
        /// </summary>
        /// <returns></returns>
        public static string GetMacUUID()
        {
            // Cached only when non-empty, so a failing script runs again on every call.
            if (String.IsNullOrEmpty(m_uuid))
            {
                // Runs the platform script with "UUID" as its first argument and keeps the
                // post-processed output from RunShellScript.
                m_uuid = RunShellScript(ScriptIOPlatform, "UUID");
            }

            return m_uuid;
        }

        /// <summary>
        /// 获得机器序列号
        /// </summary>
        /// <returns></returns>
        public static string GetMacSerialNumber()
        {
            // Same lazy pattern as GetMacUUID, but the script gets "SN" as its first argument.
            if (String.IsNullOrEmpty(m_serialNumber))
            {
                m_serialNumber = RunShellScript(ScriptIOPlatform, "SN");
            }

            return m_serialNumber;
        }
        #endregion

        #region 判断iTunes是否正确安装

        /// <summary>
        /// Returns true when the mobile-device support folder exists and, in plugin mode, the
        /// plugin DLL file also exists. Outside plugin mode the folder alone is enough.
        /// </summary>
        public static bool CheckiTunes()
        {
            bool blnRes = false;
            if (CheckiTunesInstall())
            {
                if (iTunesHelper.iTunesUsePlugin)
                {
                    if (File.Exists(iTunesHelper.iTunesDllPathPlugin))
                        blnRes = true;
                }
                else
                {
                    blnRes = true;
                }
            }

            return blnRes;
        }

        public static string GetiTunesInstallPath()
        {
            return iTunesHelper.iTunesFolder;
        }
        /// <summary>
        /// Reads the "iTunesPath" key of the [iTunes] section in the config ini file.
        /// </summary>
        public static string GetiTunesPathIniSetting()
        {
            string iTunesPath = IniClass.GetIniSectionKey("iTunes", "iTunesPath", Folder.ConfigIniFile, 0);
            if (!string.IsNullOrEmpty(iTunesPath))
            {
                // The check is case-insensitive because of ToLower. A value naming the executable
                // is cut back to its folder, so callers always get a directory.
                if (iTunesPath.ToLower().EndsWith("itunes.exe"))
                {
                    iTunesPath = Path.GetDirectoryName(iTunesPath);
                }
            }
            return iTunesPath;
        }
        /// <summary>
        /// iTunes是否安装
        /// </summary>
        /// <returns></returns>
        public static bool CheckiTunesInstall()
        {
            // Installation is judged only by whether the support directory reported by
            // iTunesHelper exists on disk.
            return Directory.Exists(iTunesHelper.AppleMobileDeviceSupport);
        }

        /// <summary>
        /// 是否已经安装苹果移动设备支持
        /// </summary>
        /// <returns></returns>
        public static bool CheckAppleMobileDeviceSupport()
        {
            // Only checks that the support-folder string is non-empty. It does not check that the
            // folder exists.
            return iTunesHelper.AppleApplicationSupportFolder.Length > 0;
        }

        /// <summary>
        /// 查找苹果应用程序支持的目录
        /// </summary>
        /// <returns>查找到的苹果应用程序支持目录。</returns>
        public static string FindAppleApplicationSupport()
        {
            return iTunesHelper.AppleApplicationSupportFolder;
        }

        /// <summary>
        /// 查找苹果移动设备支持的目录
        /// </summary>
        /// <returns>查找到的苹果移动设备支持目录</returns>
        public static string FindAppleMobileDeviceSupport()
        {
            return iTunesHelper.AppleMobileDeviceSupport;
        }

        /// <summary>
        /// 指定文件是否为32位程序
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        public static bool IsPE32(string strFile)
        {
            // True is the default. A missing file, a file of 64 bytes or less, or any read error
            // all report the file as 32-bit.
            bool isPE32 = true;
            try
            {
                if (File.Exists(strFile))
                {
                    using (FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // Anything of 64 bytes or less is too short to hold the DOS header field
                        // at 0x3C, so the default is kept.
                        if (fs.Length > 64)
                        {
                            byte[] bRead = new byte[4];
                            // The 4-byte little-endian value at 0x3C is the offset of the PE
                            // signature. Adding 4 skips the "PE\0\0" signature and lands on the
                            // two-byte machine field.
                            fs.Seek(0x3C, SeekOrigin.Begin);
                            fs.Read(bRead, 0, bRead.Length);
                            // Worked example: if the bytes at 0x3C are 80 00 00 00, nOffset is
                            // 0x80 + 4 = 0x84.
                            int nOffset = BitConverter.ToInt32(bRead, 0) + 4;

                            byte[] bMagic = new byte[2];
                            fs.Seek(nOffset, SeekOrigin.Begin);
                            fs.Read(bMagic, 0, bMagic.Length);

                            // Only the machine value 0x014c counts as 32-bit. Every other value,
                            // including a garbage read, sets the result to false.
                            if (BitConverter.ToInt16(bMagic, 0) == 0x014c)
                            {
                                isPE32 = true;
                            }
                            else
                            {
                                isPE32 = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "IsPE32");
            }

            return isPE32;
        }

        /// <summary>
        /// 判断musicsync是否要升级到X64
        /// </summary>
        /// <returns></returns>
        public static bool UpdateAppToX64()
        {
            // Any exception from the architecture probes leaves this false.
            bool blnRes = false;
            try
            {
                if (IsOS_Of_64Bit() && !Common.IsX64 && Common.iTunesIsPE64())
                {
                    blnRes = true;
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "UpdateAppToX64");
            }

            return blnRes;
        }

        /// <summary>
        /// 判断musicsync是否要升级到X86
        /// </summary>
        /// <returns></returns>
        public static bool UpdateAppToX86()
        {
            bool blnRes = false;
            try
            {
                // Returns true when the process runs 64-bit and the executable found by
                // iTunesIsPE32 is 32-bit.
                if (IsOS_Of_64Bit() && IsX64 && Common.iTunesIsPE32())
                {
                    blnRes = true;
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "UpdateAppToX86");
            }

            return blnRes;
        }

        /// <summary>
        /// Cached architecture of the executable. Unknow means not probed yet, and NotFind means
        /// the file was missing when it was probed.
        /// </summary>
        private enum iTunesArchiType
        {
            Unknow = 0,
            X86 = 1,
            X64 = 2,
            NotFind = 3
        }

        /// <summary>
        /// Shared by iTunesIsPE32 and iTunesIsPE64, so whichever is called first does the disk
        /// probe and both answer from the cache afterwards.
        /// </summary>
        private static iTunesArchiType m_ArchiTunes = iTunesArchiType.Unknow;

        /// <summary>
        /// iTunes是否32位程序
        /// </summary>
        /// <returns></returns>
        public static bool iTunesIsPE32()
        {
            // Once a probe has finished, the answer comes only from the cache. A cached NotFind
            // makes both this method and iTunesIsPE64 return false for the rest of the process.
            if (m_ArchiTunes != iTunesArchiType.Unknow)
                return m_ArchiTunes == iTunesArchiType.X86;

            bool isPE32 = false;
            try
            {
                // The executable path is the install folder joined with the file name from
                // AppleHelper.
                string itunesFile = Path.Combine(GetiTunesInstallPath(), AppleHelper.AppItunesName);

                // NotFind is cached, so installing the program later in the same session is not
                // noticed.
                if (!File.Exists(itunesFile))
                {
                    m_ArchiTunes = iTunesArchiType.NotFind;
                    return isPE32;
                }

                // Because IsPE32 reports true on read errors, an unreadable executable is recorded
                // as X86 here.
                isPE32 = IsPE32(itunesFile);

                if (isPE32)
                {
                    m_ArchiTunes = iTunesArchiType.X86;
                }
                else
                {
                    m_ArchiTunes = iTunesArchiType.X64;
                }

            }
            catch (Exception ex)
            {
                // An exception leaves m_ArchiTunes at Unknow, so the next call probes the file
                // again.
                LogException(ex.ToString(), "iTunesIsPE32");
            }

            // The probed type is written through LogException on every uncached call, success
            // included, as a trace.
            LogException(string.Format("iTunesArchiType：{0}", m_ArchiTunes.ToString()));

            return isPE32;
        }

        /// <summary>
        /// iTunes是否64位程序
        /// </summary>
        /// <returns></returns>
        public static bool iTunesIsPE64()
        {
            // Mirror of iTunesIsPE32 that shares its cache. Only a cached X64 returns true.
            if (m_ArchiTunes != iTunesArchiType.Unknow)
                return m_ArchiTunes == iTunesArchiType.X64;

            bool is64 = false;
            try
            {
                string itunesFile = Path.Combine(GetiTunesInstallPath(), AppleHelper.AppItunesName);

                if (!File.Exists(itunesFile))
                {
                    m_ArchiTunes = iTunesArchiType.NotFind;
                    return is64;
                }

                // The inverse of IsPE32. A file that can't be read therefore counts as not 64-bit.
                is64 = !IsPE32(itunesFile);

                if (is64)
                {
                    m_ArchiTunes = iTunesArchiType.X64;
                }
                else
                {
                    m_ArchiTunes = iTunesArchiType.X86;
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "iTunesIsPE64");
            }

            LogException(string.Format("iTunesArchiType：{0}", m_ArchiTunes.ToString()));

            return is64;
        }

        /// <summary>
        /// Pointer arithmetic that follows the process width. Any exception, such as an overflow,
        /// returns IntPtr.Zero.
        /// </summary>
        public static IntPtr CreateIntPtr(IntPtr hSrc, long offset)
        {
            IntPtr hRes = IntPtr.Zero;
            try
            {
                // Worked example: hSrc 0x1000 with offset 0x10 gives 0x1010 in either branch. The
                // 32-bit branch first narrows the offset to int.
                if (IsX64)
                {
                    hRes = new IntPtr(hSrc.ToInt64() + offset);
                }
                else
                {
                    hRes = new IntPtr(hSrc.ToInt32() + (int)offset);
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "CreateIntPtr");
            }

            return hRes;
        }

        /// <summary>
        /// Builds a pointer from a number at the process width. Exceptions are logged and
        /// IntPtr.Zero is returned.
        /// </summary>
        public static IntPtr IntPtrNew(long lngValue)
        {
            IntPtr hRes = IntPtr.Zero;
            try
            {
                if (Common.IsX64)
                {
                    hRes = new IntPtr(lngValue);
                }
                else
                {
                    // The cast drops the high 32 bits in an unchecked context, e.g. 0x100000001
                    // becomes 1.
                    hRes = new IntPtr((Int32)lngValue);
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "IntPtrNew");
            }
            return hRes;
        }

        /// <summary>
        /// Allocates a block exactly one pointer wide, for example to receive an out-pointer from
        /// native code.
        /// </summary>
        public static IntPtr IntPtrAllocate()
        {
            return IntPtrAllocate(IntPtr.Size);
        }

        /// <summary>
        /// Memory comes from AllocCoTaskMem and is zeroed before it is returned. The caller owns it
        /// and has to release it with Marshal.FreeCoTaskMem.
        /// </summary>
        public static IntPtr IntPtrAllocate(int allocateSize)
        {
            IntPtr hRes = IntPtr.Zero;
            try
            {
                // If allocation throws, hRes stays IntPtr.Zero and that is what the caller gets.
                hRes = Marshal.AllocCoTaskMem(allocateSize);

                ClearMemory(hRes, allocateSize);
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "IntPtrAllocate");
            }
            return hRes;
        }

        /// <summary>
        /// Returns an empty string when the pointer is zero, the size is 0 or less, or the copy
        /// fails. Otherwise the bytes are decoded with the given encoding.
        /// </summary>
        public static string IntPtrReadAsString(IntPtr hData, Int64 lngSize, Encoding encoding)
        {
            string strRes = string.Empty;
            byte[] arrData = IntPtrRead(hData, lngSize);
            if (arrData != null && arrData.Length > 0)
            {
                strRes = encoding.GetString(arrData);
            }
            return strRes;
        }

        /// <summary>
        /// Same as IntPtrReadAsString but gives lowercase hex, e.g. bytes 0A FF become "0aff".
        /// </summary>
        public static string IntPtrReadAsHex(IntPtr hData, Int64 lngSize)
        {
            string strRes = string.Empty;
            byte[] arrData = IntPtrRead(hData, lngSize);
            if (arrData != null && arrData.Length > 0)
            {
                strRes = ToHexString(arrData);
            }
            return strRes;
        }

        /// <summary>
        /// Copies lngSize bytes from native memory into a new array. It returns null for a zero
        /// pointer, a size of 0 or less, or a failed copy.
        /// </summary>
        public static byte[] IntPtrRead(IntPtr hData, Int64 lngSize)
        {
            byte[] arrData = null;
            try
            {
                if (hData != IntPtr.Zero)
                {
                    if (lngSize > 0)
                    {
                        // The size is not checked against the real native buffer. The caller must
                        // make sure lngSize readable bytes exist at hData.
                        arrData = new byte[lngSize];
                        Marshal.Copy(hData, arrData, 0, arrData.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "IntPtrRead");
            }
            return arrData;
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="hData"></param>
        /// <param name="hDataSize">第一位读取出实际大小</param>
        /// <returns></returns>
        public static byte[] IntPtrRead(IntPtr hData, IntPtr hDataSize)
        {
            // hDataSize points at a native length value. Its width follows the process: 8 bytes
            // when 64-bit, 4 bytes when 32-bit.
            byte[] arrData = null;
            try
            {
                if (hDataSize != IntPtr.Zero)
                {
                    long lngLen = 0;

                    // The length is read at pointer width so it matches a size_t-style value
                    // filled in by native code.
                    if (IsX64)
                    {
                        lngLen = Marshal.ReadInt64(hDataSize);
                    }
                    else
                    {
                        lngLen = Marshal.ReadInt32(hDataSize);
                    }

                    // The read length feeds the byte-count overload, so a zero or negative stored
                    // length gives null.
                    arrData = IntPtrRead(hData, lngLen);
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "IntPtrRead");
            }
            return arrData;
        }

        /// <summary>
        /// Zeroes exactly one pointer-width slot, matching what IntPtrAllocate() hands out.
        /// </summary>
        public static void ClearMemory(IntPtr hData)
        {
            ClearMemory(hData, IntPtr.Size);
        }

        /// <summary>
        /// Copies a managed zero array over the native block. hData must point to at least dataLen
        /// writable bytes, because Marshal.Copy cannot check that.
        /// </summary>
        public static void ClearMemory(IntPtr hData, int dataLen)
        {
            byte[] arrByte = new byte[dataLen];
            for (int i = 0; i < dataLen; i++)
            {
                arrByte[i] = 0;
            }

            Marshal.Copy(arrByte, 0, hData, dataLen);
        }

        /// <summary>
        /// Returns null when the file is missing or its version text can't be parsed into a
        /// Version.
        /// </summary>
        public static Version GetFileVersion(string strFile)
        {
            Version verValue = null;
            try
            {
                if (File.Exists(strFile))
                {
                    string strVersion = FileVersionInfo.GetVersionInfo(strFile).FileVersion.Replace(",", ".");
                    string[] arrVer = strVersion.Split('.');
                    if (arrVer.Length > 4)
                    {
                        strVersion = string.Join(".", arrVer, 0, 4);
                    }
                    else
                    {
                        strVersion = string.Join(".", arrVer);
                    }
                    verValue = new Version(strVersion);
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "GetFileVersion");
            }
            return verValue;
        }

        public static void LogVersion(string dllPath, string prefixName)
        {
            if (!File.Exists(dllPath))
            {
                return;
            }
        }

        /// <summary>
        /// 调用cmd.exe
        /// </summary>
        /// <param name="arrArgs"></param>
        public static void CallCmdExe(string[] arrArgs)
        {
            // Shortcut that waits with no timeout and uses the default executable lookup.
            CallCmdExe(arrArgs, 0, string.Empty);
        }

        public static void CallCmdExe(string[] arrArgs, int waitSecond)
        {
            CallCmdExe(arrArgs, waitSecond, string.Empty);
        }

        /// <summary>
        /// Starts an executable with each argument quoted, then blocks until it exits or the wait
        /// ends. Every failure is logged instead of thrown.
        /// </summary>
        public static void CallCmdExe(string[] arrArgs, int waitSecond, string pathExe)
        {
            try
            {

                ProcessStartInfo info = new ProcessStartInfo();

                // The executable is chosen by fallback: the given path, or else cmd.exe in the app
                // folder, then system32\cmd.exe, bin/cmd.exe and system32/cmd.exe. Each step is
                // taken only while the current candidate does not exist.
                if (string.IsNullOrEmpty(pathExe))
                {
                    pathExe = Path.Combine(Folder.AppFolder, "cmd.exe");
                }

                if (!File.Exists(pathExe))
                {
                    pathExe = Path.Combine(Folder.AppFolder, "system32\\cmd.exe");
                }

                if (!File.Exists(pathExe))
                {
                    pathExe = Path.Combine(Folder.AppFolder, "bin/cmd.exe");
                }
                if (!File.Exists(pathExe))
                {
                    pathExe = Path.Combine(Folder.AppFolder, "system32/cmd.exe");
                }

                // The last candidate is used even if it is missing too. Start then throws, and the
                // catch logs it.
                info.FileName = pathExe;
                info.ErrorDialog = false;
                info.CreateNoWindow = true;
                // UseShellExecute must be false for CreateNoWindow and stream redirection to take
                // effect.
                info.UseShellExecute = false;
                info.RedirectStandardError = true;

                StringBuilder strArg = new StringBuilder();
                // Every argument is wrapped in double quotes and followed by a space, e.g.
                // ["/c","dir x"] becomes "/c" "dir x" once the trailing space is trimmed.
                foreach (string arg in arrArgs)
                {
                    strArg.Append(String.Format("\"{0}\" ", arg));
                }

                info.Arguments = strArg.ToString().TrimEnd(' ');

                Process process = new Process();
                process.StartInfo = info;
                process.Start();

                // A positive wait gives up after that many seconds and leaves the process running.
                // Zero or a negative value blocks until the process exits.
                if (waitSecond > 0)
                {
                    process.WaitForExit(waitSecond * 1000);
                }
                else
                {
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "CallExe");
            }
        }

        /// <summary>
        /// Reads a pointer's numeric value at the process width: ToInt32 in a 32-bit process,
        /// ToInt64 otherwise.
        /// </summary>
        public static Int64 GetIntPtrValue(IntPtr hSrc)
        {
            if (Common.IsX64)
            {
                return hSrc.ToInt64();
            }
            else
            {
                return hSrc.ToInt32();
            }
        }

        /// <summary>
        /// 判断意义不大了
        /// </summary>
        public static bool IsX64
        {
            // Describes the current process, not the OS: true only when pointers are 8 bytes wide.
            get
            {
                return IntPtr.Size == 8;
            }
        }

        static bool blnSyncByServer = false;
        public static bool SyncByServer
        {
            get
            {
                return true;
            }
            set
            {
                blnSyncByServer = true;
            }
        }

        /// <summary>
        /// 是否是3.0及以后版本
        /// </summary>
        /// <returns></returns>
        public static bool VerIs30()
        {
            return true;
        }
        #endregion

        #region 获取CPU等信息

        private static KeyValuePair<string, string> m_cpu = new KeyValuePair<string, string>("", "");

        /// <summary>
        /// 获取处理器信息
        /// </summary>
        /// <returns></returns>
        public static KeyValuePair<string, string> GetCpuInfo()
        {
            if (string.IsNullOrEmpty(m_cpu.Key))
            {
            }

            return m_cpu;
        }

        private static string _timeZone = string.Empty;

        public static string GetTimeZone()
        {
            // The first computed offset is reused for the rest of the process, so a
            // daylight-saving change later in the run is not picked up.
            if (!string.IsNullOrEmpty(_timeZone))
            {
                return _timeZone;
            }

            TimeZone zone = TimeZone.CurrentTimeZone;
            DateTime datetime = DateTime.Now;

            // Hours east of UTC as a string, rounded by Convert.ToInt32, which rounds half to
            // even. For example +8 gives "8", -3 gives "-3", +5:30 gives "6" and +4:30 gives "4".
            _timeZone = Convert.ToInt32(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours).ToString();
            return _timeZone;
        }
        #endregion

        /// <summary>
        /// 获取网卡地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            // Returns the cache once either lookup path has filled it.
            if (!string.IsNullOrEmpty(m_MacAddress))
            {
                return m_MacAddress;
            }
            // Before the OverWin10 cutoff, the older lookup is used, and it writes m_MacAddress
            // itself.
            if (!OSHelper.OverWin10)
                return GetMacAddressOld();

            // Stores the newer lookup's result in the same cache, so every later call returns it.
            m_MacAddress = GetMacAddressOverWin10();
            return m_MacAddress;
        }

        /// <summary>
        /// 获取网卡地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddressFixed()
        {
            // Always takes the newer lookup whatever OSHelper reports, and caches the result apart
            // from GetMacAddress.
            if (!string.IsNullOrEmpty(m_MacAddressFixed))
            {
                return m_MacAddressFixed;
            }

            m_MacAddressFixed = GetMacAddressOverWin10();
            return m_MacAddressFixed;
        }

        /// <summary>
        /// 获取网卡物理地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddressOverWin10()
        {
            // Collects physical addresses of real adapters, then picks one by priority: a wireless
            // adapter first, then a description keyword match, then the first remaining entry. It
            // returns "" when nothing qualifies or anything throws.
            string strMacAddress = string.Empty;
            try
            {
                // The adapter list is read once here, and every later pass works from the filtered
                // dictionary.
                System.Net.NetworkInformation.NetworkInterface[] arrNetInfo = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                if (arrNetInfo != null && arrNetInfo.Length > 0)
                {
                    Dictionary<string, System.Net.NetworkInformation.NetworkInterface> dicNetInterface = new Dictionary<string, System.Net.NetworkInformation.NetworkInterface>();
                    foreach (System.Net.NetworkInformation.NetworkInterface o in arrNetInfo)
                    {
                        // Adapters whose description contains "vmvare" in any case are skipped.
                        // The test is literal, so other spellings pass through.
                        if (o.Description.ToLower().Contains("vmvare"))
                        {
                            //虚拟机网卡排除
                            continue;
                        }
                        // Only wireless or Ethernet adapters, or types whose name contains "wifi",
                        // are kept.
                        if (o.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ||
                                o.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet ||
                                                         o.NetworkInterfaceType.ToString().ToLower().Contains("wifi"))
                        {
                            // PhysicalAddress.ToString gives uppercase hex digits with no
                            // separators, e.g. "A1B2C3D4E5F6". An empty result means the adapter
                            // has no hardware address.
                            string strKey = o.GetPhysicalAddress().ToString().Trim();
                            if (!string.IsNullOrEmpty(strKey))
                            {
                                // Addresses starting with "00" are left out of every pass below,
                                // so a machine whose only address starts that way gets "".
                                if (!strKey.StartsWith("00"))
                                {
                                    // Keyed by address, so two adapters with the same address keep
                                    // the later one.
                                    dicNetInterface[strKey] = o;
                                }
                            }
                        }
                    }

                    // First priority: the first wireless entry in the dictionary's enumeration
                    // order.
                    foreach (KeyValuePair<string, System.Net.NetworkInformation.NetworkInterface> kvp in dicNetInterface)
                    {
                        if (kvp.Value.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
                        {
                            strMacAddress = kvp.Key.Trim();
                            break;
                        }
                    }

                    // Second priority: an adapter whose description contains one of the listed
                    // substrings. The substrings are case-sensitive and may appear anywhere in the
                    // text.
                    if (string.IsNullOrEmpty(strMacAddress))
                    {
                        foreach (KeyValuePair<string, System.Net.NetworkInformation.NetworkInterface> kvp in dicNetInterface)
                        {
                            System.Net.NetworkInformation.NetworkInterface o = kvp.Value;
                            if (o.Description.ToLower().Contains("vmvare"))
                            {
                                //虚拟机网卡排除
                                continue;
                            }
                            // The first entry whose description hits any keyword wins, in
                            // enumeration order.
                            if (o.Description.Contains("PCI") || o.Description.Contains("PCI-E") || o.Description.Contains("PCI Express") || o.Description.Contains("千兆")
                                || o.Description.Contains("网卡") || o.Description.Contains("家庭") || o.Description.Contains("达尔文") || o.Description.Contains("Realtek")
                                || o.Description.Contains("递归") || o.Description.Contains("夏新") || o.Description.Contains("Atheros") || o.Description.Contains("ATHEROS")
                                || o.Description.Contains("WIFI") || o.Description.Contains("WiFi"))
                            {
                                strMacAddress = kvp.Key.Trim();
                                break;
                            }
                        }
                    }

                    // Third priority: the first remaining entry whose description doesn't contain
                    // "vmvare".
                    if (string.IsNullOrEmpty(strMacAddress))
                    {
                        foreach (KeyValuePair<string, System.Net.NetworkInformation.NetworkInterface> kvp in dicNetInterface)
                        {
                            if (kvp.Value.Description.ToLower().Contains("vmvare"))
                            {
                                //虚拟机网卡排除
                                continue;
                            }
                            strMacAddress = kvp.Key.Trim();
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(strMacAddress))
                    {
                        foreach (KeyValuePair<string, System.Net.NetworkInformation.NetworkInterface> kvp in dicNetInterface)
                        {
                            System.Net.NetworkInformation.NetworkInterface o = kvp.Value;

                            strMacAddress = kvp.Key.Trim();
                            break;
                        }
                    }
                }
            }
            catch { }
            // Returns "" when no adapter qualified. The result is not cached here; the callers do
            // that.
            return strMacAddress;
        }

        /// <summary>
        /// 获取网卡物理地址（WIN10之前）
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddressOld()
        {
            // This shares GetMacAddress's cache, so a value set by either method short-circuits
            // this one.
            if (!string.IsNullOrEmpty(m_MacAddress))
            {
                return m_MacAddress;
            }

            try
            {
                System.Net.NetworkInformation.NetworkInterface[] arrNetInfo = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                if (arrNetInfo != null && arrNetInfo.Length > 0)
                {
                    // First pass: the first qualifying adapter with a non-empty address wins.
                    // Unlike the newer lookup, this pass still accepts addresses starting with
                    // "00".
                    foreach (System.Net.NetworkInformation.NetworkInterface o in arrNetInfo)
                    {
                        if (o.Description.ToLower().Contains("vmvare"))
                        {
                            //虚拟机网卡排除
                            continue;
                        }
                        if (o.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ||
                                o.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet ||
                                                         o.NetworkInterfaceType.ToString().ToLower().Contains("wifi"))
                        {
                            // Written straight into the shared cache, so even an address starting
                            // with "00" is kept unless the second pass replaces it.
                            m_MacAddress = o.GetPhysicalAddress().ToString().Trim();
                            if (m_MacAddress.Length > 0)
                            {
                                break;
                            }
                        }
                    }

                    // A second pass runs only when nothing was found or the address starts with
                    // "00", compared case-insensitively.
                    if (string.IsNullOrEmpty(m_MacAddress) || m_MacAddress.StartsWith("00", StringComparison.OrdinalIgnoreCase))
                    {
                        List<string> lstMacAddress = new List<string>();
                        // This pass collects every qualifying non-empty address without the
                        // "vmvare" filter used in the first pass.
                        foreach (System.Net.NetworkInformation.NetworkInterface o in arrNetInfo)
                        {
                            if (o.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ||
                                o.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet ||
                                                         o.NetworkInterfaceType.ToString().ToLower().Contains("wifi"))
                            {
                                string strMacAddres = o.GetPhysicalAddress().ToString().Trim();
                                if (!string.IsNullOrEmpty(strMacAddres))
                                {
                                    lstMacAddress.Add(strMacAddres);
                                }
                            }
                        }

                        // Takes the first collected address that doesn't start with "00". For
                        // example "0050..." from the first pass is replaced by "A4...", and if
                        // every address starts with "00" the first-pass value is kept.
                        foreach (string o in lstMacAddress)
                        {
                            if (!o.StartsWith("00", StringComparison.OrdinalIgnoreCase))
                            {
                                m_MacAddress = o;
                                break;
                            }
                        }
                    }
                }
            }
            catch { }
            return m_MacAddress;
        }

        /// <summary>
        /// 获取硬盘ID
        /// </summary>
        /// <returns></returns>
        public static string GetHardDiskId()
        {
            if (!string.IsNullOrEmpty(m_HardDiskId))
            {
                return m_HardDiskId;
            }

            return m_HardDiskId.ToString();
        }

        private static String m_ipAddress = "";
        /// <summary>
        /// 获取当前系统IP地址
        /// </summary>
        /// <returns></returns>
        public static string GetIPAddress()
        {
            // A non-empty cached address is returned without rescanning the adapters.
            if (!string.IsNullOrEmpty(m_ipAddress))
            {
                return m_ipAddress;
            }

            try
            {
                System.Net.NetworkInformation.NetworkInterface[] arrNetInfo = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                if (arrNetInfo != null && arrNetInfo.Length > 0)
                {
                    String ip = string.Empty;
                    foreach (System.Net.NetworkInformation.NetworkInterface o in arrNetInfo)
                    {
                        if (o.Description.ToLower().Contains("vmvare") || o.Description.ToLower().Contains("ras adapter"))
                        {
                            //虚拟机、拨号网卡排除
                            break;
                        }
                        if (o.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ||
                            o.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet ||
                                                     o.NetworkInterfaceType.ToString().ToLower().Contains("wifi"))
                        {
                            // Only IPv4 addresses that are DNS-eligible and not transient qualify.
                            foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ipInfo in o.GetIPProperties().UnicastAddresses)
                            {
                                //IsDnsEligibleIPV4地址
                                if (ipInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && ipInfo.IsDnsEligible && !ipInfo.IsTransient)
                                {
                                    ip = ipInfo.Address.ToString();
                                    if (!o.Name.StartsWith("vmnet", StringComparison.OrdinalIgnoreCase))
                                    {
                                        m_ipAddress = ip;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return m_ipAddress;
        }

        /// <summary>
        /// 是否64位系统
        /// </summary>
        /// <returns></returns>
        public static bool IsOS_Of_64Bit()
        {
            // Reports the process width through IsX64, not the operating system's.
            return IsX64;
        }

        /// <summary>
        /// 获取MacOS名称
        /// </summary>
        /// <returns></returns>
        public static string GetMacOSName()
        {
            // The name is derived only when the cache is empty. An unmapped version leaves it
            // empty, so the plist is read again on the next call.
            if (m_osName.Length == 0)
            {
                NSString systemVersionPListPath = new NSString("ProductVersion");
                // Reads ProductVersion from the system version plist. A missing file or key leaves
                // the name empty.
                NSDictionary systemVersionDictionary = NSDictionary.FromFile("/System/Library/CoreServices/SystemVersion.plist");
                if (systemVersionDictionary != null && systemVersionDictionary.ContainsKey(systemVersionPListPath))
                {
                    // The version string needs at least major.minor, because the Version
                    // constructor throws on a single number and nothing in this method catches
                    // that.
                    Version sysVersion = new Version(systemVersionDictionary[systemVersionPListPath].ToString());
                    // Major 10 is resolved by the minor number, while majors 11 to 14 map straight
                    // to a name. For example "10.15.7" is read through the minor branch and "13.4"
                    // maps directly; any other major gives "".
                    switch (sysVersion.Major)
                    {
                        case 10:
                            // Under major 10, a minor number above 15 matches no case and leaves
                            // m_osName empty.
                            switch (sysVersion.Minor)
                            {
                                case 0:
                                    m_osName = "Mac Cheetah";
                                    break;
                                case 1:
                                    m_osName = "Mac Puma";
                                    break;
                                case 2:
                                    m_osName = "Mac Jaguar";
                                    break;
                                case 3:
                                    m_osName = "Mac Panther";
                                    break;
                                case 4:
                                    m_osName = "Mac Tiger";
                                    break;
                                case 5:
                                    m_osName = "Mac Leopard";
                                    break;
                                case 6:
                                    m_osName = "Mac Snow Leopard";
                                    break;
                                case 7:
                                    m_osName = "Mac Lion";
                                    break;
                                case 8:
                                    m_osName = "Mac Mountain Lion";
                                    break;
                                case 9:
                                    m_osName = "Mac Mavericks";
                                    break;
                                case 10:
                                    m_osName = "Mac Yosemite";
                                    break;
                                case 11:
                                    m_osName = "Mac El Capitan";
                                    break;
                                case 12:
                                    m_osName = "Mac Sierra";
                                    break;
                                case 13:
                                    m_osName = "Mac High Sierra";
                                    break;
                                case 14:
                                    m_osName = "Mac Mojave";
                                    break;
                                case 15:
                                    m_osName = "Mac Catalina";
                                    break;
                            }
                            break;
                        case 11:
                            m_osName = "Mac Big Sur";
                            break;
                        case 12:
                            m_osName = "Mac Monterey";
                            break;
                        case 13:
                            m_osName = "Mac Ventura";
                            break;
                        case 14:
                            m_osName = "Mac Sonoma ";
                            break;
                        // An unlisted major stores "", and because the cache treats empty as
                        // unread, the lookup is repeated on every call.
                        default:
                            m_osName = "";
                            break;
                    }
                }
            }

            return m_osName;
        }

        /// <summary>
        /// 获得操作系统名称
        /// </summary>
        /// <returns></returns>
        public static string GetOsName()
        {
            return GetMacOSName();
        }

        /// <summary>
        /// 获取操作系统大版本
        /// </summary>
        /// <returns></returns>
        public static string GetOsMode()
        {
            if (String.IsNullOrEmpty(m_OsMode))
            {
                // Runs the platform script with "SN" and strips angle brackets. The result is
                // cached only when non-empty.
                m_OsMode = RunShellScript(ScriptIOPlatform, "SN").Replace("<", "").Replace(">", "");
            }

            return m_OsMode;
        }

        /// <summary>
        /// 获得操作系统CFBundleShortVersionString
        /// </summary>
        /// <returns></returns>
        public static string GetOsVersion()
        {
            // Returns the raw ProductVersion text, e.g. "13.4.1". It is cached only when the plist
            // provided it.
            if (m_osVersion.Length == 0)
            {
                NSString systemVersionPListPath = new NSString("ProductVersion");
                NSDictionary systemVersionDictionary = NSDictionary.FromFile("/System/Library/CoreServices/SystemVersion.plist");
                if (systemVersionDictionary != null && systemVersionDictionary.ContainsKey(systemVersionPListPath))
                {
                    m_osVersion = systemVersionDictionary[systemVersionPListPath].ToString();
                }
            }

            return m_osVersion;
        }
        /// <summary>
        /// 获得操作系统类型
        /// </summary>
        /// <returns></returns>
        public static string GetOsType()
        {
            // Labels the process width as "amd64" or "x86" and appends the OS name from
            // GetMacOSName.
            string strValue = "x86";
            if (IsOS_Of_64Bit())
            {
                strValue = "amd64";
            }
            else
            {
                strValue = "x86";
            }

            string osName = "";

            osName = GetMacOSName();

            // Example: a 64-bit process on an unmapped version gives "amd64," with an empty name
            // after the comma.
            return strValue + "," + osName;
        }

        public static string GetPCMemory()
        {
            string strMem = "";
            try
            {
                // Fills MEMORY_INFO through Utility.GlobalMemoryStatus. On failure the error is
                // logged and "" is returned.
                MEMORY_INFO MemInfo = new MEMORY_INFO();
                // The struct is passed by ref so the native call can fill it in place before its
                // size fields are read.
                Utility.GlobalMemoryStatus(ref MemInfo);
                strMem = FileHelper.FormatFileSize(MemInfo.dwTotalPhys);
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "GetPCMemory");
            }

            return strMem;
        }

        public static string GetPCVirtualMemory()
        {
            string strMem = "";
            try
            {
                MEMORY_INFO MemInfo = new MEMORY_INFO();
                Utility.GlobalMemoryStatus(ref MemInfo);
                strMem = FileHelper.FormatFileSize(MemInfo.dwTotalVirtual);
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "GetPCVirtualMemory");
            }
            return strMem;
        }

        public static string GetSoftVersion()
        {
            // The bundle version is read once, and any non-empty value is reused.
            if (m_softVersion.Length > 0)
            {
                return m_softVersion;
            }

            // Reads CFBundleShortVersionString from the main bundle. Both GetVersionNumber and
            // GetSoftVersionInt are built on this value.
            m_softVersion = NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CFBundleShortVersionString")).ToString();
            return m_softVersion;
        }

        /// <summary>
        /// 获取版本
        /// </summary>
        /// <returns></returns>
        public static int GetSoftVersionInt()
        {
            // An empty bundle version skips parsing and returns the cached integer, which may
            // still be 0.
            string strValue = GetSoftVersion();
            if (!string.IsNullOrEmpty(strValue))
            {
                // Computed only while the cache is 0 or less, so a failed parse is tried again
                // next time.
                if (m_verInt <= 0)
                {
                    try
                    {
                        // Dots are removed before converting, e.g. "3.1.5" becomes 315.
                        // Convert.ToInt32 throws on letters, and the catch below keeps the
                        // previous value.
                        m_verInt = Convert.ToInt32(strValue.Replace(".", ""));
                        // In test mode the contents of testmode.txt override the bundle version.
                        if (Common.IsTestMode())
                        {
                            string strVer = File.ReadAllText(Path.Combine(Folder.AppFolder, "testmode.txt"));
                            if (strVer.Length > 0)
                            {
                                // The file text is parsed the same way, so "3.2.0" gives 320.
                                // Surrounding whitespace such as a trailing newline is allowed. If
                                // parsing fails, the bundle value set above is kept.
                                m_verInt = Convert.ToInt32(strVer.Replace(".", ""));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return m_verInt;
        }

        /// <summary>
        /// 获得浏览器版本
        /// </summary>
        /// <returns></returns>
        public static string GetIEVersion()
        {
            // Any value other than the "-1" sentinel has already been read and is returned
            // directly.
            if (m_ieVersion != "-1")
                return m_ieVersion;

            // The version comes from the browser bundle's Info.plist at a fixed path.
            string plistPath = "/Applications/Safari.app/Contents/Info.plist";
            NSString safariVersionPListPath = new NSString("CFBundleShortVersionString");
            NSDictionary safariVersionDictionary = NSDictionary.FromFile(plistPath);
            // If the plist or the key is missing, m_ieVersion stays "-1". The plist is then read
            // again on the next call.
            if (safariVersionDictionary != null && safariVersionDictionary.ContainsKey(safariVersionPListPath))
            {
                m_ieVersion = safariVersionDictionary[safariVersionPListPath].ToString();
            }

            return m_ieVersion;
        }

        /// <summary>
        /// 是否有网络
        /// </summary>
        /// <returns></returns>
        public static bool NetworkIsAvailable()
        {
            bool isAvailable = false;
            try
            {
                // Reports whether any network interface is marked up. An exception reports false.
                isAvailable = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            }
            catch { }
            return isAvailable;
        }

        public static bool HttpDownload(string url, string filename, int timeout)
        {
            // Arguments are reordered to match DownloadImage's file overload. The timeout is in
            // milliseconds, because it goes straight to HttpWebRequest.Timeout.
            return DownloadImage(url, timeout, filename);
        }
        #region 语言


        public static string CultureName
        {
            get
            {
                // Returns the culture name captured at startup, or the last value assigned to this
                // property.
                return m_CultureName;
            }
            set
            {
                // Only the stored name changes, so formatting that depends on the thread culture
                // is unaffected.
                m_CultureName = value;
            }
        }

        #endregion

        /// <summary>
        /// 是否内部发行版本
        /// </summary>
        /// <returns></returns>
        public static bool IsInternal()
        {
            // Internal build status is decided only by whether internal.txt exists in the app
            // folder.
            return File.Exists(Path.Combine(Folder.AppFolder, "internal.txt"));
        }

        /// <summary>
        /// 是否授权版本
        /// </summary>
        /// <returns></returns>
        public static bool IsAuthorize()
        {
            return File.Exists(Path.Combine(Folder.AppFolder, "auth.txt"));
        }

        /// <summary>
        /// 获取INI设置的启动类型： 服务器端/客户端
        /// </summary>
        /// <returns></returns>
        public static StartType GetStartType()
        {
            // Marker files are tested in a fixed order and the first one found wins. With no
            // marker file the result is Others.
            StartType stype = StartType.Others;
            string strServer = Path.Combine(Folder.AppFolder, "server.txt");
            string strClient = Path.Combine(Folder.AppFolder, "client.txt");
            string strCrack = Path.Combine(Folder.AppFolder, "crack.txt");
            string strCharge = Path.Combine(Folder.AppFolder, "charge.txt");

            // Precedence example: when both server.txt and client.txt exist, the result is Server.
            if (File.Exists(strServer))
            {
                stype = StartType.Server;
            }
            else if (File.Exists(strClient))
            {
                stype = StartType.Client;
            }
            else if (File.Exists(strCrack))
            {
                stype = StartType.Crack;
            }
            else if (File.Exists(strCharge))
            {
                stype = StartType.Charge;
            }

            return stype;
        }

        /// <summary>
        /// Gets the internet time.
        /// </summary>
        /// <returns></returns>
        public static DateTime GetInternetTime()
        {
            // Starts from local time, and that value is returned unchanged if every server fails
            // or the reply can't be parsed.
            DateTime ndtNetDateTime = DateTime.Now;
            try
            {
                // Every server is queried on TCP port 13, and the reply is read as plain text.
                int port = 13;
                string[] arrServer = new string[] { "time.nist.gov", "time.pool.aliyun.com", "time.windows.com", "time.nist.gov", "utcnist2.colorado.edu", "ntp-sop.inria.fr", "uti.freefall.jp", "time.kriss.re.kr" };

                StringBuilder strCache = new StringBuilder();

                // Servers are tried in order. The first one that sends any bytes ends the loop.
                foreach (string serverIp in arrServer)
                {
                    try
                    {
                        // Each attempt uses a new IPv4 stream socket with a 3-second receive
                        // timeout.
                        Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        s.ReceiveTimeout = 3000;
                        // Only the first DNS address is used. If it is not IPv4, Connect throws
                        // and the inner catch moves on to the next server.
                        IPAddress ipAddress = Dns.GetHostEntry(serverIp).AddressList[0];
                        IPEndPoint ipEndpoint = new IPEndPoint(ipAddress, port);
                        s.Connect(ipEndpoint);
                        if (s.Connected)
                        {
                            Byte[] Buffer = new Byte[1024];
                            Int32 iResult;
                            int iTotalResult = 0;
                            Encoding code = System.Text.Encoding.UTF8;
                            iTotalResult = 0;
                            // Reads until the server closes the connection, when Receive returns
                            // 0. All decoded text goes into the shared strCache.
                            do
                            {
                                iResult = s.Receive(Buffer, 0, 1024, SocketFlags.None);
                                if (iResult > 0)
                                {
                                    iTotalResult += iResult;
                                    strCache.Append(code.GetString(Buffer, 0, iResult));
                                }
                            } while (iResult > 0);
                            s.Close();
                            // A server that connected but sent nothing does not stop the loop, so
                            // the next server is tried.
                            if (iTotalResult > 0)
                            {
                                Debug.Print(serverIp + "=>" + ipAddress);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string strError = ex.Message;
                    }
                }
                if (strCache.Length > 0)
                {
                    // The reply is split on single spaces, and fields 1 and 2 are joined as date
                    // and time text. A reply with fewer than three fields throws, and the outer
                    // catch then returns local time.
                    string[] strResp = strCache.ToString().Split(' ');
                    TimeSpan ts = DateTime.Now - ndtNetDateTime;
                    // Subtracting the negative elapsed time adds the time spent querying. For
                    // example, a parsed 12:00:00 with 2 s elapsed gives 12:00:02.
                    ndtNetDateTime = Convert.ToDateTime(strResp[1] + " " + strResp[2]).Subtract(-ts);
                }
            }
            catch { }

            return ndtNetDateTime;
        }

        /// <summary>
        /// Gets the date date time.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        public static String GetDateTimeFormat(DateTimeFormat format)
        {
            string strResult = string.Empty;

            string strCurrLang = "zh-CN";
            // The language name comes from LanguageInterface and replaces the "zh-CN" initializer.
            strCurrLang = LanguageInterface.Instance().CurrentLanguage.LangName;
            // "zh-CN" and every other "zh" language currently get the same Chinese patterns. All
            // other languages get dash-separated patterns.
            if (strCurrLang == "zh-CN")
            {
                switch (format)
                {
                    case DateTimeFormat.YearMonthDay:
                        strResult = "yyyy年MM月dd天";
                        break;
                    case DateTimeFormat.YearMonthDayHourMinute:
                        strResult = "yyyy年MM月dd天HH:mm";
                        break;
                    case DateTimeFormat.YearMonthDayHourMinuteSecond:
                        strResult = "yyyy年MM月dd天 HH:mm:ss";
                        break;
                }
            }
            else if (strCurrLang.StartsWith("zh"))
            {
                switch (format)
                {
                    case DateTimeFormat.YearMonthDay:
                        strResult = "yyyy年MM月dd天";
                        break;
                    case DateTimeFormat.YearMonthDayHourMinute:
                        strResult = "yyyy年MM月dd天HH:mm";
                        break;
                    case DateTimeFormat.YearMonthDayHourMinuteSecond:
                        strResult = "yyyy年MM月dd天 HH:mm:ss";
                        break;
                }
            }
            else
            {
                // Non-Chinese languages get ISO-style patterns, e.g. YearMonthDay gives
                // "yyyy-MM-dd".
                switch (format)
                {
                    case DateTimeFormat.YearMonthDay:
                        strResult = "yyyy-MM-dd";
                        break;
                    case DateTimeFormat.YearMonthDayHourMinute:
                        strResult = "yyyy-MM-dd HH:mm";
                        break;
                    case DateTimeFormat.YearMonthDayHourMinuteSecond:
                        strResult = "yyyy-MM-dd HH:mm:ss";
                        break;
                }
            }

            // A format value no branch handles falls back to the full date-time pattern. Each
            // branch handles that value, so the recursion stops after one level.
            if (string.IsNullOrEmpty(strResult))
            {
                strResult = GetDateTimeFormat(DateTimeFormat.YearMonthDayHourMinuteSecond);
            }

            return strResult;
        }


        /// <summary>
        /// Pointfs to buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns></returns>
        public static CGPoint[] BufferToPointF(byte[] buffer)
        {
            // The buffer must be a multiple of 8 bytes. Null or any other length returns null,
            // while an empty array gives an empty result.
            if ((buffer != null) && ((buffer.Length % 8) == 0))
            {
                // Every 8 bytes become one point, e.g. a 16-byte buffer gives two points.
                CGPoint[] res = new CGPoint[buffer.Length / 8];
                for (int i = 0, j = 0; i < buffer.Length; i += 8)
                {
                    // X and Y are two consecutive 4-byte floats in machine byte order, as
                    // BitConverter reads them.
                    res[j++] = new CGPoint(BitConverter.ToSingle(buffer, i), BitConverter.ToSingle(buffer, i + 4));
                }
                return res;
            }

            return null;
        }

        /// <summary>
        /// Pointfs to buffer.
        /// </summary>
        /// <param name="pointFs">The point fs.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public static byte[] PointFToBuffer(CGPoint[] pointFs, int length)
        {
            // Inverse of BufferToPointF: 8 bytes per point. length must not exceed pointFs.Length,
            // or indexing throws.
            byte[] buffer = new byte[length * 8];
            int offset = 0;
            for (int i = 0; i < length; i++)
            {
                BitConverter.GetBytes((float)pointFs[i].X).CopyTo(buffer, offset);
                // SizeOf(Single) is 4, so the offset moves 8 bytes per point and the layout
                // matches BufferToPointF.
                offset += System.Runtime.InteropServices.Marshal.SizeOf(typeof(Single));
                BitConverter.GetBytes((float)pointFs[i].Y).CopyTo(buffer, offset);
                offset += System.Runtime.InteropServices.Marshal.SizeOf(typeof(Single));
            }
            return buffer;
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="file"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string file)
        {
            // Reads without DES, so only the byte shift is undone.
            return Deserialize<T>(file, null, null);
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strFile"></param>
        /// <param name="arrKey"></param>
        /// <param name="arrIV"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string strFile, byte[] arrKey, byte[] arrIV)
        {
            T t = default(T);
            try
            {
                // A missing file returns default(T) without logging. Read errors are logged and
                // also give default(T).
                if (File.Exists(strFile))
                {
                    t = Deserialize<T>(File.ReadAllBytes(strFile), arrKey, arrIV);
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "Deserialize");
            }

            return t;
        }

        public static T Deserialize<T>(byte[] arrData, byte[] arrKey, byte[] arrIV)
        {
            T t = default(T);
            try
            {
                // Null or empty input gives default(T).
                if (arrData != null && arrData.Length > 0)
                {
                    // Undoes Serialize's +1 shift in place: each byte goes down by one and 0 wraps
                    // to 0xFF. The caller's array is modified.
                    for (int j = 0; j <= arrData.Length - 1; j++)
                    {
                        if (arrData[j] == 0)
                        {
                            arrData[j] = 0xff;
                        }
                        else
                        {
                            arrData[j]--;
                        }
                    }
                    // Decrypts only when both key and IV are given, and only after the shift is
                    // undone, the reverse of Serialize. An empty decrypt result gives default(T).
                    if (arrKey != null && arrIV != null)
                    {
                        byte[] arrRes = DecryptDES(arrData, arrKey, arrIV);
                        if (arrRes == null || arrRes.Length == 0)
                        {
                            return t;
                        }
                        arrData = arrRes;
                    }

                    MemoryStream stream = new MemoryStream(arrData);
                    // Uses BinaryFormatter. If the stored object is not a T, the cast throws and
                    // is logged, and default(T) is returned.
                    IFormatter formatter = new BinaryFormatter();
                    t = (T)(formatter.Deserialize(stream));
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "Deserialize");
            }

            return t;
        }

        /// <summary>
        /// 序列化到文件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="file"></param>
        /// <param name="tObj"></param>
        /// <returns></returns>
        public static bool Serialize<T>(string file, T tObj)
        {
            // Writes without DES, so only the byte shift is applied.
            return Serialize(file, tObj, null, null);
        }

        /// <summary>
        /// 序列化到文件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strFile"></param>
        /// <param name="tObj"></param>
        /// <param name="arrKey"></param>
        /// <param name="arrIV"></param>
        /// <returns></returns>
        public static bool Serialize<T>(string strFile, T tObj, byte[] arrKey, byte[] arrIV)
        {
            bool blnRes = false;
            try
            {
                // Serialization, optional encryption and the byte shift all happen in the byte
                // overload.
                byte[] arrData = Serialize(tObj, arrKey, arrIV);
                if (arrData != null && arrData.Length > 0)
                {
                    File.WriteAllBytes(strFile, arrData);
                    blnRes = true;
                }
                else
                {
                    // An empty or failed result deletes any existing file, so stale data isn't
                    // left behind. The method then returns false.
                    if (File.Exists(strFile))
                    {
                        File.Delete(strFile);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "Serialize");
            }
            return blnRes;
        }

        public static byte[] Serialize<T>(T tObj, byte[] arrKey, byte[] arrIV)
        {
            byte[] arrData = null;
            try
            {
                // The object's type must be serializable. Otherwise Serialize throws, the error is
                // logged and null is returned.
                BinaryFormatter objData = new BinaryFormatter();
                MemoryStream ms = new MemoryStream();
                objData.Serialize(ms, tObj);
                arrData = ms.ToArray();
                if (arrData != null && arrData.Length > 0)
                {
                    // Encrypts only when both key and IV are given. A failed encryption returns
                    // null rather than the plain bytes.
                    if (arrKey != null && arrIV != null)
                    {
                        byte[] arrRes = EncryptDES(arrData, arrKey, arrIV);
                        if (arrRes == null || arrRes.Length == 0)
                        {
                            arrData = null;
                            return arrData;
                        }
                        arrData = arrRes;
                    }

                    // Shifts every byte up by one and wraps 0xFF to 0, e.g. [0x00,0xFF,0x41]
                    // becomes [0x01,0x00,0x42]. Deserialize reverses this.
                    for (int j = 0; j <= arrData.Length - 1; j++)
                    {
                        if (arrData[j] == 0xff)
                        {
                            arrData[j] = 0;
                        }
                        else
                        {
                            arrData[j]++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "Serialize");
            }

            return arrData;
        }

        /// <summary>
        /// 将所有非ASCII部分都Unicode化。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertToAsciiString(string value)
        {

            // Characters up to 127 are copied as they are, and every other character is written as
            // an escape sequence.
            StringBuilder content = new StringBuilder();
            string tcontent = value;
            for (int i = 0; i < tcontent.Length; i++)
            {
                char p = tcontent[i];
                // The test is on the UTF-16 code unit, so each half of a surrogate pair is escaped
                // separately.
                if (p > 127)
                {
                    // The escape is "&#" plus the code in five decimal digits with no closing ';'.
                    // For example 233 becomes "&#00233" and 20013 becomes "&#20013"; the PadLeft
                    // call adds nothing to five-digit text.
                    string nnr = "&#" + ((int)p).ToString("00000").PadLeft(2, '0');
                    content.Append(nnr);
                }
                else
                {
                    content.Append(p);
                }
            }
            return content.ToString();
        }

        /// <summary>
        /// 将字符串还原成未编码的状态。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertFromAsciiString(string value)
        {
            Dictionary<string, string> unicodestrings = new Dictionary<string, string>();
            // Matches "&#" followed by decimal digits and a ';', capturing the digits as "name".
            Regex r = new Regex("\\&#(?<name>[0-9]*?);");
            for (int i = 0; i >= 0; )
            {
                // Each search starts at the match position plus the length of the digits, which
                // moves past the previous match start.
                Match m = r.Match(value, i);
                if (m.Success)
                {
                    string name = m.Groups["name"].Value;
                    i = m.Index + name.Length;
                    // Each distinct digit string is parsed as a decimal UTF-16 code and stored
                    // once, so repeated escapes are decoded only once.
                    unicodestrings[name] = ((char)int.Parse(name, System.Globalization.NumberStyles.Integer)).ToString();
                }
                else
                {
                    break;
                }
            }
            foreach (KeyValuePair<string, string> pair in unicodestrings)
            {
                // Every occurrence of "&#" plus digits is replaced with the decoded character. Any
                // text after the digits stays where it was.
                value = value.Replace("&#" + pair.Key, pair.Value);
            }
            return value;
        }

        /// <summary>
        /// Replace windows illegal name
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static string ReplaceWinIllegalName(string strName)
        {
            // Null or empty gives "".
            if (string.IsNullOrEmpty(strName))
            {
                return string.Empty;
            }

            // Only '/' and ':' become '_', e.g. "AC/DC: Live" becomes "AC_DC_ Live". Other
            // characters are kept.
            strName = strName.Replace(@"/", "_").Replace(@":", "_");
            return strName;
        }

        public static string ReplaceWinIllegalPath(string strPath)
        {
            if (string.IsNullOrEmpty(strPath))
            {
                return string.Empty;
            }

            // Splits on the platform separator and drops empty segments, so repeated separators
            // collapse.
            string[] arrFolder = strPath.Split(new char[] { System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            // The loop starts at 1, so the first segment is never cleaned.
            for (int i = 1; i < arrFolder.Length; i++)
            {
                arrFolder[i] = ReplaceWinIllegalName(arrFolder[i]);
            }

            // The result always starts with "/", even for a relative input. For example "x/a:b"
            // becomes "/x/a_b".
            return "/" + string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), arrFolder);
        }

        /// <summary>
        /// 获取目录名
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetDirectoryName(string strPath)
        {
            // Returns the last path segment, cleaned. Null or empty gives "".
            if (string.IsNullOrEmpty(strPath)) return string.Empty;
            string strFolderName = string.Empty;
            try
            {
                // Trailing separators are removed first, so "/a/b/" gives "b". A path made only of
                // separators gives "".
                strPath = strPath.TrimEnd(System.IO.Path.DirectorySeparatorChar);

                int nIndex = strPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                // With no separator, nIndex is -1 and the whole string is returned cleaned.
                if (nIndex < (strPath.Length - 1))
                {
                    strFolderName = strPath.Substring(nIndex + 1, strPath.Length - (nIndex + 1));
                    strFolderName = ReplaceWinIllegalName(strFolderName);
                }
            }
            catch { }
            return strFolderName;
        }

        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetFileName(string strPath)
        {
            // Unlike GetDirectoryName, trailing separators are not trimmed, so "/a/b/" gives "".
            if (string.IsNullOrEmpty(strPath)) return string.Empty;
            string strFileName = string.Empty;
            try
            {
                int nIndex = strPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                // Example: "/music/song.mp3" gives "song.mp3", and "song.mp3" with no separator
                // gives the whole string.
                if (nIndex < (strPath.Length - 1))
                {
                    strFileName = strPath.Substring(nIndex + 1, strPath.Length - (nIndex + 1));
                    strFileName = ReplaceWinIllegalName(strFileName);
                }
            }
            catch { }
            return strFileName;
        }

        /// <summary>
        /// 获取文件扩展名(包含符号.)
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetExtension(string strPath)
        {
            // Returns the extension including the dot. It is not cleaned.
            if (string.IsNullOrEmpty(strPath)) return string.Empty;
            string strExt = string.Empty;
            try
            {
                int nIndex = strPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                if (nIndex < (strPath.Length - 1))
                {
                    int iDot = strPath.LastIndexOf('.');
                    // The dot must come after the last separator, so "/a.b/c" gives "" and
                    // "/a/c.tar.gz" gives ".gz".
                    if (iDot > nIndex)
                    {
                        strExt = strPath.Substring(iDot, strPath.Length - iDot);
                    }
                }
            }
            catch { }
            return strExt;
        }

        /// <summary>
        /// 获取文件名（不包括目录及扩展名）
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetFileNameWithoutExtension(string strPath)
        {
            // Returns the cleaned name between the last separator and the last dot.
            if (string.IsNullOrEmpty(strPath)) return string.Empty;
            string strFileName = string.Empty;
            try
            {
                int nIndex = strPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                if (nIndex < (strPath.Length - 1))
                {
                    // With no dot after the last separator, the result is "", e.g. "/a/README"
                    // gives "" while "/a/song.mp3" gives "song".
                    int iDot = strPath.LastIndexOf('.');
                    if (iDot > nIndex)
                    {
                        strFileName = strPath.Substring(nIndex + 1, iDot - (nIndex + 1));
                        strFileName = ReplaceWinIllegalName(strFileName);
                    }
                }
            }
            catch { }
            return strFileName;
        }

        /// <summary>
        /// 格式化成：Hour:Minute:Second格式
        /// </summary>
        /// <param name="timeSeconds"></param>
        /// <returns></returns>
        public static string FormatTime(int timeSeconds)
        {
            // Hours are shown only when non-zero, minutes are never padded, and seconds get two
            // digits, e.g. 3725 gives "1:2:05" and 65 gives "1:05".
            string strTime = string.Empty;
            //Hour
            int iHour = timeSeconds / 3600;
            int iMin = (timeSeconds - (iHour * 3600)) / 60;
            int iSecond = timeSeconds - (iHour * 3600) - iMin * 60;
            if (iHour > 0)
            {
                strTime += iHour + ":";
            }
            // The padding test checks only the digit count, so negative input such as -5 gives
            // "0:-5".
            strTime = strTime + iMin + ":" + ((iSecond.ToString().Length == 1) ? "0" : "") + iSecond;

            return strTime;
        }

        /// <summary>
        ///  获取文件的MD5值（Base64字符串）
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static string GetMd5Base64FromFile(string filePath)
        {
            // Base64 of the file's MD5. A missing file or a read error gives "".
            string strRes = string.Empty;
            byte[] arrRes = GetMd5ArrayFormFile(filePath);
            if (arrRes != null)
            {
                strRes = Convert.ToBase64String(arrRes);
            }

            return strRes;
        }

        /// <summary>
        /// 根据Buffer计算出MD5值
        /// </summary>
        /// <param name="arrData"></param>
        /// <returns></returns>
        public static string GetMd5Base64(byte[] arrData)
        {
            string strRes = string.Empty;
            byte[] arrRes = GetMd5Array(arrData);
            if (arrRes != null)
            {
                strRes = Convert.ToBase64String(arrRes);
            }
            return strRes;
        }

        /// <summary>
        /// 获取文件的MD5值
        /// </summary>
        /// <param name="filePath">The FilePath.</param>
        /// <returns></returns>
        public static string GetMd5HexFromFile(string filePath)
        {
            string strRes = string.Empty;
            byte[] arrRes = GetMd5ArrayFormFile(filePath);
            if (arrRes != null)
            {
                strRes = ToHexString(arrRes);
            }
            return strRes;
        }

        /// <summary>
        /// 获取文件的MD5
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static byte[] GetMd5ArrayFormFile(string filePath)
        {
            byte[] md5Buffer = null;
            // Null is returned for an empty path, a missing file or a read error.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                string strMd5 = string.Empty;
                try
                {
                    // Opened read-only with FileShare.Read, so a file other processes are only
                    // reading can still be hashed.
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        md5Buffer = new MD5CryptoServiceProvider().ComputeHash(fs);
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex.ToString(), "GetMd5ArrayFormFile");
                }
            }

            return md5Buffer;
        }

        public static byte[] GetMd5Array(string text)
        {
            return GetMd5Array(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// A null input makes ComputeHash throw. The catch turns that into null, which GetMd5Hex
        /// then renders as "".
        /// </summary>
        public static byte[] GetMd5Array(byte[] arrData)
        {
            byte[] arrRes = null;
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                arrRes = md5.ComputeHash(arrData);
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "GetMd5Array");
            }
            return arrRes;
        }

        public static string GetMd5Hex(string text)
        {
            return GetMd5Hex(Encoding.UTF8.GetBytes(text));
        }

        public static string GetMd5Hex(byte[] buffer)
        {
            // ToHexString gives lowercase hex and turns null into "", so a hashing failure comes
            // back as an empty string.
            return ToHexString(GetMd5Array(buffer));
        }

        public static byte[] GetSha1Array(string text)
        {
            return GetSha1Array(Encoding.UTF8.GetBytes(text));
        }

        public static byte[] GetSha1Array(byte[] buffer)
        {
            // Unlike the MD5 helpers there is no try/catch here, so a null buffer throws to the
            // caller.
            HashAlgorithm sha1 = new SHA1CryptoServiceProvider();
            byte[] sha1Data = sha1.ComputeHash(buffer);
            sha1.Clear();
            return sha1Data;
        }

        /// <summary>
        /// Lowercase hex of the file's SHA-1. A missing file gives "".
        /// </summary>
        public static string GetSha1HexFromFile(string filePath)
        {
            byte[] arrBuffer = GetSha1ArrayFromFile(filePath);
            if (arrBuffer == null)
            {
                return string.Empty;
            }

            return ToHexString(arrBuffer);
        }

        public static byte[] GetSha1ArrayFromFile(string filePath)
        {
            byte[] sha1Buffer = null;
            // A missing file returns null. Open or read errors are not caught here.
            if (File.Exists(filePath))
            {
                FileStream fsMedia = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                sha1Buffer = new SHA1CryptoServiceProvider().ComputeHash(fsMedia);
                fsMedia.Close();
            }

            return sha1Buffer;
        }

        public static string GetSha1Hex(string text)
        {
            return GetSha1Hex(Encoding.UTF8.GetBytes(text));
        }

        public static string GetSha1Hex(byte[] buffer)
        {
            return ToHexString(GetSha1Array(buffer));
        }

        public static byte[] GetSha256Array(string text)
        {
            return GetSha256Array(Encoding.UTF8.GetBytes(text));
        }

        public static byte[] GetSha256Array(byte[] buffer)
        {
            // SHA-256 counterpart of GetSha1Array. Exceptions also reach the caller.
            HashAlgorithm sha256 = new SHA256CryptoServiceProvider();
            byte[] sha256Data = sha256.ComputeHash(buffer);
            sha256.Clear();
            return sha256Data;
        }

        public static string GetSha256HexFromFile(string filePath)
        {
            byte[] arrBuffer = GetSha256ArrayFromFile(filePath);
            if (arrBuffer == null)
            {
                return string.Empty;
            }

            return ToHexString(arrBuffer);
        }

        public static byte[] GetSha256ArrayFromFile(string filePath)
        {
            byte[] sha256Buffer = null;
            if (File.Exists(filePath))
            {
                FileStream fsMedia = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                sha256Buffer = new SHA256CryptoServiceProvider().ComputeHash(fsMedia);
                fsMedia.Close();
            }

            return sha256Buffer;
        }

        public static string GetSha256Hex(string text)
        {
            return GetSha256Hex(Encoding.UTF8.GetBytes(text));
        }

        public static string GetSha256Hex(byte[] buffer)
        {
            return ToHexString(GetSha256Array(buffer));
        }

        /// <summary>
        /// 根据键值从服务器端获取指定Value
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static string GetValueByKeyFromServer(string strKey)
        {
            // Reads the [setting] section of the server config ini file.
            return IniClass.GetIniSectionKey("setting", strKey, Folder.ConfigServerIniFile, 0);
        }

        /// <summary>
        /// 根据键值从本地中指定的文件中获取对应key的Value,并转换为bool 开关
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static bool GetValueByKeyFromLocalAsBoolean(string strKey)
        {
            // Only "on" counts as true, in any letter case. A missing key, "1" or "true" are all
            // false.
            return string.Compare(GetValueByKeyFromLocal(strKey, string.Empty), "on", true) == 0;
        }

        /// <summary>
        /// 根据键值从本地指定的文件中获取对应key的Value
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns>获取的JSON值</returns>
        public static string GetValueByKeyFromLocal(string strKey)
        {
            return GetValueByKeyFromLocal(strKey, string.Empty);
        }

        /// <summary>
        /// Gets the local value by key.
        /// </summary>
        /// <param name="strKey">The STR key.</param>
        /// <param name="fileName">The iniFile.</param>
        /// <returns></returns>
        public static string GetValueByKeyFromLocal(string strKey, string fileName)
        {
            // With no file name given, config.ini in the app folder is read.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "config.ini";
            }

            // The ini path is always relative to the app folder, so passing a full path in
            // fileName has no special effect.
            string strIniFilePath = Path.Combine(Folder.AppFolder, fileName);
            return IniClass.GetIniSectionKey("setting", strKey, strIniFilePath, 0);
        }

        /// <summary>
        /// 根据键值对在本地指定的ini文件做修改
        /// </summary>
        /// <param name="strKey">键</param>
        /// <param name="value">值</param>
        public static void SetValueByKeyLocal(string strKey, string value)
        {
            SetValueByKeyLocal(strKey, value, string.Empty);
        }

        /// <summary>
        /// Sets the value by key local.
        /// </summary>
        /// <param name="strKey">The STR key.</param>
        /// <param name="value">The value.</param>
        /// <param name="fileName">Name of the iniFile.</param>
        public static void SetValueByKeyLocal(string strKey, string value, string fileName)
        {
            // Writes to the [setting] section of the same file GetValueByKeyFromLocal reads, with
            // config.ini as the default.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "config.ini";
            }

            string strIniFilePath = Path.Combine(Folder.AppFolder, fileName);
            IniClass.SetIniSectionKey("setting", strKey, value, strIniFilePath);
        }

        /// <summary>
        /// 根据键获得Value
        /// 先读取本地配置文件,如果不存在，再从服务器中获取。
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns></returns>
        static public string GetValueByKey(string strKey)
        {
            return GetValueByKey(strKey, string.Empty);
        }

        /// <summary>
        /// Gets the value by key.
        /// </summary>
        /// <param name="strKey">The STR key.</param>
        /// <param name="iniFileName">Name of the ini file.</param>
        /// <returns></returns>
        static public string GetValueByKey(string strKey, string iniFileName)
        {
            string strValue = string.Empty;

            // The server ini is checked first. The local file is consulted only when the server
            // value is empty.
            strValue = GetValueByKeyFromServer(strKey);
            if (string.IsNullOrEmpty(strValue))
            {
                strValue = GetValueByKeyFromLocal(strKey, iniFileName);
            }

            // Each lookup logs the key and value through Log, which writes to a file only when
            // file logging is on.
            Log(strKey + ":" + strValue);
            return strValue;
        }

        public static T GetValue<T>(object dbData, T defaltValue)
        {
            T result = defaltValue;
            try
            {
                // Null and DBNull both give the default. Other values go through
                // Convert.ChangeType.
                if (dbData != null && !(dbData is DBNull))
                {
                    // Conversion failures are swallowed, e.g. "abc" to int returns defaltValue,
                    // while "42" to int gives 42.
                    result = (T)Convert.ChangeType(dbData, typeof(T));
                }
                else
                {
                    result = defaltValue;
                }
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// 产生一个32位GUID
        /// </summary>
        /// <returns></returns>
        public static string GenerateGuid()
        {
            // Uses the standard "D" format, 36 characters including hyphens.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 图片转换
        /// </summary>
        /// <param name="imgFile"></param>
        /// <returns></returns>
        public static NSImage ImageFromFile(String imgFile)
        {
            return ImageFromFile(imgFile, false);
        }

        /// <summary>
        /// 图片转换
        /// </summary>
        /// <param name="imgFile"></param>
        /// <param name="blnDisposeMemoryStream"></param>
        /// <returns></returns>
        public static NSImage ImageFromFile(String imgFile, bool blnDisposeMemoryStream)
        {
            // Image loading is delegated to Utility.GetImageFormFile, which also decides what the
            // memory-stream flag does.
            return Utility.GetImageFormFile(imgFile, blnDisposeMemoryStream);
        }

        /// <summary>
        /// 读取XML
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <returns></returns>
        public static System.Xml.XmlDocument XmlLoader(String xmlFile)
        {
            // Always returns a document object. On failure it has no content, since both errors
            // are only logged.
            System.Xml.XmlDocument objDoc = new System.Xml.XmlDocument();
            XmlReader objXmlReader = null;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // With no resolver, external DTDs and entities are not fetched while loading.
                settings.XmlResolver = null;                 //这一步是必须的，防止加载dtd时发生错误
                // Turns off character checking, so invalid XML characters in the file don't stop
                // the load.
                settings.CheckCharacters = false;
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;
                settings.ValidationType = ValidationType.None;

                // On a first failure the error is logged and one more load is attempted. A second
                // failure falls to the outer catch.
                try
                {
                    objXmlReader = XmlReader.Create(xmlFile, settings);
                    objDoc.Load(objXmlReader);
                }
                catch (Exception ex)
                {
                    LogException(xmlFile + "\r\n" + ex.ToString(), "XmlLoader.Retry");

                    //担心是文件名过长或被锁定
                    string strNewXmlFile = Folder.GetTempFilePath();
                    File.Copy(xmlFile, strNewXmlFile, true);
                    if (objXmlReader == null)
                    {
                        objXmlReader = XmlReader.Create(xmlFile, settings);
                    }

                    objDoc.Load(objXmlReader);
                }

            }
            catch (Exception ex)
            {
                // Outer failures are logged with the file path, and the document is returned as it
                // is.
                LogException(xmlFile + "\r\n" + ex.ToString(), "XmlLoader");
            }

            // The reader is closed whether or not loading worked.
            if (objXmlReader != null)
                objXmlReader.Close();

            return objDoc;
        }

        /// <summary>
        /// 替换Xml里面的注入字符串
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static string XmlReplace(string strValue)
        {
            // "&" is replaced first so the entities added after it aren't escaped a second time.
            return strValue.Replace("&", "&amp")
                   .Replace("<", "&lt;")
                   .Replace(">", "&gt;")
                   .Replace("\"", "&quot;")
                   .Replace("'", "&apos;");
        }

        /// <summary>
        /// Xmls the restore.
        /// </summary>
        /// <param name="strValue">The STR value.</param>
        /// <returns></returns>
        public static string XmlRestore(string strValue)
        {
            // The ampersand is restored last, so escaped text round-trips. For example "&lt;" goes
            // to "&amplt;" through XmlReplace and comes back as "&lt;".
            return strValue.Replace("&apos;", "'")
                    .Replace("&quot;", "\"")
                    .Replace("&gt;", ">")
                    .Replace("&lt;", "<")
                    .Replace("&amp", "&");
        }

        public static void OpenExplorer(string path)
        {
            // An existing file is revealed and selected through NSWorkspace.
            if (File.Exists(path))
            {
                NSWorkspace.SharedWorkspace.SelectFile(path, string.Empty);
            }
            else
            {
                try
                {
                    // Anything else, such as a folder or a URL, is passed to Process.Start. Errors
                    // are logged.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path));
                }
                catch (Exception ex)
                {
                    Utility.LogException(path + "\r\n" + ex.ToString(), "OpenExplorer");
                }
            }
        }

        /// <summary>
        /// 打开Url
        /// </summary>
        /// <param name="strUrl"></param>
        public static void OpenUrl(string strUrl)
        {
            try
            {
                // Empty URLs are ignored, and every exception, including one from building the
                // NSUrl, is swallowed.
                if (string.IsNullOrEmpty(strUrl)) return;
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(strUrl));
            }
            catch { }
        }

        public static void OpenFile(string filePath)
        {
            try
            {
                // For a missing file, the containing folder is opened if it exists, and then the
                // method returns without starting anything.
                if (!File.Exists(filePath))
                {
                    string sDir = Path.GetDirectoryName(filePath);
                    if (Directory.Exists(sDir))
                    {
                        Common.OpenExplorer(sDir);
                    }
                    return;
                }
                Process p = new Process();
                p.StartInfo.FileName = filePath;
                p.Start();
            }
            catch (System.ComponentModel.Win32Exception exp)
            {
                LogException(filePath + "\r\n" + exp.ToString());
                // A Win32Exception means nothing could start the path, so it is retried as a URL.
                Common.OpenUrl(filePath);
            }
            catch (Exception exp)
            {
                LogException(filePath + "\r\n" + exp.ToString());
            }
        }

        public static bool SendPing(string ip)
        {
            bool blnRes = false;
            try
            {
                // Text that is not an IP address makes Parse throw. The error is logged and false
                // is returned.
                System.Net.IPAddress myIpAddress = System.Net.IPAddress.Parse(ip);
                System.Net.NetworkInformation.Ping myPingSender = new System.Net.NetworkInformation.Ping();
                // Sends one ping with a one-second timeout.
                System.Net.NetworkInformation.PingReply myPingResult = myPingSender.Send(myIpAddress, 1000);
                myPingSender.Dispose();
                if (myPingResult != null && myPingResult.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    blnRes = true;
                }
                else
                {
                    // If the ping gets no success status, the output of "arp -a" is searched for
                    // the IP text instead.
                    string arp = Common.ProcessStartUntilFinish("arp", false, Encoding.Default, "-a");
                    if (arp.Contains(ip))
                        blnRes = true;
                }
            }
            catch (Exception exp)
            {
                LogException(exp, "SendPing");
            }

            return blnRes;
        }

        public static void ProcessStart(string path, params string[] arrArgs)
        {
            ProcessStart(path, false, arrArgs);
        }

        public static void ProcessStart(string path, bool showWindow, params string[] arrArgs)
        {
        }

        public static string ProcessStartUntilFinish(string path, bool showWindow,
            params string[] arrArgs)
        {
            // Shortcut that uses UTF-8 decoding and a timeout of 0.
            return Common.ProcessStartUntilFinish(path, showWindow, Encoding.UTF8, 0, arrArgs);
        }

        public static string ProcessStartUntilFinish(string path, bool showWindow, int timeoutSecond,
            params string[] arrArgs)
        {
            return Common.ProcessStartUntilFinish(path, showWindow, Encoding.UTF8, timeoutSecond, arrArgs);
        }
        public static string ProcessStartUntilFinish(string path, bool showWindow, Encoding encode,
            params string[] arrArgs)
        {
            return Common.ProcessStartUntilFinish(path, showWindow, encode, 0, arrArgs);
        }
        public static string ProcessStartUntilFinish(string path, bool showWindow, Encoding encode, int timeoutSecond,
            params string[] arrArgs)
        {

            StringBuilder strError = new StringBuilder();
            return strError.ToString();
        }

        /// <summary>
        /// 获取进程通过端口
        /// </summary>
        /// <param name="port">端口号</param>
        /// <param name="excludeName">排除进程名</param>
        /// <returns></returns>
        public static List<Process> GetProcessByPort(int port, string excludeName)
        {
            List<Process> lstProcess = new List<Process>();

            try
            {
                // The netstat output is split into lines, and both CRLF and LF line endings are
                // handled.
                string[] arrLines = Common.ProcessStartUntilFinish("netstat", false, Encoding.Default, "-ano").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                string strPort = string.Format(":{0}", port);

                if (!string.IsNullOrEmpty(excludeName))
                {
                    // The extension is removed so it can be compared with Process.ProcessName,
                    // which has none, e.g. "app.exe" becomes "app".
                    excludeName = Path.GetFileNameWithoutExtension(excludeName);
                }

                List<int> lstProcessId = new List<int>();
                foreach (string strLine in arrLines)
                {
                    if (strLine.Contains(strPort))
                    {
                        // Columns are split on spaces and tabs. The fifth column, index 4, is read
                        // as the process id, and shorter lines are skipped.
                        string[] arrItems = strLine.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                        if (arrItems.Length >= 5)
                        {
                            // GetInteger keeps only numeric characters, and anything it can't
                            // parse gives 0, which is rejected below.
                            int id = Common.GetInteger(arrItems[4]);
                            if (id > 0)
                            {
                                lstProcessId.Add(id);
                            }
                        }
                    }
                }

                // The returned Process objects come from GetProcesses, and the caller is
                // responsible for disposing them.
                foreach (Process p in Process.GetProcesses())
                {
                    if (lstProcessId.Contains(p.Id))
                    {
                        if (string.IsNullOrEmpty(excludeName) || p.ProcessName != excludeName)
                        {
                            lstProcess.Add(p);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "GetProcessByPort");
            }

            return lstProcess;
        }
        #region 加密解密

        public static string EncryptDESLogin(string encryptString, string pKey, string iKey)
        {
            try
            {
                // The key is the first 8 characters after padding with spaces, e.g. "abc" becomes
                // "abc     ". Characters that encode to more than one UTF-8 byte make the key too
                // long, and DES then throws.
                byte[] rgbKey = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));
                // The IV is the whole of iKey in UTF-8 and must be exactly 8 bytes. Any other
                // length throws and goes to the catch.
                byte[] rgbIV = Encoding.UTF8.GetBytes(iKey);
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream,
                    dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the PKCS7-padded last block before the stream is read, so
                // 10 input bytes come out as 16.
                cStream.FlushFinalBlock();
                byte[] outBytes = mStream.ToArray();
                StringBuilder ret = new StringBuilder();
                // Each byte becomes two uppercase hex digits, so 16 cipher bytes give 32
                // characters.
                foreach (byte b in outBytes)
                {
                    ret.Append(b.ToString("X2"));
                }
                return ret.ToString();
            }
            catch
            {
                // Any failure returns the input unchanged instead of ciphertext.
                return encryptString;
            }
        }

        public static string DecryptDESLogin(string decryptString, string pKey, string iKey)
        {
            try
            {
                // Uses the same key and IV rules as EncryptDESLogin, so the pair round-trips.
                byte[] rgbKey = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));
                byte[] rgbIV = Encoding.UTF8.GetBytes(iKey);
                // Each pair of hex digits becomes one byte. For an odd-length input the last
                // Substring call throws, and the input is returned unchanged.
                byte[] inputByteArray = new byte[decryptString.Length / 2];
                for (int x = 0; x < decryptString.Length; x += 2)
                {
                    inputByteArray[x / 2] = (byte)Convert.ToInt32(decryptString.Substring(x, 2), 16);
                }
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream,
                    dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                // Bad hex, a wrong key or a padding error all return the input as it was.
                return decryptString;
            }
        }

        public static string EncryptDES(string encryptString, string pKey, string iKey)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));
                byte[] rgbIV = Encoding.UTF8.GetBytes(iKey);
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream,
                    dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                // Same cipher as EncryptDESLogin, but the output is Base64 instead of hex.
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                return encryptString;
            }
        }

        public static string DecryptDES(string decryptString, string pKey, string iKey)
        {
            // Empty input returns "" and a null input also returns "" at this point. Invalid
            // Base64 or a failed decrypt returns the input itself.
            if (string.IsNullOrEmpty(decryptString))
            {
                return string.Empty;
            }

            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));
                byte[] rgbIV = Encoding.UTF8.GetBytes(iKey);
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream,
                    dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return decryptString;
            }
        }

        /// <summary>
        /// 文件加密
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static bool DesCryptoFile(string path, string key, string IV)
        {
            return DesCryptoFile(path, key, IV, false);
        }

        public static bool DesCryptoFile(string path, string key, string IV, bool isDecrypt)
        {
            // The output goes to a temporary sibling file, path plus ".cotemp", which replaces the
            // original only when the whole run works.
            string sTempFile = ".cotemp";
            FileStream fsOut = null;
            FileStream fsIn = null;
            try
            {
                // Key and IV are raw UTF-8 bytes with no padding, so each has to be exactly 8
                // bytes for DES.
                byte[] bKey = System.Text.Encoding.UTF8.GetBytes(key);
                byte[] bIv = System.Text.Encoding.UTF8.GetBytes(IV);

                byte[] buffer = new byte[1024];

                //读取文件
                fsIn = File.OpenRead(path);
                //写入临时文件
                fsOut = File.OpenWrite(path + sTempFile);

                DESCryptoServiceProvider DEScryptopro = new DESCryptoServiceProvider();

                ICryptoTransform cryptor;

                // The same routine encrypts or decrypts. Only the transform changes.
                if (!isDecrypt)
                {
                    cryptor = DEScryptopro.CreateEncryptor(bKey, bIv);
                }
                else
                {
                    cryptor = DEScryptopro.CreateDecryptor(bKey, bIv);
                }

                CryptoStream encStream = new CryptoStream(fsOut, cryptor, CryptoStreamMode.Write);
                int bytesread = 0;
                // Copies in 1 KB chunks through the CryptoStream until the input position reaches
                // its length.
                while (fsIn.Position < fsIn.Length)
                {
                    bytesread = fsIn.Read(buffer, 0, buffer.Length);
                    encStream.Write(buffer, 0, bytesread);
                }
                encStream.Flush();
                // Closing the CryptoStream writes the final padded block and closes fsOut under
                // it.
                encStream.Close();
                fsIn.Close();
                fsOut.Close();
                // The original is deleted first and the temp file is then renamed into its place.
                File.Delete(path);
                File.Move(path + sTempFile, path);
                return true;
            }
            catch
            {
                // On failure the handles are closed and the temp file is removed, and false is
                // returned.
                if (fsIn != null)
                {
                    fsIn.Close();
                }
                if (fsOut != null)
                {
                    fsOut.Close();
                }
                if (File.Exists(path + sTempFile))
                {
                    File.Delete(path + sTempFile);
                }
                return false;
            }
        }
        #endregion

        #region DES
        public static byte[] EncryptDES(byte[] buffer)
        {
            // The built-in RgbKey bytes serve as both key and IV, with CBC mode and PKCS7 padding.
            return Common.EncryptDES(buffer, RgbKey, RgbKey, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
        }

        public static byte[] EncryptDES(byte[] buffer, byte[] rgbKey, byte[] rgbIV)
        {
            return Common.EncryptDES(buffer, rgbKey, rgbIV, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
        }

        public static byte[] EncryptDES(byte[] buffer, byte[] rgbKey, byte[] rgbIV, System.Security.Cryptography.CipherMode ciperMode)
        {
            return Common.EncryptDES(buffer, rgbKey, rgbIV, ciperMode, PaddingMode.PKCS7);
        }

        public static byte[] EncryptDES(byte[] buffer, byte[] rgbKey, byte[] rgbIV, System.Security.Cryptography.CipherMode ciperMode, System.Security.Cryptography.PaddingMode paddingMode)
        {
            byte[] arrEncrypt = null;
            // Missing or empty buffer, key or IV returns null without trying.
            if (buffer != null && buffer.Length > 0 && rgbKey != null && rgbKey.Length > 0 && rgbIV != null && rgbIV.Length > 0)
            {
                try
                {
                    DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                    // A key or IV that DES rejects, for example one not 8 bytes long, throws. The
                    // silent catch then returns null.
                    des.Key = rgbKey;
                    des.IV = rgbIV;
                    des.Mode = ciperMode;
                    des.Padding = paddingMode;

                    MemoryStream ms = new MemoryStream();
                    // Closing the CryptoStream flushes the last padded block, so ms.ToArray must
                    // come after cs.Close.
                    Stream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
                    cs.Write(buffer, 0, buffer.Length);
                    // With PaddingMode.None the input must be a multiple of 8 bytes, or the close
                    // throws and null is returned.
                    cs.Close();
                    arrEncrypt = ms.ToArray();
                    ms.Close();

                    // Clear releases the provider and its key material.
                    des.Clear();
                }
                catch
                {
                }
            }

            return arrEncrypt;
        }

        public static byte[] DecryptDES(byte[] buffer)
        {
            // Uses the same defaults as EncryptDES(byte[]), so the two round-trip.
            return Common.DecryptDES(buffer, RgbKey, RgbKey, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
        }

        public static byte[] DecryptDES(byte[] buffer, byte[] rgbKey, byte[] rgbIV)
        {
            return Common.DecryptDES(buffer, rgbKey, rgbIV, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
        }

        public static byte[] DecryptDES(byte[] buffer, byte[] rgbKey, byte[] rgbIV, System.Security.Cryptography.CipherMode ciperMode)
        {
            return Common.DecryptDES(buffer, rgbKey, rgbIV, ciperMode, PaddingMode.PKCS7);
        }

        public static byte[] DecryptDES(byte[] buffer, byte[] rgbKey, byte[] rgbIV, System.Security.Cryptography.CipherMode ciperMode, System.Security.Cryptography.PaddingMode paddingMode)
        {
            byte[] arrEncrypt = null;
            if (buffer != null && buffer.Length > 0 && rgbKey != null && rgbKey.Length > 0 && rgbIV != null && rgbIV.Length > 0)
            {
                try
                {
                    DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                    des.Key = rgbKey;
                    des.IV = rgbIV;
                    des.Mode = ciperMode;
                    des.Padding = paddingMode;

                    MemoryStream ms = new MemoryStream();
                    // A wrong key or IV usually fails the PKCS7 padding check on close. The silent
                    // catch then returns null.
                    Stream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
                    cs.Write(buffer, 0, buffer.Length);
                    cs.Close();
                    arrEncrypt = ms.ToArray();
                    ms.Close();

                    des.Clear();
                }
                catch
                {
                }
            }

            return arrEncrypt;
        }

        public static byte[] RgbKey
        {
            get
            {
                // Gives the UTF-8 bytes of RgbKeyString. DES needs exactly 8 bytes for them to
                // serve as key and IV; otherwise the byte helpers return null.
                return Encoding.UTF8.GetBytes(RgbKeyString);
            }
        }

        public static string RgbKeyString
        {
            get
            {
                return "YOUR_RGB_KEY";
            }
        }


        public static bool EncryptIPA(string strPath)
        {
            bool blnResult = false;
            try
            {
                // Opens the file read-write, since it is patched in place. Any exception,
                // including sharing errors, gives false.
                using (FileStream fs = new FileStream(strPath, FileMode.Open))
                {
                    blnResult = EncryptIPA(fs);
                }
            }
            catch
            {

            }

            return blnResult;
        }

        public static bool EncryptIPA(FileStream fs)
        {
            bool blnResult = false;
            try
            {
                long offset = 0L;
                // The second argument keeps the caller's stream open, so the seeks and writes
                // below still work after the archive is scanned.
                ZipFile zipFile = new ZipFile(fs, true);
                foreach (ZipEntry ze in zipFile)
                {
                    // Takes the first entry whose name ends with the metadata plist name and notes
                    // where its local header starts.
                    if (ze.Name.EndsWith("/iTunesMetadata.plist", StringComparison.OrdinalIgnoreCase))
                    {
                        offset = ze.Offset;
                        break;
                    }
                }

                //文件：iTunesMetadata.plist
                if (offset > 0)
                {
                    // Offset 0 counts as not found, so an entry stored at the very start of the
                    // archive is not encrypted.
                    fs.Seek(offset, SeekOrigin.Begin);
                    // Checks the ZIP local file header signature "PK\x03\x04" before trusting the
                    // offset.
                    if (fs.ReadByte() == 'P' && fs.ReadByte() == 'K' && fs.ReadByte() == 0x03 && fs.ReadByte() == 0x04)
                    {
                        byte[] arrUncompressedSize = new byte[4];
                        byte[] arrFileNameLength = new byte[2];
                        byte[] arrExtraFieldLength = new byte[2];
                        // After the signature come 14 bytes: version, flags, method, time, date
                        // and CRC. The 4-byte read that follows is the compressed-size field, and
                        // the 4 bytes skipped after it are the uncompressed size.
                        fs.Seek(14, SeekOrigin.Current);    //压缩标记,算法1,算法2，文件修改时间，文件修改日期，crc-32校验码
                        fs.Read(arrUncompressedSize, 0, arrUncompressedSize.Length); //压缩后的大小
                        fs.Seek(4, SeekOrigin.Current);     //未压缩的大小
                        fs.Read(arrFileNameLength, 0, arrFileNameLength.Length);  //文件名长度
                        fs.Read(arrExtraFieldLength, 0, arrExtraFieldLength.Length); //拓展字段长度
                        // The header fields are little-endian, which matches BitConverter on
                        // little-endian hosts.
                        int nUncompressedSize = BitConverter.ToInt32(arrUncompressedSize, 0);
                        short shFileNameLength = BitConverter.ToInt16(arrFileNameLength, 0);
                        short shExtraFieldLength = BitConverter.ToInt16(arrExtraFieldLength, 0);

                        byte[] arrFileName = new byte[shFileNameLength];
                        fs.Read(arrFileName, 0, arrFileName.Length);
                        string strFileName = Encoding.UTF8.GetString(arrFileName);
                        // The name is compared again from the local header so the central
                        // directory offset is confirmed.
                        if (strFileName.EndsWith("/iTunesMetadata.plist", StringComparison.OrdinalIgnoreCase))
                        {
                            // Skipping the extra field leaves the stream at the first byte of the
                            // entry's data.
                            fs.Seek(shExtraFieldLength, SeekOrigin.Current);

                            int nBufferLen = 128;

                            long initPos = fs.Position;
                            // Encrypts only if the 128-byte block stays inside one 4096-byte
                            // group. Position 100 passes (100/4096 and 228/4096 are both 0), while
                            // 4000 fails (4128/4096 is 1) and the method returns false.
                            if (fs.Position / SIZE_GROUP == (initPos + nBufferLen) / SIZE_GROUP)
                            {
                                byte[] arrBuffer = new byte[nBufferLen];
                                fs.Read(arrBuffer, 0, arrBuffer.Length);  //头部数据
                                fs.Seek(initPos, SeekOrigin.Begin);
                                // With no padding, 128 bytes in give 128 bytes out, so the data is
                                // overwritten in place without changing offsets in the archive.
                                byte[] arrEncrypt = Common.EncryptDES(arrBuffer, RgbKey, RgbKey, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.None);
                                fs.Write(arrEncrypt, 0, arrEncrypt.Length);

                                // An 11-byte trailer is appended after the archive: the 4-byte
                                // position of the block, then the 7-byte ASCII marker.
                                fs.Seek(0, SeekOrigin.End);
                                // The position is cast to int, so it is only meaningful for
                                // offsets below 2 GB.
                                byte[] arrOffset = BitConverter.GetBytes((int)initPos);
                                fs.Write(arrOffset, 0, arrOffset.Length);
                                byte[] arrSign = Encoding.UTF8.GetBytes("ENCRYPT");
                                fs.Write(arrSign, 0, arrSign.Length);

                                blnResult = true;
                            }
                        }
                    }
                }
                // Closes only the archive reader. The caller's FileStream stays open.
                zipFile.Close();
            }
            catch
            {
            }

            return blnResult;
        }

        public static bool CheckIPAIsEncrypted(string strPath)
        {
            bool blnRes = false;
            try
            {
                // Opens read-only and hands off to the stream overload. Any error, such as a
                // missing file, gives false.
                using (FileStream fs = new FileStream(strPath, FileMode.Open, FileAccess.Read))
                {
                    blnRes = CheckIPAIsEncrypted(fs);
                }
            }
            catch
            {

            }

            return blnRes;
        }

        public static bool CheckIPAIsEncrypted(FileStream fileStream)
        {
            bool blnRes = false;

            byte[] arrSign = new byte[7];
            // A file shorter than 7 bytes makes Seek throw. The path overload catches that, but
            // this overload does not.
            fileStream.Seek(-7, SeekOrigin.End);
            fileStream.Read(arrSign, 0, arrSign.Length);

            // True when the last 7 bytes are the marker EncryptIPA appends.
            if (Encoding.ASCII.GetString(arrSign) == "ENCRYPT")
            {
                blnRes = true;
            }

            return blnRes;
        }

        public static bool EncryptDESFile(string strFileIn, string strFileOut)
        {
            bool blnResult = false;
            if (File.Exists(strFileIn))
            {
                try
                {
                    // An empty file returns false without writing any output.
                    byte[] arrData = File.ReadAllBytes(strFileIn);
                    if (arrData != null && arrData.Length > 0)
                    {
                        byte[] arrKey = Encoding.UTF8.GetBytes("YOUR_FILE_KEY");
                        // The same fixed key serves as both key and IV, with CBC and PKCS7
                        // defaults.
                        byte[] arrResult = Common.EncryptDES(arrData, arrKey, arrKey);

                        // If encryption returned null, WriteAllBytes throws, the error is logged
                        // and false is returned.
                        File.WriteAllBytes(strFileOut, arrResult);

                        blnResult = true;
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex.ToString(), "Common.EncryptDESFile");
                }
            }

            return blnResult;
        }

        public static bool DecryptDESFile(string strFileIn, string strFileOut)
        {
            bool blnResult = false;
            if (File.Exists(strFileIn))
            {
                try
                {
                    byte[] arrData = File.ReadAllBytes(strFileIn);
                    if (arrData != null && arrData.Length > 0)
                    {
                        byte[] arrKey = Encoding.UTF8.GetBytes("YOUR_FILE_KEY");
                        byte[] arrResult = Common.DecryptDES(arrData, arrKey, arrKey);

                        File.WriteAllBytes(strFileOut, arrResult);

                        blnResult = true;
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "Common.DecryptDESFile");
                }
            }

            return blnResult;
        }
        #endregion

        #region  酷我 +百度 歌曲下载接口

        //从资源中分析出下载地址
        public static string AnalyseSongAddressByCode(string tempCode)
        {
            // Returns "" for an empty code, for a page that matches the no-download markers, or
            // when no address is found.
            string sFileName = "";
            if (String.IsNullOrEmpty(tempCode))
                return sFileName;
            // Downloads the page for the code as UTF-8 text.
            string jsStr = Utility.GetContentStringFromUrl("http://www.kuwo.cn/yinyue/" + tempCode, Encoding.UTF8);
            // && binds tighter than ||, so the test reads (first marker && second marker) || third
            // marker.
            if (jsStr.Contains("tel_recharge") && jsStr.Contains("\"mp3dl\":[\"byYea\"")
                || jsStr.Contains("var page = \"pictures\""))
            {
                sFileName = "";
            }
            else
            {
                // Captures the text between "url":" and ","file", and only after a "count": field
                // with digits.
                string matchStr = "count\"\\:\\d*\\,\"url\"\\:\"(?<url>.+?)\"\\,\"file\"";

                // Utility.GetMatchStrings returns a table with one row per match and a column for
                // each named group.
                DataTable dt = Utility.GetMatchStrings(jsStr, new string[] { @matchStr }, new string[] { "url" });

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first match is used, and it is URL-decoded before being returned.
                    sFileName = System.Web.HttpUtility.UrlDecode(dt.Rows[0]["url"].ToString());
                }
            }

            return sFileName;
        }
        #endregion


        #region Http 请求

        public static NSImage DownloadImage(string url)
        {
            // Default timeout of 10,000 ms.
            return Common.DownloadImage(url, 10000);
        }

        public static NSImage DownloadImage(string url, int timeout)
        {
            // A no-op callback, so the progress code runs but nothing observes it.
            DownloadImageHandler cb = delegate (int persent)
            {
            };

            return Common.DownloadImage(url, timeout, cb);
        }

        public static NSImage DownloadImage(string url, int timeout, DownloadImageHandler callback)
        {
            NSImage objImage = null;
            // Allows one retry. It is set once the first attempt fails with a TLS or SSL message.
            bool blnRetryUrl = false;
            HttpWebResponse response = null;

            // Runs at most twice: the continue below repeats the same request once, and every
            // other outcome breaks out.
            while (true)
            {
                try
                {
                    if (callback != null)
                    {
                        // Reports 0% at the start of each attempt.
                        callback(0);
                    }

                    HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(url);
                    // Timeout is in milliseconds, as HttpWebRequest expects.
                    objRequest.Timeout = timeout;
                    objRequest.AllowAutoRedirect = true;

                    response = (HttpWebResponse)objRequest.GetResponse();

                    // ContentLength is -1 when the server doesn't send it, and then every progress
                    // callback is skipped.
                    long contentLength = response.ContentLength;
                    long receiveByte = 0;

                    MemoryStream content = new MemoryStream();
                    using (Stream httpStream = response.GetResponseStream())
                    {
                        byte[] bytes = new byte[5120];
                        int size = httpStream.Read(bytes, 0, bytes.Length);
                        while (size > 0)
                        {
                            content.Write(bytes, 0, size);
                            System.Windows.Forms.Application.DoEvents();

                            size = httpStream.Read(bytes, 0, bytes.Length);
                            receiveByte += size;
                            if (callback != null && contentLength > 0)
                            {
                                // The percentage is received bytes × 100 / length, e.g. 2560 of
                                // 10240 gives 25.
                                callback(Convert.ToInt32(receiveByte * 100 / contentLength));
                            }
                        }

                        if (callback != null && contentLength > 0)
                        {
                            // A final report is rounded down from a double division after the loop
                            // ends.
                            callback((int)Math.Floor(((double)receiveByte * 100) / (double)contentLength));
                        }
                    }

                    // The native data object exists only inside an autorelease pool and is
                    // disposed once the image has been made from it.
                    using (new NSAutoreleasePool())
                    {
                        NSData data = NSData.FromArray(content.ToArray());
                        if (data != null)
                        {
                            objImage = new NSImage(data);
                            data.Dispose();
                            data = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the first TLS or SSL failure causes a retry. Any other error, or a
                    // second failure, leaves the image null.
                    if (!blnRetryUrl)
                    {
                        //error: (SEC_E_ALGORITHM_MISMATCH)
                        if (ex.Message.Contains("SEC_E_ALGORITHM_MISMATCH") || ex.Message.Contains("SSL/TLS secure channel") || ex.Message.Contains("an error with the TLS or SSL connection"))
                        {
                            blnRetryUrl = true;
                            continue;
                        }
                    }
                }
                // Success and non-retry failures both leave the loop here.
                break;
            }

            // The last response is closed after the loop, whether or not the image was built.
            if (response != null)
            {
                response.Close();
            }

            return objImage;
        }

        public static bool DownloadImage(string url, int timeout, string savePath)
        {
            return Common.DownloadImage(url, timeout, savePath, null);
        }

        public static bool DownloadImage(string url, int timeout, string savePath, DownloadImageHandler callback)
        {
            bool blnRes = false;
            bool blnRetryUrl = false;

            try
            {
                // The target is removed up front, so after a failed download nothing remains at
                // savePath.
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }
            }
            catch { }

            // The download goes to a ".temp" sibling file that is moved into place only on
            // success.
            string strNewSavePath = savePath + ".temp";

            try
            {
                if (File.Exists(strNewSavePath))
                {
                    File.Delete(strNewSavePath);
                }
            }
            catch { }
            FileStream fs = null;
            HttpWebResponse response = null;

            // Same retry rule as the image overload: one more try, only for the listed TLS or SSL
            // messages.
            while (true)
            {
                try
                {
                    if (callback != null)
                    {
                        callback(0);
                    }

                    HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(url);
                    objRequest.Timeout = timeout;
                    objRequest.AllowAutoRedirect = true;

                    response = (HttpWebResponse)objRequest.GetResponse();

                    long contentLength = response.ContentLength;
                    long receiveByte = 0;
                    // FileMode.Create truncates a temp file left by an earlier attempt.
                    fs = new FileStream(strNewSavePath, FileMode.Create);
                    using (Stream httpStream = response.GetResponseStream())
                    {
                        byte[] bytes = new byte[5120];
                        int size = httpStream.Read(bytes, 0, bytes.Length);
                        while (size > 0)
                        {
                            fs.Write(bytes, 0, size);
                            size = httpStream.Read(bytes, 0, bytes.Length);
                            receiveByte += size;
                            if (callback != null && contentLength > 0)
                            {
                                callback(Convert.ToInt32(receiveByte * 100 / contentLength));
                            }
                        }
                        if (callback != null && contentLength > 0)
                        {
                            callback((int)Math.Floor(((double)receiveByte * 100) / (double)contentLength));
                        }
                    }
                    // Set only after the whole body has been written.
                    blnRes = true;
                }
                catch (Exception ex)
                {
                    if (!blnRetryUrl)
                    {
                        //error: (SEC_E_ALGORITHM_MISMATCH)
                        if (ex.Message.Contains("SEC_E_ALGORITHM_MISMATCH") || ex.Message.Contains("SSL/TLS secure channel") || ex.Message.Contains("an error with the TLS or SSL connection"))
                        {
                            blnRetryUrl = true;
                            continue;
                        }
                    }
                    // Any other exception marks failure. The finally block below still closes the
                    // file and the response.
                    blnRes = false;
                }
                finally
                {
                    // finally also runs on continue, so the first attempt's file and response are
                    // closed before the retry.
                    if (fs != null)
                    {
                        fs.Flush();
                        fs.Close();
                    }

                    if (response != null)
                    {
                        response.Close();
                    }
                }
                break;
            }
            try
            {
                // On success, a file that appeared at savePath in the meantime is removed and the
                // temp file is renamed over it. Errors in this step are swallowed.
                if (blnRes)
                {
                    if (File.Exists(savePath))
                    {
                        File.Delete(savePath);
                    }
                    File.Move(strNewSavePath, savePath);
                }
            }
            catch { }

            return blnRes;
        }

        public static MemoryStream GetData(string url, int timeoutSecond)
        {
            // timeoutSecond is in seconds, unlike DownloadImage's milliseconds.
            return Common.GetData(url, timeoutSecond, null);
        }

        public static MemoryStream GetData(string url, int timeoutSecond, byte[] arrPost)
        {
            MemoryStream data = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                request = WebRequest.Create(url) as HttpWebRequest;
                // Seconds become milliseconds for both the connect and the read/write timeout,
                // e.g. 30 gives 30000.
                request.Timeout = timeoutSecond * 1000;
                request.ReadWriteTimeout = timeoutSecond * 1000;
                request.AllowAutoRedirect = true;
                request.Method = "GET";

                // A non-empty body switches the request to POST with a text/xml content type.
                if (arrPost != null && arrPost.Length > 0)
                {
                    request.Method = "POST";
                    request.ContentLength = arrPost.Length;
                    request.ContentType = "text/xml";

                    Stream requestStream = request.GetRequestStream();
                    requestStream.Write(arrPost, 0, arrPost.Length);
                    requestStream.Close();
                }
                response = request.GetResponse() as HttpWebResponse;

                MemoryStream memStream = new MemoryStream();
                // The body is read when there is a positive length or any content type, so a
                // response of unknown length with a type is still read.
                if (response.ContentLength > 0 || !String.IsNullOrEmpty(response.ContentType))
                {
                    using (Stream httpStream = response.GetResponseStream())
                    {
                        byte[] bytes = new byte[4096];
                        int size = httpStream.Read(bytes, 0, bytes.Length);
                        while (size > 0)
                        {
                            memStream.Write(bytes, 0, size);
                            size = httpStream.Read(bytes, 0, bytes.Length);
                        }
                    }
                }

                // Returns either memStream itself or a new decompressed stream. Its position is at
                // the end in both cases, so readers need to Seek(0) or call ToArray.
                data = DecompressGZipStream(memStream, response);
                // The raw stream is closed only when a decompressed copy replaced it. Otherwise it
                // is what the caller receives.
                if (memStream != data)
                {
                    memStream.Close();
                    memStream.Dispose();
                    memStream = null;
                }
            }
            catch (Exception ex)
            {
                LogException(url + "\r\n" + ex.ToString(), "GetData");
            }
            finally
            {
                // The response is closed and the request aborted on every path. An error returns
                // null.
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
                if (request != null)
                {
                    request.Abort();
                    request = null;
                }
            }
            return data;
        }

        /// <summary>
        /// 解压到内存流
        /// </summary>
        /// <param name="msReturn"></param>
        /// <param name="wbResponse"></param>
        /// <returns></returns>
        public static MemoryStream DecompressGZipStream(MemoryStream msReturn, WebResponse wbResponse)
        {
            MemoryStream memStream = null;
            try
            {
                bool blnCompress = false;
                // Any Content-Encoding header, whatever its value, selects GZip decoding.
                foreach (string str in wbResponse.Headers)
                {
                    if (str.ToLower() == "content-encoding")
                    {
                        blnCompress = true;
                        break;
                    }
                }

                // Without that header the input stream is returned as it is, not copied.
                if (!blnCompress)
                {
                    memStream = msReturn;
                    return memStream;
                }

                // The caller left the position at the end after writing, so the stream is rewound
                // before decoding.
                msReturn.Seek(0, SeekOrigin.Begin);
                System.IO.Compression.GZipStream objStream = new System.IO.Compression.GZipStream(msReturn, System.IO.Compression.CompressionMode.Decompress);  //解压缩对象

                byte[] arrData = new byte[5120];
                int iSize = 0;
                iSize = objStream.Read(arrData, 0, arrData.Length);

                memStream = new MemoryStream();
                while (iSize > 0)
                {
                    memStream.Write(arrData, 0, iSize);
                    iSize = objStream.Read(arrData, 0, arrData.Length);
                }

            }
            catch
            {
                // If decoding throws, for example on data that isn't GZip, the raw input is
                // returned with its position moved.
                memStream = msReturn;
            }
            return memStream;
        }
        #endregion

        /// <summary>
        /// 获取版本
        /// V3.1.5.0 ==> 3150
        /// </summary>
        /// <param name="strVer"></param>
        /// <returns></returns>
        public static int GetVersionNumber(string strVer)
        {
            int iVer = 0;
            if (String.IsNullOrEmpty(strVer))
                return iVer;
            string[] vers = strVer.Split(new char[] { '.' });
            // Each part must be a plain integer. A leading "V" makes Convert.ToInt32 throw, and
            // nothing in this method catches that.
            if (vers.Length >= 1)
                iVer = Convert.ToInt32(vers[0]) * 100;
            if (vers.Length >= 2)
                iVer += Convert.ToInt32(vers[1]) * 10;
            if (vers.Length >= 3)
                iVer += Convert.ToInt32(vers[2]);

            return iVer;
        }

        /// <summary>
        /// 获取版本
        /// V3.1.5.0 ==> 3150
        /// </summary>
        /// <param name="strVer"></param>
        /// <returns></returns>
        public static int GetVersionNumberFour(string strVer)
        {
            int iVer = 0;
            if (String.IsNullOrEmpty(strVer))
                return iVer;

            string[] vers = strVer.Split(new char[] { '.' });
            if (vers.Length >= 1)
                iVer = Convert.ToInt32(vers[0]) * 1000;
            if (vers.Length >= 2)
                iVer += Convert.ToInt32(vers[1]) * 100;
            if (vers.Length >= 3)
                iVer += Convert.ToInt32(vers[2]) * 10;
            if (vers.Length >= 4)
                iVer += Convert.ToInt32(vers[3]);
            return iVer;
        }


        /// <summary>
        /// Strings the format.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public static string StringFormat(string text, int length)
        {
            // Default settings: no ellipsis, no padding, pad on the right, and cut when too long.
            return StringFormat(text, length, false);
        }

        /// <summary>
        /// Strings the format.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="length">The length.</param>
        /// <param name="isDoc">if set to <c>true</c> [is doc].</param>
        /// <returns></returns>
        public static string StringFormat(string text, int length, bool isDoc)
        {
            return StringFormat(text, length, isDoc, false);
        }

        /// <summary>
        /// Strings the format.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="length">The length.</param>
        /// <param name="isDoc">if set to <c>true</c> [is doc].</param>
        /// <param name="isPad">if set to <c>true</c> [is pad].</param>
        /// <returns></returns>
        public static string StringFormat(string text, int length, bool isDoc, bool isPad)
        {
            return StringFormat(text, length, isDoc, isPad, true);
        }

        /// <summary>
        /// Strings the format.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="length">The length.</param>
        /// <param name="isDoc">if set to <c>true</c> [is doc].</param>
        /// <param name="isPad">if set to <c>true</c> [is pad].</param>
        /// <param name="padRight">if set to <c>true</c> [pad right].</param>
        /// <returns></returns>
        public static string StringFormat(string text, int length, bool isDoc, bool isPad, bool padRight)
        {
            return StringFormat(text, length, isDoc, isPad, padRight, true);
        }

        /// <summary>
        /// Strings the format.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="length">The length.</param>
        /// <param name="isDoc">if set to <c>true</c> [is doc].</param>
        /// <param name="isPad">if set to <c>true</c> [is pad].</param>
        /// <param name="padRight">if set to <c>true</c> [pad right].</param>
        /// <param name="isCut">是否要裁剪,不裁剪表示如果长度超过length，将直接返回text</param>
        /// <returns></returns>
        public static string StringFormat(string text, int length, bool isDoc, bool isPad, bool padRight, bool isCut)
        {
            // Cuts or pads text by display width: a character below U+0100 counts 1 and any other
            // counts 2, e.g. "ab中" is 4 wide.
            string s = string.Empty;
            int cnt = 0;
            // UTF-16 little-endian bytes: an even index is a character's low byte and the odd
            // index after it is its high byte.
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            int len = 0;
            int i;
            for (i = 0; i < bytes.Length; i++)
            {
                // Every character adds 1 on its low byte. A non-zero high byte adds 1 more and
                // also counts in cnt as a wide character.
                if (i % 2 == 0)
                {
                    len++;
                }
                else
                {
                    if (bytes[i] > 0)
                    {
                        ++cnt;
                        ++len;
                    }
                }
                // Stops at the first byte where the width goes past the limit. i then points into
                // the character that overflowed.
                if (len > length)
                {
                    break;
                }
            }

            // With cutting off, text that is too wide comes back unchanged.
            if (!isCut && (len > length))
            {
                return text;
            }

            bool even = false;
            // If the overflow happened on a wide character's high byte, i steps back to its low
            // byte so that whole character is dropped. even records this.
            if (len > length && i % 2 == 1 && bytes[i] > 0)
            {
                even = true;
                i--;
            }

            // For limits above 5, whole characters are removed from the end until more than 4
            // width units are freed for the ellipsis. "abcdefghij" with limit 8 frees 5 units and
            // keeps "abcd".
            if (len > length && length > 5)
            {
                int tempLen = 0;
                while (true)
                {
                    if (bytes[i - 1] > 0)
                    {
                        tempLen += 2;
                    }
                    else
                    {
                        tempLen++;
                    }
                    if (tempLen > 4)
                    {
                        break;
                    }
                    i -= 2;
                }

                // When exactly 5 units were freed and the character before i is wide, even
                // toggles: it is cleared if it was set, otherwise it is set and one more character
                // (2 bytes) is dropped.
                if (tempLen == 5 && bytes[i - 1] > 0)
                {
                    if (even)
                    {
                        even = false;
                    }
                    else
                    {
                        even = true;
                        i -= 2;
                    }
                }
            }

            // i is a byte count, so GetString decodes the first i/2 characters.
            if (i > 0)
            {
                s = Encoding.Unicode.GetString(bytes, 0, i);
            }
            // Padding applies only to text narrower than the limit.
            if (isPad && len < length)
            {
                if (padRight)
                {
                    // PadRight counts characters, so cnt is subtracted to make up for wide ones.
                    // For example "中a" with limit 6 pads to 5 characters, which is 6 wide.
                    s = s.PadRight(length - cnt);
                }
                else
                {
                    s = s.PadLeft(length - cnt);
                }
            }
            else
            {
                // With isDoc, cut text gets a space when even is set and "..." for limits above 5.
                // For example "abcdefghij" with limit 8 gives "abcd...".
                if (isDoc && len > length)
                {
                    if (even)
                    {
                        s += " ";
                    }
                    if (length > 5)
                    {
                        s += "...";
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// 统计字符串的信息
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static int StringLength(string text)
        {
            // Uses the same width rule as StringFormat: 1 for characters below U+0100 and 2 for
            // others, so "ab中" is 4. Null input is caught and gives 0.
            int len = 0;
            try
            {
                byte[] bytes = Encoding.Unicode.GetBytes(text);
                for (int i = 0; i < bytes.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        len++;
                    }
                    else
                    {
                        if (bytes[i] > 0)
                        {
                            len++;
                        }
                    }
                }
            }
            catch { }

            return len;
        }

        /// <summary>
        /// 比较升级
        /// Version1=8.7.0.1 	Version2=8.7.0.1 	Return 0 
        /// Version1=8.7.0.∞(空)2  Version2=8.7.0.1 	Return 正整数 
        /// Version1=8.7.0.1 	Version2=8.7.0.∞(空)2 	Return 负整数
        /// </summary>
        /// <param name="strVer1"></param>
        /// <param name="strVer2"></param>
        /// <returns></returns>
        public static int CompareVer(string strVer1, string strVer2)
        {
            // The default compares three parts.
            return CompareVer(strVer1, strVer2, 3);
        }

        public static int CompareVer(string strVer1, string strVer2, int compareCount)
        {
            int iRes = 0;
            // Empty versions sort first: both empty gives 0, only the first empty gives -1, and
            // only the second empty gives 1.
            if (string.IsNullOrEmpty(strVer1))
            {
                if (!string.IsNullOrEmpty(strVer2))
                {
                    iRes = -1;
                }
            }
            else if (string.IsNullOrEmpty(strVer2))
            {
                iRes = 1;
            }
            else
            {
                // Everything except digits, '.' and '-' is removed first, so "v8.7.0b2" becomes
                // "8.7.02".
                string strv1 = GetNumber(strVer1);
                string strv2 = GetNumber(strVer2);

                string[] arrVer1 = strv1.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                string[] arrVer2 = strv2.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                List<int> lstV1 = new List<int>();
                List<int> lstV2 = new List<int>();
                // A count outside 3 to 6 is replaced by 4.
                if (compareCount < 3 || compareCount > 6)
                    compareCount = 4;
                // Missing parts count as 0, and so do parts that don't parse, so "8.7" equals
                // "8.7.0".
                for (int i = 0; i < compareCount; i++)
                {
                    if (i < arrVer1.Length)
                    {
                        int d = 0;
                        int.TryParse(arrVer1[i], out d);
                        lstV1.Add(d);
                    }
                    else
                        lstV1.Add(0);
                    if (i < arrVer2.Length)
                    {
                        int d = 0;
                        int.TryParse(arrVer2[i], out d);
                        lstV2.Add(d);
                    }
                    else
                        lstV2.Add(0);
                }

                for (int i = 0; i < compareCount; i++)
                {
                    if (lstV1[i] != lstV2[i])
                    {
                        // The result is the difference at the first part that differs, not just
                        // its sign. For example "8.7.1" against "8.7.0" gives 1, and "8.5" against
                        // "8.7" gives -2.
                        iRes = lstV1[i] - lstV2[i];
                        break;
                    }
                }
            }

            return iRes;
        }

        public static string GetNumber(string strValue)
        {
            return GetNumber(strValue, true);
        }

        public static string GetNumber(string strValue, bool includeDot)
        {
            return GetNumber(strValue, true, false);
        }

        public static string GetNumber(string strValue, bool includeDot, bool includePlus)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                return string.Empty;
            }

            string strRes = string.Empty;
            // Keeps digits, '-' at any position, '.' when dots are allowed and '+' when plus is
            // allowed. For example "-12.5kg" becomes "-12.5".
            foreach (char text in strValue)
            {
                //小数点
                //匹配0至9
                if ((text >= '0' && text <= '9') || (includeDot && text == '.') || (text == '-') || (includePlus && text == '+'))
                {
                    strRes += text;
                }
            }

            return strRes;
        }

        public static double GetDigit(string strValue)
        {
            double numRes = 0;
            // A failed parse gives 0, e.g. "1.2.3" stays "1.2.3" and fails to parse.
            double.TryParse(GetNumber(strValue, true), out numRes);

            return numRes;
        }

        public static int GetInteger(string strValue)
        {
            int numRes = 0;
            // Extracts digits and parses them, e.g. "PID 1234" gives 1234. Text that still doesn't
            // parse, such as "1-2", gives 0.
            int.TryParse(GetNumber(strValue, false), out numRes);

            return numRes;
        }

        public static Int64 GetLong(string strValue)
        {
            Int64 numRes = 0;
            Int64.TryParse(GetNumber(strValue, false), out numRes);

            return numRes;
        }

        /// <summary>
        /// 从16进制里面读取指定数据类型的数据，默认从左往右起第一位
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static T GetNumberFromHex<T>(string strValue)
        {
            return GetNumberFromHex<T>(strValue, 0);
        }

        /// <summary>
        /// Reads a fixed-width hex field starting at indexStart. The hex is read most-significant
        /// digit first, so "0000001A" as int gives 26.
        /// </summary>
        public static T GetNumberFromHex<T>(string strValue, int indexStart)
        {
            T t = default(T);

            try
            {
                if (string.IsNullOrEmpty(strValue))
                {
                    return t;
                }

                // The width is two hex digits per byte of T, e.g. 8 digits for int and 4 for
                // short.
                int dataSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T)) * 2;
                // A string too short for the field returns the default value without an error.
                if (indexStart + dataSize > strValue.Length)
                {
                    return t;
                }

                Type type = typeof(T);
                string strT = strValue.Substring(indexStart, dataSize);
                // Only 16-, 32- and 64-bit integer types are handled. Any other T stays at its
                // default.
                if (type == typeof(long))
                {
                    t = (T)Convert.ChangeType(Convert.ToInt64(strT, 16), type);
                }
                else if (type == typeof(UInt64))
                {
                    t = (T)Convert.ChangeType(Convert.ToUInt64(strT, 16), type);
                }
                else if (type == typeof(int))
                {
                    // int is parsed as unsigned and then converted, so a value above int.MaxValue
                    // such as "FFFFFFFF" makes ChangeType throw. The catch logs it and 0 is
                    // returned.
                    t = (T)Convert.ChangeType(Convert.ToUInt32(strT, 16), type);
                }
                else if (type == typeof(UInt32))
                {
                    t = (T)Convert.ChangeType(Convert.ToUInt32(strT, 16), type);
                }
                else if (type == typeof(short))
                {
                    // short works the same way: "7FFF" gives 32767, and "FFFF" overflows, is
                    // caught and gives 0.
                    t = (T)Convert.ChangeType(Convert.ToUInt16(strT, 16), type);
                }
                else if (type == typeof(UInt16))
                {
                    t = (T)Convert.ChangeType(Convert.ToUInt16(strT, 16), type);
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "GetNumberFromHex");
            }

            return t;
        }

        public static string GetLrcPath(string[] lstArtists, string title, Int32 musicid)
        {
            return GetLrcPath(lstArtists, title, musicid, "");
        }

        /// <summary>
        /// Looks in the lyrics folder first, then in the folder of filePath when a path is given.
        /// </summary>
        public static string GetLrcPath(string[] lstArtists, string title, Int32 musicid, string filePath)
        {
            string strLrcPath = "";
            //歌词目录列表
            for (int i = 0; i <= lstArtists.Length - 1; i++)
            {
                // The caller's artist array is cleaned in place, so the caller sees the replaced
                // names too.
                lstArtists[i] = ReplaceWinIllegalName(lstArtists[i]);
            }
            title = ReplaceWinIllegalName(title);
            strLrcPath = GetLrcPathFromFolder(lstArtists, title, musicid, Folder.LyricsFolder, "");
            // The second search passes filePath along so the match is copied into the lyrics
            // folder as well.
            if (strLrcPath.Length == 0 && filePath.Length > 0)
            {
                strLrcPath = GetLrcPathFromFolder(lstArtists, title, musicid, Path.GetDirectoryName(filePath), filePath);
            }

            return strLrcPath;
        }

        public static string BuildLrcPath(string[] lstArtists, string title, Int32 musicid)
        {
            for (int i = 0; i <= lstArtists.Length - 1; i++)
            {
                lstArtists[i] = ReplaceWinIllegalName(lstArtists[i]);
            }
            title = ReplaceWinIllegalName(title);
            // Builds "artist-title-id.lrc" from the first artist. An empty artist array makes
            // indexing throw.
            return System.IO.Path.Combine(Folder.LyricsFolder, string.Format("{0}-{1}-{2}.lrc", lstArtists[0], title, musicid));
        }

        /// <summary>
        /// Returns the first .lrc file matching by id or by title plus artist, and copies it into
        /// the lyrics folder under a normalized name.
        /// </summary>
        private static string GetLrcPathFromFolder(string[] arrArtists, string title, Int32 musicid, string strFolder, string oldfilePath)
        {
            string strLrcPath = "";
            if (Directory.Exists(strFolder))
            {
                // Only the top level of the folder is searched.
                string[] arrFiles = Directory.GetFiles(strFolder, "*.lrc");
                if (arrFiles != null)
                {
                    foreach (string filePath in arrFiles)
                    {
                        // A positive id found anywhere in the full path takes precedence over
                        // title matching for that file.
                        if (musicid > 0 && filePath.Contains(musicid.ToString()))
                        {
                            strLrcPath = filePath;
                            break;
                        }
                        // Otherwise the title and at least one artist have to appear somewhere in
                        // the full path.
                        if (filePath.Contains(title))
                        {
                            foreach (string str in arrArtists)
                            {
                                if (filePath.Contains(str))
                                {
                                    strLrcPath = filePath;
                                    break;
                                }
                            }

                            if (strLrcPath.Length > 0)
                                break;
                        }
                    }
                }

                // The normalized copy name is "artist_title_id.lrc", and the id is left out when
                // it is 0 or less.
                if (strLrcPath.Length > 0)
                {
                    string newLrcName = "";
                    if (arrArtists != null && arrArtists.Length > 0)
                    {
                        newLrcName += arrArtists[0] + "_";
                    }
                    newLrcName += title + (musicid > 0 ? "_" + musicid : "");
                    // The folder and the name are joined by plain concatenation, so LyricsFolder
                    // must end with a separator for the copy to land inside it.
                    newLrcName = Folder.LyricsFolder + newLrcName + ".lrc";
                    try
                    {
                        // The copy overwrites an existing file and copy errors are ignored. The
                        // original path, not the copy, is returned.
                        File.Copy(strLrcPath, newLrcName, true);
                    }
                    catch { }

                }
            }

            return strLrcPath;
        }
        #region 日志

        /// <summary>
        /// LogTest 方法
        /// </summary>
        /// <param name="text">
        /// A <see>String</see> object.
        /// </param>
        public static void LogTest(string text)
        {
            // The marker file is checked on every call, unlike Log's flag, which is read only at
            // startup.
            if (!File.Exists(Path.Combine(Folder.AppFolder, "logtestmode.txt")))
            {
                return;
            }

            string logFolder = Folder.LogTestFolder;

            // The shared lock keeps concurrent calls from interleaving writes to the same daily
            // file.
            lock (locker)
            {
                try
                {
                    if (!System.IO.Directory.Exists(logFolder))
                        System.IO.Directory.CreateDirectory(logFolder);

                    // Appends to "log" plus the yyyy-MM-dd stamp with a .txt extension, in UTF-8,
                    // writing a timestamp line and then the text.
                    using (System.IO.StreamWriter tw = new System.IO.StreamWriter(System.IO.Path.Combine(logFolder, @"log" + System.DateTime.Now.ToString(@"yyyy-MM-dd")) + @".txt", true, System.Text.Encoding.UTF8))
                    {
                        tw.WriteLine(@"" + System.DateTime.Now.ToString() + "\r\n");
                        tw.WriteLine(text);
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }
            }
        }

        public static void ClearOverdueLog(string strFolder, int intervalDay)
        {
            try
            {
                if (!Directory.Exists(strFolder))
                {
                    return;
                }

                // Only files directly inside the folder are considered. Subfolders are not
                // scanned.
                string[] arrFiles = Directory.GetFiles(strFolder);
                if (arrFiles == null || arrFiles.Length == 0)
                {
                    return;
                }
                foreach (string strPath in arrFiles)
                {
                    string strName = Path.GetFileName(strPath);
                    DateTime ndtFile = new FileInfo(strPath).LastWriteTime;
                    // Age is counted in whole days since the last write. With intervalDay 7, a
                    // file last written 7.5 days ago is 7 days old and gets deleted.
                    if ((DateTime.Now.Subtract(ndtFile).Days) >= intervalDay)
                    {
                        // Deletion goes through the DeleteFile extension on the path string.
                        strPath.DeleteFile();
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "ClearOverdueLog");
            }
        }

        /// <summary>
        /// 输出对称加密算法调用记录
        /// </summary>
        /// <param name="strLog"></param>
        public static void LogEx(string strLog, string funcTitle)
        {
            // Gated by the server ini switch instead of the startup log flag.
            if (!IsServerSettingPrintLogEx())
            {
                return;
            }

            // Writes to a daily "logex" file in the log folder, with a timestamp and the title on
            // the first line.
            string logFile = Path.Combine(Folder.LogFolder, @"logex" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            string strLogNew = @"" + DateTime.Now.ToString() + "\t" + funcTitle + "\r\n" + strLog;

            Utility.CallWriteLog(logFile, strLogNew);
        }

        /// <summary>
        /// 日志开关： 弃用，统一用: Common.IsFullLogMode
        /// </summary>
        /// <returns></returns>
        public static bool IsServerSettingPrintLogEx()
        {
            // On by default. Only the value "off", in any case, in the server ini turns it off; a
            // missing key keeps it on.
            bool blnRes = true;
            string printLogEx = IniClass.GetIniSectionKey("setting", "logex", Folder.ConfigServerIniFile, 0);
            // Any other non-empty value, e.g. "no", leaves logging on.
            if (!string.IsNullOrEmpty(printLogEx) && printLogEx.ToLower() == "off")
            {
                blnRes = false;
            }
            return blnRes;
        }

        /// <summary>
        /// 服务器端不打印LogEx
        /// </summary>
        public static void LogExDelete()
        {
            // Deletion happens only while the switch is off. Otherwise the method returns at once.
            if (IsServerSettingPrintLogEx())
            {
                return;
            }

            try
            {
                // Searches the log folder and all its subfolders for logex*.txt files.
                foreach (string strPath in Directory.GetFiles(Folder.LogFolder, "logex*.txt", SearchOption.AllDirectories))
                {
                    if (strPath.EndsWith(@".txt"))
                    {
                        File.Delete(strPath);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "LogExDelete");
            }
        }

        /// <summary>
        /// Write log out only for main module.
        /// For other modules, please use Utility.CallWriteLog.
        /// </summary>
        /// <param name="strLog">strLog </param>
        public static void Log(string strLog)
        {
            // Shortcut with no file prefix and no forced output, so output depends on IsVshostMode
            // or the startup flag.
            Log(strLog, string.Empty, false, string.Empty);
        }

        public static void Log(string strLog, bool blnAlwaysOutputLog)
        {
            Log(strLog, string.Empty, blnAlwaysOutputLog, string.Empty);
        }

        public static void Log(string strLog, string strPreview)
        {
            Log(strLog, strPreview, false, string.Empty);
        }

        public static void Log(string strLog, string strPreview, bool blnAlwaysOutputLog)
        {
            Log(strLog, strPreview, blnAlwaysOutputLog, string.Empty);
        }

        /// <summary>
        /// This overload has no directory parameter, so the default log folder is used.
        /// </summary>
        public static void Log(string strLog, string strPreview, bool blnAlwaysOutputLog, bool printLogOnConsole)
        {
            Log(strLog, strPreview, blnAlwaysOutputLog, string.Empty, printLogOnConsole);
        }

        /// <summary>
        /// From here the chain fills in the remaining defaults: console printing, a date in the
        /// file name and a time prefix all on.
        /// </summary>
        public static void Log(string strLog, string strPreview, bool blnAlwaysOutputLog, string logDir)
        {
            Log(strLog, strPreview, blnAlwaysOutputLog, logDir, true);
        }

        public static void Log(string strLog, string strPreview, bool blnAlwaysOutputLog, string logDir, bool printLogOnConsole)
        {
            Log(strLog, strPreview, blnAlwaysOutputLog, logDir, printLogOnConsole, true);
        }

        public static void Log(string strLog, string strPreview, bool blnAlwaysOutputLog, string logDir, bool printLogOnConsole, bool appendDateTimeInFileName)
        {
            Log(strLog, strPreview, blnAlwaysOutputLog, logDir, printLogOnConsole, appendDateTimeInFileName, true);
        }

        /// <summary>
        /// Write log out only for main module.
        /// For other modules, please use Utility.CallWriteLog.
        /// </summary>
        /// <param name="strLog">strLog </param>
        public static void Log(string strLog, string strPreview, bool blnAlwaysOutputLog, string logDir, bool printLogOnConsole, bool appendDateTimeInFileName, bool appendTime)
        {
            // Writes to the console, to a file or to both, depending on IsVshostMode, the force
            // flag and the startup log flag.
            if (String.IsNullOrEmpty(logDir))
            {
                logDir = Folder.LogFolder;
            }

            // With the time prefix on, a line reads "HH:mm:ss -> message".
            string strOutCome = appendTime ? String.Format("{0} -> {1}", DateTime.Now.ToString("HH:mm:ss"), strLog) : strLog;

            // When forced, or when the bundle path contains "Contents", the line may go to the
            // console first.
            if (blnAlwaysOutputLog || Common.IsVshostMode())
            {
                if (printLogOnConsole)
                {
                    Console.WriteLine(strOutCome);
                }
                // In that mode, unforced messages stop after the console, so they never reach a
                // file.
                if (blnAlwaysOutputLog == false)
                    return;
            }

            //是否输出
            if (blnAlwaysOutputLog == false && _isLogOutput == false)
            {
                // Unforced messages reach a file only when the startup flag is on.
                return;
            }

            // With no prefix given, "log" is used as the file prefix.
            if (String.IsNullOrEmpty(strPreview))
            {
                strPreview = "log";
            }

            // File name is prefix, then the optional yyyy-MM-dd stamp, then ".txt", so daily files
            // rotate by name.
            string strLogFilePath = System.IO.Path.Combine(logDir, strPreview + (appendDateTimeInFileName ? DateTime.Now.ToString("yyyy-MM-dd") : "")) + ".txt";
            // Utility.CallWriteLog does the actual file write.
            Utility.CallWriteLog(strLogFilePath, strOutCome);
        }

        public static void LogExit()
        {
            Utility.LogExit();
        }

        /// <summary>
        /// 是否是官网演示程序
        /// </summary>
        /// <returns></returns>
        public static bool IsGuanWangMode()
        {
            // The mode is decided only by whether debug1.txt exists in the app folder.
            return File.Exists(Path.Combine(Folder.AppFolder, "debug1.txt"));
        }

        /// <summary>
        /// 是否标记有反激活的文件
        /// </summary>
        /// <returns></returns>
        public static bool IsGsaLogin()
        {
            return File.Exists(Path.Combine(Folder.AppFolder, "debug2.txt"));
        }

        /// <summary>
        /// 是否处于测试状态
        /// </summary>
        /// <returns></returns>
        public static bool IsTestMode()
        {
            return File.Exists(Path.Combine(Folder.AppFolder, "testmode.txt"));
        }

        /// <summary>
        /// 是否处于启动改机状态
        /// </summary>
        /// <returns></returns>
        public static bool IsChangeSku()
        {
            return File.Exists(Path.Combine(Folder.AppFolder, "changesku.txt"));
        }

        /// <summary>
        /// 使用新微信帮助类
        /// </summary>
        /// <returns></returns>
        public static bool IstbWechatHelper()
        {
            return File.Exists(Path.Combine(Folder.AppFolder, "wechathelper.txt"));
        }

        /// <summary>
        /// 是否为QQ管理工具调用
        /// </summary>
        /// <returns></returns>
        public static bool IsQQManagement()
        {
            return File.Exists(Path.Combine(Folder.AppFolder, "qqapplication.txt"));
        }

        /// <summary>
        /// 立即启用微信多账号支持
        /// </summary>
        /// <returns></returns>
        public static bool IsForceWeChatMultiAccount()
        {
            return File.Exists(Path.Combine(Folder.AppFolder, "forcemulwechat.txt"));
        }

        /// <summary>
        /// 是否输出微信数据 debug模式
        /// </summary>
        /// <returns></returns>
        public static bool IsWeChatDBDebug()
        {
            bool result = false;
            // Needs both the marker file and a running process with the name checked in
            // ExistProcess.
            if (File.Exists(Path.Combine(Folder.AppFolder, "wechatdebugdb.txt")) && ExistProcess())
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 是否输出微信数据
        /// </summary>
        /// <returns></returns>
        public static bool IsExtractWeChatDB()
        {
            bool result = false;
            if (File.Exists(Path.Combine(Folder.AppFolder, "wechatdb.txt")) && ExistProcess())
            {
                result = true;
            }
            return result;
        }

        private static bool ExistProcess()
        {
            bool isExist = false;
            try
            {
                // GetProcessesByName matches the exact name without an extension. An error is
                // logged and gives false.
                Process[] arrProcess = Process.GetProcessesByName("weixin");
                if (arrProcess != null && arrProcess.Length > 0)
                {
                    isExist = true;
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "ExistProcess");
            }
            return isExist;
        }

        /// <summary>
        /// 是否处于全日志打印状态
        /// </summary>
        /// <returns></returns>
        public static bool IsFullLogMode()
        {
            // Decided only by logtestmode.txt, the same marker LogTest checks.
            bool blnRes = File.Exists(Path.Combine(Folder.AppFolder, "logtestmode.txt"));

            if (blnRes)
            {
                return blnRes;
            }

            return blnRes;
        }

        /// <summary>
        /// IsVshostMode
        /// </summary>
        /// <returns></returns>
        public static bool IsVshostMode()
        {
            // True when the main bundle path contains "Contents". This choice sends Log and
            // LogException output to the console.
            return NSBundle.MainBundle.BundlePath.Contains("Contents");
        }

        /// <summary>
        /// 是否是调试模式
        /// </summary>
        /// <returns></returns>
        public static bool IsDebugMode()
        {
            // Decided by logdebug.txt, which also turns on file logging at startup.
            return File.Exists(Path.Combine(Folder.AppFolder, "logdebug.txt"));
        }

        /// <summary>
        /// 是否要给文件设置成只读
        /// </summary>
        /// <returns></returns>
        public static bool IsSetReadOnly()
        {
            return File.Exists(Path.Combine(Folder.AppFolder, "readonly.txt"));
        }

        /// <summary>
        /// 是否要启用ZJ模式
        /// </summary>
        /// <returns></returns>
        public static bool IsZJMode()
        {
            // The name is appended without a separator, so the app folder path must end with one
            // for this check to find the file.
            return File.Exists(Folder.AppFolder + "zjmode.txt");
        }

        /// <summary>
        /// 强制使用x86模式
        /// </summary>
        /// <returns></returns>
        public static bool UseX32ModeForcedly()
        {
            return File.Exists(Path.Combine(Folder.AppFolder, "x32.txt"));
        }

        /// <summary>
        /// 使用旧的网页解析方式
        /// </summary>
        /// <returns></returns>
        public static bool OldAnalysisWebpage()
        {
            bool blnRes = false;
            if (File.Exists(Path.Combine(Folder.AppFolder, "oldap.txt")))
            {
                blnRes = true;
            }

            return blnRes;
        }
        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="strLog">The log.</param>
        public static void LogException(string strLog)
        {
            // Forwards with an empty function title.
            LogException(strLog, "");
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="strLog">The log.</param>
        public static void LogException(string strLog, string funcTitle)
        {
            // Always logs through Utility first, then echoes the text either to a forced log file
            // or to the console.
            Utility.LogException(strLog, funcTitle);
            // In bundle mode the forced Log call also prints to the console. Otherwise only
            // Console.WriteLine is used.
            if (IsVshostMode())
            {
                Common.Log(funcTitle + "\r\n" + strLog, true);
            }
            else
            {
                Console.WriteLine(string.Format("{0}: {1}", funcTitle, strLog));
            }
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="ex">The log.</param>
        public static void LogException(Exception ex)
        {
            // Forwards with an empty title.
            LogException(ex, "");
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="ex">The log.</param>
        /// <param name="funcTitle">The func title.</param>
        public static void LogException(Exception ex, string funcTitle)
        {
            // The exception overloads log through Utility only, with no console or file echo.
            Utility.LogException(ex, funcTitle);
        }

        public static void LogFailed(string strLog)
        {
            // Writes only in debug mode.
            if (!Common.IsDebugMode())
            {
                return;
            }

            string failedFolder = "failed";
            // The path is AppFolder/failed/ followed by "failed" plus the date stamp and ".txt".
            string strLogFilePath = Path.Combine(Path.Combine(Folder.AppFolder, failedFolder), failedFolder + DateTime.Now.ToString("yyyy-MM-dd")) + ".txt";
            string text = @"" + DateTime.Now.ToString() + "   " + strLog;
            Utility.CallWriteLog(strLogFilePath, text);
        }

        /// <summary>
        /// Same as LogFailed but writes under the authfailed folder.
        /// </summary>
        public static void LogAuth(string text)
        {
            if (!Common.IsDebugMode())
            {
                return;
            }

            string authFolder = "authfailed";
            string strLogFilePath = Path.Combine(Path.Combine(Folder.AppFolder, authFolder), authFolder + DateTime.Now.ToString("yyyy-MM-dd")) + ".txt";
            string strCache = @"" + DateTime.Now.ToString() + "   " + text;
            Utility.CallWriteLog(strLogFilePath, strCache);
        }
        #endregion

        #region 时间从PC端到手机之间转换

        /// <summary>
        /// 20010101,00:00:00时间产生的秒数，到当前时间
        /// </summary>
        /// <param name="pcTime"></param>
        /// <returns></returns>
        public static Int64 ConvertToPhoneTime(DateTime pcTime)
        {
            // Uses the fixed reference point parsed here as the phone clock's zero.
            return ConvertToPhoneTime(pcTime, DateTime.Parse("2001-1-1 00:00:00"));
        }

        /// <summary>
        /// 根据输入的时间计算出相差的秒差
        /// </summary>
        /// <param name="pcTime"></param>
        /// <param name="fromTime"></param>
        /// <returns></returns>
        public static Int64 ConvertToPhoneTime(DateTime pcTime, DateTime fromTime)
        {
            // Fractional seconds are cut toward zero, and times before the reference give negative
            // values. For example 90.7 s after it gives 90.
            return (long)(pcTime - fromTime).TotalSeconds;
        }

        /// <summary>
        /// Inverse of ConvertToPhoneTime with the same fixed reference point.
        /// </summary>
        public static DateTime ConvertToPcTime(Int64 value)
        {
            return ConvertToPcTime(value, DateTime.Parse("2001-1-1 00:00:00"));
        }

        /// <summary>
        /// 根据传入的时间获得在此时间上加相应秒之后的时间
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fromTime"></param>
        /// <returns></returns>
        public static DateTime ConvertToPcTime(Int64 value, DateTime fromTime)
        {
            try
            {
                // Adds the seconds to the reference, e.g. 90 gives the reference plus 90 s.
                return fromTime.AddSeconds(value);
            }
            catch
            {
                // An out-of-range value makes AddSeconds throw, and the current local time is
                // returned instead.
                return DateTime.Now;
            }
        }

        /// <summary>
        /// 将时间转换为unix时间
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static Int64 ConvertToUnixTime(DateTime dt)
        {
            // Seconds since the Unix epoch, cut toward zero. No time-zone conversion is applied to
            // dt.
            return (Int64)dt.Subtract(Common.TIME_19700101).TotalSeconds;
        }

        /// <summary>
        /// 将unix时间转换为时间
        /// </summary>
        /// <param name="totalSeconds"></param>
        /// <returns></returns>
        public static DateTime ConvertFromUnixTime(Int64 totalSeconds)
        {
            // The result has an unspecified DateTimeKind, like TIME_19700101.
            return Common.TIME_19700101.AddSeconds(totalSeconds);
        }

        /// <summary>
        /// 将整型JSON时间转换为本地时间
        /// 格式：/Date(1459926637000-0500)/
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime ConvertFromJsonTime(string value)
        {
            DateTime rt;
            try
            {
                // Expects the "/Date(ms±hhmm)/" form described above and reads the parts by
                // searching for characters.
                int iBegin = value.IndexOf("(");
                int iEnd = value.IndexOf(")");

                //保证第二个扑捉为+或者-
                //东正负西 1 or -1  以格强林尼治时间
                int iNega = 1;

                // The sign comes from the first '+' found, or else the first '-'. A '-' sets iNega
                // to -1.
                int iPlus = value.IndexOf("+");
                // A position of 0 or less counts as not found.
                if (iPlus <= 0)
                {
                    iPlus = value.IndexOf("-");
                    if (iPlus <= 0)
                    {
                        iPlus = iEnd;
                    }
                    else
                    {
                        iNega = -1;
                    }
                }
                // Without parentheses the result is DateTime.MinValue.
                if (iBegin < 0 || iEnd < 0)
                {
                    rt = DateTime.MinValue;
                }
                else
                {
                    // The milliseconds are the text between '(' and the sign.
                    double dbTime = Convert.ToDouble(value.Substring(iBegin + 1, iPlus - iBegin - 1));

                    // The offset text is read as hhmm, e.g. "0500" gives 5 hours and 0 minutes.
                    int iHour = (Convert.ToInt32(value.Substring(iPlus + 1, iEnd - iPlus - 1))) / 100;
                    int iMin = (Convert.ToInt32(value.Substring(iPlus + 1, iEnd - iPlus - 1))) % 100;

                    // Dividing by 1000 and rounding gives whole seconds. Convert rounds half to
                    // even, so 1500 ms becomes 2 s and 2500 ms also becomes 2 s.
                    Int64 iTime = Convert.ToInt64(dbTime / 1000);

                    DateTime time = DateTime.Parse("1970-01-01");
                    time = time.AddSeconds(iTime);

                    // The offset is added with its sign. "/Date(1459926637000-0500)/" gives the
                    // epoch plus 1459926637 s and then minus 5 hours.
                    time = time.AddHours(iNega * iHour);
                    rt = time.AddMinutes(iNega * iMin);
                }
            }
            catch (Exception ex)
            {
                // Any parsing exception is logged with the input text and gives DateTime.MinValue.
                LogException(ex.ToString(), string.Format("字符串：{0}转时间异常", value));
                rt = DateTime.MinValue;
            }

            return rt;
        }
        #endregion
        #region 获取渠道ID

        /// <summary>
        /// The value is read once and cached. "official" is the fallback.
        /// </summary>
        public static string GetChannelID()
        {
            string defaultChannelID = "official";
            // The file is read from the bundle's Resources folder, not the app folder that the
            // migration writes to.
            string sChannelIdPath = Path.Combine(Foundation.NSBundle.MainBundle.ResourcePath, "channel_code.txt");
            if (m_ChannelID.Length == 0)
            {
                // The legacy-file migration runs before the first read.
                ProcessGcmTuiUpdate();
                try
                {
                    if (File.Exists(sChannelIdPath))
                    {
                        // The encoding is detected by Utility.CheckFileEncoding, and the trimmed
                        // content is cached.
                        using (StreamReader sr = new StreamReader(sChannelIdPath, Utility.CheckFileEncoding(sChannelIdPath)))
                        {
                            defaultChannelID = sr.ReadToEnd().Trim();
                            m_ChannelID = defaultChannelID;
                        }
                    }
                }
                catch { }
            }
            // A missing file caches "official". An existing empty file leaves both values "", so
            // "" is returned and the file is read again on the next call.
            if (m_ChannelID.Length == 0)
            {
                m_ChannelID = defaultChannelID;
            }
            return m_ChannelID;
        }

        #endregion
        /// <summary>
        /// Runs the migration once and then caches the app-folder path of channel_code.txt.
        /// </summary>
        public static string GetTuiChannelPath()
        {
            if (m_channelPath.Length == 0)
            {
                ProcessGcmTuiUpdate();
                m_channelPath = Path.Combine(Folder.AppFolder, "channel_code.txt");
            }

            return m_channelPath;
        }

        /// <summary>
        /// Serializes the migration in ProcessGcmTuiUpdate.
        /// </summary>
        private readonly static Object lockGCM = new Object();
        /// <summary>
        /// Set after the first run so later calls skip the migration without taking the lock.
        /// </summary>
        private static bool lockGCMFinished = false;
        /// <summary>
        /// Moves legacy channel files from the documents Library/Caches folder into the app folder,
        /// and then removes that folder if it holds no files.
        /// </summary>
        private static void ProcessGcmTuiUpdate()
        {
            if (lockGCMFinished)
                return;

            lock (lockGCM)
            {
                // The legacy location is DocumentFolderEx/Library/Caches.
                string legancySubPath = Path.Combine(Folder.DocumentFolderEx, Path.Combine("Library", "Caches"));

                string legancyToolChannelCodePath = Path.Combine(legancySubPath, "channel_code.txt");
                string legancyServiceChannelCodePath = Path.Combine(Folder.AppFolder, "channel_code.txt");

                string legancyToolChannelPath = Path.Combine(legancySubPath, "channel_code.txt");
                string legancyServiceChannelPath = Path.Combine(Folder.AppFolder, "channel_code.txt");

                try
                {
                    // Copy-then-delete acts as a move and overwrites an existing app-folder copy.
                    if (File.Exists(legancyToolChannelCodePath))
                    {
                        Common.Log("MigrateLegancyGcmRepository : channel_code.txt");

                        File.Copy(legancyToolChannelCodePath, legancyServiceChannelCodePath, true);
                        File.Delete(legancyToolChannelCodePath);
                    }
                }
                catch (Exception exp)
                {
                    Common.LogException(exp.ToString(), "MigrateLegancyGcmRepository : channel_code.txt");
                }

                try
                {
                    if (File.Exists(legancyToolChannelPath))
                    {
                        Common.Log("MigrateLegancyGcmRepository : channelid.txt");

                        File.Copy(legancyToolChannelPath, legancyServiceChannelPath, true);
                        File.Delete(legancyToolChannelPath);
                    }
                }
                catch (Exception exp)
                {
                    Common.LogException(exp.ToString(), "MigrateLegancyGcmRepository : channelid.txt");
                }

                try
                {
                    // The legacy folder is deleted only when no files remain in it or any
                    // subfolder. Empty subfolders don't count.
                    if (Directory.Exists(legancySubPath))
                    {
                        string[] arrLstFiles = Directory.GetFiles(legancySubPath, "*", SearchOption.AllDirectories);

                        if (arrLstFiles == null || arrLstFiles.Length == 0)
                        {
                            Directory.Delete(legancySubPath, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex.ToString(), "cleanup temp file failed as GC");
                }
            }
            // Set even when steps failed, so a failed migration isn't retried during this process.
            lockGCMFinished = true;
        }

        /// <summary>
        /// 获取MD5值的字符串
        /// </summary>
        /// <param name="strContent"></param>
        /// <returns></returns>
        public static string GetHashString(string strContent)
        {
            // Returns the MD5 of the UTF-8 text as 32 lowercase hex characters.
            MD5CryptoServiceProvider oMD5 = new MD5CryptoServiceProvider();
            return Common.ToHexString(oMD5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(strContent)));
        }

        /// <summary>
        /// 16进制字符串
        /// </summary>
        /// <param name="arrData"></param>
        /// <returns></returns>
        public static string ToHexString(byte[] arrData)
        {
            // Each byte becomes two lowercase hex digits, e.g. {0x0A, 0xFF} gives "0aff". Null
            // gives "".
            StringBuilder objRes = new StringBuilder();
            if (arrData != null)
            {
                foreach (byte b in arrData)
                {
                    objRes.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
                }
            }

            return objRes.ToString();
        }

        /// <summary>
        /// 1、16进制输出的字符串
        /// </summary>
        /// <param name="arrData"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static string ToHexString(byte[] arrData, int index, int count)
        {
            StringBuilder objRes = new StringBuilder();

            // An invalid range, including a count of 0, gives "" instead of throwing.
            if (arrData != null && index >= 0 && count > 0 && (index + count) <= arrData.Length)
            {
                for (int i = 0; i < count; i++)
                {
                    objRes.Append(Convert.ToString(arrData[index + i], 16).PadLeft(2, '0'));
                }
            }

            return objRes.ToString();
        }

        /// <summary>
        /// 转换成16进制数据
        /// </summary>
        /// <param name="strData"></param>
        /// <returns></returns>
        public static byte[] FromHexString(string strData)
        {
            byte[] arrH = null;
            if (!string.IsNullOrEmpty(strData))
            {
                // Pairs are read from the start and a trailing odd character is ignored, so "abc"
                // gives {0xAB}. Empty input gives null.
                int len = (int)Math.Floor((double)strData.Length / 2);
                arrH = new byte[len];
                for (int i = 0; i < len; i++)
                {
                    // A non-hex pair throws FormatException, and nothing in this method catches
                    // it.
                    arrH[i] = Convert.ToByte(strData.Substring(i * 2, 2), 16);
                }
            }

            return arrH;
        }
        #region 自己修改64位iTunes时的代码

        /// <summary>
        /// 检查是否是Sinf
        /// </summary>
        /// <param name="sinfDest"></param>
        /// <returns></returns>
        public static bool CheckSinf(byte[] sinfDest)
        {
            bool ret = false;

            // Fixed prefix compared byte by byte with the start of the input.
            byte[] HEAD_DATA = {
                                   0x00, 0x00, 0x04, 0x08, 0x73, 0x69, 0x6E, 0x66,
                                   0x00, 0x00, 0x00, 0x0C, 0x66, 0x72, 0x6D, 0x61,
                                   0x67, 0x61, 0x6D, 0x65, 0x00, 0x00, 0x00, 0x14,
                                   0x73, 0x63, 0x68, 0x6D, 0x00, 0x00, 0x00, 0x00,
                                   0x69, 0x74, 0x75, 0x6E, 0x00, 0x00, 0x00, 0x00,
                                   0x00, 0x00, 0x03, 0x58, 0x73, 0x63, 0x68, 0x69,
                                   0x00, 0x00, 0x00, 0x0C
                               };

            // The input must be strictly longer than the prefix. An equal or shorter array gives
            // false, and null throws.
            if (sinfDest.Length > HEAD_DATA.Length)
            {
                bool isMatch = true;
                for (int i = 0; i < HEAD_DATA.Length; ++i)
                {
                    if (HEAD_DATA[i] != sinfDest[i])
                    {
                        isMatch = false;
                        break;
                    }
                }
                if (isMatch)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// 计算MD5哈希值
        /// </summary>
        /// <param name="aryData"></param>
        /// <returns></returns>
        public static string ComputeHashHex(byte[] aryData)
        {
            // Returns MD5 as lowercase hex, the same form as GetHashString but starting from raw
            // bytes.
            MD5CryptoServiceProvider oMD5 = new MD5CryptoServiceProvider();
            return Common.ToHexString(oMD5.ComputeHash(aryData));
        }
        #endregion

        public static bool IsDeleteSourceFile()
        {
            // Decided only by whether deletesrcfile.txt exists in the app folder.
            if (File.Exists(Path.Combine(Folder.AppFolder, "deletesrcfile.txt")))
            {
                return true;
            }

            return false;
        }

        #region 7z

        /// <summary>
        /// 7z解压文件
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="dirExtract"></param>
        /// <returns></returns>
        public static bool SevenZipExtract(string zipFile, string dirExtract)
        {
            return SevenZipExtract(zipFile, dirExtract, string.Empty, InArchiveFormat.Unknown, null);
        }

        /// <summary>
        /// 解压加密的7z文件
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="dirExtract"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool SevenZipExtract(string zipFile, string dirExtract, string password)
        {
            return SevenZipExtract(zipFile, dirExtract, password, InArchiveFormat.Unknown, null);
        }

        /// <summary>
        /// 解压指定格式的7z文件
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="dirExtract"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static bool SevenZipExtract(string zipFile, string dirExtract, InArchiveFormat format)
        {
            return SevenZipExtract(zipFile, dirExtract, string.Empty, format, null);
        }

        /// <summary>
        /// 解压指定文件
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="dirExtract"></param>
        /// <param name="password"></param>
        /// <param name="format"></param>
        /// <param name="fileNames"></param>
        /// <returns></returns>
        public static bool SevenZipExtract(string zipFile, string dirExtract, string password, InArchiveFormat format, params string[] fileNames)
        {
            bool blnSuccess = false;

            try
            {
                // An empty password and InArchiveFormat.Unknown are passed straight to the
                // extractor.
                SevenZipExtractor extractor = new SevenZipExtractor(zipFile, password, format);

                // With no names given, the whole archive is extracted.
                if (fileNames == null || fileNames.Length == 0)
                {
                    extractor.ExtractArchive(dirExtract);
                }
                else
                {
                    List<int> lstFileIdx = new List<int>();
                    foreach (var data in extractor.ArchiveFileData)
                    {
                        foreach (var fname in fileNames)
                        {
                            // An entry is picked if it sits under a top-level folder with that
                            // name, ends with the name (with or without a trailing slash), or has
                            // "/name/" in its path. For example "Payload" matches
                            // "Payload/a.app/x".
                            if (data.FileName.StartsWith(fname + "/")
                                || data.FileName.EndsWith(fname)
                                || data.FileName.EndsWith(fname + "/")
                                || data.FileName.Contains("/" + fname + "/"))
                            {
                                // An entry matching several names is added once for each match.
                                lstFileIdx.Add(data.Index);
                            }
                        }
                    }

                    extractor.ExtractFiles(dirExtract, lstFileIdx.ToArray());
                }
                // Success means no exception was thrown. Every failure, such as a bad password or
                // a missing archive, gives false.
                blnSuccess = true;
            }
            catch { }

            return blnSuccess;
        }

        /// <summary>
        /// 压缩为7ZIP格式
        /// </summary>
        /// <param name="dirCompress"></param>
        /// <param name="zipFile"></param>
        /// <returns></returns>
        public static bool SevenZipCompress(string dirCompress, string zipFile)
        {
            // Shortcut for no password, the default method and normal compression level.
            return SevenZipCompress(dirCompress, zipFile, string.Empty, CompressionMethod.Default, CompressionLevel.Normal);
        }

        /// <summary>
        /// 7z压缩
        /// </summary>
        /// <param name="dirCompress"></param>
        /// <param name="zipFile"></param>
        /// <param name="password"></param>
        /// <param name="method"></param>
        /// <param name="compressLevel"></param>
        /// <returns></returns>
        public static bool SevenZipCompress(string dirCompress, string zipFile, string password, CompressionMethod method, CompressionLevel compressLevel)
        {
            bool blnSuccess = false;
            try
            {
                SevenZipCompressor compressor = new SevenZipCompressor();
                compressor.CompressionMethod = method;
                compressor.CompressionLevel = compressLevel;
                // Compresses the folder recursively (the true argument) and uses the password when
                // one is given.
                compressor.CompressDirectory(dirCompress, zipFile, true, password);

                blnSuccess = true;
            }
            catch { }

            return blnSuccess;
        }
        #endregion

        #region 推相关
        public static string GetTuiAppSKU(bool blnPad)
        {
            string strProductName = string.Empty;

            // Thai language gets one pair of names and every other language gets the standard
            // pair.
            LanguageType type = Folder.LangType;
            if (type == LanguageType.th_TH)
            {
                //地区版本，泰国版本
                if (blnPad)
                {
                    strProductName = "iTunes Manager for iPad";
                }
                else
                {
                    strProductName = "iTunes Manager";
                }
            }
            else
            {
                //标准版
                if (blnPad)
                {
                    strProductName = "iTools for iPad";
                }
                else
                {
                    strProductName = "iTools";
                }
            }

            // The IsPanda check comes last, so its names win over the language choice.
            if (Utility.IsPanda())
            {
                if (blnPad)
                {
                    strProductName = "Itools for iPad";
                }
                else
                {
                    strProductName = "iTools";
                }
            }

            return strProductName;
        }

        /// <summary>
        /// 获取自有应用SKU
        /// </summary>
        /// <param name="strProductType"></param>
        /// <returns></returns>
        public static string GetTuiAppSKU(string strProductType)
        {
            bool blnPad = false;
            // A product type beginning with the pad prefix, in any case, picks the pad name.
            if (strProductType.ToLower().StartsWith("ipad"))
            {
                blnPad = true;
            }

            return GetTuiAppSKU(blnPad);
        }

        private static string[] arrDNS = null;
        /// <summary>
        /// Unless a refresh is asked for, the cached array is returned. A refresh replaces it with
        /// a new two-entry array and logs it.
        /// </summary>
        public static string[] GetDNS(bool isRefresh)
        {
            if (!isRefresh && arrDNS != null)
            {
                return arrDNS;
            }

            arrDNS = new string[] { "", "" };
            try
            {
                Common.Log(string.Format("WLAN设置前： 首选DNS：{0} 备用DNS：{1}", arrDNS[0], arrDNS[1]));
            }
            catch { }
            return arrDNS;
        }

        public static string[] GetDNS()
        {
            return GetDNS(false);
        }

        public static bool SetDNS()
        {
            return SetDNS("223.5.5.5", "114.114.114.114");
        }

        public static bool SetDNS(string strDNS1, string strDNS2)
        {
            try
            {
                if (strDNS1 != null && strDNS2 != null)
                {
                    Common.Log(string.Format("WLAN设置成功： 首选DNS：{0} 备用DNS：{1}", strDNS1, strDNS2));
                }
            }
            catch { }

            return true;
        }

        public static bool ProcessExist(string strProcess)
        {
            bool blnResult = false;
            try
            {
                // Process names are compared case-insensitively and without an extension.
                foreach (Process pp in Process.GetProcesses())
                {
                    if (pp.ProcessName.Equals(strProcess, StringComparison.OrdinalIgnoreCase))
                    {
                        blnResult = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "ProcessExist");
            }

            return blnResult;
        }

        /// <summary>
        /// 根据Modube判断Process
        /// </summary>
        /// <param name="strModubeName"></param>
        /// <returns></returns>
        public static List<string> GetProcessByModube(string strModubeName)
        {
            List<string> lstResult = new List<string>();
            // Lists the names of processes that have loaded a module with the given name, compared
            // case-insensitively and without duplicates.
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    // Reading another process's modules can throw, and the per-process catch then
                    // skips that process.
                    foreach (ProcessModule pm in p.Modules)
                    {
                        if (pm.ModuleName.ToLower() == strModubeName.ToLower())
                        {
                            if (!lstResult.Contains(p.ProcessName))
                            {
                                lstResult.Add(p.ProcessName);
                            }
                        }
                    }
                }
                catch { }
            }

            return lstResult;
        }

        public static void StartSystemServer(string strServerName)
        {
        }

        /// <summary>
        /// The IsPanda check picks the alternate image set, and isHD picks the HD variant within
        /// it.
        /// </summary>
        public static string GetTuiMark(bool isHD)
        {
            string tuiMark = "";
            if (Utility.IsPanda())
            {
                if (isHD)
                {
                    tuiMark = "tui_mark_hd_panda.png";
                }
                else
                {
                    tuiMark = "tui_mark_panda.png";
                }
            }
            else
            {
                if (isHD)
                {
                    tuiMark = "tui_mark_hd.png";
                }
                else
                {
                    tuiMark = "tui_mark.png";
                }
            }
            return tuiMark;
        }
        #endregion

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="strTitle"></param>
        /// <param name="strMailContent"></param>
        /// <param name="strAddressTo"></param>
        /// <returns></returns>
        public static string SendMail(string strTitle, string strMailContent, string strAddressTo)
        {
            // Wraps the single address in a list for the main overload.
            List<string> lstAddressTo = new List<string>();
            lstAddressTo.Add(strAddressTo);
            return SendMail(strTitle, strMailContent, lstAddressTo);
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="strTitle"></param>
        /// <param name="strMailContent"></param>
        /// <param name="listAddressTo"></param>
        /// <returns></returns>
        public static string SendMail(string strTitle, string strMailContent, List<string> listAddressTo)
        {
            string strResult = string.Empty;

            // Without recipients nothing is sent and "" is returned.
            if (listAddressTo == null || listAddressTo.Count == 0)
                return strResult;

            // A null title or body is sent as an empty string.
            if (strTitle == null)
            {
                strTitle = "";
            }

            if (strMailContent == null)
            {
                strMailContent = "";
            }

            //注意1：内容中禁止使用'"','<','>'，ASCII控制符(0-32)，回车、tab 。

            try
            {
                string strMaillist = "";
                JsonArray jaTemp = new JsonArray();
                // Blank addresses are skipped.
                foreach (string strTemp in listAddressTo)
                {
                    if (!string.IsNullOrEmpty(strTemp))
                    {
                        jaTemp.Add(strTemp);
                        strMaillist = string.Format("{0},{1}", strMaillist, strTemp);
                    }
                }

                strMaillist = strMaillist.Trim(',');

                // The body is escaped with XmlReplace first and line breaks become "<RETURN>"
                // after that, so the markers keep their angle brackets.
                strMailContent = XmlReplace(strMailContent)
                                    .Replace("\r\n", "<RETURN>")
                                    .Replace("\n", "<RETURN>");

                // The JSON body holds an address array plus subject and content.
                JsonObject jsonBody = new JsonObject();
                jsonBody.Add("address", jaTemp);
                jsonBody.Add("subject", strTitle);
                jsonBody.Add("content", strMailContent);

                string url = "http://mail.example:8000/index.php?r=mail/toolsmail";
                string strComment = "";
                string strPostData = JsonParser.SaveString(jsonBody);
                byte[] arrPostData = Encoding.UTF8.GetBytes(strPostData);
                // Posts the JSON with 60000 as the timeout and returns the response text. Errors
                // are logged and give "".
                strResult = Utility.GetContentStringFromUrl(url, Encoding.UTF8, 60000, string.Empty, ref strComment, arrPostData, "application/json");
            }
            catch (Exception ex)
            {
                Utility.LogException(ex.ToString(), "SendMail");
            }

            return strResult;
        }

        /// <summary>
        /// 发送钉钉群的消息,markdown格式
        /// </summary>
        /// <param name="strTitle"></param>
        /// <param name="strMessage"></param>
        /// <param name="strToken"></param>
        /// <returns></returns>
        public static bool SendDingMessageAsMarkDown(string strTitle, string strMessage, string strToken)
        {
            // Shortcut: nobody mentioned, a 20-second timeout and no trace logging.
            return SendDingMessageAsMarkDown(strTitle, strMessage, strToken, false, new List<string>(), 20, false);
        }

        public static bool SendDingMessageAsMarkDown(string strTitle, string strMessage, string strToken, bool printLog)
        {
            return SendDingMessageAsMarkDown(strTitle, strMessage, strToken, false, new List<string>(), 20, printLog);
        }

        public static bool SendDingMessageAsMarkDown(string strTitle, string strMessage, string strToken, int timeOutAsSencond, bool printLog)
        {
            return SendDingMessageAsMarkDown(strTitle, strMessage, strToken, false, new List<string>(), timeOutAsSencond, printLog);
        }

        public static bool SendDingMessageAsMarkDown(string strTitle, string strMessage, string strToken, bool isAtAll, List<string> listPhoneNumber, int timeOutAsSencond)
        {
            return SendDingMessageAsMarkDown(strTitle, strMessage, strToken, false, new List<string>(), 20, false);
        }

        public static bool SendDingMessageAsMarkDown(string strTitle, string strMessage, string strToken, bool isAtAll, List<string> listPhoneNumber, int timeOutAsSencond, bool printLog)
        {
            bool blnRes = false;
            string strResult = string.Empty;

            StringBuilder strLogCache = new StringBuilder();
            HttpWebRequest objRequest = null;
            HttpWebResponse objResponse = null;
            try
            {
                // A message and a token are both required. Without either, false is returned and
                // no request is made.
                if (!string.IsNullOrEmpty(strMessage) && !string.IsNullOrEmpty(strToken))
                {
                    // A timeout of 0 or less becomes 20 seconds.
                    if (timeOutAsSencond <= 0)
                    {
                        timeOutAsSencond = 20;
                    }

                    if (string.IsNullOrEmpty(strTitle))
                    {
                        // With no title, the first 30 characters of the message are used.
                        strTitle = strMessage.Substring(0, strMessage.Length > 30 ? 30 : strMessage.Length);
                    }

                    // Builds markdown: a level-6 heading with the title, then each message line as
                    // a quote. For example "a\nb" becomes "###### t", ">a", ">b".
                    string[] arrMsg = strMessage.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    StringBuilder strMark = new StringBuilder();
                    strMark.AppendLine(string.Format("###### {0}", strTitle));
                    foreach (string text in arrMsg)
                    {
                        strMark.AppendLine(string.Format(">{0}", text));
                    }

                    JsonObject jsonBody = new JsonObject();
                    jsonBody.Add("title", strTitle);
                    jsonBody.Add("text", strMark.ToString());

                    JsonObject jsonAt = new JsonObject();
                    // isAtAll is always written. Phone numbers are added only when the list is
                    // non-empty.
                    jsonAt.Add("isAtAll", isAtAll);

                    if (listPhoneNumber != null && listPhoneNumber.Count > 0)
                    {
                        JsonArray jaPhone = new JsonArray();
                        foreach (string phone in listPhoneNumber)
                        {
                            jaPhone.Add(phone);
                        }
                        jsonAt.Add("atMobiles", jaPhone);
                    }

                    JsonObject jsonAll = new JsonObject()
                    {
                        { "msgtype", "markdown" },
                        { "markdown", jsonBody },
                        { "at", jsonAt }
                    };

                    string strResultColl = JsonParser.SaveString(jsonAll);

                    byte[] arrPostValue = Encoding.UTF8.GetBytes(strResultColl);
                    // The token goes in the query string, and the trace line below replaces it
                    // with "***".
                    string strServer = string.Format("https://oapi.dingtalk.com/robot/send?access_token={0}", strToken);
                    objRequest = (HttpWebRequest)WebRequest.Create(new Uri(strServer));
                    objRequest.Method = "POST";
                    objRequest.ContentType = "application/json; charset=utf-8";
                    // The timeout is converted from seconds to milliseconds.
                    objRequest.Timeout = 1000 * timeOutAsSencond;
                    objRequest.ContentLength = arrPostValue.Length;

                    // Builds a request and response trace, which is written only when printLog is
                    // set.
                    strLogCache.AppendLine("----------Request Start----------");
                    strLogCache.AppendLine(String.Format("{0}  {1}  HTTP/{2}", objRequest.Method, strServer.Replace(strToken, "***"), objRequest.ProtocolVersion.ToString()));
                    strLogCache.AppendLine(String.Format("Host:{0}", objRequest.RequestUri.Host));
                    strLogCache.AppendLine(String.Format("Connection:{0}", objRequest.KeepAlive ? "Keep-Alive" : "Close"));

                    foreach (string o in objRequest.Headers.Keys)
                    {
                        strLogCache.AppendLine(string.Format("{0}: {1}", o, objRequest.Headers[o]));
                    }

                    // The response is read while the request stream is still open inside this
                    // using block.
                    using (Stream requestStream = objRequest.GetRequestStream())
                    {
                        strLogCache.AppendLine(String.Format("Content-Length={0}", arrPostValue.Length));
                        strLogCache.AppendLine("");
                        strLogCache.AppendLine(strResultColl);
                        strLogCache.AppendLine("");
                        strLogCache.AppendLine("");

                        requestStream.Write(arrPostValue, 0, arrPostValue.Length);

                        objResponse = objRequest.GetResponse() as HttpWebResponse;
                        using (StreamReader sr = new StreamReader(objResponse.GetResponseStream()))
                        {
                            strResult = sr.ReadToEnd();
                        }
                    }
                    // The reply is HTML-decoded before checking for success.
                    strResult = HttpUtility.HtmlDecode(strResult);
                    // Success means the reply contains "\"errcode\":0". Anything else, including
                    // an empty reply, is false.
                    blnRes = strResult.Contains("\"errcode\":0");
                }
            }
            catch (Exception ex)
            {
                strLogCache.AppendLine("----------Error Message----------");
                strLogCache.AppendLine(ex.ToString());
                LogException(ex.ToString(), "SendDingMessageAsMarkDown");
            }
            // The response part of the trace is added even after an exception, and shows "<Error
            // respond>" only when strResult is null.
            strLogCache.AppendLine("----------Response Start----------");
            if (objResponse != null)
            {
                strLogCache.AppendLine(String.Format("HTTP/{0} {1}", objResponse.ProtocolVersion.ToString(), objResponse.StatusCode.ToString()));
                foreach (string o in objResponse.Headers.Keys)
                {
                    strLogCache.AppendLine(string.Format("{0}: {1}", o, objResponse.Headers[o]));
                }
                strLogCache.AppendLine("");
            }
            strLogCache.AppendLine(strResult == null ? "<Error respond>" : strResult);
            strLogCache.AppendLine("----------Response End----------");
            // The trace goes through a forced Log call, using the method name as the file prefix.
            if (printLog)
            {
                Log(strLogCache.ToString(), "SendDingMessageAsMarkDown", true);
            }

            if (strLogCache != null)
            {
                strLogCache.Length = 0;
            }

            return blnRes;
        }

        /// <summary>
        /// Unlike the markdown variant, strMessage is sent as the whole JSON body, so the caller
        /// must pass complete JSON.
        /// </summary>
        public static bool SendDingMessage(string strMessage, string strToken)
        {
            bool blnRes = false;
            try
            {
                if (!string.IsNullOrEmpty(strMessage) && !string.IsNullOrEmpty(strToken))
                {
                    // There is no timeout setting, so HttpWebRequest's default applies.
                    byte[] arrPostValue = Encoding.UTF8.GetBytes(strMessage);
                    HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(new Uri(string.Format("https://oapi.dingtalk.com/robot/send?access_token={0}", strToken)));
                    objRequest.Method = "POST";
                    objRequest.ContentType = "application/json; charset=utf-8";
                    objRequest.ContentLength = arrPostValue.Length;

                    string strResult = string.Empty;
                    using (Stream RequestTrack = objRequest.GetRequestStream())
                    {
                        RequestTrack.Write(arrPostValue, 0, arrPostValue.Length);
                        using (HttpWebResponse response = (HttpWebResponse)objRequest.GetResponse())
                        {
                            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                            {
                                strResult = sr.ReadToEnd();
                            }
                        }
                    }

                    strResult = HttpUtility.HtmlDecode(strResult);

                    // Uses the same success test as the markdown variant.
                    blnRes = strResult.Contains("\"errcode\":0");
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "SendDingMessage");
            }

            return blnRes;
        }

        /// <summary>
        /// 钉钉报警后端请求
        /// </summary>
        /// <param name="strTokenKey"></param>
        /// <param name="strTitle"></param>
        /// <param name="strMessage"></param>
        /// <returns></returns>
        public static bool SendDingMessageByServer(string strTokenKey, string strTitle, string strMessage)
        {
            bool blnRes = false;
            try
            {
                if (!string.IsNullOrEmpty(strMessage) && !string.IsNullOrEmpty(strTokenKey))
                {
                    // The body is the short-key JSON built by GetPostValue.
                    byte[] arrPostValue = GetPostValue(strTokenKey, strTitle, strMessage);
                    // Posts to a fixed relay endpoint instead of sending to the robot URL
                    // directly.
                    HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create(new Uri("http://203.0.113.10/api/ding"));
                    objRequest.Method = "POST";
                    objRequest.ContentType = "application/json; charset=utf-8";
                    objRequest.ContentLength = arrPostValue.Length;

                    string strResult = string.Empty;
                    using (Stream RequestTrack = objRequest.GetRequestStream())
                    {
                        RequestTrack.Write(arrPostValue, 0, arrPostValue.Length);
                        using (HttpWebResponse response = (HttpWebResponse)objRequest.GetResponse())
                        {
                            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                            {
                                strResult = sr.ReadToEnd();
                            }
                        }
                    }

                    strResult = HttpUtility.HtmlDecode(strResult);

                    // The relay's reply is checked with the same errcode test.
                    blnRes = strResult.Contains("\"errcode\":0");
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "SendDingMessageByServer");
            }

            return blnRes;
        }

        public static byte[] GetPostValue(string strTokenKey, string strTitle, string strMessage)
        {
            // Builds JSON with short keys: k for the token key, t for the title and c for the
            // message.
            JsonObject joJson = new JsonObject();
            joJson.Add("k", strTokenKey);
            joJson.Add("t", strTitle);
            joJson.Add("c", strMessage);

            JsonWriter writer = new JsonWriter();
            joJson.Write(writer);
            string jsonRes = writer.ToString();

            return Encoding.UTF8.GetBytes(jsonRes);
        }

        /// <summary>
        /// 全角转换为半角
        /// </summary>
        /// <param name="strContent"></param>
        /// <returns></returns>
        public static string ChangeStringFullMode2HalfMode(string strContent)
        {
            // Null or empty input gives "".
            string strRes = "";
            if (string.IsNullOrEmpty(strContent))
            {
                return strRes;
            }
            char[] arrContent = strContent.ToCharArray();
            for (int i = 0; i < arrContent.Length; i++)
            {
                // Code 12288 becomes an ordinary space.
                if (arrContent[i] == 12288)
                {
                    arrContent[i] = ' ';
                }
                else if (arrContent[i] > 65280 && arrContent[i] < 65375)
                {
                    // Codes strictly between 65280 and 65375 are moved down by 65248, e.g. 65281
                    // becomes 33 and 65345 becomes 97. The two bounds themselves are left
                    // unchanged.
                    arrContent[i] = (char)(arrContent[i] - 65248);
                }
            }
            strRes = new string(arrContent);
            return strRes;
        }

        public static void ShareQzome(ShareQzomeInfo info)
        {
            // The share URL is filled from the info fields and opened through OpenExplorer.
            // Because it is not an existing file, it goes to Process.Start.
            OpenExplorer(string.Format("https://sns.qzone.qq.com/cgi-bin/qzshare/cgi_qzshare_onekey?url={0}&showcount={1}&desc={2}&summary={3}&title={4}&site={5}&pics={6}&style={7}&width={8}&height={9}", info.StrUrl, info.IntShowcount, info.StrContent, info.StrSummary, info.StrTitle, info.StrSite, info.StrPics, info.IntStyle, info.IntWidth, info.IntHeight));
        }

        public static void JoinQQ(QQNumber qn)
        {
            string strUrl = "http://wpa.qq.com/msgrd?v=3&uin=100000001&site=qq&menu=yes";
            // An enum value with no case keeps the initial URL.
            switch (qn)
            {
                case QQNumber.Q2411775764:
                    strUrl = "http://wpa.qq.com/msgrd?v=3&uin=100000001&site=qq&menu=yes";
                    break;
                case QQNumber.Q2634280687:
                    strUrl = "http://wpa.qq.com/msgrd?v=3&uin=100000002&site=qq&menu=yes";
                    break;
            }
            OpenExplorer(strUrl);
        }

        public static void JoinQQGroup(QQGroupNumber QQNumber)
        {
            string strUrl = "http://shang.qq.com/wpa/qunwpa?idkey=YOUR_GROUP_IDKEY_DEFAULT";
            // As in JoinQQ, an unlisted value opens the initial URL.
            switch (QQNumber)
            {
                case QQGroupNumber.Q11907135:
                    strUrl = "http://shang.qq.com/wpa/qunwpa?idkey=YOUR_GROUP_IDKEY_1";
                    break;
                case QQGroupNumber.Q474680156:
                    strUrl = "http://shang.qq.com/wpa/qunwpa?idkey=YOUR_GROUP_IDKEY_2";
                    break;
                case QQGroupNumber.Q587033524:
                    strUrl = "http://shang.qq.com/wpa/qunwpa?idkey=YOUR_GROUP_IDKEY_3";
                    break;
                case QQGroupNumber.Q172251247:
                    strUrl = "http://shang.qq.com/wpa/qunwpa?idkey=YOUR_GROUP_IDKEY_4";
                    break;
                case QQGroupNumber.Q659942151:
                    strUrl = "http://shang.qq.com/wpa/qunwpa?idkey=YOUR_GROUP_IDKEY_5";
                    break;
            }
            OpenExplorer(strUrl);
        }

        #region Get_机器码

        /// <summary>
        /// 获取硬盘编号
        /// mac:diskutil info / Volume UUID
        /// </summary>
        /// <returns></returns>
        public static string GetDiskDriveSN()
        {
            if (string.IsNullOrEmpty(sDiskDriveSN))
            {
            }

            return sDiskDriveSN;
        }

        /// <summary>
        /// 主板编码
        /// </summary>
        /// <returns></returns>
        public static string GetBaseBoardSN()
        {
            if (string.IsNullOrEmpty(sBaseBoardSN))
            {
            }

            return sBaseBoardSN;
        }

        /// <summary>
        /// CPU ID 最快速
        /// </summary>
        /// <returns></returns>
        public static string GetProcessorId()
        {
            if (string.IsNullOrEmpty(sProcessorId))
            {
            }

            return sProcessorId;
        }

        /// <summary>
        /// BIOS ID
        /// </summary>
        /// <returns></returns>
        public static string GetBIOSID()
        {
            if (string.IsNullOrEmpty(sBIOSId))
            {
            }

            return sBIOSId;
        }

        /// <summary>
        /// 其它硬盘
        /// </summary>
        /// <returns></returns>
        public static string GetHardDiskID1()
        {
            if (string.IsNullOrEmpty(sHardDiskId1))
            {
            }

            return sHardDiskId1;
        }

        /// <summary>
        /// 其它硬盘 在PGI拿到
        /// </summary>
        /// <returns></returns>
        public static string GetHardDiskID2()
        {
            if (string.IsNullOrEmpty(sHardDiskId2))
            {
            }

            return sHardDiskId2;
        }

        /// <summary>
        /// iOS字符串版本转数字版本
        /// </summary>
        /// <param name="strVersion">字符串型版本</param>
        /// <returns>Int型版本</returns>
        public static int IOSStrVersionToIntVersion(string strVersion)
        {
            // Weights the first three parts 100, 10 and 1, e.g. "16.4.1" gives 1641. A bad part is
            // logged, and the total built so far is kept, so "7.a" gives 700.
            int iosVerInt = 0;

            try
            {
                // Null input throws on Length, which is caught and gives 0.
                if (strVersion.Length > 0)
                {
                    string[] vers = strVersion.Split(new char[] { '.' });
                    if (vers.Length >= 1)
                        iosVerInt = Convert.ToInt32(vers[0]) * 100;
                    if (vers.Length >= 2)
                        iosVerInt += Convert.ToInt32(vers[1]) * 10;
                    if (vers.Length >= 3)
                        iosVerInt += Convert.ToInt32(vers[2]);
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "ios version tointtyping exception : " + strVersion);
            }

            return iosVerInt;
        }

        /// <summary>
        /// The id is the lowercase MD5 hex of a fixed prefix plus serial number and UUID. It is
        /// cached only when non-empty.
        /// </summary>
        public static string GetComputerID()
        {
            if (!string.IsNullOrEmpty(m_computerId))
            {
                return m_computerId;
            }

            string source = string.Empty;

            // Serial comes before UUID, so swapping the order would change every stored id.
            source = GetMacSerialNumber() + GetMacUUID();
            // ToHexString already gives lowercase, so ToLower doesn't change the result.
            m_computerId = GetMd5Hex("YOUR_ID_SALT" + source).ToLower();
            return m_computerId;
        }

        /// <summary>
        /// Computed the same way as GetComputerID but cached in its own field.
        /// </summary>
        public static string GetComputerIDNew()
        {
            if (!string.IsNullOrEmpty(m_computerIdNew))
            {
                return m_computerIdNew;
            }

            string source = string.Empty;
            source = GetMacSerialNumber() + GetMacUUID();
            m_computerIdNew = GetMd5Hex("YOUR_ID_SALT" + source).ToLower();
            return m_computerIdNew;
        }
        /// <summary>
        /// Returns the platform UUID, cached here in addition to GetMacUUID's own cache.
        /// </summary>
        public static string GetComputerUDID()
        {
            if (!string.IsNullOrEmpty(m_computerUdid))
            {
                return m_computerUdid;
            }

            string source = string.Empty;
            m_computerUdid = GetMacUUID();
            return m_computerUdid;
        }
        /// <summary>
        /// Same as GetComputerUDID but with a separate cache field.
        /// </summary>
        public static string GetComputerUDIDNew()
        {
            if (!string.IsNullOrEmpty(m_computerUdidNew))
            {
                return m_computerUdidNew;
            }

            string source = string.Empty;
            m_computerUdidNew = GetMacUUID();
            return m_computerUdidNew;
        }

        /// <summary>
        /// Returns the serial number, cached after the first non-empty result.
        /// </summary>
        public static string GetComputerSN()
        {
            if (!string.IsNullOrEmpty(m_computerSN))
            {
                return m_computerSN;
            }

            string source = string.Empty;
            m_computerSN = GetMacSerialNumber();
            return m_computerSN;
        }

        /// <summary>
        /// 物理内存大小
        /// </summary>
        /// <returns></returns>
        public static long GetPhisicalMemory()
        {
            return 0;
        }

        /// <summary>
        /// Creates the computer info.
        /// </summary>
        /// <param name="strFolder">The STR folder.</param>
        public static void CreateComputerInfo(string strFolder)
        {
            try
            {
                // Makes sure the folder exists, then writes one file named by the current date.
                Folder.CheckFolder(strFolder);
                // The file is named by the yyyy-MM-dd stamp, so repeated runs on the same day
                // overwrite it.
                string strPath = Path.Combine(strFolder, string.Format("{0}.txt", DateTime.Now.ToString("yyyy-MM-dd")));

                //硬盘序列号,CPU ID,物理网卡
                string privateKey = "YOUR_INFO_KEY";

                // Each item is written as "Name=value" and DES-encrypted to Base64 with the same
                // string as key and IV. If encryption fails, that item's plain text is written
                // instead.
                string szHardDiskId = EncryptDES("HardDiskId=" + Common.GetHardDiskID2(), privateKey, privateKey);
                string szCPUId = EncryptDES("CPUId=" + Common.GetProcessorId(), privateKey, privateKey);
                string szMacAddress = EncryptDES("MacAddress=" + Common.GetMacAddress(), privateKey, privateKey);
                string szComputerId = EncryptDES("ComputerId=" + Common.GetComputerID(), privateKey, privateKey);

                // The four encrypted values are joined with '|', each one after its own label.
                string szText = string.Format("szHardDiskId={0}|szCPUId={1}|szMacAddress={2}|szComputerId={3}", szHardDiskId, szCPUId, szMacAddress, szComputerId);

                // An existing file for the day is deleted before writing.
                if (File.Exists(strPath))
                {
                    File.Delete(strPath);
                }

                using (StreamWriter sw = new StreamWriter(strPath, true, Encoding.UTF8))
                {
                    sw.WriteLine(szText);
                }

                // Opens the folder after writing. Errors anywhere in the method are only logged.
                Common.OpenExplorer(strFolder);
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "CreateComputerInfo");
            }
        }

        public static bool IsServiceStart(string serviceName)
        {
            return false;
        }
        #endregion

        static public void KillProcess(string appName)
        {
            // Passes appName as $1 to the kill script, which sends SIGTERM (kill -15) to every
            // process whose ps line contains a space, the name and a slash.
            RunShellScript(ScriptKillApp, appName);
        }

        /// <summary>
        /// Gets the hard disk space.
        /// </summary>
        /// <param name="str_HardDiskName">Name of the STR_ hard disk.</param>
        /// <returns></returns>
        static public long GetHardDiskSpace(string str_HardDiskName)
        {
            long totalSize = 0;
            // ":\" is appended when missing, so "C" becomes "C:\".
            if (!str_HardDiskName.EndsWith(@":\"))
            {
                str_HardDiskName += (@":\");
            }
            // Returns the free space of the drive whose name matches exactly, or 0 when none
            // matches.
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.Name == str_HardDiskName)
                {
                    // Free bytes are divided by 1048576 with integer division, e.g. 5368709120
                    // gives 5120.
                    totalSize = drive.TotalFreeSpace / (1024 * 1024);
                }
            }
            return totalSize;
        }

        /// <summary>
        /// Create a New Guid
        /// </summary>
        /// <returns></returns>
        public static String NewGuid()
        {
            // The "D" format has 32 hex digits and 4 hyphens.
            return Guid.NewGuid().ToString(@"D");
        }

        /// <summary>
        /// 根据不同系统获得UniqueID
        /// </summary>
        public static string Unique_ID
        {
            // Falls back in order: UUID, then serial number, then MAC address. Each of those
            // caches its own result.
            get
            {
                string strUniqueID = Common.GetMacUUID();
                if (string.IsNullOrEmpty(strUniqueID))
                {
                    // Used only when the UUID lookup gave an empty string.
                    strUniqueID = Common.GetMacSerialNumber();
                }

                if (string.IsNullOrEmpty(strUniqueID))
                {
                    // The MAC address is the last fallback and may itself be "".
                    strUniqueID = Common.GetMacAddress();
                }

                return strUniqueID;
            }
        }
    }
}
