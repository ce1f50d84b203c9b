/*
 * Turns a JSON object received over a socket into a TaskSocketHeader describing a text message, an
 * event, a batch of files or a single file, depending on TaskType. Convert reads the common
 * routing fields first and builds an AirDevice through ConvertDevice when a "Device" object is
 * present. It then fills only the fields of the branch that matches the task type. IsValid reports
 * whether a usable payload was found, and any exception is logged while the partly filled header
 * is still returned.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace GarroVik
{
	/// <summary>
	///  Task 通过 Socket 传输数据的格式
	/// </summary>
	public class TaskSocketHeader
	{
		public AirDevice Device { get; set; } = null;
		public string DeviceId { get; set; } = null;
		public string ChannelId { get; set; } = null;
		public string DeviceModel { get; set; } = null;
		public AirDeviceType DeviceType { get; set; } = AirDeviceType.Android;
		public int CommandType { get; set; } = -1;
		public AirTransferFrom TransferFrom { get; set; } = AirTransferFrom.Net;

		public TaskType TaskType { get; set; } = TaskType.Text;
		public string Msg { get; set; } = null; //文本消息
		public string FileName { get; set; } = null;
		public long FileLength { get; set; } = 0L;
		public long TotalLength { get; set; } = 0L;
		public bool IsDir { get; set; } = false;
		public long Bid { get; set; } = 0L; //0 = 单文件 >0 批量文件
		public long BatchId { get; set; } = 0L;
		public int Ver { get; set; } = 0;
		public bool IsValid { get; set; } = false;
		public TaskVerifyType VerifyStatus { get; set; } = TaskVerifyType.None;
		public BatchTask BatchTask { get; set; } = null;
		public string EventString { get; set; } = null;
		public bool IgnoreVerification { get; set; } = false;

		/// <summary>
		/// 尝试将数据转换成 TaskSocketHeader
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		public static TaskSocketHeader Convert(JsonObject json)
		{
			// The header is created before the try block, so callers get a non-null result even
			// when json is null or parsing throws; only IsValid tells a usable header from an
			// empty one.
			var taskHeader = new TaskSocketHeader();

			try
			{
				if (json != null)
				{
					taskHeader.TaskType = (TaskType)json.GetInt("TaskType");
					taskHeader.ChannelId = json.GetString("ChannelId");
					taskHeader.DeviceId = json.GetString("DeviceId");
					taskHeader.DeviceType = (AirDeviceType)json.GetInt("DeviceType");
					taskHeader.TransferFrom = (AirTransferFrom)json.GetInt("TransferFrom");
					taskHeader.Bid = json.GetLong("Bid");
					taskHeader.Ver = json.GetInt("Ver");


					if (json.ContainsKey("Device"))
					{
						taskHeader.Device = ConvertDevice(json["Device"]);
						if (taskHeader.Device != null)
						{
							// A device with no DeviceId falls back to ChannelId as its identity,
							// so Device.DeviceID is filled whenever either value is present.
							taskHeader.Device.DeviceID = taskHeader.DeviceId.IsEmpty() ? taskHeader.ChannelId : taskHeader.DeviceId;
							taskHeader.Device.AppVersion = taskHeader.Ver.ToString();
							taskHeader.Device.DeviceType = taskHeader.DeviceType;
							taskHeader.Device.TransferFrom = taskHeader.TransferFrom;
						}
					}

					// This check is separate from the if/else chain below, so an Event header that
					// also carries FileName and FileLength goes through the single-file branch as
					// well.
					if (taskHeader.TaskType == TaskType.Event && json.ContainsKey("Data"))
					{
						taskHeader.IsValid = true;
						taskHeader.EventString = json.GetString("Data");
					}

					if (taskHeader.TaskType == TaskType.Text)
					{
						if (json.ContainsKey("Data"))
						{
							// For text tasks, "Data" holds a nested JSON document that is parsed
							// again from its string form, and Msg, DeviceModel and CommandType
							// come from it.
							var d = JsonParser.ParseString(json["Data"].ToString());
							if (d != null)
							{
								taskHeader.IsValid = true;
								taskHeader.Msg = d.GetString("Msg");
								taskHeader.DeviceModel = d.GetString("DeviceModel");
								taskHeader.CommandType = d.GetInt("CommandType");
							}
						}
					}
					else if (taskHeader.TaskType == TaskType.Batch)
					{
						// A batch header is marked valid even when "Data" or its "Tasks" array is
						// missing or empty; in that case BatchTask stays null.
						taskHeader.VerifyStatus = (TaskVerifyType)json.GetInt("VerifyStatus");
						taskHeader.IsValid = true;

						if (json.ContainsKey("Data"))
						{
							var d = JsonParser.ParseString(json["Data"].ToString());
							if (d != null && d.ContainsKey("Tasks"))
							{
								var tasks = d["Tasks"] as JsonArray;
								if (tasks != null && tasks.Count > 0)
								{
									var batch = new BatchTask();
									// Every TaskInfo in the batch points back to it through
									// BatchIdentity, which is the header's Bid as text, so Bid 42
									// gives Identity "42".
									batch.Identity = taskHeader.Bid.ToString();

									foreach (IJsonType taskd in tasks)
									{
										// Each array element is read as an object; an element of
										// another type makes the following reads throw, and the
										// catch below ends the whole conversion.
										var info = taskd as JsonObject;
										var t = new TaskInfo();
										t.Identify = info.GetLong("id").ToString(); //这个需要保存起来删除和查询
										t.IsDirectory = info.GetInt("IsDir") == 1;
										t.FileName = info.GetString("FileName");
										t.FileSize = info.GetLong("FileLength");
										t.IsDownload = true;
										t.AllowsRetry = false; //手机上传的都不自动重试，重试需要用户操作
										t.BatchIdentity = batch.Identity;
										t.TransferFrom = taskHeader.TransferFrom;

										batch.Add(t);
									}

									taskHeader.BatchTask = batch;
								}
							}
						}
					}
					else if (json.ContainsKey("FileName") && json.ContainsKey("FileLength"))
					{
						taskHeader.IsValid = true;

						taskHeader.IsDir = json.GetInt("IsDir") == 1;
						taskHeader.FileName = json.GetString("FileName");
						taskHeader.FileLength = json.GetLong("FileLength");
						taskHeader.TotalLength = json.GetLong("TotalLength");
						// In the single-file branch Bid is replaced by the "id" field, overwriting
						// the value read from "Bid" earlier.
						taskHeader.Bid = json.GetLong("id");
						taskHeader.VerifyStatus = (TaskVerifyType)json.GetInt("VerifyStatus");

						taskHeader.BatchId = json.GetLong("BatchId");

						taskHeader.IgnoreVerification = json.GetBool("IgnoreVerification");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TaskSocketHeader.Convert 失败");
			}

			return taskHeader;
		}

		/// <summary>
		/// Returns null unless the value is a JSON object, which leaves the header's Device null as
		/// well.
		/// </summary>
		static AirDevice ConvertDevice(IJsonType jsonValue)
		{
			AirDevice device = null;

			if (jsonValue != null && jsonValue.JsonTypeCode == JsonTypeCode.Object)
			{
				var d = jsonValue as JsonObject;
				if (d != null)
				{
					device = new AirDevice();
					device.AccountId = d.GetString("AccountId");
					device.Mail = d.GetString("Mail");
					device.NickName = d.GetString("NickName");
					device.Name = d.GetString("Name");
					device.Model = d.GetString("Model");
					device.NetOption = new AirNetOption()
					{
						IPAddress = d.GetString("IPAddress"),
						FilePort = d.GetInt("FilePort")
					};
					device.Status = AirDeviceStatus.Lan;

					// An empty nickname is derived from the mail address only when a mail address
					// is present.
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
