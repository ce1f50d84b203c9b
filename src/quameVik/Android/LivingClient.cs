/*
 * Runs a signaling client for screen sharing over a WebSocket and drives the RTC base class
 * through a share or view session. Start or Join hands a mode, an id and a room to a worker
 * thread. That thread starts RTC, waits for a local SDP and sends an offer or a join_room request.
 * Outgoing messages are serialized to JSON, queued under a lock and drained by a send thread that
 * opens the socket on demand and can encrypt each message. Replies arrive in
 * MWebSocket_MsgReceived, which applies the answer SDP, room data and ICE and reports results
 * through LivingErrorCallback, while Stop tears the whole session down.
 */
namespace quameVik.Android
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using quameVik.CoreFoundation;
    using SuperSocket.ClientEngine;

    public partial class LivingClient : RTCClient
    {
        /// <summary>
        /// Initial value of TokenId, which is sent in every outgoing request until a caller assigns
        /// another token.
        /// </summary>
        private const string DefaultTokenId = "TOKEN_ID_PLACEHOLDER";

        /// <summary>
        /// Sent as the offer stream id in every share offer that DoOffer builds.
        /// </summary>
        private const string WebLiveStreamID = "STREAM_ID_PLACEHOLDER";

        /// <summary>
        /// Set after the first ICE message that follows an offer reply, so keep_live goes out once
        /// per offer; an offer reply clears it again.
        /// </summary>
        private bool mIceCompleted = false;

        /// <summary>
        /// Time of the latest socket creation in OpenWebSocket; DoKeepLive reports the whole
        /// seconds elapsed since then.
        /// </summary>
        private DateTime mWssOpenTime = DateTime.Now;

        private string mLivingID = string.Empty;

        private string mWssUrl = string.Empty;

        private string mSubProtocol = string.Empty;

        private string mUserAgent = string.Empty;

        private string mOrigin = string.Empty;

        private List<KeyValuePair<string, string>> mListCookies = new List<KeyValuePair<string, string>>();

        private List<KeyValuePair<string, string>> mListCustomHeaderItems = new List<KeyValuePair<string, string>>();

        private WebSocket4Net.WebSocket mWebSocket;

        /// <summary>
        /// Guards mSendQueue, which SendMessage callers fill from any thread while the send thread
        /// drains it.
        /// </summary>
        private object mLockThreadSend;

        /// <summary>
        /// FIFO of serialized messages waiting to be sent; it is touched only inside DequeueSend,
        /// under the lock.
        /// </summary>
        private Queue<string> mSendQueue = new Queue<string>();

        private List<string> mSendFlags = new List<string>();

        /// <summary>
        /// Drains mSendQueue; SendMessage replaces it whenever the previous thread has finished.
        /// </summary>
        private Thread mThreadSend;

        /// <summary>
        /// Runs ThreadProcJoin; while it is alive, StartLvingScreen ignores new calls.
        /// </summary>
        private Thread mThreadStart;

        private System.Timers.Timer mKeepAliveTimer;

        /// <summary>
        /// Divides by 1000 with integer division, so the value is treated as milliseconds and any
        /// fraction is dropped: 1700 gives SERVER_BASE_TIME plus 1 second.
        /// </summary>
        public static DateTime ConvertToPCTime(long totalSeconds)
        {
            return SERVER_BASE_TIME.AddSeconds(totalSeconds / 1000);
        }

        /// <summary>
        /// Parsed without a zone, so the DateTime has unspecified kind and results are not
        /// converted to local time.
        /// </summary>
        private static DateTime SERVER_BASE_TIME = DateTime.Parse("1970-01-01 08:00:00.000");

        /// <summary>
        /// Filled from the room id and password after a successful offer reply.
        /// </summary>
        public string ShareUrl { get; set; } = "";

        public string TokenId { get; set; } = DefaultTokenId;

        /// <summary>
        /// Set by the constructor and by ThreadProcJoin; StartLvingScreen compares a requested id
        /// against it to decide whether to restart.
        /// </summary>
        public string LivingID
        {
            get
            {
                return mLivingID;
            }
            private set
            {
                mLivingID = value;
            }
        }

        /// <summary>
        /// Set by ThreadProcJoin from the room argument, then overwritten by a successful offer or
        /// join_room reply.
        /// </summary>
        public string RoomID { get; private set; } = string.Empty;

        public string RoomPwd { get; private set; } = string.Empty;

        public long MaxLiveTime { get; private set; } = 0;

        public long MaxViewer { get; private set; } = 0;

        /// <summary>
        /// StartLiveTime and SigSystemTime come from the offer reply through ConvertToPCTime.
        /// </summary>
        public DateTime StartLiveTime { get; private set; } = DateTime.MinValue;

        public DateTime SigSystemTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// When non-empty, ThreadProcSend encrypts every outgoing message with this value; an empty
        /// key sends the JSON text as is.
        /// </summary>
        public string Key { get; set; } = string.Empty;

        public string WssUrl
        {
            get
            {
                return mWssUrl;
            }
            set
            {
                mWssUrl = value;
            }
        }

        public string SubProtocol
        {
            get
            {
                return mSubProtocol;
            }
            set
            {
                mSubProtocol = value;
            }
        }

        public string UserAgent
        {
            get
            {
                return mUserAgent;
            }
            set
            {
                mUserAgent = value;
            }
        }

        public string Origin
        {
            get
            {
                return mOrigin;
            }
            set
            {
                mOrigin = value;
            }
        }

        /// <summary>
        /// Passed to each new socket in OpenWebSocket; Stop clears this list, so later connections
        /// send these cookies only if they are added again.
        /// </summary>
        public List<KeyValuePair<string, string>> ListCookies
        {
            get
            {
                return mListCookies;
            }
            set
            {
                mListCookies = value;
            }
        }

        public List<KeyValuePair<string, string>> ListCustomHeaderItems
        {
            get
            {
                return mListCustomHeaderItems;
            }
            set
            {
                mListCustomHeaderItems = value;
            }
        }

        public WebSocket4Net.WebSocket WebSocket
        {
            get
            {
                return mWebSocket;
            }
        }

        /// <summary>
        /// Raised for successful and failed offer replies and for failed join_room replies; ErrMsg
        /// is set only on failure.
        /// </summary>
        public event EventHandler<LivingEventArgs> LivingErrorCallback;

        /// <summary>
        /// Creates the keep-alive timer without starting it; MWebSocket_Opened starts it once a
        /// connection is up.
        /// </summary>
        public LivingClient(string livingID)
        {
            mLockThreadSend = new object();

            mLivingID = livingID;

            mKeepAliveTimer = new System.Timers.Timer();
            mKeepAliveTimer.Interval = 60 * 1000;
            mKeepAliveTimer.Elapsed += MKeepAliveTimer_Elapsed;
        }

        private void MKeepAliveTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            SendKeepAlive();
        }

        private void DoJoinRoom(string streamID)
        {
            Dictionary<object, object> MyJson = new Dictionary<object, object>();
            MyJson.Add(JsonKey.Request, JsonKey.JoinRoom);
            MyJson.Add(JsonKey.TokenId, TokenId);
            MyJson.Add(JsonKey.RoomId, RoomID);
            MyJson.Add(JsonKey.RoomPwd, RoomPwd);
            MyJson.Add(JsonKey.PeerConnection, streamID);

            SendMessage(MyJson);
        }

        /// <summary>
        /// Sent by the timer every 60 s and carries only the token.
        /// </summary>
        private void SendKeepAlive()
        {
            Dictionary<object, object> MyJson = new Dictionary<object, object>();
            MyJson.Add(JsonKey.Request, JsonKey.KeepAlive);
            MyJson.Add(JsonKey.TokenId, TokenId);

            SendMessage(MyJson);
        }

        /// <summary>
        /// Reports how long the socket has been open: 90.7 s since mWssOpenTime is cast down to 90.
        /// </summary>
        private void DoKeepLive()
        {
            Dictionary<object, object> MyJson = new Dictionary<object, object>();
            MyJson.Add(JsonKey.Request, JsonKey.KeepLive);
            MyJson.Add(JsonKey.TokenId, TokenId);
            MyJson.Add(JsonKey.TotalLiveSeconds, (int)DateTime.Now.Subtract(mWssOpenTime).TotalSeconds);
            SendMessage(MyJson);
        }

        /// <summary>
        /// Presenter offer: sends the local SDP under peer_connection with the fixed stream id, and
        /// MWebSocket_MsgReceived handles the offer reply.
        /// </summary>
        private void DoOffer()
        {
            Dictionary<object, object> MyJson = new Dictionary<object, object>();
            MyJson.Add(JsonKey.Request, JsonKey.Offer);
            MyJson.Add(JsonKey.TokenId, TokenId);
            MyJson.Add(JsonKey.OfferStreamId, WebLiveStreamID);
            MyJson.Add(JsonKey.PeerConnection, mLocalSdp);
            SendMessage(MyJson);
        }

        /// <summary>
        /// Viewer request: a join_room message with room id, password and local SDP, answered by a
        /// join_room reply.
        /// </summary>
        private void DoRTCOffer()
        {
            Dictionary<object, object> MyJson = new Dictionary<object, object>();
            MyJson.Add(JsonKey.Request, JsonKey.JoinRoom);
            MyJson.Add(JsonKey.TokenId, TokenId);
            MyJson.Add(JsonKey.RoomId, RoomID);
            MyJson.Add(JsonKey.RoomPwd, RoomPwd);
            MyJson.Add(JsonKey.PeerConnection, mLocalSdp);
            SendMessage(MyJson);
        }

        /// <summary>
        /// Serves both directions under one lock. A non-null msg is enqueued and null is returned;
        /// a null msg dequeues the oldest entry, or returns null when the queue is empty. flush
        /// clears the queue first, so DequeueSend(null, true) just empties it.
        /// </summary>
        private string DequeueSend(string msg, bool flush = false)
        {
            string queueMsg = null;
            lock (mLockThreadSend)
            {
                if (flush)
                {
                    mSendQueue.Clear();
                }

                if (msg == null)
                {
                    //need dequeue msg
                    if (mSendQueue.Count > 0)
                    {
                        queueMsg = mSendQueue.Dequeue();
                    }
                }
                else
                {
                    //need enqueue msg
                    mSendQueue.Enqueue(msg);
                }
            }

            return queueMsg;
        }

        /// <summary>
        /// Serializes the object through the MyJson class and passes the string to the queueing
        /// overload.
        /// </summary>
        public void SendMessage(object objMsg)
        {
            string msg = MyJson.SerializeToJsonString(objMsg, true);
            SendMessage(msg);
        }

        /// <summary>
        /// Queues a non-empty msg, then starts a send thread unless one is still running, since a
        /// running thread picks up new entries in its loop. An empty msg only triggers draining, as
        /// MWebSocket_Opened does.
        /// </summary>
        public void SendMessage(string msg = "")
        {
            if (!string.IsNullOrEmpty(msg))
            {
                DequeueSend(msg);
            }

            if (ThreadMgr.CheckThreadIsAlive(mThreadSend))
            {
                return;
            }

            this.mThreadSend = ThreadMgr.Start(new ThreadStart(ThreadProcSend));
        }

        private void ThreadProcSend()
        {
            try
            {
                if (!this.IsWebSocketOpen())
                {
                    OpenWebSocket(this.mWssUrl);
                }

                // If the socket is still connecting, the thread exits and leaves the messages
                // queued; MWebSocket_Opened later calls SendMessage to drain them.
                if (IsWebSocketOpening())
                {
                    return;
                }

                while (true)
                {
                    string queueMessage = this.DequeueSend(null);
                    if (queueMessage == null)
                    {
                        break;
                    }

                    Log($"ws set msg: {queueMessage}");

                    // With a Key, the message's UTF-8 bytes are DES-encrypted in ECB mode with
                    // PKCS7 padding, with the key bytes passed as both key and IV, and the result
                    // is sent as a hex string.
                    if ((!string.IsNullOrEmpty(this.Key)))
                    {
                        byte[] msgBuf = Encoding.UTF8.GetBytes(queueMessage);
                        byte[] key = Encoding.UTF8.GetBytes(this.Key);
                        queueMessage = Common.ToHexString(
                            Common.EncryptDES(msgBuf, key, key, CipherMode.ECB, PaddingMode.PKCS7));

                        Log($"ws set enc msg: {queueMessage}");
                    }

                    // If Send throws, the loop ends in the catch below and the message already
                    // dequeued is not put back.
                    this.mWebSocket.Send(queueMessage);
                }
            }
            catch (Exception ex)
            {
                this.LogException(ex, "ThreadProcSend");
            }
        }

        public bool IsWebSocketOpen()
        {
            return ((this.mWebSocket != null) && (this.mWebSocket.State == WebSocket4Net.WebSocketState.Open));
        }

        public bool IsWebSocketOpening()
        {
            return (this.mWebSocket != null) && (this.mWebSocket.State == WebSocket4Net.WebSocketState.Connecting);
        }

        /// <summary>
        /// Closes the socket only when it is open or connecting. With releaseEvent the five
        /// handlers are detached, so the discarded instance no longer calls into this client; Stop
        /// passes false and leaves them attached.
        /// </summary>
        public void CloseWebSocket(bool releaseEvent = false)
        {
            Log($"CloseWebSocket");

            try
            {
                if (this.mWebSocket != null)
                {
                    if (this.mWebSocket.State == WebSocket4Net.WebSocketState.Open ||
                        this.mWebSocket.State == WebSocket4Net.WebSocketState.Connecting)
                    {
                        this.mWebSocket.Close();
                    }

                    if (releaseEvent)
                    {
                        this.mWebSocket.Opened -= MWebSocket_Opened;
                        this.mWebSocket.Closed -= MWebSocket_Closed;
                        this.mWebSocket.DataReceived -= MWebSocket_DataReceived;
                        this.mWebSocket.MessageReceived -= MWebSocket_MsgReceived;
                        this.mWebSocket.Error -= MWebSocket_Error;
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "CloseWebSocket");
            }
        }

        /// <summary>
        /// Returns true without reconnecting when the socket is already open to the same URL and
        /// forceReopen is false. Otherwise it builds a new socket from the stored protocol,
        /// cookies, headers, user agent and origin and calls Open. True then means the open was
        /// started, not that the connection is up; exceptions are logged and give false.
        /// </summary>
        public bool OpenWebSocket(string wssUrl, bool forceReopen = false)
        {
            bool bRet = false;

            Log($"OpenWebSocket {wssUrl}, forceReopen:{forceReopen} begin ...");

            try
            {
                if (IsWebSocketOpen())
                {
                    // An open socket to another URL, or a forced reopen, is closed with its
                    // handlers released before a new socket replaces it.
                    if ((this.mWssUrl != wssUrl) || forceReopen)
                    {
                        CloseWebSocket(true);
                    }
                    else
                    {
                        bRet = true;
                    }
                }

                if (!bRet)
                {
                    mWssUrl = wssUrl;

                    MyLog.LogFile(wssUrl, LogFile.WebSocketReqLog);

                    mWebSocket = new WebSocket4Net.WebSocket(
                        mWssUrl,
                        mSubProtocol,
                        mListCookies,
                        mListCustomHeaderItems,
                        mUserAgent,
                        mOrigin,
                        WebSocket4Net.WebSocketVersion.Rfc6455,
                        null,
                        System.Security.Authentication.SslProtocols.Ssl2 | System.Security.Authentication.SslProtocols.Ssl3 | System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12
                        , 0

                        );

                    // With all three flags false, certificate chain, name mismatch and untrusted
                    // certificate errors are not accepted.
                    this.mWebSocket.Security.AllowCertificateChainErrors = false;
                    this.mWebSocket.Security.AllowNameMismatchCertificate = false;
                    this.mWebSocket.Security.AllowUnstrustedCertificate = false;

                    this.mWebSocket.Opened += MWebSocket_Opened;
                    this.mWebSocket.Closed += MWebSocket_Closed;
                    this.mWebSocket.DataReceived += MWebSocket_DataReceived;
                    this.mWebSocket.MessageReceived += MWebSocket_MsgReceived;
                    this.mWebSocket.Error += MWebSocket_Error;

                    mWssOpenTime = DateTime.Now;
                    this.mWebSocket.Open();

                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, $"OpenWebSocket");
            }

            Log($"OpenWebSocket {wssUrl}, forceReopen:{forceReopen}, result:{bRet} end", bRet);

            return bRet;
        }

        /// <summary>
        /// Dispatches on the request field of each text reply. A missing key makes the dictionary
        /// indexer throw, and the catch then logs and drops the message.
        /// </summary>
        private void MWebSocket_MsgReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            try
            {
                Dictionary<object, object> MyJson = quameVik.CoreFoundation.MyJson.ConvertFromJsonStringAsDictionary(e.Message);

                Log($"MWebSocket_MsgReceived, jsonFlag: {e.Message}");

                long ret_code = 0;
                string response = MyJson[JsonKey.Request] as string;

                switch (response)
                {
                    case JsonKey.Offer:
                        // Clears the ICE flag so that the first ICE message after this offer reply
                        // sends keep_live again.
                        mIceCompleted = false;
                        ret_code = Common.GetLong(MyJson[JsonKey.RetCode].ToString());
                        if (ret_code == 0)
                        {
                            SetAnswerSdp(MyJson[JsonKey.PeerConnection] as string);

                            RoomID = MyJson[JsonKey.RoomId] as string;
                            RoomPwd = MyJson[JsonKey.RoomPwd] as string;

                            MaxLiveTime = Common.GetLong(MyJson[JsonKey.MaxLiveTime].ToString());
                            MaxViewer = Common.GetLong(MyJson[JsonKey.MaxViewer].ToString());

                            ShareUrl = $"{H5_HOST}?RoomId={RoomID}&RoomPwd={RoomPwd}";

                            // The success callback runs before StartLiveTime and SigSystemTime are
                            // set, so handlers that read them here still see the previous values.
                            OnSignalingCallback(this, new LivingEventArgs() { Step = LivingStep.PresenterResponse });

                            StartLiveTime = ConvertToPCTime(Common.GetLong(MyJson[JsonKey.StartLiveTime].ToString()));

                            SigSystemTime = ConvertToPCTime(Common.GetLong(MyJson[JsonKey.SystemTime].ToString()));
                        }
                        else
                        {
                            string errMsg = "Unknown exception";
                            // Maps the code by its offset from 20001: 20004 gives offset 3 and the
                            // case 3 message. Offsets without a case, such as 2 from 20003, keep
                            // Unknown exception.
                            switch (ret_code - 20001)
                            {
                                case 0:
                                    errMsg = "已有直播，被抢占结束";
                                    break;
                                case 1:
                                    errMsg = "TP登录失败";
                                    break;
                                case 3:
                                    errMsg = "超过直播总时长";
                                    break;
                                case 4:
                                    errMsg = "上层JSON解析错误";
                                    break;
                                case 6:
                                    errMsg = "其他错误";
                                    break;
                            }

                            Log($"MWebSocket_MsgReceived, sig, {e.Message}", false);
                            // The raw reply text is appended to the chosen message, so handlers
                            // also get the full server JSON.
                            OnSignalingCallback(this, new LivingEventArgs() { ErrMsg = errMsg + ":" + e.Message, Step = LivingStep.PresenterResponse });
                        }
                        break;
                    case JsonKey.JoinRoom:
                        ret_code = Common.GetLong(MyJson[JsonKey.RetCode].ToString());
                        if (ret_code == 0)
                        {
                            // Viewer success applies the answer SDP and room id; unlike the offer
                            // branch, it raises no callback.
                            SetAnswerSdp(MyJson[JsonKey.PeerConnection] as string);

                            RoomID = MyJson[JsonKey.RoomId] as string;
                        }
                        else
                        {
                            string errMsg = "Unknown exception";
                            // Uses the same offset table as the offer branch but reports the step
                            // as ViewerResponse.
                            switch (ret_code - 20001)
                            {
                                case 0:
                                    errMsg = "已有直播，被抢占结束";
                                    break;
                                case 1:
                                    errMsg = "TP登录失败";
                                    break;
                                case 3:
                                    errMsg = "超过直播总时长";
                                    break;
                                case 4:
                                    errMsg = "上层JSON解析错误";
                                    break;
                                case 6:
                                    errMsg = "其他错误";
                                    break;
                            }

                            Log($"MWebSocket_MsgReceived, sig, {e.Message}", false);
                            OnSignalingCallback(this, new LivingEventArgs() { ErrMsg = errMsg + ":" + e.Message, Step = LivingStep.ViewerResponse });
                        }
                        break;
                    case JsonKey.Ice:
                        // The ice value is serialized back to a JSON string for SetRemoteIce; the
                        // fully qualified MyJson is needed because the local dictionary shadows
                        // the class name.
                        SetRemoteIce(quameVik.CoreFoundation.MyJson.SerializeToJsonString(MyJson[JsonKey.Ice], true));

                        // keep_live goes out only for the first ICE message after an offer reply;
                        // a join_room reply does not clear the flag.
                        if (!mIceCompleted)
                        {
                            mIceCompleted = true;
                            DoKeepLive();
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, $"MWebSocket_MsgReceived");
            }
        }

        /// <summary>
        /// Binary frames are only logged; replies are handled as text in MWebSocket_MsgReceived.
        /// </summary>
        private void MWebSocket_DataReceived(object sender, WebSocket4Net.DataReceivedEventArgs e)
        {
            Log($"MWebSocket_DataReceived {e.ToString()}");
        }

        private void MWebSocket_Error(object sender, ErrorEventArgs e)
        {
            Log($"MWebSocket_Error, {e.Exception.ToString()}", false);
        }

        private void MWebSocket_Closed(object sender, EventArgs e)
        {
            Log($"MWebSocket_Closed");
        }

        /// <summary>
        /// Drains whatever was queued while connecting and starts the 60 s keep-alive timer.
        /// </summary>
        private void MWebSocket_Opened(object sender, EventArgs e)
        {
            Log($"MWebSocket_Opened");

            SendMessage("");
            this.mKeepAliveTimer.Start();
        }

        private string GetRequestGUID()
        {
            string reqGUID = Guid.NewGuid().ToString("N");
            mSendFlags.Add(reqGUID);
            return reqGUID;
        }

        /// <summary>
        /// Clears cookies, headers and queued messages, stops the timer, and closes the socket with
        /// its handlers still attached. It then stops RTC and aborts both worker threads. The Stop
        /// step is reported when connected or when callbackWhenStop is true, the default, so
        /// restarts from StartLvingScreen report it too.
        /// </summary>
        public void Stop(bool callbackWhenStop = true)
        {
            try
            {
                Log("Stop");

                mListCookies.Clear();
                mListCustomHeaderItems.Clear();
                mSendFlags.Clear();

                if (this.mKeepAliveTimer.Enabled)
                {
                    this.mKeepAliveTimer.Stop();
                }

                DequeueSend(null, true);

                this.CloseWebSocket(false);
                this.StopRTC();

                ThreadMgr.Abort(mThreadSend);
                mThreadSend = null;

                ThreadMgr.Abort(mThreadStart);
                mThreadStart = null;

                if (IsConnected || callbackWhenStop)
                {
                    Event.Step = RTCStep.Stop;
                    OnSignalCallback(this, Event);
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Stop");
            }
        }

        /// <summary>
        /// An empty livingID falls back to the current mLivingID, then to MyLiving.DefaultLivingID,
        /// and starts a share session.
        /// </summary>
        public void Start(string livingID = "", bool forceRestart = false)
        {
            if (string.IsNullOrEmpty(livingID))
            {
                if (!string.IsNullOrEmpty(mLivingID))
                {
                    livingID = mLivingID;
                }
                else
                {
                    livingID = MyLiving.DefaultLivingID;
                }
            }

            StartLvingScreen(RTCMode.ScreenShare, livingID, forceRestart);
        }

        /// <summary>
        /// Joins as a viewer under a fresh id made of the first 10 hex characters of a GUID in N
        /// format. That id differs from mLivingID except by chance, so the current session is
        /// stopped first.
        /// </summary>
        public void Join(string roomID, bool forceRestart = false)
        {
            string livingID = Guid.NewGuid().ToString("N").Substring(0, 10);
            StartLvingScreen(RTCMode.ScreenViewer, livingID, forceRestart, roomID);
        }

        /// <summary>
        /// Restarts when a non-empty id differs from the current one or forceRestart is set. It
        /// then ignores the call if the id is empty, the start thread is alive or the client is
        /// already started. Otherwise it passes mode, id and room to ThreadProcJoin, in that order.
        /// </summary>
        private void StartLvingScreen(
            RTCMode mode,
            string livingID,
            bool forceRestart,
            string roomID = "")
        {
            try
            {
                Log($"forceRestart {forceRestart}, liveID:{livingID} roomID:{roomID}");

                if ((!string.IsNullOrEmpty(livingID) && mLivingID != livingID) || forceRestart)
                {
                    this.Stop();
                }

                // With an empty id and forceRestart set, the session has already been stopped
                // above before this return.
                if (string.IsNullOrEmpty(livingID))
                {
                    LogException("livingID is empty ............................", "StartLvingScreen");
                    return;
                }

                if (ThreadMgr.CheckThreadIsAlive(mThreadStart))
                {
                    Log($"mThreadStart is alive, ignore this call");
                    return;
                }

                if (this.IsStarted)
                {
                    Log($"this client is Started, ignore this call");
                    return;
                }

                this.mThreadStart = ThreadMgr.StartWithPara(new ParameterizedThreadStart(ThreadProcJoin),
                    new object[] { mode, livingID, roomID },
                    $"ThreadProcJoin mode:{mode.ToString()}, ID:{livingID}.{roomID}");
            }
            catch (Exception ex)
            {
                LogException(ex, "StartLvingScreen");
            }
        }

        private void OnSignalingCallback(object sender, LivingEventArgs e)
        {
            if (LivingErrorCallback != null)
            {
                this.LivingErrorCallback(sender, e);
            }
        }

        /// <summary>
        /// Runs on mThreadStart and unpacks the array from StartLvingScreen by position, so both
        /// places must keep the order mode, id, room.
        /// </summary>
        private void ThreadProcJoin(object paraObj)
        {
            try
            {
                object[] paraArray = paraObj as object[];
                mMode = (RTCMode)paraArray[0];
                mLivingID = (string)paraArray[1];
                RoomID = (string)paraArray[2];

                bool bProtectedMode = false;
                string value = mLivingID;

                // When the id has changed, the client is removed from MyRTC under its old PeerName
                // and registered again under the new one.
                if (PeerName != value || bProtectedMode)
                {
                    MyRTC.RemoveClient(PeerName);
                    PeerName = value;
                    MyRTC.GetClient(PeerName, this, false, true);
                }

                // Marked as started before RTC setup, so a further StartLvingScreen call during
                // setup is ignored.
                mIsStarted = true;

                ResetRTC();

                IsOpenLocalLocalVideo = true;
                if (!StartRTC(mMode, true))
                {
                    return;
                }

                // Polls for the local SDP every 100 ms. checkCount passes 100 only after 101
                // sleeps, about 10.1 s, and then GetLocalSdpTimeout is reported.
                int checkCount = 0;
                while (true)
                {
                    if (!string.IsNullOrEmpty(this.LocalSdp))
                    {
                        break;
                    }

                    if (checkCount > 100)
                    {
                        OnHandleError(RTCStep.GetLocalSdp, RTCErrorType.GetLocalSdpTimeout, "", "");
                        return;
                    }

                    Thread.Sleep(100);
                    checkCount++;
                }

                // Share mode sends an offer and viewer mode sends join_room; any other mode sends
                // nothing.
                if (mMode == RTCMode.ScreenShare)
                {
                    DoOffer();
                }
                else if (mMode == RTCMode.ScreenViewer)
                {
                    DoRTCOffer();
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "ThreadProcJoin");
            }
        }
    }
}
