using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using Foundation;

namespace GarroVik
{
	public static class AirDeviceExtensions
	{
		public static bool NeedUri (this AirDevice dev)
		{
			// A failed parse leaves sdk at 0, so an unknown level counts as below every threshold.
			// For example, "" gives 0, which makes NeedUri false and IsLessAndroid11x true.
			int.TryParse (dev.SDKApiLevel, out int sdk);
			// This is true only for API levels 21 to 29 inclusive. 30 gives false.
			var needUri = sdk >= 21 && sdk < 30;

			return needUri;
		}

		public static bool IsGreaterRS1100 (this AirDevice dev)
		{
			if (dev != null) {
				// The version is compared as one integer, not by segments. An unparsable value
				// becomes 0 and gives false.
				long.TryParse (dev.AppVersion, out long ver);
				return ver >= 10101000;
			}
			return false;
		}

		public static bool IsOnline(this AirDevice device)
		{
			if (device == null) return false;
			return device.UIStatus == AirDeviceStatus.Lan || device.UIStatus == AirDeviceStatus.Wan;
		}

		public static bool IsEQAndDroid4x4(this AirDevice dev)
		{
			if (dev != null){
				int.TryParse(dev.SDKApiLevel, out int sdk);
				return sdk >= 19;
			}

			return false;
		}

		public static bool IsEQAndroid10x(this AirDevice dev)
		{
			// There is no null check here. A null dev throws, unlike the guarded variants that
			// return false.
			int.TryParse(dev.SDKApiLevel, out int sdk);
			return sdk >= 29;
		}

		public static bool IsEQAndroid6x(this AirDevice dev)
		{
			if (dev != null){
				int.TryParse(dev.SDKApiLevel, out int sdk);
				return sdk >= 23;
			}

			return false;
		}

		public static bool IsEQAndroid5x(this AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out int sdk);
			return sdk >= 21;
		}

