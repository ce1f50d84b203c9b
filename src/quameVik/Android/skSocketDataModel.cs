/*
 * Defines the objects passed around for socket and MQTT messaging. PushEvent groups a push message
 * with its body and data list. RSEvent carries a command with its message, body, data, error code
 * and target device. skSocketBodyForRS is the request/response body, and MqttParams describes one
 * MQTT call. Constructors give strings empty defaults, while the other reference fields stay null.
 */
using System;
using System.Collections.Generic;

namespace quameVik.Android
{
    public class PushEvent
    {
        public string Uri;
        public skSocketMsgForPush Msg;
        public skSocketBodyForPush Body;
        public List<skSocketDataForPush> Data;

        public PushEvent()
        {
            this.Uri = string.Empty;
        }
    }

    public class RSEvent : EventArgs
    {
        public string Command;
        public bool IsRequest;
        public RSErrorCode ErrorCode;

        public skSocketMsgForRS Msg;
        public skSocketBodyForRS Body;
        public skSocketDataForRS Data;

        public skDevice TargetDevice;

        public RSEvent()
        {
            this.Command = string.Empty;
        }
    }

    public class skSocketMsgForRS : skSocketMsgBase
    {
        /// <summary>
        /// Both the body and the data are typed as skSocketBodyForRS and kept as internal fields
        /// next to the members inherited from skSocketMsgBase.
        /// </summary>
        internal skSocketBodyForRS _body;

        internal skSocketBodyForRS _data;
    }

    public class skSocketBodyForRS
    {
        public string ps;

        public string command;

        public string pid;

        public string data;

        public int code;

        public bool islan;

        public int status; //连接连接状态，0-对方同意，1-请求连接（被请求方需提示），2-重复登录（提示后退出），3-其他拒绝错误

        public skConnectError unattend_error_code;
        public string ak;

        public bool screen_ready;

        public string device_info;

        public skUserInfo user_info;

        public skCompanyInfo company_info;

        public int alert;

        public string type;

        public int isUser;

        public skRtcStatus status_code;

        public int gesture_mode;

        /// <summary>
        /// A few fields start away from their type defaults: screen_ready is true, alert is 1 and
        /// unattend_error_code is skConnectError.None. code, status, isUser, gesture_mode and
        /// status_code stay zero, islan stays false, and user_info and company_info stay null.
        /// </summary>
        public skSocketBodyForRS()
        {
            ps = string.Empty;

            command = string.Empty;

            pid = string.Empty;

            data = string.Empty;

            unattend_error_code = skConnectError.None;

            ak = string.Empty;

            screen_ready = true;

            device_info = string.Empty;

            alert = 1;

            type = string.Empty;
        }
    }

    public class MqttParams
    {
        public MqttMethodType MethodType;
        public Dictionary<object, object> Json;
        public string JsonString;
        public int MsgID;
        public bool IsResponse;
        public string Pid;

        public MqttParams()
        {
            this.JsonString = string.Empty;
            // MsgID starts at -1 rather than 0, and Json is left null.
            this.MsgID = -1;
            this.Pid = string.Empty;
        }
    }
}
