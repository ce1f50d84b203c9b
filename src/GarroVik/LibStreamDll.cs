/*
 * Declares managed bindings for a native streaming library: callback signatures the library can
 * call, and P/Invoke entry points that start, adjust and dispose streaming. Every entry point and
 * callback takes a target string as its first argument. DoStreams receives topic, MQTT and RTC
 * settings as JSON strings, plus an int level and a raw pointer. The other calls act on a target
 * afterwards, and DoDispose releases it. Both directions use the Cdecl convention.
 */
using System;
using System.Runtime.InteropServices;

namespace GarroVik
{
    public class LibStreamDll
    {


        /// <summary>
        /// Each callback type is Cdecl so native code can invoke it through a plain function
        /// pointer. If an instance is handed to native code, managed code must keep a reference to
        /// it for as long as the library may call it; otherwise the garbage collector can reclaim
        /// it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        //video reslution
        public delegate void resolution_callback_t(string targetID, int width,
                           int height,int halfWidth,int halfHeight);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        //video picture
        public delegate void multimedia_callback_t(string targetID, IntPtr bmp_buffer, int width,
                                int height, int video_rotation);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void iceconnectionchange_callback_t(string targetID, int state);


        /// <summary>
        /// audio_data is passed through as a raw address. The marshaller neither copies it nor
        /// checks its size against the format values.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void audiotrack_callback_t(string target,IntPtr audio_data, int bits_per_sample,int sample_rate, int number_of_channels, int number_of_frames);

        /// <summary>
        /// The report arrives as an unmanaged pointer plus a length, not as a managed array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void statcomplete_callback_t(string targetID,IntPtr report, int length);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void trace_callback_t(string targetID,int level, string msg);


        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void mqtt_failture_callback_t(string target, int status, string msg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void datamessage_callback_t(string target, string msg);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void full_over_callback_t(string target, int overstate);



        /// <summary>
        /// The library path is relative, so whether it loads depends on the loader's search rules.
        /// SetLastError makes the marshaller capture the native error code after each call, and
        /// Marshal.GetLastWin32Error can read it.
        /// </summary>
        [DllImport("../Resources/Frameworks/libstreaming.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void DoStreams(string target, string topicJsons, string mqttJsons,
                                             string rtcJsons, int level,IntPtr ptrWorks);
        [DllImport("../Resources/Frameworks/libstreaming.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void DoDispose(string target);

        [DllImport("../Resources/Frameworks/libstreaming.dylib", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void DoStats(string target);

        /// <summary>
        /// The caller passes an unmanaged pointer, so a managed buffer must stay pinned, for
        /// example with fixed, for the whole call. length is a 64-bit C# long.
        /// </summary>
        [DllImportAttribute("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoSendDataChannel", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern unsafe void DoSendDataChannel(string target, byte* datas, long length);

        [DllImportAttribute("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoPlayChange", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void DoPlayChange(string target, int enabled);

        [DllImportAttribute("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoSetAudioPlayout", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void DoSetAudioPlayout(string target, int enabled);

        [DllImportAttribute("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoSetAudioRecording", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void DoSetAudioRecording(string target, int enabled);


        [DllImportAttribute("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoSetResolutionFrame", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void DoSetResolutionFrame(string target, int width,int height,int rate);

        [DllImportAttribute("../Resources/Frameworks/libstreaming.dylib", EntryPoint = "DoSetMicrophoneMute", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        public static extern void DoSetMicrophoneMute(string target, int muted);
    }
}
