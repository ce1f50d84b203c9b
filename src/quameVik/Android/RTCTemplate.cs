/*
 * Plain data types for a real-time media layer built on AppKit and Core Graphics: screen
 * descriptors with a position comparer, event argument bags, signalling and live-state records,
 * data-channel settings, statistics records, TURN settings and an MQTT credentials provider. The
 * statistics types form one inheritance chain: RTCItemBase gives type, id and timestamp;
 * RTCRtpBase adds stream counters; RTCRtpAudio adds audio counters; RTCRtpVideo extends the audio
 * type. Most constructors set string fields to empty, so readers need no null check unless a
 * caller later assigns null. No type shares state with another, and none requires an order of
 * calls.
 */
using AppKit;
using CoreGraphics;
using MQTTnet.Client;
using System;
using System.Collections.Generic;
using System.Text;

namespace quameVik.Android
{
    public class RTCScreen
    {
        public int ID;
        public string Name;
        public int DisplayIndex;
        public int CollectionIndex;
        public CGRect Bound;
        public int Frequency;
        public int BitsPerPel;
        public int Orientation;
        public bool IsMain;
        public override string ToString()
        {
            // The output is wrapped in ### markers and fields are split by '|'. Bound is printed
            // by CGRect's own formatting; Frequency, BitsPerPel and IsMain are left out.
            return string.Format("###{0}|{1}|Bound:{2}|DisplayIndex:{3}|CollectionIndex:{4}|Orientation:{5}###"
                , ID, Name, Bound, DisplayIndex, CollectionIndex, Orientation
                );
        }
        public RTCScreen()
        {
            Name = string.Empty;
            // Name and Bound are set so a new screen prints without nulls; the numeric fields stay
            // zero and IsMain stays false.
            Bound = CGRect.Empty;
        }
    }
    public class RTCScreenSort : Comparer<RTCScreen>
    {
        /// <summary>
        /// Screens are ordered left to right by origin X, and top to bottom by origin Y when X is
        /// equal. For example, origins (0,100) and (0,0) sort as (0,0) first, and (1920,0) comes
        /// after both. Width and height are ignored, so two screens at the same origin compare as
        /// equal, and List.Sort may leave them in either order. A null argument throws when Bound
        /// is read.
        /// </summary>
        public override int Compare(RTCScreen a, RTCScreen b)
        {
            var ax = a.Bound;
            var bx = b.Bound;
            if (ax.X < bx.X)
                return -1;
            else if (ax.X > bx.X)
                return 1;
            else if (ax.Y < bx.Y)
                return -1;
            else if (ax.Y > bx.Y)
                return 1;
            return 0;
        }
    }

    public class RTCEventArgs : EventArgs
    {
        RTCStep _Step;
        MqttMethodType _MethodType;
        RTCErrorType _ErrType;
        string _ErrMsg;
        int _ImageRotate;
        NSImage _Image;
        CGImage _ImageCG;
        long _Fps;
        bool _IsRemote;
        string _Pid;
        object _SignalBody;
        /// <summary>
        /// Every property only passes through its backing field, with no checks. Image, ImageCG and
        /// SignalBody stay null until a caller sets them.
        /// </summary>
        public RTCStep Step { get => _Step; set => _Step = value; }
        public MqttMethodType MethodType { get => _MethodType; set => _MethodType = value; }
        public RTCErrorType ErrType { get => _ErrType; set => _ErrType = value; }
        public string ErrMsg { get => _ErrMsg; set => _ErrMsg = value; }
        public int ImageRotate { get => _ImageRotate; set => _ImageRotate = value; }
        public NSImage Image { get => _Image; set => _Image = value; }
        public CGImage ImageCG { get => _ImageCG; set => _ImageCG = value; }
        public long Fps { get => _Fps; set => _Fps = value; }
        public bool IsRemote { get => _IsRemote; set => _IsRemote = value; }
        public string Pid { get => _Pid; set => _Pid = value; }
        public object SignalBody { get => _SignalBody; set => _SignalBody = value; }
        public RTCEventArgs()
        {
            // Only the two strings get defaults. The enum fields keep the value of their zero
            // member, and Fps and ImageRotate start at zero.
            _ErrMsg = string.Empty;
            _Pid = string.Empty;
        }
    }
    public class RTCDataArgs : EventArgs
    {
        /// <summary>
        /// Data is null until a caller assigns it; the constructor sets nothing.
        /// </summary>
        public byte[] Data;
        public RTCDataArgs()
        {
        }
    }
    public class RTCSignalData
    {
        public int CodeResponse;
        public string EventType;
        public string Data;
        public RTCSignalData()
        {
            // int.MinValue rather than zero is the starting value, so a response code of zero that
            // was really set can be told apart from one never assigned.
            CodeResponse = int.MinValue;
            EventType = string.Empty;
            Data = string.Empty;
        }
    }

