using System.Runtime.InteropServices;

using WebSocket4Net;
using SuperSocket.ClientEngine;
using SuperSocket.ClientEngine.Proxy;
using Newtonsoft.Json;
using Serilog;
using Serilog.Sinks.File;

namespace GarroVik
{
    /// <summary>
    /// NotConnected is 0, so a default-initialized field reads as not connected.
    /// </summary>
    public enum AirPushConnectState        
    {
        NotConnected = 0, //未连接
        Connecting, //连接中
        ReConnecting, //重连中
        Connected, //已连接
    }

#if false // second copy of AirRootState, AirStreamStatsReport, AirTcpState, AirPushState (identical), built from src/GarroVik/EnumTypes.cs (this file stays for AirPushConnectState)
    /// <summary>
    /// Unknow is -1, which keeps 0 free for a known not-rooted result. The values above 1 name the
    /// method used to obtain privilege.
    /// </summary>
    public enum AirRootState
    {
        Unknow = -1,
        NotRooted = 0,
        Rooted = 1,
        KingRoot = 2,
        Adbshell = 3,
    }

    /// <summary>
    /// Sequential layout fixes field order for marshaling. Reordering, inserting or retyping a
    /// field changes how native data lines up with these members.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct AirStreamStatsReport
    {
        public double last_packet_received_timestamp;
        public double jitter;
        public long timestamp_us;
        public ulong bytes_sent;
        public ulong bytes_received;
        public uint packets_lost;
        public uint packets_received;
        public uint frame_width;
        public uint frame_height;
        public uint frames_received;
        public uint frames_decoded;
        public uint clock_rate;
        public string codec_mimeType;
        public string kind;
        public string local_ip;
        public string local_candidateType;
        public string local_protocol;
        public string remote_ip;
        public string remote_candidateType;
        public string remote_protocol;
    }

    /// <summary>
    /// The values run from -2 to 3. Open is 1 and Closed is 3, and the negative values cover the
    /// error and not-started states.
    /// </summary>
    public enum AirTcpState
    {
        Error = -2,
        None = -1,
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3,
    }

    /// <summary>
    /// The numbering starts at 1, so a default 0 is not a valid state.
    /// </summary>
    public enum AirPushState
    {
        PreSend = 1,
        SendSuccess = 2,
        SendFailed = 3,
        RecvSuceess = 4,
        DecryptSuccess = 5,
        DecryptFail = 6,
    }
#endif
}
