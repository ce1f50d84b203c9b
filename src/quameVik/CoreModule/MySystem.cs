/*
 * Gathers a snapshot of the host machine into one shared skMachineInfo and also exposes a few
 * fixed platform answers. The static constructor of MySystem creates MySystem.Current and at once
 * starts a background thread running LoadMachineInfo, which fills the snapshot's properties one by
 * one and then logs it as JSON. The fill runs asynchronously and without locking, so code that
 * reads Current soon after the type is first touched may see some fields still null or zero.
 * skMachineInfo, skLogicalDisk and skDiskInfo are plain get/set property containers, and the
 * machine info starts with empty disk lists.
 */
using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;
using quameVik.Device;
using System.Net.NetworkInformation;

namespace quameVik.CoreModule
{
    /// <summary>
    /// Static facade whose one piece of state is Current, built once per process by the static
    /// constructor.
    /// </summary>
    public class MySystem
    {
        #region Current属性
        /// <summary>
        /// Get-only static property, so it can be assigned only in the static constructor; the
        /// object itself stays mutable and LoadMachineInfo fills it in place.
        /// </summary>
        public static skMachineInfo Current { get; }
        #endregion

        static MySystem()
        {
            Current = new skMachineInfo();
            // Background thread, so it never keeps the process alive; if the app exits first,
            // loading stops partway and nothing waits for it to finish.
            System.Threading.Thread getMachineInfo = new System.Threading.Thread(LoadMachineInfo) { IsBackground = true };
            getMachineInfo.Start();
        }

        /// <summary>
        /// Empty body: calling it just forces the static constructor to run, which starts the
        /// machine-info load early instead of on first use of Current.
        /// </summary>
        public static void Init()
        {

        }

        private static void LoadMachineInfo()
        {
            // One try covers every assignment, so the first exception skips all later ones; fields
            // set before it keep their values, and only the exception text is logged.
            try
            {
                Current.OSDisplayVersion = GetOSDisplayVersion();
                Current.DefaultUserAgent = GetDefaultUserAgent();
                Current.InnerIp = Common.GetIPAddress();
                Current.ComputerName = System.Environment.MachineName;
                Current.MACAddress = Common.GetMacAddress();
                Current.OSInnerVersion = OSHelper.Win10ReleaseID.ToString();
                Current.OSBit = Common.IsOS_Of_64Bit() ? "64" : "32";
                Current.Version = Common.GetSoftVersion();
                // Must stay after the Version assignment above, since the integer is derived from
                // Current.Version.
                Current.BulidVersion = Common.GetVersionNumberFour(Current.Version);
                Current.AppBit = Common.IsX64 ? "64" : "32";
                Current.Channel = Common.GetChannelID();
                // Only the whole-hour part of today's UTC offset is kept, taken for the current
                // date so daylight saving applies; e.g. UTC+05:30 gives 5 and UTC-03:30 gives -3.
                Current.TimeZone = System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).Hours;
                Current.Lan = System.Globalization.CultureInfo.CurrentUICulture.Name;
                // Lan keeps the raw UI culture name, while HL takes the saved Language setting,
                // falling back to that same culture name, normalized by CheckLanguage to one of
                // four tags.
                Current.HL = CheckLanguage(IniHelper.GetValue<string>(SettingKey.Language, System.Globalization.CultureInfo.CurrentUICulture.Name));
                // Stores the app type enum as its integer value.
                Current.ProjectId = (int)Folder.AppType;
                Current.BIOSSerialNumber = Common.GetBIOSID();
                Current.BaseBoardSerialNumber = Common.GetBaseBoardSN();
                // Logs the finished snapshot as indented JSON through the exception logger; this
                // is reached only when every step above succeeded.
                Common.LogException(MyJson.ConvertToJsonString(MyJson.SerializeToDictionary(Current, true), true));
            }
            catch (System.Exception exp)
            {
                Common.LogException(exp.ToString(), "GetMachineInfo　exception");
            }
        }

        /// <summary>
        /// Maps a language name case-insensitively onto zh-cn, en-us, ja-jp or zh-tw and returns
        /// zh-cn for anything else; e.g. "EN-US" gives "en-us" and "fr-FR" gives "zh-cn". A null
        /// argument throws on ToLower.
        /// </summary>
        public static string CheckLanguage(string langName)
        {
            string lang = "zh-cn";
            switch (langName.ToLower())
            {
                case "zh-cn":
                    lang = "zh-cn";
                    break;
                case "en-us":
                    lang = "en-us";
                    break;
                case "ja-jp":
                    lang = "ja-jp";
                    break;
                case "zh-tw":
                    lang = "zh-tw";
                    break;
            }
            return lang;
        }

