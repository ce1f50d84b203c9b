using System;
using System.Text;

namespace quameVik.Android
{
    /// <summary>
    /// How a session ended, for the statistics report: its status and, as text, the error code
    /// ("" while none is known).
    /// </summary>
    public class RTCError
    {
        public RTCStatus Status = RTCStatus.None;
        public string ErrCode = string.Empty;
    }

    /// <summary>
    /// When (UTC) each step of a session happened; a step that has not happened keeps
    /// DateTime.MinValue, which the report sends as 0.
    /// </summary>
    public class RTCTimestamps
    {
        public DateTime Start = DateTime.MinValue;
        public DateTime ShareCode = DateTime.MinValue;
        public DateTime FeatureStatus = DateTime.MinValue;
        public DateTime CheckLogin = DateTime.MinValue;
        public DateTime TurnServer2 = DateTime.MinValue;
        public DateTime StartWebRTC = DateTime.MinValue;
        public DateTime MqttMatch = DateTime.MinValue;
        public DateTime WebrtcStart = DateTime.MinValue;
        public DateTime IceConnected = DateTime.MinValue;
        public DateTime FirstImage = DateTime.MinValue;
        public DateTime End = DateTime.MinValue;

        /// <summary>
        /// One "name=time" per step, in session order, for the log.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Start={0:O} ShareCode={1:O} FeatureStatus={2:O} CheckLogin={3:O} TurnServer2={4:O} ", Start, ShareCode, FeatureStatus, CheckLogin, TurnServer2);
            sb.AppendFormat("StartWebRTC={0:O} MqttMatch={1:O} WebrtcStart={2:O} IceConnected={3:O} FirstImage={4:O} End={5:O}", StartWebRTC, MqttMatch, WebrtcStart, IceConnected, FirstImage, End);
            return sb.ToString();
        }
    }

    /// <summary>
    /// The server's "flow_fps" setting: how long (s) and how often (s) the frame rate is sampled.
    /// </summary>
    public class RTCFpsCollection
    {
        public int duration;
        public int interval;
    }

    /// <summary>
    /// The server's "webrtc_pc_config" setting: the signalling (by RTCSignalType name) preferred
    /// and used, for Cast and for remote support.
    /// </summary>
    public class RTCPrefersForPC
    {
        public string cast_prefer_signaling_type = string.Empty;
        public string cast_signaling_type = string.Empty;
        public string rs_prefer_signaling_type = string.Empty;
        public string rs_signaling_type = string.Empty;
    }
}