		public static bool IsLessAndroid11x(this AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out int sdk);
			return sdk < 30;
		}

		public static bool IsEQAndroid11x(this AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out int sdk);
			return sdk >= 30;
		}


		public static bool IsAndDroid4x4(this AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out int sdk);
			return sdk == 19;
		}

		public static bool IsAndDroid4x3Less(this AirDevice dev)
		{
			int.TryParse(dev.SDKApiLevel, out int sdk);
			return sdk < 18;
		}

		public static bool IsLessAndroid5x(this AirDevice dev)
		{
			if (dev != null){
				int.TryParse(dev.SDKApiLevel, out int sdk);
				return sdk < 21;
			}

			return false;
		}

		public static bool IsEQAndroid7x(this AirDevice dev)
		{
			if (dev != null){
				int.TryParse(dev.SDKApiLevel, out int sdk);
				return sdk >= 24;
			}
            return false;
		}

		public static bool IsLessAndroid8x(this AirDevice dev)
		{
			if (dev != null){
				int.TryParse(dev.SDKApiLevel, out int sdk);
				return sdk < 26;
			}
            return false;
		}

		public static bool IsEGAndroid8x(this AirDevice dev)
		{
			if (dev != null){
				int.TryParse(dev.SDKApiLevel, out int sdk);
				return sdk >= 26;
			}
            return false;
		}

		public static bool IsEQAndroid9x(this AirDevice dev)
		{
			if (dev != null){
				int.TryParse(dev.SDKApiLevel, out int sdk);
				return sdk >= 28;
			}
			return false;
		}

		public static bool CanUseStream(this AirDevice dev)
		{
            var can = false;
            if (Common.IsLessOS10x09())
            {
                return false;
            }

            if (dev != null)
            {
                can = AirConfig.Shares.AllowUseStream;
            }

			return can;
		}

		public static bool CanUseAccessibility(this AirDevice dev)
		{
			// Both checks must pass, and an unknown app version does not fail the IsLessVer1031
			// check.
			return !dev.IsLessVer1031() && dev.IsEQAndroid7x();
		}

		public static int DeviceStatusValue(this AirDevice device)
		{
			// Only Lan and Wan count as 1, and every other status maps to 0.
			if (device.UIStatus == AirDeviceStatus.Lan || device.UIStatus == AirDeviceStatus.Wan)
				return 1;
			return 0;
		}

		/// <summary>
		/// return 0: app 1: pc/mac
		/// </summary>
		public static int DeviceTypeValue(this AirDevice device)
		{
			if (device.IsWinOrMacRS)
				return 1;
			return 0;
		}

		public static bool IsUIOnline (this AirDevice device, bool containNormalRS = true)
		{
			if (device == null) {
				return false;
			}

			// Ordinary remote-support devices count as online whatever their status, unless
			// containNormalRS is false.
			if (device.IsNormalRS && containNormalRS) {
				return true;
			}

			return device.UIStatus == AirDeviceStatus.Lan || device.UIStatus == AirDeviceStatus.Wan;
		}

        public static bool SendPing(this AirDevice device, Action action = null)
		{
			if (device == null) {
				return false;
			}

			bool result = false;
			try {
				// The optional action runs before the request, inside the try block, so its
				// exceptions are logged and the result is false.
				if (action != null)
					action();
				
				// An empty reply from a device that counts as linked marks it offline. A reply
				// counts as success only when it parses to a JSON object that holds a Port key.
				var resp = AirSocket.Shares.GetDataFromPhone(device, AirPhoneInterface.URL_PING, 15, 30, false, true).ToString();
				if (resp.IsEmpty() && device.IsLinked) {
					Log.Debug ("CheckLanStatus", device?.Info) ;
					device.Status = AirDeviceStatus.OffLine;
				} else {
					var reply = JsonParser.ParseJson (resp) as JsonObject;
					if (reply != null && reply.ContainsKey (AirDeviceKeys.Port)) {
						result = true;
					}
				}
			
			} catch (ThreadAbortException) {

			} catch (Exception ex) {
				Log.Warning (ex, "");
			}

			return result;
		}

		public static void GetBaseInfo(this AirDevice dev, JsonObject dict)
		{
			try {
				if (dev != null && dict != null)
				{
					if (dict.ContainsKey(AirDeviceKeys.AccessState))
						dev.NeedAccessAuthorize = dict.GetInt (AirDeviceKeys.AccessState) == 1;

					if (dict.ContainsKey(AirDeviceKeys.E2EEncrypt))
						dev.EnableE2ee = dict.GetBool(AirDeviceKeys.E2EEncrypt);

					if (dict.ContainsKey(AirDeviceKeys.Ip))
						dev.NetOption.IPAddress = dict.GetString(AirDeviceKeys.Ip);
					
					// Port values of zero or below are ignored, so an earlier valid port is kept.
					// The socket, SSL and WSS ports follow the same rule.
					if (dict.ContainsKey(AirDeviceKeys.Port))
                    {
                        if (dict.GetInt(AirDeviceKeys.Port) > 0)
                        {
                            dev.NetOption.Port = dict.GetInt(AirDeviceKeys.Port);
                        }
					}


					if (dict.ContainsKey(AirDeviceKeys.SocketPort))
                    {
                        if (dict.GetInt(AirDeviceKeys.SocketPort) > 0)
                        {
                            dev.NetOption.WsPort = dict.GetInt(AirDeviceKeys.SocketPort);
                        }
                    }

					if (dict.ContainsKey(AirDeviceKeys.SSLPort))
                    {
                        if (dict.GetInt(AirDeviceKeys.SSLPort) > 0)
                        {
                            dev.NetOption.SslPort = dict.GetInt(AirDeviceKeys.SSLPort);
                        }
					}


					if (dict.ContainsKey(AirDeviceKeys.UseWifi))
						dev.NetOption.UseWiFi = dict.GetBool(AirDeviceKeys.UseWifi);

					if (dict.ContainsKey(AirDeviceKeys.WssPort))
                    {
                        if (dict.GetInt(AirDeviceKeys.WssPort) > 0)
                        {
                            dev.NetOption.WssPort = dict.GetInt(AirDeviceKeys.WssPort);
                        }
					}

					if (dict.ContainsKey(AirDeviceKeys.Dk))
						dev.EnKey = dict.GetString(AirDeviceKeys.Dk);
					
					if (dict.ContainsKey(AirDeviceKeys.Ak))
						dev.ASKey = dict.GetString(AirDeviceKeys.Ak);

					if (dict.ContainsKey(AirDeviceKeys.AppVer))
						dev.AppVersion = dict.GetString(AirDeviceKeys.AppVer);
					
					// An empty SDK level is not written over a known one. Every other field here
					// is overwritten, even with an empty value.
					if (dict.ContainsKey(AirDeviceKeys.SdkLevel))
					{
						string sdkLevel = dict.GetString(AirDeviceKeys.SdkLevel);
						if (sdkLevel.IsNotEmpty())
							dev.SDKApiLevel = sdkLevel;
					}

					if (dict.ContainsKey(AirDeviceKeys.Token))
						dev.Token7bb = dict.GetString(AirDeviceKeys.Token);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "");
			}
		}

		/// <summary>
		/// A null device is ignored.
		/// </summary>
		public static void SetMirrorObjectCloseState(this AirDevice device, bool state)
		{
			if (device != null) {
				device.IsClosingMirrorObject = state;
			}
		}

		public static void SetAirMirrorActivated(this AirDevice device)
		{
			if (device == null) {
				return;
			}

			string deviceId = device.DeviceID;

			var dm = AirSocket.Shares;
			if (!dm.Invalid ()) {
				// Only one device's main mirror stays activated. Every other activated mirror is
				// switched off before this device's mirror is turned on.
				var filters = dm.BizDevices
					.Where (aa => aa.MainMirrorObject?.IsActivated == true)
					.Where (aa => !deviceId.Compare (aa.DeviceID))
					.ToList ();
				if (filters != null) {
					foreach (var dev in filters) {
						dev.MainMirrorObject.IsActivated = false;
					}
				}
			}

			if (device.MainMirrorObject != null) {
				device.MainMirrorObject.IsActivated = true;
			}
		}

		public static void SetAirMirrorDeActivated(this AirDevice device)
		{
			if (device == null) {
				return;
			}

			if (device.MainMirrorObject?.IsActivated == true) {
				device.NeedMirrorObject.IsActivated = false;
			}
		}

        public static void TryLinkLan(this AirDevice dev, Action<AirDevice> afterAction, string fromModule = "")
        {
            Log.Information("Test_LinkLan >>>>> TryLinkLan", dev?.DeviceID, fromModule);
            // dev must not be null, because its DeviceID is read directly here.
            string id = String.Format("dev_linkLan_{0}", dev.DeviceID);
            // The work runs on a named thread keyed by the device ID. Nothing is probed once
            // AirSocket reports that it is terminating.
            ThreadManager.Shares.Start(id, () =>
            {
                if (AirSocket.Shares.IsTerminate)
                {
                    return;
                }

                // A failed ping never marks the device offline here. It only falls back to Wan.
                if (AirSocket.Shares.SendPingDevice(dev))
                {
                    dev.SetUIStatus(AirDeviceStatus.Lan, "TryLinkLan");
                }
                else
                {
                    dev.SetUIStatus(AirDeviceStatus.Wan, "TryLinkLan");
                }

                afterAction?.Invoke(dev);
            });
        }

		public static void StopUpdateTimer (this AirDevice dev)
		{
			if (dev != null) {
				// The timer is invalidated before the reference is cleared, so ticks already
				// queued see null and stop.
				dev.UpdateTimer?.Invalidate();
				dev.UpdateTimer = null;
			}
		}

		public static void StartUpdateTimer (this AirDevice dev, bool updateLastTime = true, string fromModule = "", bool onlyUpdateLastTime = false)
		{
			try {
				if (dev == null) {
					return;
				}

				// Remote-support devices get no update timer unless they are unattended.
				if (dev.IsRemoteSupport && !dev.IsUnattendedRS) {
					return;
				}

				Log.Debug ("UpdateTimer_Check >>>> UpdateTimer ", dev?.Info, dev.UpdateTimeout, dev.LatestUpdateTime, fromModule, dev?.Info);

				// This path only stamps the time and leaves any running timer as it is. Convert
				// uses it after a fresh server update.
				if (onlyUpdateLastTime) {
					dev.LatestUpdateTime = DateTime.Now;
					return;
				}

				// Restarts closer than 10 apart are throttled. Only an existing timer is
				// protected, so the first start always goes ahead.
				if (updateLastTime && dev.UpdateTimer != null) {
					var lanTime = DateTimeHelper.DateDiff(DateTime.Now, dev.LatestUpdateTime);
					if (lanTime < 10) {
						return;
					}
					dev.LatestUpdateTime = DateTime.Now;
				}

				dev.UpdateTimer?.Invalidate();
				dev.UpdateTimer = null;

				// An UpdateTimeout of zero or below leaves the device with no timer, because the
				// old one was already invalidated above.
				if (dev.UpdateTimeout > 0) {
					// NSTimer.CreateScheduledTimer attaches to the current run loop, so it is
					// created on the main thread.
					dev.InvokeOnMainThread(() => {
						// The interval is UpdateTimeout plus a random extra from
						// AirCommon.GetRandom(10), so timers for several devices do not all fire
						// at the same moment.
						dev.UpdateTimer = NSTimer.CreateScheduledTimer (dev.UpdateTimeout + AirCommon.GetRandom(10), (a) => {

							// StopUpdateTimer and the restart path set UpdateTimer to null, so a
							// tick that is already queued for a discarded timer returns here and
							// does nothing.
							if (dev.UpdateTimer == null) {
								return;
							}

							// While the push channel is down, the staleness check is skipped and
							// the timer is re-armed. updateLastTime is false, so LatestUpdateTime
							// is left unchanged.
							if (!AirSocket.Shares.PushIsWorking) {
								dev.StartUpdateTimer(updateLastTime: false, fromModule: "");
								return;
							}

							// Seconds since the last update. For example, a LatestUpdateTime 95 s
							// ago with UpdateTimeout 60 gives 95 > 60, so a linked device restarts
							// its timer and any other device is refreshed.
							var diff = DateTimeHelper.SecondDiff(dev.LatestUpdateTime, DateTime.Now);
							var lanTime = (int)diff;
							if (lanTime > dev.UpdateTimeout) {
								if (dev.IsLinked) {
									dev.StartUpdateTimer(true, "");
								} else {
									AirSocket.Shares.RefreshDeviceInfo(dev, true);
								}
							}

							Log.Information ("UpdateTimer_Status>>> UpdateTimer ", dev.Info, lanTime, dev.UIStatus, dev.LatestUpdateTime, dev.Status, dev.UpdateTimeout, dev.MainMirrorObject?.IsRunning, AirSocket.Shares.PushConnectState);
						});
					});
				}

			} catch (Exception ex) {
				Log.Warning (ex, "");
			}
		}

		public static bool CheckNearbyConnectStatus (this AirDevice dev, string fromModule)
		{
			bool result = false;
			// This one address always returns false without opening a socket.
			if (dev.NetOption.IPAddress.Compare("192.168.2.1")) {
				return result;
			}

			Socket newsock = new	Socket(AddressFamily.InterNetwork, 
			                               SocketType.Stream, 
			                               ProtocolType.Tcp );
			try
			{
				var waitEvent = new ManualResetEvent(false);
				AsyncCallback recieveData = new AsyncCallback((ar)=> {
					waitEvent.Set();
				});

				// FilePort is the port probed, not Port.
				newsock.BeginConnect (dev.NetOption.IPAddress, dev.NetOption.FilePort, recieveData, null);
				// The wait is capped at 5 s. The socket is then checked for Connected and is
				// always closed, so a connect that finishes late is dropped.
				waitEvent.WaitOne(5000);
				result = newsock != null && newsock.Connected;
			}catch(Exception ex){
				Log.Warning (ex, "");
			} finally {
				if (newsock != null) {
					newsock.Close ();
				}
			}

			return result;
		}

		public static bool UseTls12(this AirDevice dev)
		{
			return false;
		}

		public static bool IsLessVer1420(this AirDevice dev)
		{
			var result = false;
			if (dev != null) {
				// If AppVersion does not parse, these "IsLess" checks return false, so an unknown
				// version is treated as new enough.
				if (int.TryParse (dev.AppVersion, out int ver)) {
					result = ver < 10402000;
				}
			}
			return result;
		}

		public static bool IsLessVer1010 (this AirDevice dev)
		{
			var result = false;
			if (dev != null) {
				int ver;
				bool tryParse = Int32.TryParse (dev.AppVersion, out ver);
				if (tryParse) {
					result = ver < 100010;
				}
			}
			return result;
		}

		public static bool IsLessVer1012(this AirDevice dev)
		{
			var result = false;
			if (dev != null) {
				if (int.TryParse (dev.AppVersion, out int ver)) {
					result = ver < 100012;
				}
			}
			return result;
		}

		public static bool IsLessVer1013(this AirDevice dev)
		{
			var result = false;
			if (dev != null)
			{
				if (int.TryParse(dev.AppVersion, out int ver))
				{
					result = ver < 100013;
				}
			}
			return result;
		}

		public static bool IsLessVer1020 (this AirDevice dev)
		{
			var result = false;
			if (dev != null) {
				if (int.TryParse (dev.AppVersion, out int ver)) {
					result = ver < 100020;
				}
			}
			return result;
		}

		public static bool IsLessVer1172(this AirDevice dev)
		{
			var result = false;
			if (dev != null)
            {
				if (int.TryParse (dev.AppVersion, out int ver)) {
					result = ver < 10109000;
				}
			}
			return result;
		}

		public static bool IsLessVer1171(this AirDevice dev)
		{
			var result = false;
			if (dev != null)
			{
				if (int.TryParse(dev.AppVersion, out int ver))
				{
					// These thresholds are plain integers compared against AppVersion. They are
					// not derived from the method names.
					result = ver < 100082;
				}
			}
			return result;
		}

		public static bool IsLessVer1031(this AirDevice dev)
		{
			var result = false;
			if (dev != null) {
				if ( int.TryParse (dev.AppVersion, out int ver)) {
					result = ver < 100031;
				}
			}
			return result;
		}

		public static bool IsLessVer1190(this AirDevice dev)
		{
			var result = false;
			if (dev != null)
			{
				if (int.TryParse(dev.AppVersion, out int ver))
				{
					result = ver < 10109000;
				}
			}
			return result;
		}

		public static bool IsLessVer1180(this AirDevice dev)
		{
			var result = false;
			if (dev != null)
			{
				if (int.TryParse(dev.AppVersion, out int ver))
				{
					result = ver < 10108000;
				}
			}
			return result;
		}

		/// <summary>
		/// An app older than the oldest version the program tells apart (below V1050), which
		/// stops its virtual display only through the old request; an unknown version is not.
		/// </summary>
		public static bool IsAbsoluteEarlierVersion(this AirDevice dev)
		{
			return dev != null && int.TryParse(dev.AppVersion, out int ver) && ver < 100022;
		}

		public static bool IsEqualOrGreaterV1050(this AirDevice dev)
		{
			return dev.AppVersion.IsEqualOrGreaterV1050();
		}

		public static bool IsEqualOrGreaterV1062(this AirDevice dev)
		{
			return dev.AppVersion.IsEqualOrGreaterV1062();
		}

		/// <summary>
		/// A null or non-numeric string gives false.
		/// </summary>
		public static bool IsEqualOrGreaterV1050(this string ver)
		{
			var result = false;
			if (int.TryParse(ver, out int dVer)) {
				result = dVer >= 100022;
			}
			return result;
		}

		public static bool IsEqualOrGreaterV1062(this string ver)
		{
			var result = false;
			if (int.TryParse(ver, out int dVer)) {
				result = dVer >= 100029;
			}
			return result;
		}

		public static bool IsEqualOrGreaterV1092(this string ver)
		{
			var result = false;
			if (int.TryParse(ver, out int dVer)) {
				result = dVer >= 100038;
			}
			return result;
		}

		public static bool IsEqualOrGreaterV1170(this string ver)
		{
			var result = false;
			if (int.TryParse(ver, out int dVer))
			{
				result = dVer >= 100081;
			}
			return result;
		}

		public static bool IsEqualOrGreaterV1092(this AirDevice dev)
		{
			return dev.AppVersion.IsEqualOrGreaterV1092();
		}

		public static bool IsGreaterV1153(this AirDevice dev)
		{
			var result = false;
			if (int.TryParse(dev.AppVersion, out int dVer))
			{
				result = dVer > 100069;
			}
			return result;
		}

		public static bool IsEqualOrGreaterV1155 (this AirDevice dev)
		{
			var result = false;
			if (int.TryParse(dev.AppVersion, out int dVer))
			{
				result = dVer >= 100071;
			}
			return result;
		}

        public static bool IsEqualOrGreaterV1159(this AirDevice dev)
        {
            var result = false;
            if (int.TryParse(dev.AppVersion, out int dVer))
            {
                result = dVer >= 100076;
            }
            return result;
		}

		public static bool IsLessRSVer1040(this AirDevice dev)
		{
			var result = false;
			if (int.TryParse(dev.AppVersion, out int dVer)) {
				result = dVer < 10009;
			}
			return result;
		}

		public static void Convert (this AirDevice dev, JsonObject detailData)
		{
			try {
				var dict = detailData;

				if (dict.ContainsKey (AirUserKeys.Battery))
					dev.Battery = dict.GetInt (AirUserKeys.Battery);

				if (dict.ContainsKey (AirUserKeys.Ip))
					dev.NetOption.IPAddress = dict.GetString (AirUserKeys.Ip);
				
				if (dict.ContainsKey (AirUserKeys.IpPort)) {
					dev.NetOption.Port = dict.GetInt (AirUserKeys.IpPort);
				}
				
				if (dict.ContainsKey (AirUserKeys.UseWifi))
					dev.NetOption.UseWiFi = dict.GetInt (AirUserKeys.UseWifi) == 1;

				if (dict.ContainsKey (AirUserKeys.NetworkType))
					dev.NetworkType = (NetworkTypeEnum)dict.GetInt (AirUserKeys.NetworkType);
				
				if (dict.ContainsKey (AirUserKeys.BatteryCharging))
					dev.IsBatteryCharging = dict.GetInt (AirUserKeys.BatteryCharging) == 1;

				// UpdateTimeout is read before the online check below, so the comparison uses the
				// newly received value.
				if (dict.ContainsKey (AirUserKeys.Timeout)) {
					dev.UpdateTimeout = dict.GetLong (AirUserKeys.Timeout);
				}

				// Both values default to 0 when their key is missing. An update time of 0 always
				// marks the device offline, whatever diff comes out to.
				var serverMilSeconds = dict.GetLong(AirUserKeys.ServerUnix);
				var updateMilSeconds = dict.GetLong(AirUserKeys.UpdateUnix);
				var diff = DateTimeHelper.SecondDiff(updateMilSeconds, serverMilSeconds);

				// For example, with UpdateTimeout 60, a gap of 45 between the update and server
				// times keeps the device online, while a gap of 75 marks it offline.
				if (updateMilSeconds == 0 || diff > dev.UpdateTimeout) {
					dev.SetUIStatus (AirDeviceStatus.OffLine, "GetDetail");
				} else if (diff <= dev.UpdateTimeout) {
					dev.StartUpdateTimer (onlyUpdateLastTime: true, fromModule: "GetDetail");

					// A local-network, non-remote-support device is probed asynchronously.
					// TryLinkLan later settles on Lan or Wan, depending on the ping.
					if (!dev.IsRemoteSupport && dev.IsLocalNetwork) {
						dev.TryLinkLan (null, "GetDetail");
					} else {
						dev.SetUIStatus (AirDeviceStatus.Wan, "GetDetail");
					}
				}

				if (dict.ContainsKey(AirUserKeys.detail))
				{
					// pc_desc is copied only for Win/Mac remote-support devices. Any other device,
					// or one with a missing pc_desc, stores an empty object so the key is always
					// present.
					JsonObject detailInfo = new JsonObject { { CommonKeys.device_info, dict.GetObject(AirUserKeys.detail) },
					                         { CommonKeys.pc_desc, dev.IsWinOrMacRS ? dict.GetObject(CommonKeys.pc_desc) ?? new JsonObject() : new JsonObject() } };
					
					var deviceInfoStr = JsonParser.SaveString(detailInfo);
					AirConfig.Shares.WriteRSDeviceInfo(dev.DeviceID, deviceInfoStr);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "");
			}
		}
	}
}
