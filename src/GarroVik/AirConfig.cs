/*
 * Keeps the app's settings in one property-list dictionary. The dictionary is loaded lazily from a
 * file in the documents folder, and debug builds use their own file name. Plain entries map a
 * string key to a string; "sections" nest a dictionary for per-device or per-account values. One
 * shared instance, reached through ShareInstance, serves typed properties that parse the stored
 * strings, fall back to defaults, and often cache the result in a field where -1 means "not loaded
 * yet". Writes change memory and raise PropertyChanged on the main thread. The file is written
 * only by SaveSetting, which onPropertyChanged calls for a fixed set of keys and which Dispose and
 * the MainToken setter also call. Initial must run at startup: it restores the encrypted account
 * data and seeds defaults on first start.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Foundation;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Newtonsoft.Json;

namespace GarroVik
{
    /// <summary>
    /// The constructor is public, but the members it sets and Parse's writes go through
    /// ShareInstance, so code should use the shared instance rather than create its own.
    /// </summary>
    public class AirConfig
    {
        /// <summary>
        /// Null until airConfigDict is first read. SaveSetting(true) disposes it and sets it back
        /// to null, so the next access reloads it from the file.
        /// </summary>
        NSMutableDictionary _airConfigDict = null;
        /// <summary>
        /// Debug builds add "-Debug" before the extension, so debug and release runs keep separate
        /// settings files.
        /// </summary>
        readonly string _airConfigFile = Path.Combine(Folder.DocumentFolder, string.Format("GarroVik-Business{0}.plist", Common.IsDebug ? "-Debug" : ""));
        readonly string _autoChannelConfigFile = Path.Combine(Folder.DocumentFolder, "AutoChannel.plist");
        /// <summary>
        /// Fallback path for SendFilesSavePath and for the upload-path list when nothing is stored.
        /// </summary>
        const string _sendfilesSavePath = "/storage/emulated/0/GarroVikBiz/upload";//发送文件地址 

        /// <summary>
        /// Held only in memory. They reach the file through saveToKeyChain, which encrypts them
        /// into the "AirConfig" entry, and come back through readFromKeyChain.
        /// </summary>
        string _PrivateKey, _PublicKey;
        NearbyShowEnum _NearbyShowState;
        /// <summary>
        /// Filled once by initApkUrlDict during Initial, and empty before that. Dictionary.Add
        /// throws on a key already present, so Initial must not run twice.
        /// </summary>
        Dictionary<string, string> _dictApkUrl = new Dictionary<string, string>();
        /// <summary>
        /// Zero means the GACID property has not yet loaded or created its value.
        /// </summary>
        long _gacid;
        bool _isOnFullScreenAppSpace;
        /// <summary>
        /// True only while PropertyChanged handlers are running, so a handler can check
        /// IsPropertyChanged to tell it is inside a change notification.
        /// </summary>
        bool _IsPropertyChanged = false;
        bool _isAppStoreMode;
        string _ScreenshotPath;
        string _ReceivedFilePath;
        string _UserAccount;
        string _AccountID;
        string _AutoLogin;
        /// <summary>
        /// Used only so onPropertyChanged can post itself to the main thread from a background
        /// thread.
        /// </summary>
        NSObject _objInvoke = new NSObject();

        /// <summary>
        /// Defaults to 1. Parse replaces it with the server's "remotesupport_devices" value.
        /// </summary>
        public int RemoteSupportMaxDevices { get; set; } = 1;

        public bool ServerHasIconUpdate { get; set; }

        private static AirConfig _instance = null;
        private static object _objLocker = new object();

        /// <summary>
        /// Sets defaults in memory only: none of these assignments goes through Write, so the
        /// settings file is not touched. An exception from any setter is logged instead of thrown.
        /// </summary>
        public AirConfig()
        {
            try
            {
                Ann_Collect = true;
                Ann_Token_Salt = Common.Token_Salt;
                ReconnectMaxCount = 3;
                ServerHasIconUpdate = false;
                // NearbyShowState's setter raises onPropertyChanged when the value changes.
                // "NearbyShowState" is not in the save list, so this never writes the file.
                NearbyShowState = NearbyShowEnum.Normal;
                NearbyShowOrigrinalState = NearbyShowEnum.Unknow;
                // 1048576000 is 1000 × 1048576. Parse replaces it when the server sends
                // "sendfiles_size".
                SendFilesMaxSize = 1048576000L;
                SendFileMaxCount = 10;
                // 5242880 is 5 × 1048576 and 4194304 is 4 × 1048576. Both are replaced by
                // "aws_block_size" and "qiniu_block_size" in Parse.
                AWSBlockSize = 5242880;
                QiniuBlockSize = 4194304;
                UseOnlineNonRootUrl = true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Instance");
            }
        }
        /// <summary>
        /// Lazily loads the dictionary on first access. When the file is missing or FromFile gives
        /// null, it starts empty, so later writes build a fresh dictionary that SaveSetting writes
        /// out as a new file.
        /// </summary>
        NSMutableDictionary airConfigDict
        {
            get
            {
                if (_airConfigDict == null && File.Exists(_airConfigFile))
                {
                    _airConfigDict = NSMutableDictionary.FromFile(_airConfigFile);
                }

                if (_airConfigDict == null)
                {
                    _airConfigDict = new NSMutableDictionary();
                }
                return _airConfigDict;
            }
        }

        #region 远时协助参数
        /// <summary>
        /// StreamRate's value when nothing parsable is stored. It is also overwritten by each
        /// successful read of the stored value.
        /// </summary>
        int _StreamRate = 15;
        /// <summary>
        /// Holds the stored AllowUseStream number, where 0 means allowed.
        /// </summary>
        int _AllowUseStream = -1;
        /// <summary>
        /// Server default from "usestream_default". AllowUseStream uses it only when no
        /// "AllowUseStream" key is stored; 1 means allowed.
        /// </summary>
        int _useStreamdefault = 1;
        #endregion

        #region 新增远时协助的配置参数
        /// <summary>
        /// Lives only in memory, so it is back to true on each launch.
        /// </summary>
        bool _isEncryptionMode = true;
        /// <summary>
        /// Unknow means not read yet. The AirMirrorCloseType getter loads the stored value on first
        /// use.
        /// </summary>
        AirMirrorCloseType _AirMirrorCloseType = AirMirrorCloseType.Unknow;
        int _MCPushFailedViewHeight = 26;
        int _SendFileMaxCount = 10;
        int _AllowDeleteTaskCount = 15;
        /// <summary>
        /// Empty until Unique_Device_ID reads the encrypted "UID" entry or creates and stores a new
        /// id.
        /// </summary>
        string _unique_device_id = "";
        #endregion

        #region 　异常统计开关
        bool _enableSendFailPushStat = true;
        #endregion

        #region 统计参数
        /// <summary>
        /// Fixed limits: 30000000 and 100000000. Nothing in this class stores or changes them.
        /// </summary>
        long _fileLimitSize = 30000000L;
        long _fileMaxLimitSize = 100000000L;
        #endregion
        /// <summary>
        /// Overwritten with the raw stored text on every PushPort get, so the setter compares
        /// against what was last read.
        /// </summary>
        string _pushPort = "";
        /// <summary>
        /// For these int-backed settings, -1 means "not loaded". The first get reads the stored
        /// text, and later gets use the cached number.
        /// </summary>
        int _DoNotDisburb = -1;
        int _TurnVoicePrompts = -1;
        int _ShowUnreadMessagesInDock = -1;
        int _closeNotifyTime = -1;
        int _Language = -1;
        string _lastversion = "";
        string _version = "";
        string _versionPrompt = "";
        string _currUILanguage = "";
        int _Autosyncpasteboard = -1;
        /// <summary>
        /// Declared as nint to match the TransferFailedAlert property type; -1 again means "not
        /// loaded".
        /// </summary>
        nint _TransferFailedAlert = -1;
        int _useStreaming = -1;
        int _UseAirMirror = -1;
        int _fullScreenDND = -1;
        /// <summary>
        /// Filters per device id, kept only in memory and not written to the settings file.
        /// </summary>
        Dictionary<string, List<string>> _dictFileNotifyFilter = new Dictionary<string, List<string>>();
        string _lastUpdatedatetime = "";

        /// <summary>
        /// Applies the server's JSON config. Only keys present under "data" change anything, and
        /// missing keys leave current values as they are. Most values go to in-memory properties on
        /// ShareInstance and are lost on restart. RS_App_Download_Url, RS_App_Download_Name,
        /// StartBlockSize and ServerIconUpdateDate go through Write into the dictionary.
        /// StreamLogLevel, _useStreamdefault and RemoteSupportMaxDevices are set on this instance
        /// instead.
        /// </summary>
        public void Parse(string json)
        {
            JsonObject jsonObject = JsonParser.ParseString(json);
            if (jsonObject.ContainsKey("data"))
            {
                JsonObject data = jsonObject.GetObject("data");
                if (data != null)
                {
                    if (data.ContainsKey("ann_collect"))
                    {
                        ShareInstance.Ann_Collect = data.GetBool("ann_collect");
                    }
                    if (data.ContainsKey("ann_token_salt"))
                    {
                        ShareInstance.Ann_Token_Salt = data.GetString("ann_token_salt");
                    }
                    if (data.ContainsKey("connect_max_count"))
                    {
                        ShareInstance.ReconnectMaxCount = data.GetInt("connect_max_count");
                    }
                    if (data.ContainsKey("push_stat_enable"))
                    {
                        ShareInstance.EnableSendPushStat = data.GetBool("push_stat_enable");
                    }
                    if (data.ContainsKey("push_stat_fail_enable"))
                    {
                        ShareInstance.EnableSendFailPushStat = data.GetBool("push_stat_fail_enable");
                    }
                    if (data.ContainsKey("push_stat_succ_enable"))
                    {
                        ShareInstance.EnableSendSuccesPushStat = data.GetBool("push_stat_succ_enable");
                    }

                    if (data.ContainsKey("push_stat_presend_enable"))
                    {
                        ShareInstance.EnablePreSendSuccesPushStat = data.GetBool("push_stat_presend_enable");
                    }

                    if (data.ContainsKey("aws_block_size"))
                    {
                        ShareInstance.AWSBlockSize = data.GetLong("aws_block_size");
                    }
                    if (data.ContainsKey("qiniu_block_size"))
                    {
                        ShareInstance.QiniuBlockSize = data.GetLong("qiniu_block_size");
                    }

                    if (data.ContainsKey("use_online_noroot_url"))
                    {
                        // The server sends a number: 1 turns the flag on, and any other number
                        // turns it off.
                        ShareInstance.UseOnlineNonRootUrl = data.GetInt("use_online_noroot_url") == 1;
                    }
                    if (data.ContainsKey("mac_start_block_size"))
                    {
                        // The StartBlockSize setter stores the number as text in the dictionary,
                        // so it outlives a restart once SaveSetting runs.
                        ShareInstance.StartBlockSize = data.GetLong("mac_start_block_size");
                    }


                    if (data.ContainsKey("sendfiles_size"))
                    {
                        ShareInstance.SendFilesMaxSize = data.GetLong("sendfiles_size");
                    }
                    if (data.ContainsKey("sendfiles_maxcount"))
                    {
                        ShareInstance.SendFileMaxCount = data.GetInt("sendfiles_maxcount");
                    }
                    if (data.ContainsKey("allow_deletetask_count"))
                    {
                        ShareInstance.AllowDeleteTaskCount = data.GetInt("allow_deletetask_count");
                    }


                    if (data.ContainsKey("streamloglevel"))
                    {
                        this.StreamLogLevel = data.GetInt("streamloglevel");
                    }
                    if (data.ContainsKey("usestream_default"))
                    {
                        _useStreamdefault = data.GetInt("usestream_default");
                    }

                    if (data.ContainsKey("remotesupport_devices"))
                    {
                        this.RemoteSupportMaxDevices = data.GetInt("remotesupport_devices");
                    }

                    // Checks the value rather than the key, so a missing or empty "RSAppDlUrl"
                    // keeps the URL already stored.
                    if (data.GetString("RSAppDlUrl").IsNotEmpty())
                    {
                        ShareInstance.RS_App_Download_Url = data.GetString("RSAppDlUrl");
                    }
                    if (data.GetString("appstoreIdentifier").IsNotEmpty())
                    {
                        ShareInstance.RS_App_Download_Name = data.GetString("appstoreIdentifier");
                    }

                    // Flags an icon update when the server sends a non-empty date that Compare
                    // does not match against the stored one. The server date is then stored.
                    // Example: stored "A", server "B" gives true and stores "B". A second Parse
                    // with "B" gives false. Server "" gives false and clears the stored date.
                    if (data.ContainsKey("icon_update_date"))
                    {
                        var serverdate = ShareInstance.ServerIconUpdateDate;
                        var icondate = data.GetString("icon_update_date");
                        if (!icondate.IsEmpty() && !icondate.Compare(serverdate))
                        {
                            ShareInstance.ServerHasIconUpdate = true;
                        }
                        else
                        {
                            ShareInstance.ServerHasIconUpdate = false;
                        }
                        ShareInstance.ServerIconUpdateDate = icondate;
                    }
                }
            }
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static AirConfig ShareInstance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_objLocker)
                    {
                        if (_instance == null)
                            _instance = new AirConfig();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Second name for the same shared instance.
        /// </summary>
        public static AirConfig Shares => ShareInstance;

        public string AndroidQPopupDontSupportToutchKey
        {
            get
            {
                return "AndroidQPopupDontSupportToutch";
            }
        }

        /// <summary>
        /// Allowed when the device has no entry in the "AndroidQPopupDontSupportToutch" section, or
        /// when its entry is "1". Example: no entry gives true, "1" gives true, "0" gives false.
        /// </summary>
        public bool AllowAndroid10PopupDontSupportToutch(string deviceId)
        {
            return !this.Exists(this.AndroidQPopupDontSupportToutchKey, deviceId) ||
            this.Read(this.AndroidQPopupDontSupportToutchKey, deviceId) == "1";
        }

        #region public method
        /// <summary>
        /// True only when the section exists as a dictionary and holds itemKey. A section key
        /// holding a non-dictionary value gives false, and any exception is logged and also gives
        /// false.
        /// </summary>
        public bool Exists(string sectionKey, string itemKey)
        {
            var rst = false;
            try
            {
                var nsmdSection = (airConfigDict.ValueForKey(new NSString(sectionKey))) as NSMutableDictionary;
                if (nsmdSection != null)
                {
                    if (nsmdSection.ContainsKey(new NSString(itemKey)))
                    {
                        rst = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Exists");
            }

            return rst;
        }

        /// <summary>
        /// Deletes the file, drops the in-memory dictionary so the next access starts empty, then
        /// lets Default store language, folders and notification switches again. Cached fields such
        /// as _DoNotDisburb are not cleared, so a setter given the value already cached writes
        /// nothing to the new dictionary.
        /// </summary>
        public void Reset()
        {
            _airConfigFile.DeleteFile();
            _airConfigDict = null;
            this.Default();
        }

        /// <summary>
        /// Saves and then releases the dictionary. Any later access reloads it from the file just
        /// written.
        /// </summary>
        public void Dispose()
        {
            this.SaveSetting(true);
        }

        /// <summary>
        /// First stores the account, keys and token as an encrypted "AirConfig" entry. That Write
        /// also creates the dictionary if needed, so the null check normally passes. WriteToFile's
        /// second argument asks for an atomic write. "AirConfig" is not in onPropertyChanged's save
        /// list, so this Write does not recurse into SaveSetting.
        /// </summary>
        public void SaveSetting(bool dispose = false)
        {
            try
            {
                saveToKeyChain();

                if (_airConfigDict != null)
                {
                    _airConfigDict.WriteToFile(_airConfigFile, true);
                    if (dispose)
                    {
                        _airConfigDict.Dispose();
                        _airConfigDict = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.SaveSetting");
            }

        }

        public bool AllowShowOpenAudioOption
        {
            set
            {
                // "AllowShowOpenAudioOption" is in onPropertyChanged's save list, so setting it
                // writes the file at once on the main thread.
                this.Write("AllowShowOpenAudioOption", value ? "1" : "0");
            }
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A parsable stored value replaces the cached field. When the value is missing or
        /// unparsable, the last cached value is returned, which is 15 on a fresh instance.
        /// </summary>
        public int StreamRate
        {
            get
            {
                int result = 0;
                if (Int32.TryParse(this.Read("StreamRate"), out result))
                {
                    _StreamRate = result;
                }
                return _StreamRate;
            }
            set
            {
                _StreamRate = value;
                this.Write("StreamRate", value.ToString());
            }
        }

        /// <summary>
        /// Stored inverted: true is saved as "0" and false as "1". Example: set true stores "0",
        /// and the getter reads 0 and returns true. With no stored key, the server's
        /// usestream_default decides, and 1 means true.
        /// </summary>
        public bool AllowUseStream
        {
            set
            {
                _AllowUseStream = value ? 0 : 1;
                this.Write("AllowUseStream", value ? "0" : "1");
            }
            get
            {
                if (this.Exists("AllowUseStream"))
                {
                    int result = 0;
                    if (Int32.TryParse(this.Read("AllowUseStream"), out result))
                    {
                        _AllowUseStream = result;
                    }
                    return _AllowUseStream == 0;
                }

                return this.UseStreamDefalutValue == 1;
            }
        }

        /// <summary>
        /// Memory only; Parse sets it from "streamloglevel".
        /// </summary>
        public int StreamLogLevel { get; set; }

        public int UseStreamDefalutValue
        {
            get
            {
                return _useStreamdefault;
            }
        }

        #endregion

        #region private method

        /// <summary>
        /// Seeds first-start values. Folder paths, language from the system locale, and
        /// notification and pasteboard switches are assigned through their setters. Each setter
        /// writes only when the value differs from its cached field. Initial calls this on first
        /// start, and Reset calls it after wiping the file.
        /// </summary>
        public void Default()
        {
            try
            {
                ReceivedFilePath = Folder.GetChildFolder(Folder.SystemDocumentFolder, "ReceivedFile");
                ScreenshotPath = Folder.GetChildFolder(Folder.SystemDocumentFolder, "Screenshot");
                // Lower-cased so the comparisons below match regardless of how the locale id is
                // cased.
                string lanugage = NSLocale.CurrentLocale.LocaleIdentifier.ToLower();

                string[] split = lanugage.Split('_');
                // Keeps the full id only for the three region-specific languages and cuts the
                // others to the language part. Example: "en_us" becomes "en", and "zh_cn" stays
                // "zh_cn". "pt_br" is kept but has no case below, so it ends up as English.
                if (lanugage != "zh_cn" && lanugage != "zh_tw" && lanugage != "pt_br")
                {
                    lanugage = split[0];
                }

                switch (lanugage)
                {
                    case "zh_cn":
                        Language = LanguageEnum.zh_CN;
                        break;
                    case "en":
                        Language = LanguageEnum.EN;
                        break;
                    case "zh_tw":
                        Language = LanguageEnum.zh_TW;
                        break;
                    default://其它默认都切换英文，按钮就展示较长的
                        Language = LanguageEnum.EN;
                        break;
                }

                DoNotDisburb = 0;
                ShowUnreadMessagesInDock = 1;
                TurnVoicePrompts = 1;
                UseAirMirror = 0;
                FullScreenDND = 1;
                AutoSyncPasteboard = 1;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Default");
            }

        }

        /// <summary>
        /// Returns "" when the key is missing or its value is not a string, for example a section
        /// dictionary, the upload-path array or a boolean from WriteForAutoChannel. Exceptions are
        /// logged, with the key named.
        /// </summary>
        public string Read(string key)
        {
            string value = "";
            try
            {
                NSMutableDictionary nsmd = this.airConfigDict;
                NSString nsKey = new NSString(key);
                if (nsmd.ContainsKey(nsKey))
                {
                    NSString tmp = nsmd.ValueForKey(nsKey) as NSString;
                    if (tmp != null)
                    {
                        value = tmp.ToString();
                        tmp.Dispose();
                    }
                }
                nsKey.Dispose();

            }
            catch (Exception ex)
            {
                Log.Warning(ex, string.Format("AirConfig.Read.Key={0}", key));
            }

            return value;
        }

        /// <summary>
        /// Unlike the other readers this has no try/catch. It is true for a value of any type
        /// stored under the key.
        /// </summary>
        public bool Exists(string key)
        {
            NSMutableDictionary nsmd = this.airConfigDict;

            NSString nsKey = new NSString(key);
            return nsmd.ContainsKey(nsKey);
        }

        /// <summary>
        /// Returns the raw stored object, which need not be a string. It gives null when the
        /// section or item is missing, and any exception is logged and also gives null.
        /// </summary>
        public NSObject ReadObject(string sectionKey, string itemKey)
        {
            NSObject nsoValue = null;//UIImage
            try
            {
                NSMutableDictionary nsmd = this.airConfigDict;
                NSString nsKey = new NSString(sectionKey);
                if (nsmd.ContainsKey(nsKey))
                {
                    NSMutableDictionary nsmdSection = nsmd.ValueForKey(nsKey) as NSMutableDictionary;

                    nsKey = new NSString(itemKey);

                    if (nsmdSection.ContainsKey(nsKey))
                    {
                        nsoValue = nsmdSection.ValueForKey(nsKey);

                    }
                }
                nsKey.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Read");
            }

            return nsoValue;
        }

        /// <summary>
        /// Section lookup for string values: "" when the section or item is missing or the item is
        /// not a string.
        /// </summary>
        public string Read(string sectionKey, string itemKey)
        {
            string value = "";
            try
            {
                NSMutableDictionary nsmd = this.airConfigDict;
                NSString nsKey = new NSString(sectionKey);
                if (nsmd.ContainsKey(nsKey))
                {
                    NSMutableDictionary nsmdSection = nsmd.ValueForKey(nsKey) as NSMutableDictionary;
                    if (nsmdSection != null)
                    {
                        NSString tmp = nsmdSection.ValueForKey(new NSString(itemKey)) as NSString;
                        if (tmp != null)
                        {
                            value = tmp.ToString();
                            tmp.Dispose();
                        }
                        nsmdSection.Dispose();
                    }
                }
                nsKey.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Read");
            }

            return value;
        }

        /// <summary>
        /// Decrypts with DES, using the same shared string as key and IV. An empty value is
        /// returned as is, so a missing key stays "" instead of failing to decrypt.
        /// </summary>
        public string Read(string key, bool decrypt)
        {
            var str = this.Read(key);

            if (decrypt && !str.IsEmpty())
            {
                str = Common.DecryptDES(str, AirCommon.RgbKeyString, AirCommon.RgbKeyString);
            }

            return str;
        }

        /// <summary>
        /// Each entry maps a device id to an array [flag, name, optional address]; flag "1" sets
        /// IsAlways. Returns null when the section is missing and an empty list when it has no
        /// entries. An exception partway is logged, and the entries read before it are still
        /// returned.
        /// </summary>
        public List<AirNearbySetting> ReadNearbySection(string key)
        {
            List<AirNearbySetting> lstSetting = null;

            try
            {
                NSMutableDictionary nsmd = this.airConfigDict;
                NSString nsKey = new NSString(key);
                if (nsmd.ContainsKey(nsKey))
                {
                    NSMutableDictionary nsmdSection = nsmd.ValueForKey(nsKey) as NSMutableDictionary;
                    if (nsmdSection != null)
                    {
                        lstSetting = new List<AirNearbySetting>();
                        for (nuint i = 0; i < nsmdSection.Count; i++)
                        {
                            AirNearbySetting tmp = new AirNearbySetting();
                            tmp.DeviceId = nsmdSection.Keys[i].ToString();
                            NSArray arrValues = nsmdSection.Values[i] as NSArray;
                            if (arrValues != null)
                            {
                                // Elements 0 and 1 are read unconditionally. Only the third
                                // element is optional, matching the three strings
                                // WriteNearbySection stores.
                                tmp.IsAlways = NSString.FromHandle(arrValues.ValueAt(0)).Compare("1");
                                tmp.DeviceName = NSString.FromHandle(arrValues.ValueAt(1));
                                if (arrValues.Count > 2)
                                {
                                    tmp.IPAddress = NSString.FromHandle(arrValues.ValueAt(2));
                                }
                                arrValues.Dispose();
                            }
                            lstSetting.Add(tmp);
                        }
                        nsmdSection.Dispose();
                    }
                }
                nsKey.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.ReadNearbySection");
            }

            return lstSetting;
        }

        /// <summary>
        /// Two levels: "Nearest", then sectionKey, then a dictionary of device id to a numeric tag.
        /// Returns null when either level is missing. There is no try/catch here, so failures reach
        /// the caller.
        /// </summary>
        public List<AirDevice> ReadNearestSection(string sectionKey)
        {
            string key = "Nearest";
            List<AirDevice> devices = null;
            var nsmd = this.airConfigDict.ValueForKey((NSString)key) as NSMutableDictionary;
            if (nsmd != null)
            {
                var nsmdSection = nsmd.ValueForKey((NSString)sectionKey) as NSMutableDictionary;
                if (nsmdSection != null)
                {
                    devices = new List<AirDevice>();
                    for (nuint i = 0; i < nsmdSection.Count; i++)
                    {
                        AirDevice air = new AirDevice
                        {
                            DeviceID = nsmdSection.Keys[i].ToString(),
                            Tag = nsmdSection.Values[i].ToString().ToLong()
                        };
                        devices.Add(air);
                    }
                    nsmdSection.DisposeEx();
                }
                nsmd.DisposeEx();
            }
            return devices;
        }

        /// <summary>
        /// Add on a mutable dictionary replaces any existing value, so this is both insert and
        /// update. The key is passed as the change name, which decides whether onPropertyChanged
        /// saves the file.
        /// </summary>
        public void Write(string key, string value)
        {
            try
            {
                this.airConfigDict.Add(new NSString(key), new NSString(value));
                this.onPropertyChanged(key);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Write");
            }
        }

        /// <summary>
        /// Removes silently. No change event is raised, so the file is only updated by the next
        /// SaveSetting.
        /// </summary>
        public void Delete(string key)
        {
            try
            {
                this.airConfigDict.Remove(new NSString(key));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Delete");
            }
        }

        /// <summary>
        /// Encrypts with the same DES key and IV that Read(key, true) decrypts with. Empty values
        /// are stored unencrypted as "".
        /// </summary>
        public void Write(string key, string value, bool encryDes)
        {
            if (encryDes && !value.IsEmpty())
            {
                value = Common.EncryptDES(value, AirCommon.RgbKeyString, AirCommon.RgbKeyString);
            }

            this.Write(key, value);
        }

        /// <summary>
        /// Creates the section when it is missing, sets the item, and stores the section back under
        /// its key. The change event and save check use itemKey, not sectionKey, so the save list
        /// is matched against the item key.
        /// </summary>
        public void Write(string sectionKey, string itemKey, string value)
        {
            try
            {
                NSMutableDictionary nsmd = this.airConfigDict;
                NSMutableDictionary nsmdSection = nsmd.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary;
                if (nsmdSection == null)
                {
                    nsmdSection = new NSMutableDictionary();
                }

                nsmdSection.Add(new NSString(itemKey), new NSString(value));

                nsmd.Add(new NSString(sectionKey), nsmdSection);

                nsmdSection.DisposeEx();

                this.onPropertyChanged(itemKey);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Write");
            }
        }

        /// <summary>
        /// Same flow as the section Write, but stores any object. ReadObject is the matching
        /// reader.
        /// </summary>
        public void WriteObject(string sectionKey, string itemKey, NSObject value)
        {
            try
            {
                NSMutableDictionary nsmd = this.airConfigDict;
                NSMutableDictionary nsmdSection = nsmd.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary;
                if (nsmdSection == null)
                {
                    nsmdSection = new NSMutableDictionary();
                }

                nsmdSection.Add(new NSString(itemKey), value);

                nsmd.Add(new NSString(sectionKey), nsmdSection);

                nsmdSection.DisposeEx();

                this.onPropertyChanged(itemKey);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Write");
            }
        }

        /// <summary>
        /// Rebuilds the "ShareCode" section, changing the mark of entries whose key contains "-"
        /// plus shareCode. Example: key "0-ABC" and value {"datetime":d,"name":n,"mark":""} with
        /// mark "x" becomes "0-ABC" with {"datetime":d,"name":n,"mark":"x"}. Other entries are
        /// copied unchanged. "ShareCode" is in the save list, so the file is written at once on the
        /// main thread.
        /// </summary>
        public void WriteShareCodeMark(string shareCode, string mark)
        {
            NSMutableDictionary nsmd = this.airConfigDict;
            string shareCodePlistKey = "ShareCode";
            NSMutableDictionary nsmdSection = nsmd.ValueForKey(new NSString(shareCodePlistKey)) as NSMutableDictionary;
            if (nsmdSection == null)
            {
                nsmdSection = new NSMutableDictionary();
            }

            NSMutableDictionary nsmdNew = new NSMutableDictionary();

            foreach (var pair in nsmdSection)
            {
                //先不处理其它字段
                if (pair.Key.ToString().Contains($"-{shareCode}"))
                {
                    var keys = pair.Key.ToString().Split('-');

                    // A key without "-" is rebuilt as "key-key", matching how GetShareCodes reads
                    // such keys.
                    string newkey = string.Format("{0}-{1}", keys[0], keys.Length > 1 ? keys[1] : keys[0]);

                    var json = JsonParser.ParseString(pair.Value.ToString());
                    var newObj = new JObject();
                    newObj.Add("datetime", json.GetString("datetime"));
                    newObj.Add("name", json.GetString("name"));
                    newObj.Add("mark", mark);

                    nsmdNew.Add(new NSString(newkey), new NSString(newObj.ToString(Newtonsoft.Json.Formatting.None)));
                }
                else
                {
                    nsmdNew.Add(pair.Key, pair.Value);
                }
            }

            nsmd.Add(new NSString(shareCodePlistKey), nsmdNew);

            this.onPropertyChanged(shareCodePlistKey);
        }

        /// <summary>
        /// Puts the given account first with index 0 and renumbers the others 1, 2 and so on in
        /// their current order, dropping the account's older entry. Example: history a(0), b(1),
        /// c(2), then writing c gives c-0, a-1, b-2. Values are "encrypted password-index". Remark
        /// holds the decrypted password, so it is re-encrypted here. "AccountHistory" is in the
        /// save list.
        /// </summary>
        public void WriteAccountHistory(string account, string pwd)
        {
            string key = "AccountHistory";
            NSMutableDictionary nsmd = this.airConfigDict;
            var index = 0;
            NSMutableDictionary nsmdNew = new NSMutableDictionary();
            nsmdNew.Add(new NSString(account), new NSString($"{pwd.ToEncrypt()}-{index}"));

            foreach (var item in this.GetAccountHistory())
            {
                if (!item.Name.Compare(account))
                {
                    index++;
                    nsmdNew.Add(new NSString(item.Name), new NSString($"{item.Remark.ToEncrypt()}-{index}"));
                }
            }

            nsmd.Add(new NSString(key), nsmdNew);

            this.onPropertyChanged(key);
        }

        /// <summary>
        /// Splits each value on "-": the part before is the encrypted password, and the part after
        /// is the index. An entry without "-" gets its position in enumeration. If an index fails
        /// to parse, the exception is logged and the entries read so far are returned unsorted.
        /// </summary>
        public List<ShareCodeItem> GetAccountHistory()
        {
            List<ShareCodeItem> lst = new List<ShareCodeItem>();

            try
            {
                string shareCodePlistKey = "AccountHistory";
                NSMutableDictionary nsmd = this.airConfigDict;
                int i = 0;
                NSMutableDictionary nsmdSection = nsmd.ValueForKey(new NSString(shareCodePlistKey)) as NSMutableDictionary;
                if (nsmdSection == null)
                {
                    nsmdSection = new NSMutableDictionary();
                }

                foreach (var pair in nsmdSection)
                {
                    ShareCodeItem item = new ShareCodeItem();
                    var array = pair.Value.ToString().Split('-');

                    item.Name = pair.Key.ToString();
                    item.Remark = array[0].ToDecrypt();
                    item.Index = (array.Length > 1 ? Int32.Parse(array[1]) : i);

                    lst.Add(item);
                    i++;
                }

                // Ascending by index, so the account written last (index 0) comes first.
                lst.Sort((x, y) => {
                    if (x.Index < y.Index)
                    {
                        return -1;
                    }
                    else if (x.Index == y.Index)
                    {
                        return 0;
                    }
                    return 1;
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetAccountHistory");
            }

            return lst;
        }

        /// <summary>
        /// Rebuilds the section from the current top three codes. A code written again moves to
        /// index 0, and the others are keyed by their position, starting at 1. Example: 0-A, 1-B,
        /// 2-C then writing B gives 1-A, 0-B, 3-C, read back as B, A, C. Writing a new D gives 1-A,
        /// 2-B, 3-C, 0-D, read back as D, A, B.
        /// </summary>
        public void WriteShareCode(string shareCode, string name)
        {
            NSMutableDictionary nsmd = this.airConfigDict;
            string shareCodePlistKey = "ShareCode";
            NSMutableDictionary nsmdSection = new NSMutableDictionary();

            var count = 1;
            var isexists = false;
            foreach (var item in this.GetShareCodes())
            {
                int index = count;
                if (item.ShareCode.Compare(shareCode))
                {
                    index = 0;
                    isexists = true;
                    item.LastDatetime = DateTime.Now;
                }
                var key = $"{index.ToString()}-{item.ShareCode}";

                nsmdSection.Add(new NSString(key), new NSString(item.Value));

                // Stops after nine entries; GetShareCodes yields at most three, so it never gets
                // that far here.
                if (count >= 9)
                    break;
                ++count;
            }

            if (!isexists)
            {
                var key = $"0-{shareCode}";
                var json = new JObject();
                // The DateTime token is serialized as date text, which GetShareCodes reads back
                // with DateTime.TryParse.
                json.Add("datetime", DateTime.Now);
                json.Add("name", name);
                json.Add("mark", "");

                nsmdSection.Add(new NSString(key), new NSString(json.ToString(Formatting.None)));
            }

            nsmd.Add(new NSString(shareCodePlistKey), nsmdSection);

            this.onPropertyChanged(shareCodePlistKey);
        }

        /// <summary>
        /// Replaces the section with an empty dictionary. "ShareCode" is in the save list, so the
        /// cleared state is written at once.
        /// </summary>
        public void ClearShareCode()
        {
            NSMutableDictionary nsmd = this.airConfigDict;
            string shareCodePlistKey = "ShareCode";
            var nsmdSection = new NSMutableDictionary();
            nsmd.Add(new NSString(shareCodePlistKey), nsmdSection);

            this.onPropertyChanged(shareCodePlistKey);
        }

        /// <summary>
        /// Searches only the top three codes GetShareCodes returns. Returns null when nothing
        /// matches or nothing is stored.
        /// </summary>
        public ShareCodeItem GetShareCode(string shareCode)
        {
            ShareCodeItem share = null;
            var all = this.GetShareCodes();
            if (all != null && all.Count > 0)
            {
                share = all.Find(aa => aa.ShareCode.Compare(shareCode));
            }
            return share;
        }

        /// <summary>
        /// Keys are "index-code" and values are JSON with datetime, name and mark. Example: "2-ABC"
        /// gives Index 2 and ShareCode "ABC". An unparsable datetime leaves LastDatetime at its
        /// default. The list is sorted by index and cut to three entries.
        /// </summary>
        public List<ShareCodeItem> GetShareCodes()
        {
            var codes = new List<ShareCodeItem>();
            var nsm = this.airConfigDict;
            string shareCodePlistKey = "ShareCode";
            NSMutableDictionary nsmdSection = nsm.ValueForKey(new NSString(shareCodePlistKey)) as NSMutableDictionary;
            if (nsmdSection == null)
            {
                nsmdSection = new NSMutableDictionary();
            }

            foreach (var pair in nsmdSection)
            {
                ShareCodeItem item = new ShareCodeItem();
                var keys = pair.Key.ToString().Split('-');
                var attris = pair.Value.ToString();

                item.Index = keys[0].ToInt32();
                item.ShareCode = keys.Length > 1 ? keys[1] : keys[0];

                var jsonobj = JsonParser.ParseString(attris);
                DateTime dt;
                if (DateTime.TryParse(jsonobj.GetString("datetime"), out dt))
                {
                    item.LastDatetime = dt;
                }
                item.Name = jsonobj.GetString("name");
                item.Remark = jsonobj.GetString("mark");

                codes.Add(item);
            }

            codes.Sort((x, y) => {
                if (x.Index < y.Index)
                {
                    return -1;
                }
                else if (x.Index == y.Index)
                {
                    return 0;
                }
                return 1;
            });

            // At most three entries are returned. An empty section returns the empty list as is.
            var maxcount = codes.Count > 3 ? 3 : codes.Count;
            if (maxcount > 0)
            {
                return codes.GetRange(0, maxcount);
            }
            return codes;
        }

        /// <summary>
        /// Stores [value, name, ip] under itemKey. ReadNearbySection treats value "1" as IsAlways.
        /// Unlike the section Write, the change event here uses sectionKey.
        /// </summary>
        public void WriteNearbySection(string sectionKey, string itemKey, string value, string name, string ip)
        {
            try
            {
                NSMutableDictionary nsmd = this.airConfigDict;
                NSMutableDictionary nsmdSection = nsmd.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary;
                if (nsmdSection == null)
                {
                    nsmdSection = new NSMutableDictionary();
                }

                NSArray nsArray = NSArray.FromStrings(value, name, ip);

                nsmdSection.Add(new NSString(itemKey), nsArray);

                nsmd.Add(new NSString(sectionKey), nsmdSection);

                nsmdSection.DisposeEx();
                nsArray.DisposeEx();

                this.onPropertyChanged(sectionKey);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.WriteNearbySection");
            }
        }

        /// <summary>
        /// A tag of "0" removes the device, and any other tag stores it. The outer "Nearest" and
        /// inner section dictionaries are created when missing and stored back. "Nearest" is not in
        /// the save list, so this waits for the next SaveSetting.
        /// </summary>
        public void WriteNearestSection(string sectionKey, string itemKey, string tagValue)
        {
            try
            {
                string key = "Nearest";
                NSMutableDictionary nsmd = (this.airConfigDict.ValueForKey((NSString)key) as NSMutableDictionary);
                NSMutableDictionary nsmdSection = null;
                if (nsmd == null)
                {
                    nsmd = new NSMutableDictionary();
                }

                nsmdSection = nsmd.ValueForKey((NSString)sectionKey) as NSMutableDictionary;
                if (nsmdSection == null)
                {
                    nsmdSection = new NSMutableDictionary();
                }

                if (tagValue.Compare("0"))
                {
                    nsmdSection.Remove((NSString)itemKey);
                }
                else
                {
                    nsmdSection.Add((NSString)itemKey, (NSString)tagValue);
                }

                nsmd.Add((NSString)sectionKey, nsmdSection);

                this.airConfigDict.Add((NSString)key, nsmd);

                nsmdSection.DisposeEx();
                nsmd.DisposeEx();

                this.onPropertyChanged(key);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.WriteNearestSection");
            }
        }

        /// <summary>
        /// Keeps a most-recent-first list of upload folders: it reads at most the first four stored
        /// paths, removes the given one, and puts it in front. Example: A,B,C,D,E with C gives
        /// C,A,B,D. With nothing stored, X gives X followed by the default folder. No change event
        /// is raised, so the file waits for the next SaveSetting.
        /// </summary>
        public void WriteSendFilesUploadSavePath(string value)
        {
            try
            {
                if (value.IsEmpty())
                    return;

                NSMutableDictionary nsmd = this.airConfigDict;
                NSString key = new NSString("SendFileUploadSavePath");
                NSArray nsa = nsmd.ValueForKey(key) as NSArray;
                if (nsa == null)
                {
                    nsa = new NSArray();
                }

                var list = new List<string>();
                for (nuint i = 0; i < nsa.Count; i++)
                {
                    list.Add(NSString.FromHandle(nsa.ValueAt(i)).ToString());
                    // Breaks after the element at index 3 has been added, so at most four old
                    // paths are kept.
                    if (i == 3)
                        break;
                }

                //移除
                if (list.Count > 0)
                {
                    list.Removes(aa => aa.Compare(value));
                }
                // Seeds the default folder so it stays in the list behind the new path. If the new
                // path is itself the default, it is found below and nothing is stored, leaving the
                // key absent.
                if (list.Count == 0)
                {
                    list.Add(_sendfilesSavePath);
                }

                if (list.FindIndex(aa => aa.Compare(value)) == -1)
                {
                    if (list.Count > 0)
                    {
                        list.Insert(0, value);
                    }
                    else
                    {
                        list.Add(value);
                    }
                    nsa = NSArray.FromStrings(list.ToArray());
                    nsmd.Remove(key);
                    nsmd.Add(key, nsa);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.WriteUploadSavePath");
            }
        }

        /// <summary>
        /// Returns every stored path, or only the default folder when none is stored or reading
        /// fails.
        /// </summary>
        public string[] GetSendFilesUploadSavePath()
        {
            try
            {
                NSMutableDictionary nsmd = this.airConfigDict;
                NSString key = new NSString("SendFileUploadSavePath");
                NSArray nsa = nsmd.ValueForKey(key) as NSArray;
                if (nsa == null)
                {
                    nsa = new NSArray();
                }

                var list = new List<string>();
                for (nuint i = 0; i < nsa.Count; i++)
                {
                    list.Add(NSString.FromHandle(nsa.ValueAt(i)).ToString());
                }

                if (list.Count == 0)
                {
                    list.Add(_sendfilesSavePath);
                }

                return list.ToArray();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.WriteUploadSavePath");
            }

            return new string[] { _sendfilesSavePath };
        }

        /// <summary>
        /// An absent value counts as "1", so covering existing files is on until set otherwise.
        /// </summary>
        public bool SendFilesCoverFile
        {
            get
            {
                var result = this.Read("SendFilesCoverFile");
                if (result.IsEmpty())
                {
                    result = "1";
                }
                return result.Compare("1");
            }
            set
            {
                this.Write("SendFilesCoverFile", value ? "1" : "0");
            }
        }

        /// <summary>
        /// Same default as SendFilesCoverFile: on unless "0" has been stored.
        /// </summary>
        public bool SendFilesAutoInstallApk
        {
            get
            {
                var result = this.Read("SendFilesAutoInstallApk");
                if (result.IsEmpty())
                {
                    result = "1";
                }
                return result.Compare("1");
            }
            set
            {
                this.Write("SendFilesAutoInstallApk", value ? "1" : "0");
            }
        }

        /// <summary>
        /// Falls back to the default upload folder when nothing is stored.
        /// </summary>
        public string SendFilesSavePath
        {
            get
            {
                string path = this.Read("SendFilesSavePath");
                if (path.IsEmpty())
                {
                    path = _sendfilesSavePath;
                }
                return path;
            }
            set
            {
                this.Write("SendFilesSavePath", value);
            }
        }

        public bool IsEncryptionMode
        {
            get
            {
                return _isEncryptionMode;
            }
            set
            {
                _isEncryptionMode = value;
            }
        }

        /// <summary>
        /// Never returns null, since an empty field gives "". PublicKey below follows the same
        /// rule.
        /// </summary>
        public string PrivateKey
        {
            get
            {
                return _PrivateKey.IsEmpty() ? "" : _PrivateKey;
            }
            set
            {
                _PrivateKey = value;
            }
        }

        public string PublicKey
        {
            get
            {
                return _PublicKey.IsEmpty() ? "" : _PublicKey;
            }
            set
            {
                _PublicKey = value;
            }
        }

        /// <summary>
        /// Loaded lazily. A stored MinimalMode is read as Close. The setter writes only on change,
        /// and "AirMirrorCloseType" is in the save list, so a change writes the file at once.
        /// </summary>
        public AirMirrorCloseType AirMirrorCloseType
        {
            get
            {
                if (_AirMirrorCloseType == AirMirrorCloseType.Unknow)
                {
                    _AirMirrorCloseType = (AirMirrorCloseType)Read("AirMirrorCloseType").ToInt32();
                    if (_AirMirrorCloseType == AirMirrorCloseType.MinimalMode)
                    {
                        _AirMirrorCloseType = AirMirrorCloseType.Close;//1.8.2替换极简模式，这里调整下
                    }
                }
                return _AirMirrorCloseType;
            }
            set
            {
                if (_AirMirrorCloseType != value)
                {
                    _AirMirrorCloseType = value;
                    Write("AirMirrorCloseType", ((int)value).ToString());
                }
            }
        }

        /// <summary>
        /// "" for an unknown package id, and for every id before Initial has filled the map.
        /// </summary>
        public string GetApkUrl(string sku)
        {
            string url = string.Empty;
            if (_dictApkUrl.ContainsKey(sku))
            {
                url = _dictApkUrl[sku];
            }
            return url;
        }

        /// <summary>
        /// Only a stored "1" means true; absent or anything else means false.
        /// </summary>
        public bool NotShowPushFailure
        {
            get
            {
                return this.Read("NotShowPushFailure").Compare("1");
            }
            set
            {
                Write("NotShowPushFailure", value ? "1" : "0");
            }
        }

        /// <summary>
        /// Memory only. Each change raises PropertyChanged("NearbyShowState") but is not saved.
        /// </summary>
        public NearbyShowEnum NearbyShowState
        {
            get
            {
                return _NearbyShowState;
            }

            set
            {
                if (_NearbyShowState != value)
                {
                    _NearbyShowState = value;
                    this.onPropertyChanged("NearbyShowState");
                }
            }
        }

        public NearbyShowEnum NearbyShowOrigrinalState { get; set; }

        public string LastTimeOS
        {
            get
            {
                return this.Read("LastTimeOS");
            }
            set
            {
                Write("LastTimeOS", value);
            }
        }

        public int MCPushFailedViewHeight
        {
            get
            {
                return this._MCPushFailedViewHeight;
            }

            set
            {
                this._MCPushFailedViewHeight = value;
            }
        }

        /// <summary>
        /// 0 when absent or unparsable, because TryParse sets its out value to 0 on failure.
        /// </summary>
        public long TmpRunSeconds
        {
            get
            {
                long seconds = 0;
                long.TryParse(Read("TmpRunSeconds"), out seconds);
                return seconds;
            }

            set
            {
                this.Write("TmpRunSeconds", value.ToString());
            }
        }

        public string ExtendCreationTime
        {
            get
            {
                return this.Read("ExtendCreationTime");
            }

            set
            {
                this.Write("ExtendCreationTime", value);
            }
        }

        /// <summary>
        /// 0 when absent or unparsable.
        /// </summary>
        public int IgnoreVersion
        {
            get
            {
                int ignoreVersion = 0;
                Int32.TryParse(Read("IgnoreVersion"), out ignoreVersion);
                return ignoreVersion;
            }

            set
            {
                this.Write("IgnoreVersion", value.ToString());
            }
        }

        /// <summary>
        /// Without a parsable stored value, 300 × 1024 × 1024 = 314572800 is used.
        /// </summary>
        public long StartBlockSize
        {
            get
            {
                long size = 0;
                if (!Int64.TryParse(Read("StartBlockSize"), out size))
                {
                    size = 300 * 1024 * 1024;
                }
                return size;
            }
            set
            {
                this.Write("StartBlockSize", value.ToString());
            }
        }

        /// <summary>
        /// A value of 0 or less, for example from the server, is replaced by 10, and the field is
        /// corrected so the fix sticks.
        /// </summary>
        public int SendFileMaxCount
        {
            get
            {
                if (this._SendFileMaxCount <= 0)
                {
                    this._SendFileMaxCount = 10;
                }
                return _SendFileMaxCount;
            }
            set
            {
                _SendFileMaxCount = value;
            }
        }

        /// <summary>
        /// Same rule as SendFileMaxCount, with 15 as the fallback.
        /// </summary>
        public int AllowDeleteTaskCount
        {
            get
            {
                if (this._AllowDeleteTaskCount <= 0)
                {
                    this._AllowDeleteTaskCount = 15;
                }
                return _AllowDeleteTaskCount;
            }
            set
            {
                _AllowDeleteTaskCount = value;
            }
        }

        /// <summary>
        /// Memory only; the constructor and Parse set it.
        /// </summary>
        public long SendFilesMaxSize { get; set; }

        /// <summary>
        /// Read once from "GACID"; when nothing parsable is stored, the current Unix milliseconds
        /// become the id and are written back. A stored "0" parses as 0, so nothing is generated
        /// and the store is read again on every access.
        /// </summary>
        public long GACID
        {
            get
            {
                if (_gacid == 0)
                {
                    if (!long.TryParse(Read("GACID"), out _gacid))
                    {
                        _gacid = DateTimeHelper.CurrentUnixMilliseconds;
                        Write("GACID", _gacid.ToString());
                    }
                }
                return _gacid;
            }
        }

        /// <summary>
        /// Looks in order at memory, then the encrypted "UID" entry, then the MAC address, then a
        /// new GUID. Whatever is found or made is stored encrypted, so later launches reuse it. The
        /// setter writes only when the value changes.
        /// </summary>
        public string Unique_Device_ID
        {
            get
            {
                if (_unique_device_id.IsEmpty())
                {
                    _unique_device_id = Read("UID", true);
                }

                if (_unique_device_id.IsEmpty())
                {
                    _unique_device_id = Common.GetMacAddress();

                    if (_unique_device_id.IsEmpty())
                    {
                        _unique_device_id = Common.NewGuid();
                    }

                    Write("UID", _unique_device_id, true);
                }

                return _unique_device_id;
            }

            set
            {
                if (!_unique_device_id.Compare(value))
                {
                    _unique_device_id = value;
                    Write("UID", value, true);
                }
            }
        }

        /// <summary>
        /// 0 when absent or unparsable.
        /// </summary>
        public int Click2DCamera
        {
            get
            {
                var str = this.Read("Click2DCamera");
                int val = 0;
                if (str.IsNotEmpty() && int.TryParse(str, out val))
                {
                    return val;
                }
                return 0;
            }

            set
            {
                Write("Click2DCamera", value.ToString());
            }
        }

        /// <summary>
        /// Parse uses this to store the server's last icon date and to compare new dates against
        /// it.
        /// </summary>
        public string ServerIconUpdateDate
        {
            set
            {
                this.Write("IconUpdateDate", value);
            }
            get
            {
                return this.Read("IconUpdateDate");
            }
        }

        public long AWSBlockSize { get; set; }

        public bool UseOnlineNonRootUrl { get; set; }

        public long QiniuBlockSize { get; set; }

        /// <summary>
        /// 2048 when absent or unparsable. The explicit reset is needed because a failed TryParse
        /// sets v to 0.
        /// </summary>
        public int TransferBufferSize
        {
            set
            {
                Write("TransferBufferSize", value.ToString());
            }
            get
            {
                int v = 2048;
                if (!int.TryParse(Read("TransferBufferSize"), out v))
                {
                    v = 2048;
                }
                return v;
            }

        }

        public string AppType
        {
            get
            {
                if (Common.IsDebug)
                {
                    return "biz_test";
                }
                else
                {
                    return "biz";
                }
            }
        }

        public bool IsForcedUpgrade { get; set; }

        public bool IsOnSelfFullScreen { get; set; }

        /// <summary>
        /// True whenever IsOnSelfFullScreen is set, whatever the stored field says. Leaving full
        /// screen runs an update check when CheckSoftUpdateWhenExitFullScreenAppSpace is set. That
        /// test uses the field just assigned, not the combined getter.
        /// </summary>
        public bool IsOnFullScreenAppSpace
        {
            get
            {
                if (IsOnSelfFullScreen)
                {
                    return IsOnSelfFullScreen;
                }

                return _isOnFullScreenAppSpace;
            }

            set
            {
                _isOnFullScreenAppSpace = value;

                //退出全屏模式检查软件是否有升级
                if (!_isOnFullScreenAppSpace)
                {
                    if (CheckSoftUpdateWhenExitFullScreenAppSpace)
                    {
                        AirHelper.CheckSoftUpdate(false, null, false, false);
                    }
                }
            }
        }

        public bool CheckSoftUpdateWhenExitFullScreenAppSpace { get; set; }


        /// <summary>
        /// 0 when absent or unparsable. TerminateTime and OtherDayTime below follow the same
        /// pattern.
        /// </summary>
        public long LaunchTime
        {
            get
            {
                long result = 0;

                string time = Read("LaunchTime");

                if (!time.IsEmpty())
                {
                    long.TryParse(time, out result);
                }

                return result;
            }

            set
            {
                this.Write("LaunchTime", value.ToString());
            }
        }

        /// <summary>
        /// Kept per account: section "RS_Server_Time", item = the current user's account id, so
        /// each account has its own server time.
        /// </summary>
        public long RS_Server_Time
        {
            get
            {
                long result = 0;

                string time = Read("RS_Server_Time", AirSocket.ShareInstance.User?.AccountId);

                if (!time.IsEmpty())
                {
                    long.TryParse(time, out result);
                }

                return result;
            }

            set
            {
                this.Write("RS_Server_Time", AirSocket.ShareInstance.User?.AccountId, value.ToString());
            }
        }

        public long TerminateTime
        {
            get
            {
                long result = 0;

                string time = Read("TerminateTime");

                if (!time.IsEmpty())
                {
                    long.TryParse(time, out result);
                }

                return result;
            }

            set
            {
                this.Write("TerminateTime", value.ToString());
            }
        }

        public long OtherDayTime
        {
            get
            {
                long result = 0;

                string time = Read("OtherDayTime");

                if (!time.IsEmpty())
                {
                    long.TryParse(time, out result);
                }

                return result;
            }

            set
            {
                this.Write("OtherDayTime", value.ToString());
            }
        }

        /// <summary>
        /// These server-driven switches live only in memory; the constructor and Parse set them.
        /// </summary>
        public int ReconnectMaxCount { get; set; }
        public bool Ann_Collect { get; set; }
        public string Ann_Token_Salt { get; set; }
        public bool EnableSendPushStat { get; set; }

        public bool EnableSendFailPushStat
        {
            get
            {
                return _enableSendFailPushStat;
            }

            set
            {
                _enableSendFailPushStat = value;
            }
        }
        public bool EnableSendSuccesPushStat { get; set; }

        public bool EnablePreSendSuccesPushStat { get; set; }

        //检查属性是否有修改
        public bool IsPropertyChanged
        {
            get
            {
                return _IsPropertyChanged;
            }
        }

        /// <summary>
        /// Change notification for every Write. Off the main thread it re-posts itself there and
        /// returns, so any save happens after Write has returned. On the main thread it raises
        /// PropertyChanged with IsPropertyChanged true, then saves the file when the change name is
        /// in the fixed list.
        /// </summary>
        private void onPropertyChanged(string callFrom)
        {
            if (!NSThread.IsMain)
            {
                _objInvoke.BeginInvokeOnMainThread(() =>
                {
                    this.onPropertyChanged(callFrom);
                });
                return;
            }

            _IsPropertyChanged = true;
            this.PropertyChanged?.Invoke(this, new AirEventArgs(callFrom));
            _IsPropertyChanged = false;

            // Wrapping both sides in semicolons makes only whole names match, case-insensitively.
            // Example: "ShareCode" matches ";ShareCode;", but "Share" matches nothing.
            if (";RS_Server_Time;IsFirstShowAccessibilityOn;AccountHistory;AirMirrorCloseType;ShareCode;AllowShowOpenAudioOption;IsFirstStartCamera;IsFirstStartARCamera;".IndexOf($";{callFrom};", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                this.SaveSetting();
            }
        }

        public long FileLimitSize
        {
            get
            {
                return _fileLimitSize;
            }
        }

        public long FileMaxLimitSize
        {
            get
            {
                return _fileMaxLimitSize;
            }
        }

        public event EventHandler<AirEventArgs> PropertyChanged;

        /// <summary>
        /// Returns the stored port only when its text appears within ",80,6969,". Example: "80"
        /// gives "80", and "443" or nothing stored gives "".
        /// </summary>
        public string PushPort
        {
            get
            {
                _pushPort = this.Read("PushPort");
                if (!_pushPort.IsEmpty() && ",80,6969,".IndexOf(_pushPort) != -1)
                {
                    return _pushPort;
                }
                return "";
            }
            set
            {
                if (!_pushPort.Compare(value))
                {
                    _pushPort = value;
                    this.Write("PushPort", value);
                }
            }
        }

        /// <summary>
        /// An absent or unparsable value loads as 0, which then stays cached.
        /// </summary>
        public int DoNotDisburb
        {
            get
            {
                if (_DoNotDisburb == -1)
                {
                    int val = 0;
                    int.TryParse(this.Read("DoNotDisburb"), out val);
                    _DoNotDisburb = val;
                }
                return _DoNotDisburb;
            }

            set
            {
                if (_DoNotDisburb != value)
                {
                    _DoNotDisburb = value;
                    Write("DoNotDisburb", value.ToString());
                }
            }
        }

        /// <summary>
        /// Full-screen DND wins: with FullScreenDND 1 and the app in full screen, the result is
        /// true even when DoNotDisburb is 0. Otherwise only DoNotDisburb 1 counts.
        /// </summary>
        public bool IsDoNotDisburb
        {
            get
            {
                if (FullScreenDND == 1 && this.IsOnFullScreenAppSpace)
                {
                    return true;
                }

                return DoNotDisburb == 1;
            }
        }


        /// <summary>
        /// Same lazy-cache pattern as DoNotDisburb: an absent value loads as 0.
        /// </summary>
        public int TurnVoicePrompts
        {
            get
            {
                if (_TurnVoicePrompts == -1)
                {
                    int val = 0;
                    int.TryParse(this.Read("TurnVoicePrompts"), out val);
                    _TurnVoicePrompts = val;
                }
                return _TurnVoicePrompts;
            }

            set
            {
                if (_TurnVoicePrompts != value)
                {
                    _TurnVoicePrompts = value;
                    Write("TurnVoicePrompts", value.ToString());
                }
            }
        }

        public int ShowUnreadMessagesInDock
        {
            get
            {
                if (_ShowUnreadMessagesInDock == -1)
                {
                    int val = 0;
                    int.TryParse(this.Read("ShowUnreadMessagesInDock"), out val);
                    _ShowUnreadMessagesInDock = val;
                }
                return _ShowUnreadMessagesInDock;
            }

            set
            {
                if (_ShowUnreadMessagesInDock != value)
                {
                    _ShowUnreadMessagesInDock = value;
                    Write("ShowUnreadMessagesInDock", value.ToString());
                }
            }
        }

        /// <summary>
        /// Stored as the enum name and read with Enum.TryParse, which accepts a name or a number.
        /// Until the setter runs, the field stays -1, so each get reads the store again. t7 is the
        /// fallback.
        /// </summary>
        public CloseNotifyTimeEnum CloseNotifyTime
        {
            get
            {
                CloseNotifyTimeEnum timeEnum = CloseNotifyTimeEnum.t7;

                if (_closeNotifyTime == -1)
                {
                    if (!Enum.TryParse<CloseNotifyTimeEnum>(Read("CloseNotifyTime"), out timeEnum))
                    {
                        timeEnum = CloseNotifyTimeEnum.t7;
                    }
                }
                else
                {
                    timeEnum = (CloseNotifyTimeEnum)_closeNotifyTime;
                }

                return timeEnum;
            }

            set
            {
                if (_closeNotifyTime != (int)value)
                {
                    _closeNotifyTime = (int)value;
                    Write("CloseNotifyTime", value.ToString());
                }
            }
        }

        /// <summary>
        /// Turns the enum into seconds. Never and any value not listed give 0.
        /// </summary>
        public int CloseNotifySecond
        {
            get
            {
                int seconds = 0;

                switch (CloseNotifyTime)
                {
                    case CloseNotifyTimeEnum.Never:
                        seconds = 0;
                        break;
                    case CloseNotifyTimeEnum.t5:
                        seconds = 5;
                        break;
                    case CloseNotifyTimeEnum.t7:
                        seconds = 7;
                        break;
                    case CloseNotifyTimeEnum.t15:
                        seconds = 15;
                        break;
                    case CloseNotifyTimeEnum.t30:
                        seconds = 30;
                        break;
                    case CloseNotifyTimeEnum.t60:
                        seconds = 60;
                        break;

                }

                return seconds;
            }
        }

        /// <summary>
        /// Order matters. The encrypted account data is restored first; if a token comes back,
        /// assigning MainToken saves the file. IsFirstRun keeps the first-start answer for the
        /// session before the flag is cleared and Default runs.
        /// </summary>
        public void Initial()
        {
            readFromKeyChain();
            AirConfig.ShareInstance.IsFirstRun = AirConfig.ShareInstance.IsFirstStartup;
            if (AirConfig.ShareInstance.IsFirstStartup)
            {
                AirConfig.ShareInstance.IsFirstStartup = false;
                AirConfig.ShareInstance.Default();
            }

            this.initApkUrlDict();

        }

        /// <summary>
        /// Maps Android package ids to web addresses that GetApkUrl returns. Add throws on a
        /// repeated id, so each id appears once here.
        /// </summary>
        private void initApkUrlDict()
        {
            _dictApkUrl.Add("com.google.android.gm", "https://mail.google.com/");
            _dictApkUrl.Add("com.google.android.apps.inbox", "https://inbox.google.com/");
            _dictApkUrl.Add("com.google.android.keep", "https://keep.google.com/");
            _dictApkUrl.Add("com.twitter.android", "https://twitter.com/");
            _dictApkUrl.Add("com.google.android.apps.plus", "https://plus.google.com/u/0/notifications/all");
            _dictApkUrl.Add("com.google.android.calendar", "https://www.google.com/calendar");
            _dictApkUrl.Add("com.groupme.android", "https://app.groupme.com/");
            _dictApkUrl.Add("com.instagram.android", "http://instagram.com/");
            _dictApkUrl.Add("com.tumblr", "https://www.tumblr.com/");
            _dictApkUrl.Add("com.google.android.youtube", "https://www.youtube.com/");
            _dictApkUrl.Add("net.slickdeals.android", "http://slickdeals.net/");
            _dictApkUrl.Add("com.soundcloud.android", "https://soundcloud.com/");
            _dictApkUrl.Add("com.stackexchange.marvin", "http://stackoverflow.com/");

            _dictApkUrl.Add("reddit.news", "http://www.reddit.com/");
            _dictApkUrl.Add("free.reddit.news", "http://www.reddit.com/");
            _dictApkUrl.Add("com.deeptrouble.yaarreddit", "http://www.reddit.com/");
            _dictApkUrl.Add("com.phyora.apps.reddit_now", "http://www.reddit.com/");
            _dictApkUrl.Add("com.onelouder.baconreader", "http://www.reddit.com/");
            _dictApkUrl.Add("com.onelouder.baconreader.premium", "http://www.reddit.com/");
            _dictApkUrl.Add("com.andrewshu.android.reddit", "http://www.reddit.com/");
            _dictApkUrl.Add("com.andrewshu.android.redditdonation", "http://www.reddit.com/");
            _dictApkUrl.Add("com.lightemittingsmew.redditreader", "http://www.reddit.com/");
            _dictApkUrl.Add("com.apptechnic.rapidreddit", "http://www.reddit.com/");
            _dictApkUrl.Add("com.fourpool.reddit.android", "http://www.reddit.com/");
            _dictApkUrl.Add("com.laurencedawson.reddit_sync", "http://www.reddit.com/");
            _dictApkUrl.Add("com.laurencedawson.reddit_sync.pro", "http://www.reddit.com/");
            _dictApkUrl.Add("com.laurencedawson.reddit_sync.classic", "http://www.reddit.com/");
            _dictApkUrl.Add("com.laurencedawson.reddit_sync.dev", "http://www.reddit.com/");

            _dictApkUrl.Add("com.tencent.androidqqmail", "http://mail.qq.com");
            _dictApkUrl.Add("com.sina.weibo", "http://weibo.com");
            _dictApkUrl.Add("com.tencent.mm", "https://wx.qq.com/");
        }

        /// <summary>
        /// The stored value may be a number (0 English, 1 Simplified Chinese, 2 Traditional
        /// Chinese) or an enum name, which is what the setter writes. Example: "1" gives zh_CN,
        /// "zh_TW" gives zh_TW, and "abc" gives EN. The result is cached in _Language.
        /// </summary>
        public LanguageEnum Language
        {
            get
            {
                LanguageEnum language = LanguageEnum.EN;
                int result = 0;
                if (_Language == -1)
                {
                    var tmp = Read("Language");

                    if (int.TryParse(tmp, out result))
                    {
                        _Language = result;
                        switch (result)
                        {
                            case 0:
                                language = LanguageEnum.EN;
                                break;
                            case 1:
                                language = LanguageEnum.zh_CN;
                                break;
                            case 2:
                                language = LanguageEnum.zh_TW;
                                break;
                            default://其它默认都切换英文，按钮就展示较长的
                                language = LanguageEnum.EN;
                                break;
                        }
                        // The cache holds the enum's own numeric value, not the stored number, so
                        // the else branch below can cast it straight back.
                        _Language = (int)language;
                    }
                    else
                    {
                        if (!Enum.TryParse<LanguageEnum>(tmp, out language))
                        {
                            language = LanguageEnum.EN;
                        }
                        _Language = (int)language;
                    }
                }
                else
                {
                    language = (LanguageEnum)_Language;
                }
                return language;
            }

            set
            {
                if (_Language != (int)value)
                {
                    _Language = (int)value;
                    Write("Language", value.ToString());
                }
            }
        }

        public string LanguageString
        {
            get
            {
                return "Deutsch|English|Español|Français|Italiano|日本語|Português(Brazil)|Русский|简体中文|繁體中文";
            }
        }

        /// <summary>
        /// 特殊处理语言，不支持的都传英文，pt-BR 转 pt-br
        /// </summary>
        /// <value>The name of the filter language.</value>
        public string FilterLanguageName
        {
            // Example: Language zh_CN gives "zh_CN", then "zh-CN", then "zh-cn", which is kept.
            // zh_TW gives "zh-tw", which is not listed and becomes "en".
            get
            {
                var res = CLanguageName.ToLower();
                switch (res)
                {
                    case "zh-cn":
                    case "en":
                    case "ja":
                    case "it":
                    case "de":
                    case "fr":
                    case "pt-br":
                    case "es-es":
                    case "pt-pt":
                    case "ru":
                        break;
                    default:
                        res = "en";
                        break;
                }
                return res;
            }
        }

        /// <summary>
        /// Read from the store on every get. The setter compares against whatever the last get
        /// cached.
        /// </summary>
        public string LastUpdateVersion
        {
            get
            {
                var lastVersion = this.Read("LastUpdateVersion");
                if (lastVersion.IsEmpty())
                {
                    _lastversion = "";
                }
                else
                {
                    _lastversion = lastVersion;
                }
                return _lastversion;
            }

            set
            {
                if (!_lastversion.Compare(value))
                {
                    _lastversion = value;
                    Write("LastUpdateVersion", value);
                }
            }
        }

        /// <summary>
        /// "1.0" when nothing is stored.
        /// </summary>
        public string Version
        {
            get
            {
                var localVersion = this.Read("Version");
                if (localVersion.IsEmpty())
                {
                    _version = "1.0";
                }
                else
                {
                    _version = localVersion;
                }
                return _version;
            }

            set
            {
                if (!_version.Compare(value))
                {
                    _version = value;
                    Write("Version", value);
                }
            }
        }

        /// <summary>
        /// "999" when nothing is stored.
        /// </summary>
        public string AllowPromptVersion
        {
            get
            {
                var version = this.Read("VersionPrompt");
                if (version.IsEmpty())
                {
                    _versionPrompt = "999";
                }
                else
                {
                    _versionPrompt = version;
                }
                return _versionPrompt;
            }

            set
            {
                if (!_versionPrompt.Compare(value))
                {
                    _versionPrompt = value;
                    Write("VersionPrompt", value);
                }
            }
        }

        public bool IsAppStoreMode
        {
            get
            {
                return _isAppStoreMode;
            }
            set
            {
                _isAppStoreMode = value;
            }
        }

        public string CLanguageName
        {
            get
            {
                return CurrentUILanguage.Replace("_", "-");
            }
        }

        /// <summary>
        /// Taken from LanguageName once and cached. A later Language change does not show here
        /// unless this is set again.
        /// </summary>
        public string CurrentUILanguage
        {
            get
            {
                if (_currUILanguage.IsEmpty())
                {
                    _currUILanguage = LanguageName;
                }
                return _currUILanguage;
            }

            set
            {
                _currUILanguage = value;
            }
        }

        /// <summary>
        /// Every enum value listed maps to its own code, and anything else to "en". Example: PT_BR
        /// gives "pt_br", which CLanguageName turns into "pt-br".
        /// </summary>
        public string LanguageName
        {
            get
            {
                string strLanguage = "zh_CN";
                switch (Language)
                {
                    case LanguageEnum.zh_CN:
                        strLanguage = "zh_CN";
                        break;
                    case LanguageEnum.zh_TW:
                        strLanguage = "zh_TW";
                        break;
                    case LanguageEnum.EN:
                        strLanguage = "en";
                        break;
                    case LanguageEnum.JP:
                        strLanguage = "ja";
                        break;
                    case LanguageEnum.RU:
                        strLanguage = "ru";
                        break;
                    case LanguageEnum.PT_BR:
                        strLanguage = "pt_br";
                        break;
                    case LanguageEnum.ES:
                        strLanguage = "es_es";
                        break;
                    case LanguageEnum.FR:
                        strLanguage = "fr";
                        break;
                    case LanguageEnum.IT:
                        strLanguage = "it";
                        break;
                    case LanguageEnum.DE:
                        strLanguage = "de";
                        break;
                    default://其它默认都切换英文，按钮就展示较长的
                        strLanguage = "en";
                        break;
                }

                return strLanguage;
            }
        }

        /// <summary>
        /// Uses the stored path or the default "Screenshot" folder, and creates the folder on each
        /// get if it is missing. The setter compares case-insensitively, so a change of case alone
        /// is not written.
        /// </summary>
        public string ScreenshotPath
        {
            get
            {
                if (_ScreenshotPath.IsEmpty())
                {
                    string path = this.Read("ScreenshotPath");
                    if (path.IsEmpty())
                    {
                        path = Folder.GetChildFolder(Folder.SystemDocumentFolder, "Screenshot");
                    }

                    _ScreenshotPath = path;
                }

                if (_ScreenshotPath.IsNotEmpty() && !Directory.Exists(_ScreenshotPath))
                {
                    Folder.CreateFolder(_ScreenshotPath);
                }

                return _ScreenshotPath;
            }
            set
            {
                if (string.Compare(_ScreenshotPath, value, true) != 0)
                {
                    _ScreenshotPath = value;
                    Write("ScreenshotPath", value.ToString());
                }
            }
        }

        /// <summary>
        /// Same flow as ScreenshotPath, with the "ReceivedFile" folder as the default.
        /// </summary>
        public string ReceivedFilePath
        {
            get
            {
                if (_ReceivedFilePath.IsEmpty())
                {
                    string path = this.Read("ReceivedFilePath");
                    if (path.IsEmpty())
                    {
                        path = Folder.GetChildFolder(Folder.SystemDocumentFolder, "ReceivedFile");
                    }

                    _ReceivedFilePath = path;
                }

                if (_ReceivedFilePath.IsNotEmpty() && !Directory.Exists(_ReceivedFilePath))
                {
                    Folder.CreateFolder(_ReceivedFilePath);
                }

                return _ReceivedFilePath;
            }
            set
            {
                if (string.Compare(_ReceivedFilePath, value, true) != 0)
                {
                    _ReceivedFilePath = value;
                    Write("ReceivedFilePath", value.ToString());
                }
            }
        }

        /// <summary>
        /// Absent means on (1). A key that is present but unparsable loads as 0.
        /// </summary>
        public int AutoSyncPasteboard
        {
            get
            {
                if (_Autosyncpasteboard == -1)
                {
                    int val = 0;
                    if (this.Exists("AutoSyncPasteboard"))
                    {
                        int.TryParse(this.Read("AutoSyncPasteboard"), out val);
                        _Autosyncpasteboard = val;
                    }
                    else
                    {
                        _Autosyncpasteboard = 1;
                    }
                }
                return _Autosyncpasteboard;
            }

            set
            {
                if (_Autosyncpasteboard != value)
                {
                    _Autosyncpasteboard = value;
                    Write("AutoSyncPasteboard", value.ToString());
                }
            }
        }
        /// <summary>
        /// 传输失败提醒
        /// </summary>
        public nint TransferFailedAlert
        {
            get
            {
                if (_TransferFailedAlert == -1)
                {
                    int val = 0;
                    int.TryParse(this.Read("TransferFailedAlert"), out val);
                    _TransferFailedAlert = val;
                }
                return _TransferFailedAlert;
            }

            set
            {
                if (_TransferFailedAlert != value)
                {
                    _TransferFailedAlert = value;
                    Write("TransferFailedAlert", value.ToString());
                }
            }
        }

        /// <summary>
        /// Only a stored 1 means true. The setter stores "1" or "0" only on change.
        /// </summary>
        public bool UseStreaming
        {
            get
            {
                if (_useStreaming == -1)
                {
                    int val = 0;
                    int.TryParse(this.Read("UseStreaming"), out val);
                    _useStreaming = val;
                }
                return _useStreaming == 1;
            }

            set
            {
                int val = value ? 1 : 0;
                if (_useStreaming != val)
                {
                    _useStreaming = val;
                    Write("UseStreaming", val.ToString());
                }
            }
        }

        public int UseAirMirror
        {
            get
            {
                if (_UseAirMirror == -1)
                {
                    int val = 0;
                    int.TryParse(this.Read("UseAirMirror"), out val);
                    _UseAirMirror = val;
                }
                return _UseAirMirror;
            }

            set
            {
                if (_UseAirMirror != value)
                {
                    _UseAirMirror = value;
                    Write("UseAirMirror", value.ToString());
                }
            }
        }

        /// <summary>
        /// Not cached, so the store is read on each get. Only "1" means hidden.
        /// </summary>
        public bool HideDock
        {
            get
            {
                int hide;
                if (!Int32.TryParse(Read("HideDock"), out hide))
                {
                    hide = 0;
                }
                return hide == 1;
            }
            set { Write("HideDock", value ? "1" : "0"); }
        }
        /// <summary>
        /// Absent means on (1). Present but unparsable gives 0, since TryParse sets it so.
        /// </summary>
        public int FullScreenDND
        {
            get
            {
                if (_fullScreenDND == -1)
                {
                    int result = 0;
                    string str = Read("FullScreenDND");
                    if (str.IsEmpty())
                    {
                        result = 1;
                    }
                    else
                    {
                        Int32.TryParse(str, out result);
                    }
                    _fullScreenDND = result;
                }
                return _fullScreenDND;
            }

            set
            {
                if (_fullScreenDND != value)
                {
                    _fullScreenDND = value;
                    Write("FullScreenDND", value.ToString());
                }
            }
        }

        /// <summary>
        /// Memory only, never null. It is persisted through saveToKeyChain's encrypted "AirConfig"
        /// entry.
        /// </summary>
        public string UserAccount
        {
            get
            {
                if (_UserAccount.IsEmpty())
                {
                    return "";
                }
                return _UserAccount;
            }

            set
            {
                _UserAccount = value;
            }
        }

        public string AccountID
        {
            get
            {
                if (_AccountID.IsEmpty())
                {
                    return "";
                }
                return _AccountID;
            }

            set
            {
                _AccountID = value;
            }
        }

        /// <summary>
        /// Builds JSON with account, keys, account id and the current token, or an empty object
        /// when MainToken is not valid. It is stored DES-encrypted under "AirConfig" in the same
        /// settings dictionary. Reading MainToken here may choose the default token as a side
        /// effect.
        /// </summary>
        private void saveToKeyChain()
        {
            try
            {
                JObject jsonObject = new JObject();
                jsonObject.Add("ACT", UserAccount);
                jsonObject.Add("PriKey", PrivateKey);
                jsonObject.Add("PubKey", PublicKey);
                jsonObject.Add("AID", AccountID);
                jsonObject.Add("Token", MainToken.IsValid ? MainToken?.JObject : new JObject());

                var jsonStr = jsonObject.ToString(Formatting.None);
                Write("AirConfig", jsonStr, true);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "saveToKeyChain");
            }
        }

        /// <summary>
        /// Reverses saveToKeyChain. A token is restored only when "x-type" names one: it is loaded
        /// into TokenManager's entry of that type and assigned to MainToken, which saves the file.
        /// Any failure, such as non-object JSON, is logged and leaves the fields as they were.
        /// </summary>
        private void readFromKeyChain()
        {
            try
            {
                var jsonObject = (JObject)JsonConvert.DeserializeObject(Read("AirConfig", true));

                if (jsonObject != null)
                {
                    _UserAccount = jsonObject.GetValue<string>("ACT");
                    _PrivateKey = jsonObject.GetValue<string>("PriKey");
                    _PublicKey = jsonObject.GetValue<string>("PubKey");
                    _AccountID = jsonObject.GetValue<string>("AID");

                    var token = jsonObject.GetValue<JObject>("Token");
                    if (token != null)
                    {
                        // The names TokenInfo.JObject writes in saveToKeyChain.
                        var mode_type = token.GetValue<string>("x-type");
                        var _token = token.GetValue<string>("x-atoken");
                        var _refreshtoken = token.GetValue<string>("x-rtoken");
                        var tokenexpired = token.GetValue<int>("expires_in");
                        var refreshtokenexpired = token.GetValue<int>("refresh_expires_in");
                        var lasttokentime = token.GetValue<long>("last_time");

                        if (mode_type.IsNotEmpty())
                        {
                            var tokeninfo = TokenManager.Item(mode_type);
                            tokeninfo.Token = _token ?? "";
                            tokeninfo.RefreshToken = _refreshtoken ?? "";
                            tokeninfo.TokenExpired = tokenexpired;
                            tokeninfo.RefreshTokenExpired = refreshtokenexpired;
                            tokeninfo.LastTokenTime = lasttokentime;

                            MainToken = tokeninfo;
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "readFromKeyChain");
            }
        }

        /// <summary>
        /// The cached text is re-read while it is empty, and only "1" gives true. The setter
        /// compares case-insensitively and writes only on change.
        /// </summary>
        public bool AutoLogin
        {
            get
            {
                if (_AutoLogin.IsEmpty())
                {
                    _AutoLogin = this.Read("AutoLogin");
                }

                if (string.Compare(_AutoLogin, "1") == 0)
                {
                    return true;
                }

                return false;
            }

            set
            {
                string val = "0";
                if (value)
                {
                    val = "1";
                }

                if (string.Compare(_AutoLogin, val, true) != 0)
                {
                    _AutoLogin = val;
                    this.Write("AutoLogin", val);
                }
            }
        }

        //登录服务器时标志协助端采用的开机启动是否是采用的是需要删除的的方式，如果是，则下次登录时，将自动取消开机启动
        public bool IsLaunchAtLogin { get; set; }
        //登录窗口触发启动设置修改 - 特定设置修改才需要触发
        public bool NeedsLaunchAtLogin { get; set; }
        /// <summary>
        /// -1不自动开机启动
        /// 0      自动登录
        /// 1      自动开机启动
        /// 2      自动取消开机启动
        /// </summary>
        public int LaunchAtLogin
        {
            // -1 when absent. Unparsable text gives 0, because TryParse sets its out value to 0 on
            // failure.
            get
            {
                int res = -1;
                var str = Read("LaunchAtLogin");
                if (!str.IsEmpty())
                {
                    int.TryParse(str, out res);
                }

                return res;
            }
            set
            {
                this.Write("LaunchAtLogin", value.ToString());
            }
        }


        /// <summary>
        /// Reads the system-wide AppleInterfaceStyle default. It is missing in light mode, which
        /// gives false, and "Dark" gives true.
        /// </summary>
        public bool IsDarkMode()
        {
            var result = false;
            var interfaceStyle = NSUserDefaults.StandardUserDefaults.PersistentDomainForName("NSGlobalDomain").ObjectForKey(new NSString("AppleInterfaceStyle"));
            if (interfaceStyle != null)
            {
                result = interfaceStyle.ToString().Compare("Dark");
            }
            return result;
        }

        /// <summary>
        /// Absent or "1" means this is the first start. Initial stores "0" after seeding defaults.
        /// </summary>
        public bool IsFirstStartup
        {
            get
            {
                var firstStr = this.Read("FirstStartup");
                if (firstStr.IsEmpty() || string.Compare(firstStr, "1") == 0)
                {
                    return true;
                }

                return false;
            }

            set
            {
                this.Write("FirstStartup", value ? "1" : "0");
            }
        }

        /// <summary>
        /// Absent or "1" means true. "IsFirstStartARCamera" is in the save list, so setting it
        /// writes the file at once; the two properties below follow the same rule.
        /// </summary>
        public bool IsFirstStartARCamera
        {
            get
            {
                var firstStr = this.Read("IsFirstStartARCamera");
                if (firstStr.IsEmpty() || string.Compare(firstStr, "1") == 0)
                {
                    return true;
                }

                return false;
            }

            set
            {
                this.Write("IsFirstStartARCamera", value ? "1" : "0");
            }
        }

        public bool IsFirstStartCamera
        {
            get
            {
                var firstStr = this.Read("IsFirstStartCamera");
                if (firstStr.IsEmpty() || string.Compare(firstStr, "1") == 0)
                {
                    return true;
                }

                return false;
            }

            set
            {
                this.Write("IsFirstStartCamera", value ? "1" : "0");
            }
        }

        public bool IsFirstShowAccessibilityOn
        {
            get
            {
                var firstStr = this.Read("IsFirstShowAccessibilityOn");
                if (firstStr.IsEmpty() || string.Compare(firstStr, "1") == 0)
                {
                    return true;
                }

                return false;
            }

            set
            {
                this.Write("IsFirstShowAccessibilityOn", value ? "1" : "0");
            }
        }

        /// <summary>
        /// Memory only: Initial copies IsFirstStartup here before clearing it, so it stays true for
        /// the whole first session.
        /// </summary>
        public bool IsFirstRun { get; set; }

        /// <summary>
        /// 0 when absent or unparsable.
        /// </summary>
        public long LatestPushMid
        {
            get
            {
                long result = 0;

                string time = Read("LatestPushMid");

                if (!string.IsNullOrEmpty(time))
                {
                    long.TryParse(time, out result);
                }

                return result;
            }

            set
            {
                this.Write("LatestPushMid", value.ToString());
            }
        }

        /// <summary>
        /// Duplicates are kept. Adding the same text twice means it must be removed twice, because
        /// List.Remove drops only the first copy.
        /// </summary>
        public void AddFileNotifyFilter(string strDeviceID, string strContent)
        {
            if (!_dictFileNotifyFilter.ContainsKey(strDeviceID))
            {
                _dictFileNotifyFilter[strDeviceID] = new List<string>();
            }

            _dictFileNotifyFilter[strDeviceID].Add(strContent);
        }

        public void RemoveFileNotifyFilter(string strDeviceID, string strContent)
        {
            if (_dictFileNotifyFilter.ContainsKey(strDeviceID))
            {
                if (_dictFileNotifyFilter[strDeviceID].Contains(strContent))
                {
                    _dictFileNotifyFilter[strDeviceID].Remove(strContent);
                }
            }
        }

        /// <summary>
        /// Prefix match, ignoring case. Example: filter "IMG_" matches "img_0012.jpg" but not
        /// "photo_IMG_1.jpg". An unknown device id gives false.
        /// </summary>
        public bool IsFileNotifyFiltered(string strDeviceID, string strContent)
        {
            bool ret = false;
            if (_dictFileNotifyFilter.ContainsKey(strDeviceID))
            {
                foreach (var item in _dictFileNotifyFilter[strDeviceID])
                {
                    if (strContent.StartsWith(item, StringComparison.OrdinalIgnoreCase)) //不区分大小写
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        UsingMicrophoneState _rs_microphoneState;
        UsingMicrophoneState _microphoneState;
        /// <summary>
        /// Created on first access, and the same object is returned after that.
        /// </summary>
        public UsingMicrophoneState RS_MicrophoneState
        {
            get
            {
                if (_rs_microphoneState == null)
                {
                    _rs_microphoneState = new UsingMicrophoneState();
                }
                return _rs_microphoneState;
            }
        }

        public UsingMicrophoneState MicrophoneState
        {
            get
            {
                if (_microphoneState == null)
                {
                    _microphoneState = new UsingMicrophoneState();
                }
                return _microphoneState;
            }
        }

        /// <summary>
        /// Memory only; it is not stored in the settings file.
        /// </summary>
        public string LastUpdateDateTime
        {
            get
            {
                return _lastUpdatedatetime;
            }

            set
            {
                _lastUpdatedatetime = value;
            }
        }

        //cloud_index 的值
        public long CloudIndex
        {
            // 0 when absent or unparsable.
            get
            {
                long result = 0;

                string time = Read("CloudIndex");

                if (!string.IsNullOrEmpty(time))
                {
                    long.TryParse(time, out result);
                }

                return result;
            }

            set
            {
                this.Write("CloudIndex", value.ToString());
            }
        }

        /// <summary>
        /// 取当前分享账号的guid
        /// </summary>
        public int GetFileManager4x4Guid(string deviceId)
        {
            // Stored per device in the "FileManager4x4Guid" section. 0 when absent or unparsable.
            var result = 0;
            var guid = ShareInstance.Read("FileManager4x4Guid", deviceId);
            if (!guid.IsEmpty())
            {
                int.TryParse(guid, out result);
            }
            return result;
        }

        /// <summary>
        /// 写分享账号的guid
        /// </summary>
        public void SetFileManager4x4Guid(string deviceId, string value)
        {
            AirConfig.ShareInstance.Write("FileManager4x4Guid", deviceId, value);
        }


        /// <summary>
        /// 读取自动接入操作的配置文件
        /// </summary>
        public string ReadForAutoChannel(string key)
        {
            // Reads from the same settings dictionary as everything else. A value that is not a
            // string gives "".
            string value = "";
            try
            {
                NSString tmp = this.airConfigDict.ValueForKey(new NSString(key)) as NSString;
                if (tmp != null)
                {
                    value = tmp.ToString();
                    tmp.DisposeEx();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Read");
            }

            return value;
        }

        /// <summary>
        /// 写入自动接入操作的配置文件
        /// </summary>
        public void WriteForAutoChannel(string key, bool value)
        {
            // Stores a boolean number rather than text. No change event is raised, so it is saved
            // only by the next SaveSetting.
            try
            {
                this.airConfigDict.Add(new NSString(key), NSNumber.FromBoolean(value));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirConfig.Write");
            }
        }

        /// <summary>
        /// 去验的设备截屏操作
        /// </summary>
        public bool IsValidCodeSignin { get; set; }

        private string _fToken;
        /// <summary>
        /// 缓存去验的设备登陆的账号的token
        /// </summary>
        public string FToken
        {
            set
            {
                _fToken = value;
            }

            get
            {
                if (_fToken.IsEmpty())
                {
                    return "";
                }
                return _fToken;
            }
        }

        TokenInfo _Token;
        /// <summary>
        /// When nothing is set, the Biz token is chosen if it needs two-factor verification or is
        /// valid; otherwise the RS token is used. Assigning saves the whole file at once, so the
        /// new token reaches the encrypted "AirConfig" entry.
        /// </summary>
        public TokenInfo MainToken
        {
            get
            {
                if (_Token == null)
                {
                    _Token = TokenManager.Biz.NeedVerify2fa ? TokenManager.Biz : TokenManager.Biz.IsValid ? TokenManager.Biz : TokenManager.RS;
                }
                return _Token;
            }
            set
            {
                _Token = value;

                SaveSetting();
            }
        }

        /// <summary>
        /// The business config's "show safe mode" switch; it lasts for the session only.
        /// </summary>
        public bool AllowsVisibleSafeMode { get; set; }

        /// <summary>
        /// The largest pasteboard text (characters) or image (bytes) that is synced with the
        /// phone. The agent's own limit is not in this source: 1 MB here.
        /// </summary>
        public uint PasteboardDataSyncMaxLength { get; set; } = 1024 * 1024;

        /// <summary>
        /// Default countdown, in seconds, of an alert that presses its button by itself.
        /// </summary>
        public int AutoCloseTimes { get; set; } = 5;

        /// <summary>
        /// Flags the phone-verify window leaves behind: skipped, and to be asked again after an
        /// account switch.
        /// </summary>
        public bool SkipPhoneVerify { get; set; }

        public bool SwitchAccountPhoneVerify { get; set; }

        /// <summary>
        /// Covers both Chinese variants; every other language gives false.
        /// </summary>
        public bool IsZh
        {
            get
            {
                return Language == LanguageEnum.zh_CN || Language == LanguageEnum.zh_TW;
            }
        }

        /// <summary>
        /// The type and id last entered in the upload-log window.
        /// </summary>
        public string BugType
        {
            get { return Read(AirConfigKey.BugTypeKey); }
            // A null value is stored as "". The other string setters below follow the same rule.
            set { Write(AirConfigKey.BugTypeKey, value ?? ""); }
        }

        public string BugID
        {
            get { return Read(AirConfigKey.BugIDKey); }
            set { Write(AirConfigKey.BugIDKey, value ?? ""); }
        }

        /// <summary>
        /// Where the remote-support app is downloaded and the name shown for it, as the server's
        /// config gives them (Parse).
        /// </summary>
        public string RS_App_Download_Url
        {
            get { return Read(AirConfigKey.RS_App_Download_UrlKey); }
            set { Write(AirConfigKey.RS_App_Download_UrlKey, value ?? ""); }
        }

        public string RS_App_Download_Name
        {
            get { return Read(AirConfigKey.RS_App_Download_NameKey); }
            set { Write(AirConfigKey.RS_App_Download_NameKey, value ?? ""); }
        }

        /// <summary>
        /// Cached files older than this many days are deleted; 7 when nothing is stored.
        /// </summary>
        public int SmallestCacheDays
        {
            get
            {
                int days;
                return int.TryParse(Read(AirConfigKey.SmallestCacheDaysKey), out days) ? days : 7;
            }
        }

        /// <summary>
        /// The stored streaming quality; with nothing stored none of the named qualities.
        /// </summary>
        public AirMirrorQualityEnum DynamicImageQuality
        {
            get
            {
                int value;
                int.TryParse(Read(AirConfigKey.DynamicImageQualityKey), out value);
                return (AirMirrorQualityEnum)value;
            }
        }

        /// <summary>
        /// Whether the phone rings when a voice call opens; on unless turned off.
        /// </summary>
        public bool EnableVoipRing
        {
            get
            {
                var result = Read(AirConfigKey.EnableVoipRingKey);
                return result.IsEmpty() || result.Compare("1");
            }
        }

        /// <summary>
        /// The last device-info reply of a remote-support device, kept per device id.
        /// </summary>
        public string GetRSDeviceInfo(string deviceId)
        {
            return Read("RSDeviceInfo", deviceId);
        }

        public void WriteRSDeviceInfo(string deviceId, string value)
        {
            // A null value is stored as "", so GetRSDeviceInfo returns "" for it.
            Write("RSDeviceInfo", deviceId, value ?? "");
        }
        #endregion
    }
}
