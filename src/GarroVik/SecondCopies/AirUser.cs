/*
 * Holds the signed-in account's state and fills it from server JSON: role, file-size and data-flow
 * limits, feature authorisation states and the bound device list. Convert(JsonObject) builds a
 * user through the constructor, which runs UpdateUserInfo, then adds business fields, converts the
 * device array with the static device Convert, and writes shared values into AirSetting,
 * AirConfig.Shares and TokenManager.Biz. ParseRSData fills only fields that are still empty.
 * ParseFeatures and UpdateUserInfo both write the Features dictionary that the four feature
 * properties read. GetDataFlow fetches encrypted usage figures, and ConvertDataFlow stores them
 * and raises OnDataFlowRefresh.
 */
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GarroVik
{
    /// <summary>
    /// Most parsing methods here log and swallow their exceptions. UpdateUserInfo has no try block,
    /// so its failures reach the caller.
    /// </summary>
    public class AirUser : AirUserBase
    {
        /// <summary>
        /// 数据流有更新后的回调
        /// </summary>
        public event Action OnDataFlowRefresh;

        #region 账户类型，会影响收费策略
        /// <summary>
        /// 账户类型
        /// </summary>
        public UserRoleTypeEnum UserRole { get; set; }

        /// <summary>
        /// 解绑后无法通过菜单的出入口,进入窗口
        /// </summary>
        public bool ClosePrivilege { get; set; }
        // 账户头像
        public String Logo_Url { get; set; } = String.Empty;
        #endregion

        #region 文件大小限制
        /// <summary>
        /// These limits are public fields, not properties. UpdateUserInfo may overwrite them from
        /// its config block, and Clone does not copy them. The products are evaluated as int:
        /// 20*1000*1000 = 20,000,000 and 1000*1000*1000 = 1,000,000,000. Both are under
        /// int.MaxValue, so they widen to long without overflow.
        /// </summary>
        public long FreeMaxFileSize = 20 * 1000 * 1000;
        public long UnlockMaxFileSize = 200 * 1000 * 1000;
        public long PremiumMaxFileSize = 1000 * 1000 * 1000;
        /// <summary>
        /// FM大小限制
        /// </summary>
        public long PremiumMaxFMFileSize = 200 * 1000 * 1000;

        /// <summary>
        /// Filled by UpdateUserInfo, which reads the total unconditionally, and by ConvertDataFlow,
        /// which changes each value only when its key is present.
        /// </summary>
        public long TotalDataFlow { get; set; }
        public long UsedDataFlow { get; set; }

        /// <summary>
        /// 限制体验流量（分享）
        /// </summary>
        public long UnlockDataFlow = 1 * 1000 * 1000 * 1000;
        /// <summary>
        /// Set from the data-flow start key in ConvertDataFlow. TotalDay comes from that response's
        /// day-count key.
        /// </summary>
        public long DataFlowRefreshDays { get; set; }

        public long TotalDay { get; set; }
        public int IsRecurring { get; set; }

        /// <summary>
        /// A field, so Clone leaves it empty in the copy. UpdateUserInfo overwrites it whenever the
        /// session key is present. ParseRSData sets it only while it is still empty.
        /// </summary>
        public string SessionToken = String.Empty;
        #endregion

        public UserTypeEnum UserType { get; set; }
        public BusinessTypeEnum BusinessType { get; set; }

        /// <summary>
        /// 防泄密功能状态，是否被bizId授权，是否在有效期
        /// </summary>
        public Dictionary<int, int> Features = new Dictionary<int, int>();
        /// <summary>
        /// Each of the four feature properties looks up one fixed feature id in Features and casts
        /// the stored auth state to BulkFilePermissionsEnum. An id that was never parsed reads as
        /// NotBuy. Entries are only added or overwritten, never removed, so a feature missing from
        /// a later response keeps its earlier state.
        /// </summary>
        public BulkFilePermissionsEnum BulkFileFeature
        {
            get
            {
                if (Features.ContainsKey(11))
                    return (BulkFilePermissionsEnum)Features[11];

                return BulkFilePermissionsEnum.NotBuy;
            }
        }
        public BulkFilePermissionsEnum PolicyFeature
        {
            get
            {
                if (Features.ContainsKey(85))
                    return (BulkFilePermissionsEnum)Features[85];

                return BulkFilePermissionsEnum.NotBuy;
            }
        }
        public BulkFilePermissionsEnum DeleteDeviceFeature
        {
            get
            {
                if (Features.ContainsKey(69))
                    return (BulkFilePermissionsEnum)Features[69];

                return BulkFilePermissionsEnum.NotBuy;
            }
        }
        public BulkFilePermissionsEnum EditDeviceInfoFeature
        {
            get
            {
                if (Features.ContainsKey(82))
                    return (BulkFilePermissionsEnum)Features[82];

                return BulkFilePermissionsEnum.NotBuy;
            }
        }

        public string AppLastModify { get; set; } = String.Empty;
        public string AutoToken { get; set; } = String.Empty;
        /// <summary>
        /// Free until a payload with the account type key sets it in UpdateUserInfo.
        /// </summary>
        public AirAccountType AccountType { get; set; } = AirAccountType.Free;

        /// <summary>
        /// 是否已解锁
        /// </summary>
        public bool IsUnlock { get; set; }

        /// <summary>
        /// 是否已绑定设备
        /// </summary>
        public bool HasDevice { get; set; }

        /// <summary>
        /// 是否已阅读了新消息
        /// </summary>
        public bool ReadNew { get; set; }

        /// <summary>
        /// 没有校验的邮箱
        /// </summary>
        public bool MailVerify { get; set; }
        /// <summary>局域网发送文件夹文件超时时间限制</summary>
        public bool AllowsSendFolderOnlyLan { get; set; }

        /// <summary>LAN上传超时</summary>
        public int LanConnTimeOut { get; set; }

        /// <summary>WAN的超时</summary>
        public int WanConnTimeout { get; set; }

        /// <summary>
        /// 克隆用户信息
        /// </summary>
        /// <returns>克隆得到的用户对象</returns>
        public AirUser Clone()
        {
            // Starts from the parameterless constructor, so the copy gets ClassType and a new
            // empty Devices list before any property values are copied over.
            AirUser user = new AirUser();
            try
            {
                Type _type = user.GetType(); // 克隆类型
                List<string> _proNOs = new List<string>(); // 克隆属性列表
                // GetProperties with no arguments returns public properties, including inherited
                // ones. Only those that can be both read and written are kept. Fields such as
                // Features, SessionToken and the size limits are not properties, so the copy keeps
                // their initial values.
                PropertyInfo[] _props = _type.GetProperties();
                foreach (var _prop in _props)
                {
                    if (_prop.CanRead && _prop.CanWrite)
                        _proNOs.Add(_prop.Name);
                }

                // Values are assigned as they are, not duplicated. Reference-typed properties such
                // as Devices end up pointing at the same objects in both users.
                foreach (var _pro in _proNOs.ToArray())
                {
                    PropertyInfo _proSource = _type.GetProperty(_pro);
                    if (_proSource != null && _proSource.CanWrite && _proSource.CanRead)
                    {
                        try
                        {
                            // A failure on one property is logged and the loop goes on, so the
                            // copy may be partly filled.
                            object _value = _proSource.GetValue(this);
                            _proSource.SetValue(user, _value);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "\t set user value fail");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Even when the reflection setup itself fails, the new user is still returned
                // rather than null.
                Log.Warning(ex.ToString(), "\t clone user fail");
            }

            return user;
        }

        /// <summary>
        /// 是否被限时登录
        /// </summary>
        public bool IsDisabledUser
        {
            get
            {
                // Reads the base class's LoginStatus. Only Locked and UserInactive count as
                // disabled; every other status gives false.
                var status = LoginStatus;
                switch (status)
                {
                    case UserLoginStatusEnum.Locked:
                    case UserLoginStatusEnum.UserInactive:
                        {
                            return true;
                        }

                    default:
                        {
                            return false;
                        }
                }
            }
        }

        /// <summary>
        /// 安卓版本号，取最新用户设备列表中的最新并且可以连接的设备
        /// </summary>
        public int LastAndroidVersion { get; set; }

        /// <summary>
        /// Devices is created here so that UpdateUserInfo and the device lookups always find a list
        /// on a fresh user.
        /// </summary>
        public AirUser()
        {
            ClassType = "AirUser";
            Devices = new List<AirDevice>();
        }

        /// <summary>
        /// The chained parameterless constructor runs first. UpdateUserInfo then sees the
        /// initialised list and an empty AccountId, so any non-empty payload id is accepted.
        /// </summary>
        public AirUser(JsonObject dict) : this()
        {
            UpdateUserInfo(dict);
        }

        /// <summary>
        /// 通过devId获取设备
        /// </summary>
        /// <param name="devId">DeviceId</param>
        public AirDevice GetDevice(string devId)
        {
            // Matching goes through AirDevice.Equals with the id string. Find returns null when no
            // device matches.
            return Devices.Find(a => a.Equals(devId));
        }
        public bool ExistsDevice(string devId)
        {
            return Devices.Exists(a => a.Equals(devId));
        }
        /// <summary>
        /// Static, so device conversions are serialised across all AirUser instances, not just
        /// within one.
        /// </summary>
        private static object lockobj = new object();
        /// <summary>
        /// Returns only the devices whose account id matches accountid, compared without regard to
        /// case. Existing device objects are reused where possible, so UI-bound state survives a
        /// refresh. The result is always a new list. On an exception, whatever was collected so far
        /// is returned.
        /// </summary>
        public static List<AirDevice> Convert(string accountid, List<AirDevice> userDevices, JsonArray arrDevices, bool isBiz = true)
        {
            var _devices = new List<AirDevice>();
            try
            {
                // A null array yields an empty list, not null.
                if (arrDevices == null)
                    return _devices;

                lock (lockobj)
                {
                var _index = 0;
                // Only old devices that still have a BusinessItem with a ViewController can be
                // reused. With a null or empty userDevices list, every entry becomes a new
                // AirDevice.
                var oldDevices = userDevices != null && userDevices.Count > 0 ? userDevices.FindAll(aa =>
                {
                    return aa?.BusinessItem != null && aa?.BusinessItem.ViewController != null;
                }) : null;

                foreach (JsonObject dictDevice in arrDevices)
                {
                    var devId = dictDevice.GetString(AirUserKeys.DeviceId, AirUserKeys.Device_Id);
                    var userAccId = dictDevice.GetString(AirUserKeys.AccountId);
                    // Entries missing either id are skipped before _index is incremented. Index
                    // therefore counts only entries that had both ids, whether or not they belong
                    // to this account.
                    if (devId.IsEmpty() || userAccId.IsEmpty())
                        continue;

                    AirDevice device = null;
                    if (oldDevices != null)
                    {
                        device = oldDevices.Find(aa => aa.Equals(devId));
                    }

                    // A new AirDevice starts from its own defaults. A reused one keeps any value
                    // that a missing key below does not overwrite, such as IsZeroTouch.
                    if (device == null)
                            device = new AirDevice(devId);

                        device.IsAlive = true;
                    device.Index = _index;
                    device.AccountId = userAccId;
                    // Detailed fields are copied and the device is added only for the requested
                    // account. For other accounts, only IsAlive, Index and AccountId are set, and
                    // the device is left out of the result.
                    if (string.Compare(accountid, device.AccountId, true) == 0)
                    {
                        device.ApnsToken = dictDevice.GetString(AirUserKeys.ApnsDeviceToken);
                        device.Name = dictDevice.GetString(AirUserKeys.DeviceName);
                        if (dictDevice.ContainsKey(AirUserKeys.NetworkType))
                            device.NetworkType = (NetworkTypeEnum)dictDevice.GetInt(AirUserKeys.NetworkType);

                        device.ChannelToken = dictDevice.GetString(AirUserKeys.ChannelToken, AirUserKeys.Channel_Token);
                        device.LogicKey = dictDevice.GetString(AirUserKeys.LogicKey, AirUserKeys.Logic_Key);
                        device.Model = dictDevice.GetString(AirUserKeys.Model);
                        device.SDKApiLevel = dictDevice.GetString(AirUserKeys.SdkApiLevel, AirUserKeys.Sdk_Api_Level);
                        device.Manufacturer = dictDevice.GetString(AirUserKeys.Manu);

                        // Three app-version keys are checked in order and the last one present
                        // wins. If a payload has both appver and app_version, AppVersion ends up
                        // with the app_version value.
                        if (dictDevice.ContainsKey(AirUserKeys.Appver))
                            device.AppVersion = dictDevice.GetString(AirUserKeys.Appver);

                        if (dictDevice.ContainsKey(AirUserKeys.AppVersion))
                            device.AppVersion = dictDevice.GetString(AirUserKeys.AppVersion);

                        if (dictDevice.ContainsKey(AirUserKeys.App_Version))
                            device.AppVersion = dictDevice.GetString(AirUserKeys.App_Version);

                        device.IMSI = dictDevice.GetString(AirUserKeys.Imsi);
                        device.GCMID = dictDevice.GetString(AirUserKeys.GcmId, AirUserKeys.Gcm_Id);
                        device.FCMID = dictDevice.GetString(AirUserKeys.Fcm_Id);
                        device.MacAddress = dictDevice.GetString(AirUserKeys.mac);
                        // IsAE is set only when the provider key exists. It is true when the
                        // provider value is 2.
                        if (dictDevice.ContainsKey(AirUserKeys.EmmProvider))
                            device.IsAE = dictDevice.GetInt(AirUserKeys.EmmProvider) == 2;

                        // Runs after IsAE is computed, because zero-touch also requires IsAE
                        // together with deploy type 3. It only ever sets the flag to true.
                        if (dictDevice.ContainsKey(AirUserKeys.DeployType) &&
                            dictDevice.GetInt(AirUserKeys.DeployType) == 3 && device.IsAE)
                            device.IsZeroTouch = true;

                        if (dictDevice.ContainsKey(AirUserKeys.PubKey))
                            device.PubKey = dictDevice.GetString(AirUserKeys.PubKey);

                        if (dictDevice.ContainsKey(AirUserKeys.Pub_Key))
                            device.RSPubKey = dictDevice.GetString(AirUserKeys.Pub_Key);
                        // Share codes are read only for non-biz conversions. The default isBiz is
                        // true, so callers must pass false to get them.
                        if (!isBiz && dictDevice.ContainsKey(AirUserKeys.ShareCode))
                            device.ShareCode = dictDevice.GetString(AirUserKeys.ShareCode);

                        // Set to false explicitly when the key is absent, so a reused device does
                        // not keep an earlier true.
                        if (dictDevice.ContainsKey(AirUserKeys.Access))
                            device.NeedAccessAuthorize = dictDevice.GetInt(AirUserKeys.Access) == 1;
                        else
                            device.NeedAccessAuthorize = false;

                        // Both net-option spellings are checked. When both are present, the
                        // Net_Opts value replaces the one from NetOpts.
                        if (dictDevice.ContainsKey(AirUserKeys.NetOpts))
                            device.NetOption = AirNetOption.Convert(dictDevice.GetObject(AirUserKeys.NetOpts));

                        if (dictDevice.ContainsKey(AirUserKeys.Net_Opts))
                            device.NetOption = AirNetOption.Convert(dictDevice.GetObject(AirUserKeys.Net_Opts));

                        if (dictDevice.ContainsKey(AirUserKeys.DeviceType))
                            device.DeviceType = (AirDeviceType)dictDevice.GetInt(AirUserKeys.DeviceType);

                        if (dictDevice.ContainsKey(AirUserKeys.GroupName))
                            device.GroupName = dictDevice.GetString(AirUserKeys.GroupName);
                        if (dictDevice.ContainsKey(AirUserKeys.GroupId))
                            device.GroupID = dictDevice.GetString(AirUserKeys.GroupId);
                        if (dictDevice.ContainsKey(AirUserKeys.Note))
                            device.Remark = dictDevice.GetString(AirUserKeys.Note);

                        // Falls back to the entry's account id when no owner id is given.
                        if (dictDevice.ContainsKey(AirUserKeys.OwnerId))
                            device.OwnerID = dictDevice.GetString(AirUserKeys.OwnerId);
                        else
                            device.OwnerID = dictDevice.GetString(AirUserKeys.AccountId);

                        // Added before the status step, so a failure in device.Convert still
                        // leaves the device in the partial result.
                        _devices.Add(device);

                        // The detailed status object is applied only to devices whose UIStatus is
                        // currently OffLine.
                        if (dictDevice.ContainsKey(AirUserKeys.DetailStatus))
                        {
                            var detailStatus = dictDevice.GetObject(AirUserKeys.DetailStatus);
                            if (detailStatus != null && device.UIStatus == AirDeviceStatus.OffLine)
                                device.Convert(detailStatus);
                        }
                    }

                    // Reached for every entry that has both ids, including those belonging to
                    // other accounts.
                    _index++;
                }
            }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "\t Convert old json to Device class failed");
            }

            return _devices;
        }

        /// <summary>
        /// Convert user common info(account info).
        /// </summary>
        public static AirUser Convert(JsonObject dict)
        {
            // A null dict returns null. If an exception is thrown after construction, the partly
            // filled user is returned.
            AirUser user = null;

            try
            {
                if (dict == null)
                    return user;

                // The constructor runs UpdateUserInfo. If that throws, for example on a Country
                // value that is not an object, user stays null and the exception is logged below.
                user = new AirUser(dict);
                if (dict.ContainsKey("expire_days"))
                    user.Expire_Days = dict.GetInt("expire_days");
                if (dict.ContainsKey(AirUserKeys.BusinessType))
                    user.BusinessType = (BusinessTypeEnum)dict.GetInt(AirUserKeys.BusinessType);
                if (dict.ContainsKey(AirUserKeys.ClosePrivilege))
                    user.ClosePrivilege = dict.GetInt(AirUserKeys.ClosePrivilege) == 1;
                if (dict.ContainsKey(AirUserKeys.AppLastModify))
                    user.AppLastModify = dict.GetString(AirUserKeys.AppLastModify);

                // Passes null old devices, so every device is newly created. A value that is not a
                // JsonArray becomes null and gives an empty list.
                if (dict.ContainsKey(AirUserKeys.Devices))
                    user.Devices = Convert(user.AccountId, null, dict[AirUserKeys.Devices] as JsonArray);

                if (dict.ContainsKey(AirUserKeys.UniqueId))
                    user.Unique_Id = dict.GetString(AirUserKeys.UniqueId);
                if (dict.ContainsKey(AirUserKeys.BizId))
                    user.OwnerID = dict.GetString(AirUserKeys.BizId);
                // The push URLs and server timestamp go into AirSetting, which is shared state, so
                // converting any user changes them for the whole app.
                if (dict.ContainsKey(AirUserKeys.PushPubUrl))
                    AirSetting.UrlPostBase = dict.GetString(AirUserKeys.PushPubUrl);
                if (dict.ContainsKey(AirUserKeys.PushWssSubUrl))
                    AirSetting.UrlPush = dict.GetString(AirUserKeys.PushWssSubUrl);

                if (dict.ContainsKey(AirUserKeys.Avatar))
                    user.GetUserImage(dict.GetObject(AirUserKeys.Avatar));
                // Only positive timestamps are stored; zero or negative values leave the current
                // server time untouched.
                if(dict.ContainsKey(AirUserKeys.ServerTimestamp))
                {
                    long unixTime = dict.GetLong(AirUserKeys.ServerTimestamp);
                    if (unixTime > 0)
                        AirSetting.ServerTimeStamp = unixTime;
                }
                // Written even when UpdateUserInfo returned early and left AccountId empty.
                AirConfig.Shares.AccountID = user.AccountId;

                if (dict.ContainsKey(AirUserKeys.FToken))
                    AirConfig.Shares.FToken = dict.GetString(AirUserKeys.FToken);
                // The token manager parses the full account dict after the user fields are set.
                TokenManager.Biz.Parse(dict);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "\t convert to userinfo fail");
            }
            return user;
        }

        /// <summary>
        /// Parse bizid response.
        /// </summary>
        public void Parse(JsonObject dictData)
        {
            // Reads only the expiry days from a biz-id response. Every other key is ignored.
            if (dictData.ContainsKey("expire_days"))
            {
                Expire_Days = dictData.GetInt("expire_days");
            }
        }

        /// <summary>
        /// Parse a json response and update the properties of a user's features.
        /// </summary>
        public void ParseFeatures(JsonObject dictData)
        {
            // Does nothing on null data.
            if (dictData == null)
                return;

            // The detailed feature list takes priority. The plain list is read only when the
            // detailed one is missing.
            var features = dictData.GetArray(AirUserKeys.FeatureDetailList) ?? dictData.GetArray(AirUserKeys.FeatureList);
            if (features != null)
            {
                foreach (IJsonType item in features)
                {
                    var dictFeature = item.ToObject<JsonObject>();
                    if (dictFeature == null)
                        continue;

                    int id = dictFeature.GetInt(AirUserKeys.FeatureId);
                    int state = dictFeature.GetInt(AirUserKeys.AuthStatus);
                    // Duplicate ids overwrite earlier ones, so the last entry for an id wins.
                    // Non-object items are skipped.
                    Features[id] = state;
                }
            }
        }


        #region 互联
        /// <summary>
        /// 部署消息
        /// </summary>
        public int DeployStatus { get; set; }

        /// <summary>
        /// 部署Deploy
        /// </summary>
        public int DeployCode { get; set; }

        /// <summary>
        /// 系统守护安装地址
        /// </summary>
        public string DeployDaemonDownloadUrl { get; set; } = "";
        #endregion

        /// <summary>
        /// Parse a member's info data.
        /// </summary>
        public void ParseRSData(JsonObject dict, AirRSUser rsUser)
        {
            try
            {
                // Accepts either a wrapped response, where the payload sits under the RSData key,
                // or the payload itself.
                var dictData = dict.ContainsKey(AirRSUserKeys.RSData) ? dict.GetObject(AirRSUserKeys.RSData) : dict;
                if (dictData != null)
                {
                    // The response code is stored as the member's login status even when the data
                    // object is missing.
                    rsUser.LoginStatus = (UserLoginStatusEnum)dictData.GetInt(AirRSUserKeys.Code);
                    var info = dictData.GetObject(AirRSUserKeys.Data);
                    if (info != null)
                    {
                        TokenManager.RS.Parse(info);
                        // Each field below is filled only while it is still empty, so values that
                        // UpdateUserInfo already set take precedence over the member response.
                        if (AccountId.IsEmpty())
                            AccountId = info.GetString(AirRSUserKeys.ID);
                        if (NickName.IsEmpty())
                            NickName = info.GetString(AirRSUserKeys.NickName);
                        if (CompanyName.IsEmpty())
                            CompanyName = info.GetString(AirRSUserKeys.OrganizationaName);
                        // Organisation name is tried first. The company-name key is used only if
                        // that still left CompanyName empty.
                        if (CompanyName.IsEmpty())
                            CompanyName = info.GetString(AirRSUserKeys.CompanyName);
                        if (Unique_Id.IsEmpty())
                            Unique_Id = info.GetString(AirRSUserKeys.UniqueId);
                        if (Biz_ID.IsEmpty() && info.ContainsKey(AirRSUserKeys.BizId))
                            Biz_ID = info.GetString(AirRSUserKeys.BizId);
                        if (DeviceID.IsEmpty())
                            DeviceID = info.GetString(AirRSUserKeys.DeviceId);
                        if (SessionToken.IsEmpty())
                            SessionToken = info.GetString(AirRSUserKeys.Session);
                        // Country is replaced when it is empty or equals the string "90", and only
                        // by a non-empty value, so a blank response never clears an existing
                        // country.
                        if (Country.IsEmpty() || Country.Equals("90"))
                        {
                            if (info.GetString(AirRSUserKeys.Country).IsNotEmpty())
                                Country = info.GetString(AirRSUserKeys.Country);
                        }
                        if (Logo_Url.IsEmpty())
                            Logo_Url = info.GetString(AirRSUserKeys.LogoUrl);
                        if (Account.IsEmpty())
                            Account = info.GetString(AirRSUserKeys.Mail);

                        // The member object parses the same info after this user's fallbacks are
                        // filled.
                        rsUser.ParseData(info);

                        if (info.ContainsKey(AirRSUserKeys.ServerTimestamp))
                        {
                            long unixTime = info.GetLong(AirRSUserKeys.ServerTimestamp);
                            if (unixTime > 0)
                                AirSetting.ServerTimeStamp = unixTime;
                        }

                        // The shared account id is taken from the member only when nothing set it
                        // earlier, for example through Convert(JsonObject).
                        if (AirConfig.Shares.AccountID.IsEmpty())
                            AirConfig.Shares.AccountID = rsUser.AccountId;

                        AirSetting.ParsePushUrl(info);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "\t parse rs data fail");
            }
        }

        /// <summary>
        /// Releases the device timer and every device, passing isDispose on to each device's
        /// Dispose. Exceptions are logged and not rethrown.
        /// </summary>
        public void Dispose(bool isDispose = false)
        {
            try
            {
                // Cleared first, so nothing keeps waiting on device loading while the devices are
                // torn down.
                HasLoadDevices = null;

                if (UpdateDevicesTimer != null)
                {
                    UpdateDevicesTimer?.Invalidate();
                    UpdateDevicesTimer = null;
                }

                // An empty list is left in place. Only a list that had devices is cleared and then
                // set to null.
                if (Devices.Count > 0)
                {
                    lock (Devices)
                    {
                        Devices.ForEach(obj =>
                        {
                            obj.Dispose(isDispose);
                        });

                        Devices.Clear();
                    }

                    // After this, Devices is null, so GetDevice, ExistsDevice and Dispose itself
                    // would throw if called on this user.
                    Devices = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "\t dispose user resource fail");
            }
        }

        /// <summary>
        /// 更新用户信息
        /// </summary>
        /// <param name="dictData"></param>
        public void UpdateUserInfo(JsonObject dictData)
        {
            // Payloads without a non-empty id are ignored entirely.
            String accountId = "";
            if (dictData.ContainsKey(AirUserKeys.ID))
                accountId = dictData.GetString(AirUserKeys.ID);
            if (accountId.IsEmpty())
                return;

            // Once an account id is set, payloads for a different account, compared without regard
            // to case, are dropped without changing anything.
            if (!AccountId.IsEmpty())
            {
                if (string.Compare(AccountId, accountId, true) != 0)
                    return;
            }
            AccountId = accountId;

            // Country is read from a nested object's EnKey field. A value that is not an object
            // leads to a NullReferenceException, which propagates to the caller.
            if (dictData.ContainsKey(AirUserKeys.Country))
                Country = (dictData[AirUserKeys.Country] as JsonObject).GetString(AirUserKeys.EnKey);

            // 账户相关 -- 账户邮箱名称
            if (dictData.ContainsKey(AirUserKeys.Mail))
                Account = dictData.GetString(AirUserKeys.Mail).Trim();

            // 账户相关 -- 账户名称
            if (dictData.ContainsKey(AirUserKeys.Name))
                Name = dictData.GetString(AirUserKeys.Name);

            // 账户相关 -- 账户昵称
            if (dictData.ContainsKey(AirUserKeys.NickName))
                NickName = dictData.GetString(AirUserKeys.NickName);

            // 账户相关 -- 账户公司
            if (dictData.ContainsKey(AirUserKeys.OrganizationaName))
                CompanyName = dictData.GetString(AirUserKeys.OrganizationaName);

            // Company name falls back to the company-name key only when the organisation name was
            // absent or empty.
            if (CompanyName.IsEmpty() && dictData.ContainsKey(AirUserKeys.CompanyName))
                CompanyName = dictData.GetString(AirUserKeys.CompanyName);

            // 账户头像
            if (dictData.ContainsKey(AirUserKeys.LogoUrl))
                Logo_Url = dictData.GetString(AirUserKeys.LogoUrl);

            // Biz相关--用来登陆的biz_id
            if (dictData.ContainsKey(AirUserKeys.BizId))
                Biz_ID = dictData.GetString(AirUserKeys.BizId);

            // Derives a nickname from the mail account when none was supplied.
            if (NickName.IsEmpty() && Account.IsNotEmpty())
                NickName = AirHelper.GetNickName(Account);

            // Read whether or not the key is present. ConvertDataFlow later updates it only when
            // the key exists.
            TotalDataFlow = dictData.GetLong(AirUserKeys.DataFlowTotal);
            // 账户相关 -- 是否已阅读了新消息
            if (dictData.ContainsKey(AirUserKeys.ReadNew))
                ReadNew = (dictData.GetString(AirUserKeys.ReadNew) == "1") ? true : false;

            // 账户相关 -- 邮箱是否已经校验？
            if (dictData.ContainsKey(AirUserKeys.MailVerify))
                MailVerify = (dictData.GetString(AirUserKeys.MailVerify) == "1") ? true : false;

            // 企业软件部署状态
            if (dictData.ContainsKey(AirUserKeys.DeployCode))
                DeployCode = dictData.GetInt(AirUserKeys.DeployCode);

            // 账户相关 -- 账户是否解绑
            if (dictData.ContainsKey(AirUserKeys.HasDevice))
                HasDevice = (dictData.GetString(AirUserKeys.HasDevice) == "1") ? true : false;

            // 账户相关 -- 永久账户表示  0 非永久账户  非0 永久账户
            if (dictData.ContainsKey(AirUserKeys.IsRecurring))
                IsRecurring = dictData.GetInt(AirUserKeys.IsRecurring);

            // 是否只允许可见100M的文件夹
            AllowsSendFolderOnlyLan = true;

            if (dictData.ContainsKey(AirUserKeys.Device_Id))
                DeviceID = dictData.GetString(AirUserKeys.Device_Id);

            // 是否允许添加同名设备
            if (dictData.ContainsKey(AirUserKeys.EnableDuplicatedGroup))
                AirConfig.Shares.Enable_Duplicated_Group_Name = dictData.GetInt(AirUserKeys.EnableDuplicatedGroup) == 1;

            if (dictData.ContainsKey(AirUserKeys.Session))
                SessionToken = dictData.GetString(AirUserKeys.Session);

            // The config values pass through ToLinuxByte before replacing the default size and
            // data-flow limits. Missing keys keep the current limits.
            if (dictData.ContainsKey(AirUserKeys.Config))
            {
                var config = dictData.GetObject(AirUserKeys.Config);
                if (config != null)
                {
                    // Only keys present in config replace a limit; a config object without them
                    // changes nothing.
                    if (config.ContainsKey(AirUserKeys.UnlockMaxFileSize))
                        UnlockMaxFileSize = config.GetLong(AirUserKeys.UnlockMaxFileSize).ToLinuxByte();
                    if (config.ContainsKey(AirUserKeys.VipMaxFileSize))
                        PremiumMaxFileSize = config.GetLong(AirUserKeys.VipMaxFileSize).ToLinuxByte();
                    if (config.ContainsKey(AirUserKeys.DefaultMaxFileSize))
                        FreeMaxFileSize = config.GetLong(AirUserKeys.DefaultMaxFileSize).ToLinuxByte();
                    if (config.ContainsKey(AirUserKeys.ShareAddDataFlow))
                        UnlockDataFlow = config.GetLong(AirUserKeys.ShareAddDataFlow).ToLinuxByte();
                }
            }

            if (dictData.ContainsKey(AirUserKeys.RoleId))
                UserRole = (UserRoleTypeEnum)dictData.GetInt(AirUserKeys.RoleId);

            if (dictData.ContainsKey(AirUserKeys.UserType))
                UserType = (UserTypeEnum)dictData.GetInt(AirUserKeys.UserType);

            if (dictData.ContainsKey(AirUserKeys.Auth))
                RoleAuthorize = (UserRoleAuthorizeEnum)dictData.GetInt(AirUserKeys.Auth);

            // Features are merged into the same dictionary as ParseFeatures, with the last state
            // per id winning.
            if (dictData.ContainsKey(AirUserKeys.FeatureInfo))
            {
                foreach (IJsonType item in dictData.GetArray(AirUserKeys.FeatureInfo))
                {
                    var dict = item.ToObject<JsonObject>();
                    if (dict == null)
                        continue;

                    int id = dict.GetInt(AirUserKeys.FeatureId);
                    int state = dict.GetInt(AirUserKeys.AuthStatus);
                    Features[id] = state;
                }
            }

            if (dictData.ContainsKey(AirUserKeys.CustomizeRole))
            {

                // Creates a new CustomizeRole. The nested id becomes its RoleType and the nested
                // name becomes its Name.
                var dict = dictData.GetObject(AirUserKeys.CustomizeRole);
                if (dict != null)
                {
                    CustomizeRole = new AirCustomizeRole()
                    {
                        RoleType = (UserRoleTypeEnum)dict.GetInt(AirUserKeys.ID),
                        Name = dict.GetString(AirUserKeys.Name)
                    };
                }
            }

            if (dictData.ContainsKey(AirUserKeys.AccountType))
                AccountType = (AirAccountType)dictData.GetInt(AirUserKeys.AccountType);

            if (dictData.ContainsKey(AirUserKeys.LocalTimeout))
                LanConnTimeOut = dictData.GetInt(AirUserKeys.LocalTimeout);

            if (dictData.ContainsKey(AirUserKeys.RemoteTimeout))
                WanConnTimeout = dictData.GetInt(AirUserKeys.RemoteTimeout);

            if (dictData.ContainsKey(AirUserKeys.LastPhoneVersion))
                LastAndroidVersion = dictData.GetInt(AirUserKeys.LastPhoneVersion);

            // Push URLs are refreshed from the same payload, which updates shared AirSetting
            // state.
            AirSetting.ParsePushUrl(dictData);

            Log.Information("\t Auth Version:{0}\t Phone Version:{1}\t DeviceId:{2}", Common.GetSoftVersion(true), LastAndroidVersion
                , DeviceID);

            // Raised last, so listeners see every field updated by this payload.
            OnRefreshUserInfo();
        }

        /// <summary>
        /// A per-instance lock, so two data-flow fetches for the same user run one after the other.
        /// </summary>
        private object syncObjData = new object();
        /// <summary>
        /// Returns false only when no data object with code 1 came back. Any exception inside the
        /// lock is logged and not rethrown.
        /// </summary>
        public bool GetDataFlow(object sender)
        {
            JsonObject jsonResult = null;
            lock (syncObjData)
            {
                try
                {
                    String dataResult = "";
                    string output = "";

                    // The request is a compact JSON object holding only the account id. It is
                    // encrypted with the business key and placed into the data-flow URL format.
                    var request = new JObject();
                    request.Add(CommonKeys.accountid, AccountId);
                    dataResult = request.ToString(Formatting.None);
                    dataResult = AirHelper.GetEncryptString(dataResult, AirCommon.Get_Business_Key);

                    var result = WebHelper.Shares.GetString(String.Format(AirSetting.UrlGetDataflow, dataResult));

                    if (result.IsOk && result.ToString().IsNotEmpty())
                    {
                        // Response bodies are decrypted with the personal key, not the business
                        // key used for the request.
                        output = AirHelper.GetDecryptString(result.ToString(), AirCommon.Get_Personal_Key);
                        var jsonOutput = JsonParser.ParseString(output);
                        // The data object is accepted only when code is present and its numeric
                        // value, cast to long, equals 1.
                        if (jsonOutput != null
                            && jsonOutput.ContainsKey(CommonKeys.code)
                            && (long)(jsonOutput[CommonKeys.code] as JsonNumber).Value == 1)
                        {
                            jsonResult = jsonOutput[CommonKeys.data] as JsonObject;
                        }
                    }

                    if (jsonResult == null)
                        return false;

                    // Stores the figures and raises OnDataFlowRefresh while still holding
                    // syncObjData.
                    ConvertDataFlow(jsonResult);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, " \t get dataflow fail");
                }
            }

            return true;
        }

        /// <summary>
        /// Updates only the keys present in the result. The event fires after every call, even when
        /// no key matched.
        /// </summary>
        public void ConvertDataFlow(JsonObject dictResult)
        {
            if (dictResult.ContainsKey(AirUserKeys.DataFlowStart))
                DataFlowRefreshDays = dictResult.GetLong(AirUserKeys.DataFlowStart);

            if (dictResult.ContainsKey(AirUserKeys.DataFlowTotal))
                TotalDataFlow = dictResult.GetLong(AirUserKeys.DataFlowTotal);

            if (dictResult.ContainsKey(AirUserKeys.DataFlowUsed))
                UsedDataFlow = dictResult.GetLong(AirUserKeys.DataFlowUsed);

            if (dictResult.ContainsKey(AirUserKeys.DataFlowSurday))
                TotalDay = dictResult.GetLong(AirUserKeys.DataFlowSurday);

            // Handlers run synchronously on the calling thread. When called from GetDataFlow, they
            // run inside its lock.
            OnDataFlowRefresh?.Invoke();
        }
    }
}
