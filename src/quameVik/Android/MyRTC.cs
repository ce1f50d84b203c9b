/*
 * Bridges managed code to a native WebRTC library through P/Invoke, keeping a registry of
 * RTCClient objects keyed by a peer-name string. The static constructor builds the callback
 * delegates, initializes the library with JSON logging settings and reads its version. Callers
 * then drive each peer through connection creation, media callback registration, remote SDP and
 * ICE input, start, JSON control commands sent through one native entry point, and stop. Native
 * callbacks come back with a peer name, which is looked up in the shared dictionary under a lock.
 * Messages and data-channel bytes go to the client, and ARGB frames become CoreGraphics images
 * before reaching it.
 */
using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;
using System.Runtime.InteropServices;

namespace quameVik.Android
{
    /// <summary>
    /// 使用WebRtc的类，只负责数据的顶层传入与传出
    /// </summary>
    public class MyRTC
    { 
        #region 成员变量
        //--------------------------------------------------------
        /// <summary>
        /// 用于接收 RTC(SDP/Candidate)  消息回调的委托
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        delegate void CallbackMessage(string peer_name, string message);

        /// <summary>
        /// 用于接收带ID的图像回调的委托
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        delegate void CallbackImageWithID(string peer_name, int type, int id, IntPtr hARGBData, int sizeData, int width, int height);


        /// <summary>
        /// 用于接收视频数据回调的委托
        /// </summary> 
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        delegate void CallbackImage(string peer_name,
            IntPtr hARGBData, int sizeData, int imgWidth, int imgHeight, int rotation);

        /// <summary>
        /// 用于接收 WebRTC 返回的音频/视频数据的委托  
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        delegate void CallbackData( string peer_name, IntPtr hArgbData, int sizeData);

        /// <summary>
        /// The delegate instances live in static fields, so they stay reachable for the life of the
        /// class and the garbage collector cannot reclaim them while native code still holds their
        /// function pointers.
        /// </summary>
        static CallbackMessage callback;
        /// <summary>
        /// callbackImageIOS and callbackImage share one delegate type but point to different
        /// handlers. Only the IOS handler passes isIOS=true to SetImageDataCore, which then drops
        /// frames for ScreenViewer clients.
        /// </summary>
        static CallbackImage callbackImageIOS;
        static CallbackImage callbackImage;
        static CallbackImageWithID callbackImageWithID;
        /// <summary>
        /// 用于接收 WebRTC 返回的音频/视频数据的委托  
        /// </summary>
        static CallbackData callbackData;

        /// <summary>
        /// 截图总文件夹
        /// </summary>
        public static string ScreenshotFolder
        {
            get
            {
                return _ScreenshotFolder;
            }
        }
        /// <summary>
        /// Backing field for ScreenshotFolder. The static constructor first sets it to empty, so it
        /// stays empty if reading Folder.ScreenShotFolder throws.
        /// </summary>
        static string _ScreenshotFolder;
        /// <summary>
        /// dll的版本号
        /// </summary>
        public static Version DllVersion
        {
            // Set only in the static constructor, from the string returned by Interop.GetString.
            // It stays null if anything before or during that parse throws.
            get; private set;
        }
        /// <summary>
        /// 用CGImage直接设置图像
        /// </summary>
        public static bool UseImageCG { get; set; }
        #endregion
        #region 内存回收
        /// <summary>
        /// Guards dictClients inside both GetClient overloads, so a check-then-insert on the
        /// dictionary happens as one step.
        /// </summary>
        static object lockPeerList = new object();
        /// <summary>
        /// Holds the names whose native peer connection was created successfully. Stop calls the
        /// native stop only for names found here. A List allows duplicates, so creating the same
        /// name twice adds it twice, and each Stop removes one entry.
        /// </summary>
        static List<string> listPeerName = new List<string>();