    public class RTCNoticeLiveState
    {
        public RTCIceState ConnnectionState;
        public RTCOpenState DataChannelState;
        public RTCOpenState LocalAudioState;
        public RTCOpenState LocalVideoState;
        public RTCOpenState RemoteAudioState;
        public RTCOpenState RemoteVideoState;
        public RTCIceState IceConnectionState;
        public RTCNoticeLiveState()
        {
            // Every connection, ICE, channel and media state starts as Unknown, not at the enum's
            // zero value, until a notice fills it in.
            ConnnectionState = RTCIceState.Unknown;
            DataChannelState = RTCOpenState.Unknown;
            LocalAudioState = RTCOpenState.Unknown;
            LocalVideoState = RTCOpenState.Unknown;
            RemoteAudioState = RTCOpenState.Unknown;
            RemoteVideoState = RTCOpenState.Unknown;
            IceConnectionState = RTCIceState.Unknown;
        }
    }
    public class RTCDataChannelParameter
    {
        /// <summary>
        /// State and RetransmitsMode are not set by the constructor, so they keep their zero
        /// defaults.
        /// </summary>
        public RTCOpenState State;
        public int RetransmitsMode;
        public int MaxRetransmitTime;
        public int MaxRetransmits;
        public string DCSendLabel;
        public RTCDataChannelParameter()
        {
            // Only the retransmit limits and the send label get non-zero defaults. The units of
            // MaxRetransmitTime are not fixed by this type.
            MaxRetransmitTime = 2000;
            MaxRetransmits = 2;
            DCSendLabel = "SendDataChannel";
        }
    }
    public class RTCItemBase
    {
        public string type;
        public string id;
        /// <summary>
        /// A positive timestamp_us takes precedence over the value stored through the timestamp
        /// setter.
        /// </summary>
        public long timestamp_us;
        long _Timestamp;
        public long timestamp
        {
            get
            {
                // Writing timestamp only changes the backing field. With timestamp_us at 5 and
                // timestamp set to 9, the getter still returns 5. Once timestamp_us is 0 or
                // negative, it returns 9.
                if (timestamp_us > 0)
                    return timestamp_us;
                else
                    return _Timestamp;
            }
            set { _Timestamp = value; }
        }
        public RTCItemBase()
        {
            type = string.Empty;
            id = string.Empty;
        }
    }

    public class RTCRtpBase : RTCItemBase
    {
        public long ssrc;
        public string kind;
        public string trackId;
        public string transportId;
        public string mediaType;

        public double jitter;
        public long packetsLost;
        public long packetsReceived;
        public long bytesReceived;
        public long packetsSent;
        public long bytesSent;
        public long headerBytesReceived;
        public double jitterBufferDelay;
        public long jitterBufferEmittedCount;

