/*
 * Runs one file, folder or text transfer task on a background thread, using one of three routes: a
 * cloud upload, a remote-support upload, or a direct TCP send to a device on the local network.
 * Start hands control to ThreadAction, which picks the route from the task's device, type and
 * flags. The cloud routes fetch encrypted upload authorisation and then either pass block uploads
 * to BlkputClient or post one multipart body through NSUrlConnection. The TCP routes use a
 * length-prefixed JSON handshake followed by raw file bytes. Status and progress flow back through
 * ChangeStatus, TaskChanged and Callback to TaskUpdate subscribers, while sTime and
 * currentReportValue throttle progress reports to about once per second.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Serilog;
using Foundation;


namespace GarroVik
{
	public class TaskAction
	{
		#region Event
		/// <summary>
		/// Raised with the task as sender for every status or progress report; the constructor
		/// assigns its optional delegate directly, so it becomes the sole handler at that point.
		/// </summary>
		public event TaskActionDelegate TaskUpdate;
		#endregion

		#region 变量
		/// <summary>
		/// Supplies the signed-in user, device IDs and session token; the text, cloud and TCP paths
		/// all dereference it, so it has to be set before Start.
		/// </summary>
		public AirSocket Socket;
		/// <summary>
		/// Cloud-type codes matched against the "cloudtype" value of authorisation replies to
		/// decide how block credentials or multipart form fields are read.
		/// </summary>
		public const string AMAZON_CLOUD = "a";
		public const string QINIU_CLOUD = "q";
		public const string LOCAL_CLOUD = "f";

		/// <summary>
		/// The task being transferred; every path reads its flags and writes its status, progress
		/// and cloud credentials back into it.
		/// </summary>
		private TaskInfo task;
		/// <summary>
		/// Created only once block-upload credentials are valid, and kept so UnBind can stop it.
		/// </summary>
		private BlkputClient bClient;

		/// <summary>
		/// Used only to marshal NSUrlConnection creation onto the main thread.
		/// </summary>
		private NSObject taskObject = new NSObject ();

		// for http connection 
		private NSUrlConnection conn;

		// for speed
		private DateTime sTime = DateTime.Now;
		/// <summary>
		/// Seconds since sTime at the last progress report; a new report is made only when elapsed
		/// time is at least one second past this value.
		/// </summary>
		double currentReportValue;

		/// <summary>
		/// Passed to every TBUrlConnectionDelegate this class creates.
		/// </summary>
		public bool GatherData = true;
		#endregion

		#region 外部属性
		/// <summary>
		/// Read-only access to the task, which is assigned only in the constructor.
		/// </summary>
		public TaskInfo Task {
			get { return task; }
		}
		#endregion

		#region 构造函数
		public TaskAction (TaskInfo task, TaskActionDelegate taskUpdate = null)
		{
			this.task = task;
			if (taskUpdate != null) {
				this.TaskUpdate = taskUpdate;
			}

		}

		/// <summary>
		/// Runs ThreadAction on a BackgroundWorker thread, so Start returns immediately and results
		/// arrive later through TaskUpdate.
		/// </summary>
		public void Start() {
			BackgroundWorker worker = new BackgroundWorker ();
			worker.DoWork += ThreadAction;
			worker.RunWorkerAsync ();
		}
		#endregion

		#region 外部function
		/// <summary>
		/// Tears down any live HTTP connection or block upload first so no further progress
		/// arrives, then reports Cancel, which ChangeStatus applies only while task.IsNotCancel
		/// holds.
		/// </summary>
		public void Cancel() {
			UnBind ();
			ChangeStatus (TaskStatusEnum.Cancel);
		}

		/// <summary>
		/// Same teardown as Cancel, but the task is reported as Failed.
		/// </summary>
		public void Stop() {
			UnBind ();
			ChangeStatus (TaskStatusEnum.Failed);
		}
		#endregion

		#region 开启线程，发送文件／夹 业务逻辑
		/// <summary>
		/// Remote-support path. A download is a plain GET of Download_Url. An upload asks
		/// GetSOSAuth for authorisation and then either starts a block upload or posts one
		/// multipart body built by FillTaskData.
		/// </summary>
		void RemoteSupportStart() {
			try {

				// Create Request
				NSMutableUrlRequest request;

				// 获取授权码
				task.SizeLimit = false;
				// Block mode is forced when the remote-support user's country compares equal to
				// the current locale's country code; otherwise files at or above AWSBlockSize use
				// blocks.
				if (Socket.RSUser.Country.Compare (NSLocale.CurrentLocale.CountryCode)) {
					task.IsBlock = true;
				} else {
					task.IsBlock = task.FileSize >= AirConfig.Shares.AWSBlockSize;
				}

				// Multipart body for the single-request upload; FillTaskData replaces it, and a
				// null result marks the task failed.
				NSMutableData responedData = new NSMutableData ();

				// 创建 request
				request = new NSMutableUrlRequest () {
					CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy,
					TimeoutInterval = 20
				};


				// Status must be Start before GetSOSAuth runs, because it only contacts the server
				// in that state, and the final check that launches the connection also requires
				// it.
				ChangeStatus (TaskStatusEnum.Start);

				if (task.IsDownload) {
					// 下载Download_Url文件
					string url = task.Download_Url;

					request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData;
					request.HttpMethod = "GET";
					request.Url = url.ToNSUrl(true);
					Log.Information ("RS download file:", url);
				} else {
					Log.Information ("RS upload file:", task.FileName, task.Device.Info);

					request.HttpMethod = "POST";

					// 首先获取授权数据
					JsonObject data = null;
					JsonObject blockItems = null;

					// 区块上传需要特殊处理，如果是AWS，在转到其他云上
					if (task.IsValid == false || task.IsBlock == false) {
						string json = GetSOSAuth (task);
						data = JsonParser.ParseString (json);
						
						// Only a parsed reply with code 1 counts as success; a missing or
						// unparsable reply, or any other code, fails the task here.
						if (data != null && data.GetCodeValue () == 1) {

							JsonArray items = data.GetArray ("items");


							if (items != null && items.Count > 0) {
								// Only the first item is used; it carries the download and
								// thumbnail URLs and an expiry given in seconds.
								blockItems = items [0] as JsonObject;

								task.Download_Url = blockItems.GetString ("url", false);
								task.Thumb_Url = blockItems.GetString ("thumb_url", false);
								task.ExpireTime = DateTimeHelper.ToLocaltimeFromSeconds (blockItems.GetLong ("expiretime"));

								// A repeat value of 0 finishes the task without uploading
								// anything, unless it was cancelled or deleted meanwhile.
								if (blockItems.GetInt ("repeat") == 0 &&
								    task.Status != TaskStatusEnum.Cancel &&
								    task.Status != TaskStatusEnum.Deleted) {
									task.SetComplete ();
									Callback ();
									return;
								}

							}


						}else{


							ChangeStatus(TaskStatusEnum.Failed);

							return;}
					}

					// 启动时间
					sTime = DateTime.Now;
					// Resetting the clock and the last-report mark here makes speed and the
					// one-second throttle in TaskChanged measure from the upload start, not from
					// authorisation.
					currentReportValue = 0;

					// AWS
					if (task.IsBlock) {
						// Credentials are read from the auth item only when the task lacks valid
						// ones; an unknown cloud type fails the task.
						if (task.IsValid == false && blockItems != null) {
							task.CloudType = blockItems.GetString ("cloudtype", false);
							Log.Information ("Check CloudType", task.IsBlock, task.CloudType);

							switch (task.CloudType) {
							case AMAZON_CLOUD:


								// Amazon credentials arrive as a Base64 XML document;
								// SaveTokenAndKey fills bucket, key and token, and IsValid is
								// checked afterwards to catch a payload that yielded none.
								SaveTokenAndKey (blockItems.GetString ("outputs", false));

								if (!task.IsValid)
									ChangeStatus (TaskStatusEnum.Failed);


								break;

							case QINIU_CLOUD:
								if (!task.IsValid) {
									// Qiniu credentials are read from the item's nested info
									// object.
									JsonObject cloudInfo = blockItems ["info"] as JsonObject;

									task.CloudKey = cloudInfo.GetString ("key", false);
									task.CloudToken = cloudInfo.GetString ("token", false);

								}
								break;

							default:
								ChangeStatus (TaskStatusEnum.Failed);
								break;
							}
						}

						// Block uploads hand off entirely to BlkputClient; when credentials could
						// not be set up the method returns with no upload started, and a reply
						// with no items fails the task.
						if (task.IsValid) {

							// BlkputClient reports progress and status into TaskChanged, and
							// UnBind can stop it through bClient.
							this.bClient = new BlkputClient (task, TaskChanged);
							this.bClient.Start ();


						} else if (blockItems == null) {
							ChangeStatus (TaskStatusEnum.Failed);
						}
						return;
					}
						
					// Non-block path: FillTaskData sets the target URL, form fields and cloud key
					// and token, and returns the multipart body through responedData.
					FillTaskData (blockItems, ref responedData, ref request);

					if (responedData == null) {
						task.Status = TaskStatusEnum.Failed;
					}

					// A failed or already completed task is reported once, and no request is sent.
					if (task.Status == TaskStatusEnum.Failed || task.Status == TaskStatusEnum.Completed) {
						Callback ();
						return;

					}

					request.Body = responedData;
				}

				// 启动上传
				if (task.Status == TaskStatusEnum.Start) {
					// The request is sent only while the status is still Start, so a status change
					// made during authorisation stops it; TBUrlConnectionDelegate feeds progress
					// into TaskChanged.
					TBUrlConnectionDelegate connDelegate = new TBUrlConnectionDelegate (task, TaskChanged,GatherData);

					// NSUrlConnection schedules delegate callbacks on the run loop of the thread
					// that starts it, so it is created on the main thread rather than on this
					// worker thread, which returns right after.
					taskObject.BeginInvokeOnMainThread (() => {
						conn = NSUrlConnection.FromRequest (request, connDelegate);
						conn.Start ();
					});

				} 

			} catch (Exception e) {
				// Exception text accumulates in task.Error, one entry per line, across failures.
				task.Error += e.ToString () + "\r\n";
				ChangeStatus (TaskStatusEnum.Failed);
				Log.Warning (e, "AsyncSendFile");
			}
		}

		/// <summary>
		/// Cloud path for ordinary, business and log-file transfers. Uploads are checked against
		/// the user's size limit and authorised from the stored business data or from
		/// GetUploadAuth. They are then sent either as a block upload or as one multipart POST
		/// built by sosTaskData.
		/// </summary>
		void CloudStart() {
			try {

				// With no valid socket the limit is 0, so any non-empty file subject to SizeLimit
				// is rejected as LengthLimit.
				long maxFileSize = Socket.Invalid () ? 0 : Socket.UserMaxFileSize;

				// Log files always use blocks and skip the size limit. Business sends follow the
				// remote-support country rule, but never use blocks when task.IsLocalCloud holds.
				// Everything else uses blocks only above StartBlockSize, so a file of exactly that
				// size goes in one request.
				if (task.TransferFrom == AirTransferFrom.LogFile) {
					task.IsBlock = true;
					task.SizeLimit = false;
				} else if (task.TransferFrom == AirTransferFrom.BizSendFile) {
					task.SizeLimit = false;
					if (Socket.BizUser.Country.Compare (NSLocale.CurrentLocale.CountryCode)) {
						task.IsBlock = true;
					} else {
						task.IsBlock = task.FileSize >= AirConfig.Shares.AWSBlockSize;
					}

					if (task.IsLocalCloud) {
						task.IsBlock = false;
					}
				} else {
					task.IsBlock = task.FileSize > AirConfig.Shares.StartBlockSize;
				}

				NSMutableData responedData = new NSMutableData ();

				// 创建 request
				NSMutableUrlRequest request = new NSMutableUrlRequest () {
					CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy,
					TimeoutInterval = 20
				};

				ChangeStatus (TaskStatusEnum.Start);

				if (task.IsDownload) {
					string url = task.Url;

					request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData;
					request.HttpMethod = "GET";
					request.Url = url.ToNSUrl (true);
					Log.Information ("Download file:", url);
				} else {
					Log.Information ("RS upload file:", task.FileName, task.Device.Info);

					if (task.SizeLimit && task.FileSize > maxFileSize) {
						ChangeStatus (TaskStatusEnum.LengthLimit);
						return;
					}

					request.HttpMethod = "POST";

					// 首先获取授权数据
					JsonObject data = null;

					if (task.IsValid == false || task.IsBlock == false) {
						// Business sends reuse the auth reply already stored on the task instead
						// of asking the server.
						string json = task.TransferFrom == AirTransferFrom.BizSendFile ? task.UploadAuth_Data : GetUploadAuth (task);
						data = JsonParser.ParseString (json);

						if (data != null) {
							task.CloudType = data.GetString ("cloudtype", false);
							// A local-cloud reply switches to a single request, overriding the
							// block choice made above.
							if (task.CloudType.Compare (XmlConfigConstant.AWS_LOCAL_CLOUD)) {
								task.IsBlock = false;
							}

							// For non-business sends, a reply lacking cloudtype or data is not an
							// upload grant. If its code reports success, the file counts as
							// already on the cloud and completes with an expiry seven days from
							// now; otherwise it fails. Either way the result is reported and
							// nothing is sent.
							if (task.TransferFrom != AirTransferFrom.BizSendFile && (!data.ContainsKey ("cloudtype") || !data.ContainsKey ("data"))) {
								if (task.Status != TaskStatusEnum.Cancel && task.Status != TaskStatusEnum.Deleted) {
									if (JSonHelper.IsStatSuccess (json, "code")) {
										Log.Information ("File exists on cloud", task.FileName);
										task.SetComplete ();
										task.ExpireTime = DateTime.Now.AddDays (7);
										task.CloudType = data.GetString ("cloudtype", false);
										task.CloudKey = data.GetString ("key", false);
									} else {
										task.Status = TaskStatusEnum.Failed;
									}
								}

								Callback ();
								return;
							}
						} else {
							ChangeStatus (TaskStatusEnum.Failed);
							return;
						}
					}

					// 启动时间
					sTime = DateTime.Now;
					currentReportValue = 0;

					if (task.IsBlock) {
						// Business sends where task.IsAmsCloud holds carry credentials in
						// Multipart_Data, decoded the same way as Amazon outputs.
						if (task.IsValid == false && task.TransferFrom == AirTransferFrom.BizSendFile && task.IsAmsCloud) {
							SaveTokenAndKey (task.Multipart_Data);
						}

						// Credentials still missing are read from the auth reply; for Qiniu they
						// come from its data object, which may be absent.
						if (task.IsValid == false && data != null) {
							task.CloudType = data.GetString ("cloudtype", false);

							switch (task.CloudType) {
							case AMAZON_CLOUD:
								SaveTokenAndKey (data.GetString ("outputs", false));

								if (!task.IsValid)
									ChangeStatus (TaskStatusEnum.Failed);
								break;

							case QINIU_CLOUD:
								if (!task.IsValid) {
									JsonObject cloudInfo = data ["data"] as JsonObject;

									if (cloudInfo != null) {
										task.CloudKey = cloudInfo.GetString ("key", false);
										task.CloudToken = cloudInfo.GetString ("token", false);
									}
								}
								break;

							default:
								ChangeStatus (TaskStatusEnum.Failed);
								break;
							}
						}

						// Without valid credentials the method returns here without starting any
						// upload.
						if (task.IsValid) {
							this.bClient = new BlkputClient (task, TaskChanged);
							this.bClient.Start ();
						}
						return;
					}

					// sosTaskData reads the reply's data object, including a local-cloud case that
					// sends a policy header instead of form fields.
					sosTaskData (data, ref responedData, ref request);

					if (responedData == null) {
						task.Status = TaskStatusEnum.Failed;
					}

					if (task.Status == TaskStatusEnum.Failed || task.Status == TaskStatusEnum.Completed) {
						Callback ();
						return;
					}

					request.Body = responedData;
				}

				// 启动上传
				if (task.Status == TaskStatusEnum.Start) {
					// Same main-thread start as the remote-support path, for the same run-loop
					// reason.
					TBUrlConnectionDelegate connDelegate = new TBUrlConnectionDelegate (task, TaskChanged, GatherData);

					taskObject.BeginInvokeOnMainThread (() => {
						conn = NSUrlConnection.FromRequest (request, connDelegate);
						conn.Start ();
					});
				}

			} catch (Exception e) {
				task.Error += e.ToString () + "\r\n";
				ChangeStatus (TaskStatusEnum.Failed);
				Log.Warning (e, "AsyncSendFile");
			}
		}

		/// <summary>
		/// Sends one JSON header over an already connected socket and, for real files, the file
		/// bytes. It returns true only when the receiver accepts and, for files, confirms the data.
		/// fillterType marks a single file or the start, entry or end of a folder. Only File and
		/// FolderStart set Start, and only File and FolderEnd set Completed.
		/// </summary>
		bool IPSendFile(Socket handler, string path, TaskType fillterType) {
			bool isSuccess = false;
			try {

				if (fillterType == TaskType.File || fillterType == TaskType.FolderStart) {
					ChangeStatus (TaskStatusEnum.Start);
				}

				// Folder entries arrive as paths beginning with task.FileName and are mapped under
				// task.FilePath. With FileName "Photos", FilePath "/data/Photos" and path
				// "Photos/a.jpg", the result is "/data/Photos/a.jpg".
				string filePath = fillterType == TaskType.File ? path : task.FilePath + path.Substring (task.FileName.Length);
				FileInfo fileInfo = new FileInfo (filePath);
				// Anything that is not an existing file, a directory included, is treated as a
				// folder entry, and no bytes are sent for it.
				bool isFolder = !fileInfo.Exists;

				string accountId = string.Empty;
				string deviceId = string.Empty;
				if (!Socket.Invalid ()) {
					accountId = Socket.BizUser?.AccountId;
					deviceId = Socket.Biz_DeviceID;
				}

				// 发送文件信息
				JObject json = new JObject ();

				// Friend transfers identify the sender by account ID and all others by device ID;
				// both stay empty strings when the socket is invalid.
				json.Add ("accountid", task.TransferFrom == AirTransferFrom.Friend ? accountId : deviceId);
				json.Add ("device_id", deviceId);

				json.Add ("sessionid", task.BatchIdentity.ToLong ());
				json.Add ("name", fillterType != TaskType.File ? path : fileInfo.Name);

				// Size is the file length for a file, the whole folder total for the FolderStart
				// marker, and 0 for other folder entries.
				json.Add ("size", isFolder ? (fillterType == TaskType.FolderStart ? task.FileSize : 0L) : fileInfo.Length);
				json.Add ("device_type", (int)AirDeviceType.Mac);
				json.Add ("transfertype", (int)task.TransferFrom);
				json.Add ("type", (int)fillterType);
				json.Add ("md5", isFolder ? 1 : 0);

				json.Add ("total", task.FileSize); 
				json.Add("identity",task.Identify.ToLong());

				json.Add ("device_name", Common.GetComputerName ());

				// 服务器根据这里区分是否打开这个任务
				json.Add ("direction",task.IsCancelled ? 5 : task.IsNearbyRetry  ? 6 : 4);

				var data = json.ToString ();
				var body = UTF8Encoding.UTF8.GetBytes (data);
				int bodyLength = body.Length;
				// The 4-byte length is reversed from BitConverter's little-endian order into
				// big-endian on the wire: a 300-byte body goes out as 00 00 01 2C.
				byte[] lengthPrefix = BitConverter.GetBytes (bodyLength);
				Array.Reverse (lengthPrefix);

				// length + data
				handler.Send (lengthPrefix, 0, lengthPrefix.Length, SocketFlags.None);
				Log.Information ("Reply length", bodyLength);

				handler.Send (body, 0, body.Length, SocketFlags.None);
				Log.Information ("Reply data", data);

				// json respone
				byte[] dataBytes = new byte[4];
				// The receiver answers with a 4-byte big-endian reply code, which is reversed back
				// before conversion.
				handler.Receive (dataBytes, 0, dataBytes.Length, SocketFlags.None);
				Array.Reverse (dataBytes);
				TaskReplyType reply = (TaskReplyType)BitConverter.ToInt32 (dataBytes,0);
				Log.Information ("Server Reply" , reply , dataBytes.Length);

				// Each refusal maps to its own status; NotEnoughSpace also sets a flag that
				// IPFolderStart checks to stop the folder loop.
				if (reply != TaskReplyType.Success) {

					if (reply == TaskReplyType.NotEnoughSpace) {
						task.NotEnoughSpace = true;
						ChangeStatus (TaskStatusEnum.SocketFailed);
					} else if (reply == TaskReplyType.Verifying) {
						ChangeStatus (TaskStatusEnum.SocketFailed);
					} else if (reply == TaskReplyType.Cancelled) {
						ChangeStatus (TaskStatusEnum.CancelledByOther);
					} else if (reply == TaskReplyType.NotPermissions) {
						ChangeStatus (TaskStatusEnum.NotPermissions);
					} else {
						ChangeStatus (TaskStatusEnum.Failed);
					}

					return false;
				}

				isSuccess = true;
				// A cancelled task sends only the header, whose direction value tells the
				// receiver; success here means the receiver acknowledged that notice.
				if (task.IsCancelled) {
					return true;
				}


				if (!isFolder) {
					Log.Information ("Server accepted and send:",filePath);

					// Reset to false so a file counts as sent only once the receiver's final
					// confirmation is Success.
					isSuccess = false;

					currentReportValue = 0;
					long sendLength = 0;
					long sendPos = 0;
					// Progress is measured against task.FileSize, which for a folder is the total
					// of all its files, because ProgressSize keeps growing across every IPSendFile
					// call for that folder.
					long length = task.FileSize;
					int BUFFER_SIZE = AirConfig.Shares.TransferBufferSize;
					try {
						using (FileStream fStream = new FileStream (filePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
							// TransferBufferSize is in kilobytes; the buffer holds 1024 times that
							// many bytes.
							byte [] bBuffer = new byte [1024 * BUFFER_SIZE];

							while (true) {
								if (task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted) {
									return false;
								}

								// When Send accepted fewer bytes than were read, sendPos trails
								// sendLength, so the stream seeks back to resend the rest. For
								// example, reading 64 KB and sending 40 KB leaves sendLength at 64
								// KB and sendPos at 40 KB, and the next pass rewinds to 40 KB.
								if (sendPos != sendLength && sendPos <= fStream.Length) {
									sendLength = sendPos;
									fStream.Seek (sendPos, SeekOrigin.Begin);
								}

								int tmpRead = fStream.Read (bBuffer, 0, bBuffer.Length);

								if (tmpRead <= 0) {
									Log.Information ("Send Completed", filePath);
									break;
								}

								sendLength += tmpRead;

								// 部分send performance很差。目前没有分析出原因
								int tmpCompleted =	handler.Send (bBuffer, 0, tmpRead, SocketFlags.None); 
								sendPos += tmpCompleted;
								task.ProgressSize += tmpCompleted;

								double cTime = DateTimeHelper.GetCostSeconds (sTime);

								// Reports at most about once per elapsed second. The percentage
								// uses integer maths, so 50 MB sent of 200 MB gives 25, and speed
								// is total bytes divided by seconds since sTime.
								if (cTime - currentReportValue >= 1) {

									currentReportValue = cTime;

									int currentValue = (int)(task.ProgressSize * 100 / length);
									double speedValue = task.ProgressSize / cTime;

									task.ProgressValue = currentValue;
									task.Speed = FileHelper.FormatFileSizeForSpeed ((long)speedValue) + "/s";

									// Progress reports call Callback directly rather than
									// ChangeStatus, and only while task.IsNotCancel holds.
									if (task.IsNotCancel) {
										Callback ();
									}
								}


							}
						}
						// 收到确认
						if (task.Status != TaskStatusEnum.Cancel) {

							try
							{

							// After the last byte, the receiver sends a 4-byte confirmation code,
							// decoded the same way as the first reply.
							byte[] retFlag = new byte[4];
							handler.Receive (retFlag, 0, retFlag.Length, SocketFlags.None);
							Array.Reverse (retFlag);
							reply = (TaskReplyType)BitConverter.ToInt32 (retFlag,0);

							Log.Information ("Server Reply" , reply , retFlag.Length, filePath);
							}catch(SocketException sEx)
							{
								if(handler!= null)
								{
									Log.Information("Socket Close!! ",handler.Connected);
								}
									
								Log.Warning(sEx,"Socket Read Error");
							}

							isSuccess = reply == TaskReplyType.Success;
						}
					} catch (Exception ex) {	// 端对端传送，可能由于离开，而关闭端口
						Log.Warning (ex.ToString(), "Send data error");
					}


				}

				// Failure of a folder marker or entry leaves the status to IPFolderStart; success
				// of a folder entry does not complete the task until FolderEnd.
				if (!isSuccess) {
					if (fillterType == TaskType.File) {
						ChangeStatus (TaskStatusEnum.Failed);
					}
				} else {
					if (fillterType == TaskType.File || fillterType == TaskType.FolderEnd) {
						ChangeStatus (TaskStatusEnum.Completed);
					}
				}
			} catch (Exception e) {				
				// Any other error, such as a closed socket, ends as SocketFailed; isSuccess keeps
				// the value it had reached.
				ChangeStatus (TaskStatusEnum.SocketFailed);
				Log.Information ("File path is", task.FilePath);
				Log.Warning (e, "AsyncSendFile");
			}

			return isSuccess;
		}

		//生成本地发送文件，本地为接收方
		void IPStart() {
			// 发送文件
			AirConfig.Shares.AddFileNotifyFilter (task.Device.DeviceID, task.Body);
			// The text task is reported to the socket callback as Completed before any network
			// attempt. A failed attempt later reports Failed for Nearby transfers, or hands the
			// text to Socket.SendText.
			task.Status = TaskStatusEnum.Completed;
			Socket.OnTextCallBack (task);


			bool isSuccess = false;

			Socket handler = null;

			try {
				// Connect returns the socket even when the 5-second wait ends first, so Connected
				// decides whether anything is sent.
				handler = Connect (task.Device.NetOption.IPAddress, task.Device.NetOption.FilePort,5000);
				if (handler.Connected) {


					string uid = "";
					string feedback_id = "";
					string accessToken = "";
					string nickName = "";
					if (!Socket.Invalid ()) {
						uid = Socket.BizUser?.AccountId;
						feedback_id = Socket.Biz_DeviceID;
						accessToken = Socket.BizUser?.Account;
						nickName = Socket.BizUser?.NickName;
					}

					// Sender details are nested under sys_info; the port is this machine's file
					// server port.
					JObject jObject = new JObject{
						{ "uid", uid},
						{ "user", accessToken},
						{ "account",nickName},
						{ "device_name", Common.GetComputerName()},
						{ "device_model", "Mac_OS_X"},
						{ "device_ip", Common.GetIPAddress()},
						{ "port", AirFileServer.FILE_SERVER_PORT.ToInt32() }
					};

					JObject oJson = new JObject {
							{ "accountid", uid},
							{ "feedback_id", feedback_id },
							{ "device_type", (int)AirDeviceType.Mac },
							{ "type", 4 },
							{ "transfertype", (int)task.TransferFrom },
							{ "sessionid", task.Identify.ToLong () },
							{ "version_code", Common.GetVersionNumber() },
							{"sys_info",jObject}
						};

					JObject errorJson = new JObject {
							{ "device_name", Common.GetComputerName () },
							{ "result_info", task.Body },
							{ "error", 0 }
						};

					// errorinfo is added as a serialized JSON string, not a nested object, and
					// carries the text itself in result_info.
					oJson.Add ("errorinfo", errorJson.ToString ());

					var data = oJson.ToString ();

					var body = UTF8Encoding.UTF8.GetBytes (data);
					int bodyLength = body.Length;
					byte[] lengthPrefix = BitConverter.GetBytes (bodyLength);
					// Same big-endian length prefix and 4-byte reply code as IPSendFile.
					Array.Reverse (lengthPrefix);

					// length + data
					handler.Send (lengthPrefix, 0, lengthPrefix.Length, SocketFlags.None);
					Log.Information ("Reply length", bodyLength);

					handler.Send (body, 0, body.Length, SocketFlags.None);
					Log.Information ("Reply data", data);

					// json respone
					byte[] dataBytes = new byte[4];
					handler.Receive (dataBytes, 0, dataBytes.Length, SocketFlags.None);
					Array.Reverse (dataBytes);
					TaskReplyType reply = (TaskReplyType)BitConverter.ToInt32 (dataBytes,0);
					Log.Information ("Server Reply" , reply , dataBytes.Length);

					// Only a Success reply avoids the fallback in the finally block.
					isSuccess = reply == TaskReplyType.Success;



				}

			} catch (Exception e) {
				Log.Warning (e, "AsyncSendText");

			} finally {
				if (handler != null && handler.Connected) {
					handler.Close ();
				}


				// The fallback runs after any failure, including a failed connect or an exception,
				// as long as Socket is set. Non-Nearby transfers resend the text through the cloud
				// on a ThreadManager thread.
				if (!isSuccess&&Socket!=null) {


					if (task.TransferFrom == AirTransferFrom.Nearby) {
						task.Status = TaskStatusEnum.Failed;
						Socket.OnTextCallBack (task);
					} else {
						Log.Information ("Send using cloud");



						ThreadManager.Shares.Start("Socket.SendText",()=>{Socket.SendText(task);});



					}
				}




			}
		}

		/// <summary>
		/// Sends a whole folder over one TCP connection as a FolderStart marker, each entry, and a
		/// FolderEnd marker. It stops at the first failed send, or as soon as the status becomes
		/// Cancel or Failed.
		/// </summary>
		void IPFolderStart(AirDevice device) {
			try {
				Log.Information ("Start Send", task.FileName);
				sTime = DateTime.Now;
				ChangeStatus (TaskStatusEnum.Start);

				Socket handler = Connect (device.NetOption.IPAddress, device.NetOption.FilePort,5000);

				// An unreachable device marks the task for the cloud with retry disabled, then
				// fails it.
				if (handler == null || !handler.Connected) {
					
					task.IsCloud = true;
					task.AllowsRetry = false;
					ChangeStatus (TaskStatusEnum.Failed);
					return;
				}



				// The entry list and total folder size are computed once and kept on the task, so
				// later attempts reuse them.
				if (task.Children == null) {
					List<String> lstFiles = new List<string> ();
					task.FileSize = FileHelper.GetChildrenPath (ref lstFiles, task.FilePath, null);
					task.Children = lstFiles;	
				}

				#region SEND

				// The loop runs Count + 1 times, and Children[0] is sent as both markers. With
				// three children, i=0 sends Children[0] as FolderStart, i=1 and i=2 send
				// Children[1] and Children[2], and i=3 sends Children[0] as FolderEnd. Children[0]
				// is never sent as a FolderTransfer entry.
				for (int i = 0; i <= task.Children.Count; i++) {

					bool result = false;

					if (task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Failed) {
						Log.Information ("Send break");
						break;
					}

					// A dropped connection leaves result false, which fails the task below.
					if (handler.Connected) {
						if (i == 0 || i == task.Children.Count) {
							result = IPSendFile (handler, task.Children [0], i == 0 ? TaskType.FolderStart : TaskType.FolderEnd);
						} else {
							result = IPSendFile (handler, task.Children [i], TaskType.FolderTransfer);
						}
					}

					if (!result) {

						// Not-enough-space and cancelled-by-other keep the status IPSendFile set;
						// any other failure becomes Failed.
						if (task.NotEnoughSpace) {
							Log.Information ("NOT ENOUGH SPACE");
							break;
						} else if (task.Status == TaskStatusEnum.CancelledByOther) {
							break;
						} else {

							Log.Information ("CHANGE TO FAILED");
							ChangeStatus (TaskStatusEnum.Failed);
							break;
						}
					}
				}

				#endregion

				Log.Information ("Send Folder Completed");

				handler.Close ();
			} catch(Exception e) {
				Log.Warning (e, "Start Folder");
			}

		}
		#endregion

		#region 外部调用业务函数
		#region 处理服务器协议传输 返回协议／AMAZON／QiNiu方式


		/// <summary>
		/// Decodes a Base64 string to UTF-8 XML and copies its bucket, key and token elements into
		/// the task. Only the children of the document's second top-level node are read, and other
		/// element names are ignored. Empty input changes nothing. Decoding or parsing errors are
		/// logged and swallowed, so callers learn of a bad payload only by checking task.IsValid.
		/// </summary>
		private void SaveTokenAndKey(string json) {


			if(json.IsNotEmpty())
			{
				try
				{
					// Save Key token and key
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(Encoding.UTF8.GetString(json.FromBase64String()));

					foreach (XmlNode node in doc.ChildNodes[1].ChildNodes) {
						var name = node.Name;
						var value = node.InnerText;

						switch (name) {
						case "bucket":
							task.CloudBucket = value;
							break;
						case "key":
							task.CloudKey = value;
							break;
						case "token":
							task.CloudToken = value;
							break;
						}
					}
				}catch(Exception e)
				{
					Log.Warning (e, "SaveTokenAndKey");
				}
			}
			
		}

		/// <summary>
		/// Requests remote-support upload authorisation and returns the decrypted reply. It returns
		/// an empty string when the status is not Start, the request fails, the reply is empty, or
		/// anything throws.
		/// </summary>
		private string GetSOSAuth(TaskInfo task) {
            string result = "";
			try
			{
			AirDevice device = task.Device;
			string uploadAuthUrl = AirRSUrls.UrlGetSOSUploadAuth;
			string accessToken = Socket.Invalid () ? XmlConfigConstant.Null : Socket.AccountID;
			string rs_device_id = Socket.Invalid () ? XmlConfigConstant.Null : Socket.RS_Device_ID;
            string deviceId = device.DeviceID;
			// Only Android devices are reported as ANDROID; every other type is sent as OS_X.
			string deviceType = device.DeviceType == AirDeviceType.Android ? "ANDROID": "OS_X";

			AirTransferFrom transferType = task.Device.TransferFrom;

            Log.Information ("TransferType: ", task.FilePath, device == null ? "" : device.Info);

			string extensionName = Path.GetExtension(task.FileName).ToLower().TrimStart('.');

            JObject jObject = new JObject
				{
					{"rs_device_id",rs_device_id},
					{"accountid",accessToken},
					{"device_type",AirRSUrls.TokenInfo.Device_Type},
					{ "block_upload", task.IsBlock },
					{ "country_code", Socket.Invalid () ? "CN" : Socket.RSUser?.Country },
					{ "user_uid", accessToken },
					{ "feedback_device_id", deviceId },
                    { "transfer_from", "mac" },
					{ "model_type", deviceType },
                    { "device_name", Socket.Invalid () ? "" : Socket.RSUser?.NickName },
                    { "local_transfer", (int)transferType },
				};

			// The file hash is computed once and cached on the task, so a repeated request does
			// not rehash the file.
			if (task.CloudHash.IsEmpty ()) {
				task.CloudHash = FileHelper.GetFileHash(task.FilePath);
			}

			JArray fileArray = new JArray ();
				// The file name is encrypted with the business key on its own, and the whole
				// request is encrypted again below.
				JObject fileJson = new JObject {
					{ "extension_name", extensionName.IsEmpty()?XmlConfigConstant.Null: extensionName},
					{ "file_name", AirHelper.GetEncryptString(task.FileName,AirCommon.Get_Business_Key) },
					{ "hash", task.CloudHash },
					{ "size", task.FileSize }
				};
				fileArray.Add (fileJson);
				jObject.Add ("file_array", fileArray);


            // The compact JSON is encrypted with the business key and placed into the URL
            // template.
            var data = AirHelper.GetEncryptString(jObject.ToString(Newtonsoft.Json.Formatting.None),AirCommon.Get_Business_Key);
			string url = string.Format(uploadAuthUrl, data);

            Log.Information("GetSOSAuth JSON", url);

			result = string.Empty;
				
			// The server is contacted only while the task is in Start status; otherwise the empty
			// result is returned.
			if(task.Status == TaskStatusEnum.Start)
			{

				var timeBegin = DateTime.Now;
				ExecuteResult ret = WebHelper.Shares.GetString(url,Socket.SessionToken, mode_Type: AirRSUrls.TokenInfo.Mode_Type);

				if (ret.NoError) {
					var respone = ret.ToString();
					// AuthCostTime records the round trip in milliseconds.
					task.AuthCostTime = (int)(DateTime.Now - timeBegin).TotalMilliseconds;


                    Log.Information("Server Response ", respone);

					if (string.IsNullOrEmpty(respone))
					{
						return string.Empty;
					}

					result = AirHelper.GetDecryptString(respone,AirCommon.Get_Business_Key);

                    Log.Information("Server Response After ", result);

				}
			}
			}catch(Exception e)
			{
				Log.Warning (e, "GetSOSAuth");
			}

			return result;
		}


		/// <summary>
		/// Builds and sends the upload authorisation request for ordinary, friend, email and
		/// log-file transfers, and returns the decrypted reply. It returns an empty string on any
		/// failure or when the status is not Start.
		/// </summary>
		private string GetUploadAuth(TaskInfo task) {
            string result = "";
			try
			{
			AirDevice device = task.Device;

			// A device whose ID compares equal to "email" is sent as EMAIL for both ID and model,
			// with the Email transfer type.
			bool isEmailDevice = device.DeviceID.Compare ("email");

			string uidAuth = !Socket.Invalid () ? (Socket.BizUser?.AccountId ?? XmlConfigConstant.Null) : XmlConfigConstant.Null;

			string deviceId = isEmailDevice ? "EMAIL" : device.DeviceID;

			// Model type precedence: email first, then friend transfers, then Android, and OS_X
			// otherwise.
			string deviceType = isEmailDevice ? "EMAIL" : device.TransferFrom == AirTransferFrom.Friend ? "FRIEND" : device.DeviceType == AirDeviceType.Android ? "ANDROID": "OS_X";
			AirTransferFrom transferType = isEmailDevice ? AirTransferFrom.Email : task.Device.TransferFrom;

			// Log files go to the feedback auth URL with a reduced field set: the plain file name,
			// a fresh GUID key and the feedback ID.
			string uploadAuthUrl = task.TransferFrom == AirTransferFrom.LogFile ? AirSetting.UrlFeedbackAuth : AirSetting.UrlGetUploadAuth;

            JObject mainData = new JObject ();

            Log.Information ("TransferType: ", task.FilePath, device == null ? "" : device.Info);

			string extensionName = Path.GetExtension(task.FileName).ToLower().TrimStart('.');

			mainData.Add ("accountId", uidAuth);
			mainData.Add ("device_type", AirHelper.Biz_Device_Type);
			mainData.Add ("block_upload", task.IsBlock);

			if (task.TransferFrom == AirTransferFrom.LogFile) {
				mainData.Add ("file_name", task.FileName);
				mainData.Add ("key", Common.NewGuid ());
				mainData.Add ("feedback_id", task.FeedbackId);
				mainData.Add ("extension_name", extensionName.IsEmpty()?XmlConfigConstant.Null: extensionName);
			} else {
				mainData.Add ("country_code", Socket.Invalid () ? "CN" : Socket.BizUser?.Country);
				mainData.Add ("user_uid", uidAuth);
				mainData.Add ("feedback_device_id", deviceId);
                mainData.Add("transfer_from", "mac");
				mainData.Add ("model_type", deviceType);
                mainData.Add("device_name", Socket.Invalid () ? "" : Socket.BizUser?.NickName);
				mainData.Add ("local_transfer", (int)transferType);
				mainData.Add ("extension_name", extensionName.IsEmpty()?XmlConfigConstant.Null: extensionName);
				mainData.Add ("file_name",  AirHelper.GetEncryptString(task.FileName,AirCommon.Get_Business_Key));
				// The hash is taken fresh from the file on each call.
				mainData.Add ("hash", FileHelper.GetFileHash(task.FilePath));
				mainData.Add ("size", task.FileSize);
			}

			
			// iOS and friend devices also get binary_type and an extra_info JSON string; only iOS
			// adds its APNs token.
			if (device.DeviceType == AirDeviceType.iOS || device.DeviceType == AirDeviceType.Friend) {
				mainData.Add ("binary_type", 1);
				string extra = string.Empty;
				extra = JsonParser.SaveString (new JsonObject{{"apns_type","normal"}});
				mainData.Add ("extra_info", extra);

				if (device.DeviceType == AirDeviceType.iOS) {
					mainData.Add ("apns_token", device.ApnsToken);
				}
			}

            

            // Here the request and reply go through GetEncryptString and GetDecryptString without
            // the business key argument used by GetSOSAuth.
            var data = AirHelper.GetEncryptString(mainData.ToString(Newtonsoft.Json.Formatting.None));
            string url = string.Format(uploadAuthUrl,data);

            Log.Information ("GetUploadAuthJson", url);

			result = string.Empty;

			if(task.Status == TaskStatusEnum.Start)
			{

				var timeBegin = DateTime.Now;
				ExecuteResult ret = WebHelper.Shares.GetString(url,Socket.SessionToken, mode_Type: AirSetting.TokenInfo.Mode_Type);

				if (ret.NoError) {
					var respone = ret.ToString();
					task.AuthCostTime = (int)(DateTime.Now - timeBegin).TotalMilliseconds;


					Log.Information("Server Response ", respone);

					if (string.IsNullOrEmpty(respone))
					{
						return string.Empty;
					}

					result = AirHelper.GetDecryptString(respone);

                    Log.Information("Server Response After ", result);

				}
			}
			}catch(Exception e)
			{
				Log.Warning (e, "GetUploadAuthJson");
			}

			return result;
		}

		/// <summary>
		/// Prepares the remote-support single-request upload. It reads cloudtype and the data
		/// object from the auth item, sets the request URL and multipart Content-Type, and stores
		/// the cloud key and token on the task. It then returns the multipart body built from the
		/// file plus that cloud's form fields. Any exception, such as a missing field, sets data to
		/// null, which the caller treats as failure.
		/// </summary>
		private void FillTaskData(JsonObject json, ref NSMutableData data, ref NSMutableUrlRequest request) {
			try { 
			string cloudType = json.GetString ("cloudtype", false);
			JsonObject dataObject = json.GetDataObject ();
			task.CloudType = cloudType;
			// The same random boundary goes into the Content-Type header and the body built at the
			// end, so both come from this one value.
			string boundary = tbCommon.RandomBoundary();

			request ["Content-Type"] = "multipart/form-data; boundary=" + boundary;
			NameValueCollection dic = new NameValueCollection();

			cloudType = cloudType.ToLower ();
			// Qiniu posts to the fixed UrlQiniu endpoint with token and key fields.
			if (cloudType.Equals (QINIU_CLOUD,StringComparison.OrdinalIgnoreCase)) {
				string token = dataObject ["token"].ToString();
				string key = dataObject ["key"].ToString();

				// Get Result Data
				dic.Add("token",token);
				dic.Add("key",key);

				task.CloudKey = key;
				task.CloudToken = token;

				// Fill Request
				request.Url = NSUrl.FromString (AirSetting.UrlQiniu);

			}else if(cloudType.Equals (AMAZON_CLOUD,StringComparison.OrdinalIgnoreCase))
			{
				// Amazon posts to the URL from the reply with the listed POST-policy fields; the
				// file field value is kept as the task's cloud token.
				string url = dataObject ["url"].ToString();
				string key = dataObject ["key"].ToString();
				string bucket = dataObject ["bucket"].ToString();
				string acl = dataObject ["acl"].ToString();
				string awskey = dataObject ["awskey"].ToString();
				string policy = dataObject ["policy"].ToString();
				string signature = dataObject ["signature"].ToString();
				string file = dataObject ["file"].ToString ();
				string uuid = dataObject ["x-amz-meta-uuid"].ToString ();
				// Get Result Data
				dic.Add("key",key);
				dic.Add("bucket",bucket);
				dic.Add("acl",acl);
				dic.Add("AWSAccessKeyId",awskey);
				dic.Add("policy",policy);
				dic.Add("signature",signature);
				dic.Add("file",file);
				dic.Add("x-amz-meta-uuid",uuid);

				task.CloudKey = key;
				task.CloudToken = file;

				// Fill Request
				request.Url = NSUrl.FromString (url);

			} else if(cloudType.Equals ("afs",StringComparison.OrdinalIgnoreCase))
			{
				// For afs the URL doubles as the cloud key, and only the token is sent as a form
				// field.
				string token = dataObject ["token"].ToString();
				string url = dataObject ["url"].ToString ();
				
				// GET Result Data
				dic.Add ("token", token);
				task.CloudKey = url;
				task.CloudToken = token;

				// Fill Request
				request.Url = url.ToNSUrl(true);
			}

            // Builds the multipart body from the file at task.FilePath and the collected fields,
            // framed by boundary.
            data = WebHelper.Shares.GetPostDataFromFile(task.FilePath,dic, boundary);
			}catch(Exception e) {
				data = null;
				Log.Warning (e, "FillTaskData");
			}
		}

		/// <summary>
		/// CloudStart's counterpart of FillTaskData. It reads the data object and cloudtype
		/// directly from the reply and adds a local-cloud case, which sets the URL and an
		/// x-amz-meta-device_id header from the policy but adds no form fields. Exceptions set the
		/// body to null in the same way.
		/// </summary>
		void sosTaskData(JsonObject json, ref NSMutableData data, ref NSMutableUrlRequest request)
		{
			try {
				JsonObject dataObject = json ["data"] as JsonObject;
				string cloudType = json ["cloudtype"].ToString();
				string fileName = dataObject.GetString("file_name", false);
				task.CloudType = cloudType;
				string boundary = tbCommon.RandomBoundary();

				request ["Content-Type"] = "multipart/form-data; boundary=" + boundary;
				NameValueCollection dic = new NameValueCollection();

				cloudType = cloudType.ToLower ();

				if (cloudType.Compare (QINIU_CLOUD)) {
					string token = dataObject ["token"].ToString ();
					string key = dataObject ["key"].ToString ();

					// Get Result Data
					dic.Add ("token", token);
					dic.Add ("key", key);

					task.CloudKey = key;
					task.CloudToken = token;

					// Fill Request
					request.Url = NSUrl.FromString (AirSetting.UrlQiniu);

				} else if (cloudType.Compare (AMAZON_CLOUD)) {
					string url = dataObject ["url"].ToString ();
					string key = dataObject ["key"].ToString ();
					string bucket = dataObject ["bucket"].ToString ();
					string acl = dataObject ["acl"].ToString ();
					string awskey = dataObject ["awskey"].ToString ();
					string policy = dataObject ["policy"].ToString ();
					string signature = dataObject ["signature"].ToString ();
					string file = dataObject ["file"].ToString ();
					string uuid = dataObject ["x-amz-meta-uuid"].ToString ();
					// Get Result Data
					dic.Add ("key", key);
					dic.Add ("bucket", bucket);
					dic.Add ("acl", acl);
					dic.Add ("AWSAccessKeyId", awskey);
					dic.Add ("policy", policy);
					dic.Add ("signature", signature);
					dic.Add ("file", file);
					dic.Add ("x-amz-meta-uuid", uuid);

					task.CloudKey = key;
					task.CloudToken = file;

					// Fill Request
					request.Url = NSUrl.FromString (url);

				} else if (cloudType.Compare ("afs")) {
					string token = dataObject ["token"].ToString ();
					string url = dataObject ["url"].ToString ();

					// GET Result Data
					dic.Add ("token", token);
					task.CloudKey = url;
					task.CloudToken = token;

					// Fill Request
					request.Url = url.ToNSUrl (true);
				} else if (cloudType.Compare (XmlConfigConstant.AWS_LOCAL_CLOUD)) {
					string url = dataObject.GetString ("url", false);
					var policy = dataObject.GetString ("policy", false);
					// The policy value travels as a request header rather than as a form field.
					request ["x-amz-meta-device_id"] = policy;
					request.Url = url.ToNSUrl (true);
				}

				data = WebHelper.Shares.GetPostDataFromFile (task.FilePath, dic, boundary);
			} catch (Exception e) {
				data = null;
				Log.Warning (e, "sosTaskData");
			}
		}


		#endregion
		#endregion

		#region 业务逻辑部分
		/// <summary>
		/// Worker entry point that reports Connecting and then takes one path. A missing device
		/// fails the task; text goes through IPStart; cloud tasks go through RemoteSupportStart or
		/// CloudStart by transfer source; folders go through IPFolderStart; single files go over a
		/// fresh TCP connection.
		/// </summary>
		private void ThreadAction(object sender, DoWorkEventArgs e)
		{
			try {
				// 获取文件信息
				ChangeStatus(TaskStatusEnum.Connecting);

				if (task.Device == null) {
					Log.Information ("DEVICE NULL", task.FilePath,task.FileName);
					ChangeStatus (TaskStatusEnum.Failed);

					return;
				}



				// 外网文字发送处理文字消息
				if (task.Type == TaskTypeEnum.Text) {
					Log.Information ("Send Text From Cloud", task.Device.Info, task.FileName);
					IPStart ();
					return;
				}

				// 外网文件发送
				if (task.IsCloud ) {

					Log.Information ("File Send From SOS Cloud", task.Device.Info, task.FileName);


					if (task.TransferFrom == AirTransferFrom.RemoteSupport ||
					    task.TransferFrom == AirTransferFrom.RemoteSupport_SR) {
						RemoteSupportStart ();
					} else {
						CloudStart ();
					}

					return;
				}

				// 本地文件发送
				if (task.IsDirectory) {

					Log.Information ("Send File From Local", task.Device.Info, task.FileName);
					IPFolderStart (task.Device);
				} else {
					// A single-file TCP send needs a network address; without one the task ends as
					// SocketFailed.
					if (task.Device.NetOption.IsEmpty) {
						Log.Information ("No Net Address", task.Device.Info, task.FileName);
						ChangeStatus (TaskStatusEnum.SocketFailed);
						return;
					}

					Log.Information ("Send Using TCP", task.FileName, task.Device.Info);

					Socket handler = Connect (task.Device.NetOption.IPAddress, task.Device.NetOption.FilePort,5000);
					// The send goes ahead only if the status is still Connecting after the connect
					// wait of up to 5 seconds, or the task is cancelled and its notice must still
					// be sent. Otherwise any open socket is simply closed.
					if (task.Status == TaskStatusEnum.Connecting ||task.IsCancelled ) {

						if (handler != null && handler.Connected) {
							Log.Information ("Start Connect Device");
							sTime = DateTime.Now;
							IPSendFile (handler, task.FilePath, TaskType.File);
							handler.Close ();
						} else {
							// After a failed connect, a device-info request is sent for the device
							// before the task is marked SocketFailed.
							if (task.Device != null) {
								AirSocket.Shares.SendDevInfoRequest (task.Device);
							}
							Log.Information ("Connect Device Failed", task.Device.Info, task.FileName);
							ChangeStatus (TaskStatusEnum.SocketFailed);
						}
					} else if (handler != null && handler.Connected) {
						handler.Close ();
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "Socket Action");
			}
		}
			

		#endregion

		#region UI Base
		/// <summary>
		/// Raises TaskUpdate with the task as sender; every notification to subscribers passes
		/// through here.
		/// </summary>
		void Callback() {
			if (TaskUpdate != null) {
				TaskUpdate (task, EventArgs.Empty);
			}
		}
			
		/// <summary>
		/// Cancels and disposes the HTTP connection and stops the block client, setting both to
		/// null so a second call does nothing.
		/// </summary>
		void UnBind() {
			if (conn != null) {
				conn.Cancel ();
				conn.Dispose ();
				conn = null;
			}

			if (bClient != null) {
				bClient.Stop ();
				bClient = null;
			}


		}

		/// <summary>
		/// Sets and reports a status only while task.IsNotCancel holds; otherwise the call is
		/// ignored. Code that assigns task.Status directly bypasses this check.
		/// </summary>
		void ChangeStatus(TaskStatusEnum value) {
			if (task.IsNotCancel) {
				task.Status = value;
				Callback ();
			}
		}

		/// <summary>
		/// Opens an IPv4 TCP socket with 1 MB buffers (30 KB if the larger size is refused),
		/// 20-second send and receive timeouts and blocking mode, then waits up to millisecond for
		/// the asynchronous connect. It returns the socket in every case, connected or not, so
		/// callers check Connected.
		/// </summary>
		Socket Connect(string ip, int port,int millisecond) {
			Log.Information ("Connecting", ip, port);
			Socket soketSend = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);


			try{
				soketSend.SendBufferSize = 1024 * 1024;
			} catch (Exception e) {
				soketSend.SendBufferSize = 30*1024;
				Log.Warning(e.ToString(),"Set SendBufferSize ");
			}

			try{
				soketSend.ReceiveBufferSize = 1024 * 1024;
			} catch (Exception e) {
				soketSend.ReceiveBufferSize = 30*1024;
				Log.Warning(e.ToString(),"Set RecvBufferSize ");
			}

			soketSend.ReceiveTimeout = 20*1000;
			soketSend.SendTimeout = 20*1000;
			soketSend.Blocking = true;
				
			try {
				ManualResetEvent waitEvent = new ManualResetEvent(false);
				soketSend.BeginConnect(ip, port, ar => {
					waitEvent.Set();
				}, null);
				// WaitOne returns when the connect attempt finishes, whether it succeeded or
				// failed, or when the timeout elapses, whichever comes first.
				waitEvent.WaitOne(millisecond);
			}catch(Exception e) {
				Log.Warning(e,"Connect");

			}
			return soketSend;
		}



		/// <summary>
		/// Progress and status sink for TBUrlConnectionDelegate and BlkputClient. During an upload
		/// in Start status, it adds BytesWritten to ProgressSize and, at most once per elapsed
		/// second, updates percentage and speed before notifying. Other reports are passed on while
		/// not cancelled, and any terminal status tears down the connection or block client.
		/// </summary>
		void TaskChanged(TaskInfo task, EventArgs e)
		{

			if (this.task.IsUpload && task.Status == TaskStatusEnum.Start) {
				this.task.ProgressSize += task.BytesWritten;
				double cTime = DateTimeHelper.GetCostSeconds (sTime);

				if ((cTime - currentReportValue >= 1) && this.task.FileSize > 0) {

					currentReportValue = cTime;

					// The percentage comes from CompletedSize and the speed from ProgressSize: 30
					// MB completed of 120 MB gives 25.
					this.task.ProgressValue = this.task.FileSize > 0 ? (int)(this.task.CompletedSize* 100 / this.task.FileSize) : 100;

					// cTime is at least 1 here, because currentReportValue starts at 0 and only
					// rises in steps of at least one second, so the divisor is never 0.
					this.task.Speed = FileHelper.FormatFileSizeForSpeed (this.task.ProgressSize / (long)cTime) + "/s";

					Callback ();
				} 
			} else {
				if (this.task.IsNotCancel) {
					Callback ();
				}
			}

			if (task.Status == TaskStatusEnum.Completed || task.Status == TaskStatusEnum.Failed || task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted) {
				UnBind ();
			}
		}

		#endregion
	}
}
