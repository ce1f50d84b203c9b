/*
 * Exposes a connected iOS device's identity and state as properties, most of which read a value
 * from the device on first use and keep it in a field. GetDeviceValue and StartDeviceService share
 * one pattern: they connect and start a session only when none is active, then undo only the steps
 * they took themselves. Non-temporary services opened through the secure path are recorded in
 * serviceConnections, keyed by socket, and StopDeviceService shuts a socket, drops its record and
 * zeroes the caller's variable. ReleaseDevice uses these records and handles to tear everything
 * down. LoadTuiInfo reads identifiers from a companion app's file over AFC.
 */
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
				return deviceHandle;
			}
		}

		/// <summary>
		/// Returns the same field as the DefaultAfcHandle property, for internal callers.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		internal nint GetDefaultAfcHandle()
		{
			return defaultAfcHandle;
		}
		//	当前设备对应的 OpenUDID（如果有）

		//	获取 OpenUDID 信息，只有当前系统中存在对应的记录才会返回相应的值
		public string ZJ_OpenUDID
		{
			// A plain pass-through to zjOpenUdid. The getter does no lookup, so it returns
			// whatever was last assigned, or null.
			get
			{
				return zjOpenUdid;
			}
			set
			{
				zjOpenUdid = value;
			}
		}	
		
		//	获取 IDFV 信息，只有存在记录才返回
		public string ZJ_IDFV
		{
			get
			{
				return zjIdfv;
			}
			set
			{
				zjIdfv = value;
			}
		}
		
		//	获取 IDFA 信息，只有存在记录才返回
		public string ZJ_IDFA
		{
			get
			{
				return zjIdfa;
			}
			set
			{
				zjIdfa = value;
			}
		}
		
		public string DeviceColorBg
		{
			get
			{
				return deviceEnclosureColor;
			}
		}

		//	WPhone 备份图标顺序 plist
		public string IconStatePlist
		{
			get
			{
				return iconStatePlist;
			}
		}

		//	原始机名
		public string OriginalDeviceName
		{
			get
			{
				return originalDeviceName;
			}
		}
		//	返回设备空间相关信息的集合
		public Dictionary<quameVik.CoreFoundation.DeviceCapacityType, long> DictCapacity
		{
			get
			{
				return capacitySizes;
			}
		}
		//	返回设备空间数量相关信息的集合
		public Dictionary<quameVik.CoreFoundation.DeviceCapacityType, int> DictCapacityCount
		{
			get
			{
				return capacityCounts;
			}
		}
		public string ImagePathEx
		{
			get
			{
				// The result is worked out once. imagePathEx is set to empty before any test, so
				// later reads skip this block even when no branch matched.
				if (imagePathEx == null)
				{
					imagePathEx = string.Empty;
					// Each branch strips its prefix and one more token from the lowercased product
					// type, then converts the digits that GetDigit returns. If that gives 32, then
					// 32 >= 31 and the fixed path is chosen; 30 leaves the result empty. A result
					// Convert.ToInt32 cannot parse throws out of the getter, and because the field
					// is already empty, later reads return empty.
					string text = ProductType.ToLower();
					if (text.StartsWith(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(114626)))
					{
						if (Convert.ToInt32(quameVik.CoreFoundation.Common.GetDigit(text.Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(114626), "").Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(24122), ""))) >= 31)
						{
							imagePathEx = global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157556);
						}
					}
					else if (text.StartsWith(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(62830)))
					{
						if (Convert.ToInt32(quameVik.CoreFoundation.Common.GetDigit(text.Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(62830), "").Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(24122), ""))) >= 31)
						{
							imagePathEx = global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157556);
						}
					}
					else if (text.StartsWith(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(113340)) && Convert.ToInt32(quameVik.CoreFoundation.Common.GetDigit(text.Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(113340), "").Replace(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(24122), ""))) >= 41)
					{
						imagePathEx = global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157556);
					}
				}
				return imagePathEx;
			}
		}
		public quameVik.CoreFoundation.ConnectMode ConnectMode
		{
			get
			{
				return connectMode;
			}
		}
		public bool iTunes82
		{
			get
			{
				return isITunes82;
			}
		}

		public bool InstallCydia
		{
			get
			{
				return Convert.ToBoolean(installCydia);				
			}
		}

		//	ATHostConnectionLib.ATHostMessenger 对象
		public ATHostMessage ATHostMessage
		{
			get
			{
				return atHostMessage;
			}
		}

		//	只读属性，指向缺省 AFC 句柄
		public nint DefaultAfcHandle
		{
			get
			{
				return defaultAfcHandle;
			}
		}
		
		//	只读属性，指向手机 AFC 句柄
		public nint MobileAfcHandle
		{
			get
			{
				return mobileAfcHandle;
			}
		}

		//	存放 iPad 的 Path
		public iPhonePath iPath
		{
			get
			{
				return  devicePath;
			}
		}

		/// <summary>
		/// Returns true when the device was not connected, because nothing needs releasing, and
		/// also after a full teardown. It returns false only when an exception escapes the block.
		/// The handles are closed before their sockets are stopped. The session is stopped before
		/// Disconnect. The threads are aborted before the remaining recorded service connections
		/// are stopped and the native handle is released.
		/// </summary>
		internal bool ReleaseDevice()
		{
			try
			{
				if (this.IsConnected)
				{
					AuthorizeHelper.GetInstance(this).CancelAuthorize();
					this.hQF1Tu3Qir();
					// The key and value are copied into locals because a foreach variable cannot
					// be passed by ref. The calls reset only these locals, so the serviceHandles
					// entries keep their numbers.
					foreach (KeyValuePair<int, nint> keyValuePair in this.serviceHandles)
					{
						nint fFC = keyValuePair.Value;
						int num = keyValuePair.Key;
						this.CloseAFCConnection(ref fFC, false);
						this.StopDeviceService(ref num);
					}
					foreach (HouseArrestService current in this.houseArrestServices.Values)
					{
						// Both fields are passed by ref, so StopDeviceService resets
						// current.Socket to 0 on the stored object itself.
						this.CloseAFCConnection(ref current.Connection, false);
						this.StopDeviceService(ref current.Socket);
					}
					if (this.installedApps != null)
					{
						this.installedApps.Clear();
						this.installedApps = null;
					}
					this.StopDeviceService(ref this.syncSocket);
					this.StopDeviceService(ref this.diagnosticsRelaySocket);
					this.StopDeviceService(ref this.springBoardSocket);
					this.StopDeviceService(ref this.screenshotSocket);
					// The crash-report AFC connection is closed before the socket it runs over is
					// stopped.
					this.CloseAFCConnection(ref this.crashReportAfcHandle, true);
					this.StopDeviceService(ref this.crashReportSocket);
					this.StopDeviceService(ref this.mcInstallSocket);
					this.StopDeviceService(ref this.misAgentSocket);
					this.StopDeviceService(ref this.mSocketSyslogRelay);
					this.StopSession();
					this.Disconnect();
					quameVik.CoreFoundation.Utility.AbortThread(this.VjEsaMbwFX);
					quameVik.CoreFoundation.Utility.AbortThread(this.heartbeatThread);
					quameVik.CoreFoundation.Utility.AbortThread(this.heartbeatThread);
					// The keys are copied first because StopDeviceService removes entries from
					// serviceConnections, and removing them during a foreach over the live key collection
					// would throw.
					List<int> list = new List<int>();
					foreach (int item in this.serviceConnections.Keys)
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
						// set. Its failure is logged and does not stop isConnected being cleared
						// below.
						if (this.deviceHandle != global::System.IntPtr.Zero && !this.qsCsgijrAA)
						{
							MobileDeviceNative.AMDeviceRelease(this.deviceHandle);
						}
					}
					catch (Exception e)
					{
						quameVik.CoreFoundation.Common.LogException(e.ToString(), global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157230));
					}
					// Reached only inside the IsConnected branch, after every service and the
					// native handle have been dealt with. A failed AMDeviceRelease does not skip
					// this step.
					this.isConnected = false;
				}
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Starts and at once stops one named service every 3000 ms, flagged temporary. A failed
		/// start just waits for the next round. The loop's only exit is an exception, which the
		/// empty catch swallows, so aborting the thread ends it quietly.
		/// </summary>
		private void PollServiceLoop()
		{
			try
			{
				for (;;)
				{
					// num is reset every round because StartDeviceService treats a socket above
					// zero as already started and would return without contacting the device.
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
			// Passes null options, so no option dictionary is built and the secure call receives a
			// zero options pointer.
			return this.StartDeviceService(serviceName, ref socket, isTemporary, null);
		}

		/// <summary>
		/// Runs under the serviceStartLock lock, so service starts never interleave their connect and
		/// session steps. A socket above zero counts as already started and is returned as success
		/// without touching the device.
		/// </summary>
		internal bool StartDeviceService(string serviceName, ref int socket, bool isTemporary, Dictionary<object, object> options)
		{
			bool flag = false;
			bool retried = false;
			lock (this.serviceStartLock)
			{
				if (socket > 0)
				{
					flag = true;
					Console.WriteLine(serviceName + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157272));
					return flag;
				}
				// connected and sessionStarted record only what this call opened itself. The
				// cleanup at the end therefore stops the session and disconnects only in those
				// cases, and leaves a session or connection the caller already had in place.
				bool connected = false;
				bool sessionStarted = false;
				bool sessionReady = false;
				kAMDError error = kAMDError.kAMDSuccess;
				// At most two passes. A first StartSession failure disconnects and sets retried. A
				// second failure breaks out with sessionReady still false, and the error is logged
				// below.
				while (true)
				{
					if (!this.isDeviceConnected)
					{
						error = this.Connect();
						if ((int)error == 0)
						{
							connected = true;
						}
						else
						{
							Console.WriteLine(serviceName + global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157324));
							// Returns false while still holding the lock. The lock statement
							// releases it, and socket is left untouched.
							return flag;
						}
					}
					// An existing session is reused. sessionStarted stays false, so this call will
					// not stop that session afterwards.
					if (this.isSessionStarted)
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
					// The caller's dictionary is changed in place. Dictionary.Add throws if the
					// key is already there, so one options dictionary cannot be passed to two
					// calls.
					if (options != null)
					{
						options.Add(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157476), false);
						cfOptions = CoreFoundation.CFTypeFromManagedType(options);
					}
					// This path runs only when supportsSecureStartService is set and the call returns 0. Otherwise
					// the else branch tries the second native call, which fills socket directly
					// and does not record the service.
					if (this.supportsSecureStartService && MobileDeviceNative.AMDeviceSecureStartService(this.deviceHandle, CoreFoundation.StringToCFString(serviceName), cfOptions, ref serviceConnection) == 0)
					{
						// The socket comes from the secure connection. If it is not above zero,
						// flag stays false and nothing is recorded.
						socket = MobileDeviceNative.AMDServiceConnectionGetSocket(serviceConnection);
						if (socket > 0)
						{
							// Temporary services are not added to serviceConnections, so ReleaseDevice
							// will not stop them. The caller must stop them itself, as
							// PollServiceLoop does.
							if (!isTemporary)
							{
								ServiceConnection serviceInfo = new ServiceConnection();
								serviceInfo.Connection = serviceConnection;
								serviceInfo.SetSecureIOContext(MobileDeviceNative.AMDServiceConnectionGetSecureIOContext(serviceConnection));
								serviceInfo.Socket = socket;
								quameVik.CoreFoundation.Common.LogException(string.Format(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157514), serviceName, serviceInfo.HasSecureIOContext()));
								// The indexer replaces any existing record for the same socket
								// number rather than throwing.
								this.serviceConnections[socket] = serviceInfo;
							}
							flag = true;
						}
					}
					else
					{
						// Options are not passed on this path. Success depends only on the
						// returned code being 0.
						error = (kAMDError)MobileDeviceNative.AMDeviceStartService(this.deviceHandle, CoreFoundation.StringToCFString(serviceName), ref socket, global::System.IntPtr.Zero);
						if ((int)error == 0)
						{
							flag = true;
						}
					}
					// Only the session this call opened is stopped. The service socket in socket
					// stays open for the caller.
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
		/// Shuts the socket only when it is above zero. An exception from the native call is
		/// swallowed, and kAMDSuccess is then returned. socket is zeroed in every case, so a second
		/// call on the same variable does nothing and returns success. Example: socket 7 leads to
		/// ShutdownSocket(7), removes record 7, and leaves the variable at 0.
		/// </summary>
		internal kAMDError StopDeviceService(ref int socket)
		{
			kAMDError result = kAMDError.kAMDSuccess;
			if (socket > 0)
			{
				try
				{
                    result = (kAMDError)MobileDeviceNative.ShutdownSocket(socket);
					if (this.serviceConnections.ContainsKey(socket))
					{
						this.serviceConnections.Remove(socket);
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
		/// Builds one normalized path. A relativePath that starts with '/' is used on its own.
		/// Otherwise it is joined to basePath, which gets a leading separator when it lacks '/'.
		/// The result is split on '/', back-step segments are resolved, and the kept segments are
		/// joined again. Null or empty inputs are replaced by the separator string first.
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
			// Slot 0 is never filled, because num is incremented before each store. string.Join
			// renders that null as empty, and the kept segments sit in slots 1 to num.
			string[] array2 = new string[array.Length - 1 + 1];
			int num = 0;
			for (int i = 0; i <= array.Length - 1; i++)
			{
				// A back-step segment drops the last kept segment by lowering num, and a later
				// segment overwrites that slot. At num 0 it is ignored, so the path cannot climb
				// above its root. Example: segments a, b, back-step, c give num 1, 2, 1, 2 and
				// keep a, c.
				if (array[i] == global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157548))
				{
					if (num > 0)
					{
						num--;
					}
				}
				else if (!(array[i] == global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(22662)) && !(array[i] == ""))
				{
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
				// string.Concat turns a null device value into "". A missing name is therefore not
				// cached, and is fetched again on every read. The other cached string properties
				// below work the same way.
				if (string.IsNullOrEmpty (deviceName)) 
				{
					deviceName = string.Concat(GetDeviceValue(DeviceInfoKey.DeviceName));
				}
				return deviceName; 
			}
            set
            {
				// Ignores null, empty or unchanged names. The cache is updated and the event
				// raised only when the device accepts the write.
				if (!string.IsNullOrEmpty (value) && value != deviceName) 
				{
					if (SetDeviceValue (DeviceInfoKey.DeviceName, value)) 
					{
						deviceName = value;
						if (deviceNameChanged != null) 
						{
							deviceNameChanged (this, EventArgs.Empty);	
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
				if (string.IsNullOrEmpty (productType)) 
				{
					productType = string.Concat(GetDeviceValue(DeviceInfoKey.ProductType));
				}
				return productType; 
			}
		}		

		public string ProductVersion
		{
			get 
			{
				if (string.IsNullOrEmpty (productVersionText)) 
				{
					productVersionText = string.Concat(GetDeviceValue(DeviceInfoKey.ProductVersion));
				}
				return productVersionText; 
			}
		}

		public int VersionNumber
		{
			get
			{
				return versionNumber;
			}
		}

		public string PartitionType
		{
			get 
			{
				if (string.IsNullOrEmpty (partitionType)) 
				{
					partitionType = string.Concat(GetDeviceValue(DeviceInfoKey.PartitionType));
				}
				return partitionType;  
			}
		}

		public string Identifier
		{
			get
			{
				// Read through AMDeviceCopyDeviceIdentifier on the device handle, without the
				// connect and session steps GetDeviceValue uses. An exception is written to the
				// console and leaves identifier empty, so the next read tries again.
				if (string.IsNullOrEmpty (identifier)) 
				{
						nint zero = global::System.IntPtr.Zero;
						try
						{
						zero = MobileDeviceNative.AMDeviceCopyDeviceIdentifier(this.deviceHandle);
						}
						catch (Exception ex)
						{
						Console.WriteLine(ex.Message);
						}
						finally
						{
						// finally runs after a failed call too. Only a non-zero result is
						// converted and released, so nothing is released twice.
						if (zero != global::System.IntPtr.Zero)
						{
							identifier = CoreFoundation.ManagedTypeFromCFType(zero).ToString();
							//	Release PLIST
							CoreFoundation.CFRelease(zero);
						}
						}
				}
				return identifier;
			}
		}

		public string SerialNumber
		{
			get 
			{
				if (string.IsNullOrEmpty (serialNumber)) 
				{
					serialNumber = string.Concat(GetDeviceValue(DeviceInfoKey.SerialNumber));
				}
				return serialNumber;  
			}
		}

		public string UniqueDeviceID
		{
			get 
			{			
				if (string.IsNullOrEmpty (uniqueDeviceId)) 
				{
					// UniqueDeviceID and UniqueDeviceID_New are both filled by
					// LoadUniqueDeviceIds. Reading either property loads the pair when its own
					// field is empty.
					LoadUniqueDeviceIds ();
				}
				return uniqueDeviceId; 
			}
		}

		public string UniqueDeviceID_New
		{
			get 
			{			
				if (string.IsNullOrEmpty (uniqueDeviceIdNew)) 
				{
					LoadUniqueDeviceIds ();
				}
				return uniqueDeviceIdNew; 
			}
		}

		public int TimeZoneOffsetFromUTC
		{
			get 
			{
				return timeZoneOffsetFromUTC;  
			}
		}

		public bool IsConnected
		{
			get
			{
				return isConnected;
			}
		}
		
		public bool Jailbreaked
		{
			get
			{
				return isJailbroken;	
			}
		}
		
		public PHBDeviceColorVariation DeviceColor
		{
			get
			{
				// The NONE value means no color has been set, and InternalAboutSetDeviceColor is
				// called on each read until it is replaced.
				if(colorVariation == PHBDeviceColorVariation.kPHBDeviceColorNONE)
				{
					InternalAboutSetDeviceColor();
				}
				return colorVariation;
			}
		}
		
		public bool HasApplicationCache
		{
			get
			{
				// Not cached; the AFC lookup runs on every read. It is true only when the path
				// exists and the listing holds at least one entry.
				string path = global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(142132);
				return ExistsByAFC(path) && GetFilesByAFC(path, true).Length > 0;
			}
		}

        //	WiFi 地址
        public string WiFiAddress
        {
            get 
            {
				if(string.IsNullOrEmpty(wifiAddress))
				{
					wifiAddress = string.Concat(GetDeviceValue(DeviceInfoKey.WiFiAddress));
				}
				return wifiAddress; 
			}
        }

        //	蓝牙地址
        public string BluetoothAddress
        {
            get 
            {
            	if(string.IsNullOrEmpty(bluetoothAddress))
				{
					bluetoothAddress = string.Concat(GetDeviceValue(DeviceInfoKey.BluetoothAddress));
				}
				return bluetoothAddress;
			}
        }

        //	设备的 ID 标识
        public string UniqueChipID
        {
			get
            {
            	if(string.IsNullOrEmpty(uniqueChipId))
				{
					uniqueChipId = string.Concat(GetDeviceValue(DeviceInfoKey.UniqueChipID));
				}
				return uniqueChipId;
			}
        }
		
		//	设备的 IMEI
		public string IMEI
		{
			get
            {
            	if(string.IsNullOrEmpty(imei))
				{
					imei = string.Concat(GetDeviceValue(DeviceInfoKey.InternationalMobileEquipmentIdentity));
				}
				return imei;
			}
		}
		
		// 电话号码
        public string PhoneNumber
        {
        	get
            {
	        	// This tests only null, not empty. A missing number becomes "" through
	        	// string.Concat and is cached, so it is not fetched again.
	        	if(phoneNumber == null)
				{
					phoneNumber = string.Concat(GetDeviceValue(DeviceInfoKey.PhoneNumber));
				}
				return phoneNumber;
			}
        }
		
		public string ICCID
		{
			get
			{				
				if(string.IsNullOrEmpty(iccid))
				{
					iccid = string.Concat(GetDeviceValue(DeviceInfoKey.IntegratedCircuitCardIdentity));
				}
				return iccid;	
			}
		}

		public long FairPlayDeviceType
		{
			get
			{
				try
				{
					// Queried again on each read while the value is zero or negative. A value that
					// does not convert is logged, and the field stays as it was.
					if(fairPlayDeviceType <= 0)
					{
                        object devValue = this.GetDeviceValue(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155148), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155198));
						if(devValue != null)
						{
							fairPlayDeviceType = Convert.ToInt64(devValue.ToString());
						}
					}
				}
				catch(Exception ex)
				{
					quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(132212));
				}
				return fairPlayDeviceType;			
			}
			internal set
			{
				fairPlayDeviceType = value; 
			}
		}
		public byte[] FairPlayCertificate
		{
			get
			{
				try
				{
					if(fairPlayCertificate == null)
					{
                        object devValue = this.GetDeviceValue(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155148), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155238));
						if(devValue != null)
						{
							// The cast throws if the device returns something other than a byte
							// array. That is logged and the field stays null, so the next read
							// asks again.
							fairPlayCertificate = (byte[])devValue;
						}
					}
				}
				catch(Exception ex)
				{
					quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(132186));
				}
				return fairPlayCertificate;
			}
			internal set
			{
				fairPlayCertificate = value;
			}
		}
		public string FairPlayGUID
		{
			get
			{
				try
				{
					if(fairPlayGuid == null)
					{
						object devValue = this.GetDeviceValue(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155148), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157566));
						if(devValue != null)
						{
							// A non-string value makes the cast throw. That is logged and leaves
							// fairPlayGuid null for another try on the next read.
							fairPlayGuid = (string)devValue;
						}
					}
				}
				catch(Exception ex)
				{
					quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(132186));
				}
				return fairPlayGuid;
			}
			internal set
			{			
				fairPlayGuid = value;
			}
		}
		public long KeyTypeSupportVersion
		{
			get
			{
				try
				{
					// Only exactly 0 triggers a query, so a negative value read once is kept.
					if(keyTypeSupportVersion == 0)
					{
                        object devValue = this.GetDeviceValue(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(155148), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157594));
						if(devValue != null)
						{
							keyTypeSupportVersion = Convert.ToInt64(devValue.ToString());
						}
					}
				}
				catch(Exception ex)
				{
					quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(132236));
				}
				return keyTypeSupportVersion;
			}			
			internal set
			{
				keyTypeSupportVersion = value;
			}
		}
		public string CPUArchitecture
		{
			get
			{
				if(string.IsNullOrEmpty(cpuArchitecture))
				{
					cpuArchitecture = string.Concat(GetDeviceValue(DeviceInfoKey.CPUArchitecture));
				}
				return cpuArchitecture;
			}
		}

		public bool IsIPad
		{
			get
			{
				// isIPadChecked is never set in this getter, so ProductType is tested on every read.
				if(!isIPadChecked)
				{
					isIPad = ProductType.ToLower().StartsWith(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(62830));
				}
				return isIPad;	
			}	
		}

		public string IDFA()
		{
			return IDFA(false);
		}

		public string IDFA(bool reload)
		{
			// reload clears idfa first, because LoadTuiInfo returns at once while idfa is
			// non-null. Without reload, an idfa of "" left by a failed load is returned as is.
			if(idfa == null || reload)
			{
				if(reload)
				{
					idfa = null;
				}
				LoadTuiInfo();
			}
			return idfa;
		}
		
		public string IDFV(bool reload)
		{
			// Load state is tracked through idfa alone, since LoadTuiInfo fills idfa and idfv in
			// the same pass.
			if(idfa == null || reload)
			{
				if(reload)
				{
					idfa = null;
				}
				LoadTuiInfo();
			}
			return idfv;
		}
		
		public DateTime TuiEnterpriseShowDate(bool reload)
		{
			// With reload false and idfa already set, LoadTuiInfo returns early. A date that was
			// never found then stays MinValue, and each call enters the lock again.
			if(tuiEnterpriseShowDate == DateTime.MinValue || reload)
			{
				if(reload)
				{
					idfa = null;
				}
				LoadTuiInfo();
			}
			return tuiEnterpriseShowDate;
		}
		
		/// <summary>
		/// Loads the values from the companion app once. The check inside the lock makes later or
		/// concurrent callers return early after the first load. A failed load still sets
		/// idfa to "" so it is not retried unless reload is asked for. An empty app list
		/// returns before that default is set, so the load is tried again next time.
		/// </summary>
		private void LoadTuiInfo()
		{
			lock(tuiInfoLock)	//	因为这个函数可能被多个线程并发调用导致空指针异常
			{
				if(idfa != null)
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
						// Every package flagged IsTui is read in turn. Values from a later package
						// overwrite those from an earlier one.
						if(pkgInfo.IsTui)
						{
							string relPath = string.Empty;
							string id = pkgInfo.Identifier;
							nint afcTemp = global::System.IntPtr.Zero;
							// The loop runs once and serves as a block that break can leave. File
							// sharing is tried first. On a jailbroken device, the default AFC
							// handle with the app's container path is the fallback. If both fail,
							// afcTemp stays zero and relPath stays empty.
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
								if(afcTemp == global::System.IntPtr.Zero && Jailbreaked && StartWelmeroFairy())
								{
									afcTemp = DefaultAfcHandle;
									relPath = GetAppContainerPath(id);
								}
								break;
							}
							
							//	copy plist
							string tempfile = quameVik.CoreFoundation.Folder.GetTempFilePath();
							
							// The three candidate paths are tried in order, and && stops at the
							// first successful download. All three write to the same temp file.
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
										// Absent keys leave idfa and idfv as they were, for
										// example from an earlier package.
										if(dictPlist.ContainsKey(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157850)))
										{
											idfa = dictPlist[global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157850)].ToString();
										}
										if(dictPlist.ContainsKey(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157896)))
										{
											idfv = dictPlist[global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157896)].ToString();
										}
										// The date is read only for packages marked Enterprise. A
										// value Convert.ToDateTime rejects is logged and leaves
										// the date unchanged.
										if(pkgInfo.CrackedInfo == quameVik.CoreFoundation.CrakedInfo.Enterprise && dictPlist.ContainsKey(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157938)))
										{
											try
											{
												tuiEnterpriseShowDate = Convert.ToDateTime(dictPlist[global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157938)].ToString());
											}
											catch (Exception e)
											{
												quameVik.CoreFoundation.Common.LogException(e.ToString(), global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157994));
											}
										}
										quameVik.CoreFoundation.Common.Log(string.Format(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157784), idfa));
									}
								}
							}
						}
					}
					dictApp.Clear();
					if(idfa == null)
					{
						idfa = "";	//	设置默认值
					}
				}
				catch(Exception e)
				{
					// An exception skips the "" default, so idfa stays null and the next call
					// tries the whole load again.
					quameVik.CoreFoundation.Common.LogException(e.ToString(), global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(158062));
				}
			}
		}
		
		public bool IsLivePhotoDevice
		{
			get
			{
				if(!isLivePhotoDeviceChecked)
				{
					// Runs once. The flag is set only after both tests complete. The character at
					// index 6 is read as a digit: "8" gives 8 > 7 and true, while "7" falls
					// through to the version check. A product type shorter than seven characters,
					// or a non-digit there, throws before the flag is set.
					if(ProductType.Contains(global::E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf (58162)) && 
						Convert.ToInt32 (ProductType.Substring (6, 1)) > 7) {
						isLivePhotoDevice = true;
					} else if (VersionNumber >= 910) {
						isLivePhotoDevice = true;
					}
					isLivePhotoDeviceChecked = true;
				}
				return isLivePhotoDevice;
			}
		}

		public bool CheckUDIDIsFake()
		{
			// Returns true when the SHA-1 hex of serial, chip ID, WiFi address and Bluetooth
			// address differs from the cached identifier. Both sides compare case-sensitively. If
			// identifier has not been loaded yet, it is null and never matches.
			return string.Compare(quameVik.CoreFoundation.Common.GetSha1Hex(SerialNumber + UniqueChipID + WiFiAddress + BluetoothAddress), identifier) != 0;
		}

		//	Get a device key and corresponds to the value (online)
		public string GetDeviceInfo(DeviceInfoType key)
		{
			// Opens the device-info key/value list on the default AFC handle and scans it pair by
			// pair. It stops at the first key whose name matches the enum name ignoring case, or
			// when a read fails. Empty is returned when the open fails or no key matches.
			string result = string.Empty;
			nint dictIdx = global::System.IntPtr.Zero;
            if (MobileDeviceNative.AFCDeviceInfoOpen(defaultAfcHandle, ref dictIdx) == 0 && dictIdx != global::System.IntPtr.Zero)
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
					// An empty or null key does not continue the scan but reaches the break, so
					// the pairs after it are not examined.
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
                // Closed only when the open succeeded, whether or not a match was found.
                MobileDeviceNative.AFCKeyValueClose(dictIdx);
			}
			return result;
		}

		//	Get a device key and corresponds to the value (online)
		public object GetDeviceValue(DeviceInfoKey key)
		{
			// Both single-argument overloads pass a null domain to the two-argument form.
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

		public object GetDeviceValue(string domain, string key)
		{
			// Stays null when Connect fails, when no session can be started, or when an exception
			// is logged. The connection opened here is closed again afterwards.
			object result = null;
			try
			{
				bool flag = false;
				bool flag2 = false;
				if (!this.isDeviceConnected)
				{
					if (this.Connect () == kAMDError.kAMDSuccess) {
						flag = true;
					} else {
						return result;
					}
				}
				if (this.isSessionStarted || this.StartSession(false) == kAMDError.kAMDSuccess) {
					// flag2 is read after the session step, so whether StopSession runs depends on
					// isSessionStarted as it stands at that point.
					flag2 = !this.isSessionStarted;
					result = MobileDeviceNative.AMDeviceCopyValue(this.deviceHandle, domain, key);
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
			// The enum name becomes the key string, and the call reaches the three-argument
			// overload with a null domain.
			return SetDeviceValue (key.ToString(), objValue);
		}		
		public bool SetDeviceValue(string strKey, object objValue)
		{
			return SetDeviceValue(null, strKey, objValue);
		}
	}
}
