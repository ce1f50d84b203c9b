/*
 * Groups eight native callback delegates in one sequentially laid out struct, so they marshal to
 * unmanaged code together as function pointers.
 */
using SeldeVia;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using WebSocket4Net;
using SuperSocket.ClientEngine;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Sequential layout marshals fields in declared order, so moving a field changes which native
    /// slot each callback fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WorkStructs
    {
        public LibStreamDll.multimedia_callback_t remote_video_cbk;
        public LibStreamDll.datamessage_callback_t data_msg_cbk;
        public LibStreamDll.statcomplete_callback_t stat_cbk;
        public LibStreamDll.mqtt_failture_callback_t failure_cbk;
        public LibStreamDll.iceconnectionchange_callback_t icechange_cbk;
        public LibStreamDll.resolution_callback_t frame_cbk;
        public LibStreamDll.audiotrack_callback_t remote_audio_cbk;
        public LibStreamDll.full_over_callback_t over_cbk;
    }
}
