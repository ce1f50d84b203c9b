/*
 * Runs the account login on a background thread and turns the result into a single state change or
 * a series of message callbacks. It also refreshes upload tokens on a throttle, signs a device
 * out, and sends text and feedback pushes to devices or friends. It refreshes device status too.
 * `Login` starts `LoginProc` under the `Login_Biz` thread name. `LoginProc` calls the user-center
 * login, maps every failure code to an `AirMsgType` through `OnMsgCallBack`, and checks the
 * returned account. Only then does it store `BizUser`, `RSUser`, the session token and device
 * identifiers and set `SocketState` to `Connected`. Token refresh, sign-out and sending all read
 * state shared through `TokenManager`, `AirConfig.Shares` and the stored business user.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocket4Net;
using SuperSocket.ClientEngine;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Threading.Tasks;
using Foundation;
using Serilog;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        #region Public Methods

        #region Login
        /// <summary>
        /// Runs on the login thread started by `Login`. Failures are reported through
        /// `OnMsgCallBack` with a `LoginEventArgs` code in the -1100000, -1120000 or -1130000
        /// range. The method returns early on each hard failure. The status switch further down can
        /// fire a callback and still let the flow go on to the success path.
        /// </summary>
        private void LoginProc(string acct, string pwd, string utoken, bool useToken, string validCode = "", LoginValidTypeEnum validType = LoginValidTypeEnum.VerificationCode, string acctId = "")
        {
            try
            {
                ExecuteResult loginrst = ExecuteResult.Empty;
                JsonObject jsonObj = null;
                string jsonStr = string.Empty;
                string reqStr = string.Empty;
                bool isautoChanel = Common.IsAutoChannel;
                UserLoginStatusEnum status = UserLoginStatusEnum.LoginFailed;
                LoginEventArgs args = null;
                // The state is reset to `None` before the request. It becomes `Connected` only at
                // the very end, after a non-empty session token has been stored, so every early
                // return leaves it at `None`.
                SocketState = GarroVikStateEnum.None;
                _swLogin = new Stopwatch();
                _swLogin.Start();
                // The saved token goes to the server only when `useToken` is set. Otherwise an
                // empty token is sent, and the account and password are used with the optional
                // validation code.
                loginrst = AirHelper.UCenterLogin(acct, pwd, useToken ? utoken : "", validCode, validType, acctId);
                _swLogin.Stop();
                Log.Debug("Login BizLogin Use Time " + _swLogin.Elapsed);
                if (loginrst.NoError)
                {
                    // The JSON comes from three places in turn: the result's own `JsonObject`,
                    // then the `Value` converted when it already is a `JsonObject`, and finally
                    // the `Value` text parsed as JSON.
                    jsonObj = loginrst.JsonObject ?? (loginrst.Value.IsEqualOrSubclassOf<JsonObject>() ? loginrst.Value?.ToObject<JsonObject>() : JsonParser.ParseString(loginrst.Value?.ToString()));
                    // The top-level code is checked here only when the result reports `Step` 1.
                    // For any other step a non-success code does not stop the flow, and the
                    // response goes on to the `AirSignIn` conversion below.
                    if (jsonObj != null && loginrst.Step == 1)
                    {
                        status = (UserLoginStatusEnum)jsonObj.GetInt(CommonKeys.code);
                        if (status != UserLoginStatusEnum.Success)
                        {
                            int statusCode = (int)(status == UserLoginStatusEnum.ServicesError ? UserLoginStatusEnum.ServicesError : status);
                            // The code becomes -1130000 minus the status's absolute value. For
                            // example, status 5 gives -1130000 + (-5) = -1130005, and status -3
                            // gives -1130003.
                            args = new LoginEventArgs(-1130000 + (statusCode < 0 ? statusCode : -statusCode), loginrst.Message ?? "", jsonObj);
                            switch (status)
                            {
                                case UserLoginStatusEnum.RS_ChannelTakeup:
                                    OnMsgCallBack(AirMsgType.RSChannelTakeup, args);
                                    break;
                                case UserLoginStatusEnum.RS_SeatsBeyond:
                                    OnMsgCallBack(AirMsgType.RSSeatsBeyond, args);
                                    break;
                                case UserLoginStatusEnum.RS_OtherError:
                                    OnMsgCallBack(AirMsgType.RSOtherError, args);
                                    break;
                                case UserLoginStatusEnum.ParameterError:
                                    OnMsgCallBack(AirMsgType.UserLoginParameterError, args);
                                    break;
                                case UserLoginStatusEnum.LoginAccountDoesnotExist:
                                    OnMsgCallBack(AirMsgType.UserLoginAccountDoesnotExist, args);
                                    break;
                                case UserLoginStatusEnum.LoginCreateTokenFail:
                                    OnMsgCallBack(AirMsgType.UserLoginCreateTokenFail, args);
                                    break;
                                case UserLoginStatusEnum.LoginTokenInvalid:
                                    OnMsgCallBack(AirMsgType.UserLoginTokenInvalid, args);
                                    break;
                                case UserLoginStatusEnum.LoginFailedCountNimiety:
                                    OnMsgCallBack(AirMsgType.UserLoginFailedCountNimiety, args);
                                    break;
                                case UserLoginStatusEnum.LoginMaintenance:
                                    OnMsgCallBack(AirMsgType.UserLoginMaintenance, args);
                                    break;
                                case UserLoginStatusEnum.LoginVersionIsLow:
                                    OnMsgCallBack(AirMsgType.UserLoginVersionIsLow, args);
                                    break;
                                case UserLoginStatusEnum.ServicesError:
                                    OnMsgCallBack(AirMsgType.ServicesError, args);
                                    break;
                                default:
                                    OnMsgCallBack(AirMsgType.UserLoginFailed, args);
                                    break;
                            }
                            // Any non-success status at step 1 ends the login here, after exactly
                            // one callback from the switch above.
                            return;
                        }
                    }
                }
                else
                {
                    // Scans every `NetworkErrorEnum` value for one equal to the error code. This
                    // decides whether the caller is told about a network error or a generic login
                    // failure.
                    bool netWrokErr = false;
                    int netErrCode = loginrst.ErrorCode.Value;
                    foreach (var e in Enum.GetValues(typeof(NetworkErrorEnum)))
                    {
                        if (netErrCode == (int)e)
                        {
                            netWrokErr = true;
                            break;
                        }
                    }
                    // The raw error code is added to -1130000 unchanged, unlike the status codes
                    // above, which are always made negative first.
                    args = new LoginEventArgs(-1130000 + netErrCode, "", null);
                    if (netWrokErr)
                    {
                        OnMsgCallBack(AirMsgType.UserLoginNetworkError, args);
                    }
                    else
                    {
                        OnMsgCallBack(AirMsgType.UserLoginFailed, args);
                    }
                    return;
                }
                // This point is reached only when the request succeeded but no JSON could be
                // obtained. If neither the Biz token nor the RS token is valid, the case is
                // reported as not an enterprise account with code -1130000 - 0x0E = -1130014.
                // Otherwise it is a plain login failure.
                if (jsonObj == null)
                {
                    Log.Information("jsonObj is null[Loigin failed]");
                    AirMsgType msgType = AirMsgType.Unknown;
                    int code = -1130000;
                    if (!TokenManager.Biz.IsValid && !TokenManager.RS.IsValid)
                    {
                        msgType = AirMsgType.IsNotEnterpriseAccount;
                        code -= 0x0E;
                    }
                    else
                    {
                        msgType = AirMsgType.UserLoginFailed;
                    }
                    args = new LoginEventArgs(code, "Bad Json", null);
                    OnMsgCallBack(msgType, args);
                    return;
                }
                // The serialized JSON is kept as the fallback message for the status callback when
                // the sign-in has no message of its own.
                jsonStr = JsonParser.SaveString(jsonObj);
                var signIn = AirSignIn.Convert(jsonObj, true, false);

                if (signIn == null)
                {
                    Log.Information("signIn is null");
                    args = new LoginEventArgs(-1100000, "bad Json", null);
                    OnMsgCallBack(AirMsgType.UserLoginFailed, args);
                    return;
                }

                #region check code
                AirUser usr = signIn.BizUser;
                AirRSUser rsUser = signIn.RSUser;

                // The account check is skipped when the response carries no account. Otherwise the
                // returned account must match `mAcct`, compared after trimming and ignoring case.
                // `mAcct` is set by `Login` on every call, so the latest value is used. On a
                // mismatch, code -1120003 is reported with the rebuilt login request as the
                // message.
                if (usr != null && !usr.Account.IsEmpty() && string.Compare(usr.Account.Trim(), mAcct.Trim(), true) != 0)
                {
                    reqStr = AirHelper.GetLoginReq(mAcct, mPwd, validCode, validType);
                    args = new LoginEventArgs(-1120003, reqStr, jsonObj);
                    OnMsgCallBack(AirMsgType.UserAccountDoesNotMatch, args);
                    return;
                }

                // A valid RS user overrides any non-success business status. The login is then
                // treated as successful from the RS side.
                status = (UserLoginStatusEnum)(signIn.Code);
                if (status != UserLoginStatusEnum.Success && rsUser.IsValid())
                {
                    status = UserLoginStatusEnum.Success;
                }
                // Same sign rule as above, but from base -1100000. For example, status 7 gives
                // -1100007, and status -2 gives -1100002.
                args = new LoginEventArgs(-1100000 + ((int)status > 0 ? -1 * (int)status : (int)status), signIn.Msg ?? jsonStr, jsonObj);
                // The listed cases only raise a callback and do not return. Whether login goes on
                // is decided afterwards by `AllowsLogin` and the RS login status. `Success` and
                // the device-limit, disabled-user and overdue statuses raise nothing here, because
                // they are handled or allowed further down.
                switch (status)
                {
                    case UserLoginStatusEnum.LoginAccountDoesnotExist:
                        OnMsgCallBack(AirMsgType.UserLoginAccountDoesnotExist, args);
                        break;
                    case UserLoginStatusEnum.LoginTokenInvalid:
                    case UserLoginStatusEnum.TokenInvalid:
                    case UserLoginStatusEnum.TokenExpired:
                        OnMsgCallBack(AirMsgType.UserLoginTokenInvalid, args);
                        break;
                    case UserLoginStatusEnum.InvalidStandbyCode:
                        OnMsgCallBack(AirMsgType.InvalidStandbyCode, args);
                        break;
                    case UserLoginStatusEnum.LoginFailedCountNimiety:
                        OnMsgCallBack(AirMsgType.UserLoginFailedCountNimiety, args);
                        break;
                    case UserLoginStatusEnum.LoginMaintenance:
                        OnMsgCallBack(AirMsgType.UserLoginMaintenance, args);
                        break;
                    case UserLoginStatusEnum.LoginVersionIsLow:
                        OnMsgCallBack(AirMsgType.UserLoginVersionIsLow, args);
                        break;
                    case UserLoginStatusEnum.ServicesError:
                        OnMsgCallBack(AirMsgType.ServicesError, args);
                        break;
                    case UserLoginStatusEnum.LoginFailed:
                        OnMsgCallBack(AirMsgType.UserLoginFailed, args);
                        break;
                    case UserLoginStatusEnum.UnsupportTwoStepAuth:
                        OnMsgCallBack(AirMsgType.UnsupportTwoStepAuth, args);
                        break;
                    case UserLoginStatusEnum.IsNotEnterpriseAccount:
                        OnMsgCallBack(AirMsgType.IsNotEnterpriseAccount, args);
                        break;
                    case UserLoginStatusEnum.Observerexpired:
                        OnMsgCallBack(AirMsgType.Observerexpired, args);
                        break;
                    case UserLoginStatusEnum.Observerunavailable:
                        OnMsgCallBack(AirMsgType.Observerunavailable, args);
                        break;
                    case UserLoginStatusEnum.RS_UserDisabled:
                        OnMsgCallBack(AirMsgType.RSUserDisabled, args);
                        break;
                    case UserLoginStatusEnum.NeedTwoStepValid:
                        OnMsgCallBack(AirMsgType.NeedTwoStepValid, args);
                        break;
                    case UserLoginStatusEnum.ValidateCodeFail:
                        OnMsgCallBack(AirMsgType.ValidateCodeFail, args);
                        break;
                    case UserLoginStatusEnum.NeedInputCodeValid:
                        OnMsgCallBack(AirMsgType.NeedInputCodeValid, args);
                        break;
                    case UserLoginStatusEnum.UserBeyondDevices:
                    case UserLoginStatusEnum.DisableAdminUser:
                    case UserLoginStatusEnum.DisableCommonUser:
                    case UserLoginStatusEnum.AccountOverdue:
                    case UserLoginStatusEnum.Success:
                        break;
                    default:
                        args.Code = -1100000 + (int)(status) > 0 ? -1 * (int)(status) : (int)(status);
                        // Any status not named above is reported as a returned error code.
                        OnMsgCallBack(AirMsgType.UserLoginReturnErrorCode, args);
                        break;
                }
                #endregion
                // Stops silently, after the callback above, when the sign-in does not allow login
                // and the RS user did not log in successfully either.
                if (!signIn.AllowsLogin && rsUser.LoginStatus != UserLoginStatusEnum.Success)
                {
                    return;
                }
                if (usr == null)
                {
                    args = new LoginEventArgs(-1100000, "bad Json", null);
                    OnMsgCallBack(AirMsgType.UserLoginFailed, args);
                    return;
                }
                // A device-binding limit only blocks here when the Biz token is the only valid
                // one. The caller gets code -1120006 with an alert payload describing the limit.
                if (!TokenManager.RS.IsValid
                    && TokenManager.Biz.IsValid
                    && usr.LoginStatus == UserLoginStatusEnum.UserBeyondDevices)
                {
                    args = new LoginEventArgs(-1120006, "You reach the maximum number of device binding.", GetBindLimitInfo(true, usr.UserRole == UserRoleTypeEnum.PrimaryAccount, signIn));
                    OnMsgCallBack(AirMsgType.ServicesError, args);
                    return;
                }
                // When only the RS token is valid and the RS seat has been preempted, login stops
                // with code -1120005 and a preempted-seat alert.
                if (!TokenManager.Biz.IsValid
                      && TokenManager.RS.IsValid
                      && rsUser.Status == RSUserStatusEnum.Preempted)
                {
                    args = new LoginEventArgs(-1120005, "Seats is preempted", GetRSPreemptedInfo(signIn));
                    OnMsgCallBack(AirMsgType.ServicesError, args);
                    return;
                }

                // The Biz token is preferred as the main token, and the RS token is used only when
                // the Biz token is not valid. Later sends read this main token.
                AirConfig.Shares.MainToken = TokenManager.Biz.IsValid ? TokenManager.Biz : TokenManager.RS;
                BizUser = signIn.BizUser;
                RSUser = signIn.RSUser;
                m_sessionToken = BizUser.SessionToken;
                m_deviceName = BizUser.DeviceID;
                m_uuidDeviceName = BizUser.Unique_Id;
                // An empty session token stops the login with a `GetSession` error, leaving
                // `SocketState` at `None` even though the users have already been stored.
                if (m_sessionToken.IsEmpty())
                {
                    Log.Information("sessionToken is empty");
                    OnMsgCallBack(AirErrorCode.GetSession, "session is empty", m_sessionToken);
                    return;
                }
                SocketState = GarroVikStateEnum.Connected;
                OnMsgCallBack(AirMsgType.UserLoginSuccess);
            }
            catch (ThreadAbortException)
            {
                //Thread aborted.
            }
            catch (Exception e)
            {
                // Any other exception is reported as code -1120002 with the exception text. A
                // `ThreadAbortException`, raised when `AbortLoginThread` stops the thread, is
                // swallowed with no callback.
                LoginEventArgs args = new LoginEventArgs(-1120002, e.ToString(), null);
                OnMsgCallBack(AirMsgType.UserLoginReturnErrorCode, args);
                Log.Warning(e, "Login Exception!");
            }
        }

        /// <summary>
        /// Builds the alert payload sent with the device-limit error, shaped as alert → {title,
        /// msg, btns: [{txt: OK}]}. `LoginProc` always passes `true` for `isIOS`. In that branch
        /// the title is the app name and the message is the two- or three-device text, chosen by
        /// whether the user is the primary account. The other branch joins the peer-limit text with
        /// the Android device text.
        /// </summary>
        private JsonObject GetBindLimitInfo(bool isIOS, bool primaryAccount, AirSignIn signIn)
        {
            string platform = "";
            string msg = "";
            if (isIOS)
            {
                if (primaryAccount)
                {
                    platform = ResourceStringKey.iOS_3_Devices_binded_Title.LocalBString(true);
                }
                else
                {
                    platform = ResourceStringKey.iOS_2_Devices_binded_Title.LocalBString(true);
                }
                msg = Common.App_Name;
            }
            else
            {
                msg = ResourceStringKey.Remote_Support_Title;
                if (primaryAccount)
                {
                    platform = ResourceStringKey.Remote_Support_Join_Fail_Peer_More_Than_Max.LocalString(true) + ResourceStringKey.Android_3_Devices_binded_Title.LocalString(true);
                }
                else
                {
                    platform = ResourceStringKey.Remote_Support_Join_Fail_Peer_More_Than_Max.LocalString(true) + ResourceStringKey.Android_2_Devices_binded_Title.LocalString(true);
                }
            }
            JsonArray arr = new JsonArray();
            JsonObject okBtn = new JsonObject
            {
                { CommonKeys.txt, ResourceStringKey.Common_OK }
            };
            arr.Add(okBtn);
            JsonObject args = new JsonObject
            {
                {CommonKeys.title,msg },
                { CommonKeys.msg, platform },
                { CommonKeys.btns, arr }
            };

            JsonObject json = new JsonObject();
            json.Add(CommonKeys.alert, args);
            return json;
        }

        /// <summary>
        /// Builds the same alert shape for a preempted RS seat, with an empty title. The message is
        /// the peer-limit text followed by the three-device text for an owner or the two-device
        /// text otherwise. A space is put between the two parts only when the UI language does not
        /// contain the Chinese language key.
        /// </summary>
        private JsonObject GetRSPreemptedInfo(AirSignIn signIn)
        {
            string msg = "";
            msg = ResourceStringKey.Remote_Support_Join_Fail_Peer_More_Than_Max.LocalBString(true);
            if (AirConfig.Shares.CurrentUILanguage.ContainsEx(ResourceStringKey.Common_Language_ZH_CN))
            {
                msg += "";
            }
            else
            {
                msg += " ";
            }
            if (signIn.RSUser.RoleType == RSUserRoleTypeEnum.Owner)
            {
                msg += ResourceStringKey.Android_3_Devices_binded_Title.LocalBString(true);
            }
            else
            {
                msg += ResourceStringKey.Android_2_Devices_binded_Title.LocalBString(true);
            }
            JsonArray arr = new JsonArray();
            JsonObject okBtn = new JsonObject
            {
                { CommonKeys.txt, ResourceStringKey.Common_OK }
            };
            arr.Add(okBtn);
            JsonObject args = new JsonObject
            {
                {CommonKeys.title,"" },
                { CommonKeys.msg, msg },
                { CommonKeys.btns, arr }
            };
            JsonObject json = new JsonObject();
            json.Add(CommonKeys.alert, args);
            return json;
        }
        #endregion


        #region RefreshUToken
        /// <summary>
        /// Refreshes the upload token for a mode type, or the Biz token when the mode type is
        /// empty. It returns `true` only when the server answers with success and the data has been
        /// parsed into the token and saved to settings. Access-denied and missing-device answers go
        /// to the token-knockout callback, and a missing account goes to the RS account callback.
        /// </summary>
        public bool RefreshUToken(string mode_Type = "", bool refreshToke = false, string fromModule = "")
        {
            bool result = false;
            TokenInfo tokenInfo = mode_Type.IsEmpty() ? TokenManager.Biz : TokenManager.Item(mode_Type);
            // Unless a refresh is forced, a refresh within 30 seconds of the last one is skipped
            // and reported as success. For example, a last refresh at second 1000 and a call at
            // second 1020 return `true` with no request.
            if (!refreshToke && DateTimeHelper.CurrentUnixSeconds - tokenInfo.LastRefreshTime <= 30)
            {
                return true;
            }
            // The per-token lock keeps concurrent refreshes of the same token in order. The
            // timestamp is set before the request, so a failed attempt also starts the 30-second
            // window.
            lock (tokenInfo.Locker)
            {
                tokenInfo.LastRefreshTime = DateTimeHelper.CurrentUnixSeconds;
                // The refresh URL template receives the refresh token, the mode type and the
                // account ID as format arguments 0, 1 and 2.
                string url = string.Format(tokenInfo.RereshTokenUrl,
                    tokenInfo.RefreshToken, tokenInfo.Mode_Type, AirConfig.Shares.AccountID);
                ExecuteResult rst = WebHelper.Shares.GetStringWithoutJToken(url,
                    LAN_DATA_TIMEOUT,
                    session: "",
                    account: AirConfig.Shares.AccountID,
                    local: false);
                Log.Debug("Refresh Upload Token ret", tokenInfo.Mode_Type, rst.ToString(), url, fromModule);
                if (rst.NoError)
                {
                    JsonObject json = rst.JsonObject ?? JsonParser.ParseString(rst.ToString());
                    switch (json.GetCodeValue())
                    {
                        case AirCommonReturnCode.AccessDenied:
                            OnCallbackForJTokenKnockout();
                            break;
                        case AirCommonReturnCode.Success:
                            json = json.GetDataObject();
                            if (json != null)
                            {
                                tokenInfo.Parse(json);
                                AirConfig.Shares.SaveSetting(false);
                                result = true;
                            }
                            break;
                        case AirCommonReturnCode.DeviceIDNotExsist:
                        case AirCommonReturnCode.UserDeviceNotExists:
                            OnCallbackForJTokenKnockout();
                            break;
                        case AirCommonReturnCode.AccountNotExist:
                            OnCallbackForRSAccountNotExist();
                            break;
                        default:
                            break;
                    }
                }
            }
            return result;
        }
        #endregion

        #region Connect Server
        /// <summary>
        /// `mAcct` and `mPwd` are overwritten even when this call is dropped. Only one login thread
        /// runs at a time, and a call made while one is alive starts nothing.
        /// </summary>
        public void Login(string acct, string pwd, string utoken, bool useToken, string validCode = "", LoginValidTypeEnum validType = LoginValidTypeEnum.VerificationCode, string acctId = "")
        {
            mAcct = acct;
            mPwd = pwd;
            if (ThreadManager.Shares.IsAlive(ThreadName.Login_Biz))
            {
                return;
            }
            ThreadManager.Shares.Add(ThreadName.Login_Biz, () => LoginProc(acct, pwd, utoken, useToken, validCode, validType, acctId));
        }

        /// <summary>
        /// Aborting the login thread raises a `ThreadAbortException` inside `LoginProc`, which ends
        /// the thread without any callback.
        /// </summary>
        void AbortLoginThread()
        {
            ThreadManager.Shares.Abort(ThreadName.Login_Biz, "logout");
        }
        #endregion

        #region LoadMsgLoop
        /// <summary>
        /// 从MQTT Broker Server中获取离线消息
        /// </summary>
        void LoadMsgLoop(string userId, string deviceId, string sessionToken, string jToken, int connectedCount)
        {
            // Runs under the `LoadMsg_Biz` thread name with two delegates. The second one fetches
            // the push channel again when the last fetch is more than five minutes (300000 ms) old
            // or no channel is held yet.
            ThreadManager.Shares.Start(ThreadName.LoadMsg_Biz,
                () =>
                {
                    #region init getmsg package


                    JObject lastChannel = null;

                    #endregion
                },
                () =>
                {
                    if (DateTimeHelper.CurrentUnixMilliseconds - LastGetChannelTime > 5 * 60 * 1000 || bizChannel == null)
                    {
                        try
                        {
                            Channel = AirChannel.Get(false);
                            // The fetch time is stamped only after `AirChannel.Get` returns. If
                            // that call throws, the time stays unchanged and the age test still
                            // passes on a later run.
                            LastGetChannelTime = DateTimeHelper.CurrentUnixMilliseconds;
                            bizChannel = Channel.GetChannel(AirChannel.AirChannelTypeEnum.PUSH);
                        }
                        catch
                        {
                            Log.Error("LoadMsgLoop", "Get channel failed");
                            return;
                        }
                    }
                });
        }

        /// <summary>
        /// Stops remote listening first, then tells the server about the sign-out. The push binding
        /// is removed only when both the user ID and the session token are present. The state
        /// becomes `SignOut` only if the connection count still equals the one captured by the
        /// caller, so a sign-out for an earlier connection leaves a newer connection's state alone.
        /// </summary>
        void SignOut(string userId, string deviceId, string sessionToken, string jToken, int connectedCount)
        {
            StopRemoteListen();
            SendSignoutRequest(userId, deviceId);
            if (userId.IsNotEmpty() && sessionToken.IsNotEmpty())
            {
                PushUnbindToDevice(userId, deviceId, sessionToken, jToken);
            }
            if (CurrentConnectedCount == connectedCount)
            {
                SocketState = GarroVikStateEnum.SignOut;
            }
        }

        /// <summary>
        /// The account ID, device ID and device type are serialized as compact JSON, encrypted with
        /// the business key and placed into the sign-out URL. The response is only logged.
        /// </summary>
        void SendSignoutRequest(string biz_userid, string biz_deviceid)
        {
            JObject json = new JObject();
            json.Add(CommonKeys.accountid, biz_userid);
            json.Add(CommonKeys.device_id, biz_deviceid);
            json.Add(CommonKeys.devicetype, AirHelper.Biz_Device_Type);
            string encryptStr = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
            string url = string.Format(AirSetting.UrlSignout, encryptStr);
            ExecuteResult rst = WebHelper.Shares.GetString(url);
            Log.Debug("ws signout res", rst.ToString());
        }
        #endregion
        #endregion

        #region Send/Receive Msg Methods

        /// <summary>
        /// The task is marked `Completed` and reported before anything is sent. If the send fails
        /// or throws, it is marked `Failed` and reported a second time, so listeners can see
        /// `Completed` followed by `Failed`. A successful send is saved as a team message.
        /// </summary>
        public void SendText(TaskInfo task)
        {
            bool isExcetued = false;
            try
            {
                task.Status = TaskStatusEnum.Completed;
                OnTextCallBack(task);

                JObject userinfo = new JObject();
                userinfo.Add(CommonKeys.user_id, task.Pid);
                userinfo.Add(CommonKeys.device_type, CommonKeys.mac);//电脑端定为mac，不区分具体系统
                userinfo.Add(CommonKeys.content, task.Body);
                userinfo.Add(CommonKeys.accountid, m_bizUser.AccountId);
                userinfo.Add(CommonKeys.biz_devicetype, AirHelper.Biz_Device_Type);
                userinfo.Add(CommonKeys.transfer_from, (int)task.TransferFrom);
                userinfo.Add(CommonKeys.nickname, m_bizUser.NickName);

                JObject extraInfo = new JObject();
                extraInfo.Add(CommonKeys.type, CommonKeys.text_start);

                string extraData = extraInfo.ToString();

                if (task.TransferFrom == AirTransferFrom.Friend)
                {
                    // Friend transfers expect `task.Device` to be an `AirFriend`. A failed cast
                    // lands in the catch below and ends as `Failed`. The value 604800 passed here
                    // is seven times the 86400 used for devices.
                    isExcetued = SendFriendData(((AirFriend)task.Device).FriendID, userinfo, CommonKeys.file_chat, 604800, AirConfig.Shares.MainToken.Token, extraData);
                }
                else
                {
                    // For device targets a file-notify filter is added for this device and body
                    // before sending. iOS devices go through the APNs path with the extra data,
                    // and other devices use the plain device send without it.
                    AirConfig.Shares.AddFileNotifyFilter(task.Device.DeviceID, task.Body);
                    if (task.Device.DeviceType == AirDeviceType.iOS)
                    {
                        isExcetued = SendDataToDeviceIOS(task.Device, userinfo, CommonKeys.file_chat, 86400, PushTypeEnum.Apns, extraData);
                    }
                    else
                    {
                        isExcetued = SendDataToDevice(task.Device, userinfo, CommonKeys.file_chat, 86400);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Msg:");
            }

            if (!isExcetued)
            {
                task.Status = TaskStatusEnum.Failed;
                OnTextCallBack(task);
            }
            else
            {
                SaveGarroVikTeamMsg(task);
            }
        }

        /// <summary>
        /// The push carries the feedback ID under `extra`, the feedback type, and the current time
        /// in milliseconds as a string.
        /// </summary>
        public void SendFeedbackPush(AirDevice device, int feedbackId)
        {
            JObject msg = new JObject();
            msg.Add(AirCommon.KEY_ID, feedbackId);
            JObject js = new JObject();
            js.Add("extra", msg);
            js.Add(CommonKeys.type, CommonKeys.feedbackdata);
            js.Add(CommonKeys.ts, DateTimeHelper.CurrentUnixMilliseconds.ToString());
            Log.Debug("Feedback Push ", js.ToString(Newtonsoft.Json.Formatting.None));
            SendPushToDevice(device, js, CommonKeys.feedback, 86400, false);
        }
        /// <summary>
        /// Queries each device's status through the global pairing channel on the `RefreshDevice`
        /// thread. Nothing is done when there is no pairing channel.
        /// </summary>
        public void RefreshDeviceInfo(List<AirDevice> devices, bool isBiz)
        {
            ThreadManager.Shares.Start(ThreadName.RefreshDevice, () =>
            {
                var channel = Global.PairingChannel;
                if (channel == null) { return; }
                foreach (var dev in devices)
                {
                    ExecuteResult ret = channel.GetDeviceStatus(dev.DeviceID, isBiz);
                    dev.StatusUpdate(ret.Value);
                    Log.Debug("Event.RefreshDeviceInfo", dev.Name + ": " + dev.ConnectStatus);
                }
            });
        }
        /// <summary>
        /// The device is marked paired and connected, and its Android ID is set to its device ID,
        /// before any status query. Android devices are queried on a separate task, so the thread
        /// returns at once. That task returns without updating on an error result and calls
        /// `StatusUpdateOnException` when the query throws. Other devices are queried directly on
        /// this thread.
        /// </summary>
        public void RefreshDeviceInfo(AirDevice dev, bool setUIStatus = true)
        {
            ThreadManager.Shares.Start(ThreadName.RefreshDevice, () =>
            {
                ExecuteResult channel = ExecuteResult.Empty.SetValue(true);
                dev.IsPaired = true;
                dev.IsConnected = true;
                dev.AndroidID = dev.DeviceID;
                if (dev.DeviceType == AirDeviceType.Android)
                {
                    channel = Global.GetPairingChannel(Global.CurrentUser);
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {//设备网络状态
                            ExecuteResult ret = channel.GetDeviceStatus(dev.DeviceID, Global.CurrentUser.IsBiz);
                            Log.Warning("Event.RefreshDeviceInfo:GetDeviceStatus", dev.DeviceID, dev.Name, ret.ToString());
                            if (!ret.NoError)
                            {
                                return;
                            }

                            dev.StatusUpdate(ret.Value, setUIStatus);
                        }
                        catch (Exception e)
                        {
                            Log.Warning("Event.RefreshDeviceInfo:GetDeviceStatus:Exception", dev.DeviceID, dev.Name, e.ToString());
                            dev.StatusUpdateOnException();
                        }
                    });
                }
                else
                {
                    ExecuteResult ret = channel.GetDeviceStatus(dev.DeviceID, Global.CurrentUser.IsBiz);
                    dev.StatusUpdate(ret.Value);
                }
            });
        }
        #endregion

    }
}
