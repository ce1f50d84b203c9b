/*
 * Maintains one WebSocket channel to a paired device and routes its traffic. CreateDevicePipe
 * picks a LAN or relay URL from the device state, and openSocket replaces any earlier socket
 * before opening. Text frames go through ws_MessageReceived, which queues them and passes each to
 * the LAN parser or to the remote parser that dispatches on ptype. Three timers keep the link
 * checked: a 25-second Ime heartbeat whose flag is cleared on send and set again by incoming
 * traffic, a one-shot relay heartbeat re-armed by device events, and a remote-support heartbeat
 * that retries three times. Remote-support commands are encrypted and tagged with a pid, and
 * callers that need a reply block on a per-pid ManualResetEvent that recvShareResponse sets.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Timers;
using WebSocket4Net;
using NetErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;
using Timer = System.Timers.Timer;

namespace GarroVik
{
    public class AirDevicePipe : Foundation.NSObject
    {
        /// <summary>
        /// Splits one LAN frame into several JSON messages in recvLanMessage; RemoveEmptyEntries
        /// drops the empty pieces left by a leading, trailing or doubled separator.
        /// </summary>
        readonly string[] _sep = new[] { "(][)" };

        /// <summary>
        /// StartImeHeartBeat checks this, so the Ime heartbeat starts only while the device's
        /// mirror reports accessibility on.
        /// </summary>
        public bool CanStartImeHeartbeat { get => _device.AirMirror.IsAccessibilityOn; }

        /// <summary>
        /// Raised by ws_DataReceived for binary frames, with the socket as sender, unless AirSocket
        /// is terminating.
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> WebSocketDataReceived;
        #region 定义变量
        /// <summary>
        /// fireImeHeartBeat clears this each time it sends a probe, and any LAN message or the
        /// remote feedback frame sets it again. A tick that finds it still false means the previous
        /// probe got no answer. It starts true so the first tick sends.
        /// </summary>
        private  bool _hasHeartBeatSuccess = true;
        /// <summary>
        /// Probe sent by the Ime heartbeat. On the remote path only a frame equal to
        /// HeartBeatFeedback answers it, while on LAN any message does.
        /// </summary>
        private const string HeartImeBeatPost = "{p}";
        private const string HeartBeatFeedback = "{pf}";
        /// <summary>
        /// Sent raw once when a socket opens and again each time the one-shot relay timer fires.
        /// </summary>
        private const string HeartLBBeatPost = "h";
        //发送WS socket时，加锁，避免socket在重连时数据丢失，
        private object _createLocker = new object();
        /// <summary>
        /// Guards dequeuing in ws_MessageReceived, so only one thread at a time parses a message
        /// and frames are handled in queue order.
        /// </summary>
        private object _msgsQueueLocker = new object();
        private Queue<string> _msgsQueue = new Queue<string>();

        //ws连接状态
        private AirDeviceStatus _wsStatus = AirDeviceStatus.Default;
        //Ws通道连接的重试次数
        private int _intretrycount = 0;
        //创建时获取timestamp
        private long _runTimestamp = 0;
        /// <summary>
        /// Set to the current Unix milliseconds by each openSocket call, so it marks the latest
        /// connection attempt. CreateDevicePipe and Close write it to their logs.
        /// </summary>
        public long RunTimestamp
        {
            get { return _runTimestamp; }
        }
        //当前tunnel状态
        public AirDeviceStatus Status { get { return _wsStatus; } }
        #endregion 定义变量
        #region WebSocket相关
        /// <summary>
        /// WebSocket对象。
        /// </summary>
        private WebSocket _ws;

        /// <summary>
        /// tmrHeartBeat定时器。
        /// </summary>
        private Timer _tmrImeHeartBeat;
        //loadbalance软心跳Timer
        private Timer _tmrLBHeart;
        #endregion

        /// <summary>
        /// Device whose address, token, status and link state the pipe reads and updates. The
        /// handlers and senders dereference it without a null check.
        /// </summary>
        private readonly AirDevice _device;

        public AirDevicePipe(AirDevice dev)
        {
            _device = dev;
        }

        /// <summary>
        /// 被动创建ws
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool CreateDevicePipe(string fromModule, AirDeviceStatus status = AirDeviceStatus.Default)
        {
            // Fails at once without a device or while AirSocket is terminating. Otherwise the
            // socket to use is chosen and opened under _createLocker.
            try
            {
                if (_device == null) { return false; }

                if (airSocket.IsTerminate) { return false; }

                Log.Debug("AirDevicePipe.CreateDevicePipe -> name: {0},From: {1},status: {2},RunTimestamp={3}", _device.Info, fromModule, status, _runTimestamp);
                lock (_createLocker)
                {
                    // A Default status counts as one more retry. An explicit status, such as the
                    // Lan that fireImeHeartBeat passes, resets the count to zero.
                    if (status == AirDeviceStatus.Default)
                    {
                        _intretrycount++;
                    }
                    else
                    {
                        _intretrycount = 0;
                    }

                    var url = string.Empty;
                    // With Default, the device's current status picks the route. A device just
                    // marked OffLine therefore takes the relay branch below, as when
                    // recvLanMessage reconnects after auth_failed.
                    _wsStatus = status == AirDeviceStatus.Default ? _device.Status : status;
                    if (_wsStatus == AirDeviceStatus.Lan)
                    {
                        // LAN route: the stored address and socket port, with the device token as
                        // the path.
                        url = $"ws://{_device.NetOption.IPAddress}:{_device.NetOption.SocketPort}/{_device.Token7bb}";
                    }
                    else
                    {
                        // Relay route: the LBS data URL. Remote support uses it as is; other
                        // connections get basic client info appended by WebHelper.
                        url = _device.IsRemoteSupport ? _device.LBSData.RealDataUrl : WebHelper.ShareInstance.AppendBasicInfoToUrl(_device.LBSData.RealDataUrl, true, true, "", "");
                    }

                    // The lock keeps two callers from interleaving the release of the old socket
                    // with the opening of a new one. True means only that the open was started;
                    // ws_Opened or ws_Error reports the outcome.
                    return openSocket(url, fromModule);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex) { Log.Warning(ex, "AirDevicePipe.CreateDevicePipe"); }
            return false;
        }

        /// <summary>
        /// An empty URL returns false and leaves the current socket alone. Otherwise the old socket
        /// is released first, so its handlers cannot act on the new one. A new socket is then built
        /// with a user agent formatted from AirSetting.UrlGarroVik and the language name, hooked to
        /// all five handlers, and opened.
        /// </summary>
        private bool openSocket(string url, string fromModule)
        {
            if (url.IsEmpty()) { return false; }

            _runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;

            Log.Debug("AirDevicePipe.openSocket -> name: {0}, status: {1}, url = {2}, from: {3}, RunTimestamp: {4}", _device.Info, _wsStatus, url, fromModule, _runTimestamp);

            releaseSocket();

            _ws = new WebSocket(url, "",
                null,
                null,
                string.Format(AirSetting.UrlGarroVik, AirConfig.ShareInstance.FilterLanguageName),
                "",
                WebSocketVersion.None,
                null,
                SslProtocols.None,
                0
                );

            _ws.Opened += ws_Opened;
            _ws.Closed += ws_Closed;
            _ws.Error += ws_Error;
            _ws.MessageReceived += ws_MessageReceived; ;

            _ws.DataReceived += ws_DataReceived;
            // Open returns at once; the Opened or Error handler runs later.
            _ws.Open();
            return true;
        }

        /// <summary>
        /// The current socket: null before the first open and after releaseSocket.
        /// </summary>
        public WebSocket WebSocket { get => _ws; }

        /// <summary>
        /// Unhooks the socket's events and closes it, so its later close event cannot tear down the
        /// socket that replaces it.
        /// </summary>
        private void releaseSocket()
        {
            if (_ws != null)
            {
                _ws.Opened -= ws_Opened;
                _ws.Closed -= ws_Closed;
                _ws.Error -= ws_Error;
                _ws.MessageReceived -= ws_MessageReceived;

                _ws.DataReceived -= ws_DataReceived;

                // Only a live socket is closed, but the field is nulled either way, so IsAlive
                // reads false afterwards.
                if (_ws.IsAlive())
                {
                    _ws.Close();
                }
                _ws = null;
            }
        }

        // The forms that callers written for the second copy use: this pipe keeps no opened flag to reset, and the third Send
        // argument only names the caller for the log.
        public void Close(string fromModule, bool resetPipeIsOpened) => Close(fromModule);

        public void Send(string sendtext, string sendvalue, string fromModule) => Send(sendtext, sendvalue);

        /// <summary>
        /// Tears the channel down in order. The socket goes first, so no more frames arrive. Then
        /// come the relay timer, the remote-support heartbeat for remote-support devices, the Ime
        /// heartbeat, and the cached remote-support key, pids and pending replies. The finally
        /// block clears IsOpenSOSWebSocket even when a step throws, so the next ws_Opened sends the
        /// remote-support connect command again.
        /// </summary>
        public void Close(string fromModule)
        {
            Log.Information("AirDevicePipe.Close -> name: {0}, from={1},RunTimestamp={2}", _device.Info, fromModule, _runTimestamp);
            try
            {
                releaseSocket();

                closeLBHeart();
                if (_device.IsRemoteSupport)
                {
                    closeRemoteSupportHeartBeat();
                }
                CloseImeHeartBeat();
                initRemoteSupport();
            }
            catch (Exception ex) { Log.Warning(ex, "CloseDevicePipe"); }
            finally
            {
                if (_device != null)
                {
                    _device.IsOpenSOSWebSocket = false;
                }
            }
        }

        #region 处理WebSocket事件
        /// <summary>
        /// 处理WebSocket.Opened事件。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void ws_Opened(object sender, EventArgs e)
        {
            Log.Information("AirDevicePipe.ws_Opened -> name: {0}, status: {1}", _device.Info, _wsStatus);

            // A remote-support device sends the connect command only on the first open after a
            // close or error, because IsOpenSOSWebSocket stays true until one of them clears it.
            // Its session state is reset first, so pids and replies from an earlier session are
            // gone.
            if (_device.IsRemoteSupport)
            {
                if (!_device.IsOpenSOSWebSocket)
                {
                    _device.IsOpenSOSWebSocket = true;
                    initRemoteSupport();
                    sendRemoteSupportConnectCmd(cntUrlRemoteSupportConnect);
                }
            }
            else if (_wsStatus == AirDeviceStatus.Wan)
            {
                // A relay connection now waits for the device's match message. recvRemoteMessage
                // acts on that message only while LinkState is NotMatch.
                _device.LinkState = LinkDeviceStateEnum.NotMatch;
            }
            else
            {
                // LAN connections close any existing Ime heartbeat before starting one;
                // StartImeHeartBeat does nothing while a timer exists. The pipe is then reported
                // connected.
                CloseImeHeartBeat();
                StartImeHeartBeat();
                airSocket.OnCallBack(AirMsgType.DevicePipeConnected, _device);
            }
            // Every route sends one relay heartbeat right after opening. Later ones follow the
            // device's heartbeat events through startLBHeart.
            sendLBHeartbeat();
        }

        /// <summary>
        /// 处理WebSocket.Closed事件。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void ws_Closed(object sender, EventArgs e)
        {
            Log.Information("AirDevicePipe.ws_Closed -> name: {0}, status: {1}", _device.Info, _wsStatus);
            // The break is reported before Close runs, so listeners see it while the timers and
            // remote-support state are still in place.
            airSocket.OnCallBack(AirMsgType.DevicePipeBreak, _device);
            Close("AirDevicePipe.ws_Closed");
        }

        /// <summary>
        /// 处理WebSocket.Error事件。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void ws_Error(object sender, NetErrorEventArgs e)
        {
            // Cleared first, so the next open of a remote-support device sends its connect command
            // again.
            _device.IsOpenSOSWebSocket = false;
            
            Log.Information(e.Exception, "AirDevicePipe.ws_Error -> name: {0}, status: {1}", _device.Info, _wsStatus);

            //区分lan模式和wan模式。
            if (_wsStatus == AirDeviceStatus.Wan)
            {
                _device.LinkState = LinkDeviceStateEnum.ConnectToDataAddressFailed;
            }
            // The SocketException branch acts only on LAN with ConnectionRefused. The device is
            // marked offline and its token cleared, so the next CreateDevicePipe with Default
            // takes the relay route.
            if (e.Exception.GetType().IsEqualOrSubclassOf<SocketException>())
            {
                //Connection Refused (10061)
                if (_wsStatus == AirDeviceStatus.Lan && ((SocketException)e.Exception).SocketErrorCode == SocketError.ConnectionRefused)
                {
                    _device.Status = AirDeviceStatus.OffLine;
                    _device.SetToken7bbEmpty("AirDevicePipe.ws_error");
                }
            }
            // Every error is reported, whichever branch ran above. The socket itself is not closed
            // here.
            airSocket.OnCallBack(AirMsgType.IsSocketError, _device);
        }

        /// <summary>
        /// 处理WebSocket.MessageReceived事件。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void ws_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Frames are enqueued and then drained under _msgsQueueLocker. A thread that arrives
            // while another is parsing leaves its frame for whichever loop reaches it first. Each
            // frame goes to the LAN or remote parser by the status set when the socket was
            // created.
            try
            {
                if (_device == null)
                {
                    Close("AirDevicePipe.ws_MessageReceived");
                    return;
                }

                Log.Debug("AirDevicePipe.ws_MessageReceived -> name: {0}, status: {1}, message: {2}", _device.Info, _wsStatus, e.Message);
                // After AirSocket terminates, frames are still logged but no longer queued or
                // parsed.
                if (airSocket.IsTerminate) { return; }

                _msgsQueue.Enqueue(e.Message);
                while (_msgsQueue.Count > 0)
                {
                    lock (_msgsQueueLocker)
                    {
                        // Checked again inside the lock, because another thread may take the last
                        // frame between the loop test and the lock.
                        if (_msgsQueue.Count > 0)
                        {
                            var strMessage = _msgsQueue.Dequeue();
                            if (_wsStatus == AirDeviceStatus.Lan)
                            {
                                recvLanMessage(strMessage);
                            }
                            else
                            {
                                recvRemoteMessage(strMessage);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Log.Warning(ex, "AirDevicePipe.ws_MessageReceived"); }
        }

        /// <summary>
        /// Forwards binary frames to WebSocketDataReceived unchanged; nothing here is queued or
        /// parsed.
        /// </summary>
        private void ws_DataReceived(object sender, DataReceivedEventArgs e)
        {
            sender.ToObject<WebSocket>();

            if (airSocket.IsTerminate) { return; }
            WebSocketDataReceived?.Invoke(sender, e);
        }

        /// <summary>
        /// 接收Lan局域网数据。
        /// </summary>
        /// <param name="strMessage"></param>
        private void recvLanMessage(string strMessage)
        {
            // Any LAN message counts as an answer to the Ime heartbeat, so the next tick sends a
            // new probe instead of pinging the phone.
            this._hasHeartBeatSuccess = true;

            var strMsgs = strMessage.Split(_sep, StringSplitOptions.RemoveEmptyEntries);

            foreach (var msg in strMsgs)
            {
                // Pieces that fail to parse are skipped; the others are handled one by one.
                var dictMessage = JsonParser.ParseString(msg);
                if (dictMessage == null) { continue; }

                if (dictMessage.ContainsKey("data"))
                {
                    var gdict = dictMessage.GetObject("data");
                    // An auth_failed cause marks the device offline, clears its token and
                    // reconnects. Because the status is now OffLine, CreateDevicePipe picks the
                    // relay URL. Devices that need access authorization are left alone, and the
                    // message is forwarded below in both cases.
                    if(gdict != null && gdict.GetString("cause", false).Compare("auth_failed"))
                    {
                        if (_device.NeedAccessAuthorize == false)
                        {
                            _device.Status = AirDeviceStatus.OffLine;
                            _device.SetToken7bbEmpty("AirDevicePipe->recvLanMessage->auth_failed");
                            Log.Information("AirDevicePipe->lan7bb invalid, name: {0}, dict: {1}", _device.Info, strMessage);
                            CreateDevicePipe("recvLanMessage");
                        }
                    }
                }

                //统一使用当前设备的deviceid
                if (dictMessage.ContainsKey("deviceid"))
                {
                    // A deviceid different from _device.DeviceID is replaced, and a missing one is
                    // added below, so every forwarded message names this device.
                    if (!dictMessage.GetString("deviceid", false).Compare(_device.DeviceID))
                    {
                        dictMessage.Remove("deviceid");
                        dictMessage.Add("deviceid", _device.DeviceID);
                    }
                }
                else { dictMessage.Add("deviceid", _device.DeviceID); }

                // Each parsed piece, auth_failed ones included, is wrapped under a msg key and
                // passed to AirSocket.RecvEvent.
                var message = new JsonObject();
                message.Add("msg", dictMessage);
                airSocket.RecvEvent(message);
            }
        }

        /// <summary>
        /// Reads a match message's body.data, which is itself a JSON string, and updates the
        /// device's LAN address, port and Wi-Fi flag. It calls OnDeviceStatusChanged(Default) when
        /// the address or the Wi-Fi flag changed. For example, a reply with a new address and a
        /// nonzero port writes both and makes one status-change call. A reply with the same address
        /// but usewifi flipped updates only the Wi-Fi flag, yet still makes the call. Errors are
        /// logged, not thrown.
        /// </summary>
        private void checkDeviceStatus(JsonObject dictMessage)
        {
            if (dictMessage == null) { return; }
            try
            {
                var bodyDict = dictMessage.GetObject("body");
                var dictData = bodyDict == null ? null : JsonParser.ParseString(bodyDict.GetString("data", false));
                var ipAddress = string.Empty;
                var socketPort = 0;
                var isChange = false;
                var useWiFi = false;

                if (dictData != null)
                {
                    ipAddress = dictData.GetString("ip", false);
                    socketPort = dictData.GetInt("port");
                    useWiFi = dictData.GetBool("usewifi");
                    // The all-zero address becomes loopback only when no address is stored yet.
                    // With a stored address it is kept, differs from the stored one, and so
                    // replaces it below.
                    if (ipAddress.Compare("0.0.0.0"))
                    {
                        if (_device.NetOption.IPAddress.IsEmpty())
                        {
                            ipAddress = "127.0.0.1";
                        }
                    }
                    // Computed before any update, so a Wi-Fi change alone satisfies the condition
                    // below even when the port or address is missing.
                    isChange = !useWiFi.Equals(_device.NetOption.UseWiFi);
                    // Overwritten from every data block, whether or not anything else changed.
                    _device.EnableE2ee = dictData.GetBool("e2e_encrypt");
                }

                if ((socketPort != 0 && !ipAddress.IsEmpty()) || isChange)//如果返回有效的ip地址，则更新
                {
                    if (!_device.NetOption.IPAddress.Compare(ipAddress))
                    {
                        _device.NetOption.IPAddress = ipAddress;
                        _device.NetOption.Port = socketPort;
                        isChange = true;
                    }

                    if (!useWiFi.Equals(_device.NetOption.UseWiFi))
                    {
                        _device.NetOption.UseWiFi = useWiFi;
                    }
                    if (isChange)
                    {
                        _device.OnDeviceStatusChanged(AirDeviceStatus.Default);
                    }
                }
            }
            catch (Exception ex) { Log.Warning(ex, "checkDeviceStatus"); }
        }

        /// <summary>
        /// 接收远程数据
        /// </summary>
        /// <param name="strMessage"></param>
        private void recvRemoteMessage(string strMessage)
        {
            if (strMessage.IsEmpty()) { return; }

            var dict = JsonParser.ParseJson(strMessage) as JsonObject;
            // Frames that do not parse or have no ptype are only logged, except the heartbeat
            // feedback frame, which sets the Ime heartbeat flag.
            if (dict == null || !dict.ContainsKey("ptype"))
            {
                if (strMessage.Compare(HeartBeatFeedback))
                {
                    Log.Debug("AirDevicePipe.recvHeartBeat -> name: {0}, msg: {1}", _device.Info, strMessage);
                    _hasHeartBeatSuccess = true;
                }
                else if (dict == null)
                {
                    Log.Debug("AirDevicePipe.recvRemoteMessage -> dict is null, msg: {0}", strMessage);
                }
                else
                {
                    Log.Debug("AirDevicePipe.recvRemoteMessage -> dict not contains ptype, msg: {0}", strMessage);
                }
                return;
            }

            // Only typed frames are appended to the device's WsRecvMsg text.
            _device.WsRecvMsg.AppendLine(strMessage);
            var pType = dict.GetString("ptype", false);
            switch (pType)
            {
                case "match":
                    Log.Information("AirDevicePipe->receive match: {0}, linkState: {1}", _device.Info, _device.LinkState);

                    //首次连接Websocket并且未处于连接状态时候才重新CheckLogin
                    if (!_device.IsRemoteSupport && _device.LinkState == LinkDeviceStateEnum.NotMatch)
                    {
                        // This branch runs for a non-remote-support device still in NotMatch,
                        // which ws_Opened sets on relay connections. An access_state of 1 marks
                        // the device as needing access authorization before the status check
                        // below.
                        if (dict.ContainsKey("body"))
                        {
                            var body = dict.GetObject("body");
                            if (body != null && body.ContainsKey("data"))
                            {
                                var bodyData = body.GetObjectByString("data");
                                if (bodyData != null && bodyData.ContainsKey("access_state"))
                                {
                                    _device.NeedAccessAuthorize = bodyData.GetInt("access_state") == 1;
                                }
                            }
                        }

                        checkDeviceStatus(dict);
                        airSocket.OnCallBack(AirMsgType.DeviceMatchSuccess, "", _device);

                        // Check-login is sent only when the device status is Default, which
                        // checkDeviceStatus can have just set. The authorization prompt is raised
                        // as well unless IsLessVer1012 holds.
                        if (_device.Status == AirDeviceStatus.Default)
                        {
                            _device.LinkState = LinkDeviceStateEnum.NotCheckLogin;
                            airSocket.SendCheckLoginCmd(_device, out _, _device.IsFirstCheckLogin);

                            if (_device.NeedAccessAuthorize && !_device.IsLessVer1012())
                            {
                                airSocket.OnCallBack(AirMsgType.NeedAccessAuthorize, _device);
                            }
                        }
                    }
                    break;
                case "response":
                    // Replies to ordinary commands go to AirSocket, which matches them itself.
                    airSocket.RecvResponse(_device, dict);
                    break;
                case "event":
                    recvRemoteEvent(dict);
                    break;
                // Remote-support replies and requests arrive encrypted and are decrypted by etype
                // in recvShareResponse and recvShareRequest.
                case cntRemoteSupport_ResponseKey: //"share_response":
                    recvShareResponse(dict);
                    break;
                case cntRemoteSupport_RequestKey: //"share_request":
                    recvShareRequest(dict);
                    break;
            }
        }

        /// <summary>
        /// Unhooks and disposes the relay timer. The field is nulled in every case, so startLBHeart
        /// sees no old timer.
        /// </summary>
        private void closeLBHeart()
        {
            if (_tmrLBHeart != null)
            {
                _tmrLBHeart.Elapsed -= fireLBHeartBeat;
                _tmrLBHeart.Dispose();
            }
            _tmrLBHeart = null;
        }

        /// <summary>
        /// 开始软心跳,由设备决定时间间隔
        /// </summary>
        private void startLBHeart(int times)
        {
            // The device gives the interval t in seconds, and the one-shot timer fires two seconds
            // before it: t = 30 gives 28000 ms. Each heartbeat event builds a new timer, so sends
            // continue only while events keep arriving. A t of 2 or less gives an interval the
            // Timer rejects, and that exception is logged.
            Log.Information("startLBHeart->{0},Device:{1}", times, _device.Info);
            try
            {
                if (this._tmrLBHeart != null) { this._tmrLBHeart.Elapsed -= fireLBHeartBeat; }
                this._tmrLBHeart = new Timer((times - 2) * 1000);
                this._tmrLBHeart.Elapsed += fireLBHeartBeat;
                this._tmrLBHeart.AutoReset = false;
                this._tmrLBHeart.Start();
            }
            catch (Exception ex) { Log.Warning(ex, "startLBHeart"); }
        }

        /// <summary>
        /// 定时发送软心跳包
        /// </summary>
        /// <param name="sender"></param> <param name="e"></param>
        private void fireLBHeartBeat(object sender, ElapsedEventArgs e)
        {
            Log.Information("fireLBHeartBeat->{0}", _device.Info);
            sendLBHeartbeat();
        }

        /// <summary>
        /// 发送loadBalance channel心跳包
        /// </summary>
        private void sendLBHeartbeat()
        {
            // Goes through Send, so it is dropped while the socket is not alive.
            this.Send(HeartLBBeatPost, "");
        }

        #endregion

        #region 属性
        /// <summary>
        /// 设备是否已经连接
        /// </summary>
        public bool IsAlive { get { return this._ws != null && this._ws.IsAlive(); } }

        /// <summary>
        /// Handles event frames. A heartbeat body re-arms the relay timer with its t. A ps value
        /// drives the login and offline handling. An eventarray carries JSON strings that are
        /// parsed one by one.
        /// </summary>
        private void recvRemoteEvent(JsonObject dict)
        {
            var body = dict.GetObject("body");
            if (body == null) { return; }
            if (body.ContainsKey("heartbeat"))
            {
                var heartbeatTstamp = body.GetInt("t");
                // A t of zero or less leaves the current timer alone, so the relay heartbeat stops
                // after its pending shot.
                if (heartbeatTstamp > 0) { startLBHeart(heartbeatTstamp); }
            }

            if (body.ContainsKey("ps"))
            {
                int ps = body.GetInt("ps");
                Log.Information("recvRemoteEvent-> device = {0} ps = {1} status = {2} linkState = {3} ", _device.Info, ps, _device.Status, _device.LinkState);

                // For a non-remote-support device still in NotMatch, ps 1 acts like a match: the
                // link moves to NotCheckLogin and check-login is sent.
                if (ps == 1 && !_device.IsRemoteSupport && _device.LinkState == LinkDeviceStateEnum.NotMatch)
                {
                    _device.LinkState = LinkDeviceStateEnum.NotCheckLogin;
                    airSocket.SendCheckLoginCmd(_device, out _, _device.IsFirstCheckLogin);
                }

                if (_device.IsRemoteSupport)
                {
                    // For remote support, ps 0 while the status is Default reports the device
                    // offline. Nothing is closed here.
                    if (ps == 0 && _device.Status == AirDeviceStatus.Default)
                    {
                        airSocket.OnCallBack(AirMsgType.DeviceOffLine, _device);
                    }
                }
            }

            if (!body.ContainsKey("eventarray")) { return; }

            var array = body.GetArray("eventarray");
            if (array != null)
                foreach (var json in array)
                {
                    var obj = JsonParser.ParseString(((JsonString)json).Value);
                    if (obj == null || !obj.ContainsKey("event") || !obj.ContainsKey("data"))
                        if (obj.GetString("ptype", false).Compare("device_event"))
                        {
                            var message = new JsonObject();
                            message.Add("msg", obj);
                            airSocket.RecvEvent(message);
                        }
                }
        }

        /// <summary>
        /// Every call to AirSocket goes through this shared instance.
        /// </summary>
        private AirSocket airSocket { get { return AirSocket.ShareInstance; } }
        #endregion

        #region "WebSocket通道上sendmessage"
        /// <summary>
        /// 发生消息。
        /// </summary>
        /// <param name="sendtext">请求内容。</param>
        /// <param name="sendvalue"></param>
        public void Send(string sendtext, string sendvalue = "")
        {
            Log.Debug("AirDevicePipe->Name={2},IsAlive={1},sendtext={0},sendvalue={3}", sendtext, IsAlive, _device == null ? "" : _device.Info, sendvalue);
            // Text goes out only while the socket is alive; otherwise it is dropped without error
            // or queueing. sendvalue is only logged, which lets SendRemoteSupportCmd log the plain
            // body beside the encrypted frame.
            if (_device.IsRemoteSupport)
            {
                if (IsAlive)
                {
                    _ws.Send(sendtext);
                }
            }
            else if (IsAlive)
            {
                _ws.Send(sendtext);
            }
        }

        /// <summary>
        /// Sends the whole array as one binary frame, only while the socket is alive.
        /// </summary>
        public void Post(byte[] bytes)
        {
            if (IsAlive)
            {
                _ws.Send(bytes, 0, bytes.Length);
            }
        }
        #endregion

        #region "checkLogout"
        /// <summary>
        /// With checkLogout false, only the DeviceCheckLogout callback is raised and the pipe stays
        /// open. With true, the logout runs on a ThreadManager thread or inline, and the callback
        /// comes after the close.
        /// </summary>
        public void CheckLogout(bool checkLogout, bool useThread = true, string fromModule = "")
        {
            if (checkLogout)
            {
                Log.Information("CheckLogout->{0}", _device?.Info);
                if (useThread)
                {
                    ThreadManager.ShareInstance.Start("CheckLogout", () => { doCheckLogout(fromModule); }, null);
                }
                else
                {
                    doCheckLogout(fromModule);
                }
            }
            else { airSocket.OnCallBack(AirMsgType.DeviceCheckLogout, _device); }
        }

        private void doCheckLogout(string fromModule)
        {
            Log.Information("doCheckLogout->{0},Device:{1}", fromModule, _device?.Info);
            // The phone is told first, since doCheckLogoutCmd sends only while the device is
            // linked. The token is cleared and the pipe closed afterwards.
            doCheckLogoutCmd();

            _device.SetToken7bbEmpty("AirDevicePipe->CheckLogout");
            Close("CheckLogout");

            airSocket.OnCallBack(AirMsgType.DeviceCheckLogout, _device);
        }

        private void doCheckLogoutCmd()
        {
            if (_device != null && _device.IsLinked)
            {
                // Sent with this client's id. The result is only logged, so a failed request does
                // not stop the logout.
                var url = $"/sdctl/comm/checklogout/?d={airSocket.DeviceID}";
                var result = airSocket.GetDataFromPhone(_device, url, 15, 30, false, false, null, "", "", false, "doCheckLogoutCmd");
                Log.Information("doCheckLogoutCmd->Device={1},result={0}", result.ToString(), _device?.Info);
            }
        }
        #endregion "checkLogout"

        #region "heartbeat"
        public void StartImeHeartBeat()
        {
            // Does nothing while a timer exists or accessibility is off. The flag is set true so
            // the immediate call below sends a probe at once. After that the timer fires every 25
            // s, so each probe has one interval to be answered.
            if (_tmrImeHeartBeat == null && CanStartImeHeartbeat)
            {
                Log.Information("AirDevicePipe.StartImeHeartBeat -> start websocket heartbeat: {0}", _device.Info);
                _hasHeartBeatSuccess = true;
                _tmrImeHeartBeat = new Timer();
                _tmrImeHeartBeat.Interval = 25 * 1000;
                // Removing before adding leaves exactly one subscription on the new timer.
                _tmrImeHeartBeat.Elapsed -= fireImeHeartBeat;
                _tmrImeHeartBeat.Elapsed += fireImeHeartBeat;
                _tmrImeHeartBeat.Start();
                fireImeHeartBeat(null, null);
            }
        }

        public void CloseImeHeartBeat()
        {
            // Stopping, disposing and nulling the timer is what lets StartImeHeartBeat create a
            // fresh one.
            if (_tmrImeHeartBeat != null)
            {
                Log.Information("AirDevicePipe.StopImeHeartBeat -> stop websocket heartbeat: {0}", _device.Info);
                _tmrImeHeartBeat.Stop();
                _tmrImeHeartBeat.Dispose();
                _tmrImeHeartBeat = null;
            }
        }

        public void CloseIme()
        {
            // Only the Ime heartbeat stops; the socket stays open, and DevicePowerSavingMode is
            // reported.
            CloseImeHeartBeat();
            airSocket.OnCallBack(AirMsgType.DevicePowerSavingMode, _device);
            Log.Debug("{0}->CloseIme", _device.Info);
        }

        /// <summary>
        /// 定时发送心跳包。
        /// </summary>
        /// <param name="sender">事件源。</param>
        /// <param name="e">事件参数。</param>
        private void fireImeHeartBeat(object sender, ElapsedEventArgs e)
        {
            try
            {
                // With the flag true, the previous probe was answered, so the flag is cleared and
                // the next probe sent; a dead socket stops the timer instead. With the flag false,
                // no answer came within one interval and recovery starts.
                if (this._hasHeartBeatSuccess)
                {
                    this._hasHeartBeatSuccess = false;
                    Log.Debug("AirDevicePipe.onHeartBeat -> websocket send heartbeat: {0}", _device.Info);
                    if (IsAlive)
                    {
                        this._ws.Send(HeartImeBeatPost);
                    }
                    else
                    {
                        CloseImeHeartBeat();
                    }
                }
                else
                {
                    Log.Debug("AirDevicePipe.onHeartBeat -> websocket heartbeat failed: {0}", _device.Info);
                    // While the device needs access authorization, the failure is ignored. The
                    // timer keeps running, and every tick lands here until a message sets the
                    // flag.
                    if (_device.NeedAccessAuthorize)
                    {
                        return;
                    }
                    // The timer stops before the blocking ping, so no further tick starts while
                    // the ping and reconnects hold this thread.
                    CloseImeHeartBeat();
                    var result = airSocket.GetDataFromPhone(_device, AirPhoneInterface.URL_PING, 15, 30, true, false, null, "", "", true, "fireImeHeartBeat").ToString();
                    Log.Debug("AirDevicePipe.onHeartBeat -> websocket heartbeat ping result: {0}", result);
                    // An empty ping result is treated as no answer. The pipe is closed, the device
                    // marked offline, its token cleared and the break reported, and then
                    // reconnects are tried.
                    if (result.IsEmpty())
                    {
                        Close("AirDevicePipe.onHeartBeat");
                        _device.Status = AirDeviceStatus.OffLine;
                        _device.SetToken7bbEmpty("AirDevicePipe->fireImeHeartBeat");
                        airSocket.OnCallBack(AirMsgType.DevicePipeBreak, null, _device);

                        // At most three reconnect attempts, each after a 10 s wait. The loop ends
                        // early once the status leaves OffLine or authorization becomes needed.
                        // For example, success on the second try means about 20 s of waiting and
                        // two LinkDevice calls.
                        for (int i = 0; _device.Status == AirDeviceStatus.OffLine && i < 3 && _device.NeedAccessAuthorize == false; i++)
                        {
                            // A condition that is never true makes SpinUntil block this thread for
                            // the full 10 s.
                            SpinWait.SpinUntil(() => false, 10 * 1000);
                            Log.Debug("AirDevicePipe.onHeartBeat -> websocket heartbeat reconnect: {0} {1}", i, _device.Info);
                            //ping fail, 最多重连三次
                            airSocket.LinkDevice(_device, false, AirLinkDeviceType.HeartbeatFailed, "onHeartBeat");
                        }
                        Log.Debug("AirDevicePipe.onHeartBeat -> websocket heartbeat reconnect result: {0}", _device.Status);

                        // The final report depends on IsLinked, not on the status the loop
                        // checked.
                        if (_device.IsLinked)
                        {
                            airSocket.OnCallBack(AirMsgType.DevicePipeConnected, null, _device);
                        }
                        else
                        {
                            airSocket.OnCallBack(AirMsgType.DevicePipeAutoReconnectFailed, null, _device);
                        }
                    }
                    //局域网
                    else if (_wsStatus == AirDeviceStatus.Lan)
                    {
                        // The phone answered the ping, so on LAN only the socket is rebuilt. The
                        // explicit Lan status keeps the LAN route and resets the retry count, and
                        // ws_Opened starts the heartbeat again.
                        CreateDevicePipe("AirDevicePipe.onHeartBeat.2", _wsStatus);
                    }
                    else
                    {
                        // On the relay route the socket is kept and the heartbeat restarts with
                        // the flag set true.
                        StartImeHeartBeat();
                    }
                }
            }
            catch (Exception ex) { Log.Warning(ex, "AirDevicePipe.onHeartBeat"); }
        }
        #endregion "heartbeat"

        #region "remote_support(SOS)"

        /// <summary>
        /// Maps each command name to the pid last used for it. recvShareResponse compares reply
        /// pids with the connect and heartbeat entries. It is created on first access and dropped
        /// by initRemoteSupport.
        /// </summary>
        public Dictionary<string, string> PidKeys { get { if (_dictPidKeys == null) { _dictPidKeys = new Dictionary<string, string>(); } return _dictPidKeys; } }

        /// <summary>
        /// Replies to other commands, keyed by pid and held until getRecvMessage takes them.
        /// </summary>
        private Dictionary<string, JsonObject> recvMessages { get { if (_recvMessages == null) { _recvMessages = new Dictionary<string, JsonObject>(); } return _recvMessages; } }

        /// <summary>
        /// One ManualResetEvent per pid awaiting a reply, plus the remote-support heartbeat's event
        /// under _rsHeartbeatKey.
        /// </summary>
        private Dictionary<string, ManualResetEvent> waitResult { get { if (_waitResult == null) { _waitResult = new Dictionary<string, ManualResetEvent>(); } return _waitResult; } }

        /// <summary>
        /// ptype values of remote-support frames. Replies are matched to their requests by pid, not
        /// by type.
        /// </summary>
        private const string cntRemoteSupport_RequestKey = "share_request";
        private const string cntRemoteSupport_ResponseKey = "share_response";
        private const string cntUrlRemoteSupportConnect = "remote_support/connect";
        private const string cntUrlRemoteSupportHeartbeat = "remote_support/heartbeat";
        private const string cntUrlRemoteSupportSetConfig = "remote_support/set_config";
        private const string cntUrlRemoteSupportRequestScreenShare = "remote_support/request_screen_share";
        private const string cntUrlRemoteSupportStreamStatus = "remote_support/webrtc_status";
        private const string cntUrlRemoteSupportSendFile = "remote_support/file";
        private const string cntUrlRemoteSupportSendText = "remote_support/text";
        private const string cntUrlRemoteSupportDisconnect = "remote_support/disconnect";
        private const string cntUrlRemoteSupportDeviceInfo = "remote_support/request_device_info";
        private const string cntUrlRemoteSupportVoip = "remote_support/voip";
        private const string cntUrlRemoteSupportBroadcast = "remote_support/broadcast";
        private const string cntUrlRemoteSupportARCamera = "remote_support/ar_camera";
        private const string cntUrlRemoteSupportSendTip = "remote_support/tip";
        private const string cntUrlRemoteSupportGesture = "remote_support/gesture";
        private const string cntUrlRemoteSupportARRequest = "remote_support/request_ar_camera";
        private const string cntUrlRemoteSupportCloseARCamera = "remote_support/close_ar_camera";

        private Dictionary<string, string> _dictPidKeys;
        private Dictionary<string, ManualResetEvent> _waitResult;
        private Dictionary<string, JsonObject> _recvMessages;
        private byte[] _remoteSupportKey;
        private System.Threading.Timer _tmrRSHeartBeat;
        /// <summary>
        /// Period in milliseconds between successful remote-support heartbeat rounds.
        /// </summary>
        private int _rsheartBeatInterval = 5 * 1000;
        private bool _rsheartBeartSuccess = false;
        /// <summary>
        /// Key of the heartbeat's event in waitResult. Heartbeat replies are recognised through
        /// PidKeys and are never stored as messages.
        /// </summary>
        private const string _rsHeartbeatKey = "#remoteSupport#";

        /// <summary>
        /// Decrypts a share_request body by etype: 4 uses the remote-support key, 1 the personal
        /// key, and other values leave the text as is. It then acknowledges the pid and maps the
        /// command to a callback. Text and file commands go out for the SOS device whose id matches
        /// sender_id and are dropped when none matches.
        /// </summary>
        private void recvShareRequest(JsonObject dictMessage)
        {
            if (dictMessage.ContainsKey("body"))
            {
                var body = dictMessage.GetString("body", false);
                if (body.IsNotEmpty())
                {
                    var etype = dictMessage.GetInt("etype");
                    if (etype == 4)
                    {
                        body = AirHelper.GetDecryptString(body, remoteSupportKey);
                    }
                    else if (etype == 1) { body = AirHelper.GetDecryptString(body, AirCommon.Get_Personal_Key); }

                    // If decryption with the remote-support key leaves the text unchanged, the
                    // personal key is tried on it.
                    if (etype == 4 && body.Compare(dictMessage.GetString("body", false)))
                    {
                        body = AirHelper.GetDecryptString(body, AirCommon.Get_Personal_Key);
                    }

                    Log.Debug("----->recvShareRequest->{0},deviceid={1}", body, _device.DeviceID);
                    var dict = JsonParser.ParseString(body);
                    if (dict != null)
                    {
                        var command = dict.GetString("command", false);
                        var pid = dict.GetString("pid", false);
                        // Every parsed request is acknowledged with code 1 before it is handled,
                        // whatever its command.
                        replyResponse(pid);
                        if (command.Compare(cntUrlRemoteSupportVoip))
                        {
                            airSocket.OnCallBack(AirMsgType.VoipState, dict.GetInt("type"), _device);
                        }
                        else if (command.Compare(cntUrlRemoteSupportDisconnect))
                        {
                            airSocket.OnCallBack(AirMsgType.RtcUserDisconnected, dict.GetInt("type"), _device);
                        }
                        else if (command.Compare(cntUrlRemoteSupportStreamStatus))
                        {
                            // Only status_code 3 is acted on; other stream states are acknowledged
                            // and ignored.
                            if (dict.GetInt("status_code") == 3)
                            {
                                airSocket.OnCallBack(AirMsgType.RtcUserCancelConnect, _device);
                            }
                        }
                        else if (command.Compare(cntUrlRemoteSupportBroadcast) || command.Compare(cntUrlRemoteSupportARCamera))
                        {
                            // Broadcast and AR camera share these codes. Code 1 also records which
                            // of the two started, and codes 2 and 3 keep IsPause in step with the
                            // pause and resume callbacks. Codes outside 0 to 10 are ignored.
                            switch (dict.GetInt("code"))
                            {
                                case 0:
                                    airSocket.OnCallBack(AirMsgType.CloseScreenshot, _device);
                                    break;
                                case 1:
                                    _device.AirMirror.IsPause = false;
                                    _device.AirMirror.IsARCamera = command.Compare(cntUrlRemoteSupportARCamera);
                                    airSocket.OnCallBack(AirMsgType.StartScreensharing, _device);
                                    break;
                                case 2:
                                    _device.AirMirror.IsPause = true;
                                    airSocket.OnCallBack(AirMsgType.PauseScreensharing, _device);
                                    break;
                                case 3:
                                    _device.AirMirror.IsPause = false;
                                    airSocket.OnCallBack(AirMsgType.ResumeScreensharing, _device);
                                    break;
                                case 4: //start app failed
                                    airSocket.OnCallBack(AirMsgType.StartupPluginFail, _device);
                                    break;
                                case 5:
                                    //AR Camera模式下进入天空模式
                                    airSocket.OnCallBack(AirMsgType.ARCameraEnterBackground, _device);
                                    break;
                                case 6:
                                    //AR Camera模式下退出天空模式
                                    airSocket.OnCallBack(AirMsgType.ARCameraEnterForeground, _device);
                                    break;
                                case 7:
                                    //允许SR进入AR Camera模式的Pin码校验
                                    airSocket.OnCallBack(AirMsgType.AllowARCameraAirrow, _device);
                                    break;
                                case 8:
                                    airSocket.OnCallBack(AirMsgType.TouchTooClose, _device);
                                    break;
                                case 9:
                                    airSocket.OnCallBack(AirMsgType.TouchHitTestFailed, _device);
                                    break;
                                case 10:
                                    airSocket.OnCallBack(AirMsgType.ARPrivacyRefused, _device);
                                    break;
                            }
                        }
                        else if (command.Compare(cntUrlRemoteSupportSendText))
                        {
                            var data = dict.GetObject("data");
                            if (data != null)
                            {
                                var senderId = data.GetString("sender_id", false);
                                var device = airSocket.SOSDevices.Find(aa => aa.DeviceID.Compare(senderId));
                                if (device != null)
                                {
                                    airSocket.OnCallBack(AirMsgType.RSReceivedText, data, device);
                                }
                            }
                        }
                        else if (command.Compare(cntUrlRemoteSupportSendFile))
                        {
                            var data = dict.GetObject("data");
                            if (data != null)
                            {
                                var senderId = data.GetString("sender_id", false);
                                var device = airSocket.SOSDevices.Find(aa => aa.DeviceID.Compare(senderId));
                                if (device != null)
                                {
                                    airSocket.OnCallBack(AirMsgType.RSReceivedFile, data, device);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void replyResponse(string pid)
        {
            // The acknowledgement {code: 1, pid} goes out as a share_response, encrypted like
            // every other remote-support command.
            var obj = new JObject()
            {
                { "code", 1 },
                { "pid", pid}
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_ResponseKey);
        }

        /// <summary>
        /// Decrypts like recvShareRequest but without the personal-key retry, then routes by pid.
        /// The connect pid goes to AirSocket.RecvResponse and starts the heartbeat on code 1. The
        /// heartbeat pid sets the success flag on code 1. Any other pid is stored and its waiter
        /// released.
        /// </summary>
        private void recvShareResponse(JsonObject dictMessage)
        {
            if (dictMessage.ContainsKey("body"))
            {
                var body = dictMessage.GetString("body", false);
                if (body.IsNotEmpty())
                {
                    var etype = dictMessage.GetInt("etype");
                    if (etype == 4)
                    {
                        body = AirHelper.GetDecryptString(body, remoteSupportKey);
                    }
                    else if (etype == 1) { body = AirHelper.GetDecryptString(body, AirCommon.Get_Personal_Key); }
                    Log.Debug("=======>recvShareResponse={0}", body);
                    var dict = JsonParser.ParseString(body);
                    if (dict != null)
                    {
                        var pid = dict.GetString("pid", false);
                        if (pid.Compare(getPid(cntUrlRemoteSupportConnect)))
                        {
                            airSocket.RecvResponse(_device, dict);
                            if (dict.GetInt("code") == 1)
                            {
                                //连接成功，定时心跳
                                startRemoteSupportHeartBeat();
                            }
                        }
                        else if (pid.Compare(getPid(cntUrlRemoteSupportHeartbeat)))
                        {
                            if (dict.GetInt("code") == 1)
                            {
                                rsheartBeartSuccess = true;
                            }
                        }
                        else
                        {
                            // The reply is stored before the event is set, so the woken caller
                            // finds it. A reply that arrives before waitRecvMessage registers its
                            // event stays stored, and that caller gets it only after its wait
                            // times out.
                            recvMessages[pid] = dict;
                            resetWaitRecvMessage(pid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string for a command not sent since the last reset.
        /// </summary>
        private string getPid(string key)
        {
            if (PidKeys.ContainsKey(key)) { return PidKeys[key]; }

            return "";
        }

        /// <summary>
        /// Derived once per session and cached until initRemoteSupport clears it. 16 characters are
        /// picked from RS_Key and 8 from DeviceID, and the byte overload combines them by XOR.
        /// </summary>
        private byte[] remoteSupportKey
        {
            get
            {
                if (_remoteSupportKey == null)
                {
                    var data1 = makeRemoteSupportKey(_device.RS_Key, 16);
                    var data2 = makeRemoteSupportKey(_device.DeviceID, 8);
                    _remoteSupportKey = makeRemoteSupportKey(data1, data2);
                }
                return _remoteSupportKey;
            }
        }

        /// <summary>
        /// Forgets the cached key, pid map, waits and stored replies, so the next session derives
        /// its key from the current RS_Key and DeviceID. Cleared events are never set, so a thread
        /// blocked in waitRecvMessage returns only at its timeout.
        /// </summary>
        private void initRemoteSupport()
        {
            _remoteSupportKey = null;
            if (_dictPidKeys != null) { _dictPidKeys.Clear(); }
            _dictPidKeys = null;
            if (_waitResult != null) { _waitResult.Clear(); }
            _waitResult = null;
            if (_recvMessages != null) { _recvMessages.Clear(); }
            _recvMessages = null;
        }

        /// <summary>
        /// Builds the connect request from this computer's details and airSocket.User's fields,
        /// which are null when no user is set. The pid is recorded under the connect key so
        /// recvShareResponse can match the reply. Errors are logged, not thrown.
        /// </summary>
        private void sendRemoteSupportConnectCmd(string cmd)
        {
            try
            {
                var pid = createPid(cntUrlRemoteSupportConnect);

                var deviceInfo = new JObject()
                {
                    {"name", Common.GetComputerName() },
                    {"unique_id", airSocket.DeviceID},
                    {"local_ip", Common.GetIPAddress()},
                    {"manu", ""},
                    {"model", "mac"},
                    {"use_wifi", 0},
                    {"device_type", AirHelper.Biz_Device_Type},
                    {"app_version", Common.GetVersionNumber()},
                    {"support_2d_camera", 1},
                };

                var companyInfo = new JObject()
                {
                    {"id",airSocket.User?.Biz_ID },
                    {"name", airSocket.User?.CompanyName },
                    {"observer_name", airSocket.User?.NickName}
                };

                var userInfo = new JObject()
                {
                    {"account_id",airSocket.User?.AccountId },
                    {"nickname", airSocket.User?.NickName },
                    {"avatar", airSocket.User?.Logo_Url },
                    {"mail", airSocket.User?.Account }
                };

                var obj = new JObject()
                {
                    { "command", cmd },
                    { "pid", pid },
                    { "device_info", deviceInfo },
                    { "company_info", companyInfo },
                    { "user_info", userInfo }
                };
                SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
            }
            catch (Exception ex) { Log.Warning(ex, "sendRemoteSupportConnectCmd"); }
        }

        public void SendRemoteSupportGesture(GestureTypeEnum type, int x, int y, int count = 0)
        {
            // No wait follows. A reply is stored under its pid like any other.
            var pid = createPid(cntUrlRemoteSupportGesture);

            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportGesture },
                { "type", (int)type },
                { "pid", pid },
                { "count", count },
                { "x", x },
                { "y", y }
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
        }

        public void SendARRequest()
        {
            // Blocks up to 30 s for the reply, then passes it, or null on timeout, to the
            // SendARCamera callback.
            var pid = createPid(cntUrlRemoteSupportARRequest);

            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportARRequest },
                { "pid", pid },
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
            waitRecvMessage(pid);
            var data = getRecvMessage(pid);

            //code = 1 ,支持ar
            airSocket.OnCallBack(AirMsgType.SendARCamera, data, _device);
        }

        //关闭AR
        public void SendCloseARCamera()
        {
            var pid = createPid(cntUrlRemoteSupportCloseARCamera);

            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportCloseARCamera },
                { "pid", pid },
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
        }

        /// <summary>
        /// 发送已经打开音视频的通知
        /// 因为app不一定会回复，所以通过WebSocket直接发送，不等待回复
        /// </summary>
        /// <param name="state"></param>
        public bool SendVoipState(VoipStateEnum state, bool waitResult)
        {
            // Returns true only when waitResult is set and a reply with code 1 arrives within 30
            // s; without waiting it always returns false.
            var pid = createPid(cntUrlRemoteSupportVoip);
            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportVoip },
                { "type", (int)state },
                { "pid", pid },
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);

            if (waitResult)
            {
                this.waitRecvMessage(pid);
                var data = getRecvMessage(pid);
                if (data != null)
                {
                    return data.GetInt("code") == 1;
                }
            }

            return false;
        }

        public void SendScreenReady()
        {
            // The SendScreenReady callback is raised right after sending, without waiting for the
            // device.
            var pid = createPid(cntUrlRemoteSupportRequestScreenShare);
            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportRequestScreenShare },
                { "pid", pid },
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);

            airSocket.OnCallBack(AirMsgType.SendScreenReady, _device);
        }

        public void SendStreamStatus(RemoteSupportStreamStatus status)
        {
            var pid = createPid(cntUrlRemoteSupportStreamStatus);
            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportStreamStatus },
                { "pid", pid },
                { "status_code", (int)status },
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
        }

        public JsonObject SendRemoteSupportFile(TaskInfo taskInfo)
        {
            // Uses the task's own pid, so the reply is matched to this transfer. Returns the
            // reply, or null after a 30 s timeout. image_drawn is true only for transfers from
            // RemoteSupport_SR.
            var pid = createPid(cntUrlRemoteSupportSendFile, taskInfo.Pid.ToString());
            var imageSize = new JObject()
            {
                {"height", (int)taskInfo.ImageSize.Height },
                {"width", (int)taskInfo.ImageSize.Width }
            };

            var data = new JObject()
            {
                {"file_type", (int)taskInfo.FileType },
                {"file_name", taskInfo.FileName },
                {"file_hash", taskInfo.CloudHash },
                {"file_size", taskInfo.FileSize },
                {"duration", taskInfo.Duration },
                {"timestamp", DateTimeHelper.CurrentUnixMilliseconds.ToString() },
                {"sender_id",airSocket.DeviceID },
                {"download_url", taskInfo.Download_Url },
                {"thumb_url", taskInfo.Thumb_Url },
                {"expire", DateTimeHelper.ToUnixSeconds(taskInfo.ExpireTime) },
                {"image_size", imageSize },
                {"image_drawn", taskInfo.TransferFrom == AirTransferFrom.RemoteSupport_SR },
                {"file_key", taskInfo.CloudKey },
            };

            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportSendFile },
                { "pid", pid },
                { "data", data }
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
            waitRecvMessage(pid);
            return getRecvMessage(pid);
        }

        public void SendRemoteSupportTip(string tip, int tipType, string value, string description)
        {
            // The message is sent and no reply is awaited.
            var pid = createPid(cntUrlRemoteSupportSendTip);
            var data = new JObject()
            {
                {"content", tip },
                {"type", tipType },
                {"value", value},
                {"description", description},
                {"timestamp", DateTimeHelper.CurrentUnixMilliseconds },
                {"sender_id", airSocket.DeviceID }
            };

            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportSendTip },
                { "pid", pid },
                { "data", data }
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
        }

        public JsonObject SendRemoteSupportText(TaskInfo taskInfo)
        {
            // Same pattern as the file send: the task's pid, a 30 s wait, then the reply or null.
            var pid = createPid(cntUrlRemoteSupportSendText, taskInfo.Pid.ToString());
            var data = new JObject()
            {
                {"content", taskInfo.Body },
                {"timestamp", DateTimeHelper.CurrentUnixMilliseconds },
                {"sender_id", airSocket.DeviceID }
            };

            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportSendText },
                { "pid", pid },
                { "data", data }
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
            waitRecvMessage(pid);
            return getRecvMessage(pid);
        }

        public JsonObject GetRemoteSupportDeviceInfo(long loadPid)
        {
            // Returns the reply with load_pid added. After a timeout it returns an object holding
            // only load_pid, so callers always get a non-null result.
            var pid = createPid(cntUrlRemoteSupportDeviceInfo);
            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportDeviceInfo },
                { "pid", pid },
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
            waitRecvMessage(pid);

            var message = getRecvMessage(pid);
            if (message == null) { message = new JsonObject(); }
            message.Add("load_pid", loadPid);
            return message;
        }

        public void SendStopRemoteSupportCmd()
        {
            // The disconnect is sent without waiting; local teardown happens in Close.
            var pid = createPid(cntUrlRemoteSupportDisconnect);
            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportDisconnect },
                { "pid", pid },
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
        }

        public void SendRemoteSupportCmd(string body, string ptype = cntRemoteSupport_RequestKey)
        {
            // Encrypts the JSON body with the session key and wraps it in an envelope with the
            // ptype, a millisecond bid, etype 4 and the device's RS_Key. Etype 4 is the value the
            // receive paths decrypt with the same key. The plain body goes to Send only for
            // logging. Failures, key derivation included, are logged, not thrown.
            try
            {
                var inBody = body;
                body = AirHelper.GetEncryptString(body, remoteSupportKey);
                var obj = new JObject
                {
                    { "from", "mac" },
                    { "ver",  Common.GetVersionNumber() },
                    { "ptype", ptype },
                    { "bid", DateTimeHelper.CurrentUnixMilliseconds },
                    { "etype", "4" },
                    { "rskey", _device.RS_Key },
                    { "body", body }
                };
                var str = obj.ToString(Formatting.None);
                Send(str, inBody);
            }
            catch (Exception ex) { Log.Warning(ex, "SendRemoteSupport"); }
        }

        /// <summary>
        /// Picks len characters spread over the token, with step d = token.Length / len and index
        /// i*d + i%d. For example, 32 characters with len 16 give d = 2 and indexes 0, 3, 4, 7, 8,
        /// 11 and so on, up to 31. The last index stays below len*d, so it is always inside the
        /// token. A token shorter than len makes d zero, and i % d then throws
        /// DivideByZeroException, which the catch of the calling send or receive path logs.
        /// </summary>
        private string makeRemoteSupportKey(string token, int len)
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
        /// Both strings go through Common.FromHexString, and the first array is XORed in place with
        /// the second, repeated; cnt always equals i. For example, with 8 bytes against 4, byte 5
        /// is XORed with arr2[1]. The result has the first array's length.
        /// </summary>
        private byte[] makeRemoteSupportKey(string key1, string key2)
        {
            var arr1 = Common.FromHexString(key1);
            var arr2 = Common.FromHexString(key2);
            var cnt = 0;
            for (var i = 0; i < arr1.Length; i++)
            {
                arr1[i] = (byte)(arr1[i] ^ arr2[cnt % arr2.Length]);
                cnt++;
            }
            return arr1;
        }

        public bool SetRemoteSupportConfig(JObject data)
        {
            // Sent with the default share_request ptype. True only for a code-1 reply within 30 s.
            var pid = createPid(cntUrlRemoteSupportSetConfig);
            var body = new JObject()
            {
                { "command", cntUrlRemoteSupportSetConfig },
                { "pid", pid },
                {"data", data }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            waitRecvMessage(pid);
            var message = getRecvMessage(pid);

            return message != null && message.GetInt("code") == 1;

        }

        /// <summary>
        /// Uses vpid when given, else the device's CurrentPid, and records it under the command
        /// key, replacing the pid stored earlier for that command.
        /// </summary>
        private string createPid(string key, string vpid = "")
        {
            var pid = vpid.IsNotEmpty() ? vpid : _device.CurrentPid;
            PidKeys[key] = pid;
            return pid;
        }

        /// <summary>
        /// Takes the stored reply and removes it, so each reply is returned once; null when none
        /// arrived.
        /// </summary>
        private JsonObject getRecvMessage(string pid)
        {
            JsonObject message = null;
            if (recvMessages.ContainsKey(pid)) { message = recvMessages[pid]; recvMessages.Remove(pid); }
            return message;
        }

        /// <summary>
        /// Registers a fresh unset event for the pid, replacing any earlier one, and blocks the
        /// calling thread for up to timeout seconds (30 gives 30000 ms) until resetWaitRecvMessage
        /// sets it.
        /// </summary>
        private void waitRecvMessage(string pid, int timeout = 30)
        {
            waitResult[pid] = new ManualResetEvent(false);
            waitResult[pid].Reset();
            waitResult[pid].WaitOne(timeout * 1000);
        }

        /// <summary>
        /// Releases the waiter for this pid and removes its entry. With no waiter it does nothing,
        /// and the stored reply waits for getRecvMessage.
        /// </summary>
        private void resetWaitRecvMessage(string pid)
        {
            if (waitResult.ContainsKey(pid))
            {
                //盲等已完成，释放完成事件
                waitResult[pid].Set();

                //删除WaitResult
                waitResult.Remove(pid);
            }
        }

        /// <summary>
        /// Setting true also sets the heartbeat's event, if one exists, so
        /// tmrRSHeartBeat_FireMethod wakes early. Setting false leaves the event alone.
        /// </summary>
        private bool rsheartBeartSuccess
        {
            get => _rsheartBeartSuccess;
            set
            {
                if (value && waitResult.ContainsKey(_rsHeartbeatKey))
                {
                    waitResult[_rsHeartbeatKey].Set();
                }

                _rsheartBeartSuccess = value;
            }
        }

        /// <summary>
        /// Each read creates the event if needed and resets it, so a read right before WaitOne
        /// starts a fresh wait.
        /// </summary>
        private ManualResetEvent rsheartBeatWaitDone
        {
            get
            {
                if (!waitResult.ContainsKey(_rsHeartbeatKey))
                {
                    waitResult[_rsHeartbeatKey] = new ManualResetEvent(false);
                }

                waitResult[_rsHeartbeatKey].Reset();
                return waitResult[_rsHeartbeatKey];
            }
        }

        /// <summary>
        /// Creates the timer once per session. Due time 0 runs the first round at once; the fire
        /// method then re-arms it every 5 s after each successful round.
        /// </summary>
        private void startRemoteSupportHeartBeat()
        {
            if (_tmrRSHeartBeat == null)
            {
                Log.Verbose("start remote support heartBeat -> name: {0}", _device.Info);
                _tmrRSHeartBeat = new System.Threading.Timer((state) =>
                {
                    tmrRSHeartBeat_FireMethod();
                }, null, 0, _rsheartBeatInterval);
            }
        }

        /// <summary>
        /// Disposes and nulls the timer, which also ends a round in progress at its next loop
        /// check.
        /// </summary>
        private void closeRemoteSupportHeartBeat()
        {
            try
            {
                if (_tmrRSHeartBeat != null)
                {
                    _tmrRSHeartBeat.Dispose();
                    _tmrRSHeartBeat = null;
                }
            }
            catch (Exception ex) { Log.Warning(ex, "AirMirror.StopHeartBeat"); }
        }

        private void sendRSHeartbeat()
        {
            var pid = createPid(cntUrlRemoteSupportHeartbeat);
            var obj = new JObject()
            {
                { "command", cntUrlRemoteSupportHeartbeat },
                { "pid", pid},
            };
            SendRemoteSupportCmd(obj.ToString(Formatting.None), cntRemoteSupport_RequestKey);
        }

        /// <summary>
        /// 心跳定时器方法，附有重试操作。
        /// </summary>
        private void tmrRSHeartBeat_FireMethod()
        {
            try
            {
                // The timer is paused for the whole round, so rounds never overlap. It is re-armed
                // only after a success.
                _tmrRSHeartBeat?.Change(-1, -1);

                int i = 0; //重试次数
                int rTimes = 3;
                do
                {
                    // A timer disposed by Close ends the round without a disconnect callback.
                    if (_tmrRSHeartBeat == null) { return; }
                    // The flag is cleared before sending and the event reset after it. The flag
                    // decides success, so a reply that lands before the reset still counts, just
                    // after the full 3 s wait. Three unanswered attempts take about 9 s.
                    rsheartBeartSuccess = false;
                    sendRSHeartbeat();
                    rsheartBeatWaitDone.WaitOne(3 * 1000);
                    if (rsheartBeartSuccess) { break; }
                    i++;
                }
                while (i < rTimes);

                // After three unanswered attempts the disconnect is reported and the timer stays
                // paused. startRemoteSupportHeartBeat only builds a timer when the field is null,
                // so a new one starts only after Close disposes this one.
                if (rsheartBeartSuccess)
                {
                    _tmrRSHeartBeat?.Change(_rsheartBeatInterval, _rsheartBeatInterval);
                }
                else
                {
                    Log.Information("AirDevicePipe.tmrRSHeartBeat_FireMethod -> heart beat failure, Name={0}", _device.Info);
                    //多次心跳均无回应，视为对端未启动，处理断开连接
                    airSocket?.OnCallBack(AirMsgType.RtcDisconnected, _device);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.tmrHeartBeat_FireMethod");
            }
        }
        #endregion
    }
}
