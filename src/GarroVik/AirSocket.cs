/*
 * Keeps this account's push connection open over a TCP client and handles what arrives on it.
 * StartPushServer looks up a push address on a background thread, and createPushSocket opens the
 * client. The open, close, error and message handlers then move _pushConnectState between
 * Connecting, ReConnecting, Connected and NotConnected. That state decides whether a dropped
 * socket reports a failure or calls RestartPushServer. After the first successful open, the file
 * server, network watchers, config fetch and offline-message fetch are started. Cloud-download and
 * device-info messages become transfer tasks or device network updates, and login and error
 * statistics are queued to AirDataCollector along the way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Timers;
using GarroVikBusiness;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using static GarroVikBusiness.AirHelper;
using Exception = System.Exception;
using Thread = System.Threading.Thread;
using Timer = System.Timers.Timer;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        /// <summary>
        /// 数据响应事件监测时间 秒
        /// </summary>
        public const int LAN_DATA_TIMEOUT = 15;
        public const int WAN_DATA_TIMEOUT = 30;

        /// <summary>
        /// Times the login. Its elapsed seconds go into the login statistics, or "-1" when it was
        /// never created.
        /// </summary>
        private Stopwatch _swLogin;
        /// <summary>
        /// Recreated and started on every push start in startPushServerThread, and stopped in
        /// onRecvPushListenSucc. Its elapsed seconds are reported as the push time.
        /// </summary>
        private Stopwatch _swRemoteListen;
        private Stopwatch _swRSLogin;
        /// <summary>
        /// 最大尝试次数
        /// </summary>
        private const int MAX_RETRY_COUNT = 3;

        /// <summary>
        /// LAN连接超时
        /// </summary>
        private const int LAN_CONN_TIMEOUT = 5;

        /// <summary>
        /// WAN连接超时
        /// </summary>
        private const int WAN_CONN_TIMEOUT = 30;

        /// <summary>
        /// Read by every socket handler. Connecting means a drop is reported as a listen failure,
        /// Connected means a drop restarts the server, and NotConnected or ReConnecting means a
        /// drop only disposes the socket.
        /// </summary>
        private AirPushConnectState _pushConnectState;
        /// <summary>
        /// Reset to false by the public parameterless StartPushServer. It only chooses which error
        /// code an early close reports.
        /// </summary>
        private bool _isFromReconnect;
        /// <summary>
        /// Passed to AirSetting.GetPushUrl on each start, and incremented when a reconnecting
        /// socket closes within seven seconds of opening.
        /// </summary>
        private int _reConnectCount;
        private GarroVikStateEnum _SocketState;

        /// <summary>
        /// Set to null by failToConnectPush and by a failed SendLoginStat. After that,
        /// StartPushServer() reports WebSocketListenFail until a user is set again.
        /// </summary>
        private AirUser mUser;

        /// <summary>
        /// tcp连接状态
        /// </summary> 
        public AirPushConnectState PushConnectState
        {
            get { return _pushConnectState; }
            set { _pushConnectState = value; }
        }

        /// <summary>
        /// The current client. Its event handlers are detached whenever it is replaced or disposed,
        /// so events from an old client no longer reach this object.
        /// </summary>
        private AirTcpClient _pushSocket;
        private const string _cntPCType = "mac";
        private bool _isHeartBeatSuccess;
        private bool _hasShowNoNotificationGuide;
        public int CurrentConnectedCount;
        /// <summary>
        /// Reset to 0 when a push listen succeeds.
        /// </summary>
        private int mCurrentRetryCount;
        private const int MAX_RETRY_PUBLICKEY_COUNT = 2;
        private const string _cntLoginkey = "AirSocket.Login";
        private const string _cntRefreshDevices = "AirSocket.RefreshDevicesThread";
        private const int TOKEN_OVERDUE = 65538;
        private const string GET_DEVICE_TYPE = "0,21,22";

        private Dictionary<string, ManualResetEvent> _TimeoutControllers;
        private Dictionary<string, string> _RemoteMessages;
        private List<AirDevice> _sosDevices;

        /// <summary>
        /// Holds the largest message id seen by the last GetOffLineMsg call that returned messages.
        /// It is -1 if none of those messages had a "mid".
        /// </summary>
        private long mMaxMsgMid;
        /// <summary>
        /// Rebuilt by startPushHeartBeat, which stops the previous instance first.
        /// </summary>
        private DevicePushPingMgr _pushPingMgr;
        /// <summary>
        /// A 20-second timer started on each socket open. Its handler stops it, so it fires at most
        /// once per open.
        /// </summary>
        private Timer _tmrListenTimer;

        public void StartPushServer()
        {
            // Without an account id no push address can be requested, so the failure is reported
            // through the callback instead.
            if (mUser == null || string.IsNullOrEmpty(mUser.AccountId))
            {
                AirSignIn info = new AirSignIn
                {
                    Code = -1,
                    Msg = "user accountid is null"
                };
                OnCallBack(AirMsgType.WebSocketListenFail, info);
                return;
            }
            string accountId = mUser.AccountId;
            // A start made through this overload counts as a fresh login, so an early close is
            // reported as PushSocketClosedOnLogin.
            _isFromReconnect = false;
            StartPushServer(false, accountId);
        }

        public void StartPushServer(bool isReconnecting, string accountId)
        {
            // The state is set before the work is queued, so handlers that run later already see
            // Connecting or ReConnecting.
            _pushConnectState = isReconnecting ? AirPushConnectState.ReConnecting : AirPushConnectState.Connecting;
            ThreadManager.ShareInstance.Add("StartPushServer", () => startPushServerThread(accountId), true);
        }

        /// <summary>
        /// 开始推送，如果当前连接不可用，或者当用户发生了变更，则会重新连接Push服务器
        /// </summary>
        /// <param name="userId"></param>
        private void startPushServerThread(string userId)
        {
            try
            {
                _swRemoteListen = new Stopwatch();
                _swRemoteListen.Start();
                // Any existing socket is closed before a new address is resolved.
                closeTcpSocket();
                Log.Information("AirSocket.threadRemoteListen -> start to listen,state:{0}", _pushConnectState);

                string urlPushResult;
                string urlPushArea;
                // The reconnect count is passed along with the user id. urlPushArea and
                // urlPushResult come back for error reporting.
                var pushUrl = AirSetting.GetPushUrl(userId, _reConnectCount, false, out urlPushArea, out urlPushResult);
                if (pushUrl.IsEmpty())
                {
                    Log.Information("AirSocket->remoteListenThread->url push is null,state:{0}", _pushConnectState);
                    // A missing address is only reported as a failure on an initial connect.
                    // During ReConnecting the method returns and the state stays ReConnecting.
                    if (_pushConnectState == AirPushConnectState.Connecting)
                    {
                        failToConnectPush(AirErrorCode.GetPushAddress, urlPushResult, urlPushArea);
                    }
                    return;
                }

                createPushSocket(pushUrl);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadRemoteListen");
            }
        }

        /// <summary>
        /// Marks the push as NotConnected, sends WebSocketListenFail with the error code and text,
        /// and drops the current user.
        /// </summary>
        private void failToConnectPush(AirErrorCode errCode, string errText, string serverResult)
        {
            Log.Information("failToConnectPush->errCode: {0}, errText: {1}, serverResult: {2}", errCode, errText, serverResult);
            _pushConnectState = AirPushConnectState.NotConnected;
            LoginEventArg info = new LoginEventArg((int) errCode, errText, null);
            OnCallBack(AirMsgType.WebSocketListenFail, info);
            mUser = null;
        }

        private void createPushSocket(string url)
        {
            Log.Information("AirSocket->StartTcpListenning -> url: {0},state: {1}", url, _pushConnectState);
            // A second open attempt while already connected is ignored.
            if (_pushConnectState == AirPushConnectState.Connected)
                return;
            // Handlers are detached from the previous client so its late events cannot change the
            // state of the new connection.
            if (_pushSocket != null)
            {
                _pushSocket.Opened -= tcpSocket_OnOpen;
                _pushSocket.Closed -= tcpSocket_OnClose;
                _pushSocket.Error -= tcpSocket_OnError;
                _pushSocket.MessageReceived -= tcpSocket_OnMessage;
            }

            _pushSocket = new AirTcpClient(url);
            _pushSocket.Opened += tcpSocket_OnOpen;
            _pushSocket.Closed += tcpSocket_OnClose;
            _pushSocket.Error += tcpSocket_OnError;
            _pushSocket.MessageReceived += tcpSocket_OnMessage;
            _pushSocket.Open();
        }



        /// <summary>
        /// Maps a webrtc push to a playback-state callback. "webrtc_voip" gives VoipPlayState and
        /// other names give AudioPlayState. A result of 1 is passed as 1, any other value as 0, and
        /// no callback is made without a "result" key.
        /// </summary>
        private void recvWebrtcEvent(string eventName, JsonObject dictdata, AirDevice dev)
        {
            var msgType = AirMsgType.AudioPlayState;
            if (eventName.Compare("webrtc_voip"))
                msgType = AirMsgType.VoipPlayState;

            if (dictdata.ContainsKey("result"))
            {
                int result = dictdata.GetInt("result");
                if (result == 1)
                    OnCallBack(msgType, dev, "", 1);
                else
                    OnCallBack(msgType, dev, "", 0);
            }
        }

        private int _TipCountOfSystem;
        /// <summary>
        /// Runs when the socket opens. The early return makes repeated opens while already
        /// Connected do nothing.
        /// </summary>
        private void onRecvPushListenSucc()
        {
            AirMsgType msgType = AirMsgType.WebSocketListenSuccess;
            Log.Information("onRecvPushListenSucc pushConnectState: {0}", _pushConnectState);
            if (_pushConnectState == AirPushConnectState.Connected)
                return;
            mCurrentRetryCount = 0;
            stopPushListenTimer();

            // The last stored message id is captured here and handed to GetOffLineMsg at the end,
            // which fetches the messages that came in while offline.
            string latestPushMid = AirConfig.ShareInstance.LatestPushMid.ToString();
            // A success after ReConnecting is reported as WebSocketReListenSuccess rather than
            // WebSocketListenSuccess.
            if (_pushConnectState == AirPushConnectState.ReConnecting)
            {
                Log.Information("AirSocket.onRecvPushListenSucc -> reconnection success");
                msgType = AirMsgType.WebSocketReListenSuccess;
            }

            _pushConnectState = AirPushConnectState.Connected;
            AirWatch.StopWait("pushconnection");
            if (_swRemoteListen != null)
            {
                _swRemoteListen.Stop();
                Log.Debug($@"Create Push => Measure the total elapsed time (in milliseconds) of the instance: {_swRemoteListen.ElapsedMilliseconds}");
            }

            Log.Information("AirSocket.onRecvPushListenSucc -> push success");
            OnCallBack(msgType);
            string loginTime = _swLogin != null ? _swLogin.Elapsed.TotalSeconds.ToString() : "-1";
            string pushTime = _swRemoteListen != null ? _swRemoteListen.Elapsed.TotalSeconds.ToString() : "-1";
            // On a reconnect only the login statistic is queued. The file server, network
            // watchers, config fetch and offline fetch were set up by the first success and are
            // not repeated.
            if (msgType == AirMsgType.WebSocketReListenSuccess)
            {
                AirDataCollector.ShareInstance.AddTask(AirDataCollector.ShareInstance.SendPCLoginStat,
                    msgType == AirMsgType.WebSocketListenSuccess ? "1" : "2", "1", mUser?.AccountId, mDeviceID, mSessionToken,
                    mUser?.Account,
                    LoginTpType.ToString(), loginTime, pushTime, AirHelper.Biz_Device_Type, AirHelper.Biz_Mode_Type);
                return;
            }
            AirFileServer.ShareInstance.Start();
            // The reachability and pasteboard watchers are registered on the main thread.
            BeginInvokeOnMainThread(() =>
            {
                SCNetworkReachability.ShareInstance.SetNetworkConnectChanged(networkConnectChanged);
                SCNetworkReachability.ShareInstance.SetIpAddressChaned(networkIpaddressChanged);
                PasteboardWatcher.ShareWatcher.StartPolling(this);
            });


            AirDataCollector.ShareInstance.AddTask(getPCConfig, null);
            AirDataCollector.ShareInstance.AddTask(GetOffLineMsg, latestPushMid);
        }

        /// <summary>
        /// Starts the shared heartbeat with the current push config and replaces the ping manager.
        /// Stopping the old one first means repeated config pushes leave only one ping manager
        /// running.
        /// </summary>
        private void startPushHeartBeat()
        {
            Log.Information("AirSocket->startHeartBeat -> HeartBeatMgr->{0}", _pushConfig.ToString());
            PushHeartBeatMgr.ShareInstance.StartHeartBeat(_pushConfig, this);

            if (_pushPingMgr != null)
            {
                _pushPingMgr.Stop();
            }
            _pushPingMgr = new DevicePushPingMgr(_pushConfig, this);
            _pushPingMgr.Start();
        }

        /// <summary>
        /// Fetches messages newer than objMaxMid over HTTP and passes each one to recvRemote. It
        /// returns true without a request when objMaxMid or the user is null.
        /// </summary>
        public bool GetOffLineMsg(object objMaxMid)
        {
            if (objMaxMid == null || mUser == null)
                return true;

            bool isSuccess = false;
            try
            {
                string minMid;
                minMid = objMaxMid.ToString();
                // A stored id of "0" means nothing has been recorded yet, so the computed id below
                // is sent as minMid instead.
                if (minMid.Compare("0"))
                {
                    // 增加了时间限制，避免一次性读取太久远的数据
                    minMid = ((long)((AirSetting.ServerTimeStamp - 3600000) * 1000)).ToString();
                }
                // The query carries the account path, the push key, the start id, and the salted
                // hash of that key from getPubToken.
                string url = string.Format(AirSetting.UrlOffLineMsg, AirSetting.UrlPostNoPrivate(mUser?.AccountId), GetAcctKey(), minMid, getPubToken(GetAcctKey()));
                ExecuteResult httpRet = WebHelper.ShareInstance.GetString(url, mSessionToken);
                string str = httpRet.ToString();

                JsonObject joRoot = JsonParser.ParseString(str);
                if (!httpRet.IsOk)
                {
                    Log.Debug("GetOffLineMsg -> Code={0},Message={1}", httpRet.ReturnCode,
                        httpRet.Message);
                }

                // This status result is returned unchanged when the response holds no messages.
                // Once messages are processed, true is returned.
                isSuccess = isPostSuccess(str, "GetOffLineMsg");
                if (joRoot == null || !joRoot.ContainsKey("data"))
                {
                    return isSuccess;
                }

                JsonObject joData = joRoot.GetObject("data");
                if (joData == null)
                    return isSuccess;

                JsonArray msgAry = joData.GetArray("msgs");
                if (msgAry == null || msgAry.Count == 0)
                    return isSuccess;

                long maxMid = -1;
                // Only a message whose mid exceeds every earlier one is forwarded. For mids 5, 3,
                // 8, recvRemote gets 5 and 8, 3 is skipped, and mMaxMsgMid ends as 8.
                foreach (var jo in msgAry)
                {
                    JsonObject joOne = jo as JsonObject;
                    if (joOne != null && joOne.ContainsKey("mid"))
                    {
                        long lMid = joOne.GetLong("mid");
                        if (lMid > maxMid)
                        {
                            maxMid = lMid;
                            recvRemote(JsonParser.SaveString(jo));
                        }
                    }
                }
                mMaxMsgMid = maxMid;
                isSuccess = true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetOffLineMsg");
            }
            return isSuccess;
        }
        /// <summary>
        /// Queues the pushed download body as a task, then refreshes the user's data flow on a
        /// background thread.
        /// </summary>
        private void recvCloudDownload(JsonObject dictData)
        {
            var dictBody = dictData["body"] as JsonObject;
            getOneCloudDownload(dictBody);
            ThreadManager.ShareInstance.Add("as.recvCloudDownload", () => mUser?.GetDataFlow(null), null);
        }

        /// <summary>
        /// Turns one cloud-download body into a download TaskInfo. Entries whose non-zero id
        /// already has a task for the same channel are dropped. A body whose channel_id matches no
        /// device of the user is also dropped, so no task is added.
        /// </summary>
        private void getOneCloudDownload(JsonObject dictBody)
        {
            var devid = dictBody.GetString("channel_id", false);
            int cloudId = dictBody.GetString("id", false).ToInt32();
            var filename = GetDecryptString(dictBody.GetString("filename", false), null);
            // An id of 0, which is also what ToInt32 yields here for a missing id, skips the
            // duplicate check.
            if (cloudId != 0)
            {
                if (TransferManager.ShareInstance.CheckExistsCloudTask(devid, cloudId))
                {
                    Log.Information("AirSocket->file is repeat, name: {0}, id: {1}", filename, cloudId);
                    return;
                }
            }

            TaskInfo task = new TaskInfo
            {
                FileName = filename
            };
            // The name is reduced by getLocalFileName before being joined to the received-files
            // folder.
            task.FilePath = FileHelper.GetFileName(Path.Combine(AirConfig.ShareInstance.ReceivedFilePath, getLocalFileName(task.FileName)));
            task.Url = dictBody.GetString("url", false);
            task.FileSize = dictBody.GetLong("size");
            task.CloudKey = dictBody.GetString("key", false);
            task.CloudID = cloudId;
            task.ExpireTime = DateTimeHelper.ToLocaltimeFromSeconds(dictBody.GetLong("expire_time"));
            task.IsCloud = true;
            task.IsDownload = true;

            AirDevice dev = mUser?.GetDevice(devid);
            Log.Information("AirSocket.getOneCloudDownload -> recv download item: {0}", task.FileName);
            if (dev == null)
                return;
            task.Device = dev;
            task.TransferFrom = dev.TransferFrom;
            // The icon is an NSImage, so it is assigned on the main thread.
            _objInvoker.BeginInvokeOnMainThread(() => task.Image = NSImage.ImageNamed(task.GetDefaultIcon(false)));
            SaveGarroVikTeamMsg(task);
            TransferManager.ShareInstance.Add(task);
            // Acknowledges the download to the server with type 1 and the cloud key and id.
            AirDataCollector.ShareInstance.AddTask(ResponseCloudDownload, task.CloudKey, 1, task.CloudID);
        }

        /// <summary>
        /// Keeps only the last path segment of the name. For example "a/b/c.txt" becomes "c.txt".
        /// The bare segments "." and ".." become an empty string, and null also gives an empty
        /// string.
        /// </summary>
        private static string getLocalFileName(string fileName)
        {
            string name = Path.GetFileName(fileName ?? string.Empty);
            if (name == "." || name == "..")
                name = string.Empty;
            return name;
        }

        /// <summary>
        /// Expects an object[] of key, type and id, the three values queued in getOneCloudDownload.
        /// It returns true, the same as a success, when the user is missing or the array is not
        /// exactly three items.
        /// </summary>
        public bool ResponseCloudDownload(object objData)
        {
            bool isSuccess = false;
            try
            {
                object[] param = objData as object[];
                if (mUser == null || objData == null || param == null || param.Length != 3)
                    return true;
                var key = param[0].ToString();
                int type = int.Parse(param[1].ToString());
                int id = int.Parse(param[2].ToString());
                JObject joRoot = new JObject();
                joRoot.Add("type", JToken.FromObject(type));
                joRoot.Add("account_id", JToken.FromObject(mUser?.AccountId));
                joRoot.Add("key", JToken.FromObject(key));
                joRoot.Add("id", JToken.FromObject(id));

                // The JSON request is encrypted, and the reply is decrypted before its status is
                // checked.
                string stRoot = GetEncryptString(joRoot.ToString(), null);
                string url = string.Format(AirSetting.UrlCloudResponse, stRoot);
                ExecuteResult httpRet = WebHelper.ShareInstance.GetString(url, mSessionToken);
                if (httpRet.IsOk)
                {
                    string respContent = GetDecryptString(httpRet.ToString(), null);
                    isSuccess = JSonHelper.IsStatSuccess(respContent);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ResponseCloudDownload");
            }
            return isSuccess;
        }

        /// <summary>
        /// 设备资料改变了
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="dictData"></param>
        private void recvDevInfo(AirDevice dev, JsonObject dictData, bool isChangingName, string fromFunc = "")
        {
            // The "result" value is itself a JSON string, which is parsed a second time below.
            if (!dictData.ContainsKey("result"))
                return;
            if (dev == null)
                return;

            Log.Information("recvDevInfo -> {0},from: {1},isChangingName: {2}", dev.Name, fromFunc, isChangingName);

            JsonObject joResult = JsonParser.ParseString(dictData.GetString("result", false));

            // The name is only applied when the caller says a rename is in progress and the name
            // actually differs.
            if (joResult.ContainsKey("sname") && isChangingName)
            {
                string deviceName = joResult.GetString("sname", false);
                if (!dev.Name.Compare(deviceName))
                {
                    dev.Name = deviceName;
                    dev.OnDeviceStatusChanged(AirDeviceStatus.Default);
                    OnCallBack(AirMsgType.DeviceNameChanged, dev: dev);
                }
            }

            // A port stays 0 when "wport" is absent. An IP update without wport therefore stores
            // port 0.
            int port = 0;
            string wifiIp = "";
            dev.NetOption = dev.NetOption ?? new AirNetOption();
            if (joResult.ContainsKey("wport"))
            {
                port = joResult.GetInt("wport");
            }
            if (joResult.ContainsKey("fport"))
            {
                dev.NetOption.FilePort = joResult.GetInt("fport");
            }
            if (joResult.ContainsKey("ip"))
            {
                wifiIp = joResult.GetString("ip", false);
                if (wifiIp.IsNotEmpty() && !wifiIp.Compare("0.0.0.0"))
                {
                    // For example, if the IP changes while wport stays the same, the address is
                    // updated. Unless the device is battery-offline, both links are aborted and,
                    // for a linked device that needs no access authorization, relinked on a new
                    // thread.
                    if (!dev.NetOption.IPAddress.Compare(wifiIp) || dev.NetOption.Port != port)
                    {
                        dev.NetOption.IPAddress = wifiIp;
                        dev.NetOption.Port = port;
                        Log.Information("recvDevInfo-> Name ={0}, Old ={1}, New ={2},Port={3}", dev.Info, dev.NetOption, wifiIp, port);
                        if (!dev.IsBattery_Offline)
                        {
                            dev.AbortLinkLan("recvDevInfo");
                            dev.AbortLinkWan("recvDevInfo");
                            if (!dev.NeedAccessAuthorize && dev.IsLinked)
                            {
                                ThreadManager.ShareInstance.Start("recvDevInfo.LinkDevice", 
                                    () => LinkDevice(dev, true, AirLinkDeviceType.PhoneIPChanged, "recvDevInfo"), null);
                            }
                        }
                    }
                }
            }
        }

        private void recvConfig(JsonObject dict)
        {
            try
            {
                // Only a "pushclient_config" message replaces the push config and restarts the
                // heartbeat and ping.
                if (dict != null && dict.ContainsKey("ptype") && dict.GetString("ptype", false).Compare("pushclient_config"))
                {
                    _pushConfig = AirPushConfig.Convert(dict);
                    startPushHeartBeat();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.recvConfig");
            }
        }

        /// <summary>
        /// Queues a failure statistic, with "0" as the status, for the current account and the
        /// error code.
        /// </summary>
        private void sendErrorStat(AirErrorCode errCode, string strException, string strServerRet)
        {
            string evt = "1";
            string accountid = string.Empty;
            string strAct = mAcct;
            if (mUser != null)
            {
                accountid = mUser?.AccountId;
            }

            AirDataCollector.ShareInstance.AddTask(AirDataCollector.ShareInstance.SendErrorStat, evt, "0", accountid,
                mDeviceID, mSessionToken, strAct, ((int)errCode).ToString(), strException, strServerRet, AirHelper.Biz_Device_Type, AirHelper.Biz_Mode_Type);
        }

        /// <summary>
        /// Queues login statistics for userObject, falling back to the current user. A non-success
        /// state also queues an error statistic and drops the current user. The PC login statistic
        /// and the detailed login log are queued in every case.
        /// </summary>
        public void SendLoginStat(AirUser userObject, AirLoginState loginState, AirErrorCode errCode,
            string errException, string serverRet, string mode_Type)
        {
            string evt = "1";
            string accountid = string.Empty;
            string strAct = mAcct;
            string country_code = "CN";
            string device_id = "";
            if (userObject == null)
                userObject = mUser;
            // An empty mode type uses the Biz token config. Otherwise the config for that mode
            // supplies the device type.
            var tokencfg = mode_Type.IsEmpty() ? TokenManager.Biz : TokenManager.Item(mode_Type);
            if (userObject != null)
            {
                accountid = userObject?.AccountId;
                country_code = userObject?.Country;
                device_id = userObject?.DeviceID;
            }
            // When the user has no device id, the account string is reported as the device id.
            if (device_id.IsEmpty())
                device_id = strAct;

            string loginTime = _swLogin != null ? _swLogin.Elapsed.TotalSeconds.ToString() : "-1";
            string pushTime = _swRemoteListen != null ? _swRemoteListen.Elapsed.TotalSeconds.ToString() : "-1";
            if (loginState != AirLoginState.Success)
            {
                AirDataCollector.ShareInstance.AddTask(AirDataCollector.ShareInstance.SendErrorStat, evt, "0", accountid,
                    mDeviceID, mSessionToken, strAct, ((int)errCode).ToString(), errException, serverRet, tokencfg.Device_Type, mode_Type);
                mUser = null;
            }
            AirDataCollector.ShareInstance.AddTask(AirDataCollector.ShareInstance.SendPCLoginStat, evt, ((int)loginState).ToString(), accountid,
                device_id, mSessionToken, strAct, LoginTpType.ToString(), loginTime, pushTime, tokencfg.Device_Type, mode_Type);

            int loginType = 1;
            // Maps the third-party login type to a login_type code: Facebook 2, Twitter 3, Google
            // 4, Token 7, and 1 for anything else.
            switch (LoginTpType)
            {
                case AirTpType.Facebook:
                    loginType = 2;
                    break;
                case AirTpType.Google:
                    loginType = 4;
                    break;
                case AirTpType.Twitter:
                    loginType = 3;
                    break;
                case AirTpType.Token:
                    loginType = 7;
                    break;
            }
            // A Success code is logged as status 1 with error_code None. Any other code is logged
            // as status 0 with its own value.
            JObject loginLog = new JObject
            {
                { "account_id", accountid },
                { "mail", strAct },
                { "device_id", device_id },
                { "device_type", tokencfg.Device_Type },
                { "local_ip", Common.GetIPAddress() },
                { "country", country_code },
                { "os", "OS" },
                { "os_version", Common.GetOSVersion() },
                { "user_agent", "" },
                { "app_version", Common.GetSoftVersion(true) },
                { "network", (SCNetworkReachability.ShareInstance.IsNetworkConnected ? "2" : "3") },
                { "login_type", loginType },
                { "status", (errCode == AirErrorCode.Success ? 1 : 0) },
                { "unique_id", "" },
                { "error_code", (int) (errCode == AirErrorCode.Success ? AirErrorCode.None : errCode) },
                { "error_msg", errException },
                { "signin_time", loginTime },
                { "channel", Common.GetChannelID() },
                { "other", "" }
            };
            AirDataCollector.ShareInstance.AddTask(AirDataCollector.ShareInstance.SendLoginStat, loginLog.ToString(Formatting.None), mode_Type);
        }

        /// <summary>
        /// The file server is restarted so it serves on the new address, and listeners are then
        /// notified.
        /// </summary>
        private void networkIpaddressChanged(object sender, EventArgs e)
        {
            AirFileServer.ShareInstance.Stop();
            AirFileServer.ShareInstance.Start();
            OnCallBack(AirMsgType.IpaddressChanged);
        }

        /// <summary>
        /// 网络状态发生了变更
        /// </summary>
        private void networkConnectChanged(object sender, EventArgs e)
        {
            // The sender is expected to be the SCNetworkReachability instance that registered this
            // handler.
            SCNetworkReachability scnr = sender as SCNetworkReachability;
            Log.Information("AirSocket->network change, connected: {0}", scnr.IsNetworkConnected);
            if (scnr.IsNetworkConnected)
            {
                OnCallBack(AirMsgType.NetworkConnected);
            }
            else
            {
                // The state becomes NotConnected before the listen is stopped. The close and error
                // handlers check only Connecting and Connected, so they neither restart nor report
                // a failure.
                _pushConnectState = AirPushConnectState.NotConnected;
                StopRemoteListen(true);
                OnCallBack(AirMsgType.NetworkDisconnected);
                if (User != null && User.Devices != null && User.Devices.Count > 0)
                {
                    // The loop runs over a copy of the device list. Only Android devices are
                    // marked offline.
                    foreach (var item in UserDevices.ToArray())
                    {
                        if (item.DeviceType == AirDeviceType.Android)
                            item.Status = AirDeviceStatus.OffLine;
                    }
                }
            }
        }

        private void startPushListenTimer()
        {
            stopPushListenTimer();
            _tmrListenTimer = new Timer
            {
                Interval = 20000
            };
            _tmrListenTimer.Elapsed += new ElapsedEventHandler(tmrPushListenTimer_Elapsed);
            _tmrListenTimer.Start();
            Log.Information("AirSocket->startPushListenTimer");
        }

        private void stopPushListenTimer()
        {
            try
            {
                if (_tmrListenTimer != null)
                {
                    _tmrListenTimer.Elapsed -= tmrPushListenTimer_Elapsed;
                    _tmrListenTimer.Stop();
                    _tmrListenTimer.Dispose();
                    _tmrListenTimer = null;
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "stopPushListenTimer");
            }
        }

        /// <summary>
        /// Starts the heartbeat if, 20 seconds after an open, the connection is still Connected and
        /// no heartbeat has started yet.
        /// </summary>
        private void tmrPushListenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                stopPushListenTimer();
                if (_pushConnectState != AirPushConnectState.Connecting && _pushConnectState == AirPushConnectState.Connected)
                {
                    if (!PushHeartBeatMgr.ShareInstance.HasStarted)
                    {
                        startPushHeartBeat();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tmrListenTimer_Elapsed");
            }
        }

        /// <summary>
        /// Detaches every handler from the sender, closes it, clears _pushSocket, stops the
        /// heartbeat and reports SocketDisconnect. It runs before the close and error handlers look
        /// at the state.
        /// </summary>
        private void tcpSocket_Disponse(object sender)
        {
            try
            {
                Log.Information("tcpSocket_Disponse");
                (sender as AirTcpClient).Opened -= tcpSocket_OnOpen;
                (sender as AirTcpClient).Closed -= tcpSocket_OnClose;
                (sender as AirTcpClient).Error -= tcpSocket_OnError;
                (sender as AirTcpClient).MessageReceived -= tcpSocket_OnMessage;
                (sender as AirTcpClient).Close();
                _pushSocket = null;
                PushHeartBeatMgr.ShareInstance.StopHeartBeat();
                OnCallBack(AirMsgType.SocketDisconnect, string.Empty, null);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RemoteWebSocket_Disponse");
            }
        }

        private void tcpSocket_OnOpen(object sender, EventArgs e)
        {
            try
            {
                // The open time lets tcpSocket_OnClose recognise a close that comes within seven
                // seconds.
                _socketOpenTime = DateTime.Now;
                // The state becomes Connected before the token is sent, so a later close or error
                // leads to RestartPushServer.
                onRecvPushListenSucc();
                startPushListenTimer();
                string acctackey = GetAcctKey();
                string md5 = getAcctMD5();
                // Each field of the token message is sent with its length in front: push key, its
                // salted hash, session token and MAC address.
                string str = string.Format(Common.TCPSocket_Token, acctackey.Length, acctackey, md5.Length, md5, mSessionToken.Length, mSessionToken, AirCommon.GetMacAddress().Length, AirCommon.GetMacAddress());
                _pushSocket?.Send(str);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RemoteWebSocket_OnOpen");
                OnCallBack(AirMsgType.WebSocketListenFail);
            }
        }

        private void tcpSocket_OnClose(object sender, EventArgs e)
        {
            try
            {
                // A socket that never opened keeps the default open time, so the gap is huge and
                // no statistic is sent.
                if ((DateTime.Now - _socketOpenTime).TotalSeconds < 7)
                {
                    if (_isFromReconnect)
                    {
                        // The count goes back to 0 when it reaches int.MaxValue, then is
                        // incremented, so it never overflows.
                        if (_reConnectCount >= int.MaxValue)
                            _reConnectCount = 0;
                        _reConnectCount++;
                        sendErrorStat(AirErrorCode.PushSocketClosedOnReconnect, string.Empty, string.Empty);
                    }
                    else
                    {
                        sendErrorStat(AirErrorCode.PushSocketClosedOnLogin, string.Empty, string.Empty);
                    }
                }
                Log.Information("AirSocket.RemoteWebSocket_OnClose");
                stopPushListenTimer();

                // The handler waits 2 seconds before disposing the socket and acting on the state.
                Utility.WaitSeconds(2);
                tcpSocket_Disponse(sender);
                if (_pushConnectState == AirPushConnectState.Connecting)
                {
                    OnCallBack(AirMsgType.WebSocketListenFail);
                }
                else if (_pushConnectState == AirPushConnectState.Connected)
                {
                    RestartPushServer("tcpSocket_OnClose");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RemoteWebSocket_OnClose");
            }
        }

        private void tcpSocket_OnError(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            try
            {
                stopPushListenTimer();
                Log.Information("AirSocket.RemoteWebSocket_OnError->{0}", _pushConnectState);

                tcpSocket_Disponse(sender);
                // An error while Connecting becomes a full connect failure, which also drops the
                // user. An error while Connected restarts the server.
                if (_pushConnectState == AirPushConnectState.Connecting)
                {
                    failToConnectPush(AirErrorCode.ConnectPushSocket, e.Exception.ToString(), string.Empty);
                }
                else if (_pushConnectState == AirPushConnectState.Connected)
                {
                    RestartPushServer("tcpSocket_OnError");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RemoteWebSocket_OnError");
            }
        }
        /// <summary>
        /// Any thread may enqueue. The loop then drains the queue under the lock, checking the
        /// count again inside it, so each message is handled by exactly one caller and messages are
        /// processed one at a time.
        /// </summary>
        private void tcpSocket_OnMessage(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            _socketMsgs.Enqueue(e.Message);

            while (_socketMsgs.Count > 0)
            {
                lock (_objlockSocket)
                {
                    if (_socketMsgs.Count > 0)
                    {
                        string recvInfo = _socketMsgs.Dequeue();
                        recvRemote(recvInfo);
                    }
                }
            }
        }

        /// <summary>
        /// The push key is derived from the current account id.
        /// </summary>
        public string GetAcctKey()
        {
            string acctackey = AirHelper.GetPCPushKey(mUser?.AccountId);
            return acctackey;
        }

        private string getAcctMD5()
        {
            return getPubToken(GetAcctKey());
        }

        /// <summary>
        /// A two-step salted hash: hash(key + salt), then hash(salt + first hash).
        /// </summary>
        private string getPubToken(string strPubKey)
        {
            string strMd51 = Common.GetHashString(strPubKey + Common.Salt);
            string strMd52 = Common.GetHashString(Common.Salt + strMd51);
            return strMd52;
        }

        /// <summary>
        /// objData is the base URL. The request carries the stored CloudIndex, and a reply with
        /// code 1 saves the returned index so the next call continues from there.
        /// </summary>
        public bool GetCloudDownload(object objData)
        {
            bool isSuccess = false;
            if (objData == null || User == null)
            {
                isSuccess = true;
            }
            else
            {
                string strURL = objData.ToString();
                JObject joRoot = new JObject();
                joRoot.Add("account_id", JToken.FromObject(User.AccountId));
                joRoot.Add("index", JToken.FromObject(AirConfig.ShareInstance.CloudIndex));
                joRoot.Add("device_id", JToken.FromObject(User.AccountId));
                string param = GetEncryptString(joRoot.ToString(), null);
                var url = string.Format("{0}?q={1}", strURL, param);
                ExecuteResult httpRet = WebHelper.ShareInstance.GetString(url, mSessionToken);
                if (httpRet.NoError)
                {
                    string respContent = GetDecryptString(httpRet.ToString(), null);
                    JsonObject joResult = JsonParser.ParseString(respContent);
                    if (joResult != null && joResult.GetInt("code") == 1)
                    {
                        isSuccess = true;
                        var pos = joResult.GetLong("index");
                        AirConfig.ShareInstance.CloudIndex = pos;
                        JsonArray jaData = joResult.GetArray("data");
                        if (jaData != null && jaData.Count > 0)
                        {
                            foreach (var jo in jaData)
                            {
                                JsonObject dictBody = jo as JsonObject;
                                // Each entry goes through getOneCloudDownload, which drops
                                // downloads already queued.
                                getOneCloudDownload(dictBody);
                            }
                        }
                    }
                }
            }
            return isSuccess;
        }
    }
}
