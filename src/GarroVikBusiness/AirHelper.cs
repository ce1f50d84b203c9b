global using GarroVikBusiness;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using AppKit;
using CoreGraphics;
using Foundation;
using GarroVik;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MyRS = quameVik.Android.MyRS;

namespace GarroVikBusiness
{
    /// <summary>
    /// The business client's helpers: its device and mode types, the encrypted text of the
    /// business API and of the device channel, sign-in, the update check, the push keys, the
    /// remote-support windows, shell tasks and the adb steps of the no-root mirror.
    /// (Every caller in namespace GarroVik sees this class through the global using above.)
    /// </summary>
    public static class AirHelper
    {
        #region 类型

        /// <summary>The device type of this client, a business Mac (24).</summary>
        public static string Biz_Device_Type => ((int)AirDeviceType.Mac).ToString();

        /// <summary>The device type of this client as remote support (54).</summary>
        public static string RS_Device_Type => ((int)AirDeviceType.Mac_RemoteSupport).ToString();

        public static string Biz_Mode_Type => CommonKeys.Biz_Mode_Type;

        public static string RS_Mode_Type => CommonKeys.RS_Mode_Type;

        /// <summary>
        /// Package of the phone's agent app. The product's hidden strings hold it, so it is not
        /// known here: the app checks find no app and notifications get the default icon.
        /// </summary>
        public static readonly string GarroVikSku = null;

        /// <summary>Private pasteboard type of the program's own drags.</summary>
        public const string DraggingPasteboardKey = "GarroVikDraggingPasteboardType";

        /// <summary>Identifier of the notification window of the program's own welcome push.</summary>
        public const string CustomPushIdentifier = "CustomPushIdentifier";

        /// <summary>Key code of Return on a Mac keyboard (76 is the keypad Enter).</summary>
        public const int ENTER_KEYCODE = 36;

        /// <summary>
        /// Method ids of the phone's screen-capture plugin messages. The numbers are the
        /// protocol's; they are not in the repo, so they are numbered here in the order the
        /// program handles them.
        /// </summary>
        public enum ScreenCaptureMethodIdEnum
        {
            CloseScreenshot = 1,
            StartupMediaProjection,
            PauseScreenshot,
            ResumeScreenShot,
            OpenRecordPromissionFail,
            ARCameraEnterBackground,
            ARCameraEnterForeground,
            ARCameraSupportAirrow,
            ARCameraTouchTooClose,
            ARCameraTouchHitTestFail,
            ARCameraRefusedArPermissionFail,
        }

        public static class CommandConfiguration
        {
            /// <summary>The AR camera plugin's command; among the product's hidden strings, so null.</summary>
            public static readonly string ARCommand = null;
        }

        /// <summary>Online status of the voice add-on passed on with its status message; none known.</summary>
        public static string AgoraOnlineStatus { get; set; } = string.Empty;

        public static string GarroVikIconFileName => Path.GetFileName(ResourcesHelper.GarroVikBusinessIcon);

        public static string GarroVikIconFile => ResourcesHelper.GetImageFile(GarroVikIconFileName);

        public static bool IsDevelop => Common.IsDevelop;

        public static bool IsAutoChannel => Common.IsAutoChannel;

        public static bool IsVerboseLog
        {
            get { return Common.IsVerboseLog; }
            set { Common.IsVerboseLog = value; }
        }

        #endregion

        #region 加密

        /// <summary>
        /// DES (CBC, the key also the IV) of the UTF-8 text, as lowercase hex, so that it fits in
        /// a URL as it is. Without a key (none known here for the built-in default) or on any
        /// failure the result is empty.
        /// </summary>
        public static string GetEncryptString(string value, byte[] key = null)
        {
            if (value == null || key == null)
            {
                return string.Empty;
            }
            var data = Utility.EncryptDES(Encoding.UTF8.GetBytes(value), key, key);
            return data == null ? string.Empty : Common.ToHexString(data);
        }

        /// <summary>
        /// The inverse of GetEncryptString; the text comes back unchanged when it cannot be
        /// decrypted (no key, not hex, wrong key), as the callers check.
        /// </summary>
        public static string GetDecryptString(string value, byte[] key = null)
        {
            bool decrypted;
            return GetDecryptString(value, out decrypted, key);
        }

