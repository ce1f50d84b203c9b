using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using quameVik.CoreFoundation;
using quameVik.CoreModule;

namespace quameVik.Android
{
    //发送推送类
    public class ServerPush
    {
        
        //消息ID控制器，用于往PushServer发送的消息ID唯一
        protected static int mCurrentMsgId = 0;
        /// <summary>
        /// mCurrentMsgId的锁
        /// </summary>
        protected static object mLockerMsgId = new object();
        private static skDeviceType fromDeviceType = skDeviceType.Windows;
        //推送类服务器连接地址
        static string urlPushWss = string.Empty;
        static string urlPushHost = string.Empty;

        public static skDeviceType FromDeviceType
        {
            get
            {
                return fromDeviceType;
            }
            set
            {
                fromDeviceType = value;
            }
        }
        public static string UrlPushWss
        {
            get
            {
                return urlPushWss;
            }
            set
            {
                urlPushWss = value;
            }
        }

        public static string UrlPushHost
        {
            get
            {
                return urlPushHost;
            }
            set
            {
                urlPushHost = value;
            }
        }
        public static string GetPushKey(skDeviceType type, string deviceID)
        {
            int freq = 803;
            switch (type)
            {
                case skDeviceType.Android:
                    freq = 100;
                    break;
                case skDeviceType.Windows:
                case skDeviceType.Mac:
                    freq = 200;
                    break;
                case skDeviceType.Web:
                    freq = 300;
                    break;
                case skDeviceType.IOS:
                    freq = 400;
                    break;
                case skDeviceType.Chrome:
                    freq = 302;
                    break;
                case skDeviceType.Friend:
                    freq = 201;
                    break;
                case skDeviceType.BIZ_Android:
                    freq = 801;
                    break;
                case skDeviceType.BIZ_IOS:
                    freq = 802;
                    break;
                case skDeviceType.BIZ_Windows:
                case skDeviceType.BIZ_Mac:
                    freq = 803;
                    break;
                case skDeviceType.BIZ_Web:
                    freq = 804;
                    break;
                case skDeviceType.BizNms:
                    break;
                case skDeviceType.RemoteAssistAndroid:
                case skDeviceType.RemoteAssistWindows:
                    freq = 713;
                    break;
                default:
                    break;
            }
            return string.Format("push-{0}-{1}-{2}", MyWebUrl.IsTest ? "test" : "public", freq, deviceID);
        }
        public static string Salt {
            get {
                return "PUSH_SALT_PLACEHOLDER";
            }
        }

        public static string GetPushToken(string pushKey)
        {
            string etoken = Common.GetMd5Hex(pushKey + Salt);
            return Common.GetMd5Hex(Salt + etoken);
        }

        public static bool GetUrlFromLB(skDeviceType type, string userDeviceID) {
            bool ret = false;
            try {
                string rtv = string.Empty;
                skLbsInfo obj = ServerTool.GetDataByType<skLbsInfo>(
                    string.Format(AirSetting.UrlPushLB,userDeviceID, GetPushKey(type,userDeviceID))
                    );
                if (obj != null && obj.code == 1) {
                    if (!string.IsNullOrEmpty(obj.push_pub_url))
                    {
                        UrlPushHost = obj.push_pub_url;
                    }
                    if (!string.IsNullOrEmpty(obj.push_wss_sub_url))
                    {
                        UrlPushWss = obj.push_wss_sub_url;
                    }
                    else if (!string.IsNullOrEmpty(obj.push_wss_sub_url_bak))
                    {
                        UrlPushWss = obj.push_wss_sub_url_bak;
                    }

                }
            }
            catch (Exception e) {
                Common.LogException(e, "GetPushUrl");
            }
            return ret;
        }

        /// <summary>
        /// 获取推送用的WS的URL
        /// 如果已经取得过，为了性能，将保存在UrlPushWss中
        /// 因此运行期间以保存的UrlPushWss为准
        /// </summary>
        public static string GetPushUrl(skDeviceType type, string userDeviceID)
        {
            if (string.IsNullOrEmpty(UrlPushWss)) {
                GetUrlFromLB(type,userDeviceID);
            }
            return UrlPushWss;
        }

        public static string GetPushHostUrl(skDeviceType type, string userDeviceID)
        {
            if (string.IsNullOrEmpty(UrlPushHost))
            {
                GetUrlFromLB(type, userDeviceID);
            }
            return UrlPushHost;
        }

