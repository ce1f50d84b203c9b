using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// The rest of the built AirSocket: sign-in and sign-out, the device list and its groups,
    /// linking a device and sending it commands, the pushes to devices and to the server, and the
    /// notification and friend actions. Ported from the second copy (SecondCopies/AirSocket*.cs) where it has the member (its
    /// private fields are this set's: mUser, mDeviceID, mSessionToken, _pushConfig, ...), written
    /// from the callers otherwise.
    /// </summary>
    public partial class AirSocket : NSObject
    {
        /// <summary>
        /// Key of the statistics channel of the phone's agent (RTCStatistics); shared with the
        /// product's servers and not known here, so null like the other protocol keys.
        /// </summary>
        public static byte[] PKey => null;

        #region 登录

        /// <summary>
        /// Signs in on the "AirSocket.Login" thread; a call while that thread runs is dropped. The
        /// outcome only arrives as a LoginCallBack message. A token sign-in uses the stored main
        /// token and account id.
        /// </summary>
        public void Login(string acct, string pwd, bool useToken, string validCode = "", int validType = 0)
        {
            // Credentials are stored before the thread check, so the account match in loginProc
            // uses the values entered last.
            mAcct = acct;
            mPwd = pwd;
            if (ThreadManager.ShareInstance.IsAlive(_cntLoginkey))
            {
                return;
            }
            string utoken = AirConfig.ShareInstance.MainToken?.Token;
            string acctId = AirConfig.ShareInstance.AccountID;
            ThreadManager.ShareInstance.Add(_cntLoginkey, () => loginProc(acct, pwd, utoken, useToken, validCode, (LoginValidTypeEnum)validType, acctId));
        }

        private void onLoginCallBack(AirMsgType t, object msg = null)
        {
            try
            {
                // The login timer is stopped before the result is published, so the statistics
                // read the time of the request.
                _swLogin?.Stop();
                this.LoginCallBack?.Invoke(this, new AirEventArgs(t, msg, null, string.Empty));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.onLoginCallBack");
            }
        }

        /// <summary>
        /// Every early return leaves SocketState at None; only a full success sets Connected and
        /// sends UserLoginSuccess.
        /// </summary>
        private void loginProc(string acct, string pwd, string utoken, bool useToken, string validCode, LoginValidTypeEnum validType, string acctId)
        {
            try
            {
                LoginEventArg args = null;
                SocketState = GarroVikStateEnum.None;
                _swLogin = new Stopwatch();
                _swLogin.Start();
                // The stored token is sent only when useToken is set; otherwise an empty token
                // goes with the password.
                ExecuteResult loginrst = AirHelper.UCenterLogin(acct, pwd, useToken ? utoken : "", validCode, validType, acctId);
                Log.Debug("AirSocket.Login -> use time {0}", _swLogin.Elapsed);
                JsonObject jsonObj = null;
                if (loginrst.NoError)
                {
                    jsonObj = loginrst.JsonObject ?? JsonParser.ParseString(loginrst.ToString());
                    // Only step-1 results are checked for an error code here; other steps fall
                    // through to the full sign-in parsing below.
                    if (jsonObj != null && loginrst.Step == 1)
                    {
                        var status = (UserLoginStatusEnum)jsonObj.GetInt("code");
                        if (status != UserLoginStatusEnum.Success)
                        {
                            int statusCode = (int)status;
                            // The code is always made negative and offset from -1130000, so status
                            // 5 gives -1130005 and status -5 also gives -1130005.
                            args = new LoginEventArg(-1130000 + (statusCode < 0 ? statusCode : -statusCode), loginrst.Message ?? "", jsonObj);
                            switch (status)
                            {
                                case UserLoginStatusEnum.RS_ChannelTakeup:
                                    onLoginCallBack(AirMsgType.RSChannelTakeup, args);
                                    break;
                                case UserLoginStatusEnum.RS_SeatsBeyond:
                                    onLoginCallBack(AirMsgType.RSSeatsBeyond, args);
                                    break;
                                case UserLoginStatusEnum.RS_OtherError:
                                    onLoginCallBack(AirMsgType.RSOtherError, args);
                                    break;
                                case UserLoginStatusEnum.ParameterError:
                                    onLoginCallBack(AirMsgType.UserLoginParameterError, args);
                                    break;
                                case UserLoginStatusEnum.LoginAccountDoesnotExist:
                                    onLoginCallBack(AirMsgType.UserLoginAccountDoesnotExist, args);
                                    break;
                                case UserLoginStatusEnum.LoginCreateTokenFail:
                                    onLoginCallBack(AirMsgType.UserLoginCreateTokenFail, args);
                                    break;
                                case UserLoginStatusEnum.LoginTokenInvalid:
                                    onLoginCallBack(AirMsgType.UserLoginTokenInvalid, args);
                                    break;
                                case UserLoginStatusEnum.LoginFailedCountNimiety:
                                    onLoginCallBack(AirMsgType.UserLoginFailedCountNimiety, args);
                                    break;
                                case UserLoginStatusEnum.LoginMaintenance:
                                    onLoginCallBack(AirMsgType.UserLoginMaintenance, args);
                                    break;
                                case UserLoginStatusEnum.LoginVersionIsLow:
                                    onLoginCallBack(AirMsgType.UserLoginVersionIsLow, args);
                                    break;
                                case UserLoginStatusEnum.ServicesError:
                                    onLoginCallBack(AirMsgType.ServicesError, args);
                                    break;
                                default:
                                    onLoginCallBack(AirMsgType.UserLoginFailed, args);
                                    break;
                            }
                            return;
                        }
                    }
                }
                else
                {
                    // Network failures are told apart from other failures by matching the error
                    // code against any NetworkErrorEnum value.
                    int netErrCode = loginrst.ErrorCode.Value;
                    bool netWrokErr = Enum.GetValues(typeof(NetworkErrorEnum)).Cast<object>().Any(e => netErrCode == Convert.ToInt32(e));
                    args = new LoginEventArg(-1130000 + netErrCode, "", null);
                    onLoginCallBack(netWrokErr ? AirMsgType.UserLoginNetworkError : AirMsgType.UserLoginFailed, args);
                    return;
                }
                if (jsonObj == null)
                {
                    // With neither a business nor a remote-support token valid, the account is
                    // reported as not an enterprise account, with code -1130000 - 14 = -1130014.
                    if (!TokenManager.Biz.IsValid && !TokenManager.RS.IsValid)
                    {
                        onLoginCallBack(AirMsgType.IsNotEnterpriseAccount, new LoginEventArg(-1130014, "Bad Json", null));
                    }
                    else
                    {
                        onLoginCallBack(AirMsgType.UserLoginFailed, new LoginEventArg(-1130000, "Bad Json", null));
                    }
                    return;
                }
                string jsonStr = JsonParser.SaveString(jsonObj);
                var signIn = AirSignIn.Convert(jsonObj, true, false);
                if (signIn == null)
                {
                    onLoginCallBack(AirMsgType.UserLoginFailed, new LoginEventArg(-1100000, "bad Json", null));
                    return;
                }
                AirUser usr = signIn.BizUser;
                AirRSUser rsUser = signIn.RSUser;

                // The returned account must equal the one entered, ignoring case and surrounding
                // spaces; otherwise the request for the entered account is handed back.
                if (usr != null && !usr.Account.IsEmpty() && string.Compare(usr.Account.Trim(), acct.Trim(), true) != 0)
                {
                    args = new LoginEventArg(-1120003, AirHelper.GetLoginReq(acct, pwd, validCode, validType), jsonObj);
                    onLoginCallBack(AirMsgType.UserAccountDoesNotMatch, args);
                    return;
                }

                var loginStatus = (UserLoginStatusEnum)signIn.Code;
                // A valid remote-support user (one whose own sign-in succeeded, as AirUser.IsValid
                // means) counts as success even when the overall sign-in code reports a failure.
                if (loginStatus != UserLoginStatusEnum.Success && rsUser.LoginStatus == UserLoginStatusEnum.Success)
                {
                    loginStatus = UserLoginStatusEnum.Success;
                }
                // Codes share the -1100000 base and are always negative, so status 3 gives
                // -1100003.
                args = new LoginEventArg(-1100000 + ((int)loginStatus > 0 ? -(int)loginStatus : (int)loginStatus), signIn.Msg ?? jsonStr, jsonObj);
                switch (loginStatus)
                {
                    case UserLoginStatusEnum.LoginAccountDoesnotExist:
                        onLoginCallBack(AirMsgType.UserLoginAccountDoesnotExist, args);
                        break;
                    case UserLoginStatusEnum.LoginTokenInvalid:
                        onLoginCallBack(AirMsgType.UserLoginTokenInvalid, args);
                        break;
                    case UserLoginStatusEnum.InvalidStandbyCode:
                        onLoginCallBack(AirMsgType.InvalidStandbyCode, args);
                        break;
                    case UserLoginStatusEnum.LoginFailedCountNimiety:
                        onLoginCallBack(AirMsgType.UserLoginFailedCountNimiety, args);
                        break;
                    case UserLoginStatusEnum.LoginMaintenance:
                        onLoginCallBack(AirMsgType.UserLoginMaintenance, args);
                        break;
                    case UserLoginStatusEnum.LoginVersionIsLow:
                        onLoginCallBack(AirMsgType.UserLoginVersionIsLow, args);
                        break;
                    case UserLoginStatusEnum.ServicesError:
                        onLoginCallBack(AirMsgType.ServicesError, args);
                        break;
                    case UserLoginStatusEnum.LoginFailed:
                        onLoginCallBack(AirMsgType.UserLoginFailed, args);
                        break;
                    case UserLoginStatusEnum.UnsupportTwoStepAuth:
                        onLoginCallBack(AirMsgType.UnsupportTwoStepAuth, args);
                        break;
                    case UserLoginStatusEnum.IsNotEnterpriseAccount:
                        onLoginCallBack(AirMsgType.IsNotEnterpriseAccount, args);
                        break;
                    case UserLoginStatusEnum.Observerexpired:
                        onLoginCallBack(AirMsgType.Observerexpired, args);
                        break;
                    case UserLoginStatusEnum.Observerunavailable:
                        onLoginCallBack(AirMsgType.Observerunavailable, args);
                        break;
                    case UserLoginStatusEnum.RS_UserDisabled:
                        onLoginCallBack(AirMsgType.RSUserDisabled, args);
                        break;
                    case UserLoginStatusEnum.NeedTwoStepValid:
                        onLoginCallBack(AirMsgType.NeedTwoStepValid, args);
                        break;
                    case UserLoginStatusEnum.ValidateCodeFail:
                        onLoginCallBack(AirMsgType.ValidateCodeFail, args);
                        break;
                    case UserLoginStatusEnum.NeedInputCodeValid:
                        onLoginCallBack(AirMsgType.NeedInputCodeValid, args);
                        break;
                    // These statuses raise no message here; the checks below decide what happens
                    // with them.
                    case UserLoginStatusEnum.UserBeyondDevices:
                    case UserLoginStatusEnum.DisableAdminUser:
                    case UserLoginStatusEnum.DisableCommonUser:
                    case UserLoginStatusEnum.AccountOverdue:
                    case UserLoginStatusEnum.Success:
                        break;
                    default:
                        onLoginCallBack(AirMsgType.UserLoginReturnErrorCode, args);
                        break;
                }
                // Stop when the sign-in disallows login, unless the remote-support user logged in
                // successfully.
                if (!signIn.AllowsLogin && rsUser.LoginStatus != UserLoginStatusEnum.Success)
                {
                    return;
                }
                if (usr == null)
                {
                    onLoginCallBack(AirMsgType.UserLoginFailed, new LoginEventArg(-1100000, "bad Json", null));
                    return;
                }
                // A business-only sign-in over the device limit stops here with its own message; a
                // sign-in that also holds remote support goes on, and the main window shows the
                // limit later.
                if (!TokenManager.RS.IsValid && TokenManager.Biz.IsValid && usr.LoginStatus == UserLoginStatusEnum.UserBeyondDevices)
                {
                    onLoginCallBack(AirMsgType.UserBeyondDevices, new LoginEventArg(-1120006, "You reach the maximum number of device binding.", jsonObj));
                    return;
                }
                // A remote-support-only sign-in whose seat was taken stops the same way.
                if (!TokenManager.Biz.IsValid && TokenManager.RS.IsValid && rsUser.Status == (int)RSUserStatusEnum.Preempted)
                {
                    onLoginCallBack(AirMsgType.RSSeatsBeyond, new LoginEventArg(-1120005, "Seats is preempted", jsonObj));
                    return;
                }

                // The business token is preferred as the main token; the remote-support token is
                // used only when it is not valid.
                AirConfig.ShareInstance.MainToken = TokenManager.Biz.IsValid ? TokenManager.Biz : TokenManager.RS;
                User = usr;
                RSUser = rsUser;
                mSessionToken = usr.SessionToken ?? string.Empty;
                mDeviceID = usr.DeviceID ?? string.Empty;
                // A login without a session token is treated as failed even after all earlier
                // checks pass.
                if (mSessionToken.IsEmpty())
                {
                    Log.Information("AirSocket.Login -> session is empty");
                    onLoginCallBack(AirMsgType.UserLoginFailed, new LoginEventArg((int)AirErrorCode.GetSession, "session is empty", null));
                    return;
                }
                // Connected is set before the success message so handlers see the new state.
                SocketState = GarroVikStateEnum.Connected;
                onLoginCallBack(AirMsgType.UserLoginSuccess);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.Login");
                onLoginCallBack(AirMsgType.UserLoginReturnErrorCode, new LoginEventArg(-1120002, ex.ToString(), null));
            }
        }

        /// <summary>
        /// Refreshes the sign-in token of a mode (the business one by default). Unless forced, a
        /// token refreshed within the last 30 seconds is reported as fresh without a request.
        /// </summary>
        public bool RefreshUToken(string mode_Type = "", bool refreshToke = false, string fromModule = "")
        {
            bool result = false;
            TokenInfo tokenInfo = mode_Type.IsEmpty() ? TokenManager.Biz : TokenManager.Item(mode_Type);
            if (!refreshToke && DateTimeHelper.CurrentUnixSeconds - tokenInfo.LastRefreshTime <= 30)
            {
                return true;
            }
            // One lock per token serializes refreshes of the same token.
            lock (tokenInfo.Locker)
            {
                try
                {
                    // The time is stamped before the request, so calls in the next 30 seconds skip
                    // the request even if this one fails.
                    tokenInfo.LastRefreshTime = DateTimeHelper.CurrentUnixSeconds;
                    string url = string.Format(tokenInfo.RereshTokenUrl, tokenInfo.RefreshToken, tokenInfo.Mode_Type, AirConfig.ShareInstance.AccountID);
                    ExecuteResult rst = WebHelper.ShareInstance.GetStringWithoutJToken(url, LAN_DATA_TIMEOUT, "", AirConfig.ShareInstance.AccountID);
                    Log.Debug("AirSocket.RefreshUToken -> mode: {0}, result: {1}, from: {2}", tokenInfo.Mode_Type, rst.ToString(), fromModule);
                    if (rst.NoError)
                    {
                        JsonObject json = rst.JsonObject ?? JsonParser.ParseString(rst.ToString());
                        switch (json.GetCodeValue())
                        {
                            case AirCommonReturnCode.Success:
                                json = json.GetDataObject();
                                if (json != null)
                                {
                                    tokenInfo.Parse(json);
                                    // Saved only after a successful parse, so the stored settings
                                    // hold the new token.
                                    AirConfig.ShareInstance.SaveSetting(false);
                                    result = true;
                                }
                                break;
                            case AirCommonReturnCode.AccessDenied:
                            case AirCommonReturnCode.DeviceIDNotExsist:
                            case AirCommonReturnCode.UserDeviceNotExists:
                                OnCallbackForJTokenKnockout();
                                break;
                            case AirCommonReturnCode.AccountNotExist:
                                OnCallbackForRSAccountNotExist();
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirSocket.RefreshUToken");
                }
            }
            return result;
        }

        /// <summary>
        /// Signs out: the push channel and the services of the session stop, the server is told,
        /// and the user is cleared. SocketState becomes SignOut unless a new connection was made in
        /// the meantime (the terminating app waits for it). The settings are kept: the token
        /// sign-in after a knockout and the settings saved at exit still need them.
        /// </summary>
        public void Logout()
        {
            try
            {
                int connectedCount = CurrentConnectedCount;
                string accountId = mUser?.AccountId ?? "";
                string deviceId = mDeviceID;
                _pushConnectState = AirPushConnectState.NotConnected;
                // Logout is announced before any teardown, while the devices and user are still in
                // place.
                OnCallBack(AirMsgType.Logout);
                ThreadManager.ShareInstance.Abort(_cntLoginkey, "Logout");
                ThreadManager.ShareInstance.Abort(_cntRefreshDevices, "Logout");
                stopPushListenTimer();
                PushHeartBeatMgr.ShareInstance.StopHeartBeat();
                StopRemoteListen();
                sendSignoutRequest(accountId, deviceId);
                // Service shutdown errors are logged here so that clearing the user below still
                // runs.
                try
                {
                    AirFileServer.ShareInstance.Stop();
                    TransferManager.ShareInstance.Dispose();
                    AirLocalHttpServer.Stop();
                    TaskCommit.ShareInstance.Stop();
                    PasteboardWatcher.ShareWatcher.Stop();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirSocket.Logout");
                }
                UserDeviceGroups = null;
                User = null;
                RSUser = null;
                mSessionToken = string.Empty;
                if (CurrentConnectedCount == connectedCount)
                {
                    SocketState = GarroVikStateEnum.SignOut;
                }
                Log.Debug("AirSocket.Logout complete at {0}", DateTime.Now);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.Logout");
            }
        }

        private void sendSignoutRequest(string accountId, string deviceId)
        {
            try
            {
                JObject json = new JObject
                {
                    { "account_id", accountId },
                    { "device_id", deviceId },
                    { "device_type", AirHelper.Biz_Device_Type }
                };
                // The parameters travel encrypted inside the sign-out URL.
                string url = string.Format(AirSetting.UrlSignout, AirHelper.GetEncryptString(json.ToString(Formatting.None), AirCommon.Get_Business_Key));
                ExecuteResult rst = WebHelper.ShareInstance.GetString(url);
                Log.Debug("AirSocket.sendSignoutRequest -> {0}", rst.ToString());
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.sendSignoutRequest");
            }
        }

        /// <summary>
        /// Returns -1 if the request fails, if the code isn't 1 or if there is no data object.
        /// Otherwise it returns the server's needbindphone value.
        /// </summary>
        public int CheckPhoneVerify()
        {
            int needBindPhone = -1;
            try
            {
                var isBiz = TokenManager.Biz.IsValid;
                var url = isBiz ? AirSetting.UrlGetPhoneInfo : AirRSUrls.UrlGetRSPhoneInfo;
                var currentType = isBiz ? TokenManager.Biz.Mode_Type : TokenManager.RS.Mode_Type;
                var json = new JObject
                {
                    { CommonKeys.accountid, AccountID ?? "" },
                };
                var param = AirHelper.GetEncryptString(json.ToString(Formatting.None), AirCommon.Get_Business_Key);
                var result = WebHelper.ShareInstance.GetString(string.Format(url, param), LAN_DATA_TIMEOUT, true, "", 1, true, "", true, false, currentType);
                if (result.NoError)
                {
                    var jsonObj = result.JsonObject ?? JsonParser.ParseString(result.ToString());
                    if (jsonObj != null && jsonObj.GetInt("code") == 1)
                    {
                        var data = jsonObj.GetObject("data");
                        if (data != null)
                        {
                            needBindPhone = data.GetInt(CommonKeys.needbindphone);
                            // A negative server timestamp is ignored, while 0 is still stored.
                            long serverts = data.GetLong(CommonKeys.servertimestamp);
                            if (serverts >= 0)
                            {
                                AirSetting.ServerTimeStamp = serverts;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.CheckPhoneVerify");
            }
            return needBindPhone;
        }

        /// <summary>
        /// A user_update push: its body (the user's data, or an object holding it under "data")
        /// updates the signed-in user; data of another account is ignored by UpdateUserInfo.
        /// </summary>
        private void refreshUserInfo(string body)
        {
            try
            {
                if (mUser == null || body.IsEmpty())
                {
                    return;
                }
                JsonObject dict = JsonParser.ParseString(body);
                if (dict != null && dict.ContainsKey("data"))
                {
                    dict = dict.GetObject("data");
                }
                if (dict == null)
                {
                    return;
                }
                mUser.UpdateUserInfo(dict);
                if (dict.ContainsKey("avatar_data"))
                {
                    mUser.DownPersonImage(dict.GetObject("avatar_data"));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.refreshUserInfo");
            }
        }

        #endregion

        #region 设备列表

        /// <summary>
        /// Reloads the device list on the "AirSocket.RefreshDevicesThread" thread. startCallBack
        /// runs on that thread before the request and endCallBack after it, whatever the result.
        /// </summary>
        public void RefreshDevicesThread(Action startCallBack, Action endCallBack, bool refreshDeviceStatus = true, bool allowSendDevInfoRequest = true)
        {
            ThreadManager.ShareInstance.Start(_cntRefreshDevices, () =>
            {
                startCallBack?.Invoke();
                refreshDevices(endCallBack, refreshDeviceStatus, allowSendDevInfoRequest);
            });
        }

        /// <summary>
        /// The reply of the business device list for the signed-in account ({code, data: [devices]}),
        /// or an empty string when there is no user or the request fails.
        /// </summary>
        private string getUserInfo(string fromModule)
        {
            string njson = string.Empty;
            try
            {
                if (mUser == null || mUser.AccountId.IsEmpty())
                {
                    return njson;
                }
                JObject json = new JObject
                {
                    { "account_id", mUser.AccountId },
                    { "device_type", GET_DEVICE_TYPE }
                };
                // The request parameters travel encrypted and upper-cased inside the URL.
                string q = AirHelper.GetEncryptString(json.ToString(Formatting.None), AirCommon.Get_Business_Key);
                string url = string.Format(AirSetting.UrlBusinessGetDevices, q.ToUpper());
                ExecuteResult result = WebHelper.ShareInstance.GetString(url, mSessionToken, LAN_DATA_TIMEOUT, AirHelper.Biz_Mode_Type);
                Log.Debug("AirSocket.getUserInfo -> from: {0}, code: {1}", fromModule, result.ReturnCode);
                if (result.NoError)
                {
                    njson = result.JsonObject != null ? JsonParser.SaveString(result.JsonObject) : result.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.getUserInfo");
            }
            return njson;
        }

        /// <summary>
        /// The device groups of the signed-in account, as group nodes for the device tree. An empty
        /// list when the request fails, so the tree shows no group.
        /// </summary>
        private List<BusinessItem> getUserDeviceGroups()
        {
            var groups = new List<BusinessItem>();
            try
            {
                if (mUser == null)
                {
                    return groups;
                }
                JObject json = new JObject
                {
                    { "account_id", mUser.AccountId }
                };
                string q = AirHelper.GetEncryptString(json.ToString(Formatting.None), AirCommon.Get_Business_Key);
                ExecuteResult result = WebHelper.ShareInstance.GetString(string.Format(AirSetting.UrlGetBusinessGroup, q), mSessionToken, LAN_DATA_TIMEOUT, AirHelper.Biz_Mode_Type);
                if (result.NoError)
                {
                    JsonObject dict = result.JsonObject ?? JsonParser.ParseString(result.ToString());
                    if (dict != null && dict.GetInt("code") == 1 && dict.GetArray("data") is JsonArray array)
                    {
                        foreach (var item in array)
                        {
                            if (item is JsonObject group)
                            {
                                string name = group.GetString(CommonKeys.name);
                                groups.Add(new BusinessItem
                                {
                                    Identifier = group.GetString(CommonKeys.id),
                                    Name = name,
                                    GroupName = name,
                                    IsDefault = group.GetInt(CommonKeys.isdefault) == 1,
                                    Level = group.GetInt(CommonKeys.level),
                                    ItemType = BusinessItemTypeEnum.Groups
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.getUserDeviceGroups");
            }
            return groups;
        }

        /// <summary>
        /// Replaces the signed-in user's device list. Each device is wired to this socket, and the
        /// first assignment marks the list as loaded (new-device notices start after it).
        /// </summary>
        private List<AirDevice> currUserDevices
        {
            set
            {
                if (mUser == null)
                {
                    return;
                }
                var devices = value ?? new List<AirDevice>();
                lock (devices)
                {
                    devices.ForEach(dev => AddDeviceCallback(dev, "AirSocket.currUserDevices"));
                }
                mUser.Devices = devices;
                mUser.HasLoadUserDevices = true;
            }
        }

        /// <summary>
        /// A notice for each device of the new list that is still marked new (refreshDevices clears
        /// the mark of every device that was already in the list): the add-device title over the
        /// device's name.
        /// </summary>
        private void addNewDeviceNotify(List<AirDevice> devices)
        {
            if (devices == null)
            {
                return;
            }
            foreach (var dev in devices.Where(aa => aa.IsNewDevice))
            {
                CreateCustomNotify(dev, dev.Name, "Parent_Device_Add".LocalString());
            }
        }

        /// <summary>
        /// Reloads a device's state from the server on the "AirSocket.RefreshDeviceInfo" thread and
        /// applies its detail status (battery, address, online or not). With setUIStatus false the
        /// device keeps the status it shows.
        /// </summary>
        public void RefreshDeviceInfo(AirDevice dev, bool setUIStatus = true)
        {
            if (dev == null)
            {
                return;
            }
            ThreadManager.ShareInstance.Start("AirSocket.RefreshDeviceInfo." + dev.DeviceID, () =>
            {
                try
                {
                    JObject json = new JObject
                    {
                        { CommonKeys.accountid, mUser?.AccountId ?? "" },
                        { CommonKeys.DeviceIds, new JArray { dev.DeviceID } }
                    };
                    var result = WebHelper.ShareInstance.PostData(AirSetting.UrlGetBizDevicesInfo, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), LAN_DATA_TIMEOUT, 1, true, true, TokenManager.Biz.Mode_Type);
                    if (!result.IsOk)
                    {
                        Log.Information("AirSocket.RefreshDeviceInfo -> {0}, Code={1}, Message={2}", dev.Info, result.ReturnCode, result.Message);
                        return;
                    }
                    JsonObject dict = result.JsonObject ?? JsonParser.ParseString(result.ToString());
                    JsonObject info = null;
                    if (dict?.GetArray("data") is JsonArray array)
                    {
                        info = array.OfType<JsonObject>().FirstOrDefault(aa => dev.Equals(aa.GetString("device_id")));
                    }
                    if (info == null)
                    {
                        return;
                    }
                    var uiStatus = dev.UIStatus;
                    dev.Convert(info.ContainsKey("detail_status") ? info.GetObject("detail_status") : info);
                    if (!setUIStatus)
                    {
                        dev.SetUIStatus(uiStatus, "AirSocket.RefreshDeviceInfo");
                    }
                    OnCallBack(AirMsgType.RefreshRSDeviceInfo, dev);
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirSocket.RefreshDeviceInfo");
                }
            });
        }

        #endregion

        #region 设备连接与命令

        /// <summary>
        /// Links a device and waits for the result: the local network first (for a device on
        /// Wi-Fi), then the relay, whose check-login reply arrives through the device pipe and
        /// finishes the link watch. A linked device is left as it is unless reconnect is set.
        /// Returns whether the device is linked afterwards.
        /// </summary>
        public bool LinkDevice(AirDevice dev, bool reconnect, AirLinkDeviceType linkType, string fromModule)
        {
            if (dev == null || mUser == null || IsTerminate)
            {
                Log.Information("AirSocket.LinkDevice -> no device or user, from: {0}", fromModule);
                return false;
            }
            Log.Information("AirSocket.LinkDevice -> {0}, reconnect: {1}, type: {2}, from: {3}", dev.Info, reconnect, linkType, fromModule);
            fromModule += "->LinkDevice";
            try
            {
                lock (dev.LockLinkDevice)
                {
                    if (dev.IsLinked && !reconnect)
                    {
                        return true;
                    }
                    if (reconnect)
                    {
                        dev.AbortLinkLan(fromModule);
                        dev.AbortLinkWan(fromModule);
                    }
                    dev.IsAlive = true;
                    dev.Socket = this;
                    dev.LinkWatch.Start();
                    if (!dev.IsRemoteSupport && dev.IsLocalNetwork)
                    {
                        LinkLan(dev, fromModule);
                    }
                    if (!dev.IsLinked)
                    {
                        dev.LinkWatch.Start();
                        LinkWan(dev, fromModule);
                        // Every reply of the device to its check-login finishes the link watch, so
                        // the wait ends with the first answer or after the WAN timeout.
                        Utility.WaitSeconds(WanConnTimeout, () => dev.IsLinked || dev.LinkWatch.IsStarted != true);
                    }
                    bool linked = dev.IsLinked;
                    OnCallBack(linked ? AirMsgType.LinkDevice : AirMsgType.LinkDeviceFail, dev);
                    return linked;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                dev.LinkState = LinkDeviceStateEnum.Exception;
                Log.Warning(ex, "AirSocket.LinkDevice");
            }
            return false;
        }

        public ExecuteResult GetDataFromPhone(AirDevice dev, string url, bool canRetry = true, bool ignoreVerify7bb = false, string callFrom = "")
        {
            return GetDataFromPhone(dev, url, LAN_DATA_TIMEOUT, WAN_DATA_TIMEOUT, canRetry, ignoreVerify7bb, callFrom: callFrom);
        }

        public ExecuteResult GetDataFromPhone(AirDevice dev, string url, NameValueCollection postData)
        {
            return GetDataFromPhone(dev, url, LAN_DATA_TIMEOUT, WAN_DATA_TIMEOUT, postData: postData);
        }

        /// <summary>
        /// Sends a request of the phone's agent (an /sdctl/... path) and returns its reply in Value
        /// with Code 1. On the local network it is an HTTP request to the device (the form fields
        /// of postData as its body, or jsonParam); over the relay the path (wanUrl when given) goes
        /// as a command through the device pipe, and the reply that RecvResponse files under the
        /// command's pid is awaited. The 7bb token rides with the path unless ignoreVerify7bb; a
        /// device that is not linked is linked first when canRetry, otherwise the result is -2.
        /// </summary>
        public ExecuteResult GetDataFromPhone(AirDevice dev, string url, int lanTimeout, int wanTimeout, bool canRetry = true, bool ignoreVerify7bb = false, NameValueCollection postData = null, string jsonParam = "", string wanUrl = "", bool useE2ee = true, string callFrom = "")
        {
            ExecuteResult result = new ExecuteResult(-2, "DeviceOffLine");
            if (dev == null || url.IsEmpty() || IsTerminate)
            {
                return result;
            }
            try
            {
                if (!dev.IsLinked && !ignoreVerify7bb)
                {
                    if (canRetry)
                    {
                        LinkDevice(dev, false, AirLinkDeviceType.Interface, callFrom);
                    }
                    if (!dev.IsLinked)
                    {
                        Log.Information("AirSocket.GetDataFromPhone -> {0} not linked, url: {1}, from: {2}", dev.Info, url, callFrom);
                        return result;
                    }
                }
                bool useLan = dev.Status == AirDeviceStatus.Lan || (ignoreVerify7bb && dev.Status != AirDeviceStatus.Wan);
                if (useLan && !dev.NetOption.IsEmpty)
                {
                    result = getDataFromPhoneByLan(dev, url, lanTimeout, ignoreVerify7bb, postData, jsonParam, useE2ee);
                }
                else
                {
                    result = getDataFromPhoneByWan(dev, wanUrl.IsNotEmpty() ? wanUrl : url, wanTimeout, postData, useE2ee);
                }
                if (result.Code != 1)
                {
                    Log.Information("AirSocket.GetDataFromPhone -> {0}, url: {1}, Code={2}, Message={3}, from: {4}", dev.Info, url, result.ReturnCode, result.Message, callFrom);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.GetDataFromPhone");
            }
            return result;
        }

        private static string appendQuery(string url, string query)
        {
            if (query.IsEmpty())
            {
                return url;
            }
            return string.Format("{0}{1}{2}", url, url.Contains("?") ? "&" : "?", query);
        }

        private static string getFormText(NameValueCollection postData)
        {
            if (postData == null)
            {
                return string.Empty;
            }
            // Values are put in as given: the callers encode them for the local network only.
            return string.Join("&", postData.AllKeys.Select(key => string.Format("{0}={1}", key, postData[key])));
        }

        private ExecuteResult getDataFromPhoneByLan(AirDevice dev, string url, int timeout, bool ignoreVerify7bb, NameValueCollection postData, string jsonParam, bool useE2ee)
        {
            string requestUri = string.Format("http://{0}:{1}{2}", dev.NetOption.IPAddress, dev.NetOption.Port, url);
            if (!ignoreVerify7bb)
            {
                requestUri = appendQuery(requestUri, "7bb=" + dev.Token7bb);
            }
            if (useE2ee && dev.EnableE2ee)
            {
                requestUri = AirHelper.GetEncryptE2eeForUri(dev, requestUri, true);
            }
            if (postData != null)
            {
                return WebHelper.ShareInstance.PostData(requestUri, Encoding.UTF8.GetBytes(getFormText(postData)), timeout, 1, false, false);
            }
            if (jsonParam.IsNotEmpty())
            {
                return WebHelper.ShareInstance.GetString(requestUri, timeout, true, jsonParam, 1, false, "", false, false, "");
            }
            return WebHelper.ShareInstance.GetString(requestUri, mSessionToken, timeout);
        }

        private ExecuteResult getDataFromPhoneByWan(AirDevice dev, string url, int timeout, NameValueCollection postData, bool useE2ee)
        {
            string cmd = appendQuery(url, getFormText(postData));
            if (useE2ee && dev.EnableE2ee)
            {
                cmd = AirHelper.GetEncryptE2eeForUri(dev, cmd, true);
            }
            string pid;
            SendCommand(dev, cmd, out pid);
            if (pid.IsEmpty())
            {
                return new ExecuteResult(-1, "send command failed");
            }
            string key = dev.DeviceID + pid;
            var wait = new ManualResetEvent(false);
            lock (TimeoutControllers)
            {
                TimeoutControllers[key] = wait;
            }
            try
            {
                // A reply that came before the waiter was filed is already in RemoteMessages.
                if (!RemoteMessages.ContainsKey(key))
                {
                    wait.WaitOne(timeout * 1000);
                }
                string data;
                if (RemoteMessages.TryGetValue(key, out data))
                {
                    RemoteMessages.Remove(key);
                    // The marker alone means the reply came without data.
                    if (data != null && data.StartsWith("#receivedata ", StringComparison.Ordinal))
                    {
                        data = string.Empty;
                    }
                    return new ExecuteResult(1, string.Empty) { Value = data };
                }
                return new ExecuteResult(-1, "timeout");
            }
            finally
            {
                lock (TimeoutControllers)
                {
                    TimeoutControllers.Remove(key);
                }
            }
        }

        /// <summary>
        /// The check-login d value: the key the server gave for the device (logic_key of the
        /// device list).
        /// </summary>
        private string getLogicKey(AirDevice dev)
        {
            return (dev?.LogicKey ?? string.Empty).ToUrlEncode();
        }

        /// <summary>
        /// The check-login time stamp: the hash of the current Unix time and the token salt (one
        /// of the hidden protocol keys).
        /// </summary>
        private string getTimeStampMD5()
        {
            return Common.GetHashString(DateTimeHelper.CurrentUnixSeconds.ToString() + Common.Token_Salt);
        }

        /// <summary>
        /// Answers a device's server_info_request with this PC's name, address and file-server port.
        /// </summary>
        private bool sendPCInfo(AirDevice dev)
        {
            if (mUser == null || dev == null)
            {
                return true;
            }
            JObject result = new JObject
            {
                { "sname", Common.GetComputerName() },
                { "ip", Common.GetIPAddress() },
                { "fport", AirFileServer.FILE_SERVER_PORT },
                { "channel_id", mUser.AccountId }
            };
            return sendToPub(dev, new JObject
            {
                { "pid", AirCommon.CreatePid() },
                { "uri", "/cfunc/server_info_response/" },
                { "result", result }
            }, "comm_function", 0, false);
        }

        /// <summary>
        /// Asks a device to answer over its own socket: an unencrypted wake-up through the GCM path.
        /// With no user it is skipped and reported as sent.
        /// </summary>
        public bool SendWakeupCmd(AirDevice dev, int intExpire, string fromWhere = "")
        {
            if (mUser == null || dev == null)
            {
                return true;
            }
            Log.Debug("AirSocket.SendWakeupCmd -> {0}, from: {1}", dev.Info, fromWhere);
            var root = new JObject
            {
                { "action", 1 },
                { "pid", AirCommon.CreatePid() },
                { "deviceid", mDeviceID },
            };
            return sendToPub(dev, root, "devreg", intExpire, false, PushTypeEnum.GCM);
        }

        public bool SendPushPingCmd(AirDevice dev)
        {
            return SendPushPingCmd(dev, 0);
        }

        /// <summary>
        /// The ping counts as sent when either the wake-up or the push_ping2 message succeeds.
        /// </summary>
        public bool SendPushPingCmd(AirDevice dev, int intExpire)
        {
            bool ret = SendWakeupCmd(dev, intExpire, "pushping");
            if (mUser != null)
            {
                JObject body = new JObject
                {
                    { "type", "push_ping2" },
                    { "sltime", DateTimeHelper.CurrentUnixSeconds },
                    { "account_id", mUser.AccountId },
                    { "pkey", AirEncryption.ShareInstance.PublicKey },
                };
                ret |= sendToPub(dev, body, "trans_msg", 0, false);
            }
            return ret;
        }

        /// <summary>
        /// Asks a device that cannot be reached directly to upload its log for the feedback id.
        /// </summary>
        public void SendFeedbackPush(AirDevice device, int feedbackId)
        {
            JObject js = new JObject
            {
                { "extra", new JObject { { "id", feedbackId } } },
                { "type", "feedbackdata" },
                // The timestamp is in Unix milliseconds, written as a string.
                { "ts", DateTimeHelper.CurrentUnixMilliseconds.ToString() }
            };
            Log.Debug("AirSocket.SendFeedbackPush -> {0}", js.ToString(Formatting.None));
            sendToPub(device, js, "feedback", 86400, false);
        }

        public bool SendUnbindPC(string deviceId, string sessionToken)
        {
            try
            {
                var url = string.Format(AirSetting.UrlUnbindPC, deviceId);
                return WebHelper.ShareInstance.GetStringWithoutTry(url, sessionToken).NoError;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.SendUnbindPC");
            }
            return false;
        }

        /// <summary>
        /// Sends a text message to the task's device, as the /tmsg/content/ message that devices
        /// send this PC. The task is reported as completed before sending; a failed send reports it
        /// again as failed, a sent one is saved for team accounts.
        /// </summary>
        public void SendText(TaskInfo task)
        {
            bool isExecuted = false;
            try
            {
                task.Status = TaskStatusEnum.Completed;
                OnTextCallBack(task);
                if (task.Device != null && mUser != null)
                {
                    // The text is registered in the notification filter of the device, so its
                    // echo does not come back as a notification.
                    AirConfig.ShareInstance.AddFileNotifyFilter(task.Device.DeviceID, task.Body);
                    JObject body = new JObject
                    {
                        { "pid", task.Pid },
                        { "uri", "/tmsg/content/" },
                        { "msg", task.Body },
                        { "channel_id", mUser.AccountId }
                    };
                    // Friend messages are kept for seven days, device messages for one.
                    int expire = task.TransferFrom == AirTransferFrom.Friend ? 604800 : 86400;
                    isExecuted = sendToPub(task.Device, body, "comm_function", expire, true);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.SendText");
            }
            if (!isExecuted)
            {
                task.Status = TaskStatusEnum.Failed;
                OnTextCallBack(task);
            }
            else
            {
                SaveGarroVikTeamMsg(task);
            }
        }

        public void OnTextCallBack(TaskInfo task)
        {
            try
            {
                this.TextCallback?.Invoke(task, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.OnTextCallBack");
            }
        }

        /// <summary>
        /// Keeps a message of a GarroVik team account (its device's or the user's) on the server,
        /// on a thread of its own. Other accounts and tasks without a device are ignored.
        /// </summary>
        public void SaveGarroVikTeamMsg(TaskInfo task)
        {
            if (task?.Device == null || mUser == null ||
                (task.Device.AccountType != AirAccountType.GarroVikTeam && mUser.AccountType != AirAccountType.GarroVikTeam))
            {
                return;
            }
            string accountId = task.Device.AccountId.IsEmpty() ? mUser.AccountId : task.Device.AccountId;
            ThreadManager.ShareInstance.Add("AirSocket.SaveGarroVikTeamMsg." + task.Pid, () =>
            {
                var token = AirConfig.ShareInstance.MainToken;
                // The message is kept as long as the token lives.
                int expireSeconds = (int)(token?.TokenExpired ?? 0);
                var body = new JObject
                {
                    { "account_id", accountId },
                    { "pid", AirCommon.CreatePid() },
                    { "to", task.Device.DeviceID },
                    { "type", (int)task.Type },
                    { "body", task.Body },
                };
                sendToServer(accountId, body, "get_trans_msgs", expireSeconds, token?.Token, "");
            });
        }

        /// <summary>
        /// One heartbeat of the push channel: the frame goes out and the answer (any frame, the
        /// server's own heartbeat "+h" included) is awaited for up to timeout seconds.
        /// </summary>
        public bool SendPushHeartBeat(int timeout)
        {
            if (_pushSocket == null || _pushConnectState != AirPushConnectState.Connected)
            {
                return false;
            }
            _isHeartBeatSuccess = false;
            _pushSocket.Send("+h");
            Utility.WaitSeconds(timeout, () => _isHeartBeatSuccess);
            return _isHeartBeatSuccess;
        }

        #endregion

        #region 推送

        /// <summary>
        /// Pushes a message to a device through the push server: the body goes inside an envelope
        /// of this PC (account, device, ptype, version, bid), encrypted with the device's public key
        /// when it has one, with the shared key otherwise, or as plain JSON. A failed post is retried
        /// twice; errcode 65538 (the session was taken elsewhere) knocks this PC out instead.
        /// </summary>
        private bool sendToPub(AirDevice dev, JObject body, string pushType, int intExpire, bool isEncrypt, PushTypeEnum ty = PushTypeEnum.None, string fcmTitle = "")
        {
            bool ret = false;
            try
            {
                if (this.Invalid())
                {
                    return false;
                }
                JObject root = createPushMessage(dev, body, pushType, isEncrypt);
                string urlPost = getUrlPushToDevice(dev, intExpire, ty, fcmTitle);
                if (urlPost.IsEmpty())
                {
                    return false;
                }
                string toDeviceId = dev == null ? "" : dev.DeviceID;
                string devInfo = dev == null ? "" : dev.Info;
                AirDataCollector.ShareInstance.AddSendMsgPushStat(root, body, AirPushState.PreSend, "", 0, toDeviceId);
                string content = root.ToString(Formatting.None);
                var result = WebHelper.ShareInstance.PostData(urlPost, content, 20, 1, false);
                string retContent = result.ToString();
                Log.Debug("AirSocket.sendToPub -> {0}, result: {1}, {2}", devInfo, result.ReturnCode, retContent);
                int retCode;
                ret = isPostSuccess(retContent, out retCode, "sendToPub(" + devInfo + ")");
                for (int i = 1; !ret && i < 3; i++)
                {
                    if (this.Invalid())
                    {
                        return false;
                    }
                    AirDataCollector.ShareInstance.AddSendMsgPushStat(root, body, AirPushState.SendFailed, retContent, retCode, toDeviceId);
                    if (retCode == TOKEN_OVERDUE)
                    {
                        break;
                    }
                    result = WebHelper.ShareInstance.PostData(urlPost, content, 20, 1, false);
                    // When a retry post itself errors, retCode keeps the value of the previous
                    // reply.
                    if (result.NoError)
                    {
                        retContent = result.ToString();
                        ret = isPostSuccess(retContent, out retCode, "sendToPub(" + devInfo + ")");
                    }
                }
                if (!ret && retCode == TOKEN_OVERDUE)
                {
                    OnCallbackForKnockout(null);
                    return false;
                }
                // Only GCM wake-ups record the result on the device: the HTTP code when the reply
                // is empty, the errcode otherwise.
                if (ty == PushTypeEnum.GCM && dev != null)
                {
                    dev.WsRecvMsg?.AppendFormat("heartbeat:{0},", retContent);
                    dev.WakeupStatus = retContent.IsEmpty() ? result.ReturnCode : retCode;
                }
                AirDataCollector.ShareInstance.AddSendMsgPushStat(root, body, ret ? AirPushState.SendSuccess : AirPushState.SendFailed, retContent, retCode, toDeviceId);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.sendToPub");
            }
            return ret;
        }

        /// <summary>
        /// The envelope of a push to a device, the one RecvEvent reads from devices: etype 2 with
        /// the body encrypted for the device's public key (pkey names the key), etype 1 with the
        /// shared key, etype 0 with the body as it is.
        /// </summary>
        private JObject createPushMessage(AirDevice dev, JObject body, string pushType, bool isEncrypt)
        {
            // The body is serialized before any encryption, because the envelope's "body" field
            // is the encrypted text.
            string strBody = body.ToString(Formatting.None);
            var root = new JObject
            {
                { "account_id", AccountID },
                { "from", _cntPCType },
                { "deviceid", mDeviceID },
                { "ptype", pushType },
                { "ver", Common.GetSoftVersion(true) },
                { "bid", DateTimeHelper.CurrentUnixMilliseconds.ToString() },
            };
            if (isEncrypt && AirConfig.ShareInstance.IsEncryptionMode && dev != null && !dev.PubKey.IsEmpty())
            {
                root["body"] = AirEncryption.ShareInstance.EncryptData(strBody, dev.PubKey);
                root["etype"] = ((int)HtEncryptionType.ECDH).ToString();
                root["pkey"] = dev.PubKeyMd5;
            }
            else if (isEncrypt)
            {
                root["body"] = AirHelper.GetEncryptString(strBody);
                root["etype"] = ((int)HtEncryptionType.Encryption).ToString();
            }
            else
            {
                root["etype"] = ((int)HtEncryptionType.Normal).ToString();
                root["body"] = body;
            }
            return root;
        }

        /// <summary>
        /// The push address for a device (this PC when none): the account's post server, the
        /// device's push key and its hash, and for GCM and APNs the device's ids.
        /// </summary>
        private string getUrlPushToDevice(AirDevice dev, int intExpire, PushTypeEnum ty, string fcmTitle)
        {
            var fromId = dev != null ? dev.DeviceID : mDeviceID;
            string pushKey = AirHelper.GetDevicePushKey(dev, mDeviceID);
            string urlPart1, urlPart2;
            string urlPost = string.Format(AirSetting.UrlPost(mUser?.AccountId, out urlPart1, out urlPart2), fromId);
            var url = string.Format(AirSetting.UrlPushToDevice, urlPost, WebHelper.ShareInstance.UrlEncode(pushKey), getPubToken(pushKey), _cntPCType, AirHelper.Biz_Device_Type,
                ((int)HtEncryptionType.Encryption).ToString(), intExpire, mSessionToken, dev != null ? dev.PubKeyMd5 : "", WebHelper.ShareInstance.UrlEncode(GetAcctKey()));
            switch (ty)
            {
                case PushTypeEnum.GCM:
                    url = string.Format("{0}&gcmid={1}&fcmid={2}", url, dev?.GCMID, dev?.FCMID);
                    break;
                case PushTypeEnum.Apns:
                    url = string.Format("{0}&apnsid={1}&sendid={2}", url, dev?.ApnsToken, WebHelper.ShareInstance.UrlEncode(fcmTitle));
                    break;
            }
            return url;
        }

        /// <summary>
        /// Pushes a message to the account's own channel through the server (a GET whose query
        /// holds the encrypted envelope); up to three tries, errcode 65538 knocks this PC out.
        /// </summary>
        private bool sendToServer(string accountId, JObject body, string pushType, int intExpire, string token, string sendId)
        {
            try
            {
                var root = new JObject
                {
                    { "from", _cntPCType },
                    { "account_id", mUser?.AccountId },
                    { "ptype", pushType },
                    { "ver", Common.GetSoftVersion(true) },
                    { "bid", DateTimeHelper.CurrentUnixMilliseconds },
                    { "body", AirHelper.GetEncryptString(body.ToString(Formatting.None)) },
                    { "etype", ((int)HtEncryptionType.Encryption).ToString() },
                };
                string urlPost = string.Format(AirSetting.UrlPushToDevice, AirSetting.UrlPostNoPrivate(accountId), AirConfig.ShareInstance.AppType, accountId, "",
                    WebHelper.ShareInstance.UrlEncode(root.ToString(Formatting.None)), intExpire, getPubToken(accountId), token);
                if (sendId.IsNotEmpty())
                {
                    urlPost = string.Format("{0}&sendid={1}", urlPost, WebHelper.ShareInstance.UrlEncode(sendId));
                }
                int errcode = 0;
                for (int i = 0; i < 3; i++)
                {
                    string content = WebHelper.ShareInstance.GetString(urlPost, LAN_DATA_TIMEOUT).ToString();
                    Log.Information("AirSocket.sendToServer -> {0}", content);
                    if (isPostSuccess(content, out errcode, "sendToServer"))
                    {
                        return true;
                    }
                    if (errcode == TOKEN_OVERDUE)
                    {
                        OnCallbackForKnockout(null);
                        return false;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.sendToServer");
            }
            return false;
        }

        private bool isPostSuccess(string content, string order)
        {
            int errcode;
            return isPostSuccess(content, out errcode, order);
        }

        /// <summary>
        /// A push server reply succeeds with errcode 0. The code is -10000 for an empty or
        /// unparsable reply and -30000 for one without errcode.
        /// </summary>
        private bool isPostSuccess(string content, out int errcode, string order)
        {
            bool ret = false;
            errcode = -1;
            try
            {
                Log.Debug("AirSocket.isPostSuccess -> {0}: {1}", order, content);
                JsonObject json = JsonParser.ParseString(content);
                if (string.IsNullOrEmpty(content) || json == null)
                {
                    errcode = -10000;
                    return ret;
                }
                ret = json.ContainsKey("errcode") && json.GetInt("errcode") == 0;
                errcode = json.ContainsKey("errcode") ? json.GetInt("errcode") : -30000;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.isPostSuccess");
            }
            return ret;
        }

        #endregion

        #region 通知

        public void ShowNextAlert(object alert)
        {
            OnCallBack(AirMsgType.ShowAlert, alert);
        }

        /// <summary>
        /// A notification of the program itself about a device; action runs when it is clicked.
        /// </summary>
        public void CreateCustomNotify(AirDevice dev, string content, Action action = null)
        {
            CreateCustomNotify(dev, content, Common.GetApplicationName(), action);
        }

        public void CreateCustomNotify(AirDevice dev, string content, string appName)
        {
            CreateCustomNotify(dev, content, appName, null);
        }

        private void CreateCustomNotify(AirDevice dev, string content, string appName, Action action)
        {
            var notify = new AirNotify
            {
                ApkID = AirHelper.GarroVikSku,
                Title = appName,
                Content = content ?? string.Empty,
                Date = DateTime.Now,
                AppInfo = new AppInfo { Name = appName },
                NotifyType = AirNotifyType.Custom,
                Device = dev,
                Action = action,
            };
            notify.Identifier = notify.PID = AirCommon.CreatePid();
            OnCallBack(AirMsgType.SocketNotify, notify, dev);
        }

        private string getNotifyUrl(string format, AirNotify notify, string value = "")
        {
            return string.Format(format, mDeviceID, (notify?.SbnKey ?? string.Empty).ToUrlEncode(), value);
        }

        private static bool isPhoneResultSuccess(ExecuteResult result, AirDevice dev)
        {
            return result.Code == 1 && result.ToString().GetJsonContent(dev).GetIntFromJson("result") == 1;
        }

        /// <summary>
        /// Runs the action of a phone notification (the key of its button, already URL-encoded) on
        /// the phone.
        /// </summary>
        public void ClickActionThread(AirDevice dev, AirNotify notify, string actionKey)
        {
            ThreadManager.ShareInstance.Start("AirSocket.ClickActionThread", () =>
            {
                GetDataFromPhone(dev, getNotifyUrl(AirPhoneInterface.URL_NOTIFY_ACTION_SINGLE, notify, actionKey), true, false, "ClickActionThread");
            });
        }

        /// <summary>
        /// Opens a phone notification on the phone, as a click on it there would.
        /// </summary>
        public void OpenNotificationThread(AirDevice dev, AirNotify notify)
        {
            ThreadManager.ShareInstance.Start("AirSocket.OpenNotificationThread", () =>
            {
                GetDataFromPhone(dev, getNotifyUrl(AirPhoneInterface.URL_NOTIFY_CLICK_SINGLE, notify), true, false, "OpenNotificationThread");
            });
        }

        /// <summary>
        /// Clears a phone notification on the phone and removes it from the device's list here.
        /// </summary>
        public void ClearSingleNotificationThread(AirDevice dev, AirNotify notify)
        {
            dev?.Notifys.Remove(notify);
            ThreadManager.ShareInstance.Start("AirSocket.ClearSingleNotificationThread", () =>
            {
                GetDataFromPhone(dev, getNotifyUrl(AirPhoneInterface.URL_NOTIFY_CLEAR_SINGLE, notify), true, false, "ClearSingleNotificationThread");
            });
        }

        /// <summary>
        /// Sends a quick reply to a phone notification; true when the phone reports result 1.
        /// </summary>
        public bool ClickReply(AirDevice dev, AirNotify notify, string text)
        {
            var result = GetDataFromPhone(dev, getNotifyUrl(AirPhoneInterface.URL_NOTIFY_QUICK_REPLY, notify, (text ?? string.Empty).ToUrlEncode()), true, false, "ClickReply");
            return isPhoneResultSuccess(result, dev);
        }

        /// <summary>
        /// Downloads the icon of an app (by its package id) from the icon server to imgFile;
        /// callBack runs afterwards whether or not a file came.
        /// </summary>
        public void DownloadAppIcon(string apkId, string imgFile, EventHandler callBack)
        {
            try
            {
                if (apkId.IsNotEmpty() && imgFile.IsNotEmpty())
                {
                    WebHelper.ShareInstance.DownloadFileForSync(string.Format(AirSetting.UrlAppIcon, WebHelper.ShareInstance.UrlEncode(apkId)), imgFile);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.DownloadAppIcon");
            }
            finally
            {
                callBack?.Invoke(this, EventArgs.Empty);
            }
        }

        public void DownloadAppIcon(AirNotify notify, string imgFile, EventHandler callBack)
        {
            DownloadAppIcon(notify?.ApkID, imgFile, callBack);
        }

        #endregion

        #region 好友

        /// <summary>
        /// The request and nickname token are sent encrypted. On result 1 the returned data fills
        /// the friend. Any other result is stored as ErrorCode together with the mail, and
        /// NotGarroVikUser still counts as valid.
        /// </summary>
        public AirFriend AddFriend(string fId, string fMail)
        {
            AirFriend result = new AirFriend();
            try
            {
                var request = new JObject
                {
                    { "myId", mUser?.AccountId ?? "" },
                    { "fId", fId },
                    { "fMail", fMail },
                    { "dk", DeviceID },
                    { "src", 24 },
                };
                var tokenobj = new JObject
                {
                    { "t", "friendRequest" },
                    { "ns", new JArray { mUser?.NickName } },
                };
                request.Add("fo", 1);
                request.Add("fd", tokenobj.ToString());
                string url = AirSetting.UrlFriend + string.Format("?data={0}", AirHelper.GetEncryptString(request.ToString(), AirCommon.Get_Business_Key));
                ExecuteResult execResult = WebHelper.ShareInstance.GetString(url);
                if (execResult.IsOk)
                {
                    var jRet = JsonParser.ParseString(AirHelper.GetDecryptString(execResult.ToString(), AirCommon.Get_Business_Key));
                    if (jRet != null && jRet.ContainsKey("result") && jRet.ContainsKey("data"))
                    {
                        if (jRet.GetInt("result") == 1)
                        {
                            result.Convert(jRet["data"] as JsonObject);
                        }
                        else
                        {
                            result.Mail = fMail;
                            result.ErrorCode = (AirFriendErrCode)jRet.GetInt("result");
                            if (result.ErrorCode == AirFriendErrCode.NotGarroVikUser)
                            {
                                result.IsValid = true;
                            }
                        }
                    }
                }
                else
                {
                    Log.Information("AirSocket.AddFriend -> Code={0},Message={1}", execResult.ReturnCode, execResult.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.AddFriend");
            }
            return result;
        }

        /// <summary>
        /// Accepts (1) or refuses (2) a friend request; true when the server's result is set.
        /// </summary>
        public bool ResponseOfAddFriend(string fId, int operation)
        {
            bool bRet = false;
            try
            {
                var request = new JObject
                {
                    { "myId", mUser?.AccountId ?? "" },
                    { "fId", fId },
                    { "cf", operation },
                    { "dk", DeviceID },
                    { "src", 24 },
                };
                // The notification token goes only with operation 1.
                if (operation == 1)
                {
                    var tokenobj = new JObject
                    {
                        { "t", "beFriendResponse" },
                        { "ns", new JArray { mUser?.NickName } },
                    };
                    request.Add("fo", 1);
                    request.Add("fd", tokenobj.ToString());
                }
                string url = AirSetting.UrlFriend + string.Format("?data={0}", AirHelper.GetEncryptString(request.ToString(), AirCommon.Get_Business_Key));
                ExecuteResult execResult = WebHelper.ShareInstance.GetString(url);
                if (execResult.IsOk)
                {
                    var jRet = JsonParser.ParseString(AirHelper.GetDecryptString(execResult.ToString(), AirCommon.Get_Business_Key));
                    bRet = jRet != null && jRet.GetBool("result");
                }
                else
                {
                    Log.Information("AirSocket.ResponseOfAddFriend -> Code={0},Message={1}", execResult.ReturnCode, execResult.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.ResponseOfAddFriend");
            }
            return bRet;
        }

        /// <summary>
        /// Runs the response on a worker thread. The callback, if given, is invoked on that thread.
        /// </summary>
        public void ResponseOfAddFriendThread(string fid, int operation, EventHandler<BooleanEventArgs> callback)
        {
            ThreadManager.ShareInstance.Start("ResponseOfAddFriendThread", () =>
            {
                bool result = ResponseOfAddFriend(fid, operation);
                callback?.Invoke(this, new BooleanEventArgs(result));
            });
        }

        /// <summary>
        /// The notice shown when answering a friend request failed.
        /// </summary>
        public AirNotify CreateFriendResultOfFail(AirFriend friend)
        {
            string name = friend == null ? "" : (friend.NickName.IsEmpty() ? friend.Mail : friend.NickName);
            var notify = new AirNotify
            {
                ApkID = AirHelper.GarroVikSku,
                Title = name,
                Content = "Transfer_Friend_Add_Fail".LocalString(),
                Date = DateTime.Now,
                AppInfo = new AppInfo { Name = Common.GetApplicationName() },
                NotifyType = AirNotifyType.FriendResult,
                Device = friend,
            };
            notify.Identifier = notify.PID = AirCommon.CreatePid();
            return notify;
        }

        #endregion
    }
}
