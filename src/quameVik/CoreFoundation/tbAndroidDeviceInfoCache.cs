/*
 * Keeps one shared in-memory table of device records, loaded from and saved to the file at
 * Folder.CrashLogAndroidDeviceInfo. GetInstanse creates the single instance, and its constructor
 * either loads that file or builds an empty table with a fixed set of columns. AddDeviceCacheData
 * appends a row and also passes the record to tbDeviceCache. RemoveCacheData drops the first row
 * with a given key, and Datas copies every row out as tbDeviceInfo objects. One row, keyed by
 * UPLOADTIMEKEY, holds an upload time in the startTime column instead of device data. Changes stay
 * in memory until Save writes the whole table; Clear empties both the table and the file, and
 * every public member that touches the table locks SyncRoot.
 */
using E105d9JKAEsmmWyC4Rh;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace quameVik.CoreFoundation
{
	// Token: 0x0200004F RID: 79
	public class tbAndroidDeviceInfoCache
	{
		/// <summary>
		/// Holds every cached row, including the upload-time row. It is never null once the
		/// constructor returns, because ReadCacheData replaces a failed or missing load with an
		/// empty table.
		/// </summary>
		private DataTable dt_DeviceCache;

		/// <summary>
		/// Set once in the constructor and then used for loading, Save and Clear.
		/// </summary>
		private string FilePath;

		/// <summary>
		/// Written only under SyncRoot inside GetInstanse, and read without the lock on the fast
		/// path.
		/// </summary>
		private static tbAndroidDeviceInfoCache instanse;

		/// <summary>
		/// Shared by the singleton creation and by every table access. Because the lock is
		/// reentrant, AddDeviceUploadTime can call GetUploadTime and AddDeviceCacheData, which take
		/// it again.
		/// </summary>
		private static readonly object SyncRoot;

		/// <summary>
		/// Key of the row that stores the upload time in its startTime column. That row sits among
		/// the device rows, so Datas returns it as an entry like any other.
		/// </summary>
		public string UPLOADTIMEKEY;

		// Token: 0x17000084 RID: 132
		// (get) Token: 0x0600022A RID: 554 RVA: 0x000147EC File Offset: 0x000129EC
		public List<tbDeviceInfo> Datas
		{
			// Builds a new list on every read, so callers get copies of the row values, not live
			// rows. Missing or null cells fall back to "" for strings, 0 for softId and
			// DateTime.MinValue for startTime. This getter takes SyncRoot while it reads the rows.
			get
			{
				List<tbDeviceInfo> list = new List<tbDeviceInfo>();
				lock (tbAndroidDeviceInfoCache.SyncRoot)
				{
				foreach (object obj in this.dt_DeviceCache.Rows)
				{
					DataRow dataRow = (DataRow)obj;
					// Each property here reads the column that AddDeviceCacheData fills from the
					// same property, so the two mappings must change together. The startTime
					// column is read as DateTime, softId as int, and every other column as string.
					tbDeviceInfo item = new tbDeviceInfo
					{
						Key = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(70140)], ""),
						softId = Common.GetValue<int>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(202978)], 0),
						mac = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(62842)], ""),
						ActivationState = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203168)], ""),
						BasebandBootloaderVersion = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203202)], ""),
						BasebandVersion = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203256)], ""),
						BluetoothAddress = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203290)], ""),
						BuildVersion = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(194818)], ""),
						DeviceClass = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203326)], ""),
						FirmwareVersion = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(192256)], ""),
						ModelNumber = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203352)], ""),
						ProductType = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(52436)], ""),
						ProductVersion = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(52404)], ""),
						RegionInfo = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203378)], ""),
						UniqueDeviceID = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203402)], ""),
						SerialNumber = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(126198)], ""),
						WiFiAddress = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(52462)], ""),
						IntegratedCircuitCardIdentity = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203434)], ""),
						InternationalMobileEquipmentIdentity = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203496)], ""),
						InternationalMobileSubscriberIdentity = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203572)], ""),
						DeviceName = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(180150)], ""),
						DeviceColor = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203650)], ""),
						startTime = Common.GetValue<DateTime>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203038)], DateTime.MinValue),
						UniqueChipID = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203676)], ""),
						BasebandGoldCertId = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203704)], ""),
						BasebandSerialNumber = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203744)], ""),
						JailbreakStatus = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203788)], ""),
						PhoneNumber = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203822)], ""),
						AppleID = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(138446)], ""),
						ECID = Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(204354)], "")
					};
					list.Add(item);
				}
				}
				return list;
			}
		}

		// Token: 0x06000228 RID: 552 RVA: 0x000143B4 File Offset: 0x000125B4
		public static tbAndroidDeviceInfoCache GetInstanse()
		{
			// Skips the lock once the instance exists. The second null check inside the lock keeps
			// two first callers from each building an instance and loading the file twice.
			if (tbAndroidDeviceInfoCache.instanse == null)
			{
				object syncRoot = tbAndroidDeviceInfoCache.SyncRoot;
				lock (syncRoot)
				{
					if (tbAndroidDeviceInfoCache.instanse == null)
					{
						tbAndroidDeviceInfoCache.instanse = new tbAndroidDeviceInfoCache();
					}
				}
			}
			return tbAndroidDeviceInfoCache.instanse;
		}

		// Token: 0x06000229 RID: 553 RVA: 0x00014468 File Offset: 0x00012668
		private tbAndroidDeviceInfoCache()
		{
			WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
			this.FilePath = "";
			// Fixes the marker key before ReadCacheData runs, so the upload-time lookups match
			// rows loaded from disk.
			this.UPLOADTIMEKEY = CrGpTlJlartlwwB39SD.hjZBvPduTcf(202872);
			// Replaces the empty string set just above, so every later file operation uses this
			// folder path.
			this.FilePath = Folder.CrashLogAndroidDeviceInfo;
			this.ReadCacheData();
		}

		// Token: 0x0600022B RID: 555 RVA: 0x00014B88 File Offset: 0x00012D88
		private void ReadCacheData()
		{
			// With no file, dt_DeviceCache stays null and the table is built from scratch below.
			if (File.Exists(this.FilePath))
			{
				try
				{
					// Any read or format error is swallowed, which leaves the field null and falls
					// through to an empty table. A corrupt file is therefore replaced on the next
					// Save.
					this.dt_DeviceCache = Common.Deserialize<DataTable>(this.FilePath);
				}
				catch
				{
				}
			}
			// Builds the schema that Datas and AddDeviceCacheData index by name. softId and
			// startTime get their own column types, and every other column shares the same one.
			if (this.dt_DeviceCache == null)
			{
				this.dt_DeviceCache = new DataTable();
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(70140), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(71222), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(202978), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(202994)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(62842), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203168), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203202), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203256), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203290), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(194818), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203326), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(192256), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203352), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(52436), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(52404), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203378), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203402), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(126198), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(52462), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203434), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203496), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203572), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(180150), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203650), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203038), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203060)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203676), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203704), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203744), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203788), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(203822), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(138446), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(204354), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
			}
			// A loaded table is used with whatever columns it had. This check adds only the column
			// at hjZBvPduTcf(204354), so AddDeviceCacheData's write of ECID still finds a target.
			if (this.dt_DeviceCache != null && !this.dt_DeviceCache.Columns.Contains(CrGpTlJlartlwwB39SD.hjZBvPduTcf(204354)))
			{
				this.dt_DeviceCache.Columns.Add(CrGpTlJlartlwwB39SD.hjZBvPduTcf(204354), Type.GetType(CrGpTlJlartlwwB39SD.hjZBvPduTcf(111216)));
			}
		}

		// Token: 0x0600022D RID: 557 RVA: 0x000161B0 File Offset: 0x000143B0
		public void AddDeviceUploadTime(DateTime time)
		{
			tbDeviceInfo tbDeviceInfo = new tbDeviceInfo();
			tbDeviceInfo.Key = this.UPLOADTIMEKEY;
			tbDeviceInfo.startTime = time;
			// A missing row and a stored time equal to DateTime.MinValue both read as MinValue
			// here. In either case a new upload-time row is appended through AddDeviceCacheData,
			// which also forwards it to tbDeviceCache.
			if (this.GetUploadTime() == DateTime.MinValue)
			{
				this.AddDeviceCacheData(tbDeviceInfo);
				return;
			}
			object syncRoot = tbAndroidDeviceInfoCache.SyncRoot;
			lock (syncRoot)
			{
				try
				{
					foreach (object obj in this.dt_DeviceCache.Rows)
					{
						DataRow dataRow = (DataRow)obj;
						// Concatenating with "" turns a null or DBNull key into an empty string
						// before the comparison. The match ignores case and updates only the first
						// hit, while GetUploadTime compares exactly.
						if ((dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(70140)] + "").ToString().ToLower() == this.UPLOADTIMEKEY.ToLower())
						{
							// Only the time cell changes. The row keeps its other values, and
							// nothing is saved until Save is called.
							dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203038)] = time;
							break;
						}
					}
				}
				catch
				{
				}
			}
		}

		// Token: 0x0600022E RID: 558 RVA: 0x000162BC File Offset: 0x000144BC
		public DateTime GetUploadTime()
		{
			DateTime result = DateTime.MinValue;
			lock (tbAndroidDeviceInfoCache.SyncRoot)
			{
			// Scans every row without stopping early, so if several rows carry the key, the last
			// one's time wins. If no row matches, the result is MinValue.
			foreach (object obj in this.dt_DeviceCache.Rows)
			{
				DataRow dataRow = (DataRow)obj;
				// An exact, case-sensitive comparison. A row whose key differs only in case is not
				// found here, although AddDeviceUploadTime and RemoveCacheData would match it.
				if (Common.GetValue<string>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(70140)], "") == this.UPLOADTIMEKEY)
				{
					result = Common.GetValue<DateTime>(dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203038)], DateTime.MinValue);
				}
			}
			}
			return result;
		}

		// Token: 0x0600022F RID: 559 RVA: 0x00016364 File Offset: 0x00014564
		public void AddDeviceCacheData(tbDeviceInfo info)
		{
			object syncRoot = tbAndroidDeviceInfoCache.SyncRoot;
			lock (syncRoot)
			{
				try
				{
					// The row is built detached from the table and joins it only at Rows.Add. An
					// exception while filling columns therefore leaves the table unchanged, and
					// tbDeviceCache is not called.
					DataRow dataRow = this.dt_DeviceCache.NewRow();
					// No check for an existing key, so adding the same key twice yields two rows.
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(70140)] = info.Key;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(202978)] = info.softId;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(62842)] = info.mac;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203168)] = info.ActivationState;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203202)] = info.BasebandBootloaderVersion;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203256)] = info.BasebandVersion;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203290)] = info.BluetoothAddress;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(194818)] = info.BuildVersion;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203326)] = info.DeviceClass;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(192256)] = info.FirmwareVersion;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203352)] = info.ModelNumber;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(52436)] = info.ProductType;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(52404)] = info.ProductVersion;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203378)] = info.RegionInfo;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203402)] = info.UniqueDeviceID;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(126198)] = info.SerialNumber;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(52462)] = info.WiFiAddress;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203434)] = info.IntegratedCircuitCardIdentity;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203496)] = info.InternationalMobileEquipmentIdentity;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203572)] = info.InternationalMobileSubscriberIdentity;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(180150)] = info.DeviceName;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203650)] = info.DeviceColor;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(204354)] = info.ECID;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203038)] = info.startTime;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203676)] = info.UniqueChipID;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203704)] = info.BasebandGoldCertId;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203744)] = info.BasebandSerialNumber;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203788)] = info.JailbreakStatus;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(203822)] = info.PhoneNumber;
					dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(138446)] = info.AppleID;
					// Once the row has been added it stays even if the following call throws,
					// since the catch below swallows that exception.
					this.dt_DeviceCache.Rows.Add(dataRow);
					// Every added record, including the upload-time row from AddDeviceUploadTime,
					// is also passed to the tbDeviceCache singleton while this lock is held.
					tbDeviceCache.GetInstanse().AddLastDeviceInfo(info);
				}
				catch
				{
				}
			}
		}

		// Token: 0x06000230 RID: 560 RVA: 0x00016840 File Offset: 0x00014A40
		public bool RemoveCacheData(string key)
		{
			object syncRoot = tbAndroidDeviceInfoCache.SyncRoot;
			lock (syncRoot)
			{
				try
				{
					foreach (object obj in this.dt_DeviceCache.Rows)
					{
						DataRow dataRow = (DataRow)obj;
						// Matches keys case-insensitively and removes only the first match. Other
						// rows with the same key remain.
						if ((dataRow[CrGpTlJlartlwwB39SD.hjZBvPduTcf(70140)] + "").ToString().ToLower() == key.ToLower())
						{
							// The break right after Remove is required, because continuing to
							// enumerate a collection that has just changed would throw.
							this.dt_DeviceCache.Rows.Remove(dataRow);
							break;
						}
					}
				}
				catch
				{
				}
			}
			// Returns true whether or not a row was found or an exception was swallowed, so
			// callers cannot tell what happened.
			return true;
		}

		// Token: 0x06000231 RID: 561 RVA: 0x00016930 File Offset: 0x00014B30
		public void Save()
		{
			object syncRoot = tbAndroidDeviceInfoCache.SyncRoot;
			lock (syncRoot)
			{
				try
				{
					if (this.dt_DeviceCache != null)
					{
						// Writes the whole table, including the upload-time row, over the file. A
						// failed write is swallowed, so the in-memory data and the file can
						// differ.
						Common.Serialize<DataTable>(this.FilePath, this.dt_DeviceCache);
					}
				}
				catch
				{
				}
			}
		}

		// Token: 0x06000232 RID: 562 RVA: 0x000169A0 File Offset: 0x00014BA0
		public void Clear()
		{
			object syncRoot = tbAndroidDeviceInfoCache.SyncRoot;
			lock (syncRoot)
			{
				try
				{
					if (this.dt_DeviceCache != null)
					{
						// Removes the rows but keeps the columns, so later adds still work without
						// rebuilding the schema.
						this.dt_DeviceCache.Clear();
					}
					if (File.Exists(this.FilePath))
					{
						// If emptying the table throws, this delete is skipped and the file stays
						// on disk.
						File.Delete(this.FilePath);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Runs before the first use of the class, so SyncRoot exists before GetInstanse locks on
		/// it.
		/// </summary>
		static tbAndroidDeviceInfoCache()
		{
			WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
			tbAndroidDeviceInfoCache.instanse = null;
			tbAndroidDeviceInfoCache.SyncRoot = new object();
		}
	}
}