        private static string GetPushMsgID()
        {
            int msgId = -1;
            lock (mLockerMsgId)
            {
                mCurrentMsgId += 1;
                msgId = mCurrentMsgId;
            }
            return msgId.ToString();
        }

        private static string SendPushMessage(string body, skDevice dev = null, string mType = "type", int msgExpire = 0,string apnMsg = "")
        {
            string pushHost = GetPushHostUrl(FromDeviceType,MyApp.Current.device_id);
            string baseUrl = string.Format("{0}/push/msg",pushHost);
            string pushKey = dev != null ? ServerPush.GetPushKey(dev.device_type,dev.device_id) : GetPushKey(FromDeviceType, ServerAPI.UID);
            string token = ServerPush.GetPushToken(pushKey);
            string pushKeyMe = GetPushKey(FromDeviceType, ServerAPI.UID);
            Dictionary<object, object> queryString = MyApp.GetAppUserData(ServerAPI.RunType);
            queryString.Add("to_id", pushKey);
            queryString.Add("token", token);
            queryString.Add("mType", mType);
            queryString.Add("msg_expire", msgExpire);
            queryString.Add("from_id", ServerAPI.Session);
            queryString.Add("from_info", pushKeyMe);
            queryString.Add("ptype", "class quameVik.Android.skMsg%2C");
            if (dev != null) {
                queryString.Add("pubkey_md5", dev.pubkeyMd5);
                if (CheckIsWakeup(mType)) {
                    queryString.Add("gcm_id", dev.gcm_id);
                    queryString.Add("fcm_id", dev.fcm_id);
                    queryString.Add("apns_type", "iPhonePushInfo");
                }
                if (!string.IsNullOrEmpty(apnMsg) && dev.device_type.ToString().ToLower().Contains("ios")) {
                    queryString.Add("apns_device_token", dev.apns_device_token);
                    queryString.Add("apns_msg", apnMsg);
                    queryString["ptype"] = "iPhonePushInfo";
                }
            }
            Uri uri = ServerTool.CreateUrl(baseUrl, queryString);
            string result = ServerTool.GetDataString(uri, body, 25);
            return result;
        }

        private static string SendBizPushMessage(string body, skDevice dev = null, string mType = "type", int msgExpire = 0, string apnMsg = "") {
            string pushHost = GetPushHostUrl(FromDeviceType, MyApp.Current.device_id);
            string baseUrl = string.Format("{0}/push/biz_msg_no_crypt", pushHost);
            //注意：和上面的不一样，aid，token为生成好的串，不用自己算。
            string token = ServerPush.GetPushToken(dev.device_id);
            Dictionary<object, object> queryString = MyApp.GetAppUserData(ServerAPI.RunType);
            queryString.Add("aid", dev.fid);//因为是往好友推送，所以to是加入的aid
            queryString.Add("token", ServerPush.GetPushToken(dev.fid));
            queryString.Add("payload", body);
            queryString.Add("timeout", MyWebUrl.IsTest ? "false" : "true");
            queryString.Add("biz_type", "biz_push");
            queryString.Add("msg_expire", msgExpire);
            Uri uri = ServerTool.CreateUrl(baseUrl, queryString);
            string result = ServerTool.GetDataString(uri, body, 25);
            return result;
        }

