/*
 * Collects usage and push statistics and sends them to remote endpoints, mostly from background
 * threads. Most public Send/Post methods pack their arguments into an array and pass them, with a
 * private handler, to AddTask. A single worker thread drains that locked queue, waits while the
 * network is down, and requeues an item up to ten more times whenever its handler returns false.
 * Push-state records take a second path: they are stored as rows in the shared ActionCollectDB,
 * and once more than twenty rows are held, a separate thread sends up to one hundred of them in
 * one encrypted batch and deletes the rows it sent. A few methods send directly on the caller's
 * thread and return the server's verdict, and most handlers return true for malformed input so the
 * queue drops it instead of retrying.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// 数据统计类
    /// </summary>
    public class AirDataCollector
    {
        #region 成员变量
        /// <summary>
        /// Worker thread that drains qTask. DoTask sets it to null under the queue lock when it
        /// finds the queue empty, and AddTask starts a new one when it is not alive.
        /// </summary>
        Thread trdTask = null;
        /// <summary>
        /// Pending tasks. Enqueue, Dequeue, the empty check and AddTask's check-and-start of
        /// trdTask all run under a lock on this queue.
        /// </summary>
        Queue<AirTaskItemPara> qTask = null;
        /// <summary>
        /// Lazily created instance returned by Shares.
        /// </summary>
        static AirDataCollector _clsShare = null;
        /// <summary>
        /// Row store for pending push-state records, taken from ActionCollectDB.Shares in the
        /// constructor. The private SendPushStat(string) writes to it, and DoPushStatTask reads and
        /// trims it.
        /// </summary>
        ActionCollectDB _clsCollectDB;
        static readonly object LOCK_SHARE = new object();
        /// <summary>
        /// Number of worker threads started by AddTask. It only makes thread names distinct, and
        /// the push-stat thread also reads it for its name.
        /// </summary>
        int iThreadCount = 0;
        /// <summary>
        /// Thread that uploads batches of stored push rows; StartPushStatThread replaces it
        /// whenever it is not alive.
        /// </summary>
        Thread trdPushStat = null;
        /// <summary>
        /// Held for the whole of each DoPushStatTask run, so two push-stat threads cannot
        /// interleave their read, send and delete of the same rows.
        /// </summary>
        object objPushStatSync = null;
        #endregion

        #region 属性及构造函数

        public static AirDataCollector Shares
        {
            get
            {
                if (_clsShare == null)
                {
                    lock (LOCK_SHARE)
                    {
                        // If the constructor throws, the warning is logged and _clsShare stays
                        // null, so this getter returns null and the next access tries to construct
                        // again.
                        try
                        {
                            _clsShare = new AirDataCollector();
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "AirData new AirDataCollector Crash");
                        }
                    }
                }

                return AirDataCollector._clsShare;
            }
        }

        /// <summary>
        /// Private, so instances come only from Shares. It sets up the empty task queue, the shared
        /// row store and the push-stat lock object before any task can be queued.
        /// </summary>
        private AirDataCollector()
        {
            this.qTask = new Queue<AirTaskItemPara>();
            this._clsCollectDB = ActionCollectDB.Shares;
            this.objPushStatSync = new object();
        }
        #endregion

        #region 数据统计任务列表管理

        /// <summary>
        /// 添加数据统计任务
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="objData"></param>
        public void AddTask(AirDataCollectorTaskHandler handler, object objData)
        {
            try
            {
                // Enqueueing and the alive check share one lock with DoTask's empty check. An item
                // added just as the worker finds the queue empty is therefore either seen by that
                // worker, or finds trdTask already set to null.
                lock (qTask)
                {
                // Queued items run in arrival order, but retried items go back to the end of the
                // queue behind anything added meanwhile.
                qTask.Enqueue(new AirTaskItemPara(handler, objData));

                // IsALiveExt is an extension call, so it is made even while trdTask is null, as it
                // is before the first task and after each worker exits.
                if (!this.trdTask.IsALiveExt())
                {
                    iThreadCount++;
                    // The thread name combines the first handler's method name with the running
                    // count, e.g. AirDataCollectorTask_RemoteResponseTaskLogic_3 for the third
                    // worker. Later items run on the same thread whatever their handler, and
                    // IsBackground keeps a pending queue from holding the process open.
                    trdTask = new Thread(new ThreadStart(this.DoTask))
                    {
                        Name = string.Format("AirDataCollectorTask_{0}_{1}", handler.Method.Name, iThreadCount.ToString()),
                        IsBackground = true,
                    };

                    trdTask.Start();
                }
                }
            }
            catch(Exception ex)
            {
                // An exception after the Enqueue leaves the item queued; a later AddTask that
                // starts a worker will pick it up.
                Log.Warning(ex, "AirDataCollector::AddTask Crash");
            }
        }

        /// <summary>
        /// Worker loop: it exits once it finds the queue empty, and otherwise takes one item per
        /// pass while the network is reported connected.
        /// </summary>
        private void DoTask()
        {
            try
            {
                while (true)
                {
                    lock (qTask)
                    {
                        // Clearing trdTask inside the same lock AddTask uses lets the next AddTask
                        // start a fresh worker after this one leaves.
                        if (qTask.Count == 0)
                        {
                            trdTask = null;
                            break;
                        }
                    }
                    // While disconnected, nothing is dequeued. The else branch waits one second
                    // and checks again, so queued items wait for the connection instead of failing
                    // and using up retries.
                    if (SCNetworkReachability.Shares.IsNetworkConnected)
                    {
                        try
                        {
                            AirTaskItemPara itemTask;
                            // The lock is released between the empty check and this Dequeue, so
                            // other threads may add items in between.
                            lock (qTask)
                            {
                                itemTask = qTask.Dequeue();
                            }
                            if (itemTask != null)
                            {
                                // A retried item waits about one second before running again.
                                // SpinUntil with a predicate that never becomes true simply
                                // returns after its 1000 ms timeout.
                                if (itemTask.iRetryCount > 0)
                                {
                                    System.Threading.SpinWait.SpinUntil(() => {
                                    return false;
                                    }, 1000);
                                    
                                }

                                // The handler's result decides what happens next: true means done,
                                // false puts the item at the back with iRetryCount raised. For an
                                // item whose count starts at 0, it runs with counts 0 through 10,
                                // which is at most eleven attempts, and the eleventh failure drops
                                // it.
                                if (!itemTask.hander(itemTask.objPara) && itemTask.iRetryCount < 10)
                                {
                                    //重试次数控制，防止死循环
                                    itemTask.iRetryCount++;
                                    lock (qTask)
                                    {
                                        qTask.Enqueue(itemTask);
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                             // A handler that throws is logged and not requeued, so an exception
                             // ends that item without any retry.
                             Log.Warning(ex, "AirData DoTask Crash1");
                        }
                    }
                    else
                    {
                        System.Threading.SpinWait.SpinUntil(() => {
                        return false;
                        }, 1000);
                    }
                }
            }
            catch(Exception ex)
            {
              Log.Warning(ex, "AirData DoTask Crash2");
            }
        }
    
        #endregion

        #region 数据统计任务

        /// <summary>
        /// 发送远程控制响应数据
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="fileKey"></param>
        public void SendRemoteResponse(string accountId, string fileKey)
        {
            // Queues the account ID and file key, in that order, as a two-element string array for
            // RemoteResponseTaskLogic.
            this.AddTask(this.RemoteResponseTaskLogic, new string[] { accountId, fileKey});
        }
        /// <summary>
        /// Returns true for null or malformed input so the queue drops the item. Otherwise, success
        /// means a reply that decrypts with the business key and parses to code 1; any other
        /// outcome returns false and is retried.
        /// </summary>
        private bool RemoteResponseTaskLogic(object objPara)
        {
            var result = false;

            if (objPara == null) {
                return true;
            }
            var strPara = objPara as string[];
            if (strPara == null || strPara.Length != 2)
            {
                Log.Warning("AirData, RemoteResponse Data Error");
                return true;
            }

            var accountId = strPara[0];
            var fileKey = strPara[1];

            // The request fields are serialized without indentation, encrypted with the business
            // key and substituted into the UrlRemoteResponse format, so the whole request goes out
            // as one GET.
            var para = new JObject();
            para.Add("seq", 1);
            para.Add("account_id", accountId);
            para.Add("handle_result", true);
            para.Add("file_key", fileKey);
            var content = AirHelper.GetEncryptString(para.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
            var url = string.Format(AirSetting.UrlRemoteResponse, content);

            var responseResult = WebHelper.Shares.GetString(url);
            if (responseResult.NoError)
            {
                var responseContent = AirHelper.GetDecryptString(responseResult.ToString(), AirCommon.Get_Business_Key);
                if (!string.IsNullOrEmpty(responseContent))
                {
                    var jsonRoot = JsonParser.ParseString(responseContent);
                    if (jsonRoot != null)
                    {
                        // GetCodeValue() == 1 is the only success test. A reply that fails to
                        // decrypt or parse leaves result false.
                        result = jsonRoot.GetCodeValue() == 1;
                    }
                }
            }

            // Logged at warning level for both outcomes, with the file key.
            Log.Warning("AirData, SendRemoteResponse, fileKey:{0}, result:{1}", fileKey, result);

            return result;
        }

        /// <summary>
        /// 推送点击率统计
        /// </summary>
        /// <param name="strPushID"></param>
        /// <param name="strAccountID"></param>
        /// <param name="strDeviceID"></param>
        /// <param name="strType"></param>
        public void SendPushClickStat(string strPushID, string strAccountID, string strDeviceID, string strType)
        {
            // Order matters: the handler reads push ID, account ID, device ID and type by position
            // 0 to 3.
            this.AddTask(this.SendPushClickStatTaskLogic,new[] { strPushID, strAccountID, strDeviceID, strType});
        }

        /// <summary>
        /// 发送推送点击统计任务
        /// </summary>
        /// <param name="objPara"></param>
        /// <returns></returns>
        private bool SendPushClickStatTaskLogic(object objPara)
        {
            // Starts true, so only a completed request whose status is not a success returns false
            // and is retried. Bad input, a request that is not IsOk, and exceptions all return
            // true and drop the item.
            var blnResult = true;

            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                var strPara = objPara as string[];
                if(strPara == null || strPara.Length != 4)
                {
                     Log.Warning("AirData.SendPushClickStats_, Data Error");
                    blnResult = true;
                    return blnResult;
                }

                var strPushID = strPara[0];
                var strAccountID = strPara[1];
                var strDeviceID = strPara[2];
                var strType = strPara[3];

                // type is always the string 24, and channel_id carries strType; request_id is
                // filled from Common.GetChannelID().
                var strPushValue = new JsonObject {
                    {"account_id", strAccountID},
                    {"device_id", strDeviceID},
                    {"os_version", Common.GetOSVersion()},
                    {"soft_version", Common.GetSoftVersion(true)},
                    {"channel_id", strType},
                    {"push_id", strPushID},
                    {"type", "24"},
                    {"device_guid", AirSocket.Shares.UniqueID},
                    {"request_id", Common.GetChannelID()}
                };

                // Encrypted with a null key, unlike the business-key calls above, then substituted
                // into UrlPushCollect.
                var para = AirHelper.GetEncryptString(JsonParser.SaveString(strPushValue), null);
                var finalPara = string.Format(AirSetting.UrlPushCollect, para);

                // Sent with the socket session token, a 30 s timeout and the token's mode type.
                var webResult = WebHelper.Shares.GetString(finalPara,
                                                   AirSocket.Shares.SessionToken,
                                                   30,
                                                   AirSetting.TokenInfo.Mode_Type);
                
                if (webResult.IsOk)
                {
                    blnResult = JSonHelper.IsStatSuccess(webResult, "status");
                }
            }
            catch(Exception ex)
            {
               Log.Warning(ex, "AirData DoWork Crash");
                blnResult = true;
            }

            return blnResult;
        }

        /// <summary>
        /// 发送推送统计
        /// </summary>
        /// <param name="lstStatItems"></param>
        /// <returns></returns>
        public bool SendPushStat(List<JsonObject> lstStatItems)
        {
            #region 发送统计

            try
            {

                // All items go out as one JSON array, encrypted with a null key and upper-cased
                // before the POST. The call returns true only when the reply decrypts and parses
                // to code 1; any failure or exception gives false, which leaves the rows stored
                // for a later batch.
                var jsonStatItems = new JsonArray();
                foreach (var item in lstStatItems) jsonStatItems.Add(item);
                string responseContent = JsonParser.SaveString(jsonStatItems);
                responseContent = AirHelper.GetEncryptString(responseContent, null).ToUpper();
                var webRst = WebHelper.Shares.PostDataForTextHtml(AirSetting.UrlPushStat, responseContent, timeout: 20);
                if(webRst.IsOk)
                {
                    string responseValue = webRst.ToString();

                    if (!string.IsNullOrEmpty(responseValue))
                    {
                        // 解密返回值
                        responseValue = AirHelper.GetDecryptString(responseValue, null);
                        if (JsonParser.ParseString(responseValue).GetCodeValue() == 1)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception eOut)
            {
                Log.Warning(eOut, "AirData.PushStat_ Crash");
            }

            #endregion

            return false;
        }

        /// <summary>
        /// 添加接收推送统计日志
        /// </summary>
        /// <param name="dictPush"></param>
        /// <param name="dictMsg"></param>
        /// <param name="pushState"></param>
        /// <param name="strErrorInfo"></param>
        /// <param name="intPackageLength"></param>
        public JsonObject AddReceiveMsgPushStat(JsonObject dictPush,
                                                JsonObject dictMsg,
                                                AirPushState pushState,
                                                string strErrorInfo,
                                                int intPackageLength)
        {
            // Returned even when nothing was recorded. Callers get an empty object when the config
            // flags reject this state, and null only when the push has no push_id.
            var dictStat = new JsonObject();
            try
            {
                //如果 推送数据体中没有 推送ID 则 push_id则不记录统计
                if(!dictPush.ContainsKey("push_id"))
                {
                    return null;
                }

                // A record is made when all push stats are enabled, or success stats are enabled
                // and the state is DecryptSuccess or RecvSuceess, or fail stats are enabled and
                // the state is DecryptFail. Example: with only EnableSendFailPushStat on, a
                // RecvSuceess push is skipped and a DecryptFail push is recorded.
                if (AirConfig.Shares.EnableSendPushStat ||
                   (AirConfig.Shares.EnableSendSuccesPushStat &&
                    (pushState == AirPushState.DecryptSuccess || pushState == AirPushState.RecvSuceess)) ||
                   (AirConfig.Shares.EnableSendFailPushStat &&
                    pushState == AirPushState.DecryptFail))
                {
                    // A missing or non-numeric type gives nType 0; for example "7" gives 7 and
                    // "abc" gives 0.
                    string strType = dictMsg.ContainsKey("type") ? dictMsg["type"].ToString() : "";
                    int nType = 0;
                    int.TryParse(strType, out nType);

                    dictStat.Add("account_id", AirSocket.Shares.GetAcctKey());
                    dictStat.Add("device_id", AirSocket.Shares.Biz_DeviceID);
                    // Falls back to an empty string when there is no business user.
                    dictStat.Add("channel_id", AirSocket.Shares.BizUser?.AccountId ?? "");
                    dictStat.Add("push_state", (int)pushState);
                    dictStat.Add("receive_time", 0);//填充为0,因为作为回执时会加上去
                    dictStat.Add("soft_version", Common.GetSoftVersion(true));
                    dictStat.Add("receive_size", intPackageLength);
                    dictStat.Add("push_delay_time", 0);//填充为0,因为作为回执时会加上去
                    dictStat.Add("err_info", strErrorInfo);
                    dictStat.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                    dictStat.Add("event_time_ms", "");
                    dictStat.Add("push_sender", dictMsg.ContainsKey("sender") ? dictMsg["sender"].ToString() : "");
                    dictStat.Add("dst_domain", "push");
                    dictStat.Add("send_device_id", AirSocket.Shares.Biz_DeviceID);
                    dictStat.Add("from_domain", "airassist_pc");
                    // expiresTime is read as a JsonNumber and truncated to long, so 1.9 becomes 1.
                    // A value that is not a JsonNumber makes the as-cast null and throws here; the
                    // catch logs it and the partly filled dictStat is still returned.
                    dictStat.Add("expiresTime", dictPush.ContainsKey("expiresTime") ? (long)(dictPush["expiresTime"] as JsonNumber).Value : 0);
                    dictStat.Add("push_time", dictMsg.ContainsKey("timestamp") ? dictMsg["timestamp"].ToString() : "");
                    dictStat.Add("class_type",dictMsg.ContainsKey("class_type")? dictMsg["class_type"].ToString() : "");
                    dictStat.Add("type", nType);
                    dictStat.Add("msg_id", dictMsg.ContainsKey("msg_id") ? dictMsg["msg_id"].ToString():"");
                    // Stores the serialized record through the private string overload, which adds
                    // a row and may start the batch upload; nothing is sent directly from here.
                    AirDataCollector.Shares.SendPushStat(JsonParser.SaveString(dictStat));
                }

            }
            catch(Exception exOut)
            {
               Log.Warning(exOut, "AirData.AddReceiveMsgPushStat push stat Crash");
            }

            //返回统计参数
            return dictStat;
        }

        /// <summary>
        /// 添加发送消息推送统计日志
        /// </summary>
        /// <param name="dictMsg"></param>
        /// <param name="dictBody"></param>
        /// <param name="pushState">AirPushState::PrepareSend</param>
        /// <param name="strErrorInfo"></param>
        /// <param name="intErrorCode"></param>
        /// <param name="strToDeviceID"></param>
        public JObject AddSendMsgPushStat(JObject dictMsg, JObject dictBody, AirPushState pushState, string strErrorInfo, int intErrorCode, string strToDeviceID)
        {
            var dictStat = new JObject();
            try
            {
                // Same gating pattern as the receive variant, but keyed to SendSuccess, SendFailed
                // and PreSend, with the extra EnablePreSendSuccesPushStat flag. There is no
                // push_id requirement here.
                if (AirConfig.Shares.EnableSendPushStat ||
                   (AirConfig.Shares.EnableSendSuccesPushStat && pushState == AirPushState.SendSuccess ) ||
                   (AirConfig.Shares.EnableSendFailPushStat && pushState == AirPushState.SendFailed ) ||
                   (AirConfig.Shares.EnablePreSendSuccesPushStat && pushState == AirPushState.PreSend ))
                {
                    // When the key is missing, TryGetValue overwrites the empty-string start value
                    // with null. The ?. then hands TryParse a null string, and nType falls back to
                    // 0.
                    JToken strType = string.Empty;
                    dictMsg.TryGetValue("type", out strType);

                    int nType = 0;
                    Int32.TryParse(strType?.ToString(), out nType);

                    dictStat.Add("account_id", AirSocket.Shares.GetAcctKey());
                    dictStat.Add("device_id", AirSocket.Shares.Biz_DeviceID);
                    dictStat.Add("channel_id", AirSocket.Shares.BizUser?.AccountId ?? "");
                    dictStat.Add("push_state", (int)pushState);
                    dictStat.Add("receive_time", 0); //填充为0,因为作为回执时会加上去
                    dictStat.Add("soft_version", Common.GetSoftVersion(true));
                    // receive_size is the length of dictMsg's indented ToString text, not a byte
                    // count of any received package.
                    dictStat.Add("receive_size", dictMsg.ToString().Length);
                    // In this variant push_delay_time carries the error code, where the receive
                    // variant writes 0.
                    dictStat.Add("push_delay_time", intErrorCode);
                    dictStat.Add("err_info", strErrorInfo);
                    dictStat.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                    dictStat.Add("event_time_ms", "");
                    // Sender and target swap roles compared with the receive record: push_sender
                    // is this device, and send_device_id is strToDeviceID.
                    dictStat.Add("push_sender", AirSocket.Shares.Biz_DeviceID);
                    dictStat.Add("dst_domain", "drc");
                    dictStat.Add("send_device_id", strToDeviceID);
                    dictStat.Add("from_domain", "airassist_pc");
                    dictStat.Add("expiresTime", 0);

                    // push_time comes from dictBody, while class_type and msg_id come from
                    // dictMsg. Missing keys leave these tokens null after TryGetValue.
                    JToken strPushTime = string.Empty;
                    JToken strPushClassType = string.Empty;
                    dictBody.TryGetValue("push_time", out strPushTime);
                    dictMsg.TryGetValue("class_type", out strPushClassType);
                    dictStat.Add("push_time", strPushTime);
                    dictStat.Add("class_type", strPushClassType);
                    dictStat.Add("type", nType);

                    JToken strPushMsgID = String.Empty;
                    dictMsg.TryGetValue("msg_id", out strPushMsgID);
                    dictStat.Add("msg_id", strPushMsgID);

                    // Serialized with JObject.ToString, so the stored row holds indented JSON text
                    // that DoPushStatTask later parses back.
                    AirDataCollector.Shares.SendPushStat(dictStat.ToString());
                }
            }
            catch(Exception exOut)
            {
               Log.Warning(exOut, "AirData.AddSendMsgPushStat");
            }

            //返回统计参数
            return dictStat;
        }

        #region 推送统计处理
        /// <summary>
        /// Stores one record, then starts the upload thread with blnMustSend false once more than
        /// 20 rows are held. For example, the 21st row leaves the count at 21 and triggers it,
        /// while the 20th does not.
        /// </summary>
        private void SendPushStat(string json)
        {
            try{
               _clsCollectDB.AddRow(json);
               if(_clsCollectDB.GetCount() > 20){
                  StartPushStatThread(false);
                }
 
            }catch(Exception ex){
               Log.Warning(ex, "AirData.SendPushStat_ Start Push Stat Thread Crash");
            }
        }

        /// <summary>
        /// Starts DoPushStatTask on a new background thread unless the current one is alive.
        /// Passing true sends whatever is stored, while false rechecks the twenty-row threshold
        /// inside the thread. A call made while the thread is alive is ignored, even a forced one.
        /// </summary>
        public void StartPushStatThread(bool blnMustSend){ 
        
         try{

            if(!trdPushStat.IsALiveExt())
            {
              // ParameterizedThreadStart passes blnMustSend boxed as object; DoPushStatTask reads
              // it back through ToString and bool.Parse.
              trdPushStat = new Thread(new ParameterizedThreadStart(this.DoPushStatTask))
                {
                    Name = "AirData.PushStat_" + iThreadCount.ToString(),
                    IsBackground = true,
                };
               trdPushStat.Start(blnMustSend);
            }
          }catch(Exception ex){
                Log.Warning(ex, "AirDataCollect::StartPushStatThread");
          }
        }

        /// <summary>
        /// Holds objPushStatSync for the whole run, so reading, sending and deleting rows happen as
        /// one step for each thread.
        /// </summary>
        private void DoPushStatTask(object obj)
        {
         bool blnIsMust = false;
         if(obj != null)
         {
           // A boxed bool's ToString gives True or False, which bool.Parse accepts.
           blnIsMust = bool.Parse(obj.ToString());
         }

         lock(objPushStatSync)
         {
         try{

            //只有到达 20 条以上数据，或者强制发送时 才执行操作
            if(blnIsMust || _clsCollectDB.GetCount() > 20)
            {
                 var lst = new List<JsonObject>();
                 var data = _clsCollectDB.GetAllRow();
                 var dataAll = new List<DataRow>();
                 foreach(var item in data)
                 {
                    // At most 100 parsed rows go in one batch and the rest wait for another run.
                    // For example, 150 rows send 100 and leave 50; the next stored row finds 51 >
                    // 20 and starts another thread.
                    if(lst.Count == 100)
                    {
                        //一次性发送 100 条消息
                        break;

                    }else{

                        // Rows whose PUSH_INFO does not parse are neither sent nor added to
                        // dataAll, so this run does not delete them.
                        var jsonBodyRoot = JsonParser.ParseString(item["PUSH_INFO"].ToString());
                        if(jsonBodyRoot != null)
                        {
                           lst.Add(jsonBodyRoot);
                           dataAll.Add(item);

                        }
                    }
                 }

               // Only the rows actually sent are deleted, and only after the server reports code
               // 1. On failure every row stays for the next attempt.
               if(this.SendPushStat(lst))
               {
                _clsCollectDB.DeleteRow(dataAll.ToArray());
               }

            }

          }catch(ThreadAbortException){

          }catch(Exception ex){

            Log.Warning(ex, "AirData.PushStat_ Crash1");
          }
         }
        }


        #endregion


        /// <summary>
        /// PC启动统计
        /// </summary>
        public bool SendPCStartUpStat(object objInfo)
        {
            var startUpTime = 0L;
            var usingDuration = 0L;
            var bootType = string.Empty;

            try
            {
                // Expects exactly three items: start-up time and using duration as boxed longs,
                // then the boot type. A null or wrong-length array returns true without sending.
                var arrInfo = objInfo as object[];
                if (arrInfo == null || arrInfo.Length != 3)
                {
                    Log.Warning("AirData_SendPCStartUpStat, Param Error");
                    return true;
                }

                // Unboxing needs a boxed long exactly; a boxed int throws InvalidCastException.
                // The catch logs it, and the values read so far, with defaults for the rest, are
                // still passed on below.
                startUpTime = (long)arrInfo[0];
                usingDuration = (long)arrInfo[1];
                bootType = arrInfo[2].ToString();
            }
            catch(Exception ex)
            {
               Log.Warning(ex, "AirData_SendPCStartUpStat Crash");
            }

            return this.SendPCStartUpStat(startUpTime, usingDuration, bootType);
        }

        /// <summary>
        /// PC启动统计
        /// </summary>
        /// <param name="startUpTime"></param>
        /// <param name="usingDuration"></param>
        /// <param name="bootType"></param>
        public bool SendPCStartUpStat(long startUpTime, long usingDuration, string bootType)
        {
            try
            {
                DateTimeHelper.FromMilliseconds(startUpTime);

                // account_id stays "0" when AirSocket.Shares.Invalid() is true. Otherwise it is
                // the business user's AccountId, which is null when BizUser is null.
                var accountId = "0";
                if(!AirSocket.Shares.Invalid())
                {
                   accountId = AirSocket.Shares.BizUser?.AccountId;
                }

                // mode, os, open_type and the channel fields are constants set here; open_duration
                // is the only caller-supplied value placed in the record.
                var para = new JObject
                {
                    {"device_type", AirHelper.Biz_Device_Type},
                    {"account_id", accountId},
                    {"device_guid", AirSocket.Shares.UniqueID},
                    {"device_id", AirSocket.Shares.Biz_DeviceID},
                    {"language", AirConfig.Shares.CurrentUILanguage},
                    {"mode", "cn"},
                    {"model_type", Common.GetOSVersion()},
                    {"soft_version", ""},
                    {"os", 2},
                    {"channel_id", "0"},
                    {"channel_name", ""},
                    {"start_third_id", 0},
                    {"open_duration", usingDuration},
                    {"open_type", 1}
                };

                // Doubled braces are literal braces in string.Format, so the record is wrapped in
                // a data array. For example, a record {"os":2} becomes {"data":[{"os":2}]}.
                var postContent = string.Format("{{\"data\":[{0}]}}", para.ToString(Newtonsoft.Json.Formatting.None));

                var result = WebHelper.Shares.PostStringForJson(AirSetting.UrlBizNodeUse, postContent);
                return JSonHelper.IsStatSuccess(result);
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "SendPCStartUpStat Crash");
            }

            // Reached only after an exception, which is logged, so the result is false.
            return false;
        }

        /// <summary>
        /// 上传文件操作日志
        /// </summary>
        /// <param name="q"></param>
        public void PostDownloadOperation(string q)
        {
            // new[] { q } builds a string[]. The handler reads it back with as object[], which
            // array covariance allows, so index 0 is q.
            this.AddTask(this.PostDownloadOperationLogic, new[] { q });
        }

        /// <summary>
        /// 上传文件操作日志
        /// </summary>
        /// <param name="objObjPara"></param>
        /// <returns></returns>
        private bool PostDownloadOperationLogic(object objObjPara)
        {
            // Only a null parameter short-cuts to true. Otherwise success depends on the posted
            // reply passing IsStatSuccess, and false sends the item back through the queue's
            // retries.
            if (objObjPara == null) return true;

            string q = (objObjPara as object[])[0].ToString();
            string jsonResult = WebHelper.Shares.PostStringForJson(AirSetting.UrlFileManagerOfDownload, q);

            Log.Debug("AirData.PostDownloadOperationLogic {0}", jsonResult);

            return JSonHelper.IsStatSuccess(jsonResult);
        }

        /// <summary>
        /// 上传文件操作日志
        /// </summary>
        /// <param name="q"></param>
        public void PostUpdateOperation(string q)
        {
            // Same queueing shape as PostDownloadOperation, but the handler posts to the upload
            // URL.
            this.AddTask(this.PostUpdateOperationLogic, new[] { q });
        }

        /// <summary>
        /// 上传文件操作日志
        /// </summary>
        /// <param name="objObjPara"></param>
        /// <returns></returns>
        private bool PostUpdateOperationLogic(object objObjPara)
        {
            if (objObjPara == null) return true;

            string q = (objObjPara as object[])[0].ToString();
            string jsonResult = WebHelper.Shares.PostStringForJson(AirSetting.UrlFileManagerOfUpload, q);

            Log.Debug("AirData.PostUploadOperationLogic {0}", jsonResult);

            return JSonHelper.IsStatSuccess(jsonResult);
        }

        /// <summary>
        /// 文件操作
        /// </summary>
        /// <param name="q"></param>
        public void PostFileOperation(string q)
        {
            // Same queueing shape again; the handler posts q to UrlBizFileOperation.
            this.AddTask(this.PostFileOperationLogic, new[] { q });
        }

        /// <summary>
        /// 上传文件操作日志
        /// </summary>
        /// <param name="objObjPara"></param>
        /// <returns></returns>
        private bool PostFileOperationLogic(object objObjPara)
        {
            if (objObjPara == null) return true;

            string q = (objObjPara as object[])[0].ToString();
            string jsonResult = WebHelper.Shares.PostStringForJson(AirSetting.UrlBizFileOperation, q);

            Log.Debug("PostFileOperationLogic {0}", jsonResult);

            return JSonHelper.IsStatSuccess(jsonResult);
        }
        #endregion

        #region 一键退出数据统计
        /// <summary>
        /// 发送退出Kiosk的心跳打点日志
        /// </summary>
        /// <param name="q"></param>
        public void SendExitKioskHeartbeatLog(string q, Action<ExecuteResult> action){
           // Packs q and the callback into an object[] so the handler can report the heartbeat
           // result back. The callback runs on the queue's worker thread, not the caller's.
           AddTask(this.SendExitKioskHeartbeatLogic,new object[] {q, action});
        }
 
        private bool SendExitKioskHeartbeatLogic(object objPara)
        {
            if (objPara == null) return true;

            object[] arrPara = objPara as object[];
            string d = arrPara[0].ToString();
            string paras = string.Format(AirSetting.UrlHeartbeat, d);
            ExecuteResult erRes = WebHelper.Shares.GetString(paras);
            Log.Debug("Kiosk.SendExitKioskHeartbeatLog {0}", erRes);

            // The callback fires only when the GET result's Code is 1, and the method then returns
            // the IsStatSuccess verdict. Any other code returns false without a callback, so the
            // heartbeat is retried. A Code 1 reply that fails the status check is also retried,
            // and the callback runs again on each such attempt.
            if (erRes.Code==1)
            {
                var action = arrPara[1];
                if (action != null)
                {
                    // arrPara[1] is converted back to Action<ExecuteResult> before use; a null
                    // result of that conversion skips the call through ?.
                    var delAction = action.ToObject<Action<ExecuteResult>>();
                    delAction?.Invoke(erRes);
                }
                return JSonHelper.IsStatSuccess(erRes);
            }

            return false;
        }      
        #endregion

        #region 安全模式打点
        /// <summary>
        /// 发送安全模式心跳打点日志
        /// </summary>
        /// <param name="q"></param>
        public void SendSafeModeHeartbeatLog(string q, Action<ExecuteResult> action){
           // Mirrors the kiosk heartbeat: same UrlHeartbeat format, same callback and retry rules,
           // and only the log tag differs.
           AddTask(this.SendSafeModeHeartbeatLogic,new object[] {q, action});
        }
 
        private bool SendSafeModeHeartbeatLogic(object objPara)
        {
            if (objPara == null) return true;

            object[] arrPara = objPara as object[];
            string d = arrPara[0].ToString();
            string paras = string.Format(AirSetting.UrlHeartbeat, d);
            ExecuteResult erRes = WebHelper.Shares.GetString(paras);
            Log.Debug("AirData.SendSafeModeHeartbeatLog {0}", erRes);

            if (erRes.Code==1)
            {
                var action = arrPara[1];
                if (action != null)
                {
                    var delAction = action.ToObject<Action<ExecuteResult>>();
                    delAction?.Invoke(erRes);
                }
                return JSonHelper.IsStatSuccess(erRes);
            }

            return false;
        }      
        #endregion

        #region 远程协助相关URL 服务
        /// <summary>
        /// 发送启动远程协助心跳使用日志
        /// </summary>
        /// <param name="q"></param>
        public void SendRemoteSupportUseLog(string q)
        {
            this.AddTask(this.SendRemoteSupportUseLogLogic, new[] { q });
        }

        private bool SendRemoteSupportUseLogLogic(object objPara)
        {
            if (objPara == null) return true;

            // The as string[] cast matches the new[] { q } built by SendRemoteSupportUseLog.
            string q = (objPara as string[])[0];

            //组合URL
            string strUrl = AirRSUrls.UrlRSUseLog;
            // Posted with the remote-support mode type. An empty reply counts as failure, so the
            // item is retried.
            string jsonResult = WebHelper.Shares.PostStringForJson(strUrl, q, AirHelper.RS_Mode_Type);

            Log.Debug("SendRemoteSupportUseLogLogic {0} {1}", q, jsonResult);

            return !string.IsNullOrEmpty(jsonResult) && JSonHelper.IsStatSuccess(jsonResult);
        }
        #endregion

        #region 网络拨测
        /// <summary>
        /// 上报链路拨测日志
        /// </summary>
        /// <param name="q"></param>
        public void SendStreamingLog(string q, bool isRemoteSupport)
        {
            // isRemoteSupport picks the endpoint: one handler formats q into UrlStreamingRSLog,
            // the other into UrlStreamingLog. Both retry when the GET fails or the status is not a
            // success.
            if (isRemoteSupport)
            {
                this.AddTask(this.SendStreamingRSLogLogic, new[] { q });
            }
            else
            {
                this.AddTask(this.SendStreamingLogLogic,new[] {q} );
            }
        }

        private bool SendStreamingLogLogic(object objPara)
        {
            if (objPara == null) return true;

            string q = (objPara as string[])[0];

            string strUrl = string.Format(AirSetting.UrlStreamingLog,q);
            ExecuteResult erResult = WebHelper.Shares.GetString(strUrl);

            return erResult.NoError && JSonHelper.IsStatSuccess(erResult);
        }

        private bool SendStreamingRSLogLogic(object objPara)
        {
            if (objPara == null) return true;

            string q = (objPara as string[])[0];
            string url = string.Format(AirRSUrls.UrlStreamingRSLog, q);
            ExecuteResult er = WebHelper.Shares.GetString(url);
            return er.NoError && JSonHelper.IsStatSuccess(er);
        }
        #endregion

        #region 	发送转发包到客户端
        /// <summary>
        /// 	发送转发包到客户端
        /// </summary>
        /// <param name="json"></param>
        public bool SendBizForwardClient(object json)
        {

            // Runs synchronously on the caller's thread. json must be a string or null, because
            // the explicit cast throws for any other type; the object-in, bool-out shape matches
            // the queue handler, as SendDeviceOpStat(object) shows.
            string webResult = WebHelper.Shares.PostStringForJson(AirSetting.UrlBizForwardClient, (string)json);

            return JSonHelper.IsStatSuccess(webResult);
        }
        #endregion

        #region 截图统计
        /// <summary>
        /// 截图统计
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public bool SendScreenCaptureUseLog(object json)
        {
            // Same direct-post pattern; the payload and reply are also written to the console.
            var res = WebHelper.Shares.PostStringForJson(AirSetting.UrlScreenCaptureUseLog, (string)json);
            Console.WriteLine("压力测试 截图统计结果{0}----{1}",res, (string)json);
            return JSonHelper.IsStatSuccess(res);
        }
        #endregion

        #region 	摄像头监控统计
        public bool SendCameraUseLog(object json)
        {
            // Same direct-post pattern for camera monitoring, with console output of payload and
            // reply.
            var jsonResult = WebHelper.Shares.PostStringForJson(AirSetting.UrlCameraUseLog, (string)json);
            Console.WriteLine("压力测试 摄像头监控统计结果{0}----{1}",jsonResult ,(string)json);
            return JSonHelper.IsStatSuccess(jsonResult);
        }
        #endregion

        #region AirMirror统计
        /// <summary>
        /// 	AirMirror统计
        /// </summary>
        /// <param name="json"></param>
        public bool SendAirMirrorUseLog(object json)
        {
            // Unlike the post-based siblings, json is substituted into the UrlAirMirrorUseLog
            // format and sent as a GET. The reply is decrypted with the business key before the
            // status check, and a failed request returns false.
            bool result = false; 
            string url = AirSetting.UrlAirMirrorUseLog;
            url = string.Format(url, (string)json);

            ExecuteResult webResult = WebHelper.Shares.GetString(url);
            if (webResult.NoError)
            {
                string content = AirHelper.GetDecryptString(webResult.ToString(), AirCommon.Get_Business_Key);
                Console.WriteLine("压力测试 AirMirror统计结果{0}",content);
                result = JSonHelper.IsStatSuccess(content);
            }

            return result;
        }
        #endregion
        
        #region 	登录成功统计

        /// <summary>
        /// 	登录成功统计
        /// </summary>
        /// <param name="paras"></param>
        /// <returns></returns>
        public bool SendLoginStat(object paras)
        {
            // Needs at least two strings, seq then data. Null or shorter input logs a warning and
            // returns false, and elements after the second are ignored.
            var param = paras as string[];
            if (param == null || param.Length < 2)
            {
                if (param == null)
                {
                    Log.Warning("AirData_SendLoginSuccessStat, Data Error");
                }
                else if (param.Length < 10)
                {
                    Log.Warning("AirData_SendLoginSuccessStat, 10-Data Error");
                }
                return false;
            }

            var seq = param[0];
            var data = param[1];

            string webResult = WebHelper.Shares.PostStringForJson(AirSetting.UrlNewLoginStat, seq, data);

            Log.Debug("SendLoginStat, {0}, Result: {1}", seq, webResult);

            return JSonHelper.IsStatSuccess(webResult);
        }

        #endregion

        #region PC 登录成功统计
        /// <summary>
        /// 登录统计
        /// </summary>
        /// <param name="objPara"></param>
        /// <returns></returns>
        public bool SendPCLoginStat(object objPara)
        {
            // Starts true, so null input, a failed GET and exceptions all report success. Only a
            // reply that arrives and fails IsStatSuccess returns false.
            var blnResult = true;

            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                var strArr = objPara as string[];
                if (strArr == null || strArr.Length < 10)
                {
                    if (strArr == null)
                    {
                        Log.Warning("AirData_SendPCLoginStat, Data Error");
                    }
                    else if (strArr.Length < 10)
                    {
                        Log.Warning("AirData_SendPCLoginStat, Data Length Error");
                    }

                    blnResult = true;
                    return blnResult;
                }

                // Fields are taken by position in the order shown, so the caller must build the
                // array in exactly this order.
                var accountId = strArr[0];
                var token = strArr[1];
                var model = strArr[2];
                var brand = strArr[3];
                var uniqueId = strArr[4];
                var deviceName = strArr[5];
                var deviceId = strArr[6];
                var advId = strArr[7];
                var option = strArr[8];
                var isFirst = strArr[9];
                var androidUid = strArr[10];
                // Only deviceName is URL-encoded before substitution. The other values go into
                // UrlPCStat as they are, together with the local IP, OS version, software version
                // and MAC address read here.
                var url = string.Format(AirSetting.UrlPCStat, model, brand, Common.GetIPAddress(), "cn", Common.GetOSVersion(), Common.GetSoftVersion(true), string.Empty, string.Empty, accountId, token, uniqueId, isFirst,  AirCommon.GetMacAddress(), WebHelper.Shares.UrlEncode(deviceName), deviceId, advId, option);

                ExecuteResult webResult = WebHelper.Shares.GetString(url, 30, true, "", 1, true, "", true,false,androidUid,false,"",0,true);
                if (webResult.NoError)
                {
                    blnResult = JSonHelper.IsStatSuccess(webResult);
                }
                // Logs the UrlPCStat format string, not the filled URL, together with the result.
                Log.Debug("ActionULog, Url: {0} Result: {1}", AirSetting.UrlPCStat, blnResult);
            }
            catch(Exception ex)
            {
               Log.Warning(ex, "AirData_SendPCLoginStat Crash");
               blnResult = true;
            }

            return blnResult;
        }
        #endregion

        #region 设备连接统计
        public bool SendLinkDeviceStat(object objPara)
        {
            // Same convention as the other direct senders: only a reply that arrives and fails the
            // status check returns false.
            var blnResult = true;

            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                var strPara = objPara as string[];
                // Requires exactly 18 strings. Element 0 is not read, and positions 1 to 17 map to
                // the fields below in order.
                if (strPara == null || strPara.Length != 18)
                {
                    Log.Warning("AirData_SendLinkDeviceStat, Data Error");
                    blnResult = true;
                    return blnResult;
                }

                var strEvent = strPara[1];
                var strType = strPara[2];
                var strModel = strPara[3];
                var strBand = strPara[4];
                var strAccount = strPara[5];
                var strLinkIP = strPara[6];
                var strLinkType = strPara[7];
                var strLinkID = strPara[8];
                var strToken = strPara[9];
                var strAdvID = strPara[10];
                var strUniqueID = strPara[11];
                // Any non-empty value at index 12 marks a first connection: null or "" gives "0",
                // and anything else, even "0", gives "1".
                var intIsFirst = string.IsNullOrEmpty(strPara[12]) ? "0" : "1";
                var strLinkStat = strPara[13];
                var strFailType = strPara[14];
                var strFailDesc = strPara[15];
                var strLineStatus = strPara[16];
                var strPhoneName = strPara[17];

                string postContent = string.Empty;

                // device_id is filled from strLinkIP, and the link ID is sent only as phone_model
                // below.
                var para = new JObject
                {
                    {"account_id", strAccount},
                    {"device_id", strLinkIP},
                    {"ip", Common.GetIPAddress()},
                    {"language", "cn"},
                    {"os_version", Common.GetOSVersion()},
                    {"soft_version", Common.GetSoftVersion(true)},
                    {"push_id", string.Empty},
                    {"channel_id", string.Empty},
                    {"link_type", strLinkType},
                    {"event", strEvent},
                    {"type", strType},
                    {"model", strModel},
                    {"brand", strBand},
                    {"device_type", AirHelper.Biz_Device_Type},
                    {"device_guid", AirSocket.Shares.UniqueID},
                    {"token", strToken},
                    {"adv_id", strAdvID},
                    {"unique_id", strUniqueID},
                    {"first", intIsFirst},
                    {"link_state", strLinkStat},
                    {"fail_type", strFailType},
                    {"fail_desc", strFailDesc},
                    {"line_status", strLineStatus},
                    {"device_name", strPhoneName}
                };
                // phone_model is added only when strEvent.Compare("1") is false.
                if (!strEvent.Compare("1"))
                {
                    para.Add("phone_model", strLinkID);
                }
                // Encrypted with the business key and POSTed as text; the reply is decrypted with
                // the same key before the status check.
                postContent = AirHelper.GetEncryptString(para.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
                var strLogUrl = string.Format(AirSetting.UrlLinkDeviceStat);
                ExecuteResult webResult = WebHelper.Shares.PostDataForTextHtml(strLogUrl, postContent, timeout: 20);
                if (webResult.NoError)
                {
                    // A failed request leaves blnResult true.
                    blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(webResult.ToString(), AirCommon.Get_Business_Key));
                }
                
            }
            catch(Exception ex)
            {
               Log.Warning(ex, "AirData DoWork Crash");
               blnResult = true;
            }

            return blnResult;
        }
        #endregion

        #region 统计查询记录

        /// <summary>
        /// 统计查询记录
        /// </summary>
        /// <param name="objPara"></param>
        /// <returns></returns>
        public bool SendErrorStat(object objPara)
        {
            var blnResult = true;

            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                var strPara = objPara as string[];
                // Indexes 1 and 4 are not read. The rest map to keys that differ from their local
                // names, e.g. model_type from index 5, type from index 0 and device_type from
                // index 9, so callers must keep this order.
                if (strPara == null || strPara.Length < 10)
                {
                    Log.Warning("AirData_SendErrorStat, Data Error");
                    blnResult = true;
                    return blnResult;
                }

                var strSoftVersion = strPara[0];
                var strAccount = strPara[2];
                var strUniqueID = strPara[3];
                var strBand = strPara[5];
                var strStageErr = strPara[6];
                var strStageUseDuration = strPara[7];
                var strModel = strPara[8];
                var strLanguage = strPara[9];
                var strMac = strPara[10];

                var ps = Common.GetSoftVersion(true);

                JObject para = new JObject
                {
                    {"model_type", strBand},
                    {"account_id", strAccount},
                    {"type", strSoftVersion},
                    {"ip", Common.GetIPAddress()},
                    {"stage_err", strStageErr},
                    {"stage_use_duration", strStageUseDuration},
                    {"model", strModel},
                    {"device_type", strLanguage},
                    {"device_id", strUniqueID},
                    {"channel_id", Common.GetChannelID()},
                    {"dst_domain", string.Empty},
                    {"os_version", Common.GetOSVersion()},
                    {"soft_version", ps},
                    {"event_time", DateTimeHelper.CurrentUnixSeconds},
                    {"device_guid", AirSocket.Shares.UniqueID}
                };

                var para2 = para.ToString(Newtonsoft.Json.Formatting.None);
                var postContent = AirHelper.GetEncryptString(para2, null);
                // Encrypted with a null key and substituted into UrlErrorCollection; strMac is
                // handed to GetString along with fixed options.
                var url = string.Format(AirSetting.UrlErrorCollection, postContent);

                var webResult = WebHelper.Shares.GetString(url,
                                                    30, true, "", 1,
                                                    true, "", true, false,
                                                    strMac, false,
                                                    "", 0, true).ToString();
                // An empty reply leaves blnResult true. A non-empty one is decrypted with the null
                // key and then checked.
                if (!string.IsNullOrEmpty(webResult))
                {
                    //解包结果
                    webResult = AirHelper.GetDecryptString(webResult, null);
                    blnResult = JSonHelper.IsStatSuccess(webResult);
                }
                Log.Debug("SendErrorStat, {0}, {1}", para2, blnResult);

            }
            catch(Exception ex)
            {
                Log.Warning(ex, "SendErrorStat Crash");
                blnResult = true;
            }

            return blnResult;
        }
        #endregion

        #region 发送升级日志统计
        /// <summary>
        /// 发送升级日志统计
        /// </summary>
        /// <param name="stepCode"></param>
        /// <param name="user"></param>
        /// <param name="strErrDesc"></param>
        /// <param name="softVersion"></param>
        public void SendUpdateStat(int stepCode, AirUser user, string strErrDesc, string softVersion="")
        {
            // Routes update steps through SendDeviceOpStat with blnIsUpdate true, so they run on a
            // ThreadManager thread instead of the retrying queue. There is no device, and the
            // result flag is false.
            SendDeviceOpStat(AirDeviceOpStatEnum.SoftUpdate, false, stepCode, user, null, strErrDesc, false, true, softVersion);
        }
        #endregion

        #region 投屏模块统计
        /// <summary>
        /// 设备操作统计--镜像，文件传输
        /// </summary>
        /// <param name="deviceOpStat"></param>
        /// <param name="blnResult"></param>
        /// <param name="stepCode"></param>
        /// <param name="user"></param>
        /// <param name="dev"></param>
        /// <param name="strErrDesc"></param>
        /// <param name="blnIsRemote"></param>
        /// <param name="blnIsUpdate"></param>
        /// <param name="softVersion"></param>
        /// <param name="spend_time"></param>
        public void SendDeviceOpStat(AirDeviceOpStatEnum deviceOpStat, bool blnResult, int stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote, bool blnIsUpdate = false, string softVersion="",string spend_time="0")
        {
            // The flags become "1"/"0" strings because the whole record travels as a string[] to
            // the object overload.
            var strResult = blnResult ? "1" : "0";
            var strRemoteFlag = blnIsRemote ? "1" : "0";

            var strDeviceID = string.Empty;
            var strModel = string.Empty;
            var strAppVersion = string.Empty;
            var strSDKApiLevel = string.Empty;
            var strRootState = string.Empty;
            // Without a device the record keeps these empty strings; without a user the account ID
            // is "0".
            var strIsGP = "0";
            var strBand = string.Empty;
            var strLinkType = string.Empty;

            var strAccountId = "0";
            var strAccount = string.Empty;
            var strTime = DateTimeHelper.CurrentUnixSeconds.ToString();

            if (dev != null)
            {
                strDeviceID = dev.DeviceID;
                strModel = dev.Model;
                strAppVersion = dev.AppVersion;
                strSDKApiLevel = dev.SDKApiLevel;
                // RootState is converted with To<int>() and sent as its number text.
                strRootState = dev.RootState.To<int>().ToString();
                strIsGP = "0";
                strBand = dev.Manufacturer;
                strLinkType = dev.LinkStatText;
            }

            if (user != null)
            {
                strAccountId = user.AccountId;
                strAccount = user.Account;
            }

             // Positions must match the reads in SendDeviceOpStat(object): 0 op type, 1 result, 2
             // account ID, 3 model, 4 device ID, 5 account, 6 step code, 7 error text, 8 remote
             // flag, 9 API level, 10 app version, 11 root state, 12 strIsGP, 13 soft version, 14
             // brand, 15 spend time, 16 link type, 17 Unix seconds taken when this method ran.
             var paras = new string[] { ((int)deviceOpStat).ToString(), strResult, strAccountId, strModel, strDeviceID, strAccount, stepCode.ToString(), strErrDesc, strRemoteFlag, strSDKApiLevel, strAppVersion, strRootState, strIsGP, softVersion,strBand,spend_time,strLinkType,strTime };
                 if (blnIsUpdate)
                 {
                    // The update path starts a one-off thread that calls the object overload
                    // directly. Its bool result is discarded, so there is no retry and no wait for
                    // the network.
                    ThreadManager.Shares.Start("SendDeviceOpStat", () => SendDeviceOpStat(paras));
                }
                else
                {

                // Other operations go through AddTask, so they wait for the network and are
                // retried when the upload returns false.
                AddTask(this.SendDeviceOpStat, paras);
                }
        }

        public bool SendDeviceOpStat(object objPara)
        {
            var blnResult = true;

            try
            {
                if(objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                var strPara = objPara as string[];
                // Any array of at least 13 strings passes this check. Positions 13 to 16 are read
                // only when present and otherwise keep the defaults set just below.
                if(strPara == null || strPara.Length < 13)
                {
                    Log.Warning("AirData_SendDeviceOpStat, Data Error");
                    blnResult = true;
                    return blnResult;
                }
                var deviceOpStat = strPara[0];
                var strResult = strPara[1];
                var strAccountId = strPara[2];
                var strModel = strPara[3];
                var strDeviceID = strPara[4];
                var strAccount = strPara[5];
                var strStateCode = strPara[6];
                var strErrorDesc = strPara[7];
                var strRemoteFlag = strPara[8];
                var strSDKApiLevel = strPara[9];
                var strAppVersion = strPara[10];
                var strRootFlag = strPara[11];
                var strIsGooglePlay = strPara[12];

                var strAppVersionParas = string.Empty;
                var strBand = string.Empty;
                var spend_time = "0";
                var link_type = string.Empty;
                if(strPara.Length>13){
                   strAppVersionParas = strPara[13];
                }
                if(strPara.Length>14){
                   strBand = strPara[14];
                }
                if(strPara.Length>15){
                  spend_time = strPara[15];
                }
                if(strPara.Length > 16){
                  link_type = strPara[16];

                }
                var strStepTimes = strPara[17];

                // An empty soft version, such as the default softVersion "" from the builder, is
                // replaced by this program's own version.
                if (string.IsNullOrEmpty(strAppVersionParas))
                {
                    strAppVersionParas = Common.GetSoftVersion(true);
                }

                double  SpendTimeLong = 0;
                // spend_time is sent as a number: "12.5" becomes 12.5, and text that does not
                // parse becomes 0.
                double.TryParse(spend_time, out SpendTimeLong);

                // The keys use generic names: the op type goes in temp_region, the result flag in
                // from_domain, the remote flag in dst_domain, the spend time in temp_state, and
                // the step time, parsed to long, in event_time.
                var para = new JObject
                {
                    {"account", strAccount},
                    {"account_id", strAccountId},
                    {"temp_region", deviceOpStat},
                    {"from_domain", strResult},
                    {"ip", Common.GetIPAddress()},
                    {"stage_code", strStateCode},
                    {"temp_mirrorclient_errcode", strErrorDesc},
                    {"dst_domain", strRemoteFlag},
                    {"os_version", Common.GetOSVersion()},
                    {"soft_version", strAppVersionParas},
                    {"mac_address", AirCommon.GetMacAddress()},
                    {"device_type", AirHelper.Biz_Device_Type},
                    {"model_type", strModel},
                    {"device_id", strDeviceID},
                    {"temp_apiLevel", strSDKApiLevel},
                    {"temp_version", strAppVersion},
                    {"temp_paras", string.Empty},
                    {"event_time", long.Parse(strStepTimes)},
                    {"temp_root", strRootFlag},
                    {"temp_google_play", strIsGooglePlay},
                    {"temp_brand", strBand},
                    {"temp_state", SpendTimeLong},
                    {"temp_link_type", link_type},
                };

                var para2 = AirHelper.GetEncryptString(para.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
                var strLogUrl = string.Empty;
                // The op type code picks the endpoint: "1" uses UrlAirMirrorUseLog and "2" uses
                // UrlUpgradeLog.
                if (deviceOpStat.Compare("1"))
                {
                    strLogUrl = AirSetting.UrlAirMirrorUseLog;
                }
                else if (deviceOpStat.Compare("2"))
                {
                    strLogUrl = AirSetting.UrlUpgradeLog;
                }

                strLogUrl = string.Format(strLogUrl, para2);

                ExecuteResult webResult = WebHelper.Shares.GetString(strLogUrl);
                if (webResult.NoError)
                {
                    // The reply is decrypted with the business key. A failed request or an
                    // exception leaves true, so only an unsuccessful status causes a retry when
                    // the record was queued.
                    blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(webResult.ToString(), AirCommon.Get_Business_Key));
                }

            }
            catch(Exception ex)
            {
               Log.Warning(ex, "SendDeviceOpStat Crash");
               blnResult = true;
            }

            return blnResult;
        }

        #endregion


        #region 日志上报
        public void SendPCLogStat(string strContent, string strAccountID, string strDeviceID, AirModelKey model, AirLogLevel level, string strFunctionName, long lngEventTime)
        {

            // Seven values in this order. The handler checks for exactly seven, unboxes model and
            // level as int, and unboxes the event time as long.
            object[] objPara = new object[] { strContent, strAccountID, strDeviceID, model, level, strFunctionName, lngEventTime };

            // The method group resolves to the private object-taking SendPCLogStat overload, which
            // becomes the queued handler.
            AddTask(this.SendPCLogStat, objPara);
        }

        private bool SendPCLogStat(object objPara)
        {
            var blnResult = true;

            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                object[] objValues = objPara as object[];
                if (objValues == null || objValues.Length != 7)
                {
                    Log.Warning("AirData_SendPCLogStat, Data Error");
                    blnResult = true;
                    return blnResult;
                }
                var strStatContent = objValues[0].ToString();
                var strAccountID = objValues[1].ToString();
                var strDeviceID = objValues[2].ToString();
                // The (int) unboxing of the boxed AirModelKey and AirLogLevel values works only
                // when their underlying type is int. Otherwise it throws, and the catch drops the
                // item by returning true.
                var strModelType = (int)objValues[3];
                var intLogLever = (int)objValues[4];
                var strFunctionName = objValues[5].ToString();
                var lngEventTime = (long)objValues[6];

                // 0 means now. A caller passing 0 gets DateTimeHelper.CurrentUnixSeconds at send
                // time, which can be later than when the event was queued if the network was down
                // or retries ran.
                if (lngEventTime == 0)
                {
                    lngEventTime = DateTimeHelper.CurrentUnixSeconds;
                }

                // event_count carries the model key number, and device_type is fixed to
                // AirDeviceType.Mac.
                JsonObject jsonEvent = new JsonObject
                {
                    {"account_id", strAccountID},
                    {"device_id", strDeviceID},
                    {"os_version", Common.GetOSVersion()},
                    {"soft_version", Common.GetSoftVersion(true)},
                    {"stat_content", strStatContent},
                    {"event_count", strModelType},
                    {"device_type", (int)AirDeviceType.Mac},
                    {"device_guid", AirSocket.Shares.UniqueID},
                    {"event_time", lngEventTime},
                    {"log_lever", intLogLever},
                    {"function_name", strFunctionName}
                };

                // Sent as a one-element JSON array, encrypted with a null key and POSTed as text
                // with a 20 s timeout.
                JsonArray jsonEvents = new JsonArray();
                jsonEvents.Add(jsonEvent);

                string strPostContent = AirHelper.GetEncryptString(JsonParser.SaveString(jsonEvents), null);
                string strlogUrl = AirSetting.UrlLog;
                ExecuteResult webResult = WebHelper.Shares.PostDataForTextHtml(strlogUrl, strPostContent, timeout: 20);
                if (webResult.IsOk)
                {
                    blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(webResult.ToString(), null));
                    // After a successful upload, the network logger's cache file in the document
                    // folder is deleted.
                    if (blnResult)
                    {
                        ObjectExtension.DeleteFile(System.IO.Path.Combine(Folder.DocumentFolder,
                                                                          AirNetworkLoggerManager.strCacheFile));
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "AirData DoWork Crash");
                blnResult = true;
            }

            return blnResult;
        }
        #endregion
    }
}
