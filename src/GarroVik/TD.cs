using System;
using System.ComponentModel;
using System.Data;
using Newtonsoft.Json.Linq;
using GarroVik;
using System.Collections.Generic;

namespace GarroVik
{
    /// <summary>
    /// Records user actions as "firstdot" events into AirActionCollectDB and uploads them from a
    /// background worker.
    /// </summary>
    public class TD
    {
        private static TD _share = null;
        private static readonly object _shareLock = new object();
        public static TD Shares
        {
            get
            {
                // The null test and creation are not repeated inside the lock, so two threads that
                // both see null can each create an instance.
                if (_share == null)
                {
                    lock (_shareLock)
                    {
                        _share = new TD();
                    }
                }
                return _share;
            }

        }

        private BackgroundWorker bgWork;

        public bool CollectClose = false;


        /// <summary>
        ///  操作数据收集,用于收集同一个界面的数据.以便于打通前后的关系
        /// 该函数用于收集主功能的数据,参数使用MessageCenter作为发送模块
        /// </summary>
        /// <param name="device"></param>
        /// <param name="model"></param>
        /// <param name="value"></param>
        public void Collect(AirDevice device,AirModelKey model,string value = "")
        {
            this.Collect(device,AirModelKey.MessageCenter,model,value,FunctionSucceed.None);
        }


        /// <summary>
        /// 操作数据收集,用于收集同一个界面的数据.以便于打通前后的关系
        /// </summary>
        /// <param name="device">可传NULL</param>
        /// <param name="sourceModel">源模块名称</param>
        /// <param name="model">模块名称</param>
        /// <param name="value">传送数据</param>
        public void Collect(AirDevice device, AirModelKey sourceModel, AirModelKey model, FunctionSucceed funcResult , string value = "")
        {
            JArray jsonAry = new JArray();
            JObject jsonSub = this.GetActionObject(device,sourceModel, model,ActionDataType.Click,funcResult,"",value);
            jsonAry.Add(jsonSub);

            this.SaveActionArray(jsonAry);
        }

        /// <summary>
        /// Same event as the overload with funcResult first; the optional parameter order differs
        /// so callers can omit either one.
        /// </summary>
        public void Collect(AirDevice device, AirModelKey sourceModel, AirModelKey model, string value = "", FunctionSucceed funcResult = FunctionSucceed.None)
        {
            JArray jsonAry = new JArray();
            JObject jsonSub = this.GetActionObject(device, sourceModel, model, ActionDataType.Click, funcResult, "", value);
            jsonAry.Add(jsonSub);

            this.SaveActionArray(jsonAry);
        }

        /// <summary>
        /// 操作数据收集
        /// </summary>
        /// <param name="device"></param>
        /// <param name="dataType"></param>
        /// <param name="sourceModel">源模块名称</param>
        /// <param name="model">目标模块名称</param>
        /// <param name="value"></param>
        public void Collect(AirDevice device,ActionDataType dataType,AirModelKey sourceModel,AirModelKey model,string value = "")
        {
            JArray jsonAry = new JArray();
            JObject jsonSub = this.GetActionObject(device,sourceModel, model,dataType,FunctionSucceed.None,"",value);
            jsonAry.Add(jsonSub);

            this.SaveActionArray(jsonAry);
        }

        private void SaveActionArray(JArray jsonAry)
        {
            var jsonObj = new JObject();
            jsonObj.Add("eventtype", "firstdot");
            jsonObj.Add("eventinfo", jsonAry);

            string json_text = jsonObj.ToString(Newtonsoft.Json.Formatting.None);

            this.SaveActionData(json_text);

            Log.Verbose("操作数据收集 -> {Json}", json_text);
        }

