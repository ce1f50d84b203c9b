using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The application's shared values and small system helpers: version, OS, network and
    /// machine information, build switches, the keys the stores and the protocol use, DES text
    /// encryption, logging of exceptions and file serialization.
    /// </summary>
    public static class Common
    {
        #region 密钥

        /// <summary>
        /// DES key (and IV) of the local databases (messages, notifications, transfers). It only
        /// protects the program's own files, so any fixed 8-byte value used consistently works.
        /// </summary>
        public static readonly string DB_DES_KEY = "GvDbKey8";

        /// <summary>
        /// DES key (and IV) of the encrypted entry in the settings plist; local only, 8 bytes.
        /// </summary>
        public static readonly string BusinessRgbKeyString = "GvCfgKy8";

        // The values below are shared with the product's servers or the phone's agent; they
        // are not known here, so they stay null and the paths that use them fail the way the
        // code reports a failure.
        public static readonly string AES_KEY = null;
        public static readonly string Public_Key = null;
        public static readonly string Encrypted_Key = null;
        public static readonly string EncryptedCommand_Key = null;
        public static readonly string TCPSocket_Token = null;
        public static readonly string Salt = null;
        public static readonly string TOKEN_SALT = null;
        public static readonly string Token_Salt = null;
        public static readonly string CHECK_VALID_STRING = null;
        public static readonly string Local_Des_Key = null;

        /// <summary>
        /// The on-premises server a local-deploy build is made for; this build has none.
        /// </summary>
        public static readonly string LocalDeployUrl = string.Empty;

        public static bool IsLocalDeploy => !string.IsNullOrEmpty(LocalDeployUrl);

        static byte[] _businessKey;
        static byte[] _personalKey;

        /// <summary>
        /// Key of the business API's encrypted parameters and replies; set from the deploy
        /// configuration (AirSetting.LoadDomain), null until then.
        /// </summary>
        public static byte[] Get_Business_Key => _businessKey;

        public static void Set_Business_Key(byte[] key)
        {
            _businessKey = key;
        }

        /// <summary>
        /// Key of the personal (device) channel's encrypted messages; set like the business key.
        /// </summary>
        public static byte[] Get_Personal_Key => _personalKey;

        public static void Set_Personal_Key(byte[] key)
        {
            _personalKey = key;
        }

        #endregion

        #region 加密

        public static string EncryptDES(string encryptString, string pKey, string iKey)
        {
            return Utility.EncryptDES(encryptString, pKey, iKey);
        }

        public static string DecryptDES(string decryptString, string pKey, string iKey)
        {
            return Utility.DecryptDES(decryptString, pKey, iKey);
        }

        /// <summary>
        /// MD5 of the UTF-8 text as 32 lowercase hex digits.
        /// </summary>
        public static string GetHashString(string value)
        {
            return ObjectExtension.ToMD5(value);
        }

        /// <summary>
        /// Bytes as lowercase hex, two digits each: {0x0f, 0xa0} gives "0fa0".
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        public static byte[] FromHexString(string value)
        {
            return ObjectExtension.ConvertHexToBytes(value);
        }

        /// <summary>
        /// Picks len characters spread evenly over the token (remote support's key and IV are
        /// taken from the session key and the device id this way).
        /// </summary>
        public static string MakeRemoteSupportKey(string token, int len)
        {
            var id = "";
            var d = token.Length / len;
            for (var i = 0; i < len; i++)
            {
                var ind = i * d + i % d;
                id += token[ind];
            }
            return id;
        }

        /// <summary>
        /// The remote-support DES key: the hex key's bytes, each XOR-ed with the hex IV's bytes
        /// in turn.
        /// </summary>
        public static byte[] MakeRemoteSupportKey(string key1, string key2)
        {
            var arr1 = FromHexString(key1);
            var arr2 = FromHexString(key2);
            var cnt = 0;
            for (var i = 0; i < arr1.Length; i++)
            {
                arr1[i] = (byte)(arr1[i] ^ arr2[cnt % arr2.Length]);
                cnt++;
            }
            return arr1;
        }

        #endregion

        #region 开关

        // Build switches are marker files in DocumentFolder, as AirCommon keeps its test
        // switches: only their existence matters, and any file error reads as off.
        static bool GetSwitch(string name)
        {
            try
            {
                return File.Exists(Path.Combine(Folder.DocumentFolder, name));
            }
            catch
            {
                return false;
            }
        }

        static void SetSwitch(string name, bool value)
        {
            try
            {
                var path = Path.Combine(Folder.DocumentFolder, name);
                if (value)
                {
                    if (!File.Exists(path))
                    {
                        File.Create(path).Close();
                    }
                }
                else if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Debug mode (test servers, separate settings file). Kept across restarts, since the
        /// menu that switches it relaunches the program.
        /// </summary>
        public static bool IsDebug
        {
            get { return GetSwitch("$Debug$"); }
            set { SetSwitch("$Debug$", value); }
        }

        /// <summary>
        /// A developer's machine: debug log, web inspector, extra menu items.
        /// </summary>
        public static bool IsDevelop => GetSwitch("$Develop$");

        /// <summary>
        /// Verbose logging, switched from the menu for the rest of the run.
        /// </summary>
        public static bool IsVerboseLog { get; set; }

        /// <summary>
        /// Beta builds are distributed on the "beta" channel.
        /// </summary>
        public static bool IsBeta => string.Equals(GetChannelID(), "beta", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A package that signs in automatically carries its channel's settings file.
        /// </summary>
        public static bool IsAutoChannel => GetSwitch("AutoChannel.plist");

        #endregion

        #region 程序信息

        public static string App_Name => Folder.AppName;

        static string GetBundleValue(string key)
        {
            try
            {
                NSObject value = NSBundle.MainBundle.InfoDictionary?.ValueForKey(new NSString(key));
                return value?.ToString() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string GetApplicationName()
        {
            var name = GetBundleValue("CFBundleDisplayName");
            if (name.Length == 0)
            {
                name = GetBundleValue("CFBundleName");
            }
            return name.Length == 0 ? App_Name : name;
        }

        /// <summary>
        /// Bundle identifier of the login-item helper that the bundle carries in
        /// Contents/Library/LoginItems; empty when there is none.
        /// </summary>
        public static string App_Helper_BundleIdentifier
        {
            get
            {
                try
                {
                    var folder = Path.Combine(NSBundle.MainBundle.BundlePath, "Contents", "Library", "LoginItems");
                    if (Directory.Exists(folder))
                    {
                        foreach (var app in Directory.GetDirectories(folder, "*.app"))
                        {
                            var id = NSBundle.FromPath(app)?.BundleIdentifier;
                            if (!string.IsNullOrEmpty(id))
                            {
                                return id;
                            }
                        }
                    }
                }
                catch
                {
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The version of the bundle (CFBundleShortVersionString), or of the assembly when the
        /// bundle has none.
        /// </summary>
        public static string GetSoftVersion()
        {
            var version = Folder.GetMainSoftVersion();
            if (string.IsNullOrEmpty(version))
            {
                version = typeof(Common).Assembly.GetName().Version.ToString(3);
            }
            return version;
        }

        /// <summary>
        /// With threeParts the version is given as exactly major.minor.build, the form sent to
        /// the servers and stored as the last run version: "3.2" gives "3.2.0", "3.2.1.7"
        /// gives "3.2.1".
        /// </summary>
        public static string GetSoftVersion(bool threeParts)
        {
            var version = GetSoftVersion();
            if (!threeParts)
            {
                return version;
            }
            var parts = version.Split('.').ToList();
            while (parts.Count < 3)
            {
                parts.Add("0");
            }
            return string.Join(".", parts.Take(3));
        }

        public static string GetSoftVersionDescription()
        {
            return GetSoftVersion(true);
        }

        public static string GetBundleVersion()
        {
            var build = GetBundleValue("CFBundleVersion");
            return build.Length == 0 ? GetSoftVersion() : build;
        }

        /// <summary>
        /// The version as one number, its digits without the dots: "3.2.1" gives 321; 0 when
        /// the text is not a version.
        /// </summary>
        public static int GetVersionNumber(string version)
        {
            int number = 0;
            if (!string.IsNullOrEmpty(version))
            {
                int.TryParse(version.Replace(".", ""), out number);
            }
            return number;
        }

        public static int GetVersionNumber()
        {
            return GetVersionNumber(GetSoftVersion());
        }

        /// <summary>
        /// The distribution channel named by channel_code.txt in the bundle's resources;
        /// "official" without one.
        /// </summary>
        public static string GetChannelID()
        {
            try
            {
                var file = Path.Combine(NSBundle.MainBundle.ResourcePath, "channel_code.txt");
                if (File.Exists(file))
                {
                    var channel = File.ReadAllText(file).Trim();
                    if (channel.Length > 0)
                    {
                        return channel;
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Common.GetChannelID");
            }
            return "official";
        }

        #endregion

        #region 系统信息

        /// <summary>
        /// The macOS version, e.g. "10.15.7".
        /// </summary>
        public static string GetOSVersion()
        {
            var v = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
            return string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.PatchVersion);
        }

        /// <summary>
        /// The first count parts of the macOS version, every part after the first padded to two
        /// digits so that the texts compare in order: 10.9 gives "10.09", 10.15 "10.15".
        /// </summary>
        public static string GetOSVersion(int count)
        {
            var parts = GetOSVersion().Split('.');
            return string.Join(".", parts.Take(count).Select((p, i) => i == 0 ? p : p.PadLeft(2, '0')));
        }

        static bool IsLessOS(int major, int minor)
        {
            var v = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
            return v.Major < major || (v.Major == major && v.Minor < minor);
        }

        public static bool IsLessOS10x08() => IsLessOS(10, 8);
        public static bool IsLessOS10x09() => IsLessOS(10, 9);
        public static bool IsLessOS10x10() => IsLessOS(10, 10);
        public static bool IsLessOS10x11() => IsLessOS(10, 11);
        public static bool IsLessOS10x14() => IsLessOS(10, 14);

        static string _macUUID;

        /// <summary>
        /// The Mac's hardware UUID (IOPlatformUUID of the platform expert in the I/O registry);
        /// empty when it cannot be read.
        /// </summary>
        public static string GetMacUUID()
        {
            if (string.IsNullOrEmpty(_macUUID))
            {
                var output = AirHelper.DoTaskAndReturn("/usr/sbin/ioreg", "-rd1", "-c", "IOPlatformExpertDevice");
                var match = Regex.Match(output ?? "", "\"IOPlatformUUID\"\\s*=\\s*\"([^\"]+)\"");
                _macUUID = match.Success ? match.Groups[1].Value : string.Empty;
            }
            return _macUUID;
        }

        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Width x height of the main screen in points, e.g. "1440x900".
        /// </summary>
        public static string GetMainScreenSize()
        {
            var frame = NSScreen.MainScreen?.Frame;
            return frame == null ? string.Empty : string.Format("{0}x{1}", (int)frame.Value.Width, (int)frame.Value.Height);
        }

        static NetworkInterface[] ActiveInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .ToArray();
        }

        /// <summary>
        /// The IPv4 address of the first active network interface; empty when there is none.
        /// </summary>
        public static string GetIPAddress()
        {
            try
            {
                foreach (var ni in ActiveInterfaces())
                {
                    var address = ni.GetIPProperties().UnicastAddresses
                        .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (address != null)
                    {
                        return address.Address.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Common.GetIPAddress");
            }
            return string.Empty;
        }

        /// <summary>
        /// The hardware address of the first active network interface, as 12 hex digits
        /// ("A1B2C3D4E5F6"); empty when there is none.
        /// </summary>
        public static string GetMacAddress()
        {
            try
            {
                foreach (var ni in ActiveInterfaces())
                {
                    var mac = ni.GetPhysicalAddress()?.ToString();
                    if (!string.IsNullOrEmpty(mac) && mac.Trim('0').Length > 0)
                    {
                        return mac;
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Common.GetMacAddress");
            }
            return string.Empty;
        }

        #endregion

        #region 工具

        public static string NewGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static T GetValue<T>(object dbData, T defaltValue)
        {
            return ObjectExtension.GetValue(dbData, defaltValue);
        }

        public static T GetValue<T>(object dbData)
        {
            return ObjectExtension.GetValue(dbData, default(T));
        }

        public static int GetInteger(string value)
        {
            return ObjectExtension.ToInt32(value?.Trim());
        }

        public static bool Serialize<T>(string file, T obj)
        {
            try
            {
                using (var stream = File.Create(file))
                {
                    new BinaryFormatter().Serialize(stream, obj);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogException(ex, "Common.Serialize");
                return false;
            }
        }

        public static T Deserialize<T>(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    using (var stream = File.OpenRead(file))
                    {
                        return (T)new BinaryFormatter().Deserialize(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Common.Deserialize");
            }
            return default(T);
        }

        public static void Log(string text, string funcTitle)
        {
            global::GarroVik.Log.Information("{0}: {1}", funcTitle, text);
        }

        public static void LogException(string text, string funcTitle)
        {
            global::GarroVik.Log.Error("{0}: {1}", funcTitle, text);
        }

        public static void LogException(Exception ex, string funcTitle)
        {
            global::GarroVik.Log.Error(ex, "{0}", funcTitle);
        }

        #endregion
    }
}
