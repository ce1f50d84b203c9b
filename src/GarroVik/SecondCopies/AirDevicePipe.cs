using System;
using System.Collections.Generic;
using WebSocket4Net;
using SuperSocket.ClientEngine;
using Foundation;
using quameVik.Android;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Timers;
using System.Threading;
using System.Net;
using quameVik.CoreFoundation;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    #region Pipe
    /// <summary>
    /// One instance per AirDevice; the device reference is readonly and never changes after
    /// construction, while the socket behind it is replaced on every CreateDevicePipe.
    /// </summary>
    public class AirDevicePipe : NSObject
    {
        #region property
        /// <summary>
        /// CRLF is the only delimiter used to split a LAN frame that carries several JSON packets;
        /// empty pieces are dropped by RemoveEmptyEntries.
        /// </summary>
        private readonly String[] seperators = { "\r\n" };
        private readonly AirDevice device;
        private WebSocket webSocket;
        /// <summary>
        /// Counts timeout-driven reopen attempts made by WebSocket_Error, capped at 3. It is
        /// cleared by Reset and by a successful open. While it is non-zero, WebSocket_Closed skips
        /// the break notification and the teardown.
        /// </summary>
        private int reopenTimes = 0;
        /// <summary>
        /// Counts consecutive code-0 Target_Ack replies for a remote-support device whose status is
        /// no longer Default. Once it passes 2, DeviceOffLine is raised. It is zeroed on each new
        /// socket and on a code-1 reply.
        /// </summary>
        private int m_reLinkTimes = 0;
        /// <summary>
        /// Unix milliseconds at which the current socket was started; read through RunTimestamp.
        /// </summary>
        private long runtimestamp = 0;

        /// <summary>
        /// Set true when any LAN message or a WAN "live" arrives, and cleared just before each IME
        /// ping, so the next IME tick can tell whether anything came back in between.
        /// </summary>
        private bool heartbeatIsOk = true;
        System.Timers.Timer imeHeartbeatTimer;
        /// <summary>
        /// Serialises URL building and socket creation in CreateDevicePipe.
        /// </summary>
        private readonly object Lock = new object();
        /// <summary>
        /// Guards dequeue-and-dispatch of received text so that only one thread parses a queued
        /// message at a time.
        /// </summary>
        private readonly object rmsgLock = new object();
        System.Timers.Timer heartbeattTimer;
        /// <summary>
        /// Backing delegate for WebSocketDataReceived; binary frames from the socket are forwarded
        /// to it unchanged.
        /// </summary>
        private EventHandler<WebSocket4Net.DataReceivedEventArgs> WebSocketDataReceivedHandler;
        public event EventHandler<WebSocket4Net.DataReceivedEventArgs> WebSocketDataReceived
        {
            // Lock-free add: Delegate.Combine is retried until CompareExchange swaps in the new
            // delegate with no other thread having changed the field in between.
            add
            {
                EventHandler<WebSocket4Net.DataReceivedEventArgs> original;
                EventHandler<WebSocket4Net.DataReceivedEventArgs> newDelegate;

                do
                {
                    original = WebSocketDataReceivedHandler;
                    newDelegate = (EventHandler<WebSocket4Net.DataReceivedEventArgs>)Delegate.Combine(original, value);
                } while (original != System.Threading.Interlocked.CompareExchange<EventHandler<WebSocket4Net.DataReceivedEventArgs>>(
                    ref WebSocketDataReceivedHandler, newDelegate, original));
            }
            // Lock-free remove with the same retry loop as add; removing a handler that was never
            // added leaves the delegate as it was.
            remove
            {
                EventHandler<WebSocket4Net.DataReceivedEventArgs> original;
                EventHandler<WebSocket4Net.DataReceivedEventArgs> newDelegate;
                do
                {
                    original = WebSocketDataReceivedHandler;
                    newDelegate = (EventHandler<WebSocket4Net.DataReceivedEventArgs>)Delegate.Remove(original, value);
                }
                while (original != System.Threading.Interlocked.CompareExchange<EventHandler<WebSocket4Net.DataReceivedEventArgs>>(
                    ref WebSocketDataReceivedHandler, newDelegate, original));
            }
        }

        /// <summary>
        /// Tri-state guard. Null means no pipe, so CreateDevicePipe may start one. False means a
        /// socket is being opened. True means Opened has fired. Error, Closed and Close with its
        /// default argument set it back to null.
        /// </summary>
        public Boolean? PipeIsOpened = null;
        /// <summary>
        /// Inbound text messages waiting to be drained by WebSocket_MessageReceived.
        /// </summary>
        private Queue<string> q_wsRecvMsgs = new Queue<string>();

        /// <summary>
        /// Remote-support tracking maps, created lazily through their properties: command to latest
        /// pid, pid to waiting event, and pid to received reply body. ResetRTCConfigParams drops
        /// all three.
        /// </summary>
        private Dictionary<string, string> m_pidKeys;
        private Dictionary<string, ManualResetEvent> m_dictWait;
        private Dictionary<string, JsonObject> m_legacy;
        /// <summary>
        /// Cached key bytes derived from the device's RS_Key and Target_DeviceID; set back to null
        /// on reset so the next session derives the key again.
        /// </summary>
        private byte[] m_remoteSupportKey;
        /// <summary>
        /// Periodic remote-support check timer. Besides driving ticks, its non-null value tells
        /// RecheckRemoteSupport that remote-support mode is still active.
        /// </summary>
        private System.Threading.Timer _timer_remoteSupportWS;
        /// <summary>
        /// Milliseconds between remote-support checks, and also the wait allowed for each
        /// SupportCheck attempt.
        /// </summary>
        private int _interval_CheckRemoteSupport = 5000;

        /// <summary>
        /// True only when the device has a ControlMirror whose IsAccessibilityOn is true; a missing
        /// device or mirror gives false.
        /// </summary>
        public bool CanStartImeHeartbeat
        {
            get
            {
                return device?.ControlMirror?.IsAccessibilityOn == true;
            }
        }

        public long RunTimestamp
        {
            get {
                return runtimestamp;
            }
        }

        /// <summary>
        /// Connection mode fixed when the pipe was created. It selects LAN or non-LAN message
        /// parsing, the URL, the TLS settings and several error reactions.
        /// </summary>
        AirDeviceStatus status = AirDeviceStatus.Default;

        public AirDeviceStatus Status
        {
            get
            {
                return status;
            }
        }

        public bool HeartbeatIsOk
        {
            get
            {
                return heartbeatIsOk;
            }
        }

        /// <summary>
        /// Shorthand for the shared AirSocket instance; here it is read only for its IsTerminate
        /// flag.
        /// </summary>
        private AirSocket Garrovik
        {
            get
            {
                return AirSocket.Shares;
            }
        }
        #endregion

        #region construtor

        /// <summary>
        /// Only stores the device; no socket exists until CreateDevicePipe is called.
        /// </summary>
        public AirDevicePipe(AirDevice dev)
        {
            device = dev;
        }
        #endregion

        #region public
        /// <summary>
        /// Clears the timeout reopen counter, so that a later Closed event notifies the break and
        /// tears the pipe down again.
        /// </summary>
        public void Reset()
        {
            reopenTimes = 0;
        }
        /// <summary>
        /// Starts a socket only when no pipe exists (PipeIsOpened null) and returns
        /// StartWebSocket's result. It returns false for a null device, a terminating AirSocket, a
        /// pipe already starting or open, an empty URL, or any exception. A status argument other
        /// than Default overrides the device's own status.
        /// </summary>
        public bool CreateDevicePipe(string fromModule, AirDeviceStatus status = AirDeviceStatus.Default)
        {
            try
            {
                if(device == null) {
                    return false;
                }
                if(Garrovik.IsTerminate == true) {
                    return false;
                }
                if (PipeIsOpened == null)
                {
                    // Set to false before the lock is taken, so a concurrent second call sees a
                    // pipe already in progress and backs out through the else branch.
                    PipeIsOpened = false;
                    Log.Debug("启动一个新Pipe", device.Info, fromModule, status, runtimestamp);

                    lock (Lock)
                    {
                        String dataurl = "";
                        // Example: called with Default while device.Status is Lan, the pipe runs
                        // in Lan mode. Called with Wan by the timeout retry, it runs in Wan mode
                        // whatever the device reports.
                        this.status = (status == AirDeviceStatus.Default) ? device.Status : status;
                        if (this.status == AirDeviceStatus.Lan)
                        {
                            // LAN devices are reached directly by IP. TLS-capable ones use the wss
                            // port and the others the ws port, both passing Token7bb as the token
                            // query value (empty when null).
                            if (device.UseTls12() == true)
                            {
                                dataurl = $"wss://{device.NetOption.IPAddress}:{device.NetOption.WssPort}?token={device.Token7bb ?? ""}";
                            }
                            else
                            {
                                dataurl = $"ws://{device.NetOption.IPAddress}:{device.NetOption.WsPort}?token={device.Token7bb ?? ""}";
                            }
                        }
                        else
                        {
                            // Every non-LAN status connects to the server data URL. Remote-support
                            // devices use it as given; the others get basic client info appended
                            // by WebHelper.
                            dataurl = device.IsRemoteSupport ? device.LBSData.RealDataUrl :
                                WebHelper.Shares.AppendBasicInfoToUrl(device.LBSData.RealDataUrl);
                        }

                        return StartWebSocket(dataurl, fromModule);
                    }
                }
                else
                {
                    // A call while a pipe is starting or open only logs here and falls through to
                    // return false.
                    Log.Warning($"启动一个新Pipe：{device?.Info ?? ""} pipeIsOpened={PipeIsOpened}");
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Log.Warning(ex, $"启动一个新Pipe 异常");
            }
            return false;
        }


        /// <summary>
        /// Builds and opens a new WebSocket for the URL. True only means Open was issued; success
        /// or failure arrives later through the Opened, Error and Closed handlers.
        /// </summary>
        Boolean StartWebSocket(String url, string fromModule)
        {
            // An empty URL returns false before any socket exists. PipeIsOpened stays false, so
            // later CreateDevicePipe calls are refused until Close resets it.
            if (url.IsEmpty())
            {
                Log.Warning("webSocket url为空");
                return false;
            }
            // Every new socket starts with a fresh relink counter and a new start time.
            m_reLinkTimes = 0;
            runtimestamp = DateTimeHelper.CurrentUnixMilliseconds;
            Log.Debug("启动webSocket", device?.Info, this.status, url, fromModule, runtimestamp);

            // The user agent is a format template filled with the configured language name.
            String userAgent = string.Format(AirSetting.UrlGarroVik, AirConfig.Shares.FilterLanguageName);
            webSocket = new WebSocket(url, "", null, null, userAgent);
            // For TLS devices, certificate-chain and host-name errors are tolerated only on a LAN
            // pipe; for any other status both flags are set false.
            if (device.UseTls12())
            {
                //如果SSL协议的版本更新，这里需要修改
                webSocket.Security.AllowCertificateChainErrors = (this.status == AirDeviceStatus.Lan);
                webSocket.Security.AllowNameMismatchCertificate = (this.status == AirDeviceStatus.Lan);
            }
            //设置安全协议
            if (this.status == AirDeviceStatus.Wan)
            {
                // WAN connections are limited to TLS 1.0, 1.1 and 1.2.
                webSocket.Security.EnabledSslProtocols = SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls;
            }
            // Handlers are attached before Open so that neither Opened nor an immediate Error can
            // be missed. Close detaches the same five handlers.
            webSocket.Opened += WebSocket_Opened;
            webSocket.Closed += WebSocket_Closed;
            webSocket.Error += WebSocket_Error;
            webSocket.MessageReceived += WebSocket_MessageReceived;
            webSocket.DataReceived += WebSocket_DataReceived;
            webSocket.Open();
            return true;
        }

        public WebSocket WebSocket
        {
            get {
                return webSocket;
            }
        }
        /// <summary>
        /// Tears down the current socket and all per-connection state. With resetPipeIsOpened
        /// false, PipeIsOpened keeps its value, so CreateDevicePipe keeps refusing until something
        /// sets it back to null.
        /// </summary>
        public void Close(String fromModule, bool resetPipeIsOpened = true)
        {
            if (resetPipeIsOpened == true)
            {
                PipeIsOpened = null;
            }

            try
            {
                if (webSocket != null)
                {
                    // The handlers are removed before Close, so events raised while this socket
                    // shuts down never reach the pipe.
                    webSocket.Opened -= WebSocket_Opened;
                    webSocket.Closed -= WebSocket_Closed;
                    webSocket.Error -= WebSocket_Error;
                    webSocket.MessageReceived -= WebSocket_MessageReceived;
                    webSocket.DataReceived -= WebSocket_DataReceived;
                    webSocket.Close();
                    webSocket = null;
                }
                // The heartbeat and IME timers are stopped even when no socket existed; the
                // remote-support check timer is stopped only for remote-support devices.
                RemoveHeartbeatTimer();
                if (device.IsRemoteSupport)
                {
                    StopRemoteSupportHeartbeat();
                }
                CloseImeHeartBeat();
                // Drops pids, pending waits, stored replies and the derived key, so the next
                // session starts from empty maps.
                ResetRTCConfigParams();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "close exception");
            }
            finally
            {
                // IsOpenedWebSocket is cleared even if an earlier teardown step threw.
                if (device != null)
                {
                    device.IsOpenedWebSocket = false;
                }
            }
        }

        /// <summary>
        /// Events from a socket that is no longer the current one are ignored. On open, a
        /// remote-support device sends CheckPassword once per session, guarded by
        /// IsOpenedWebSocket. A WAN device moves to NotMatch and waits for a Target_Ack code. Any
        /// other connection restarts the IME heartbeat. Every path then raises
        /// DevicePipeSocketIsOpened and sends a first heartbeat.
        /// </summary>
        void WebSocket_Opened(object sender, EventArgs e)
        {
            if (sender.Equals(webSocket) == false)
            {
                Log.Warning("WebSocket_Opened sender is not webSocket");
                return;
            }
            PipeIsOpened = true;

            Log.Information("webSocket已打开", device.Info, status);
            // A successful open ends any running timeout-retry sequence.
            reopenTimes = 0;

            if (device.IsRemoteSupport)
            {
                if (device.IsOpenedWebSocket == false)
                {
                    device.IsOpenedWebSocket = true;
                    // Key and pid state are reset before CheckPassword, so the request is
                    // encrypted with a key derived for this device and tracked in empty maps.
                    ResetRTCConfigParams();
                    SendRemoteSupportCheckPassword("CheckPassword", device.UnattendedPassword ?? "");
                }
            }
            else if (status == AirDeviceStatus.Wan)
            {
                device.LinkState = LinkDeviceStateEnum.NotMatch;
            }
            else
            {
                // Closing first means StartImeHeartBeat, which does nothing while a timer exists,
                // always creates a fresh timer and sends an immediate ping.
                CloseImeHeartBeat();
                StartImeHeartBeat();
            }

            AirSocket.Shares.OnCallBack(AirMsgType.DevicePipeSocketIsOpened, device);

            // The first heartbeat goes out at once. Later ones are scheduled by Reset_Heartbeat
            // whenever a Target_Ack reports a timeout.
            SendHeartbeat();
        }

        /// <summary>
        /// A close that happens while a timeout retry is pending (reopenTimes non-zero) is left
        /// alone. Otherwise the pipe reports DevicePipeBreak and closes itself fully.
        /// </summary>
        void WebSocket_Closed(object sender, EventArgs e)
        {
            if (sender.Equals(webSocket) == false)
            {
                Log.Warning("WebSocket_Closed sender is not webSocket");
                return;
            }
            PipeIsOpened = null;

            if (reopenTimes == 0)
            {
                Log.Information("webSocket关闭，直接通知Socket断开", device.Info, status);
                AirSocket.Shares.OnCallBack(AirMsgType.DevicePipeBreak, device);
                this.Close("webSocket_Closed", true);
            }
        }

        /// <summary>
        /// A refused LAN connection marks the device offline and clears its Token7bb. A timeout is
        /// retried up to three times: each retry blocks this callback for 3 seconds, calls
        /// CreateDevicePipe with Wan status and returns without the error callback. Any other
        /// error, or a fourth timeout, clears IsOpenedWebSocket, sets the WAN link state to failed
        /// and raises IsSocketError.
        /// </summary>
        void WebSocket_Error(object sender, ErrorEventArgs e)
        {
            if (sender.Equals(webSocket) == false)
            {
                Log.Warning("WebSocket_Error sender is not webSocket");
                return;
            }
            // Resetting to null here lets the retry below pass CreateDevicePipe's guard.
            PipeIsOpened = null;

            Log.Information(e.Exception, $"webSocket回调Error", device.Info, status);
            if (e.Exception.GetType().IsEqualOrSubclassOf<SocketException>())
            {
                if (status == AirDeviceStatus.Lan && ((SocketException)(e.Exception)).SocketErrorCode == SocketError.ConnectionRefused)
                {
                    device.Status = AirDeviceStatus.OffLine;
                    device.SetToken7bbEmpty("ConnectionRefused");
                }
                if (reopenTimes < 3 && (((SocketException)(e.Exception)).SocketErrorCode == SocketError.TimedOut))
                {
                    reopenTimes++;
                    // The predicate never returns true, so SpinUntil simply blocks the calling
                    // thread for the full 3 seconds.
                    SpinWait.SpinUntil(() => { return false; }, 3 * 1000);
                    Log.Debug("超时错误，尝试第{0}次重新启动webSocket", reopenTimes);
                    CreateDevicePipe("reOpenWebSocket", AirDeviceStatus.Wan);
                    return;
                }
            }
            device.IsOpenedWebSocket = false;
            if (status == AirDeviceStatus.Wan)
            {
                device.LinkState = LinkDeviceStateEnum.ConnectToDataAddressFailed;
            }
            AirSocket.Shares.OnCallBack(AirMsgType.IsSocketError, device);
        }

        /// <summary>
        /// Queues the text, then drains the queue under rmsgLock, handing each message to the LAN
        /// or non-LAN parser by the pipe's status. A missing device makes the pipe close itself. If
        /// a parser throws, the exception is logged and any messages still queued wait for the next
        /// receive to drain them.
        /// </summary>
        void WebSocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (sender.Equals(webSocket) == false)
            {
                Log.Warning("WebSocket_MessageReceived sender is not webSocket");
                return;
            }

            try
            {
                if (device == null)
                {
                    Close("device == null", true);
                    return; //有可能在无法手动回收对象时，直接置device为null;
                }
                Log.Debug("webSocket接收信息", device.Info, status, e.Message);
                q_wsRecvMsgs.Enqueue(e.Message);
                // The count is tested again inside the lock because another callback thread may
                // have emptied the queue between the outer test and taking the lock.
                while (q_wsRecvMsgs.Count > 0)
                {
                    lock (rmsgLock)
                    {
                        if (q_wsRecvMsgs.Count > 0)
                        {
                            var msg = q_wsRecvMsgs.Dequeue();
                            if (status == AirDeviceStatus.Lan)
                            {
                                WebSocket_MessageReceived_Lan(msg);
                            }
                            else
                            {
                                WebSocket_MessageReceived_Wan(msg);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "device == null");
            }
        }
        /// <summary>
        /// Binary frames are not parsed here; after the current-socket check they are passed
        /// straight to WebSocketDataReceived subscribers.
        /// </summary>
        void WebSocket_DataReceived(object sender, WebSocket4Net.DataReceivedEventArgs e)
        {
            if (sender.Equals(webSocket) == false)
            {
                Log.Warning("WebSocket_DataReceived sender is not webSocket");
                return;
            }
            WebSocket ws = sender.ToObject<WebSocket>();
            WebSocketDataReceivedHandler?.Invoke(sender, e);
        }

        /// <summary>
        /// Any LAN message counts as a heartbeat reply. The text is split on CRLF and each piece
        /// parsed as JSON; pieces that fail to parse are skipped. A data.cause of auth_failed on a
        /// device that does not need access authorization forces it offline, clears Token7bb and
        /// recreates the pipe. Every packet then gets deviceid set to this device's DeviceID and is
        /// wrapped as {msg: packet} for RecvEvent.
        /// </summary>
        void WebSocket_MessageReceived_Lan(string msg)
        {
            heartbeatIsOk = true;
            var splits = msg.Split(seperators, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in splits)
            {
                var packet = JsonParser.ParseString(item);
                if (packet != null)
                {
                    if (packet.ContainsKey(CommonKeys.data))
                    {
                        var data = packet.GetObject(CommonKeys.data);
                        if (data != null && data.GetString(CommonKeys.cause, false).Compare(CommonKeys.auth_failed) && !device.NeedAccessAuthorize)
                        {
                            //异常处理 当9091结果为auth_failed  token7bb置空使用明文token7重连 PS:9090被禁无线调试再打开
                            device.Status = AirDeviceStatus.OffLine;
                            device.SetToken7bbEmpty("auth_failed");
                            Log.Information("收到无效认证", device.Info, msg);
                            Close("设备端认证失败", true);
                            // Recreated with Default, so the new status comes from the device,
                            // which was just set to OffLine. The new pipe is therefore non-LAN and
                            // connects to the server data URL rather than the LAN address.
                            CreateDevicePipe("设备端认证失败后create", AirDeviceStatus.Default);
                        }
                    }
                    if (packet.ContainsKey(CommonKeys.deviceid))
                    {
                        // Example: a packet whose deviceid differs has it replaced by
                        // device.DeviceID, and a packet without the key has it added, so
                        // downstream handlers always see this device's id.
                        if (!packet.GetString(CommonKeys.deviceid, false).Compare(device.DeviceID))
                        {
                            packet.Remove(CommonKeys.deviceid);
                            packet.Add(CommonKeys.deviceid, device.DeviceID);//替换掉Target_DeviceID，初始化信息的时候，DeviceID和Target_DeviceID有可能不一致
                        }
                    }
                    else
                    {
                        packet.Add(CommonKeys.deviceid, device.DeviceID);
                    }

                    var recvJson = new JsonObject { { CommonKeys.msg, packet } };
                    AirSocket.Shares.RecvEvent(recvJson);
                }
            }
        }

        /// <summary>
        /// Empty messages are ignored. Text that is not JSON or has no ptype is only checked for
        /// the literal "live", which counts as a heartbeat reply; anything else there is logged and
        /// dropped. Typed packets are appended to device.WsRecvMsg and dispatched by ptype, and
        /// unknown ptypes fall through without effect.
        /// </summary>
        void WebSocket_MessageReceived_Wan(string msg)
        {
            if (msg.IsEmpty())
            {
                return;
            }
            var packet = JsonParser.ParseJson(msg) as JsonObject;
            //frame:xss的包很多，数据量很大
            if (packet == null || !packet.ContainsKey(CommonKeys.ptype))
            {
                if (msg.Compare("live"))
                {
                    Log.Debug("收到live", device.Info, msg);
                    heartbeatIsOk = true;
                }
                else
                {
                    if (packet == null)
                    {
                        Log.Debug("收到不标准的数据包。", msg);
                    }
                    else
                    {
                        Log.Debug("提交心跳数据。", msg);
                    }
                }
                return;
            }

            device.WsRecvMsg.AppendLine(msg);

            var ptype = packet.GetString(CommonKeys.ptype);
            switch (ptype)
            {
                case "Target_Check":
                    Log.Debug("收到Target_Check", device.Info, device.LinkState);
                    // Only a device that is not in remote support and is waiting in NotCheckLogin
                    // uses body.data. It fills in base info and signals a status change.
                    // NeedAccessAuthorize is raised only when authorization is needed and
                    // IsLessVer1012 is false.
                    if (!device.IsRemoteSupport && device.LinkState == LinkDeviceStateEnum.NotCheckLogin && packet.ContainsKey(CommonKeys.body))
                    {
                        var body = packet.GetObject(CommonKeys.body);
                        if (body != null && body.ContainsKey(CommonKeys.data))
                        {
                            var data = body.GetObject(CommonKeys.data);
                            device.GetBaseInfo(data);
                            device.OnDeviceStatusChanged(AirDeviceStatus.Default, "Target_Check");
                            if (device.NeedAccessAuthorize && !device.IsLessVer1012())   // 主要是群发方法里校验该字段
                            {
                                AirSocket.Shares.OnCallBack(AirMsgType.NeedAccessAuthorize, device);
                            }
                        }
                    }
                    break;
                case "Target_Status":
                    // Status packets are passed whole to AirSocket's response handling.
                    AirSocket.Shares.RecvResponse(device, packet);
                    break;
                case "Target_Ack":
                    // Target_Ack carries the heartbeat timeout, the link code and client states
                    // handled by ProcessExpire.
                    ProcessExpire(packet);
                    break;
                case "share_response":
                    // share_response carries encrypted replies to this side's remote-support
                    // requests.
                    ProcessShareResponse(packet);
                    break;
                case "share_request":
                    // share_request carries encrypted commands sent by the peer.
                    HandleOutBand(packet);
                    break;
            }
        }

        #endregion

        #region Send and Post
        /// <summary>
        /// Unhooks and disposes the server heartbeat timer. With no timer it only leaves the field
        /// null.
        /// </summary>
        void RemoveHeartbeatTimer()
        {
            if (heartbeattTimer != null)
            {
                heartbeattTimer.Elapsed -= OnHeartbeatTimerElapse;
                heartbeattTimer.Dispose();
            }
            heartbeattTimer = null;
        }

        /// <summary>
        /// Replaces the one-shot heartbeat timer so that the next heartbeat fires 2 seconds before
        /// the server's timeout; for example, 30 seconds gives a 28000 ms interval. A value of 1 or
        /// 2 would give an interval of zero or less, which the Timer constructor rejects; that
        /// error lands in the catch and is logged.
        /// </summary>
        void Reset_Heartbeat(int seconds)
        {
            Log.Debug("重置保持心跳的时间", seconds, device.Info);
            try
            {
                if (heartbeattTimer != null)
                {
                    heartbeattTimer.Elapsed -= OnHeartbeatTimerElapse;
                }
                heartbeattTimer = new System.Timers.Timer((seconds - 2) * 1000);//比服务器超时时间小
                heartbeattTimer.Elapsed += OnHeartbeatTimerElapse;
                // With AutoReset false, one heartbeat is sent per timeout report; the chain
                // continues only when the next Target_Ack rearms it.
                heartbeattTimer.AutoReset = false;
                heartbeattTimer.Start();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "retime_check exception");
            }

        }
        /// <summary>
        /// Sends the heartbeat when the one-shot timer fires.
        /// </summary>
        void OnHeartbeatTimerElapse(object sender, ElapsedEventArgs e)
        {
            Log.Debug("心跳超时处理", device.Info);
            SendHeartbeat();
        }
        /// <summary>
        /// Sends the fixed check text. Like any Send, it is dropped without error when the socket
        /// is not alive.
        /// </summary>
        private void SendHeartbeat()
        {
            Send("Targer_Check", "", "SendHeartbeat");
        }
        /// <summary>
        /// False when there is no socket or the library reports it as not alive. Send, Post and the
        /// IME ping all depend on this check.
        /// </summary>
        public Boolean IsAlive
        {
            get
            {
                return webSocket != null && webSocket.IsAlive();
            }
        }

        /// <summary>
        /// Reads the content object of a Target_Ack. An "expire" key makes the "timeout" seconds
        /// rearm the heartbeat. A "code" drives link state: code 1 on a non-remote-support device
        /// in NotMatch starts check-login, while remote-support devices go offline or Connecting.
        /// Client entries lacking type or pid are forwarded to RecvEvent when their iosstatus is
        /// active.
        /// </summary>
        private void ProcessExpire(JsonObject packet)
        {
            var data = packet.GetObject("content");
            if (data == null)
            {
                return;
            }

            // The presence of "expire" gates the reset, but the interval comes from "timeout"; a
            // missing or non-positive timeout leaves the current timer alone.
            if (data.ContainsKey("expire"))
            {
                int seconds = data.GetInt("timeout");
                if (seconds > 0)
                {
                    Reset_Heartbeat(seconds);
                }
            }

            if (data.ContainsKey("code"))
            {
                int code = data.GetInt("code");
                Log.Debug("Target_Check5", device.Info, code, device.Status, device.LinkState);
                if (code == 1 && !device.IsRemoteSupport && device.LinkState == LinkDeviceStateEnum.NotMatch)
                {
                    // Moving to NotCheckLogin before sending check-login means the next
                    // Target_Check is accepted by the Target_Check branch.
                    m_reLinkTimes = 0;
                    device.LinkState = LinkDeviceStateEnum.NotCheckLogin;
                    String ret;
                    AirSocket.Shares.SendCheckLoginCmd(device, out ret, device.IsFirstCheckLogin, "target_checkreturn");
                }
                if (device.IsRemoteSupport)
                {
                    if (code == 0 && device.Status == AirDeviceStatus.Default)
                    {
                        device.Status = AirDeviceStatus.OffLine;
                        AirSocket.Shares.OnCallBack(AirMsgType.DeviceOffLine, device);
                    }
                    else if (code == 0)
                    {
                        // Example: the first code 0 in Default status marks the device OffLine and
                        // raises DeviceOffLine. Later code-0 acks increment the counter, and the
                        // one that makes it 3 raises DeviceOffLine again, as does every further
                        // one until a code 1 resets it.
                        m_reLinkTimes++;
                        if (m_reLinkTimes > 2)
                        {
                            AirSocket.Shares.OnCallBack(AirMsgType.DeviceOffLine, device);
                        }
                    }
                    else if (code == 1)
                    {
                        device.Status = AirDeviceStatus.Connecting;
                        m_reLinkTimes = 0;
                    }
                }
                else
                {
                    if (device.IsLinked)
                    {
                        _ = device.NeedAccessAuthorize;
                    }
                }
            }
            if (!data.ContainsKey("clients"))
            {
                return;
            }
            var clients = data.GetArray("clients");
            if (clients == null)
            {
                return;
            }
            foreach (IJsonType client in clients)
            {
                // Each clients entry is a JSON string rather than an object, so its value is
                // parsed again.
                var item = JsonParser.ParseString(((JsonString)client).Value);
                if (item == null || !item.ContainsKey(CommonKeys.type) || !item.ContainsKey(CommonKeys.pid))
                {
                    if (item.GetString("iosstatus", false).Compare(CommonKeys.active))
                    {
                        var jsonObj = new JsonObject
                        {
                            { CommonKeys.msg, item }
                        };
                        AirSocket.Shares.RecvEvent(jsonObj);
                    }
                }
            }
        }

        /// <summary>
        /// Sends text only while IsAlive and otherwise returns false without queuing. sendvalue and
        /// fromModule are only logged.
        /// </summary>
        public bool Send(string sendtext, string sendvalue = "", string fromModule = "")
        {
            Log.Debug("webSocket send", sendtext, IsAlive, device == null ? "" : device.Info, sendvalue, fromModule);
            if (IsAlive)
            {
                webSocket.Send(sendtext);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the whole byte array as one binary frame. It is dropped when the socket is not
        /// alive.
        /// </summary>
        public void Post(byte[] bytes)
        {
            if (IsAlive)
            {
                webSocket.Send(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// With checkLogout true, it logs out from the phone, clears Token7bb and closes the pipe
        /// before raising DeviceCheckLogout. This runs on a ThreadManager thread unless useThread
        /// is false. With checkLogout false, only the callback is raised.
        /// </summary>
        public void CheckLogout(bool checkLogout, bool useThread = true, string fromModule = "")
        {
            if (checkLogout)
            {
                if (useThread)
                {
                    ThreadManager.Shares.Start("CheckLogout", () => DoCheckLogout(fromModule), null);
                    return;
                }
                DoCheckLogout(fromModule);
                return;
            }
            AirSocket.Shares.OnCallBack(AirMsgType.DeviceCheckLogout, device);
        }

        private void DoCheckLogout(string fromModule)
        {
            Log.Information("check logout", fromModule, device?.Info);
            SendLogoutToPhone();
            device.SetToken7bbEmpty("logout");
            Close("CheckLogout", true);
            AirSocket.Shares.OnCallBack(AirMsgType.DeviceCheckLogout, device);
        }

        /// <summary>
        /// Only a linked device gets the HTTP logout request. The result is logged and not
        /// otherwise used.
        /// </summary>
        private void SendLogoutToPhone()
        {
            if (device != null && device.IsLinked)
            {
                // The logout path carries the business device id as its device_id query value.
                string url = string.Format("/logout?device_id={0}", AirSocket.Shares.Biz_DeviceID);
                ExecuteResult result = AirSocket.Shares.GetDataFromPhone(device, url, 15, 30, false, true, null, "", "", false, "SendLogout", "", true);
                Log.Information("logout result", result.ToString(), device?.Info);
            }
        }

        /// <summary>
        /// Starts a 25-second repeating IME ping only if none is running and accessibility is on.
        /// The first ping is sent at once by calling the handler directly; heartbeatIsOk is set
        /// true first so that this call pings instead of treating the link as silent.
        /// </summary>
        public void StartImeHeartBeat()
        {
            if (imeHeartbeatTimer == null && CanStartImeHeartbeat)
            {
                Log.Information("start ime heartbeat", device.Info);
                heartbeatIsOk = true;
                imeHeartbeatTimer = new System.Timers.Timer(25000d);
                // Removing before adding keeps exactly one subscription on the new timer.
                imeHeartbeatTimer.Elapsed -= OnImeHeartbeatElapsed;
                imeHeartbeatTimer.Elapsed += OnImeHeartbeatElapsed;
                imeHeartbeatTimer.Start();
                OnImeHeartbeatElapsed(null, null);
            }
        }

        /// <summary>
        /// Stops and disposes the IME timer and sets the field to null, so StartImeHeartBeat can
        /// create a new one.
        /// </summary>
        public void CloseImeHeartBeat()
        {
            if (imeHeartbeatTimer != null)
            {
                Log.Information("close ime heartbeat", device.Info);
                imeHeartbeatTimer.Stop();
                imeHeartbeatTimer.Dispose();
                imeHeartbeatTimer = null;
            }
        }

        /// <summary>
        /// Stops IME pings and reports power-saving mode to the app.
        /// </summary>
        public void CloseIme()
        {
            CloseImeHeartBeat();
            AirSocket.Shares.OnCallBack(AirMsgType.DevicePowerSavingMode, device);
            Log.Debug("close ime", device.Info);
        }

        /// <summary>
        /// Each tick either pings, when the previous ping was answered, or handles silence. Silence
        /// is ignored while the device needs access authorization. Otherwise the timer stops and
        /// the phone is pinged over HTTP: an empty answer closes the pipe and relinks; a LAN answer
        /// rebuilds the socket; any other answer restarts the IME timer. Example: a ping at 0 s
        /// clears the flag, and with no LAN message by 25 s that tick takes the silence path.
        /// </summary>
        void OnImeHeartbeatElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (heartbeatIsOk)
                {
                    heartbeatIsOk = false;
                    Log.Debug("send ime heartbeat", device.Info);
                    if (IsAlive)
                    {
                        webSocket.Send("ping");
                    }
                    else
                    {
                        // A dead socket stops the pings instead of sending into nothing.
                        CloseImeHeartBeat();
                    }
                }
                else
                {
                    Log.Debug("ime heartbeat no answer", device.Info);
                    if (device.NeedAccessAuthorize)
                    {
                        return;
                    }
                    CloseImeHeartBeat();
                    // The text of the HTTP ping result decides recovery; empty text counts as no
                    // answer from the phone.
                    string ret = AirSocket.Shares.GetDataFromPhone(device, AirPhoneInterface.URL_PING, 15, 30, true, false, null, "", "", true, "ImeHeartbeatPing", "", true).ToString();
                    Log.Debug("ime heartbeat ping result", ret);
                    if (ret.IsEmpty())
                    {
                        Close("ImeHeartbeatFailed", true);
                        device.Status = AirDeviceStatus.OffLine;
                        device.SetToken7bbEmpty("ImeHeartbeatPingFailed");
                        AirSocket.Shares.OnCallBack(AirMsgType.DevicePipeBreak, device);
                        // The loop stops early once LinkDevice brings the device out of OffLine or
                        // it starts needing authorization. It makes at most three attempts, each
                        // preceded by a 10-second wait, so this timer thread can be held for about
                        // 30 seconds.
                        for (int times = 0; device.Status == AirDeviceStatus.OffLine && times < 3 && !device.NeedAccessAuthorize; times++)
                        {
                            SpinWait.SpinUntil(() => { return false; }, 10 * 1000);
                            Log.Debug("ime heartbeat relink", times, device.Info);
                            AirSocket.Shares.LinkDevice(device, false, AirLinkDeviceType.HeartbeatFailed, "ImeHeartbeatRelink");
                        }
                        Log.Debug("ime heartbeat relink finished", device.Status);
                        // The relink outcome is reported as DevicePipeConnected or
                        // DevicePipeAutoReconnectFailed, depending on whether the device ended up
                        // linked.
                        if (device.IsLinked)
                        {
                            AirSocket.Shares.OnCallBack(AirMsgType.DevicePipeConnected, device);
                        }
                        else
                        {
                            AirSocket.Shares.OnCallBack(AirMsgType.DevicePipeAutoReconnectFailed, device);
                        }
                    }
                    else if (status == AirDeviceStatus.Lan)
                    {
                        // On a LAN pipe, a non-empty HTTP answer means only the socket is rebuilt,
                        // with the same status.
                        Close("ImeHeartbeatRecreate", true);
                        CreateDevicePipe("ImeHeartbeatRecreate", status);
                    }
                    else
                    {
                        StartImeHeartBeat();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ImeHeartbeatFailed");
            }
        }

        /// <summary>
        /// Maps a command name to the last pid created for it. CreateRemoteSupportPid writes it and
        /// GetRemoteSupportPid reads it.
        /// </summary>
        public Dictionary<string, string> PidKeys
        {
            get
            {
                if (m_pidKeys == null)
                {
                    m_pidKeys = new Dictionary<string, string>();
                }
                return m_pidKeys;
            }
        }

        /// <summary>
        /// Holds reply bodies by pid until WaitResponse takes them out.
        /// </summary>
        private Dictionary<string, JsonObject> Legacy
        {
            get
            {
                if (m_legacy == null)
                {
                    m_legacy = new Dictionary<string, JsonObject>();
                }
                return m_legacy;
            }
        }

        /// <summary>
        /// Events by pid that WaitResponse blocks on, plus the shared "check_share" event used by
        /// the remote-support recheck loop.
        /// </summary>
        private Dictionary<string, ManualResetEvent> DictWait
        {
            get
            {
                if (m_dictWait == null)
                {
                    m_dictWait = new Dictionary<string, ManualResetEvent>();
                }
                return m_dictWait;
            }
        }

        /// <summary>
        /// Decrypts and dispatches a share_request from the peer. token_type 4 uses the derived
        /// remote-support key and 1 the personal key. If a type-4 decrypt leaves the text equal to
        /// the raw content, the personal key is tried next. Bodies that fail to parse are dropped.
        /// Every command except rs_abilityquery is acknowledged with a share_response before it is
        /// dispatched by name.
        /// </summary>
        private void HandleOutBand(JsonObject packet)
        {
            if (packet.ContainsKey("content"))
            {
                var data = packet.GetString("content", false);
                if (data.IsNotEmpty())
                {
                    var code = packet.GetInt("token_type");
                    if (code == 4)
                    {
                        data = AirHelper.GetDecryptString(data, this.RemoteSupportKey);
                    }
                    else if (code == 1)
                    {
                        data = AirHelper.GetDecryptString(data, AirCommon.Get_Personal_Key);
                    }
                    if (code == 4 && data.Compare(packet.GetString("content", false)))
                    {
                        data = AirHelper.GetDecryptString(data, AirCommon.Get_Personal_Key);
                    }

                    var body = JsonParser.ParseString(data);
                    if (body != null)
                    {
                        // content is replaced by the parsed body before logging, so the JSON log
                        // shows plain text instead of ciphertext.
                        packet["content"] = body;
                        quameVik.Android.MyLog.LogFile(JsonParser.FormatJson(JsonParser.SaveString(packet)), MyLog.JsonPath, true);
                        var cmd = body.GetString(CommonKeys.command, false);
                        var pid = body.GetString(CommonKeys.pid, false);
                        var onlineStatus = AirHelper.AgoraOnlineStatus;
                        // -999 marks a field absent from the body. The log shows methodId if
                        // present, else the "up" status, else type.
                        var type = body.ContainsKey("type") ? body.GetInt("type") : -999;
                        var methodId = body.ContainsKey(CommonKeys.m) ? body.GetCodeValue() : -999;
                        var status = body.ContainsKey(CommonKeys.up) ? body.GetInt(CommonKeys.up) : -999;
                        Log.Information("收到OutBandJson {0}_{1}_{2}_{3}", cmd, pid, methodId != -999 ? methodId : status != -999 ? status : type, device?.Info ?? "");
                        if (cmd != "rs_abilityquery")
                        {
                            SendShareAck(pid, cmd);
                        }
                        //任意模式通知添加权限
                        var oValue = body.GetDataObject();
                        var share_mode = body.GetInt("share_mode");
                        switch (cmd)
                        {
                            // Screen index, cursor flag and screen count are stored on the device
                            // before the screen-changed callback reads them.
                            case "update_status":
                                device.CurrentScreen = body.GetInt("current_screen");
                                device.ShowRemoteCursor = body.GetInt("show_cursor") == 1;
                                device.Screens = body.GetInt("screens");//总屏幕数
                                AirSocket.Shares.OnCallBack(AirMsgType.RSDisplayScreenChanged, type, device);
                                break;
                            case "WALLPAPER_RESULT":
                                device.HideDesktopWallpaper = body.GetInt("hide_wallpaper") == 1;
                                AirSocket.Shares.OnCallBack(AirMsgType.RSWallpaperResult, type, device);
                                break;
                            case "Voip_State":
                                AirSocket.Shares.OnCallBack(AirMsgType.VoipState, type, device);
                                break;
                            case "ime_quit":
                                AirDevice.SetErrCode(device, (long)AirAndroidError.RsIMERequestStop);
                                AirSocket.Shares.OnCallBack(AirMsgType.RtcUserDisconnected, type, device);
                                break;
                            case "Cancel_Connect":
                                // status here is the local "up" value from the body, not the
                                // pipe's connection status; only 3 is treated as the user
                                // cancelling.
                                if (status == 3)
                                {
                                    AirDevice.SetErrCode(device, (long)AirAndroidError.RsIMERequestStop);
                                    AirSocket.Shares.OnCallBack(AirMsgType.RtcUserCancelConnect, device);
                                }
                                break; //用户取消链接
                            case "remote_support_plugin_screenshot":
                            // Screenshot-plugin and AR commands share one method-id dispatch.
                            // IsARCamera records which of the two started screen sharing.
                            case var _ when cmd == AirHelper.CommandConfiguration.ARCommand:
                                switch (methodId)
                                {
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.CloseScreenshot:
                                        // CloseScreenshot is reported only when sharing was
                                        // active, so repeated close messages raise a single
                                        // callback.
                                        if (device.NeedMirrorObject.IsStartScreensharing)
                                        {
                                            device.NeedMirrorObject.IsStartScreensharing = false;
                                            AirSocket.Shares.OnCallBack(AirMsgType.CloseScreenshot, device);
                                        }
                                        break;
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.StartupMediaProjection:
                                        device.NeedMirrorObject.IsPause = false;
                                        device.NeedMirrorObject.IsARCamera = cmd.Compare(AirHelper.CommandConfiguration.ARCommand);
                                        AirSocket.Shares.OnCallBack(AirMsgType.StartScreensharing, device, cmd, null);
                                        device.NeedMirrorObject.IsStartScreensharing = true;
                                        break;
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.PauseScreenshot:
                                        device.NeedMirrorObject.IsPause = true;
                                        AirSocket.Shares.OnCallBack(AirMsgType.PauseScreensharing, device);
                                        break;
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.ResumeScreenShot:
                                        device.NeedMirrorObject.IsPause = false;
                                        AirSocket.Shares.OnCallBack(AirMsgType.ResumeScreensharing, device);
                                        break;
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.OpenRecordPromissionFail:
                                        AirSocket.Shares.OnCallBack(AirMsgType.StartupPluginFail, device);
                                        break;
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.ARCameraEnterBackground:
                                        AirSocket.Shares.OnCallBack(AirMsgType.ARCameraEnterBackground, device);
                                        break;
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.ARCameraEnterForeground:
                                        AirSocket.Shares.OnCallBack(AirMsgType.ARCameraEnterForeground, device);
                                        break;
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.ARCameraSupportAirrow:
                                        AirSocket.Shares.OnCallBack(AirMsgType.AllowARCameraAirrow, device);
                                        break;
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.ARCameraTouchTooClose:
                                        AirSocket.Shares.OnCallBack(AirMsgType.TouchTooClose, device);
                                        break;
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.ARCameraTouchHitTestFail:
                                        AirSocket.Shares.OnCallBack(AirMsgType.TouchHitTestFailed, device);
                                        break;
                                    case (int)AirHelper.ScreenCaptureMethodIdEnum.ARCameraRefusedArPermissionFail:
                                        AirSocket.Shares.OnCallBack(AirMsgType.ARPrivacyRefused, device);
                                        break;
                                }
                                break;
                            case "check_agoraadon_status":
                                AirSocket.Shares.OnCallBack(AirMsgType.AddonStatus, body, device, onlineStatus, methodId, "");
                                break;
                            case "ImeMsg":
                            case "ar_ime_msg":
                                // ar_ime_msg maps share_mode 1 to 3 and any other value to 4
                                // before the common lookup. Example: ar_ime_msg with 1 gives
                                // on_ime, ImeMsg with 2 gives remoteover, and an unlisted mode
                                // leaves eventName empty.
                                var eventName = "";
                                if (cmd.Compare("ar_ime_msg"))
                                {
                                    if (share_mode == 1)
                                    {
                                        share_mode = 3;
                                    }
                                    else
                                    {
                                        share_mode = 4;
                                    }
                                }
                                switch (share_mode)
                                {
                                    case 1:
                                        eventName = "request_permission";
                                        break;
                                    case 2:
                                        eventName = "remoteover";
                                        break;
                                    case 3:
                                        eventName = "on_ime";
                                        break;
                                    case 4:
                                        eventName = "wait_auth";
                                        break;
                                }
                                // The callback value is looked up by cmd and eventName joined with
                                // "_", for example "ImeMsg_remoteover".
                                AirSocket.Shares.OnCallBack(AirMsgType.ImeChange, eventName, device, "", device.NeedMirrorObject.GetCallbackValue(cmd + "_" + eventName), "");

                                break;
                            case "SafeMode":
                                // Mode 3 is not reported. Example: share_mode 0 yields
                                // {need_permission: 1, status: 0}, and share_mode 1 yields
                                // {need_permission: 0, status: 1}.
                                if (share_mode != 3)
                                {
                                    var jValue = new JsonObject();
                                    jValue.Add("need_permission", (share_mode == 0 ? 1 : 0));
                                    jValue.Add("status", share_mode);
                                    oValue = jValue;
                                    AirSocket.Shares.OnCallBack(AirMsgType.RSSafeModeStatus, oValue, device, "", device.NeedMirrorObject.GetCallbackValue(cmd), "");
                                }
                                break;
                            case "addon_error":
                                AirSocket.Shares.OnCallBack(AirMsgType.RSAddonError, oValue, device, "", device.NeedMirrorObject.GetCallbackValue(cmd), "");
                                break;
                            case "IMEClipboard":
                                var text = body.GetString("text", false);
                                AirSocket.Shares.OnCallBack(AirMsgType.RSImeClipboardMsg, text, device, "", device.NeedMirrorObject.GetCallbackValue(cmd), "");
                                break;
                            case "START_TRANSFER":
                                // The text is reported against the SOS device that Find matches
                                // with data.device_id; when no device matches, nothing is raised.
                                if (oValue != null)
                                {
                                    var deviceId = oValue.GetString("device_id", false);
                                    AirDevice firstDevice = AirSocket.Shares.SOSDevices.Find(aa => aa.Equals(deviceId));
                                    if (firstDevice != null)
                                    {
                                        AirSocket.Shares.OnCallBack(AirMsgType.RSReceivedText, oValue, firstDevice);
                                    }
                                }
                                break;
                            case "TRANSFER_FILE":
                                // Same device lookup as START_TRANSFER, but the file callback is
                                // raised instead.
                                if (oValue != null)
                                {
                                    var fileDeviceId = oValue.GetString("device_id", false);
                                    AirDevice fileDevice = AirSocket.Shares.SOSDevices.Find(aa => aa.Equals(fileDeviceId));
                                    if (fileDevice != null)
                                    {
                                        AirSocket.Shares.OnCallBack(AirMsgType.RSReceivedFile, oValue, fileDevice);
                                    }
                                }
                                break;
                            // Ability queries skip the ack and pass the body's content field
                            // straight to the device's RTC client.
                            case "rs_abilityquery":  //通话时的功能列表
                                OnRTC_WebSocketSignal_Recv(device, JsonParser.SaveString(body["content"]), pid);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acknowledges a peer request by echoing its pid with m = 1 in an encrypted
        /// share_response; cmd is not included in the ack.
        /// </summary>
        void SendShareAck(string pid, string cmd)
        {
            var ack = new JObject
            {
                { CommonKeys.m, 1 },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(ack.ToString(Formatting.None), "share_response", "");
        }

        /// <summary>
        /// Decrypts a reply with the token_type rule but without a second personal-key try. MyMqtt
        /// maps the pid back to its command. CheckPassword goes to AirSocket and, with code 1,
        /// starts the recheck timer. A code-1 SupportCheck sets Connected, waking the recheck loop.
        /// Other replies, except ability queries, are stored in Legacy and wake the matching
        /// WaitResponse.
        /// </summary>
        private void ProcessShareResponse(JsonObject packet)
        {
            if (!packet.ContainsKey("content"))
            {
                return;
            }
            var data = packet.GetString("content", false);
            if (data.IsNotEmpty())
            {
                var code = packet.GetInt("token_type");
                if (code == 4)
                {
                    data = AirHelper.GetDecryptString(data, this.RemoteSupportKey);
                }
                else if (code == 1)
                {
                    data = AirHelper.GetDecryptString(data, AirCommon.Get_Personal_Key);
                }
                Log.Debug("share response", data);
                var body = JsonParser.ParseString(data);
                if (body != null)
                {
                    packet["content"] = body;
                    quameVik.Android.MyLog.LogFile(JsonParser.FormatJson(JsonParser.SaveString(packet)), MyLog.JsonPath, true);
                    var pid = body.GetString(CommonKeys.pid, false);
                    var cmd = MyMqtt.GetCmd(pid);
                    if (cmd == "CheckPassword")
                    {
                        AirSocket.Shares.RecvResponse(device, body);
                        if (body.GetCodeValue() == 1)
                        {
                            StartRemoteSupportHeartbeat();
                        }
                    }
                    else if (pid.Compare(GetRemoteSupportPid("SupportCheck")))
                    {
                        if (body.GetCodeValue() == 1)
                        {
                            Connected = true;
                        }
                    }
                    else
                    {
                        if (cmd == "rs_abilityquery")
                        {
                            OnRTC_WebSocketSignal_Recv(device, JsonParser.SaveString(body["content"]), pid);
                            return;
                        }
                        // The body is stored before signalling, so the woken WaitResponse finds
                        // it. A reply that arrives after the wait timed out stays in Legacy until
                        // a later wait for the same pid or a reset.
                        Legacy[pid] = body;
                        SetWaitEvent(pid);
                    }
                }
            }
        }

        /// <summary>
        /// Converts signalling JSON to a dictionary and hands it to the device's RTC client.
        /// Nothing happens without a client, with empty text, or when the conversion returns null.
        /// </summary>
        public void OnRTC_WebSocketSignal_Recv(AirDevice device, string strJson, string pid)
        {
            if (device.Client == null || string.IsNullOrEmpty(strJson))
            {
                return;
            }
            var dict = quameVik.CoreFoundation.MyJson.ConvertFromJsonStringAsDictionary(strJson);
            if (dict == null)
            {
                return;
            }
            device.Client.OnHandleSignalRecv(dict, strJson, pid);
        }

        /// <summary>
        /// Returns an empty string when no pid has been created for the command in this session.
        /// </summary>
        string GetRemoteSupportPid(string str)
        {
            if (PidKeys.ContainsKey(str))
            {
                return PidKeys[str];
            }
            return "";
        }

        /// <summary>
        /// Derived lazily by passing RS_Key with 16 and Target_DeviceID with 8 to
        /// MakeRemoteSupportKey, then combining both results. Because the value is cached, a change
        /// to RS_Key mid-session has no effect until ResetRTCConfigParams clears it.
        /// </summary>
        private byte[] RemoteSupportKey
        {
            get
            {
                if (m_remoteSupportKey == null)
                {
                    string key = Common.MakeRemoteSupportKey(device.RS_Key, 16);
                    string iv = Common.MakeRemoteSupportKey(device.Target_DeviceID, 8);
                    m_remoteSupportKey = Common.MakeRemoteSupportKey(key, iv);
                }
                return m_remoteSupportKey;
            }
        }

        /// <summary>
        /// Clears Connected, the cached key and all three maps; the lazy properties recreate the
        /// maps on next use. A thread already blocked in WaitResponse holds an event no one can
        /// signal any more, so it times out and gets null from the new empty Legacy.
        /// </summary>
        void ResetRTCConfigParams()
        {
            m_connected = false;

            m_remoteSupportKey = null;
            m_pidKeys?.Clear();
            m_pidKeys = null;

            m_dictWait?.Clear();
            m_dictWait = null;

            m_legacy?.Clear();
            m_legacy = null;
        }


        #endregion

        #region Data

        /// <summary>
        /// Builds the session login from three parts: a client description, the business identity,
        /// and the user with an RSA sign for unattended sessions. It is sent as an encrypted
        /// share_request. The reply is handled by ProcessShareResponse and not awaited here. The
        /// pid is always created under "CheckPassword", whatever command string is passed.
        /// </summary>
        void SendRemoteSupportCheckPassword(string command, string password)
        {
            try
            {
                string pid = CreateRemoteSupportPid("CheckPassword");
                // The current RTC quality setting is sent as its integer value.
                int quality = (int)AirConfig.Shares.CurrentRTCQuality;
                var client = new JObject
                {
                    { "name", Common.GetComputerName() },
                    { "rs_device_id", AirSocket.Shares.RS_Device_ID },
                    { "ip", Common.GetIPAddress() },
                    { "mac", "" },
                    { "platform", "mac" },
                    { "is_mobile", 0 },
                    { "device_type", AirHelper.Biz_Device_Type },
                    { "app_version", Common.GetVersionNumber() },
                    { "protocol_version", 1 },
                    { "show_cursor", AirConfig.Shares.ShowRemoteCursor ? 1 : 0 },
                    { "hide_wallpaper", AirConfig.Shares.HideDesktopWallpaper ? 1 : 0 },
                    { "rtc_quality", quality },
                    { "prefer_signal", quameVik.Android.RTCStatistics.PreferSignalType.ToString() }
                };
                var biz = new JObject
                {
                    { "biz_id", AirSocket.Shares.BizUser?.Biz_ID },
                    { "name", AirSocket.Shares.BizUser?.CompanyName },
                    { "nick_name", AirSocket.Shares.BizUser?.NickName }
                };
                string sign = GetUnattendedSign();
                var user = new JObject
                {
                    { "account_id", AirSocket.Shares.BizUser?.AccountId ?? "" },
                    { "nick", AirSocket.Shares.BizUser?.NickName ?? "" },
                    { "logo_url", AirSocket.Shares.BizUser?.Logo_Url },
                    { "account", AirSocket.Shares.BizUser?.Account },
                    { "sign", sign },
                    { "rs_type", (int)AirSocket.Shares.RSUser.RSType }
                };
                var body = new JObject
                {
                    { CommonKeys.command, command },
                    { CommonKeys.pid, pid },
                    { "client", client },
                    { "biz", biz },
                    { "user", user }
                };
                SendRemoteSupportCmd(body.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SendRemoteSupportCheckPassword exception");
            }
        }

        /// <summary>
        /// Only unattended sessions with an RSA public key get a sign. It is made from biz id,
        /// target device id, RS_Key, device type number and 1, joined by "|" (for example
        /// "B|T|K|2|1") and encrypted with that key. In any other case, or on any error, the sign
        /// is empty.
        /// </summary>
        string GetUnattendedSign()
        {
            string sign = "";
            try
            {
                if (device.IsUnattendedRS && device.RSPubKey.IsNotEmpty())
                {
                    sign = string.Format("{0}|{1}|{2}|{3}|{4}", AirSocket.Shares.BizUser.Biz_ID, device.Target_DeviceID, device.RS_Key, (int)device.Target_DeviceType, 1);
                    sign = RSAEncryption.EncryptToRSAForJava(device.RSPubKey, sign);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetUnattendedSign exception");
            }
            return sign;
        }

        /// <summary>
        /// With waitRecv, blocks up to 30 seconds and returns the reply's code, or 0 on timeout.
        /// Without it, returns 1 right after sending, whether or not the send succeeded.
        /// </summary>
        public int SendRemoteSupportRequestGesture(string rs_key, int status, bool waitRecv)
        {
            string command = "request_gesture";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid },
                { "share_mode", status }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None), "share_request", rs_key);
            if (waitRecv)
            {
                var result = WaitResponse(pid);
                if (result != null)
                {
                    return result.GetCodeValue();
                }
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Always waits; 0 means no reply came within 30 seconds.
        /// </summary>
        public int GetRemoteSupportAddonStatus(string rs_key)
        {
            string command = "check_addon_status";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None), "share_request", rs_key);
            var result = WaitResponse(pid);
            if (result != null)
            {
                return result.GetCodeValue();
            }
            return 0;
        }

        /// <summary>
        /// share_mode 1 asks to open the add-on and 0 to close it. Return values follow the same
        /// wait rule as SendRemoteSupportRequestGesture.
        /// </summary>
        public int SendRemoteSupportAddonRequest(bool open, string rs_key, bool waitRecv = true, int gesture_request = 0)
        {
            string command = "addon_request";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid },
                { "share_mode", open ? 1 : 0 },
                { "gesture_request", gesture_request }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None), "share_request", rs_key);
            if (waitRecv)
            {
                var result = WaitResponse(pid);
                if (result != null)
                {
                    return result.GetCodeValue();
                }
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Fire-and-forget. Coordinates, repeat count and duration pass through unchanged, and
        /// addOn selects the add-on gesture command.
        /// </summary>
        public void SendRemoteSupportGesture(GestureTypeEnum type, int x, int y, int endx, int endy, int count, int duration, bool addOn)
        {
            string command = addOn ? "addon_gesture" : "gesture";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { "type", (int)type },
                { CommonKeys.pid, pid },
                { "count", count },
                { "x", x },
                { "y", y },
                { "endx", endx },
                { "endy", endy },
                { "duration", duration }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
        }

        /// <summary>
        /// Fire-and-forget; the add-on key enum is sent as its integer value in "type".
        /// </summary>
        public void SendRemoteSupportAddonAction(AddonFuncKeysEnum addonFuncKeys)
        {
            string command = "addon_action";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { "type", (int)addonFuncKeys },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
        }

        /// <summary>
        /// Blocks up to 30 seconds and then reports the reply, or null on timeout, through
        /// SendARCamera.
        /// </summary>
        public void SendARRequest()
        {
            string command = "ar_request";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            var result = WaitResponse(pid);
            AirSocket.Shares.OnCallBack(AirMsgType.SendARCamera, result, device);
        }

        /// <summary>
        /// Fire-and-forget request to close the AR camera; no reply is awaited.
        /// </summary>
        public void SendCloseARCamera()
        {
            string command = "close_ar_camera";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
        }

        /// <summary>
        /// Returns true only when the caller waits and the reply code is 1; without waiting it
        /// always returns false.
        /// </summary>
        public bool SendVoipState(VoipStateEnum state, bool waitResult)
        {
            string command = "Voip_State";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { "type", (int)state },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            if (waitResult)
            {
                var result = WaitResponse(pid);
                if (result != null)
                {
                    return result.GetCodeValue() == 1;
                }
            }
            return false;
        }

        /// <summary>
        /// SendScreenReady fires right after sending, without waiting for a reply.
        /// </summary>
        public void SendScreenReady()
        {
            string command = "screen_ready";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            AirSocket.Shares.OnCallBack(AirMsgType.SendScreenReady, device);
        }

        /// <summary>
        /// Reuses the Cancel_Connect command with the status carried in "up", the same field the
        /// incoming Cancel_Connect handler reads.
        /// </summary>
        public void SendStreamStatus(RemoteSupportStreamStatus status)
        {
            string command = "Cancel_Connect";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid },
                { CommonKeys.up, (int)status }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
        }

        /// <summary>
        /// The pid is built from the task's own Pid rather than the device's current pid. Returns
        /// the reply, or null after 30 seconds. is_sr is true only for transfers from
        /// RemoteSupport_SR.
        /// </summary>
        public JsonObject SendRemoteSupportFile(TaskInfo taskInfo)
        {
            string command = "TRANSFER_FILE";
            string pid = CreateRemoteSupportPid(command, taskInfo.Pid.ToString());
            var imageSize = new JObject
            {
                { "height", (int)taskInfo.ImageSize.Height },
                { "width", (int)taskInfo.ImageSize.Width }
            };
            var data = new JObject
            {
                { "file_type", (int)taskInfo.FileType },
                { "file_name", taskInfo.FileName },
                { "hash", taskInfo.CloudHash },
                { "file_size", taskInfo.FileSize },
                { "duration", taskInfo.Duration },
                { "time", DateTimeHelper.CurrentUnixMilliseconds.ToString() },
                { "device_id", AirSocket.Shares.Biz_DeviceID },
                { "download_url", taskInfo.Download_Url },
                { "thumb_url", taskInfo.Thumb_Url },
                { "expire_time", DateTimeHelper.ToUnixSeconds(taskInfo.ExpireTime) },
                { "image_size", imageSize },
                { "is_sr", taskInfo.TransferFrom == AirTransferFrom.RemoteSupport_SR },
                { "cloud_key", taskInfo.CloudKey }
            };
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid },
                { CommonKeys.data, data }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            return WaitResponse(pid);
        }

        /// <summary>
        /// Fire-and-forget tip; the timestamp and this side's business device id are added to the
        /// data object.
        /// </summary>
        public void SendRemoteSupportTip(string tip, int tipType, string value, string description)
        {
            string command = "rs_tip";
            string pid = CreateRemoteSupportPid(command);
            var data = new JObject
            {
                { "body", tip },
                { "type", tipType },
                { "value", value },
                { "description", description },
                { "time", DateTimeHelper.CurrentUnixMilliseconds },
                { "device_id", AirSocket.Shares.Biz_DeviceID }
            };
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid },
                { CommonKeys.data, data }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
        }

        /// <summary>
        /// Text transfer with a pid built from the task's Pid, like SendRemoteSupportFile; returns
        /// the reply or null after 30 seconds.
        /// </summary>
        public JsonObject SendRemoteSupportText(TaskInfo taskInfo)
        {
            string command = "START_TRANSFER";
            string pid = CreateRemoteSupportPid(command, taskInfo.Pid.ToString());
            var data = new JObject
            {
                { "body", taskInfo.Body },
                { "time", DateTimeHelper.CurrentUnixMilliseconds },
                { "device_id", AirSocket.Shares.Biz_DeviceID }
            };
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid },
                { CommonKeys.data, data }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            return WaitResponse(pid);
        }

        /// <summary>
        /// Never returns null: on timeout an empty object is used. In both cases load_pid is added
        /// before returning.
        /// </summary>
        public JsonObject GetRemoteSupportDeviceInfo(long loadPid)
        {
            string command = "device_info";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            var result = WaitResponse(pid);
            if (result == null)
            {
                result = new JsonObject();
            }
            result.Add("load_pid", loadPid);
            return result;
        }

        /// <summary>
        /// Sends ime_quit without waiting. An incoming ime_quit from the peer is handled in
        /// HandleOutBand.
        /// </summary>
        public void SendRemoteSupportStopCmd()
        {
            string command = "ime_quit";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
        }

        /// <summary>
        /// True only when a reply arrives within 30 seconds with code 1.
        /// </summary>
        public bool SendRemoteSupportSetWallpaper(bool hidewallpaper)
        {
            string command = "set_wallpaper";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid },
                { "hide_wallpaper", hidewallpaper ? 1 : 0 }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            var result = WaitResponse(pid);
            return result != null && result.GetCodeValue() == 1;
        }

        /// <summary>
        /// True only on a reply with code 1; the screen index and cursor flag are sent as given.
        /// </summary>
        public bool SendRemoteSupportSetScreen(int screenIndex, bool showCursor)
        {
            string command = "set_screen";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid },
                { "current_screen", screenIndex },
                { "show_cursor", showCursor ? 1 : 0 }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            var result = WaitResponse(pid);
            return result != null && result.GetCodeValue() == 1;
        }

        /// <summary>
        /// Encrypts the plain JSON body with the derived key and wraps it in an envelope with
        /// token_type 4, sender id, timestamp and rs_key (the argument when non-empty, else the
        /// device's). The plain pid and command are registered with MyMqtt so ProcessShareResponse
        /// can map the reply back. A body that is not valid JSON throws inside the try, is logged,
        /// and nothing is sent.
        /// </summary>
        public void SendRemoteSupportCmd(string body, string ptype = "share_request", string rs_key = "")
        {
            try
            {
                string plainBody = body;
                body = AirHelper.GetEncryptString(body, RemoteSupportKey);
                var packet = new JObject
                {
                    { "client_type", "mac" },
                    { "ver", Common.GetVersionNumber() },
                    { CommonKeys.ptype, ptype },
                    { "from_id", AirSocket.Shares.RS_Device_ID },
                    { "timestamp", DateTimeHelper.CurrentUnixMilliseconds },
                    { "token_type", "4" },
                    { "rs_key", rs_key.IsNotEmpty() ? rs_key : device.RS_Key },
                    { "content", body }
                };
                // The text to send is taken before content is swapped for the plain JSON used in
                // the log, so only the encrypted form goes on the wire.
                string sendText = packet.ToString(Formatting.None);
                JObject plain = JObject.Parse(plainBody);
                if (plain != null && ObjectExtension.Contains(plain, CommonKeys.pid) && ObjectExtension.Contains(plain, CommonKeys.command))
                {
                    string pid = ObjectExtension.GetValue<string>(plain, CommonKeys.pid);
                    string command = ObjectExtension.GetValue<string>(plain, CommonKeys.command);
                    MyMqtt.AddPid(pid, command);
                }
                packet["content"] = plain;
                quameVik.Android.MyLog.LogFile(packet.ToString(Formatting.Indented), MyLog.JsonPath, true);
                Send(sendText, plainBody, "SendRemoteSupportCmd");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SendRemoteSupportCmd exception");
            }
        }

        /// <summary>
        /// True only on a reply with code 1 within 30 seconds; the data object is embedded as
        /// given.
        /// </summary>
        public bool SetRemoteSupportConfig(JObject data)
        {
            string command = "set_config";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid },
                { CommonKeys.data, data }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            var result = WaitResponse(pid);
            return result != null && result.GetCodeValue() == 1;
        }

        /// <summary>
        /// Prefixes the given pid, or device.CurrentPid when it is empty, with the RS or Biz device
        /// type and records the result as the latest pid for the command. Example: prefix P and
        /// CurrentPid 42 give "P_42".
        /// </summary>
        string CreateRemoteSupportPid(string command, string pid = "")
        {
            string value = pid.IsNotEmpty() ? pid : device.CurrentPid;
            value = string.Format("{0}_{1}", device.IsRemoteSupport ? AirHelper.RS_Device_Type : AirHelper.Biz_Device_Type, value);
            PidKeys[command] = value;
            return value;
        }

        /// <summary>
        /// Removes and returns the stored reply so that each reply is consumed once; returns null
        /// if none is stored.
        /// </summary>
        JsonObject TakeLegacy(string pid)
        {
            JsonObject result = null;
            if (Legacy.ContainsKey(pid))
            {
                result = Legacy[pid];
                Legacy.Remove(pid);
            }
            return result;
        }

        /// <summary>
        /// Registers a fresh unsignalled event for the pid and blocks up to the given seconds
        /// (default 30) for SetWaitEvent. Whether signalled or timed out, it then returns whatever
        /// reply Legacy holds for the pid.
        /// </summary>
        JsonObject WaitResponse(string pid, int seconds = 30)
        {
            try
            {
                DictWait[pid] = new ManualResetEvent(false);
                DictWait[pid].WaitOne(seconds * 1000);
            }
            catch (KeyNotFoundException ex)
            {
                Log.Warning(ex, "WaitResponse exception");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "WaitResponse exception");
            }
            return TakeLegacy(pid);
        }

        /// <summary>
        /// Wakes the waiter for the pid and removes its event. A reply that has no waiter just
        /// stays in Legacy.
        /// </summary>
        void SetWaitEvent(string pid)
        {
            if (DictWait.ContainsKey(pid))
            {
                DictWait[pid].Set();
                DictWait.Remove(pid);
            }
        }

        /// <summary>
        /// Set true by a code-1 SupportCheck reply. Setting it true also signals check_share, so
        /// RecheckRemoteSupport stops waiting early.
        /// </summary>
        Boolean m_connected = false;
        //RS工具2.0
        Boolean Connected
        {
            get
            {
                return m_connected;
            }
            set
            {
                m_connected = value;
                if (value)
                {
                    if (DictWait.ContainsKey("check_share"))
                    {
                        DictWait["check_share"].Set();
                    }
                }
            }
        }

        /// <summary>
        /// Each read re-arms the shared check_share event, either resetting it or creating it
        /// unsignalled, so every recheck attempt waits for a new signal.
        /// </summary>
        ManualResetEvent CheckShareEvent
        {
            get
            {
                if (DictWait.ContainsKey("check_share"))
                {
                    DictWait["check_share"].Reset();
                }
                else
                {
                    DictWait["check_share"] = new ManualResetEvent(false);
                }
                return DictWait["check_share"];
            }
        }

        /// <summary>
        /// Fires the first recheck at once (due time 0) and then every 5000 ms; a call while the
        /// timer exists does nothing.
        /// </summary>
        void StartRemoteSupportHeartbeat()
        {
            if (_timer_remoteSupportWS == null)
            {
                Log.Verbose("RemoteSupport WS begin tickcheck", device.Info);
                _timer_remoteSupportWS = new System.Threading.Timer(TimerCallback_CheckRemoteSupportWS, null, 0, _interval_CheckRemoteSupport);
            }
        }

        /// <summary>
        /// Disposes the recheck timer and sets it to null, which also ends a running
        /// RecheckRemoteSupport loop at its next attempt.
        /// </summary>
        void StopRemoteSupportHeartbeat()
        {
            try
            {
                if (_timer_remoteSupportWS != null)
                {
                    _timer_remoteSupportWS.Dispose();
                    _timer_remoteSupportWS = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "StopRemoteSupportHeartbeatImp error");
            }
        }

        /// <summary>
        /// Sends a SupportCheck request. Its pid is recorded under "SupportCheck", which is how
        /// ProcessShareResponse recognises the reply.
        /// </summary>
        void SendSupportCheck()
        {
            String pid = "SupportCheck";//remote_support_plugin
            String strPid = CreateRemoteSupportPid(pid, "");
            var body = new JObject
            {
                { CommonKeys.command,  pid},
                { CommonKeys.pid , strPid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
        }

        /// <summary>
        /// Pauses the timer, then sends up to six SupportCheck requests and waits up to 5 seconds
        /// each for Connected. Example: with no replies it runs six rounds, about 30 seconds, logs
        /// that the host did not answer, and continues as if it had. It returns at once if the
        /// timer was stopped; otherwise the timer restarts at 5-second intervals.
        /// </summary>
        void RecheckRemoteSupport()
        {
            try
            {
                if (_timer_remoteSupportWS != null)
                {
                    // Change(-1, -1) suspends the timer so that further ticks do not start while
                    // this loop is waiting.
                    _timer_remoteSupportWS.Change(-1, -1);
                }
                int currentTimes = 0; int maxTimes = 6;
                // Cleared before the first check, so only a reply received during this round
                // counts.
                Connected = false;
                do
                {
                    if (_timer_remoteSupportWS == null)
                    {
                        return;//停止了RemoteSupport模式，直接返回
                    }
                    SendSupportCheck();
                    CheckShareEvent.WaitOne(_interval_CheckRemoteSupport);
                    if (Connected)
                    {
                        break;
                    }
                    currentTimes++;
                }
                while (currentTimes < maxTimes);
                if (!Connected)
                {
                    Log.Information("remote_support_plugin host没有响应check_share, 当成功处理", device.Info);
                }
                if (_timer_remoteSupportWS != null)
                {
                    _timer_remoteSupportWS.Change(_interval_CheckRemoteSupport, _interval_CheckRemoteSupport);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RecheckRemoteSupport exception");
            }
        }

        /// <summary>
        /// Returns the reply's code field, read with GetInt rather than GetCodeValue, or 0 on
        /// timeout; b_mode is always sent as 0.
        /// </summary>
        public int SendRemoteSupportSafeMode(SafeModeStatusEnum safe_mode, int tip)
        {
            string command = "safe_mode";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.safemode, (int)safe_mode },
                { CommonKeys.pid, pid },
                { CommonKeys.b_mode, 0 },
                { CommonKeys.tip, tip }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            var result = WaitResponse(pid);
            if (result != null)
            {
                return result.GetInt(CommonKeys.code);
            }
            return 0;
        }

        /// <summary>
        /// Fire-and-forget; the text is sent as input_text inside the encrypted body.
        /// </summary>
        public void SendRemoteSupportImeText(string text)
        {
            string command = "ime_text";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { "input_text", text },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
        }

        /// <summary>
        /// Returns the reply code when waiting and a reply arrives, otherwise 0.
        /// </summary>
        public int SendRemoteSupportImeState(int state, bool waitSync = true)
        {
            string command = "ime_state";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { "state", state },
                { CommonKeys.pid, pid }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            if (waitSync)
            {
                var result = WaitResponse(pid);
                if (result != null)
                {
                    return result.GetCodeValue();
                }
            }
            return 0;
        }

        /// <summary>
        /// The security code is encrypted with the business key inside the body, and the whole body
        /// is then encrypted again by SendRemoteSupportCmd. Returns true only on code 1.
        /// </summary>
        public bool SendRemoteSupportSecurityAuth(string securityCode)
        {
            string command = "security_auth";
            string pid = CreateRemoteSupportPid(command);
            var body = new JObject
            {
                { CommonKeys.command, command },
                { CommonKeys.pid, pid },
                { "security_code", AirHelper.GetEncryptString(securityCode, AirCommon.Get_Business_Key) }
            };
            SendRemoteSupportCmd(body.ToString(Formatting.None));
            var result = WaitResponse(pid);
            return result != null && result.GetCodeValue() == 1;
        }

        /// <summary>
        /// Each tick of the Threading timer runs a full recheck round on a pool thread.
        /// </summary>
        private void TimerCallback_CheckRemoteSupportWS(Object state)
        {
            RecheckRemoteSupport();
        }
        #endregion
    }

    #endregion
}