        public static string GetDecryptString(string value, out bool decrypted, byte[] key = null)
        {
            decrypted = false;
            if (string.IsNullOrEmpty(value) || key == null || value.Length % 2 != 0)
            {
                return value;
            }
            try
            {
                var data = Utility.DecryptDES(Common.FromHexString(value), key, key);
                if (data != null)
                {
                    decrypted = true;
                    return Encoding.UTF8.GetString(data);
                }
            }
            catch (FormatException)
            {
            }
            return value;
        }

        // A device's channel is encrypted with the key it gave at link time (EnKey), taken as
        // a DES key the way the string keys of the program are: its first 8 characters.
        static byte[] DeviceKey(AirDevice dev)
        {
            if (dev == null || string.IsNullOrEmpty(dev.EnKey))
            {
                return null;
            }
            return Encoding.UTF8.GetBytes(dev.EnKey.PadRight(8).Substring(0, 8));
        }

        // The optional parameter keeps a call with a null key on the byte[] overloads.
        public static string GetEncryptString(string value, AirDevice dev, bool e2ee = true)
        {
            return GetEncryptString(value, DeviceKey(dev));
        }

        public static string GetDecryptString(string value, AirDevice dev, bool e2ee = true)
        {
            return GetDecryptString(value, DeviceKey(dev));
        }

        public static string GetE2eeEncryptString(AirDevice dev, string value)
        {
            return GetEncryptString(value, DeviceKey(dev));
        }

        /// <summary>
        /// The URL with its query replaced by q= and the query encrypted for the device.
        /// </summary>
        public static string GetEncryptE2eeForUri(AirDevice dev, string url, bool encryptQuery)
        {
            int index = url?.IndexOf('?') ?? -1;
            if (!encryptQuery || index < 0)
            {
                return url;
            }
            return string.Format("{0}?q={1}", url.Substring(0, index), GetE2eeEncryptString(dev, url.Substring(index + 1)));
        }

        /// <summary>
        /// The check-login query for a device, encrypted with the device's public key (as the
        /// reply is decrypted with this program's private key) and escaped for the URL.
        /// </summary>
        public static string EncryptCheckLoginString(string query, AirDevice dev)
        {
            return Uri.EscapeDataString(AirEncryption.Shares.EncryptData(query, dev.PubKey) ?? string.Empty);
        }

        /// <summary>
        /// A form body q=&lt;encrypted text&gt; for the business API's POST requests.
        /// </summary>
        public static byte[] GetEncryptArrayForParamQ(string value, byte[] key = null)
        {
            return Encoding.UTF8.GetBytes("q=" + GetEncryptString(value, key));
        }

        #endregion

        #region 登录与服务器

        /// <summary>
        /// The sign-in request: account, password, this PC and the verification code when the
        /// account asks for one.
        /// </summary>
        public static string GetLoginReq(string acct, string pwd, string validCode, LoginValidTypeEnum validType)
        {
            var req = new JObject
            {
                { CommonKeys.mail, acct ?? "" },
                { CommonKeys.pwd, pwd ?? "" },
                { CommonKeys.devicetype, Biz_Device_Type },
                { CommonKeys.modetype, Biz_Mode_Type },
                { CommonKeys.uniqueid, AirConfig.ShareInstance.Unique_Device_ID },
                { CommonKeys.name, Common.GetComputerName() },
                { CommonKeys.mac, AirCommon.GetMacAddress() },
                { CommonKeys.localip, Common.GetIPAddress() },
                { CommonKeys.osverion, Common.GetOSVersion() },
                { CommonKeys.appver, Common.GetSoftVersion(true) },
                { CommonKeys.appchannel, Common.GetChannelID() },
                { CommonKeys.lang, AirConfig.ShareInstance.CurrentUILanguage },
                { CommonKeys.pubkey, AirEncryption.Shares.PublicKey },
            };
            if (!string.IsNullOrEmpty(validCode))
            {
                req.Add(CommonKeys.code2fa, validCode);
                req.Add(CommonKeys.codetype2fa, (int)validType);
            }
            return req.ToString(Formatting.None);
        }

