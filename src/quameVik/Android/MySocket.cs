using System;
using System.Collections.Generic;
using System.Threading;
using quameVik.CoreFoundation;
using quameVik.Device;
using WebSocket4Net;

namespace quameVik.Android
{
    /// <summary>
    /// Static owner of one relay socket per unique id and of the single push socket.
    /// </summary>
    public class MySocket
    {
        //websocket池
        static object _lockSocket;
        private static Dictionary<string, skWebSocketForRS> _socketPool;
        private static skWebSocketForPush _socketPush;
        public static event EventHandler<PushEvent> PushCallback;

        /// <summary>
        /// HTTP header中origin设置
        /// </summary>
        public static string UrlOrigin => ServerAPI.Origin;

        static MySocket()
        {
            _lockSocket = new object();
            _socketPool = new Dictionary<string, skWebSocketForRS>();
        }
        /// <summary>
        /// With isRemove false this gets or creates the socket for the id, so the pool never holds
        /// two sockets under one key. With isRemove true the socket is removed and closed, and null
        /// is always returned.
        /// </summary>
        public static skWebSocketForRS Get(string uniqueId, bool isRemove = false)
        {
            skWebSocketForRS socket = null;

            lock (_lockSocket)
            {
                if (isRemove)
                {
                    // A null uniqueId only passes this check on the removal path; on the lookup
                    // path it reaches ContainsKey, which throws for a null key.
                    if (!string.IsNullOrEmpty(uniqueId) && _socketPool.ContainsKey(uniqueId))
                    {
                        socket = _socketPool[uniqueId];
                        _socketPool.Remove(uniqueId);
                    }

                    if (socket != null)
                    {
                        // Close runs inside the lock, so other Get calls wait until it returns.
                        socket.Close();
                        socket = null;
                    }
                }
                else
                {
                    if (_socketPool.ContainsKey(uniqueId))
                    {
                        socket = _socketPool[uniqueId];
                    }
                    else
                    {
                        socket = new skWebSocketForRS();
                        socket.uniqueId = uniqueId;
                        _socketPool[uniqueId] = socket;
                    }
                }
            }
            return socket;
        }
        public static void Remove(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId))
            {
                return;
            }
            MySocket.Get(uniqueId, true);
        }
        public static void Remove(skDevice dev)
        {
            if (dev == null)
            {
                return;
            }
            MySocket.Get(dev.unique_id, true);
        }

        public static void OpenSocketForRecv(skWebSocketForRS socketRecv, skDevice localDevice)
        {
            // Values go into the query string without escaping, so a token or code containing '&'
            // or '=' would split into extra parameters.
            string strUrl = $"{localDevice.forward_url.wss}?uniqueid={localDevice.unique_id}&token={localDevice.token}&task={(int)localDevice.device_type}&code={localDevice.code}";
            socketRecv.SetAsClient();
            socketRecv.Url = strUrl;
            socketRecv.Origin = MySocket.UrlOrigin;
            socketRecv.Open(false);
        }
        public static void OpenSocketForSend(skWebSocketForRS socketSend, skDevice localDevice, skDevice targetDevice, string strCode)
        {
            // The unique id and task come from the local device, while the token, URL and password
            // come from the target device.
            string strUrl = $"{targetDevice.forward_url.wss}?uniqueid={localDevice.unique_id}&token={targetDevice.token}&task={(int)localDevice.device_type}&destuniqueid={targetDevice.unique_id}&code={strCode}&password={targetDevice.cast_key}&accid={MyApp.Current.ClientID}&ver={Common.GetSoftVersionInt()}";
            socketSend.SetAsSource();
            socketSend.Url = strUrl;
            socketSend.Origin = MySocket.UrlOrigin;
            socketSend.Open(false);
        }

        /// <summary>
        /// Returns at once if a push socket exists or the worker thread named after this class is
        /// still alive, so at most one push connection is set up.
        /// </summary>
        public static void StartPush(skDevice localDevice, skDeviceType type)
        {
            if (_socketPush != null)
            {
                return;
            }
            if (ThreadMgr.CheckThreadIsAlive(nameof(Android.MySocket)))
            {
                return;
            }
            ThreadMgr.Start(() =>
            {
                _socketPush = new skWebSocketForPush();
                string url = ServerPush.GetPushUrl(type, ServerAPI.DeviceID);
                string pushKey = ServerPush.GetPushKey(type, ServerAPI.DeviceID);
                string pushToken = ServerPush.GetPushToken(pushKey);
                string strUrl = $"{url}?os={pushKey}&token={pushToken}&session={ServerAPI.Session}&uniqueid={localDevice.unique_id}&ver={Common.GetSoftVersionInt()}";
                _socketPush.AccountID = ServerAPI.UID;
                _socketPush.UserDeviceID = ServerAPI.DeviceID;
                _socketPush.Url = strUrl;
                _socketPush.Origin = MySocket.UrlOrigin;
                _socketPush.Open(false);
                // The handler is attached only after Open, so a push that arrives during opening
                // would not reach PushCallback.
                _socketPush.Callback += MySocket.OnPushCallback;
            }, "", true, ApartmentState.Unknown);
        }
        public static void StopPush()
        {
            if (_socketPush == null)
            {
                return;
            }
            // The handler is detached before Close so no event reaches listeners during shutdown.
            _socketPush.Callback -= MySocket.OnPushCallback;
            _socketPush.Close();
            _socketPush = null;
            ThreadMgr.Abort(nameof(Android.MySocket));
        }
        public static void OnPushCallback(object sender, PushEvent e)
        {
            PushCallback?.Invoke(sender, e);
        }

    }
}
