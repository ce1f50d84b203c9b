/*
 * Queues notification records per account-and-PC-device pair in a DataSet, keeps that set in a
 * file in the application folder, and uploads the queued records in batches. AddNotify turns a
 * notification into a JSON string and appends it as a row to a table named "account|device",
 * creating the table with an auto-increment RowID column on first use. Send walks every table,
 * takes up to 50 of its first rows, wraps them with base machine info and posts them; only on a
 * confirmed reply are those rows removed by matching RowID. Row adds and removals share one static
 * lock, and Save writes the whole set back to disk.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;

using Serilog;

namespace GarroVik
{
	public class AirNotifyCollector
	{
		private DataSet mDataSet;
		/// <summary>
		/// Path of the serialized DataSet; the constructor reads it once and Save overwrites it.
		/// </summary>
		string mDBFile = string.Concat (Folder.AppFolder, "AirNoty.log.dll");

		private static readonly object locker = new object ();
		private static readonly object lockerDataTable = new object ();
		private static AirNotifyCollector instance = null;

		/// <summary>
		/// Double-checked lazy creation: the outer null test skips the lock once the instance
		/// exists, and the inner test stops two threads that both waited on the lock from each
		/// building a collector.
		/// </summary>
		public static AirNotifyCollector ShareInstance {
			get {
				if (instance == null) {
					lock (locker) {
						if (instance == null) {
							instance = new AirNotifyCollector ();
						}
					}
				}
				return instance;
			}
		}

		private AirNotifyCollector()
		{
			// A missing file or a null deserialization result leaves the collector with an empty
			// DataSet; exceptions are swallowed.
			try{
				if (File.Exists (mDBFile))
					mDataSet = Common.Deserialize<DataSet> (mDBFile);
				if (mDataSet == null)
					mDataSet = new DataSet ();
			}catch{
			}
		}

		/// <summary>
		/// Ignores its argument and returns true whatever the upload outcome.
		/// </summary>
		public bool Send(object obj)
		{
			Send ();
			return true;
		}

		public void Send(){
			foreach (DataTable dt in mDataSet.Tables) {
				
				// Table names have the form account|device; a name that does not split into
				// exactly two parts is skipped, e.g. "a|b|c" gives three parts and is ignored.
				string[] arrDeviceID = dt.TableName.Split('|');
				if (arrDeviceID.Length == 2) {
					string account_id = arrDeviceID [0];
					string pc_device_id = arrDeviceID [1];

					JsonObject jBaseInfo = new JsonObject {
						{ "account_id",account_id },
						{ "pc_device_id",pc_device_id},
						{ "local_ip", Common.GetIPAddress() },
						{ "pc_os", "" },
						{ "pc_os_version", Common.GetOSVersion() },
						{ "network", 0 },
						{ "wifi_ssid", string.Empty },
						{ "device_type", AirHelper.Biz_Device_Type },
						{ "unique_id", AirCommon.GetMacAddress() },
					};

					JsonArray jArry = new JsonArray ();
					DataRow[] rows = GetSendRows (dt);
					foreach (DataRow row in rows) {
						if (row != null) {
							JsonObject jsonItem = JsonParser.ParseString (row ["Json"].ToString ());
							if (jsonItem != null)
								jArry.Add (jsonItem);
						}
					}

					// A table with no parsable rows produces no request at all.
					if (jArry.Count == 0)
						continue;

					jBaseInfo.Add ("data", jArry);
					string strReq = JsonParser.SaveString (jBaseInfo);

					// Rows stay queued when the post fails, so the next Send retries them.
					if (SendAppMsgStat(strReq)) {
						AddOrDeleteRow (dt, rows, false);
					}
				}
			}
		}

		/// <summary>
		/// Returns true only when the request succeeds and the reply confirms success; an error
		/// flag or an exception gives false.
		/// </summary>
		public bool SendAppMsgStat(string strReq)
		{
			bool result = false;
			try {
				string sendData = AirHelper.GetEncryptString (strReq, null);
				var res = WebHelper.ShareInstance.PostDataForTextHtml (AirSetting.UrlAppMsgStat, sendData, 20, false);
				if (res.NoError) {
					result = JSonHelper.IsStatSuccess (AirHelper.GetDecryptString (res.ToString ()));
				}
			}
			catch (Exception ex) {
				Log.Warning (ex,"Airsocket.SendErrorStat");
				result = false;
			}

			return result;
		}

		public void AddNotify(AirNotify notify, int enType)
		{
			int ptype = enType;

			JsonObject jObj = new JsonObject {
					{ "app",notify.ApkID },
					{ "msg_time", DateTimeHelper.ToUnixSeconds( notify.Date ) },
					{ "phone_sys_version", notify.Device.SDKApiLevel },
					{ "phone_app_version",notify.Device.AppVersion },
					{ "phone_modle",notify.Device.Model },
					{ "phone_device_id",notify.Device.DeviceID },
					{ "ptype",ptype }
				};

			// A null user gives an empty account part, e.g. "|D1", which still splits into two
			// parts in Send.
			string rowKey = string.Format ("{0}|{1}",AirSocket.ShareInstance.User?.AccountId,AirSocket.ShareInstance.DeviceID);
			DataTable dt = null;
			if (mDataSet.Tables [rowKey] == null) {
				DataTable table = new DataTable (){ TableName = rowKey };
				DataColumn column = new DataColumn ("RowID"){
					DataType = System.Type.GetType ("System.Int32"),
					AutoIncrement = true,
					AutoIncrementSeed = 1,
					AutoIncrementStep = 1
				};
				table.Columns.Add (column);
				column = new DataColumn ("Json", System.Type.GetType ("System.String"));
				table.Columns.Add (column);
				mDataSet.Tables.Add (table);
			}

			string strJson = JsonParser.SaveString (jObj);
			dt = mDataSet.Tables [rowKey];
			DataRow dr = dt.NewRow ();
			dr ["Json"] = strJson;
			DataRow[] rows = new DataRow[] { dr };
			AddOrDeleteRow (dt, rows,true);
		}


		public DataRow[] GetSendRows(DataTable dt)
		{
			// Takes at most the first 50 rows in table order; e.g. 120 queued rows give 50 now and
			// the rest on later sends.
			int iMaxRows = 50;
			int rowCount = dt.Rows.Count;
			List <DataRow> lstRows = new List <DataRow> ();
			for (int index = 0; index < iMaxRows && index < rowCount; index++) {
				lstRows.Add (dt.Rows [index]);
			}
			return  lstRows.ToArray ();
		}

		public void DeleteRow(DataRow[] rows){
			if (rows != null && rows.Length > 0) {
			}
		}

		private void AddOrDeleteRow(DataTable dt, DataRow[] rows, bool IsAdd)
		{
			lock (lockerDataTable) {
				try {
					if (IsAdd) {
						foreach (DataRow dr in rows) {
							dt.Rows.Add (dr);
						}
					} else {
						for (int i = 0; i < rows.Length; i++) {
							for (int r = dt.Rows.Count - 1; r >= 0; r--) {
								// Rows are matched by RowID text, scanning backwards and stopping
								// at the first hit, so each passed row removes at most one table
								// row.
								if (dt.Rows [r] ["RowID"].ToString () == rows [i] ["RowID"].ToString ()) {
									dt.Rows.RemoveAt (r);
									break;
								}
							}
						}
					}
					rows = null;
				} catch (Exception ex) {
					Log.Warning (ex, "AirNotifyController.AddOrDeleteRow");
				}
			}
		}

		public void Save(){
			try {
				// Write errors are swallowed silently.
				Common.Serialize<DataSet> (mDBFile, mDataSet);
			} catch {
			}
		}
	}
}