        public static skSocketMsgForPush Send(string pType, object objBody, skDevice dev = null, string mType = "", int msgExpire = 0, string apnMsg = "")
        {
            skSocketMsgForPush push = null;
            if (objBody == null)
            {
                Common.LogException("objBody为空，无法进行推送");
                return push;
            }

            if (String.IsNullOrEmpty(mType))
            {
                mType = "login";
            }

            string strBody = string.Empty;

            if (objBody is IJsonType)
            {
                strBody = JsonParser.SaveString((IJsonType)objBody);
            }
            else if (objBody is String)
            {
                strBody = (String)objBody;
            }
            else if (objBody.GetType().IsClass)
            {
                strBody = MyJson.SerializeToJsonString(objBody);
            }
            else
            {
                Common.LogException("ServerPush: objBody不是类，无法处理");
                return push;
            }

            string pushMsgId = GetPushMsgID();


            
            //生成要传输的信封对象
            push = new skSocketMsgForPush()
            {
                from = skDeviceType.PushNote.ToString(),
                bid= string.Format("Push-{0}-{1}-{2}", MyApp.Current.device_type,
                                                        DateTime.UtcNow.ToString(Common.FormatLongDateTime),
                                                        pushMsgId),
                ver = Common.GetSoftVersionInt().ToString(),
                ptype = pType,
                body = strBody
            };
            Dictionary<object, object> data_dict = MyJson.SerializeToDictionary(push);
            data_dict["pbody"] = MyJson.ConvertFromJsonString(strBody);
            //去掉空或者0的。
            clean_body_data(data_dict);

            string msg = MyJson.SerializeToJsonString(data_dict);
            MyLog.LogFile(msg,"PushMessage");


            bool retryEncryptPush = false;
            bool sendByEncToAdmin = true;
            PushArgs ret;
            while (true) {
                if (sendByEncToAdmin && CheckNeedEncrypt(pType))
                {
                    if (dev != null && !string.IsNullOrEmpty(dev.pubkey)) {
                        data_dict["pub_scheme"] = "asym";
                        data_dict["pbody"] = AES.EncryptForPush(strBody, dev.pubkey);
                        data_dict["pubkey_md5"] = dev.pubkeyMd5;
                    }
                    else
                    {
                        data_dict["pub_scheme"] = "";
                        data_dict["pbody"] = AES.EncryptToHexStringForUser(strBody);
                    }
                    
                }
                else
                {   
                    //AirSecurity 没有走加密通道， 则该字段表明以非加密通道推送。
                    data_dict["pub_scheme"] = "none";
                    data_dict["pbody"] = MyJson.ConvertFromJsonString(strBody);
                }

                string newMsg = MyJson.SerializeToJsonString(data_dict);
                string ret_push = String.Empty;
                if (dev != null && dev.from == AirTransferFrom.Friend)
                {
                    ret_push = SendBizPushMessage(newMsg, dev, mType, msgExpire, apnMsg);
                }
                else
                {
                    ret_push = SendPushMessage(newMsg, dev, mType, msgExpire, apnMsg);
                }

                //返回如果为空串，则是碰到超时并重试三次仍不为都不为正确格式的串，直接返回，不做处理
                if (String.IsNullOrEmpty(ret_push))
                {
                    Common.LogException("PushServer: TimeOut and Retry 3 Fails");
                    return push;
                }

                ret = MyJson.DeserializeFromJsonString<PushArgs>(ret_push);

                if (ret == null) 
                {
                    //返回空则结束本次发送
                    return push;
                }

                if (ret.ret != PushCode.PubKeyFailed || String.IsNullOrEmpty(ret.new_pubkey))
                {
                    break;
                }

                if (retryEncryptPush == false)
                {
                    if (dev != null)
                    {
                        dev.pubkey = ret.new_pubkey;
                    }
                    retryEncryptPush = true;
                }
                else
                {
                    if (sendByEncToAdmin){
                        sendByEncToAdmin = false;
                    }
                    else {
                        //已经试过非加密通道发送并重试。则结束
                        return push;
                    }
                }
            }

            if (ret.ret == PushCode.SessionExpire)
            {
                //app证书失效， 需要重新/login
                MySocket.OnPushCallback(ret, new PushEvent() { 
                    Uri = CmdPipeCenter.CMD_PREFIX_CLOSE_NOT_EXITS
                });
            }
            else
            {
                push.Success = ret.ret == PushCode.Success;
            }

            return push;
        }

        private static void clean_body_data(Dictionary<object, object> obj)
        {

            List<string> keys = new List<string>();
            foreach (KeyValuePair<object, object> item in obj)
            {
                if (item.Value is string && String.IsNullOrEmpty((string)item.Value))
                {
                    keys.Add(item.Key.ToString());
                }
                else if (item.Value is int && (int)item.Value == 0)
                {
                    keys.Add(item.Key.ToString());
                }
                else if (item.Value is long && (long)item.Value == 0)
                {
                    keys.Add(item.Key.ToString());
                }
            }

            //遍历键名数组，将原数组中的满足条件的键删除
            foreach (String key in keys)
            {
                obj.Remove(key);
            }
        }


        protected static bool CheckIsWakeup(string mType) {
            bool ret = true;
            if (mType.ToLower().Contains("login")) {
                ret = false;
            }
            return ret;
        }


        protected static bool CheckNeedEncrypt(string pType) {

            bool ret = true;
            if (pType.StartsWith("ServerInfoRequest", StringComparison.OrdinalIgnoreCase))
            {
                ret = false;
            }
            return ret;
        }

        public static long DateTimeToTimestampSeconds(DateTime dtDate)
        {
            return Convert.ToInt64(new TimeSpan(dtDate.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks).TotalSeconds);
        }

