using System;
using System.Collections.Generic;
using System.Threading;
using quameVik.CoreFoundation;
using quameVik.Device;
using LanguageInterface = quameVik.CoreFoundation.LanguageInterface;
using RegionInfo = System.Globalization.RegionInfo;

namespace quameVik.Android
{
    /// <summary>
    /// Static holder for this computer's identity and app details, filled once by Init and shaped
    /// into dictionaries for server requests.
    /// </summary>
    public class MyApp
    {
        #region static
        //程序数据
        private static AppUserInfo _myInfo;
        private static Thread _threadInit;
        private static skDeviceType _pcDeviceType;
        private static skModeType _pcModeType;

        //产品数据
        public static skDeviceType PC_DEVICE_TYPE
        {
            get => _pcDeviceType;
            internal set => _pcDeviceType = value;
        }
        public static skModeType PC_MODE_TYPE
        {
            get => _pcModeType;
            internal set => _pcModeType = value;
        }

        public static AppUserInfo Current => _myInfo;

        /// <summary>
        /// Defaults to CastWin and Biz_PC; set PC_DEVICE_TYPE or PC_MODE_TYPE before Init, because
        /// DoInit copies their int values into Current.
        /// </summary>
        static MyApp()
        {
            _pcDeviceType = skDeviceType.CastWin;
            _pcModeType = skModeType.Biz_PC;
            _myInfo = new AppUserInfo();
        }
        /// <summary>
        /// The key is set on every call, but DoInit runs only on the first call, since _threadInit
        /// is then no longer null.
        /// </summary>
        public static void Init(byte[] arrKey, bool runInThread = false)
        {
            _myInfo.SetKey(arrKey);

            // When runInThread is false the thread object is still created but never started; it
            // serves only as the run-once flag, and DoInit runs on the caller's thread.
            if (_threadInit == null)
            {
                _threadInit = new Thread(new ThreadStart(DoInit));
                _threadInit.IsBackground = true;
                if (runInThread)
                {
                    _threadInit.Start();
                }
                else
                {
                    DoInit();
                }
            }
        }
        /// <summary>
        /// An empty or null country leaves the value from DoInit (the current region name) in place
        /// rather than clearing it.
        /// </summary>
        public static void SetUser(string utoken, string account_id, string device_id, string country = "")
        {
            _myInfo.utoken = utoken;
            _myInfo.account_id = account_id;
            _myInfo.device_id = device_id;
            if (!string.IsNullOrEmpty(country))
            {
                _myInfo.country = country;
            }
        }

        public static string GetUniqueID()
        {
            return Common.GetMd5Hex(MachineInfo.CurrentInfo.Guid);
        }
        public static string GetUUID()
        {
            return Common.ToHexString(MachineInfo.CurrentInfo.ArrAllMachineMd5);
        }

        /// <summary>
        /// Any failure is logged and swallowed, so fields after the failing step keep their earlier
        /// values and callers are not told.
        /// </summary>
        private static void DoInit()
        {
            try
            {
                _myInfo.app_version = Common.GetSoftVersion();
                _myInfo.app_ver = _myInfo.app_version;
                _myInfo.version = Common.GetSoftVersionInt();
                _myInfo.lang = ConvertLanguageName(LanguageInterface.Instance().CurrentLanguage.LangName);
                _myInfo.unique_id = GetUniqueID();
                _myInfo.device_type = ((int)PC_DEVICE_TYPE).ToString();
                _myInfo.local_ip = Common.GetIPAddress();
                _myInfo.name = Environment.MachineName;
                _myInfo.mac = Common.GetMacAddress();
                _myInfo.manu = "Apple";
                _myInfo.os = "macOS";
                _myInfo.os_version = OSHelper.OSType.ToString();
                _myInfo.os_type = Common.GetOsType();
                _myInfo.channel = Common.GetChannelID();
                // model is set to the same value as os_type.
                _myInfo.model = _myInfo.os_type;
                _myInfo.mode_type = ((int)PC_MODE_TYPE).ToString();
                _myInfo.country = RegionInfo.CurrentRegion.Name;

                // On success the whole gathered record is logged as JSON.
                Common.LogException(MyJson.SerializeToJsonString(_myInfo, true, false));
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(),"aaa");
            }
        }

        /// <summary>
        /// Returns the name lowercased, so "de-DE" becomes "de_de"; names that match no case keep
        /// their hyphens, such as "fr-FR" giving "fr-fr". Null or empty gives an empty string.
        /// </summary>
        public static string ConvertLanguageName(string strPCLanguageName)
        {
            if (string.IsNullOrEmpty(strPCLanguageName))
            {
                return string.Empty;
            }
            string lang = strPCLanguageName;

            // "zh-Hans" maps to the same value as "zh-cn".
            if (strPCLanguageName.Equals("zh-Hans", StringComparison.InvariantCultureIgnoreCase))
            {
                lang = "zh_CN";
            }
            else if (strPCLanguageName.Equals("zh-hk", StringComparison.InvariantCultureIgnoreCase))
            {
                lang = "zh_HK";
            }
            else if (strPCLanguageName.Equals("zh-cn", StringComparison.InvariantCultureIgnoreCase))
            {
                lang = "zh_CN";
            }
            else if (strPCLanguageName.Equals("de-DE", StringComparison.InvariantCultureIgnoreCase))
            {
                lang = "de_DE";
            }
            else if (strPCLanguageName.Equals("ja-JP", StringComparison.InvariantCultureIgnoreCase))
            {
                lang = "ja_JP";
            }
            else if (strPCLanguageName.Equals("ko-KR", StringComparison.InvariantCultureIgnoreCase))
            {
                lang = "ko_KR";
            }
            else if (strPCLanguageName.Equals("zh-tw", StringComparison.InvariantCultureIgnoreCase))
            {
                lang = "zh_TW";
            }
            return lang.ToLower();
        }
        #endregion

        #region method
        /// <summary>
        /// The round trip through JSON keeps only the fields AppBaseInfo declares; device_type is
        /// refreshed first in case PC_DEVICE_TYPE changed after Init.
        /// </summary>
        public static Dictionary<object, object> GetAppBaseData()
        {
            Current.device_type = ((int)PC_DEVICE_TYPE).ToString();
            return MyJson.SerializeToDictionary(MyJson.DeserializeFromJsonString<AppBaseInfo>(MyJson.SerializeToJsonString(Current, true, false)),true);
        }
        public static Dictionary<object, object> GetAppDetailData()
        {
            Current.device_type = ((int)PC_DEVICE_TYPE).ToString();
            return MyJson.SerializeToDictionary(MyJson.DeserializeFromJsonString<AppDetailInfo>(MyJson.SerializeToJsonString(Current, true, false)), true);
        }
        /// <summary>
        /// For GarroVik the server expects access_token in place of utoken and does not take
        /// country or account_token.
        /// </summary>
        public static Dictionary<object, object> GetAppUserData(RunType runType = RunType.GarroVikCast)
        {
            Current.device_type = ((int)PC_DEVICE_TYPE).ToString();
            var data = MyJson.SerializeToDictionary(MyJson.DeserializeFromJsonString<AppUserInfo>(MyJson.SerializeToJsonString(Current, true, false)), true);

            // 这些上传的字段与服务端的定义不符,需要做转换
            if (runType == RunType.GarroVik)
            {
                data["access_token"] = Current.utoken;
                data.Remove("utoken");
                data.Remove("country");
                data.Remove("account_token");
            }
            return data;
        }

        #endregion
    }
}
