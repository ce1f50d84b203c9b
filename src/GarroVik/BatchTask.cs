/*
 * Groups file transfer tasks into one batch for a single device, and asks that device over a raw
 * TCP connection to verify, allow or refuse the batch. Items and TotalLength are built up through
 * Add. SendVerifyThread refreshes the UI when needed and runs SendVerify on a worker thread.
 * SendVerify opens a connection with ConnectSocket, writes one length-prefixed JSON message and
 * reads a four-byte reply code. It then tells TransferManager, by the batch's Identity, to start,
 * wait on or fail the batch.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public class BatchTask
    {
        #region Properties

        /// <summary>
        /// Batch key; the constructor fills it with a decimal millisecond timestamp, so SendVerify
        /// can parse it back to a number for batch_id.
        /// </summary>
        string identity;

        public string Identity
        {
            get { return identity; }
            set { identity = value; }
        }

        private AirDevice device;

        public AirDevice Device
        {
            get { return device; }
            set { device = value; }
        }

        private List<TaskInfo> items;

        public List<TaskInfo> Items
        {
            get { return items; }
            set { items = value; }
        }

        private AirSocket airSocket;

        public AirSocket Socket
        {
            get { return airSocket; }
            set { airSocket = value; }
        }

        private AirTransferFrom transferFrom;

        public AirTransferFrom TransferFrom
        {
            get { return transferFrom; }
            set { transferFrom = value; }
        }

        /// <summary>
        /// Sum of FileSize over every task passed to Add; it is not recomputed if Items is replaced
        /// through its setter.
        /// </summary>
        private long totalLength;

        public long TotalLength
        {
            get { return totalLength; }
            set { totalLength = value; }
        }
        #endregion Properties


        public BatchTask()
        {
            // The timestamp string must stay numeric, because SendVerify sends Identity.ToLong()
            // as batch_id.
            Identity = DateTimeHelper.CurrentUnixMilliseconds.ToString();
            Items = new List<TaskInfo>();
            TransferFrom = AirTransferFrom.Nearby;
            TotalLength = 0L;
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public void Add(TaskInfo task)
        {
            Items.Add(task);
            // Keeps TotalLength in step with Items; tasks added straight to Items bypass this sum.
            TotalLength += task.FileSize;
        }

        /// <summary>
        /// Returns the socket whether or not the connect finished, so callers must check Connected.
        /// Connect errors are logged rather than thrown.
        /// </summary>
        private System.Net.Sockets.Socket ConnectSocket(string host, int port, int timeout)
        {
            var bufSize = AirConfig.Shares.TransferBufferSize;

            Log.Information("Connecting to {Host}:{Port}", host, port);

            var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            // Asks for 1 MiB buffers and drops to 30 KiB if the platform rejects the larger size.
            try
            {
                socket.SendBufferSize = 1024 * 1024;
            }
            catch
            {
                socket.SendBufferSize = 1024 * 30;
            }
            try
            {
                socket.ReceiveBufferSize = 1024 * 1024;
            }
            catch
            {
                socket.ReceiveBufferSize = 1024 * 30;
            }

            // A blocking Send or Receive on this socket gives up after 20 seconds.
            socket.ReceiveTimeout = 20 * 1000;
            socket.SendTimeout = 20 * 1000;

            socket.Blocking = true;

            try
            {
                var waitEvent = new System.Threading.ManualResetEvent(false);
                // The callback only signals the event. WaitOne then blocks for at most timeout
                // milliseconds, so a slow connect returns a socket that is not yet connected.
                socket.BeginConnect(host, port, new AsyncCallback(delegate (IAsyncResult ar)
                {
                    waitEvent.Set();
                }), null);
                waitEvent.WaitOne(timeout);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Connect to remote device failed");
            }

            return socket;
        }

        /// <summary>
        /// The UI is refreshed here, on the calling thread, only for a new request or an
        /// acceptance. A refusal goes straight to the background send.
        /// </summary>
        public void SendVerifyThread(bool request, bool allows)
        {
            if (request || allows)
            {
                TransferManager.Shares.RefreshBatchTaskUI(this);
            }

            ThreadManager.Shares.Start("SendVerify",
                                       delegate { SendVerify(request, allows); }, null);
        }

        /// <summary>
        /// Wire exchange: a 4-byte big-endian length, the UTF-8 JSON message, then a 4-byte reply
        /// code in the same byte order. A failed connect or any exception fails the batch.
        /// </summary>
        public void SendVerify(bool request, bool allows)
        {
            System.Net.Sockets.Socket socket = null;

            try
            {
                socket = ConnectSocket(Device.NetOption.IPAddress, Device.NetOption.FilePort, 5000);
                if (socket.Connected)
                {
                    // The action code depends on the flags. request wins over allows, so (true,
                    // false) sends RequestVerify. (false, true) sends Allows, and (false, false)
                    // sends Refuse.
                    var sendVerifyType = request ? TaskVerifyType.RequestVerify : (allows ? TaskVerifyType.Allows : TaskVerifyType.Refuse);

                    var accoundId = string.Empty;
                    var uid = string.Empty;
                    var account = string.Empty;
                    var nickname = string.Empty;

                    // When Socket is invalid, the account and device fields stay as the empty
                    // strings set above.
                    if (!Socket.Invalid())
                    {
                        accoundId = Socket.BizUser.AccountId;
                        uid = Socket.Biz_DeviceID;
                        account = Socket.BizUser.Account;
                        nickname = Socket.BizUser.NickName;
                    }


                    JObject sender = new JObject();
                    sender.Add("account_id", accoundId);
                    sender.Add("account_desc", account);
                    sender.Add("account_name", nickname);
                    sender.Add("mac_name", Common.GetComputerName());
                    sender.Add("type", "mac");
                    sender.Add("ip", Common.GetIPAddress());
                    sender.Add("af_server_port", AirFileServer.FILE_SERVER_PORT.ToInt32());

                    JObject json = new JObject();
                    json.Add("uid", uid);
                    json.Add("version", Common.GetVersionNumber());
                    json.Add("batch_id", Identity.ToLong());
                    json.Add("device_type", (int)AirDeviceType.Mac);
                    json.Add("target_type", 6);
                    json.Add("transfer_from", (int)TransferFrom);
                    json.Add("action", (int)sendVerifyType);
                    json.Add("sender", sender);

                    // Only a verification request carries the file list; accept and refuse
                    // messages send the header alone.
                    if (request)
                    {
                        var fileList = new JArray();

                        foreach (var item in Items)
                        {
                            var entry = new JObject();

                            // Files whose name contains "/@/" are left out of the list, though
                            // they still count in TotalLength.
                            if (item.FileName.ContainsEx("/@/"))
                            {
                                Console.WriteLine(@"Ignore /@/");
                                continue;
                            }

                            // For a device reached as Nearby the entry carries the account id.
                            // Otherwise it carries the uid.
                            entry.Add("account_id", Device.TransferFrom == AirTransferFrom.Nearby ? accoundId : uid);
                            entry.Add("mac_id", uid);
                            entry.Add("mac_name", Common.GetComputerName());
                            entry.Add("name", item.FileName);
                            entry.Add("size", item.FileSize);
                            entry.Add("device_type", (int)AirDeviceType.Mac);
                            entry.Add("transfer_from", (int)item.TransferFrom);
                            entry.Add("target_type", item.IsDirectory ? 1 : 0);
                            entry.Add("is_folder", item.IsDirectory ? 1 : 0);
                            entry.Add("file_size", item.FileSize);
                            entry.Add("file_identify", item.Identify.ToLong());
                            entry.Add("action", (int)sendVerifyType);
                            fileList.Add(entry);
                        }

                        JObject body = new JObject();
                        body.Add("list", fileList);
                        // The body is added as serialized text, so the receiver gets a JSON string
                        // field holding escaped JSON, not a nested object.
                        json.Add("body", body.ToString());
                    }

                    string message = json.ToString();
                    var data = System.Text.Encoding.UTF8.GetBytes(message);
                    Int32 length = data.Length;

                    // BitConverter uses host byte order. Reversing it on a little-endian host
                    // gives network order, so a 300-byte message is prefixed 00 00 01 2C.
                    var sendBytes = BitConverter.GetBytes(length);
                    Array.Reverse(sendBytes);

                    socket.Send(sendBytes, 0, sendBytes.Length, System.Net.Sockets.SocketFlags.None);
                    Log.Information("Sent length: {Length}", length);

                    socket.Send(data, 0, length, System.Net.Sockets.SocketFlags.None);
                    Log.Information("Sent data: {Data}", message);

                    byte[] recvBytes = new byte[4];
                    socket.Receive(recvBytes, 0, recvBytes.Length, System.Net.Sockets.SocketFlags.None);
                    // Undoes the network byte order before the four bytes are read back as an
                    // Int32 reply code.
                    Array.Reverse(recvBytes);
                    TaskReplyType recvResult = (TaskReplyType)BitConverter.ToInt32(recvBytes, 0);
                    Log.Information("Received reply: {Reply}, {Count}", recvResult, recvBytes.Length);

                    // For a request, Allows starts the batch, Refused fails it and Verifying puts
                    // it in a waiting state. Any other code leaves the batch as it is.
                    if (request)
                    {
                        if (recvResult == TaskReplyType.Allows)
                        {
                            TransferManager.Shares.StartBatchTask(Identity);
                        }
                        else if (recvResult == TaskReplyType.Refused)
                        {
                            TransferManager.Shares.FailBatchTask(Identity);
                        }
                        else if (recvResult == TaskReplyType.Verifying)
                        {
                            TransferManager.Shares.WaitBatchTask(Identity);
                        }
                    }
                    else
                    {
                        // After sending an accept or refuse, the only reply acted on is Cancelled,
                        // which marks the batch as cancelled by the other side.
                        if (recvResult == TaskReplyType.Cancelled)
                        {
                            TransferManager.Shares.RefreshBatchTaskUI(this, TaskStatusEnum.CancelledByOther);
                        }
                    }
                }
                else
                {
                    // A connect that does not finish within 5 seconds fails the batch, as does an
                    // exception thrown later.
                    Log.Information("Remote device is not connected");
                    TransferManager.Shares.FailBatchTask(Identity);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Send verify failed");
                TransferManager.Shares.FailBatchTask(Identity);
            }
            finally
            {
                // Closes the socket on every path, including a connect that timed out and a failed
                // exchange.
                if (socket != null)
                {
                    socket.Close();
                }
            }
        }
    }
}