        private JObject GetActionJsonObject(AirOperateActionInfo actionInfo)
        {
            var jsonObj = new JObject();
            jsonObj.Add("fromtype",actionInfo.fromtype);
            jsonObj.Add("deviceid",actionInfo.deviceid);
            jsonObj.Add("sourceModel",actionInfo.sourceModel);
            jsonObj.Add("model",actionInfo.model);
            jsonObj.Add("dataType",actionInfo.dataType);
            jsonObj.Add("operateTime", actionInfo.operateTime);
            jsonObj.Add("serialNumber",actionInfo.SerialNumber);
            jsonObj.Add("modelIndex",actionInfo.modelIndex);
            jsonObj.Add("businessId",actionInfo.businessId);
            jsonObj.Add("userId",actionInfo.userId);
            jsonObj.Add("searchKey",actionInfo.searchKey);
            jsonObj.Add("version",actionInfo.version);
            jsonObj.Add("succeed", actionInfo.succeed);
            jsonObj.Add("errormessage", actionInfo.errormessage);
            jsonObj.Add("pcDeviceId",actionInfo.pcDeviceId);
            jsonObj.Add("value",actionInfo.value);

            return jsonObj;
        }

        /// <summary>
        /// 获取数据操作到jsonObj
        /// </summary>
        /// <param name="device">当前设备,可为null</param>
        /// <param name="dataType">操作方式为点击、删除、添加等对应参考文档中的dataType,目前调用默认click列表</param>
        /// <param name="sourceModel">源模块名称如文件列表点了文件传输里的东西，源模块名称是文件夹列表（传模块号）</param>
        /// <param name="model">目标模块名称，同上(传模块号，如果该模块被点击打开，就算他的上级打开（文件传输是在文件夹列表里）)</param>
        /// <param name="value">其他的信息，按照需求添加</param>
        /// <returns></returns>
        private JObject GetActionObject(AirDevice device,AirModelKey sourceModel,AirModelKey model, ActionDataType dataType, FunctionSucceed funcResult = FunctionSucceed.None, string errInfo = "", string value = "")
        {
            AirOperateActionInfo actionInfo = new AirOperateActionInfo();
            try
            {
                string deviceID = AirModelInstance.INSTANCE_NULL;
                AirSocket airSocket = AirSocket.Shares;

                actionInfo.fromtype = AirModelInstance.INSTANCE_NULL;
                actionInfo.deviceid = AirModelInstance.INSTANCE_NULL;
                // Enum values are sent as their integer text, e.g. a key with value 7 becomes "7".
                actionInfo.sourceModel = Convert.ToInt32(sourceModel).ToString();
                actionInfo.model = Convert.ToInt32(model).ToString();
                actionInfo.dataType = Convert.ToInt32(dataType).ToString();
                // Local time, formatted to the second, e.g. "20240131235959" style, with no time
                // zone.
                actionInfo.operateTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                if (device != null)
                {
                    deviceID = device.DeviceID;
                }
                actionInfo.SerialNumber = deviceID;
                actionInfo.modelIndex = AirModelInstance.INSTANCE_NULL;
                actionInfo.searchKey = AirModelInstance.INSTANCE_NULL;
                // Without a usable socket, pcDeviceId and userId keep the INSTANCE_NULL default;
                // with one, a missing user gives null.
                if (!ObjectExtension.Invalid(airSocket))
                {
                    actionInfo.pcDeviceId = airSocket.Biz_DeviceID;
                    actionInfo.userId = airSocket.BizUser?.AccountId;
                }

                string _succ = ((int)funcResult).ToString();
                actionInfo.succeed = _succ;
                if(ObjectExtension.IsEmpty(errInfo)){
                    errInfo = "";
                }
                actionInfo.errormessage = errInfo;

                if (ObjectExtension.IsEmpty(value))
                {
                    value = "";
                }

                //如果是文件传输并且有传输节点则传输节点从此传给后台 
                if (sourceModel == AirModelKey.FileTransfer && device != null)
                {
                    value = ((int)device.TransferFrom).ToString();
                }
                actionInfo.value = value;
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "GetActionObject报错");
            }
            return GetActionJsonObject(actionInfo);
        }