        public bool IsVideo
        {
            // The comparison ignores case, so "video" and "Video" both count. A null kind compares
            // as less than "VIDEO", so this returns false and does not throw.
            get => string.Compare(kind, "VIDEO", true) == 0;
        }
        public RTCRtpBase()
        {
            kind = string.Empty;
            trackId = string.Empty;
            transportId = string.Empty;
            mediaType = string.Empty;
        }
    }
    /// <summary>
    /// Only audio counters are added here. RTCRtpVideo inherits them, so one video record also
    /// carries every audio field.
    /// </summary>
    public class RTCRtpAudio : RTCRtpBase
    {
        public long packetsDiscarded;
        public long fecPacketsReceived;
        public long fecPacketsDiscarded;
        public long totalSamplesReceived;
        public long concealedSamples;
        public long silentConcealedSamples;
        public long concealmentEvents;
        public long insertedSamplesForDeceleration;
        public long removedSamplesForAcceleration;
        public long totalAudioEnergy;
        public long totalSamplesDuration;
    }
    public class RTCRtpVideo : RTCRtpAudio
    {
        public long lastPacketReceivedTimestamp;
        public long framesReceived;
        public long frameWidth;
        public long frameHeight;
        public long framesDecoded;
        public long keyFramesDecoded;
        public long framesDropped;
        public double totalDecodeTime;
        public double totalInterFrameDelay;
        public double totalSquaredInterFrameDelay;
        public string decoderImplementation;
        public long firCount;
        public long pliCount;
        public long nackCount;
        public long qpSum;
        /// <summary>
        /// ScreenWidth and ScreenHeight sit next to frameWidth and frameHeight as separate fields.
        /// Nothing in this type links their values.
        /// </summary>
        public long ScreenWidth;
        public long ScreenHeight;

        public string codecId;
        public string mediaSourceId;
        public string remoteId;
        public long retransmittedPacketsSent;
        public long headerBytesSent;
        public long retransmittedBytesSent;
        public long framesEncoded;
        public long keyFramesEncoded;
        public double totalEncodeTime;
        public long totalEncodedBytesTarget;
        public long framesPerSecond;
        public long framesSent;
        public long hugeFramesSent;
        public double totalPacketSendDelay;
        public string qualityLimitationReason;
        public string qualityLimitationDurations;
        public long qualityLimitationResolutionChanges;
        public string contentType;
        public string encoderImplementation;
        public long targetBitrate;

        /// <summary>
        /// Only the string fields are set to empty; all counters and timing sums start at zero.
        /// </summary>
        public RTCRtpVideo()
        {
            decoderImplementation = string.Empty;
            codecId = string.Empty;
            mediaSourceId = string.Empty;
            remoteId = string.Empty;
            qualityLimitationReason = string.Empty;
            qualityLimitationDurations = string.Empty;
            contentType = string.Empty;
            encoderImplementation = string.Empty;
        }
    }
    public class RTCTransport : RTCItemBase
    {
        public long bytesSent;
        public long bytesReceived;
        public long packetsSent;
        public long packetsReceived;
        public string dtlsState;
        public string selectedCandidatePairId;
        public string localCertificateId;
        public long selectedCandidatePairChanges;
        /// <summary>
        /// The counters start at zero, and only the three string fields get empty defaults.
        /// </summary>
        public RTCTransport()
        {
            dtlsState = string.Empty;
            selectedCandidatePairId = string.Empty;
            localCertificateId = string.Empty;
        }
    }
    public class RTCCandidatePair : RTCItemBase
    {
        public string transportId;
        public string localCandidateId;
        public string remoteCandidateId;
        public string state;
        public long priority;
        public bool nominated;
        public bool writable;

