/*
 * Carries the signalling for a WebRTC screen-share session over MQTT or, when SignalType is not
 * mqtt, hands each message dictionary to WebSocketSignalSend subscribers instead. The source side
 * subscribes to its register and broadcast topics, announces itself and answers register, start,
 * SDP, ICE and frame requests. The viewer side registers with timed retries, then asks for start,
 * SDP and ICE and pushes its own answer and candidates. Each outgoing request gets a message id
 * stored in mDictMethods so the reply can be matched to its method. Payloads are AES-CBC encrypted
 * when a key is set, and SignalThread waits on step events that the message handlers set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GarroVik;
using CoreGraphics;
using quameVik.CoreFoundation;
using Common = quameVik.CoreFoundation.Common;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using Serilog;
using Timer = System.Timers.Timer;

namespace quameVik.Android
{
    public class MqttRTCClient : RTCClient
    {
        /// <summary>
        /// Per-device statistics, fetched in the TargetDevice setter. OnHandleSignalCallback reads
        /// it without a null check, so TargetDevice should be assigned before signalling starts.
        /// </summary>
        private RTCStatistics mRtcStat;
        /// <summary>
        /// While false, the next RtcStats callback is swallowed and the flag turns true. Stop and
        /// the first decoded frame reset it, so the first sample after each (re)start is never
        /// reported.
        /// </summary>
        protected bool mSkipFirstFps;
        private RTCSignalType mSignalType;
        private string mShareCode = string.Empty;
        private RTCStatus mErrorStatus;
        private AirDevice mTargetDevice;
        /// <summary>
        /// Wait budget, in the units WaitOne takes, for every step the source waits on and for the
        /// viewer's registration wait.
        /// </summary>
        public int RTCTimeOutRegister = 10;
        /// <summary>
        /// Viewer-side budget for the offer SDP and the total budget for the ICE polling loop in
        /// SignalThread.
        /// </summary>
        public int RTCTimeOutRecvMsg = 20;
        private string mMqttClientID = "";
        private string mMqttUrl = "";
        private int mMqttPort;
        private string mMqttUserName = string.Empty;
        private string mMqttPassword = string.Empty;
        /// <summary>
        /// With a key set, the hex form of this id is also used as an IV (for register messages and
        /// as a decrypt fallback). AES needs a 16-byte IV, so that means 32 hex digits; other
        /// lengths make the crypto helpers return null.
        /// </summary>
        private string mTargetID = "";
        private string mClientID = string.Empty;
        /// <summary>
        /// Decoded from Key; null turns off encryption on send and decryption on receive.
        /// </summary>
        private byte[] mKeyBytes;
        private string mKey = "";
        /// <summary>
        /// Decoded from IV; both sides set IV to the client id once registration succeeds, so later
        /// traffic uses that IV.
        /// </summary>
        private byte[] mIVBytes;
        private string mIV = "";
        /// <summary>
        /// Used for both subscriptions and publishes.
        /// </summary>
        private MqttQualityOfServiceLevel mQosLevel = MqttQualityOfServiceLevel.ExactlyOnce;
        private MqttClient mMqttClient;
        protected DateTimeOffset mMqttStartTime = DateTimeOffset.MinValue;
        private bool mIsRegistered;
        /// <summary>
        /// Counts register_addClient attempts in CheckRegister; only Stop resets it to zero.
        /// </summary>
        private int mRegisterRetryCount;
        /// <summary>
        /// Automatic reconnects after a disconnect, capped at 3; set back to 0 once a connection
        /// has subscribed successfully.
        /// </summary>
        private int mReconnectCount;
        /// <summary>
        /// Pending requests keyed by message id, added by AddMethod and removed when the matching
        /// reply arrives. Stop and ResetRTC clear it, so replies to requests from an earlier
        /// session are logged as unknown.
        /// </summary>
        private Dictionary<int, MqttMethodType> mDictMethods = new Dictionary<int, MqttMethodType>();
        /// <summary>
        /// Last id handed out. ResetRTC seeds it randomly, and AddMethod pre-increments it.
        /// </summary>
        private int mMsgID;
        private Thread mThreadSignal;
        /// <summary>
        /// Created lazily by CheckRegister; its Elapsed handler calls CheckRegister again to resend
        /// the registration.
        /// </summary>
        private Timer mTimerRegister;
        /// <summary>
        /// Set when the viewer decodes its first frame, or when ICE connects on the source. Gates
        /// the stats printing in OnHandleSignalCallback.
        /// </summary>
        private bool mHasImage;
        /// <summary>
        /// Holds the close in progress, so OpenMqttAsync can await it before building a new client.
        /// </summary>
        private Task mCloseTask = Task.CompletedTask;

        public event EventHandler<RTCEventArgs> MqttError;

        /// <summary>
        /// Raised for each RtcStats step except the skipped first one.
        /// </summary>
        public event EventHandler<RTCEventArgs> OnFps;

        /// <summary>
        /// Transport used for every outgoing message when not in mqtt mode; with no subscriber, the
        /// send helpers return false.
        /// </summary>
        public event EventHandler<RTCEventArgs> WebSocketSignalSend;

        public RTCStatistics RtcStat
        {
            get { return mRtcStat; }
        }

        public RTCSignalType SignalType
        {
            get { return mSignalType; }
            set { mSignalType = value; }
        }

        public bool IsUseMqtt
        {
            get { return SignalType == RTCSignalType.mqtt; }
        }

        public string ShareCode
        {
            get { return mShareCode; }
            set { mShareCode = value; }
        }

        public RTCStatus ErrorStatus
        {
            get { return mErrorStatus; }
            set { mErrorStatus = value; }
        }

        public AirDevice TargetDevice
        {
            get { return mTargetDevice; }
            // Statistics are keyed by device, ShareCode and IsSource, so ShareCode and the role
            // must be set before this. The WebRTC start time is stamped only once per statistics
            // object.
            set
            {
                mTargetDevice = value;
                if (mTargetDevice != null)
                {
                    mRtcStat = RTCStatistics.Instance(mTargetDevice, ShareCode, IsSource);
                    mRtcStat.Client = this;
                    if (mRtcStat.Timestamps.StartWebRTC == DateTime.MinValue)
                        mRtcStat.Timestamps.StartWebRTC = DateTime.UtcNow;
                }
            }
        }

        public string MqttClientID
        {
            get { return mMqttClientID; }
            set { mMqttClientID = value; }
        }

        public string MqttUrl
        {
            get { return mMqttUrl; }
            // Storing a non-empty value runs SetUrlAndPort, which may overwrite the stored value
            // with just the host and fill MqttPort from the text after the last colon.
            set
            {
                mMqttUrl = value;
                if (!string.IsNullOrEmpty(MqttUrl) && mMqttUrl.Contains(""))
                    SetUrlAndPort(mMqttUrl);
            }
        }

        public int MqttPort
        {
            get { return mMqttPort; }
            set { mMqttPort = value; }
        }

        public string MqttUserName
        {
            get { return mMqttUserName; }
            set { mMqttUserName = value; }
        }

        public string MqttPassword
        {
            get { return mMqttPassword; }
            set { mMqttPassword = value; }
        }

        public string TargetID
        {
            get { return mTargetID; }
            set { mTargetID = value; }
        }

        public string ClientID
        {
            get { return mClientID; }
            set { mClientID = value; }
        }

        public string Key
        {
            get { return mKey; }
            // Expects a hex string; null or empty clears the byte form, which disables encryption.
            set
            {
                mKey = value;
                if (string.IsNullOrEmpty(value))
                {
                    mKeyBytes = null;
                    return;
                }
                mKeyBytes = Common.FromHexString(value);
            }
        }

        public string IV
        {
            get { return mIV; }
            // Same hex handling as Key; null or empty leaves mIVBytes null, and SendResultAsync
            // then falls back to the target id as IV.
            set
            {
                mIV = value;
                if (string.IsNullOrEmpty(value))
                {
                    mIVBytes = null;
                    return;
                }
                mIVBytes = Common.FromHexString(value);
            }
        }

        public MqttQualityOfServiceLevel QosLevel
        {
            get { return mQosLevel; }
            set { mQosLevel = value; }
        }

        public MqttClient MqttClient
        {
            get { return mMqttClient; }
        }

        public DateTimeOffset MqttStartTime
        {
            get { return mMqttStartTime; }
        }

        public bool HasImage
        {
            get { return mHasImage; }
        }

        public MqttRTCClient()
        {
        }

        public MqttRTCClient(RTCMode mode)
        {
            mMode = mode;
        }

        public MqttRTCClient(RTCMode mode, string peerName)
        {
            mMode = mode;
            PeerName = peerName;
        }

        /// <summary>
        /// Fire-and-forget close used by Stop. The task is stored before it is awaited, so a later
        /// OpenMqttAsync can wait for it. CloseMqttInternalAsync catches its own exceptions.
        /// </summary>
        public async void CloseMqttAsync()
        {
            mCloseTask = CloseMqttInternalAsync();
            await mCloseTask;
        }

        /// <summary>
        /// Unregisters the client from the MyMqtt pool and detaches the handlers first. A
        /// deliberate disconnect then cannot reach OnMqttDisconnectedAsync's reconnect logic, and a
        /// late reply is not processed. webrtc_stop is published before disconnecting because
        /// PublishAsync sends nothing once the client is no longer connected.
        /// </summary>
        private async Task CloseMqttInternalAsync()
        {
            Log("", true, false);
            try
            {
                if (mMqttClient != null)
                {
                    MyMqtt.RemoveMqtt(mMqttClient);
                    mMqttClient.ApplicationMessageReceivedAsync -= OnMqttMessageReceivedAsync;
                    mMqttClient.ConnectedAsync -= OnMqttConnectedAsync;
                    mMqttClient.DisconnectedAsync -= OnMqttDisconnectedAsync;
                    mMqttClient.ConnectingAsync -= OnMqttConnectingAsync;
                    if (mMqttClient.IsConnected)
                    {
                        await SendMethodAsync(MqttMethodType.webrtc_stop, null, false, true, "");
                        MqttClientDisconnectOptions options = new MqttClientDisconnectOptions();
                        options.Reason = MqttClientDisconnectReason.NormalDisconnection;
                        options.ReasonString = "";
                        await mMqttClient.DisconnectAsync(options, CancellationToken.None);
                    }
                    mMqttClient.Dispose();
                    mMqttClient = null;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "");
            }
        }

        /// <summary>
        /// registUrl is only logged. When the pooled client is this instance and still connected,
        /// and no reopen is forced, the connected handler is replayed directly to redo
        /// subscriptions and start the signal thread. Otherwise any pending close is awaited, the
        /// old client is closed and a fresh one is created and connected. Returns true only for a
        /// Success connect result; exceptions are logged and give false.
        /// </summary>
        public async Task<bool> OpenMqttAsync(string registUrl, bool forceReopen = false)
        {
            bool blnResult = false;
            Log(string.Format("", registUrl, forceReopen), true, false);
            try
            {
                MqttClient client = MyMqtt.GetMqtt(mMqttUrl, mMqttPort, mMqttClientID, mMqttUserName, mMqttPassword);
                if (client != null && client == mMqttClient && mMqttClient.IsConnected && !forceReopen)
                {
                    // The handler is not awaited, so subscription errors surface later through
                    // OnHandleError rather than through this method's result.
                    OnMqttConnectedAsync(new MqttClientConnectedEventArgs(new MqttClientConnectResult()));
                    blnResult = true;
                }
                else
                {
                    await mCloseTask;
                    await CloseMqttInternalAsync();
                    // Logs seconds since StartInternal stamped mMqttStartTime. Before any start
                    // that value is DateTimeOffset.MinValue, giving a very large number.
                    MyLog.LogAddByKey(DeviceKey, "", DateTimeOffset.Now.Subtract(mMqttStartTime).TotalSeconds);
                    if (mMqttClient == null)
                    {
                        // After CloseMqttInternalAsync completes normally, the field is null here,
                        // so each reopen wires the three handlers onto a new client exactly once.
                        mMqttClient = MyMqtt.CreateMqtt(mMqttUrl, mMqttPort, mMqttClientID, mMqttUserName, mMqttPassword, true);
                        mMqttClient.ApplicationMessageReceivedAsync += OnMqttMessageReceivedAsync;
                        mMqttClient.ConnectedAsync += OnMqttConnectedAsync;
                        mMqttClient.DisconnectedAsync += OnMqttDisconnectedAsync;
                    }

                    // Options: 30-second connect timeout, MQTT 3.1.1 over plain TCP to the host
                    // and port parsed by SetUrlAndPort; the password is masked in the log line.
                    MqttClientOptions options = new MqttClientOptions();
                    options.Timeout = TimeSpan.FromSeconds(30.0);
                    options.ClientId = mMqttClientID;
                    options.ProtocolVersion = MqttProtocolVersion.V311;
                    options.ChannelOptions = new MqttClientTcpOptions() { Server = mMqttUrl, Port = mMqttPort };
                    options.Credentials = new MqttPassword() { UserName = mMqttUserName, Password = mMqttPassword };
                    Log(string.Format("", new object[] { MqttClientID, MqttUrl, MqttPort, MqttUserName, "******" }), true, false);

                    MqttClientConnectResult result = await mMqttClient.ConnectAsync(options, default(CancellationToken));
                    blnResult = result.ResultCode == MqttClientConnectResultCode.Success;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "");
            }
            Log(string.Format("", registUrl, forceReopen, blnResult), blnResult, false);
            return blnResult;
        }

        /// <summary>
        /// Viewer registration with retries. Returns false when not started. Without MQTT it marks
        /// itself registered at once. When registered and not forced, it just stops the retry
        /// timer. Otherwise it sends register_addClient with the client id and rearms the timer:
        /// attempts 1–4 are one second apart and attempts 5–10 two seconds apart. The 11th call
        /// sends nothing and leaves the timer stopped. Forced calls also increment the counter. Any
        /// call that actually sends returns false, so the result never reports success of the send.
        /// </summary>
        private bool CheckRegister(
          bool force = false)
        {
            if (!this.mIsStarted)
                return false;
            if (!this.IsUseMqtt)
            {
                this.mIsRegistered = true;
                return true;
            }
            if (this.mIsRegistered && !force)
            {
                Timer timer = this.mTimerRegister;
                if (timer != null)
                    timer.Stop();
                return true;
            }
            if (this.mTimerRegister == null)
            {
                this.mTimerRegister = new Timer();
                this.mTimerRegister.Interval = 1000.0;
                this.mTimerRegister.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimerRegisterElapsed);
            }
            ++this.mRegisterRetryCount;
            // Stop then Start restarts the countdown, so a manual call and a timer tick do not
            // send two registrations back to back.
            this.mTimerRegister.Stop();
            if (this.mRegisterRetryCount == 5)
                this.mTimerRegister.Interval = 2000.0;
            if (this.mRegisterRetryCount > 10)
                return false;
            // Not awaited: the reply is handled by HandleAsViewerAsync, which sets mIsRegistered
            // and stops the timer.
            this.SendMethodAsync(MqttMethodType.register_addClient, new List<object>()
            {
                (object) this.mClientID
            }, false, true, "");
            this.mTimerRegister.Start();
            return false;
        }

        private void OnTimerRegisterElapsed(
          object sender,
          System.Timers.ElapsedEventArgs e)
        {
            this.CheckRegister(false);
        }

        /// <summary>
        /// The register and broadcast topics depend only on the target id, device type and feature
        /// type. The two point-to-point topics below also include the client id, giving each viewer
        /// its own pair.
        /// </summary>
        public string TopicRegister
        {
            get { return string.Format("", mTargetID, (int)mDeviceType, (int)mFeatureType); }
        }

        public string TopicBroadcast
        {
            get { return string.Format("", mTargetID, (int)mDeviceType, (int)mFeatureType); }
        }

        public string TopicToClient
        {
            get { return string.Format("", new object[] { mTargetID, mClientID, (int)mDeviceType, (int)mFeatureType }); }
        }

        public string TopicToTarget
        {
            get { return string.Format("", new object[] { mTargetID, mClientID, (int)mDeviceType, (int)mFeatureType }); }
        }

        /// <summary>
        /// Defaults to CBC with PKCS7 padding and a 128-bit block.
        /// </summary>
        public static byte[] AES_decrypt(byte[] arrData, byte[] Key, byte[] Iv)
        {
            return AES_decrypt(arrData, Key, Iv, CipherMode.CBC, PaddingMode.PKCS7);
        }

        /// <summary>
        /// Any failure, such as a key or IV of the wrong length, a null input or padding that does
        /// not verify, yields null instead of an exception. Callers use the null to try another IV.
        /// The CryptoStream must be disposed before ToArray so the final block is flushed.
        /// </summary>
        public static byte[] AES_decrypt(byte[] arrData, byte[] Key, byte[] Iv, CipherMode mode, PaddingMode padding)
        {
            byte[] arrResult = null;
            try
            {
                SymmetricAlgorithm aes = new RijndaelManaged();
                aes.KeySize = 128;
                aes.BlockSize = 128;
                aes.Mode = mode;
                aes.Padding = padding;
                aes.Key = Key;
                aes.IV = Iv;
                ICryptoTransform transform = aes.CreateDecryptor();
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                    {
                        cs.Write(arrData, 0, arrData.Length);
                    }
                    arrResult = ms.ToArray();
                }
            }
            catch
            {
            }
            return arrResult;
        }

        public static byte[] AES_encrypt(byte[] arrData, byte[] Key, byte[] Iv)
        {
            return AES_encrypt(arrData, Key, Iv, CipherMode.CBC, PaddingMode.PKCS7);
        }

        /// <summary>
        /// Same contract as AES_decrypt: null on any failure, including a null IV, and the inner
        /// using flushes the padded last block before the buffer is read.
        /// </summary>
        public static byte[] AES_encrypt(byte[] arrData, byte[] Key, byte[] Iv, CipherMode mode, PaddingMode padding)
        {
            byte[] arrResult = null;
            try
            {
                RijndaelManaged aes = new RijndaelManaged();
                aes.KeySize = 128;
                aes.BlockSize = 128;
                aes.Mode = mode;
                aes.Padding = padding;
                aes.Key = Key;
                aes.IV = Iv;
                ICryptoTransform transform = aes.CreateEncryptor(aes.Key, aes.IV);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                    {
                        cs.Write(arrData, 0, arrData.Length);
                    }
                    arrResult = ms.ToArray();
                }
            }
            catch
            {
            }
            return arrResult;
        }

        /// <summary>
        /// Without MQTT it reports success without subscribing. A subscription counts as granted
        /// when any result item's code is GrantedQoS0, 1 or 2, the values at or below GrantedQoS2.
        /// </summary>
        private async Task<bool> SubscribeTopicAsync(string topic)
        {
            bool blnResult = false;
            if (!IsUseMqtt)
                return true;

            MqttClientSubscribeResult result = await mMqttClient.SubscribeAsync(topic, mQosLevel, default(CancellationToken));
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("");
            sb.AppendLine("" + topic);
            if (!string.IsNullOrEmpty(result.ReasonString))
                sb.AppendLine("" + result.ReasonString);
            foreach (MqttClientSubscribeResultItem item in result.Items)
            {
                sb.AppendLine("" + item.ResultCode.ToString());
                if (item.ResultCode <= MqttClientSubscribeResultCode.GrantedQoS2)
                    blnResult = true;
            }
            sb.AppendLine("" + blnResult.ToString());
            Log(sb.ToString(), blnResult, false);
            return blnResult;
        }

        /// <summary>
        /// Builds an error object from the code and the message followed by the offending JSON. The
        /// id is added only when positive; otherwise it is written as null. Over MQTT the error is
        /// published unencrypted on the broadcast topic.
        /// </summary>
        private async Task<bool> SendErrorAsync(string errJson, int errCode = -32700, string errMsg = "Invalid JSON was received by the server. An error occurred on the server while parsing the JSON text.", int id = -1)
        {
            Dictionary<object, object> dictError = new Dictionary<object, object>();
            dictError.Add("", errCode);
            dictError.Add("", errMsg + "" + errJson);

            Dictionary<object, object> dictJson = new Dictionary<object, object>();
            dictJson.Add("", "");
            dictJson.Add("", dictError);
            if (id > 0)
                dictJson.Add("", id);
            else
                dictJson.Add("", null);

            if (!IsUseMqtt)
                return SendByWebSocket(dictJson, "");

            string msgJson = MyJson.SerializeToJsonString(dictJson, true, false);
            byte[] arrData = Encoding.UTF8.GetBytes(msgJson);
            return await PublishAsync(TopicBroadcast, arrData, msgJson);
        }

        /// <summary>
        /// Builds a request from the enum name, optional parameters and, unless ignoreResponse, a
        /// new id recorded in mDictMethods. Registration goes to the register topic, online notices
        /// to the broadcast topic, and everything else to the peer's point-to-point topic for this
        /// role.
        /// </summary>
        private async Task<bool> SendMethodAsync(MqttMethodType methodType, object objPara, bool ignoreResponse = false, bool needEncrypt = true, string pid = "")
        {
            Dictionary<object, object> dictJson = new Dictionary<object, object>();
            dictJson.Add("", methodType.ToString().Replace("", ""));
            if (objPara != null)
                dictJson.Add("", objPara);
            if (!ignoreResponse)
                dictJson.Add("", AddMethod(methodType));
            dictJson.Add("", "");

            if (!IsUseMqtt)
                return SendByWebSocket(dictJson, pid);

            string topic = string.Empty;
            switch (methodType)
            {
                case MqttMethodType.register_addClient:
                    topic = TopicRegister;
                    break;
                case MqttMethodType.notify_online:
                    topic = TopicBroadcast;
                    break;
                default:
                    topic = IsSource ? TopicToClient : TopicToTarget;
                    break;
            }

            string msgJson = MyJson.SerializeToJsonString(dictJson, true, false);
            byte[] arrData = Encoding.UTF8.GetBytes(msgJson);
            // Registration is encrypted with the target id as IV because no per-client IV has been
            // agreed yet. If encryption returns null, for instance when mIVBytes is still null,
            // the plain JSON is published instead.
            if (needEncrypt && mKeyBytes != null)
            {
                byte[] iv = methodType == MqttMethodType.register_addClient ? Common.FromHexString(mTargetID) : mIVBytes;
                byte[] arrEncrypted = AES_encrypt(arrData, mKeyBytes, iv, CipherMode.CBC, PaddingMode.PKCS7);
                if (arrEncrypted != null)
                    arrData = arrEncrypted;
            }
            return await PublishAsync(topic, arrData, msgJson);
        }

        /// <summary>
        /// Replies echo the request's message id. They always go to TopicToClient, and when no IV
        /// is set the hex target id is used instead.
        /// </summary>
        private async Task<bool> SendResultAsync(int msgID, object objResult, string pid, bool needEncrypt = true)
        {
            Dictionary<object, object> dictJson = new Dictionary<object, object>();
            dictJson.Add("", "");
            dictJson.Add("", msgID);
            dictJson.Add("", objResult);

            if (!IsUseMqtt)
                return SendByWebSocket(dictJson, pid);

            string msgJson = MyJson.SerializeToJsonString(dictJson, true, false);
            byte[] arrData = Encoding.UTF8.GetBytes(msgJson);
            if (needEncrypt && mKeyBytes != null)
            {
                byte[] iv = mIVBytes == null ? Common.FromHexString(mTargetID) : mIVBytes;
                arrData = AES_encrypt(arrData, mKeyBytes, iv, CipherMode.CBC, PaddingMode.PKCS7);
            }
            return await PublishAsync(TopicToClient, arrData, msgJson);
        }

        /// <summary>
        /// Publishes nothing and returns false when there is no client or it is disconnected.
        /// Success follows the broker's publish result, and the plain JSON is logged alongside the
        /// topic and QoS.
        /// </summary>
        private async Task<bool> PublishAsync(string topic, byte[] arrData, string msgJson)
        {
            bool blnResult = false;
            try
            {
                if (mMqttClient != null && mMqttClient.IsConnected)
                {
                    MqttApplicationMessage message = new MqttApplicationMessageBuilder()
                        .WithTopic(topic)
                        .WithPayload(arrData)
                        .WithQualityOfServiceLevel(mQosLevel)
                        .Build();

                    MqttClientPublishResult result = await mMqttClient.PublishAsync(message, default(CancellationToken));
                    blnResult = result.IsSuccess;

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("");
                    sb.AppendLine("" + topic);
                    sb.AppendLine("" + mQosLevel.ToString());
                    sb.AppendLine("" + msgJson);
                    if (result != null)
                    {
                        sb.AppendLine("" + result.IsSuccess.ToString());
                        sb.AppendLine("" + result.ReasonCode.ToString());
                        if (result.ReasonString != null)
                            sb.AppendLine("" + result.ReasonString);
                    }
                    Log(sb.ToString(), result.IsSuccess, false);
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "");
            }
            return blnResult;
        }

        /// <summary>
        /// Raises the event synchronously. True only means a subscriber was handed the dictionary,
        /// not that it was delivered.
        /// </summary>
        private bool SendByWebSocket(object signalBody, string pid)
        {
            if (IsUseMqtt || WebSocketSignalSend == null)
                return false;

            RTCEventArgs args = new RTCEventArgs();
            args.SignalBody = signalBody;
            args.Pid = pid;
            WebSocketSignalSend(this, args);
            return true;
        }

        /// <summary>
        /// Ids rise by one per request from the ResetRTC seed; with seed 1500000 the first request
        /// gets 1500001.
        /// </summary>
        private int AddMethod(MqttMethodType methodType)
        {
            mMsgID++;
            mDictMethods.Add(mMsgID, methodType);
            return mMsgID;
        }

        /// <summary>
        /// MqttUrl is cleared last among the MQTT settings. The empty value skips SetUrlAndPort, so
        /// the port is zeroed explicitly afterwards. The TURN credentials and URL list are cleared
        /// as well.
        /// </summary>
        public void ResetMqtt()
        {
            Key = string.Empty;
            IV = string.Empty;
            MqttClientID = string.Empty;
            MqttUserName = string.Empty;
            this.MqttPassword = string.Empty;
            MqttUrl = string.Empty;
            MqttPort = 0;
            Turn.UserName = string.Empty;
            Turn.Password = string.Empty;
            Turn.ListUrls.Clear();
        }

        /// <summary>
        /// Caps the shorter side at maxWidth and keeps the aspect ratio with integer division. For
        /// example, 1440×2560 portrait becomes 1080×1920, and 2560×1440 landscape becomes
        /// 1920×1080. A device whose shorter side is already at or below maxWidth keeps its size.
        /// The current Fps and Quality are resent.
        /// </summary>
        public void SetFrameAsHD(int maxWidth = 1080)
        {
            CGSize size = DeviceSize;
            int width = (int)size.Width;
            int height = (int)size.Height;
            if (width < height)
            {
                if (width > maxWidth)
                {
                    height = maxWidth * height / width;
                    width = maxWidth;
                }
            }
            else if (height > maxWidth)
            {
                width = maxWidth * width / height;
                height = maxWidth;
            }
            SetFrame(Fps, Quality, width, height, RTCQualityType.Default);
        }

        /// <summary>
        /// Explicit width and height are used only when both are positive. Otherwise Android device
        /// types halve the device size, with width floored at 540 and height scaled to match:
        /// 1000×2000 halves to 500×1000, which becomes 540×1080. When both are zero or negative,
        /// GetSuitSize replaces that result, so the halved size survives only when exactly one
        /// dimension was given.
        /// </summary>
        public void SetFrame(int fps, RTCQuality quality, int width = 0, int height = 0, RTCQualityType qualityType = RTCQualityType.Default)
        {
            CGSize size = DeviceSize;
            if (width > 0 && height > 0)
            {
                size = new CGSize((float)width, (float)height);
            }
            else if (DeviceType == MqttDeviceType.Biz_Android_Daemon || DeviceType == MqttDeviceType.Android)
            {
                size = new CGSize(DeviceSize.Width / (nfloat)2, DeviceSize.Height / (nfloat)2);
                int minWidth = 540;
                if (size.Width < (nfloat)minWidth)
                    size = new CGSize((nfloat)minWidth, DeviceSize.Height * (nfloat)minWidth / DeviceSize.Width);
            }
            if (width <= 0 && height <= 0)
                size = GetSuitSize(qualityType, (int)DeviceSize.Width, (int)DeviceSize.Height);

            // FPS is clamped: zero or negative becomes 15, and anything above 60 becomes 60.
            if (fps <= 0)
                fps = 15;
            else if (fps > 60)
                fps = 60;

            Fps = fps;
            Quality = quality;
            ScreenWidth = (int)size.Width;
            ScreenHeight = (int)size.Height;
            QualityType = qualityType;

            // Sent as width, height, fps and quality, the order the source's webrtc_setFrame
            // handler reads by index.
            List<object> listPara = new List<object>();
            listPara.Add(ScreenWidth);
            listPara.Add(ScreenHeight);
            listPara.Add(Fps);
            listPara.Add((int)Quality);
            SendMethodAsync(MqttMethodType.webrtc_setFrame, listPara, false, true, "");
        }

        public void SetResolution()
        {
            SendMethodAsync(MqttMethodType.webrtc_setNewResolution, GetResolution(true), false, true, "");
        }

        /// <summary>
        /// Teardown order: stop the stats timer, reset registration state and the retry interval,
        /// forget pending requests, start closing MQTT (which sends webrtc_stop while still
        /// connected), stop RTC, report a final zero FPS, then abort the signal thread. The
        /// non-short-circuit | means the Stop step is raised when connected even if
        /// callbackWhenStop is false.
        /// </summary>
        public void Stop(bool callbackWhenStop = true)
        {
            try
            {
                MyLog.LogStack(PeerName, "");
                if (mTargetDevice != null && mRtcStat != null)
                    mRtcStat.StopTimer();

                mIsRegistered = false;
                mRegisterRetryCount = 0;
                if (mTimerRegister != null)
                {
                    mTimerRegister.Interval = 1000.0;
                    mTimerRegister.Stop();
                }
                mDictMethods.Clear();
                CloseMqttAsync();
                StopRTC();

                if (callbackWhenStop && mTargetDevice != null && mRtcStat != null)
                    mRtcStat.ReportFpsCollection(0L);

                mIsStarted = false;
                mSkipFirstFps = false;
                ThreadMgr.Abort(mThreadSignal);
                mThreadSignal = null;

                if (IsConnected | callbackWhenStop)
                {
                    Event.Step = RTCStep.Stop;
                    OnSignalCallback(this, Event);
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "");
            }
        }

        public void StartShare(bool forceRestart = true, RTCMode mode = RTCMode.ScreenShare)
        {
            StartInternal(mode, forceRestart);
        }

        public void StartView(bool forceRestart = true)
        {
            StartInternal(RTCMode.ScreenViewer, forceRestart);
        }

        /// <summary>
        /// newName appends the current time and six characters of a new Guid, so names from
        /// separate calls differ in practice. StartInternal always asks for a new name, which makes
        /// every start replace the previous session.
        /// </summary>
        public static string GetPeerName(MqttDeviceType deviceType, MqttFeatureType featureType, RTCMode mode, string targetID, string clientID, bool newName = false)
        {
            string peerName = string.Format("", new object[] { targetID, featureType.ToString(), mode.ToString(), deviceType.ToString() });
            if (newName)
                peerName = string.Format("", peerName, DateTime.Now.ToString(""), Guid.NewGuid().ToString("").Substring(0, 6));
            return peerName;
        }

        /// <summary>
        /// Splits at the last colon; for example, "host:8883" gives host "host" and port 8883. A
        /// colon at position 0, no colon, or text after it that GetInteger does not turn into a
        /// positive number leaves both the host and the port unchanged.
        /// </summary>
        public void SetUrlAndPort(string urlAndPort)
        {
            if (string.IsNullOrEmpty(urlAndPort))
                return;

            int index = urlAndPort.LastIndexOf(':');
            if (index > 0)
            {
                int port = Common.GetInteger(urlAndPort.Substring(index + 1));
                if (port > 0)
                {
                    mMqttUrl = urlAndPort.Substring(0, index);
                    mMqttPort = port;
                    if (mMqttUrl.StartsWith("", StringComparison.OrdinalIgnoreCase))
                        mMqttUrl = mMqttUrl.Substring("".Length);
                }
            }
        }

        /// <summary>
        /// Stamps the start time, then validates in order: target id always, client id for a
        /// viewer, and URL and positive port when using MQTT. Each failure goes through
        /// OnHandleError and aborts. A previous session under another name is stopped silently and
        /// removed from MyRTC before this client registers under the new name.
        /// </summary>
        private void StartInternal(RTCMode mode, bool forceRestart)
        {
            try
            {
                mMqttStartTime = DateTimeOffset.Now;
                string peerName = GetPeerName(mDeviceType, mFeatureType, mMode, mTargetID, mClientID, true);
                Log(string.Format("", peerName, forceRestart), true, false);

                if (string.IsNullOrEmpty(mTargetID))
                {
                    OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, "", "");
                    return;
                }
                if (mode == RTCMode.ScreenViewer && string.IsNullOrEmpty(mClientID))
                {
                    OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, "", "");
                    return;
                }
                if (IsUseMqtt)
                {
                    if (string.IsNullOrEmpty(mMqttUrl))
                    {
                        OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, "", "");
                        return;
                    }
                    if (mMqttPort <= 0)
                    {
                        OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, "", "");
                        return;
                    }
                }

                bool blnStopped = false;
                if (PeerName != peerName | forceRestart)
                {
                    if (!string.IsNullOrEmpty(PeerName))
                    {
                        Stop(false);
                        MyRTC.RemoveClient(PeerName);
                        blnStopped = true;
                    }
                    PeerName = peerName;
                    MyRTC.GetClient(PeerName, this, false, true);
                }

                mMode = mode;
                HasICEConnected = false;
                // When a previous session was not stopped here, ResetRTC runs instead, which also
                // reseeds message ids and clears pending requests.
                if (!blnStopped)
                    ResetRTC();

                if (IsUseMqtt)
                {
                    // The open is not awaited. A fault or a false result is reported from the
                    // continuation. On success, OnMqttConnectedAsync subscribes and starts the
                    // signal thread.
                    OpenMqttAsync(mMqttUrl, false).ContinueWith(t =>
                    {
                        if (t.IsFaulted || !t.Result)
                            OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, "", "");
                    });
                }
                else
                {
                    StartSignalThread();
                }
            }
            catch (Exception ex)
            {
                OnHandleError(RTCStep.Mqtt, RTCErrorType.StartError, ex.ToString(), "");
            }
        }

        /// <summary>
        /// A negative index keeps the current screen, and an index past the end is clamped to the
        /// last one (5 with three screens gives 2). Zero sizes come from GetSuitSize for that
        /// screen. The peer is told the new resolution only when the base call succeeds and either
        /// the screen changed or a screen state was given.
        /// </summary>
        public override bool SetScreenIndex(int screenIndex, int screenWidth = 0, int screenHeight = 0, bool showMouse = true, RTCQualityType qualityType = RTCQualityType.Default, int fps = -1, RTCScreenState screenState = RTCScreenState.None)
        {
            int oldIndex = ScreenIndex;
            List<CGRect> listScreen = GetScreensBySort(false);
            if (screenIndex < 0)
                screenIndex = ScreenIndex;
            if (screenIndex >= listScreen.Count)
                screenIndex = listScreen.Count - 1;

            CGRect screen = listScreen[screenIndex];
            CGSize size = GetSuitSize(qualityType, (int)screen.Width, (int)screen.Height);
            if (screenWidth <= 0)
                screenWidth = (int)size.Width;
            if (screenHeight <= 0)
                screenHeight = (int)size.Height;

            bool blnResult = base.SetScreenIndex(screenIndex, screenWidth, screenHeight, showMouse, qualityType, fps, screenState);
            if (blnResult && (screenIndex != oldIndex || screenState != RTCScreenState.None))
                SetResolution();
            return blnResult;
        }

        public override void ResetRTC()
        {
            base.ResetRTC();
            mHasImage = false;
            ErrorStatus = RTCStatus.None;
            mDictMethods.Clear();
            // The seed comes from Guid bytes, so clients reset at the same moment still start from
            // different ids in the range 1,000,000 to 1,999,999.
            mMsgID = new Random(BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 0)).Next(1000000, 2000000);
        }

        /// <summary>
        /// First stamps the register and start timestamps once each. Then it handles steps the
        /// local WebRTC layer raises. Local answer SDP, offer SDP and ICE are sent to the peer and
        /// not forwarded. RtcStats is forwarded except for the first sample. IceState tracks the
        /// first connection. Other steps are passed on through OnSignalCallback.
        /// </summary>
        protected override void OnHandleSignalCallback(object sender, RTCEventArgs e)
        {
            switch (e.MethodType)
            {
                case MqttMethodType.register_addClient:
                    if (mRtcStat.Timestamps.MqttMatch == DateTime.MinValue)
                    {
                        mRtcStat.Timestamps.MqttMatch = DateTime.UtcNow;
                        mRtcStat.LogAddByKey(MqttMethodType.register_addClient.ToString());
                    }
                    break;
                case MqttMethodType.webrtc_start:
                    if (mRtcStat.Timestamps.WebrtcStart == DateTime.MinValue)
                    {
                        mRtcStat.Timestamps.WebrtcStart = DateTime.UtcNow;
                        mRtcStat.LogAddByKey(MqttMethodType.webrtc_start.ToString());
                    }
                    break;
            }

            switch (e.Step)
            {
                // Only the viewer sends its answer here. On the source the break leaves the
                // switch, so the step is neither sent nor forwarded.
                case RTCStep.SetRemoteAnswer:
                    if (!IsSource)
                    {
                        List<object> listAnswer = new List<object>();
                        listAnswer.Add(mAnswerSdp);
                        SendMethodAsync(MqttMethodType.webrtc_setRemoteSDP, listAnswer, false, true, "");
                        return;
                    }
                    break;

                case RTCStep.SetRemoteSdp:
                    {
                        List<object> listSdp = new List<object>();
                        listSdp.Add(mLocalSdp);
                        SendMethodAsync(MqttMethodType.webrtc_setRemoteSDP, listSdp, false, true, "");
                        return;
                    }

                case RTCStep.SetRemoteIce:
                    {
                        List<object> listIce = new List<object>();
                        listIce.Add(mLocalIce);
                        SendMethodAsync(MqttMethodType.webrtc_setRemoteICE, listIce, false, true, "");
                        return;
                    }

                case RTCStep.RtcStats:
                    if (!mSkipFirstFps)
                    {
                        mSkipFirstFps = true;
                        return;
                    }
                    OnFps?.Invoke(sender, e);
                    OnSignalCallback(this, e);
                    return;

                case RTCStep.IceState:
                    // Runs once per session because HasICEConnected is reset in StartInternal. The
                    // source treats a connected ICE as having an image and pushes its resolution.
                    // The viewer starts printing stats only when it is already decoding.
                    if (!HasICEConnected && (IceState == RTCIceState.IceConnected || IceState == RTCIceState.IceCompleted))
                    {
                        HasICEConnected = true;
                        if (mRtcStat.Timestamps.IceConnected == DateTime.MinValue)
                        {
                            mRtcStat.Timestamps.IceConnected = DateTime.UtcNow;
                            mRtcStat.LogAddByKey("");
                        }

                        if (IsSource)
                        {
                            mHasImage = true;
                            ReportFpsCollectionOnConnected(false);
                            SetResolution();
                        }
                        else if (IceState == RTCIceState.IceConnected && mHasImage)
                        {
                            StartPrintRtcState();
                        }
                    }
                    else if (IceState >= RTCIceState.IceFailed)
                    {
                        ErrorStatus = RTCStatus.Error;
                    }
                    OnSignalCallback(this, e);
                    return;

                default:
                    OnSignalCallback(this, e);
                    break;
            }
        }

        private void StartPrintRtcState()
        {
            ThreadMgr.Start(new ThreadStart(PrintRtcStateThread), "", true, ApartmentState.Unknown, -1);
        }

        /// <summary>
        /// Runs on its own thread: stamps the first-image time and prints state. Unless this is a
        /// reconnect, it starts the stats timer. It then waits up to 5 for the next stats sample. A
        /// viewer reports a FirstConnected status and a source writes the FPS summary to the
        /// Performance log. It finishes by raising CandidateStats.
        /// </summary>
        public virtual void ReportFpsCollectionOnConnected(bool isReconnect = false)
        {
            ThreadMgr.Start(new ThreadStart(() =>
            {
                try
                {
                    this.mRtcStat.Timestamps.FirstImage = DateTime.UtcNow;
                    this.PrintRtcState();
                    if (!isReconnect)
                        this.mRtcStat.StartTimer(this);
                    this.WaitOne(RTCStep.RtcStats, 5.0);
                    if (!this.IsSource && !isReconnect)
                    {
                        RTCStatistics statistics = this.mRtcStat;
                        RTCError rtcError = new RTCError();
                        rtcError.Status = RTCStatus.FirstConnected;
                        statistics.ReportFpsCollection(rtcError);
                    }
                    if (this.IsSource)
                    {
                        MyLog.LogFile("" + this.GetFpsText(new CGSize((nfloat) this.ScreenWidth, (nfloat) this.ScreenHeight)), "Performance", true, -1);
                    }
                    this.OnSignalCallback((object) this, new RTCEventArgs()
                    {
                        Step = RTCStep.CandidateStats
                    });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }), "", true, ApartmentState.Unknown, -1);
        }

        /// <summary>
        /// On the first frame after a start it marks the image and re-arms the first-sample skip,
        /// so the stats sample taken before frames flowed is dropped. It then starts the connection
        /// report. Every frame, including that first one, still reaches the base handler.
        /// </summary>
        protected override void OnHandleVideoCallback(object sender, RTCEventArgs e)
        {
            if (!mHasImage && mIsStarted)
            {
                mHasImage = true;
                mSkipFirstFps = false;
                if (e != null && e.Image != null)
                    Log(string.Format("", (long)e.Image.Size.Width, (long)e.Image.Size.Height, e.ImageRotate), true, false);
                ReportFpsCollectionOnConnected(false);
            }
            base.OnHandleVideoCallback(sender, e);
        }

        private async Task OnMqttConnectingAsync(MqttClientConnectingEventArgs arg)
        {
            Log(string.Format("", arg.ClientOptions.ToString()), false, false);
        }

        /// <summary>
        /// Logs the reason. While the session is started, it retries a forced reopen after 3
        /// seconds, at most 3 times. Because the counter resets only after a successful
        /// subscription, three failed reconnects in a row end the retries.
        /// </summary>
        private async Task OnMqttDisconnectedAsync(MqttClientDisconnectedEventArgs arg)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("", arg.Reason.ToString()));
            if (arg.ReasonString != null)
                sb.AppendLine(string.Format("", arg.ReasonString));
            if (arg.ConnectResult != null)
                sb.AppendLine(string.Format("", arg.ConnectResult.ToString()));
            if (arg.Exception != null)
                sb.AppendLine(string.Format("", arg.Exception.ToString()));

            Log("" + mMqttUrl, true, false);
            Log(string.Format("", sb.ToString()), true, false);

            if (mIsStarted && mReconnectCount < 3)
            {
                await Task.Delay(3000);
                mReconnectCount++;
                OpenMqttAsync(mMqttUrl, true);
            }
        }

        /// <summary>
        /// Subscribes to the broadcast topic, then the source subscribes to its register topic and
        /// the viewer to its own client topic. Any failed subscription reports an error and leaves
        /// the signal thread unstarted. The source subscribes to TopicToTarget later, when a viewer
        /// registers.
        /// </summary>
        private async Task OnMqttConnectedAsync(MqttClientConnectedEventArgs arg)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("", arg.ConnectResult.ToString()));
            Log(string.Format("", mMqttUrl, MqttPort), true, false);
            Log(string.Format("", sb.ToString()), true, false);

            if (!await SubscribeTopicAsync(TopicBroadcast))
            {
                OnHandleError(RTCStep.Mqtt, RTCErrorType.SubscribeErrorBroadcast, TopicBroadcast, "");
                return;
            }

            if (IsSource)
            {
                if (!await SubscribeTopicAsync(TopicRegister))
                {
                    OnHandleError(RTCStep.Mqtt, RTCErrorType.SubscribeErrorRegister, TopicRegister, "");
                    return;
                }
                // The online notice is sent unencrypted, so a viewer can read it. A viewer
                // receiving it forces a fresh registration.
                SendMethodAsync(MqttMethodType.notify_online, 0, false, false, "");
            }
            else
            {
                if (!await SubscribeTopicAsync(TopicToClient))
                {
                    OnHandleError(RTCStep.Mqtt, RTCErrorType.SubscribeErrorToClient, TopicToClient, "");
                    return;
                }
            }

            mReconnectCount = 0;
            StartSignalThread();
        }

        /// <summary>
        /// Decryption strategy with a key set: try the agreed IV, then fall back to the target id
        /// as IV. Without a key the payload is used as is. If the text then fails the prefix check
        /// or does not parse into a non-empty dictionary, it decrypts again with the other id as IV
        /// (the client id when the target id was already tried). A second failure is logged and
        /// answered with a -32700 error.
        /// </summary>
        private async Task OnMqttMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            try
            {
                byte[] payload = arg.ApplicationMessage.Payload;
                byte[] arrData = null;
                bool blnTargetIV = false;
                if (mKeyBytes != null)
                {
                    if (mIVBytes != null)
                        arrData = AES_decrypt(payload, mKeyBytes, mIVBytes, CipherMode.CBC, PaddingMode.PKCS7);
                    if (arrData == null)
                    {
                        blnTargetIV = true;
                        arrData = AES_decrypt(payload, mKeyBytes, Common.FromHexString(mTargetID), CipherMode.CBC, PaddingMode.PKCS7);
                    }
                }
                if (arrData == null)
                    arrData = payload;

                string msgJson = Encoding.UTF8.GetString(arrData).Trim();
                Dictionary<object, object> dictJson = MyJson.ConvertFromJsonStringAsDictionary(msgJson);
                if (!msgJson.StartsWith("") || dictJson == null || dictJson.Count == 0)
                {
                    if (blnTargetIV)
                        arrData = AES_decrypt(payload, mKeyBytes, Common.FromHexString(mClientID), CipherMode.CBC, PaddingMode.PKCS7);
                    else
                        arrData = AES_decrypt(payload, mKeyBytes, Common.FromHexString(mTargetID), CipherMode.CBC, PaddingMode.PKCS7);

                    msgJson = Encoding.UTF8.GetString(arrData);
                    dictJson = MyJson.ConvertFromJsonStringAsDictionary(msgJson);
                    if (!msgJson.StartsWith("") || dictJson == null || dictJson.Count == 0)
                    {
                        LogException("" + msgJson, "");
                        SendErrorAsync(msgJson, -32700, "", -1);
                        return;
                    }
                }

                Log(string.Format("", msgJson), true, false);
                // Not awaited. Exceptions in processing are caught inside OnHandleSignalRecv, not
                // here.
                OnHandleSignalRecv(dictJson, msgJson, "");
            }
            catch (Exception ex)
            {
                LogException(ex, "");
            }
        }

        /// <summary>
        /// Entry point for both transports; the WebSocket side can pass a dictionary with no text,
        /// which is then reserialised for logging. A message naming a method is parsed
        /// case-insensitively into MqttMethodType and handled as a request. A message carrying an
        /// id is looked up in mDictMethods and handled as a response. The entry is removed, so a
        /// duplicate reply is logged as unknown.
        /// </summary>
        public async Task OnHandleSignalRecv(Dictionary<object, object> dictJson, string msgJson = "", string pid = "")
        {
            try
            {
                if (dictJson == null)
                    return;

                if (string.IsNullOrEmpty(msgJson))
                    msgJson = MyJson.SerializeToJsonString(dictJson, true, false);

                if (dictJson.ContainsKey(""))
                {
                    string method = dictJson[""].ToString().Replace("", "");
                    MqttMethodType methodType = MqttMethodType.unknown;
                    if (!Enum.TryParse<MqttMethodType>(method, true, out methodType))
                    {
                        LogException("" + msgJson, "");
                        return;
                    }
                    await HandleMethodAsync(methodType, dictJson, msgJson, false, pid);
                    return;
                }

                if (dictJson.ContainsKey(""))
                {
                    int msgID = Common.GetInteger(dictJson[""].ToString());
                    if (!mDictMethods.ContainsKey(msgID))
                    {
                        LogException(string.Format("", msgID, msgJson), "");
                        return;
                    }
                    MqttMethodType methodType = mDictMethods[msgID];
                    mDictMethods.Remove(msgID);
                    await HandleMethodAsync(methodType, dictJson, msgJson, true, pid);
                    return;
                }

                LogException("" + msgJson, "");
            }
            catch (Exception ex)
            {
                LogException(ex, "");
            }
        }

        /// <summary>
        /// The source rejects a request lacking the required entry with error -32602. The message
        /// id defaults to 0 when absent. Everything is bundled into MqttParams and routed by role.
        /// </summary>
        private async Task HandleMethodAsync(MqttMethodType methodType, Dictionary<object, object> dictJson, string msgJson, bool isResponse, string pid)
        {
            if (IsSource && !dictJson.ContainsKey(""))
            {
                LogException("" + msgJson, "");
                SendErrorAsync(msgJson, -32602, "", -1);
                return;
            }

            int msgID = 0;
            if (dictJson.ContainsKey(""))
                msgID = Common.GetInteger(dictJson[""].ToString());

            MqttParams para = new MqttParams();
            para.MethodType = methodType;
            para.MsgID = msgID;
            para.Json = dictJson;
            para.JsonString = msgJson;
            para.IsResponse = isResponse;
            para.Pid = pid;

            if (IsSource)
                await HandleAsSourceAsync(para);
            else
                await HandleAsViewerAsync(para);
        }

        /// <summary>
        /// Keeps at most one signal thread. A reconnect that calls this while the thread is still
        /// waiting only logs.
        /// </summary>
        private void StartSignalThread()
        {
            if (ThreadMgr.CheckThreadIsAlive(mThreadSignal))
            {
                Log("", true, false);
                return;
            }
            mThreadSignal = ThreadMgr.Start(new ThreadStart(SignalThread), PeerName, true, ApartmentState.Unknown, -1);
        }

        /// <summary>
        /// peerName is captured once, so timeouts are reported against the session that started the
        /// thread. The source waits in turn for registration (MQTT only), start, the answer SDP and
        /// remote ICE, each within RTCTimeOutRegister. The viewer starts RTC, registers or, without
        /// MQTT, sends webrtc_start directly, then waits for the offer SDP and ICE.
        /// </summary>
        private void SignalThread()
        {
            try
            {
                string peerName = PeerName;
                if (IsSource)
                {
                    if (IsUseMqtt && !WaitOne(RTCStep.MqttRegister, RTCTimeOutRegister))
                    {
                        OnHandleError(RTCStep.MqttRegister, RTCErrorType.RegisterTimeout, string.Empty, peerName);
                        return;
                    }
                    if (!WaitOne(RTCStep.Start, RTCTimeOutRegister))
                    {
                        OnHandleError(RTCStep.Start, RTCErrorType.StartError, "", peerName);
                        return;
                    }
                    if (!WaitOne(RTCStep.SetRemoteAnswer, RTCTimeOutRegister))
                    {
                        OnHandleError(RTCStep.SetRemoteAnswer, RTCErrorType.GetAnswerSdpTimeout, string.Empty, peerName);
                        return;
                    }
                    if (!WaitOne(RTCStep.SetRemoteIce, RTCTimeOutRegister))
                        OnHandleError(RTCStep.SetRemoteIce, RTCErrorType.GetRemoteIceTimeout, string.Empty, peerName);
                    return;
                }

                if (!StartRTC(Mode, false))
                {
                    OnHandleError(RTCStep.Start, RTCErrorType.StartError, "", peerName);
                    return;
                }

                if (IsUseMqtt)
                {
                    // The first registration attempt goes out here, and the retry timer drives the
                    // rest. A timeout is reported only if registration never succeeded.
                    CheckRegister(false);
                    if (!WaitOne(RTCStep.MqttRegister, RTCTimeOutRegister))
                    {
                        if (!mIsRegistered)
                            OnHandleError(RTCStep.MqttRegister, RTCErrorType.RegisterTimeout, string.Empty, peerName);
                        return;
                    }
                }
                else
                {
                    SendWebrtcStartAsync();
                }

                if (!WaitOne(RTCStep.MqttWaitingSdp, RTCTimeOutRecvMsg))
                {
                    OnHandleError(RTCStep.MqttWaitingSdp, RTCErrorType.GetOfferSdpTimeout, string.Empty, peerName);
                    return;
                }

                // Polls in steps of 3 and re-requests ICE after each miss. With RTCTimeOutRecvMsg
                // at 20, the misses bring waited to 3, 6 … 21. Six webrtc_getICE requests are sent
                // before the error at 21.
                int waited = 0;
                int interval = 3;
                while (!WaitOne(RTCStep.MqttWaitingICE, interval))
                {
                    waited += interval;
                    if (waited > RTCTimeOutRecvMsg)
                    {
                        OnHandleError(RTCStep.MqttWaitingICE, RTCErrorType.GetRemoteIceTimeout, string.Empty, peerName);
                        return;
                    }
                    SendMethodAsync(MqttMethodType.webrtc_getICE, null, false, true, "");
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "");
            }
        }

        /// <summary>
        /// Takes the SDP from either of two entries, so it works for both replies and pushed
        /// requests. A list yields its first element. A string that parses as a JSON array also
        /// yields its first element; any other string is used whole. A non-empty SDP is applied as
        /// the answer or as the remote description, and only then does the method return true.
        /// </summary>
        private bool HandleSdp(Dictionary<object, object> dictJson, bool isAnswer)
        {
            bool blnResult = false;
            object objResult = null;
            if (dictJson.ContainsKey(""))
            {
                objResult = dictJson[""];
            }
            else if (dictJson.ContainsKey(""))
            {
                objResult = dictJson[""];
            }
            else
            {
                Log("", false, false);
                return blnResult;
            }

            string sdp = string.Empty;
            if (objResult is List<object>)
            {
                sdp = (objResult as List<object>)[0].ToString();
            }
            else if (objResult is string)
            {
                sdp = objResult.ToString();
                IJsonType json = JsonParser.ParseJson(sdp);
                if (json != null && json is IJsonArray)
                    sdp = ((IList<IJsonType>)(json as IJsonArray))[0].ToString();
            }

            if (!string.IsNullOrEmpty(sdp) && sdp != "")
            {
                if (isAnswer)
                    SetAnswerSdp(sdp);
                else
                    SetRemoteSdp(sdp);
                blnResult = true;
            }
            return blnResult;
        }

        /// <summary>
        /// A list may mix dictionaries, which are reserialised, with strings, which may themselves
        /// hold arrays. Returns true for any list, even an empty one, or for a string. Other value
        /// types return false.
        /// </summary>
        private bool HandleIce(Dictionary<object, object> dictJson)
        {
            bool blnResult = false;
            object objResult = null;
            if (dictJson.ContainsKey(""))
            {
                objResult = dictJson[""];
            }
            else if (dictJson.ContainsKey(""))
            {
                objResult = dictJson[""];
            }
            else
            {
                Log("", false, false);
                return blnResult;
            }

            if (objResult is List<object>)
            {
                foreach (object item in objResult as List<object>)
                {
                    if (item is Dictionary<object, object>)
                        SetRemoteIce(MyJson.SerializeToJsonString(item, true, false));
                    else
                        SetRemoteIceFromJson(item.ToString());
                }
                blnResult = true;
            }
            else if (objResult is string)
            {
                SetRemoteIceFromJson(objResult.ToString());
                blnResult = true;
            }
            return blnResult;
        }

        /// <summary>
        /// Splits a JSON array into one SetRemoteIce call per element; anything else is passed on
        /// unchanged. This pairs with the source's getICE reply, which sends the whole list as one
        /// serialised array.
        /// </summary>
        private void SetRemoteIceFromJson(string ice)
        {
            IJsonType json = JsonParser.ParseJson(ice);
            if (json is IJsonArray)
            {
                foreach (IJsonType item in json as JsonArray)
                    SetRemoteIce(JsonParser.SaveString(item));
            }
            else
            {
                SetRemoteIce(ice);
            }
        }

        /// <summary>
        /// In LocalProcessReceive capture mode the cached mListScreen is used without refreshing.
        /// Width and height are truncated to int.
        /// </summary>
        protected Dictionary<object, object> GetResolution(bool refreshScreen = true)
        {
            Dictionary<object, object> dictResolution = new Dictionary<object, object>();
            if (CaptureMode != RTCCaptureMode.LocalProcessReceive)
                GetScreensBySort(refreshScreen);

            CGRect screen = mListScreen[ScreenIndex];
            dictResolution.Add("", (int)screen.Width);
            dictResolution.Add("", (int)screen.Height);
            return dictResolution;
        }

        /// <summary>
        /// Needs both size entries; Convert.ToInt32 accepts whatever numeric type the JSON parser
        /// produced. The new DeviceSize is announced through the SetResolution step.
        /// </summary>
        protected void OnHandleResolution(Dictionary<object, object> dictResolution)
        {
            if (dictResolution == null)
                return;

            if (dictResolution.ContainsKey("") && dictResolution.ContainsKey(""))
            {
                int width = Convert.ToInt32(dictResolution[""]);
                int height = Convert.ToInt32(dictResolution[""]);
                DeviceSize = new CGSize((float)width, (float)height);
                OnSignalCallback(this, new RTCEventArgs() { Step = RTCStep.SetResolution });
            }
        }

        protected override StringBuilder GetFps()
        {
            StringBuilder sb = base.GetFps();
            if (mMode == RTCMode.ScreenViewer)
            {
                sb.AppendLine("");
                sb.AppendLine(MyLog.LogGetByKey(DeviceKey));
            }
            return sb;
        }

        /// <summary>
        /// Builds text only when video and transport stats exist and at least one whole second has
        /// passed. That guard also keeps the per-second divisions from dividing by zero. The
        /// division by 1,000,000 treats the timestamp difference as microseconds. For example, a
        /// 5,500,000 difference gives 5 seconds, and 10 MB sent then shows as 2 MB per second.
        /// </summary>
        public string GetFpsText(CGSize imgSize)
        {
            StringBuilder sb = new StringBuilder();
            if (RtpVideo != null && Transport != null)
            {
                RTCTransport transport = Transport;
                RTCRtpVideo rtpVideo = RtpVideo;
                RTCCandidatePair candidatePair = CandidatePair;
                long seconds = (rtpVideo.timestamp - FirstRtpVideoTime) / 1000000L;
                if (seconds > 0L)
                {
                    CGSize screenSize = IsSource ? GetCurrentScreen(false).Size : DeviceSize;
                    sb.AppendLine(string.Format("", ""));
                    sb.AppendLine(string.Format("", IsRemote));
                    sb.AppendLine(string.Format("", LocalCandidateType, RemoteCandidateType));
                    sb.AppendLine(string.Format("", CodecVideo));
                    sb.AppendLine(string.Format("", CodecAudio));
                    sb.AppendLine(string.Format("", (int)screenSize.Width, (int)screenSize.Height));
                    sb.AppendLine(string.Format("", (int)imgSize.Width, (int)imgSize.Height));
                    sb.AppendLine(string.Format("", RtpVideoFps));
                    // The round-trip time is multiplied by 1000 and shown as whole milliseconds.
                    sb.AppendLine(string.Format("", (long)(candidatePair.currentRoundTripTime * 1000.0)));
                    if (IsSource)
                    {
                        sb.AppendLine(string.Format("", FileHelper.FormatFileSize(transport.bytesSent)));
                        sb.AppendLine(string.Format("", FileHelper.FormatFileSize(transport.bytesSent / seconds)));
                        sb.AppendLine(string.Format("", rtpVideo.framesSent));
                        sb.AppendLine(string.Format("", ((double)rtpVideo.framesSent / (double)seconds).ToString("")));
                    }
                    else
                    {
                        sb.AppendLine(string.Format("", FileHelper.FormatFileSize(transport.bytesReceived)));
                        sb.AppendLine(string.Format("", FileHelper.FormatFileSize(transport.bytesReceived / seconds)));
                        sb.AppendLine(string.Format("", rtpVideo.framesReceived));
                        sb.AppendLine(string.Format("", ((double)rtpVideo.framesReceived / (double)seconds).ToString("")));
                        sb.AppendLine(string.Format("", rtpVideo.framesDropped));
                        sb.AppendLine(string.Format("", rtpVideo.framesDecoded));
                    }
                    sb.AppendLine(string.Format("", IsOpenDataChannel));
                    RTCTimestamps timestamps = RtcStat.Timestamps;
                    // The startup time is the first-image stamp minus the start stamp, in seconds.
                    sb.AppendLine(string.Format("", timestamps.FirstImage.Subtract(timestamps.Start).TotalSeconds.ToString("")));
                    sb.AppendLine(string.Format("", SignalType.ToString()));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parameters are sent in this order: ICE policy, a fresh Guid, codec, keep-last-connection
        /// flag and hardware-acceleration flag.
        /// </summary>
        private async Task SendWebrtcStartAsync()
        {
            List<object> listPara = new List<object>();
            listPara.Add((int)mIcePolicy);
            listPara.Add(Guid.NewGuid().ToString(""));
            listPara.Add((int)mCodecType);
            listPara.Add(mIsKeepLastConnection);
            listPara.Add(mIsHardwareAcceleration);
            await SendMethodAsync(MqttMethodType.webrtc_start, listPara, false, true, "");
        }

        /// <summary>
        /// The viewer's state machine. Any case that leaves blnHandled false is logged in the
        /// finally block with its raw JSON, including handled-but-ignored replies and exceptions.
        /// </summary>
        private async Task HandleAsViewerAsync(MqttParams para)
        {
            bool blnHandled = false;
            try
            {
                Dictionary<object, object> dictResult = new Dictionary<object, object>();
                switch (para.MethodType)
                {
                    case MqttMethodType.register_addClient:
                        // Accepted once per session, on a success status in the reply. It then
                        // releases the registration wait, switches the IV to the client id as the
                        // source did, stops retries and asks the source to start.
                        if (para.Json.ContainsKey("") && !mIsRegistered)
                        {
                            dictResult = para.Json[""] as Dictionary<object, object>;
                            if (dictResult.ContainsKey("") && dictResult[""].ToString() == "")
                            {
                                mIsRegistered = true;
                                Set(RTCStep.MqttRegister);
                                IV = ClientID;
                                if (mTimerRegister != null)
                                    mTimerRegister.Stop();
                                OnHandleSignalCallback(this, new RTCEventArgs() { MethodType = MqttMethodType.register_addClient });
                                await SendWebrtcStartAsync();
                                blnHandled = true;
                            }
                        }
                        break;

                    case MqttMethodType.notify_online:
                        // A source that came back online invalidates the old registration, so
                        // registration is forced even if this client is already registered.
                        CheckRegister(true);
                        blnHandled = true;
                        break;

                    case MqttMethodType.webrtc_start:
                        if (!para.Json.ContainsKey(""))
                            break;
                        dictResult = para.Json[""] as Dictionary<object, object>;
                        if (dictResult == null)
                            break;

                        if (dictResult.ContainsKey(""))
                        {
                            OnHandleSignalCallback(this, new RTCEventArgs() { MethodType = MqttMethodType.webrtc_start });
                            string status = dictResult[""].ToString();
                            // One status value leads to asking for the offer SDP; other recognised
                            // values resend webrtc_start to try again. The same reply may carry
                            // the source's resolution.
                            if (status == "")
                                await SendMethodAsync(MqttMethodType.webrtc_getSDP, null, false, true, "");
                            else if (status != "")
                                await SendWebrtcStartAsync();
                            blnHandled = true;
                        }

                        if (dictResult.ContainsKey(""))
                        {
                            Dictionary<object, object> dictResolution = dictResult[""] as Dictionary<object, object>;
                            OnHandleResolution(dictResolution);
                        }
                        break;

                    case MqttMethodType.webrtc_getSDP:
                        if (HandleSdp(para.Json, false))
                            blnHandled = true;
                        break;

                    case MqttMethodType.webrtc_getICE:
                        if (HandleIce(para.Json))
                            blnHandled = true;
                        break;

                    case MqttMethodType.webrtc_setRemoteSDP:
                        // Only pushed requests are acknowledged; replies to this client's own
                        // webrtc_setRemoteSDP arrive with IsResponse set and are ignored.
                        if (!para.IsResponse && HandleSdp(para.Json, false))
                        {
                            await SendResultAsync(para.MsgID, "", para.Pid, true);
                            blnHandled = true;
                        }
                        break;

                    case MqttMethodType.webrtc_setRemoteICE:
                        if (!para.IsResponse && HandleIce(para.Json))
                        {
                            await SendResultAsync(para.MsgID, "", para.Pid, true);
                            Event.Step = RTCStep.SetRemoteIce;
                            OnSignalCallback(this, Event);
                            blnHandled = true;
                        }
                        break;

                    case MqttMethodType.webrtc_getResolution:
                        if (para.Json.ContainsKey(""))
                        {
                            dictResult = para.Json[""] as Dictionary<object, object>;
                            OnHandleResolution(dictResult);
                        }
                        break;

                    case MqttMethodType.webrtc_setResolution:
                    case MqttMethodType.webrtc_setNewResolution:
                        if (para.Json.ContainsKey(""))
                        {
                            dictResult = para.Json[""] as Dictionary<object, object>;
                            OnHandleResolution(dictResult);
                        }
                        break;

                    case MqttMethodType.webrtc_stop:
                        StopRTC();
                        await SendResultAsync(para.MsgID, "", para.Pid, true);
                        blnHandled = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                LogException(para.JsonString + "" + ex.ToString(), "" + para.MethodType.ToString());
            }
            finally
            {
                if (!blnHandled)
                    Log(para.MethodType.ToString() + "" + para.JsonString, true, false);
            }
        }

        /// <summary>
        /// The source's state machine. Each request is answered through SendResultAsync so the
        /// viewer can clear its pending id. getSDP and getICE get no reply until local data exists,
        /// which the viewer's ICE polling covers.
        /// </summary>
        private async Task HandleAsSourceAsync(MqttParams para)
        {
            try
            {
                Dictionary<object, object> dictResult = new Dictionary<object, object>();
                switch (para.MethodType)
                {
                    // The first parameter is the viewer's client id. After it is stored, the
                    // source subscribes to that viewer's request topic. The reply is sent
                    // unencrypted even though IV has just switched to the client id, so the viewer
                    // can read it with either IV. It carries the software version and a fixed
                    // 86400 value.
                    case MqttMethodType.register_addClient:
                        List<object> listRegister = para.Json[""] as List<object>;
                        if (listRegister == null || listRegister.Count == 0)
                        {
                            await SendErrorAsync(para.JsonString, -32700, "", -1);
                            return;
                        }
                        Set(RTCStep.MqttRegister);
                        ClientID = (string)listRegister[0];
                        await SubscribeTopicAsync(TopicToTarget);
                        dictResult.Add("", "");
                        dictResult.Add("", Common.GetSoftVersionInt().ToString());
                        dictResult.Add("", 86400);
                        IV = mClientID;
                        await SendResultAsync(para.MsgID, dictResult, para.Pid, false);
                        break;

                    case MqttMethodType.webrtc_start:
                        // A repeated start while RTC already runs gets no reply.
                        if (IsStarted)
                            return;
                        Set(RTCStep.Start);
                        bool blnStart = StartRTC(mMode, true);
                        dictResult.Add("", blnStart ? "" : "");
                        dictResult.Add("", GetResolution(true));
                        await SendResultAsync(para.MsgID, dictResult, para.Pid, true);
                        break;

                    case MqttMethodType.webrtc_getSDP:
                        if (string.IsNullOrEmpty(mLocalSdp))
                            return;
                        await SendResultAsync(para.MsgID, mLocalSdp, para.Pid, true);
                        break;

                    case MqttMethodType.webrtc_getICE:
                        if (string.IsNullOrEmpty(mLocalIce))
                            return;
                        List<object> listIce = new List<object>();
                        // Each candidate is parsed, and the list is then serialised back into one
                        // string. The viewer's HandleIce therefore takes its string path, and
                        // SetRemoteIceFromJson splits the array.
                        foreach (string ice in mLocalIceList)
                            listIce.Add(MyJson.ConvertFromJsonString(ice));
                        await SendResultAsync(para.MsgID, MyJson.ConvertToJsonString(listIce, true), para.Pid, true);
                        break;

                    case MqttMethodType.webrtc_setRemoteSDP:
                        if (para.IsResponse)
                            break;
                        // Setting the step first releases the source's SignalThread wait for the
                        // answer before the SDP is applied.
                        Set(RTCStep.SetRemoteAnswer);
                        HandleSdp(para.Json, true);
                        await SendResultAsync(para.MsgID, "", para.Pid, true);
                        break;

                    case MqttMethodType.webrtc_setRemoteICE:
                        if (para.IsResponse)
                            break;
                        Set(RTCStep.SetRemoteIce);
                        HandleIce(para.Json);
                        await SendResultAsync(para.MsgID, "", para.Pid, true);
                        Event.Step = RTCStep.SetRemoteIce;
                        OnSignalCallback(this, Event);
                        break;

                    case MqttMethodType.webrtc_setFrame:
                        // Fewer than two items are ignored without a reply. Non-positive width or
                        // height keep the current size, and fps and quality are read only when
                        // present. For example, [1280, 720] changes the size but keeps the current
                        // fps and quality.
                        List<object> listFrame = para.Json[""] as List<object>;
                        if (listFrame == null || listFrame.Count < 2)
                            return;
                        int width = Convert.ToInt32(listFrame[0]);
                        int height = Convert.ToInt32(listFrame[1]);
                        int fps = mFps;
                        int quality = (int)mQuality;
                        if (width <= 0)
                            width = mScreenWidth;
                        if (height <= 0)
                            height = mScreenHeight;
                        if (listFrame.Count > 2)
                            fps = Convert.ToInt32(listFrame[2]);
                        if (listFrame.Count > 3)
                            quality = Convert.ToInt32(listFrame[3]);
                        SetOptions(fps, width, height, ScreenIndex, quality, ShowMouse, QualityType, RTCScreenState.None);
                        await SendResultAsync(para.MsgID, "", para.Pid, true);
                        OnSignalCallback(this, new RTCEventArgs() { Step = RTCStep.SetFrame });
                        break;

                    case MqttMethodType.webrtc_stop:
                        StopRTC();
                        await SendResultAsync(para.MsgID, "", para.Pid, true);
                        break;

                    case MqttMethodType.webrtc_getResolution:
                        await SendResultAsync(para.MsgID, GetResolution(true), para.Pid, true);
                        break;

                    // Replies with fixed fields plus the software version.
                    case MqttMethodType.query:
                        Dictionary<object, object> dictQuery = new Dictionary<object, object>();
                        dictQuery.Add("", "");
                        dictQuery.Add("", "");
                        dictQuery.Add("", Common.GetSoftVersionInt().ToString());
                        dictQuery.Add("", "");
                        await SendResultAsync(para.MsgID, dictQuery, para.Pid, true);
                        break;

                    case MqttMethodType.notify_online:
                        await SendResultAsync(para.MsgID, "", para.Pid, true);
                        break;

                    // Unknown methods are logged but still answered with a null result, so the
                    // requester's pending entry is cleared.
                    default:
                        LogException(para.MethodType.ToString(), "");
                        await SendResultAsync(para.MsgID, null, para.Pid, true);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogException(para.JsonString + "" + ex.ToString(), "" + para.MethodType.ToString());
            }
        }

        /// <summary>
        /// Viewer-side stats printout once ICE connects. Unlike ReportFpsCollectionOnConnected, it
        /// stamps no timestamps and starts no timer.
        /// </summary>
        private void PrintRtcStateThread()
        {
            try
            {
                PrintRtcState();
                WaitOne(RTCStep.RtcStats, 5.0);
                OnSignalCallback(this, new RTCEventArgs() { Step = RTCStep.CandidateStats });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
