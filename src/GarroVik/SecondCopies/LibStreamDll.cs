/*
 * Declares managed bindings to the native streaming library loaded from the app's Frameworks
 * folder. The delegate types describe callbacks the native side can call with a target identifier.
 * They cover frame, audio, resolution, trace, connection-state, statistics, data-message and MQTT
 * failure events. The extern functions start, control and dispose streams, each taking a target
 * string. All of them use the cdecl calling convention.
 */
namespace GarroVik
{
    using System;
    using System.Runtime.InteropServices;

    public unsafe class LibStreamDll
    {
        /// <summary>
        /// Marked cdecl so that an instance can be marshaled to a native function pointer; the
        /// managed delegate must stay reachable while native code may call it, or the garbage
        /// collector can collect it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void full_over_callback_t(string target, int overstate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void audiotrack_callback_t(string target, IntPtr audio_data, int bits_per_sample,
            int sample_rate, int number_of_channels, int number_of_frames);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void resolution_callback_t(string targetID, int width, int height, int halfWidth, int halfHeight);
        /// <summary>
        /// bmp_buffer arrives as a raw IntPtr, so reading it needs Marshal copies or unsafe code
        /// sized from the width and height arguments.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void multimedia_callback_t(string targetID, IntPtr bmp_buffer, int width, int height, int video_rotation);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void trace_callback_t(string targetID, int level, string msg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void iceconnectionchange_callback_t(string targetID, int state);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void statcomplete_callback_t(string targetID, IntPtr report, int length);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void datamessage_callback_t(string target, string msg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void mqtt_failture_callback_t(string target, int status, string msg);

        /// <summary>
        /// Takes its topic, MQTT and RTC settings as JSON text; the later Do calls and DoDispose
        /// take the same kind of target string.
        /// </summary>
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoStreams(string target, string topicJsons, string mqttJsons, string rtcJsons, int level, nint ptrWorks);
        
        /// <summary>
        /// SetLastError lets callers read the native error with Marshal.GetLastWin32Error right
        /// after the call.
        /// </summary>
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoDispose(string target);

        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoStats(string target);

        /// <summary>
        /// Takes a raw byte pointer, which is why the class is unsafe; the caller must keep the
        /// buffer pinned, e.g. with fixed, for the whole call and pass its length in bytes.
        /// </summary>
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoSendDataChannel(string target, byte* datas, long length);
        /// <summary>
        /// Flags travel as int rather than bool, so the native side receives a plain C int.
        /// </summary>
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoPlayChange(string target, int enabled);
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoSetAudioPlayout(string target, int enabled);
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoSetAudioRecording(string target, int enabled);
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoSetResolutionFrame(string target, int width, int height, int rate, int mode);
        [DllImport("../Resources/Frameworks/libstreaming.dylib", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DoSetMicrophoneMute(string target, int muted);
    }
}