        public static String CreatePid() {
            return Convert.ToInt64(Guid.NewGuid().ToString("N").Substring(0, 8), 16).ToString();
        }

        public static bool SendServerInfoRequest() {

            string ptype = "ServerInfoRequest";
            Dictionary<object, object> request = new Dictionary<object, object>();
            request.Add("time", ServerPush.DateTimeToTimestampSeconds(DateTime.Now));
            request.Add("ptype", ptype);
            request.Add("user_id", ServerAPI.UID);
            request.Add("pubkey", RSA.PublicKey);

            //虽然还没登录，但必须要把UID发过去给服务器
            skSocketMsgForPush push = ServerPush.Send(ptype, request);
            return push.Success;
        }


        //发送log给服务器的推送(log的实体类)
        public static bool SendBizFeedbackLogUpload(skDevice dev, int intFeedbackID)
        {
            Dictionary<object, object> body = new Dictionary<object, object>();
            body.Add("feedback_id", intFeedbackID);//这个才是日志的ID 

            Dictionary<object, object> request = new Dictionary<object, object>();
            request.Add("time", DateTimeToTimestampSeconds(DateTime.Now));
            request.Add("from_scene", "appCloud");
            request.Add("feedbackinfo", body);

            skSocketMsgForPush push = ServerPush.Send(AppArgs.PType_BizFeedbackLogUpload, request, dev);
            return push.Success;
        }

        public static bool SendLoginSubMsg(skDevice dev)
        {
            string ptype = "LoginSubMsg";
            Dictionary<object, object> request = new Dictionary<object, object>();
            request.Add("time", ServerPush.DateTimeToTimestampSeconds(DateTime.Now));
            request.Add("ptype", ptype);
            request.Add("user_id", ServerAPI.UID);
            request.Add("pubkey", RSA.PublicKey);

            skSocketMsgForPush push = ServerPush.Send(ptype, request, dev);
            return push.Success;
        }

        //发送唤醒指令消息，
        public static bool SendWakeup(skDevice dev, int intExpire)
        {
            string pid = String.Format("Push-{0}", CreatePid());
            Dictionary<object, object> body = new Dictionary<object, object>();
            body.Add("wakup_tag", 1);
            body.Add("unique_pid", pid);
            body.Add("from_id", ServerAPI.DeviceID);

            skSocketMsgForPush push = Send(typeof(skMsg).ToString(), body, dev, "Wakeup", intExpire);
            return push.Success;
        }

        public static void SendPushPing(skDevice dev)
        {
            SendLoginSubMsg(dev);
            SendWakeup(dev, 0);
        }


        public static bool SendText(skDevice dev, string msgContent)
        {
            long ipt = DateTimeToTimestampSeconds(DateTime.Now);
            //专门的聊天机制
            Dictionary<object, object> objBody = new Dictionary<object, object>();
            objBody.Add("time", ipt);
            objBody.Add("ptype", "TextMsgToMySelf");
            objBody.Add("content", msgContent);
            objBody.Add("from_name", (dev.from == AirTransferFrom.Friend ? dev.fnickname : (!string.IsNullOrEmpty(dev.name)? dev.name: dev.model)));
            objBody.Add("from_type", dev.from);
            objBody.Add("from_id", dev.from == AirTransferFrom.Nearby ? ServerAPI.DeviceID : ServerAPI.UID);
            objBody.Add("from_client_type", skDeviceType.Windows);

            string apnMsgJson = string.Empty;
            int expire = 86400;
            if (dev.faccount_type == AirAccountType.GarroVikTeam) {
                expire = 604800;
            }
            if ((dev.from == AirTransferFrom.Friend || dev.device_type == skDeviceType.IOS)){
                Dictionary<object, object> apnMsg = new Dictionary<object, object>();
                //ios端对应的结构体类名字：iPhonePushInfo
                apnMsg.Add("apns_type", "iPhonePushInfo");
                apnMsgJson = MyJson.SerializeToJsonString(apnMsg);
            }
            skSocketMsgForPush push = Send("TextMsgToMySelf", objBody, dev, "", expire, apnMsgJson);

            if (dev.faccount_type == AirAccountType.GarroVikTeam) {
                ServerAPI.AirTeamSaveMsg(push.BodyObject.pid,dev.fid, msgContent, "", skMsgType.Text, true);
            }

            return push.Success;
        }

    }
}
