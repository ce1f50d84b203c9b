/*
 * Starts, watches and tears down a device mirroring session, and turns binary socket frames into
 * screenshot callbacks. OnStart resets per-session fields, StartWebAirMirror asks the phone to
 * start and stores its ports in NonRootPara, and CreateVncSocket builds a ws, wss or relay URL
 * from those ports for OpenVdsSocket. CheckRefreshRate sends mode-specific refresh requests and
 * waits for the receive handlers to call SetVncReady(true). Close captures run state, calls
 * FreeConnection, then stops the session on a worker thread or inline. The checker and the socket
 * handlers share _hasFirstImage, _hasReceivedData, _isVncReady and IsStopped.
 */
namespace GarroVik
{
    using System;
    using System.IO;
    using System.Net;
    using System.Security.Authentication;
    using System.Text.RegularExpressions;
    using System.Threading;
    using WebSocket4Net;
    using AppKit;
    using CoreFoundation;
    using CoreGraphics;
    using Foundation;

    public partial class AirMirror : NSObject, IDisposable
    {
        /// <summary>
        /// 定时检查VNC数据刷新状态。
        /// </summary>
        private void CheckRefreshRate()
        {
            try
            {
                // DisplayMode is read once into a local, so the mode test and the branch taken
                // both use the same value.
                var displayMode = DisplayMode;
                // Only the mirror, virtual display and camera modes run the retry loop below, with
                // the repeating timer paused. Any other mode just sends character 0 through
                // SendVncKeys.
                if (displayMode == AirFeatureTypeEnum.AirMirror || displayMode == AirFeatureTypeEnum.VirtualDisplay || displayMode == AirFeatureTypeEnum.Camera)
                {
                    //屏蔽屏幕重复刷新的定时器
                    _heartBeatTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                    // There are up to 10 rounds, and each can wait up to 3000 ms for a reply. A
                    // silent but live socket can therefore hold this call for about 30 seconds
                    // before it gives up.
                    int requestCount = 0;
                    int requestMaxCount = 10;
                    do
                    {
                        // If the session has stopped or the timer field is null, the method
                        // returns without re-arming the timer, so it stays paused.
                        if (IsStopped || _heartBeatTimer == null)
                        {
                            return;
                        }
                        Log.Verbose("CheckRefreshRate({0}, {1})", Device.Info, requestCount);
                        // Virtual display mode asks for a full image until one arrives, and camera
                        // mode sends nothing here. Mirror mode resends the session packet if no
                        // data has come yet, or re-requests the quality if data came but no first
                        // image.
                        if (IsVirtualDisplayMode())
                        {
                            if (_hasFirstImage == false)
                            {
                                GetVdsFullImage();
                            }
                        }
                        else if (IsCameraMode() == false)
                        {
                            if (_hasReceivedData == false)
                            {
                                SendVncSessionPacket("CheckRefreshRate");
                            }
                            else if (_hasFirstImage == false)
                            {
                                SetVncQuality(_requestedQuality, "CheckRefreshRate");
                            }
                        }

                        // The counter grows once per round, is capped at 15, and is reset as soon
                        // as a first image exists. It is a field and persists across calls. If
                        // every call ends after one ready round, the fifteenth imageless round
                        // closes the session at the check after the loop.
                        if (_hasFirstImage == false)
                        {
                            if (_noImageRefreshCount < 15)
                            {
                                _noImageRefreshCount++;
                            }
                        }
                        else
                        {
                            _noImageRefreshCount = 0;
                        }

                        // The payload depends on the mode: one byte 2 for camera, one byte 1 for
                        // virtual display, and the four bytes 0,0,0,49 otherwise.
                        var refreshRequest = IsCameraMode() ? new byte[] { 2 } : IsVirtualDisplayMode() ? new byte[] { 1 } : new byte[] { 0, 0, 0, 49 };
                        // Readiness is cleared before sending, so only a reply that arrives after
                        // this request can end the loop.
                        SetVncReady(false);
                        // When the socket is not alive, nothing is sent and there is no wait. All
                        // ten rounds then pass at once with _isVncReady false, which leads
                        // straight to the close path.
                        if (_vncWebSocket.IsAlive())
                        {
                            _vncWebSocket.Send(refreshRequest, 0, refreshRequest.Length);
                            Log.Debug("CheckRefreshRate()2 {0}", Device?.Info);
                            GetEventWaiting().WaitOne(3000);
                        }
                        // _isVncReady becomes true once the receive handlers call
                        // SetVncReady(true), on binary data or on the text "OK" or "Closed".
                        if (_isVncReady == true)
                        {
                            break;
                        }

                        requestCount++;
                    }
                    while (requestCount < requestMaxCount);


                    // Both failure cases do the same thing. The session fails either because no
                    // round got a reply, or because 15 rounds in a row passed without a first
                    // image. Image waiters are released first, then the socket close is reported
                    // with RequestQualityError.
                    if (_isVncReady == false || _noImageRefreshCount >= 15)
                    {
                        Log.Information("CheckRefreshRate.mVDSWebSocket.MaxErrorRequestQuality refreshCount :{0}, _noImageRefreshCount :{1}, IsAlive(){2}, {3}", Device.Info, _noImageRefreshCount, _vncWebSocket?.IsAlive(), Device?.Status);
                        CloseWaitVdsRecvImage("CheckRefreshRate");
                        OnCloseVncSocketCallBack(true, (int)AirCallbackError.RequestQualityError);
                    }
                    else
                    {
                        // After a successful check, the timer is re-armed to fire again after 5000
                        // ms and then every 5000 ms.
                        _heartBeatTimer?.Change(5000, 5000);
                    }
                }
                else
                {
                    SendVncKeys((char)0);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged as warnings and not rethrown.
                Log.Warning(ex, "CheckRefreshRate");
            }
        }
        public void Start(AirFeatureTypeEnum mode, bool useStream)
        {
            // OnConnect runs first to set status Connect and register remote-support devices.
            // OnStart then resets session state, and isInitial true makes it start ConnectWatch.
            OnConnect(false);
            OnStart(mode, useStream, true);
        }
        public void OnConnect(bool isAccessibilityOn = false)
        {
            Status = AirMirrorStatusEnum.Connect;
            IsAccessibilityOn = isAccessibilityOn;
            HaveClickSafeMode = false;
            // For remote support, the device is added to SOSDevices only when no entry matches
            // IsSameDevice. An existing match just takes the new RunTimestamp, so repeated
            // connects do not add the device twice.
            if (Device.IsRemoteSupport)
            {
                var sosDevice = _airSocket.SOSDevices.Find(IsSameDevice);
                if (sosDevice == null)
                {
                    _airSocket.SOSDevices.Add(Device);
                    return;
                }
                sosDevice.RunTimestamp = Device.RunTimestamp;
            }
        }
        public void OnFailure()
        {
        }
        public void OnStart(AirFeatureTypeEnum mode, bool useStream, bool isInitial)
        {
            Log.Debug("OnStart.Enter {0}, Mode :{1}, Status :{2}", Device.Info, mode, Device.IsClosingMirrorObject);
            int waitCount = 0;
            // OnStart waits while the previous mirror object is still closing, polling about once
            // a second. The count check runs before the increment, so the wait gives up after 62
            // one-second waits, roughly a minute.
            while (Device.IsClosingMirrorObject)
            {
                // SpinUntil with a condition that is never true simply blocks this thread for
                // about 1000 ms.
                SpinWait.SpinUntil(() => false, 1000);
                if (waitCount > 60)
                {
                    break;
                }
                waitCount++;
            }
            if (isInitial)
            {
                ConnectWatch.Start(false);
            }
            // Every per-session counter and flag is reset here, so nothing carries over from a
            // previous run. _runTimestamp marks this run; Close later passes it to
            // StopWebAirMirror and Dispose.
            _useStream = useStream;
            _useLogFlag = null;
            _useLogValue = 0;
            _runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
            _heldKeys = 0;
            _runStatus = AirMirrorStatusEnum.None;
            _bwe = false;
            _noImageRefreshCount = 0;
            _totalImageBytes = 0d;
            _windowBytes = 0;
            _acceptsImages = true;
            _maxWindowBytes = 0;
            _totalFrames = 0;
            _dropFrameCount = 0;
            OpenAudioPlayState = OpenAudioPlayStatusEnum.None;
            OpenVoipPlayState = OpenAudioPlayStatusEnum.None;
            DisplayMode = mode;
            HaveTriedControled = false;
            HaveControled = false;
            IsRunning = false;
            SafeMode = SafeModeEnum.None;
            AddOnControl = AddOnControlModeEnum.None;
            IsARCamera = false;
            IsDisposed = false;
            IsStopped = false;
            VoipDuration = 0;
            // Streaming uses the device's MqttKey only for remote support, and an empty key
            // otherwise.
            if (_useStream)
            {
                if (Device.IsRemoteSupport)
                {
                    Stream.MqttKey = Device.MqttKey;
                }
                else
                {
                    Stream.MqttKey = "";
                }
            }
            // VncSocket is initialised last, after DisplayMode and the other state have been set
            // for the new mode.
            VncSocket.Init(mode);
        }
        /// <summary>
        /// 获取不需要ROOT的传输参数
        /// </summary>
        /// <returns><c>true</c>, if nonroot parameter was gotten, <c>false</c> otherwise.</returns>
        public bool GetNonrootParameter(AirDevice dev)
        {
            // Success needs both Code 1 and a JsonObject value. The four values are then copied
            // into NonRootPara, where CreateVncSocket reads GlobalPort for ws URLs and TlsPort for
            // wss URLs.
            var ret = GetPhoneData(AirPhoneInterface.URL_GET_NONROOT_PARAMETER, 15, WaitVdsRecvImageTimeout, true, false, false, false);
            if (ret.Code == 1)
            {
                Log.Information("GetNonrootParameter.Ret : {0}, {1}", Device.Info, ret);
                var jo = ret.Value as JsonObject;
                if (jo != null)
                {
                    NonRootPara.GlobalPort = jo.GetInt("port");
                    NonRootPara.Timestamp = jo.GetInt("timestamp");
                    NonRootPara.LocalPort = jo.GetInt("local_port");
                    NonRootPara.TlsPort = jo.GetInt("tlsport");
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 启动MirrorDriver的网络AirMirror
        /// </summary>
        /// <returns></returns>
        public AirMirrorState StartWebAirMirror()
        {
            // result stays Unknow when the request fails or returns no JsonObject. That case falls
            // through to the non-root parameter query near the end of the method.
            var result = AirMirrorState.Unknow;
            string url = AirPhoneInterface.URL_START_WEB_AIRMIRROR;
            var request = 1;
            // On WAN, the relay URL must be resolved first. If InitWanSocketUrl fails,
            // GetUrlFailed is returned before any request goes to the phone.
            if (Device.Status == AirDeviceStatus.Wan)
            {
                if (InitWanSocketUrl() == false)
                {
                    Log.Information("StartWebAirMirror.utfUrlFailed : {0}", Device.Info);
                    result = AirMirrorState.GetUrlFailed;
                    return result;
                }
                // The WAN request carries the relay ip, port, share id, URL prefix and request id.
                // The LAN request carries only reqid. Both then get device_type and request=1
                // appended below.
                url = string.Format("{0}&ip={1}&port={2}&shareid={3}&url={4}&reqid={5}", url, VncSocket.IP, VncSocket.Port, Common.CHECK_VALID_STRING, VncSocket.UrlPerfix, _airSocket.Biz_DeviceID);
            }
            else
            {
                url = string.Format("{0}?reqid={1}", url, _airSocket.Biz_DeviceID);
            }
            url = string.Format("{0}&device_type={1}&request={2}", url, AirHelper.Biz_Device_Type, request);
            var ret = GetPhoneData(url, 60, 90, false, true, false, false);
            Log.Information("StartWebAirMirror.Ret : {0}, {1}, {2}", Device.Info, result, ret.ToString());
            if (ret.Code == 1)
            {
                var jo = ret.Value as JsonObject;
                if (jo != null)
                {
                    // Accessibility and multi-gesture support are each true only on devices that
                    // IsEQAndroid7x accepts and where the phone reports the matching flag as 1.
                    bool android7xState = Device.IsEQAndroid7x();
                    NonRootPara.Timestamp = jo.GetInt("timestamp");
                    NonRootPara.GlobalPort = jo.GetInt("port");
                    NonRootPara.LocalPort = jo.GetInt("local_port");
                    NonRootPara.TlsPort = jo.GetInt("tlsport");
                    Version = jo.GetLong(CommonKeys.version);
                    // A result of 1 means OK. Otherwise errorcode is cast straight to
                    // AirMirrorState, so the phone's codes must match the enum values. With
                    // neither key present, result stays Unknow.
                    if (jo.GetInt(CommonKeys.result) == 1)
                    {
                        result = AirMirrorState.OK;
                    }
                    else if (jo.ContainsKey(CommonKeys.errorcode))
                    {
                        result = (AirMirrorState)jo.GetInt(CommonKeys.errorcode);
                    }
                    // A reply without isRoot leaves the root state as Unknow.
                    Device.RootState = jo.ContainsKey(CommonKeys.isRoot) ? (AirRootState)jo.GetInt(CommonKeys.isRoot) : AirRootState.Unknow;
                    IsSupportAccessibilityOn = android7xState && jo.GetInt(CommonKeys.isAccessibilityOn) == 1;
                    IsSupportMultiGesture = android7xState && jo.GetInt(CommonKeys.gesturemode) == 1;
                    // Safe mode is read only when the config allows visible safe mode. A safemode
                    // value of 1 opens it, using the phone's tip id.
                    if (AirConfig.Shares.AllowsVisibleSafeMode)
                    {
                        SafeMode = jo.GetInt(CommonKeys.safemode) == 1 ? SafeModeEnum.Normal : SafeModeEnum.None;
                        if (SafeMode == SafeModeEnum.Normal)
                        {
                            int safeModeTipId = jo.GetInt(CommonKeys.safemodetip);
                            SetSafeMode(SafeModeStatusEnum.Open, safeModeTipId, true, false, "");
                        }
                    }

                    // Accessibility mode is switched on from the support flag after an OK start,
                    // unless the root state is Rooted, Unknow or Adbshell. It is also switched on
                    // after the NotRoot, RootTimeout and RootDeny results. For example, NotRoot on
                    // an Android 7.x device reporting isAccessibilityOn 1 sets IsAccessibilityOn
                    // to true.
                    if (result == AirMirrorState.OK)
                    {
                        switch (Device.RootState)
                        {
                            case AirRootState.Rooted:
                            case AirRootState.Unknow:
                            case AirRootState.Adbshell:
                                break;
                            default:
                                IsAccessibilityOn = IsSupportAccessibilityOn;
                                break;
                        }
                    }
                    else if (result == AirMirrorState.NotRoot || result == AirMirrorState.RootTimeout || result == AirMirrorState.RootDeny)
                    {
                        IsAccessibilityOn = IsSupportAccessibilityOn;
                    }
                }
            };
            // If the start gave no usable answer, the non-root parameters are fetched instead.
            // When that fetch succeeds, InitTimeOutToNoRoot is returned and NonRootPara holds the
            // fetched ports.
            if (result == AirMirrorState.Unknow && GetNonrootParameter(Device))
            {
                result = AirMirrorState.InitTimeOutToNoRoot;
            }
            return result;
        }
        /// <summary>
        /// 停止MirrorDriver的网络AirMirror
        /// </summary>
        public void StopWebAirMirror(bool forcedStop = false, long runTimestamp = 0)
        {
            var url = AirPhoneInterface.URL_STOP_WEBRTC;
            // Streaming sessions stop the stream and call the WebRTC stop URL. Socket sessions
            // close the websocket and call the stop URL formatted with the device id.
            if (_useStream)
            {
                StopStreaming(forcedStop);
            }
            else
            {
                StopVncWebsocket();
                url = string.Format(AirPhoneInterface.URL_STOP_WEB_AIRMIRROR, _airSocket?.Biz_DeviceID);
            }
            // The phone's reply is only logged. IME restore, clipboard sync stop and Dispose run
            // whatever it returns.
            var ret = GetPhoneData(url, 15, WaitVdsRecvImageTimeout, false, false, false, true);
            Log.Debug("StopWebAirMirror {0}, {1}", Device?.Info, ret);
            // If the IME was switched during the session, it is switched back.
            if (ImeStatus)
            {
                SwitchIme(0, true);
            }
            StopAutoSyncClip(false, true);

            // Dispose runs last and receives the run timestamp captured by Close.
            Dispose("StopWebAirMirror", runTimestamp);
        }
        void FreeConnection(string fromModule)
        {
            // Only local state changes here. IsStopped true makes CheckRefreshRate return and
            // makes the receive handler close the socket on its next packet.
            IsRunning = false;
            IsStopped = true;
            IsStartScreensharing = false;
            IsUseARCamera = false;
            IsARCamera = false;
            // Image waiters are released before the VDS and camera states become Stop.
            CloseWaitVdsRecvImage(fromModule);
            VDSStatus = VDSResultEnum.StopVDS;
            CameraStatus = CameraResultEnum.StopCamera;
            OpenVoipPlayState = OpenAudioPlayStatusEnum.None;
            // Each stopwatch is finished only if it was started, so a session that never started
            // them can still be freed.
            if (UseWatch.IsStarted == true)
            {
                UseWatch.Finish();
            }
            if (ConnectWatch.IsStarted == true)
            {
                ConnectWatch.Finish();
            }
        }
        public void Close(string closeReason, bool stopConnect = true, bool isError = false, int errorCode = 0, bool forcedStop = false, bool checkLogout = true, bool inThread = false, bool closeSafeMode = false, Action closeAction = null)
        {
            // IsRunning, _runTimestamp and the display mode are read before FreeConnection clears
            // IsRunning. Without this, the use-log and lock checks below would always see a
            // stopped session.
            var isrunning = IsRunning;
            var runtimestamp = _runTimestamp;
            var isRemoteSupport = Device?.IsRemoteSupport ?? false;
            // A logout check is requested only when there is no file manager controller, the
            // device is not remote support, and checkLogout is true.
            var ischecklogout = Device?.FileManagerController == null && isRemoteSupport == false && checkLogout;
            var displayMode = DisplayMode;
            var fromModule = "Close" + displayMode.ToString();
            FreeConnection(fromModule);
            // An abort use log is sent only for a running, non-remote session closed without an
            // error flag. A lock operation is sent for any running session.
            if (isrunning && isError == false && isRemoteSupport == false)
            {
                SendUseLog((int)AirMirrorUseLogStatusEnum.Abort, errorCode);
            }
            if (isrunning)
            {
                SendLockOperation(isrunning, closeReason);
            }
            // With stopConnect false, nothing is torn down and closeAction runs at once.
            if (stopConnect)
            {
                // The device enters its close state before the stop work runs. OnStart polls
                // Device.IsClosingMirrorObject for about a minute before it resets state.
                Device.SetMirrorObjectCloseState(true);
                LasterCloseTime = DateTime.Now;
                Device.IsCheckLogout = ischecklogout;
                if (ischecklogout)
                {
                    Device.LinkState = LinkDeviceStateEnum.Unknow;
                }
                // By default, the stop runs on ThreadManager thread "1002", with closeAction
                // passed as the second action. With inThread true, the same stop runs inline and
                // closeAction is not invoked on that path.
                if (inThread == false)
                {
                    ThreadManager.Shares.Start("1002", new ThreadStart(() =>
                    {
                        // Streaming sessions, WAN sessions and LAN devices not flagged by
                        // IsAbsoluteEarlierVersion stop through StopWebAirMirror. Flagged LAN
                        // devices use UsbStopVDS instead.
                        if (_useStream)
                        {
                            StopWebAirMirror(forcedStop, runtimestamp);
                        }
                        else if (Device.Status == AirDeviceStatus.Lan)
                        {
                            if (AirDeviceExtensions.IsAbsoluteEarlierVersion(Device) == false)
                            {
                                StopWebAirMirror(forcedStop, runtimestamp);
                            }
                            else
                            {
                                UsbStopVDS();
                            }
                        }
                        else
                        {
                            StopWebAirMirror(forcedStop, runtimestamp);
                        }
                    }), new Action(() =>
                    {
                        closeAction?.Invoke();
                    }));
                }
                else
                {
                    //在线程中直接调用，避免Dispose中的WaitOne()；
                    if (_useStream)
                    {
                        StopWebAirMirror(forcedStop, runtimestamp);
                    }
                    else if (Device.Status == AirDeviceStatus.Lan)
                    {
                        if (AirDeviceExtensions.IsAbsoluteEarlierVersion(Device) == false)
                        {
                            StopWebAirMirror(forcedStop, runtimestamp);
                        }
                        else
                        {
                            UsbStopVDS();
                        }
                    }
                    else
                    {
                        StopWebAirMirror(forcedStop, runtimestamp);
                    }
                }
            }
            else
            {
                closeAction?.Invoke();
            }
        }

        string GetDeviceSerialNumber()
        {
            // The serial number is fetched once and cached. If the fetch yields nothing, the field
            // stays empty and the next call asks the phone again.
            if (_deviceSerialNumber.IsEmpty())
            {
                var result = GetPhoneData(AirPhoneInterface.URL_GET_SERIAL_NUMBER, 15, WaitVdsRecvImageTimeout, true, true, true, false);
                if (result != null)
                {
                    var  jo = result.Value as JsonObject;
                    if (jo != null)
                    {
                        // The device_id value is trimmed before caching, so it can be compared
                        // with the trimmed adb serials in MatchUSBDevice.
                        _deviceSerialNumber = jo.GetString("device_id").Trim();
                        Log.Information("MatchUSBDevice.GetSerialNumber() : {0}", _deviceSerialNumber);
                    }
                }
            }
            return _deviceSerialNumber;
        }

        /// <summary>
        /// webUSB时，匹配已经存在的设备信息，决定是否需要建立连接
        /// </summary>
        public bool MatchUSBDevice()
        {
            string adbFolder = AirHelper.AdbPath;
            string script = ResourcesHelper.GetFile("oui-ab", "sh");
            // The bundled shell script is run with the adb folder and "0". Its output is treated
            // as serial numbers separated by '|'.
            string deviceList = AirHelper.DoTaskAndReturn("/bin/sh", new string[] { script, adbFolder, "0" });
            var deviceId = GetDeviceSerialNumber();
            // Both the adb list and the phone's serial must be non-empty, or there is no match and
            // false is returned.
            if (deviceList.IsNotEmpty() && deviceId.IsNotEmpty())
            {
                // The first pass looks for an adb serial that equals the serial the phone itself
                // reported.
                var arrSerialNumber = deviceList.Trim().Split('|');
                foreach(var v in arrSerialNumber)
                {
                    var sn = v.Trim();
                    if (sn.IsNotEmpty())
                    {
                        if (sn.Compare(deviceId))
                        {
                            return true;
                        }
                    }
                }
                // The second pass asks adb for each serial's port forwards. If the forward list
                // mentions the current SerialNumber, that adb serial is adopted.
                foreach (var v in arrSerialNumber)
                {
                    var sn = v.Trim();
                    // The pattern admits only letters, digits, dot, underscore, colon and hyphen,
                    // because the serial is placed unquoted in a shell command. A serial such as
                    // "emulator-5554" passes, while one containing a space is skipped.
                    if (sn.IsNotEmpty() && Regex.IsMatch(sn, "^[A-Za-z0-9._:-]+$"))
                    {
                        var arg = $"'{adbFolder}' -s {sn} forward --list";
                        var adbPorts = AirHelper.DoTaskAndReturn("/bin/sh", new string[] { "-c", arg });
                        Log.Information("MatchUSBDevice.GetLocalPort({0})", adbPorts);
                        if (adbPorts.ContainsEx(SerialNumber))
                        {
                            SerialNumber = sn;
                            // 根据SerialNumber与端口的关系判断
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 创建WebSocket连接
        /// </summary>
        public bool CreateVncSocket()
        {
            try
            {
                string url = string.Empty;
                // LAN connects directly to the device: wss on TlsPort when UseTls12 is true,
                // otherwise ws on GlobalPort. Both ports come from NonRootPara.
                if (Device.Status == AirDeviceStatus.Lan)
                {
                    if (Device.UseTls12())
                    {
                        url = string.Format("wss://{0}:{1}", Device.NetOption.IPAddress, NonRootPara.TlsPort);
                    }
                    else
                    {
                        url = string.Format("ws://{0}:{1}", Device.NetOption.IPAddress, NonRootPara.GlobalPort);
                    }
                }
                else if (Device.Status == AirDeviceStatus.Wan)
                {
                    string id = Device.DeviceID;
                    // The WAN token is the MD5 of the salt followed by the MD5 of the device id
                    // plus salt. The device id is sent as both to_id and link_id.
                    string token = (Common.TOKEN_SALT + (id + Common.TOKEN_SALT).ToMD5()).ToMD5();

                    url = string.Format("{0}/?to_id={1}&to_key={2}&link_id={3}&request=browser&protocol=4", VncSocket.Url, id, token, Device.DeviceID);
                    url = WebHelper.Shares.AppendBasicInfoToUrl(url);
                }
                // For any status other than LAN or WAN the URL stays empty, so no socket is opened
                // and false is returned.
                if (url.IsNotEmpty())
                {
                    return OpenVdsSocket(url);
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "WebSocket Error!");
            }
            return false;
        }

        bool OpenVdsSocket(string url)
        {
            try
            {
                Log.Debug("CreateVncSocket {0}, {1}", url, _runTimestamp);
                // If an older socket is still Closing, the method polls up to 10 times at 200 ms,
                // about 2 seconds, and then replaces it whatever its state.
                if (_vncWebSocket != null)
                {
                    var requestCount = 0;
                    var requestMaxCount = 10;
                    while (_vncWebSocket.State == WebSocketState.Closing && requestCount < requestMaxCount)
                    {
                        requestCount++;
                        SpinWait.SpinUntil(() => false, 200);
                    }
                    Log.Information("CreateVncSocket.WaitUtilSocketConnected : {0}", requestCount);
                }
                // The Origin header is built from the product URL setting and the filtered
                // language name.
                string origin = string.Format(AirSetting.UrlGarroVik, AirConfig.Shares.FilterLanguageName);
                _vncWebSocket = new WebSocket4Net.WebSocket(url, "", null, null, origin);
                // With TLS on LAN, certificate chain errors and host name mismatches are accepted.
                // On WAN they are not, and TLS 1.0 to 1.2 are enabled.
                if (Device.UseTls12())
                {
                    _vncWebSocket.Security.AllowCertificateChainErrors = Device.Status == AirDeviceStatus.Lan;
                    _vncWebSocket.Security.AllowNameMismatchCertificate = Device.Status == AirDeviceStatus.Lan;
                }
                if (Device.Status == AirDeviceStatus.Wan)
                {
                    _vncWebSocket.Security.EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
                }
                // Handlers are attached before Open, so the Opened or Error event of this
                // connection is not missed.
                _vncWebSocket.Opened += HandleVncSocketOpened;
                _vncWebSocket.Closed += HandleVncSocketClosed;
                _vncWebSocket.Error += HandleVncSocketError;
                _vncWebSocket.DataReceived += OnVdsSocectReceiveBufferCallBack;
                _vncWebSocket.MessageReceived += OnVdsSocectReceiveStringCallBack;
                _vncWebSocket.Open();
                // The opened flag and the true return value mean only that Open was called.
                // Connection success or failure is reported later through the Opened, Error and
                // Closed handlers.
                _isVncWebSocketOpened = true;
                return true;
            }
            catch (TypeInitializationException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CreateVncSocket Warning!");
            }
            return false;
        }

        void OnVdsSocectReceiveStringCallBack(object sender, MessageReceivedEventArgs e)
        {
            // Events from a socket other than the current _vncWebSocket are ignored, so a replaced
            // socket cannot change readiness.
            if (sender.Equals(_vncWebSocket) == false)
            {
                return;
            }
            // The text "OK" or "Closed" counts as a reply and ends CheckRefreshRate's retry loop.
            if (e.Message.Compare("OK") || e.Message.Compare("Closed"))
            {
                SetVncReady(true);
            }
        }

        public void CloseWaitVdsRecvImage(string fromModule)
        {
            // The event is set and then dropped. A second call does nothing, and later image waits
            // no longer have this event to block on.
            if (_vdsRecvImageEvent != null)
            {
                _vdsRecvImageEvent?.Set();
                _vdsRecvImageEvent = null;
                Console.WriteLine("CloseWaitVdsRecvImage {0}, {1}", fromModule, VDSStatus);
            }
        }

        /// <summary>
        /// Ons the vds socect receive buffer call back.
        /// </summary>
        private void OnVdsSocectReceiveBufferCallBack(object sender, DataReceivedEventArgs e)
        {
            // Data from a stale socket is ignored. Data arriving after a stop closes the current
            // socket instead of being processed.
            if (sender.Equals(_vncWebSocket) == false)
            {
                return;
            }
            if (IsStopped)
            {
                CloseVncSocket("IsStopped", 0);
                return;
            }

            // The time to the first data is measured from _socketOpenTime, and only while the
            // field is still 0.
            if (_firstImageSeconds == 0)
            {
                _firstImageSeconds = -1;
                _firstImageSeconds = (long)DateTimeHelper.GetCostSeconds(_socketOpenTime);
            }
            var content = e.Data;
            if (IsVirtualDisplayMode() || IsCameraMode())
            {
                // In virtual display and camera modes, a one-byte packet of 16 or 32 is taken only
                // as a reply that marks the socket ready. It is never parsed as an image.
                if (content.Length == 1)
                {
                    if (content[0] == 16 || content[0] == 32)
                    {
                        Log.Debug("[TimerResult].Length == 1 : {0}, {1}", (int)content[0], DisplayMode);
                        SetVncReady(true);
                        return;
                    }
                }
            }
            try
            {
                // Any other packet also marks the socket ready. When _acceptsImages is false,
                // nothing further is done with it.
                SetVncReady(true);
                if (_acceptsImages == false)
                {
                    return;
                }
                SetDroppingFrames(false);
                _hasReceivedData = true;
                // MsgId, DisplayRect, ImageData, ImageMode and Quality all come from parsing the
                // raw packet in AirMirrorScreenshotArgs.
                var args = new AirMirrorScreenshotArgs(this, content) { CurrentConnect = CurrentConnect, DeviceID = Device.DeviceID };
                if (IsVirtualDisplayMode())
                {
                    args.Rotation = ScreenRotationEnum.Normal;
                }
                var imageMode = args.ImageMode;
                if (imageMode == AirFeatureTypeEnum.AirMirror || imageMode == AirFeatureTypeEnum.VirtualDisplay)
                {
                    switch (args.MsgId)
                    {
                        // Before the first image, a frame missing its size or data is downgraded
                        // to MsgId 2, yet _hasFirstImage still becomes true. Later frames stay
                        // MsgId 1, and so IsFirst, only when the resolution changes. For example,
                        // a second 1080x1920 frame becomes 2, while a rotated 1920x1080 frame
                        // stays 1.
                        case 1:
                            if (_hasFirstImage == false)
                            {
                                if (args.DisplayRect.IsEmpty || (args.ImageData == null))
                                {
                                    if (args.MsgId == 1)
                                    {
                                        Log.Information("OnVdsSocectReceiveBufferCallBack.ScreenData {0}, {1}, {2}, {3}", IsAirMirrorMode(), args.MsgId, args.DisplayRect.IsEmpty ? "size empty" : args.DisplayRect.ToString(), args.ImageData == null ? "image empty" : "image not empty");
                                        args.MsgId = 2;
                                    }
                                }
                            }
                            if (_hasFirstImage == false)
                            {
                                if (IsAirMirrorMode())
                                {
                                    SetVncQuality(_requestedQuality, string.Format("OnVdsSocectReceiveBufferCallBack {0}, {1}", CurrentQuality, _hasFirstImage));
                                }
                                _hasFirstImage = true;
                            }
                            else if (args.DisplayRect.Equals(DisplayResolution))
                            {
                                args.MsgId = 2;
                            }
                            DisplayResolution = args.DisplayRect;
                            args.IsFirst = args.MsgId == 1;
                            break;
                        // MsgId 11 is only logged here. Ids 99, 101 and 102 return without a
                        // callback, although the finally block still runs.
                        case 11:
                            Console.WriteLine("OnVdsSocectReceiveBufferCallBack.UpdateExt");
                            break;
                        case 99:
                            return;
                        case 101:
                            Console.WriteLine("OnVdsSocectReceiveBufferCallBack.Message101");
                            return;
                        case 102:
                            Console.WriteLine("OnVdsSocectReceiveBufferCallBack.Message102");
                            return;
                    }
                    // If an 11 message arrives before any first image, mirror mode re-requests the
                    // quality and virtual display mode asks for a full image.
                    if (_hasFirstImage == false && args.MsgId == 11)
                    {
                        if (IsAirMirrorMode())
                        {
                            SetVncQuality(_requestedQuality, string.Format("OnVdsSocectReceiveBufferCallBack {0}, {1}", _requestedQuality, _hasFirstImage));
                        }
                        else if (IsVirtualDisplayMode())
                        {
                            GetVdsFullImage();
                        }
                    }
                    if (IsVirtualDisplayMode() && args.ImageData != null)
                    {
                        // The first image data in virtual display mode moves VDSStatus to
                        // RecvImage unless the session is stopped. The finally block then releases
                        // the image waiters.
                        if (VDSStatus != VDSResultEnum.StopVDS && VDSStatus != VDSResultEnum.RecvImage)
                        {
                            VDSStatus = VDSResultEnum.RecvImage;
                        }
                    }
                }
                else if (imageMode == AirFeatureTypeEnum.Camera)
                {
                    // Camera frames are dropped while a camera switch is in progress.
                    if (IsSwitchCamera)
                    {
                        Console.WriteLine("OnVdsSocectReceiveBufferCallBack.IsSwitchCamera: {0}", IsSwitchCamera);
                        return;
                    }
                    int iOrientation = _cameraOrientation;
                    // When the original orientation is -3, orientations 0 and 2 swap. For example,
                    // 0 becomes 2 and maps to Left instead of Right. Values outside 0 to 3 leave
                    // Rotation as parsed.
                    if (_cameraOriginalOrientation == -3)
                    {
                        if (iOrientation == 0)
                        {
                            iOrientation = 2;
                        }
                        else if (iOrientation == 2)
                        {
                            iOrientation = 0;
                        }
                    }
                    switch (iOrientation)
                    {
                        case 0:
                            //将后置摄像头由倒置变为正置，这样切换会平滑，不会出现上下旋转
                            args.Rotation = ScreenRotationEnum.Right;
                            break;
                        case 1:
                            //将前置摄像头由正置变为倒置，这样切换会平滑，不会出现上下旋转
                            args.Rotation = ScreenRotationEnum.Normal;
                            break;
                        case 2:
                            args.Rotation = ScreenRotationEnum.Left;
                            break;
                        case 3:
                            args.Rotation = ScreenRotationEnum.Bottom;
                            break;
                    }
                    // The first camera image is decoded only to learn its size, which becomes the
                    // display, real-screen and stored first rect. An invalid decode leaves
                    // _hasFirstImage false, so the next frame tries again. Later frames reuse
                    // _firstImageRect.
                    if (_hasFirstImage == false && args.ImageData != null)
                    {
                        var image = args.ImageData.ToImage();
                        if (image.IsValid())
                        {
                            _hasFirstImage = true;
                            args.DisplayRect = new CGRect(CGPoint.Empty, image.Size);
                            args.RealScreenRect = new CGRect(CGPoint.Empty, image.Size);
                            args.IsFirst = true;
                            _firstImageRect = args.DisplayRect;
                            DisplayResolution = args.DisplayRect;
                        }
                        image.DisposeEx();
                    }
                    else
                    {
                        args.DisplayRect = _firstImageRect;
                    }
                    // Camera frames are always passed on as MsgId 1.
                    args.MsgId = 1;
                    if (CameraStatus != CameraResultEnum.StopCamera && CameraStatus != CameraResultEnum.RecvImage)
                    {
                        CameraStatus = CameraResultEnum.RecvImage;
                    }
                }
                // Only frames with non-empty image data reach OnScreenshotCallback. A quality
                // change is reported only when it is nonzero, differs from CurrentQuality and
                // comes from the current display mode.
                if (args.MsgId != 99 && args.ImageData != null && args.ImageData.Length > 0)
                {
                    if ((int)args.Quality != 0 && args.Quality != CurrentQuality && imageMode == _displayMode)
                    {
                        CurrentQuality = args.Quality;
                        _airSocket.OnCallBack(AirMsgType.ChangedQuality, Device, "", GetCallbackValue("OnVdsSocectReceiveBufferCallBack"));
                    }
                    OnScreenshotCallback(args);
                }
                return;
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "OnVdsSocectReceiveBufferCallBack");
            }
            finally
            {
                // This runs on every exit, including early returns and exceptions, so any frame
                // that finds VDSStatus at RecvImage releases the image waiters.
                if (VDSStatus == VDSResultEnum.RecvImage)
                {
                    CloseWaitVdsRecvImage("OnVdsSocectReceiveBufferCallBack");
                }
            }
        }
    }
}
