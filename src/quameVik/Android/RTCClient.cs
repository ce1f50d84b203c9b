/*
 * Wraps a native real-time video library, reached through MyRTC and keyed by PeerName, so that a
 * macOS app can share or view a screen and exchange data over a data channel. StartRTC turns the
 * instance's settings into a JSON configuration with CreateRtcJson, then creates, hooks and starts
 * the native peer connection, while SDP and ICE from the signalling side come in through
 * SetRemoteSdp, SetAnswerSdp and SetRemoteIce. Native callbacks are pushed into StartCallback,
 * queued, and drained on a worker thread that routes JSON signals to OnHandleSignal and byte
 * arrays to DataCallback. Decoded frames pass through a small bounded queue in SetImageEx,
 * outgoing data through a second queue with its own sender thread, and progress steps are
 * signalled through MyReset handles that WaitOne can block on. Screen geometry lives in static
 * lists shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CoreGraphics;
using Foundation;
using AppKit;
using System.Threading;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    /// <summary>
    /// Each instance serves one peer: PeerName is passed to every native call and every MyReset
    /// call. StopRTC clears most per-session state, and the protected virtual hooks at the end let
    /// a subclass intercept the video, error and signal events.
    /// </summary>
    public class RTCClient
    {
        #region 事件相关
        /// <summary>
        /// Raised through OnSignalCallback, which first calls Set for the event's step, so the
        /// step's handle is already set when handlers run. Many raises pass the shared mEvent
        /// object, whose Step is overwritten by the next one.
        /// </summary>
        public event EventHandler<RTCEventArgs> SignalCallback;

        /// <summary>
        /// Raised for errors reported by the native library, with a new RTCEventArgs, and for
        /// failures in StartRTC, with the shared mEvent.
        /// </summary>
        public event EventHandler<RTCEventArgs> ErrorCallback;

        /// <summary>
        /// Raised with a new RTCEventArgs that carries only Step, and only when
        /// OnHandleNoticeLiveState sees a pause or data-channel flag actually change.
        /// </summary>
        public event EventHandler<RTCEventArgs> StateChanged;

        /// <summary>
        /// Raised once for every frame handed in: from inside SetImageEx while the frame-queue lock
        /// is held, or directly from SetImage when VideoCallbackFormNow has subscribers.
        /// </summary>
        public event EventHandler<RTCEventArgs> VideoCallback;

        /// <summary>
        /// Raised on the callback worker thread for each byte-array message queued through
        /// StartCallback; exceptions from handlers are logged and swallowed.
        /// </summary>
        public event EventHandler<RTCDataArgs> DataCallback;

        /// <summary>
        /// Receives only the MyLog entries whose sender is this instance, which is what Log passes.
        /// </summary>
        public event EventHandler<LogEventArgs> PrintLog;

        /// <summary>
        /// While this has any subscriber, SetImage(NSImage, int) skips the frame queue entirely and
        /// hands each frame here with a null sender.
        /// </summary>
        public event EventHandler<RTCEventArgs> VideoCallbackFormNow;
        #endregion

        #region 静态变量
        public static CGSize ScreenSize { get; set; } = CGSize.Empty;

        /// <summary>
        /// Returns the live static dictionary, not a copy, mapping each screen frame to its
        /// NSScreenNumber; GetScreens clears and refills it on every refresh.
        /// </summary>
        public static Dictionary<CGRect, int> ScreenNumbers { get { return mDictScreenID; } }
        #endregion

        #region 字段
        /// <summary>
        /// Key used with MyLog.LogAddByKey and LogGetByKey to record and print the time to the
        /// first frame.
        /// </summary>
        public string DeviceKey;

        /// <summary>
        /// Screenshots by screen index, filled by OnHandleScreenshot and taken out by the polling
        /// loop in GetScreenshot; accessed without a lock.
        /// </summary>
        private Dictionary<int, NSImage> mSnapshotImageList;
        /// <summary>
        /// Shared event object reused by OnHandleSignalByStep and by the step overload of
        /// OnHandleError; StartRTC replaces it with a new one.
        /// </summary>
        private RTCEventArgs mEvent;
        /// <summary>
        /// Guards mObjMessageList; every access goes through MessageCallBack.
        /// </summary>
        private object mObjMessageLock;
        /// <summary>
        /// Worker that drains mObjMessageList; started by StartCallback and aborted by StopRTC.
        /// </summary>
        private Thread mThreadCallback;
        /// <summary>
        /// Holds native callback messages, either JSON signal strings or byte arrays, in arrival
        /// order.
        /// </summary>
        private Queue<object> mObjMessageList;
        /// <summary>
        /// Regenerated by StartRTC as a 32-digit hex GUID when mAutoCreateStreamingKey is true or
        /// the key is empty.
        /// </summary>
        private string mStreamingKey;
        private bool mAutoCreateStreamingKey;
        /// <summary>
        /// Start of the connection as set by a caller; HandleReceive and GetFps measure the time to
        /// the first frame from it.
        /// </summary>
        protected DateTimeOffset mConnStartTime;
        protected RTCCodecName mCodecName;
        protected RTCMode mMode;
        protected RTCCaptureMode mCaptureMode;
        protected MqttDeviceType mDeviceType;
        protected MqttFeatureType mFeatureType;
        /// <summary>
        /// Filled automatically when CaptureMode is set to LocalProcessReceive while still empty;
        /// sent as MemoryKey in the startup JSON.
        /// </summary>
        private string mShareMemoryKey;
        /// <summary>
        /// Both are derived by SetRemoteDevice and sent in the RemoteMethod section of the startup
        /// JSON.
        /// </summary>
        private RTCRemoteDeviceType mRemoteDeviceType;
        private RTCRemoteVideoRotateMode mRemoteVideoRotateMode;
        /// <summary>
        /// Read by SetOptions to decide whether the native options call can be skipped; ResetRTC
        /// sets it back to false.
        /// </summary>
        private bool mHasICEConnected;
        /// <summary>
        /// Its retransmit values go into the startup JSON and into SetDataChannelState; its State
        /// follows live-state notices.
        /// </summary>
        private RTCDataChannelParameter mDataChannelParameter;
        private int mRotate;
        /// <summary>
        /// Gate for CallRtcApiWithLocker: most native control calls are made only while this is
        /// IceConnected or IceCompleted.
        /// </summary>
        protected RTCIceState mIceState;
        protected CGSize mDeviceSize;
        private string mPeerName;
        protected string mLocalSdp;
        /// <summary>
        /// One-shot guard for SetRemoteSdp; StopRTC resets it so a new session can accept a new
        /// offer.
        /// </summary>
        protected bool mHaveSetRemoteSdp;
        protected string mRemoteSdp;
        /// <summary>
        /// The matching one-shot guard for SetAnswerSdp.
        /// </summary>
        protected bool mHaveSetAnswerSdp;
        protected string mAnswerSdp;
        protected string mLocalIce;
        protected string mRemoteIce;
        /// <summary>
        /// Every remote ICE string accepted since the last clear; SetRemoteIce uses it to drop
        /// duplicates.
        /// </summary>
        protected List<string> mRemoteIceList;
        /// <summary>
        /// Every local ICE candidate produced since the last clear, appended by the LocalIce
        /// setter.
        /// </summary>
        protected List<string> mLocalIceList;
        /// <summary>
        /// When true, HandleReceive logs the frame report once per rate window.
        /// </summary>
        protected bool mPrintFps;
        protected int mFps;
        protected int mScreenIndex;
        private int mScreenID;
        protected int mScreenWidth;
        protected int mScreenHeight;
        protected RTCQuality mQuality;
        protected RTCQualityType mQualityType;
        protected bool mIsOpenLocalVideo;
        protected bool mIsOpenLocalAudio;
        protected RTCAudioType mAudioType;
        protected bool mIsConnected;
        protected bool mIsStarted;
        protected bool mIsPause;
        protected bool mIsPauseVideo;
        protected bool mIsPauseAudio;
        protected bool mIsPauseMicrophone;
        protected bool mIsPauseVideoLocal;
        private bool mShowMouse;
        private bool mNeedUpdateOptions;
        private bool mIsOpenDataChannel;
        protected bool mShowImage;
        protected DateTimeOffset mLastCalcFpsTime;
        protected DateTimeOffset mStartTime;
        protected DateTimeOffset mReceiveTime;
        protected DateTimeOffset mStopTime;
        /// <summary>
        /// The Pass counters count frames since the last rate calculation and restart roughly once
        /// per second in HandleReceive; the Total counters run from StartRTC; the Rate strings hold
        /// whole frames per second.
        /// </summary>
        protected long mFrameDropPass;
        protected long mFrameDropTotal;
        protected string mFrameDropRate;
        protected long mFrameReceivePass;
        protected long mFrameReceiveTotal;
        protected string mFrameReceiveRate;
        protected long mFrameDisplayPass;
        protected long mFrameDisplayTotal;
        protected string mFrameDisplayRate;
        protected RTCIcePolicy mIcePolicy;
        protected int mCodec;
        protected bool mIsKeepLastConnection;
        protected bool mIsHardwareAcceleration;
        protected RTCCodecType mCodecType;
        protected RTCTurn mTurn;
        private string mCodecVideo;
        private string mCodecAudio;
        private string mLocalCandidateType;
        private string mRemoteCandidateType;
        private RTCCandidate mLocalCandidate;
        private RTCCandidate mRemoteCandidate;
        /// <summary>
        /// Candidates from stats reports keyed by id; they accumulate across reports until ResetRTC
        /// clears them.
        /// </summary>
        private Dictionary<string, RTCCandidate> mDictLocalCandidate;
        private Dictionary<string, RTCCandidate> mDictRemoteCandidate;
        private RTCTransport mTransport;
        private RTCCandidatePair mCandidatePair;
        /// <summary>
        /// Latest video and audio RTP stats entries; the audio one uses the same type as the video
        /// one.
        /// </summary>
        private RTCRtpVideo mRtpVideo;
        private RTCRtpVideo mRtpAudio;
        /// <summary>
        /// Snapshots taken once, the first time a stats timestamp is at least 60 seconds past the
        /// first video entry; ResetRTC clears them.
        /// </summary>
        private RTCRtpVideo mFirstMinuteRtpVideo;
        private RTCCandidatePair mFirstMinuteCandidatePair;
        /// <summary>
        /// Timestamp of the first video RTP stats entry; the first-minute checks divide later
        /// timestamps minus this by 1,000,000 and compare with 60.
        /// </summary>
        private long mFirstRtpVideoTime;
        private RTCTransport mFirstMinuteTransport;
        /// <summary>
        /// Frame rate taken from the latest video stats entry, as computed in OnHandleRTP.
        /// </summary>
        private long mRtpVideoFps;
        /// <summary>
        /// Guards mDataQueue and the frame counters updated in SetImageEx.
        /// </summary>
        private object mGetOrSetDataLock;
        /// <summary>
        /// Decoded frames waiting to be displayed, at most mMaxQueueCount of them, because
        /// SetImageEx empties the queue when it is full.
        /// </summary>
        private Queue<RTCEventArgs> mDataQueue;
        /// <summary>
        /// True after a read that returned a frame, false after one that found the queue empty.
        /// </summary>
        protected bool mInShowingImage;
        protected int mMaxQueueCount;
        /// <summary>
        /// Guards mQueueSendData; all access goes through GetOrSetData.
        /// </summary>
        private object mSendDataLocker;
        private Queue<byte[]> mQueueSendData;
        /// <summary>
        /// Sender worker started on demand by SendData; it exits by itself after enough idle
        /// polling and is aborted by StopRTC.
        /// </summary>
        private Thread mThreadSendData;
        #endregion

        #region 析构函数
        /// <summary>
        /// Removes the log subscription added in Init.
        /// </summary>
        ~RTCClient()
        {
            MyLog.LogCallbackWithSender -= PrintLogEventHandler;
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Sets the same defaults as the public constructor except that PeerName stays empty, which
        /// a subclass can change through the protected PeerName setter. Audio, microphone and local
        /// video start paused, the data channel starts open, and Init runs last so the event
        /// subscriptions see a fully built object.
        /// </summary>
        protected RTCClient()
        {
            DeviceKey = string.Empty;

            mSnapshotImageList = new Dictionary<int, NSImage>();

            mEvent = new RTCEventArgs();

            mObjMessageLock = new object();

            mObjMessageList = new Queue<object>();

            mStreamingKey = string.Empty;

            mAutoCreateStreamingKey = true;

            mConnStartTime = DateTimeOffset.MinValue;

            mMode = RTCMode.ScreenViewer;

            mFeatureType = MqttFeatureType.RemoteControl;

            mShareMemoryKey = string.Empty;

            mDataChannelParameter = new RTCDataChannelParameter();

            mDeviceSize = CGSize.Empty;

            mPeerName = string.Empty;

            mLocalSdp = string.Empty;

            mRemoteSdp = string.Empty;

            mAnswerSdp = string.Empty;

            mLocalIce = string.Empty;

            mRemoteIce = string.Empty;

            mRemoteIceList = new List<string>();

            mLocalIceList = new List<string>();

            mFps = 30;

            // -1 means no explicit screen number, so GetCurrentScreenID and GetCurrentScreen fall
            // back to the screen index.
            mScreenID = -1;

            mQuality = RTCQuality.Auto;

            mQualityType = RTCQualityType.None;

            // Starting paused matches what StopRTC restores, so the startup JSON sends 2 for both
            // audio fields until a live-state notice reports otherwise.
            mIsPauseAudio = true;

            mIsPauseMicrophone = true;

            mIsPauseVideoLocal = true;

            mShowMouse = true;

            mIsOpenDataChannel = true;

            mLastCalcFpsTime = DateTimeOffset.Now;

            mStartTime = DateTimeOffset.MinValue;

            mReceiveTime = DateTimeOffset.MinValue;

            mStopTime = DateTimeOffset.MinValue;

            mFrameDropRate = string.Empty;

            mFrameReceiveRate = string.Empty;

            mFrameDisplayRate = string.Empty;

            mIsHardwareAcceleration = true;

            mTurn = new RTCTurn();

            mCodecVideo = string.Empty;

            mCodecAudio = string.Empty;

            mLocalCandidateType = string.Empty;

            mRemoteCandidateType = string.Empty;

            mLocalCandidate = new RTCCandidate();

            mRemoteCandidate = new RTCCandidate();

            mDictLocalCandidate = new Dictionary<string, RTCCandidate>();

            mDictRemoteCandidate = new Dictionary<string, RTCCandidate>();

            mGetOrSetDataLock = new object();

            mDataQueue = new Queue<RTCEventArgs>();

            // Up to five frames queue up before SetImageEx throws the whole backlog away.
            mMaxQueueCount = 5;

            mSendDataLocker = new object();

            mQueueSendData = new Queue<byte[]>();

            Init();
        }


        /// <summary>
        /// Same defaults as the protected constructor, with PeerName taken from the argument; that
        /// name keys every later native call and wait handle.
        /// </summary>
        public RTCClient(string peerName)
        {
            DeviceKey = string.Empty;

            mSnapshotImageList = new Dictionary<int, NSImage>();

            mEvent = new RTCEventArgs();

            mObjMessageLock = new object();

            mObjMessageList = new Queue<object>();

            mStreamingKey = string.Empty;

            mAutoCreateStreamingKey = true;

            mConnStartTime = DateTimeOffset.MinValue;

            mMode = RTCMode.ScreenViewer;

            mFeatureType = MqttFeatureType.RemoteControl;

            mShareMemoryKey = string.Empty;

            mDataChannelParameter = new RTCDataChannelParameter();

            mDeviceSize = CGSize.Empty;

            mPeerName = peerName;

            mLocalSdp = string.Empty;

            mRemoteSdp = string.Empty;

            mAnswerSdp = string.Empty;

            mLocalIce = string.Empty;

            mRemoteIce = string.Empty;

            mRemoteIceList = new List<string>();

            mLocalIceList = new List<string>();

            mFps = 30;

            mScreenID = -1;

            mQuality = RTCQuality.Auto;

            mQualityType = RTCQualityType.None;

            mIsPauseAudio = true;

            mIsPauseMicrophone = true;

            mIsPauseVideoLocal = true;

            mShowMouse = true;

            mIsOpenDataChannel = true;

            mLastCalcFpsTime = DateTimeOffset.Now;

            mStartTime = DateTimeOffset.MinValue;

            mReceiveTime = DateTimeOffset.MinValue;

            mStopTime = DateTimeOffset.MinValue;

            mFrameDropRate = string.Empty;

            mFrameReceiveRate = string.Empty;

            mFrameDisplayRate = string.Empty;

            mIsHardwareAcceleration = true;

            mTurn = new RTCTurn();

            mCodecVideo = string.Empty;

            mCodecAudio = string.Empty;

            mLocalCandidateType = string.Empty;

            mRemoteCandidateType = string.Empty;

            mLocalCandidate = new RTCCandidate();

            mRemoteCandidate = new RTCCandidate();

            mDictLocalCandidate = new Dictionary<string, RTCCandidate>();

            mDictRemoteCandidate = new Dictionary<string, RTCCandidate>();

            mGetOrSetDataLock = new object();

            mDataQueue = new Queue<RTCEventArgs>();

            mMaxQueueCount = 5;

            mSendDataLocker = new object();

            mQueueSendData = new Queue<byte[]>();

            Init();
        }
        #endregion

        #region 公开方法
        /// <summary>
        /// Blocks until the step's handle, keyed by PeerName and the step's name, is set or the
        /// timeout passes. Set raises it, and OnSignalCallback does so for each signalled step,
        /// while Clear drops it; a caller that needs a fresh result must therefore Clear before
        /// triggering the work, as StopRTC does for RtcStats.
        /// </summary>
        public virtual bool WaitOne(RTCStep step, double timeoutAsSecond)
        {
            bool blnRet = false;
            try
            {
                // Uses the same (PeerName, step name) key as Set and Clear, and passes the timeout
                // along.
                var reset = MyReset.GetOrSet(ResetType.Get, PeerName, step.ToString(), timeoutAsSecond);
                if (reset == null)
                {
                    // No handle for this step is treated as already signalled, so the caller does
                    // not block.
                    return true;
                }
                // The timeout is in seconds and converted to milliseconds. For example, 1.5
                // becomes 1500. Other exceptions are logged and reported as not signalled.
                blnRet = reset.WaitOne((int)(timeoutAsSecond * 1000), false);
            }
            catch (ObjectDisposedException)
            {
                // A waiting handle is signaled before it is closed, so a closed one was already set.
                blnRet = true;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and reported as not signalled.
                Common.LogException(ex, "WaitOne");
            }
            return blnRet;
        }

        /// <summary>
        /// Raises the step's handle under the key WaitOne waits on; a timeout of 0 is passed
        /// because nothing waits here.
        /// </summary>
        public virtual void Set(RTCStep step)
        {
            MyReset.GetOrSet(ResetType.Set, PeerName, step.ToString(), 0);
        }

        /// <summary>
        /// Removes the step's handle, so a later WaitOne for it starts over.
        /// </summary>
        public virtual void Clear(RTCStep step)
        {
            MyReset.Clear(PeerName, step.ToString());
        }

        #region Init
        /// <summary>
        /// Has an empty body, so the calls from Init and from the CodecName setter change nothing.
        /// </summary>
        void SetCodecName()
        {
        }

        /// <summary>
        /// Run by both constructors; it hooks this instance to two static events, and only the log
        /// subscription is removed again, in the finalizer.
        /// </summary>
        void Init()
        {
            SetCodecName();

            MyLog.LogCallbackWithSender += PrintLogEventHandler;

            MyVirtualDesktop.ScreenChanged += MyVirtualDesktop_ScreenChanged;
        }

        /// <summary>
        /// Every live instance subscribes, so one desktop change refreshes the shared static screen
        /// lists once per instance.
        /// </summary>
        void MyVirtualDesktop_ScreenChanged(object sender, EventArgs e)
        {
            GetScreensBySort(true);
        }

        /// <summary>
        /// MyLog raises this for all senders; only entries sent by this instance, which Log does,
        /// are passed on to PrintLog.
        /// </summary>
        void PrintLogEventHandler(object sender, LogEventArgs e)
        {
            if (sender != this)
            {
                return;
            }
            PrintLog?.Invoke(sender, e);
        }
        #endregion

        /// <summary>
        /// Prefixes the message with PeerName and tags it with the runtime class name, so
        /// subclasses log under their own name. blnResult picks blue for success and red for
        /// failure and is passed on as the result flag.
        /// </summary>
        public virtual void Log(string msg, bool blnResult = true, bool printStack = false)
        {
            string funcName = GetType().Name;
            MyLog.Log($"{PeerName}:{msg}", funcName, true,
               blnResult ? NSColor.Blue : NSColor.Red, string.Empty, blnResult, this, printStack);
        }

        /// <summary>
        /// Logs the full exception text, stack trace included, through the string overload.
        /// </summary>
        public virtual void LogException(Exception ex, string funcTitle)
        {
            LogException(ex.ToString(), funcTitle);
        }

        /// <summary>
        /// Writes the message to this instance's log with a stack print, then to the shared
        /// exception log under "ClassName.funcTitle".
        /// </summary>
        public virtual void LogException(string msg, string funcTitle)
        {
            Log(msg, true, true);
            Common.LogException(msg, $"{GetType().Name}.{funcTitle}");
        }
        #endregion

        #region 公开属性

        /// <summary>
        /// StartRTC overwrites this with a new GUID unless AutoCreateStreamingKey is false and a
        /// key is already set.
        /// </summary>
        public string StreamingKey
        {
            get { return mStreamingKey; }
            set { mStreamingKey = value; }
        }

        public bool AutoCreateStreamingKey
        {
            get { return mAutoCreateStreamingKey; }
            set { mAutoCreateStreamingKey = value; }
        }

        /// <summary>
        /// Stays DateTimeOffset.MinValue unless a caller sets it, in which case the first-frame
        /// timings measure from that moment.
        /// </summary>
        public DateTimeOffset ConnStartTime
        {
            get { return mConnStartTime; }
            set { mConnStartTime = value; }
        }

        /// <summary>
        /// Returns the shared event object, which StartRTC replaces and which later step signals
        /// and step errors overwrite.
        /// </summary>
        public RTCEventArgs Event { get { return mEvent; } }

        /// <summary>
        /// Chooses which video codec entries CreateRtcJson lists under codecSupport.
        /// </summary>
        public virtual RTCCodecName CodecName
        {
            get { return mCodecName; }
            internal set
            {
                mCodecName = value;
                SetCodecName();
            }
        }

        /// <summary>
        /// StartRTC overwrites this with its mode argument.
        /// </summary>
        public RTCMode Mode
        {
            get { return mMode; }
            internal set { mMode = value; }
        }

        /// <summary>
        /// Choosing LocalProcessReceive generates a ShareMemoryKey if none is set yet, so the
        /// startup JSON carries a memory key in that mode.
        /// </summary>
        public RTCCaptureMode CaptureMode
        {
            get { return mCaptureMode; }
            internal set
            {
                mCaptureMode = value;
                if (mCaptureMode == RTCCaptureMode.LocalProcessReceive)
                {
                    if (string.IsNullOrEmpty(ShareMemoryKey))
                    {
                        // The key joins the mode name, a local yyyyMMddHHmmss timestamp and the
                        // first 8 hex digits of a new GUID with dots; an existing key is kept.
                        ShareMemoryKey = string.Format("{0}.{1}.{2}", mCaptureMode.ToString(), DateTime.Now.ToString("yyyyMMddHHmmss"), Guid.NewGuid().ToString("N").Substring(0, 8));
                    }
                }
            }
        }

        /// <summary>
        /// Each set recomputes RemoteDeviceType, RemoteVideoRotateMode and possibly AudioType
        /// through SetRemoteDevice; the constructors assign the fields directly, so this only
        /// happens once a setter is used.
        /// </summary>
        public MqttDeviceType DeviceType
        {
            get { return mDeviceType; }
            set
            {
                mDeviceType = value;
                SetRemoteDevice();
            }
        }

        /// <summary>
        /// Triggers the same recomputation as DeviceType.
        /// </summary>
        public MqttFeatureType FeatureType
        {
            get { return mFeatureType; }
            set
            {
                mFeatureType = value;
                SetRemoteDevice();
            }
        }

        public string ShareMemoryKey
        {
            get { return mShareMemoryKey; }
            set { mShareMemoryKey = value; }
        }

        public RTCRemoteDeviceType RemoteDeviceType
        {
            get { return mRemoteDeviceType; }
            set { mRemoteDeviceType = value; }
        }

        public RTCRemoteVideoRotateMode RemoteVideoRotateMode
        {
            get { return mRemoteVideoRotateMode; }
            set { mRemoteVideoRotateMode = value; }
        }

        /// <summary>
        /// True for the sending side, screen share or camera; it decides whether outbound or
        /// inbound RTP stats are read and how the fps is obtained.
        /// </summary>
        public bool IsSource
        {
            get
            {
                return mMode == RTCMode.ScreenShare || mMode == RTCMode.Camera;
            }
        }


        /// <summary>
        /// 原来定义ICE状态的变量（ICE-->Interactive Connection Establishment互动连接建立）
        /// </summary>
        public bool HasICEConnected
        {
            // ResetRTC writes false here; SetOptions reads it to decide whether to skip the native
            // options call.
            get { return mHasICEConnected; }
            protected set { mHasICEConnected = value; }
        }

        public RTCDataChannelParameter DataChannelParameter
        {
            get { return mDataChannelParameter; }
            set { mDataChannelParameter = value; }
        }

        public int Rotate
        {
            get { return mRotate; }
            set { mRotate = value; }
        }

        /// <summary>
        /// Set from ICE and connection notices in HandleIceConnectionState and reset to IceNew by
        /// StopRTC.
        /// </summary>
        public RTCIceState IceState
        {
            get { return mIceState; }
            internal set { mIceState = value; }
        }

        public CGSize DeviceSize
        {
            get { return mDeviceSize; }
            set { mDeviceSize = value; }
        }

        public string PeerName
        {
            get { return mPeerName; }
            protected set { mPeerName = value; }
        }

        public string LocalSdp
        {
            get { return mLocalSdp; }
            private set { mLocalSdp = value; }
        }

        public string RemoteSdp
        {
            get { return mRemoteSdp; }
            private set { mRemoteSdp = value; }
        }

        public string AnswerSdp
        {
            get { return mAnswerSdp; }
            set { mAnswerSdp = value; }
        }

        /// <summary>
        /// Each non-empty value is also appended to LocalIceList, so the list grows by one per
        /// local candidate; assigning null or empty clears the list, which StopRTC relies on.
        /// </summary>
        public string LocalIce
        {
            get { return mLocalIce; }
            private set
            {
                mLocalIce = value;
                if (string.IsNullOrEmpty(value))
                {
                    mLocalIceList.Clear();
                    return;
                }
                mLocalIceList.Add(value);
            }
        }

        /// <summary>
        /// Works like LocalIce: non-empty values accumulate in RemoteIceList, and null or empty
        /// clears it.
        /// </summary>
        public string RemoteIce
        {
            get { return mRemoteIce; }
            set
            {
                mRemoteIce = value;
                if (string.IsNullOrEmpty(value))
                {
                    mRemoteIceList.Clear();
                    return;
                }
                mRemoteIceList.Add(value);
            }
        }

        public List<string> RemoteIceList
        {
            get { return mRemoteIceList; }
        }

        public List<string> LocalIceList
        {
            get { return mLocalIceList; }
        }

        public bool PrintFps
        {
            get { return mPrintFps; }
            set { mPrintFps = value; }
        }

        /// <summary>
        /// Out-of-range values are clamped after the equality check: 0 or less becomes 15 and 60 or
        /// more becomes 60, so setting 90 stores 60 and setting -5 stores 15.
        /// </summary>
        public int Fps
        {
            get { return mFps; }
            set
            {
                if (mFps == value)
                {
                    return;
                }
                mFps = value;
                if (mFps <= 0)
                {
                    mFps = 15;
                }
                else if (mFps >= 60)
                {
                    mFps = 60;
                }
            }
        }

        /// <summary>
        /// Values of 0 or less become 0 without touching the screen list; larger values first
        /// refresh the shared screen list and are clamped to its last index, so asking for 5 with
        /// two screens stores 1.
        /// </summary>
        public int ScreenIndex
        {
            get { return mScreenIndex; }
            set
            {
                if (mScreenIndex == value)
                {
                    return;
                }

                mScreenIndex = value;
                if (mScreenIndex <= 0)
                {
                    mScreenIndex = 0;
                }
                else
                {
                    GetScreensBySort(true);
                    if (mScreenIndex > mListScreen.Count - 1)
                    {
                        mScreenIndex = mListScreen.Count - 1;
                    }
                }
            }
        }

        /// <summary>
        /// -1 leaves screen selection to ScreenIndex; SetCurrentScreen fills this from the screen
        /// list.
        /// </summary>
        public int ScreenID
        {
            get { return mScreenID; }
            set { mScreenID = value; }
        }

        /// <summary>
        /// Negative widths are stored as 0, and a width of 0 makes SetCurrentScreen use the full
        /// screen width.
        /// </summary>
        public int ScreenWidth
        {
            get { return mScreenWidth; }
            set
            {
                if (mScreenWidth == value)
                {
                    return;
                }
                mScreenWidth = value;
                if (mScreenWidth <= 0)
                {
                    mScreenWidth = 0;
                }
            }
        }

        /// <summary>
        /// Same rule as ScreenWidth, for the height.
        /// </summary>
        public int ScreenHeight
        {
            get { return mScreenHeight; }
            set
            {
                if (mScreenHeight == value)
                {
                    return;
                }
                mScreenHeight = value;
                if (mScreenHeight <= 0)
                {
                    mScreenHeight = 0;
                }
            }
        }

        public RTCQuality Quality
        {
            get { return mQuality; }
            set
            {
                if (mQuality == value)
                {
                    return;
                }
                mQuality = value;
            }
        }

        public RTCQualityType QualityType
        {
            get { return mQualityType; }
            set
            {
                if (mQualityType == value)
                {
                    return;
                }
                mQualityType = value;
            }
        }

        /// <summary>
        /// Sent as IsOpen in both the video source and the screen content sections of the JSON.
        /// </summary>
        public bool IsOpenLocalLocalVideo
        {
            get { return mIsOpenLocalVideo; }
            set
            {
                if (mIsOpenLocalVideo == value)
                {
                    return;
                }
                mIsOpenLocalVideo = value;
            }
        }

        public bool IsOpenLocalAudio
        {
            get { return mIsOpenLocalAudio; }
            set
            {
                if (mIsOpenLocalAudio == value)
                {
                    return;
                }
                mIsOpenLocalAudio = value;
            }
        }

        /// <summary>
        /// Sent as AudioSourceType; SetRemoteDevice forces Microphone for device types whose name
        /// lacks "Computer".
        /// </summary>
        public RTCAudioType AudioType
        {
            get { return mAudioType; }
            set
            {
                if (mAudioType == value)
                {
                    return;
                }
                mAudioType = value;
            }
        }

        /// <summary>
        /// IsConnected becomes true on every SetImage(NSImage, int) call and false in StopRTC.
        /// </summary>
        public bool IsConnected
        {
            get { return mIsConnected; }
            private set
            {
                if (mIsConnected == value)
                {
                    return;
                }
                mIsConnected = value;
            }
        }

        /// <summary>
        /// StartRTC sets this true before the native calls and leaves it true only if all of them
        /// succeed; the pause and resume methods return false while it is false.
        /// </summary>
        public bool IsStarted
        {
            get { return mIsStarted; }
            private set
            {
                if (mIsStarted == value)
                {
                    return;
                }
                mIsStarted = value;
            }
        }

        /// <summary>
        /// PauseRTC and ResumeRTC write the field before the native call, whatever its result, and
        /// StopRTC clears it.
        /// </summary>
        public bool IsPause
        {
            get { return mIsPause; }
            private set
            {
                if (mIsPause == value)
                {
                    return;
                }
                mIsPause = value;
            }
        }

        /// <summary>
        /// The other pause flags are not changed by the Pause and Resume methods; they follow the
        /// states reported in live-state notices, and StopRTC restores them.
        /// </summary>
        public bool IsPauseVideo
        {
            get { return mIsPauseVideo; }
            private set
            {
                if (mIsPauseVideo == value)
                {
                    return;
                }
                mIsPauseVideo = value;
            }
        }

        public bool IsPauseAudio
        {
            get { return mIsPauseAudio; }
            private set
            {
                if (mIsPauseAudio == value)
                {
                    return;
                }
                mIsPauseAudio = value;
            }
        }

        public bool IsPauseMicrophone
        {
            get { return mIsPauseMicrophone; }
            private set
            {
                if (mIsPauseMicrophone == value)
                {
                    return;
                }
                mIsPauseMicrophone = value;
            }
        }

        public bool IsPauseVideoLocal
        {
            get { return mIsPauseVideoLocal; }
            private set
            {
                if (mIsPauseVideoLocal == value)
                {
                    return;
                }
                mIsPauseVideoLocal = value;
            }
        }

        public bool ShowMouse
        {
            get { return mShowMouse; }
            set { mShowMouse = value; }
        }

        /// <summary>
        /// Set when the native options call fails; in screen-share mode the next IceCompleted state
        /// clears it and reapplies the options.
        /// </summary>
        public bool NeedUpdateOptions
        {
            get { return mNeedUpdateOptions; }
            set { mNeedUpdateOptions = value; }
        }

        /// <summary>
        /// SendData refuses to send while this is false; live-state notices keep it in step with
        /// the data channel.
        /// </summary>
        public bool IsOpenDataChannel
        {
            get { return mIsOpenDataChannel; }
            set { mIsOpenDataChannel = value; }
        }

        /// <summary>
        /// Becomes true on the first frame received after a start and is cleared by StopRTC.
        /// </summary>
        public bool ShowImage
        {
            get { return mShowImage; }
            private set { mShowImage = value; }
        }

        public DateTimeOffset StartTime
        {
            get { return mStartTime; }
        }
        public DateTimeOffset ReceiveTime
        {
            get { return mReceiveTime; }
        }
        public DateTimeOffset StopTime
        {
            get { return mStopTime; }
        }

        public long FrameDropTotal
        {
            get { return mFrameDropTotal; }
        }

        public string FrameDropRate
        {
            get { return mFrameDropRate; }
        }

        public long FrameReceiveTotal
        {
            get { return mFrameReceiveTotal; }
        }

        public string FrameReceiveRate
        {
            get { return mFrameReceiveRate; }
        }

        public long FrameDisplayTotal
        {
            get { return mFrameDisplayTotal; }
        }

        public string FrameDisplayRate
        {
            get { return mFrameDisplayRate; }
        }

        public RTCIcePolicy IcePolicy
        {
            get { return mIcePolicy; }
            set { mIcePolicy = value; }
        }

        public int Codec
        {
            get { return mCodec; }
            set { mCodec = value; }
        }

        public bool IsKeepLastConnection
        {
            get { return mIsKeepLastConnection; }
            set { mIsKeepLastConnection = value; }
        }

        public bool IsHardwareAcceleration
        {
            get { return mIsHardwareAcceleration; }
            set { mIsHardwareAcceleration = value; }
        }

        public RTCCodecType CodecType
        {
            get { return mCodecType; }
            set { mCodecType = value; }
        }

        public RTCTurn Turn
        {
            get { return mTurn; }
            set { mTurn = value; }
        }

        public string CodecVideo
        {
            get { return mCodecVideo; }
            set { mCodecVideo = value; }
        }

        public string CodecAudio
        {
            get { return mCodecAudio; }
            set { mCodecAudio = value; }
        }

        public string LocalCandidateType
        {
            get { return mLocalCandidateType; }
            set { mLocalCandidateType = value; }
        }

        public string RemoteCandidateType
        {
            get { return mRemoteCandidateType; }
            set { mRemoteCandidateType = value; }
        }

        public RTCCandidate LocalCandidate
        {
            get { return mLocalCandidate; }
            set { mLocalCandidate = value; }
        }


        public RTCCandidate RemoteCandidate
        {
            get { return mRemoteCandidate; }
            set { mRemoteCandidate = value; }
        }

        public Dictionary<string, RTCCandidate> LocalCandidateDict
        {
            get { return mDictLocalCandidate; }
            set { mDictLocalCandidate = value; }
        }

        public Dictionary<string, RTCCandidate> RemoteCandidateDict
        {
            get { return mDictRemoteCandidate; }
            set { mDictRemoteCandidate = value; }
        }


        public RTCTransport Transport
        {
            get { return mTransport; }
            private set { mTransport = value; }
        }

        public RTCCandidatePair CandidatePair
        {
            get { return mCandidatePair; }
            private set { mCandidatePair = value; }
        }

        public RTCRtpVideo RtpVideo
        {
            get { return mRtpVideo; }
            private set { mRtpVideo = value; }
        }

        public RTCRtpVideo RtpAudio
        {
            get { return mRtpAudio; }
            private set { mRtpAudio = value; }
        }

        public RTCRtpVideo FirstMinuteRtpVideo
        {
            get { return mFirstMinuteRtpVideo; }
            private set { mFirstMinuteRtpVideo = value; }
        }

        public RTCCandidatePair FirstMinuteCandidatePair
        {
            get { return mFirstMinuteCandidatePair; }
            private set { mFirstMinuteCandidatePair = value; }
        }

        public long FirstRtpVideoTime
        {
            get { return mFirstRtpVideoTime; }
            private set { mFirstRtpVideoTime = value; }
        }

        public RTCTransport FirstMinuteTransport
        {
            get { return mFirstMinuteTransport; }
            private set { mFirstMinuteTransport = value; }
        }

        public long RtpVideoFps
        {
            get { return mRtpVideoFps; }
            private set { mRtpVideoFps = value; }
        }

        /// <summary>
        /// Relay on either side counts as remote. Otherwise only a pair where both sides are prflx
        /// or srflx counts as not remote: srflx with prflx gives false, while host with host, or
        /// empty types before any stats arrive, gives true.
        /// </summary>
        public bool IsRemote
        {
            get
            {
                if (LocalCandidateType == "relay" || RemoteCandidateType == "relay")
                {
                    return true;
                }
                List<string> lst = new List<string>();
                lst.Add("prflx");
                lst.Add("srflx");
                return !(lst.Contains(LocalCandidateType) && lst.Contains(RemoteCandidateType));
            }
        }

        /// <summary>
        /// Values below 1 become 1, so the queue can always hold at least the newest frame.
        /// </summary>
        public int MaxQueueCount
        {
            get { return mMaxQueueCount; }
            set
            {
                if (value <= 1)
                {
                    value = 1;
                }
                mMaxQueueCount = value;
            }
        }
        #endregion

        #region 解码后显示图片方法
        /// <summary>
        /// Called once per incoming frame. The first frame after a start records the receive time
        /// and logs the delay since start. Rates are computed once more than a second has passed:
        /// 45 frames received over 1.5 s gives "30", and the per-window counters then restart.
        /// </summary>
        void HandleReceive()
        {
            if (!mShowImage)
            {
                mShowImage = true;
                mReceiveTime = DateTimeOffset.Now;
                mLastCalcFpsTime = DateTimeOffset.Now;
                // Records the seconds from ConnStartTime to the first frame under DeviceKey.
                MyLog.LogAddByKey(DeviceKey, "收到图片", mReceiveTime.Subtract(mConnStartTime).TotalSeconds);
                Log($"收到图片。开始连接到图片显示共耗时:{mReceiveTime.Subtract(mStartTime).TotalSeconds.ToString("0.##")}");
                Log(MyLog.LogGetByKey(DeviceKey));
            }

            mFrameReceiveTotal += 1;
            mFrameReceivePass += 1;
            // The window closes only when strictly more than one second has elapsed, and the real
            // elapsed time divides the counts, truncated to whole frames.
            double sec = DateTimeOffset.Now.Subtract(mLastCalcFpsTime).TotalSeconds;
            if (sec > 1)
            {
                mLastCalcFpsTime = DateTimeOffset.Now;
                mFrameReceiveRate = ((int)(mFrameReceivePass / sec)).ToString();
                mFrameDropRate = ((int)(mFrameDropPass / sec)).ToString();
                mFrameDisplayRate = ((int)(mFrameDisplayPass / sec)).ToString();
                mFrameReceivePass = 0;
                mFrameDropPass = 0;
                mFrameDisplayPass = 0;

                if (mPrintFps)
                {
                    Log(GetFps().ToString(), false);
                }
            }
        }

        /// <summary>
        /// Takes the oldest queued frame and returns its NSImage. A frame that carries only a
        /// CGImage is still removed and counted as displayed but yields null here; GetImageEx
        /// returns both forms.
        /// </summary>
        public NSImage GetImage()
        {
            return SetImage(null, false, 0);
        }

        /// <summary>
        /// Marks the client connected on every call. With VideoCallbackFormNow subscribed, the
        /// frame is reported through VideoCallback, counted and handed on directly, and null is
        /// returned; otherwise it goes through the queue.
        /// </summary>
        public NSImage SetImage(NSImage imgInsert, int rotate = 0)
        {
            IsConnected = true;
            if (VideoCallbackFormNow != null)
            {
                RTCEventArgs e = new RTCEventArgs();
                e.Image = imgInsert;
                e.ImageRotate = rotate;
                OnHandleVideoCallback(this, e);
                HandleReceive();
                // This event receives a null sender, unlike VideoCallback.
                VideoCallbackFormNow(null, e);
                return null;
            }
            else
            {
                return SetImage(imgInsert, false, rotate);
            }
        }

        /// <summary>
        /// Returns only the NSImage of whatever SetImageEx produced, or null.
        /// </summary>
        public NSImage SetImage(object imgInsert, bool isClear, int rotate = 0)
        {
            RTCEventArgs ev = SetImageEx(imgInsert, isClear, rotate);
            if (ev == null)
            {
                return null;
            }
            return ev.Image;
        }

        /// <summary>
        /// Reads the oldest queued frame with both its NSImage and CGImage, or null when the queue
        /// is empty.
        /// </summary>
        public RTCEventArgs GetImageEx()
        {
            return SetImageEx(null, false, 0);
        }

        /// <summary>
        /// Serves producer and consumer under one lock. A non-null image or isClear takes the write
        /// branch: if the queue is already full or a clear is asked for, every queued frame is
        /// disposed and counted as dropped, then the new frame is added. With mMaxQueueCount 5 and
        /// five frames waiting, a sixth leaves the queue holding only that one and adds 5 to the
        /// drop counters. Otherwise the oldest frame is removed and counted as displayed.
        /// </summary>
        public RTCEventArgs SetImageEx(object imgInsert, bool isClear, int rotate = 0)
        {
            RTCEventArgs e = null;
            lock (mGetOrSetDataLock)
            {
                if ((imgInsert != null) | isClear)
                {
                    if ((mDataQueue.Count >= mMaxQueueCount) | isClear)
                    {
                        // The whole backlog is dropped, not only the oldest frame, so the viewer
                        // jumps to the newest image.
                        while (mDataQueue.Count > 0)
                        {
                            mFrameDropTotal += 1;
                            mFrameDropPass += 1;
                            // Each disposal runs in its own autorelease pool, so Objective-C
                            // objects autoreleased while freeing a frame are drained right away
                            // rather than by the calling thread's pool.
                            using (NSAutoreleasePool pool = new NSAutoreleasePool())
                            {
                                RTCEventArgs ev = mDataQueue.Dequeue();
                                if (ev.Image != null)
                                {
                                    ev.Image.Dispose();
                                    ev.Image = null;
                                }
                                if (ev.ImageCG != null)
                                {
                                    ev.ImageCG.Dispose();
                                    ev.ImageCG = null;
                                }
                                ev = null;
                            }
                        }
                    }
                    if (imgInsert != null)
                    {
                        HandleReceive();

                        RTCEventArgs eNew = new RTCEventArgs();
                        // Only NSImage and CGImage are recognised; any other object is still
                        // queued and counted, with both image fields left null.
                        if (imgInsert is NSImage)
                        {
                            eNew.Image = (NSImage)imgInsert;
                        }
                        else if (imgInsert is CGImage)
                        {
                            eNew.ImageCG = (CGImage)imgInsert;
                        }
                        eNew.ImageRotate = rotate;
                        // VideoCallback handlers run while mGetOrSetDataLock is held; the lock is
                        // reentrant, so a handler may read the queue on the same thread, but
                        // readers on other threads wait until it returns.
                        mDataQueue.Enqueue(eNew);

                        //持续调用
                        OnHandleVideoCallback(this, eNew);
                    }
                }
                else
                {
                    if (mDataQueue.Count > 0)
                    {
                        e = mDataQueue.Dequeue();
                        mFrameDisplayTotal += 1;
                        mFrameDisplayPass += 1;

                        mInShowingImage = true;
                    }
                    else
                    {
                        mInShowingImage = false;
                    }
                }
            }
            // Reads the count after the lock is released, so the printed number may already be
            // stale.
            System.Console.WriteLine("队列中图片数：{0}", mDataQueue.Count);
            return e;
        }

        /// <summary>
        /// Builds the multi-line frame report printed by PrintFpsLog and by HandleReceive when
        /// PrintFps is on; virtual so a subclass can add lines.
        /// </summary>
        protected virtual System.Text.StringBuilder GetFps()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("------------------");
            sb.AppendLine(string.Format("从连接到图片显示总耗时{0}秒", mReceiveTime.Subtract(mConnStartTime).TotalSeconds.ToString("0.##")));
            sb.AppendLine(string.Format("总接收数：{0}", mFrameReceiveTotal));
            sb.AppendLine(string.Format("总显示数：{0}", mFrameDisplayTotal));
            sb.AppendLine(string.Format("总丢弃数：{0}", mFrameDropTotal));
            sb.AppendLine(string.Format("接收每秒率：{0}帧", mFrameReceiveRate));
            sb.AppendLine(string.Format("显示每秒率：{0}帧", mFrameDisplayRate));
            sb.AppendLine(string.Format("丢弃每秒率：{0}帧", mFrameDropRate));
            return sb;
        }

        public void PrintFpsLog()
        {
            Log(GetFps().ToString(), false);
        }

        /// <summary>
        /// Only requests statistics, and only when CallRtcApiWithLocker allows it; the result
        /// arrives later as a NoticeRTCStats signal.
        /// </summary>
        public void PrintRtcState()
        {
            CallRtcApiWithLocker(RTCInterfaceType.GetRtcState);
        }
        #endregion

        #region 服务器的远程交互
        /// <summary>
        /// Derives the remote device type and video rotation from the current device and feature
        /// types. For any device type whose name does not contain "Computer", audio is switched to
        /// Microphone; otherwise AudioType is left as it was.
        /// </summary>
        public void SetRemoteDevice()
        {
            RemoteDeviceType = MyMqtt.GetRemoteDeviceType(mDeviceType, mFeatureType);
            RemoteVideoRotateMode = MyMqtt.GetRemoteVideoRotateMode(RemoteDeviceType);
            if (!mDeviceType.ToString().Contains("Computer"))
            {
                AudioType = RTCAudioType.Microphone;
            }
        }
        #endregion

        #region 重置
        /// <summary>
        /// 重置库中创建的PC接收端对象，重新创建
        /// </summary>
        public virtual void ResetRTC()
        {
            // Stops first so the native session is torn down before statistics and candidates are
            // wiped; afterwards IsRemote reports true until new stats arrive, because the
            // candidate types are empty.
            StopRTC();
            HasICEConnected = false;
            CodecAudio = string.Empty;
            CodecVideo = string.Empty;
            RtpVideo = null;
            Transport = null;
            FirstRtpVideoTime = 0;
            FirstMinuteRtpVideo = null;
            FirstMinuteCandidatePair = null;
            FirstMinuteTransport = null;
            LocalCandidate = new RTCCandidate();
            LocalCandidateType = string.Empty;
            LocalCandidateDict.Clear();
            RemoteCandidate = new RTCCandidate();
            RemoteCandidateType = string.Empty;
            RemoteCandidateDict.Clear();
            CandidatePair = new RTCCandidatePair();
        }
        #endregion

        #region 屏幕及录屏方法
        /// <summary>
        /// Picks the screen number in three steps: an explicit ScreenID of 0 or more wins;
        /// otherwise the frame of the current screen is looked up in mDictScreenID; failing that,
        /// the index itself is returned.
        /// </summary>
        public long GetCurrentScreenID()
        {
            if (ScreenID >= 0)
            {
                return ScreenID;
            }
            else
            {
                var rect = GetCurrentScreen();
                if (mDictScreenID.ContainsKey(rect))
                {
                    return mDictScreenID[rect];
                }
                return mScreenIndex;
            }
        }

        /// <summary>
        /// Refreshes the shared list when asked or when it is empty, prefers an RTCScreen whose ID
        /// equals ScreenID, and otherwise indexes the sorted frame list with mScreenIndex, which is
        /// not re-clamped here.
        /// </summary>
        public virtual CGRect GetCurrentScreen(bool blnRefresh = false)
        {
            if (blnRefresh || mListScreen.Count == 0)
            {
                GetScreensBySort();
            }
            RTCScreen rscreen = mListScreenRTC.Find(p => p.ID == ScreenID);
            if (rscreen != null)
            {
                return rscreen.Bound;
            }
            return mListScreen[mScreenIndex];
        }

        /// <summary>
        /// Clamps the index to the available screens, replaces a width or height of 0 or less with
        /// that screen's size, then stores width, height, index and screen number.
        /// </summary>
        public virtual void SetCurrentScreen(int screenIndex, int screenWidth, int screenHeight, bool blnRefresh = false)
        {
            // With blnRefresh false this reuses the cached list; GetScreensBySort guarantees at
            // least one entry, so the indexing below stays in range.
            var lstScreens = GetScreensBySort(blnRefresh);
            if (screenIndex < 0)
            {
                screenIndex = 0;
            }
            else if (screenIndex > lstScreens.Count - 1)
            {
                screenIndex = lstScreens.Count - 1;
            }
            var screen = lstScreens[screenIndex];
            if (screenWidth <= 0)
            {
                screenWidth = (int)screen.Width;
            }
            if (screenHeight <= 0)
            {
                screenHeight = (int)screen.Height;
            }
            if (screenWidth > 0)
            {
                ScreenWidth = screenWidth;
            }
            if (screenHeight > 0)
            {
                ScreenHeight = screenHeight;
            }
            if (screenIndex >= 0)
            {
                ScreenIndex = screenIndex;
                // The frame lookup works for lists built by GetScreens; lists installed by
                // SetScreens do not fill mDictScreenID, so the RTCScreen whose DisplayIndex
                // matches the index is used instead.
                if (mDictScreenID.ContainsKey(screen))
                {
                    ScreenID = mDictScreenID[screen];
                }
                else
                {
                    foreach (RTCScreen s in mListScreenRTC)
                    {
                        if (s.DisplayIndex == screenIndex)
                        {
                            ScreenID = s.ID;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes the screen and optionally fps, size and quality type, passing -1 so quality
        /// stays as it is.
        /// </summary>
        public virtual bool SetScreenIndex(int screenIndex, int screenWidth = 0, int screenHeight = 0, bool showMouse = true, RTCQualityType qualityType = RTCQualityType.Default, int fps = -1, RTCScreenState screenState = RTCScreenState.None)
        {
            return SetOptions(fps, screenWidth, screenHeight, screenIndex, -1, showMouse, qualityType, screenState);
        }

        /// <summary>
        /// Keeps fps, size and screen and changes only quality; the default -1 keeps quality too
        /// and just reapplies the current options.
        /// </summary>
        public virtual bool SetQuality(int quality = -1)
        {
            return SetOptions(0, 0, 0, -1, quality, ShowMouse, RTCQualityType.Default, RTCScreenState.None);
        }

        /// <summary>
        /// Zero or negative arguments mean keep the current value. Quality is limited to 0 or 1
        /// before it is stored. A requested size goes through GetSuitSize for the quality type, the
        /// screen selection is refreshed, and the options are pushed to the native side; if that
        /// push fails, NeedUpdateOptions makes HandleIceConnectionState retry once ICE completes in
        /// screen-share mode.
        /// </summary>
        public virtual bool SetOptions(int fps = 0, int screenWidth = 0, int screenHeight = 0, int screenIndex = -1, int quality = -1, bool showMouse = true, RTCQualityType qualityType = RTCQualityType.Default, RTCScreenState screenState = RTCScreenState.None)
        {
            if (fps > 0)
            {
                Fps = fps;
            }
            if (Fps > 60)
            {
                Fps = 60;
            }
            if (screenIndex < 0)
            {
                screenIndex = ScreenIndex;
            }
            if (quality >= 0)
            {
                if (quality > 1)
                {
                    quality = 1;
                }
                mQuality = (RTCQuality)quality;
            }

            CGSize size;
            // Both dimensions are needed; if either is 0 or less, the current ScreenWidth and
            // ScreenHeight are kept.
            if (screenWidth <= 0 || screenHeight <= 0)
            {
                size = new CGSize(ScreenWidth, ScreenHeight);
            }
            else
            {
                size = GetSuitSize(qualityType, screenWidth, screenHeight);
            }
            ShowMouse = showMouse;
            // Always refreshes the shared screen list before applying the new selection.
            SetCurrentScreen(screenIndex, (int)size.Width, (int)size.Height, true);

            bool blnRet = false;
            // In local-process capture, with ICE up and a native library older than the version
            // shown, the native call is skipped and success is reported.
            if (CaptureMode == RTCCaptureMode.LocalProcessReceive && HasICEConnected && MyRTC.DllVersion < new Version("1.0.0.0"))
            {
                blnRet = true;
            }
            else
            {
                blnRet = CallRtcApiWithLocker(RTCInterfaceType.SetOptions, screenState);
                if (!blnRet)
                {
                    NeedUpdateOptions = true;
                }
            }
            return blnRet;
        }

        /// <summary>
        /// Fits w×h into the box of the chosen preset while keeping the aspect ratio, never
        /// enlarging an image that fits inside it. For P1080 and 2560×1600 the box is 1920×1080;
        /// 1.6 is below 1.78, so the height becomes 1080 and the width 1.6×1080 = 1728. A 1280×720
        /// source stays unchanged under P1080. Any exception is logged, and the sizes computed so
        /// far, 0 for the rest, are returned.
        /// </summary>
        public static CGSize GetSuitSize(RTCQualityType type, int w, int h)
        {
            int newWidth = 0;
            int newHeight = 0;
            try
            {
                var defWidth = 0;
                var defHeight = 0;
                switch (type)
                {
                    case RTCQualityType.P720:
                        defWidth = 1280;
                        defHeight = 720;
                        break;
                    case RTCQualityType.P1080:
                        defWidth = 1920;
                        defHeight = 1080;
                        break;
                    case RTCQualityType.P2K:
                        defWidth = 2560;
                        defHeight = 1440;
                        break;
                    case RTCQualityType.P4K:
                        defWidth = 3840;
                        defHeight = 2160;
                        break;
                    case RTCQualityType.P8K:
                        defWidth = 7680;
                        defHeight = 4320;
                        break;
                    case RTCQualityType.Default:
                    default:
                        defWidth = w;
                        defHeight = h;
                        break;
                }

                // For portrait input and a type whose value is above zero the box is turned
                // upright, so P720 becomes 720×1280 and 1080×2340 comes out as 591×1280.
                if (w < h && type > 0)
                {
                    var def = defWidth;
                    defWidth = defHeight;
                    defHeight = def;
                }

                // The source is kept only when it is strictly smaller than the box in both
                // directions.
                if (defWidth > w && defHeight > h)
                {
                    newWidth = w;
                    newHeight = h;
                }
                else if ((double)w / h > (double)defWidth / defHeight)
                {
                    newWidth = defWidth;
                    newHeight = Convert.ToInt32((double)h / w * newWidth);
                }
                else
                {
                    newHeight = defHeight;
                    newWidth = Convert.ToInt32((double)w / h * newHeight);
                }
            }
            catch (Exception ex)
            {
                MyLog.Log(ex.StackTrace);
            }
            return new CGSize(newWidth, newHeight);
        }

        #region Screens
        /// <summary>
        /// Static state shared by every instance: frames mapped to screen numbers, the sorted frame
        /// list, the RTCScreen list, and the list last passed to SetScreens; only SetScreens takes
        /// mLockerScreen.
        /// </summary>
        protected static Dictionary<CGRect, int> mDictScreenID = new Dictionary<CGRect, int>();
        protected static List<CGRect> mListScreen = new List<CGRect>();
        protected static List<RTCScreen> mListScreenRTC = new List<RTCScreen>();
        protected static List<RTCScreen> mListScreenRTCFromSocket = new List<RTCScreen>();
        protected static object mLockerScreen = new object();

        /// <summary>
        /// NSScreen is read on the main thread, so from any other thread this re-runs itself there
        /// through InvokeOnMainThread and returns that result. It rebuilds mDictScreenID and
        /// mListScreenRTC from scratch, gives each RTCScreen a DisplayIndex in RTCScreenSort order,
        /// and returns the frames sorted by X and then Y.
        /// </summary>
        public static List<CGRect> GetScreens()
        {
            List<CGRect> list = new List<CGRect>();
            if (!NSThread.IsMain)
            {
                NSBundle.MainBundle.InvokeOnMainThread(() =>
                {
                    list = RTCClient.GetScreens();
                });
                return list;
            }
            mDictScreenID.Clear();
            List<RTCScreen> lstsc = new List<RTCScreen>();
            int collIndex = 0;
            foreach (NSScreen screen in NSScreen.Screens)
            {
                // The NSScreenNumber from the screen's device description becomes the screen's ID
                // and name.
                int no = ((NSNumber)screen.DeviceDescription["NSScreenNumber"]).Int32Value;
                MyLog.WriteLine(string.Format("NSScreenNumber:{0}, Frame:{1}", no, screen.Frame.ToString()));

                var bound = screen.Frame;
                // A frame is skipped only when both its width and height are zero.
                if ((bound.Width != 0) || (bound.Height != 0))
                {
                    list.Add(screen.Frame);
                    RTCScreen s = new RTCScreen()
                    {
                        ID = no,
                        CollectionIndex = collIndex,
                        Name = no.ToString(),
                        Bound = screen.Frame,
                        IsMain = screen == NSScreen.MainScreen
                    };
                    lstsc.Add(s);
                    collIndex++;

                    // Two screens with identical frames share one key, so the later screen's
                    // number wins.
                    mDictScreenID[screen.Frame] = no;
                }
            }
            lstsc.Sort(new RTCScreenSort());
            // Assigned before the DisplayIndex loop; the loop edits the same objects, so the
            // stored list sees the new indexes.
            mListScreenRTC = lstsc;

            //重置每个屏幕的序号，以便与跨屏左右或上下的方式将屏幕展示在RemoteView上对应
            collIndex = 0;
            foreach (RTCScreen s in lstsc)
            {
                s.DisplayIndex = collIndex;
                collIndex++;
            }
            list.Sort(new ScreenRectComparer());
            return list;
        }

        /// <summary>
        /// Returns the cached sorted frames, rebuilding them on request or when empty. If no
        /// screens are found a 1920×1080 frame at the origin is added, so callers can always index
        /// entry 0.
        /// </summary>
        public static List<CGRect> GetScreensBySort(bool blnRefresh = false)
        {
            if (blnRefresh || mListScreen.Count == 0)
            {
                mListScreen = GetScreens();
            }
            if (mListScreen.Count == 0)
            {
                MyLog.WriteLine("屏幕数量为0，添加1920*1080屏幕");
                mListScreen.Add(new CGRect(0, 0, 1920.0f, 1080.0f));
            }
            return mListScreen;
        }

        /// <summary>
        /// Clamps the index into range, so it expects a non-empty list such as the one
        /// GetScreensBySort guarantees.
        /// </summary>
        public static CGRect GetScreenRectByIndex(int index)
        {
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= mListScreen.Count)
            {
                index = mListScreen.Count - 1;
            }
            return mListScreen[index];
        }

        /// <summary>
        /// Refreshes the frame list on request or when empty, sorting it again, and returns the
        /// RTCScreen list rebuilt alongside it.
        /// </summary>
        public static List<RTCScreen> GetScreensRTC(bool blnRefresh = false)
        {
            if (blnRefresh || mListScreen.Count == 0)
            {
                var lst = GetScreens();
                lst.Sort(new ScreenRectComparer());
                mListScreen = lst;
            }
            return mListScreenRTC;
        }

        /// <summary>
        /// A non-negative displayIndex picks by position in mListScreenRTC; a negative one picks
        /// the first screen flagged IsMain. Returns null when neither matches.
        /// </summary>
        public static RTCScreen GetMainScreen(int displayIndex = -1)
        {
            RTCScreen mainScreen = null;
            for (int i = 0; i < mListScreenRTC.Count; i++)
            {
                RTCScreen s = mListScreenRTC[i];
                if (i == displayIndex || (s.IsMain && displayIndex < 0))
                {
                    mainScreen = s;
                    break;
                }
            }
            return mainScreen;
        }

        /// <summary>
        /// Replaces the shared screen lists with the given screens and reports how they differ from
        /// the previous call's list: a different count gives Refresh, the same count with different
        /// ToString text gives SizeChange, and an identical list gives None. The first call with
        /// any screens therefore returns Refresh. Failures are logged and return the state reached
        /// so far.
        /// </summary>
        public static RTCScreenState SetScreens(List<RTCScreen> listScreen)
        {
            RTCScreenState ret = RTCScreenState.None;
            try
            {
                lock (mLockerScreen)
                {
                    StringBuilder sbli = new StringBuilder();
                    StringBuilder sbnew = new StringBuilder();
                    foreach (RTCScreen s in mListScreenRTCFromSocket)
                    {
                        sbnew.AppendLine(s.ToString());
                    }

                    // The existing list objects are emptied and refilled rather than replaced, and
                    // mDictScreenID is left as it is.
                    mListScreenRTC.Clear();
                    mListScreen.Clear();
                    foreach (RTCScreen s in listScreen)
                    {
                        mListScreenRTC.Add(s);
                        mListScreen.Add(s.Bound);
                        sbli.AppendLine(s.ToString());
                    }
                    if (mListScreenRTCFromSocket.Count != listScreen.Count)
                    {
                        ret = RTCScreenState.Refresh;
                    }
                    else
                    {
                        if (sbli.ToString() != sbnew.ToString())
                        {
                            ret = RTCScreenState.SizeChange;
                        }
                    }
                    MyLog.WriteLine("SetScreens:" + sbli.ToString());
                    // Keeps the caller's list object itself, not a copy, for the next comparison.
                    mListScreenRTCFromSocket = listScreen;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex, "SetScreens");
            }
            return ret;
        }

        /// <summary>
        /// 所有屏幕的任意点（以主屏的左下角为原点）转换为RTC的屏幕坐标（以主屏的左上角为原点）
        /// </summary>
        /// <param name="posInScreen">以主屏的左下角为原点</param>
        /// <returns></returns>
        public static CGPoint PointToRTCScreen(CGPoint posInScreen)
        {
            //point转换为左上
            if (mListScreenRTC == null || mListScreenRTC.Count==0)
            {
                return posInScreen;
            }
            // The main screen is the one whose frame starts at (0,0), with the first listed screen
            // as the fallback.
            RTCScreen RTCMainScreen = mListScreenRTC[0];

            // The bounds start at 0, so their union always includes the origin.
            nfloat minLeft = 0;
            nfloat maxRight = 0;
            nfloat minTop = 0;
            nfloat maxBottom = 0;
            foreach (var s in mListScreenRTC)
            {
                if (s.Bound.Left < minLeft)
                {
                    minLeft = s.Bound.Left;
                }
                if (s.Bound.Right > maxRight)
                {
                    maxRight = s.Bound.Right;
                }
                if (s.Bound.Top < minTop)
                {
                    minTop = s.Bound.Top;
                }
                if (s.Bound.Bottom > maxBottom)
                {
                    maxBottom = s.Bound.Bottom;
                }
                if (s.Bound.X == 0 && s.Bound.Y == 0)
                {
                    RTCMainScreen = s;
                }
            }
            // Mirrors Y across the union's height and shifts it so the main screen's top edge is
            // 0. One 1920×1080 screen gives y' = 1080 - y, so y = 1000 becomes 80. With a second
            // screen stacked above at Y 1080 the union is 2160 high and the shift is -1080, so y =
            // 1500 on the upper screen becomes -420, above the main screen.
            nfloat screenHeight = maxBottom - minTop;
            return new CGPoint(posInScreen.X, screenHeight - (posInScreen.Y - minTop) + (RTCMainScreen.Bound.Bottom - maxBottom));
        }
        #endregion
        #endregion

        #region 上行操作
        /// <summary>
        /// 设置应答Sdp
        /// </summary>
        /// <param name="answerSdp"></param>
        public void SetAnswerSdp(string answerSdp)
        {
            // Accepted once per session and only when non-empty. A stored answer that differs
            // blocks it, while one equal to the stored value passes; StopRTC clears the flag.
            if (mHaveSetAnswerSdp || string.IsNullOrEmpty(answerSdp))
            {
                return;
            }
            if (!string.IsNullOrEmpty(mAnswerSdp) && mAnswerSdp != answerSdp)
            {
                return;
            }
            mAnswerSdp = answerSdp;
            mHaveSetAnswerSdp = true;
            MyRTC.SetRemoteSdp(PeerName, RTCSdpType.AnswerSdp, mAnswerSdp);
        }

        /// <summary>
        /// 设置远Sdp
        /// </summary>
        /// <param name="remoteSdp"></param>
        public void SetRemoteSdp(string remoteSdp)
        {
            // Same one-shot rules as SetAnswerSdp; the MqttWaitingSdp step is set before the offer
            // goes to the native side, so WaitOne on it returns.
            if (mHaveSetRemoteSdp || string.IsNullOrEmpty(remoteSdp))
            {
                return;
            }
            if (!string.IsNullOrEmpty(mRemoteSdp) && mRemoteSdp != remoteSdp)
            {
                return;
            }
            mHaveSetRemoteSdp = true;
            mRemoteSdp = remoteSdp;
            Set(RTCStep.MqttWaitingSdp);
            MyRTC.SetRemoteSdp(PeerName, RTCSdpType.OfferSdp, mRemoteSdp);
        }

        /// <summary>
        /// 设置添加远程Ice
        /// </summary>
        /// <param name="ice"></param>
        public void SetRemoteIce(string ice)
        {
            // Skips empty strings, repeats of earlier remote candidates and anything that does not
            // parse as JSON; an accepted candidate is recorded in RemoteIceList, signals
            // MqttWaitingICE and is passed to the native side.
            if (string.IsNullOrEmpty(ice))
                return;
            if (mRemoteIceList.Contains(ice))
                return;
            if (GarroVik.JsonParser.ParseJson(ice) == null)
            {
                return;
            }
            RemoteIce = ice;
            Set(RTCStep.MqttWaitingICE);
            MyRTC.AddIceCandidate(PeerName, RemoteIce);
        }
        #endregion

        #region 控制RTC相关
        /// <summary>
        /// 暂停RTC
        /// </summary>
        /// <returns></returns>
        public bool PauseRTC()
        {
            // All pause and resume methods return false until StartRTC has succeeded. This one
            // records mIsPause before the native call, whatever its result; the arguments are the
            // control type, true to pause, and whether local capture is meant.
            if (!IsStarted) return false;
            mIsPause = true;
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.All, true, false);
        }

        /// <summary>
        /// 恢复RTC运行
        /// </summary>
        /// <returns></returns>
        public bool ResumeRTC()
        {
            // Clears mIsPause before the native call, whatever its result.
            if (!IsStarted) return false;
            mIsPause = false;
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.All, false, false);
        }

        /// <summary>
        /// 暂停视频传输
        /// </summary>
        /// <returns></returns>
        public bool PauseVideo()
        {
            if (!IsStarted) return false;
            // Pauses only the video stream; IsPauseVideo changes later, when a live-state notice
            // reports it.
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Video, true, false);
        }

        /// <summary>
        /// 恢复视频传输
        /// </summary>
        /// <returns></returns>
        public bool ResumeVideo()
        {
            if (!IsStarted) return false;
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Video, false, false);
        }

        /// <summary>
        /// 暂停音频传输
        /// </summary>
        /// <returns></returns>
        public bool PauseAudio()
        {
            if (!IsStarted) return false;
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Audio, true, false);
        }


        /// <summary>
        /// 恢复音频传输
        /// </summary>
        /// <returns></returns>
        public bool ResumeAudio()
        {
            if (!IsStarted) return false;
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Audio, false, false);
        }

        /// <summary>
        /// 暂停录制Mac声音
        /// </summary>
        /// <returns></returns>
        public bool PauseMicrophone()
        {
            if (!IsStarted) return false;
            // The trailing true selects local capture, which the microphone and local-video
            // methods use.
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Audio, true, true);
        }


        /// <summary>
        /// 恢复录制Mac声音
        /// </summary>
        /// <returns></returns>
        public bool ResumeMicrophone()
        {
            if (!IsStarted) return false;
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Audio, false, true);
        }

        /// <summary>
        /// 暂停录制Mac视频
        /// </summary>
        /// <returns></returns>
        public bool PauseVideoLocal()
        {
            if (!IsStarted) return false;
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Video, true, true);
        }

        /// <summary>
        /// 恢复录制Mac视频
        /// </summary>
        /// <returns></returns>
        public bool ResumeVideoLocal()
        {
            if (!IsStarted) return false;
            return CallRtcApiWithLocker(RTCInterfaceType.LiveControl, RTCControlType.Video, false, true);
        }

        /// <summary>
        /// Builds the nested configuration that StartRTC serialises and that SetOptions sends
        /// through SetLivingState. With isSetShareState true only ModeType, VideoSourceConfig and
        /// ScreenContentConfig are produced. ModeType comes from mMode, while the mode argument
        /// only picks the video SourceType, 1 for Camera and 0 otherwise; StartRTC sets mMode to
        /// mode first, so both agree there.
        /// </summary>
        public Dictionary<object, object> CreateRtcJson(RTCMode mode, bool isCreateOfferSdp = true, bool isSetShareState = false, RTCScreenState screenState = RTCScreenState.None)
        {
            Dictionary<object, object> dictJson = new Dictionary<object, object>();
            dictJson.Add("ModeType", (int)mMode);

            Dictionary<object, object> dictParam = new Dictionary<object, object>();
            dictParam.Add("ScreenWidth", ScreenWidth);
            dictParam.Add("ScreenHeight", ScreenHeight);
            dictParam.Add("Fps", mFps);
            dictParam.Add("Quality", (int)mQuality);

            Dictionary<object, object> dictSource = new Dictionary<object, object>();
            dictSource.Add("SourceType", (mode == RTCMode.Camera) ? 1 : 0);
            dictSource.Add("IsOpen", mIsOpenLocalVideo);
            dictSource.Add("SourceParameters", dictParam);

            dictJson.Add("VideoSourceConfig", dictSource);

            // Negative screen states are sent as 0.
            int state = (int)screenState;
            if (state < 0)
            {
                state = 0;
            }

            Dictionary<object, object> dictScreen = new Dictionary<object, object>();
            dictScreen.Add("ScreenWidth", ScreenWidth);
            dictScreen.Add("ScreenHeight", ScreenHeight);
            dictScreen.Add("Fps", mFps);
            dictScreen.Add("Quality", (int)mQuality);
            Dictionary<object, object> dictScreenContent = new Dictionary<object, object>();
            dictScreenContent.Add("OpreateType", 0);
            dictScreenContent.Add("CaptureMethod", (int)CaptureMode);
            // GetCurrentScreenID may refresh the shared screen list.
            dictScreenContent.Add("ScreeNum", GetCurrentScreenID());
            dictScreenContent.Add("IsOpen", mIsOpenLocalVideo);
            dictScreenContent.Add("IsDisplayMouse", mShowMouse);
            // The viewer sends 2, any other mode 1.
            dictScreenContent.Add("SourceType", (mMode == RTCMode.ScreenViewer) ? 2 : 1);
            dictScreenContent.Add("SourceParameters", dictScreen);
            dictScreenContent.Add("ViewerCoflState", state);
            dictJson.Add("ScreenContentConfig", dictScreenContent);
            if (!isSetShareState)
            {
                dictJson.Add("IsCreateOffer", isCreateOfferSdp);
                dictJson.Add("VideoStreamTransferMode", 1);

                Dictionary<object, object> dictInteract = new Dictionary<object, object>();
                dictInteract.Add("SourceType", (mMode == RTCMode.ScreenShare) ? 2 : 1);
                dictInteract.Add("IsOpen", true);
                dictInteract.Add("ScreenRotationDirection", (int)RemoteVideoRotateMode);
                dictInteract.Add("SourceTerminaType", (int)RemoteDeviceType);
                dictJson.Add("RemoteMethod", dictInteract);

                Dictionary<object, object> dictAudio = new Dictionary<object, object>();
                // Both audio fields send 2 when paused and 1 when open.
                dictAudio.Add("StreamingAudio4ViewerIsOpen", (mIsPauseMicrophone) ? 2 : 1);
                dictAudio.Add("ViewerRequestCloseMic", (IsPauseAudio) ? 2 : 1);
                dictAudio.Add("AudioSourceType", (int)mAudioType);
                dictJson.Add("AudioControlConfig", dictAudio);

                // The data-assistant status is on only for the two process-based capture modes.
                bool blnConfig = (CaptureMode == RTCCaptureMode.LocalProcessReceive  || CaptureMode == RTCCaptureMode.RemoteProcessCapture);
                Dictionary<object, object> dictAsyn = new Dictionary<object, object>();
                dictAsyn.Add("AsyncMode", true);
                dictAsyn.Add("MaxBufferCount", 10000);
                dictAsyn.Add("BufferTimeout", 10);
                dictAsyn.Add("MemoryKey", ShareMemoryKey);
                Dictionary<object, object> dictConfiguration = new Dictionary<object, object>();
                dictConfiguration.Add("DataBuffersSize", 1024 * 1024);
                dictConfiguration.Add("LinuxFilePath", "127.0.0.1");
                dictConfiguration.Add("LinuxSocketPort", 8888);
                Dictionary<object, object> dictCache = new Dictionary<object, object>();
                dictCache.Add("DataAssistantStatus", blnConfig);
                dictCache.Add("Platform", 1);
                dictCache.Add("UsageMode", (int)CaptureMode);
                dictCache.Add("AsyncDataParameters", dictAsyn);
                dictCache.Add("SystemConfiguration", dictConfiguration);
                dictJson.Add("MickLinkCacheConfig", dictCache);

                List<object> lstCodec = new List<object>();
                // Only VP9 and H264 add entries; any other codec name leaves the list empty. H264
                // adds two identical H264 entries followed by a red entry.
                switch (CodecName)
                {
                    case RTCCodecName.VP9:
                        Dictionary<object, object> dictCodec1 = new Dictionary<object, object>();
                        dictCodec1.Add("mimeType", "video/VP9");
                        lstCodec.Add(dictCodec1);
                        break;
                    case RTCCodecName.H264:
                        Dictionary<object, object> dictCodec3 = new Dictionary<object, object>();
                        dictCodec3.Add("mimeType", "video/H264");

                        Dictionary<object, object> dictCodec4 = new Dictionary<object, object>();
                        dictCodec4.Add("mimeType", "video/H264");

                        Dictionary<object, object> dictCodec2 = new Dictionary<object, object>();
                        dictCodec2.Add("mimeType", "video/red");
                        lstCodec.Add(dictCodec3);
                        lstCodec.Add(dictCodec4);
                        lstCodec.Add(dictCodec2);
                        break;
                }

                Dictionary<object, object> dictCodecs = new Dictionary<object, object>();
                dictCodecs.Add("name", CodecName.ToString());
                dictCodecs.Add("AudioSampling", lstCodec);
                dictCodecs.Add("QualityEvents", 2);
                Dictionary<object, object> dictCS = new Dictionary<object, object>();
                dictCS.Add("codecMode", 0);
                dictCS.Add("encoderCodecs", dictCodecs);
                dictJson.Add("codecSupport", dictCS);

                // Included only when the TURN settings have a user name; each URL becomes its own
                // entry with the same user name and password, and the presence of the named config
                // file in the application data folder switches the policy to relay only.
                if (mTurn != null && !string.IsNullOrEmpty(mTurn.UserName))
                {
                    List<object> lstIceServers = new List<object>();
                    foreach (string item in mTurn.ListUrls)
                    {
                        Dictionary<object, object> dictIceInfo = new Dictionary<object, object>();
                        dictIceInfo.Add("urls_with_credential", true);
                        dictIceInfo.Add("urls", item);
                        dictIceInfo.Add("username", mTurn.UserName);
                        dictIceInfo.Add("credential", mTurn.Password);
                        lstIceServers.Add(dictIceInfo);
                    }
                    string fileCfgGm = Path.Combine(quameVik.CoreFoundation.Folder.ApplicationDataFolder, "ThirdPartyICEServerConfiguration.config");
                    Dictionary<object, object> dictIce = new Dictionary<object, object>();
                    dictIce.Add("DataAssistantStatus", true);
                    dictIce.Add("IceSwitchStrategyMode", 0);
                    dictIce.Add("IceSupportModeStrategy", File.Exists(fileCfgGm) ? RTCIceTransportType.kRelay : RTCIceTransportType.kAll);
                    dictIce.Add("AssistantIceServers", lstIceServers);
                    dictJson.Add("ThirdPartyICEServerConfiguration", dictIce);
                }

                Dictionary<object, object> dictDataChannel = new Dictionary<object, object>();
                // The viewer sends 2 here and other modes 1.
                dictDataChannel.Add("SourceType", (mMode != RTCMode.ScreenViewer) ? 1 : 2);
                dictDataChannel.Add("RetransmitsMode", DataChannelParameter.RetransmitsMode);
                dictDataChannel.Add("MaxRetransmitTime", DataChannelParameter.MaxRetransmitTime);
                dictDataChannel.Add("MaxRetransmits", DataChannelParameter.MaxRetransmits);
                dictDataChannel.Add("DCSendLabel", DataChannelParameter.DCSendLabel);

                dictJson.Add("DCDataChannelConfiguration", dictDataChannel);
            }

            return dictJson;
        }

        /// <summary>
        /// 启用RTC
        /// </summary>
        /// <param name="mode">屏幕分享或屏幕观看</param>
        /// <param name="isCreateOfferSdp">是否创建Offer连接</param>
        /// <returns></returns>
        public bool StartRTC(RTCMode mode, bool isCreateOfferSdp = true)
        {
            // Returns true without changes if already started. Otherwise it applies the current
            // screen, resets timers, counters and the event object, builds the JSON and runs the
            // three native steps in order, stopping at the first failure and reporting it through
            // ErrorCallback. IsStarted ends up equal to the result.
            bool blnResult = false;
            try
            {
                if (IsStarted)
                {
                    blnResult = true;
                }
                else
                {
                    // Refreshes ScreenID so the JSON's screen number matches the chosen index.
                    SetCurrentScreen(ScreenIndex, ScreenWidth, ScreenHeight);

                    mStartTime = DateTimeOffset.Now;
                    mStopTime = DateTimeOffset.MinValue;
                    mReceiveTime = DateTimeOffset.MinValue;
                    mFrameReceiveTotal = 0;
                    mFrameReceivePass = 0;
                    mFrameReceiveRate = string.Empty;
                    mFrameDisplayTotal = 0;
                    mFrameDisplayPass = 0;
                    mFrameDisplayRate = string.Empty;
                    mFrameDropTotal = 0;
                    mFrameDropPass = 0;
                    mFrameDropRate = string.Empty;

                    // A GUID in "N" format is 32 hex digits without dashes.
                    if (mAutoCreateStreamingKey || string.IsNullOrEmpty(mStreamingKey))
                    {
                        mStreamingKey = Guid.NewGuid().ToString("N");
                    }

                    mEvent = new RTCEventArgs();

                    mMode = mode;

                    Folder.CheckFolder(Folder.LogFolder);

                    Dictionary<object, object> dictJson = CreateRtcJson(mode, isCreateOfferSdp);
                    string config = quameVik.CoreFoundation.MyJson.ConvertToJsonString(dictJson,true);

                    // Set before the native calls so that StartCallback, which drops messages
                    // while not started, queues callbacks that arrive during startup.
                    IsStarted = true;

                    // CeratePeerConnection receives the JSON text; each of the three calls reports
                    // its own step and error type when it returns false.
                    if (!MyRTC.CeratePeerConnection(PeerName, config))
                    {
                        OnHandleError(RTCStep.Init, RTCErrorType.InitError, "Create Peer Connection Fail");
                    }
                    else if (!MyRTC.SetMediaCallBack(PeerName))
                    {
                        OnHandleError(RTCStep.SetMediaCallback, RTCErrorType.SetMediaCallbackError, "Set Media CallBack Fail");
                    }
                    else if (!MyRTC.Start(PeerName))
                    {
                        OnHandleError(RTCStep.SetMediaCallback, RTCErrorType.StartError, "Start Fail");
                    }
                    else
                    {
                        blnResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception leaves blnResult false, which the assignment below turns into
                // IsStarted false.
                LogException(ex, "StartRTC");
            }
            IsStarted = blnResult;
            return blnResult;
        }

        /// <summary>
        /// 停止RTC
        /// </summary>
        public void StopRTC()
        {
            // When ICE is up, final statistics are fetched first: the RtcStats handle is cleared,
            // a worker asks for stats, and this thread waits up to 1 s for them before aborting
            // the worker. The finally block then resets the session whether or not the native stop
            // threw.
            try
            {
                if (IceState == RTCIceState.IceConnected || IceState == RTCIceState.IceCompleted)
                {
                    Clear(RTCStep.RtcStats);

                    // Running the request on its own thread keeps the wait bounded to about one
                    // second even if the call blocks on the instance lock.
                    Thread thd = ThreadMgr.Start(() =>
                    {
                        CallRtcApiWithLocker(RTCInterfaceType.GetRtcState);
                    });
                    // Returns true as soon as a NoticeRTCStats signal, or a video RTP entry inside
                    // it, sets the RtcStats step; the outcome is only printed.
                    var  isOK = WaitOne(RTCStep.RtcStats, 1);
                    if (isOK)
                    {
                        System.Console.WriteLine("RtcStats 已完成");
                    }
                    else
                    {
                        System.Console.WriteLine("RtcStats  失败");
                    }
                    ThreadMgr.Abort(thd);
                }
                // The native stop runs whether or not stats were fetched.
                MyRTC.Stop(PeerName);
            }
            catch (Exception ex)
            {
                Log(ex.ToString(), false);
                LogException(ex, "StopRTC");
            }
            finally
            {
                // isClear empties the frame queue, disposing each frame and counting it as
                // dropped.
                SetImage(null, true);
                mStopTime = DateTimeOffset.Now;
                IsStarted = false;
                IsPause = false;
                IsPauseVideo = false;
                IsPauseAudio = true;
                IsPauseMicrophone = true;
                IsPauseVideoLocal = false;
                IsConnected = false;
                ShowImage = false;
                LocalSdp = string.Empty;
                RemoteSdp = string.Empty;
                AnswerSdp = string.Empty;
                // Empty ICE values also clear RemoteIceList and LocalIceList.
                RemoteIce = string.Empty;
                LocalIce = string.Empty;
                IceState = RTCIceState.IceNew;
                DeviceSize = CGSize.Empty;
                // Reopens the one-shot SDP guards for the next session.
                mHaveSetRemoteSdp = false;
                mHaveSetAnswerSdp = false;
                ThreadMgr.Abort(mThreadCallback);
                mThreadCallback = null;
                // Clears pending callback messages once their worker is gone.
                MessageCallBack(string.Empty, true);
                ThreadMgr.Abort(mThreadSendData);
                mThreadSendData = null;
                // Clears pending outgoing data once the sender thread is gone.
                GetOrSetData(null, true);
                if (!string.IsNullOrEmpty(PeerName))
                {
                    // Drops every wait handle for this peer.
                    MyReset.GetOrSet(ResetType.Clear, PeerName, "", 0);
                }

                System.Console.WriteLine("队列中图片数：{0}", mDataQueue.Count);
            }
        }

        /// <summary>
        /// Returns false only when the data channel is closed; true means the bytes were queued or
        /// handed to the native side, not that they arrived. Queued data is sent in order by a
        /// single sender thread, which is started whenever none is running.
        /// </summary>
        public bool SendData(byte[] arrData, bool showInRichTextBox = true, bool sendInQueue = true)
        {
            bool blnRet = true;
            if (!this.IsOpenDataChannel)
            {
                Log("已经关闭DataChannel，无法完成数据传输!", false);
                blnRet = false;
            }
            else
            {
                if (sendInQueue)
                {
                    GetOrSetData(arrData, false);
                    if (ThreadMgr.CheckThreadIsStop(mThreadSendData))
                    {
                        mThreadSendData = ThreadMgr.Start(OnThreadSendData);
                    }
                }
                else
                {
                    MyRTC.SendData(PeerName, arrData, showInRichTextBox);
                }
            }
            return blnRet;
        }

        /// <summary>
        /// One locked entry point for the send queue: isClear empties it, a non-empty array is
        /// enqueued and returned as given, and null or empty takes the oldest pending array, or
        /// comes back unchanged when nothing is pending. Errors are printed and the input is
        /// returned.
        /// </summary>
        protected byte[] GetOrSetData(byte[] arrData, bool isClear = false)
        {
            try
            {
                lock (mSendDataLocker)
                {
                    if (isClear)
                    {
                        mQueueSendData.Clear();
                    }
                    else
                    {
                        if (arrData != null && arrData.Length > 0)
                        {
                            mQueueSendData.Enqueue(arrData);
                        }
                        else
                        {
                            if (mQueueSendData.Count > 0)
                            {
                                arrData = mQueueSendData.Dequeue();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return arrData;
        }

        /// <summary>
        /// Sends one queued array every 5 ms. The idle counter is not reset after a send, so the
        /// thread ends after 1001 empty polls in total, about 5 s of accumulated idle time;
        /// SendData starts a new one when more data arrives. An abort from StopRTC ends it quietly.
        /// </summary>
        protected void OnThreadSendData()
        {
            try
            {
                int n = 0;
                while (true)
                {
                    var arrData = GetOrSetData(null);
                    if (arrData == null || arrData.Length == 0)
                    {
                        n += 1;
                        if (n > 1000)
                        {
                            break;
                        }
                        Thread.Sleep(5);
                    }
                    else
                    {
                        MyRTC.SendData(this.PeerName, arrData, true);
                        Thread.Sleep(5);
                    }
                }
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                Common.LogException(ex, "OnThreadSendData");
            }
        }
        #endregion

        #region 一级控制相关
        public void GetScreenInfo()
        {
            CallRtcApiWithLocker(RTCInterfaceType.GetScreenInfo, -1);
        }

        /// <summary>
        /// 获取当前屏幕截图
        /// </summary>
        /// <returns></returns>
        public NSImage GetScreenshot(int screenIndex)
        {
            // Asks the native side for a screenshot, then polls every 10 ms for OnHandleScreenshot
            // to store one under the same index. The loop ends at 6000 ms, since 5990/1000 is 5,
            // which is not above 5, and 6000/1000 is 6. Null is returned on timeout, and the wait
            // runs even when the request was refused.
            CallRtcApiWithLocker(RTCInterfaceType.GetScreenInfo, screenIndex);

            NSImage img = null;
            int step = 10;
            int time = 0;
            do
            {
                Thread.Sleep(step);
                time += step;
                if (mSnapshotImageList.ContainsKey(screenIndex))
                {
                    img = mSnapshotImageList[screenIndex];
                    // Removing the entry makes each screenshot a one-time read.
                    mSnapshotImageList.Remove(screenIndex);
                    break;
                }
                if (time / 1000 > 5)
                {
                    break;
                }
            } while (true);

            return img;
        }

        public void SetDataChannelState(RTCOpenWay openWay)
        {
            // Sends the open or close request with the current retransmit time, retransmit count
            // and mode, in that order.
            CallRtcApiWithLocker(RTCInterfaceType.SetDataChannelState, openWay, DataChannelParameter.MaxRetransmitTime, DataChannelParameter.MaxRetransmits, DataChannelParameter.RetransmitsMode);
        }

        public void ResetShareMemory()
        {
            CallRtcApiWithLocker(RTCInterfaceType.ResetShareMemory);
        }

        public bool CallRtcApiWithLocker(RTCInterfaceType type, params object[] aryParams)
        {
            bool blnRet = false;
            // Locking this instance serialises the native control calls. They run only when
            // started and either ICE is connected or completed or capture is RemoteProcessCapture;
            // otherwise the request is logged and false returned. aryParams must supply, in order,
            // the types each case casts to, or the cast throws.
            lock (this)
            {
                if (((IceState == RTCIceState.IceConnected || IceState == RTCIceState.IceCompleted) || CaptureMode == RTCCaptureMode.RemoteProcessCapture) && mIsStarted)
                {
                    switch (type)
                    {
                        case RTCInterfaceType.GetRtcState:
                            blnRet = MyRTC.GetRtcState(PeerName);
                            break;
                        case RTCInterfaceType.GetScreenInfo:
                            blnRet = MyRTC.GetScreenInfo(PeerName, (int)aryParams[0]);
                            break;
                        case RTCInterfaceType.LiveControl:
                            blnRet = MyRTC.ChangeState(PeerName, mMode, (RTCControlType)aryParams[0], (bool)aryParams[1], (bool)aryParams[2]);
                            break;
                        case RTCInterfaceType.SetOptions:
                            RTCScreenState s = (RTCScreenState)aryParams[0];

                            // Only the video and screen sections are sent while live, because
                            // isSetShareState is true.
                            blnRet = MyRTC.SetLivingState(PeerName, CreateRtcJson(mMode, false, true, s));
                            return blnRet;
                        case RTCInterfaceType.SetMouseState:
                            blnRet = MyRTC.SetMouseState(PeerName, (bool)aryParams[0]);
                            break;
                        case RTCInterfaceType.GetCameraState:
                            blnRet = MyRTC.GetCameraState(PeerName, (int)aryParams[0], (bool)aryParams[1]);
                            break;
                        case RTCInterfaceType.SetDataChannelState:
                            blnRet = MyRTC.SetDataChannelState(PeerName, (RTCOpenWay)aryParams[0], (int)aryParams[1], (int)aryParams[2], (int)aryParams[3]);
                            break;
                        case RTCInterfaceType.ResetShareMemory:
                            blnRet = MyRTC.ResetShareMemory(PeerName);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    Log(string.Format("{3} | 执行的接口RTC-->{0},App模式-->{1},捕获的方式模式-->{2},状态不是连接状态,不处理这次消息", type.ToString(), this.Mode.ToString(), this.CaptureMode.ToString(), IceState.ToString()), false);
                }
            }
            return blnRet;
        }

        /// <summary>
        /// Has an empty body, so the screen-information JSON is discarded.
        /// </summary>
        public void OnHandleScreenInfo(string strJson)
        {
        }

        public void OnHandleScreenshot(int id, NSImage img)
        {
            try
            {
                // A newer screenshot for the same index replaces one that was not read yet.
                mSnapshotImageList[id] = img;
            }
            catch (Exception ex)
            {
                LogException(ex, "OnHandleScreenshot");
            }
        }

        void OnDataCallback(byte[] a)
        {
            try
            {
                // Handler exceptions are logged here so the callback worker keeps running.
                DataCallback?.Invoke(this, new RTCDataArgs() { Data = a });
            }
            catch (Exception e)
            {
                LogException(e, "OnDataCallback");
            }
        }

        /// <summary>
        /// One locked entry point for the message queue: isClear empties it, a non-null message is
        /// enqueued, and null dequeues the oldest message, or returns null when none is waiting.
        /// Because null means read, a null message can never be queued.
        /// </summary>
        object MessageCallBack(object objMsg, bool isClear = false)
        {
            object objRet = null;
            lock (mObjMessageLock)
            {
                if (isClear)
                {
                    mObjMessageList.Clear();
                    return objRet;
                }
                else
                {
                    if (objMsg == null)
                    {
                        if (mObjMessageList.Count > 0)
                        {
                            objRet = mObjMessageList.Dequeue();
                        }
                    }
                    else
                    {
                        mObjMessageList.Enqueue(objMsg);
                    }
                }
            }
            return objRet;
        }

        public void StartCallback(object objMsg)
        {
            // Messages that arrive before a successful start, or after a stop, are dropped.
            if (!IsStarted)
            {
                return;
            }
            MessageCallBack(objMsg);

            // Only one worker runs at a time; a live one picks up the new message.
            if (ThreadMgr.CheckThreadIsAlive(mThreadCallback))
            {
                return;
            }
            mThreadCallback = ThreadMgr.StartWithPara(OnThreadCallback);
        }

        /// <summary>
        /// Polls every 10 ms and never ends on its own; StopRTC aborts it. Strings go to
        /// OnHandleSignal and everything else is cast to byte[], so only those two types may be
        /// queued: any other type throws, and the empty catch then ends the loop.
        /// </summary>
        void OnThreadCallback(object a)
        {
            try
            {
                while (true)
                {
                    object objMsg = MessageCallBack(null);
                    if (objMsg == null)
                    {
                        Thread.Sleep(10);
                    }
                    else
                    {
                        if (objMsg is string)
                        {
                            OnHandleSignal((string)objMsg);
                        }
                        else
                        {
                            OnDataCallback((byte[])objMsg);
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Ignores repeats of the current state. In screen-share mode a move from IceCompleted back
        /// to IceConnected is logged and ignored, so the state never steps back that way.
        /// </summary>
        void HandleIceConnectionState(int a)
        {
            RTCIceState sTate = (RTCIceState)a;
            if (sTate == IceState)
            {
                return;
            }
            //macos 下的一些东西
            if (Mode == RTCMode.ScreenShare)
            {
                if (IceState == RTCIceState.IceCompleted && sTate == RTCIceState.IceConnected)
                {
                    Log(string.Format("当前状态：{0}，转换为连接状态：{1},忽略", IceState.ToString(), sTate.ToString()));
                    return;
                }
            }

            IceState = sTate;
            // States whose numeric value is above 4 are logged with the failure colour.
            if (((int)IceState) > 4)
            {
                Log(string.Format("接收到ICE状态,State:{0}", IceState.ToString()), false);
            }

            if (Mode == RTCMode.ScreenShare)
            {
                // Retries options that failed earlier, with every value kept and the mouse shown.
                if (IceState == RTCIceState.IceCompleted && NeedUpdateOptions)
                {
                    NeedUpdateOptions = false;
                    SetOptions(0, 0, 0, -1, -1, true);
                }
            }
            // Each accepted change raises SignalCallback with step IceState through the shared
            // event.
            OnHandleSignalByStep(RTCStep.IceState);
        }

        /// <summary>
        /// Parses a native signal and dispatches on its EventType name. Signals missing Data or
        /// EventType, or with CodeResponse int.MinValue, are logged and dropped; a non-zero
        /// CodeResponse is logged but still processed. Unknown event names fall back to None and
        /// are only logged. Exceptions are logged together with the raw signal.
        /// </summary>
        void OnHandleSignal(string a)
        {
            try
            {
                RTCSignalData sData = quameVik.CoreFoundation.MyJson.DeserializeFromJsonString<RTCSignalData>(a);
                if (sData == null || string.IsNullOrEmpty(sData.Data) || string.IsNullOrEmpty(sData.EventType) || sData.CodeResponse == int.MinValue)
                {
                    Log(string.Format("接收到的信号解析后为空，信号原始数据为：{0}", a), false);
                    return;
                }
                else
                {
                    if (sData.CodeResponse != 0)
                    {
                        Log(string.Format("接收到的信号非正常返回，信号原始数据为：{0}", a), false);
                    }
                }

                RTCCallbackType eventType = RTCCallbackType.None;
                // Enum.TryParse here is case-sensitive and also accepts numeric strings.
                if (!Enum.TryParse(sData.EventType, out eventType))
                {
                    eventType = RTCCallbackType.None;
                }
                string eventValue = sData.Data;
                switch (eventType)
                {
                    case RTCCallbackType.IceConnectionState:
                        Log(a);
                        HandleIceConnectionState(quameVik.CoreFoundation.Common.GetInteger(eventValue));
                        break;
                    case RTCCallbackType.LocalCreateOffer:
                        // Local offers, answers and candidates are stored before the step is
                        // raised, so SignalCallback handlers can read them from LocalSdp,
                        // AnswerSdp and LocalIce.
                        LocalSdp = eventValue;
                        OnHandleSignalByStep(RTCStep.SetRemoteSdp);
                        break;

                    case RTCCallbackType.LocalCreateAnswer:
                        AnswerSdp = eventValue;
                        OnHandleSignalByStep(RTCStep.SetRemoteAnswer);
                        break;

                    case RTCCallbackType.LocalCreateICE:
                        // The candidate JSON is parsed and re-serialised before it is stored, so
                        // LocalIce holds the serializer's formatting rather than the native text.
                        object objIce = quameVik.CoreFoundation.MyJson.ConvertFromJsonString(eventValue);
                        LocalIce = quameVik.CoreFoundation.MyJson.ConvertToJsonString(objIce,true);
                        OnHandleSignalByStep(RTCStep.SetRemoteIce);
                        break;

                    case RTCCallbackType.NoticeLiveState:
                        Log(a);
                        OnHandleNoticeLiveState(eventValue);
                        break;

                    case RTCCallbackType.Error:
                        Log(a, false);
                        OnHandleError(sData);
                        break;

                    case RTCCallbackType.Notice:
                        Log(a);
                        break;

                    case RTCCallbackType.NoticeRTCStats:
                        // Parsing runs before this Set, though OnHandleRTP may already have set
                        // RtcStats through SignalCallback while reading a video entry of the
                        // report.
                        OnHandleNoticeRTCStats(eventValue);
                        Set(RTCStep.RtcStats);
                        MyLog.LogFile(eventValue, "NoticeRTCStats", false);
                        break;

                    case RTCCallbackType.CameraInfo:
                        Log(eventValue);
                        break;
                    case RTCCallbackType.MideaSupportedCodec:
                        Log(eventValue);
                        break;
                    case RTCCallbackType.Message:
                    default:
                        Log(a);
                        break;
                }
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                LogException(ex, "OnHandleSignal::" + a);
            }
        }

        /// <summary>
        /// 处理RTC底层库传回的错误
        /// </summary>
        protected void OnHandleError(RTCSignalData signal)
        {
            // A response code that maps to None is ignored; any other raises ErrorCallback with
            // the signal's Data as the message.
            RTCErrorType errType = (RTCErrorType)signal.CodeResponse;
            if (errType == RTCErrorType.None)
            {
                return;
            }
            OnErrorCallback(this, new RTCEventArgs()
            {
                ErrMsg = signal.Data,
                ErrType = errType
            });
        }

        /// <summary>
        /// Each reported state that is not Unknown is applied. A pause flag is true for any state
        /// other than Start, and StateChanged fires only when a flag actually changes. A stopped
        /// data channel starts a named background thread that asks to reopen it. ConnnectionState,
        /// when known, is used instead of IceConnectionState.
        /// </summary>
        protected void OnHandleNoticeLiveState(string eventValue)
        {
            System.Console.WriteLine(eventValue);
            var retState = quameVik.CoreFoundation.MyJson.DeserializeFromJsonString<RTCNoticeLiveState>(eventValue);
            if (retState != null)
            {
                if (retState.LocalAudioState != RTCOpenState.Unknown)
                {
                    bool blnState = !(retState.LocalAudioState == RTCOpenState.Start);
                    if (IsPauseMicrophone != blnState)
                    {
                        IsPauseMicrophone = blnState;
                        Log("Microphone:" + blnState.ToString());
                        OnStateChanged(RTCStep.MicrophoneState);
                    }
                }

                if (retState.LocalVideoState != RTCOpenState.Unknown)
                {
                    bool blnState = !(retState.LocalVideoState == RTCOpenState.Start);
                    if (IsPauseVideoLocal != blnState)
                    {
                        IsPauseVideoLocal = blnState;
                        Log("VideoLocal:" + blnState.ToString());
                        OnStateChanged(RTCStep.VideoStateLocal);
                    }
                }

                if (retState.RemoteAudioState != RTCOpenState.Unknown)
                {
                    bool blnState = !(retState.RemoteAudioState == RTCOpenState.Start);
                    if (IsPauseAudio != blnState)
                    {
                        IsPauseAudio = blnState;
                        Log("Audio:" + blnState.ToString());
                        OnStateChanged(RTCStep.AudioState);
                    }
                }

                if (retState.RemoteVideoState != RTCOpenState.Unknown)
                {
                    bool blnState = !(retState.RemoteVideoState == RTCOpenState.Start);
                    if (IsPauseVideo != blnState)
                    {
                        IsPauseVideo = blnState;
                        Log("Video:" + blnState.ToString());
                        OnStateChanged(RTCStep.VideoState);
                    }
                }

                if (retState.DataChannelState != RTCOpenState.Unknown)
                {
                    if (retState.DataChannelState == RTCOpenState.Stop)
                    {
                        string thdName = PeerName + "_DataChannelStop";
                        // The thread name is per peer, so repeated Stop notices do not stack
                        // reopen attempts while one is still running.
                        if (ThreadMgr.CheckThreadIsStop(thdName))
                        {
                            ThreadMgr.Start(() =>
                            {
                                SetDataChannelState(RTCOpenWay.Open);
                            }, thdName);
                        }
                    }
                    if (DataChannelParameter.State != retState.DataChannelState)
                    {
                        DataChannelParameter.State = retState.DataChannelState;
                        IsOpenDataChannel = (retState.DataChannelState == RTCOpenState.Start);
                        Log("DataChannelState:" + retState.DataChannelState.ToString());
                        OnStateChanged(RTCStep.DataChannelStats);
                    }
                }

                if (retState.ConnnectionState != RTCIceState.Unknown)
                {
                    HandleIceConnectionState((int)retState.ConnnectionState);
                }
                else
                {
                    if (retState.IceConnectionState != RTCIceState.Unknown)
                    {
                        HandleIceConnectionState((int)retState.IceConnectionState);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a stats report that is either a list or an object wrapping the list under "data".
        /// RTP entries for this side's direction feed OnHandleRTP; candidates accumulate in the
        /// instance dictionaries across reports, while candidate pairs and codecs are kept for this
        /// report only. The transport's selected pair then fixes the current candidates and their
        /// types, and first-minute snapshots are taken once 60 seconds of timestamp have passed
        /// since the first video stats. Anything malformed is logged.
        /// </summary>
        protected void OnHandleNoticeRTCStats(string eventValue)
        {
            try
            {
                RTCTransport transport = null;
                object objRTCStats = MyJson.ConvertFromJsonString(eventValue);
                if ((objRTCStats is Dictionary<object, object>))
                {
                    var dict = objRTCStats as Dictionary<object, object>;
                    if (dict.ContainsKey("data"))
                    {
                        objRTCStats = MyJson.ConvertFromJsonString(dict["data"]);
                    }
                }
                Dictionary<string, RTCCandidatePair> dictCandidatePair = new Dictionary<string, RTCCandidatePair>();
                Dictionary<string, RTCCodec> dict2Codec = new Dictionary<string, RTCCodec>();
                // A payload that is not a list of objects throws here and ends in the catch below.
                foreach (Dictionary<object, object> dictItem in (IList<object>)objRTCStats)
                {
                    switch (dictItem["type"].ToString())
                    {
                        case "outbound-rtp":
                            if (IsSource)
                            {
                                OnHandleRTP(dictItem);
                            }
                            break;

                        case "inbound-rtp":
                            if (!IsSource)
                            {
                                OnHandleRTP(dictItem);
                            }
                            break;

                        case "transport":
                            transport = MyJson.DeserializeFromObject<RTCTransport>(dictItem);
                            break;

                        case "candidate-pair":
                            RTCCandidatePair can = MyJson.DeserializeFromObject<RTCCandidatePair>(dictItem);
                            // Pairs are keyed by id, so a later pair with the same id in one
                            // report replaces the earlier one.
                            dictCandidatePair[can.id] = can;
                            break;

                        case "remote-candidate":
                            RTCCandidate canRemote = MyJson.DeserializeFromObject<RTCCandidate>(dictItem);
                            RemoteCandidateDict[canRemote.id] = canRemote;
                            break;

                        case "local-candidate":
                            RTCCandidate canLocal = MyJson.DeserializeFromObject<RTCCandidate>(dictItem);
                            LocalCandidateDict[canLocal.id] = canLocal;
                            break;

                        case "codec":
                            RTCCodec codec = MyJson.DeserializeFromObject<RTCCodec>(dictItem);
                            dict2Codec[codec.id] = codec;
                            break;

                        default:
                            break;
                    }
                }
                if (transport != null)
                {
                    Transport = transport;
                    if (FirstMinuteTransport == null)
                    {
                        // Taken once: the first transport whose timestamp is at least 60,000,000
                        // past FirstRtpVideoTime.
                        if (((transport.timestamp - FirstRtpVideoTime) / 1000000) >= 60)
                        {
                            FirstMinuteTransport = transport;
                        }
                    }
                    if (dictCandidatePair.ContainsKey(transport.selectedCandidatePairId))
                    {
                        RTCCandidatePair can = dictCandidatePair[transport.selectedCandidatePairId];
                        CandidatePair = can;

                        // The current candidates change only when both ends of the selected pair
                        // appear in the dictionaries.
                        if (LocalCandidateDict.ContainsKey(can.localCandidateId) && RemoteCandidateDict.ContainsKey(can.remoteCandidateId))
                        {
                            LocalCandidate = LocalCandidateDict[can.localCandidateId];
                            RemoteCandidate = RemoteCandidateDict[can.remoteCandidateId];
                            LocalCandidateType = LocalCandidate.candidateType;
                            RemoteCandidateType = RemoteCandidate.candidateType;
                        }

                        if (FirstMinuteCandidatePair == null)
                        {
                            if (((can.timestamp - FirstRtpVideoTime) / 1000000) >= 60)
                            {
                                FirstMinuteCandidatePair = can;
                            }
                        }
                    }
                }
                // RtpVideo and RtpAudio were updated by this report's RTP entries in the loop
                // above when it had them, so their codec ids are matched against this report's
                // codecs.
                if (RtpVideo != null && dict2Codec.ContainsKey(RtpVideo.codecId))
                {
                    CodecVideo = dict2Codec[RtpVideo.codecId].CodecName;
                }

                if (RtpAudio != null && dict2Codec.ContainsKey(RtpAudio.codecId))
                {
                    CodecAudio = dict2Codec[RtpAudio.codecId].CodecName;
                }
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                LogException(ex, "OnHandleNoticeRTCStats");
            }
        }

        public RTCCandidate GetLocalCandidate()
        {
            RTCCandidate candidate = LocalCandidate;
            foreach (RTCCandidate can in LocalCandidateDict.Values)
            {
                if (can.Type == RTCCandidateType.srflx)
                {
                    candidate = can;
                    return candidate;
                }
            }
            foreach (RTCCandidate can in LocalCandidateDict.Values)
            {
                if (can.Type == RTCCandidateType.host && (!can.ip.Contains("127.0.0.1")))
                {
                    candidate = can;
                    break;
                }
            }
            return candidate;
        }

        /// <summary>
        /// Returns the first srflx remote candidate, or the selected remote candidate when there is
        /// none.
        /// </summary>
        public RTCCandidate GetRemoteCandidate()
        {
            RTCCandidate candidate = RemoteCandidate;
            foreach (RTCCandidate can in RemoteCandidateDict.Values)
            {
                if (can.Type == RTCCandidateType.srflx)
                {
                    candidate = can;
                    break;
                }
            }
            return candidate;
        }

        /// <summary>
        /// Turns one RTP stats entry into RtpVideo or RtpAudio. The first video entry only records
        /// FirstRtpVideoTime and leaves Fps at its default. Later, the sending side takes
        /// framesPerSecond from the entry, while the viewer divides new frames by whole elapsed
        /// seconds: 50 frames over 2,000,000 timestamp units gives 25, and a gap under 1,000,000
        /// gives no value. Each video entry raises SignalCallback with step RtcStats, which also
        /// sets that step's handle.
        /// </summary>
        protected RTCRtpVideo OnHandleRTP(Dictionary<object, object> dictItem)
        {
            RTCRtpVideo rtp = MyJson.DeserializeFromObject<RTCRtpVideo>(dictItem);
            if (rtp != null)
            {
                RTCEventArgs e = new RTCEventArgs();
                e.Step = RTCStep.RtcStats;
                if (rtp.IsVideo)
                {
                    if (RtpVideo == null)
                    {
                        FirstRtpVideoTime = rtp.timestamp;
                    }
                    else
                    {
                        if (IsSource)
                        {
                            e.Fps = rtp.framesPerSecond;
                        }
                        else
                        {
                            var sec = (rtp.timestamp - RtpVideo.timestamp) / 1000000;
                            var newFrames = (rtp.framesReceived - RtpVideo.framesReceived);
                            if (sec > 0)
                            {
                                e.Fps = newFrames / sec;
                                Log($"Value:{e.Fps}----{newFrames}/{sec}", true, false);
                            }
                        }
                        if (FirstMinuteRtpVideo == null)
                        {
                            if (((rtp.timestamp - FirstRtpVideoTime) / 1000000) >= 60)
                            {
                                FirstMinuteRtpVideo = rtp;
                                // The first-minute snapshot is stamped with the size of the screen
                                // selected at that moment.
                                var rect = GetScreenRectByIndex(ScreenIndex);
                                FirstMinuteRtpVideo.ScreenWidth = (long)rect.Width;
                                FirstMinuteRtpVideo.ScreenHeight = (long)rect.Height;
                            }
                        }
                    }
                    // RtpVideoFps takes the event's Fps even when none was computed.
                    RtpVideoFps = e.Fps;
                    RtpVideo = rtp;
                    OnHandleSignalCallback(this, e);
                }
                else
                {
                    RtpAudio = rtp;
                }
            }
            return rtp;
        }

        /// <summary>
        /// A non-empty peerName that differs from PeerName is ignored, and an empty message becomes
        /// the error type's name. The shared mEvent is filled and raised, so its error fields stay
        /// set in later step signals, which change only Step.
        /// </summary>
        protected void OnHandleError(RTCStep step, RTCErrorType errType, string errMsg = "", string peerName = "")
        {
            if (!string.IsNullOrEmpty(peerName))
            {
                if (PeerName != peerName)
                {
                    return;
                }
            }
            if (string.IsNullOrEmpty(errMsg))
            {
                errMsg = errType.ToString();
            }
            LogException(errMsg, "OnHandleError");
            mEvent.Step = step;
            mEvent.ErrType = errType;
            mEvent.ErrMsg = errMsg;
            OnHandleErrorCallback(this, mEvent);
        }

        /// <summary>
        /// Reuses mEvent and changes only Step, so handlers that keep the object see later steps
        /// overwrite it.
        /// </summary>
        protected void OnHandleSignalByStep(RTCStep step)
        {
            mEvent.Step = step;
            Log("Handle:" + step.ToString());
            OnHandleSignalCallback(this, mEvent);
        }

        protected void OnStateChanged(RTCStep step)
        {
            StateChanged?.Invoke(this, new RTCEventArgs() { Step = step });
        }

        protected void OnVideoCallback(object sender, RTCEventArgs e)
        {
            VideoCallback?.Invoke(sender, e);
        }

        protected void OnErrorCallback(object sender, RTCEventArgs e)
        {
            ErrorCallback?.Invoke(sender, e);
        }

        protected void OnSignalCallback(object sender, RTCEventArgs e)
        {
            // Setting the handle before raising the event means a WaitOne on this step returns
            // even if a handler throws.
            Set(e.Step);
            SignalCallback?.Invoke(sender, e);
        }

        /// <summary>
        /// These three virtual hooks let subclasses intercept video, error and signal events; the
        /// base versions only forward them.
        /// </summary>
        protected virtual void OnHandleVideoCallback(object sender, RTCEventArgs e)
        {
            OnVideoCallback(sender, e);
        }

        protected virtual void OnHandleErrorCallback(object sender, RTCEventArgs e)
        {
            OnErrorCallback(sender, e);
        }

        protected virtual void OnHandleSignalCallback(object sender, RTCEventArgs e)
        {
            OnSignalCallback(sender, e);
        }
        #endregion

    }

    /// <summary>
    /// Orders screen frames by X and then by Y, both ascending; in AppKit coordinates Y grows
    /// upward, so frames at (0,0), (0,1080) and (1920,0) sort in that order.
    /// </summary>
    class ScreenRectComparer : Comparer<CGRect>
    {
        public override int Compare(CGRect a, CGRect b)
        {
            if (a.X < b.X)
            {
                return -1;
            }
            else if (a.X > b.X)
            {
                return 1;
            }
            else
            {
                if (a.Y < b.Y)
                {
                    return -1;
                }
                else if (a.Y > b.Y)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