        /// <summary>
        /// Maps a peer name to its client. The callbacks only read this map, and only GetClient and
        /// RemoveClient add or remove entries.
        /// </summary>
        static Dictionary<string, RTCClient> dictClients = new Dictionary<string, RTCClient>();
        #endregion
        #region 构造器
        /// <summary>
        /// Runs once, before the first use of MyRTC. Defaults are set outside the try, so any
        /// failure leaves ScreenshotFolder empty, UseImageCG false and DllVersion null, and the
        /// exception is only logged.
        /// </summary>
        static MyRTC()
        {
            _ScreenshotFolder = string.Empty;
            UseImageCG = false;
            try
            {
                _ScreenshotFolder = Folder.ScreenShotFolder;
                // The delegates are created before _init and before any method that hands them to
                // native code, so CeratePeerConnection and SetMediaCallBack always find them
                // non-null once this block succeeds.
                callback = new CallbackMessage(OnCallbackMessge);      //创建委托实例
                callbackImageIOS = new CallbackImage(OnCallbackImageIOS);      //创建委托实例
                callbackImage = new CallbackImage(OnCallbackImage);      //创建委托实例
                callbackImageWithID = new CallbackImageWithID(OnCallbackImageWithID);      //创建委托实例
                callbackData = new CallbackData(OnCallbackData);      //创建委托实例
                _init();
                // System.Version throws on text it cannot parse. That exception lands in the catch
                // below, which skips the next line and keeps UseImageCG false.
                DllVersion = new Version(Interop.GetString(1146));
                // Reached only when every earlier step in the try has completed without an
                // exception. It switches SetImageDataCore to passing CGImage objects straight to
                // the client.
                UseImageCG = true;
            }
            catch (Exception ex)
            {
                Common.LogException(ex);
            }
        }
        /// <summary>
        /// 日志
        /// </summary>
        /// <param name="peerName"></param>
        /// <param name="msg"></param>
        /// <param name="pushNotify"></param>
        /// <param name="inRedForeground"></param>
        /// <param name="typeName"></param>
        static void Log(string peerName, string msg, bool pushNotify = true, bool inRedForeground = false, string typeName = "")
        {
            // Prefixes the peer name once. For example, peer "p1" with msg "x" gives "p1 x", but a
            // msg that already contains "p1" is logged unchanged. An empty peerName leaves msg as
            // is.
            if (!(string.IsNullOrEmpty(peerName)) && !msg.Contains(peerName))
                msg = string.Format("{0} {1}", peerName, msg);
            // Fixed black colour. Only msg, inRedForeground and typeName vary between calls here.
            MyLog.Log(msg, "", inRedForeground, AppKit.NSColor.Black, typeName, false, null, false, -1);
        }
        /// <summary>
        /// 创建 Client 标准命名
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="targetID"></param>
        /// <param name="newName">是否新名字</param>
        /// <returns></returns>
        public static string GetPeerName(MqttDeviceType deviceType,MqttFeatureType featureType, RTCMode mode, string targetID,string clientID, bool newName=false)
        {
            // The name has the form feature-mode-target-d.device. For example, targetID "123" with
            // mode ScreenShare gives "<feature>-ScreenShare-123-d.<device>". clientID is not part
            // of the name.
            string result = string.Format("{1}-{2}-{0}-d.{3}", targetID, featureType.ToString(), mode.ToString(), deviceType.ToString());
            // Format "N" gives 32 hex digits with no hyphens, and the first 6 are appended. Each
            // call with newName=true therefore yields a fresh name such as
            // "...-d.<device>-a1b2c3", while calls without it keep returning the same key.
            if (newName)
                result = string.Format("{0}-{1}", result, Guid.NewGuid().ToString("N").Substring(0, 6));
            return result;
        }
        /// <summary>
        /// 创建 Mqtt 的通讯 Client
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="targetID"></param>
        /// <returns></returns>
        public static MqttRTCClient GetClient(MqttDeviceType deviceType,MqttFeatureType featureType,  RTCMode mode, string targetID,string clientID )
        {
            MqttRTCClient result = null;
            // The lookup and insert happen under one lock, so two threads asking for the same name
            // get the same instance.
            lock (lockPeerList)
            {
                // The key ignores clientID. Two calls that differ only in clientID return the same
                // client, which keeps the ClientID from the first call.
                string peerName = GetPeerName(deviceType,featureType ,mode, targetID,clientID);
                // The stored value is cast to MqttRTCClient. If the same name was first registered
                // as a plain RTCClient through the other overload, this cast throws
                // InvalidCastException.
                if (dictClients.ContainsKey(peerName))
                    result = (MqttRTCClient)dictClients[peerName];
                else
                {
                    // All properties are filled in before the client is published to dictClients,
                    // and the lock is still held, so no other caller sees a half-set client.
                    result = new MqttRTCClient(mode, peerName);
                    result.DeviceType = deviceType;
                    result.FeatureType = featureType;
                    result.TargetID = targetID;
                    result.ClientID = clientID;
                    dictClients[peerName] = result;
                }
            }
            return result;
        }
        /// <summary>
        /// 通过名称获取客户端
        /// </summary>
        /// <returns></returns>
        public static RTCClient GetClient(string peerName,RTCClient client=null,bool isRemove=false,bool isNewWhenNull=true)
        {
            // This one method serves as remove, lookup and get-or-create. In remove mode it
            // returns the client argument unchanged. In lookup mode it returns the stored client
            // if there is one. Otherwise, with isNewWhenNull, it stores and returns the given
            // client or a new one. Without isNewWhenNull it returns the argument, which is null by
            // default. Exceptions, such as ArgumentNullException from ContainsKey on a null name,
            // are logged, and the argument is returned.
            lock (lockPeerList)
            {
                try
                {
                    if (isRemove)
                    {
                        // The name takes precedence. The reference scan below runs only when the
                        // name is empty or not a key, for example when the client was stored under
                        // a different name.
                        if (!string.IsNullOrEmpty(peerName) && dictClients.ContainsKey(peerName))
                        {
                            dictClients.Remove(peerName);
                        }
                        else if(client!=null)
                        {
                            foreach (var item in dictClients)
                            {
                                if(item.Value==client)
                                {
                                    // Removing an entry invalidates the enumerator, so the
                                    // immediate break is required. Another MoveNext would throw
                                    // InvalidOperationException.
                                    dictClients.Remove(item.Key);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (dictClients.ContainsKey(peerName))
                        {
                            client = dictClients[peerName];
                        }
                        else
                        {
                            if (isNewWhenNull)
                            {
                                // A client supplied by the caller is registered as is. Otherwise a
                                // new RTCClient named after peerName is created and stored.
                                if (client == null)
                                    client = new RTCClient(peerName);
                                dictClients[peerName] = client;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex);
                }
                return client;
            }
        }

        public static void RemoveClient(string peerName)
        {
            // Removes by name only. If the name is not a key, nothing happens, because no client
            // reference is passed for the fallback scan.
            GetClient(peerName, isRemove: true);
        }
        public static void RemoveClient(RTCClient client)
        {
            // Passes both the name and the reference, so the reference scan can still find the
            // client if its PeerName is not its key. A null client throws NullReferenceException
            // here before GetClient is reached.
            GetClient(client.PeerName,client: client, isRemove: true);
        }
        #endregion
        #region 回调函数 
        /// <summary>
        /// 回调消息，WebRTC事件触发的信息
        /// </summary>
        static void OnCallbackMessge(string peerName, string message)
        {
            // jsonResult is only the text that gets logged. The client always receives the full
            // message.
            string jsonResult = message;
            // Messages that contain the usage_state event name are logged as just that name, which
            // keeps long payloads out of the log.
            try
            {
                //不打印完整Log
                if (message.Contains(WebRTC.EventLog.usage_state.ToString()))
                    jsonResult = WebRTC.EventLog.usage_state.ToString();
                Log(peerName, string.Format("OnCallbackMessge result={0}",  jsonResult),  true,false);
                if (!string.IsNullOrEmpty(peerName))
                {
                    // isNewWhenNull is false, so a message for an unknown or already removed peer
                    // is logged and dropped instead of creating a client.
                    RTCClient client = GetClient(peerName, isNewWhenNull: false);
                    if (client != null)
                        client.StartCallback(message);
                }
                // The finally block runs after this return and after the one in the catch, so
                // every message produces a second "finally" log line.
                return;
            }
            catch (Exception ex)
            {
                Log(peerName, string.Format("OnCallbackMessge result={0}", jsonResult), true, false);
                Common.LogException(ex);
                return;
            }
            finally
            {
                Log(peerName, string.Format("finally OnCallbackMessge result={0}", jsonResult), true,false);
            }
        }
        /// <summary>
        /// 带ID的图像回调
        /// </summary>
        static void OnCallbackImageWithID(string peerName, int type, int id, IntPtr hARGBData, int sizeData, int width, int height)
        {
            // Logs the frame parameters only. The lookup passes isNewWhenNull false, so it never
            // registers a client.
            try
            {
                Log(peerName, string.Format("8A1.OnCallbackImageWithID  type={0},id={1},sizeData={2},width={3},height={4}", type, id, sizeData, width, height));
                if (!string.IsNullOrEmpty(peerName))
                {
                    GetClient(peerName, isNewWhenNull: false);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex);
            }
        }
        /// <summary>
        /// 视频图像回调（IOS）
        /// </summary>
        static void OnCallbackImageIOS(string peerName, IntPtr hArgbData, int sizeData, int imgWidth, int imgHeight, int rotation)
        {
            try
            {
                // isIOS=true makes SetImageDataCore reject clients in ScreenViewer mode.
                SetImageDataCore(peerName, hArgbData, sizeData, imgWidth, imgHeight, rotation, true);
            }
            catch (Exception ex)
            {
                Common.LogException(ex);
            }
        }
        /// <summary>
        /// 视频图像回调
        /// </summary>
        /// <param name="peerName"></param>
        /// <param name="hArgbData"></param>
        /// <param name="sizeData"></param>
        /// <param name="imgWidth"></param>
        /// <param name="imgHeight"></param>
        /// <param name="rotation"></param>
        static void OnCallbackImage(string peerName, IntPtr hArgbData, int sizeData, int imgWidth, int imgHeight, int rotation)
        {
            try
            {
                // isIOS defaults to false here, so frames from this callback reach clients in
                // every mode that passes the other checks.
                SetImageDataCore(peerName, hArgbData, sizeData, imgWidth, imgHeight, rotation);
            }
            catch (Exception ex)
            {
                Common.LogException(ex);
            }
        }
        static void OnCallbackData(string peerName, IntPtr hArgbData, int sizeData)
        {
            // Declared outside the try so the finally block can log it. It is still empty when the
            // method returns early.
            string arrData = string.Empty;
            try
            {
                // This early return still runs the finally block, which logs an empty arrData.
                if (string.IsNullOrEmpty(peerName) || sizeData <= 0)
                    return;
                // The native bytes are copied into a managed array sized sizeData. The client
                // receives that array and never sees the native pointer.
                Byte[] bytes = new Byte[sizeData];
                Marshal.Copy(hArgbData, bytes, 0, sizeData);
                // The hex string is only used for the log lines, which are tagged with the type
                // name "rr2".
                arrData = quameVik.CoreFoundation.Common.ToHexString(bytes);

                Log(peerName, string.Format("OnCallbackData  sizeData={0}", arrData),  true,false, "rr2");
                if (!string.IsNullOrEmpty(peerName))
                {
                    RTCClient client = GetClient(peerName, isNewWhenNull: false);
                    if (client != null)
                        client.StartCallback(bytes);
                }
                return;
            }
            catch (Exception ex)
            {
                Common.LogException(ex);
                return;
            }
            finally
            {
                Log(peerName, string.Format("OnCallbackData  sizeData={0}", arrData), true, false, "rr2");
            }
        }
        /// <summary>
        /// 将图像数据设置到客户端
        /// </summary>
        /// <param name="peerName"></param>
        /// <param name="hArgbData"></param>
        /// <param name="sizeData"></param>
        /// <param name="imgWidth"></param>
        /// <param name="imgHeight"></param>
        /// <param name="rotation"></param>
        /// <param name="isIOS"></param>
        static void SetImageDataCore(string peerName, IntPtr hArgbData, int sizeData, int imgWidth, int imgHeight, int rotation, bool isIOS = false)
        {
            try
            {
                // Rejects a null pointer or a non-positive size or dimension before the pointer is
                // wrapped. The log line uses pushNotify false.
                if (hArgbData == IntPtr.Zero || sizeData <= 0 || imgWidth <= 0 || imgHeight <= 0)
                {
                    Log(peerName,string.Format("8.2.OnCallbackImage  hArgbData={0},sizeData={1},width=={2},height={3},rotation={4},isIOS={5}", hArgbData.ToString(), sizeData, imgWidth, imgHeight, rotation, isIOS), false);
                    return;
                }
                // Lookup only. A frame for a peer with no registered client is logged and dropped.
                RTCClient client = GetClient(peerName, isNewWhenNull: false);
                // Frames are also dropped until the client reports IsStarted.
                if (client == null || !client.IsStarted)
                {
                    Log(peerName,string.Format("8.2.OnCallbackImage  sizeData={0},width=={1},height={2},rotation={3},isIOS={4}", sizeData, imgWidth, imgHeight, rotation, isIOS), false);
                    return;
                }
                // Frames from the IOS callback are applied only to clients whose Mode is not
                // ScreenViewer.
                if (isIOS && client.Mode == RTCMode.ScreenViewer)
                {
                    Log(peerName,string.Format("8.2.OnCallbackImage  sizeData={0},width=={1},height={2},rotation={3},isIOS={4}, mode is invaild！this is just for ViewClient", sizeData, imgWidth, imgHeight, rotation, isIOS), false);
                    return;
                }
                // The pool releases the autoreleased Objective-C objects created for this frame
                // when the block exits, so they do not pile up across frames.
                using (new Foundation.NSAutoreleasePool())
                {
                    // The context wraps the native buffer as 8 bits per component and width*4
                    // bytes per row. A 1920x1080 frame reads 7680-byte rows and 8,294,400 bytes in
                    // total. ByteOrder32Little with NoneSkipFirst reads each pixel little-endian
                    // and ignores its first (alpha) byte, so the memory order is B,G,R,X.
                    var bitmapPixels = new CoreGraphics.CGBitmapContext(hArgbData, (nint)imgWidth, (nint)imgHeight, (nint)8, (nint)(imgWidth * 4), DeviceColorSpace, CoreGraphics.CGBitmapFlags.ByteOrder32Little | CoreGraphics.CGBitmapFlags.NoneSkipFirst);
                    // The context is disposed right after the image is taken from it. The client
                    // then works only with the CGImage, or the NSImage built from it.
                    var toSend = bitmapPixels.ToImage();
                    bitmapPixels.Dispose();
                    // When ToImage returns null, neither the image nor Rotate is updated for this
                    // frame.
                    if (toSend != null)
                    {
                        //将图片显示到RTCClient的image中
                        if (UseImageCG)
                            client.SetImage(toSend, false, rotation);
                        else
                        {
                            // The NSImage path is used only when UseImageCG is false, which
                            // happens when the static constructor did not finish. The CGImage is
                            // disposed once the NSImage has been built from it.
                            CoreGraphics.CGSize cgSize = new CoreGraphics.CGSize(imgWidth, imgHeight);
                            //这个方式慢
                            var image = new AppKit.NSImage(toSend, cgSize);
                            toSend.Dispose();
                            client.SetImage(image, rotation);
                        }
                        // Rotate is assigned only when the rotation actually changes, not on every
                        // frame.
                        if (client.Rotate != rotation)
                            client.Rotate = rotation;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with every frame parameter and is not rethrown, so no
                // managed exception propagates back to the native caller.
                Log(peerName,string.Format("8.99.Exception  hArgbData={0},sizeData={1},width=={2},height={3},rotation={4},isIOS={5},exception={6}", hArgbData.ToString(), sizeData, imgWidth, imgHeight, rotation, isIOS, ex.ToString()), true);
            }
        }
        #endregion
        #region 加载DLL
        //----------------------------------------------------------------------------
        //RTC Add      
        /// <summary>
        /// 初始化RTC   过程中不会删除任何东西
        /// </summary> 
        static Boolean _init()
        {
            bool succeed = false;
            // The webrtc log file name is "webrtc", or "<LogPrefix>-webrtc" when MyLog.LogPrefix
            // is set. The second dictionary uses "Common" the same way.
            string logPrefix = string.IsNullOrEmpty(MyLog.LogPrefix) ? "webrtc" : string.Format("{0}-webrtc", MyLog.LogPrefix);

            //logging
            Dictionary<Object, Object> dictLog = new Dictionary<Object, Object>();
            // The values are passed to the native init unchanged under the logParams key. The
            // Common settings below differ only in file name and size.
            dictLog.Add("logging", true);
            dictLog.Add("min_sev", 0);
            dictLog.Add("log_file", logPrefix);
            dictLog.Add("size", 1);
            Dictionary<Object, Object> dictLog1 = new Dictionary<Object, Object>();
            dictLog1.Add("logging", true);
            dictLog1.Add("min_sev", 0);
            dictLog1.Add("log_file", string.IsNullOrEmpty(MyLog.LogPrefix) ? "Common" : string.Format("{0}-Common", MyLog.LogPrefix));
            dictLog1.Add("size", 5);
            //
            Dictionary<Object, Object> dictParams = new Dictionary<object, object>()
            {
                {"logParams",dictLog},
                {"logCommonParams",dictLog1},
                {"useSoftEncoder",true },
                {"folder",Folder.LogFolder }
            };
            // The whole tree, including both log dictionaries and the log folder, is serialized
            // into one JSON string for the native init.
            string jsonParams = MyJson.ConvertToJsonString(dictParams, true);
            //
            Log("", string.Format("AirWebrtc_Init jsonParams={0}", jsonParams));
            succeed = AirWebrtc_Init(jsonParams);
            //再次执行
            if (!succeed)
            {
                // dictLog is the same object held under logParams, so changing it here changes the
                // re-serialized JSON. The retry uses a log_file name with a 14-digit timestamp
                // suffix, from year down to second, and happens only once.
                dictLog["log_file"] = logPrefix + "-" + DateTime.Now.ToString("yyyyMMddHHmmss");
                jsonParams = MyJson.ConvertToJsonString(dictParams, true);
                succeed = AirWebrtc_Init(jsonParams);
            }
            Log("", string.Format("AirWebrtc_Init succeed={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 创建PeerConnection
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="jsonParams"></param>
        /// <returns></returns>
        public static Boolean CeratePeerConnection(string peer_name, string jsonParams)
        {
            // The message callback is registered together with the connection. The name goes into
            // listPeerName only on success, which lets Stop reach the native stop later.
            bool succeed = false;
            Log(peer_name, string.Format("3.AirWebrtc_CeratePeerConnection jsonParams={0}", jsonParams));
            succeed = AirWebrtc_CeratePeerConnection(peer_name, callback, jsonParams);
            if (succeed)
            {
                listPeerName.Add(peer_name);
            }
            Log(peer_name, string.Format("3.AirWebrtc_CeratePeerConnection succeed={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 设置媒体的回调
        /// </summary>
        /// <param name="peer_name"></param>
        /// <returns></returns>
        public static Boolean SetMediaCallBack(string peer_name)
        {
            bool succeed = false;
            Log(peer_name, string.Format("5.AirWebrtc_SetMediaCallBack "));
            // All four media delegates are passed for this peer. They come from static fields, so
            // they remain valid after this call returns.
            succeed = AirWebrtc_SetMediaCallBack(peer_name, callbackImageIOS, callbackImage, callbackImageWithID, callbackData);
            Log(peer_name, string.Format("5.AirWebrtc_SetMediaCallBack succeed={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 接收创建offer 方的SDP 并处理
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="sdp"></param>
        /// <returns></returns>
        public static Boolean SetRemoteSdp(string peer_name, RTCSdpType typeSdp, string sdp)
        {
            bool succeed = false;
            Log(peer_name, string.Format("5.AirWebrtc_SetRemoteSdp typeSdp={0},sdp={1}", typeSdp, sdp));
            // The enum member name is sent as the SDP type text.
            succeed = AirWebrtc_RemoteSdpProcess(peer_name, typeSdp.ToString(), sdp);
            Log(peer_name, string.Format("5.AirWebrtc_SetRemoteSdp succeed={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 处理回调
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="ice"></param>
        /// <returns></returns>
        public static Boolean AddIceCandidate(string peer_name, string ice)
        {
            bool succeed = false;
            Log(peer_name, string.Format("5.AirWebrtc_AddIceCandidate candidate={0}", ice));
            // The candidate string is passed to native code unchanged. The result is only logged
            // and returned.
            succeed = AirWebrtc_AddIceCandidate(peer_name, ice);
            Log(peer_name, string.Format("5.AirWebrtc_AddIceCandidate succeed={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 建立连接 但是还没有连接上
        /// </summary>
        /// <param name="peer_name"></param>
        /// <returns></returns>
        public static Boolean Start(string peer_name)
        {
            bool succeed = false;
            Log(peer_name, string.Format("5.AirWebrtc_Start"));
            // The native start result is logged and returned unchanged.
            succeed = AirWebrtc_Start(peer_name);
            Log(peer_name, string.Format("5.AirWebrtc_Start succeed={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 断开连接
        /// </summary>
        /// <param name="peer_name"></param>
        public static void Stop(string peer_name)
        {
            Log(peer_name, string.Format("6.AirWebrtc_Stop peer_name={0}", peer_name));
            // Only names recorded by a successful CeratePeerConnection are stopped. Any other name
            // is logged as not found.
            if (listPeerName.Contains(peer_name))
            {
                // The name is removed before the thread starts, so a second Stop for the same name
                // logs "not found" instead of stopping twice.
                listPeerName.Remove(peer_name);
                //在一个线程中处理就好，避免卡顿
                ThreadMgr.Start(new System.Threading.ThreadStart(() =>
                {
                    Log(peer_name, string.Format("Stop1.peer_name={0} b4", peer_name));
                    AirWebrtc_Stop(peer_name);
                    Log(peer_name, string.Format("Stop1 ok"));
                }), "", true, System.Threading.ApartmentState.Unknown, -1);
            }
            else
            {
                Common.LogException(string.Format("{0} not found", peer_name));
            }
            Log(peer_name, string.Format("6.AirWebrtc_Stop finished："));
        }
        /// <summary>
        /// 退出RTC
        /// this method must be called before quit application can in OnFormclose event
        /// </summary>
        public static void Exit()
        {
            Log("", string.Format("6.AirWebrtc_Exit"));
            // Its return value is ignored. Callers get no indication of whether the native exit
            // succeeded.
            AirWebrtc_Exit();
            Log("", string.Format("6.AirWebrtc_Exit finished！"));
        }


        /// <summary>
        /// 释放所有相关连接
        /// </summary>
        public static void DisposeAll()
        {
            string peerName = "";

            Log(peerName, string.Format("DisposeAll start"));
            // Calls StopRTC on every registered client. The entries stay in dictClients
            // afterwards.
            foreach (var item in dictClients.Values)
            {
                item.StopRTC();
            }
            Log(peerName, string.Format("DisposeAll finished"));
        }

        #endregion
        #region 按钮事件
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="screenID"></param>
        /// <param name="fps"></param>
        /// <param name="screenWidth"></param>
        /// <param name="screenHeight"></param>
        /// <param name="quality"></param>
        /// <param name="showMouse"></param>
        /// <returns></returns>
        public static Boolean SetOptions(string peer_name, long screenID, int fps, int screenWidth, int screenHeight, RTCQuality quality, bool showMouse = true)
        {
            // Every control method wraps its payload as {"dataType":n,"data":...} and sends it
            // through AirWebrtc_LiveInterface. The numbers used are 0 options, 1 ChangeState, 2
            // screen info, 3 RTC state, 4 living state, 5 mouse, 6 camera, 7 data channel, 8 codec
            // detail and 9 shared-memory reset.
            bool succeed = true;
            //设值
            Dictionary<Object, Object> dictScreen = new Dictionary<Object, Object>();
            dictScreen.Add("width", screenWidth);
            dictScreen.Add("height", screenHeight);
            dictScreen.Add("fps", fps);
            // quality is sent as its integer enum value. Width, height and fps are nested under
            // send_config, beside cherishAnimal and screen_id.
            dictScreen.Add("quality", (int)quality);
            //
            Dictionary<Object, Object> dictData = new Dictionary<Object, Object>();
            // The showMouse flag is sent under the key cherishAnimal, the same key SetMouseState
            // uses.
            dictData.Add("cherishAnimal", showMouse);
            dictData.Add("screen_id", screenID);
            dictData.Add("send_config", dictScreen);
            //
            Dictionary<Object, Object> dictParams = new Dictionary<object, object>()
            {
                {"dataType",0},
                {"data",dictData},
            };
            string jsonParams = MyJson.ConvertToJsonString(dictParams, true);
            //
            Log(peer_name, string.Format("7.AirWebrtc_LiveInterface SetOptions JsonType jsonResult={0}", jsonParams));
            succeed = AirWebrtc_LiveInterface(peer_name, jsonParams);
            Log(peer_name, string.Format("7.AirWebrtc_LiveInterface SetOptions  result={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 改变客户端绘图状况，前端结束后停止捕获
        /// </summary>
        /// <returns></returns>
        public static Boolean SetLivingState(string peer_name, Dictionary<Object, Object> dictParams)
        {
            // The caller's dictionary becomes the data object unchanged. Its keys are not checked
            // here.
            bool succeed = true;
            //
            Dictionary<Object, Object> dictLiving = new Dictionary<Object, Object>()
            {
                {"dataType",4},
                {"data",dictParams},
            };
            string jsonParams = MyJson.ConvertToJsonString(dictLiving, true);
            //
            Log(peer_name, string.Format("17.AirWebrtc_LiveInterface SetLivingState JsonType jsonResult={0}", jsonParams));
            succeed = AirWebrtc_LiveInterface(peer_name, jsonParams);
            Log(peer_name, string.Format("17.AirWebrtc_LiveInterface SetLivingState result={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 设置鼠标状态
        /// </summary>
        /// <param name="MouseEnabled"></param>
        /// <returns></returns>
        public static Boolean SetMouseState(string peer_name, Boolean MouseEnabled)
        {
            bool succeed = true;
            Dictionary<Object, Object> dictData = new Dictionary<Object, Object>();
            // The payload carries only the cherishAnimal flag, with dataType 5.
            dictData.Add("cherishAnimal", MouseEnabled);
            //
            Dictionary<Object, Object> dictParams = new Dictionary<object, object>()
            {
                {"dataType",5},
                {"data",dictData},
            };
            string jsonParams = MyJson.ConvertToJsonString(dictParams, true);
            //
            Log(peer_name, string.Format("12.AirWebrtc_LiveInterface SetMouseState JsonType jsonResult={0}", jsonParams));
            succeed = AirWebrtc_LiveInterface(peer_name, jsonParams);
            Log(peer_name, string.Format("12.AirWebrtc_LiveInterface SetMouseState result={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 摄像头捕获
        /// </summary>
        /// <returns></returns>
        public static Boolean GetCameraState(string peer_name, int CameraIndex, Boolean CameraEnabled)
        {
            bool succeed = true;
            // Both values are sent as given. The index is not range-checked here.
            Dictionary<Object, Object> dictData = new Dictionary<Object, Object>();
            dictData.Add("cameraIndex", CameraIndex);
            dictData.Add("cameraEnabled", CameraEnabled);
            //
            Dictionary<Object, Object> dictParams = new Dictionary<object, object>()
            {
                {"dataType",6},
                {"data",dictData},
            };
            string jsonParams = MyJson.ConvertToJsonString(dictParams, true);
            //
            Log(peer_name, string.Format("19.AirWebrtc_LiveInterface GetCameraState JsonType jsonResult={0}", jsonParams));
            succeed = AirWebrtc_LiveInterface(peer_name, jsonParams);
            Log(peer_name, string.Format("19.AirWebrtc_LiveInterface GetCameraState result={0}", succeed), succeed);
            return succeed;
        }
        public static Boolean SetDataChannelState(string peer_name, RTCOpenWay openWay, int MaxRetransmitTime = 2000, int MaxRetransmits = 5, int RetransmitsMode = 0)
        {
            // The label is fixed. The retransmit limits and mode are sent as passed, with defaults
            // 2000, 5 and 0. openWay is sent as its integer enum value.
            bool succeed = true;
            Dictionary<Object, Object> dictData = new Dictionary<Object, Object>();
            dictData.Add("label", "data-channel-label");
            dictData.Add("maxRetransmitTime", MaxRetransmitTime);
            dictData.Add("maxRetransmits", MaxRetransmits);
            dictData.Add("retransmitsMode", RetransmitsMode);
            dictData.Add("openWay", (int)openWay);
            //
            Dictionary<Object, Object> dictParams = new Dictionary<object, object>()
            {
                {"dataType",7},
                {"data",dictData},
            };
            string jsonParams = MyJson.ConvertToJsonString(dictParams, true);
            //
            Log(peer_name, string.Format("SetDataChannelState dataType=7.AirWebrtc_LiveInterface SetMouseState JsonType jsonResult={0}", jsonParams));
            succeed = AirWebrtc_LiveInterface(peer_name, jsonParams);
            Log(peer_name, string.Format("SetDataChannelState dataType=7.AirWebrtc_LiveInterface SetMouseState result={0}", succeed), succeed);
            return succeed;
        }

        /// <summary>
        /// 通话状态
        /// </summary>
        /// <returns></returns>
        public static bool GetCodecDetail(string peer_name, bool isGet = true)
        {
            bool succeed = true;
            // The data object is an empty dictionary, so only dataType 8 carries meaning.
            Dictionary<Object, Object> dictData = new Dictionary<object, object>();
            Dictionary<Object, Object> dictParams = new Dictionary<Object, Object>()
            {
                { "dataType",8},
                {"data",dictData },
            };
            string jsonParams = MyJson.ConvertToJsonString(dictParams, true);
            Log(peer_name, string.Format("AirWebrtc_LiveInterface GetCodecDetail JsonType jsonResult={0}", jsonParams));
            succeed = AirWebrtc_LiveInterface(peer_name, jsonParams);
            Log(peer_name, string.Format("AirWebrtc_LiveInterface GetCodecDetail result={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 暂停或继续 视频 或 音频  
        /// 服务端独有属性，需要改变客户端视频源
        /// </summary>
        /// <returns></returns>
        public static Boolean ChangeState(string peer_name, RTCMode mode, RTCControlType controlType, bool isPause,bool isLocal=false)
        {
            bool succeed = false;

            // This local becomes the inner "types" field. The envelope's dataType is the constant
            // 1. Any combination not matched below leaves types 0 and operate Live_Starting.
            int dataType = 0; //服务单1辅助端2
            RTCControlOperate operate = RTCControlOperate.Live_Starting;
            switch (controlType)
            {
                // The mode picks the types value: ScreenShare gives 1, ScreenViewer gives 2, and
                // any other mode leaves 0.
                case RTCControlType.All:
                    operate = isPause ? RTCControlOperate.Live_Pause : RTCControlOperate.Live_Starting;
                    switch (mode)
                    {
                        case RTCMode.ScreenShare:
                            dataType = 1;
                            break;
                        case RTCMode.ScreenViewer:
                            dataType = 2;
                            break;
                        default:
                            break;
                    }
                    break;
                case RTCControlType.Video:
                    operate = isPause ? RTCControlOperate.Video_Pause : RTCControlOperate.Video_Starting;
                    // A local video change uses 3 whatever the mode. Otherwise ScreenShare gives 3
                    // and ScreenViewer gives 5. Example: Video, isPause true, isLocal false,
                    // ScreenViewer sends type Video_Pause with types 5.
                    if(isLocal)
                    {
                        dataType = 3;
                    }
                    else
                    {
                        switch (mode)
                    {
                        case RTCMode.ScreenShare:

                            dataType = 3;
                            break;
                        case RTCMode.ScreenViewer:

                            dataType = 5;
                            break;
                        default:
                            break;
                    }
                    }
                   
                    break;
                case RTCControlType.Audio:
                    operate = isPause ? RTCControlOperate.Audio_Pause : RTCControlOperate.Audio_Starting;
                    // Audio ignores the mode: a local change uses 4, and any other uses 6.
                    if (isLocal)
                    {
                        dataType = 4;
                    }
                    else
                    {

                        dataType = 6;
                    }
                    break;
            }
            //
            Dictionary<Object, Object> dictData = new Dictionary<object, object>();
            // The operate value chosen above is sent as its integer enum value under "type".
            dictData.Add("type", (int)operate);
            dictData.Add("types", dataType);
            //
            Dictionary<Object, Object> dictParams = new Dictionary<object, object>()
            {
                {"dataType",1},//状态默认是1
                {"data",dictData},
            };
            string jsonParams = MyJson.ConvertToJsonString(dictParams, true);
            //
            Log(peer_name, string.Format("AirWebrtc_LiveInterface ChangeState jsonResult={0}", jsonParams));
            succeed = AirWebrtc_LiveInterface(peer_name, jsonParams);
            Log(peer_name, string.Format("AirWebrtc_LiveInterface ChangeState result={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 获取屏幕相关参数
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="screenIndex"></param>
        /// <returns></returns>
        public static Boolean GetScreenInfo(string peer_name,int screenIndex=-1)
        {
            bool succeed = false;
            Dictionary<Object, Object> dictData = new Dictionary<Object, Object>();
            // A negative index asks with type 0 and no screenIndex key. An index of 0 or more uses
            // type 1 and includes the index, so 2 gives {"type":1,"types":0,"screenIndex":2}.
            dictData.Add("type", screenIndex <0? 0:1);
            dictData.Add("types", 0);
            if(screenIndex>=0)
                dictData.Add("screenIndex",screenIndex);
            //
            Dictionary<Object, Object> dictParams = new Dictionary<object, object>()
            {
                {"dataType",2},
                {"data",dictData},
            };
            string jsonParams = MyJson.ConvertToJsonString(dictParams, true);
            //
            Log(peer_name, string.Format("AirWebrtc_LiveInterface GetScreenInfo jsonResult={0}", jsonParams));
            succeed = AirWebrtc_LiveInterface(peer_name, jsonParams);
            Log(peer_name, string.Format("AirWebrtc_LiveInterface GetScreenInfo result={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 判断是否已经准备好了
        /// </summary>
        /// <param name="peer_name"></param>
        /// <returns></returns>
        public static Boolean GetRtcState(string peer_name)
        {
            bool succeed = false;
            // The data entry is null. The request consists of dataType 3 alone.
            Dictionary<Object, Object> dictParams = new Dictionary<Object, Object>()
            {
                { "dataType",3},
                {"data",null },
            };
            string jsonParams = MyJson.ConvertToJsonString(dictParams, true);
            Log(peer_name, string.Format("AirWebrtc_LiveInterface GetRtcState JsonType jsonResult={0}", jsonParams));
            succeed = AirWebrtc_LiveInterface(peer_name, jsonParams);
            Log(peer_name, string.Format("AirWebrtc_LiveInterface GetRtcState result={0}", succeed), succeed);
            return succeed;
        }
        /// <summary>
        /// 重置共享内存
        /// </summary>
        /// <param name="peer_name"></param>
        /// <returns></returns>
        public static Boolean ResetShareMemory(string peer_name)
        {
            bool succeed = false;
            // Like GetRtcState, it sends only a dataType (9 here) with null data.
            Dictionary<Object, Object> dictParams = new Dictionary<Object, Object>()
            {
                { "dataType",9},
                {"data",null },
            };
            string jsonParams = MyJson.ConvertToJsonString(dictParams, true);
            Log(peer_name, string.Format("AirWebrtc_LiveInterface ResetShareMemory JsonType jsonResult={0}", jsonParams));
            succeed = AirWebrtc_LiveInterface(peer_name, jsonParams);
            Log(peer_name, string.Format("AirWebrtc_LiveInterface ResetShareMemory result={0}", succeed), succeed);
            return succeed;
        }
        #endregion
        #region 个人封装方法
        /// <summary>
        /// 控制端
        /// 发送数据，主要是鼠标和键盘事件
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="arrData"></param>
        /// <param name="showInRichTextBox"></param>
        public static Boolean SendData(string peer_name, Byte[] arrData, Boolean showInRichTextBox=true)
        {
            bool succeed = false;
            // Pinning stops the garbage collector from moving the array while native code reads it
            // through intPointer. The handle is freed only after AirWebrtc_DataChannelSend has
            // returned.
            GCHandle handle = GCHandle.Alloc(arrData, GCHandleType.Pinned);
            // Gives the address of element 0 of the pinned array. This is the start of the byte
            // block whose length arrData.Length is passed to the native call.
            IntPtr intPointer = Marshal.UnsafeAddrOfPinnedArrayElement(arrData, 0);
            // The full payload is logged as hex under the type name Key_Mouse, before the send.
            Log(peer_name, string.Format("4.1.AirWebrtc_DataChannelSend data={0}", quameVik.CoreFoundation.Common.ToHexString(arrData)), true,false, "Key_Mouse");
            //
            succeed=AirWebrtc_DataChannelSend(peer_name, intPointer, arrData.Length);
            handle.Free();
            //
            Log(peer_name,string.Format("4.2.AirWebrtc_DataChannelSend result={0}",succeed), succeed,showInRichTextBox, "Key_Mouse");
            return succeed;
        }
        #endregion
        #region DLL 方法
        /// <summary>
        /// 方法调用前设置日志
        /// 初始化RTC   过程中不会删除任何东西
        /// </summary>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.Cdecl,
            SetLastError = true,
            EntryPoint = "AirWebrtc_Init")]
        static extern bool AirWebrtc_Init(string jsonParams);

        /// <summary>
        /// 创建PeerConnection
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="callback"></param>
        /// <param name="jsonParams"></param>
        /// <returns></returns>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.Cdecl,SetLastError = true,
             EntryPoint = "AirWebrtc_CeratePeerConnection")]
        static extern bool AirWebrtc_CeratePeerConnection(string peer_name, CallbackMessage callback, string jsonParams);

        /// <summary>
        /// 设置媒体回调
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="callbackImageIOS"></param>
        /// <param name="callbackImage"></param>
        /// <param name="callbackImageWithID"></param>
        /// <param name="callbackData"></param>
        /// <returns></returns>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib",
              CharSet = CharSet.Ansi,
              CallingConvention = CallingConvention.Cdecl,SetLastError = true,
             EntryPoint = "AirWebrtc_SetMediaCallBack")]
        static extern bool AirWebrtc_SetMediaCallBack(string peer_name, CallbackImage callbackImageIOS, CallbackImage callbackImage, CallbackImageWithID callbackImageWithID, CallbackData callbackData);

        /// <summary>
        /// 开启远端连接
        /// </summary>
        /// <param name="peer_name"></param>
        /// <returns></returns>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.Cdecl,SetLastError = true,
             EntryPoint = "AirWebrtc_Start")]
        static extern bool AirWebrtc_Start(string peer_name);

        /// <summary>
        /// 接收sdp
        /// </summary>
        /// <returns></returns>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.Cdecl,SetLastError = true,
             EntryPoint = "AirWebrtc_RemoteSdpProcess")]
        static extern bool AirWebrtc_RemoteSdpProcess(string peer_name, string type, string sdp);

        /// <summary>
        /// 添加ICE候选
        /// </summary>
        /// <param name="ice"></param>
        /// <returns></returns>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.Cdecl,SetLastError = true, 
            EntryPoint = "AirWebrtc_AddIceCandidate")]
        static extern bool AirWebrtc_AddIceCandidate(string peer_name, string ice);

        /// <summary>
        /// 断开连接
        /// </summary>
        /// <param name="peer_name"></param>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.Cdecl,SetLastError = true, 
            EntryPoint = "AirWebrtc_Stop")]
        static extern void AirWebrtc_Stop(string peer_name);

        /// <summary>
        /// 退出RTC
        /// this method must be called before quit application can in OnFormclose event
        /// </summary>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib",
           CharSet = CharSet.Ansi,
           CallingConvention = CallingConvention.Cdecl,SetLastError = true, 
            EntryPoint = "AirWebrtc_Exit")]
        static extern bool AirWebrtc_Exit();

        /// <summary>
        /// 发送数据，主要是鼠标和键盘事件
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="hArgbData"></param>
        /// <param name="sizeData"></param>
        /// <returns></returns>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib",
            CharSet = CharSet.Ansi,
           CallingConvention = CallingConvention.Cdecl,SetLastError = true, 
            EntryPoint = "AirWebrtc_DataChannelSend")]
        static extern bool AirWebrtc_DataChannelSend(string peer_name, IntPtr hArgbData, int sizeData);

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="peer_name"></param>
        /// <param name="jsonResult"></param>
        /// <returns></returns>
        [DllImport("../Resources/Frameworks/libWebRTC.dylib",
            CharSet = CharSet.Ansi,
           CallingConvention = CallingConvention.Cdecl,SetLastError = true, 
            EntryPoint = "AirWebrtc_LiveInterface")]
        static extern bool AirWebrtc_LiveInterface(string peer_name, string jsonResult);

        /// <summary>
        /// 内存复制方法
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        /// <param name="count"></param>
        [DllImport("msvcrt.dll",
            CharSet = CharSet.Ansi,
           CallingConvention = CallingConvention.Cdecl,
            EntryPoint = "memcpy")]
        public static extern void MemCopy(IntPtr dest, IntPtr src, int count);
        #endregion
        #region 颜色空间
        /// <summary>
        /// 使用CoreGraph创建图像
        /// </summary>
        static CoreGraphics.CGColorSpace _deviceColorSpace;
        /// <summary>
        /// The device RGB colour space is created on first access and then reused for every frame
        /// that SetImageDataCore wraps.
        /// </summary>
        public static CoreGraphics.CGColorSpace DeviceColorSpace
        {
            get
            {
                if (_deviceColorSpace == null)
                {
                    _deviceColorSpace = CoreGraphics.CGColorSpace.CreateDeviceRGB();
                }
                return _deviceColorSpace;
            }
        }
        #endregion
    }
}