        /// <summary>
        /// Returns true unconditionally; no adapter is queried.
        /// </summary>
        public static bool IsSupportBluetooth()
        {
            return true;
        }

        private static string GetOSDisplayVersion()
        {
            return string.Empty;
        }

        /// <summary>
        /// Fixed platform name; nothing is detected at runtime.
        /// </summary>
        public static string GetOs()
        {
            return "windows";
        }

        /// <summary>
        /// Fixed user-agent string, stored in Current.DefaultUserAgent during loading.
        /// </summary>
        public static string GetDefaultUserAgent()
        {
            string defUserAgent = "Aria2c/1.30.0";
            return defUserAgent;
        }
    }

    /// <summary>
    /// Property bag describing one machine; each property is a plain get/set over its backing field
    /// with no validation, and the public setters let LoadMachineInfo fill it after construction.
    /// </summary>
    public class skMachineInfo
    {
        /// <summary>
        /// 软件版本
        /// </summary>
        private string _Version;
        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }
        private int _BulidVersion;
        /// <summary>
        /// Integer companion of Version, computed from it in LoadMachineInfo.
        /// </summary>
        public int BulidVersion
        {
            get { return _BulidVersion; }
            set { _BulidVersion = value; }
        }
        /// <summary>
        /// 操作系统类型
        /// </summary>
        private string _Os;
        public string Os
        {
            get { return _Os; }
            set { _Os = value; }
        }
        /// <summary>
        /// 操作系统版本
        /// </summary>
        private string _OSDisplayVersion;
        public string OSDisplayVersion
        {
            get { return _OSDisplayVersion; }
            set { _OSDisplayVersion = value; }
        }
        /// <summary>
        /// CPU序列号
        /// </summary>
        private string _CpuID;
        public string CpuID
        {
            get { return _CpuID; }
            set { _CpuID = value; }
        }

        /// <summary>
        /// 主板序列号
        /// </summary>
        private string _BaseBoardSerialNumber;
        public string BaseBoardSerialNumber
        {
            get { return _BaseBoardSerialNumber; }
            set { _BaseBoardSerialNumber = value; }
        }
        /// <summary>
        /// BIOS序列号
        /// </summary>
        private string _BIOSSerialNumber;
        public string BIOSSerialNumber
        {
            get { return _BIOSSerialNumber; }
            set { _BIOSSerialNumber = value; }
        }

        /// <summary>
        /// 硬盘UUID
        /// </summary>
        private string _UUID;
        public string UUID
        {
            get { return _UUID; }
            set { _UUID = value; }
        }
        /// <summary>
        /// 远控专用，设备型号
        /// </summary>
        private string _DeviceModel;
        public string DeviceModel
        {
            get { return _DeviceModel; }
            set { _DeviceModel = value; }
        }

        /// <summary>
        /// MAC地址
        /// </summary>
        private string _MACAddress;
        public string MACAddress
        {
            get { return _MACAddress; }
            set { _MACAddress = value; }
        }
        /// <summary>
        /// 声卡ID
        /// </summary>
        private string _SoundDeviceID;
        public string SoundDeviceID
        {
            get { return _SoundDeviceID; }
            set { _SoundDeviceID = value; }
        }
        /// <summary>
        /// Windows产品ID
        /// </summary>
        private string _ProductId;
        public string ProductId
        {
            get { return _ProductId; }
            set { _ProductId = value; }
        }

        /// <summary>
        /// 内网地址
        /// </summary>
        private string _InnerIp;
        public string InnerIp
        {
            get { return _InnerIp; }
            set { _InnerIp = value; }
        }
        /// <summary>
        /// 注册表中机器码
        /// </summary>
        private string _MachineGuid;
        public string MachineGuid
        {
            get { return _MachineGuid; }
            set { _MachineGuid = value; }
        }
        /// <summary>
        /// 计算机名称
        /// </summary>
        private string _ComputerName;
        public string ComputerName
        {
            get { return _ComputerName; }
            set { _ComputerName = value; }
        }
        /// <summary>
        /// 系统版本
        /// </summary>
        private string _OSVersion;
        public string OSVersion
        {
            get { return _OSVersion; }
            set { _OSVersion = value; }
        }
        /// <summary>
        /// 系统内部版本
        /// </summary>
        private string _OSInnerVersion;
        public string OSInnerVersion
        {
            get { return _OSInnerVersion; }
            set { _OSInnerVersion = value; }
        }
        /// <summary>
        /// 系统类型
        /// </summary>
        private string _OSBit;
        /// <summary>
        /// Holds "64" or "32" as text, taken from the operating-system bitness check.
        /// </summary>
        public string OSBit
        {
            get { return _OSBit; }
            set { _OSBit = value; }
        }

        /// <summary>
        /// 应用类型：x64,x32
        /// </summary>
        private string _AppBit;
        /// <summary>
        /// Holds "64" or "32" as text, taken from the bitness of the running process.
        /// </summary>
        public string AppBit
        {
            get { return _AppBit; }
            set { _AppBit = value; }
        }
        /// <summary>
        /// 默认UserAgent
        /// </summary>
        private string _DefaultUserAgent;
        public string DefaultUserAgent
        {
            get { return _DefaultUserAgent; }
            set { _DefaultUserAgent = value; }
        }
        /// <summary>
        /// 渠道
        /// </summary>
        private string _Channel;
        public string Channel
        {
            get { return _Channel; }
            set { _Channel = value; }
        }
        /// <summary>
        /// 时区
        /// </summary>
        private int _TimeZone;
        /// <summary>
        /// Whole hours of UTC offset, which can be negative.
        /// </summary>
        public int TimeZone
        {
            get { return _TimeZone; }
            set { _TimeZone = value; }
        }
        /// <summary>
        /// 默认语言
        /// </summary>
        private string _HL;
        /// <summary>
        /// Once loading reaches it, one of the four tags that CheckLanguage returns.
        /// </summary>
        public string HL
        {
            get { return _HL; }
            set { _HL = value; }
        }

        /// <summary>
        /// 本机使用语言
        /// </summary>
        private string _Lan;
        public string Lan
        {
            get { return _Lan; }
            set { _Lan = value; }
        }
        private List<skLogicalDisk> _LogicalDisks;
        public List<skLogicalDisk> LogicalDisks
        {
            get { return _LogicalDisks; }
            set { _LogicalDisks = value; }
        }
        private List<skDiskInfo> _Disks;
        public List<skDiskInfo> Disks
        {
            get { return _Disks; }
            set { _Disks = value; }
        }
        /// <summary>
        /// 软件类型
        /// </summary>
        private int _ProjectId;
        public int ProjectId
        {
            get { return _ProjectId; }
            set { _ProjectId = value; }
        }
        /// <summary>
        /// Creates both disk lists up front so callers can add items without null checks; the
        /// setters can still replace them with null.
        /// </summary>
        public skMachineInfo()
        {
            _LogicalDisks = new List<skLogicalDisk>();
            _Disks = new List<skDiskInfo>();
        }
    }

    /// <summary>
    /// Pairs a drive letter with a serial number, both held as text.
    /// </summary>
    public class skLogicalDisk
    {
        /// <summary>
        /// DriveLetter
        /// </summary>
        private string _DriveLetter;
        public string DriveLetter
        {
            get { return _DriveLetter; }
            set { _DriveLetter = value; }
        }
        /// <summary>
        /// Serialnumber
        /// </summary>
        private string _Serialnumber;
        public string Serialnumber
        {
            get { return _Serialnumber; }
            set { _Serialnumber = value; }
        }
    }

    /// <summary>
    /// Describes one physical disk; every value, including Size, is held as a string.
    /// </summary>
    public class skDiskInfo
    {
        /// <summary>
        /// DiskDrive
        /// </summary>
        private string _DiskDrive;
        public string DiskDrive
        {
            get { return _DiskDrive; }
            set { _DiskDrive = value; }
        }
        /// <summary>
        /// DeviceID
        /// </summary>
        private string _DeviceID;
        public string DeviceID
        {
            get { return _DeviceID; }
            set { _DeviceID = value; }
        }
        /// <summary>
        /// InterfaceType
        /// </summary>
        private string _InterfaceType;
        public string InterfaceType
        {
            get { return _InterfaceType; }
            set { _InterfaceType = value; }
        }
        /// <summary>
        /// Serialnumber
        /// </summary>
        private string _Serialnumber;
        public string Serialnumber
        {
            get { return _Serialnumber; }
            set { _Serialnumber = value; }
        }
        /// <summary>
        /// LogicalDisk
        /// </summary>
        private string _LogicalDisk;
        public string LogicalDisk
        {
            get { return _LogicalDisk; }
            set { _LogicalDisk = value; }
        }
        /// <summary>
        /// Size
        /// </summary>
        private string _Size;
        public string Size
        {
            get { return _Size; }
            set { _Size = value; }
        }
    }
}