        /// <summary>
        /// Signs in to the business server: with a stored token it goes to the auto sign-in
        /// address, otherwise with the password to the sign-in address. The reply's JSON (its
        /// code and data) is in JsonObject; a failure of the request is the web helper's.
        /// </summary>
        public static ExecuteResult UCenterLogin(string acct, string pwd, string utoken, string validCode, LoginValidTypeEnum validType, string acctId)
        {
            var useToken = !string.IsNullOrEmpty(utoken);
            var req = useToken
                ? new JObject { { CommonKeys.accountid, acctId ?? "" }, { CommonKeys.utoken, utoken }, { CommonKeys.devicetype, Biz_Device_Type }, { CommonKeys.uniqueid, AirConfig.ShareInstance.Unique_Device_ID } }.ToString(Formatting.None)
                : GetLoginReq(acct, pwd, validCode, validType);
            var url = useToken ? AirSetting.UrlAutoLogin : AirSetting.UrlLogin;
            var result = WebHelper.Shares.PostData(url, GetEncryptArrayForParamQ(req, AirCommon.Get_Business_Key), 20, 1, false, false);
            result.Step = 1;
            if (result.NoError && result.JsonObject == null)
            {
                var text = result.ToString();
                result.JsonObject = JsonParser.ParseString(text) ?? JsonParser.ParseString(GetDecryptString(text, AirCommon.Get_Business_Key));
            }
            return result;
        }

        /// <summary>
        /// The relay (data) address of a device. A failed lookup gives an object with the error
        /// in "code", as the callers expect.
        /// </summary>
        public static JsonObject GetLBDataAddress(string deviceId)
        {
            var accountId = AirSocket.Shares.BizUser?.AccountId ?? "";
            var result = WebHelper.Shares.GetString(string.Format(AirSetting.UrlDataLB, deviceId, accountId, GetPCPushKey(accountId)));
            JsonObject json = null;
            if (result.NoError)
            {
                json = result.JsonObject ?? JsonParser.ParseString(result.ToString());
            }
            return json ?? new JsonObject { { "code", result.ReturnCode } };
        }

        /// <summary>
        /// The bit-data (file relay) address of a device; Value holds the reply's JSON.
        /// </summary>
        public static ExecuteResult GetBitDataAddress(string deviceId, string imsi)
        {
            var accountId = AirSocket.Shares.BizUser?.AccountId ?? "";
            var result = WebHelper.Shares.GetString(string.Format(AirSetting.UrlBitDataLB, deviceId, imsi, accountId));
            if (result.NoError)
            {
                result.Value = result.JsonObject ?? JsonParser.ParseString(result.ToString());
            }
            return result;
        }

        /// <summary>
        /// The key naming this PC on the account's push channel: the hash of the account and of
        /// this PC's unique id.
        /// </summary>
        public static string GetPCPushKey(string accountId)
        {
            return Common.GetHashString((accountId ?? "") + AirConfig.ShareInstance.Unique_Device_ID);
        }

        /// <summary>
        /// The push key of a device; without one, the push goes to this PC (pcDeviceId).
        /// </summary>
        public static string GetDevicePushKey(AirDevice dev, string pcDeviceId)
        {
            return Common.GetHashString((AirSocket.Shares.BizUser?.AccountId ?? "") + (dev?.DeviceID ?? pcDeviceId));
        }

        /// <summary>The name part of a mail address ("ann" for "ann@example.com").</summary>
        public static string GetNickName(string mail)
        {
            if (string.IsNullOrEmpty(mail))
            {
                return string.Empty;
            }
            var index = mail.IndexOf('@');
            return index > 0 ? mail.Substring(0, index) : mail;
        }

        #endregion

        #region 升级

