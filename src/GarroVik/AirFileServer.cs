/*
 * Runs one shared TCP listener on the machine's local IP address. It accepts incoming connections
 * and hands each accepted socket to TransferManager as a TaskSocket, each on its own ThreadManager
 * thread. Start registers StartThread under a fixed key unless that key is already alive.
 * StartThread probes for a free port, publishes it in FILE_SERVER_PORT, calls
 * AirSocket.PushPCInfo, then accepts while mblnIsRunning holds and AirSocket stays connected. Stop
 * clears the flag, stops the listener and aborts the accept thread and all per-connection threads
 * that share the TCP key prefix.
 */
using System;
using Foundation;
using AppKit;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class AirFileServer
	{
		/// <summary>
		/// Created on the first read of ShareInstance and returned by both Shares and ShareInstance
		/// afterwards.
		/// </summary>
		private static AirFileServer mServer = null;
		private TcpListener mTcpServer;
		/// <summary>
		/// ThreadManager key for the accept loop; Start checks and adds it, Stop aborts it, and the
		/// failure path in StartThread re-adds it.
		/// </summary>
		private const string _cntThreadkey = "AirFileServer.Start";
		/// <summary>
		/// Prefix for per-connection thread keys; each key gets the current Unix milliseconds
		/// appended, and AbortAll uses the prefix to stop them together.
		/// </summary>
		private const string _cntThreadTCPkey = "AirFileServer.TCP.";
		/// <summary>
		/// Overwritten by StartThread with the port actually bound, so BatchTask.SendVerify sends
		/// the live value as local_port.
		/// </summary>
		public static string FILE_SERVER_PORT = "30001";


		/// <summary>
		/// Loop condition for StartThread. Start sets it before checking for a live thread, so
		/// calling Start while the loop runs keeps it true.
		/// </summary>
		private bool mblnIsRunning;
		private AirFileServer()
		{
		}

		public static AirFileServer Shares => ShareInstance;
		public static AirFileServer ShareInstance
		{
			get{
				if (mServer == null) {
					mServer = new AirFileServer ();
				}
				return mServer;
			}
		}

		/// <summary>
		/// 開始檔案伺器
		/// </summary>
		public void Start()
		{
			mblnIsRunning = true;
			try {
				if (ThreadManager.ShareInstance.IsAlive (_cntThreadkey)) {
					return;
				}
				ThreadManager.ShareInstance.Add (_cntThreadkey, StartThread);
			} catch (Exception ex) {
				Log.Warning (ex, _cntThreadkey);
			}
		}

		/// <summary>
		/// Unlike Stop, this neither clears mblnIsRunning nor aborts the _cntThreadkey thread,
		/// which lets StartThread decide afterwards whether to restart itself.
		/// </summary>
		private void StopWithoutAbort()
		{
			if (mTcpServer != null) {
				try {
					mTcpServer.Stop ();
				} catch (System.Threading.ThreadAbortException) {
					// do nothing...
				}
				catch (Exception ex) {
					Console.WriteLine ("StopWithoutAbort->" + ex.ToString ());
				}
			}
			ThreadManager.ShareInstance.AbortAll (_cntThreadTCPkey);
		}
		/// <summary>
		/// 停止檔案伺器
		/// </summary>
		public void Stop()
		{
			try {
				mblnIsRunning = false;
				if (mTcpServer != null) {
					try {
						mTcpServer.Stop ();
					} catch {
						// do nothing...
					}
				}
				ThreadManager.ShareInstance.Abort (_cntThreadkey, "");
				ThreadManager.ShareInstance.AbortAll (_cntThreadTCPkey);
			} catch (System.Threading.ThreadAbortException) {
				// do nothing...
			}
			catch (Exception ex) {
				Log.Warning (ex, "AirFileServer.Stop");
			}
		}

		public void StartThread()
		{
			try {
				string strIp = Common.GetIPAddress ();
				Log.Information ("AirFileServer.StartThread -> strIp: {0}", strIp);

				if (string.IsNullOrEmpty (strIp)) {
					return;
				}
				// For example, if lsof reports 30001 busy and 30002 free, port becomes 30002 and
				// FILE_SERVER_PORT becomes "30002".
				int port = getUsablePort ();
				FILE_SERVER_PORT = port.ToString ();

				IPAddress ipAddress = null;
				if (!IPAddress.TryParse (strIp, out ipAddress)) {
					return;
				}
				mTcpServer = new TcpListener (ipAddress, port);
				mTcpServer.Start ();

				AirSocket.ShareInstance.PushPCInfo ();
				
				
				while (mblnIsRunning) {
					try {
						Log.Information ("AirFileServer.StartThread->Waiting for a connection: {0}, {1}", strIp, port);
						// When the AirSocket connection is gone, the loop ends and the finally
						// block stops the listener.
						if (AirSocket.ShareInstance.IsConnected == false) {
							break;
						}
						// The predicate never returns true, so this just pauses about 100 ms
						// before each accept.
						SpinWait.SpinUntil (() => {
							return false;
						}, 100);
						
						// Blocks until a client connects; stopping mTcpServer from Stop makes this
						// throw, which lands in the catch below.
						var client = mTcpServer.AcceptSocket ();
						client.SendBufferSize = 30 * 1024;
						client.ReceiveBufferSize = 30 * 1024;
						client.ReceiveTimeout = 5000;
						client.SendTimeout = 5000;
					
					
						Log.Information ("AirFileServer.StartThread->Connected! Is Blocking = {0}, RemoteEndPoint = {1}", client.Blocking, client.RemoteEndPoint.ToString());
						var tcpThread = _cntThreadTCPkey + DateTimeHelper.CurrentUnixMilliseconds.ToString ();
						ThreadManager.ShareInstance.Add (tcpThread, () => {
							
							TransferManager.ShareInstance.Add (new TaskSocket (client));
						});
					} catch (Exception ex) {
						// do nothing...
						StopWithoutAbort ();
						// After a failure while the server is still meant to run, StartThread is
						// queued again under the main key and this loop exits.
						if (mblnIsRunning) {
							
							ThreadManager.ShareInstance.Add (_cntThreadkey, StartThread, true);
						} 
						break;
					}
				}
			} catch (System.Threading.ThreadAbortException) {
				// do nothing...
			}
			catch (SocketException ex) {
				Log.Warning (ex, "AirFileServer.StartThread");
			} finally {
				// Stops the listener on exit, including after the break taken when AirSocket
				// disconnects.
				if (mTcpServer != null) {
					mTcpServer.Stop ();
				}
			}
		}

		/// <summary>
		/// Gets the usable Port
		/// </summary>
		/// <returns>The usable port.</returns>
		private int getUsablePort()
		{
			// The increment comes before the first probe, so the first port tried is 30001. Any
			// lsof output, with newlines removed, marks the port as in use. If the probe throws,
			// the port reached so far is returned.
			var port = 30000;
			try {
				bool isUse = false;
				do {
					SpinWait.SpinUntil (() => {
						return false;
					}, 100);
					port++;
					isUse = false;
					var res = AirHelper.DoTaskAndReturn ("/usr/sbin/lsof", new string[] { "-i", ":" + port }).Replace ("\n", "");

					isUse = !res.IsEmpty ();
					Console.WriteLine ("getUsablePort.res = " + res);
				} while(isUse);

			} catch (Exception e) {
				Log.Warning (e, "getUsablePort");
			}
			return port;
		}
	}
}