        public void Start(bool blnIsFirst)
        {
            // Once CollectClose is set no upload starts; SaveActionData also stops storing, so
            // nothing accumulates.
            if (Shares.CollectClose)
            {
                return;
            }

            if (bgWork == null)
            {
                bgWork = new BackgroundWorker();
                bgWork.DoWork += new DoWorkEventHandler(bgWork_DoWork);
            }

            // Only one upload runs at a time; a Start call during a running upload is dropped, not
            // queued.
            if (bgWork.IsBusy)
            {
                return;
            }

            bgWork.RunWorkerAsync(blnIsFirst);
        }
        private void bgWork_DoWork(object o, DoWorkEventArgs e)
        {


            try
            {
                bool blnFist = Convert.ToBoolean(e.Argument);
                // Reads at most 20 stored rows; unless this is the first run, upload waits until
                // those rows hold at least 20 events in total.
                int conntedCount = 20;
                DataRow[] rows = AirActionCollectDB.Shares.GetRows(conntedCount);
                List<string> actionJson = new List<string>();
                foreach (DataRow dr in rows)
                {
                    actionJson.Add(dr["strData"].ToString());
                }

                bool blnCount = true;
                // Counts events inside the rows, not rows: one row can carry several entries in
                // its eventinfo array.
                if (!blnFist && Shares.GetActionCount(actionJson) < conntedCount)
                {
                    blnCount = false;
                }

                if (!blnCount)
                {
                    // When below the threshold the data is only saved locally, to be sent with a
                    // later batch.
                    AirActionCollectDB.Shares.SaveDataTable();
                    return;
                }

                string strIp = Common.GetIPAddress();
                string sendJson = CDHelper.GetCollectJson(actionJson, strIp);
                if (ObjectExtension.IsEmpty(sendJson))
                {
                    return;
                }
                string url = string.Format(AirSetting.UrlPostActionData, Common.GetSoftVersion(true));
                ExecuteResult er = WebHelper.Shares.PostData(url, sendJson);
                // Rows are deleted only when the server replies exactly "SUCC"; otherwise they
                // stay and are retried on a later Start.
                if (er.NoError && er.ToString() == "SUCC")
                {
                    AirActionCollectDB.Shares.DeleteRow(rows);
                    AirActionCollectDB.Shares.SaveDataTable();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "增加时尚性质报错");
            }
        }


        public void SaveActionData(string strData)
        {
            if (CollectClose)
            {
                return;
            }
            AirActionCollectDB.Shares.AddRow(strData);
        }


        /// <summary>
        /// Rows that fail to parse or lack eventinfo add nothing; an exception on one row is logged
        /// and the count continues with the rest.
        /// </summary>
        public int GetActionCount(List<string> lstJson)
        {
            int result = 0;

            if (lstJson == null)
            {
                return result;
            }

            foreach(string strData in lstJson)
            {
                try
                {
                    JsonObject jObj = JsonParser.ParseString(strData);
                    if (jObj == null)
                    {
                        continue;
                    }
                    if (!jObj.ContainsKey("eventinfo"))
                    {
                        continue;
                    }
                    JsonArray ary = jObj["eventinfo"] as JsonArray;
                    result += ary.Count;
                }
                catch(Exception ex)
                {
                    Log.Warning(ex, "GetActionCount报错");
                }
            }

            return result;
        }

    }

    public class AirOperateActionInfo
    {
        public string value { get; set; } = "";
        public string fromtype { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string deviceid { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string sourceModel { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string model { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string dataType { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string operateTime { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string PhoneNumber { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string SerialNumber { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string modelIndex { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string searchKey { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string businessId { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string userId { get; set; } = AirModelInstance.INSTANCE_NULL;
        private string _version = null;
        public string version
        {
            // Looked up once on first read and cached; a property without a setter, so callers
            // cannot override it.
            get{
                if(!ObjectExtension.IsEmpty(_version)){
                    return _version;
                }
                _version = Common.GetSoftVersion(true);
                return _version;
            }
        }
        public string succeed { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string errormessage { get; set; } = AirModelInstance.INSTANCE_NULL;
        public string pcDeviceId { get; set; } = AirModelInstance.INSTANCE_NULL;
    }
}
