using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Collections.Generic;

namespace quameVik.Device
{
	public partial class iPhoneDevice : quameVik.CoreFoundation.DeviceFunction, quameVik.CoreFoundation.IDevice, quameVik.CoreFoundation.IUSB
	{
		//	获取当前 iPhoneDevice 对象的设备 ID
		public nint DeviceRef
		{
			get
			{
				return G12s016flK;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal nint GetDefaultAfcHandle()
		{
			return nVVsGYZcLy;
		}
		//	当前设备对应的 OpenUDID（如果有）

		//	获取 OpenUDID 信息，只有当前系统中存在对应的记录才会返回相应的值
		public string ZJ_OpenUDID
		{
			get
			{
				return RicUejGPe1;
			}
			set
			{
				RicUejGPe1 = value;
			}
		}	
		
		//	获取 IDFV 信息，只有存在记录才返回
		public string ZJ_IDFV
		{
			get
			{
				return TTbUTR626q;
			}
			set
			{
				TTbUTR626q = value;
			}
		}
		
		//	获取 IDFA 信息，只有存在记录才返回
		public string ZJ_IDFA
		{
			get
			{
				return UNNUH5gX1Y;
			}
			set
			{
				UNNUH5gX1Y = value;
			}
		}
		
		public string DeviceColorBg
		{
			get
			{
				return gLYUBVl1To;
			}
		}

		//	WPhone 备份图标顺序 plist
		public string IconStatePlist
		{
			get
			{
				return dBPs51JRNs;
			}
		}

		//	原始机名
		public string OriginalDeviceName
		{
			get
			{
				return AK5sCGbJF1;
			}
		}
		//	返回设备空间相关信息的集合
		public Dictionary<quameVik.CoreFoundation.DeviceCapacityType, long> DictCapacity
		{
			get
			{
				return oEZsXIL44h;
			}
		}
		//	返回设备空间数量相关信息的集合
		public Dictionary<quameVik.CoreFoundation.DeviceCapacityType, int> DictCapacityCount
		{
			get
			{
				return J2dsbsQpUr;
			}
		}
		/// <summary>
		/// The result is computed once and cached, even when it is empty. The number after the
		/// prefix must reach 31 or 41 depending on the prefix, and Convert throws if no digits
		/// remain.
		/// </summary>
		public string ImagePathEx
		{
			get
			{
				if (jWlUScW0Kf == null)
				{
					jWlUScW0Kf = string.Empty;
					string text = ProductType.ToLower();
					if (text.StartsWith(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(114626)))
					{
						if (Convert.ToInt32(quameVik.CoreFoundation.Common.GetDigit(text.Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(114626), "").Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(24122), ""))) >= 31)
						{
							jWlUScW0Kf = global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157556);
						}
					}
					else if (text.StartsWith(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(62830)))
					{
						if (Convert.ToInt32(quameVik.CoreFoundation.Common.GetDigit(text.Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(62830), "").Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(24122), ""))) >= 31)
						{
							jWlUScW0Kf = global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157556);
						}
					}
					else if (text.StartsWith(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(113340)) && Convert.ToInt32(quameVik.CoreFoundation.Common.GetDigit(text.Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(113340), "").Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(24122), ""))) >= 41)
					{
						jWlUScW0Kf = global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157556);
					}
				}
				return jWlUScW0Kf;
			}
		}
		public quameVik.CoreFoundation.ConnectMode ConnectMode
		{
			get
			{
				return DP6sluOpgr;
			}
		}
		public bool iTunes82
		{
			get
			{
				return sTps366MAn;
			}
		}

		public bool InstallCydia
		{
			get
			{
				return Convert.ToBoolean(MULsQ9F1es);				
			}
		}

		//	ATHostConnectionLib.ATHostMessenger 对象
		public ATHostMessage ATHostMessage
		{
			get
			{
				return AxAsjWl2GI;
			}
		}

		//	只读属性，指向缺省 AFC 句柄
		public nint DefaultAfcHandle
		{
			get
			{
				return nVVsGYZcLy;
			}
		}
		
		//	只读属性，指向手机 AFC 句柄
		public nint MobileAfcHandle
		{
			get
			{
				return wlWsHPDw7I;
			}
		}

		//	存放 iPad 的 Path
		public iPhonePath iPath
		{
			get
			{
				return  ferUbslXsH;
			}
		}

		/// <summary>
		/// Tears down everything opened on the device. Returns false only if an exception escapes;
		/// a device that is not connected returns true with nothing done.
		/// </summary>
		internal bool ReleaseDevice()
		{
			try
			{
				if (this.IsConnected)
				{
					// Authorization is cancelled first, before any of the connections it may use
					// are closed.
					AuthorizeHelper.GetInstance(this).CancelAuthorize();
					this.hQF1Tu3Qir();
					foreach (KeyValuePair<int, nint> keyValuePair in this.O6Cs7khYJe)
					{
						nint fFC = keyValuePair.Value;
						int num = keyValuePair.Key;
						// For each entry, the AFC connection is closed before the service socket
						// under it is stopped.
						this.CloseAFCConnection(ref fFC, false);
						this.StopDeviceService(ref num);
					}
					foreach (Fm7coeCbFZ4fDhAsFfb.IGxg6bCH0GXCr0kE1Dv current in this.xQGsyS6eBw.Values)
					{
						this.CloseAFCConnection(ref current.LSA5IVbNyx, false);
						this.StopDeviceService(ref current.LWs5cWpADM);
					}
					if (this.QNVsYHN4HU != null)
					{
						this.QNVsYHN4HU.Clear();
						this.QNVsYHN4HU = null;
					}
					this.StopDeviceService(ref this.NeCs2bHUxS);
					this.StopDeviceService(ref this.ypUsPJsiDj);
					this.StopDeviceService(ref this.physExQ8rq);
					this.StopDeviceService(ref this.hLxsewDPfe);
					this.CloseAFCConnection(ref this.Mp4Ua53Chh, true);
					this.StopDeviceService(ref this.GdbUmYJcWE);
					this.StopDeviceService(ref this.yNsUq6vWLq);
					this.StopDeviceService(ref this.pjxUlWSUo5);
					this.StopDeviceService(ref this.mSocketSyslogRelay);
					// The session is stopped, then the connection closed. Every service stop above
					// runs before both.
					this.StopSession();
					this.Disconnect();
					quameVik.CoreFoundation.Utility.AbortThread(this.VjEsaMbwFX);
					quameVik.CoreFoundation.Utility.AbortThread(this.BGJUvQKc9Z);
					quameVik.CoreFoundation.Utility.AbortThread(this.BGJUvQKc9Z);
					// The keys are copied first because StopDeviceService removes entries from
					// PAasoiBlOi, and removing them during a foreach over the live key collection
					// would throw.
					List<int> list = new List<int>();
					foreach (int item in this.PAasoiBlOi.Keys)
					{
						list.Add(item);
					}
					foreach (int num2 in list)
					{
						int num3 = num2;
						this.StopDeviceService(ref num3);
					}
					try
					{
						// The native release is skipped for a zero handle or when qsCsgijrAA is
						// set. Its failure is logged and does not stop fMIsvruteG being cleared
						// below.
						if (this.G12s016flK != global::System.IntPtr.Zero && !this.qsCsgijrAA)
						{
							MobileDeviceNative.AMDeviceRelease(this.G12s016flK);
						}
					}
					catch (Exception e)
					{
						quameVik.CoreFoundation.Common.LogException(e.ToString(), global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157230));
					}
					this.fMIsvruteG = false;
				}
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Starts and stops a temporary service every 3 seconds until the thread is aborted or
		/// anything throws. The exception is swallowed, which ends the loop silently.
		/// </summary>
		private void PollServiceLoop()
		{
			try
			{
				for (;;)
				{
					int num = 0;
					if (this.StartDeviceService(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136626), ref num, true))
					{
						this.StopDeviceService(ref num);
					}
					Thread.Sleep(3000);
				}
			}
			catch
			{
			}
		}

		internal bool StartDeviceService(string serviceName, ref int socket, bool isTemporary)
		{
			return this.StartDeviceService(serviceName, ref socket, isTemporary, null);
		}

		/// <summary>
		/// Runs under the zpiUQyarrE lock, so service starts never interleave their connect and
		/// session steps. A socket above zero counts as already started and is returned as success
		/// without touching the device.
		/// </summary>
		internal bool StartDeviceService(string serviceName, ref int socket, bool isTemporary, Dictionary<object, object> options)
		{
			bool flag = false;
			bool retried = false;
			lock (this.zpiUQyarrE)
			{
				if (socket > 0)
				{
					flag = true;
					Console.WriteLine(serviceName + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157272));
					return flag;
				}
				bool connected = false;
				bool sessionStarted = false;
				bool sessionReady = false;
				kAMDError error = kAMDError.kAMDSuccess;
				// Runs at most twice. If the session fails, it disconnects and tries connect plus
				// session once more. A second failure leaves sessionReady false.
				while (true)
				{
					// It connects only when not already connected, and records that in connected
					// so the matching Disconnect at the end undoes only its own connect.
					if (!this.qfhsfPDSkD)
					{
						error = this.Connect();
						if ((int)error == 0)
						{
							connected = true;
						}
						else
						{
							Console.WriteLine(serviceName + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157324));
							return flag;
						}
					}
					// An existing session is reused and is not stopped afterwards, because
					// sessionStarted stays false.
					if (this.T1BsDtWc1x)
					{
						sessionReady = true;
						break;
					}
					error = this.StartSession(isTemporary);
					if ((int)error == 0)
					{
						sessionStarted = true;
						sessionReady = true;
						break;
					}
					if (retried)
					{
						break;
					}
					this.Disconnect();
					Console.WriteLine(serviceName + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157372) + error);
					retried = true;
				}
				if (!sessionReady)
				{
					Console.WriteLine(serviceName + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157428) + error);
				}
				else
				{
					nint serviceConnection = global::System.IntPtr.Zero;
					nint cfOptions = global::System.IntPtr.Zero;
					// The options dictionary passed in by the caller is changed in place by this
					// Add. Passing the same dictionary twice throws on the duplicate key.
					if (options != null)
					{
						options.Add(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157476), false);
						cfOptions = CoreFoundation.CFTypeFromManagedType(options);
					}
					// This path runs only when UjgsRSFxdj is set and the call returns 0. Otherwise
					// the else branch tries the second native call, which fills socket directly
					// and does not record the service.
					if (this.UjgsRSFxdj && MobileDeviceNative.AMDeviceSecureStartService(this.G12s016flK, CoreFoundation.StringToCFString(serviceName), cfOptions, ref serviceConnection) == 0)
					{
						socket = MobileDeviceNative.AMDServiceConnectionGetSocket(serviceConnection);
						if (socket > 0)
						{
							// Temporary services are not added to PAasoiBlOi, so ReleaseDevice
							// will not stop them. The caller must stop them itself, as
							// PollServiceLoop does.
							if (!isTemporary)
							{
								global::LbAYAXC9Mu3OK8f6QTs.sNkXiOCsRrHeT71g2RV serviceInfo = new global::LbAYAXC9Mu3OK8f6QTs.sNkXiOCsRrHeT71g2RV();
								serviceInfo.ulw5yi4Lq3 = serviceConnection;
								serviceInfo.Juy5a4dTIA(MobileDeviceNative.AMDServiceConnectionGetSecureIOContext(serviceConnection));
								serviceInfo.BE95Lgijaj = socket;
								quameVik.CoreFoundation.Common.LogException(string.Format(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157514), serviceName, serviceInfo.cX35oNG7Os()));
								// Entries are keyed by socket, so a reused socket number
								// overwrites the earlier entry.
								this.PAasoiBlOi[socket] = serviceInfo;
							}
							flag = true;
						}
					}
					else
					{
						error = (kAMDError)MobileDeviceNative.AMDeviceStartService(this.G12s016flK, CoreFoundation.StringToCFString(serviceName), ref socket, global::System.IntPtr.Zero);
						if ((int)error == 0)
						{
							flag = true;
						}
					}
					// The session and connection are closed again once the service is open. The
					// service socket is expected to stay usable without them.
					if (sessionStarted)
					{
						this.StopSession();
					}
				}
				if (connected)
				{
					this.Disconnect();
				}
			}
			return flag;
		}
		/// <summary>
		/// Always resets socket to 0, even for sockets already at 0 or when the native call throws,
		/// so a second call is harmless. The returned error reflects only the native close.
		/// </summary>
		internal kAMDError StopDeviceService(ref int socket)
		{
			kAMDError result = kAMDError.kAMDSuccess;
			if (socket > 0)
			{
				try
				{
                    result = (kAMDError)MobileDeviceNative.ShutdownSocket(socket);
					if (this.PAasoiBlOi.ContainsKey(socket))
					{
						this.PAasoiBlOi.Remove(socket);
					}
				}
				catch
				{
				}
			}
			socket = 0;
			return result;
		}

		/// <summary>
		/// Builds an absolute path by resolving "." style and ".." style segments on a stack held
		/// in array2. Empty or null inputs are replaced by the separator string first, so indexing
		/// [0] is valid. A relative path starting with '/' ignores basePath entirely.
		/// </summary>
		private string CombinePath(string basePath, string relativePath)
		{
			if (basePath == null || basePath == string.Empty)
			{
				basePath = global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198);
			}
			if (relativePath == null || relativePath == string.Empty)
			{
				relativePath = global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198);
			}
			string[] array;
			if (relativePath[0] == '/')
			{
				array = relativePath.Split('/'.ToString().ToCharArray());
			}
			else if (basePath[0] == '/')
			{
				array = (basePath + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198) + relativePath).Split(new char[]
				{
					'/'
				});
			}
			else
			{
				array = (global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198) + basePath + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198) + relativePath).Split(new char[]
				{
					'/'
				});
			}
			string[] array2 = new string[array.Length - 1 + 1];
			int num = 0;
			for (int i = 0; i <= array.Length - 1; i++)
			{
				if (array[i] == global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157548))
				{
					// A ".." step at the root is dropped rather than going above it.
					if (num > 0)
					{
						num--;
					}
				}
				else if (!(array[i] == global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(22662)) && !(array[i] == ""))
				{
					// array2[0] is never written; num starts at 0 and is raised before each store.
					// The join of slot 0 through num therefore starts with an empty element, and
					// the final Replace collapses the doubled separator this produces.
					num++;
					array2[num] = array[i];
				}
			}
			return (global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198) + string.Join(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198), array2, 0, num + 1)).Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(12574), global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(2198));
		}

		//	iOS 设备名称
		public string DeviceName
		{
            get 
            {
				if (string.IsNullOrEmpty (NqOsNJmU5B)) 
				{
					NqOsNJmU5B = string.Concat(GetDeviceValue(DeviceInfoKey.DeviceName));
				}
				return NqOsNJmU5B; 
			}
            // Empty or unchanged names are ignored. The cache and the change event update only
            // after the device accepts the write.
            set
            {
				if (!string.IsNullOrEmpty (value) && value != NqOsNJmU5B) 
				{
					if (SetDeviceValue (DeviceInfoKey.DeviceName, value)) 
					{
						NqOsNJmU5B = value;
						if (CNIUEWsIo1 != null) 
						{
							CNIUEWsIo1 (this, EventArgs.Empty);	
						}
					}
				}		
			}
		}

		//	iOS 设备的 ID，其实就是 UDID
		public string DeviceID
		{
			get 
			{
				return Identifier;
			}
		}

		//	iOS 设备类型，只读
		public quameVik.CoreFoundation.DeviceType DeviceType
		{
			get
			{
				return quameVik.CoreFoundation.DeviceType.iOS;
			}
		}

		//	iOS 设备 ProductType，get 为只读属性
		public string ProductType
		{
			get 
			{
				if (string.IsNullOrEmpty (YcJsiYwQFj)) 
				{
					YcJsiYwQFj = string.Concat(GetDeviceValue(DeviceInfoKey.ProductType));
				}
				return YcJsiYwQFj; 
			}
		}		

		public string ProductVersion
		{
			get 
			{
				if (string.IsNullOrEmpty (FhOspJLLSc)) 
				{
					FhOspJLLSc = string.Concat(GetDeviceValue(DeviceInfoKey.ProductVersion));
				}
				return FhOspJLLSc; 
			}
		}

		public int VersionNumber
		{
			get
			{
				return wVOsnTigx9;
			}
		}

		public string PartitionType
		{
			get 
			{
				if (string.IsNullOrEmpty (ggrsW9jobT)) 
				{
					ggrsW9jobT = string.Concat(GetDeviceValue(DeviceInfoKey.PartitionType));
				}
				return ggrsW9jobT;  
			}
		}

		public string Identifier
		{
			get
			{
				// The native value is released after it is converted. A failure leaves the cache
				// empty, so the next read tries again.
				if (string.IsNullOrEmpty (oPvsO9BsaP)) 
				{
						nint zero = global::System.IntPtr.Zero;
						try
						{
						zero = MobileDeviceNative.AMDeviceCopyDeviceIdentifier(this.G12s016flK);
						}
						catch (Exception ex)
						{
						Console.WriteLine(ex.Message);
						}
						finally
						{
						if (zero != global::System.IntPtr.Zero)
						{
							oPvsO9BsaP = CoreFoundation.ManagedTypeFromCFType(zero).ToString();
							//	Release PLIST
							CoreFoundation.CFRelease(zero);
						}
						}
				}
				return oPvsO9BsaP;
			}
		}

		public string SerialNumber
		{
			get 
			{
				if (string.IsNullOrEmpty (oVCsMPyjgN)) 
				{
					oVCsMPyjgN = string.Concat(GetDeviceValue(DeviceInfoKey.SerialNumber));
				}
				return oVCsMPyjgN;  
			}
		}

		public string UniqueDeviceID
		{
			get 
			{			
				if (string.IsNullOrEmpty (EXZs6vZDIv)) 
				{
					mRBra9oQsj ();
				}
				return EXZs6vZDIv; 
			}
		}

		public string UniqueDeviceID_New
		{
			get 
			{			
				if (string.IsNullOrEmpty (irwsr7ghUA)) 
				{
					mRBra9oQsj ();
				}
				return irwsr7ghUA; 
			}
		}

		public int TimeZoneOffsetFromUTC
		{
			get 
			{
				return cpwsziPWOm;  
			}
		}

		public bool IsConnected
		{
			get
			{
				return fMIsvruteG;
			}
		}
		
		public bool Jailbreaked
		{
			get
			{
				return kA2s84qK5y;	
			}
		}
		
		public PHBDeviceColorVariation DeviceColor
		{
			get
			{
				if(RZVsF2RtBM == PHBDeviceColorVariation.kPHBDeviceColorNONE)
				{
					TBLrjvd6tr();
				}
				return RZVsF2RtBM;
			}
		}
		
		public bool HasApplicationCache
		{
			get
			{
				string path = global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(142132);
				// Both checks go to the device over AFC on each read; nothing is cached.
				return ExistsByAFC(path) && GetFilesByAFC(path, true).Length > 0;
			}
		}

        //	WiFi 地址
        public string WiFiAddress
        {
            get 
            {
				if(string.IsNullOrEmpty(uAks1sQuAd))
				{
					uAks1sQuAd = string.Concat(GetDeviceValue(DeviceInfoKey.WiFiAddress));
				}
				return uAks1sQuAd; 
			}
        }

        //	蓝牙地址
        public string BluetoothAddress
        {
            get 
            {
            	if(string.IsNullOrEmpty(KZgssLPljN))
				{
					KZgssLPljN = string.Concat(GetDeviceValue(DeviceInfoKey.BluetoothAddress));
				}
				return KZgssLPljN;
			}
        }

        //	设备的 ID 标识
        public string UniqueChipID
        {
			get
            {
            	if(string.IsNullOrEmpty(FmLUwQ2AUD))
				{
					FmLUwQ2AUD = string.Concat(GetDeviceValue(DeviceInfoKey.UniqueChipID));
				}
				return FmLUwQ2AUD;
			}
        }
		
		//	设备的 IMEI
		public string IMEI
		{
			get
            {
            	if(string.IsNullOrEmpty(r9LsZtaB63))
				{
					r9LsZtaB63 = string.Concat(GetDeviceValue(DeviceInfoKey.InternationalMobileEquipmentIdentity));
				}
				return r9LsZtaB63;
			}
		}
		
		// 电话号码
        public string PhoneNumber
        {
        	get
            {
	        	// Only a null check here, unlike the neighbouring properties, so an empty number
	        	// is cached and not fetched again.
	        	if(qcssAjLFmP == null)
				{
					qcssAjLFmP = string.Concat(GetDeviceValue(DeviceInfoKey.PhoneNumber));
				}
				return qcssAjLFmP;
			}
        }
		
		public string ICCID
		{
			get
			{				
				if(string.IsNullOrEmpty(kPMsUjbicO))
				{
					kPMsUjbicO = string.Concat(GetDeviceValue(DeviceInfoKey.IntegratedCircuitCardIdentity));
				}
				return kPMsUjbicO;	
			}
		}

		public long FairPlayDeviceType
		{
			get
			{
				try
				{
					// Zero or negative means not loaded. A device that reports 0 is queried again
					// on every read.
					if(D4aUgC6oO1 <= 0)
					{
                        object devValue = this.GetDeviceValue(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155148), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155198));
						if(devValue != null)
						{
							D4aUgC6oO1 = Convert.ToInt64(devValue.ToString());
						}
					}
				}
				catch(Exception ex)
				{
					quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(132212));
				}
				return D4aUgC6oO1;			
			}
			internal set
			{
				D4aUgC6oO1 = value; 
			}
		}
		public byte[] FairPlayCertificate
		{
			get
			{
				try
				{
					if(k7VU02OTT1 == null)
					{
                        object devValue = this.GetDeviceValue(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155148), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155238));
						if(devValue != null)
						{
							k7VU02OTT1 = (byte[])devValue;
						}
					}
				}
				catch(Exception ex)
				{
					quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(132186));
				}
				return k7VU02OTT1;
			}
			internal set
			{
				k7VU02OTT1 = value;
			}
		}
		public string FairPlayGUID
		{
			get
			{
				try
				{
					if(RAlUfNDdkE == null)
					{
						object devValue = this.GetDeviceValue(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155148), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157566));
						if(devValue != null)
						{
							RAlUfNDdkE = (string)devValue;
						}
					}
				}
				catch(Exception ex)
				{
					quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(132186));
				}
				return RAlUfNDdkE;
			}
			internal set
			{			
				RAlUfNDdkE = value;
			}
		}
		public long KeyTypeSupportVersion
		{
			get
			{
				try
				{
					if(KCKUDxjOGJ == 0)
					{
                        object devValue = this.GetDeviceValue(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155148), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157594));
						if(devValue != null)
						{
							KCKUDxjOGJ = Convert.ToInt64(devValue.ToString());
						}
					}
				}
				catch(Exception ex)
				{
					quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(132236));
				}
				return KCKUDxjOGJ;
			}			
			internal set
			{
				KCKUDxjOGJ = value;
			}
		}
		public string CPUArchitecture
		{
			get
			{
				if(string.IsNullOrEmpty(lgWU9EJETF))
				{
					lgWU9EJETF = string.Concat(GetDeviceValue(DeviceInfoKey.CPUArchitecture));
				}
				return lgWU9EJETF;
			}
		}

		public bool IsIPad
		{
			get
			{
				// HsbscpE43v is never set in this getter, so ProductType is tested on every read.
				if(!HsbscpE43v)
				{
					OibshBhBSg = ProductType.ToLower().StartsWith(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(62830));
				}
				return OibshBhBSg;	
			}	
		}

		public string IDFA()
		{
			return IDFA(false);
		}

		public string IDFA(bool reload)
		{
			if(t5vU3oMZZI == null || reload)
			{
				if(reload)
				{
					t5vU3oMZZI = null;
				}
				LoadTuiInfo();
			}
			return t5vU3oMZZI;
		}
		
		public string IDFV(bool reload)
		{
			if(t5vU3oMZZI == null || reload)
			{
				if(reload)
				{
					t5vU3oMZZI = null;
				}
				LoadTuiInfo();
			}
			return lJRURaUF1f;
		}
		
		public DateTime TuiEnterpriseShowDate(bool reload)
		{
			if(tmgUu8BhIZ == DateTime.MinValue || reload)
			{
				if(reload)
				{
					t5vU3oMZZI = null;
				}
				LoadTuiInfo();
			}
			return tmgUu8BhIZ;
		}
		
		/// <summary>
		/// Loads the values from the companion app once. The check inside the lock makes later or
		/// concurrent callers return early after the first load. A failed load still sets
		/// t5vU3oMZZI to "" so it is not retried unless reload is asked for. An empty app list
		/// returns before that default is set, so the load is tried again next time.
		/// </summary>
		private void LoadTuiInfo()
		{
			lock(ub1UtLZweB)	//	因为这个函数可能被多个线程并发调用导致空指针异常
			{
				if(t5vU3oMZZI != null)
				{
					return;
				}
				try
				{
					Dictionary<string, quameVik.CoreFoundation.FileSharingPackageInfo> dictApp = InstalledApplications(quameVik.CoreFoundation.ApplicationType.Any, false);
					if(dictApp.Count == 0)
					{
						return;
					}
					
					foreach(quameVik.CoreFoundation.FileSharingPackageInfo pkgInfo in dictApp.Values)
					{
						if(pkgInfo.IsTui)
						{
							string relPath = string.Empty;
							string id = pkgInfo.Identifier;
							nint afcTemp = global::System.IntPtr.Zero;
							// Runs once only; the loop exists so break can skip the fallback once
							// file sharing gave a handle.
							while(true)
							{
								if(CheckUIFileSharingEnabled(pkgInfo.Identifier))
								{
									afcTemp = GetAfcByFileSharing(id, HouseArrestType.Internal, true);	//	通过 File Sharing
									if(afcTemp != global::System.IntPtr.Zero)
									{
										break;
									}
								}
								// The fallback on jailbroken devices uses the default AFC handle
								// with the app container path as a prefix. Otherwise relPath stays
								// empty, so the paths below are relative to the file-sharing root.
								if(afcTemp == global::System.IntPtr.Zero && Jailbreaked && StartWelmeroFairy())
								{
									afcTemp = DefaultAfcHandle;
									relPath = GetAppContainerPath(id);
								}
								break;
							}
							
							//	copy plist
							string tempfile = quameVik.CoreFoundation.Folder.GetTempFilePath();
							
							// The three candidate files are tried in order, and && stops at the
							// first successful download.
							if
							(
								!DownFromPhone(afcTemp, relPath + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157640), tempfile) && 	//	if failed, then try again
								!DownFromPhone(afcTemp, relPath + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157694), tempfile) && 	//	if failed, then try again
								!DownFromPhone(afcTemp, relPath + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157744), tempfile)
							)
							{
								quameVik.CoreFoundation.Common.Log(string.Format(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157784), global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157816)));
							}
							else
							{
								//	解密
								if(quameVik.CoreFoundation.Common.DecryptDESFile(tempfile, tempfile))
								{
									//	read value of IDFA & IDFV
									Dictionary<object, object> dictPlist = CoreFoundation.ReadPlist_managed(tempfile) as Dictionary<object, object>;
									if(dictPlist != null)
									{
										if(dictPlist.ContainsKey(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157850)))
										{
											t5vU3oMZZI = dictPlist[global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157850)].ToString();
										}
										if(dictPlist.ContainsKey(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157896)))
										{
											lJRURaUF1f = dictPlist[global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157896)].ToString();
										}
										// The date is read only for enterprise builds. A bad date
										// is logged and leaves the earlier value unchanged.
										if(pkgInfo.CrackedInfo == quameVik.CoreFoundation.CrakedInfo.Enterprise && dictPlist.ContainsKey(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157938)))
										{
											try
											{
												tmgUu8BhIZ = Convert.ToDateTime(dictPlist[global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157938)].ToString());
											}
											catch (Exception e)
											{
												quameVik.CoreFoundation.Common.LogException(e.ToString(), global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157994));
											}
										}
										quameVik.CoreFoundation.Common.Log(string.Format(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157784), t5vU3oMZZI));
									}
								}
							}
						}
					}
					dictApp.Clear();
					if(t5vU3oMZZI == null)
					{
						t5vU3oMZZI = "";	//	设置默认值
					}
				}
				catch(Exception e)
				{
					quameVik.CoreFoundation.Common.LogException(e.ToString(), global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(158062));
				}
			}
		}
		
		public bool IsLivePhotoDevice
		{
			get
			{
				if(!c8xUdEqpVc)
				{
					// Assumes the matched product type has a digit at index 6. For a value like
					// "iPhone8,1", index 6 is '8', which is above 7. A shorter or non-digit value
					// throws from Substring or Convert.
					if(ProductType.Contains(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf (58162)) && 
						Convert.ToInt32 (ProductType.Substring (6, 1)) > 7) {
						gA4U4v9rMA = true;
					} else if (VersionNumber >= 910) {
						gA4U4v9rMA = true;
					}
					c8xUdEqpVc = true;
				}
				return gA4U4v9rMA;
			}
		}

		public bool CheckUDIDIsFake()
		{
			// Returns true when the SHA-1 hex of serial, chip ID, WiFi address and Bluetooth
			// address differs from the cached identifier. Both sides compare case-sensitively. If
			// oPvsO9BsaP has not been loaded yet, it is null and never matches.
			return string.Compare(quameVik.CoreFoundation.Common.GetSha1Hex(SerialNumber + UniqueChipID + WiFiAddress + BluetoothAddress), oPvsO9BsaP) != 0;
		}

		//	Get a device key and corresponds to the value (online)
		public string GetDeviceInfo(DeviceInfoType key)
		{
			string result = string.Empty;
			nint dictIdx = global::System.IntPtr.Zero;
            // Walks the native key/value pairs until the requested key matches case-insensitively.
            // An empty key ends the walk with result left empty. The handle is always freed after
            // a successful open.
            if (MobileDeviceNative.AFCDeviceInfoOpen(nVVsGYZcLy, ref dictIdx) == 0 && dictIdx != global::System.IntPtr.Zero)
			{
				while (true)
				{
					var strKey = string.Empty;
					var objValue = string.Empty;
					nint keyPtr = global::System.IntPtr.Zero;
					nint valuePtr = global::System.IntPtr.Zero;
					if (MobileDeviceNative.AFCKeyValueRead(dictIdx, ref keyPtr, ref valuePtr) != 0)
					{
						break;
					}
					strKey = Marshal.PtrToStringAnsi(keyPtr);
					objValue = Marshal.PtrToStringAnsi(valuePtr);
					if (!string.IsNullOrEmpty(strKey))
					{
						if (!(strKey.ToLower() == key.ToString().ToLower()))
						{
							continue;
						}
						result = objValue;
					}
					break;
				}
                MobileDeviceNative.AFCKeyValueClose(dictIdx);
			}
			return result;
		}

		//	Get a device key and corresponds to the value (online)
		public object GetDeviceValue(DeviceInfoKey key)
		{
			return GetDeviceValue(null, key);
		}
		public object GetDeviceValue(string key)
		{
			return GetDeviceValue(null, key);
		}

		public object GetDeviceValue(string domain, DeviceInfoKey key)
		{
			return GetDeviceValue(domain, key.ToString());
		}

		/// <summary>
		/// Opens a connection and a session only if none exist, and closes only what it opened
		/// itself. Returns null on connect failure, on session failure or on any exception, which
		/// is logged.
		/// </summary>
		public object GetDeviceValue(string domain, string key)
		{
			object result = null;
			try
			{
				bool flag = false;
				bool flag2 = false;
				if (!this.qfhsfPDSkD)
				{
					if (this.Connect () == kAMDError.kAMDSuccess) {
						flag = true;
					} else {
						return result;
					}
				}
				if (this.T1BsDtWc1x || this.StartSession(false) == kAMDError.kAMDSuccess) {
					// flag2 is true only when this call started the session, so a session owned by
					// someone else is left running.
					flag2 = !this.T1BsDtWc1x;
					result = MobileDeviceNative.AMDeviceCopyValue(this.G12s016flK, domain, key);
					if (flag2)
					{
						this.StopSession();
					}
				}
				if (flag)
				{
					this.Disconnect();
				}
			}
			catch (Exception ex)
			{
				quameVik.CoreFoundation.Common.LogException(ex.ToString(), global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(158098));
			}
			return result;
		}
		public bool SetDeviceValue(DeviceInfoKey key, object objValue)
		{
			return SetDeviceValue (key.ToString(), objValue);
		}		
		public bool SetDeviceValue(string strKey, object objValue)
		{
			return SetDeviceValue(null, strKey, objValue);
		}
	}
}
