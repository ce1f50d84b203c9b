/*
 * Holds one connected device as a mutable record, buffers the image frames it sends and tears down
 * its session. Setting DeviceType derives ProductType, ScreenSize and the fringe-screen flag
 * through SummaryInfo. OSVersion and OSBuildVersion both feed OSVersionNumber. Frames go in and
 * out through SetImage, which keeps a bounded queue of NSImage objects under one lock and disposes
 * what it drops; IsUsbMode and CanRecvImage decide whether frames are accepted. Stop picks the
 * USB, Android or network teardown path from IsUsbMode and IsAndroid, then flushes frames and
 * stamps the play end time.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using quameVik;
using quameVik.CoreFoundation;
using quameVik.CoreModule;
using quameVik.Device;
using System;
using System.Collections.Generic;
using System.IO;

namespace quameVik.CoreModule
{
	/// <summary>
	/// Derives from EventArgs, so an instance can be passed directly as an event payload. Most
	/// members are public fields that callers set and read without checks; the few properties
	/// either derive other fields when set or stamp times.
	/// </summary>
	public class AirPlayDevice : EventArgs
	{
		#region Public Field

		public string VID = string.Empty;

		public string PID = string.Empty;

		public string VID_PID = string.Empty;

		public bool IsDriverInstalled;

		public bool IsAndroid;

		//当设备有两个接口，但仅要要初始化一次驱动
		public bool IsDriverInstalledOnce;

		/// <summary>
		/// Starts true, and nothing in this class changes it.
		/// </summary>
		public bool HasUsbAuth = true;

		public string DeviceName = string.Empty;

		public string DeviceID = string.Empty;

		public string UniqueDeviceID = string.Empty;

		public string DeviceLanguage = string.Empty;

		public string Brand = string.Empty;

		public string GuidHandle = string.Empty;

		/// <summary>
		/// Picks the branch in most of the methods below. USB sessions use the Android or USB start
		/// and stop paths and gate frame queuing on CanRecvImage. Other sessions use the network
		/// service and audio teardown.
		/// </summary>
		public bool IsUsbMode;

		public bool IsRemote;

		public bool IsAirPlay;

		public bool IsMiracast;

		public bool IsAudioPlaying;

		public bool IsSwitchUsbProtocol;

		public bool IsFringeScreen;

		public bool IsRecvImage;

		/// <summary>
		/// Matters only in USB mode: while it is false there, SetImage disposes incoming frames
		/// instead of queuing them. Stop clears it before anything else.
		/// </summary>
		public bool CanRecvImage;

		public bool IsLandspace;

		public float Scale = 1;

		/// <summary>
		///设备型号
		/// </summary>
		public string ProductType = string.Empty;

		/// <summary>
		///系统ProductType
		/// </summary>
		string _DeviceType = string.Empty;

		public long BytesRecv;

		public long AllFrames;

		/// <summary>
		/// Passed by ref to SummaryInfo.FormatProduct each time DeviceType is set, so that call can
		/// replace it. Stop resets it to empty only for non-USB sessions.
		/// </summary>
		public CGSize ScreenSize = CGSize.Empty;

		public CGSize ScreenSizeFromImage = CGSize.Empty;

		AirPlayState _State;

		string _OSBuildVersion = string.Empty;

		string _OSVersion = string.Empty;

		int _OSVersionNumber = 0;

		public string OSName = string.Empty;

		#region 网络状态

		public string IP = string.Empty;

		public string MacAddress = string.Empty;

		#endregion 网络状态


		#region 错误状态

		public int ErrCode = 0;

		public string ErrMsg = string.Empty;

		#endregion 错误状态

		#region 播放时长计算

		/// <summary>
		/// Both stamps start at construction time. The IsPlaying setter moves Start when playback
		/// begins and End when it stops, so End minus Start gives the last session's length only
		/// after a stop.
		/// </summary>
		public DateTime PlayTimeStart = DateTime.Now;

		public DateTime PlayTimeEnd = DateTime.Now;

		#endregion

		#region 图片相关

		public bool ShowImage = false;


		bool _IsPlaying;

		/// <summary>
		/// Guards _Images. Every queue access in this class happens inside SetImage under this
		/// lock, so concurrent producers and consumers see a consistent queue.
		/// </summary>
		object _LockObj = new object();

		/// <summary>
		/// Frames held here belong to this object until they are dequeued. A clear or an overflow
		/// disposes them, while a dequeue hands the frame to the caller.
		/// </summary>
		Queue<NSImage> _Images = new Queue<NSImage>();

		/// <summary>
		/// Default capacity of the frame queue; it is changed through MaxQueueCount.
		/// </summary>
		int _iMaxQueueCount = 5;


		#endregion
		#endregion



		/// <summary>
		/// ipad设备判断
		/// </summary>
		public bool IsIPad
		{
			get
			{
				// Case-insensitive substring test on the raw device type, so any identifier
				// containing "ipad" counts. An empty type yields false.
				return _DeviceType.ToLower().Contains("ipad");
			}
		}

		/// <summary>
		/// mac设备判断
		/// </summary>
		public bool IsMac
		{
			get
			{
				// Same substring test for "mac": any identifier that contains those three letters,
				// in any case, matches.
				return _DeviceType.ToLower().Contains("mac");
			}
		}

		/// <summary>
		/// 设备类型
		/// </summary>
		public string DeviceType
		{
			// Order matters here. FormatProduct runs first, so the new ProductType and any
			// ScreenSize it writes through the ref are in place before IsFringeScreen reads them.
			// Writing _DeviceType directly would leave both derived fields stale.
			set
			{
				_DeviceType = value;
				ProductType = SummaryInfo.FormatProduct(value, ref ScreenSize);
				IsFringeScreen = SummaryInfo.IsFringeScreen(ProductType, ScreenSize);
			}
			get
			{
				return _DeviceType;
			}
		}

		/// <summary>
		/// 设备秘钥plist存储路径
		/// </summary>
		public string TrustPlist
		{
			get
			{
				// Joins the shared application data folder with Lockdown/<UniqueDeviceID>.plist,
				// so the path is only meaningful once UniqueDeviceID has been filled in.
				return Path.Combine(
										Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
										string.Format("Lockdown/{0}.plist", UniqueDeviceID)
										);
			}
		}

		/// <summary>
		/// 清理设备相关缓存
		/// </summary>
		public void ClearCache()
		{
			// Goes through the property setters rather than the fields. Resetting DeviceType
			// therefore reruns the product and fringe-screen derivation, and resetting OSVersion
			// recomputes OSVersionNumber. OSBuildVersion, network and error fields keep their
			// values.
			this.DeviceName = string.Empty;
			this.UniqueDeviceID = string.Empty;
			this.OSVersion = string.Empty;
			this.DeviceType = string.Empty;
		}

		/// <summary>
		/// 设备系统版本
		/// </summary>
		/// <returns>The version.</returns>
		/// <param name="strDeviceVersion">String device version.</param>
		int SetDeviceVersion(string strDeviceVersion)
		{
			int iDeviceVersion = 0;
			if (!string.IsNullOrEmpty(strDeviceVersion))
			{
				string strDot = ".";
				int iDotPos = strDeviceVersion.IndexOf(strDot);
				if (iDotPos < 0)
				{
					iDotPos = strDeviceVersion.Length;
				}
				iDeviceVersion = Common.GetInteger(strDeviceVersion.Substring(0, iDotPos));
			}
			return iDeviceVersion;
		}

		/// <summary>
		/// 设备状态
		/// </summary>
		/// <value>The state.</value>
		public AirPlayState State
		{
			get
			{
				return _State;
			}
			set
			{
				_State = value;
			}
		}

		/// <summary>
		/// 设备系统Build版本
		/// </summary>
		public string OSBuildVersion
		{
			get { return _OSBuildVersion; }
			set
			{
				// Fallback from the build string, using a case-insensitive string comparison. The
				// number is filled in only while it is still 0, that is, when no OSVersion set has
				// produced one.
				_OSBuildVersion = value;
				if (_OSVersionNumber == 0)
				{
					if (string.Compare(OSBuildVersion, "19A", true) > 0)
					{
						_OSVersionNumber = 1340;
					}
				}
				if (_OSVersionNumber == 0)
				{
					if (string.Compare(OSBuildVersion, "20A", true) > 0)
					{
						_OSVersionNumber = 1400;
					}
				}
			}
		}

		/// <summary>
		/// 设备系统版本
		/// </summary>
		public string OSVersion
		{
			get { return _OSVersion; }
			set
			{
				_OSVersion = value;
				// Each set recomputes the number from what Common.GetNumber extracts, replacing
				// any value the build setter chose. The build setter only fills a zero, so a
				// nonzero result here wins whichever order the two are set in.
				_OSVersionNumber = Common.GetVersionNumber(Common.GetNumber(value, true));
			}
		}

		/// <summary>
		/// 设备系统版本
		/// </summary>
		public int OSVersionNumber
		{
			get
			{
				// Read-only; only the OSVersion and OSBuildVersion setters write it.
				return _OSVersionNumber;
			}
		}

		/// <summary>
		/// 是否正在播放
		/// </summary>
		public bool IsPlaying
		{
			get
			{
				return _IsPlaying;
			}
			set
			{
				// Setting true twice restarts PlayTimeStart. Setting false stamps PlayTimeEnd even
				// if playback never started, so End is then measured against the construction-time
				// Start.
				_IsPlaying = value;
				if (value)
				{
					this.PlayTimeStart = DateTime.Now;
				}
				else
				{
					PlayTimeEnd = DateTime.Now;
				}
			}
		}

		public int MaxQueueCount
		{
			get
			{
				return _iMaxQueueCount;
			}
			set
			{
				// Clamps the limit to at least 1, so 0 or -3 becomes 1. A smaller limit makes
				// SetImage flush more often, because it drops everything once Count reaches this
				// value.
				if (value <= 1)
				{
					value = 1;
				}
				_iMaxQueueCount = value;
			}
		}

		public NSImage GetImage()
		{
			// Consumer side. With no image passed, SetImage dequeues the oldest frame, or returns
			// null when the queue is empty; the caller then owns the returned frame.
			return SetImage(null);
		}


		public NSImage SetImage(NSImage imgInsert)
		{
			// Producer side, without a forced clear.
			return SetImage(imgInsert, false);
		}

		/// <summary>
		/// One entry point for producing, consuming and clearing frames, so a single lock covers
		/// all three. In USB mode without CanRecvImage, any incoming frame is disposed and nothing
		/// is queued. A non-null image or isClear first flushes the whole queue if it is full or a
		/// clear was asked for, then enqueues the image if there is one. Otherwise the oldest frame
		/// is dequeued.
		/// </summary>
		public NSImage SetImage(NSImage imgInsert, bool isClear)
		{
			NSImage imgReturn = imgInsert;
			lock (_LockObj)
			{
				if ((IsUsbMode && !CanRecvImage))
				{
					if (imgInsert != null)
					{
						// Disposed here because this frame never enters the queue.
						imgInsert.Dispose();
					}
					return imgReturn;
				}

				if ((imgInsert != null) || isClear)
				{
					// An overflow drops every queued frame, not only the oldest. Example with
					// limit 5: five frames are queued and a sixth arrives, so all five are
					// disposed and the queue then holds just the new one.
					if ((_Images.Count >= _iMaxQueueCount) || isClear)
					{//队列满了，或者相关需要清楚
						while (_Images.Count > 0)
						{
							_Images.Dequeue().Dispose();
						}
					}
					// A clear-only call stops here and returns null, so nothing is enqueued.
					if (imgInsert == null)
					{
						return imgReturn;
					}
					// Raised on each enqueue; this class never lowers it.
					ShowImage = true;
					_Images.Enqueue(imgInsert);
				}
				else
				{
					if (_Images.Count > 0)
					{
						// First in, first out: the oldest frame leaves first. The queue no longer
						// refers to it, so a later flush will not dispose it.
						imgReturn = _Images.Dequeue();
					}
				}
			}
			return imgReturn;
		}

		public void StartUsb()
		{
			if (!IsUsbMode)
			{
				return;
			}
			if (IsAndroid)
			{
				return;
			}
		}

		public void StopUsb()
		{
			if (!IsUsbMode)
			{
				return;
			}
			if (IsAndroid)
			{
				return;
			}
		}

		public void StartUsbAndroid()
		{
			// Hands Android USB start to MyAirPlay.StartAndroid with this device. Outside USB mode
			// nothing happens and nothing is logged.
			if (!IsUsbMode)
			{
				return;
			}
			Common.Log("StartUsbAndroid:" + DeviceID);
			MyAirPlay.StartAndroid(this);
		}

		public void StopUsbAndroid()
		{
			// Mirrors StartUsbAndroid, without the log line.
			if (!IsUsbMode)
			{
				return;
			}
			MyAirPlay.StopAndroid(this);
		}

		public void StopAirPlay(string handle)
		{
			// Only non-USB sessions have their audio stopped here, keyed by the given handle and
			// DeviceID.
			if (IsUsbMode)
			{
				return;
			}
			DllHelper.StopAudio(handle, DeviceID);
		}

		public void Stop(string handle = "")
		{
			// Teardown order: refuse new frames, stop the transport, drop queued frames, close the
			// play timing, reset non-USB screen sizes, and finally notify MyAirPlay of a USB
			// device change in USB mode. Any exception is logged and swallowed, so callers get no
			// failure signal and the steps after the throw are skipped.
			try
			{
				// Cleared first so that, in USB mode, frames that arrive during teardown are
				// disposed by SetImage instead of queued.
				CanRecvImage = false;
				if (IsUsbMode)
				{
					if (!IsAndroid)
					{
						StopUsb();
					}
					else
					{
						StopUsbAndroid();
					}
				}
				if (!IsUsbMode)
				{
					// Network sessions are stopped by the GuidHandle stored on this device
					// together with its DeviceID.
					MyAirPlay.StopService(handle: GuidHandle, ClientID: DeviceID, connection: null);
				}
				// A clear request through SetImage; outside USB mode it disposes every queued
				// frame.
				SetImage(null, true);
				// Goes through the setter, so PlayTimeEnd is stamped.
				IsPlaying = false;
				if (!IsUsbMode)
				{
					ScreenSize = CGSize.Empty;
					ScreenSizeFromImage = CGSize.Empty;
				}
				if (IsUsbMode)
				{
					// Called last, after the device state above has been reset.
					MyAirPlay.OnUsbDeviceChanged();
				}
			}
			catch (Exception e)
			{
				// Exception.ToString includes the type, message and stack trace, so the log keeps
				// the full failure context.
				Common.LogException(e.ToString());
			}
		}

		#region 已经弃用
		/// <summary>
		/// Gets the size of the UI kit.
		/// </summary>
		/// <returns>The UI kit size.</returns>
		/// <param name="strDeviceType">String device type.</param>
		public CGSize GetUIKitSize(string strDeviceType)
		{
			// Looks up a raw hardware identifier by exact, case-sensitive match, writes the
			// matching model label to ProductType and returns the size from the table. An unknown,
			// null or empty identifier sets ProductType to an empty string and returns
			// CGSize.Empty. Unlike the DeviceType setter, it leaves ScreenSize and IsFringeScreen
			// untouched.
			CGSize size = CGSize.Empty;
			string rModel = string.Empty;
            if (!string.IsNullOrEmpty(strDeviceType))
            {
                // Several identifiers share one label and size: "iPhone9,1" and "iPhone9,3" both
                // give "iPhone 7" with 375 by 667. So a returned label does not point back to a
                // single identifier.
                switch (strDeviceType)
                {
                    case "iPad1,1":
                        {
						rModel = "iPad 1";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad2,1":
                        {
						rModel = "iPad 2 (Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad2,2":
                        {
						rModel = "iPad 2 (GSM)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad2,3":
                        {
						rModel = "iPad 2 (CDMA)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad2,4":
                        {
						rModel = "iPad 2 (32nm)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad2,5":
                        {
						rModel = "iPad mini 1G (Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad2,6":
                        {
						rModel = "iPad mini 1G (GSM)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad2,7":
                        {
						rModel = "iPad mini 1G (GSM+CDMA)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad3,1":
                        {
						rModel = "iPad 3 (Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad3,2":
                        {
						rModel = "iPad 3 (Verizon)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad3,3":
                        {
						rModel = "iPad 3 (AT&T)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad3,4":
                        {
						rModel = "iPad 4 (Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad3,5":
                        {
						rModel = "iPad 4 (AT&T)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad3,6":
                        {
						rModel = "iPad 4 (Verizon)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad4,1":
                        {
						rModel = "iPad Air (Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad4,2":
                        {
						rModel = "iPad Air (Cellular)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad2,50":
                        {
						rModel = "iPad Air (China)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad4,4":
                        {
						rModel = "iPad mini 2 (Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad4,5":
                        {
						rModel = "iPad mini 2 (Cellular)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad2,51":
                        {
						rModel = "iPad mini 2 (China)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad4,7":
                        {
						rModel = "iPad mini 3 (Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad4,8":
                        {
						rModel = "iPad mini 3 (Cellular)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad2,52":
                        {
						rModel = "iPad mini 3 (China)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad5,1":
                        {
						rModel = "iPad mini 4 (Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad5,2":
                        {
						rModel = "iPad mini 4 (Cellular)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad5,3":
                        {
						rModel = "iPad Air 2 (Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad5,4":
                        {
						rModel = "iPad Air 2 (Cellular)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad6,3":
                        {
						rModel = "iPad Pro (9.7 inch, Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad6,4":
                        {
						rModel = "iPad Pro (9.7 inch, Cellular)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad6,7":
                        {
						rModel = "iPad Pro (12.9 inch, Wi-Fi)";
						size = new CGSize(1024, 1366);
						break;
                    }
                    case "iPad6,8":
                        {
						rModel = "iPad Pro (12.9 inch, Cellular)";
						size = new CGSize(1024, 1366);
						break;
                    }
                    case "iPad6,11":
                        {
						rModel = "iPad (5th generation)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad6,12":
                        {
						rModel = "iPad (5th generation)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad7,1":
                        {
						rModel = "iPad Pro 12.9-inch (2nd Generation, Wi-Fi)";
						size = new CGSize(1024, 1366);
						break;
                    }
                    case "iPad7,2":
                        {
						rModel = "iPad Pro 12.9-inch (2nd Generation, Cellular)";
						size = new CGSize(1024, 1366);
						break;
                    }
                    case "iPad7,3":
                        {
						rModel = "iPad Pro 10.5-inch (Wi-Fi)";
						size = new CGSize(834, 1112);
						break;
                    }
                    case "iPad7,4":
                        {
						rModel = "iPad Pro 10.5-inch (Cellular)";
						size = new CGSize(834, 1112);
						break;
                    }
                    case "iPad7,5":
                        {
						rModel = "iPad (Wi-Fi)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad7,6":
                        {
						rModel = "iPad (Wi-Fi+Cellular)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad8,1":
                        {
						rModel = "iPad Pro 11-inch (Wi-Fi)";
						size = new CGSize(834, 1194);
						break;
                    }
                    case "iPad8,2":
                        {
						rModel = "iPad Pro 11-inch (Wi-Fi, 1TB)";
						size = new CGSize(834, 1194);
						break;
                    }
                    case "iPad8,3":
                        {
						rModel = "iPad Pro 11-inch (Cellular)";
						size = new CGSize(834, 1194);
						break;
                    }
                    case "iPad8,4":
                        {
						rModel = "iPad Pro 11-inch (Cellular, 1TB)";
						size = new CGSize(834, 1194);
						break;
                    }
                    case "iPad8,5":
                        {
						rModel = "iPad Pro 12.9-inch (Wi-Fi)";
						size = new CGSize(1024, 1366);
						break;
                    }
                    case "iPad8,6":
                        {
						rModel = "iPad Pro 12.9-inch (Wi-Fi, 1TB)";
						size = new CGSize(1024, 1366);
						break;
                    }
                    case "iPad8,7":
                        {
						rModel = "iPad Pro 12.9-inch (Cellular)";
						size = new CGSize(1024, 1366);
						break;
                    }
                    case "iPad8,8":
                        {
						rModel = "iPad Pro 12.9-inch (Cellular, 1TB)";
						size = new CGSize(1024, 1366);
						break;
                    }
                    case "iPad11,1":
                        {
						rModel = "iPad mini (5th generation)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad11,2":
                        {
						rModel = "iPad mini (5th generation)";
						size = new CGSize(768, 1024);
						break;
                    }
                    case "iPad11,3":
                        {
						rModel = "iPad Air (3rd generation)";
						size = new CGSize(834, 1112);
						break;
                    }
                    case "iPad11,4":
                        {
						rModel = "iPad Air (3rd generation)";
						size = new CGSize(834, 1112);
						break;
                    }
                    case "iPhone1,1":
                        {
						rModel = "iPhone(2G)";
						size = new CGSize(320, 480);
						break;
                    }
                    case "iPhone1,2":
                        {
						rModel = "iPhone 3G";
						size = new CGSize(320, 480);
						break;
                    }
                    case "iPhone2,1":
                        {
						rModel = "iPhone 3GS";
						size = new CGSize(320, 480);
						break;
                    }
                    case "iPhone3,1":
                        {
						rModel = "iPhone 4 (GSM)";
						size = new CGSize(320, 480);
						break;
                    }
                    case "iPhone3,2":
                        {
						rModel = "iPhone 4 (GSM 2012)";
						size = new CGSize(320, 480);
						break;
                    }
                    case "iPhone3,3":
                        {
						rModel = "iPhone 4 (CDMA)";
						size = new CGSize(320, 480);
						break;
                    }
                    case "iPhone4,1":
                        {
						rModel = "iPhone 4S";
						size = new CGSize(320, 480);
						break;
                    }
                    case "iPhone5,1":
                        {
						rModel = "iPhone 5 (GSM)";
						size = new CGSize(320, 568);
						break;
                    }
                    case "iPhone5,2":
                        {
						rModel = "iPhone 5 (2013)";
						size = new CGSize(320, 568);
						break;
                    }
                    case "iPhone5,3":
                        {
						rModel = "iPhone 5c (GSM)";
						size = new CGSize(320, 568);
						break;
                    }
                    case "iPhone5,4":
                        {
						rModel = "iPhone 5c (2013)";
						size = new CGSize(320, 568);
						break;
                    }
                    case "iPhone6,1":
                        {
						rModel = "iPhone 5s (GSM)";
						size = new CGSize(320, 568);
						break;
                    }
                    case "iPhone6,2":
                        {
						rModel = "iPhone 5s (2013)";
						size = new CGSize(320, 568);
						break;
                    }
                    case "iPhone7,2":
                        {
						rModel = "iPhone 6";
						size = new CGSize(375, 667);
						break;
                    }
                    case "iPhone7,1":
                        {
						rModel = "iPhone 6 Plus";
						size = new CGSize(414, 736);
						break;
                    }
                    case "iPhone8,1":
                        {
						rModel = "iPhone 6s";
						size = new CGSize(375, 667);
						break;
                    }
                    case "iPhone8,2":
                        {
						rModel = "iPhone 6s Plus";
						size = new CGSize(414, 736);
						break;
                    }
                    case "iPhone8,4":
                        {
						rModel = "iPhone SE (GSM)";
						size = new CGSize(320, 568);
						break;
                    }
                    case "iPhone9,1":
                        {
						rModel = "iPhone 7";
						size = new CGSize(375, 667);
						break;
                    }
                    case "iPhone9,2":
                        {
						rModel = "iPhone 7 Plus";
						size = new CGSize(414, 736);
						break;
                    }
                    case "iPhone9,3":
                        {
						rModel = "iPhone 7";
						size = new CGSize(375, 667);
						break;
                    }
                    case "iPhone9,4":
                        {
						rModel = "iPhone 7 Plus";
						size = new CGSize(414, 736);
						break;
                    }
                    case "iPhone10,1":
                        {
						rModel = "iPhone 8";
						size = new CGSize(375, 667);
						break;
                    }
                    case "iPhone10,2":
                        {
						rModel = "iPhone 8 Plus";
						size = new CGSize(414, 736);
						break;
                    }
                    case "iPhone10,3":
                        {
						rModel = "iPhone X";
						size = new CGSize(375, 812);
						break;
                    }
                    case "iPhone10,4":
                        {
						rModel = "iPhone 8";
						size = new CGSize(375, 667);
						break;
                    }
                    case "iPhone10,5":
                        {
						rModel = "iPhone 8 Plus";
						size = new CGSize(414, 736);
						break;
                    }
                    case "iPhone10,6":
                        {
						rModel = "iPhone X";
						size = new CGSize(375, 812);
						break;
                    }
                    case "iPhone11,2":
                        {
						rModel = "iPhone XS";
						size = new CGSize(375, 812);
						break;
                    }
                    case "iPhone11,4":
                        {
						rModel = "iPhone XS Max";
						size = new CGSize(414, 896);
						break;
                    }
                    case "iPhone11,6":
                        {
						rModel = "iPhone XS Max";
						size = new CGSize(414, 896);
						break;
                    }
                    case "iPhone11,8":
                        {
						rModel = "iPhone XR";
						size = new CGSize(414, 896);
						break;
                    }
					case "iPod1,1":
						{
							rModel = "iPod touch";
							size = new CGSize(320, 480);
							break;
						}
					case "iPod2,1":
						{
							rModel = "iPod touch (second generation)";
							size = new CGSize(320, 480);
							break;
						}
					case "iPod3,1":
						{
							rModel = "iPod touch (third generation)";
							size = new CGSize(320, 480);
							break;
						}
					case "iPod4,1":
						{
							rModel = "iPod touch (fourth generation)";
							size = new CGSize(320, 480);
							break;
						}
					case "iPod5,1":
						{
							rModel = "iPod touch (5th generation)";
							size = new CGSize(320, 568);
							break;
						}
					case "iPod7,1":
						{
							rModel = "iPod touch (6th generation)";
							size = new CGSize(320, 568);
							break;
						}
					default:
                        {
						// Only the label is reset here; size keeps its empty initial value.
						rModel = "";
						break;
                    }
                }
            }
            // Written on each call, even when no case matched, replacing whatever the DeviceType
            // setter derived.
            ProductType = rModel;

            return size;
		}
		#endregion
	}
}
