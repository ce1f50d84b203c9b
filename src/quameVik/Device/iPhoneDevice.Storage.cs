/*
 * Wraps the device's key/value store, storage-capacity readings, battery state, sync notifications
 * and AFC file and directory access for the device class. Value reads and writes open a connection
 * and session only when none is active, and close only what they opened, so callers may use them
 * with or without an existing session. Capacity replies from AMDeviceCopyValue go either into
 * UnSerializeNSDataDiskUsage or, for a nested dictionary, through unSerializeRo and its two
 * helpers into the shared capacitySizes and capacityCounts maps. Each of these parsers clears its
 * map before filling it. StartSync and EndSync use the deviceFile field as the marker of an active
 * sync, and syncStatusCB ends the sync when a matching notification arrives. File and directory
 * calls require IsConnected and choose the default or mobile AFC handle through their overloads.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using quameVik.CoreFoundation;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using E105d9JKAEsmmWyC4Rh;
namespace quameVik.Device {
	/// <summary>
	/// iOS Files Details
	/// </summary>
	public partial class iPhoneDevice : DeviceFunction, IDevice, IUSB {
		#region Function
		/// <summary>
		/// 需要iPhone Store sdk
		/// </summary>
		public bool SetDeviceValue(string strDomain, string strKey, object objValue) {
			// bln and session record what this call opened, so it undoes only that. If Connect
			// fails, the method returns false at once. If StartSession returns non-zero, the write
			// is skipped, but a connection this call opened is still closed.
			var result = false;
			try {
				bool bln = false;
				bool session = false;
				bool ready = true;
				if (!isDeviceConnected) {
					if (this.Connect() == 0) {
						bln = true;
					} else {
						return result;
					}
				}
				if (!isSessionStarted) {
					if (this.StartSession(false) == 0) {
						session = true;
					} else {
						ready = false;
					}
				}
				if (ready) {
					// An exception anywhere is logged, and whatever result held at that point is
					// returned, so a failure after this line can still return true.
					result = AMDSdk.AMDeviceSetValue(deviceHandle, strDomain, strKey, objValue);
					if (session) {
						this.StopSession();
					}
				}
				// Disconnect runs after StopSession, reversing the order in which they were
				// opened.
				if (bln) {
					this.Disconnect();
				}
			} catch (Exception ex) {
				Common.LogException(ex.ToString(), St.SetDeviceValue);
			}
			return result;
		}

		/// <summary>
		/// 需要iPhone Store sdk
		/// </summary>
		public bool RemoveDeviceValue(string strDomain, string strKey) {
			// Follows the same open-and-undo pattern as SetDeviceValue, with AMDeviceRemoveValue
			// in place of the write.
			bool result = false;
			try {
				bool bln = false;
				bool session = false;
				bool ready = true;
				if (!isDeviceConnected) {
					if (this.Connect() == 0) {
						bln = true;
					} else {
						return result;
					}
				}
				if (!isSessionStarted) {
					if (this.StartSession(false) == 0) {
						session = true;
					} else {
						ready = false;
					}
				}
				if (ready) {
					result = AMDSdk.AMDeviceRemoveValue(deviceHandle, strDomain, strKey);
					if (session) {
						this.StopSession();
					}
				}
				if (bln) {
					this.Disconnect();
				}
			} catch (Exception ex) {
				Common.LogException(ex.ToString(), St.RemoveDeviceValue);
			}
			return result;
		}

		#region GetDeviceValue

		/// <summary>
		/// 获取设备存储信息V1.0
		/// </summary>
		private void UnSerializeNSDataDiskUsage(object obj) {
			// Null input, or an empty string, leaves capacitySizes untouched. Otherwise the map is
			// cleared first, so keys missing from this reply do not keep values from an earlier
			// read.
			if (null == obj || (obj is string && string.IsNullOrEmpty(obj.ToString()))) return;
			this.capacitySizes.Clear();
			// obj is cast to IEnumerable and each element to KeyValuePair<object, object>. Any
			// other shape throws here, and the caller's catch logs it. Keys that match none of the
			// St names are ignored, and each match is converted with Convert.ToInt64.
			foreach (KeyValuePair<object, object> item in (IEnumerable)obj) {
				// 存储总容量（单位：bytes）
				if (item.Key.ToString() == St.TotalDiskCapacity)
					this.capacitySizes[DeviceCapacityType.TotalDiskCapacity] = Convert.ToInt64(item.Value);
				// 系统分区：用于安装操作系统（单位：bytes）
				else if (item.Key.ToString() == St.TotalSystemCapacity)
					this.capacitySizes[DeviceCapacityType.TotalSystemCapacity] = Convert.ToInt64(item.Value);
				// 数据用户区：用于安装应用程序和保存游戏等APP制作数据（单位：bytes）
				else if (item.Key.ToString() == St.TotalDataCapacity)
					this.capacitySizes[DeviceCapacityType.TotalDataCapacity] = Convert.ToInt64(item.Value);

				// 系统分区：可用容量（单位：bytes）
				else if (item.Key.ToString() == St.TotalSystemAvailable)
					this.capacitySizes[DeviceCapacityType.TotalSystemAvailable] = Convert.ToInt64(item.Value);
				// 数据用户区：可用容量（单位：bytes）
				else if (item.Key.ToString() == St.TotalDataAvailable)
					this.capacitySizes[DeviceCapacityType.TotalDataAvailable] = Convert.ToInt64(item.Value);

				// 数据用户区：APP已使用容量（单位：bytes）
				else if (item.Key.ToString() == St.MobileApplicationUsage)
					this.capacitySizes[DeviceCapacityType.MobileApplicationUsage] = Convert.ToInt64(item.Value);

				// 数据用户区：保留区容量（单位：bytes）
				else if (item.Key.ToString() == St.AmountDataReserved)
					this.capacitySizes[DeviceCapacityType.AmountDataReserved] = Convert.ToInt64(item.Value);
				// 数据用户区：可用区容量（单位：bytes）
				else if (item.Key.ToString() == St.AmountDataAvailable)
					this.capacitySizes[DeviceCapacityType.AmountDataAvailable] = Convert.ToInt64(item.Value);
			}
		}
		/// <summary>
		/// 获取设备存储信息V2.0
		/// </summary>
		private void unSerializeRo(Dictionary<object, object> source) {
			try {
				// When source is null or lacks St.DiskUsage, the method returns without clearing
				// the maps and without raising capacityLoaded.
				if (null == source || !source.ContainsKey(St.DiskUsage)) return;
				this.capacitySizes.Clear();
				this.capacityCounts.Clear();
				// If the entry is not a Dictionary<object, object>, diskUsage is null. The helpers
				// return at once for null, but the ContainsKey call below then throws into the
				// catch, so capacityLoaded is not raised.
				Dictionary<object, object> diskUsage = source[St.DiskUsage] as Dictionary<object, object>;

				//数据用户区：可用容量（单位：bytes）
				this.unSerializeRoSingle(diskUsage, St.TotalDataAvailable, DeviceCapacityType.TotalDataAvailable);
				//数据用户区：存储总容量（单位：bytes）
				this.unSerializeRoSingle(diskUsage, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(158648), DeviceCapacityType.TotalDataCapacity);

				// APP 使用的存储容量（单位：bytes）
				this.unSerializeRoCapacity(diskUsage, St.MobileApplicationUsage, DeviceCapacityType.MobileApplicationUsage);
				//电子书：数据量
				this.unSerializeRoCapacity(diskUsage, St.EBookCapacity, DeviceCapacityType.EBookCapacity);
				// 铃声：数据量
				this.unSerializeRoCapacity(diskUsage, St.RingtoneCapacity, DeviceCapacityType.RingtoneCapacity);
				// 通讯录：数据量
				this.unSerializeRoCapacity(diskUsage, St.UserDataCapacity, DeviceCapacityType.UserDataCapacity);
				// 录音：数据量
				this.unSerializeRoCapacity(diskUsage, St.VoiceMemoCapacity, DeviceCapacityType.VoiceMemoCapacity);

				// TotalDataAvailable and TotalDataCapacity are plain numbers read by
				// unSerializeRoSingle, while the other categories are sub-dictionaries read by
				// unSerializeRoCapacity. The key used above for TotalDataCapacity is the same
				// hjZBvPduTcf(158648) string that unSerializeRoCapacity reads as a size.
				Dictionary<object, object> group;
				// 媒体库
				string groupKey = St.MediaLibraryCapacity;
				// The media and photo groups are optional. When present, their categories sit one
				// level deeper. A group that is not a dictionary becomes null, and its helpers
				// skip it.
				if (diskUsage.ContainsKey(groupKey)) {
					group = diskUsage[groupKey] as Dictionary<object, object>;
					//音频：数据量
					this.unSerializeRoCapacity(group, St.AudioCapacity, DeviceCapacityType.AudioCapacity);
					//有声读物：数据量
					this.unSerializeRoCapacity(group, St.AudiobookCapacity, DeviceCapacityType.AudiobookCapacity);
					//播客：数据量
					this.unSerializeRoCapacity(group, St.PodcastCapacity, DeviceCapacityType.PodcastCapacity);
					//视频：数据量
					this.unSerializeRoCapacity(group, St.VideoCapacity, DeviceCapacityType.VideoCapacity);
					//音乐视频：数据量
					this.unSerializeRoCapacity(group, St.MusicVideoCapacity, DeviceCapacityType.MusicVideoCapacity);
					//电视剧：数据量
					this.unSerializeRoCapacity(group, St.TVEpisodeCapacity, DeviceCapacityType.TVEpisodeCapacity);
					//播客视频：数据量
					this.unSerializeRoCapacity(group, St.VideoPodcastCapacity, DeviceCapacityType.VideoPodcastCapacity);
					//Itunes视频：数据量
					this.unSerializeRoCapacity(group, St.iTunesUVideoCapacity, DeviceCapacityType.iTunesUVideoCapacity);
				}
				// 相册
				groupKey = St.PhotoData;
				// Inside the photo group, PhotoCapacity is read from an entry whose key is the
				// same St.PhotoData string as the group itself.
				if (diskUsage.ContainsKey(groupKey)) {
					group = diskUsage[groupKey] as Dictionary<object, object>;
					//相机：数据量
					this.unSerializeRoCapacity(group, St.CameraCapacity, DeviceCapacityType.CameraCapacity);
					// 图片：数据量
					this.unSerializeRoCapacity(group, St.PhotoData, DeviceCapacityType.PhotoCapacity);
				}
				//通知
				if (capacityLoaded != null) {
					// The event is raised only after the whole tree has been parsed without an
					// exception.
					capacityLoaded(this, new DeviceCapacityArgs(Identifier, capacitySizes, capacityCounts));
				}
			}
			catch (Exception ex) {
				// Because both maps were cleared first, an exception here can leave them holding
				// only the categories parsed before the failure.
				Common.LogException(ex.ToString(), St.unSerializeRo);
			}
		}
		/// <summary>
		/// 获取设备存储信息V2.0
		/// </summary>
		private void unSerializeRoCapacity(Dictionary<object, object> source, string find, DeviceCapacityType type) {
			// Each category entry is itself a dictionary that holds a size under the
			// hjZBvPduTcf(158648) key and a count under the hjZBvPduTcf(159054) key.
			if (null == source) return;
			string fileSize = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(158648);
			string count = E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(159054);
			if (source.ContainsKey(find)) {
				// A category entry that is not a dictionary makes item null, and the next
				// ContainsKey throws into unSerializeRo's catch.
				Dictionary<object, object> item = source[find] as Dictionary<object, object>;
				// 存储使用容量（单位：bytes )
				if (item.ContainsKey(fileSize)) {
					this.capacitySizes[type] = Convert.ToInt64(item[fileSize]);
				}
				// 存储使用数量
				if (item.ContainsKey(count)) {
					this.capacityCounts[type] = Convert.ToInt32(item[count]);
					// A count of zero forces the size to 0. For example, a reply with size 4096
					// and count 0 stores size 0 and count 0. This works only because the size is
					// stored before the count is checked.
					if (this.capacityCounts[type] == 0) {
						this.capacitySizes[type] = 0;
					}
				}
			}
		}
		/// <summary>
		/// 获取设备存储信息V2.0
		/// </summary>
		private void unSerializeRoSingle(Dictionary<object, object> source, string find, DeviceCapacityType type) {
			// Reads a plain number stored directly under find. A missing key leaves that type
			// absent, because unSerializeRo cleared the map beforehand.
			if (null == source) return;
			if (source.ContainsKey(find)) {
				this.capacitySizes[type] = Convert.ToInt64(source[find]);
			}
		}
		/// <summary>
		/// 获取设备存储信息
		/// </summary>
		public Int64 GetDeviceUsageCapacity(DeviceCapacityType devKey) {
			// Success is judged by isSessionStarted after the attempt rather than by the return
			// codes of Connect and StartSession. bln marks that this call opened them, and only
			// then are StopSession and Disconnect both run.
			Int64 result = 0;
			try {
				bool bln = false;
				if (!isSessionStarted) {
					this.Connect();
					this.StartSession(false);
					bln = true;
				}
				if (isSessionStarted) {
					// The enum member's name is the key. For example,
					// DeviceCapacityType.TotalDataCapacity queries "TotalDataCapacity" in
					// St.CabinetSource. A null reply leaves result at 0.
					var obj = AMDSdk.AMDeviceCopyValue(deviceHandle, St.CabinetSource, devKey.ToString());
					if (obj != null) {
						result = Convert.ToInt64(obj);
					}
				}
				if (bln) {
					this.StopSession();
					this.Disconnect();
				}
			} catch (Exception ex) {
				Common.LogException(ex.ToString(), St.GetDeviceUsageCapacity);
			}
			return result;
		}
		/// <summary>
		/// 获取设备存储信息
		/// </summary>
		public object GetDeviceUsageCapacity(bool blnRefresh) {
			// Returns the raw St.CabinetSource reply, or null on failure. As a side effect, it
			// refills capacitySizes through UnSerializeNSDataDiskUsage.
			object result = null;
			try {
				bool bln = false;
				if (!isSessionStarted) {
					this.Connect();
					this.StartSession(false);
					bln = true;
				}
				if (isSessionStarted) {
					// 为了避免取数据引发USB质量问题，逻辑上默认显示的是缓存数据，要实时数据就调用弹窗刷新按钮，让质量问题发生的概率减少
					if (blnRefresh) {
						// With blnRefresh, St.DiskUsage is queried first, followed by a
						// half-second wait. That reply is replaced on the next line, so only the
						// null-key read is returned and parsed.
						result = AMDSdk.AMDeviceCopyValue(deviceHandle, St.CabinetSource, St.DiskUsage);
						Utility.WaitSeconds(0.5);
					}
					// The reply to the null-key read is what UnSerializeNSDataDiskUsage enumerates
					// as key/value pairs.
					result = AMDSdk.AMDeviceCopyValue(deviceHandle, St.CabinetSource, null);

					// 设备存储信息V1.0
					this.UnSerializeNSDataDiskUsage(result);
				}
				if (bln) {
					this.StopSession();
					this.Disconnect();
				}
			} catch (Exception ex) {
				Common.LogException(ex.ToString(), St.GetDeviceUsageCapacity);
			}
			return result;
		}
		/// <summary>
		/// 电池电量
		/// </summary>
		public int BatteryCurrentCapacity() { 
			// -1 means no value was read or the conversion threw. A reply of 87, for example,
			// returns 87.
			var result = -1;
			try {
				var obj = this.GetDeviceValue(St.DomainCapacity, St.BatteryCurrentCapacity);
				if (null != obj) {
					result = Convert.ToInt32(obj);
				}
			}
			catch (Exception ex) {
				Common.LogException(ex.ToString(), St.BatteryCurrentCapacity);
			}
			return result;
		}
		/// <summary>
		/// 是否充电
		/// </summary>
		public bool BatteryIsCharging() { 
			// Defaults to true, so a missing, non-bool or failed reply reports charging. Only a
			// boxed bool replaces the default.
			bool result = true;
			try {
				var obj = this.GetDeviceValue(St.DomainCapacity, St.BatteryIsCharging);
				if (null != obj && obj is bool) {
					result = Convert.ToBoolean(obj);
				}
			}
			catch (Exception ex) {
				Common.LogException(ex.ToString(), St.BatteryIsCharging);
			}
			return result;
		}
		#endregion

		#region Sync
		/// <summary>
		/// A sync counts as active exactly while deviceFile is non-null.
		/// </summary>
		public bool CheckIsSync() {
			return deviceFile != null;
		}
		public void StartSync() {
			try {
                // Does nothing if a sync file is already held, so repeated calls neither repost
                // the notifications nor reopen the file.
                if (deviceFile == null) {
                    // The sequence is: post a notification through diagnosticsRelaySocket, wait
                    // 200 ms, open the hjZBvPduTcf(159678) file for writing, post a second
                    // notification, wait again, then call Lock(40) on the file. Each CFString is
                    // released right after it is posted.
                    var pcname = CoreFoundation.StringToCFString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(159600));
					AMDSdk.AMDeviceNotificationPostNotification(diagnosticsRelaySocket, pcname, 0);
					CoreFoundation.CFRelease(pcname);
					System.Threading.Thread.Sleep(200);
					deviceFile = iPhoneFile.OpenWrite(this, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(159678));
					System.Threading.Thread.Sleep(50);
					pcname = CoreFoundation.StringToCFString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(159736));
					AMDSdk.AMDeviceNotificationPostNotification(diagnosticsRelaySocket, pcname, 0);
					CoreFoundation.CFRelease(pcname);
					System.Threading.Thread.Sleep(200);
					deviceFile.Lock(40);
				}
			} catch (Exception ex) {
				// Exceptions here are only written to the console, not passed to
				// Common.LogException.
				Console.WriteLine(ex.Message);
			}
		}
		/// <summary>
		/// Unlocks before closing, the reverse of StartSync. deviceFile is cleared, and the closing
		/// notification is posted even when no sync file was open.
		/// </summary>
		public void EndSync() {
			try {
				if (deviceFile != null) {
					deviceFile.Unlock();
					deviceFile.Close();
				}
				deviceFile = null;
                var pcname = CoreFoundation.StringToCFString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(159818));
				AMDSdk.AMDeviceNotificationPostNotification(diagnosticsRelaySocket, pcname, 0);
				CoreFoundation.CFRelease(pcname);
				System.Threading.Thread.Sleep(200);
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// name is read as a CFString and compared with two strings. The first ends the sync
		/// through EndSync and then raises syncEnded. The second calls StopSyncSession.
		/// </summary>
		private void syncStatusCB(nint name, nint state) {
            if (CoreFoundation.ReadCFStringFromIntPtr(name) == E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157028)) {
				EndSync();
				if (syncEnded != null) {
                    syncEnded(this, EventArgs.Empty);
                }
			}
            else if( CoreFoundation.ReadCFStringFromIntPtr(name) == E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(157114)) {
				this.StopSyncSession();
			}
		}
		#endregion

		#region File
		/// <summary>
		/// The overloads without a handle use defaultAfcHandle, the ByAFC forms use
		/// mobileAfcHandle, and includeDirectory defaults to false, which lists files only.
		/// </summary>
		public string[] GetFiles(string strPath) {
			return this.GetFiles(defaultAfcHandle, strPath);
		}
		public String[] GetFilesByAFC(String strPath) {
			return this.GetFiles(mobileAfcHandle, strPath);
		}
		public String[] GetFiles(nint afcHandle, string strPath) {
			return this.GetFiles(afcHandle, strPath, false);
		}
		public String[] GetFiles(String strPath, Boolean includeDirectory) {
			return this.GetFiles(defaultAfcHandle, strPath, includeDirectory);
		}
		public String[] GetFilesByAFC(String strPath, Boolean includeDirectory) {
			return this.GetFiles(mobileAfcHandle, strPath, includeDirectory);
		}
		public String[] GetFiles(nint afcHandle, string strPath, Boolean includeDirectory) {
			// Throws when the device is not connected. A path that AFCDirectoryOpen cannot open
			// returns an empty array instead.
			if (!IsConnected) {
				throw new Exception(St.ThroughClass.MustBeConnectedToDevice);
			}
			nint fileHandle = IntPtr.Zero;
			nint items = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			int status = AFCSdk.AFCDirectoryOpen(afcHandle, items, ref fileHandle);
			if (status != 0) {
				return new string[] { };
			}
			String fileName = null;
			ArrayList files = new ArrayList();
			// The loop ends once AFCDirectoryRead leaves fileName null. Entries equal to St.Point
			// or St.DoublePoint are skipped.
			do {
				AFCSdk.AFCDirectoryRead(afcHandle, fileHandle, ref fileName);
				if (fileName != null && fileName != St.Point && fileName != St.DoublePoint) {
					if (!includeDirectory) {
						string strFilePath = string.Empty;
						// The child path uses St.FormatTwo when strPath ends in '/', and St.Format
						// otherwise. An empty strPath gives LastIndexOf -1, which equals Length -
						// 1 = -1, so it takes the St.FormatTwo branch.
						if (strPath.LastIndexOf('/') == strPath.Length - 1) {
							strFilePath = string.Format(St.FormatTwo, strPath, fileName);
						} else {
							strFilePath = string.Format(St.Format, strPath, fileName);
						}
						// When directories are excluded, each entry costs one IsDirectory query
						// against the device.
						if (!this.IsDirectory(afcHandle, strFilePath)) {
							files.Add(fileName);
						}
					} else {
						files.Add(fileName);
					}
				}
				// Keeps the Windows Forms message loop pumping during long listings.
				Application.DoEvents();
			} while (fileName != null);
			AFCSdk.AFCDirectoryClose(afcHandle, fileHandle);
			return (String[])files.ToArray(typeof(String));
		}

		/// <summary>
		/// blnOperation routes the call to OperationGetFiles instead of the direct AFC listing.
		/// </summary>
		public string[] GetFiles(nint afcHandle, string strPath, Boolean includeDirectory, Boolean blnOperation) {
			if (blnOperation) {
				return this.OperationGetFiles(afcHandle, strPath, includeDirectory);
			} else {
				return this.GetFiles(afcHandle, strPath, includeDirectory);
			}
		}

		/// <summary>
		/// 获取文件大小
		/// </summary>
		/// <param name="strPath">文件路径</param>
		public Int64 FileSize(String strPath) {
			return this.FileSize(defaultAfcHandle, strPath);
		}
		/// <summary>
		/// 通过afc获取文件大小
		/// </summary>
		/// <param name="strPath">文件路径</param>
		public Int64 FileSizeByAFC(String strPath) {
			// On a jailbroken device, the default handle is used with St.PathRoot prefixed to the
			// path. Otherwise, the mobile handle takes the path as given.
			if (isJailbroken) {
				return this.FileSize(defaultAfcHandle, St.PathRoot + strPath);
			} else {
				return this.FileSize(mobileAfcHandle, strPath);
			}
		}
		/// <summary>
		/// Returns -1 when the info query cannot be opened. It returns 0 when the query opens but
		/// no St.st_size key appears, and otherwise the parsed size.
		/// </summary>
		public Int64 FileSize(nint afcHandle, string strPath) {
			Int64 result = 0L;
			nint fileHandle, infoArr;
            fileHandle = infoArr = IntPtr.Zero;
			UInt32 infoLen = 0, i = 0;
			string left = string.Empty;
			string right = string.Empty;
			// isITunes82 selects the key/value reader API. Pairs are read until a null or empty
			// name comes back, and the reader is then closed.
			if (isITunes82) {
				nint items = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
				int status = AFCSdk.AFC10FileInfoOpen(afcHandle, items, ref fileHandle);
				if (status != 0) {
					return -1L;
				}
				while (true) {
					IntPtr name = IntPtr.Zero;
					IntPtr value = IntPtr.Zero;
					AFCSdk.AFC10KeyValueRead(fileHandle, ref name, ref value);
					left = Marshal.PtrToStringAnsi(name);
					right = Marshal.PtrToStringAnsi(value);
					if (left == null || left.Length == 0)
						break;
					if (left == St.st_size) {
						// Int64.Parse throws on a non-numeric value, and this method does not
						// catch it.
						result = Int64.Parse(right);
					}
				}
				AFCSdk.AFC10KeyValueClose(fileHandle);
			} else {
				nint items = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
				int status = AFCSdk.AFCFileInfoOpen(afcHandle, items, ref fileHandle, ref infoLen);
				if (status != 0) {
					return -1L;
				}
				// The info block is infoLen bytes of NUL-terminated strings that alternate key and
				// value. i skips each string plus its terminator. For example, a 7-character key
				// followed by "1024" advances i by 8 and then by 5, and the size becomes 1024.
				i = 0;
				while (i < infoLen) {
					left = Marshal.PtrToStringAnsi(Common.CreateIntPtr(fileHandle, i));
					i += (uint)(left.Length + 1);
					right = Marshal.PtrToStringAnsi(Common.CreateIntPtr(fileHandle, i));
					i += (uint)(right.Length + 1);
					if (left != null && left == St.st_size) {
						result = Int64.Parse(right);
					}
				}
			}
			return result;
		}
		public Int64 FileSize(nint afcHandle, string strPath, Boolean blnOperation) {
			if (blnOperation) {
				return this.OperationFileSize(afcHandle, strPath);
			} else {
				return this.FileSize(afcHandle, strPath);
			}
		}

		/// <summary>
		/// Tries the mobile handle first. Only if that fails does it try the default handle with
		/// St.PathRoot prefixed.
		/// </summary>
		public bool CreateFileByAFC(string strPath) {
			return this.CreateFile(mobileAfcHandle, strPath) || this.CreateFile(defaultAfcHandle, St.PathRoot + strPath);
		}
		public bool CreateFile(nint afcHandle, string strPath) {
			iPhoneFile file = null;
			Boolean result = false;
			try {
				// Creating a file means opening it for writing and writing zero bytes. On failure,
				// a file that was opened is closed and deleted, and false is returned.
				file = iPhoneFile.OpenWrite(this, afcHandle, strPath);
				file.Write(null, 0, 0);
				file.Close();
				result = true;
			} catch (Exception) {
				if (file != null) {
					file.Close();
					this.DeleteFile(afcHandle, strPath);
				}
			}
			return result;
		}
		/// <summary>
		/// 创建文件，达到设置的容量
		/// </summary>
		/// <param name="lngSize">container size</param>
		public bool CreateFileByClean(long lngSize) {
			iPhoneFile file = null;
			Boolean result = false;
			string strPath = iPath.GarbageCleanFolder + St.GarbageClean;
			try {
				file = iPhoneFile.OpenWrite(this, DefaultAfcHandle, strPath);
				// Seeking to lngSize and writing one byte makes the file lngSize + 1 bytes long.
				// For example, 1000 gives 1001 bytes.
				file.Seek(lngSize, SeekOrigin.Begin);
				file.WriteByte(0);
				file.Close();
				result = true;
			} catch (Exception) {
				if (file != null) {
					file.Close();
					this.DeleteFile(DefaultAfcHandle, strPath);
				}
			}
			// On success, the file is kept for three seconds and then removed by
			// DeleteFileByClean, so it occupies its space only briefly.
			if (result) {
				Utility.WaitSeconds(3);
				DeleteFileByClean();
			}
			return result;
		}
		/// <summary>
		/// 删除清除容器垃圾文件
		/// </summary>
		public void DeleteFileByClean() {
			string strPath = iPath.GarbageCleanFolder + St.GarbageClean;
			// Removal is attempted only if the file exists. Exceptions are logged, and the status
			// returned by AFCFileRefRemove is not inspected.
			if (this.Exists(DefaultAfcHandle, strPath)) {
				try {
					nint items = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
					AFCSdk.AFCFileRefRemove(DefaultAfcHandle, items);
				} catch (Exception ex) {
					Common.LogException(ex.ToString(), St.DeleteFileByClean);
				}
			}
		}
		#region Directory

		/// <summary>
		/// Uses the same fallback order as CreateFileByAFC: the mobile handle first, then the
		/// default handle with St.PathRoot prefixed.
		/// </summary>
		public bool CreateDirectoryByAFC(string strPath) {
			return this.CreateDirectory(mobileAfcHandle, strPath) || this.CreateDirectory(defaultAfcHandle, St.PathRoot + strPath);
		}
		public bool CreateDirectory(String strPath) {
			return this.CreateDirectory(defaultAfcHandle, strPath);
		}
		/// <summary>
		/// Returns true only when AFCDirectoryCreate returns status 0.
		/// </summary>
		public bool CreateDirectory(nint afcHandle, String strPath) {
			nint items = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			return AFCSdk.AFCDirectoryCreate(afcHandle, items) == 0;
		}
		public bool CreateDirectory(nint afcHandle, String strPath, Boolean blnOperation) {
			if (blnOperation) {
				return this.OperationCreateDirectory(afcHandle, strPath);
			} else {
				return this.CreateDirectory(afcHandle, strPath);
			}
		}
		#endregion
		#endregion

		#region Directory
		public String[] GetDirectories(String path) {
			return this.GetDirectories(defaultAfcHandle, path);
		}
		/// <summary>
		/// Mirrors GetFiles, with the same connection check, path joining and
		/// St.Point/St.DoublePoint filtering. It keeps only the entries that IsDirectory confirms.
		/// </summary>
		public String[] GetDirectories(nint afcHandle, string strPath) {
			if (!IsConnected) {
				throw new Exception(St.ThroughClass.MustBeConnectedToDevice);
			}
			nint fileHandle = IntPtr.Zero;
			nint items = CoreFoundation.StringToHeap(strPath, Encoding.UTF8);
			int status = AFCSdk.AFCDirectoryOpen(afcHandle, items, ref fileHandle);
			if (status != 0) {
				return new string[] { };
			}
			String fileName = null;
			ArrayList folders = new ArrayList();
			do {
				AFCSdk.AFCDirectoryRead(afcHandle, fileHandle, ref fileName);
				if (fileName != null && fileName != St.Point && fileName != St.DoublePoint) {
					string strFilePath = string.Empty;
					if (strPath.LastIndexOf('/') == strPath.Length - 1) {
						strFilePath = string.Format(St.FormatTwo, strPath, fileName);
					} else {
						strFilePath = string.Format(St.Format, strPath, fileName);
					}
					if (IsDirectory(afcHandle, strFilePath)) {
						folders.Add(fileName);
					}
				}
				Application.DoEvents();
			} while (fileName != null);
			AFCSdk.AFCDirectoryClose(afcHandle, fileHandle);
            return(string[])folders.ToArray(typeof(String));
		}
		public string[] GetDirectories(nint afcHandle, string strPath, Boolean blnOperation) {
			if (blnOperation) {
				return this.OperationGetDirectories(afcHandle, strPath);
			} else {
				return this.GetDirectories(afcHandle, strPath);
			}
		}
		#endregion

		#region Directory Has
		/// <summary>
		/// 判断是否存在，第一个参数为设备目录
		/// </summary>
		/// <param name="args">校验值</param>
		public bool HasDirectories(String strPath, params string[] args) {
			// args are passed unchanged to the overload that takes a handle.
			return this.HasDirectories(defaultAfcHandle, strPath, args);
		}
		public bool HasDirectoriesByAFC(String strPath, params string[] args) {
			// Chooses the handle and path prefix the same way as FileSizeByAFC.
			if (isJailbroken) {
				return this.HasDirectories(defaultAfcHandle, St.PathRoot + strPath, args);
			} else {
				return this.HasDirectories(mobileAfcHandle, strPath, args);
			}
		}
		#endregion
		#endregion
	}
}