        public long packetsSent;
        public long packetsReceived;
        public long bytesSent;
        public long bytesReceived;
        public long requestsReceived;
        public long requestsSent;
        public long responsesReceived;
        public long responsesSent;
        public long consentRequestsSent;
        public long packetsDiscardedOnSend;
        public long bytesDiscardedOnSend;
        public double totalRoundTripTime;
        public double currentRoundTripTime;
        public long availableOutgoingBitrate;
        /// <summary>
        /// Strings start empty, counters and round-trip times start at zero, and nominated and
        /// writable start false.
        /// </summary>
        public RTCCandidatePair()
        {
            transportId = string.Empty;
            localCandidateId = string.Empty;
            remoteCandidateId = string.Empty;
            state = string.Empty;
        }
    }
    public class RTCCandidate : RTCItemBase
    {
        public string transportId;
        public bool isRemote;
        public string ip;
        public string address;
        public long port;
        public string protocol;
        public string candidateType;
        public long priority;
        /// <summary>
        /// 1.relay(TURN repeater:Data transmission via the server)
        /// 2.prflx(The mirror address is local network address):
        /// 3.srflx(mirror image server reflection address):
        /// 4.host(host address)
        /// </summary>
        public RTCCandidateType Type
        {
            get
            {
                // The parse is case-sensitive by default, so the text must match an enum member
                // name exactly. When it fails, Unknown is used. An empty candidateType, the
                // constructor default, gives Unknown. A numeric string such as "3" parses to that
                // number even if no member has it.
                var type = RTCCandidateType.Unknown;
                if (!Enum.TryParse<RTCCandidateType>(candidateType, out type))
                {
                    type = RTCCandidateType.Unknown;
                }
                return type;
            }
        }
        public RTCCandidate()
        {
            transportId = string.Empty;
            ip = string.Empty;
            address = string.Empty;
            protocol = string.Empty;
            candidateType = string.Empty;
        }
    }
    public class RTCCodec : RTCItemBase
    {
        public string mimeType;
        public string CodecName
        {
            get
            {
                // The raw mimeType is returned unless the string splits into exactly two parts and
                // the first starts with VIDEO or AUDIO, ignoring case. "video/VP8" gives "VP8".
                // "application/x" and "audio/opus/2" (three parts) come back unchanged. An empty
                // mimeType splits into one empty part and returns "". A null mimeType throws,
                // because Split is called on it.
                string codecName = mimeType;
                var arr = mimeType.Split('/');
                if (arr.Length == 2)
                {
                    // StartsWith accepts any prefix match, so a first part such as "videox" also
                    // counts as video.
                    if (arr[0].StartsWith("VIDEO", StringComparison.OrdinalIgnoreCase))
                    {
                        codecName = arr[1];
                    }
                    else if (arr[0].StartsWith("AUDIO", StringComparison.OrdinalIgnoreCase))
                    {
                        codecName = arr[1];
                    }
                }
                return codecName;
            }
        }
        /// <summary>
        /// payloadType, clockRate and channels are kept as strings, so callers must parse them
        /// before doing any arithmetic.
        /// </summary>
        public string transportId;
        public string payloadType;
        public string clockRate;
        public string sdpFmtpLine;
        public string channels;
        public RTCCodec()
        {
            mimeType = string.Empty;
            transportId = string.Empty;
            payloadType = string.Empty;
            clockRate = string.Empty;
            sdpFmtpLine = string.Empty;
            channels = string.Empty;
        }
    }
    public class RTCTurn
    {
        public string UserName;
        public string Password;
        public List<string> ListUrls;
        public RTCTurn()
        {
            UserName = string.Empty;
            Password = string.Empty;
            // ListUrls starts as an empty list rather than null, so callers can add to it or loop
            // over it at once.
            ListUrls = new List<string>();
        }
    }

    public class MqttPassword : IMqttClientCredentialsProvider
    {
        string _UserName;
        string _Password;
        public string UserName { get => _UserName; set => _UserName = value; }
        public string Password { get => _Password; set => _Password = value; }

        /// <summary>
        /// MQTTnet calls both interface methods to get credentials. Each one ignores clientOptions
        /// and returns the stored values.
        /// </summary>
        public string GetUserName(MqttClientOptions clientOptions)
        {
            return _UserName;
        }
        public byte[] GetPassword(MqttClientOptions clientOptions)
        {
            // The password is encoded again as UTF-8 on every call. If Password has been set to
            // null, GetBytes throws instead of returning an empty array.
            return Encoding.UTF8.GetBytes(_Password);
        }
        public MqttPassword()
        {
            // Both credentials start empty, so a provider that is never filled in gives an empty
            // user name and a zero-length password.
            _UserName = string.Empty;
            _Password = string.Empty;
        }
    }
}
