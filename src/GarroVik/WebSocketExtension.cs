/*
 * Null-safe liveness checks: a Socket is alive while Connected, and a WebSocket4Net socket only in
 * the Open state.
 */
using System.Net.Sockets;

namespace GarroVik
{
    public static class WebSocketExtension
    {
        public static bool IsAlive(this Socket socket)
        {
            return socket != null && socket.Connected;
        }

        public static bool IsAlive(this WebSocket4Net.WebSocket ws)
        {
            return ws != null && ws.State == WebSocket4Net.WebSocketState.Open;
        }
    }
}