        /// <summary>
        /// Asks the update server for a newer version and shows the update window when there is
        /// one. An automatic check waits while a full-screen space is shown (it runs when that is
        /// left), runs once a day after "remind me later" unless ignoreInterval, and skips a
        /// version the user ignored; isManual checks every time. showTip reports "no update" and
        /// failures; linkUrl, from a notification, is the page that "update now" opens.
        /// </summary>
        public static void CheckSoftUpdate(bool isManual = false, Action<bool> completed = null, bool showTip = false, bool ignoreInterval = false, string linkUrl = "")
        {
            var config = AirConfig.ShareInstance;
            if (!isManual && !ignoreInterval)
            {
                if (config.IsOnFullScreenAppSpace)
                {
                    config.CheckSoftUpdateWhenExitFullScreenAppSpace = true;
                    return;
                }
                DateTime last;
                if (DateTime.TryParse(config.LastUpdateDateTime, out last) && (DateTime.Now - last).TotalHours < 24)
                {
                    return;
                }
            }
            config.CheckSoftUpdateWhenExitFullScreenAppSpace = false;

            ThreadManager.Shares.Start("CheckSoftUpdate", () =>
            {
                AirSoftUpdateArgs args = null;
                try
                {
                    var url = string.Format("{0}?version={1}&channel={2}", AirSetting.UrlCheckBusinessUpgrade, Common.GetSoftVersion(true), WebHelper.Shares.UrlEncode(Common.GetChannelID()));
                    var result = WebHelper.Shares.GetString(url);
                    if (result.NoError)
                    {
                        var text = result.ToString();
                        var json = result.JsonObject ?? JsonParser.ParseString(text) ?? JsonParser.ParseString(GetDecryptString(text, AirCommon.Get_Business_Key));
                        args = ToUpdateArgs(json?.GetDataObject() ?? json, linkUrl);
                    }
                    else
                    {
                        Log.Information("CheckSoftUpdate: {0}, {1}", result.ReturnCode, result.Message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirHelper.CheckSoftUpdate");
                }

                if (args != null && !isManual && !args.IsForce && args.InnerVersion == config.IgnoreVersion)
                {
                    args = null;
                }
                completed?.Invoke(args != null);
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    if (args != null)
                    {
                        new UpdateSoftController(args).ShowWindow(NSApplication.SharedApplication);
                    }
                    else if (showTip)
                    {
                        AirSocket.Shares.ShowAlert(new AirAlert(string.Empty, "Common_OK".LocalString(), "Update_Latest_Text".LocalString()));
                    }
                });
            });
        }

        // The reply names a newer version with its package, change log and hash; null when the
        // reply has no newer version than this one.
        static AirSoftUpdateArgs ToUpdateArgs(JsonObject json, string linkUrl)
        {
            if (json == null)
            {
                return null;
            }
            var current = Common.GetSoftVersion(true);
            var version = json.GetString(CommonKeys.version, false);
            if (string.IsNullOrEmpty(version) || Common.GetVersionNumber(version) <= Common.GetVersionNumber(current))
            {
                return null;
            }
            var args = new AirSoftUpdateArgs
            {
                CurrentVersion = current,
                NewVersion = version,
                InnerVersion = json.GetInt(CommonKeys.innerver),
                CanIgnore = json.GetBool(CommonKeys.canignore),
                IsForce = json.GetBool(CommonKeys.forceupdate),
                HashCode = json.GetString(CommonKeys.md5, false),
                FileUrl = json.GetString(CommonKeys.urldownload, false),
                UpdateLogUrl = json.GetString(CommonKeys.urlupdatelog, false),
                NavigateUrl = json.GetString(CommonKeys.urlnavigate, false),
            };
            if (!string.IsNullOrEmpty(linkUrl))
            {
                args.NavigateUrl = linkUrl;
            }
            return args;
        }

        #endregion

        #region 网页

