/*
 * Groups TaskInfo items bound for one AirDevice under a shared batch id and runs the verification
 * handshake with that device's file port. SendVerifyThread refreshes the UI when asking or
 * allowing, then runs SendVerify on a ThreadManager thread. SendVerify opens a socket, writes a
 * 4-byte big-endian length and then a UTF-8 JSON header, and reads a 4-byte big-endian reply code.
 * It reports the outcome to TransferManager as start, fail, wait or cancelled-by-other.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;

namespace GarroVik
{
	public class BatchTask
	{
		/// <summary>
		/// 批次Id
		/// </summary>
		/// <value>The identity.</value>
		public string Identity { get; set; }

		/// <summary>
		/// 目标设备
		/// </summary>
		/// <value>The device.</value>
		public AirDevice Device { get; set; }

		/// <summary>
		/// 传输项
		/// </summary>
		/// <value>The items.</value>
		public List<TaskInfo> Items { get; set; }

		/// <summary>
		/// The socket.
		/// </summary>
		public AirSocket Socket{ get; set; }

		public AirTransferFrom TransferFrom { get; set; }

		/// <summary>
		/// Gets or sets the total length.
		/// </summary>
		/// <value>The total length.</value>
		public long TotalLength { get; set; }

		#region 计算项

		/// <summary>
		/// 文件数
		/// </summary>
		/// <value>The count.</value>
		public int Count { get{ return this.Items.Count; } }

		#endregion

		public BatchTask ()
		{
			// The batch id is the creation time in Unix milliseconds and is sent back as a long in
			// the bid header field.
			Identity = DateTimeHelper.CurrentUnixMilliseconds.ToString ();
			Items = new List<TaskInfo> ();
			TransferFrom = AirTransferFrom.Nearby;
			TotalLength = 0;
		}

		/// <summary>
		/// Keeps TotalLength equal to the sum of FileSize over everything added here; adding to
		/// Items directly skips this total.
		/// </summary>
		public void Add (TaskInfo task)
		{
			this.Items.Add (task);
			this.TotalLength += task.FileSize;
		}

		/// <summary>
		/// Builds a blocking IPv4 TCP socket with 20 s send and receive timeouts. Each buffer tries
		/// 1 MiB and falls back to 30 KiB if the setter throws. The connect is only waited on for
		/// timeout milliseconds, so the socket is returned even if it never connected, and callers
		/// must check Connected. Connect exceptions are logged, not thrown.
		/// </summary>
		private Socket createSocket (string ipaddress, int port, int timeout)
		{
			#pragma warning disable 0168
			int transferBufferSize = AirConfig.ShareInstance.TransferBufferSize;
			#pragma warning restore 0168

			Log.Information ("BatchTask->try to connect socket (ip : {0}, port : {1})", ipaddress,port);
			Socket mSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try {
				mSocket.SendBufferSize = 1024 * 1024;
			} catch {
				mSocket.SendBufferSize = 30 * 1024;
			}
			try {
				mSocket.ReceiveBufferSize = 1024 * 1024;
			} catch {
				mSocket.ReceiveBufferSize = 30 * 1024;
			}
			mSocket.ReceiveTimeout = 20000;
			mSocket.SendTimeout = 20000;
			mSocket.Blocking = true;

			try {
				System.Threading.ManualResetEvent waitEvent = new System.Threading.ManualResetEvent (false);
				mSocket.BeginConnect (ipaddress, port, ar => { waitEvent.Set (); }, null);
				waitEvent.WaitOne (timeout);
			} catch (Exception e) {
				Log.Warning (e, "TaskManager.TaskAction.CreateSocket");
			}

			return mSocket;
		}

		/// <summary>
		/// The single bar is a non-short-circuit OR: the UI refreshes for a request or an allow but
		/// not a refusal. The handshake then runs on a thread keyed "BatchTask.SendVerifyThread".
		/// </summary>
		public void SendVerifyThread(bool request,bool allows){
			if(request|allows)
				TransferManager.ShareInstance.RefreshBatchTaskUI (this);
			ThreadManager.ShareInstance.Start ("BatchTask.SendVerifyThread", () => {
				SendVerify (request, allows);
			});
		}
		/// <summary>
		/// Sends the verify.
		/// </summary>
		/// <param name="request">If set to <c>true</c> request.</param>
		/// <param name="allows">If set to <c>true</c> allows.</param>
		public void SendVerify (bool request, bool allows)
		{
			Socket mSocket = null;
			try {
				// Waits up to 5000 ms for the connection to the device's FilePort.
				mSocket = createSocket (this.Device.NetOption.IPAddress, this.Device.NetOption.FilePort, 5000);
				if (mSocket.Connected) {
					
					// request takes priority: (true, any) gives Request, (false, true) gives
					// Allows, (false, false) gives Refuse.
					TaskVerifyType verify = request ? TaskVerifyType.Request :
						allows ? TaskVerifyType.Allows : TaskVerifyType.Refuse;
					
					string accountId = string.Empty;
					string deviceId = string.Empty;
					string account = string.Empty;
					string nickName = string.Empty;
					// Account and device fields stay empty strings when Socket.Invalid() reports
					// true.
					if (!Socket.Invalid ()) {
						accountId = Socket.User.AccountId;
						deviceId = Socket.DeviceID;
						account = Socket.User.Account;
						nickName = Socket.User.NickName;
					}
					

					JObject device_info = new JObject ();
					device_info.Add ("account_id",accountId);
					device_info.Add ("mail",account);
					device_info.Add ("nick_name",nickName);
					device_info.Add ("name",Common.GetComputerName());
					device_info.Add ("model","Mac");
					device_info.Add ("local_ip",Common.GetIPAddress());
					device_info.Add ("local_port",AirFileServer.FILE_SERVER_PORT.ToInt32());


					JObject head = new JObject ();
					head.Add ("unique_device_id", deviceId);
					head.Add ("ver", Common.GetVersionNumber());
					head.Add ("bid", Identity.ToLong ());
					head.Add ("device_type",24);
					head.Add ("type", 6);
					head.Add ("transfer_from", (int)TransferFrom);
					head.Add ("verify_status",(int)verify);
					head.Add ("device_info", device_info);


					//请求
					if (request) {
						// Only request messages carry a body. It is serialized to a string and
						// stored as a string value under "body", not as a nested object. Items
						// whose name contains ".DS_Store" are left out. channel_id is accountId
						// for LAN devices and deviceId otherwise.
						JObject body = new JObject ();
						JArray list = new JArray ();
						foreach (var item in this.Items) {
							JObject itemObj = new JObject ();
							if (!item.FileName.ContainsEx(".DS_Store")) {
								itemObj.Add ("channel_id", this.Device.TransferFrom == AirTransferFrom.LAN ? accountId : deviceId);
								itemObj.Add ("device_id", deviceId);
								itemObj.Add ("device_model", Common.GetComputerName());
								itemObj.Add ("file_name", item.FileName);
								itemObj.Add ("file_length", item.FileSize);
								itemObj.Add ("device_type", 24);
								itemObj.Add ("transfer_from", (int)item.TransferFrom);
								itemObj.Add ("type", item.IsDirectory?1:0);
								itemObj.Add ("is_dir", item.IsDirectory?1:0);
								itemObj.Add ("total_length", item.FileSize);
								itemObj.Add ("unique_id", item.Identify.ToLong());
								itemObj.Add ("verify_status", (int)verify);
								list.Add (itemObj);
							}else
							{
								Console.WriteLine("---->FileName is .DS_Store");
							}
						}
						body.Add ("list", list);
						head.Add ("body", body.ToString());
					}
						

					string strVerifyHeader=head.ToString();
					byte[] verifyHeader = Encoding.UTF8.GetBytes (strVerifyHeader);
					int verifyHeaderLength=verifyHeader.Length;
	
					// BitConverter uses machine byte order, and the reverse sends it big-endian on
					// a little-endian machine; a 300-byte header goes out as 00 00 01 2C.
					var headerLen = BitConverter.GetBytes (verifyHeaderLength);
					Array.Reverse (headerLen);
					mSocket.Send (headerLen, 0, headerLen.Length, SocketFlags.None);
					Log.Information ("BatchTask->lan verify send header length: {0} ",verifyHeaderLength);
					mSocket.Send (verifyHeader, 0, verifyHeader.Length, SocketFlags.None);
					Log.Information ("BatchTask->lan verify send header:{0} ",strVerifyHeader);

					var recvHeaderBuffer = new byte[4]; 
					// The reply is read as four bytes, reversed the same way, and cast to
					// TaskReplyType.
					mSocket.Receive (recvHeaderBuffer, 0, recvHeaderBuffer.Length, SocketFlags.None);
					Array.Reverse (recvHeaderBuffer);
					var replyType = (TaskReplyType)BitConverter.ToInt32 (recvHeaderBuffer, 0);
					Log.Information ("BatchTask->replyType: {0}, recvHeaderBuffer.Length, {1}", replyType, recvHeaderBuffer.Length);
					// For a request, Allows starts the batch, Refused fails it and Verifying moves
					// it to waiting; other codes change nothing. For an allow or refuse message,
					// only Cancelled has an effect.
					if (request) {
						if (replyType == TaskReplyType.Allows) {
							TransferManager.ShareInstance.StartBatchTask (this.Identity);
						} else if (replyType == TaskReplyType.Refused) {
							TransferManager.ShareInstance.FailBatchTask (this.Identity);
						} else if (replyType == TaskReplyType.Verifying) {
							TransferManager.ShareInstance.WaitBatchTask (this.Identity);
						}
					} else if (replyType == TaskReplyType.Cancelled) {
						TransferManager.ShareInstance.RefreshBatchTaskUI (this,TaskStatusEnum.CancelledByOther);
					}
				} else {
					// No connection within the 5 s wait fails the batch.
					Log.Information ("BatchTask->socket connected failed.");
					TransferManager.ShareInstance.FailBatchTask (this.Identity);
				}
			} catch (Exception ex) {
				// Any exception here, including a send or receive timeout after 20 s, fails the
				// whole batch.
				Log.Warning (ex, "SendVerify");
				TransferManager.ShareInstance.FailBatchTask (this.Identity);
			} finally{
				// The socket is closed whether or not it connected.
				if (mSocket != null) {
					mSocket.Close ();
				}
			}
		}
	}
}
