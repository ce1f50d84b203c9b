using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	/// <summary>
	/// Event payload passed to Callback; the receive path fills Cmd and Msg from the two decoded
	/// frames and marks it as Receive.
	/// </summary>
	public class SocketCallback : EventArgs
	{
		public string Cmd { get; set; } = string.Empty;

		public string Msg { get; set; } = string.Empty;

		public string Pid { get; set; } = string.Empty;

		public string DeviceId { get; set; } = string.Empty;

		public SocketCallbackEnum CallbackType { get; set; } = SocketCallbackEnum.Receive;

		public SocketCallback()
		{

		}

		public SocketCallback(string cmd, string msg)
		{
			Cmd = cmd;
			Msg = msg;
		}

		public SocketCallback(string pid)
		{
			this.Pid = pid;
		}
	}
    public class AdbSocket
	{
		/// <summary>
		/// PC端口
		/// </summary>
		private static int PortPC = 49191;

		/// <summary>
		/// android端口
		/// </summary>
		private static int PortPhone = 29191;

		/// <summary>
		/// adb端口
		/// </summary>
		private static Dictionary<string, int> mDictPort = new Dictionary<string, int>();

		/// <summary>
		/// socket连接
		/// </summary>
		private static Dictionary<string, Socket> mDictSocket = new Dictionary<string, Socket>();

		/// <summary>
		/// 接收数据的线程
		/// </summary>
		private static Dictionary<string, Thread> mDictThreadRecv = new Dictionary<string, Thread>();

		/// <summary>
		/// Device IDs marked by RemoveSocket: the heartbeat skips them and the send loop returns
		/// when it meets one, so no new connection is opened; StartSocket clears the mark.
		/// </summary>
		private static List<string> mRemoveSockets = new List<string>();

		/// <summary>
		/// Raised on a receive thread, not the caller's thread, once for each decoded
		/// command/message pair.
		/// </summary>
		public static EventHandler<SocketCallback> Callback;

		/// <summary>
		/// The one send worker, or null once GetMsg finds the queue empty; it is read and replaced
		/// only under mLockerSend.
		/// </summary>
		private static Thread mThreadSend;

		private static object mLockerSend = new object();

		private static System.Timers.Timer mTimerHeartBeat;

		/// <summary>
		/// Entries are object[] { deviceID, cmdKey, msgContent }, enqueued and dequeued only inside
		/// mLockerSend by GetMsg.
		/// </summary>
		private static Queue<object> mQueueSend = new Queue<object>();

		/// <summary>
		/// The timer is only configured here; OnReceive starts it when the first receive thread
		/// begins.
		/// </summary>
		static AdbSocket() {
			mTimerHeartBeat = new System.Timers.Timer();
			mTimerHeartBeat.Interval = 3000; //设置计时器事件间隔执行时间
			mTimerHeartBeat.Elapsed += new System.Timers.ElapsedEventHandler(OnHeartBeat);
		}

		/// <summary>
		/// 定时器心跳
		/// </summary>
		private static void OnHeartBeat(object sender, ElapsedEventArgs e)
		{
            try
            {
                // SendHeartBeat only enqueues, so this loop returns quickly; if enumeration
                // throws, the exception is logged and this tick ends.
                foreach (var deviceID in mDictSocket.Keys)
                {
                    //过滤掉即将移除的socket
                    if (!mRemoveSockets.Contains(deviceID))
                    {
                        SendHeartBeat(DateTimeHelper.CurrentPid.ToString(), deviceID);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "MyUsb.OnHeartBeat");
            }
		}

		/// <summary>
		/// 开始接受数据
		/// </summary>
		private static void OnReceive(string deviceID, Socket sck)
		{
			// Any earlier receive thread for the device is handed to Utility.AbortThread before a
			// reader for the new socket is started, so the dictionary keeps one reader per device.
			Thread thRecv = null;
			if (mDictThreadRecv.ContainsKey(deviceID))
			{
				thRecv = mDictThreadRecv[deviceID];
			}
			Utility.AbortThread(thRecv);

			thRecv = new Thread(OnThreadReceive);
			thRecv.IsBackground = true;
			thRecv.Start(sck);
			mDictThreadRecv[deviceID] = thRecv;


			if (!mTimerHeartBeat.Enabled)
			{
				mTimerHeartBeat.Start();
			}
		}

		/// <summary>
		/// Reads frames in pairs: a 4-byte length and a UTF-8 command, then a 4-byte length and a
		/// UTF-8 JSON body. A length of zero or less, or a short body read, ends the thread without
		/// closing the socket; otherwise it loops until an exception is logged.
		/// </summary>
		private static void OnThreadReceive(object state)
		{
			try
			{
				var newClient = (Socket)state;
				if (newClient == null)
				{
					return;
				}

				for (; ; )
				{
					var iLenCmd = ReadInt(newClient);
					if (iLenCmd <= 0)
					{
						return;
					}
					var arrCmd = ReadBytes(newClient, iLenCmd);
					if (arrCmd == null)
					{
						return;
					}
					var cmd = Encoding.UTF8.GetString(arrCmd);

					var iLenCallbackJson = ReadInt(newClient);
					if (iLenCallbackJson <= 0)
					{
						return;
					}
					var arrCallbackJson = ReadBytes(newClient, iLenCallbackJson);
					if (arrCallbackJson == null)
					{
						return;
					}
					var strCallbackJson = Encoding.UTF8.GetString(arrCallbackJson);
					Console.WriteLine("receive -> {0}", strCallbackJson);
					OnCallback(newClient, new SocketCallback(cmd, strCallbackJson) { CallbackType = SocketCallbackEnum.Receive });
				}
			}
			catch (Exception ex)
			{
                Common.LogException(ex.ToString(), "MyUsb.OnThreadReceive");
			}
		}

		/// <summary>
		/// Exceptions thrown by handlers are caught and logged here, so a failing subscriber does
		/// not end the receive loop.
		/// </summary>
		private static void OnCallback(object sender, SocketCallback e)
		{
			try
			{
                
				if (Callback != null)
				{
					Callback(sender, e);
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex, "MyUSB.OnCallback");
			}
		}

		/// <summary>
		/// Bytes arrive most-significant first, and ConvertArray reverses them before BitConverter,
		/// e.g. 00 00 01 02 reads as 258 on a little-endian host; returns -1 when nothing was read.
		/// </summary>
		private static int ReadInt(Socket socket)
		{
			var arrTmp = new byte[4];
			if (Read(socket, arrTmp) > 0)
			{
				return BitConverter.ToInt32(ConvertArray(arrTmp), 0);
			}
			return -1;
		}

		/// <summary>
		/// Reads in chunks of at most 8192 bytes, each with its own 3000 ms limit, and returns null
		/// as soon as a chunk comes back short; e.g. a length of 20000 reads 8192, 8192 and then
		/// 3616.
		/// </summary>
		private static byte[] ReadBytes(Socket socket, int length)
		{
			using (var ms = new MemoryStream())
			{
				var buffer = new byte[Math.Min(length, 8192)];
				while (ms.Length < length)
				{
					int want = (int)Math.Min(buffer.Length, length - ms.Length);
					int count = Read(socket, buffer, 0, want, 3000);
					if (count != want) { return null; }
					ms.Write(buffer, 0, count);
				}
				return ms.ToArray();
			}
		}

		private static int Read(Socket socket, byte[] arrData)
		{
			return Read(socket, arrData, 0, arrData.Length, 3000);
		}

		/// <summary>
		/// Repeats Receive until dataLen bytes are in or the elapsed time passes timeout. The time
		/// check runs only after a Receive returns, so it never interrupts a blocking call. Returns
		/// the count gathered, which can be less than requested; an exception stops the loop with
		/// what was read so far.
		/// </summary>
		private static int Read(Socket socket, byte[] arrData, int dataOffset, int dataLen, int timeout)
		{
			int rc = 0;
			if (dataOffset < 0) { dataOffset = 0; }
			if (dataLen <= 0) { dataLen = arrData.Length - dataOffset; }
			int needRecvDataLen = dataLen;
			int needRecvDataOffset = dataOffset;
			if (timeout <= 0) { timeout = 3000; }
			var date = DateTime.Now;
			for (; ; )
			{
				try
				{
					int thisRecvDataLen = socket.Receive(arrData, needRecvDataOffset, needRecvDataLen, SocketFlags.None);
					if (thisRecvDataLen < 0) { break; }
					rc = rc + thisRecvDataLen;
					if (rc >= dataLen) { break; }
					needRecvDataOffset = needRecvDataOffset + thisRecvDataLen;
					needRecvDataLen = needRecvDataLen - thisRecvDataLen;
					var ts = DateTime.Now.Subtract(date);
					if (ts.TotalMilliseconds > timeout) { break; }
				}
				catch (Exception ex)
				{
					Console.WriteLine("socket.Connected={0},ex={1}", socket?.Connected, ex);
					break;
				}
			}
			return rc;
		}

		/// <summary>
		/// Returns a new reversed copy; it flips between big-endian wire order and BitConverter's
		/// host order in both directions.
		/// </summary>
		private static byte[] ConvertArray(byte[] arrSrc)
		{
			var list = new List<byte>();
			for (int i = arrSrc.Length - 1; i >= 0; i--) {
				list.Add(arrSrc[i]);
			}
			return list.ToArray();
		}

		/// <summary>
		/// On a little-endian host, 258 goes out as 00 00 01 02, the order ReadInt expects.
		/// </summary>
		private static bool WriteInt(Socket socket, int value)
		{
			var arrData = BitConverter.GetBytes(value);
			return Write(socket, ConvertArray(arrData));
		}

		/// <summary>
		/// Writes the same layout OnThreadReceive reads: the byte count of the UTF-8 encoding (not
		/// the character count), then the bytes; returns false if either part fails.
		/// </summary>
		private static bool WriteString(Socket socket, string value)
		{
			var arrData = Encoding.UTF8.GetBytes(value);
			if (!WriteInt(socket, arrData.Length)) { return false; }
			return Write(socket, arrData);
		}

		private static bool Write(Socket socket, byte[] arrData)
		{
			return Write(socket, arrData, 0, arrData.Length);
		}

		/// <summary>
		/// Success means one Send call reported every byte; any exception is swallowed and counts
		/// as failure.
		/// </summary>
		private static bool Write(Socket socket, byte[] arrData, int dataOffset, int dataLen)
		{
			int rc = 0;
			try
			{
				if (dataOffset < 0) { dataOffset = 0; }
				dataLen = (dataLen > 0) ? dataLen : (arrData.Length - dataOffset);
				rc = socket.Send(arrData, dataOffset, dataLen, SocketFlags.None);
			}
			catch (Exception) { }
			return rc == dataLen;
		}

		public static string CallCmdExe(string[] arrArgs)
		{
			return CallCmdExe(arrArgs, 0);
		}

		/// <summary>
		/// Quotes each argument and joins them with spaces, e.g. { "-s", "abc" } becomes "-s" "abc"
		/// with both parts in quotes.
		/// </summary>
		public static string CallCmdExe(string[] arrArgs, int waitSecond)
		{
			var strArgs = new StringBuilder();
			foreach (var arg in arrArgs)
			{
				strArgs.Append(string.Format("\"{0}\" ", arg));
			}
			return CallCmdExe(strArgs.ToString().TrimEnd(' '), waitSecond);
		}

		public static string CallCmdExe(string args)
		{
			return CallCmdExe(args, 0);
		}

		/// <summary>
		/// Runs the adb executable at AirHelper.AdbPath and returns its standard output, which is
		/// read only if Peek reports a character. waitSecond goes to WaitForExit, which takes
		/// milliseconds, so the default of 200 waits 200 ms. On any exception the result is an
		/// empty string.
		/// </summary>
		public static string CallCmdExe(string args, int waitSecond)
		{
			string stdOutput = string.Empty;
			try
			{

				var p = new Process();
				p.StartInfo = new ProcessStartInfo(AirHelper.AdbPath, args);
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.CreateNoWindow = true;
				p.StartInfo.RedirectStandardOutput = true;
				p.Start();
				var reader = p.StandardOutput;
				if (p.StandardOutput.Peek() > -1)
				{
					stdOutput = reader.ReadToEnd();
				}
				if (waitSecond <= 0) { waitSecond = 200; }
				p.WaitForExit(waitSecond);
				Common.Log(string.Format("{0} {1}\r\n{2}", AirHelper.AdbPath, args, stdOutput), "CallCmdExe");
			}
			catch (Exception ex)
			{
				Common.LogException(ex, "CallCmdExe");
			}
			return stdOutput;
		}

		/// <summary>
		/// Uses the highest of PortPC and every cached forward port, and moves PortPC one above it
		/// if that port is taken. E.g. PortPC 49191 with forwards {49191, 49193} gives 49194; with
		/// no forwards it stays 49191.
		/// </summary>
		public static int GetPortNext()
		{
			int port = PortPC;
			foreach (var val in mDictPort.Values)
			{
				if (val > port) { port = val; }
			}
			if (mDictPort.ContainsValue(port)) { PortPC = port + 1; }
			return PortPC;
		}

		/// <summary>
		/// Reads only the cache filled by GetPort; it does not call adb itself.
		/// </summary>
		public static int GetPortByDevice(string deviceID)
		{
			int port = PortPC;
			string key = string.Format("{0}:{1}", deviceID, PortPhone);
			if (mDictPort.ContainsKey(key))
			{
				port = mDictPort[key];
			}
			return port;
		}

		/// <summary>
		/// Keeps lines that contain a tab followed by "device" and takes the serial before the tab;
		/// the header line and states such as offline or unauthorized do not match.
		/// </summary>
		public static List<string> AdbDevices()
		{
			var list = new List<string>();
			try
			{
                var data = CallCmdExe("devices");

				var array = data.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var line in array)
				{
					if (line.Contains("\tdevice"))
					{
						list.Add(line.Split('\t')[0].Trim());
					}
				}
			}
			catch (Exception ex) { Common.LogException(ex, "MyUsb.AdbDevices"); }
			return list;
		}

		/// <summary>
		/// Makes up to four attempts. Each confirms adb lists the device, then either reuses an
		/// existing forward to port 29191 or creates one on GetPortNext's port and checks it by
		/// reading the forward list back. Returns false at once if the device is not attached.
		/// </summary>
		public static bool AdbForward(string deviceID)
		{
			bool isSuccess = false;
			try
			{
				int repeatCount = 0;
				List<string> listDevice;
				int portTmp;
				do
				{
					listDevice = AdbDevices();
					if (!listDevice.Contains(deviceID))
					{
						Common.Log(string.Format("AdbForward not find device.\r\nadb device: {0}\r\ncurrent: {1}", string.Join(",", listDevice.ToArray()), deviceID), "AdbForward");
						return isSuccess;
					}
					portTmp = GetPort(deviceID);
					if (portTmp <= 0)
					{
						portTmp = GetPortNext();
						CallCmdExe(string.Format("-s {0} forward tcp:{1} tcp:29191", deviceID, portTmp));
						int port = GetPort(deviceID);
						isSuccess = portTmp == port;
					}
					else
					{
						isSuccess = true;
					}
					if (isSuccess) 
					{
						break;
					}
					repeatCount++;
				} while (repeatCount <= 3);
				if (!isSuccess) 
				{
					Common.Log(string.Format("AdbForward forward faild.\r\nadb -s {0} forward tcp:{1} tcp:29191", deviceID, portTmp), "AdbForward");
				}
			}
			catch (Exception ex) { Common.LogException(ex, "MyUsb.AdbForward"); }
			return isSuccess;
		}

		/// <summary>
		/// Lines of the forward list look like "serial tcp:49191 tcp:29191"; every such line is
		/// cached, and the local port is returned for the line naming deviceID with remote port
		/// 29191, or -1 if there is none.
		/// </summary>
		public static int GetPort(string deviceID)
		{
			int result = -1;
			try
			{
				mDictPort.Clear();
                var str = CallCmdExe("forward --list");
                var array = str.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var line in array)
				{
					if (line.Contains("tcp:"))
					{
						string[] arr = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
						if (arr.Length >= 3)
						{
							string deviceID2 = arr[0];
							int port = Common.GetInteger(arr[1].Replace("tcp:", ""));
							int port2 = Common.GetInteger(arr[2].Replace("tcp:", ""));
							string key = string.Format("{0}:{1}", deviceID2, port2);
							mDictPort[key] = port;
							if (line.Contains(deviceID) && port2 == PortPhone)
							{
								result = port;
							}
						}
					}
				}
			}
			catch (Exception ex) { Common.LogException(ex, "MyUsb.CheckPort"); }
			return result;
		}

		/// <summary>
		/// 获取Socket实例
		/// </summary>
		private static Socket GetSocket(string deviceID, bool forceDispose)
		{
			Socket val = null;
			try
			{               
				// Returns the cached socket only if it is non-null, connected and no reset is
				// forced; otherwise the entry is removed, the socket closed and null returned, so
				// the caller connects anew.
				if (mDictSocket.ContainsKey(deviceID))
				{
					val = mDictSocket[deviceID];
                    if (val == null || !val.Connected || forceDispose)
					{
						mDictSocket.Remove(deviceID);
                        if (val != null)
                        {
                            val.Close();
                        }
						val = null;
					}
				}
			}
			catch (Exception ex) 
			{
				Common.LogException(ex, "MyUsb.GetSocket");
			}
			return val;
		}
		/// <summary>
		/// 线程发送消息
		/// </summary>
		private static void OnThreadSend(object state)
		{
			try
			{
                
				while (true)
				{
					// Returns null on an empty queue, which ends the thread and clears mThreadSend
					// under the lock, so the next SendMessage starts a new thread.
					var para = GetMsg(null) as object[];
					if (para == null || para.Length < 3) 
					{
						return; 
					}
					string deviceID = (string)para[0];
					string cmdKey = (string)para[1];
					string msgContent = (string)para[2];

					// Every message first ensures the forward exists; if that fails the thread
					// ends, and the remaining queued messages wait until a later SendMessage finds
					// no live sender and starts one.
					if (!AdbForward(deviceID))
                    {
                        Common.Log("get port fail", "OnThreadSend");
                        return;
                    }

					//1、获取Socket的连接对象 
					Socket socket = GetSocket(deviceID, false);
					bool hasForceDisposed = false;
					bool needReconnect = false;
					// The command frame is tried at most twice: after a failed write the socket is
					// force-closed and one new connection is made, and a second failure drops the
					// message and ends the thread. A socket found disconnected drops this message
					// and moves to the next queued one.
					for (; ; )
					{
						if (mRemoveSockets.Contains(deviceID)) { return; }
						if (socket == null)
						{
							int port = GetPortByDevice(deviceID);
							// A new connection targets the forwarded local port and immediately
							// gets its receive thread, which also starts the heartbeat timer.
							socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
							socket.Connect(IPAddress.Parse("127.0.0.1"), port);
							mDictSocket[deviceID] = socket;
							OnReceive(deviceID, socket);
						}
						if (!socket.Connected)
						{
							// 重连
							needReconnect = true;
							break;
						}
						if (WriteString(socket, cmdKey))
						{
                            break;
                        }
						if (hasForceDisposed)
						{
                            return;
						}
						socket = GetSocket(deviceID, true);
						hasForceDisposed = true;
					}
					if (needReconnect)
					{
						continue;
					}
					// The message frame follows the command frame on the same socket, giving the
					// pair OnThreadReceive reads.
					WriteString(socket, msgContent);
					Common.Log(string.Format("cmd: {0},\t msg: {1}", cmdKey, msgContent), "OnThreadSend");
				}

			}
			catch (Exception ex)
			{
                Common.LogException(ex, "MyUsb.SendMessage");
			}
		}

		/// <summary>
		/// The one locked entry point for the queue: a non-null argument is enqueued, and null
		/// dequeues one entry. On an empty queue it clears mThreadSend under the same lock, so a
		/// SendMessage running at the same time sees no live sender.
		/// </summary>
		private static object GetMsg(object arrPara)
		{
			object val = null;
			lock (mLockerSend)
			{
				if (arrPara != null)
				{
					mQueueSend.Enqueue(arrPara);
				}
				else if (mQueueSend.Count > 0)
				{
					val = mQueueSend.Dequeue();
				}
				else
				{
					mThreadSend = null;
				}
			}
			return val;
		}

		/// <summary>
		/// Enqueues first and starts a worker only if none is alive, so messages from any thread
		/// are sent one at a time in queue order.
		/// </summary>
		public static void SendMessage(string deviceID, string cmdKey, string msgContent)
		{
			GetMsg(new object[] { deviceID, cmdKey, msgContent });
			lock (mLockerSend)
			{
				if (Utility.CheckThreadIsAlive(mThreadSend))
				{
					return;
				}
				//Thread 发送数据
				mThreadSend = new Thread(OnThreadSend);
				mThreadSend.IsBackground = true;
				mThreadSend.Start();
			}
		}

		/// <summary>
		/// The heartbeat body is compact JSON with pid, deviceId and msg, sent under the command
		/// "HeartBeat".
		/// </summary>
		public static void SendHeartBeat(string pid, string deviceID)
		{
			var json = new JObject();
			json.Add("pid", pid);
			json.Add("deviceId", deviceID);
			json.Add("msg", "Conntect Test.");
			SendMessage(deviceID, "HeartBeat", json.ToString(Formatting.None));
		}

		/// <summary>
		/// Passing false still makes GetSocket drop and close a cached socket that has
		/// disconnected.
		/// </summary>
		public static bool IsConnected(string deviceID)
		{
            var socket = GetSocket(deviceID, false);
			return socket != null && socket.Connected;
		}

		/// <summary>
		/// Clears any removal mark, then on a worker queues up to five heartbeats one second apart,
		/// stopping once a socket exists; the first heartbeat is what makes the send thread open
		/// the connection.
		/// </summary>
		public static void StartSocket(string deviceId)
		{   
			if (mRemoveSockets.Contains(deviceId))
			{
				mRemoveSockets.Remove(deviceId);
			}
			//以线程实现 连续5次发送心跳
            ThreadManager.Shares.Start("start",new System.Threading.ThreadStart(() => {
				for (int i = 0; i < 5; i++)
				{
					if (mDictSocket.ContainsKey(deviceId)) { break; }
					SendHeartBeat(DateTimeHelper.CurrentPid.ToString(), deviceId);
					Utility.WaitSeconds(1);
				}
            }));
		}

		/// <summary>
		/// Only marks the device: the socket and receive thread stay as they are, but the send loop
		/// and heartbeat stop using it.
		/// </summary>
		public static void RemoveSocket(string deviceId)
		{
			if (!mRemoveSockets.Contains(deviceId))
			{
				mRemoveSockets.Add(deviceId);
			}
		}
	}
}