        /// <summary>Opens a page in the browser, with the program's basic parameters added.</summary>
        public static void OpenUrl(string url, bool addJtoken = true, bool addBasicUrl = true, string accountId = "")
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            var full = WebHelper.Shares.AppendBasicInfoToUrl(url, addJtoken, addBasicUrl, accountId);
            NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(full));
        }

        static string AddQuery(string url, string name, string value)
        {
            return string.Format("{0}{1}{2}={3}", url, url.Contains("?") ? "&" : "?", name, Uri.EscapeDataString(value));
        }

        /// <summary>Opens a page of the business console.</summary>
        public static void GotoHomePage(string page)
        {
            OpenUrl(AddQuery(AirSetting.UrlBusinessHome ?? "", "page", page ?? ""));
        }

        /// <summary>Opens the purchase page (remote support's or the business one), telling where from.</summary>
        public static void GoGarroVikPremium(AirPayFromType from, bool isRemoteSupport = false)
        {
            var url = isRemoteSupport ? AirSetting.UrlRSPremium : AirSetting.UrlBizPremium;
            OpenUrl(AddQuery(url ?? "", "from", ((int)from).ToString()));
        }

        public static NSImage GetQRCodeImage(string content, CGSize size)
        {
            var image = MyRS.GetQRCode(content);
            if (image != null)
            {
                image.Size = size;
            }
            return image;
        }

        #endregion

        #region 远程协助窗口

        static IEnumerable<BusinessSOSMirrorController> OpenRSControllers()
        {
            foreach (NSWindow window in NSApplication.SharedApplication.Windows)
            {
                if (window.Identifier.Compare("sos_main_window") && window.IsVisible)
                {
                    var controller = window.WindowController as BusinessSOSMirrorController;
                    if (controller != null)
                    {
                        yield return controller;
                    }
                }
            }
        }

        /// <summary>An open remote-support window, or null.</summary>
        public static NSWindow IsExistsRSMainWindow()
        {
            return OpenRSControllers().FirstOrDefault()?.Window;
        }

        public static void CloseAllRSMainWindows()
        {
            foreach (var controller in OpenRSControllers().ToList())
            {
                controller.Close();
            }
        }

        /// <summary>The open remote-support window of this share code, or null.</summary>
        public static BusinessSOSMirrorController GetRSWindowController(string shareCode)
        {
            return OpenRSControllers().FirstOrDefault(c => c.ShareCode.Compare(shareCode));
        }

        /// <summary>Open remote-support windows other than the one of this share code.</summary>
        public static int GetRSWindowControllerCount(string shareCode)
        {
            return OpenRSControllers().Count(c => !c.ShareCode.Compare(shareCode));
        }

        #endregion

        #region 设备版本

        public static bool IsAndDroid4x3Less(AirDevice dev) => AirDeviceExtensions.IsAndDroid4x3Less(dev);
        public static bool IsAndDroid4x4(AirDevice dev) => AirDeviceExtensions.IsAndDroid4x4(dev);
        public static bool IsAndDroidEqualOrGreater4x4(AirDevice dev) => AirDeviceExtensions.IsEQAndDroid4x4(dev);
        public static bool IsAndDroidEqualOrGreater5x(AirDevice dev) => AirDeviceExtensions.IsEQAndroid5x(dev);
        public static bool IsAndDroidEqualOrGreater10x(AirDevice dev) => AirDeviceExtensions.IsEQAndroid10x(dev);

        #endregion

        #region 任务

        static Process NewProcess(string path, string workingDirectory, string[] args)
        {
            var info = new ProcessStartInfo(path)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Arguments = string.Join(" ", (args ?? new string[0]).Select(QuoteArgument)),
            };
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                info.WorkingDirectory = workingDirectory;
            }
            return new Process { StartInfo = info };
        }

        static string QuoteArgument(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return "\"\"";
            }
            if (arg.IndexOfAny(new[] { ' ', '\t', '"', '\'', '\\' }) < 0)
            {
                return arg;
            }
            return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>Starts a program and returns at once.</summary>
        public static void DoTask(string path, params string[] args)
        {
            try
            {
                var p = NewProcess(path, null, args);
                p.StartInfo.RedirectStandardOutput = false;
                p.StartInfo.RedirectStandardError = false;
                p.Start();
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "AirHelper.DoTask " + path);
            }
        }

        /// <summary>Runs a program to its end and returns what it wrote; empty when it cannot run.</summary>
        public static string DoTaskAndReturn(string path, params string[] args)
        {
            return Run(path, null, args);
        }

        public static void DoTaskUntilExit(string path, params string[] args)
        {
            Run(path, null, args);
        }

        /// <summary>Runs a program in a working folder to its end.</summary>
        public static void DoTaskWaitUntilExit(string path, string workingDirectory, params string[] args)
        {
            Run(path, workingDirectory, args);
        }

        static string Run(string path, string workingDirectory, string[] args)
        {
            try
            {
                using (var p = NewProcess(path, workingDirectory, args))
                {
                    p.Start();
                    p.BeginErrorReadLine();
                    var output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return output;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "AirHelper.Run " + path);
                return string.Empty;
            }
        }

        // Paths given relative to the folder of the program's assembly (MonoBundle in the app).
        static string FromAppFolder(string relativePath)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(AirHelper).Assembly.Location), relativePath));
        }

        /// <summary>Makes a file of the bundle executable.</summary>
        public static void Chmod(string relativePath)
        {
            DoTaskUntilExit("/bin/chmod", "+x", FromAppFolder(relativePath));
        }

        /// <summary>Makes a folder of the bundle and all in it readable and executable.</summary>
        public static void ChmodFolder(string relativePath)
        {
            DoTaskUntilExit("/bin/chmod", "-R", "755", FromAppFolder(relativePath));
        }

        /// <summary>
        /// The USB devices the system reports with a serial number, "|"-joined, and in uniqueno
        /// their names in the same order.
        /// </summary>
        public static string GetOSSystem_Profiler(out string uniqueno)
        {
            var serials = new List<string>();
            var names = new List<string>();
            var name = string.Empty;
            foreach (var raw in DoTaskAndReturn("/usr/sbin/system_profiler", "SPUSBDataType").Split('\n'))
            {
                var line = raw.Trim();
                if (line.StartsWith("Serial Number:", StringComparison.Ordinal))
                {
                    serials.Add(line.Substring("Serial Number:".Length).Trim());
                    names.Add(name);
                }
                else if (line.EndsWith(":", StringComparison.Ordinal))
                {
                    name = line.TrimEnd(':');
                }
            }
            uniqueno = string.Join("|", names);
            return string.Join("|", serials);
        }

        #endregion

        #region adb

        public static string AdbPath => ResourcesHelper.GetFile("Script", "adb");

        static string Adb(string serial, params string[] args)
        {
            return DoTaskAndReturn(AdbPath, new[] { "-s", serial }.Concat(args).ToArray());
        }

        public static void KillAdb()
        {
            DoTaskUntilExit(AdbPath, "kill-server");
        }

        public static string GetAndDroidName(string serial)
        {
            return Adb(serial, "shell", "getprop", "ro.product.model").Trim();
        }

        public static bool AndroidDeviceExistsApp(string package, string serial)
        {
            if (string.IsNullOrEmpty(package))
            {
                return false;
            }
            return Adb(serial, "shell", "pm", "list", "packages", package)
                .Split('\n').Any(l => l.Trim() == "package:" + package);
        }

        /// <summary>The version name of the agent app on the phone; empty when it is not found.</summary>
        public static string GetGarroVikVersion(string serial)
        {
            if (string.IsNullOrEmpty(GarroVikSku))
            {
                return string.Empty;
            }
            foreach (var raw in Adb(serial, "shell", "dumpsys", "package", GarroVikSku).Split('\n'))
            {
                var line = raw.Trim();
                if (line.StartsWith("versionName=", StringComparison.Ordinal))
                {
                    return line.Substring("versionName=".Length).Trim();
                }
            }
            return string.Empty;
        }

        // The phone's mirror servers started over adb for the no-root mirror; their names and
        // paths are among the product's hidden strings (CommonKeys).
        static bool IsRunning(string serial, string processName)
        {
            if (string.IsNullOrEmpty(processName))
            {
                return false;
            }
            return Adb(serial, "shell", "ps").Contains(processName);
        }

        static bool StartServer(string serial, string serverPath)
        {
            if (string.IsNullOrEmpty(serverPath))
            {
                return false;
            }
            DoTask(AdbPath, "-s", serial, "shell", serverPath);
            return true;
        }

        /// <summary>Whether the no-root screen server runs on the phone (processName: another one to look for).</summary>
        public static bool HasOpenAirMirror(string serial, string processName)
        {
            return IsRunning(serial, string.IsNullOrEmpty(processName) ? CommonKeys.LibvncServerShortPath : processName);
        }

        public static bool HasOpenAirMirrorService(string serial)
        {
            return HasOpenAirMirror(serial, string.Empty) || HasOpenStreamMirror(serial);
        }

        public static bool HasOpenStreamMirror(string serial)
        {
            return IsRunning(serial, CommonKeys.LibowlServerShortPath);
        }

        public static bool StartAirMirrorWithoutRoot(string serial)
        {
            return StartServer(serial, CommonKeys.LibvncServerPath);
        }

        public static bool StartStreamMirrorWithoutRoot(string serial)
        {
            return StartServer(serial, CommonKeys.LibowlServerPath);
        }

        #endregion
    }
}
