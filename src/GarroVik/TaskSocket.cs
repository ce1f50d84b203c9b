/*
 * Runs the receiving side of one accepted connection. Start reads length-prefixed JSON task
 * headers and answers each with a 4-byte reply code, then handles text, events, batch
 * confirmations or file and folder payloads. File bodies are streamed into a temporary file beside
 * the target, checked against the announced length and acknowledged with a second reply code
 * before the file is moved into place. Folder transfers keep the loop running so that several
 * headers arrive on the same connection until FolderEnd. Status changes go through UpdateTask and
 * DispatchUpdate to the TaskUpdate callback, and the connection is closed when Start returns.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using GarroVik;
using Serilog;
using static GarroVik.TransferManager;

namespace GarroVik
{
	/// <summary>
	/// 任务socket管理
	/// </summary>
	public class TaskSocket
	{
		/// <summary>
		/// 主socket
		/// </summary>
		private AirSocket _socket;
		/// <summary>
		/// 客户端socket
		/// </summary>
		private Socket _client;
		/// <summary>
		/// 任务更新回调
		/// </summary>
		public TaskActionDelegate TaskUpdate = delegate (TaskInfo a, EventArgs b) { };
		/// <summary>
		/// 开始时间
		/// </summary>
		private DateTime _processDate;
		/// <summary>
		/// 主socket
		/// </summary>
		public AirSocket Socket {
			get { return _socket; }
			set { _socket = value; }
		}

		/// <summary>
		/// 客户端socket
		/// </summary>
		public Socket ClientSocket {
			get {
				return _client;
			}
		}
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="client"></param>
		public TaskSocket(Socket client)
		{
			_client = client;
		}
		/// <summary>
		/// 开始进行传输
		/// </summary>
		public void Start()
		{
			// Declared outside the loop so the last task of a folder transfer is still visible to
			// the failure check after the loop and the outer catch.
			TaskInfo taskInfo = null;
			try
			{
				_processDate = DateTime.Now;
				// Starts at -1 so the first chunk always passes the one-second test (0 - (-1) =
				// 1). It and _processDate are shared by every item on the connection, so speed is
				// averaged from the first header onward.
				double costSecond = -1;
				//文件夹传输时在同一连接上继续接收下一个任务
				bool receiveNext = true;
				while (receiveNext)
				{
					// Reset on every pass, and only a folder item that finishes without a break
					// sets it back to true, so every other outcome ends the loop. A break inside
					// the switch below only leaves the switch, and the loop then stops because of
					// this reset.
					receiveNext = false;
					//获取当前的Task内容
					byte[] lengthTemp = new byte[4];
					_client.Receive(lengthTemp, 0, 4, 0);//开始获取传入内容大小
					// The prefix is big-endian, so reversing before BitConverter reads it
					// correctly on a little-endian host. For example, bytes 00 00 01 2C give 300.
					Array.Reverse(lengthTemp);
					int length = BitConverter.ToInt32(lengthTemp, 0);
					if (length <= 0)
					{
						Log.Information("TaskSocket篸数错误length <= 0");
						break;
					}
					int total = 0;
					int receive = 0;
					byte[] data = new byte[length];
					// Receive may return fewer bytes than asked, so this loops until the header is
					// complete. A return of 0 ends the loop with receive still short of length.
					while (receive < length)
					{

						Log.Information("->开始接收字符", receive, length - receive);
						total = _client.Receive(data, receive, length - receive, 0);
						Log.Information("->22接收字符", total);
						if (total <= 0)
							break;
						receive += total;
					}
					if (receive < length)
					{
						Log.Information("TaskSocket篸数错误result <= 0");
						break;
					}
					
					object json;
					string jsonString = Encoding.UTF8.GetString(data, 0, length);
					Log.Information("录结果jsonString:"+ jsonString);
					json = JsonParser.ParseJson(jsonString);
					if (!(json is JsonObject))
					{
						Log.Information("TaskSocket解析错误json不合法");
						break;
					}
					//转换头
					TaskSocketHeader header = TaskSocketHeader.Convert((JsonObject)json);
					if (!header.IsValid)
					{
						Log.Information("TaskSocket解析错误json不合法");
						break;
					}
					//响应头
					string deviceId = header.DeviceId.IsEmpty() ? header.ChannelId : header.DeviceId;
					AirDevice device = null;
					//服务器直接获取，靠近直接传输的时候查询会带进来
					TaskReplyType replyType = TaskReplyType.Success;
					// Only server-relayed tasks require the sending device to be known to
					// Socket.BizUser. For other sources device stays null and the reply starts as
					// Success.
					if (header.TransferFrom == AirTransferFrom.Server)
					{
						//服务器去查询准备
						if (Socket.BizUser.ExistsDevice(deviceId))
						{
							device = Socket.BizUser?.GetDevice(deviceId);
						}
						else
						{
							Log.Information("设备未连接，被拒绝，没有发送端的设备Id:{DeviceId}", deviceId);
							replyType = TaskReplyType.DeviceNotExists;
						}
					}
					//增加没有发送端连接的判断
					if (replyType == TaskReplyType.Success)
					{
						switch (header.TaskType)
						{
							case TaskType.Text:
							case TaskType.Event:
								break;
							case TaskType.File:
							case TaskType.FolderStart:
							case TaskType.FolderTransfer:
							case TaskType.FolderEnd:
								// File and folder headers whose Bid is reported by CheckRemoveRecv
								// are answered Cancelled, and the connection then ends.
								if (TransferManager.Shares.CheckRemoveRecv(header.Bid.ToString()))
								{
									replyType = TaskReplyType.Cancelled;
								}
								break;
							case TaskType.Batch:
								// A verification request is answered Verifying so the user can
								// decide, or Allows directly when the known device has
								// NearbyAlways set. An Allows header is answered Cancelled when
								// CheckBatchTask returns false for the Bid.
								if (header.VerifyStatus == TaskVerifyType.RequestVerify)
								{
									//PC询问是否可以继续传输
									replyType = TaskReplyType.Verifying;
									if (device != null && device.NearbyAlways)
									{
										replyType = TaskReplyType.Allows;
									}
								}
								else if (header.VerifyStatus == TaskVerifyType.Allows)
								{
									//批量操作，本来单次验证改为单次确认 
									if (!TransferManager.Shares.CheckBatchTask(header.Bid.ToString()))
									{
										replyType = TaskReplyType.Cancelled;
									}
								}
								break;
							default:
								replyType = TaskReplyType.Fail;
								Log.Information("TaskSocket解析错误json不合法");
								break;
						}
					}

					//刷新之前的确认信息
					byte[] verifyByte = BitConverter.GetBytes((int)replyType);
					Array.Reverse(verifyByte);
					_client.Send(verifyByte);

					// After a rejecting reply the connection is closed without reading a payload.
					if (replyType == TaskReplyType.Cancelled || replyType == TaskReplyType.Fail || replyType == TaskReplyType.DeviceNotExists)
						break;
					//没有主动触发
					if (Socket == null)
						break;

					// Event and Text carry their whole content in the header, so only the file
					// cases read further bytes from the socket.
					switch (header.TaskType)
					{
						case TaskType.Event:
							JsonObject originalJson = JsonParser.ParseString(header.EventString);
							//事件回复
							if (originalJson != null)
							{
								if (originalJson.ContainsKey("receiveId"))
								{
									// The event is forwarded with receiveId set to the resolved
									// deviceId. A different value is replaced and a missing one is
									// added, and the object is wrapped under a Data key before
									// RecvEvent.
									if (!originalJson.GetString("receiveId", false).Compare(deviceId))
									{
										//手机端会生成一个ChannelId，Event消息中会发送部ChannelId，收到之后替换掉
										originalJson.Remove("receiveId");
										originalJson.Add("receiveId", deviceId);
									}
								}
								else
								{
									originalJson.Add("receiveId", deviceId);
								}
								JsonObject jsonRoot = new JsonObject();
								jsonRoot.Add("Data", originalJson);
								Socket.RecvEvent(jsonRoot);
							}
							break;
						case TaskType.Text:
							//文字类型
							taskInfo = new TaskInfo();
							taskInfo.Identify = header.Bid.ToString();
							taskInfo.AllowsRetry = false;
							taskInfo.IsDownload = true;
							taskInfo.IsFromMainForm = true;
							taskInfo.Device = device;
							taskInfo.Type = TaskTypeEnum.Text;
							taskInfo.Body = header.Msg;
							taskInfo.Status = TaskStatusEnum.Completed;
							taskInfo.TransferFrom = device == null ? AirTransferFrom.Unknow : device.TransferFrom;
							Socket.OnTextCallBack(taskInfo);
							break;
						case TaskType.Batch:
							//PC->Android
							if (header.BatchTask != null)
							{
								header.BatchTask.Device = device;
								header.BatchTask.Socket = Socket;
								// Each item gets the same device as the batch, so later per-item
								// handling sees the sender.
								for (int i = 0; i < header.BatchTask.Items.Count; i++)
								{
									header.BatchTask.Items[i].Device = device;
								}
							}
							// The branch follows the reply chosen above. Verifying asks the UI,
							// and Allows registers the batch and refreshes its list. Otherwise an
							// Allows or Refuse header starts or refuses the batch stored under
							// Bid.
							if (replyType == TaskReplyType.Verifying)
							{
								//确认传输，并等待确认
								Socket.OnCallBack(AirMsgType.SocketBatchTask, header.BatchTask);
							}
							else if (replyType == TaskReplyType.Allows)
							{
								//从服务器过来了，直接问PC答案
								//PC->Android 批量确认
								Socket.OnCallBack(AirMsgType.SocketBatchAllows, header.BatchTask);
								//添加到传输列表
								TransferManager.Shares.Add(header.BatchTask);
								//这里是建议批量传输后调用UI刷新列表
								TransferManager.Shares.RefreshBatchTaskUI(header.BatchTask);
								
							}
							else if (header.VerifyStatus == TaskVerifyType.Allows)
							{
								//开始传输文件
								TransferManager.Shares.StartBatchTask(header.Bid.ToString());
							}
							else if (header.VerifyStatus == TaskVerifyType.Refuse)
							{
								//拒绝
								TransferManager.Shares.RefuseBatchTask(header.Bid.ToString());
							}
							break;
						case TaskType.File:
						case TaskType.FolderStart:
						case TaskType.FolderTransfer:
						case TaskType.FolderEnd:
							string identify = header.Bid.ToString();
							if (header.BatchId != 0) //来自批量传输
							{
								// Batch items are looked up first so that progress lands on the
								// task already listed. A NearbyRetry header clears that task
								// before it is reused.
								taskInfo = TransferManager.Shares.GetTaskFromBatch(header.BatchId.ToString(), identify);
								//收集到的是存在的是需要取消，但是又要执行
								if (taskInfo != null && header.VerifyStatus == TaskVerifyType.NearbyRetry)
								{
									taskInfo.Clear();
								}
							}
							// Falls back to a receive task with this Bid, which is how
							// FolderTransfer and FolderEnd headers find the task registered by
							// FolderStart. A new task is registered only when neither lookup finds
							// one.
							if (taskInfo == null)
							{
								taskInfo = TransferManager.Shares.GetReceiveTask(identify);
							}
							if (taskInfo == null)
							{
								//收到文件传输进度
								taskInfo = new TaskInfo() {
									Identify = identify,
									AllowsRetry = false,
									IsDownload = true,
									IsFromMainForm = true,
									Device = device,
									TransferFrom = device == null ? AirTransferFrom.Unknow : (AirTransferFrom)(device.TransferFrom == AirTransferFrom.Nearby ? 1 : device.TransferFrom == AirTransferFrom.Friend ? 2 : -1)
								};
								TransferManager.Shares.AddReceiveTask(taskInfo);
							}
							string targetPath = AirConfig.Shares.ReceivedFilePath;
							string filename = header.FileName;
							//Start
							if (header.TaskType == TaskType.File || header.TaskType == TaskType.FolderStart)
							{
								// File and FolderStart names are joined to the receive folder and
								// rejected if they resolve outside it, for example a name
								// containing "..".
								string combinedPath = Path.Combine(targetPath, header.FileName);
								if (!IsInsideFolder(targetPath, combinedPath))
								{
									Log.Information("TaskSocket文件名不合法:{FileName}", header.FileName);
									UpdateTask(taskInfo, TaskStatusEnum.Failed);
									break;
								}
	                            //这里防止出现中同名文件
	                            filename = FileHelper.GetFileName(combinedPath);
								taskInfo.FileName = Path.GetFileName(filename);
								taskInfo.FilePath = filename;
								taskInfo.Status = TaskStatusEnum.Start;
								// TotalLength is used as the expected size when it is non-zero;
								// otherwise the header's FileLength is used.
								taskInfo.FileSize = (header.TotalLength == 0) ? header.FileLength : header.TotalLength;
								taskInfo.ProgressSize = 0;
								taskInfo.ProgressValue = 0;
								taskInfo.Speed = "";
								if (header.TaskType != TaskType.File)
								{
									taskInfo.Type = TaskTypeEnum.Directory;
									taskInfo.IsDirectory = true;
								}
								// The record is inserted before the cancellation check, so a task
								// already cancelled by the other side is still recorded.
								AirFileTransferDB.Shares.InsertFileTransfer(taskInfo, true);
								//如果已经取消
								if (header.VerifyStatus == TaskVerifyType.Cancelled)
								{
									UpdateTask(taskInfo, TaskStatusEnum.CancelledByOther);
									break;
								}
								//通知更新
								DispatchUpdate(taskInfo);
							}
							else if (header.TaskType == TaskType.FolderTransfer)
							{
								// Everything from the first '/' of the relative name is appended
								// to the folder path set at FolderStart. For example,
								// "D:\Recv\Photos" plus "Photos/a/b.jpg" gives
								// "D:\Recv\Photos/a/b.jpg". A name with no '/' makes Substring
								// throw, which the outer catch logs before the connection closes.
								filename = taskInfo.FilePath + header.FileName.Substring(header.FileName.IndexOf('/'));
								if (!IsInsideFolder(taskInfo.FilePath, filename))
								{
									Log.Information("TaskSocket文件名不合法:{FileName}", header.FileName);
									UpdateTask(taskInfo, TaskStatusEnum.Failed);
									break;
								}
							}
							try
							{
								//判断文件是文件夹
								if (header.IsDir)
								{
									//文件夹直接创建
									Folder.CreateFolder(filename);
								}
								else
								{
									//使用临时文件名
									string tempFilename = System.IO.Path.Combine(Path.GetDirectoryName(filename), Common.NewGuid());
									long totalReceive = 0;
									//增加对空文件的处理 
									if (header.FileLength == 0)
									{
	                                    // 没有发送数据的情况
	                                    FileStream fs = File.Create(tempFilename);
	                                    fs.Close();
	                                }
									else
									{
										// 307200 bytes, i.e. 300 KB per Receive call.
										var revec = new byte[307200];//缓冲区大小
																	 //获取文件流
										using (FileStream fs = new FileStream(tempFilename, FileMode.Create))
										{
											//文件未写完手机端断开了
											do
											{
												// A return of 0 means the peer closed before
												// FileLength bytes arrived. A Cancel or Deleted
												// status on the shared TaskInfo stops the loop
												// between reads.
												int _revecTotal = _client.Receive(revec, 0, revec.Length, 0);
												//文件读写完成
												if (_revecTotal == 0 || taskInfo.Status == TaskStatusEnum.Cancel || taskInfo.Status == TaskStatusEnum.Deleted)
													break;
												//文件流写入方法
												fs.Write(revec, 0, _revecTotal);
												//计算速度
												totalReceive += _revecTotal;
												taskInfo.ProgressSize += _revecTotal;
												double _costSecond = DateTimeHelper.GetCostSeconds(_processDate);
												//增加计算速度和百分比
												if (_costSecond - costSecond >= 1)
												{
													costSecond = _costSecond;
													double speedInt = taskInfo.ProgressSize / _costSecond;
													// The percentage is taken of FileSize, so 512000 of
													// 1024000 bytes gives 50, and a zero FileSize shows
													// 100. The speed is ProgressSize divided by the
													// seconds since _processDate.
													taskInfo.ProgressValue = taskInfo.FileSize > 0 ? (int)((taskInfo.ProgressSize * 100) / taskInfo.FileSize) : 100;
													taskInfo.Speed = FileHelper.FormatFileSizeForSpeed((long)speedInt) + "/s";
													//状态更新
													DispatchUpdate(taskInfo);
												}
											}
											while (totalReceive < header.FileLength);//下载的总大小小于文件大小则一值循环
										}
									}
									// A cancelled or deleted transfer discards the temp file and
									// leaves without sending the second reply code.
									if (taskInfo.Status == TaskStatusEnum.Cancel || taskInfo.Status == TaskStatusEnum.Deleted)
									{
										taskInfo.FilePath = string.Empty;
										tempFilename.DeleteFile();
										break;
									}
									//收到结束
									bool ignoreCheckFileLength = header.IgnoreVerification || totalReceive == header.FileLength;
									replyType = ignoreCheckFileLength ? TaskReplyType.Success : TaskReplyType.Fail;
									Log.Information("->回复21262：", replyType);
									byte[] replyByte = BitConverter.GetBytes((int)replyType);
									Array.Reverse(replyByte);
									_client.Send(replyByte);
									//校验文件
									if (ignoreCheckFileLength)
									{
										// Any existing file at the final name is removed first so
										// that File.Move does not fail on an existing destination.
										filename.DeleteFile();
										File.Move(tempFilename, filename);
									}
									else
									{
										//失败的情况下
										taskInfo.FilePath = string.Empty;
										tempFilename.DeleteFile();
										UpdateTask(taskInfo, TaskStatusEnum.Failed);
										break;
									}
								}
								//结束
								if (header.TaskType == TaskType.File || header.TaskType == TaskType.FolderEnd)
								{
									// Only File and FolderEnd finish the task. FolderStart and
									// FolderTransfer fall through to set receiveNext and wait for
									// the next header.
									if (header.IgnoreVerification || taskInfo.CompletedSize >= taskInfo.FileSize)
									{
										UpdateTask(taskInfo, TaskStatusEnum.Completed);
									}
									else
									{
										UpdateTask(taskInfo, TaskStatusEnum.Failed);
									}
									break;
								}
								//文件夹未结束，继续接收
								receiveNext = true;
							}
							catch (Exception ex)
							{
								UpdateTask(taskInfo, TaskStatusEnum.Failed);
								Log.Warning(ex, "ReceiveFileFail->异常11313");
								break;
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ReceiveFileFail->11334");
			}
			// Covers connections that drop or throw mid-transfer: a task still Start or Wait with
			// fewer completed bytes than FileSize is marked Failed.
			if (taskInfo != null && (taskInfo.Status == TaskStatusEnum.Start || taskInfo.Status == TaskStatusEnum.Wait) && taskInfo.FileSize > 0 && taskInfo.CompletedSize < taskInfo.FileSize)
			{
				//PC没有来取消的情况
				UpdateTask(taskInfo, TaskStatusEnum.Failed);
			}
			CloseClientSocket();
		}
		/// <summary>
		/// 断开连接
		/// </summary>
		private void CloseClientSocket()
		{
			// Closes only a non-null client that IsAlive accepts; _client is not set to null
			// afterwards.
			if (_client != null && _client.IsAlive())
			{
				_client.Close();
			}
		}
		/// <summary>
		/// 统一的任务更新过滤
		/// </summary>
		/// <param name="taskInfo"></param>
		/// <param name="status"></param>
		private void UpdateTask(TaskInfo taskInfo, TaskStatusEnum status)
		{
			//从传输列表移除
			if (taskInfo.Status == TaskStatusEnum.Deleted || taskInfo.Status == TaskStatusEnum.Completed)
			{
				// Removal depends on the status before this update, so a task set to Completed
				// here is removed only by a later UpdateTask call.
				TransferManager.Shares.RemoveReceiveTask(taskInfo.Identify);
			}
			// Cancel and Deleted are final: later Failed or Completed updates are ignored, and no
			// callback fires for them.
			if (taskInfo.Status != TaskStatusEnum.Cancel && taskInfo.Status != TaskStatusEnum.Deleted)
			{
				taskInfo.Status = status;
				DispatchUpdate(taskInfo);
			}
		}

		/// <summary>
		/// 判断路径是否位于指定文件夹之内
		/// </summary>
		/// <param name="baseFolder"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		private static bool IsInsideFolder(string baseFolder, string path)
		{
			// The base is normalized and given exactly one trailing separator, so a sibling such
			// as "C:\Recv2" does not match "C:\Recv". An empty base means the current directory.
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			// The comparison is ordinal, so it is case-sensitive, and a path equal to the base
			// itself, without a trailing separator, returns false.
			return fullPath.StartsWith(basePath, StringComparison.Ordinal);
		}

		private void DispatchUpdate(TaskInfo taskInfo)
		{
			// The check matters only if a caller assigns null to the public field.
			if (TaskUpdate != null)
			{
				TaskUpdate(taskInfo, EventArgs.Empty);
			}
		}
	}
}
