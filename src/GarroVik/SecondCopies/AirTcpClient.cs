/*
 * Implements a line-based TCP client on a raw Socket using SocketAsyncEventArgs, and raises
 * Opened, Closed, Error and MessageReceived with SuperSocket and WebSocket4Net event argument
 * types. Open resolves the Uri and connects asynchronously; on success ProcessConnect raises
 * Opened and starts a receive loop. In that loop StartReceive and ProcessRecv alternate,
 * collecting bytes up to each CRLF and raising MessageReceived once per line. Outgoing text goes
 * through a queue guarded by mLocker: Send enqueues and, if nothing is in flight, StartSend takes
 * one message, and each ProcessSend completion starts the next. Events fire on socket completion
 * or thread pool threads, not on the caller's thread.
 */
using GarroVik;
using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using WebSocket4Net;

namespace GarroVik
{
    public class AirTcpClient
    {
        public event EventHandler Opened;
        public event EventHandler Closed;
        public event EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> Error;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        private Socket mClient;
        /// <summary>
        /// Moves from None to Connecting and then to Open or Error, and Close sets Closed; Open
        /// acts only from None, so an instance connects at most once.
        /// </summary>
        private AirTcpState mState = AirTcpState.None;

        private string mUri = String.Empty;
        /// <summary>
        /// Only Open reads this, so changing it afterwards has no effect on an existing connection.
        /// </summary>
        public string Uri
        {
            get { return mUri; }
            set { mUri = value; }
        }

        public Socket Client
        {
            get { return mClient; }
            set { mClient = value; }
        }

        public AirTcpState State { get { return mState; } }

        /// <summary>
        /// Guards mQueueMsg and mSending. C# lock is reentrant, so StartSend can call QueueMsg
        /// while it already holds the lock.
        /// </summary>
        private object mLocker = new object();

        private SocketAsyncEventArgs mSendArgs;
        private SocketAsyncEventArgs mRecvArgs;

        private Queue<string> mQueueMsg = new Queue<string>();
        /// <summary>
        /// True while a message has been taken from the queue and its send has not finished; Send
        /// starts a new send chain only when it is false.
        /// </summary>
        private bool mSending;

        /// <summary>
        /// Holds bytes received after the last CRLF until a later read completes their line; null
        /// when nothing is pending.
        /// </summary>
        private MemoryStream mMemoryStream;

        public AirTcpClient(string uri)
        {
            mUri = uri;
        }

