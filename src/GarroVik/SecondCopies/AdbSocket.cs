/*
 * Talks to a process on an Android device through adb. It runs the adb executable, forwards a
 * local TCP port to a fixed device port, and exchanges framed messages over a loopback socket.
 * Outgoing messages go into a shared queue that a single background sender drains; the sender
 * forwards the port, opens or reuses the device's socket and starts a per-device reader thread.
 * Each frame is a 4-byte length in reversed byte order followed by UTF-8 text, and each message is
 * a command frame then a body frame. A timer that starts with the first reader queues heartbeats
 * every three seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Timers;

namespace GarroVik
{
	/// <summary>
	/// Event data for Callback. For one received pair, the reader fills Cmd and Msg and sets
	/// CallbackType to Receive.
	/// </summary>
	public class SocketCallback : EventArgs
	{
		private string mCmd = string.Empty;
		private string mMsg = string.Empty;
		private string mPid = string.Empty;
		private string mDeviceId = string.Empty;
		private SocketCallbackEnum mType = SocketCallbackEnum.Receive;

		public string Cmd {
			get{ return mCmd; }
			set{ mCmd = value; }
		}
		public string Msg {
			get{ return mMsg; }
			set{ mMsg = value; }
		}
		public string Pid {
			get{ return mPid; }
			set{ mPid = value; }
		}
		public string DeviceId{
			get{ return mDeviceId; }
			set { mDeviceId = value;}
		}
		/// <summary>
		/// 回调事件类型
		/// </summary>
		/// <value>The type of the callback.</value>
		public SocketCallbackEnum CallbackType
		{
			get{ return mType;}
			set{ mType = value;}
		}
		public SocketCallback()
		{}
		public SocketCallback(string cmd, string msg)
		{
			Cmd = cmd;
			Msg = msg;
		}
		public SocketCallback(string pid)
		{
			Pid = pid;
		}
	}

	public class AdbSocket
	{
		/// <summary>
		/// 回调处理
		/// </summary>
		public static EventHandler<SocketCallback> Callback = null;
		/// <summary>
		/// 本地端口
		/// </summary>
		static int LocalPort = 49191;
		/// <summary>
		/// 远程端口
		/// </summary>
		static int RemotePort = 29191;
		/// <summary>
		/// device和port字典
		/// </summary>
		/// <typeparam name="string">设备标识</typeparam>
		/// <typeparam name="int">端口号</typeparam>
		static Dictionary<string,int> dicPorts = new Dictionary<string, int>();
		/// <summary>
		/// One loopback socket per device id. The sender stores it, and QueryConnected closes and
		/// removes it. Its keys also drive the heartbeat timer and StartSocket's wait loop.
		/// </summary>
		static Dictionary<string,Socket> dicSockets = new Dictionary<string, Socket>();
		/// <summary>
		/// Current reader thread per device id, replaced each time a new socket is opened for that
		/// device.
		/// </summary>
		static Dictionary<string,Thread> dicListens = new Dictionary<string, Thread>();
		/// <summary>
		/// 断开监听的设备，不做重连操作
		/// </summary>
		static List<string> lstStopListenDevices = new List<string> ();
		/// <summary>
		/// The single sender thread, guarded by msg_lock. msg_queue_invoke sets it to null when it
		/// finds the queue empty.
		/// </summary>
		static Thread msg_thread = null;
		static object msg_lock = new object ();
		/// <summary>
		/// Each item is an object[] holding the device id, the command key and the message body.
		/// </summary>
		static Queue<object> msg_queue = new Queue<object> ();
		static System.Timers.Timer mTimer;
		/// <summary>
		/// The timer is only configured here. OnProcessData starts it when the first reader starts.
		/// </summary>
		static AdbSocket()
		{
			mTimer = new System.Timers.Timer ();
			mTimer.Interval = 3000;
			mTimer.Elapsed += Timer_Elapsed;
		}

		/// <summary>
		/// Queues a heartbeat for each socketed device that is not marked stopped. SendMessage only
		/// enqueues, so no socket I/O runs on the timer thread.
		/// </summary>
		static void Timer_Elapsed (object sender, ElapsedEventArgs e)
		{
			try{
				foreach(string device in dicSockets.Keys){
					if (!lstStopListenDevices.Contains(device)) {
						AdbSocket.SendHeartBeat (DateTimeHelper.CurrentPid.ToString(), device);
					}
				}
			}catch(Exception ex){
				Common.LogException(ex.ToString (), "计时器执行异常");
			}
		}
        /// <summary>
        /// 处理socket返回值
        /// </summary>
        /// <param name="device">socket设备ID</param>
        /// <param name="socket">socket</param>
        static void OnProcessData(string device, Socket socket)
		{
			Thread thread = null;
			if (dicListens.ContainsKey (device)) {
				thread = dicListens [device];
			}
			// The device's previous reader is aborted before a new thread reads the new socket.
			Utility.AbortThread (thread);
			thread = new Thread(new ParameterizedThreadStart (OnMonitorParseData));
			thread.IsBackground = true;
			thread.Start (socket);
			dicListens [device] = thread;
			if (!mTimer.Enabled) {
				mTimer.Start ();
			}
		}

		/// <summary>
		/// Reads command/body pairs until a length prefix is missing or not positive, or a frame
		/// arrives short; then the thread ends. Example: prefix bytes 00 00 00 05 followed by five
		/// bytes of ASCII text give a 5-character cmd.
		/// </summary>
		static void OnMonitorParseData(object oSocket)
		{
			try{
				Socket socket = (Socket)oSocket;
				if (socket == null)
					return;
				while (true) {
					int len = ReceiveDataLength(socket);
					if (len <= 0)
						return;
					byte[] bytes = new byte[len];
					if (Receive (socket, bytes) != bytes.Length)
						return;
					string cmd = Encoding.UTF8.GetString (bytes);
					len = ReceiveDataLength (socket);
					if (len <= 0)
						return;
					bytes = new byte[len];
					if (Receive (socket, bytes) != bytes.Length)
						return;
					string msg = Encoding.UTF8.GetString (bytes);
					Console.WriteLine ("服务端回值==》{0}", msg);
					// The socket is passed as the sender, so handlers can tell device connections
					// apart.
					OnPostEvent(socket,new SocketCallback(cmd, msg){ CallbackType = SocketCallbackEnum.Receive });
				}
			}catch(Exception ex){
				Common.LogException(ex.ToString (),"QtsAdbSocket.OnMonitoParseData");
			}
		}
		/// <summary>
		/// 解析Event执行Callback
		/// </summary>
		/// <param name="socket">Socket.</param>
		/// <param name="value">Value.</param>
		static void OnPostEvent(object socket, SocketCallback value)
		{
			// Handler exceptions are caught here, so a failing subscriber does not end the reader
			// loop.
			try{
				if(Callback!=null){
					Callback(socket, value);
				}
			}catch(Exception ex){
				Common.LogException (ex, "调用socketcallback时异常");
			}
		}
		/// <summary>
		/// The prefix arrives in reversed byte order. GetWillSendBytes reverses it back before
		/// BitConverter reads it in host order. Returns -1 when no bytes arrive.
		/// </summary>
		static int ReceiveDataLength(Socket socket)
		{
			byte[] lenBytes = new byte[4];
			if (Receive (socket, lenBytes) > 0) {
				return BitConverter.ToInt32 (GetWillSendBytes (lenBytes), 0);
			}
			return -1;
		}
		/// <summary>
		/// Tries to fill the whole buffer, with a 3000 ms limit.
		/// </summary>
		static int Receive(Socket socket, byte[] data)
		{
			const int TIME_OUT = 3000;
			return Receive (socket, data, 0, data.Length, TIME_OUT);
		}
		static int Receive(Socket socket, byte[] data, int offset, int size, int timeout)
		{
			// Loops until size bytes have arrived and returns the count gathered. Callers compare
			// it with the expected length to detect a short read. Elapsed time is checked between
			// reads, and an exception stops the loop.
			int recvLen = 0;     //是该语句执行到这里为止，具体接收的字节数 
			if (offset <0)
				offset = 0;
			// A size that is not positive means the rest of the buffer after offset.
			if (size <= 0)
				size = data.Length - offset;

			int leftLen = size;
			int curIndex = offset;
			if (timeout <= 0)
				timeout = 3000;
			DateTime dtStart = DateTime.Now;
			while (true) {
				try{
					int len = socket.Receive (data, curIndex, leftLen, SocketFlags.None); 
					if (len < 0) {
						break;
					}
					recvLen += len;
					if (recvLen >= size) {
						break;
					}
					curIndex += len;
					leftLen -= len;
					//timeout, break
					if ((DateTime.Now.Subtract (dtStart)).TotalMilliseconds > timeout) {
						break;
					}
                }
catch(Exception ex) {
					Console.WriteLine ("socket({0}) Receive Error, Exception==>{1}", socket?.Connected, ex);
					break;
				}
			}
			return recvLen;
		}
		/// <summary>
		/// Returns a reversed copy, used in both directions. On a little-endian host, BitConverter
		/// gives 05 00 00 00 for 5; this goes out as 00 00 00 05, and the reader reverses it back.
		/// </summary>
		static byte[] GetWillSendBytes(byte[] bytes)
		{
			List<byte> list = new List<byte> ();
			for (int i = bytes.Length - 1; i >= 0; i--) {
				list.Add (bytes [i]);
			}
			return list.ToArray ();
		}
		static bool Send(Socket socket, int value)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			return Socket_Send(socket, GetWillSendBytes(bytes));
		}
		/// <summary>
		/// 通用module发送socket字符串
		/// </summary>
		/// <returns><c>true</c>, if string was socketed, <c>false</c> otherwise.</returns>
		static bool SendString(Socket socket, string str)
		{
			// The prefix holds the UTF-8 byte count, not the character count. If the prefix fails
			// to send, the body is not sent.
			byte[] bytes = Encoding.UTF8.GetBytes (str);
			if (!Send (socket, bytes.Length))
				return false;
			return Socket_Send (socket, bytes);
		}
		static bool Socket_Send(Socket socket, byte[] bytes)
		{
			return Socket_Send(socket, bytes, 0, bytes.Length);
		}
		static bool Socket_Send(Socket socket, byte[] bytes, int offset, int size)
		{
			// Makes a single Send call. True only when that call reports the full size written;
			// after an exception sendLen stays 0, so the result is false.
			int sendLen = 0;
		    try{
				if (offset <0)
					offset = 0;
				size = size > 0 ? size : bytes.Length - offset;
		        sendLen = socket.Send(bytes, offset, size, SocketFlags.None);
            }catch(Exception ex) {
				Debug.Write (ex);
			}
		    return sendLen == size;
	    }

		#region 外部使用方法
		public static string CallCmdExe(string[] arrArgs)
		{
			return CallCmdExe (arrArgs, 0);
		}
		public static string CallCmdExe(string[] arrArgs, int waitSecond)
		{
			// Each argument is wrapped in double quotes and joined by single spaces.
			StringBuilder sbArgs = new StringBuilder ();
			foreach (string arg in arrArgs) {
				sbArgs.Append (string.Format("\"{0}\" ",arg));
			}
			return CallCmdExe (sbArgs.ToString ().TrimEnd (' '), waitSecond);
		}
		/// <summary>
		/// 调用exe
		/// </summary>
		/// <returns>The cmd exe.</returns>
		/// <param name="args">Arguments.</param>
		public static string CallCmdExe(string args)
		{
			return CallCmdExe (args, 0);
		}
		public static string CallCmdExe(string args, int waitSecond)
		{
			// Runs adb and returns its standard output. The result is empty if Peek shows no data
			// or an exception occurs. Output is read to the end before the wait.
			string retVal = string.Empty;
			try
			{
				Process p = new Process ();
				p.StartInfo = new ProcessStartInfo (AirHelper.AdbPath, args);
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.CreateNoWindow = true;
				p.StartInfo.RedirectStandardOutput = true;
				p.Start ();
				StreamReader reader = p.StandardOutput;
				if (reader.Peek () > -1) {
					retVal = reader.ReadToEnd ();//输出命令行返回值
				}
				// Passed to WaitForExit, which takes milliseconds, so the default is 200 ms.
				if(waitSecond <= 0)
					waitSecond = 200;
				p.WaitForExit(waitSecond);
                Common.Log($"Path:{AirHelper.AdbPath} Arguments:{args}  Result:{retVal}", "CallCmdExe执行命令行");
            }catch(Exception ex){Common.LogException(ex, "CallCmdExe执行命令行");}
			return retVal;
		}

		#region Port

		/// <summary>
		/// Returns LocalPort unchanged while no forward uses it or a higher port. Otherwise it moves
		/// LocalPort to one above the highest forwarded port. Example: with forwards on 49191 and
		/// 49195, the result is 49196.
		/// </summary>
		public static int GetPortNext()
		{
			int port = LocalPort;
			foreach(int value in dicPorts.Values){
				if (value > port) {
					port = value;
				}
			}
			if (dicPorts.ContainsValue(port))
				LocalPort = port + 1;
			return LocalPort;
		}
		/// <summary>
		/// Reads the cached forward for this device and falls back to LocalPort when none is
		/// recorded, so it relies on GetPort having refreshed dicPorts.
		/// </summary>
		public static int GetPortByDevice(string deviceID)
		{
			int port = LocalPort;
			string key = string.Format ("{0}_{1}", deviceID, RemotePort);
			if (dicPorts.ContainsKey (key)) {
				port = dicPorts [key];
			}
			return port;
		}

		#endregion

		/// <summary>
		/// Parses "adb devices" output and keeps only serials in the device state. For example,
		/// "emulator-5554\tdevice" gives "emulator-5554", while offline or unauthorized entries are
		/// skipped.
		/// </summary>
		public static List<string> AdbDevices()
		{
			List<string> devices = new List<string>();
			try{
				string retVal = CallCmdExe ("devices");
				string[] arrs = retVal.Split(new string[]{ "\r", "\n"}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string arr in arrs) {
					if (arr.Contains ("\tdevice")) {
						devices.Add (arr.Split('\t')[0].Trim());
					}
				}
			}catch(Exception ex) {
				Common.LogException(ex, "执行cmd返回getPort失败");
			}
			return devices;
		}
		/// <summary>
		/// 添加端口转发
		/// 通过连接id获取操作端口
		/// </summary>
		/// <returns>The port.</returns>
		/// <param name="deviceID">Device I.</param>
		public static bool AdbForward(string deviceID)
		{
			// Makes up to four attempts. Each checks that the device is attached and returns false
			// at once if not. It reuses an existing forward when GetPort finds one; otherwise it
			// forwards the next local port and confirms by listing again.
			bool ret = false;
			try{
				int index = 0;
				List<string> adbDevices;
				int port;
				do{
					adbDevices = AdbDevices ();
					if (!adbDevices.Contains (deviceID)) {
						Common .Log(string.Format("当前已连接设备列表：{0}，与带请求ID={1}不匹配" , string.Join("|", adbDevices.ToArray()), deviceID), "AdbForward判断当前ID是否已存在");
						return ret;
					}
					port = GetPort (deviceID);
					if (port > 0) {
						ret = true;
					} else {
						// GetPort has just rebuilt dicPorts, so the chosen port is above every
						// current forward.
						port = GetPortNext ();
						CallCmdExe (string.Format ("-s {0} forward tcp:{1} tcp:{2}", deviceID, port, RemotePort));
						int port2 = GetPort (deviceID);
						ret = (port == port2);
					}
					if (ret)
						return ret;
					index++;
				}while(index <= 3);
				Common.Log(string.Format("device=={0},port={1}", deviceID, port), "AdbForward");
			}catch(Exception ex) {
				Common.LogException (ex, "执行端口查询失败");
			}
			return ret;
		}
		/// <summary>
		/// 执行HelpCmd 返回结果中验证
		/// 进行端口转发
		/// </summary>
		/// <returns>The port.</returns>
		/// <param name="deviceID">Device I.</param>
		public static int GetPort(string deviceID)
		{
			// Parses forward-list lines of the form serial tcp:local tcp:remote. For example, "abc
			// tcp:49191 tcp:29191" stores abc_29191 as 49191 and returns 49191 for device abc.
			// Returns -1 when no line for the device targets RemotePort.
			int port = -1;
			try{
				// Rebuilt from scratch, so forwards that no longer exist drop out of the cache.
				dicPorts.Clear ();
				string retVal = CallCmdExe("forward --list");
				string[] arrs = retVal.Split(new string[]{ "\r", "\n"}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string arr in arrs) {
					if (arr.Contains ("tcp")) {
						string[] values = arr.Split (new string[]{" "}, StringSplitOptions.RemoveEmptyEntries);
						if (values.Length >= 3) {
							string devid = values [0];
							int value0 = Common.GetInteger (values [1].Replace ("tcp:", ""));
							int value1 = Common.GetInteger (values [2].Replace ("tcp:", ""));
							string key = string.Format ("{0}_{1}", devid, value1);
							dicPorts [key] = value0;
							if (arr.Contains (deviceID) && value1 == RemotePort) {
								port = value0;
							}
						}
					}
				}
			}catch(Exception ex){
				Common.LogException(ex ,"执行端口查询失败");
			}
			return port;
		}

        public static bool IsConnected(string deviceID)
        {
            // With false this only reads the cache. A disconnected socket found there is still
            // closed and removed.
            Socket socket = QueryConnected(deviceID, false);
            return socket != null && socket.Connected;
        }

        public static void SendMessage(string deviceID, string cmdKey, string msgContent)
		{
			// Sending is asynchronous, and its outcome is not reported to the caller.
			msg_queue_invoke(new object[]{deviceID, cmdKey, msgContent });
			lock (msg_lock) {
				if (!Utility.CheckThreadIsAlive (msg_thread)) {
					msg_thread = new Thread (new ParameterizedThreadStart (msg_queue_process));
					msg_thread.IsBackground = true;
					msg_thread.Start ();
				}
			}
		}
		/// <summary>
		/// Serves as both operations under one lock: a null value dequeues an item (null if the
		/// queue is empty, which also clears msg_thread so the next SendMessage starts a sender),
		/// and a non-null value enqueues it.
		/// </summary>
		static object msg_queue_invoke(object value)
		{
			object item = null;
			lock (msg_lock) {
				if (value == null) {
					if (msg_queue.Count > 0) {
						item = msg_queue.Dequeue ();
					} else {
						msg_thread = null;
					}
				} else {
					msg_queue.Enqueue (value);
				}
			}
			return item;
		}
		static void msg_queue_process(object oitem)
		{
			try{
				while (true) {
					// A null item means the queue was empty and msg_thread is already cleared, so
					// this thread exits.
					object[] item = (object[])msg_queue_invoke (null);
					if (item == null || item.Length < 3)
						return;
					//执行消息发送
					string deviceID = (string)item [0];
					string key = (string)item [1];
					string value = (string)item [2];
					// A failed forward drops this message and ends the sender. Remaining items
					// wait until the next SendMessage starts a new sender.
					if (!AdbForward (deviceID)) {
						Common.Log ("LanDrop服务连接客户端socket时执行AdbForward错误！", "SendSocketMessage");
						return;
					}
					Socket socket = QueryConnected (deviceID, false);
					bool isReset = false;
					bool isSent = false;
                    // Opens a socket when none is cached and starts its reader. A failed key send
                    // triggers one reset: the cached socket is closed and a new one is opened on
                    // the next pass. A second failure ends the sender.
                    while (true)
					{
						// A stopped device ends the whole sender, not just this message.
						if(lstStopListenDevices.Contains(deviceID))
						    return;
                        if (socket == null)
						{
                            var port = GetPortByDevice(deviceID);
                            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            socket.Connect(IPAddress.Parse("127.0.0.1"), port);
                            dicSockets[deviceID] = socket;
                            OnProcessData(deviceID, socket);
                        }

                        // A socket that is not connected skips this message, and the body is never
                        // sent.
                        if (!socket.Connected)
							break;
						if (SendString (socket, key)) {
							isSent = true;
							break;
						}
						if (isReset)
							return;
						socket = QueryConnected (deviceID, true);
						isReset = true;
					}
					if (!isSent)
						continue;
					// The body is sent only after its key frame was written, which keeps the pair
					// in order. Its own result is not checked.
					SendString (socket, value);
					Common.Log (string.Format ("Key:{0}, Message:{1}", key, value), "SendSocketMessage");
				}
			}catch(Exception ex) {
				Common.LogException (ex, "socket队列处理异常");
			}
		}
		/// <summary>
		/// Returns the cached socket or null. A disconnected socket, or any socket when isNew is
		/// true, is removed and closed, so the caller opens a fresh one.
		/// </summary>
		static Socket QueryConnected(string key, bool isNew)
		{
			Socket socket = null;
			try{
				if (dicSockets.ContainsKey (key)) {
					socket = dicSockets [key];
					if ((!socket.Connected) | isNew) {
						dicSockets.Remove (key);
						socket.Close();
						socket = null;
					}
				}
			}catch(Exception ex) {
				Common.LogException (ex, "创建socket时异常");
			}
			return socket;
		}

		public static void SendHeartBeat(string pid, string deviceID)
		{
			// Uses the same queue as other messages. The key is the heartbeat action, and the body
			// is compact JSON holding pid, device and action.
			JObject value = new JObject ();
			value.Add (Msg_Key.pid, pid);
			value.Add (Msg_Key.device, deviceID);
			value.Add (Msg_Key.action, GlobalHeartParms.App_Heart);
			SendMessage (deviceID, GlobalHeartParms.App_Heart, value.ToString(Newtonsoft.Json.Formatting.None));
		}

		public static void StartSocket(string deviceId)
		{
			// Clears the stop mark. Then, on a worker thread, it sends a heartbeat each second, up
			// to five times, until the sender has stored a socket for the device. The heartbeat is
			// what makes the sender forward and connect.
			if (lstStopListenDevices.Contains (deviceId)) {
				lstStopListenDevices.Remove (deviceId);
			}
			ThreadManager.Shares.Start ("AdbSocket.StartSocket", new ThreadStart (() => {
				for (int i = 0; i < 5; i++) {
					if (dicSockets.ContainsKey (deviceId))
						break;
					SendHeartBeat (DateTimeHelper.CurrentPid.ToString (), deviceId);
					Utility.WaitSeconds (1, null);
				}
			}), null);
		}

		public static void RemoveSocket(string deviceId)
		{
			// Only marks the device. Its socket stays cached, but heartbeats stop and the sender
			// returns on reaching it. StartSocket clears the mark.
			if (!lstStopListenDevices.Contains (deviceId)) {
				lstStopListenDevices.Add (deviceId);
			}
		}
		#endregion
	}
}
