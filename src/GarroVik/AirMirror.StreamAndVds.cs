/*
 * Builds usage statistics for mirroring and streaming sessions, and drives the start, stop, pause
 * and resume requests for stream mirroring and the virtual display (VDS) on a connected device.
 * Stream mirroring fetches server config through the lazily created Stream, sends a start request
 * and routes each failure code to an _airSocket callback. The VDS path runs Init_VDS or
 * Init_Stream_VDS, then StartVDS, which blocks until the first image arrives or 45 seconds pass.
 * The shared stopwatches ConnectWatch, RunApiWatch, GetTurnServerWatch and UseWatch are filled
 * during these calls and read later by the two log builders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Timers;
using GarroVik;
using CoreGraphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public partial class AirMirror : Foundation.NSObject,IDisposable
	{
		/// <summary>
		/// Builds a JSON record from session, device and timing data and queues it on
		/// AirDataCollector; any exception is logged as a warning, so the caller never sees a
		/// failure.
		/// </summary>
		private void SendMirrorUseLog(int state, int errorCode, string errorMsg)
		{
			try
			{
				int waitduration = 0;
				int usesecond = 0;
				// States 1 and 2 carry no error, so whatever code and message the caller passed
				// are dropped.
				if (state == 1 || state == 2)
				{
					errorCode = 0;
					errorMsg = "";
				}
				// States 0 and 1 report the connect wait; every other state reports usage time
				// instead, and the unused one stays 0.
				if (state == 0 || state == 1)
				{
					// The wait is floored at one second and truncated by the cast; 0.4 s gives 1,
					// 3.7 s gives 3.
					waitduration = (int)(ConnectWatch.TotalSeconds >= 1 ? ConnectWatch.TotalSeconds : 1);

					if (GetTurnServerWatch.TotalSeconds >= 1)
					{
						var getturnServerDuration = (int)GetTurnServerWatch.TotalSeconds;
					}
					if (RunApiWatch.TotalSeconds >= 1)
					{
						var runApiDuration = (int)RunApiWatch.TotalSeconds;
					}

				}
				else
				{
					usesecond = (int)(UseWatch.TotalSeconds >= 1 ? UseWatch.TotalSeconds : 1);
				}

				var data = new JObject();
				data.Add("useid", _airSocket.AccountID ?? "");
				data.Add("ip", Common.GetIPAddress());
				data.Add("devicetype", AirHelper.Biz_Device_Type);
				data.Add("errorcode", errorCode);
				data.Add("errormsg", errorMsg);
				data.Add("osversion", Common.GetOSVersion());
				data.Add("version", Common.GetSoftVersion(true));
				data.Add("nettype", Device.Status == AirDeviceStatus.Wan ? "wan" : "lan");
				data.Add("deviceAndroidId", _airSocket.UniqueID);
				data.Add("model", Device.Model);
				data.Add("deviceid", Device.DeviceID);
				data.Add("apiLevel", Device.SDKApiLevel);
				data.Add("appversion", Device.AppVersion);
				data.Add("time", DateTimeHelper.CurrentUnixSeconds);
				data.Add("state", state);
				data.Add("waitduration", waitduration);
				data.Add("linkResolveType", Device.LinkStatText);
				data.Add("accessibility", IsAccessibilityOn ? 1 : 0);
				data.Add("accessibilityAuth", _useLogFlag == true ? 1 : 0);
				data.Add("rootmode", _useLogValue);
				data.Add("session_id", Session);

				data.Add("usesecond", usesecond);
				AirDataCollector.Shares.AddTask(AirDataCollector.Shares.SendAirMirrorScreenshotStat, data.ToString(Formatting.None));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "JsonObject SendMirrorUseLog");
			}

		}

		/// <summary>
		/// Skipped entirely for remote-support devices. Otherwise it builds the streaming record,
		/// encrypts it with the business key and hands the encrypted string to the collector; only
		/// the plain JSON goes to the debug log.
		/// </summary>
		private void SendStreamingUseLog(int state, int errorCode, string errorMsg)
		{
			try
			{
				if (Device.IsRemoteSupport)
					return;

				float waitSeconds = 0;
				float safeModeSeconds = 0;
				float safeTurn = 0;
				float useSeconds = 0;
				string startTime = "";
				string endTime = "";
				if (state == 1 || state == 2)
				{
					errorCode = 0;
					errorMsg = "";
				}
				// As in the mirror log, states 0 and 1 report connect timings, and later states
				// report usage time taken from UseWatch.
				if (state == 0 || state == 1)
				{
					//不含打开安全窗口的弹窗时间
					if (SafeModeWatch.IsStarted == true)
					{
						// Pausing SafeModeWatch here keeps time spent on the safe-mode prompt out
						// of the reported figures.
						SafeModeWatch.Pause();
					}

					waitSeconds = (float)ConnectWatch.TotalSeconds;
					safeTurn = (float)GetTurnServerWatch.TotalSeconds;
					// RunApiWatch covers the start request, so its duration is sent as
					// phoneTime_Safe.
					safeModeSeconds = (float)RunApiWatch.TotalSeconds;
					// Start and end times stay empty strings when the watch holds no start value.
					startTime = ConnectWatch.IsStarted.HasValue ? ConnectWatch.StartUnixSeconds().ToString() : "";
					endTime = ConnectWatch.IsStarted.HasValue ? ConnectWatch.EndUnixSeconds().ToString() : "";
				}
				else
				{
					useSeconds = (float)UseWatch.TotalSeconds;
					startTime = UseWatch.IsStarted.HasValue ? UseWatch.StartUnixSeconds().ToString() : "";
					endTime = UseWatch.IsStarted.HasValue ? UseWatch.EndUnixSeconds().ToString() : "";
				}

				// Checks run in order: accessibility gives 3, root under AirMirror gives 1,
				// non-root under AirMirror gives 2, and anything else stays 0.
				int rootStatus = 0;
				if (IsAccessibilityOn)
				{
					rootStatus = 3;
				}
				else if (DisplayMode == AirFeatureTypeEnum.AirMirror)
				{
					if (Device.IsRoot)
					{
						rootStatus = 1;
					}
					else if (Device.IsNonRoot)
					{
						rootStatus = 2;
					}
				}

				// Both rates divide by useSeconds, which is still 0 in states 0 and 1, so those
				// records carry "5" and 0. Example: 1,000,000 bytes over 4 s gives "250000", and
				// 100 frames over 8 s truncates to 12.
				var fps = useSeconds == 0 ? "5" : (_totalImageBytes / useSeconds).ToString();
				var framerate = useSeconds == 0 ? 0 : (int)(TotalFrames / useSeconds);
				var imagesize = $"{_firstImageRect.Width}x{_firstImageRect.Height}";
				var isRemoteSupport = Device != null && Device.IsRemoteSupport && TokenManager.RS.IsValid;
				var json = new JObject();
				json.Add("session_id", Session);
				json.Add("featuretype", (int)Featuretype);
				json.Add("useid", ObjectExtension.IsValid(_airSocket) ? _airSocket.AccountID : "");
				json.Add("bindid", isRemoteSupport ? _airSocket.RS_Device_ID : _airSocket.Biz_DeviceID);
				json.Add("bindtype", isRemoteSupport ? AirHelper.RS_Device_Type.ToInt32() : AirHelper.Biz_Device_Type.ToInt32());
				json.Add("deviceid", Device.DeviceID);
				json.Add("devicetype", (int)Device.DeviceType);
				json.Add("framesformat", 1);
				json.Add("devicesubtype", isRemoteSupport ? AirHelper.RS_Device_Type.ToInt32() : AirHelper.Biz_Device_Type.ToInt32());
				json.Add("startTime", startTime);
				json.Add("endTime", endTime);
				// Candidate types and the TURN uri are reported only when UseStream is set;
				// otherwise the fields hold empty strings.
				json.Add("imgLocalCandidate", !UseStream ? "" : Stream?.Local_CandidateType ?? "");
				json.Add("imgRemoteCandidate", !UseStream ? "" : Stream?.Remote_CandidateType ?? "");
				json.Add("lagspan", _totalImageBytes.ToString());
				json.Add("buttons", "");
				json.Add("fps", fps);
				json.Add("remotewith", "");
				json.Add("imagesize", imagesize);
				json.Add("imagelength", framerate);
				json.Add("clipboard", "");
				json.Add("turn", UseStream ? Stream?.TurnNode?.Uri : "");
				json.Add("state", state);
				json.Add("errorcode", errorCode);
				json.Add("errormsg", errorMsg);
				json.Add("linktype", Device.Status == AirDeviceStatus.Lan ? 0 : 1);
				json.Add("bwe", _bwe ? 1 : 0);
				json.Add("version", Common.GetVersionNumber().ToString());
				json.Add("phoneTime", waitSeconds.ToRound(2));
				json.Add("phoneTime_Safe", safeModeSeconds.ToRound(2));
				json.Add("phoneSafeTime_Turn", safeTurn.ToRound(2));
				json.Add("garrovikversion", Device.AppVersion);
				json.Add("hasvocie", VoipDuration > 0 ? 1 : 0);
				json.Add("vocietime", VoipDuration);
				json.Add("rootstatus", rootStatus);
				json.Add("supportadjustvolume", _useLogFlag == true ? 1 : 0);
				json.Add("supportadjustbrightness", _useLogValue);
				var jsonText = json.ToString(Formatting.None);
				// The encrypted form is what is sent; the plain text is kept only for the debug
				// log line.
				var param = AirHelper.GetEncryptString(jsonText, AirCommon.Get_Business_Key);
				Log.Debug(jsonText, "DATA_Streaming_Json");
				AirDataCollector.Shares.SendStreamingLog(param, false);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "JsonObject SendMirrorUseLog");
			}
		}

		/// <summary>
		/// 媒体流
		/// </summary>
		public AirStreamClient Stream
		{
			// Assigning null disposes the current stream before clearing it; assigning a non-null
			// value replaces the field without disposing the old one.
			set
			{
				if (value == null)
					_stream?.Dispose();
				_stream = value;
			}
			get
			{
				// The getter creates a client for Device on first read, so reading Stream is never
				// null.
				if (_stream == null)
				{
					_stream = new AirStreamClient(Device);
				}
				return _stream;
			}
		}

		/// <summary>
		/// Reports its outcome only through _airSocket callbacks carrying the startStreaming
		/// callback object jo: config failure, request failure, use by another client, each server
		/// error code, or nothing when the stream starts.
		/// </summary>
		public void StartStreamMirror()
		{
			var jo = GetCallbackValue("startStreaming");
			// Fills the TURN, client and target nodes that the start URL is built from; without
			// them no request is made.
			if (Stream.GetServerConfig(AirFeatureTypeEnum.AirMirror))
			{
				string turnUri = Stream.TurnNode.Uri;
				string turnUserName = Stream.TurnNode.UserName;
				string turnPwd = Stream.TurnNode.Password;
				string key = Stream.ClientNode.Uri;
				string account = Stream.TargetNode.Client;
				string uid = Stream.TargetNode.UserName;
				string pwd = Stream.TargetNode.Password;
				int mode = 1;
				// The argument order must match the placeholders in URL_START_STREAM.
				var url = string.Format(AirPhoneInterface.URL_START_STREAM, turnUri, turnUserName, turnPwd, AirHelper.Biz_Device_Type, key, uid, pwd, account, mode);
				// Timing only this request gives the safe-mode figure used by SendStreamingUseLog.
				RunApiWatch.Start();
				var result = ExecuteRequest(url, 60, 90, false, true, false, false);
				RunApiWatch.Finish();
				if (result.Code == 1)
				{
					var json = result.Value.ToObject<JsonObject>();
					if (json != null)
					{
						//是否安全模式
						if (AirConfig.Shares.AllowsVisibleSafeMode)
						{
							// Safe mode is read from the reply only when the config allows a
							// visible safe mode; otherwise SafeMode keeps its earlier value.
							SafeMode = json.GetInt(CommonKeys.safemode) == 1 ? SafeModeEnum.Normal : SafeModeEnum.None;
							if (SafeMode == SafeModeEnum.Normal)
							{
								var safeTipType = json.GetInt(CommonKeys.safemodetip);
								SetSafeMode(SafeModeStatusEnum.Open, safeTipType);
							}
						}

						// Both flags can be true only for devices matching IsEQAndroid7x, whatever
						// the reply says.
						IsAccessibilityOn = Device.IsEQAndroid7x() && json.GetInt(CommonKeys.isAccessibilityOn) == 1;
						IsSupportMultiGesture = Device.IsEQAndroid7x() && json.GetInt(CommonKeys.gesturemode) == 1;
						// A missing rootmode key gives Unknow rather than the enum value for 0.
						Device.RootState = json.ContainsKey(CommonKeys.rootmode) ? (AirRootState)json.GetInt(CommonKeys.rootmode) : AirRootState.Unknow;
						Log.Information("DATA_StartStreaming_Result", Device.Info, Device.RootState, IsAccessibilityOn);

						// A result of 1 means the device accepted; any other value falls through
						// to the error-code switch.
						if (json.GetInt(CommonKeys.result) == 1)
						{
							//返回成功 判断是否会用 webrtc 视频
							var webrtc = WebRTCStateEnum.Unknow;
							//WebRTC
							var webrtcObj = json.GetObject(CommonKeys.webrtcparam);
							if (webrtcObj != null)
							{
								Version = webrtcObj.GetLong(CommonKeys.version);
								webrtc = (WebRTCStateEnum)webrtcObj.GetInt(CommonKeys.WebRTC);
							}
							// A WebRTC state of Connected means another client holds the stream,
							// so the link is marked UseByOther and nothing starts.
							if (webrtc == WebRTCStateEnum.Connected)
							{
								//被其他客户端使用
								Device.LinkState = LinkDeviceStateEnum.UseByOther;
								_airSocket.OnCallBack(AirMsgType.RtcUseByOtherClient, Device, "", jo);
								return;
							}
							// A non-root device with accessibility on returns with no callback.
							// Past this check IsAccessibilityOn is always false before the stream
							// starts.
							if (!Device.IsRoot && IsAccessibilityOn)
							{
								//不支持投屏
								return;
							}
							else
							{
								IsAccessibilityOn = false;
							}

							// The MQTT key must be set before StartStream, which runs with the
							// current Device.
							Stream.MqttKey = json.GetString(CommonKeys.key, false);
							Stream.StartStream(Device);
							return;
						}
						else
						{
							// With accessibility on, a failure reply returns with no callback at
							// all.
							if (IsAccessibilityOn)
							{
								//不支持投屏
								return;
							}
							var vncalive = json.GetInt(CommonKeys.vncalive);
							var errorcode = json.GetInt(CommonKeys.errorcode);
							var errormsg = errorcode.ToString();
							// Each error code maps to a distinct callback; codes 3 and 4 share
							// RtcRootNotAllow, and unlisted codes report RtcConnectFail. The code
							// itself is passed as the message text.
							switch (errorcode)
							{
								case 0:
									_airSocket.OnCallBack(AirMsgType.RtcRootFail, Device, errormsg, jo);
									break;
								case 1:
									// Only the not-root case adds vncalive to the callback object.
									jo.Add(CommonKeys.vncalive, vncalive);
									_airSocket.OnCallBack(AirMsgType.RtcNotRoot, Device, errormsg, jo);
									break;
								case 2:
									_airSocket.OnCallBack(AirMsgType.RtcInvalidMqtt, Device, errormsg, jo);
									break;
								case 3:
								case 4:
									_airSocket.OnCallBack(AirMsgType.RtcRootNotAllow, Device, errormsg, jo);
									break;
								case 5:
									_airSocket.OnCallBack(AirMsgType.RtcRootBreak, Device, errormsg, jo);
									break;
								case 8:
									_airSocket.OnCallBack(AirMsgType.AELimitScreenshot, Device, errormsg, jo);
									break;
								default:
									_airSocket.OnCallBack(AirMsgType.RtcConnectFail, Device, errormsg, jo);
									break;
							}
							return;
						}
					}
				}
				// A request that fails or returns no object lands here and reports a connect failure;
				// a failed server config reaches the callback below.
				_airSocket.OnCallBack(AirMsgType.RtcConnectFail, Device, "", jo);
				return;
			}
			//无正确返回
			_airSocket.OnCallBack(AirMsgType.RtcGetConfigFail, Device, "", jo);
		}

		#region StreamClient

		/// <summary>
		/// 媒体流是否停止
		/// </summary>
		public void StopStreaming(bool forcedStop = false)
		{
			// Does nothing when no stream was ever created, because it reads the field and not the
			// lazily creating property.
			if (_stream != null)
				_stream.Stop(forcedStop);
		}

		#endregion
		public void SendStreamGesture(SwipeGesture gesture)
		{
			var message = new List<byte>();

			try
			{
				// The message is three bytes: 0x20, 0x01, then the gesture's enum value cast to a
				// byte.
				message.Add(0x20);
				message.Add(0x01);
				message.Add((byte)gesture);
				SendStreamRemote(message.ToArray());
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendVDSGesture");
			}
			finally
			{
				message.Clear();
			}
		}

		#region AirVDS

		/// <summary>
		/// VDS 状态
		/// </summary>
		public VDSResultEnum VDSStatus
		{
			get
			{
				return _vdsStatus;
			}
			set
			{
				// Logs only real changes, recording the new value and then the previous one.
				if (_vdsStatus != value)
				{
					Log.Information("[iOS]DATA_AirMirror_VDSStatus", value, Device.Info, _vdsStatus);
					_vdsStatus = value;
				}
			}
		}

		/// <summary>
		/// Resets the token and the authorization and image flags, then sends the VDS init request.
		/// On a LAN link the URL is sent as it is.
		/// </summary>
		public VDSResultEnum Init_VDS()
		{
			ResetToken();
			_isVdsAuthorized = false;
			_acceptsImages = true;
			VDSStatus = VDSResultEnum.Unknow;
			string url = AirPhoneInterface.URL_INIT_VDS;
			//如果是LAN 地址不用传
			if (Device.Status != AirDeviceStatus.Lan)
			{
				// On any other link a forwarding websocket must come up first. Its URL, carrying
				// the device id and a key derived from it, is URL-encoded and appended; if the
				// socket fails, the call returns before any request.
				if (CreateWebsocketToWss("websocket_listen"))
				{
					var deviceId = Device.DeviceID;
					// The key is an MD5 of the salt joined with the MD5 of the device id plus the
					// salt.
					var randomKey = ObjectExtension.ToMD5(Common.TOKEN_SALT + ObjectExtension.ToMD5(deviceId + Common.TOKEN_SALT));
					var listenUrl = string.Format("{0}?key={1}&random_key={2}", VncSocket.Url, deviceId, randomKey);
					url += string.Format("&websocket_listen={0}", WebHelper.Shares.UrlEncode(listenUrl));
				}
				else
				{
					//为什么错误 因为后台有多个socket ws2wss 异常其他的socket 负责 vnc 会失败
					return VDSResultEnum.GetWebSocketUrlFailed;
				}
			}
			var result = ExecuteVdsRequest(url, true, false, true);
			// SafeMode is updated only on success, so a failed init keeps the previous mode.
			if (result.Code == VDSResultEnum.None)
			{
				SafeMode = result.IsSafeMode ? SafeModeEnum.Normal : SafeModeEnum.None;
			}
			return result.Code;
		}


		public VDSResultEnum Init_Stream_RemoteSupport()
		{
			ResetToken();
			Log.Information("DATA_StreamMirror_RS_Init", Device?.Info, RunTimestamp);
			VDSResultEnum result = VDSResultEnum.Unknow;
			// This timing spans both the config fetch and pushing the client node data to the
			// device pipe.
			RunApiWatch.Start();
			if (Stream.GetServerConfig(AirFeatureTypeEnum.VirtualDisplay))
			{
				if (Device.PipeWebSocket.SetRemoteSupportConfig(Stream.ClientNode.Data))
				{
					result = VDSResultEnum.None;
				}
				else
				{
					result = VDSResultEnum.SetRemoteSupportConfigFailed;
				}
			}
			else
			{
				result = VDSResultEnum.GetServerConfigFailed;
			}
			RunApiWatch.Finish();
			return result;
		}
		public VDSResultEnum Init_Stream_VDS()
		{
			ResetToken();
			VDSStatus = VDSResultEnum.Unknow;
			VDSResultEnum vDSResult = VDSResultEnum.Unknow;
			if (Stream.GetServerConfig(AirFeatureTypeEnum.VirtualDisplay))
			{
				// The client, target and TURN nodes come from the config fetched just above, in
				// the order URL_START_VDS_STREAM expects.
				string url = string.Format(AirPhoneInterface.URL_START_VDS_STREAM, Stream.ClientNode.Uri, Stream.TargetNode.Client, Stream.TargetNode.UserName, Stream.TargetNode.Password,
					 Stream.TurnNode.Uri, Stream.TurnNode.UserName, Stream.TurnNode.Password);
				RunApiWatch.Start();
				var result = ExecuteVdsRequest(url, true, false, true);
				RunApiWatch.Finish();
				if (result.Code == VDSResultEnum.None)
				{
					// On success the MQTT key from the reply is stored on Stream and safe mode is
					// updated.
					Stream.MqttKey = result.MqttKey;
					SafeMode = result.IsSafeMode ? SafeModeEnum.Normal : SafeModeEnum.None;
				}
				vDSResult = result.Code;
			}
			else
			{
				vDSResult = VDSResultEnum.GetServerConfigFailed;
			}
			return vDSResult;
		}

		/// <summary>
		/// Sets VDSStatus to StartVDS, sends the start request and, unless stopped, opens the
		/// forwarding socket, applies the requested quality and waits for the first frame.
		/// </summary>
		public VDSResultEnum StartVDS()
		{
			ResetToken();
			VDSStatus = VDSResultEnum.StartVDS;
			var result = ExecuteVdsRequest(AirPhoneInterface.URL_START_VDS, false, true, true).Code;
			if (result == VDSResultEnum.None && !IsStopped)
			{
				if (CreateForwardSocket("websocket_listen"))
				{
					SetVdsQuality(_requestedQuality);
					WaitVdsRecvImage();
					// Stop is checked first: a stop request, IsStopped, or a switch away from
					// VirtualDisplay during the wait gives StopVDS even if a frame arrived.
					if (VDSStatus == VDSResultEnum.StopVDS || IsStopped || _displayMode != AirFeatureTypeEnum.VirtualDisplay)
					{
						//已经调用停止VDS 或已经转为远程截图
						result = VDSResultEnum.StopVDS;
					}
					else if (VDSStatus != VDSResultEnum.RecvImage)
					{
						//手动失败 接收不到第一帧图片
						result = VDSResultEnum.CantRecvImage;
					}
					else
					{
						result = VDSResultEnum.RecvImage;
					}
				}
				else
				{
					result = VDSResultEnum.WebsocketConnectFailed;
				}
			}
			return result;
		}

		/// <summary>
		/// 等待接收第一帧图片，最多45秒
		/// </summary>
		private void WaitVdsRecvImage()
		{
			// Each call creates a fresh unsignaled event and blocks the calling thread until it is
			// signaled or 45000 ms pass.
			_vdsRecvImageEvent = new ManualResetEvent(false);
			if (_vdsRecvImageEvent != null)
			{
				_vdsRecvImageEvent.WaitOne(45000);
			}
		}

		public void StopVDS(bool forcedStop = false, long runTimestamp = 0L)
		{
			// The flags are cleared and the first-frame wait is closed before any teardown
			// request.
			_isVdsAuthorized = false;
			_acceptsImages = false;
			CloseWaitVdsRecvImage("Stop VDS");
			// Streamed VDS stops through the stream client; direct VDS sends a stop request to the
			// device and only logs its result.
			if (_useStream)
			{
				StopStreaming(forcedStop);
			}
			else
			{
				var result = ExecuteVdsRequest(AirPhoneInterface.Url_STOP_VDS, false, true, false);
				Log.Debug("DATA_Stop_VDS", Device?.Info, result.ToString());
			}
			if (ImeStatus)
			{
				SwitchIme(0, true);
			}
			// runTimestamp is passed through to the websocket teardown.
			StopVDSWebsocket(runTimestamp);
		}

		/// <summary>
		/// State 0 pauses and any other value resumes. Streamed VDS adds the display mode to the
		/// URL, and IsPause changes only when the request succeeds.
		/// </summary>
		public VDSResultEnum Pause(int state = 0)
		{
			string url = "";
			if (_useStream)
			{
				url = string.Format(AirPhoneInterface.URL_PAUSE_STREAM_VDS, state, (int)_displayMode);
			}
			else
			{
				url = string.Format(AirPhoneInterface.URL_PAUSE_VDS, state);
			}

			var result = ExecuteVdsRequest(url, true, false, true);
			if (result.Code == VDSResultEnum.None)
			{
				if (state == 0)
				{
					IsPause = true;
				}
				else
				{
					IsPause = false;
				}
			}
			return result.Code;
		}

		public VDSResultEnum Resume()
		{
			// Resume is Pause(1). For direct VirtualDisplay a full image is requested afterward,
			// even if the resume request failed.
			VDSResultEnum result = Pause(1);
			if (_displayMode == AirFeatureTypeEnum.VirtualDisplay && !_useStream)
			{
				GetVdsFullImage();
			}
			return result;
		}
		#endregion
	}
}
