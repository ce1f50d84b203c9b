/*
 * Collects usage, error, login, device and push statistics and reports them to remote servers,
 * mostly as encrypted JSON placed in a URL or posted as a body. Most public Send methods pack
 * their arguments into an array and call AddTask, which queues an AirDataCollectorCommonTask and
 * starts a background worker when none is alive. ThreadSendCommonData drains that queue, calling
 * each handler with its array and requeuing it when the handler returns false, up to MAX_RETYR
 * retries; most handlers return true on malformed input or exceptions, so such tasks end instead
 * of retrying. Push events take a second path: records are stored in the shared ActionCollectDB,
 * and a separate thread sends them in batches of up to 100 once more than PUSH_STAT_SEND_COUNT
 * rows wait.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Data;
using SeldeVia;
using System.Web.Services;
using Newtonsoft.Json.Linq;
using System.IO;

namespace GarroVik
{
	//Data collect and update server.
	public class AirDataCollector
	{
		/// <summary>
		/// Private so that instances come only from ShareInstance.
		/// </summary>
		private AirDataCollector()
		{

		}

		/// <summary>
		/// Null until the first ShareInstance read creates it.
		/// </summary>
		private static AirDataCollector mInstance = null;

		/// <summary>
		/// Guards creation of mInstance in ShareInstance.
		/// </summary>
		private static readonly object mInstanceLocker = new object();

		/// <summary>
		/// Same object as ShareInstance under a shorter name.
		/// </summary>
		public static AirDataCollector Shares => ShareInstance;
		/// <summary>
		/// Creates the instance under mInstanceLocker on first use; if the constructor throws, the
		/// error is logged and null is returned, so a later read tries to create it again.
		/// </summary>
		public static AirDataCollector ShareInstance
		{
			get
			{
				if (mInstance == null)
				{
					lock (mInstanceLocker)
					{
						try
						{
							mInstance = new AirDataCollector();
						}
						catch (Exception ex)
						{
							Log.Warning(ex, "AirSocket.ShareInstance()");
						}
					}
				}
				return mInstance;
			}
		}

		/// <summary>
		/// Pending handler calls in first-in, first-out order; the queue object itself is the lock
		/// for every enqueue and dequeue and for reading or replacing _dataCollectorThd.
		/// </summary>
		private Queue<AirDataCollectorCommonTask> mTasks = new Queue<AirDataCollectorCommonTask>();

		/// <summary>
		/// Caps the retries per queued task in ThreadSendCommonData; the same value 10 also serves
		/// as an array index and a minimum array length in several handlers below.
		/// </summary>
		private const int MAX_RETYR = 10;
		/// <summary>
		/// A batch push send starts once more than 20 records are stored; the value is also passed
		/// as the third argument of PostDataForTextHtml.
		/// </summary>
		private const int PUSH_STAT_SEND_COUNT = 20;
		/// <summary>
		/// Sent as the os field of the start-up report.
		/// </summary>
		private const string _cntPCType = "mac";

		/// <summary>
		/// The single queue worker; AddTask replaces it when it is not alive, and the worker sets
		/// it to null itself when it finds the queue empty.
		/// </summary>
		private Thread _dataCollectorThd;

		//发送远程反馈给应用服务器
		public void SendRemoteResponse(string accountId, string fileKey)
        {
            // Queues the call instead of sending at once; the worker repeats it while
            // SendRemoteResponse(object) returns false.
            AddTask(SendRemoteResponse, new string[] { accountId, fileKey });
        }

		/// <summary>
		/// Queue handler for SendRemoteResponse; returning true ends the task, so missing or
		/// malformed parameters count as done rather than being retried. Example: accountId "42"
		/// and fileKey "abc" give {"type":1,"account_id":"42","is_biz":true,"key":"abc"}, which is
		/// encrypted with the business key and formatted into UrlRemoteResponse.
		/// </summary>
		private bool SendRemoteResponse(object objPara)
        {
			var blnResult = false;
            if (objPara == null)
            {
                blnResult = true;
                return blnResult;
            }

            const int ciParaCount = 2;
            var paras = objPara as string[];
            // as string[] yields null for any other argument type, which lands in this same error
            // branch.
            if ((paras == null) || (paras.Length != ciParaCount))
            {
                Log.Information("SendRemoteResponse -> paras error!");
                blnResult = true;
                return blnResult;
            }

            var accountId = paras[0];
            var fileKey = paras[1];

            const int ciType = 1;
            JObject dictSourceInfo = new JObject();

            dictSourceInfo.Add("type", ciType);
            dictSourceInfo.Add("account_id", accountId);
            dictSourceInfo.Add("is_biz", true);
            dictSourceInfo.Add("key", fileKey);

            string strData = AirHelper.GetEncryptString(dictSourceInfo.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
            string strUrl = string.Format(AirSetting.UrlRemoteResponse, strData);

            // A request error leaves blnResult false, so the worker requeues the task.
            ExecuteResult er = WebHelper.ShareInstance.GetString(strUrl);
            if (er.NoError)
            {
                string result = AirHelper.GetDecryptString(er.ToString(), AirCommon.Get_Business_Key);
				if (result.IsNotEmpty())
				{
					JsonObject jsonObj = JsonParser.ParseString(result);
					if (jsonObj != null)
					{
						// Only a decrypted reply whose code is 1 counts as delivered; an empty
						// reply, unparseable JSON or any other code returns false and causes a
						// retry.
						blnResult = jsonObj.GetInt("code") == 1;
					}
				}
            }

            Log.Information("SendRemoteResponse->{0},result={1}", fileKey, blnResult);
            return blnResult;
        }

        #region 推送流量统计
		/// <summary>
		/// Queues a click report; the four strings reach the handler in this order.
		/// </summary>
		public void SendPushClickStat(string strPushID, string strAccountID, string strDeviceID, string strType)
        {
            AddTask(SendPushClickStat, new string[] { strPushID, strAccountID, strDeviceID, strType });
        }

		/// <summary>
		/// Starts from true, so only a reply that arrives with IsOk and then fails IsStatSuccess
		/// returns false and leads to a retry; a failed request, bad parameters or an exception all
		/// end the task.
		/// </summary>
		private bool SendPushClickStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }

                const int ciParaCount = 4;
                var paras = objPara as string[];
                if ((paras == null) || (paras.Length != ciParaCount))
                {
                    Log.Information("SendPushClickStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }

                var strPushID = paras[0];
                var strAccountID = paras[1];
                var strDeviceID = paras[2];
                var strType = paras[3];

                JsonObject dicServerInfo = new JsonObject();
                dicServerInfo.Add("account_id", strAccountID);
                dicServerInfo.Add("device_id", strDeviceID);
                dicServerInfo.Add("os_version", Common.GetOSVersion());
                dicServerInfo.Add("app_version", Common.GetSoftVersion());
                dicServerInfo.Add("type", strType);
                dicServerInfo.Add("push_id", strPushID);
                // device_type is sent as the enum's integer, in string form.
                dicServerInfo.Add("device_type", ((int)AirDeviceType.Mac).ToString());
                dicServerInfo.Add("unique_id", AirCommon.GetMacAddress());
                dicServerInfo.Add("channel", Common.GetChannelID());

                var params0 = JsonParser.SaveString(dicServerInfo);
                // Uses the GetEncryptString overload without a key argument, and the reply below
                // is decrypted with the matching overload.
                var encryptedParams = AirHelper.GetEncryptString(params0);
                var strUrl = string.Format(AirSetting.UrlPushCollect, encryptedParams);

                // This request carries the current session token, the send timeout and the token
                // mode type.
                var er = WebHelper.ShareInstance.GetString(strUrl, AirSocket.ShareInstance.SessionToken, (int)SocketTimeOut.Send, AirSetting.TokenInfo.Mode_Type);
                if (er.IsOk)
                {
                    blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(er.ToString()));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendPCStat");
                blnResult = true;
            }

            return blnResult;
        }

		/// <summary>
		/// Sends already built push records as one JSON array, encrypted and then upper-cased, to
		/// UrlPushStat. Returns true only when the decrypted reply has a code equal to
		/// SendPushStatState.SUCCESS; any other outcome, including an exception, returns false, so
		/// BatchSendPushStat keeps the rows for a later batch. An empty list still sends an empty
		/// array.
		/// </summary>
		public bool SendPushStat(List<JsonObject> lstStatItems)
        {
            try
            {
                var dictMainInfo = new JsonArray();
                foreach (var item in lstStatItems)
                {
                    dictMainInfo.Add(item);
                }
                
                string params0 = JsonParser.SaveString(dictMainInfo);
                // ToUpper is applied to the encrypted text, after encryption.
                params0 = AirHelper.GetEncryptString(params0).ToUpper();
                var er = WebHelper.ShareInstance.PostDataForTextHtml(AirSetting.UrlPushStat, params0, PUSH_STAT_SEND_COUNT, false);

                if (er.IsOk)
                {
                    string result = er.ToString();
                    if (!result.IsEmpty())
					{
						result = AirHelper.GetDecryptString(result);
						JsonObject jsonObj = JsonParser.ParseString(result);
						if (jsonObj != null)
						{
							// When code is present but is not a JsonNumber, the as cast gives null
							// and reading Value throws; the catch below turns that into false.
							if (jsonObj.ContainsKey("code") && (int)(jsonObj["code"] as JsonNumber).Value == (int)SendPushStatState.SUCCESS)
							{
								return true;
							}
						}
					}
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.SendPushStat");
            }
            return false;
        }
        #endregion

        #region 推送统计
        //sendMsg to phone push
		public JsonObject AddReceiveMsgPushStat(JsonObject dictPush, JsonObject dictMsg, AirPushState pushState, string strErrorInfo, int intPackageLength)
        {
			var result = new JsonObject();
            try
            {
                if (dictPush.ContainsKey("msg") == false)
                {
                    return null;
                }

                // && binds tighter than ||, so EnableSendPushStat records every state,
                // EnableSendSuccesPushStat only DecryptSuccess or RecvSuceess, and
                // EnableSendFailPushStat only DecryptFail. Example: with only the fail flag set, a
                // DecryptSuccess event adds nothing and the empty object is returned.
                if (AirConfig.ShareInstance.EnableSendPushStat ||
				    AirConfig.ShareInstance.EnableSendSuccesPushStat && (pushState == AirPushState.DecryptSuccess || pushState == AirPushState.RecvSuceess) ||
				    AirConfig.ShareInstance.EnableSendFailPushStat && pushState == AirPushState.DecryptFail)
				{
					var strEtype = dictMsg.ContainsKey("etype") ? dictMsg["etype"].ToString() : "";
					var intEtype = 0;
					// A missing or non-numeric etype leaves intEtype at 0; for example, etype "7"
					// gives 7 and "x" gives 0.
					int.TryParse(strEtype, out intEtype);

                    result.Add("key", AirSocket.ShareInstance.GetAcctKey());
					result.Add("device_id", AirSocket.ShareInstance.DeviceID);
					// User?. yields a null account_id when no user is set.
					result.Add("account_id", AirSocket.ShareInstance.User?.AccountId);
                    result.Add("event_type", (int)pushState);
                    result.Add("network", (int)NetworkTypeEnum.None);
                    result.Add("app_ver", Common.GetSoftVersion());
                    result.Add("package_size", intPackageLength);
                    result.Add("err_code", 0);
                    result.Add("err_info", strErrorInfo);
                    result.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                    result.Add("wifi_ssid", "");
                    result.Add("from", dictMsg.ContainsKey("deviceid") ? dictMsg["deviceid"].ToString() : "");
                    result.Add("from_type", "phone");
					result.Add("to", AirSocket.ShareInstance.DeviceID);
                    result.Add("to_type", AirDeviceType.Mac.ToString().ToLower());
                    // A present mid must be a JsonNumber; any other value makes the cast throw,
                    // which the catch logs.
                    result.Add("mid", dictPush.ContainsKey("mid") ? (long)(dictPush["mid"] as JsonNumber).Value : 0);
                    result.Add("pub_key", dictMsg.ContainsKey("pkey") ? dictMsg["pkey"].ToString() : "");
                    result.Add("bid", dictMsg.ContainsKey("bid") ? dictMsg["bid"].ToString() : "");
                    result.Add("etype", intEtype);
                    result.Add("ptype", dictMsg.ContainsKey("ptype") ? dictMsg["ptype"].ToString() : "");
                    var params0 = JsonParser.SaveString(result);
                    // Stored as serialized text; the actual send happens later in
                    // BatchSendPushStat.
                    AddToStatDB(params0);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.AddReceiveMsgPushStat");
            }
            return result;
        }

        //sendMsg to pc push.
		public JObject AddSendMsgPushStat(JObject dictMsg, JObject dictBody, AirPushState pushState, string strErrorInfo, int intErrorCode, string strToDeviceID)
        {
            JObject dictResult = new JObject();
            try
            {
                // Same precedence as the receive path: EnableSendPushStat records any state, the
                // success flag SendSuccess, the fail flag SendFailed and the pre-send flag
                // PreSend.
                if (AirConfig.ShareInstance.EnableSendPushStat || 
					AirConfig.ShareInstance.EnableSendSuccesPushStat && pushState == AirPushState.SendSuccess || 
                    AirConfig.ShareInstance.EnableSendFailPushStat && pushState == AirPushState.SendFailed ||
                    AirConfig.ShareInstance.EnablePreSendSuccesPushStat && pushState == AirPushState.PreSend)
				{
					var strEtype = "";
					// jt is reused for every lookup below; a missing key leaves it null, and
					// jt?.ToString() ?? "" turns that into an empty string, so TryParse yields 0.
					dictMsg.TryGetValue("etype", out JToken jt);
					strEtype = jt?.ToString() ?? "";
					var intEtype = 0;
					int.TryParse(strEtype, out intEtype);

					dictResult.Add("key", AirSocket.ShareInstance.GetAcctKey());
					dictResult.Add("device_id", AirSocket.ShareInstance.DeviceID);
					dictResult.Add("account_id", AirSocket.ShareInstance.User?.AccountId);
					dictResult.Add("event_type", (int)pushState);
					dictResult.Add("network", (int)NetworkTypeEnum.None);
					dictResult.Add("app_ver", Common.GetSoftVersion());
					// package_size is the length of dictMsg's text as JObject.ToString() renders
					// it, which is indented, so it is longer than the compact form.
					dictResult.Add("package_size", dictMsg.ToString().Length);
					dictResult.Add("err_code", intErrorCode);
					dictResult.Add("err_info", strErrorInfo);
					dictResult.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
					dictResult.Add("wifi_ssid", "");
					dictResult.Add("from", AirSocket.ShareInstance.DeviceID);
					dictResult.Add("from_type", "pc");
					dictResult.Add("to", strToDeviceID);
					dictResult.Add("to_type", "phone");
					// mid is always 0 on the send side.
					dictResult.Add("mid", 0);

					// pub_key comes from dictBody, while bid and ptype come from dictMsg.
					dictBody.TryGetValue("pub_key", out jt);
					dictResult.Add("pub_key", jt);

					dictMsg.TryGetValue("bid", out jt);
					dictResult.Add("bid", jt);
					dictResult.Add("etype", intEtype);

					dictMsg.TryGetValue("ptype", out jt);
					dictResult.Add("ptype", jt);


					// JObject.ToString() stores the record as indented JSON, unlike the receive
					// path, which uses JsonParser.SaveString.
					string params0 = dictResult.ToString();
					AddToStatDB(params0);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.AddSendMsgPushStat");
            }
            return dictResult;
        }

		/// <summary>
		/// Persists one record and starts a background batch send when more than
		/// PUSH_STAT_SEND_COUNT rows wait. Example: after the 21st row GetCount() returns 21 &gt;
		/// 20, so StartPushStatThread(false) runs; after the 20th it does not. Errors are logged
		/// and not thrown, so the callers that build records are unaffected.
		/// </summary>
		private void AddToStatDB(string strJson)
		{
			try
			{
				mPushStatDB.AddRow(strJson);

				//启动发送线程
				if (mPushStatDB.GetCount() > PUSH_STAT_SEND_COUNT)
				{
					StartPushStatThread(false);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirDataCollector.AddToStatDB");
			}
		}

		/// <summary>
		/// Thread running BatchSendPushStat; it is replaced only when the previous one is no longer
		/// alive.
		/// </summary>
		private Thread mPushStaThread = null;

		/// <summary>
		/// Counter appended to worker thread names; only AddTask increments it.
		/// </summary>
		int _thdIdx = 0;

		/// <summary>
		/// Starts at most one batch sender at a time: while the current thread is still alive the
		/// call returns without effect. blnMustSend true sends whatever is stored, even below the
		/// threshold.
		/// </summary>
		public void StartPushStatThread(bool blnMustSend)
		{
			try
			{
				if (mPushStaThread.IsALiveExt())
				{
					return;
				}
				mPushStaThread = new Thread(BatchSendPushStat)
				{
					Name = "AirDataCollector.StartPushStatThread." + _thdIdx.ToString(),
					IsBackground = true
				};
				// The flag is boxed here and read back in BatchSendPushStat through bool.Parse of
				// its text.
				mPushStaThread.Start(blnMustSend);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirDataCollector.StartPushStatThread");
			}
		}

		/// <summary>
		/// Serializes batch sends, so concurrent BatchSendPushStat runs do not read and delete the
		/// same rows together.
		/// </summary>
		private object mAddLocker = new object();
		/// <summary>
		/// Shared store of pending push records, written by AddToStatDB and drained by
		/// BatchSendPushStat.
		/// </summary>
		ActionCollectDB mPushStatDB = ActionCollectDB.ShareInstance;

		/// <summary>
		/// Reads the stored rows, parses up to 100 into JSON, sends them in one SendPushStat call
		/// and deletes only those rows on success. On failure nothing is deleted, so the same rows
		/// go out again on a later trigger.
		/// </summary>
		void BatchSendPushStat(object objIsSend)
		{
			// A null argument counts as false; ToString of a boxed true gives "True", which
			// bool.Parse accepts.
			bool blnMustSend = objIsSend != null && bool.Parse(objIsSend.ToString());
			lock (mAddLocker)
			{
				try
				{
                    // The count is checked again under the lock, because an earlier batch may have
                    // removed rows since this thread was started.
                    if (blnMustSend || mPushStatDB.GetCount() > PUSH_STAT_SEND_COUNT)
                    {
                        List<JsonObject> lstStatItems = new List<JsonObject>();
                        var rows = mPushStatDB.GetAllRow();
                        List<DataRow> lstRowSend = new List<DataRow>();
                        foreach (var row in rows)
                        {
                            // Checked before adding, so a batch holds at most 100 records and the
                            // rest wait for the next run.
                            if (lstStatItems.Count == 100)
                            {
                                break;
                            }
                            var jsonObj = JsonParser.ParseString(row["Json"].ToString());
                            // Rows whose text does not parse are skipped and not deleted, so they
                            // remain in the store.
                            if (jsonObj != null)
                            {
                                lstStatItems.Add(jsonObj);
                                lstRowSend.Add(row);
                            }
                        }

                        if (this.SendPushStat(lstStatItems))
                        {
                            // Removes only the rows that went into this batch.
                            mPushStatDB.DeleteRow(lstRowSend.ToArray());
                        }
                    }
				}
				catch (ThreadAbortException)
				{
					//TreadAbortException do not catch .NET will auto raise it again.
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "AirDataCollector.BatchSendPushStat");
				}
			}
		}
		#endregion

		#region PC开关机

		/// <summary>
		/// Queue-handler form of the start-up report. Expects an object[] of exactly three entries:
		/// a boxed long start time, a boxed long duration and a boot type. A wrong count returns
		/// true, which ends the task.
		/// </summary>
		public bool SendPCStartUpStat(object objInfo)
        {
            long startUpTime = 0;
			long usingDuration = 0;
            string bootType = string.Empty;

            try
            {
				var objInfoArray = objInfo as object[];
                if (objInfoArray == null || objInfoArray.Length != 3)
                {
                    Log.Information("SendPCStartUpStat -> para count error");
                    return true;
                }
    			// The unboxing casts need boxed long values; a boxed int throws
    			// InvalidCastException, which is logged, and the call then proceeds with the
    			// defaults 0, 0 and an empty string.
    			startUpTime = (long)objInfoArray[0];
    			usingDuration = (long)objInfoArray[1];
    			bootType = objInfoArray[2].ToString();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SendPCStartUpStat_object");
            }

			return SendPCStartUpStat(startUpTime, usingDuration, bootType);
        }

		/// <summary>
		/// Posts one compact JSON object of the form {"list":[{...}]} to UrlBizNodeUse and returns
		/// whether the reply passes IsStatSuccess; an exception returns false, so a queued call is
		/// retried.
		/// </summary>
		public bool SendPCStartUpStat(long startUpTime, long usingDuration, string bootType)
        {
            try
            {
                DateTimeHelper.FromUnixEpoch((int)startUpTime);

                // "0" is sent when AirSocket reports Invalid(); otherwise the user's id is sent,
                // which is null if no user is set.
                string accountId = "0";
				if (AirSocket.ShareInstance.Invalid() == false)
				{
					accountId = AirSocket.ShareInstance.User?.AccountId;
				}
                var activeParam = new JObject
                {
                    { "device_type", AirHelper.Biz_Device_Type },
                    { "account_id", accountId },
                    { "unique_id", AirCommon.GetMacAddress() },
                    { "device_id", AirSocket.ShareInstance.DeviceID },
                    { "country", AirConfig.ShareInstance.CurrentUILanguage },
                    { "os", _cntPCType },
                    { "os_version", Common.GetOSVersion() },
                    { "app_version", "" },
                    { "network", 2 },
                    { "manu", "Apple" },
                    { "model", "" },
                    { "data_flow", 0 },
                    { "using_duration", usingDuration},
                    { "close_type", (int)AirDeviceCloseTypeEnum.ActiveClose }
                };

                // The single record is wrapped in a one-element array under the list key.
                var dictMainInfo = new JArray();
                dictMainInfo.Add(activeParam);
                var list = new JObject
                {
                    {"list", dictMainInfo}
                };

                // Sent without encryption, unlike most other reports in this class.
                var er = WebHelper.ShareInstance.PostStringForJson(AirSetting.UrlBizNodeUse, list.ToString(Newtonsoft.Json.Formatting.None));
                return JSonHelper.IsStatSuccess(er);
            }
            catch (Exception exc)
            {
				Log.Warning(exc, "AirDataCollector.SendPCStartUpStat");
            }

            return false;
        }
		#endregion

		#region 统计

		//async RS
		public void SendRemoteSupportUseLog(string q)
		{
			// q is later posted unchanged as the request body.
			AddTask(this.SendRemoteSupportUseLog, new string[] { q });
		}

        /// <summary>
        /// Posts the first array entry to UrlRSUseLog with RS_Mode_Type. This handler has no
        /// try/catch: an argument that is not a string[], or an empty array, throws, and the
        /// worker's inner catch then drops the task without a retry.
        /// </summary>
        private bool SendRemoteSupportUseLog(object objPara)
		{
			if (objPara == null)
			{
				return true;
			}
			var paras = (objPara as string[])[0];

            string url = AirRSUrls.UrlRSUseLog;
			var result = WebHelper.ShareInstance.PostStringForJson(url, paras, AirHelper.RS_Mode_Type);

			Log.Debug("postRemoteSupportUseLog->post = {0} result = {1}", paras, result);
			// An empty reply counts as failure and leads to a retry.
			return result.IsNotEmpty() && JSonHelper.IsStatSuccess(result);
		}

		public void SendStreamingLog(string q, bool isRemoteSupport)
		{
			// isRemoteSupport chooses between the two handlers, which differ only in their URL
			// template.
			if (isRemoteSupport)
			{
				AddTask(this.SendStreamingRSLog, new string[] { q });
				return;
			}
			AddTask(this.SendStreamingLog, new string[] { q });
		}

        private bool SendStreamingLog(object objPara)
        {
			if (objPara == null)
			{
				return true;
			}
			var paras = (objPara as string[])[0];

			// q is inserted into UrlStreamingLog as given, without encryption, and the reply is
			// read as plain JSON.
			var strUrl = string.Format(AirSetting.UrlStreamingLog, paras);
			ExecuteResult er = WebHelper.ShareInstance.GetString(strUrl);
			if (er.NoError)
			{
				var result = er.ToString();
				if (result.IsNotEmpty())
				{
					return JSonHelper.IsStatSuccess(result);
				}
			}
			// Request errors and empty replies return false, so the task is retried.
			return false;
		}

		private bool SendStreamingRSLog(object objPara)
		{
			if (objPara == null)
			{
				return true;
			}
			var paras = (objPara as string[])[0];

			var strUrl = string.Format(AirSetting.UrlStreamingRSLog, paras);
			ExecuteResult er = WebHelper.ShareInstance.GetString(strUrl);
			if (er.NoError)
			{
				var result = er.ToString();
				if (result.IsNotEmpty())
				{
					return JSonHelper.IsStatSuccess(result);
				}
			}
			return false;
		}

		#region 统计1演示
        /// <summary>
        /// Runs synchronously on the caller's thread; the argument must be a string, because the
        /// cast throws for other types and nothing here catches it. Its object-to-bool shape also
        /// matches the handlers passed to AddTask.
        /// </summary>
        public bool SendAirMirrorScreenshotStat(object json)
        {
            return JSonHelper.IsStatSuccess(WebHelper.ShareInstance.PostStringForJson(AirSetting.UrlAirMirrorScreenshotStat, (string)json));
        }
        #endregion

        #region 统计1演示
        public bool SendAirMirrorCamera(object json)
        {
            // Same pattern as the screenshot report, posting to UrlAirMirrorCamera.
            return JSonHelper.IsStatSuccess(WebHelper.ShareInstance.PostStringForJson(AirSetting.UrlAirMirrorCamera, (string)json));
        }
        #endregion

        public bool SendBizForwardClient(object json)
        {
            // Same pattern again, posting to UrlBizForwardClient.
            return JSonHelper.IsStatSuccess(WebHelper.ShareInstance.PostStringForJson(AirSetting.UrlBizForwardClient, (string)json));
        }

        /// <summary>
        /// The argument is the already encrypted record; the reply is decrypted with the business key.
        /// </summary>
        public bool SendAirMirrorUseLog(object json)
        {
            // The record is formatted into the URL template as given.
            ExecuteResult webResult = WebHelper.ShareInstance.GetString(string.Format(AirSetting.UrlAirMirrorUseLog, (string)json));
            if (webResult.NoError)
            {
                return JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(webResult.ToString(), AirCommon.Get_Business_Key));
            }
            return false;
        }

        #region 域名登陆统计
        /// <summary>
        /// Expects a string[] whose first two entries are the post body and the second argument of
        /// PostStringForJson. Unlike most handlers here, bad parameters return false, so a queued
        /// call keeps being retried until MAX_RETYR is reached.
        /// </summary>
        public bool SendLoginStat(object paras)
        {
			var sendParas = paras as string[];
            if (sendParas == null || sendParas.Length < 2)
            {
                if (sendParas == null)
                {
                    Log.Information("SendLoginStat -> paras error! is null");
                }
                else if (sendParas.Length < MAX_RETYR)
                {
                    Log.Information("SendLoginStat -> paras error! length error");
                }
                return false;
            }
            var post = sendParas[0];
            var xhr = sendParas[1];

            var result = WebHelper.ShareInstance.PostStringForJson(AirSetting.UrlNewLoginStat, post, xhr);
			Log.Debug("SendLoginStat->{0},result={1}", post, result);
            return JSonHelper.IsStatSuccess(result);
        }
        #endregion

        #region PC登陆统计
        /// <summary>
        /// Fills UrlPCStat's placeholders from a string[] of at least MAX_RETYR entries: 0 account
        /// id, 1 device id, 2 access token, 3 mail, 4 mail result, 5 device name, 6 session token,
        /// 7 refresh token, 8 type, 9 cookie, 10 pin. Returns true on bad input or an exception,
        /// and false only when the request succeeds and IsStatSuccess rejects the reply.
        /// </summary>
        public bool SendPCLoginStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }

                var paras = objPara as string[];
                if (paras == null || paras.Length < MAX_RETYR)
                {
                    if (paras == null)
                    {
                        Log.Information("SendPCLoginStat -> paras error! is null");
                    }
                    else if (paras.Length < MAX_RETYR)
                    {
                        Log.Information("SendPCLoginStat -> paras error! length error");
                    }
                    blnResult = true;
                    return blnResult;
                }

                var strDeviceID = paras[1];
                var strDeviceName = paras[5];
                var strAccountId = paras[0];
                var strAccountMail = paras[3];
                var strMailResult = paras[4];
                var strType = paras[8];
                var strAccessToken = paras[2];
                var strRefreshToken = paras[7];
                var strSessionToken = paras[6];
                var strCookie = paras[9];
				var strPin = paras[10];

                // The argument order must match UrlPCStat's placeholders: the two empty strings
                // fill two slots, and only the device name is URL-encoded.
                string strUrl = string.Format(AirSetting.UrlPCStat, strAccessToken, strAccountMail,
                    Common.GetIPAddress(), AirDeviceType.Mac.ToString().ToLower(), Common.GetOSVersion(), Common.GetSoftVersion(),
                    System.String.Empty, System.String.Empty, strAccountId, strDeviceID, strMailResult, strCookie,
                    AirCommon.GetMacAddress(), WebHelper.ShareInstance.UrlEncode(strDeviceName), strSessionToken, strRefreshToken, strType
				);

                // strPin goes in as the final argument of GetString.
                ExecuteResult er = WebHelper.ShareInstance.GetString(strUrl, (int)SocketTimeOut.Send, true, "", 1, true, "", true, false, strPin);
                if (er.NoError)
                {
                    blnResult = JSonHelper.IsStatSuccess(er.ToString());
                }
                Log.Debug("SendPCLoginStat->{0},blnResult={1}", strUrl, blnResult);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendPCLoginStat");
                blnResult = true;
            }
            return blnResult;
        }
		#endregion

		#region 设备登陆统计
		/// <summary>
		/// Sends a device link event built from an array of exactly 18 strings, of which entry 0 is
		/// not read. The JSON is encrypted with the business key and posted; only a decrypted reply
		/// that fails IsStatSuccess returns false.
		/// </summary>
		public bool SendLinkDeviceStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }
                const int ciParaCount = 18;
                var paras = objPara as string[];
                if (paras == null || paras.Length != ciParaCount)
                {
                    Log.Information("SendLinkDeviceStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }
                var strStatus = paras[1];
                var strConnectTime = paras[2];
                var strIsVirtual = paras[3];
                var strData = paras[4];
                var strAccountID = paras[5];
                var strDeviceID = paras[6];
                var intType = paras[7];
                var strWSStr = paras[8];
                var intAutoConnectType = paras[9];
                // MAX_RETYR here serves only as index 10, the wakeup state.
                var intWakeupState = paras[MAX_RETYR];
                var strToDeviceID = paras[11];
				// A non-empty entry 12 is sent as "1" and an empty one as "0"; the entry's own
				// text is not sent.
				var strHasGcm = (paras[12].IsEmpty()) ? "0" : "1";
				var strConnectResult = paras[13];
                var strIsPing = paras[14];
                var strHas7BB = paras[15];
                var strIsMatch = paras[16];
                var strHasMatch7BB = paras[17];

				JObject dictServerInfo = new JObject();
                dictServerInfo.Add("account_id", strAccountID);
                dictServerInfo.Add("device_id", strDeviceID);
                dictServerInfo.Add("local_ip", Common.GetIPAddress());
                dictServerInfo.Add("os", AirDeviceType.Mac.ToString().ToLower());
                dictServerInfo.Add("os_version", Common.GetOSVersion());
                dictServerInfo.Add("app_version", Common.GetSoftVersion());
                dictServerInfo.Add("network", string.Empty);
                dictServerInfo.Add("wifi_ssid", string.Empty);
                dictServerInfo.Add("type", intType);
                dictServerInfo.Add("status", strStatus);
                dictServerInfo.Add("connect_time", strConnectTime);
                dictServerInfo.Add("is_remote", strIsVirtual);
                dictServerInfo.Add("data", strData);
                dictServerInfo.Add("device_type", AirHelper.Biz_Device_Type);
                dictServerInfo.Add("unique_id", AirCommon.GetMacAddress());
                dictServerInfo.Add("auto_connect_type", intAutoConnectType);
                dictServerInfo.Add("wakeup_state", intWakeupState);
                dictServerInfo.Add("to_device_id", strToDeviceID);
				dictServerInfo.Add("has_gcm", strHasGcm);
				dictServerInfo.Add("connect_result", strConnectResult);
                dictServerInfo.Add("is_ping", strIsPing);
                dictServerInfo.Add("has7bb_by_ping", strHas7BB);
                dictServerInfo.Add("is_match", strIsMatch);
                dictServerInfo.Add("has7bb_by_match", strHasMatch7BB);


                // ws_str is added only when Compare reports that strStatus does not match the
                // numeric text of DeviceLinkState.LINK_STOP.
                if (strStatus.Compare(((int)DeviceLinkState.LINK_STOP).ToString()) == false)
                {
                    dictServerInfo.Add("ws_str", strWSStr);
                }

                var params0 = dictServerInfo.ToString(Newtonsoft.Json.Formatting.None);
                string params1 = AirHelper.GetEncryptString(params0, AirCommon.Get_Business_Key);
                string strUrl = string.Format(AirSetting.UrlLinkDeviceStat);
                var er = WebHelper.ShareInstance.PostDataForTextHtml(strUrl, params1, PUSH_STAT_SEND_COUNT, false);

                if (er.NoError)
                {
                    var result = er.ToString();
                    blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(result, AirCommon.Get_Business_Key));
                }
            }
            catch (Exception exc)
            {
                Log.Warning(exc, "Airsocket.SendPCStat");
                blnResult = true;
            }
            return blnResult;
		}
		#endregion

		#region 客户端错误统计
        /// <summary>
        /// Reports a client error from a string[] of at least MAX_RETYR entries: 0 type, 2 account
        /// id, 3 sent as device_id, 5 mail, 6 error code, 7 client text, 8 server text, 9 device
        /// type, 10 cookie. The request status is not checked: any non-empty reply text is
        /// decrypted and judged by IsStatSuccess.
        /// </summary>
        public bool SendErrorStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }

                var paras = objPara as string[];
                if (paras == null || paras.Length < MAX_RETYR)
                {
                    Log.Information("SendErrorStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }

                var strType = paras[0];
                var strDeviceId = paras[1];
                var strAccountId = paras[2];
                var strSNNumber = paras[3];
                var strAccount = paras[4];
                var strMail = paras[5];
                var strErrCode = paras[6];
                var strClientDesc = paras[7];
                var strServerDesc = paras[8];
                var strDeviceType = paras[9];
                var strCookie = paras[MAX_RETYR];

				string appVersion = Common.GetSoftVersion();

				JObject dictServerInfo = new JObject();
				dictServerInfo.Add("mail", strMail);
				dictServerInfo.Add("account_id", strAccountId);
                dictServerInfo.Add("type", strType);
                dictServerInfo.Add("local_ip", Common.GetIPAddress());
                dictServerInfo.Add("error_code", strErrCode);
                dictServerInfo.Add("client_err_desc", strClientDesc);
                dictServerInfo.Add("server_err_desc", strServerDesc);
                dictServerInfo.Add("device_type", strDeviceType);
                dictServerInfo.Add("device_id", strSNNumber);
                dictServerInfo.Add("channel", Common.GetChannelID());
                dictServerInfo.Add("network", string.Empty);
                dictServerInfo.Add("os_version", Common.GetOSVersion());
                dictServerInfo.Add("app_version", appVersion);
                dictServerInfo.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                dictServerInfo.Add("unique_id", AirCommon.GetMacAddress());

                string jsonParam = dictServerInfo.ToString(Newtonsoft.Json.Formatting.None);

                string encryptParam = AirHelper.GetEncryptString(jsonParam);
                string strUrl = string.Format(AirSetting.UrlErrorCollection, encryptParam);

                // The cookie from index 10 goes in as the final argument of GetString.
                var er = WebHelper.ShareInstance.GetString(strUrl, (int)SocketTimeOut.Send, true, "", 1, true, "", true, false, strCookie);

                string result = er.ToString();
                if (result.IsNotEmpty())
				{
					result = AirHelper.GetDecryptString(result);
					blnResult = JSonHelper.IsStatSuccess(result);
				}

                Log.Debug("SendErrorStat->{0},blnResult={1}", jsonParam, blnResult);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendErrorStat");
                blnResult = true;
            }
            return blnResult;
        }
		#endregion

		#region AirMirror使用统计
		/// <summary>
		/// Reports a software update step as a failed SoftUpdate event with no device; blnIsUpdate
		/// true sends it on its own thread instead of through the queue.
		/// </summary>
		public void SendUpdateStat(int stepCode, AirUser user, string strErrDesc, string softVersion = "")
        {
			SendDeviceOpStat(AirDeviceOpStatEnum.SoftUpdate, false, stepCode, user, null, strErrDesc, false, true, softVersion);
        }

		/// <summary>
		/// Flattens user and device data into a 17-entry string array in the order
		/// SendDeviceOpStat(object) reads it. Without a device the ids are empty and is_root and
		/// vnc_type are "-1"; without a user the account id is "0".
		/// </summary>
		public void SendDeviceOpStat(AirDeviceOpStatEnum deviceOpStat, bool blnResult, int stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote, bool blnIsUpdate = false, string softVersion = "", string spend_time = "0")
        {
            string strResult = blnResult ? "1" : "0";
            string strIsRemote = blnIsRemote ? "1" : "0";

            string strDeviceId = string.Empty;
            string strModel = string.Empty;
            string strAppVersion = string.Empty;
			string strSDKApiLevel = string.Empty;
			string strAccountId = "0";
			string strMail = string.Empty;
            string strIsRoot = "-1";
            string strVncType = "-1";
            string strManu = "";
            string strLinkStat = "";

            if (dev != null)
            {
                strDeviceId = dev.DeviceID;
                strModel = dev.Model;
                strAppVersion = dev.AppVersion;
				strSDKApiLevel = dev.SDKApiLevel;
                strIsRoot = ((int)dev.RootState).ToString();
                strVncType = "0";
                strManu = dev.Manufacturer;
                strLinkStat = dev.LinkStatText;
            }

            if (user != null)
            {
				strAccountId = user.AccountId;
				strMail = user.Account;
            }

			var paras = new string[]{((int)deviceOpStat).ToString(), strResult, strAccountId, strModel, strDeviceId, strMail, stepCode.ToString(), strErrDesc, 
				strIsRemote, strSDKApiLevel, strAppVersion, strIsRoot, strVncType,softVersion, strManu, spend_time, strLinkStat
			};

			// Update reports go straight to a ThreadManager thread and are sent once, with no
			// retry; every other report goes through the retrying queue.
			if (blnIsUpdate)
			{
				ThreadManager.ShareInstance.Start("AirSocket.SendDeviceOpStat", () => 
				{
					this.SendDeviceOpStat(paras);
				});
			}
			else
			{
				this.AddTask(SendDeviceOpStat, paras);
			}
        }

		/// <summary>
		/// Requires the first 13 entries; entries 13 to 16 are read only when present and otherwise
		/// fall back to the running software version, an empty manufacturer, a spend time of 0 and
		/// empty link text.
		/// </summary>
		public bool SendDeviceOpStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }

                const int ciParaCount = 13;
                var paras = objPara as string[];
                if (paras == null || paras.Length < ciParaCount)
                {
                    Log.Information("SendDeviceOpStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }

                var strType = paras[0];
                var strStatus = paras[1];
                var strAccountId = paras[2];
                var strModel = paras[3];
                var strDeviceId = paras[4];
                var strMail = paras[5];
                var strStepCode = paras[6];
                var strErrDesc = paras[7];
                var strIsRemote = paras[8];
                var strSDK = paras[9];
                var strAppVersion = paras[MAX_RETYR];
                var strIsRoot = paras[11];
                var strVncType = paras[12];
				var strPcAppVersion = "";
				var phoneManu = "";
				var spendTimeStr = "0";
				var linkType = "";
				if (paras.Length > 13) strPcAppVersion = paras[13];
				if (paras.Length > 14) phoneManu = paras[14];
				if (paras.Length > 15) spendTimeStr = paras[15];
				// An empty pc app version, whether missing or passed as empty, becomes the running
				// software version.
				if (strPcAppVersion.IsEmpty()) strPcAppVersion = Common.GetSoftVersion();
				if (paras.Length > 16) linkType = paras[16];
                double spend_time;
                // A spend time that fails to parse becomes 0.
                double.TryParse(spendTimeStr, out spend_time);

				JObject dictServerInfo = new JObject();
                dictServerInfo.Add("mail", strMail);
                dictServerInfo.Add("account_id", strAccountId);
                dictServerInfo.Add("type", strType);
                dictServerInfo.Add("status", strStatus);
                dictServerInfo.Add("local_ip", Common.GetIPAddress());
                dictServerInfo.Add("step_code", strStepCode);
                dictServerInfo.Add("err_desc", strErrDesc);
                dictServerInfo.Add("is_remote", strIsRemote);
				dictServerInfo.Add("pc_os_version", Common.GetOSVersion());
                dictServerInfo.Add("pc_app_version", strPcAppVersion);
                dictServerInfo.Add("pc_mac", AirCommon.GetMacAddress());
                dictServerInfo.Add("device_type", AirHelper.Biz_Device_Type);
                dictServerInfo.Add("phone_model", strModel);
                dictServerInfo.Add("phone_device_id", strDeviceId);
                dictServerInfo.Add("phone_os_version", strSDK);
                dictServerInfo.Add("phone_app_version", strAppVersion);
                dictServerInfo.Add("addon_version", string.Empty);
                dictServerInfo.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                dictServerInfo.Add("is_root", strIsRoot);
                dictServerInfo.Add("vnc_type", strVncType);
                dictServerInfo.Add("manu", phoneManu);
                dictServerInfo.Add("spend_time", spend_time);
                dictServerInfo.Add("connect_result", linkType);

                string jsonParam = dictServerInfo.ToString(Newtonsoft.Json.Formatting.None);
                string encryptParam = AirHelper.GetEncryptString(jsonParam, AirCommon.Get_Business_Key);
				string strUrl = "";
				switch (strType)
                {
					// The type code chooses the URL template: "1" selects UrlAirMirrorUseLog and
					// "5" UrlUpgradeLog.
					case ("1"): strUrl = AirSetting.UrlAirMirrorUseLog; break;
					case ("5"): strUrl = AirSetting.UrlUpgradeLog; break;
                }

                // The JSON, encrypted with the business key, fills the template's placeholder.
                strUrl = string.Format(strUrl, encryptParam);


                var er = WebHelper.ShareInstance.GetString(strUrl);
                if (er.NoError)
                {
					blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(er.ToString(), AirCommon.Get_Business_Key));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendDeviceOpStat");
                blnResult = true;
            }
            return blnResult;
        }
		#endregion

		#region AirCloud使用统计
        /// <summary>
        /// Builds a 16-entry array for SendAirCloudStat(object): type "10" and status "1" are
        /// fixed, the step code is the enum's integer, and the current Unix time in milliseconds
        /// goes at index 11, which is later sent as unique_id.
        /// </summary>
        public void SendAirCloudStat(AirErrorCode stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote, int fromType)
        {
            string strIsRemote = blnIsRemote ? "1" : "0";

            string strDeviceId = string.Empty;
            string strModel = string.Empty;
            string strAppVersion = string.Empty;
            string strSDKApiLevel = string.Empty;
            string strAccountId = "0";
            string strMail = string.Empty;
            string strIsRoot = "-1";
            string strVncType = "-1";

            string pcDeviceID = "";

            if (dev != null)
            {
                strDeviceId = dev.DeviceID;
                strModel = dev.Model;
                strAppVersion = dev.AppVersion;
                strSDKApiLevel = dev.SDKApiLevel;
                strIsRoot = ((int)dev.RootState).ToString();
                strVncType = "0";
            }

            if (user != null)
            {
                strAccountId = user.AccountId;
                strMail = user.Account;

                // The PC device id comes from the user, not from the device.
                pcDeviceID = user.DeviceID;
            }

            var paras = new string[]{"10", "1", strAccountId, strModel, strDeviceId, strMail, ((int)stepCode).ToString(), strErrDesc, 
                strIsRemote, strSDKApiLevel, strAppVersion, DateTimeHelper.CurrentUnixMilliseconds.ToString(), strIsRoot, strVncType,
                pcDeviceID, fromType.ToString()
            };

            this.AddTask(SendAirCloudStat, paras);
        }

        /// <summary>
        /// Reads entries 0 to 15, while the length check requires at least 15. Any exception is
        /// logged with its text and ends the task by returning true.
        /// </summary>
        public bool SendAirCloudStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }

                const int ciParaCount = 15;
                var paras = objPara as string[];
                if (paras == null || paras.Length < ciParaCount)
                {
                    Log.Warning("SendPCStat paras error!");
                    blnResult = true;
                    return blnResult;
                }

                var strType = paras[0];
                var strStatus = paras[1];
                var strAccountId = paras[2];
                var strModel = paras[3];
                var strDeviceId = paras[4];
                var strMail = paras[5];
                var strStepCode = paras[6];
                var strErrDesc = paras[7];
                var strIsRemote = paras[8];
                var strSDK = paras[9];
                var strAppVersion = paras[MAX_RETYR];
                var strTime = paras[11];
                var strIsRoot = paras[12];
                var strVncType = paras[13];
                var pcDeviceID = paras[14];
                var from_type = paras[15];


                JsonObject dictServerInfo = new JsonObject();
				dictServerInfo.Add("mail", strMail);
				dictServerInfo.Add("account_id", strAccountId);
                dictServerInfo.Add("type", strType);
                dictServerInfo.Add("status", strStatus);
                dictServerInfo.Add("local_ip", Common.GetIPAddress());
                dictServerInfo.Add("step_code", strStepCode);
                dictServerInfo.Add("desc", strErrDesc);
                dictServerInfo.Add("is_remote", strIsRemote);
                dictServerInfo.Add("pc_os_version", Common.GetOSVersion());
                dictServerInfo.Add("pc_app_version", Common.GetSoftVersion());
                dictServerInfo.Add("pc_mac", AirCommon.GetMacAddress());
                dictServerInfo.Add("device_type", AirHelper.Biz_Device_Type);
                dictServerInfo.Add("phone_model", strModel);
                dictServerInfo.Add("phone_device_id", strDeviceId);
                dictServerInfo.Add("phone_os_version", strSDK);
                dictServerInfo.Add("phone_app_version", strAppVersion);
                dictServerInfo.Add("addon_version", string.Empty);
                dictServerInfo.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                // unique_id carries the millisecond time stamp from index 11.
                dictServerInfo.Add("unique_id", strTime);
                dictServerInfo.Add("is_root", strIsRoot);
                dictServerInfo.Add("vnc_type", strVncType);
                dictServerInfo.Add("pc_device_id", pcDeviceID);
                dictServerInfo.Add("from_type", from_type);
                string params0 = JsonParser.SaveString(dictServerInfo);
                string params1 = AirHelper.GetEncryptString(params0);

                string strUrl = string.Format(AirSetting.UrlAirCloudStat, params1);
                // The request status is not checked; a non-empty reply is decrypted and judged by
                // IsStatSuccess.
                var result = WebHelper.ShareInstance.GetString(strUrl, (int)SocketTimeOut.Send).ToString();
                if (result.IsNotEmpty())
				{
					result = AirHelper.GetDecryptString(result);
					blnResult = JSonHelper.IsStatSuccess(result);
				}
            }
            catch (Exception ex)
            {
				Log.Warning(ex.ToString(), "Airsocket.SendErrorStat");
                blnResult = true;
            }
            return blnResult;
        }
        #endregion

        #region AirMirror输入法统计
        /// <summary>
        /// Packs an input method event into exactly 13 strings, in the order SendAirIMEStat(object)
        /// reads them, and queues it.
        /// </summary>
        public void SendAirIMEStat(string strType, bool blnResult, AirUser user, AirDevice dev, bool blnIsRemote, string strStartId, string strDuration)
        {
            string strResult = blnResult ? "1" : "0";
            string strIsRemote = blnIsRemote ? "1" : "0";

            string strDeviceId = string.Empty;
            string strModel = string.Empty;
            string strAppVersion = string.Empty;
            string strSDKApiLevel = string.Empty;
            string strAccountId = "0";
            string strMail = string.Empty;
            string strIsRoot = "-1";
            string strVncType = "-1";

            if (dev != null)
            {
                strDeviceId = dev.DeviceID;
                strModel = dev.Model;
                strAppVersion = dev.AppVersion;
                strSDKApiLevel = dev.SDKApiLevel;
                strIsRoot = ((int)dev.RootState).ToString();
                strVncType = "0";
            }

            if (user != null)
            {
                strAccountId = user.AccountId;
                strMail = user.Account;
            }

            var paras = new string[]{strType, strResult, strAccountId, strModel, strDeviceId, strMail, strIsRemote, strSDKApiLevel, strAppVersion, 
                strIsRoot, strVncType, strStartId, strDuration};

            this.AddTask(SendAirIMEStat, paras);
        }

        /// <summary>
        /// Requires exactly 13 entries. Adds this PC's device id from AirSocket, and sends the
        /// user's session token when AirSocket reports a valid state, or an empty token otherwise.
        /// </summary>
        public bool SendAirIMEStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }

                const int ciParaCount = 13;
                var paras = objPara as string[];
                if (paras == null || paras.Length != ciParaCount)
                {
                    Log.Information("SendAirIMEStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }

                var strType = paras[0];
                var strStatus = paras[1];
                var strAccountId = paras[2];
                var strModel = paras[3];
                var strDeviceId = paras[4];
                var strMail = paras[5];
                var strIsRemote = paras[6];
                var strSDK = paras[7];
                var strAppVersion = paras[8];
                var strIsRoot = paras[9];
                // Index 10 holds the vnc type.
                var strVncType = paras[MAX_RETYR];
                var strStartId = paras[11];
                var strDuration = paras[12];

                JObject dictServerInfo = new JObject();
				dictServerInfo.Add("pc_device_id", AirSocket.ShareInstance.DeviceID);
                dictServerInfo.Add("mail", strMail);
                dictServerInfo.Add("account_id", strAccountId);
                dictServerInfo.Add("type", strType);
                dictServerInfo.Add("status", strStatus);
                dictServerInfo.Add("local_ip", Common.GetIPAddress());
                dictServerInfo.Add("is_remote", strIsRemote);
                dictServerInfo.Add("pc_os_version", Common.GetOSVersion());
                dictServerInfo.Add("pc_app_version", Common.GetSoftVersion());
                dictServerInfo.Add("pc_mac", AirCommon.GetMacAddress());
                dictServerInfo.Add("device_type", AirHelper.Biz_Device_Type);
                dictServerInfo.Add("phone_model", strModel);
                dictServerInfo.Add("phone_device_id", strDeviceId);
                dictServerInfo.Add("phone_os_version", strSDK);
                dictServerInfo.Add("phone_app_version", strAppVersion);
                dictServerInfo.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                dictServerInfo.Add("is_root", strIsRoot);
                dictServerInfo.Add("vnc_type", strVncType);
                dictServerInfo.Add("start_id", strStartId);
                dictServerInfo.Add("duration", strDuration);

                var params0 = dictServerInfo.ToString(Newtonsoft.Json.Formatting.None);
                var params1 = AirHelper.GetEncryptString(params0);

                string tempToken = string.Empty;
                if (AirSocket.ShareInstance.Invalid() == false)
                {
                    tempToken = AirSocket.ShareInstance.User?.SessionToken;
                }

                string strUrl = string.Format(AirSetting.UrlAirIMEStat, params1);
                ExecuteResult er = WebHelper.ShareInstance.GetString(strUrl, tempToken);
                if (er.NoError)
                {
					blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(er.ToString()));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendAirIMEStat");
                blnResult = true;
            }
            return blnResult;
        }
        #endregion

        #region 日志统计
		public void SendPCLogStat(string strContent, string strAccountID, string strDeviceID, AirModelKey model, AirLogLevel level, string strFunctionName, long lngEventTime)
        {
			// Boxes the enum values as int and the event time as long, which matches the unboxing
			// casts in the handler.
			object[] paras = new object[]{ strContent, strAccountID, strDeviceID, (int)model, (int)level, strFunctionName, lngEventTime };
			AddTask(SendPCLogStat, paras);
        }

        /// <summary>
        /// Sends one log record as a one-element encrypted array, and a successful reply also
        /// deletes Crashed.dat from the documents folder. Returns false only when a reply arrives
        /// and fails IsStatSuccess.
        /// </summary>
        bool SendPCLogStat(object objPara)
        {
            bool blnResult = true;
            try
            {
                if (objPara == null)
                {
                    blnResult = true;
                    return blnResult;
                }

                const int ciParaCount = 7;
                var arrPara = objPara as object[];
                if ((arrPara == null) || (arrPara.Length != ciParaCount))
                {
                    Log.Information("SendPCLogStat -> paras error!");
                    blnResult = true;
                    return blnResult;
                }

                string strContent = arrPara[0].ToString();
                string strAccountID = arrPara[1].ToString();
                string strDeviceID = arrPara[2].ToString(); 
                // Unboxing needs exactly int and long; the public overload supplies those types.
                int intModel = (int)arrPara[3];
                int intLevel = (int)arrPara[4];
                string strFunctionName = arrPara[5].ToString();
                long lngEventTime = (long)arrPara[6];
                // 0 means unset and is replaced by the current Unix seconds.
                if (lngEventTime == 0)
                {
                    lngEventTime = DateTimeHelper.CurrentUnixSeconds;
                }
                JsonObject dicServerInfo = new JsonObject();
                dicServerInfo.Add("account_id", strAccountID);
                dicServerInfo.Add("device_id", strDeviceID);
                dicServerInfo.Add("os", Common.GetOSVersion());
                dicServerInfo.Add("app_version", Common.GetSoftVersion());
                dicServerInfo.Add("content", strContent);
                dicServerInfo.Add("model", intModel);
                dicServerInfo.Add("device_type", (int)AirDeviceType.Mac);
                dicServerInfo.Add("unique_id", AirCommon.GetMacAddress());
                dicServerInfo.Add("event_time", lngEventTime);
                dicServerInfo.Add("level", intLevel);
                dicServerInfo.Add("function_name", strFunctionName);

                var jsonParam = new JsonArray();
                jsonParam.Add(dicServerInfo);

                var params0 = JsonParser.SaveString(jsonParam);
                var encryptedParams = AirHelper.GetEncryptString(params0);

                var url = AirSetting.UrlLog;

                var er = WebHelper.ShareInstance.PostDataForTextHtml(url, encryptedParams, PUSH_STAT_SEND_COUNT, false);

                if (er.IsOk)
                {
                    string result = er.ToString();
                    blnResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(result));

                    if (blnResult == true)
                    {
                        // Deleted only after the reply passes IsStatSuccess, so the file is kept
                        // when sending fails.
                        string file = Path.Combine(Folder.DocumentFolder, "Crashed.dat");
						file.DeleteFile();
                    }
                }
            }
            catch (Exception ex)
            {
				Log.Warning(ex, "Airsocket.SendPCStat");
				blnResult = true;
            }
            return blnResult;
        }
        #endregion

        #endregion

        #region 统计队列
		/// <summary>
		/// Enqueues the handler and its data and starts a new background worker when none is alive.
		/// Both steps run under the mTasks lock, so a worker that is about to exit cannot miss the
		/// new task. The thread name includes the handler's method name and _thdIdx. Errors, such
		/// as a thread that fails to start, are logged and not rethrown.
		/// </summary>
		public void AddTask(AirDataCollectorTaskHandler handler, object objData)
		{
			try
			{
				lock (mTasks)
				{
				mTasks.Enqueue(new AirDataCollectorCommonTask(handler, objData));
				if (!_dataCollectorThd.IsALiveExt())
				{
                    ++_thdIdx;
					_dataCollectorThd = new Thread(ThreadSendCommonData)
					{
						Name = string.Format("AirDataCollector.AddTask.{0}.{1}", handler.Method.Name, _thdIdx.ToString()),
						IsBackground = true
					};
					_dataCollectorThd.Start();
				}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirDataCollector.AddTask");
			}
		}

		public void AddTask(AirDataCollectorTaskHandler handler)
		{
			// Queues a handler with null data; most handlers here return true for null, so the
			// task ends after one call.
			AddTask(handler, (object)null);
		}

		/// <summary>
		/// Several values reach the handler as one object[] (e.g. SendPCStartUpStat reads three).
		/// </summary>
		public void AddTask(AirDataCollectorTaskHandler handler, params object[] objData)
		{
			// A single string[] argument also binds to this overload through array covariance and
			// is forwarded as the same array, so handlers that use as string[] still receive it.
			AddTask(handler, (object)objData);
		}

		/// <summary>
		/// Worker loop: takes one task at a time under the lock, runs its handler outside the lock
		/// so AddTask is not blocked during network calls, and exits once the queue is empty.
		/// </summary>
		private void ThreadSendCommonData()
		{
			try
			{
				while (true)
				{
					try
					{
						AirDataCollectorCommonTask task = null;
						lock (mTasks)
						{
							// The worker gives up its place under the lock, so an AddTask that
							// finds the queue empty here starts a new one.
							if (mTasks.Count == 0)
							{
								_dataCollectorThd = null;
								break;
							}
							// Succeeds here because the count was just checked under the same
							// lock.
							mTasks.TryDequeue(out task);
						}
						if (task != null)
						{
							if (task.CurrentRetry > 0)
							{
								// SpinUntil with a condition that never holds simply waits the
								// full 1000 ms, which spaces out retries.
								SpinWait.SpinUntil(()=>{return false;}, 1000);
							}

							// A handler that throws skips the requeue below; the inner catch logs
							// the error and the task is dropped.
							var success = task.Handler(task.Data);
							// Requeued at the tail, so other pending tasks run before the retry.
							// Example: a handler that fails every time is requeued, with
							// CurrentRetry rising by one each time, until CurrentRetry reaches 10;
							// then it is dropped.
							if (!success && task.CurrentRetry < MAX_RETYR)
							{
								task.CurrentRetry++;
								lock (mTasks) mTasks.Enqueue(task);
							}
						}
					}
					catch (Exception ex)
					{
						Log.Warning(ex, "AirDataCollector.SendCommonDataInnner");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirDataCollector.SendCommonDataOuter");
			}
		}

		#endregion
	}
}
