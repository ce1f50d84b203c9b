/*
 * Records user actions as JSON and uploads them in batches. Each Collect overload builds one
 * AirOperateActionInfo from the device, module keys and outcome, and converts it to a JSON object.
 * It then wraps that object in a one-item list under the action PostPCOperateData and stores the
 * string through AirActionCollectDB unless CollectClose is set. Start runs a BackgroundWorker that
 * reads up to 20 stored rows and, unless sending is forced, waits until those rows hold at least
 * 20 actions. It then converts them to protobuf, posts them, and deletes the rows only when the
 * server replies "1".
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;

using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// 用户行为数据统计类
	/// </summary>
	internal class TDConnector
	{
		private static TDConnector _instance = null;
		private static readonly object _locker = new object();

		public static TDConnector ShareInstance
		{
			get
			{
				if (_instance == null)
				{
					lock (_locker)
					{
						_instance = new TDConnector();
					}
				}
				return _instance;
			}
		}
			
		private BackgroundWorker _bgwSendData;
		/// <summary>
		/// When true, new actions are dropped and Start does nothing; rows already stored are kept.
		/// </summary>
		public bool CollectClose = false;

		public void Collect(AirDevice device, AirModelKey model, string value = "")
		{
			// Uses MessageCenter as the source module.
			Collect (device, AirModelKey.MessageCenter, model, value);
		}

		public void Collect(AirDevice device, AirModelKey sourceModel, AirModelKey model,FunctionSucceed funcResult, string value = "")
		{
			JArray arrData = new JArray ();
			JObject joData = getOperateActionInfo (device, sourceModel, model, ActionDataType.Click,funcResult,"", value);
			arrData.Add (joData);
			addToDB (arrData);                              
		}

		/// <summary>
		/// Builds the same record as the previous overload; only the parameter order differs, and
		/// the outcome is optional.
		/// </summary>
		public void Collect(AirDevice device, AirModelKey sourceModel, AirModelKey model, string value = "", FunctionSucceed funcResult = FunctionSucceed.None)
		{
			JArray arrData = new JArray ();
			JObject joData = getOperateActionInfo (device, sourceModel, model, ActionDataType.Click,funcResult, "", value);
			arrData.Add (joData);
			addToDB (arrData);                              
		}

		/// <summary>
		/// The only overload that lets the caller choose the action type; the outcome is None.
		/// </summary>
		public void Collect(AirDevice device, ActionDataType dataType, AirModelKey sourceModel, AirModelKey model, string value = "")
		{
			JArray arrData = new JArray ();
			JObject joData = getOperateActionInfo (device, sourceModel, model, dataType, FunctionSucceed.None, "", value);
			arrData.Add (joData);
			addToDB (arrData);                              
		}

		private void addToDB(JArray arrData)
		{
			var jo = new Newtonsoft.Json.Linq.JObject {
				{ "action", "PostPCOperateData"},
				{ "list", arrData }
			};
			// Stored compact, one JSON document per row, each holding a single-item list.
			string jsonData = jo.ToString (Newtonsoft.Json.Formatting.None);
			SaveActionData (jsonData);

			Log.Verbose ("Action -> {0}",jsonData);
		}

		/// <summary>
		/// 把实体类转换成Json对象
		/// </summary>
		/// <param name="data">消息中心的统计数据</param>
		/// <returns></returns>
		private JObject getJsonObject(AirOperateActionInfo data)
		{
			JObject jo = new JObject ();
			jo.Add ("fromtype", data.fromtype);
			jo.Add ("deviceid", data.deviceid);
			jo.Add ("sourceModel", data.sourceModel);
			jo.Add ("model", data.model);
			jo.Add ("dataType", data.dataType);
			jo.Add ("operateTime", data.operateTime);

            jo.Add("serialnumber", data.SerialNumber);
            jo.Add("modelIndex", data.modelIndex);
            jo.Add("businessId", data.businessId);

			jo.Add ("userId", data.userId);
			jo.Add ("searchKey", data.searchKey);
			jo.Add ("version", data.version);
			jo.Add ("succeed", data.succeed);
			jo.Add ("errormessage", data.errormessage);
			jo.Add ("pcDeviceId", data.pcDeviceId);
            jo.Add("value", data.value);
			return jo;
		}

		/// <summary>
		/// 获取关于消息中心统计的实体数据
		/// </summary>
		/// <param name="dataType">每次操作的标志 单击和返回即为一组</param>
		/// <param name="Succeed">操作是否成功 </param>
		/// <param name="errMsg">操作失败的原因</param>
		/// <returns>返回关于消息中心的统计实体数据</returns>
		private JObject getOperateActionInfo(AirDevice device, AirModelKey sourceModel, AirModelKey model, ActionDataType dataType, FunctionSucceed Succeed = FunctionSucceed.None, string errMsg = "", string value = "")
		{
			AirOperateActionInfo data = new AirOperateActionInfo ();
			try {
				string serialNumber = "0";
				AirSocket acc = AirSocket.ShareInstance;
				// fromtype and deviceid are fixed at "0"; enum arguments are stored as their
				// integer text, e.g. a key with value 3 becomes "3".
				data.fromtype = "0";
				data.deviceid = "0";
				data.sourceModel = Convert.ToInt32 (sourceModel).ToString ();
				data.model = Convert.ToInt32 (model).ToString ();
				data.dataType = Convert.ToInt32 (dataType).ToString ();
				// Local time formatted to the second.
				data.operateTime = DateTime.Now.ToString ("yyyy-MM-dd HH:mm:ss");
				if (device != null)
					serialNumber = device.DeviceID;
				data.SerialNumber = serialNumber;
				data.modelIndex = "0";
				data.searchKey = "0";
				// pcDeviceId and userId keep their "0" defaults when the socket reports Invalid.
				if (!acc.Invalid ()) {
					data.pcDeviceId = acc.DeviceID;
					data.userId = acc.User?.AccountId;
				}
				string Sdata = ((int)Succeed).ToString ();
				data.succeed = Sdata;
				// Empty error text and an empty value are both sent as "-1".
				if (errMsg.IsEmpty ())
					errMsg = "-1";
				data.errormessage = errMsg;
                if (value.IsEmpty())
                    value = "-1";
                // For file-transfer actions with a device, the value becomes the device's transfer
                // origin as an integer, overriding any caller value.
                if (sourceModel == AirModelKey.FileTransfer && device != null)
                {
                    value = ((int)device.TransferFrom).ToString();
                }
                data.value = value;
			} catch (Exception ex) {
				Log.Warning(ex,"GetOperateActionInfo");
			}
			return getJsonObject (data);
		}

		/// <summary>
		/// 开始处理多线程发送数据
		/// </summary>
		/// <param name="blnIsFirst">是否立即发送</param>
		public void Start(bool blnIsFirst)
		{
			if (ShareInstance.CollectClose)
				return;

			if (_bgwSendData == null) {
				_bgwSendData = new BackgroundWorker();
				_bgwSendData.DoWork += bgwSendOperateData_DoWork;
			}
			// A send already running makes this call a no-op rather than queuing another.
			if (_bgwSendData.IsBusy)
				return;
			_bgwSendData.RunWorkerAsync(blnIsFirst);
		}

		void bgwSendOperateData_DoWork (object sender, DoWorkEventArgs e)
		{
			try{
				bool blnSend = Convert.ToBoolean(e.Argument);

				// The same limit caps the rows read and sets the action count an unforced send
				// waits for.
				int iMax = 20;
                DataRow[] rows = AirActionCollectDB.ShareInstance.GetRows(iMax);

                List<string> lstJson = new List<string>();
                foreach (DataRow row in rows)
                {
                    lstJson.Add(row["Json"].ToString());
                }

                bool blnCanGo = true;
				if (!blnSend)
				{
                    // Unforced sends wait for enough actions: e.g. 5 rows holding one action each
                    // give 5 < 20, so the table is only saved and nothing is posted.
                    if (ShareInstance.GetActionCount(lstJson) < iMax)
						blnCanGo = false;
				}
				if (!blnCanGo)
				{
					AirActionCollectDB.ShareInstance.SaveDataTable ();
					return;
				}

				string ipAddress = Common.GetIPAddress();

				string protobufData = AirActionCollectProtobuf.ConvertJsonToProtobuf(lstJson, ipAddress);
				// An empty conversion result ends the run without saving or deleting.
				if (protobufData.IsEmpty())
					return;

				string url = string.Format(AirSetting.UrlPostActionData, Common.GetSoftVersion(true));
				var resP = WebHelper.ShareInstance.PostData(url, protobufData, 20, 1);
				// Rows are removed only when the post succeeds and the body is exactly "1";
				// otherwise they remain for the next run.
				if (resP.NoError && resP.ToString() == "1")
				{
                    AirActionCollectDB.ShareInstance.DeleteRow(rows);
					AirActionCollectDB.ShareInstance.SaveDataTable();
				}
			}catch(Exception ex){
				Log.Warning (ex, "bgwSendWebOperateData_DoWork");
			}
		}

		/// <summary>
		/// 添加操作记录
		/// </summary>
		/// <param name="strData">Josn字符串数据</param>
		public void SaveActionData(string strData)
		{
			if (CollectClose)
				return;
			AirActionCollectDB.ShareInstance.AddRow (strData);
		}


		/// <summary>
		/// 获取要发送的操作记录总数
		/// </summary>
		/// <param name="lstJson">数据集合</param>
		/// <returns>返回操作记录 的总数</returns>
		public int GetActionCount(List<string> lstJson)
		{
			int iCount = 0;
			if (lstJson == null)
				return iCount;
			foreach (var json in lstJson)
			{
				try{
					JsonObject jsonObj = JsonParser.ParseString(json);
					if (jsonObj == null)
						continue;
					// Each row adds the length of its list array; rows that fail to parse or lack
					// a list add nothing.
					if (!jsonObj.ContainsKey("list"))
						continue;
					JsonArray jsonData = jsonObj["list"] as JsonArray;
					iCount += jsonData.Count;
				}catch(Exception ex){
					Log.Warning(ex,"GetActionCount");
				}
			}
			return iCount;
		}
	}
}
