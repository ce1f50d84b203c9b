/*
 * Keeps one process-wide table of device records, loaded from and saved to the file at
 * Folder.CrashLogDeviceInfo, with one DataRow per record identified by its Key column. The single
 * instance from GetInstanse loads the file once. When the file is absent or unreadable it builds
 * an empty schema, and in either case it then adds any columns an older file lacks. Callers append
 * rows with AddDeviceCacheData, read copies through Datas and remove rows by key, and only Save
 * writes the table back to disk. A row whose Key equals UPLOADTIMEKEY holds an upload timestamp in
 * the same table, and table access locks the static syncRoot that also guards singleton creation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace quameVik.CoreFoundation
{
	public class tbDeviceInfoCache
	{
		/// <summary>
		/// In-memory store for every record. It is never null once LoadData has run, and it is read
		/// and written only while syncRoot is held.
		/// </summary>
		private DataTable dataTable;

		/// <summary>
		/// File the table is deserialized from in LoadData, serialized to in Save, and deleted by
		/// Clear.
		/// </summary>
		private string cacheFilePath;

		private static tbDeviceInfoCache instance = null;

		/// <summary>
		/// Shared by GetInstanse for creation and by every method that touches dataTable, so
		/// construction and data access never overlap.
		/// </summary>
		private static readonly object syncRoot = new object();

		/// <summary>
		/// Key value of the marker row that stores the upload time. It is public and not readonly,
		/// so changing it makes the upload-time methods look for a different row.
		/// </summary>
		public string UPLOADTIMEKEY;

		/// <summary>
		/// Every column name and column type name in this class comes from this numeric lookup, so
		/// the same id must be used when a column is created, written and read.
		/// </summary>
		private static string GetText(int id)
		{
			return E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(id);
		}

		/// <summary>
		/// Builds a new list each time it is read, with one tbDeviceInfo per row, including any
		/// upload-time marker row. Changing the returned objects or list does not change the table.
		/// </summary>
		public List<tbDeviceInfo> Datas
		{
			get
			{
				List<tbDeviceInfo> list = new List<tbDeviceInfo>();
				lock (syncRoot)
				{
				// Iterating inside the lock keeps rows from being added or removed
				// mid-enumeration, which would make foreach throw.
				foreach (DataRow item in dataTable.Rows)
				{
					tbDeviceInfo info = new tbDeviceInfo();
					// Each column is read through Common.GetValue with a default that matches the
					// field: an empty string for text, 0 for softId, and DateTime.MinValue for
					// startTime.
					info.Key = Common.GetValue(item[GetText(70140)], "");
					info.softId = Common.GetValue(item[GetText(202978)], 0);
					info.mac = Common.GetValue(item[GetText(62842)], "");
					info.ActivationState = Common.GetValue(item[GetText(203168)], "");
					info.BasebandBootloaderVersion = Common.GetValue(item[GetText(203202)], "");
					info.BasebandVersion = Common.GetValue(item[GetText(203256)], "");
					info.BluetoothAddress = Common.GetValue(item[GetText(203290)], "");
					info.BuildVersion = Common.GetValue(item[GetText(194818)], "");
					info.DeviceClass = Common.GetValue(item[GetText(203326)], "");
					info.FirmwareVersion = Common.GetValue(item[GetText(192256)], "");
					info.ModelNumber = Common.GetValue(item[GetText(203352)], "");
					info.ProductType = Common.GetValue(item[GetText(52436)], "");
					info.ProductVersion = Common.GetValue(item[GetText(52404)], "");
					info.RegionInfo = Common.GetValue(item[GetText(203378)], "");
					info.UniqueDeviceID = Common.GetValue(item[GetText(203402)], "");
					info.SerialNumber = Common.GetValue(item[GetText(126198)], "");
					info.WiFiAddress = Common.GetValue(item[GetText(52462)], "");
					info.IntegratedCircuitCardIdentity = Common.GetValue(item[GetText(203434)], "");
					info.InternationalMobileEquipmentIdentity = Common.GetValue(item[GetText(203496)], "");
					info.InternationalMobileSubscriberIdentity = Common.GetValue(item[GetText(203572)], "");
					info.DeviceName = Common.GetValue(item[GetText(180150)], "");
					info.DeviceColor = Common.GetValue(item[GetText(203650)], "");
					info.startTime = Common.GetValue(item[GetText(203038)], DateTime.MinValue);
					info.UniqueChipID = Common.GetValue(item[GetText(203676)], "");
					info.BasebandGoldCertId = Common.GetValue(item[GetText(203704)], "");
					info.BasebandSerialNumber = Common.GetValue(item[GetText(203744)], "");
					info.JailbreakStatus = Common.GetValue(item[GetText(203788)], "");
					info.PhoneNumber = Common.GetValue(item[GetText(203822)], "");
					info.AppleID = Common.GetValue(item[GetText(138446)], "");
					info.FlashInfo = Common.GetValue(item[GetText(203848)], "");
					info.MLBSerialNumber = Common.GetValue(item[GetText(203870)], "");
					info.HardwareModel = Common.GetValue(item[GetText(203904)], "");
					info.MobileEquipmentIdentifier = Common.GetValue(item[GetText(203934)], "");
					info.HardwarePlatform = Common.GetValue(item[GetText(203988)], "");
					info.BasebandStatus = Common.GetValue(item[GetText(204024)], "");
					info.FusingStatus = Common.GetValue(item[GetText(204056)], "");
					info.SIMStatus = Common.GetValue(item[GetText(204084)], "");
					info.SIMTrayStatus = Common.GetValue(item[GetText(204106)], "");
					info.kCTPostponementStatus = Common.GetValue(item[GetText(204136)], "");
					info.ActivationStateAcknowledged = Common.GetValue(item[GetText(204182)], "");
					info.BrickState = Common.GetValue(item[GetText(204240)], "");
					info.kCTPostponementInfoServiceProvisioningState = Common.GetValue(item[GetText(204264)], "");
					info.ECID = Common.GetValue(item[GetText(204354)], "");
					list.Add(info);
				}
				}
				return list;
			}
		}

		/// <summary>
		/// Double-checked creation: the unlocked null test avoids locking after the first call, and
		/// the second test inside the lock stops two racing threads from both constructing.
		/// </summary>
		public static tbDeviceInfoCache GetInstanse()
		{
			if (instance == null)
			{
				lock (syncRoot)
				{
					if (instance == null)
					{
						instance = new tbDeviceInfoCache();
					}
				}
			}
			return instance;
		}

		/// <summary>
		/// Private so that GetInstanse is the only way to get an instance. It runs inside
		/// GetInstanse's lock, so LoadData needs no lock of its own.
		/// </summary>
		private tbDeviceInfoCache()
		{
			cacheFilePath = "";
			UPLOADTIMEKEY = GetText(202872);
			// The empty string set just above is replaced here, before LoadData reads the path.
			cacheFilePath = Folder.CrashLogDeviceInfo;
			LoadData();
		}

		private void LoadData()
		{
			// A missing file, or one that fails to deserialize (the exception is swallowed),
			// leaves dataTable null, so the next block builds a fresh schema.
			if (File.Exists(cacheFilePath))
			{
				try
				{
					dataTable = Common.Deserialize<DataTable>(cacheFilePath);
				}
				catch
				{
				}
			}
			if (dataTable == null)
			{
				dataTable = new DataTable();
				// Column types are resolved by name with Type.GetType. softId and the start-time
				// column get their own type names, and the rest share one.
				dataTable.Columns.Add(GetText(70140), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(71222), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(202978), Type.GetType(GetText(202994)));
				dataTable.Columns.Add(GetText(62842), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203168), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203202), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203256), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203290), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(194818), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203326), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(192256), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203352), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(52436), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(52404), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203378), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203402), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(126198), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(52462), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203434), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203496), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203572), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(180150), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203650), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203038), Type.GetType(GetText(203060)));
				dataTable.Columns.Add(GetText(204354), Type.GetType(GetText(111216)));
			}
			// Each block below adds columns that older saved tables lack, guarded by Contains so a
			// table that already has them gets nothing. A fresh table from the block above passes
			// every guard except the ECID one, because ECID is already in the fresh schema.
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(203676)))
			{
				dataTable.Columns.Add(GetText(203676), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(203704), Type.GetType(GetText(111216)));
				// Only the third column of this group is checked again, so a table that already
				// has it is not given a duplicate.
				if (!dataTable.Columns.Contains(GetText(203744)))
				{
					dataTable.Columns.Add(GetText(203744), Type.GetType(GetText(111216)));
				}
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(203788)))
			{
				dataTable.Columns.Add(GetText(203788), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(203822)))
			{
				dataTable.Columns.Add(GetText(203822), Type.GetType(GetText(111216)));
				dataTable.Columns.Add(GetText(138446), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(203848)))
			{
				dataTable.Columns.Add(GetText(203848), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(204354)))
			{
				dataTable.Columns.Add(GetText(204354), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(203870)))
			{
				dataTable.Columns.Add(GetText(203870), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(203904)))
			{
				dataTable.Columns.Add(GetText(203904), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(203934)))
			{
				dataTable.Columns.Add(GetText(203934), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(203988)))
			{
				dataTable.Columns.Add(GetText(203988), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(204024)))
			{
				dataTable.Columns.Add(GetText(204024), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(204056)))
			{
				dataTable.Columns.Add(GetText(204056), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(204084)))
			{
				dataTable.Columns.Add(GetText(204084), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(204106)))
			{
				dataTable.Columns.Add(GetText(204106), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(204136)))
			{
				dataTable.Columns.Add(GetText(204136), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(204182)))
			{
				dataTable.Columns.Add(GetText(204182), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(204240)))
			{
				dataTable.Columns.Add(GetText(204240), Type.GetType(GetText(111216)));
			}
			if (dataTable != null && dataTable.Columns != null && !dataTable.Columns.Contains(GetText(204264)))
			{
				dataTable.Columns.Add(GetText(204264), Type.GetType(GetText(111216)));
			}
		}

		/// <summary>
		/// First call with time T: GetUploadTime returns MinValue, so a new marker row holding T is
		/// appended. Later call with T2: the existing marker row's time column is overwritten with
		/// T2 and no row is added.
		/// </summary>
		public void AddDeviceUploadTime(DateTime time)
		{
			tbDeviceInfo info = new tbDeviceInfo();
			info.Key = UPLOADTIMEKEY;
			info.startTime = time;
			// MinValue is also returned when a marker row exists but its stored time is MinValue,
			// and in that case another marker row is appended.
			if (GetUploadTime() == DateTime.MinValue)
			{
				// This path goes through AddDeviceCacheData, so the marker record is also passed
				// to tbDeviceCache.AddLastDeviceInfo.
				AddDeviceCacheData(info);
				return;
			}
			lock (syncRoot)
			{
				try
				{
					foreach (DataRow item in dataTable.Rows)
					{
						// This match ignores case, whereas GetUploadTime compares the key exactly.
						// Only the first matching row is updated.
						if (item[GetText(70140)].ToString().ToLower() == UPLOADTIMEKEY.ToLower())
						{
							item[GetText(203038)] = time;
							break;
						}
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Returns DateTime.MinValue when no row's key equals UPLOADTIMEKEY.
		/// </summary>
		public DateTime GetUploadTime()
		{
			DateTime uploadTime = DateTime.MinValue;
			lock (syncRoot)
			{
			// The loop has no break, so when several rows match, the last one's time is returned.
			foreach (DataRow item in dataTable.Rows)
			{
				if (Common.GetValue(item[GetText(70140)], "") == UPLOADTIMEKEY)
				{
					uploadTime = Common.GetValue(item[GetText(203038)], DateTime.MinValue);
				}
			}
			}
			return uploadTime;
		}

		/// <summary>
		/// Appends a row in memory only; the file changes only when Save is called. Any exception
		/// is swallowed.
		/// </summary>
		public void AddDeviceCacheData(tbDeviceInfo info)
		{
			lock (syncRoot)
			{
				try
				{
					// Every column is set before Rows.Add, so a failure while filling the row
					// leaves the table unchanged.
					DataRow row = dataTable.NewRow();
					row[GetText(70140)] = info.Key;
					row[GetText(202978)] = info.softId;
					row[GetText(62842)] = info.mac;
					row[GetText(203168)] = info.ActivationState;
					row[GetText(203202)] = info.BasebandBootloaderVersion;
					row[GetText(203256)] = info.BasebandVersion;
					row[GetText(203290)] = info.BluetoothAddress;
					row[GetText(194818)] = info.BuildVersion;
					row[GetText(203326)] = info.DeviceClass;
					row[GetText(192256)] = info.FirmwareVersion;
					row[GetText(203352)] = info.ModelNumber;
					row[GetText(52436)] = info.ProductType;
					row[GetText(52404)] = info.ProductVersion;
					row[GetText(203378)] = info.RegionInfo;
					row[GetText(203402)] = info.UniqueDeviceID;
					row[GetText(126198)] = info.SerialNumber;
					row[GetText(52462)] = info.WiFiAddress;
					row[GetText(203434)] = info.IntegratedCircuitCardIdentity;
					row[GetText(203496)] = info.InternationalMobileEquipmentIdentity;
					row[GetText(203572)] = info.InternationalMobileSubscriberIdentity;
					row[GetText(180150)] = info.DeviceName;
					row[GetText(203650)] = info.DeviceColor;
					row[GetText(204354)] = info.ECID;
					row[GetText(203038)] = info.startTime;
					row[GetText(203676)] = info.UniqueChipID;
					row[GetText(203704)] = info.BasebandGoldCertId;
					row[GetText(203744)] = info.BasebandSerialNumber;
					row[GetText(203788)] = info.JailbreakStatus;
					row[GetText(203822)] = info.PhoneNumber;
					row[GetText(138446)] = info.AppleID;
					row[GetText(203848)] = info.FlashInfo;
					row[GetText(203870)] = info.MLBSerialNumber;
					row[GetText(203904)] = info.HardwareModel;
					row[GetText(203934)] = info.MobileEquipmentIdentifier;
					row[GetText(203988)] = info.HardwarePlatform;
					row[GetText(204024)] = info.BasebandStatus;
					row[GetText(204056)] = info.FusingStatus;
					row[GetText(204084)] = info.SIMStatus;
					row[GetText(204106)] = info.SIMTrayStatus;
					row[GetText(204136)] = info.kCTPostponementStatus;
					row[GetText(204182)] = info.ActivationStateAcknowledged;
					row[GetText(204240)] = info.BrickState;
					row[GetText(204264)] = info.kCTPostponementInfoServiceProvisioningState;
					dataTable.Rows.Add(row);
					// Runs inside the lock, so logging sees the row exactly as it was added.
					LogRow(row);
					// If this call throws, the row stays in the table, because Rows.Add has
					// already run.
					tbDeviceCache.GetInstanse().AddLastDeviceInfo(info);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Returns true in every case, whether or not a row matched. A null key throws on ToLower,
		/// and that exception is swallowed inside the try.
		/// </summary>
		public bool RemoveCacheData(string key)
		{
			lock (syncRoot)
			{
				try
				{
					foreach (DataRow item in dataTable.Rows)
					{
						if (item[GetText(70140)].ToString().ToLower() == key.ToLower())
						{
							// The break right after Remove is needed, because continuing the
							// foreach over a modified Rows collection would throw. Only the first
							// case-insensitive match is removed.
							dataTable.Rows.Remove(item);
							break;
						}
					}
				}
				catch
				{
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the whole table, including the marker row, over cacheFilePath. Failures are
		/// swallowed, so the caller gets no sign that nothing was written.
		/// </summary>
		public void Save()
		{
			lock (syncRoot)
			{
				try
				{
					if (dataTable != null)
					{
						Common.Serialize(cacheFilePath, dataTable);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Does nothing outside test mode. In test mode it logs one formatted entry per column,
		/// pairing the column name with that row's value, joined into a single string.
		/// </summary>
		private void LogRow(DataRow rd)
		{
			try
			{
				if (!Common.IsTestMode() || rd == null)
				{
					return;
				}
				string text = "";
				for (int i = 0; i < rd.Table.Columns.Count; i++)
				{
					// Reads columns by position from rd.Table, so every column is included, even
					// ones this class never fills.
					text += string.Format(GetText(204366), rd.Table.Columns[i].ColumnName, rd[i]);
				}
				Common.Log(text);
			}
			catch (Exception ex)
			{
				// Logging failures are reported with their own tag and do not reach
				// AddDeviceCacheData.
				Common.LogException(ex.ToString(), GetText(204400));
			}
		}

		/// <summary>
		/// DataTable.Clear removes only the rows and keeps the columns, so rows can be added again
		/// right away. The file is deleted too, and the next Save writes the empty table.
		/// </summary>
		public void Clear()
		{
			lock (syncRoot)
			{
				try
				{
					if (dataTable != null)
					{
						dataTable.Clear();
					}
					if (File.Exists(cacheFilePath))
					{
						File.Delete(cacheFilePath);
					}
				}
				catch
				{
				}
			}
		}
	}
}
