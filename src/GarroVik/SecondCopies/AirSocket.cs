/*
 * Holds the login session state in a lazily created singleton (`Shares`) and sends commands to
 * devices. The session state covers the business and remote-support users, the device name, the
 * session token, a socket state that counts connections, and push-message lookup tables. Commands
 * are wrapped in JSON packets carrying a pid and sent over each device's `PipeWebSocket` under one
 * shared lock. LAN linking runs in a fixed order: `LinkLan` validates the device and takes its
 * `LockLinkLAN`, then `LinkLanWithoutLocker` pings the device over http or https. After a good
 * ping it sends a checklogin request, which may be end-to-end encrypted. When the answer passes,
 * it closes the device's old pipe and opens a LAN pipe. Devices get bound to this instance through
 * the `BizUser` setter or `AddDeviceCallback`.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Net;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Threading;
using System.Timers;
using System.Net.Sockets;
using System.Text;

using WebSocket4Net;
using System.Security.Authentication;
using SuperSocket.ClientEngine;

namespace GarroVik
{
    /// <summary>
    /// 命令发送类.负责处理socket,及命令分发
    /// </summary>
    public partial class AirSocket : NSObject
    {
        #region Recv Thread
        /// <summary>
        /// Event for login results; no code in this class raises it directly.
        /// </summary>
        public event EventHandler<AirEventArgs> LoginCallBack;
        #endregion

        #region Single Instance
        public AirTpType LoginTpType = AirTpType.Account;

        /// <summary>
        /// Default request timeouts passed to `WebHelper`. The LAN value is used by
        /// `CheckPhoneVerify`; the WAN value is the fallback for `WanConnTimeout` and the timeout
        /// for devices that need access authorization.
        /// </summary>
        public const int LAN_DATA_TIMEOUT = 15;
        public const int WAN_DATA_TIMEOUT = 30;

        /// <summary>
        /// Counts how many times `SocketState` has been set to `Connected`, including repeated
        /// assignments while already connected; nothing here resets it.
        /// </summary>
        public int CurrentConnectedCount = 0;
       
        GarroVikStateEnum m_socketState;
        public GarroVikStateEnum SocketState
        {
            get
            {
                return m_socketState;
            }
            set
            {
                // Every assignment of `Connected` raises the counter, even when the state was
                // already `Connected`.
                if (value == GarroVikStateEnum.Connected)
                {
                    CurrentConnectedCount += 1;
                }
                m_socketState = value;
            }
        }

        #region New Interface
        string m_accountName = string.Empty;
        string m_UUidName = string.Empty;
        string m_deviceName = string.Empty;
        string m_uuidDeviceName = string.Empty;
        string m_sessionToken = string.Empty;
        AirUser m_bizUser = null;
        AirRSUser m_rsUser = null;
        public event EventHandler<AirEventArgs> CallBack;
        public event EventHandler TextCallback;
        WebSocket4Net.WebSocket m_RSMonitorSocket = null;
        AirPushConfig m_RSCmdSocketPushConfig = new AirPushConfig();

        private bool m_IsTimerStart = false;
        private int m_repeatCount = 0;

        //用于消息推送
        List<string> push_PidList = new List<string>();
        /// <summary>
        /// Backing stores for the push tables, created on first access through the properties
        /// below.
        /// </summary>
        Dictionary<string, System.Threading.ManualResetEvent> m_PushPidToManualResetDic;
        Dictionary<string, string> m_PushPidToMessageDic;

        /// <summary>
        /// 消息推送与pid的映射
        /// </summary>
        Dictionary<string, System.Threading.ManualResetEvent> push_PidToResultDic
        {
            get
            {
                if (m_PushPidToManualResetDic == null)
                {
                    m_PushPidToManualResetDic = new Dictionary<string, System.Threading.ManualResetEvent>();
                }
                return m_PushPidToManualResetDic;
            }
        }

        /// <summary>
        /// 消息推送与消息的映射
        /// </summary>
        Dictionary<string, string> push_PidToMessageDic
        {
            get
            {
                if (m_PushPidToMessageDic == null)
                {
                    m_PushPidToMessageDic = new Dictionary<string, string>();
                }
                return m_PushPidToMessageDic;
            }
        }

        List<AirDevice> sosDevices;

        long m_maxMsgmid = 0;
        /// <summary>
        /// Serializes all `SendCommand` calls across devices, so packets from different threads are
        /// not interleaved.
        /// </summary>
        object _lockSendObj = new object();
        private System.Timers.Timer checkTimer = null;
        /// <summary>
        /// Singleton instance and its creation lock, used by the double-checked pattern in
        /// `Shares`.
        /// </summary>
        private static AirSocket _instance = null;
        private static object _mutex = new object();
        private static bool isPing;

        private int m_pushCount;
        private Stopwatch m_pushWatch;
        private Stopwatch m_pingWatch;
        private AirPushConnectState m_pushConnectState;
        private DateTime m_lastActiveTime = DateTime.Now;
        private bool m_pushStarted;
        private int m_pushRetryCount;
        private bool m_pushReconnecting;
        private Queue<string> m_pushMessageQueue = new Queue<string>();
        private object m_pushQueueLock = new object();
        private object m_pushStateLock = new object();

        /// <summary>
        /// 单例,延迟初始化
        /// </summary>
        public static AirSocket Shares
        {
            get
            {
                // The first check skips the lock once the instance exists; the second check inside
                // the lock stops two threads that both saw null from creating two instances.
                if (_instance == null)
                {
                    lock (_mutex)
                    {
                        try
                        {
                            if (_instance == null)
                            {
                                _instance = new AirSocket();
                            }
                        }
                        catch (Exception ex)
                        {
                            // If the constructor throws, the error is logged and null is returned.
                            // A later call will try to create the instance again.
                            Log.Warning(ex, "error w/t new AirSocket");
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Lets callers test for a pid before calling `GetPushMessage`, whose dictionary indexer
        /// throws when the key is absent.
        /// </summary>
        public bool ExistsPushMessage(string key)
        {
            bool result = push_PidToMessageDic.ContainsKey(key);
            return result;
        }

        /// <summary>
        /// Returns the message once and removes it, so a second call with the same key throws
        /// unless a new message was stored.
        /// </summary>
        public string GetPushMessage(string key)
        {
            string message = push_PidToMessageDic[key];
            push_PidToMessageDic.Remove(key);
            return message;
        }

        public List<AirDevice> SOSDevices
        {
            get
            {
                if (sosDevices == null)
                {
                    sosDevices = new List<AirDevice>();
                }
                return sosDevices;
            }
        }

        /// <summary>
        /// Falls back to the configured unique device id while no UUID device name has been set.
        /// </summary>
        public string UniqueID
        {
            get
            {
                if (m_uuidDeviceName.IsEmpty())
                {
                    return AirConfig.Shares.Unique_Device_ID;
                }
                return m_uuidDeviceName;
            }
        }

        /// <summary>
        /// Reading `BizUser` creates an empty user when none exists, so this never meets a null
        /// user.
        /// </summary>
        public bool IsOnlyRemoteSupport
        {
            get
            {
                if (this.BizUser.UserType == UserTypeEnum.RemoteSupport)
                {
                    return true;
                }
                return false;
            }
        }

        public string SessionToken
        {
            get
            {
                return m_sessionToken;
            }
        }

        public string Biz_DeviceID
        {
            get
            {
                return m_deviceName;
            }
        }
        /// <summary>
        /// Uses the remote-support user's device id when it is present, otherwise the business
        /// device name.
        /// </summary>
        public string RS_Device_ID
        {
            get
            {
                if (this.m_rsUser == null || this.m_rsUser.DeviceID.IsEmpty())
                {
                    return this.m_deviceName;
                }
                return m_rsUser.DeviceID;
            }
        }
        /// <summary>
        /// Prefers the business account id, then the remote-support one, and returns an empty
        /// string when neither user exists.
        /// </summary>
        public string AccountID
        {
            get
            {
                return this.m_bizUser?.AccountId ?? this.m_rsUser?.AccountId ?? "";
            }
        }

        /// <summary>
        /// 业务账号登陆之后返回的用户结构
        /// </summary>
        public AirUser BizUser
        {
            // Never returns null; a blank `AirUser` is created on demand and kept.
            get
            {
                if (m_bizUser == null)
                {
                    m_bizUser = new AirUser();
                }
                return m_bizUser;
            }
            set
            {
                // The previous user is disposed with `true` before being replaced.
                if (m_bizUser != null)
                {
                    m_bizUser.Dispose(true);
                }
                m_bizUser = value;
                // Each device of the new user is marked alive and bound to this socket. This runs
                // under a lock on the device list so concurrent list users see a consistent set.
                if (value != null && value.Devices.Count > 0)
                {
                    lock (value.Devices)
                    {
                        value.Devices.ForEach(dev =>
                        {
                            dev.IsAlive = true;
                            dev.Socket = this;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// 远程协助账号登陆之后返回的用户结构
        /// </summary>
        public AirRSUser RSUser
        {
            // Never returns null; a blank `AirRSUser` is created on demand.
            get
            {
                if (m_rsUser == null)
                {
                    m_rsUser = new AirRSUser();
                }
                return m_rsUser;
            }
            set
            {
                if (m_rsUser != null)
                {
                    // Unlike the business user, the previous remote-support user is disposed with
                    // `false`.
                    m_rsUser.Dispose(false);
                }
                m_rsUser = value;
            }
        }





        /// <summary>
        /// Applies the same binding as the `BizUser` setter to a single device (alive flag plus
        /// socket reference); exceptions are only logged.
        /// </summary>
        public void AddDeviceCallback(AirDevice dev, string fromModule)
        {
            try
            {
                if (dev != null)
                {
                    dev.IsAlive = true;
                    dev.Socket = this;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "error w/t AddDeviceCallback");
            }
        }

        /// <summary>
        /// 检查用户流量配额
        /// </summary>
        /// <returns></returns>
        public bool CheckDataflowOvertop()
        {
            // Only valid Free accounts are checked; every other account type reports false.
            bool isOvertop = false;

            if (BizUser.IsValid() && BizUser.AccountType == AirAccountType.Free)
            {
                // Refreshes the data-flow figures before comparing. For example, total 500 and
                // used 500 gives 0, and 0 <= 0 reports overtop.
                BizUser.GetDataFlow(null);

                isOvertop = (BizUser.TotalDataFlow - BizUser.UsedDataFlow) <= 0;
            }
            Log.Information("Socket_CheckDataflowOvertop Overtop: " + isOvertop);

            return isOvertop;
        }

        public int CheckPhoneVerify()
        {
            // Stays -1 when the request fails, the response code is not 1, or there is no data
            // object; otherwise it holds the server's needbindphone value.
            int needBindPhone = -1;

            // A valid business token selects the business URL and mode type; otherwise the
            // remote-support ones are used.
            var isBiz = TokenManager.Biz.IsValid;
            var url = (isBiz ? AirSetting.UrlGetPhoneInfo : AirRSUrls.UrlGetRSPhoneInfo);
            var currentAccount = isBiz ? Shares.BizUser.AccountId : Shares.RSUser.AccountId;
            var currentType = isBiz ? TokenManager.Biz.Mode_Type : TokenManager.RS.Mode_Type;

            var json = new JObject()
            {
                { CommonKeys.accountid, Shares.AccountID ?? "" },
            };
            // The account-id JSON is encrypted with the business key and the result is formatted
            // into the URL.
            var param = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
            var result = WebHelper.Shares.GetString(string.Format(url, param), LAN_DATA_TIMEOUT, true, "", 1, true, "", true, false, currentType);
            if (result.NoError)
            {
                var jsonObj = result.JsonObject ?? JsonParser.ParseString(result.ToString()) as JsonObject;
                if (jsonObj != null && jsonObj.GetInt(CommonKeys.code) == 1)
                {
                    var datajsonObj = jsonObj.GetObject(CommonKeys.data);
                    if (datajsonObj != null)
                    {
                        needBindPhone = datajsonObj.GetInt(CommonKeys.needbindphone);
                        AirConfig.Shares.NeedPhoneVerify = (needBindPhone == 1);
                        long graceperiod = datajsonObj.GetLong(CommonKeys.graceperiod);
                        // The grace period is stored, together with its local-time conversion,
                        // only when it is positive, so a zero or missing value leaves the previous
                        // setting.
                        if (graceperiod > 0)
                        {
                            AirConfig.Shares.PhoneVerifyGracePeriodDate = graceperiod;
                            AirConfig.Shares.PhoneVerifyGracePeriodLocalDate = graceperiod.ToLocaltime();
                        }
                        long serverts = datajsonObj.GetLong(CommonKeys.servertimestamp);
                        // A timestamp of 0 is still stored; only negative values are ignored.
                        if (serverts >= 0)
                        {
                            AirSetting.ServerTimeStamp = serverts;
                        }
                    }
                }
            }
            return needBindPhone;
        }

        /// <summary>
        /// 用户单文件大小,单位byte
        /// </summary>
        public long UserMaxFileSize
        {
            get
            {
                // Premium and GarroVikTeam share the premium limit; any other account type yields
                // 0.
                switch (m_bizUser.AccountType)
                {
                    case AirAccountType.Free:
                        return m_bizUser.FreeMaxFileSize;
                    case AirAccountType.Unlock:
                        return m_bizUser.UnlockMaxFileSize;
                    case AirAccountType.Premium:
                    case AirAccountType.GarroVikTeam:
                        return m_bizUser.PremiumMaxFileSize;
                }
                return 0;
            }
        }

        public long MaxMsgMid
        {
            get
            {
                return m_maxMsgmid;
            }
        }
        #endregion
        #endregion

        #region 初始化方法
        /// <summary>
        /// Private so instances come only through `Shares`; registers with the event bus on
        /// creation.
        /// </summary>
        private AirSocket()
        {
            EventBus.Shares.Register(this);
        }
        #endregion

        #region Recv
        /// <summary>
        /// 发送命令方法
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="cmd"></param>
        public void SendCommand(AirDevice dev, string cmd, out string strPid, string type = null)
        {
            // The pid comes from the device's `CurrentPid`. It is cleared to empty when the pipe's
            // `Send` returns false; if an exception occurs after it was read, it is left as read.
            strPid = string.Empty;
            lock (_lockSendObj)
            {
                try
                {
                    strPid = dev.CurrentPid;
                    string csrf = dev.Token7bb;
                    // An empty token is sent as the literal text "null" in the csrf field.
                    if (String.IsNullOrEmpty(csrf))
                    {
                        csrf = "null";
                    }

                    JObject bodyObj = new JObject();
                    if (type == null)
                    {
                        // Without a type, the body's command field holds a JSON text string such
                        // as {"cmd":"X", "csrf":"null"}, not a nested object; with a type, the raw
                        // command goes under that key.
                        bodyObj.Add(CommonKeys.command, String.Format(@"{{""cmd"":""{0}"", ""csrf"":""{1}""}}", cmd, csrf));
                    }
                    else
                    {
                        bodyObj.Add(type, cmd);
                    }
                    // Packet envelope: pid, from web, to phone, ptype request, and the body built
                    // above.
                    JObject packetObj = new JObject();
                    packetObj.Add(CommonKeys.pid, strPid);
                    packetObj.Add(CommonKeys.from, CommonKeys.web);
                    packetObj.Add(CommonKeys.to, CommonKeys.phone);
                    packetObj.Add(CommonKeys.ptype, CommonKeys.request);
                    packetObj.Add(CommonKeys.body, bodyObj);

                    string sendMsg = packetObj.ToString(Newtonsoft.Json.Formatting.None);
                    if (!dev.PipeWebSocket.Send(sendMsg, "", "file command id: " + cmd))
                    {
                        strPid = "";
                    }
                    Log.Debug("send req", cmd, dev?.Info);
                }
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch (Exception exp)
                {
                    Log.Warning(exp, "AirSocket.SendCommand error w/t exp: ");
                }
            }
        }


        private int GetBitDataWithRetry(AirDevice mdev)
        {
            // Makes at most three attempts with a 300 ms pause after each failure, the last one
            // included. A success breaks out before a code is recorded, so the result is 0 only
            // when the first attempt succeeds. Otherwise it is the code of the latest failed
            // attempt.
            int GetBitDataErrorCode = 0;
            int MaxTryTimes = 3;
            int count = 0;
            do
            {
                var executeRes = AirHelper.GetBitDataAddress(mdev.DeviceID, mdev.IMSI);
                if (executeRes.NoError)
                {
                    if (executeRes.Value != null)
                    {
                        mdev.LBSBitData = AirLBSBitData.Convert(executeRes.Value as JsonObject, false);
                        if (mdev.LBSBitData != null)
                        {
                            break;
                        }
                    }
                }
                GetBitDataErrorCode = executeRes.Code;
                count++;
                // `SpinUntil` with a condition that is always false simply waits out the 300 ms
                // timeout.
                SpinWait.SpinUntil(() => false, 300);
            } while (count < MaxTryTimes);

            return GetBitDataErrorCode;
        }



        /// <summary>
        /// The user's LAN connect timeout when it is positive, otherwise 5.
        /// </summary>
        public int LanConnTimeout
        {
            get
            {
                if (m_bizUser != null && m_bizUser.LanConnTimeOut > 0)
                {
                    return m_bizUser.LanConnTimeOut;
                }
                else
                {
                    return 5;
                }
            }
        }

        /// <summary>
        /// The user's WAN connect timeout when it is positive, otherwise `WAN_DATA_TIMEOUT` (30).
        /// </summary>
        public int WanConnTimeout
        {
            get
            {
                if (m_bizUser != null && m_bizUser.WanConnTimeout > 0)
                {
                    return m_bizUser.WanConnTimeout;
                }
                else
                {
                    return WAN_DATA_TIMEOUT;
                }
            }
        }

        /// <summary>
        /// Builds the checklogin URL from the device MAC, computer name, client parameters,
        /// first-check flag and user details, then sends it as a command through the device pipe.
        /// </summary>
        public void SendCheckLoginCmd(AirDevice dev, out string strPid, bool isFirstChecklogin, string fromModule = "")
        {
            Log.Debug("send checklogin", dev?.Info, fromModule);
            string url = "";

            url = String.Format(AirPhoneInterface.URL_CHECKLOGIN, GetCheckLoginMac(dev),
                Common.GetComputerName().ToUrlEncode(), GetCheckLoginClientParam(), isFirstChecklogin ? 1 : 0, Biz_DeviceID, (BizUser.NickName.ToUrlEncode()), BizUser.Account.ToUrlEncode(),
                dev.OwnerID);
            url = WebHelper.Shares.AppendBasicInfoToUrl(url);

            // For E2EE devices the public key and a fresh sync secret are appended. The whole
            // query is then replaced by `b` (device type) plus `data` (the encrypted query).
            if (dev.EnableE2ee)
            {
                url = $"{url}&publickey={AirEncryption.Shares.PublicKey.ToUrlEncode()}&syncsecret={CreateSyncSecret(dev)}";
                // The placeholder host only lets `UriBuilder` split the string; only the path and
                // the rebuilt query are kept.
                var uri = new UriBuilder($"https://test?{url}");
                var query = uri.Query.TrimStart('?');
                uri.Query = $"b={AirHelper.Biz_Device_Type}&data={AirHelper.EncryptCheckLoginString(query, dev)}";
                url = $"{uri.Path}?{uri.Query.TrimStart('?')}";
            }

            // Sent with the default type, so the URL is wrapped as the `cmd` with the device's
            // csrf token.
            SendCommand(dev, url, out strPid);   //记录是第几个Pid
        }


        //发送局域网ping验证请求
        private bool PingLanDevice(AirDevice mdev, bool bSmartCaptcha = true)
        {
            // Returns false on an empty body, a non-JSON body, a response without the port key, or
            // any exception.
            bool pingSuccess = false;
            try
            {
                bool bUseTls12orAbove = mdev.UseTls12();
                string tcpAddress = mdev.NetOption.IPAddress;
                // TLS 1.2-capable devices are reached over https on their SSL port; others over
                // http on the plain port.
                string tcpPort = bUseTls12orAbove ? mdev.NetOption.SslPort.ToString() : mdev.NetOption.Port.ToString();
                var pingVerifyURL = string.Format(AirPhoneInterface.URL_PING_VERIFY, bUseTls12orAbove ? "https" : "http", tcpAddress, tcpPort, AirPhoneInterface.URL_PING);
                Log.Debug("start pingtimer ", tcpAddress, tcpPort, mdev?.Info);
                var resultWeb = WebHelper.Shares.GetStringWithoutJToken(pingVerifyURL, LanConnTimeout, "", "", bUseTls12orAbove);

                if (resultWeb.IsOk)
                {
                    var strResult = resultWeb.ToString();
                    if (strResult.IsEmpty())
                    {
                        Log.Debug(".send ping verify request, but recv response is null", mdev.Info);
                        return pingSuccess;
                    }
                    JsonObject responseParams = JsonParser.ParseJson(strResult) as JsonObject;
                    if (responseParams != null && responseParams.ContainsKey(AirDeviceKeys.Port))
                    {
                        // A response containing the port key counts as a successful ping, and the
                        // device's base info is refreshed from it.
                        pingSuccess = true;
                        mdev.GetBaseInfo(responseParams);
                        // The authorization callback is raised only when the device needs access
                        // authorization, captcha handling is enabled and the device is not below
                        // version 1012.
                        if (mdev.NeedAccessAuthorize && bSmartCaptcha && !mdev.IsLessVer1012())
                        {
                            OnCallBack(AirMsgType.NeedAccessAuthorize, mdev);
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {

            }
            catch (Exception exp)
            {
                Log.Warning(exp, "PingLANTimerEvent");
            }
            return pingSuccess;
        }

        string CreateSyncSecret(AirDevice dev)
        {
            // Each call uses a new GUID, so every secret differs. The secret is that GUID followed
            // by a hash of the GUID, device id and public key.
            var vef = Common.NewGuid();
            var hashCode = Common.GetHashString(vef + dev.DeviceID + AirEncryption.Shares.PublicKey);

            var token = vef + hashCode;
            return token;
        }

        public bool SendPingDevice(AirDevice device)
        {
            // Passes false so a plain ping never raises the access-authorization callback.
            return PingLanDevice(device, false);
        }

        public bool IsTerminate
        {
            get
            {
                // True for `Terminate`, `SignOut`, `Knockout` and `None`; every other state counts
                // as active.
                return SocketState == GarroVikStateEnum.Terminate || SocketState == GarroVikStateEnum.SignOut || SocketState == GarroVikStateEnum.Knockout || SocketState == GarroVikStateEnum.None;
            }
        }

        #region Link LAN
        /// <summary>
        /// Expects the caller to hold the device's `LockLinkLAN`, as `LinkLan` does. It does
        /// nothing unless the ping succeeds.
        /// </summary>
        public void LinkLanWithoutLocker(AirDevice dev, string fromModle = "")
        {
            if (dev == null || dev.NetOption.IsEmpty)
            {
                Log.Debug("LinkLANWithoutLocker but value is empty");
                return;
            }
            Log.Information("LinkLANWithoutLocker+", dev.Info, dev.NetOption.ToString(), dev.DeviceType, fromModle);
            fromModle += "+lan";
            if (PingLanDevice(dev))
            {
                dev.LinkState = LinkDeviceStateEnum.PingLanSucc;
                var textMac = GetCheckLoginMac(dev);
                bool bUseTls12orAbove = dev.UseTls12();
                string url = "";
                url = String.Format(AirPhoneInterface.URL_CHECKLOGIN, textMac,
                 Common.GetComputerName().ToUrlEncode(), GetCheckLoginClientParam(), dev.IsFirstCheckLogin ? 1 : 0, Biz_DeviceID, (BizUser.NickName.ToUrlEncode()), BizUser.Account.ToUrlEncode(),
                 dev.OwnerID);
                // The checklogin URL is embedded as the path part of the ping-verify URL, with the
                // scheme and port picked as in `PingLanDevice`.
                url = string.Format(AirPhoneInterface.URL_PING_VERIFY, bUseTls12orAbove ? "https" : "http", dev.NetOption.IPAddress, bUseTls12orAbove ? dev.NetOption.SslPort : dev.NetOption.Port, url);
                if (dev.EnableE2ee)
                {
                    url = $"{url}&publickey={AirEncryption.Shares.PublicKey.ToUrlEncode()}&syncsecret={CreateSyncSecret(dev)}";
                    var uri = new UriBuilder(url);
                    // Here the encrypted query is sent as `data` alone, without the `b` parameter
                    // used in `SendCheckLoginCmd`.
                    uri.Query = $"data={AirHelper.EncryptCheckLoginString(uri.Query.TrimStart('?'), dev)}";
                    url = uri.ToString();
                }

                Log.Information("LinkLANWithoutLocker query pass case", dev.Info);
                // Devices that need access authorization get the longer WAN timeout so the user
                // has time to approve on the device.
                int TimeOut = dev.NeedAccessAuthorize ? WAN_DATA_TIMEOUT : LanConnTimeout;//第一次lan失败，那么需要等wan成功之后兜底。
                var result = WebHelper.Shares.GetString(url, m_sessionToken, TimeOut, dev.UseTls12());

                if (result.NoError)
                {
                    var strResult = result.ToString();
                    // E2EE responses are decrypted before parsing.
                    JsonObject dic = JsonParser.ParseJson(dev.EnableE2ee ? AirEncryption.Shares.DecrpytData(strResult) : strResult) as JsonObject;
                    // Success requires pass == 1 and a token7bb entry.
                    if (dic != null && dic.GetInt(CommonKeys.pass) == 1 && dic.ContainsKey(CommonKeys.token7bb))
                    {
                        // The state was set to `PingLanSucc` above. If anything changed it during
                        // the request, the switch to LAN is skipped.
                        if (dev.LinkState == LinkDeviceStateEnum.PingLanSucc)
                        {
                            // Order matters: the LAN monitor and WAN link are stopped and the old
                            // pipe is closed before the state is set. The device info and LAN
                            // status are updated before the new LAN pipe is created.
                            dev.StopLanMonitor();
                            dev.AbortLinkWan(fromModle);
                            dev.PipeWebSocket.Close(fromModle, true);
                            dev.LinkState = LinkDeviceStateEnum.Success;
                            dev.GetBaseInfo(dic);
                            dev.Status = AirDeviceStatus.Lan;
                            dev.PipeWebSocket.Reset();
                            dev.PipeWebSocket.CreateDevicePipe(fromModle + "-checklogin success", AirDeviceStatus.Lan);
                            if (dic.ContainsKey(CommonKeys.rootmode))
                            {
                                dev.RootState = (AirRootState)dic.GetInt(CommonKeys.rootmode);
                            }
                            // Accessibility and multi-gesture flags are kept only for devices that
                            // pass `IsEQAndroid7x`; otherwise they are false.
                            dev.IsAccessibilityOn = dic.GetInt(CommonKeys.isAccessibilityOn) == 1 && dev.IsEQAndroid7x();
                            dev.IsSupportMultiGesture = dic.GetInt(CommonKeys.gesturemode) == 1 && dev.IsEQAndroid7x();
                            if (dev.NeedAccessAuthorize)
                            {
                                OnCallBack(AirMsgType.DeviceAuthSuccess, dev);
                            }
                            dev.LinkWatch.Finish();   //记录
                        }
                    }
                    else
                    {
                        // An `err` entry is handled as a LAN error. A pass of 0 on a device
                        // needing authorization is treated as an authorization failure. Both
                        // return without further logging.
                        if (dic != null && dic.ContainsKey(CommonKeys.err))
                        {
                            OnLinkLanError(dev, dic);
                            return;
                        }
                        else if (dic != null && dev.NeedAccessAuthorize && dic.ContainsKey(CommonKeys.pass) && dic.GetInt(CommonKeys.pass) == 0)
                        {
                            OnLinkLanAuthFailed(dev, dic);
                            return;
                        }
                        Log.Information("LinkLANWithoutLocker query 没返回成功", dev.Info, result.Value);
                    }
                }
                else
                {
                    Log.Information("LinkLANWithoutLocker query failed", result.ReturnCode, result.Message);
                }
            }
        }

        public void LinkLan(AirDevice dev, string callFrom)
        {
            // Null devices, devices without network options and devices that are not alive are
            // rejected before any lock or counter changes.
            if (dev == null)
            {
                Log.Information("LinkLAN dev is null");
                return;
            }
            if (dev.NetOption.IsEmpty || !dev.IsAlive)
            {
                Log.Information("LinkLAN dev param not valid", dev.Info, !dev.NetOption.IsEmpty, dev.IsAlive);
                return;
            }
            try
            {
                // The lock counter is raised before waiting on the lock, so it is counted even
                // while another link attempt holds the lock.
                dev.AddLANLockNum();
                lock (dev.LockLinkLAN)
                {
                    // The try-count check decides whether this attempt runs at all. The `finally`
                    // block raises the try count whether the attempt ran, was skipped or failed.
                    if (dev.CheckTryLinkLANCount())
                    {
                        LinkLanWithoutLocker(dev, "wwwww");
                    }
                }
            }
            catch (System.Threading.ThreadAbortException )
            {
            }
            catch (Exception exp)
            {
                // Any exception other than a thread abort marks the device link state as
                // `Exception`.
                dev.LinkState = LinkDeviceStateEnum.Exception;
                Log.Warning(exp, "AirSocket.LinkLAN");
            }
            finally
            {
                dev.AddTryLinkLANCount();
            }
        }
        #endregion
        #endregion
    }
}