        private void OnOpened()
        {
            if (Opened != null)
                Opened(this, EventArgs.Empty);
        }
        private void OnClosed()
        {
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        private void OnError(string errMsg)
        {
            if (Error != null)
                Error(this, new SuperSocket.ClientEngine.ErrorEventArgs(new Exception(errMsg)));
        }

        private void OnMessageReceived(string msg)
        {
            if (MessageReceived != null)
                MessageReceived(this, new WebSocket4Net.MessageReceivedEventArgs(msg));
        }
        /// <summary>
        /// Returns true only when it closed a socket that was still connected, so callers raise
        /// Closed once even if several completions report the end.
        /// </summary>
        private bool EnsureSocketClosed()
        {
            bool ret = false;
            try
            {
                if (mClient != null && mClient.Connected)
                {
                    ret = true;
                    mClient.Close();
                    mClient = null;
                }
            }
            catch(Exception e)
            {
                Log.Warning(e, "AirTcpClient.EnsureSocketClosed");
            }
            return ret;
        }
        private EndPoint ResolveUri(string strUri, int defaultPort)
        {
            IPAddress address = null;
            int port = defaultPort;
            if (string.IsNullOrEmpty(strUri))
                return null;
            try
            {
                if (!strUri.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    strUri = "http://" + strUri;
                Uri uri = new Uri(strUri);
                port = uri.Port;
                if (port <= 0)
                    port = defaultPort;
                if (!IPAddress.TryParse(uri.Host, out address))
                {
                    // Only one DNS address is used, so the first IPv4 address is preferred over an
                    // IPv6 one; Open makes the socket for the family of the address chosen.
                    IPAddress[] ads = Dns.GetHostAddresses(uri.Host);
                    if (ads != null && ads.Length > 0)
                        address = Array.Find(ads, a => a.AddressFamily == AddressFamily.InterNetwork) ?? ads[0];
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirTcpClient.ResolveUri");
            }

            // A null result, whether from empty input, a failed lookup or a parse exception, makes
            // Open raise Error.
            if (address != null)
                return new IPEndPoint(address, port);
            else
                return null;
        }

        private SocketAsyncEventArgs CreateAsyncConnect(EndPoint remote)
        {
            SocketAsyncEventArgs args = new SocketAsyncEventArgs();
            args.RemoteEndPoint = remote;
            args.Completed += ProcessConnect;
            return args;
        }

        private SocketAsyncEventArgs CreateAsyncSend()
        {
            SocketAsyncEventArgs args = new SocketAsyncEventArgs();
            args.Completed += ProcessSend;
            byte[] buffer = new byte[1024 * 5];
            args.SetBuffer(buffer, 0, buffer.Length);
            return args;
        }

        private SocketAsyncEventArgs CreateAsyncRecv()
        {
            SocketAsyncEventArgs args = new SocketAsyncEventArgs();
            args.Completed += ProcessRecv;
            // Each read carries at most 5120 bytes; a longer line arrives over several reads and
            // is joined in mMemoryStream.
            byte[] buffer = new byte[1024 * 5];
            args.SetBuffer(buffer, 0, buffer.Length);
            return args;
        }

        private void ProcessConnect(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                // The handler is removed because these args serve a single connect.
                e.Completed -= this.ProcessConnect;
                // mClient is null when Close ran during the connect, and that case is reported as
                // a connect failure.
                if (e.SocketError != SocketError.Success || mClient == null)
                {
                    mState = AirTcpState.Error;
                    OnError("Connect failed.");
                }
                else
                {
                    mState = AirTcpState.Open;
                    mClient.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    OnOpened();
                    StartReceive();
                }
            }
            catch (Exception ex)
            {
                mState = AirTcpState.Error;
                OnError("Connect failed.");
                Log.Warning(ex, "AirTcpClient.ProcessConnect");
            }
        }

        private void ProcessSend(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                // An ignorable error ends the send chain without raising Error.
                if (e.SocketError != SocketError.Success)
                {
                    if (IsIgnorableSocketError((int)e.SocketError))
                    {
                        return;
                    }
                    mState = AirTcpState.Error;
                    OnError("Receive failed.");
                    return;
                }

                int count = e.BytesTransferred;
                if (count == 0)
                {
                    //Remote Close
                    if(EnsureSocketClosed())
                        OnClosed();
                    return;
                }

                // The previous message has finished, so the next queued one starts; if the queue
                // is empty, StartSend clears mSending and the chain stops.
                StartSend();
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.ProcessReceive");
            }
        }

        private void ProcessRecv(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                if (e.SocketError != SocketError.Success)
                {
                    if (IsIgnorableSocketError((int)e.SocketError))
                    {
                        // A reset or abort ends the connection as a peer close does. After a local
                        // Close mClient is already null, so nothing is raised then.
                        if (mClient != null)
                        {
                            mClient.Close();
                            mClient = null;
                            OnClosed();
                        }
                        return;
                    }

                    mState = AirTcpState.Error;
                    EnsureSocketClosed();
                    OnError("Receive failed.");
                    return;
                }

                int count = e.BytesTransferred;
                if (count == 0)
                {
                    // peer closed socket
                    if(EnsureSocketClosed())
                        OnClosed();
                    return;
                }

                if (mMemoryStream == null)
                    mMemoryStream = new MemoryStream();
                mMemoryStream.Write(e.Buffer, e.Offset, e.BytesTransferred);
                // Every line up to the last CRLF received so far is complete and delivered; the
                // bytes after it stay buffered until a later read ends their line.
                byte[] bytes = mMemoryStream.ToArray();
                int end = bytes.Length;
                // Scans back for the last CRLF. For the 7 bytes "abc\r\nde", end stops at 5, so
                // abc is delivered and de is kept. With no CRLF, end falls to 1 and nothing is
                // delivered.
                while (end >= 2 && !(bytes[end - 1] == '\n' && bytes[end - 2] == '\r'))
                    end--;
                if (end >= 2)
                {
                    // 是完整的消息
                    string[] sArray = Encoding.UTF8.GetString(bytes, 0, end).Split(new []{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
                    // RemoveEmptyEntries drops blank lines, and lines starting with $ are skipped
                    // rather than raised.
                    foreach (string sItem in sArray)
                    {
                        if (sItem.StartsWith("$"))
                            continue;
                        OnMessageReceived(sItem);
                    }
                    mMemoryStream.Close();
                    mMemoryStream.Dispose();
                    mMemoryStream = null;
                    if (end < bytes.Length)
                    {
                        mMemoryStream = new MemoryStream();
                        mMemoryStream.Write(bytes, end, bytes.Length - end);
                    }
                }
                // A new read starts only after these bytes are handled, so one read is outstanding
                // at a time and mRecvArgs can be reused.
                StartReceive();
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "AirTcpClient.ProcessReceive");
            }
        }

        /// <summary>
        /// These codes are treated as the connection ending rather than as a failure. The receive
        /// side closes the socket and raises Closed; the send side stops without raising an event.
        /// </summary>
        private bool IsIgnorableSocketError(int errorCode)
        {
            //10054: 远端强行关闭
            if (errorCode == 10058 || errorCode == 10053 || errorCode == 10054 || errorCode == 995)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does two jobs. A non-empty msg is enqueued and an empty string returned; an empty or
        /// null msg dequeues one message, or returns an empty string when the queue is empty.
        /// </summary>
        private string QueueMsg(string msg)
        {
            string retMsg = string.Empty;
            lock (mLocker)
            {
                try
                {
                    if (string.IsNullOrEmpty(msg))
                    {
                        if (mQueueMsg.Count > 0)
                            retMsg = mQueueMsg.Dequeue();
                    }
                    else
                    {
                        mQueueMsg.Enqueue(msg);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirTcpClient.QueueMsg");
                }
            }
            return retMsg;
        }

        private void StartSend()
        {
            bool result = true;
            try
            {
                // Each send gets a fresh args object, and the old object's handler is detached so
                // its Completed no longer calls ProcessSend.
                if(mSendArgs != null)
                    mSendArgs.Completed -= ProcessSend;
                mSendArgs = CreateAsyncSend();

                //do send
                string msg;
                lock (mLocker)
                {
                    msg = QueueMsg(string.Empty);
                    // Set in the same lock as the dequeue. A concurrent Send then either sees true
                    // and leaves its message for this chain, or sees false and starts a new chain.
                    mSending = !string.IsNullOrEmpty(msg);
                }

                if (string.IsNullOrEmpty(msg))
                    return;

                byte[] bytes = Encoding.UTF8.GetBytes(msg);
                mSendArgs.SetBuffer(bytes, 0, bytes.Length);
                // With no socket, the dequeued message is not sent, and mSending is cleared so a
                // later Send can start again.
                if (Client != null)
                    result = Client.SendAsync(mSendArgs);
                else
                    lock (mLocker) { mSending = false; }
            }
            catch (Exception e)
            {
                lock (mLocker) { mSending = false; }
                Log.Warning(e, "AirTcpClient.ThreadSend");
            }

            // A false SendAsync result means the send finished synchronously and Completed will
            // not fire, so ProcessSend is called here.
            if (!result)
            {
                ProcessSend(this.Client, mSendArgs);
            }
        }

        private void StartReceive()
        {
            bool result = true;
            try
            {
                // A missing or disconnected socket ends the receive loop.
                if (Client == null || !Client.Connected)
                {
                    return;
                }

                if (mRecvArgs == null)
                    mRecvArgs = CreateAsyncRecv();

                result = Client.ReceiveAsync(mRecvArgs);
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirTcpClient.StartReceive");
            }

            // A synchronous completion is handled on a pool thread, so chained reads do not
            // deepen the stack.
            if(!result)
            {
                SocketAsyncEventArgs args = mRecvArgs;
                System.Threading.ThreadPool.QueueUserWorkItem(_ => ProcessRecv(Client, args));
            }
        }


        public void Open()
        {
            try
            {
                if (mState != AirTcpState.None)
                    return;

                // Port 80 applies only when the parsed Uri reports no positive port.
                EndPoint remote = ResolveUri(mUri, 80);

                mState = AirTcpState.Connecting;
                // The socket uses the resolved address family so an IPv6 endpoint can connect.
                // With no endpoint, it is created as IPv4, Error is raised and the state stays
                // Connecting.
                mClient = new Socket(remote != null ? remote.AddressFamily : AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (remote == null)
                {
                    OnError("无法解析域名.\t" + mUri);
                }
                else
                {
                    //Connect
                    SocketAsyncEventArgs connArgs = CreateAsyncConnect(remote);
                    // A false result means the connect finished synchronously and Completed is not
                    // raised, so it is handled here.
                    if (!mClient.ConnectAsync(connArgs))
                        ProcessConnect(mClient, connArgs);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirTcpClient.Open");
                OnError(e.ToString() + mUri);
            }
        }

        public void Close()
        {
            try
            {
                // Close raises no Closed event itself.
                if (mClient != null)
                {
                    mClient.Close();
                    mClient = null;
                }
                // Setting Closed keeps Open from connecting this instance again.
                mState = AirTcpState.Closed;
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirTcpClient.Close");
            }
        }

        /// <summary>
        /// A call while an earlier send is still in flight only queues the message; the finished
        /// send starts the next one.
        /// </summary>
        public void Send(string msg)
        {
            try
            {
                // The message is queued before the mSending check, so a send already in flight
                // picks it up when it completes.
                QueueMsg(msg);
                lock (mLocker)
                {
                    if (mSending)
                        return;
                    mSending = true;
                }
                StartSend();
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirTcpClient.Send");
            }
        }
    }
}
