/*
 * Turns the JSON header of an incoming socket message into a typed object. Convert reads the
 * common fields first: type, channel, device id, device type, transfer source, bid and version. It
 * then attaches a device description when one is present. The task type then picks one of three
 * paths. A text body is parsed into a message, a batch body is expanded into a BatchTask of
 * download TaskInfo items, and any other type is read as a single file when file_name and
 * file_length exist. IsValid reports whether one of those paths accepted the message.
 */
using System;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik
{
    public class TaskSocketHeader
    {
        /// <summary>
        /// 设备信息
        /// </summary>
        /// <value>The device.</value>
        public AirDevice Device
        {
            get;
            set;
        }

        /// <summary>
        /// UID
        /// </summary>
        /// <value>The device identifier.</value>
        public string DeviceId
        {
            get;
            set;
        }

        /// <summary>
        /// Cloud ID
        /// </summary>
        public string ChannelId
        {
            get;
            set;
        }

        /// <summary>
        /// 设备型号
        /// </summary>
        /// <value>The device model.</value>
        public string DeviceModel
        {
            get;
            set;
        }

        /// <summary>
        /// 发送方章台
        /// </summary>
        /// <value>The type of the device.</value>
        public AirDeviceType DeviceType
        {
            get;
            set;
        }

        /// <summary>
        /// 发消息类型
        /// 1 桌面是主机消息
        /// 2 连接成功
        /// 3 断开连接消息主动断开 检测tcp通讯 超时断开连接消息 kex服务器推送远程超时断开消息
        /// 4 绑定成功
        /// 5 取消连接
        /// 6 取消绑定
        /// </summary>
        /// <value>The type of the command.</value>
        public int CommandType
        {
            get;
            set;
        }

        /// <summary>
        /// 传输类型
        /// </summary>
        /// <value>The type of the transfer.</value>
        public AirTransferFrom TransferFrom
        {
            get;
            set;
        }

        /// <summary>
        /// 任务类型
        /// </summary>
        /// <value>The type of the task.</value>
        public TaskType TaskType
        {
            get;
            set;
        }

        /// <summary>
        /// 消息体
        /// </summary>
        /// <value>The message.</value>
        public string Msg
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public long FileLength
        {
            get;
            set;
        }

        public long TotalLength
        {
            get;
            set;
        }

        public bool IsDir
        {
            get;
            set;
        }

        /// <summary>
        /// Read from "bid" for every message, but the single-file path replaces it with
        /// "unique_id". Batch parsing uses it as the batch identity.
        /// </summary>
        public long Bid
        {
            get;
            set;
        }

        /// <summary>
        /// 批量传输的任务id
        /// 只在图片和视频的批量传输中有作用
        /// </summary>
        public long BatchId
        {
            get;
            set;
        }

        /// <summary>
        /// 传输版本
        /// ver = 2 表示可以用短连接传递
        /// </summary>
        /// <value>The ver.</value>
        public int Ver
        {
            get;
            set;
        }

        /// <summary>
        /// Set only inside Convert, and only when a type-specific path accepts the message. A
        /// header built with the constructor or from null JSON stays false.
        /// </summary>
        public bool IsValid
        {
            get;
            set;
        }
        /// <summary>
        /// TaskVerifyType = 1 需要手机端验证
        /// TaskVerifyType = 0 则电脑端直接接受
        /// </summary>
        /// <value>The verify status.</value>
        public TaskVerifyType VerifyStatus
        {
            get;
            set;
        }

        public BatchTask BatchTask
        {
            get;
            set;
        }

        /// <summary>
        /// 事件字符串
        /// </summary>
        /// <value>The event string.</value>
        public string EventString
        {
            get;
            set;
        }

        /// <summary>
        /// 是否跳过验证
        /// </summary>
        public bool IgnoreVerification { get; set; }

        public TaskSocketHeader()
        {
        }

        /// <summary>
        /// Never returns null. Missing or failing input yields a header with whatever fields were
        /// filled before parsing stopped.
        /// </summary>
        public static TaskSocketHeader Convert(JsonObject json)
        {
            TaskSocketHeader header = new TaskSocketHeader();

            try
            {
                // Null JSON returns an empty header whose IsValid is false.
                if (json != null)
                {
                    // Read first because every branch below depends on it.
                    header.TaskType = (TaskType)json.GetInt("type");

                    header.ChannelId = json.GetString("channel_id");
                    header.DeviceId = json.GetString("unique_device_id");
                    header.DeviceType = (AirDeviceType)json.GetInt("device_type");
                    header.TransferFrom = (AirTransferFrom)json.GetInt("transfer_from");
                    header.Bid = json.GetLong("bid");
                    header.Ver = json.GetInt("ver");


                    if (json.ContainsKey("device_info"))
                    {
                        // convertDevice returns null for a value that is not a JSON object, and
                        // the copies below are then skipped.
                        header.Device = convertDevice(json["device_info"]);

                        if (header.Device != null)
                        {
                            // When the unique device id is empty the channel id stands in for it.
                            // The numeric version is stored as the device's AppVersion text, so
                            // ver 2 becomes "2".
                            header.Device.DeviceID = header.DeviceId.IsEmpty() ? header.ChannelId : header.DeviceId;
                            header.Device.AppVersion = header.Ver.ToString();
                            header.Device.DeviceType = header.DeviceType;
                            header.Device.TransferFrom = header.TransferFrom;
                        }
                    }

                    // The body of an event stays a raw string. An event header still reaches the
                    // single-file check further down, which applies only when file_name and
                    // file_length are present.
                    if (header.TaskType == TaskType.Event)
                    {
                        if (json.ContainsKey("body"))
                        {
                            header.IsValid = true;
                            header.EventString = json.GetString("body");
                        }
                    }

                    // The body holds JSON in string form and is parsed a second time. The message
                    // counts as valid only when that parse returns an object.
                    if (header.TaskType == TaskType.Text)
                    {
                        if (json.ContainsKey("body"))
                        {
                            JsonObject msgJson = JsonParser.ParseString(json["body"].ToString());
                            if (msgJson != null)
                            {
                                header.IsValid = true;
                                header.Msg = msgJson.GetString("msg");
                                header.DeviceModel = msgJson.GetString("device_model");
                                header.CommandType = msgJson.GetInt("command_type");
                            }
                        }

                    }
                    else if (header.TaskType == TaskType.Batch)
                    {

                        // A batch counts as valid even without a body or a list. BatchTask stays
                        // null unless the list has at least one entry.
                        header.VerifyStatus = (TaskVerifyType)json.GetInt("verify_status");
                        header.IsValid = true;

                        if (json.ContainsKey("body"))
                        {
                            JsonObject msgJson = JsonParser.ParseString(json["body"].ToString());
                            if (msgJson != null && msgJson.ContainsKey("list"))
                            {
                                JsonArray list = msgJson["list"] as JsonArray;
                                if (list != null && list.Count > 0)
                                {
                                    BatchTask batch = new BatchTask();
                                    batch.Identity = header.Bid.ToString();

                                    // Each entry becomes a download task that cannot be retried
                                    // and is tied to the batch through the Bid text. An entry that
                                    // is not an object throws on first use, the catch logs it, and
                                    // BatchTask is never assigned because that happens after the
                                    // loop.
                                    foreach (var item in list)
                                    {
                                        var nn = item as JsonObject;
                                        var ti = new TaskInfo();
                                        ti.Identify = nn.GetLong("unique_id").ToString();
                                        ti.IsDirectory = nn.GetInt("is_dir") == 1;
                                        ti.FileName = nn.GetString("file_name");
                                        ti.FileSize = nn.GetLong("file_length");
                                        ti.IsDownload = true;
                                        ti.AllowsRetry = false;
                                        ti.BatchIdentity = batch.Identity;
                                        ti.TransferFrom = header.TransferFrom;

                                        batch.Add(ti);
                                    }

                                    header.BatchTask = batch;
                                }
                            }
                        }

                    }
                    else if (json.ContainsKey("file_name") && json.ContainsKey("file_length"))
                    {
                        header.IsValid = true;

                        header.IsDir = json.GetInt("is_dir") == 1;
                        header.FileName = json.GetString("file_name");
                        header.FileLength = json.GetLong("file_length");
                        header.TotalLength = json.GetLong("total_length");
                        // This overwrites the "bid" value read above, so the single-file Bid comes
                        // from "unique_id".
                        header.Bid = json.GetLong("unique_id");
                        header.VerifyStatus = (TaskVerifyType)json.GetInt("verify_status");
                        header.BatchId = json.GetLong("batch_id");
                        header.IgnoreVerification = json.GetBool("ignoreVerification");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TaskSocketHeader.Convert");
            }

            return header;
        }

        /// <summary>
        /// Builds a device only from a JSON object and marks it as on the LAN with the given local
        /// address and port. Any other input gives null.
        /// </summary>
        private static AirDevice convertDevice(IJsonType json)
        {
            AirDevice device = null;
            if (json != null && json.JsonTypeCode == JsonTypeCode.Object)
            {
                JsonObject root = json as JsonObject;
                if (root != null)
                {
                    device = new AirDevice();
                    device.AccountId = root.GetString("account_id");
                    device.Mail = root.GetString("mail");
                    device.NickName = root.GetString("nick_name");
                    device.Name = root.GetString("name");
                    device.Model = root.GetString("model");
                    device.NetOption = new AirNetOption { IPAddress = root.GetString("local_ip"), FilePort = root.GetInt("local_port") };
                    device.Status = AirDeviceStatus.Lan;
                    // A missing nickname is derived from the mail address when one is present.
                    if (device.NickName.IsEmpty() && !device.Mail.IsEmpty())
                    {
                        device.NickName = AirHelper.GetNickName(device.Mail);
                    }

                }
            }

            return device;
        }
    }
}
