/*
 * Part of AirMirror that counts screen frames and image bytes, handles events from the VNC
 * websocket, and sends control packets over it: heartbeat, quality, session token and refresh. It
 * also builds usage reports and queues them on AirDataCollector.Shares. OnScreenshotCallback fills
 * the counters, the watches and the peak byte window, and SendVncLockOperation and the use-log
 * builders later read them. When the socket opens, the handler records the open time, clears the
 * per-connection flags, sends a session packet in AirMirror mode and then starts the heartbeat.
 * SendUseLog picks a report builder from the stream flag and the capture mode.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using Foundation;
using GarroVik;

namespace GarroVik
{
    public partial class AirMirror : NSObject
    {
        /// <summary>
        /// Sends a one-byte packet, but only while the socket is alive and the device status is
        /// Wan. In any other state the call does nothing.
        /// </summary>
        private void SendHeartBeatPacket()
        {
            if (this._vncWebSocket.IsAlive() && this.Device.Status == AirDeviceStatus.Wan)
            {
                var data = new Byte[] { 0x02 };
                this._vncWebSocket.Send(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Returns at once while frames are being dropped, so a dropped frame changes no counter
        /// and never reaches the subscriber. The first delivered frame starts UseWatch, and
        /// ConnectWatch is finished if it is still running.
        /// </summary>
        public void OnScreenshotCallback(AirMirrorScreenshotArgs args)
        {
            if (this._isDroppingFrames)
                return;

            if (this.UseWatch.IsStarted != true)
            {
                this.UseWatch.Start(false);
            }

            if (this.ConnectWatch.IsStarted == true)
            {
                this.ConnectWatch.Finish();
            }

            // In stream mode the byte total is overwritten from Stream.BytesRecv instead of being
            // added to. TotalFrames is still 0 on the first counted frame because the increment
            // comes later, so the first image rectangle and the window start are captured exactly
            // once.
            if (this.UseStream)
            {
                if (this.TotalFrames == 0)
                {
                    this._firstImageRect = args.DisplayRect;
                    this._speedWindowStart = DateTime.Now;
                }
                this._totalImageBytes = this.Stream.BytesRecv;
            }
            else if (args.ImageData != null)
            {
                // The frame's bytes join the current window before the window is checked. So on a
                // rollover the frame that closes the window is counted in the window that gets
                // compared against the peak.
                this._windowBytes += args.DataLength;
                // A zero byte total marks the first frame that carries data, and it starts both
                // the speed window and the use timer used by SendVncLockOperation.
                if (this._totalImageBytes == 0)
                {
                    this._speedWindowStart = DateTime.Now;
                    this._useStartTime = DateTime.Now;
                }
                else
                {
                    // The window is only checked when a frame arrives, so a window can run well
                    // past one second. Example: 1,000,000 bytes by 1.3 s sets a peak of 1,000,000
                    // if the old peak was lower, then the count resets to 0.
                    if (DateTimeHelper.GetCostSeconds(this._speedWindowStart) >= 1)
                    {
                        if (this._windowBytes > this._maxWindowBytes)
                            this._maxWindowBytes = this._windowBytes;
                        this._speedWindowStart = DateTime.Now;
                        this._windowBytes = 0;
                    }
                }
                this._totalImageBytes += args.DataLength;
            }

            // The counter goes up even when ImageData is null in non-stream mode. CurrentFrame and
            // Frames both get the same running count before the subscriber is called.
            this._totalFrames++;
            args.CurrentFrame = this._totalFrames;
            args.Frames = this._totalFrames;
            this._screenshotCallBack?.Invoke(this, args);
        }

        public void OnOrientationChanged(Int32 orientation)
        {
            this._orientationChanged?.Invoke(this, orientation);
        }

        /// <summary>
        /// The setter lets callers reset the count, and OnScreenshotCallback treats a count of 0 as
        /// the first frame of a stream.
        /// </summary>
        public Int64 TotalFrames { get { return this._totalFrames; } set { this._totalFrames = value; } }

        public Int64 DropFrames { get { return this._dropFrameCount; } set { this._dropFrameCount = value; } }

        public DateTime LasterCloseTime { get { return this._lastCloseTime; } set { this._lastCloseTime = value; } }

        public void OnStreamStateChanged(AirStreamClient sender)
        {
            this._streamStateChanged?.Invoke(sender, EventArgs.Empty);
        }

        public Boolean UseStream
        {
            get
            {
                return this._useStream;
            }
        }

        /// <summary>
        /// Setting true signals _eventWaiting, if one exists, to release a waiter, and then stores
        /// the flag. Setting false only stores the flag and leaves the event as it is.
        /// </summary>
        private bool IsVncReady
        {
            get
            {
                return this._isVncReady;
            }
            set
            {
                if (value)
                {
                    if (this._eventWaiting != null)
                    {
                        this._eventWaiting.Set();
                    }
                }
                this._isVncReady = value;
            }
        }

        /// <summary>
        /// Ignores errors whose sender is not the current _vncWebSocket instance, and any error
        /// after IsStopped. Otherwise it logs the error and reports a close with the WebSocketError
        /// code.
        /// </summary>
        void OnVncSocketError(Object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            if (!sender.Equals(this._vncWebSocket))
            {
                return;
            }

            if (this.IsStopped)
            {
                return;
            }

            Log.Information("VncSocket-Error", new object[]
            {
                e.Exception,
                this.Device?.Info,
            });

            this.OnCloseVncSocketCallBack(true, (int)MCSErrorEnum.WebSocketError);
        }

        /// <summary>
        /// Closed events from the current socket are only logged here. No close callback runs,
        /// unlike in the error handler.
        /// </summary>
        void OnVncSocketClosed(Object sender, EventArgs e)
        {
            if (!sender.Equals(this._vncWebSocket))
            {
                return;
            }

            if (this.IsStopped)
            {
                return;
            }

            Log.Information("VncSocket-OnClosed", new object[]
            {
                this.Device?.Info,
            });
        }

        /// <summary>
        /// Unlike the error and close handlers, this one has no IsStopped check. The recorded open
        /// time later becomes the start timestamp in SendVncLockOperation.
        /// </summary>
        void OnVncSocketOpened(Object sender, EventArgs e)
        {
            if (!sender.Equals(this._vncWebSocket))
            {
                return;
            }

            Log.Information("VncSocket-Opend", new object[]
            {
                this.Device?.Info,
                this._runTimestamp,
            });

            this._socketOpenTime = DateTime.Now;

            this.ResetParams();

            if (this.IsAirMirrorMode())
            {
                this.SendSessionPacket("vncConnect");
            }

            this.StartHeartBeat();
        }


        /// <summary>
        /// Assigns _isVncReady directly rather than through IsVncReady, so clearing the flag does
        /// not signal _eventWaiting.
        /// </summary>
        private void ResetParams()
        {
            this._noImageRefreshCount = 0;
            this._hasReceivedData = false;
            this._hasFirstImage = false;
            this._isVncReady = false;
        }

        /// <summary>
        /// StreamConnected is 1 when IceConnected is true, 0 when it is false, and -1 when it has
        /// neither value. The "Port" key carries _runTimestamp.
        /// </summary>
        public JsonObject GetCallbackValue(String fromModule)
        {
            var result = new JsonObject()
            {
                { "Port", this._runTimestamp },
                { "Feature", (Int32)this._displayMode },
                { "FromModule", fromModule },
                { "StreamConnected",  this.Stream.IceConnected == true ? 1 : (this.Stream.IceConnected == false ? 0 : -1) },
                { AirCommonKey.HASH_CODE, this.GetHashCode() },
            };
            return result;
        }

        /// <summary>
        /// The virtual overload ignores hasReceivedImage and passes the status name as fromModule.
        /// </summary>
        public virtual JsonObject GetCallbackValue(AirDeviceStatus status, Boolean hasReceivedImage)
        {
            return this.GetCallbackValue(status.ToString());
        }

        /// <summary>
        /// Builds four 4-byte big-endian words: 0x30, 8, a flag and the quality value. The flag is
        /// 1 for D_HD or HD, else 0. Only the low byte of the quality value is kept by the Byte
        /// cast. Example: HD gives a third word of 1 and a last byte of (Byte)HD.
        /// </summary>
        public void SetVncQuality(AirMirrorQualityEnum quality, String fromModule)
        {
            Int32 type = (Int32)quality;
            var ostype = (quality == AirMirrorQualityEnum.D_HD || quality == AirMirrorQualityEnum.HD) ? 1 : 0;

            Log.Verbose("Set Vnc Quality", new object[]
            {
                this.Device.Info,
                quality,
                fromModule,
            });

            //Length of whole command: 16 bytes

            Byte[] command = { 0x00, 0x00, 0x00, 0x30, 0x00, 0x00, 0x00, 0x08, 0x00, 0x00, 0x00, (Byte)ostype, 0x00, 0x00, 0x00, (Byte)type };

            if (this._vncWebSocket.IsAlive())
            {
                this._vncWebSocket.Send(command, 0, command.Length);
            }

            // These two steps run even when the socket is not alive. The requested quality is
            // stored and _hasFirstImage is cleared either way.
            this._hasFirstImage = false;

            this._requestedQuality = quality;
        }

        /// <summary>
        /// In virtual display mode it sends the text command "session refresh\n" when the socket is
        /// alive. In AirMirror mode it resends the session packet, which checks the socket itself.
        /// In any other mode, such as camera, nothing is sent.
        /// </summary>
        public void GetVdsFullImage()
        {
            if (this.IsVirtualDisplayMode())
            {
                if (this._vncWebSocket.IsAlive())
                {
                    this._vncWebSocket.Send("session refresh\n");
                    return;
                }
            }
            else if (this.IsAirMirrorMode())
            {
                this.SendSessionPacket("vdsFullScreenOperation");
            }
        }

        private void SendSessionPacket(String fromModule)
        {
            Log.Debug("SendSessionPacket", new object[]
            {
                this.Device?.Info,
                fromModule,
            });

            // The tokens are chained: the client token hashes the timestamp plus the salt, and the
            // session token hashes the client token plus the salt. Both sides must use the same
            // timestamp and salt.
            var clientToken = (this.NonRootPara.Timestamp + Common.TOKEN_SALT).ToMD5();
            var sessionToken = (clientToken + Common.TOKEN_SALT).ToMD5();

            // Layout: three 4-byte integers (10, 76 and the timestamp), then the two tokens as
            // UTF-8 text. The 76 is a constant and is not computed from the token lengths.
            var packet = new List<Byte>();
            packet.AddRange((10).ToBytes(4));
            packet.AddRange((76).ToBytes(4));
            packet.AddRange(this.NonRootPara.Timestamp.ToBytes(4));
            packet.AddRange(Encoding.UTF8.GetBytes(clientToken));
            packet.AddRange(Encoding.UTF8.GetBytes(sessionToken));

            if (this._vncWebSocket.IsAlive())
            {
                this._vncWebSocket.Send(packet.ToArray(), 0, packet.Count);
            }

        }

        /// <summary>
        /// Gathers one session summary. The start is the socket open time and the end is now. Use
        /// seconds are measured from _useStartTime, which is set by the first non-stream image. The
        /// peak one-second byte window goes under "max_speed".
        /// </summary>
        private void SendVncLockOperation(Boolean status, String fromModule)
        {
            var current = DateTimeHelper.ToUnixMilliseconds(this._socketOpenTime);
            var timestamp = DateTimeHelper.CurrentUnixMilliseconds;
            var costSeconds = DateTimeHelper.GetCostSeconds(this._useStartTime);
            // The category takes AirMirror first, then Camera, then VirtualDisplay. The remote
            // flag picks the RS or Biz device type, connect ID and region.
            var category = this.IsAirMirrorMode() ? AirFeatureTypeEnum.AirMirror : this.IsCameraMode() ? AirFeatureTypeEnum.Camera : AirFeatureTypeEnum.VirtualDisplay;
            var isRemote = this.Device != null && this.Device.IsRemoteSupport && TokenManager.RS.IsValid;

            var content = new Newtonsoft.Json.Linq.JArray { new Newtonsoft.Json.Linq.JObject {
                {  AirCommonDefination.UI_ACCOUNT_ID, !ObjectExtension.Invalid(this._airSocket) ? (this._airSocket.AccountID ?? "") : "" },
                {  AirCommonDefination.UI_DEVICE_TYPE, isRemote ? AirHelper.RS_Device_Type : AirHelper.Biz_Device_Type },
                {  AirCommonDefination.UI_UNIQUE_ID, this._airSocket.UniqueID },
                {  AirCommonDefination.UI_INNER_DEVICE_ID, this.Device.DeviceID },
                {  AirCommonDefination.UI_API_CONNECT_DEVICE_ID, isRemote ? this._airSocket.RS_Device_ID : this._airSocket.Biz_DeviceID },
                {  AirCommonDefination.UI_START_TIME_STAMP, current.ToString() },
                {  AirCommonDefination.UI_END_TIME_STAMP, timestamp.ToString() },
                {  AirCommonDefination.UI_MAX_FRAME_SPEED, ((Int32)this._firstImageSeconds).ToString() },
                {  AirCommonDefination.UI_API_USE_SECOND, ((Int32)costSeconds).ToString() },
                {  AirCommonDefination.UI_FROM_MODULE, fromModule },
                {  AirCommonDefination.UI_TOTAL_IMAGE_DATA_SIZE, this._totalImageBytes.ToString() },
                {  AirCommonDefination.UI_TOTAL_IMAGE_SENT, this._totalFrames.ToString() },
                {  "max_speed", this._maxWindowBytes.ToString() },
                {  AirCommonDefination.UI_REGION, isRemote ? this._airSocket.RSUser.Country : this._airSocket.BizUser.Country },
                {  AirCommonDefination.UI_BIZ_DEVICE_FEATURE, ((Int32)category).ToString() },
                {  AirCommonDefination.UI_SUCCESS, ObjectExtension.Compare(fromModule, "SUCCESS") ? 1 : 2 },
                {  AirCommonDefination.UI_APP_VERSION, this.Device.AppVersion },
                {  AirCommonDefination.UI_LOG_VERSION, Common.GetVersionNumber() },
                {  AirCommonDefination.UI_LAN_STATUS, this.Device.Status == AirDeviceStatus.Lan ? 0 : 1 },
            },
            };
            // The single record is wrapped in an array under UI_DATA and serialized without
            // indentation before queueing. Unlike the use-log builders, this method has no
            // try/catch, so an exception reaches the caller.
            var content_and_signature = new Newtonsoft.Json.Linq.JObject
            {
                new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_DATA,content),
            };

            var json = content_and_signature.ToString(Newtonsoft.Json.Formatting.None);

            AirDataCollector.Shares.AddTask(AirDataCollector.Shares.SendBizForwardClient, json);
        }

        // 发送使用日志接口
        public void SendUseLog(Int32 status, Int32 errorCode, String errorText)
        {
            // Stream mode is checked first, so it wins over every capture type. The method falls
            // back to SendVirtualDisplayUseLog when no other case matches.
            if (this.UseStream) this.SendStreamModeUseLog(status, errorCode, errorText);
            else if (IsAirMirrorMode()) { this.SendWindowsUseLog(status, errorCode, errorText); }
            else if (this.IsCameraMode()) { this.SendTVUseLog(status, errorCode, errorText); }
            else this.SendVirtualDisplayUseLog(status, errorCode, errorText);
        }

        

        /// <summary>
        /// Success and Abort clear the error code and text. Success and ErrorOccured report connect
        /// seconds, and other statuses report use seconds. The other field stays 0. Watch times are
        /// cut to whole seconds with a minimum of 1, so 0.4 s gives 1 and 7.9 s gives 7.
        /// </summary>
        void SendWindowsUseLog(Int32 status,Int32 errorCode,String errorText)
        {
            try
            {
                if (status == (Int32)AirMirrorUseLogStatusEnum.Success || status == (Int32)AirMirrorUseLogStatusEnum.Abort)
                {
                    errorCode = 0;
                    errorText = "";
                }

                var connectCostSeconds = 0;
                var useCostSeconds = 0;

                if (status == (Int32)AirMirrorUseLogStatusEnum.Success || status == (Int32)AirMirrorUseLogStatusEnum.ErrorOccured)
                {
                    connectCostSeconds = (this.ConnectWatch.TotalSeconds < 1 ? 1 : (Int32)this.ConnectWatch.TotalSeconds);
                }
                else
                {
                    useCostSeconds = (this.UseWatch.TotalSeconds < 1 ? 1 : (Int32)this.UseWatch.TotalSeconds);
                }
                // UI_COST_SECONDS carries the current Unix seconds, and the start timestamp is
                // sent empty. Most values are strings, but connect seconds and use seconds stay
                // numbers.
                var dict = new Newtonsoft.Json.Linq.JObject
                {
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_ACCOUNT, this._airSocket.BizUser?.Account ?? ""),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_ACCOUNT_ID, this._airSocket.AccountID ?? ""),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_INTERFACE_TYPE, "0"),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_USE_STATUS, status.ToString()),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_LOCAL_IP, Common.GetIPAddress()),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_ERROR_CODE, errorCode.ToString()),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_ERROR_INFO, errorText),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_LAN_STATUS, this.Device.Status == AirDeviceStatus.Wan ?"0":"1"),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_OS_VERSION, Common.GetOSVersion()),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_LOG_VERSION, Common.GetSoftVersion(true)),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_MAC_ADDRESS, AirCommon.GetMacAddress()),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_DEVICE_TYPE,  AirHelper.Biz_Device_Type),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_DEVICE_MODEL, this.Device.Model),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_DEVICE_ID, this.Device.DeviceID),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_API_LEVEL, this.Device.SDKApiLevel),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_APP_VERSION, this.Device.AppVersion),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_START_TIME_STAMP, string.Empty),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_COST_SECONDS, DateTimeHelper.CurrentUnixSeconds),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_IS_COMPUTER_ROOT, this.Device.IsRoot ?"0":"1"),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_IS_ANDROID_ROOT, "1"),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_COMPANY, this.Device.Manufacturer),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_CONNECT_COST_SECOND, connectCostSeconds),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_LINK_TYPE, this.Device.LinkStatText),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_IS_WEBRTC, this._useLogFlag == true ? 1 : 0),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_WEBRTC_USECONDS, this._useLogValue),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_SESSION_ID, this.Session),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_API_USE_SECOND, useCostSeconds),
                };
                // The compact JSON is encrypted with the business key before it is queued. Any
                // exception here or above is logged as a warning and swallowed, so no report is
                // queued.
                var encryptString = AirHelper.GetEncryptString(dict.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
                AirDataCollector.Shares.AddTask(AirDataCollector.Shares.SendAirMirrorUseLog, encryptString);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "");
            }
        }

        /// <summary>
        /// Uses the same status rules as SendWindowsUseLog but sends fewer fields. The error code
        /// stays a number here.
        /// </summary>
        void SendTVUseLog(Int32 status, Int32 errorCode, String errorText)
        {
            try
            {
                if (status == (Int32)AirMirrorUseLogStatusEnum.Success || status == (Int32)AirMirrorUseLogStatusEnum.Abort)
                {
                    errorCode = 0;
                    errorText = "";
                }

                var connectCostSeconds = 0;
                var useCostSeconds = 0;

                if (status == (Int32)AirMirrorUseLogStatusEnum.Success || status == (Int32)AirMirrorUseLogStatusEnum.ErrorOccured)
                {
                    connectCostSeconds = (this.ConnectWatch.TotalSeconds < 1 ? 1 : (Int32)this.ConnectWatch.TotalSeconds);
                }
                else
                {
                    useCostSeconds = (this.UseWatch.TotalSeconds < 1 ? 1 : (Int32)this.UseWatch.TotalSeconds);
                }
                var dict = new Newtonsoft.Json.Linq.JObject
                {
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_ACCOUNT_ID, this._airSocket.AccountID ?? ""),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_LOCAL_IP, Common.GetIPAddress()),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_DEVICE_TYPE, AirHelper.Biz_Device_Type),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_ERROR_CODE, errorCode),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_ERROR_INFO, errorText),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_OS_VERSION, Common.GetOSVersion()),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_LOG_VERSION, Common.GetSoftVersion(true)),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_LAN_STATUS, this.Device.Status == AirDeviceStatus.Wan ?"0":"1"),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_UNIQUE_ID, this._airSocket.UniqueID),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_DEVICE_MODEL, this.Device.Model),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_DEVICE_ID, this.Device.DeviceID),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_API_LEVEL, this.Device.SDKApiLevel),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_APP_VERSION, this.Device.AppVersion),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_COST_SECONDS, DateTimeHelper.CurrentUnixSeconds),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_USE_STATUS, status.ToString()),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_CONNECT_COST_SECOND, connectCostSeconds),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_LINK_TYPE, this.Device.LinkStatText),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_SESSION_ID, this.Session),
                    new Newtonsoft.Json.Linq.JProperty(AirCommonDefination.UI_API_USE_SECOND, useCostSeconds),
                };

                // The payload is queued as plain compact JSON without encryption, to the camera
                // sender instead of the AirMirror use-log sender.
                AirDataCollector.Shares.AddTask(AirDataCollector.Shares.SendAirMirrorCamera, dict.ToString(Newtonsoft.Json.Formatting.None));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "");
            }
        }
    }
}
