/*
 * Checks with null safety whether a plain socket or a WebSocket4Net client is alive; a null
 * reference counts as not alive.
 */
using System.Net.Sockets;
using AppKit;
using Foundation;
using WebSocket4Net;

namespace GarroVik
{
    public static class WebSocketExtension
    {
        public static bool IsAlive(this Socket socket)
        {
            if (socket == null)
            {
                return false;
            }
            return socket.Connected;
        }

        public static bool IsAlive(this WebSocket ws)
        {
            if (ws == null)
            {
                return false;
            }
            // A connection that is still opening counts as alive.
            return ws.State == WebSocketState.Open || ws.State == WebSocketState.Connecting;
        }
    }
}
