/*
 * Connects a TCP socket to a host, sends queued strings as UTF-8 and raises an event for each CR
 * LF terminated line it receives, all through SocketAsyncEventArgs completions. Open resolves the
 * address, creates the socket and starts the connect, and a successful connect raises Opened and
 * starts a chain of receives, each begun only after the previous chunk is processed. Send adds to
 * a queue guarded by queueLock, and the sending flag keeps one send in flight, with each
 * completion pulling the next message until the queue is empty. The state field moves from None
 * through Connecting to Open, Error or Closed, and Open acts only from None.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using WebSocket4Net;

namespace GarroVik
{
    public class AirTcpClient
    {
        /// <summary>
        /// Used when the parsed URI reports no usable port (System.Uri gives -1 when its scheme has
        /// no default and none is written).
        /// </summary>
        private const int DefaultPort = 80;
        /// <summary>
        /// Size of each send and receive buffer, so one receive delivers at most 5120 bytes.
        /// </summary>
        private const int BufferSize = 5120;

        /// <summary>
        /// Written from completion callbacks as well as callers, so it can change on a pool thread.
        /// </summary>
        private AirTcpState state = AirTcpState.None;
        private string uri = string.Empty;
        private Socket client;
        private SocketAsyncEventArgs sendArgs;
        private SocketAsyncEventArgs receiveArgs;
        /// <summary>
        /// Guards both sendQueue and sending; C# lock is reentrant, so SendNext can call
        /// EnqueueOrDequeue while holding it.
        /// </summary>
        private readonly object queueLock = new object();
        private readonly Queue<string> sendQueue = new Queue<string>();
        /// <summary>
        /// True while a send chain is running; Send only starts SendNext when this is false.
        /// </summary>
        private bool sending;
        /// <summary>
        /// Holds bytes received after the last CR LF, carried into the next receive; null when
        /// nothing is pending.
        /// </summary>
        private System.IO.MemoryStream receiveBuffer;

        public event EventHandler Opened;
        public event EventHandler Closed;
        public event EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> Error;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public string Uri
        {
            get { return uri; }
            set { uri = value; }
        }

        public Socket Client
        {
            get { return client; }
            set { client = value; }
        }

        public AirTcpState State
        {
            get { return state; }
        }

        public AirTcpClient(string uri)
        {
            this.uri = uri;
        }

        private void OnOpened()
        {
            Opened?.Invoke(this, EventArgs.Empty);
        }

        private void OnClosed()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private void OnError(string message)
        {
            Error?.Invoke(this, new SuperSocket.ClientEngine.ErrorEventArgs(new Exception(message)));
        }

        private void OnMessageReceived(string message)
        {
            MessageReceived?.Invoke(this, new MessageReceivedEventArgs(message));
        }

        /// <summary>
        /// Returns true only if a connected socket was closed here; once client is null later calls
        /// return false, so callers raise Closed for that socket at most once through this path.
        /// </summary>
        private bool CloseSocket()
        {
            bool closed = false;
            try
            {
                if (client != null && client.Connected)
                {
                    closed = true;
                    client.Close();
                    client = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, StringTable.Get(491790));
            }
            return closed;
        }

        /// <summary>
        /// Returns null for an empty address or when parsing or DNS fails, and the failure is
        /// logged rather than thrown.
        /// </summary>
        private EndPoint ResolveEndPoint(string address, int defaultPort)
        {
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }

            IPAddress ip = null;
            int port = defaultPort;
            try
            {
                string scheme = StringTable.Get(274860);
                // A scheme from the string table is prefixed when absent, so System.Uri can parse
                // a bare host or host:port.
                if (!address.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                {
                    address = scheme + address;
                }

                var target = new System.Uri(address);
                port = target.Port;
                if (port <= 0)
                {
                    port = defaultPort;
                }

                // A literal IP in the host skips DNS.
                if (!IPAddress.TryParse(target.Host, out ip))
                {
                    IPAddress[] addresses = Dns.GetHostAddresses(target.Host);
                    if (addresses != null && addresses.Length != 0)
                    {
                        // Only one DNS result is tried, the first IPv4 one before an IPv6 one. Open
                        // creates the socket for the family of the result chosen.
                        ip = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, StringTable.Get(491856));
            }

            return ip != null ? new IPEndPoint(ip, port) : null;
        }

        private SocketAsyncEventArgs CreateConnectArgs(EndPoint endPoint)
        {
            var args = new SocketAsyncEventArgs { RemoteEndPoint = endPoint };
            args.Completed += OnConnectCompleted;
            return args;
        }

        private SocketAsyncEventArgs CreateSendArgs()
        {
            var args = new SocketAsyncEventArgs();
            args.Completed += OnSendCompleted;
            var buffer = new byte[BufferSize];
            args.SetBuffer(buffer, 0, buffer.Length);
            return args;
        }

        private SocketAsyncEventArgs CreateReceiveArgs()
        {
            var args = new SocketAsyncEventArgs();
            args.Completed += OnReceiveCompleted;
            var buffer = new byte[BufferSize];
            args.SetBuffer(buffer, 0, buffer.Length);
            return args;
        }

        /// <summary>
        /// Also called directly from Open when the connect finishes synchronously. Opened is raised
        /// before the first receive starts, so handlers see Opened before any message.
        /// </summary>
        private void OnConnectCompleted(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                // Detached first because these args are not reused after the connect.
                args.Completed -= OnConnectCompleted;
                // client is null here if Close ran while the connect was pending.
                if (args.SocketError != SocketError.Success || client == null)
                {
                    state = AirTcpState.Error;
                    OnError(StringTable.Get(491906));
                }
                else
                {
                    state = AirTcpState.Open;
                    client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    OnOpened();
                    StartReceive();
                }
            }
            catch (Exception ex)
            {
                state = AirTcpState.Error;
                OnError(StringTable.Get(491906));
                Log.Warning(ex, StringTable.Get(491940));
            }
        }

        /// <summary>
        /// Called by the socket or directly from SendNext; a successful completion continues the
        /// chain with the next queued message.
        /// </summary>
        private void OnSendCompleted(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                if (args.SocketError != SocketError.Success)
                {
                    // Reset, abort and shutdown end quietly here; only other errors set Error and
                    // raise the event.
                    if (!IsClosingError(args.SocketError))
                    {
                        state = AirTcpState.Error;
                        OnError(StringTable.Get(491998));
                    }
                    return;
                }

                // Zero bytes sent is treated as the connection having ended.
                if (args.BytesTransferred == 0)
                {
                    if (CloseSocket())
                    {
                        OnClosed();
                    }
                    return;
                }

                SendNext();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, StringTable.Get(492032));
            }
        }

        /// <summary>
        /// Handles one received chunk, then starts the next receive.
        /// </summary>
        private void OnReceiveCompleted(object sender, SocketAsyncEventArgs args)
        {
            try
            {
                if (args.SocketError != SocketError.Success)
                {
                    if (!IsClosingError(args.SocketError))
                    {
                        state = AirTcpState.Error;
                        CloseSocket();
                        OnError(StringTable.Get(491998));
                    }
                    else if (client != null)
                    {
                        // A reset or abort ends the connection as a zero-byte receive does. After
                        // a local Close the client is already null, so nothing is raised then.
                        client.Close();
                        client = null;
                        OnClosed();
                    }
                    return;
                }

                if (args.BytesTransferred == 0)
                {
                    if (CloseSocket())
                    {
                        OnClosed();
                    }
                    return;
                }

                // Received bytes build up across calls. Everything up to the last CR LF so far is
                // decoded and delivered, and the bytes after it stay buffered for a later chunk.
                // Cutting only at a CR LF keeps a multibyte UTF-8 character split across chunks
                // from being decoded in halves.
                if (receiveBuffer == null)
                {
                    receiveBuffer = new System.IO.MemoryStream();
                }
                receiveBuffer.Write(args.Buffer, args.Offset, args.BytesTransferred);

                byte[] received = receiveBuffer.ToArray();
                int end = received.Length;
                // Scans back from the end to just past the last CR LF. Example: bytes "a\r\nb" (4
                // bytes) stop at end 3, so "a\r\n" is decoded and "b" stays buffered. With no CR
                // LF, end falls to 1 and everything stays buffered.
                while (end >= 2 && !(received[end - 1] == (byte)'\n' && received[end - 2] == (byte)'\r'))
                {
                    end--;
                }
                if (end >= 2)
                {
                    string completeLines = Encoding.UTF8.GetString(received, 0, end);
                    // Empty pieces are dropped, so consecutive separators yield no empty messages.
                    string[] lines = completeLines.Split(new[] { StringTable.Get(55500) }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string line in lines)
                    {
                        // Lines starting with this table string are not raised as messages.
                        if (!line.StartsWith(StringTable.Get(111150)))
                        {
                            OnMessageReceived(line);
                        }
                    }

                    // The stream is replaced, not trimmed; a new one holds only the bytes after
                    // end.
                    receiveBuffer.Dispose();
                    receiveBuffer = null;
                    if (end < received.Length)
                    {
                        receiveBuffer = new System.IO.MemoryStream();
                        receiveBuffer.Write(received, end, received.Length - end);
                    }
                }

                StartReceive();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, StringTable.Get(492032));
            }
        }

        /// <summary>
        /// These four errors count as the end of the connection rather than a failure.
        /// </summary>
        private static bool IsClosingError(SocketError error)
        {
            return error == SocketError.Shutdown
                || error == SocketError.ConnectionAborted
                || error == SocketError.ConnectionReset
                || error == SocketError.OperationAborted;
        }

        /// <summary>
        /// Does two jobs under the lock: a non-empty message is queued and an empty string
        /// returned; a null or empty argument dequeues the oldest message, or returns an empty
        /// string if the queue is empty.
        /// </summary>
        private string EnqueueOrDequeue(string message)
        {
            string next = string.Empty;
            lock (queueLock)
            {
                try
                {
                    if (string.IsNullOrEmpty(message))
                    {
                        if (sendQueue.Count > 0)
                        {
                            next = sendQueue.Dequeue();
                        }
                    }
                    else
                    {
                        sendQueue.Enqueue(message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, StringTable.Get(492090));
                }
            }
            return next;
        }

        /// <summary>
        /// Takes the next queued message and starts sending it. Fresh args are made each time and
        /// the old ones detached, so a completion from an earlier send cannot fire this handler
        /// again.
        /// </summary>
        private void SendNext()
        {
            bool pending = true;
            try
            {
                if (sendArgs != null)
                {
                    sendArgs.Completed -= OnSendCompleted;
                }
                sendArgs = CreateSendArgs();

                string message;
                // Dequeuing and setting sending under one lock means a concurrent Send either sees
                // sending true or finds its message queued before this check.
                lock (queueLock)
                {
                    message = EnqueueOrDequeue(string.Empty);
                    sending = !string.IsNullOrEmpty(message);
                }
                // An empty queue ends the chain with sending now false.
                if (string.IsNullOrEmpty(message))
                {
                    return;
                }

                byte[] data = Encoding.UTF8.GetBytes(message);
                // The message bytes replace the buffer made by CreateSendArgs, so a message of any
                // length goes out in one SendAsync.
                sendArgs.SetBuffer(data, 0, data.Length);
                if (client != null)
                {
                    // When SendAsync finishes synchronously, pending is false and the handler is
                    // called below on this thread, which then calls SendNext again, so a run of
                    // synchronous sends nests on the stack.
                    pending = client.SendAsync(sendArgs);
                }
                else
                {
                    // With no socket, pending stays true and no completion is run, which ends the
                    // chain.
                    lock (queueLock) { sending = false; }
                }
            }
            catch (Exception ex)
            {
                lock (queueLock) { sending = false; }
                Log.Warning(ex, StringTable.Get(492136));
            }

            if (!pending)
            {
                OnSendCompleted(Client, sendArgs);
            }
        }

        /// <summary>
        /// Returns without receiving once the socket is gone or disconnected, which ends the
        /// receive chain.
        /// </summary>
        private void StartReceive()
        {
            bool pending = true;
            try
            {
                if (client == null || !client.Connected)
                {
                    return;
                }

                if (receiveArgs == null)
                {
                    receiveArgs = CreateReceiveArgs();
                }
                pending = client.ReceiveAsync(receiveArgs);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, StringTable.Get(492186));
            }

            // Same synchronous-completion rule as in SendNext, but the handler runs on a pool
            // thread so chained receives do not deepen the stack. receiveArgs is reused for every
            // receive, so its buffer is overwritten each time.
            if (!pending)
            {
                SocketAsyncEventArgs args = receiveArgs;
                System.Threading.ThreadPool.QueueUserWorkItem(_ => OnReceiveCompleted(client, args));
            }
        }

        /// <summary>
        /// Runs only from None, so an instance connects at most once, even after Close. DNS lookup
        /// happens synchronously on the caller's thread.
        /// </summary>
        public void Open()
        {
            try
            {
                if (state != AirTcpState.None)
                {
                    return;
                }

                EndPoint endPoint = ResolveEndPoint(uri, DefaultPort);
                state = AirTcpState.Connecting;
                // The socket family follows the resolved address; IPv4 is used when resolution
                // failed.
                client = new Socket(endPoint != null ? endPoint.AddressFamily : AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (endPoint == null)
                {
                    // The error text is a table string followed by the URI.
                    OnError(StringTable.Get(492240) + uri);
                }
                else
                {
                    SocketAsyncEventArgs connectArgs = CreateConnectArgs(endPoint);
                    // ConnectAsync returns false when it finished synchronously. Completed is then
                    // not raised, so the handler is called directly.
                    if (!client.ConnectAsync(connectArgs))
                    {
                        OnConnectCompleted(client, connectArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, StringTable.Get(492306));
                // Any failure during setup is both logged and raised through Error, with the URI
                // appended.
                OnError(ex.ToString() + uri);
            }
        }

        /// <summary>
        /// Sets Closed without raising the Closed event; a pending receive then completes with an
        /// abort, finds client null and raises nothing.
        /// </summary>
        public void Close()
        {
            try
            {
                if (client != null)
                {
                    client.Close();
                    client = null;
                }
                state = AirTcpState.Closed;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, StringTable.Get(492344));
            }
        }

        /// <summary>
        /// Queues first, then starts SendNext only if no chain is running; setting sending under
        /// the lock keeps two callers from both starting one.
        /// </summary>
        public void Send(string msg)
        {
            try
            {
                EnqueueOrDequeue(msg);
                lock (queueLock)
                {
                    if (sending)
                    {
                        return;
                    }
                    sending = true;
                }
                SendNext();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, StringTable.Get(492384));
            }
        }
    }
}
