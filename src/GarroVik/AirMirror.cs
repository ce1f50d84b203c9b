namespace GarroVik
{
	using System;
	using System.IO;
	using System.Net;
	using System.Collections.Concurrent;
	using System.Linq;
	using System.Text;
	using System.Diagnostics;
	using System.Security.Cryptography;
	using System.Net.NetworkInformation;
	using System.Security.Cryptography.X509Certificates;
	using System.Data;
	using Mono.Data.Sqlite;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using AppKit;
	using CoreGraphics;
	using CoreImage;
	using Foundation;
	using ImageIO;
	using Ext = System.Text.Encoding;
	using WebSocket4Net; 
	using Serilog;
	using Serilog.Core;
	using Serilog.Debugging;
	using Serilog.Events;
	using Serilog.Sinks.File;

	public partial class AirMirror : NSObject
	{
        #region  构造、析构

		public AirMirror (AirDevice dev, bool isExtend)
		{
			WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
			Device = dev;
			if (!isExtend)
			{
				Device.NeedMirrorObject = this;
			}
			IsExtend = isExtend;
			VncSocket.SetEmpty();
			CurrentQuality = AirMirrorQualityEnum.SD;
			_airSocket = AirSocket.Shares;
		}
		AudioPlayoutputStatusEnum EnableVoip(bool enable)
		{
            AudioPlayoutputStatusEnum status = AudioPlayoutputStatusEnum.Failure;

			// The second placeholder is the numeric value of _displayMode and the third reflects
			// the ring setting; the phone reads 1 and 0 as on and off.
			string url = string.Format(AirPhoneInterface.URL_VOIP_ENABLE, enable ? 1 : 0, (int)_displayMode, AirConfig.Shares.EnableVoipRing ? 1 : 0);

			// Uses inIniSocket=true, so once the mirror is disposed the request is not sent and
			// the status stays Failure.
			ExecuteResult ret = GetDataFromPhoneWithRetry(url, 15, 45, true, false, true, false);

			if (ret.Code == 1)
			{
				JsonObject json = ret.Value as JsonObject;

				status = (AudioPlayoutputStatusEnum) json.GetInt(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(90228));

				// When enabling, a plain Success is upgraded to Permissioned unless the reply
				// carries the permission key set to 0, which forces PermissionDenied whatever the
				// status was.
				if (enable)
				{
					if (json.ContainsKey(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(432874)))
					{
						if (json.GetInt(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(432874)) == 0)
						{
							status = AudioPlayoutputStatusEnum.PermissionDenied;
						}
						else
						{
							status = status == AudioPlayoutputStatusEnum.Success ? AudioPlayoutputStatusEnum.Permissioned : status;
						}
					}
					else
					{
						status = status == AudioPlayoutputStatusEnum.Success ? AudioPlayoutputStatusEnum.Permissioned : status;
					}
				}
			}
			else if (ret.Code == -1008)
			{
				status = AudioPlayoutputStatusEnum.RemoteAccessDenied;
			}
			else
			{
				Console.WriteLine(ret.ToString());
			}

			return status;
		}
		public string UrlAddParams(ref string strUrl, string strKey, string strValue)
		{
			var format = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(432904);

			// Picks the second format when the URL already contains the marker string, so the new
			// key and value are joined the right way to existing parameters; strUrl is rewritten
			// in place and also returned.
			if (strUrl.Contains(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(187420)))
			{
				format = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(432930);
			}

			strUrl = string.Format(format, strUrl, strKey, strValue);

			return strUrl;
		}
        
		public void Dispose(string fromModule, long runTimestamp = 0)
		{
			try
			{
				Log.Debug(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(432956),
				fromModule, _runTimestamp, runTimestamp, Device?.Info, _displayMode);
				
				// Only the run whose timestamp matches the current one is torn down, so a late
				// dispose from an older run cannot stop a newer session.
				if (_runTimestamp == runTimestamp)
				{
					ClearMirrorObjectClosing();
					StopHeartBeat();
					IsRunning = false;
					// Called with the same run timestamp before IsDisposed is set, so the retry
					// helper still runs for socket calls made during this step.
					CloseVncSocket(fromModule + E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433130), runTimestamp);
					IsDisposed = true;
					GetWatchs().RemoveAll();
					if (_stream != null)
					{
						_stream.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433170));
			}
		}
		#endregion
	
		bool InitVncSocketUrl()
		{
			bool result = false;

			try
			{
				// A URL set earlier is reused, so the forward lookup runs once per mirror until
				// VncSocket is emptied again.
				if (!VncSocket.IsEmpty())
				{
					return true;
				}

				var url = string.Format(AirSetting.UrlVNCForward, Device.DeviceID, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433208));
				var ret = WebHelper.Shares.GetString(url, _airSocket.SessionToken);
				// A failed request is only logged; the body is still inspected below because it
				// may still carry a usable JSON answer.
				if (!ret.IsOk)
				{
					Log.Information(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433230),
						ret.ReturnCode, ret.Message, Device.Info);
				}
				var body = ret.ToString();
				if (body.IsNotEmpty())
				{
					JsonObject vds = ret.JsonObject ?? JsonParser.ParseString(body);
					if (vds != null)
					{
						vds.GetString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433322), false);
						var forwardUrl = vds.GetString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433362), false);
						// result stays false unless a non-empty URL came back, so the caller can
						// tell that VncSocket.Url was not filled.
						if (forwardUrl.IsNotEmpty())
						{
							VncSocket.Url = forwardUrl;
							result = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433404));
			}
			return result;
		}
		
		public void OnCloseVncSocketCallBack(bool isTimeout, int errorCode)
		{
			// Passes the current run timestamp, so the dispose always matches and tears down the
			// live run before the close event is raised.
			Dispose(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433446), _runTimestamp);
			if (_closeVncSocketCallBack != null)
			{
				_closeVncSocketCallBack(this, new CloseVncSocketArgs(isTimeout, errorCode));
			}
		}

		public bool ImeStatus
		{
			get
			{
				return _imeStatus;
			}
			set
			{
				_imeStatus = value;
			}
		}

		/// <summary>
		/// 当state==1 时，确认的事ime状态
		/// 当state==0 时，确认的事ime未启用
		/// </summary>
		public bool SwitchIme(int state, bool ignoreVerify7bb = false)
		{
			bool result = false;
			bool bIme = state == 1;
			string url = "";
			// With accessibility on, 0 and 1 are mapped to the tether-LAN enum values before the
			// URL is built; bIme was taken from the original state first, so the reply is still
			// checked against the requested mode.
			if (IsAccessibilityOn)
			{
				if (state == 0)
				{
					state = (int)ImeActiveStatusEnum.DisableTetherLan;
				}
				else
				{
					state = (int)ImeActiveStatusEnum.OpenTetherLan;
				}
			}

			if (_useStream)
			{
				url = string.Format(AirPhoneInterface.URL_STREAMING_SWITCH_IME, _airSocket.Biz_DeviceID, state);
			}
			else
			{
				url = string.Format(AirPhoneInterface.URL_SWITCH_IME, _airSocket.Biz_DeviceID, state);
			}

			// Skipping the token check also turns off the socket setup flag, so such calls are
			// still sent after Dispose.
			ExecuteResult ret = GetDataFromPhoneWithRetry(url, 15, 45, !ignoreVerify7bb, false, bIme, ignoreVerify7bb);
			if (ret.Code == 1)
			{
				JsonObject json = ret.Value as JsonObject;
				if (json != null && json.GetInt(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(90228)) == 1)
				{
					var strIme = json.GetString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(176), false);

					result = strIme.Compare(bIme ? E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(137944) : E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(180264));
				}
			}

			// ImeStatus records the state the phone ended up in: a failed disable leaves it true,
			// a failed enable leaves it false.
			ImeStatus = bIme ? result : !result;

			return result;
		}

		public void ResumeVnc()
		{
			try
			{
				GetDataFromPhoneWithRetry(AirPhoneInterface.URL_RESUME_WEB_AIRMIRROR, 15, 45, true, false, false, false);
				Log.Information(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433498), Device.Info);
				// Resuming unlocks the screen (0) and pausing locks it (1); the lock is sent even
				// when the resume or pause request failed.
				ScreenLock(0);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433582));
			}
		}

		public void PauseVnc()
		{
			try
			{
				GetDataFromPhoneWithRetry(AirPhoneInterface.URL_PAUSE_WEB_AIRMIRROR, 15, 45, true, false, false, false);
				Log.Information(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433638), Device.Info);
				ScreenLock(1);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433716));
			}
		}
		#region 剪贴板

		public bool IsOpenAutoSyncClip
		{
			get
			{
				return _isOpenAutoSyncClip;
			}
			
			set
			{
				_isOpenAutoSyncClip = value;
			}
		}

		public void StartAutoSyncClip()
		{
			ThreadManager.Shares.Start(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433766), OpenAutoSyncClip);
		}

		public void StopAutoSyncClip(bool useThread = true, bool ignoreVerify7bb = false)
		{
			// Only acts while sync is on, so repeated stops send a single IME disable; the flag is
			// cleared before the request so a second caller does not send it again.
			if (IsOpenAutoSyncClip == true)
			{
				IsOpenAutoSyncClip = false;

				if (useThread)
				{
					ThreadManager.Shares.Start(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433804), () =>
					{
						SwitchIme(0, ignoreVerify7bb);
					});
				}
				else
				{
					SwitchIme(0, ignoreVerify7bb);
				}
			}
		}
		#endregion

		public bool ScreenLock(int inlock)
		{
			bool result = false;

			ExecuteResult ret = GetDataFromPhoneWithRetry(string.Format(AirPhoneInterface.URL_SCREEN_LOOK, inlock), 15, 45, true, false, false, false);
			if (ret.Code == 1)
			{
				result = (ret.Value as JsonObject).GetInt(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(90228)) == 1;
			}

			return result;
		}

		public bool TurnOffBrightness()
		{
			bool result = false;

			var ret = GetDataFromPhoneWithRetry(AirPhoneInterface.URL_TURN_OFF_BRIGHTNESS, 15, 45, true, false, false, false);
			Log.Information(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433840),
			ret.ToString(), Device.Info);
			if (ret.Code == 1)
			{
				result = (ret.Value as JsonObject).GetInt(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(90228)) == 1;
			}

            return result;
		}

		/// <summary>
		/// 获取幕布图像
		/// </summary>
		/// <param name="url">访问的地址</param>
		/// <returns>图片data</returns>
		public NSData GetImageFromPhone(string url)
		{
			return GetImageFromPhone(url, 15, AirMirror.WaitVdsAuthTimeout);
		}
		public NSData GetImageFromPhone(string url, int inLanTimeOut, int inWanTimeOut)
		{
			NSData result = null;
			try
			{
				if (!_airSocket.LinkDevice(Device, false, AirLinkDeviceType.Interface, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433930)))
                {
                    return null;
                }

                string getUrl = url;
                // LAN calls use the short timeout and everything else the WAN one; the default
                // overload passes 15 seconds and WaitVdsAuthTimeout.
                int calltimeout = (Device.Status == AirDeviceStatus.Lan ? inLanTimeOut : inWanTimeOut);

				if (Device.Status == AirDeviceStatus.Lan)
				{
                    // On LAN the full URL is built from the device address, using SslPort under
                    // TLS 1.2 and Port otherwise, with the token added in a way that depends on
                    // whether the path already has parameters.
                    if (Device.UseTls12())
                    {
                        if (url.Contains(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(187420)))
                        {
                            getUrl = string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(433988), Device.NetOption.IPAddress, Device.NetOption.SslPort, url, Device.Token7bb);//HAS PARAMS
                        }
                        else
                        {
                            getUrl = string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(434044), Device.NetOption.IPAddress, Device.NetOption.SslPort, url, Device.Token7bb);//no params
                        }
                    }
                    else
                    {
                        if (url.Contains(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(187420)))
                        {
                            getUrl = string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(434100), Device.NetOption.IPAddress, Device.NetOption.Port, url, Device.Token7bb);//HAS PARAMS
                        }
                        else
                        {
                            getUrl = string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(434154), Device.NetOption.IPAddress, Device.NetOption.Port, url, Device.Token7bb);//no params
                        }
                    }
				}
				else if (Device.Status == AirDeviceStatus.Wan)
				{
					getUrl = url;
					if (url.Contains(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(187420)))
					{
                        getUrl = string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(434208), url, Device.Token7bb, Device.DeviceID, 
                            WebHelper.Shares.UrlEncode(Device.LBSData.WebUrl), WebHelper.Shares.UrlEncode(Device.LBSBitData.DsUrl), Device.LBSBitData.DsPort, WebHelper.Shares.UrlEncode(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(434492)));////HAS PARAMS
					}
					else
					{
                        getUrl = string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(434544), url, Device.Token7bb, Device.DeviceID, 
                            WebHelper.Shares.UrlEncode(Device.LBSData.WebUrl), WebHelper.Shares.UrlEncode(Device.LBSBitData.DsUrl), Device.LBSBitData.DsPort, WebHelper.Shares.UrlEncode(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(434492)));//no params
					}

					// For WAN the relay base URL is prepended after formatting, so the path and
					// token sit behind the relay host.
					getUrl = Device.LBSBitData.WebUrl + getUrl;
				}

				ExecuteResult ret = WebHelper.Shares.GetString(getUrl, calltimeout, true, "", 1, true, "", true, true, "");
				if (ret.IsOk)
				{
					result = ret.Value as NSData;
				}
				else
				{
					// On failure the error text is wrapped as NSData, so callers get non-null data
					// that is not an image; null means only that the link failed or an exception
					// was thrown.
					result = NSData.FromString(ret.ToString());
					Log.Information(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(434828),
						ret.ToString(), Device.Info);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(434898));
			}

			return result;
		}

		/// <summary>
		/// 获取截图
		/// </summary>
		/// <returns>The high definition screenshot.</returns>
		public NSData GetHighDefinitionScreenshot()
		{
			NSData result = null;
			try
			{
				if (_useStream)
				{
					result = GetImageFromPhone(AirPhoneInterface.URL_GET_STREAM_SCREENSHOT);
				}
				else
				{
					result = GetImageFromPhone(AirPhoneInterface.URL_GET_SCREENSHOT_NEW);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(434956));
			}

			Log.Information(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435034),
			result != null ? E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(137944) : E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(180264), Device.Info);

			return result;
		}

		/// <summary>
		/// 设置设备重启
		/// </summary>
		public int RestartDevice()
		{
			int result = 0;
			// With accessibility on, the restart goes through the perform-action path and the HTTP
			// reply handling below is skipped.
			if (IsAccessibilityOn)
			{
				result = SetPerformAction(PerformActionEnum.Restart);
			}
			else
			{
				var ret = new ExecuteResult();

				if (_useStream)
				{
					ret = _airSocket.GetDataFromPhone(Device, AirPhoneInterface.URL_STREAM_RESTART_DEVICE, 15, AirMirror.WaitVdsAuthTimeout, true, false, null,
						"", "", true, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435156));
				}
				else
				{
					ret = _airSocket.GetDataFromPhone(Device, AirPhoneInterface.URL_RESTART_DEVICE, 15, AirMirror.WaitVdsAuthTimeout, true, false, null,
						"", "", true, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435156));
				}
				if (ret.Code == 1)
				{
					if (ret.ToString().IsNotEmpty())
					{
						JsonObject rsltJson = ret.JsonObject ?? JsonParser.ParseString(ret.ToString());
						result = rsltJson.GetInt(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(90228));
						// A status of 0 is refined by the error-code field when present, or mapped
						// to E_REQUEST_ADB_ROOT when the message matches; any other value is
						// returned as is.
						if (result == 0)
						{
							if (rsltJson.ContainsKey(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417812)))
							{
								result = rsltJson.GetInt(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(417812));
							}
							else if (rsltJson.ContainsKey(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(176)) &&
							    rsltJson.GetString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(176), false).Compare(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435186)))
							{
								result = (int)KnownErrorCodeEnum.E_REQUEST_ADB_ROOT;
							}
						}
					}
				}
			}

			return result;
		}

		public bool DeblockingScreen()
		{
			bool result = false;
			
			ExecuteResult ret = GetDataFromPhoneWithRetry(AirPhoneInterface.URL_DEBLOCKING_SCREEN, 15, 45, true, false, false, false);
			if (ret.Code == 1)
			{
				result = (ret.Value as JsonObject).GetInt(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(90228)) == 1;
			}

			return result;
		}

		/// <summary>
		/// 访问接口数据，如果重启了ADB，则重新访问接口
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="timeSec">Time sec.</param>
		private ExecuteResult GetDataFromPhoneWithRetry(string url, int timeSec = 15, int timeOut = AirMirror.WaitVdsRecvImageTimeout, bool inIniSocket = true, bool inRecvNow = false, bool useE2ee = true, bool ignoreVerify7bb = false)
		{
			ExecuteResult retResult = ExecuteResult.Empty;
			int iAgainTimes = 0;
			// Defaults to -1001 with no value so that exhausting the retries, or a disposed
			// mirror, reports failure rather than an empty success.
			retResult.Code = -1001;
			retResult.Value = null;

			// At most three attempts; a reply whose status field is -105 is the only case that
			// loops again, every other outcome (success, transport error, exception) stops after
			// the first attempt via the break below.
			while (iAgainTimes < 3)
			{
				// A disposed mirror stops retrying only for calls that set up the socket; calls
				// passed inIniSocket=false keep going even after Dispose.
				if (IsDisposed && inIniSocket)
				{
					break;
				}
				iAgainTimes++;

				try
				{
					var ret = _airSocket.GetDataFromPhone(Device, url, timeSec, timeOut, inIniSocket, ignoreVerify7bb, null,
						"", "", useE2ee, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435230));
					if (ret.Code == 1)
					{
						string strData = ret.ToString();
						// The body is decrypted here only when the caller asked to read it now and
						// the device uses end-to-end encryption; otherwise the text is parsed as
						// received.
						strData = inRecvNow ? (Device.EnableE2ee ? strData.GetJsonContent(Device) : strData) : strData;
						if (strData.IsNotEmpty())
						{						
							retResult.Message = strData;
							JsonObject result = JsonParser.ParseString(strData);
							if (result != null)
							{
								if (result.GetInt(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(90228)) == -105)
								{
                                    Log.Warning(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435292), url, iAgainTimes, Device.Info);
									// continue skips the break below, so a -105 status triggers
									// the next attempt; after the third -105 the loop exits with
									// the -1001 default still in place.
									continue;
								}

								// Code becomes 1 only when the body parsed as JSON; an empty or
								// unparsable body leaves the -1001 default even though the
								// transport reported success.
								retResult.Code = 1;
								retResult.Value = result;
							}
						}
					}
					else
					{
						retResult.Code = ret.Code;
						retResult.Message = ret.Message;
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, string.Format(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435458), url));
				}
			
				break;
			} 

			return retResult;
		}
        #region 鼠标事件

		void SendControlCommand()
		{
			// Four-byte control command; it is sent only over the direct socket and only while
			// that socket is alive.
			byte[] cpData = new byte[]{0, 0, 0, 0x21}; //0x0 00000033
			if (_vncWebSocket.IsAlive())
			{
				_vncWebSocket.Send(cpData, 0, cpData.Length);
				Log.Information(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435538), Device.Info);
			}
		}

		void SendVncData(byte[] buffer)
		{
			try
			{
				// In streaming mode input goes through Stream, otherwise through the VNC socket;
				// data is dropped silently when neither is available.
				if (_useStream)
				{
					Stream?.SendData(buffer);
				}
				else if (_vncWebSocket?.IsAlive() == true)
				{
					_vncWebSocket?.Send(buffer, 0, buffer.Length);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435628));
			}
		}
		void SendPipeMessage(string msg)
		{
			// On LAN the message goes through the pipe websocket; on WAN it is relayed as a
			// command; in any other state it is not sent.
			if (Device.PipeWebSocket.Status == AirDeviceStatus.Lan)
			{
				Device.PipeWebSocket.Send(msg, "", E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435834) + msg);
			}
			else if (Device.PipeWebSocket.Status == AirDeviceStatus.Wan)
			{
				string strResult;
				_airSocket.SendCommand(Device, msg, out strResult, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(170222));
			}
		}
		#endregion

		/// <summary>
		/// 发送键盘事件
		/// </summary>
		public void SendVncText(string strKey)
		{
			try
			{
				// The key text is wrapped in an inner object and then in an envelope with a type
				// field before being sent through the pipe as compact JSON.
				JObject keyEvent = new JObject{{E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(46816), strKey}};
				JObject obMsg = new JObject
				{
					{E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(78), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435688)},
					{E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(6598), keyEvent}
				};
				string msg = obMsg.ToString(Formatting.None);
				SendPipeMessage(msg);
                Log.Verbose(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435710), 
                            Device.Info,strKey);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(435788));
			}
		}
	}
}
