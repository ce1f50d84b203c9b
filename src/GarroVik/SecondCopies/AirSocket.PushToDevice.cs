/*
 * Sends push messages to paired devices and to the push server, and fetches device information,
 * for the AirSocket class. A caller's payload is wrapped by MsgPush in an envelope (account,
 * sender device, push type, version, millisecond batch id). MsgPushToDevice then encrypts the
 * payload, builds the target URL with GetUrlMsgPushToDev and POSTs it, retrying up to twice.
 * MsgPushToSvr follows the same pattern but carries the envelope in a GET query string. Both paths
 * judge replies with IsApiReturnSucc, and an errcode of 65538 makes them call
 * OnCallbackForKnockout and stop. The code reads shared state from m_bizUser, m_rsUser,
 * m_deviceName and m_sessionToken.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Specialized;
using System.Collections.Generic;

using Foundation;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using WebSocket4Net;

using Serilog;

using Mqtt;
using Mqtt.Protocol;

namespace GarroVik
{
	public partial class AirSocket : NSObject
	{
		/// <summary>
		/// Posts the account id and the IDs of every given device as one JSON body, and returns the
		/// parsed reply on success. Otherwise it returns null, including when the request fails or
		/// throws. An empty list still sends an empty id array.
		/// </summary>
		public JsonObject GetDeviceInfo(List<AirDevice> devices, bool isBiz)
        {
            try {

                // isBiz picks the URL, mode type and account together, so the business and RS
                // sides never mix in one request.
                string urlGetBizDevicesInfo = isBiz ? AirSetting.UrlGetBizDevicesInfo : AirRSUrls.UrlGetRSDeviceInfo;
                string modeType = isBiz ? TokenManager.Biz.Mode_Type : TokenManager.RS.Mode_Type;
                string accountId = isBiz ? m_bizUser.AccountId : m_rsUser.AccountId;
			
                JArray deviceIds = new JArray();
                foreach (var device in devices) {
                    deviceIds.Add(device.DeviceID);
                }
                byte[] coll = WebEncode.CollectionToBytes(JsonConvert.SerializeObject(new JObject{
                    { CommonKeys.accountid, accountId },
                    { CommonKeys.DeviceIds, deviceIds },
                }));
                var result = WebHelper.Shares.PostData(urlGetBizDevicesInfo, coll, LAN_DATA_TIMEOUT, 1, true, true, modeType);
                if (result.IsOk) {
                    return result.JsonObject;
                }
            } catch (System.Exception e) {
                Log.Warning(e, "[AirSocket][BatteryInJson()]");
            }
             return null;
         }

        /// <summary>
        /// Single-device form of the request above, sending a one-element id array. If the chosen
        /// side's user object is null, the access throws inside the try, so the call ends as a
        /// logged warning and returns null.
        /// </summary>
        public JsonObject GetDeviceInfo(string deviceId, bool isBiz)
        {
            try {

                string urlGetBizDevicesInfo = isBiz ? AirSetting.UrlGetBizDevicesInfo : AirRSUrls.UrlGetRSDeviceInfo;
                string modeType = isBiz ? TokenManager.Biz.Mode_Type : TokenManager.RS.Mode_Type;
                string accountId = isBiz ? m_bizUser.AccountId : m_rsUser.AccountId;

                JArray deviceIds = new JArray();
                deviceIds.Add(deviceId);
                byte[] coll = WebEncode.CollectionToBytes(JsonConvert.SerializeObject(new JObject{
                    { CommonKeys.accountid, accountId },
                    { CommonKeys.DeviceIds, deviceIds },
                }));
                var result = WebHelper.Shares.PostData(urlGetBizDevicesInfo, coll, LAN_DATA_TIMEOUT, 1, true, true, modeType);
                if (result.IsOk) {
                    return result.JsonObject;
                }
            } catch (System.Exception e) {
                Log.Warning(e, "[AirSocket][BatteryInJson()]");
            }
             return null;
         }

        //开启线程保存garrovik team网页上发送的信息
        public void SaveGarroVikTeamMsg(TaskInfo task)
        {
            // Runs only for GarroVik team accounts, either on the task's device or on the main
            // account. A task without a device is ignored.
            if (task.Device == null || (task.Device.AccountType != AirAccountType.GarroVikTeam && m_bizUser.AccountType != AirAccountType.GarroVikTeam))
                return;
            // The send runs on a worker registered with ThreadManager under a name containing the
            // task pid, so this method returns before the message goes out.
            ThreadManager.Shares.Add("[AirSocket][SaveGarroVikTeamMsg()][" + task.Pid, () =>
            {
                var token = task.MainToken.Token;
                // Seconds the token has left: its creation time plus its lifetime, minus now. For example,
                // created at 1000 with a lifetime of 3600, checked at 1600, gives 1000 + 3600 - 1600 = 3000.
                var expireSeconds = (int)(task.MainToken.TokenCreateTime + task.MainToken.TokenExpire - DateTimeHelper.CurrentUnixSeconds);
                // ReceivedStates is sent as its string form, not as a JSON array or object.
                var body = new JObject(){
                    {CommonKeys.accountid, task.Device.AccountId},
                    {CommonKeys.pid, AirCommon.CreatePid()},
                    {CommonKeys.to, task.Device.DeviceID },
                    {CommonKeys.type, (int)task.Type },
                    {CommonKeys.platform, task.Platform },
                    {CommonKeys.s_port, task.SocketPort },
                    {CommonKeys.states, task.ReceivedStates.ToString()},
                    {CommonKeys.body, task.Body},
                };
                // If the token has already expired, expireSeconds is negative and is passed on as
                // is. MsgPushToSvr encrypts this body before sending.
                MsgPushToSvr(task.Device.AccountId, body, CommonKeys.get_trans_msgs, expireSeconds, token, "");
            });
        }

        /// <summary>
        /// Tells dev this computer's name, IP address, file server port and business account id.
        /// </summary>
        void DevicePushLoginInfo(AirDevice dev)
        {
            var data = new JObject(){
                {CommonKeys.fullname, Common.GetComputerName ()},
                {CommonKeys.ip, Common.GetIPAddress ()},
                {CommonKeys.port, AirFileServer.FILE_SERVER_PORT},
                {CommonKeys.accountid, m_bizUser.AccountId },
            };
            // The inner data object is nested as a JSON string under data, not as a JSON object.
            var body = new JObject(){
                {CommonKeys.pid, AirCommon.CreatePid ()},
                {CommonKeys.type, "0"},
                {CommonKeys.data, data.ToString()},
            };
            // Sent unencrypted, with push type biz_l_ack and no expiry.
            MsgPush(dev, body, CommonKeys.biz_l_ack, 0, false);
        }

        /// <summary>
        /// Both MsgPushNoPrivate forms pass an expiry of 0; the overload without isEncrypt encrypts
        /// by default.
        /// </summary>
        bool MsgPushNoPrivate(AirDevice dev, JObject body, string pushType, bool isEncrypt)
        {
            return MsgPush(dev, body, pushType, 0, isEncrypt);
        }

        bool MsgPushNoPrivate(AirDevice dev, JObject body, string pushType)
        {
            return MsgPushNoPrivate(dev, body, pushType, true);
        }

        /// <summary>
        /// 获取推送到设备的URL
        /// </summary>
        string GetUrlMsgPushToDev(AirDevice dev, int intExpire, PushTypeEnum ty, string pushFrom, string fcmTitle)
        {
            // The sender id fills the {0} slot of the post URL. It is this machine's m_deviceName
            // unless a target device is given, in which case it becomes that device's DeviceID.
            var fromId = m_deviceName;
            if (dev != null) {
                fromId = dev.DeviceID;
            }
            string pushKey = AirHelper.GetDevicePushKey(dev, m_deviceName);
            string accountKey = GetAcctKey();
            string urlPart1, urlPart2;
            string urlPost = string.Format(AirSetting.UrlPost(m_bizUser.AccountId, out urlPart1, out urlPart2), fromId);

            // The push template is filled in this order: post URL, encoded push key, the push
            // key's public token, pushFrom, device type, the fixed Encryption type value, expiry,
            // session token, the device's public-key MD5 (empty when dev is null), and the encoded
            // account key.
            var url = string.Format(AirSetting.UrlPushToDevice, urlPost, WebHelper.Shares.UrlEncode(pushKey), getPubToken(pushKey), pushFrom, AirSetting.Device_Type, ((int)HtEncryptionType.Encryption).ToString(), intExpire, m_sessionToken, (dev != null ? dev.PubKeyMd5 : ""), WebHelper.Shares.UrlEncode(accountKey));
            // GCM and Apns read ids from dev, so dev must be non-null for them. Every other push
            // type returns the URL unchanged.
            switch (ty)
            {
                case PushTypeEnum.GCM:
                    url = string.Format("{0}&gcmid={1}&{2}={3}", url, dev.GCMID, CommonKeys.fcmid, dev.FCMID);
                    break;
                case PushTypeEnum.Apns:
                    url = string.Format("{0}&apnsid={1}&sendid={2}", url, dev.ApnsToken, WebHelper.Shares.UrlEncode (fcmTitle));
                    break;
            }
            return url;
        }

        /// <summary>
        /// Msgs the push to device.
        /// </summary>
        /// <returns><c>true</c>, if push to device was msged, <c>false</c> otherwise.</returns>
        /// <param name="ty">推送类型</param>
        /// <param name="dev">推送到哪个设备,默认到本机</param>
        bool MsgPushToDevice(AirDevice dev, int intExpire, JObject body, JObject origialBody, bool isEncrypt, PushTypeEnum ty, string pushFrom, string fcmTitle)
        {
            bool ret = false;
            try {
                int i = 0;
                // The original payload is serialized once here. The encrypted branches store
                // ciphertext of this text, while the plain branch stores the JObject itself.
                string strBody = origialBody.ToString();

                string gcmId = dev == null ? "" : dev.DeviceID;
                string devBrand = dev == null ? "" : dev.Name;
                if (i > 3)
                    return false;
                // Per-device ECDH encryption is used only when the caller asks for encryption,
                // global encryption mode is on, and the device has a non-empty public key. Any
                // other encrypted send uses the general encrypt string.
                if (isEncrypt && AirConfig.Shares.IsEncryptionMode && dev != null && dev.PubKey.Length > 0 && i < 2) {
                    body[CommonKeys.body] = AirEncryption.Shares.EncryptData(strBody, dev.PubKey);
                    body[CommonKeys.etype] = ((int)HtEncryptionType.ECDH).ToString();
                    body[CommonKeys.pkey] = dev.PubKeyMd5;
                } else if (isEncrypt) {
                    body[CommonKeys.body] = AirHelper.GetEncryptString(strBody);
                    body[CommonKeys.etype] = ((int)HtEncryptionType.Encryption).ToString();
                } else {
                    body[CommonKeys.etype] = ((int)HtEncryptionType.Normal).ToString();
                    body[CommonKeys.body] = origialBody;                    
                }                
                // The URL is built after the body is final. An empty URL ends the call with false
                // before any request.
                string urlPost = GetUrlMsgPushToDev(dev, intExpire, ty, pushFrom, fcmTitle);
                if (urlPost.IsEmpty())
                    return false;
                // When Shares.Invalid() is true, nothing is sent or recorded.
                if (Shares.Invalid())
                    return false;
                // Statistics follow the send. PreSend is recorded once, SendFailed is recorded at
                // the start of each retry, and SendSuccess or SendFailed is recorded at the end.
                AirDataCollector.Shares.AddSendMsgPushStat(body, origialBody, AirPushState.PreSend, "", 0, gcmId);
                string content = body.ToString();

                var result = WebHelper.Shares.PostData(urlPost, content, 20, 1, true, "", false);
                // The reply text is taken even when the request reported an error, and this is
                // what IsApiReturnSucc parses.
                string ret_content = result.ToString();             
                if (result.NoError) {
                    Log.Debug("[AirSocket][MsgPushToDevice()][HTTP PUSH][RESULT] {0} GCMID: {1}", ret_content, devBrand);
                } else {
                    Log.Debug("[AirSocket][MsgPushToDevice()][HTTP PUSH][RESULT] {0},{1} GCMID: {2}", result.ReturnCode, result.Message, devBrand);
                }

                int ret_code = 0;
                ret = IsApiReturnSucc(ret_content, out ret_code, string.Format("MsgPushToDevice(DEV:{0})", devBrand));
                if (!ret) {
                    // Retries run for i = 1 and 2, giving at most three POSTs in total. Each retry
                    // first rechecks Shares.Invalid() and stops on 65538 from the previous reply.
                    // A retry that hits a transport error keeps the earlier ret_content and
                    // ret_code.
                    for (i = 1; i < 3; i++) {
                        if (Shares.Invalid()) {
                            return false;
                        }
                        AirDataCollector.Shares.AddSendMsgPushStat(body, origialBody, AirPushState.SendFailed, ret_content, ret_code, gcmId);
                        if (ret_code == 65538) {
                            OnCallbackForKnockout (null);
                            return false;
                        }
                        result = WebHelper.Shares.PostData(urlPost, content, 20, 1, true, "", false);
                        if (result.NoError) {
                            ret_content = result.ToString();
                            ret = IsApiReturnSucc(ret_content, out ret_code, string.Format("MsgPushToDevice(DEV:{0})", devBrand));
                            if (ret)
                                break;
                        }
                    }
                    // This catches 65538 from the final retry, because the loop only checks the
                    // code before posting again.
                    if (ret_code == 65538) 
                    {
                        OnCallbackForKnockout (null);
                        return false;
                    }
                }
                // For GCM wakeups, the reply is appended to the device's WsRecvMsg log.
                // WakeupStatus takes the HTTP return code when the reply text is empty, and the
                // API errcode otherwise.
                if (ty == PushTypeEnum.GCM) {
                    dev.WsRecvMsg.AppendFormat ("heartbeat:{0},", ret_content);
                    dev.WakeupStatus = (string.IsNullOrEmpty (ret_content)) ? result.ReturnCode : ret_code;
                }
                if (ret)
                    AirDataCollector.Shares.AddSendMsgPushStat(body, origialBody, AirPushState.SendSuccess, ret_content, ret_code, gcmId);
                else
                    AirDataCollector.Shares.AddSendMsgPushStat(body, origialBody, AirPushState.SendFailed, ret_content, ret_code, gcmId);
            } catch (ThreadAbortException) {
            } catch (System.Exception e) {
                // On an exception, ret keeps whatever value it held when the exception was thrown.
                Log.Warning(e, "[AirSocket][MsgPushToDevice()]");
            }
            return ret;
        }

        /// <summary>
        /// This and the next overload encrypt by default. The four-argument forms use
        /// PushTypeEnum.None, which adds no push-service ids to the URL.
        /// </summary>
        bool MsgPush(AirDevice dev, JObject body, string pushType, int intExpire)
        {
            return MsgPush(dev, body, pushType, intExpire, true, PushTypeEnum.None, "","");
        }

        bool MsgPush(AirDevice dev, JObject body, string pushType, int intExpire, PushTypeEnum ty, string fcmTitle)
        {
            return MsgPush(dev, body, pushType, intExpire, true, ty, "", fcmTitle);
        }

        bool MsgPush(AirDevice dev, JObject body, string pushType, int intExpire, bool isEncrypt)
        {
            return MsgPush(dev, body, pushType, intExpire, isEncrypt, PushTypeEnum.None, "","");
        }

        bool MsgPush(AirDevice dev, JObject body, string pushType, int intExpire, bool isEncrypt, PushTypeEnum ty, string pushFrom, string fcmTitle)
        {
            bool ret = false;
            try {
                // The bid is the current Unix time in milliseconds, sent as a string. For example,
                // 1700000000123 becomes "1700000000123". The caller's payload is added under body
                // later, in MsgPushToDevice.
                var root = new JObject{
                    {CommonKeys.accountid, AccountID},
                    {CommonKeys.from, AirCommon.WHERE_PC},
                    {CommonKeys.deviceid, m_deviceName},
                    {CommonKeys.ptype, pushType},
                    {CommonKeys.ver, Common.GetSoftVersion (true)},
                    {CommonKeys.bid, DateTimeHelper.CurrentUnixMilliseconds.ToString ()},
                };

                ret = MsgPushToDevice(dev, intExpire, root, body, isEncrypt, ty, pushFrom, fcmTitle);
            } catch (ThreadAbortException) {
            } catch (System.Exception e) {
                Log.Warning(e, "[AirSocket][MsgPush()]");
            }
            return ret;
        }

        bool MsgPushToSvr(string accountId, JObject body, string pushType, int intExpire, string token, string sendId)
        {
            // Unlike the device envelope, this one has no deviceid and carries bid as a number. It
            // is always sent encrypted.
            var root = new JObject{
                {CommonKeys.from, AirCommon.WHERE_PC},
                {CommonKeys.accountid, m_bizUser.AccountId },
                {CommonKeys.ptype, pushType},
                {CommonKeys.ver, Common.GetSoftVersion (true)},
                {CommonKeys.bid, DateTimeHelper.CurrentUnixMilliseconds},
            };
            return MsgPushToSvr(accountId, intExpire, root, body, true, token, sendId);
        }

        bool MsgPushToSvr(string accountId, int intExpire, JObject body, JObject origialBody, bool isEncrypt, string token, string sendId)
        {
            // Mutates the passed envelope by adding body and etype, in the same way as
            // MsgPushToDevice.
            string strBody = origialBody.ToString();

            if (isEncrypt) {
                body[CommonKeys.body] = AirHelper.GetEncryptString(strBody);
                body[CommonKeys.etype] = ((int)HtEncryptionType.Encryption).ToString();
            } else {
                body[CommonKeys.etype] = ((int)HtEncryptionType.Normal).ToString();
                body[CommonKeys.body] = origialBody;
            }

            // The whole envelope is URL-encoded and travels in the query string of a GET, not in a
            // request body.
            string bodyParam = WebHelper.Shares.UrlEncode(body.ToString());
            string urlPost = string.Format(AirSetting.UrlPushToDevice,
                AirSetting.UrlPostNoPrivate(accountId),
                AirConfig.Shares.AppType,
                accountId,
                "",
                bodyParam,
                intExpire,
                getPubToken(accountId),
                token);
            // A send id is appended only when non-empty, for example "&sendid=abc" for sendId
            // "abc".
            if (sendId.IsNotEmpty())
                urlPost = string.Format("{0}&sendid={1}", urlPost, WebHelper.Shares.UrlEncode(sendId));

            string content = WebHelper.Shares.GetString(urlPost, LAN_DATA_TIMEOUT, false).ToString();
            Log.Information("[AirSocket][MsgPushToSvr()] {0}", content);
            int attempts = 1;
            int errcode = 0;
            // One request plus up to two retries, so three GETs in total. Errcode 65538 triggers the
            // knockout callback and stops at once without retrying.
            while (!IsApiReturnSucc(content, out errcode, "ServerPostMsgToDev()") && attempts < 3) {
                if (errcode == 65538) {
                    OnCallbackForKnockout (null);
                    return false;
                }
                attempts++;
                content = WebHelper.Shares.GetString(urlPost, LAN_DATA_TIMEOUT, false).ToString();
            }
            // The final verdict re-parses the last reply, so three failed replies return false.
            return IsApiReturnSucc(content, out errcode, "ServerPostMsgToDev()");
        }

        /// <summary>
        /// Same check, discarding the error code.
        /// </summary>
        bool IsApiReturnSucc(string content, string order)
        {
            int errcode;
            return IsApiReturnSucc(content, out errcode, order);
        }

        /// <summary>
        /// Returns true only when the content parses to JSON whose errcode reads 0. The errcode
        /// output is -1 when an exception is thrown, -10000 for empty or unparseable content,
        /// -30000 when the errcode key is missing, and otherwise the errcode value. For example,
        /// {"errcode":0} gives true with 0, and {"errcode":5} gives false with 5.
        /// </summary>
        bool IsApiReturnSucc(string content, out int errcode, string order)
        {
            bool ret = false;
            errcode = -1;
            try {
                Log.Debug ("[AirSocket][IsApiReturnSucc()][{0}]", content, order);
                JsonObject json = JsonParser.ParseString(content);
                if (string.IsNullOrEmpty(content) || json == null) {
                    errcode = -10000;
                    return ret;
                }
                ret = json.GetInt(CommonKeys.errcode) == 0;


                if (json.GetInt(CommonKeys.error) == 0) {
                    errcode = -20000;
                }
                if (json == null || !json.ContainsKey (CommonKeys.errcode)) 
                {
                    errcode = -30000;
                } 
                else 
                {
                    errcode = json.GetInt (CommonKeys.errcode);
                }
            } catch (System.Exception e) {
                Log.Warning(e, "[AirSocket][IsApiReturnSucc()]");
            }
            return ret;
        }

        /// <summary>
        /// Returns true only when the reply's errcode is 65536. In that case it also stores the
        /// reply's pubkey on dev if the key is present. Unparseable input logs a warning and
        /// returns false.
        /// </summary>
        bool ParsePubKeyMd5(AirDevice dev, string strJson)
        {
            bool ret = false;
            try {
                var json = JsonParser.ParseString(strJson);
                if (json.GetInt(CommonKeys.errcode) == 65536) {
                    ret = true;
                    if (json.ContainsKey(CommonKeys.pubkey)) {
                        dev.PubKey = json.GetString(CommonKeys.pubkey, false);
                    }
                }
            } catch (System.Exception e) {
                Log.Warning(e, "[AirSocket][IsApiReturnSucc()]");
            }
            return ret;
        }

        public bool SendUnbindPC(string deviceId, string sessionToken)
        {
            var url = string.Format(AirSetting.UrlUnbindPC, deviceId);
            // Success is the transport's NoError flag alone; the reply body is not checked for an
            // errcode.
            return WebHelper.Shares.GetStringWithoutTry(url, sessionToken).NoError;
        }


        /// <summary>
        /// 要求Android客户端直接socket回传设备信息
        /// </summary>
        public bool SendWakeupCmd(AirDevice dev, int intExpire, string fromWhere = "")
        {
            // With no business user, this returns true without sending anything.
            if (m_bizUser == null)
                return true;
            Log.Debug("SendHeartBeatCmd, {0}, from:{1}", dev.Info, fromWhere);
            string strPID = string.Format(AirSetting.UrlCreatePid, AirCommon.CreatePid());
            var root = new JObject{
                {CommonKeys.action, 1},
                {CommonKeys.pid, strPID},
                {CommonKeys.deviceid, m_deviceName},
            };
            // Sent unencrypted as a GCM push, so the URL carries the device's GCM and FCM ids, and
            // MsgPushToDevice records the device's WakeupStatus.
            return MsgPush(dev, root, CommonKeys.devreg, intExpire, false, PushTypeEnum.GCM, "", "");
        }

        public bool SendPushPingCmd(AirDevice dev)
        {
            // Uses an expiry of 0.
            return SendPushPingCmd(dev, 0);
        }

        public bool SendPushPingCmd(AirDevice dev, int intExpire)
        {
            // The wakeup push goes first, and ret |= below makes either push's success count. With
            // no business user, the wakeup returns true, so the method logs and returns true.
            bool ret = SendWakeupCmd(dev, intExpire, "pushping");
            if (m_bizUser != null) {
                string cmd = "push_ping2";
                JObject body = new JObject {
                    {CommonKeys.type, cmd },
                    {CommonKeys.sltime, DateTimeHelper.CurrentUnixSeconds },
                    {CommonKeys.accountid, m_bizUser.AccountId },
                    {CommonKeys.pkey, AirEncryption.Shares.PublicKey },
                };
                // push_ping2 goes unencrypted as a trans_msg, carrying this side's public key and
                // the current Unix seconds.
                ret |= MsgPushNoPrivate(dev, body, CommonKeys.trans_msg, false);
            } else {
                Log.Information("[AirSocket][SendPushPingCmd()] AirSocket is NULL");
            }
            return ret;
        }

        /// <summary>
        /// 发送文字到手机端的剪切板
        /// </summary>
        /// <param name="strContent"></param>
        /// <returns></returns>
        public bool SendClipboardToPhone(string strContent)
        {
            if (m_bizUser == null)
                return true;

            bool isSendByWebSocket = false;
            // The direct route is tried only when there is exactly one business device and it is
            // on the LAN. The text is sent as base64 of its UTF-8 bytes inside URL-encoded JSON.
            if (BizDevicesCount == 1)
            {
                AirDevice dev = BizDevices[0];
                if (dev.Status == AirDeviceStatus.Lan)
                {
                    JsonObject jo = new JsonObject()
                    {
                        {AirPhoneInterface.ARGS_CLIPBOARD_CONTENT, Convert.ToBase64String (Encoding.UTF8.GetBytes (strContent))},
                    };
                    NameValueCollection nvc = new NameValueCollection()
                    {
                        {AirPhoneInterface.ARGS_DATA, WebHelper.Shares.UrlEncode(JsonParser.SaveString(jo))},
                    };
                    // The phone's reply is unwrapped with GetJsonContent for that device before
                    // parsing. An errcode of 0 counts as delivered.
                    JsonObject root = JsonParser.ParseString(GetDataFromPhone(dev, AirPhoneInterface.URL_CLIPBOARD_SET, nvc, "SetClipbroadToAndroid()").ToString().GetJsonContent(dev));
                    if (root != null)
                    {
                        isSendByWebSocket = root.GetInt(CommonKeys.errcode) == 0;
                    }
                }
            }
            // If the direct route was not tried or failed, the text goes through the server
            // instead, signed with the main token. isSendByWebSocket ends up holding whether
            // either route succeeded.
            if (!isSendByWebSocket)
            {
                long ptime = DateTimeHelper.CurrentUnixMilliseconds;
                JObject body = new JObject()
                {
                    {CommonKeys.bid, ptime},
                    {CommonKeys.type, CommonKeys.clip_share},
                    {CommonKeys.clip, strContent },
                    {CommonKeys.device_type, AirHelper.Biz_Device_Type},
                };
                isSendByWebSocket = MsgPushToSvr(m_bizUser.AccountId, body, CommonKeys.biz_push_clip, 0, AirConfig.Shares.MainToken.Token, "");
            }
            return isSendByWebSocket;
        }

        /// <summary>
        /// Builds a tag that tells concurrent workers apart. A device with id A, hash code 42, on
        /// managed thread 7 gives "A_42_7". Without a device, the current Unix milliseconds replace
        /// the id and hash.
        /// </summary>
        string GetThreadTag(AirDevice dev)
        {
            if (dev != null)
                return string.Concat(dev.DeviceID, "_", dev.GetHashCode(), "_", Thread.CurrentThread.ManagedThreadId);
            return string.Concat(DateTimeHelper.CurrentUnixMilliseconds.ToString(), "_", Thread.CurrentThread.ManagedThreadId);
        }
    }
}
