/*
 * Runs one transfer task on a BackgroundWorker thread. Text and single files or directories go to
 * a nearby device over a TCP socket, using a 4-byte big-endian length followed by a UTF-8 JSON
 * header and 4-byte reply codes. Cloud tasks fetch an encrypted upload grant and then either POST
 * the file as one multipart request through NSUrlConnection or hand block uploads to BlkputClient.
 * Status changes reach listeners through onTaskUpdate and the TaskUpdate event. Connection and
 * block-client callbacks come back through conn_TaskUpdate, which throttles progress reports and
 * calls stopTask on a terminal status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using SeldeVia;
using Foundation;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Every path shares the fields below: _startTime and _dblSeconds drive the once-per-second
    /// progress reports, and _conn and _blkClient hold whichever cloud transfer is running so that
    /// Cancel and Stop can reach it.
    /// </summary>
    public class TaskAction
    {
        /// <summary>
        /// Source of the account ID, device ID, country, nickname, session token and the text
        /// callbacks. The text and cloud paths read it directly, so it must be assigned before
        /// Start for those tasks.
        /// </summary>
        public AirSocket Socket;
        /// <summary>
        /// Raised with _task and EventArgs.Empty on whichever thread reports the change: the worker
        /// thread, a connection delegate callback or the block client.
        /// </summary>
        public event TaskActionDelegate TaskUpdate;

        /// <summary>
        /// Created and started on the main thread inside BeginInvokeOnMainThread. stopTask cancels
        /// it, disposes it and clears it.
        /// </summary>
        private NSUrlConnection _conn;

        /// <summary>
        /// Elapsed seconds at the last progress report. A new report goes out only when the current
        /// elapsed time is at least one second past this value, and it is reset to 0 before each
        /// upload starts.
        /// </summary>
        private double _dblSeconds;
        private TaskInfo _task;
        private BlkputClient _blkClient;
        public TaskInfo Task { get { return _task; } }

        /// <summary>
        /// Passed unchanged to each TBUrlConnectionDelegate created for a single-request cloud
        /// transfer.
        /// </summary>
        public bool GatherData = true;
        /// <summary>
        /// Used only as the receiver of BeginInvokeOnMainThread. The NSUrlConnection is scheduled
        /// on the main thread's run loop instead of the worker thread, which returns as soon as the
        /// request is set up.
        /// </summary>
        private NSObject _invokeObject = new NSObject();
        /// <summary>
        /// Start of the current transfer phase. Speeds are total bytes divided by the seconds since
        /// this time, so they are averages rather than instantaneous rates.
        /// </summary>
        private DateTime _startTime = DateTime.Now;

        /// <summary>
        /// Passing taskUpdate here is the same as subscribing it. Without it, the caller must
        /// subscribe to TaskUpdate before Start or the first reports are lost.
        /// </summary>
        public TaskAction(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            _task = task;
            if (taskUpdate != null)
            {
                TaskUpdate = taskUpdate;
            }
        }

        /// <summary>
        /// Returns at once. The worker thread reports Connecting and then picks exactly one path,
        /// in this order: missing device, text, cloud (remote-support or general), directory,
        /// missing IP, then a single file over the socket.
        /// </summary>
        public void Start()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                try
                {
                    // onTaskUpdate(status) applies the status only while _task.IsNotCancel holds,
                    // so a task that is already cancelled keeps its status here.
                    onTaskUpdate(TaskStatusEnum.Connecting);

                    if (_task.Device == null)
                    {
                        Log.Information("TaskAction.Start->Device is null: {0}, Device={1}, File={2}", _task.FilePath, _task.Device?.Info, _task.FileName);
                        onTaskUpdate(TaskStatusEnum.Failed);
                        return;
                    }

                    if (_task.Type == TaskTypeEnum.Text)
                    {
                        Log.Information("TaskAction.Start->it's a text task.(Device={0},File={1})", _task.Device.Info, _task.FileName);
                        startTextTask();
                        return;
                    }

                    if (_task.IsCloud)
                    {
                        Log.Information("TaskAction.Start->it's a cloud task.(Device={0},File={1})", _task.Device.Info, _task.FileName);
                        // Both remote-support origins use startRSCloudTask, which has its own
                        // grant endpoint, request fields and response shape.
                        if (_task.TransferFrom == AirTransferFrom.RemoteSupport || _task.TransferFrom == AirTransferFrom.RemoteSupport_SR)
                        {
                            startRSCloudTask();
                        }
                        else
                        {
                            startCloudTask();
                        }
                        return;
                    }

                    if (_task.IsDirectory)
                    {
                        Log.Information("TaskAction.Start->it's a directory task.(Device={0},File={1})", _task.Device.Info, _task.FileName);
                        startDirectoryTask(_task.Device);
                        return;
                    }

                    // With no address there is nothing to connect to, so SocketFailed is reported
                    // before any socket is created.
                    if (_task.Device.NetOption.IsEmpty)
                    {
                        Log.Information("TaskAction.Start->can not get ip address.(Device={0},File={1})", _task.Device.Info, _task.FileName);
                        onTaskUpdate(TaskStatusEnum.SocketFailed);
                        return;
                    }

                    Log.Information("TaskAction.Start->try connected socket: File={0},Device={1}", _task.FileName, _task.Device.Info);

                    // createSocket waits at most 5000 ms and returns the socket whether or not it
                    // connected, so Connected is checked below.
                    Socket clientSocket = createSocket(_task.Device.NetOption.IPAddress, _task.Device.NetOption.FilePort, 5000);
                    // The file is sent only if the status is still Connecting, meaning nothing
                    // changed it during the connect wait, or if the task is cancelled. A cancelled
                    // task still exchanges the header, which carries verify_status 5, and
                    // startSocketTask returns right after the reply.
                    if (_task.Status == TaskStatusEnum.Connecting || _task.IsCancelled)
                    {
                        if (clientSocket != null && clientSocket.Connected)
                        {
                            Log.Information("TaskAction.Start->socket connected success.");
                            // The clock restarts after the connect wait, so the up to five seconds
                            // spent connecting do not lower the reported speed.
                            _startTime = DateTime.Now;

                            startSocketTask(clientSocket, _task.FilePath, TaskType.File);
                            clientSocket.Close();
                        }
                        else
                        {
                            if (_task.Device != null)
                            {
                                // After a failed connect, new device info is requested from the
                                // shared AirSocket before SocketFailed is reported, so later
                                // attempts can use a fresh address.
                                AirSocket.ShareInstance.SendDevInfoRequest(_task.Device);
                            }
                            Log.Information("TaskAction.Start->socket connected failed.(Device={0},File={1})", _task.Device.Info, _task.FileName);
                            onTaskUpdate(TaskStatusEnum.SocketFailed);
                        }
                    }
                    else
                    {
                        // Any other status means the task moved on while the socket was
                        // connecting. A socket that did connect is closed without sending
                        // anything.
                        if (clientSocket != null && clientSocket.Connected)
                        {
                            clientSocket.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions escaping the dispatch are only logged. No final status is
                    // reported from here.
                    Log.Warning(ex, "TaskManager.TaskAction.Start");
                }

            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Ends an HTTP or block transfer through stopTask and then reports Cancel. Socket
        /// transfers are not touched here; their loops poll _task.Status for Cancel or Deleted
        /// between chunks.
        /// </summary>
        public void Cancel()
        {
            stopTask();
            onTaskUpdate(TaskStatusEnum.Cancel);
        }

        /// <summary>
        /// Same as Cancel but reports Failed. startDirectoryTask checks for Failed before each
        /// entry and stops.
        /// </summary>
        public void Stop()
        {
            stopTask();
            onTaskUpdate(TaskStatusEnum.Failed);
        }

        /// <summary>
        /// Remote-support cloud transfer. A download is a GET on Download_Url. An upload asks
        /// getRSCloudConfig for a grant whose response has a code and a data array, and the first
        /// array element is used. The upload then runs either as one multipart POST or as a block
        /// upload.
        /// </summary>
        private void startRSCloudTask()
        {
            try
            {
                _task.SizeLimit = false;
                // Block mode is forced when the country compares equal to "cn". Otherwise it
                // applies at or above AWSBlockSize: if that were 100 MB, a file of exactly 100 MB
                // would use blocks, because the test is >=.
                if (this.Socket.User.Country.Compare("cn"))
                {
                    _task.IsBlock = true;
                }
                else
                {
                    _task.IsBlock = _task.FileSize >= AirConfig.ShareInstance.AWSBlockSize;
                }

                NSMutableData sendData = new NSMutableData();
                // The request waits at most 20 seconds. Later Status == Start checks skip the
                // network work if a Cancel or Stop changes the status after Start is reported
                // below.
                NSMutableUrlRequest request = new NSMutableUrlRequest
                {
                    CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy,
                    TimeoutInterval = 20
                };

                onTaskUpdate(TaskStatusEnum.Start);
                if (_task.IsDownload)
                {
                    string url = _task.Download_Url;

                    // A download always ignores cached data, overriding the default cache policy
                    // set above.
                    request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringCacheData;
                    request.HttpMethod = "GET";
                    request.Url = NSUrl.FromString(url);

                    Log.Information("TaskAction->cloud download url: {0}", url);
                }
                else //upload
                {
                    Log.Information("TaskAction->start cloud upload file={0}, device={1}", _task.FileName, _task.Device.Info);

                    request.HttpMethod = "POST";

                    JsonObject json = null;
                    JsonObject uploadAuth = null;
                    // Only a block task that is already IsValid skips the grant request; it goes
                    // straight to BlkputClient with the cloud fields already stored on _task.
                    if (!_task.IsValid || !_task.IsBlock)
                    {
                        json = JsonParser.ParseString(getRSCloudConfig(_task));
                        // Only code 1 counts as success. Anything else, including an empty or
                        // unparseable reply, fails the task. An empty data array leaves uploadAuth
                        // null, and the later branches then fail the task.
                        if (json != null && json.GetInt("code") == 1)
                        {
                            JsonArray arrays = json.GetArray("data");
                            if (arrays != null && arrays.Count > 0)
                            {
                                uploadAuth = arrays[0] as JsonObject;

                                _task.Download_Url = uploadAuth.GetString("download_url");
                                _task.Thumb_Url = uploadAuth.GetString("thumb_url");
                                // expire_time is in seconds and is converted to local time. When
                                // need_upload is 0, the task completes without sending any bytes,
                                // unless it was cancelled or deleted.
                                _task.ExpireTime = uploadAuth.GetLong("expire_time").ToLocaltimeFromSeconds();
                                if (uploadAuth.GetInt("need_upload") == 0 && _task.Status != TaskStatusEnum.Cancel && _task.Status != TaskStatusEnum.Deleted)
                                {
                                    _task.SetComplete();
                                    onTaskUpdate();
                                    return;
                                }

                            }
                        }
                        else
                        {
                            onTaskUpdate(TaskStatusEnum.Failed);
                            return;
                        }
                    }

                    // The progress clock is reset here so that time spent on the grant request is
                    // not counted in the upload speed.
                    _startTime = DateTime.Now;
                    _dblSeconds = 0;
                    if (_task.IsBlock)
                    {
                        // The cloud field selects how block credentials are read. "a" decodes
                        // multipart_data through getAmazonCloudInfo into bucket, key and upload
                        // id. "q" copies key and token from the data object. Any other value fails
                        // the task.
                        if (!_task.IsValid && uploadAuth != null)
                        {
                            _task.CloudType = uploadAuth.GetString("cloud");
                            switch (_task.CloudType)
                            {
                                case "a":
                                    getAmazonCloudInfo(uploadAuth.GetString("multipart_data"));
                                    if (!_task.IsValid)
                                    {
                                        onTaskUpdate(TaskStatusEnum.Failed);
                                    }

                                    break;
                                case "q":
                                    if (!_task.IsValid)
                                    {
                                        JsonObject qnData = uploadAuth["data"] as JsonObject;
                                        _task.CloudKey = qnData.GetString("key");
                                        _task.CloudToken = qnData.GetString("token");
                                    }
                                    break;
                                default:
                                    onTaskUpdate(TaskStatusEnum.Failed);
                                    break;
                            }
                        }


                        // Only a valid task starts a BlkputClient. Its progress and final state
                        // come back through conn_TaskUpdate, and returning here ends the worker
                        // thread's part of the upload.
                        if (_task.IsValid)
                        {
                            _blkClient = new BlkputClient(_task, conn_TaskUpdate);
                            _blkClient.Start();
                        }
                        else if (uploadAuth == null)
                        {
                            onTaskUpdate(TaskStatusEnum.Failed);
                        }

                        return;
                    }
                    else
                    {
                        // Builds the multipart body and sets the request URL and content type. A
                        // null body means the builder threw, which fails the task.
                        getRSSingleUploadData(uploadAuth, ref sendData, ref request);
                        if (sendData == null)
                        {
                            _task.Status = TaskStatusEnum.Failed;
                        }
                        // A status that is already Failed or Completed is reported once here, and
                        // no connection is opened.
                        if (_task.Status == TaskStatusEnum.Failed || _task.Status == TaskStatusEnum.Completed)
                        {
                            onTaskUpdate();
                            return;
                        }
                        request.Body = sendData;
                    }
                }

                // A Cancel or Stop during the grant request changes Status, so no connection is
                // opened in that case.
                if (_task.Status == TaskStatusEnum.Start)
                {
                    TBUrlConnectionDelegate connDelegate = new TBUrlConnectionDelegate(_task, conn_TaskUpdate, GatherData);
                    _invokeObject.BeginInvokeOnMainThread(() =>
                    {
                        _conn = NSUrlConnection.FromRequest(request, connDelegate);
                        _conn.Start();
                    });
                }

            }
            catch (Exception ex)
            {
                // The exception text is appended to _task.Error, so repeated failures accumulate
                // one line each.
                _task.Error += ex + "\n";
                onTaskUpdate(TaskStatusEnum.Failed);
                Log.Warning(ex, "TaskAction.startCloudTask");
            }

        }

        /// <summary>
        /// General cloud transfer. Block mode and the size limit depend on TransferFrom.
        /// BizSendFile uses a grant already stored on the task, and other origins request one
        /// through getCloudConfig. After that the flow matches startRSCloudTask: block upload
        /// through BlkputClient, or one multipart POST through NSUrlConnection.
        /// </summary>
        private void startCloudTask()
        {
            try
            {
                // With an invalid socket the limit is 0, so any upload of 1 byte or more with
                // SizeLimit set is rejected below as LengthLimit.
                long UserMaxFileSize = Socket.Invalid() ? 0 : this.Socket.UserMaxFileSize;
                if (_task.TransferFrom == AirTransferFrom.LogFile)
                {
                    // Log file uploads always use blocks and are never size-limited.
                    _task.IsBlock = true;
                    _task.SizeLimit = false;
                }
                else if (_task.TransferFrom == AirTransferFrom.BizSendFile)
                {
                    _task.SizeLimit = false;
                    if (this.Socket.User.Country.Compare("cn"))
                    {
                        _task.IsBlock = true;
                    }
                    else
                    {
                        _task.IsBlock = _task.FileSize >= AirConfig.ShareInstance.AWSBlockSize;
                    }
                }
                else
                {
                    // Other origins use blocks only strictly above StartBlockSize, so a file
                    // exactly that size is sent as one request, and they keep whatever SizeLimit
                    // the task already has.
                    _task.IsBlock = _task.FileSize > AirConfig.ShareInstance.StartBlockSize;
                }

                var sendData = new NSMutableData();
                var request = new NSMutableUrlRequest
                {
                    CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy,
                    TimeoutInterval = 20
                };

                onTaskUpdate(TaskStatusEnum.Start);
                if (_task.IsDownload)
                {
                    // General cloud downloads read _task.Url, whereas remote-support downloads
                    // read Download_Url.
                    string url = _task.Url;

                    request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringCacheData;
                    request.HttpMethod = "GET";
                    request.Url = NSUrl.FromString(url);

                    Log.Information("TaskAction->cloud download url: {0}", url);
                }
                else //upload
                {
                    Log.Information("TaskAction->start cloud upload file={0}, device={1}", _task.FileName, _task.Device.Info);

                    //大小限制
                    if (_task.SizeLimit && _task.FileSize > UserMaxFileSize)
                    {
                        // The limit is checked before the grant request, so an oversized file
                        // causes no network traffic.
                        onTaskUpdate(TaskStatusEnum.LengthLimit);
                        return;
                    }

                    request.HttpMethod = "POST";

                    //get upload auth
                    JsonObject uploadAuth = null;
                    if (!_task.IsValid || !_task.IsBlock)
                    {
                        // BizSendFile tasks carry their grant JSON in UploadAuth_Data. Every other
                        // origin makes a network request for it.
                        string strUploadAuth = _task.TransferFrom == AirTransferFrom.BizSendFile ? _task.UploadAuth_Data : getCloudConfig(_task);
                        uploadAuth = JsonParser.ParseString(strUploadAuth);
                        if (uploadAuth != null)
                        {
                            // A grant without cloud or data keys means no upload is needed. If the
                            // reply passes IsStatSuccess, the task is marked complete with an
                            // expiry set locally to seven days from now. Otherwise it fails. A
                            // cancelled or deleted task keeps its status but is still reported.
                            if (_task.TransferFrom != AirTransferFrom.BizSendFile && (uploadAuth == null || !uploadAuth.ContainsKey("cloud") || !uploadAuth.ContainsKey("data")))
                            {
                                if (_task.Status != TaskStatusEnum.Cancel && _task.Status != TaskStatusEnum.Deleted)
                                {
                                    if (JSonHelper.IsStatSuccess(strUploadAuth))
                                    {
                                        Log.Information("TaskAction->the file already exists on cloud: {0}", _task.FileName);
                                        _task.SetComplete();
                                        _task.ExpireTime = DateTime.Now.AddDays(7);
                                        _task.CloudType = uploadAuth.GetString("cloud");
                                        _task.CloudKey = uploadAuth.GetString("key");
                                    }
                                    else
                                    {
                                        _task.Status = TaskStatusEnum.Failed;
                                    }
                                }

                                onTaskUpdate();
                                return;
                            }
                        }
                        else
                        {
                            // An unparseable grant fails the task before any upload state is
                            // touched.
                            onTaskUpdate(TaskStatusEnum.Failed);
                            return;
                        }
                    }

                    _startTime = DateTime.Now;
                    _dblSeconds = 0;
                    if (_task.IsBlock)
                    {
                        // A BizSendFile block task to an IsAmazonaws target takes its multipart
                        // details from Multipart_Data stored on the task, not from the grant.
                        if (!_task.IsValid && _task.TransferFrom == AirTransferFrom.BizSendFile && _task.IsAmazonaws)
                        {
                            getAmazonCloudInfo(_task.Multipart_Data);
                        }

                        if (!_task.IsValid && uploadAuth != null)
                        {
                            _task.CloudType = uploadAuth.GetString("cloud");
                            switch (_task.CloudType)
                            {
                                case "a":
                                    getAmazonCloudInfo(uploadAuth.GetString("multipart_data"));
                                    if (!_task.IsValid)
                                    {
                                        onTaskUpdate(TaskStatusEnum.Failed);
                                    }

                                    break;
                                case "q":
                                    if (!_task.IsValid)
                                    {
                                        JsonObject qnData = uploadAuth["data"] as JsonObject;
                                        _task.CloudKey = qnData.GetString("key");
                                        _task.CloudToken = qnData.GetString("token");
                                    }
                                    break;
                                default:
                                    onTaskUpdate(TaskStatusEnum.Failed);
                                    break;
                            }
                        }


                        // Only a valid task starts the block client, whose updates arrive through
                        // conn_TaskUpdate. Returning here ends the worker's part.
                        if (_task.IsValid)
                        {
                            _blkClient = new BlkputClient(_task, conn_TaskUpdate);
                            _blkClient.Start();
                        }

                        return;
                    }
                    else
                    {
                        // Fills the request URL, the content type and the multipart body from the
                        // grant. If it throws, data is null and the task fails below.
                        getSingleUploadData(uploadAuth, ref sendData, ref request);
                        if (sendData == null)
                        {
                            _task.Status = TaskStatusEnum.Failed;
                        }
                        if (_task.Status == TaskStatusEnum.Failed || _task.Status == TaskStatusEnum.Completed)
                        {
                            onTaskUpdate();
                            return;
                        }
                        request.Body = sendData;
                    }
                }

                // Skipped when Cancel or Stop changed the status during setup. Otherwise the
                // connection is created on the main thread.
                if (_task.Status == TaskStatusEnum.Start)
                {
                    TBUrlConnectionDelegate connDelegate = new TBUrlConnectionDelegate(_task, conn_TaskUpdate, GatherData);
                    _invokeObject.BeginInvokeOnMainThread(() =>
                    {
                        _conn = NSUrlConnection.FromRequest(request, connDelegate);
                        _conn.Start();
                    });
                }

            }
            catch (Exception ex)
            {
                // The error line is appended before Failed is reported, so listeners see the text
                // with the status.
                _task.Error += ex + "\n";
                onTaskUpdate(TaskStatusEnum.Failed);
                Log.Warning(ex, "TaskAction.startCloudTask");
            }

        }

        /// <summary>
        /// One request and reply exchange on an open socket. It sends a length-prefixed JSON header
        /// and reads a 4-byte reply code. For an existing file it then streams the bytes and reads
        /// a second reply. Directory tasks call it once per entry over the same socket. It returns
        /// true when the header is accepted and, for files, when the final reply is Success.
        /// </summary>
        private bool startSocketTask(Socket client, string path, TaskType type)
        {
            bool result = false;
            try
            {
                if (type == TaskType.File || type == TaskType.FolderStart)
                {
                    onTaskUpdate(TaskStatusEnum.Start);
                }

                // For folder entries, path starts with the folder's name, which is replaced by the
                // local folder path. Example: FileName "Photos", FilePath "/data/Photos" and entry
                // "Photos/a.jpg" give "/data/Photos/a.jpg".
                string localPath = type == TaskType.File ? path : _task.FilePath + path.Substring(_task.FileName.Length);

                FileInfo fileInfo = new FileInfo(localPath);
                // Any path with no file at it, including a directory, is sent with is_dir 1 and no
                // body.
                bool isDir = !fileInfo.Exists;

                string account_id = string.Empty, device_id = string.Empty;
                if (!Socket.Invalid())
                {
                    account_id = Socket.User?.AccountId;
                    device_id = Socket.DeviceID;
                }

                //send header
                JObject json = new JObject();
                // Email transfers use the account ID as the channel, and every other origin uses
                // this device's ID.
                json.Add(new JProperty("channel_id", _task.TransferFrom == AirTransferFrom.Email ? account_id : device_id));
                json.Add(new JProperty("device_id", device_id));
                json.Add(new JProperty("batch_id", _task.BatchIdentity.ToLong()));
                json.Add(new JProperty("file_name", type == TaskType.File ? fileInfo.Name : path));
                // A file sends its own length. A FolderStart entry sends the whole folder's total,
                // and any other directory entry sends 0.
                json.Add(new JProperty("file_length", isDir ? (type == TaskType.FolderStart ? _task.FileSize : 0) : fileInfo.Length));
                json.Add(new JProperty("device_type", 24));
                json.Add(new JProperty("transfer_from", (int)_task.TransferFrom));
                json.Add(new JProperty("type", (int)type));
                json.Add(new JProperty("is_dir", isDir ? 1 : 0));
                json.Add(new JProperty("total_length", _task.FileSize));
                json.Add(new JProperty("unique_id", _task.Identify.ToLong()));
                json.Add(new JProperty("device_model", Common.GetComputerName()));
                // The value is 5 for a cancelled task, 6 for a nearby retry, and 4 otherwise.
                json.Add(new JProperty("verify_status", (_task.IsCancelled ? 5 : (_task.IsNearbyRetry ? 6 : 4))));

                //send header
                string jsonstr = json.ToString();
                byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonstr);
                int jsonLength = jsonBytes.Length;
                // BitConverter uses the machine's byte order. Reversing turns little-endian into
                // big-endian, so a 300-byte header (0x12C) goes out as 00 00 01 2C.
                byte[] jsonLengthBytes = BitConverter.GetBytes(jsonLength);
                Array.Reverse(jsonLengthBytes);

                client.Send(jsonLengthBytes, 0, jsonLengthBytes.Length, SocketFlags.None);
                Log.Information("TaskAction->lan upload send header length: {0} after", jsonLength);
                client.Send(jsonBytes, 0, jsonBytes.Length, SocketFlags.None);
                Log.Information("TaskAction->lan upload send header:{0} after", jsonstr);

                //receive header
                byte[] recvHeaderBuffer = new byte[4];
                // The reply uses the same 4-byte big-endian layout and is reversed back before
                // conversion.
                client.Receive(recvHeaderBuffer, 0, recvHeaderBuffer.Length, SocketFlags.None);
                Array.Reverse(recvHeaderBuffer);
                TaskReplyType replyType = (TaskReplyType)(BitConverter.ToInt32(recvHeaderBuffer, 0));
                Log.Information("TaskAction->replyType: {0}, recvHeaderBuffer.Length: {1}", replyType, recvHeaderBuffer.Length);

                // Each refusal maps to its own status. NotEnoughSpace also sets a flag that makes
                // startDirectoryTask stop without reporting Failed again. The method returns false
                // without sending any body.
                if (replyType != TaskReplyType.Success)
                {
                    if (replyType == TaskReplyType.NotEnoughSpace)
                    {
                        _task.NotEnoughSpace = true;
                        onTaskUpdate(TaskStatusEnum.SocketFailed);
                    }
                    else if (replyType == TaskReplyType.Verifying)
                    {
                        onTaskUpdate(TaskStatusEnum.SocketFailed);
                    }
                    else if (replyType == TaskReplyType.Cancelled)
                    {
                        onTaskUpdate(TaskStatusEnum.CancelledByOther);
                    }
                    else if (replyType == TaskReplyType.NotPermissions)
                    {
                        onTaskUpdate(TaskStatusEnum.NotPermissions);
                    }
                    else
                    {
                        onTaskUpdate(TaskStatusEnum.Failed);
                    }

                    return false;
                }
                result = true;

                // A cancelled task only tells the receiver through the header and stops here,
                // counting as success.
                if (_task.IsCancelled)
                {
                    return true;
                }

                if (!isDir)
                {
                    Log.Information("TaskAction->lan upload start send file:{0} ", localPath);

                    // result stays false until the receiver's final reply says Success.
                    result = false;
                    _dblSeconds = 0;
                    long countBytes = 0;
                    long positionBytes = 0;
                    long totalProgress = _task.FileSize;
                    // The buffer is TransferBufferSize kilobytes; for example, 64 gives 65,536
                    // bytes per read.
                    int bufferSize = AirConfig.ShareInstance.TransferBufferSize;

                    try
                    {
                        using (FileStream fileStream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            byte[] buffer = new byte[1024 * bufferSize];

                            while (true)
                            {
                                // Cancellation is checked once per chunk. Returning here skips the
                                // final reply and reports no status.
                                if (_task.Status == TaskStatusEnum.Cancel || _task.Status == TaskStatusEnum.Deleted)
                                {
                                    return false;
                                }

                                // positionBytes counts bytes Send accepted, and countBytes counts
                                // bytes read. If Send takes 40,000 of 65,536 read bytes, the next
                                // pass seeks back to 40,000, so the unsent tail is read again.
                                if (positionBytes != countBytes && positionBytes <= fileStream.Length)
                                {
                                    countBytes = positionBytes;
                                    fileStream.Seek(positionBytes, SeekOrigin.Begin);
                                }

                                int readBytes = fileStream.Read(buffer, 0, buffer.Length);
                                if (readBytes <= 0)
                                {
                                    Log.Information("TaskAction.startSocketTask->file stream read {0} count = 0", localPath);
                                    break;
                                }

                                countBytes += readBytes;

                                int sendBytes = client.Send(buffer, 0, readBytes, SocketFlags.None);
                                positionBytes += sendBytes;

                                // ProgressSize lives on the task, so it keeps growing across every
                                // entry of a directory. The percentage is taken against the task's
                                // total FileSize.
                                _task.ProgressSize += sendBytes;

                                double dblSeconds = _startTime.GetCostSeconds();
                                if (dblSeconds - _dblSeconds >= 1)
                                {
                                    _dblSeconds = dblSeconds;

                                    // Example: 5,000,000 bytes sent of a 20,000,000-byte total
                                    // gives p = 25, and after 4 seconds the speed is 1,250,000
                                    // bytes per second.
                                    int p = (int)(_task.ProgressSize * 100 / totalProgress);
                                    double speed = _task.ProgressSize / dblSeconds;

                                    _task.ProgressValue = p;
                                    _task.Speed = FileHelper.FormatFileSizeForSpeed((long)speed) + "/s";

                                    //发送进度消息
                                    if (_task.IsNotCancel)
                                    {
                                        onTaskUpdate();
                                    }
                                }
                            }
                        }

                        //receive file

                        if (_task.Status != TaskStatusEnum.Cancel)
                        {
                            // After the body, the receiver sends one more 4-byte code. A
                            // SocketException while reading it is logged and not rethrown.
                            try
                            {
                                byte[] recvReplyBuffer = new byte[4];
                                client.Receive(recvReplyBuffer, 0, recvReplyBuffer.Length, SocketFlags.None);
                                Array.Reverse(recvReplyBuffer);
                                replyType = (TaskReplyType)(BitConverter.ToInt32(recvReplyBuffer, 0));
                                Log.Information("TaskAction->replyType: {0}, arrRecv.Length: {1}, file: {2}", replyType, recvReplyBuffer.Length, localPath);
                            }
                            catch (SocketException ex2)
                            {
                                if (client != null)
                                {
                                    Log.Information("TaskAction.startSocketTask.Receive.Receipt error -> Connected = {0}", client.Connected);
                                }
                                Log.Warning(ex2, "TaskAction.startSocketTask.Receipt");
                            }

                            result = (replyType == TaskReplyType.Success);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other error in the file phase is logged. result stays false, which
                        // reports Failed for a single file.
                        Log.Warning(ex.ToString(), "TaskAction.startSocketTask");
                    }
                }

                //send or receive error
                if (!result)
                {
                    // Failures of folder entries are not reported here; startDirectoryTask decides
                    // what to report.
                    if (type == TaskType.File)
                    {
                        onTaskUpdate(TaskStatusEnum.Failed);
                    }
                }
                else
                {
                    // Successful FolderStart and FolderTransfer entries report nothing, so a
                    // directory reports Completed once, at FolderEnd.
                    if (type == TaskType.File || type == TaskType.FolderEnd)
                    {
                        onTaskUpdate(TaskStatusEnum.Completed);
                    }
                }
            }
            catch (Exception ex)
            {
                // An error in the header exchange reports SocketFailed and returns result as it
                // stood, which is false unless the header reply already succeeded.
                onTaskUpdate(TaskStatusEnum.SocketFailed);
                Log.Information("TaskAction.startSocketTask-> send file {0} fail", _task.FilePath);
                Log.Warning(ex, "TaskAction.startSocketTask");
            }
            return result;
        }

        /// <summary>
        /// The task is marked Completed and passed to OnTextCallBack before any send is attempted.
        /// The text then goes in a single header, and success means a Success reply code. On
        /// failure, a Nearby task is reported Failed through the callback again, and any other task
        /// is handed to Socket.SendText on a separate thread.
        /// </summary>
        private void startTextTask()
        {
            AirConfig.ShareInstance.AddFileNotifyFilter(_task.Device.DeviceID, _task.Body);
            _task.Status = TaskStatusEnum.Completed;
            Socket.OnTextCallBack(_task);

            bool result = false;
            Socket socket = null;
            try
            {
                socket = createSocket(_task.Device.NetOption.IPAddress, _task.Device.NetOption.FilePort, 5000);
                // createSocket returns a socket whether or not it connected, so only Connected
                // decides whether the text is sent.
                if (socket.Connected)
                {
                    string account_id = string.Empty, device_id = string.Empty, account = string.Empty, nick_name = string.Empty;
                    if (!Socket.Invalid())
                    {
                        account_id = Socket.User?.AccountId;
                        device_id = Socket.DeviceID;
                        account = Socket.User?.Account;
                        nick_name = Socket.User?.NickName;
                    }

                    JObject device = new JObject();
                    device.Add(new JProperty("account_id", account_id));
                    device.Add(new JProperty("mail", account));
                    device.Add(new JProperty("nick_name", nick_name));
                    device.Add(new JProperty("name", Common.GetComputerName()));
                    device.Add(new JProperty("model", "Mac"));
                    device.Add(new JProperty("local_ip", Common.GetIPAddress()));
                    // The receiver gets this machine's address and file-server port inside
                    // device_info.
                    device.Add(new JProperty("local_port", AirFileServer.FILE_SERVER_PORT.ToInt32()));

                    JObject body = new JObject();
                    body.Add(new JProperty("channel_id", account_id));
                    body.Add(new JProperty("unique_device_id", device_id));
                    body.Add(new JProperty("device_type", 24));
                    body.Add(new JProperty("type", (int)TaskType.Text));
                    body.Add(new JProperty("transfer_from", (int)_task.TransferFrom));
                    body.Add(new JProperty("bid", _task.Identify.ToLong()));
                    body.Add(new JProperty("ver", Common.GetVersionNumber()));
                    body.Add(new JProperty("device_info", device));

                    JObject content = new JObject();
                    content.Add(new JProperty("device_model", Common.GetComputerName()));
                    content.Add(new JProperty("msg", _task.Body));
                    content.Add(new JProperty("command_type", 0));

                    // The message goes in as a serialized JSON string, not a nested object, so the
                    // receiver has to parse the body field a second time.
                    body.Add(new JProperty("body", content.ToString()));

                    //发送头部
                    string jsonstr = body.ToString();
                    byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonstr);
                    int jsonLength = jsonBytes.Length;
                    byte[] jsonLengthBytes = BitConverter.GetBytes(jsonLength);
                    Array.Reverse(jsonLengthBytes);
                    socket.Send(jsonLengthBytes, 0, jsonLengthBytes.Length, SocketFlags.None);
                    Log.Information("TaskAction->lan text send header length: {0} ", jsonLength);

                    socket.Send(jsonBytes, 0, jsonBytes.Length, SocketFlags.None);
                    Log.Information("TaskAction->lan text send header: {0} ", jsonstr);

                    //recv response
                    byte[] recvHeaderBuffer = new byte[4];
                    socket.Receive(recvHeaderBuffer, 0, recvHeaderBuffer.Length, SocketFlags.None);
                    Array.Reverse(recvHeaderBuffer);
                    TaskReplyType replyType = (TaskReplyType)(BitConverter.ToInt32(recvHeaderBuffer, 0));
                    Log.Information("TaskAction->replyType: {0}, recvHeaderBuffer.Length: {1}", replyType, recvHeaderBuffer.Length);
                    // Only the Success code counts. Any other code, or an exception, leaves result
                    // false and triggers the fallback in finally.
                    result = replyType == TaskReplyType.Success;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "startTextSocket");
            }
            finally
            {
                // The socket is closed whether or not the send succeeded, before any fallback
                // starts.
                if (socket != null && socket.Connected)
                {
                    socket.Close();
                }

                if (!result && Socket != null)
                {
                    if (_task.TransferFrom == AirTransferFrom.Nearby)
                    {
                        _task.Status = TaskStatusEnum.Failed;
                        Socket.OnTextCallBack(_task);
                    }
                    else
                    {
                        Log.Information("TaskAction.startTextTask->text task send failed, will send text with push");
                        // The push fallback runs on a ThreadManager thread, so the worker thread
                        // does not wait for it.
                        ThreadManager.ShareInstance.Start("TaskAction.startTextTask", () =>
                        {
                            Socket.SendText(_task);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sends a whole folder over one socket. The entry list is built once and reused. The loop
        /// sends a FolderStart entry, each child, and a FolderEnd entry, and stops at the first
        /// failure.
        /// </summary>
        private void startDirectoryTask(AirDevice dev)
        {
            try
            {
                Log.Information("TaskAction.startDirectoryTask->try connected socket: {0}", _task.FileName);

                _startTime = DateTime.Now;
                onTaskUpdate(TaskStatusEnum.Start);

                Socket clientSocket = createSocket(dev.NetOption.IPAddress, dev.NetOption.FilePort, 5000);
                // If the connection fails, the task is marked IsCloud with AllowsRetry false
                // before Failed is reported.
                if (clientSocket == null || !clientSocket.Connected)
                {
                    _task.IsCloud = true;
                    _task.AllowsRetry = false;
                    onTaskUpdate(TaskStatusEnum.Failed);
                    return;
                }

                // A list that is already set is kept. Otherwise GetChildrenPath fills it and its
                // return value becomes FileSize, the total used for progress.
                if (_task.Children == null)
                {
                    List<string> children = new List<string>();
                    _task.FileSize = FileHelper.GetChildrenPath(ref children, _task.FilePath);
                    _task.Children = children;
                }

                // The loop runs Count+1 times. With 3 entries, i=0 sends entry 0 as FolderStart,
                // i=1 and i=2 send entries 1 and 2 as FolderTransfer, and i=3 sends entry 0 again
                // as FolderEnd. Entry 0 is never sent as FolderTransfer.
                for (int i = 0; i <= _task.Children.Count; i++)
                {
                    bool result = false;
                    // Stop sets Failed and Cancel sets Cancel, and the directory stops before its
                    // next entry in both cases.
                    if (_task.Status == TaskStatusEnum.Cancel || _task.Status == TaskStatusEnum.Failed)
                    {
                        Log.Information("TaskAction.startDirectoryTask -> the directory task is terminated");
                        break;
                    }

                    // A dropped connection leaves result false, which ends the loop through the
                    // failure branch.
                    if (clientSocket.Connected)
                    {
                        if (i == 0 || i == _task.Children.Count)
                        {
                            result = startSocketTask(clientSocket, _task.Children[0], i == 0 ? TaskType.FolderStart : TaskType.FolderEnd);
                        }
                        else
                        {
                            result = startSocketTask(clientSocket, _task.Children[i], TaskType.FolderTransfer);
                        }
                    }

                    if (!result)
                    {
                        // NotEnoughSpace and CancelledByOther were already reported by
                        // startSocketTask, so the loop stops without overwriting them with Failed.
                        if (_task.NotEnoughSpace)
                        {
                            Log.Information("TaskAction.startDirectoryTask->the device not enough space.");
                            break;
                        }
                        else if (_task.Status == TaskStatusEnum.CancelledByOther)
                        {
                            break;
                        }

                        Log.Information("TaskAction.startDirectoryTask -> the directory task is failed");
                        onTaskUpdate(TaskStatusEnum.Failed);
                        break;
                    }
                }

                Log.Information("TaskAction.startDirectoryTask->sent directory end");

                clientSocket.Close();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TaskAction.startDirectoryTask");
            }
        }

        /// <summary>
        /// Safe to call more than once, because both references are cleared after use. Socket
        /// transfers are not affected.
        /// </summary>
        private void stopTask()
        {
            if (_conn != null)
            {
                _conn.Cancel();
                _conn.Dispose();
                _conn = null;
            }

            if (_blkClient != null)
            {
                _blkClient.Stop();
                _blkClient = null;
            }
        }

        /// <summary>
        /// Makes a blocking IPv4 TCP socket with 1 MB buffers, or 30 KB if the larger size is
        /// refused, and 20-second send and receive timeouts. It starts the connect and waits up to
        /// timeout milliseconds. The socket is returned whether or not it connected.
        /// </summary>
        private Socket createSocket(string ipaddress, int port, int timeout)
        {
            Log.Information("TaskAction->try to connect socket (ip : {0}, port : {1})", ipaddress, port);
            Socket result = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                result.SendBufferSize = 1024 * 1024;
            }
            catch (Exception ex)
            {
                result.SendBufferSize = 30 * 1024;
                Log.Warning(ex.ToString(), "createSocket.SendBufferSize");
            }

            try
            {
                result.ReceiveBufferSize = 1024 * 1024;
            }
            catch (Exception ex2)
            {
                result.ReceiveBufferSize = 30 * 1024;
                Log.Warning(ex2.ToString(), "createSocket.ReceiveBufferSize");
            }

            result.ReceiveTimeout = 20 * 1000;
            result.SendTimeout = 20 * 1000;
            result.Blocking = true;

            try
            {
                System.Threading.ManualResetEvent waitEvent = new System.Threading.ManualResetEvent(false);
                result.BeginConnect(ipaddress, port, (ar) =>
                {
                    waitEvent.Set();
                }, null);

                // The callback runs on success and on failure, and WaitOne also returns after the
                // timeout, so only Connected tells the caller whether the connect worked.
                waitEvent.WaitOne(timeout);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TaskManager.TaskAction.CreateSocket");
            }

            return result;
        }

        /// <summary>
        /// Callback from TBUrlConnectionDelegate and BlkputClient. While an upload is in Start
        /// status, BytesWritten is added to ProgressSize, and at most once a second the percentage
        /// and speed are reported. Any other change is forwarded unless the task is cancelled. A
        /// terminal status then releases the connection or block client.
        /// </summary>
        private void conn_TaskUpdate(TaskInfo task, EventArgs e)
        {
            TaskStatusEnum status = task.Status;
            if (_task.IsUpload && status == TaskStatusEnum.Start)
            {
                _task.ProgressSize += task.BytesWritten;

                double dblSeconds = _startTime.GetCostSeconds();
                // _dblSeconds starts at 0, so this check guarantees at least one elapsed second,
                // and the (long) cast below is never 0. At 2.7 seconds the cast gives 2. The
                // FileSize > 0 check keeps the percentage from dividing by zero.
                if (dblSeconds - _dblSeconds >= 1 && _task.FileSize > 0)
                {
                    _dblSeconds = dblSeconds;
                    // The percentage uses CompletedSize, while the speed uses ProgressSize. For
                    // example, 30 MB completed of 120 MB gives 25.
                    _task.ProgressValue = (int)(_task.CompletedSize * 100 / _task.FileSize);
                    _task.Speed = FileHelper.FormatFileSizeForSpeed(_task.ProgressSize / (long)dblSeconds) + "/s";

                    //发送进度消息
                    onTaskUpdate();
                }
            }
            else
            {
                if (_task.IsNotCancel)
                {
                    onTaskUpdate();
                }
            }

            // Completed, Failed, Cancel and Deleted all release _conn or _blkClient. Other
            // statuses leave them running.
            if ((task.Status == TaskStatusEnum.Completed || task.Status == TaskStatusEnum.Failed || task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted))
            {
                stopTask();
            }
        }

        /// <summary>
        /// The status is written and reported only while _task.IsNotCancel holds. Otherwise the
        /// call does nothing.
        /// </summary>
        private void onTaskUpdate(TaskStatusEnum status)
        {
            if (_task.IsNotCancel)
            {
                _task.Status = status;
                onTaskUpdate();
            }
        }

        /// <summary>
        /// Raises the event without changing any field. The progress paths use it after updating
        /// progress values directly.
        /// </summary>
        private void onTaskUpdate()
        {
            TaskUpdate?.Invoke(_task, EventArgs.Empty);
        }

        /// <summary>
        /// Base64-decodes the string, reads it as UTF-8 XML, and takes the children of the
        /// document's second top-level node, which is the root element when an XML declaration
        /// comes first. Bucket, Key and UploadId fill CloudBucket, CloudKey and CloudToken. An
        /// empty string or a parse error leaves those fields as they were.
        /// </summary>
        private void getAmazonCloudInfo(string strInfo)
        {
            if (strInfo.IsNotEmpty())
            {
                try
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(System.Text.Encoding.UTF8.GetString(strInfo.FromBase64String()));
                    foreach (System.Xml.XmlNode node in doc.ChildNodes[1].ChildNodes)
                    {
                        string nodeName = node.Name;
                        string nodeValue = node.InnerText;
                        switch (nodeName)
                        {
                            case "Bucket":
                                _task.CloudBucket = nodeValue;
                                break;
                            case "Key":
                                _task.CloudKey = nodeValue;
                                break;
                            case "UploadId":
                                _task.CloudToken = nodeValue;
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex2)
                {
                    Log.Warning(ex2, "getAmazonCloudInfo");
                }
            }
        }

        /// <summary>
        /// Builds the remote-support grant request, encrypts it with the business key, formats it
        /// into the URL and sends it as a GET with the session token. The reply is decrypted with
        /// the same key. It returns an empty string when the task is no longer Start, when the
        /// reply is empty or failed, or when anything throws.
        /// </summary>
        private string getRSCloudConfig(TaskInfo task)
        {
            string result = "";
            try
            {
                AirDevice device = task.Device;
                string urlFormat = AirRSUrls.UrlGetSOSUploadAuth;

                string account_id = Socket.Invalid() ? "0" : Socket.User?.AccountId;
                string device_id = Socket.Invalid() ? "0" : Socket.DeviceID;

                string utype = device.DeviceID;
                string utransfer = device.DeviceType == AirDeviceType.Android ? "100" : "400";
                AirTransferFrom transferFrom = task.Device.TransferFrom;

                JObject json = new JObject();
                Log.Information("TaskAction->start using cloud:{0}/{1}", task.FilePath, device == null ? "mail" : device.Info);

                // The extension is lowercased with its dot removed, so "Report.PDF" gives "pdf". A
                // file without an extension sends "garrovik" as its filetype.
                string ext = (Path.GetExtension(task.FileName)).ToLower().TrimStart('.');

				json.Add(new JProperty("device_id", device_id));
				json.Add(new JProperty("account_id", account_id));
				json.Add(new JProperty("device_type", AirRSUrls.TokenInfo.Device_Type));
                json.Add(new JProperty("multiple_part", task.IsBlock));
                json.Add(new JProperty("country", Socket.Invalid() ? "en" : Socket.User?.Country));
                json.Add(new JProperty("from", account_id));
                json.Add(new JProperty("to", utype));
                json.Add(new JProperty("from_type", "200"));
                json.Add(new JProperty("to_type", utransfer));
                json.Add(new JProperty("device_model", Socket.Invalid() ? "" : Socket.User?.NickName));
                json.Add(new JProperty("transfer_type", (int)transferFrom));
                // The file hash is computed only once and cached in CloudHash, so retrying a task
                // does not hash the file again.
                if(task.CloudHash.IsEmpty()){
					task.CloudHash = FileHelper.GetFileHash(task.FilePath);
                }


				JArray arr = new JArray();
				JObject jsonFile = new JObject();
                jsonFile.Add(new JProperty("filetype", ext.IsEmpty() ? "garrovik" : ext));
				// The file name goes out encrypted with the business key, and the whole request
				// body is encrypted again below.
				jsonFile.Add(new JProperty("filename", AirHelper.GetEncryptString(task.FileName, AirCommon.Get_Business_Key)));
				jsonFile.Add(new JProperty("hash", task.CloudHash));
                jsonFile.Add(new JProperty("size", task.FileSize));
                arr.Add(jsonFile);
                json.Add(new JProperty("file_list", arr));

                string bodyData = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);
                string url = string.Format(urlFormat, bodyData);

                Log.Information("TaskAction->start get upload auth: {0}", url);
                result = string.Empty;

                // A Cancel or Stop before this point skips the request and returns an empty
                // string, which the caller treats as a failed parse.
                if (task.Status == TaskStatusEnum.Start)
                {
                    DateTime dtAuth = DateTime.Now;
                    var executeResult = WebHelper.ShareInstance.GetString(url, Socket.SessionToken, 60, AirRSUrls.TokenInfo.Mode_Type);
                    if (executeResult.NoError)
                    {
                        string retValue = executeResult.ToString();
                        DateTime dtEnd = DateTime.Now;
                        // AuthCostTime records how long the grant request took, in milliseconds,
                        // on successful replies.
                        task.AuthCostTime = (int)(dtEnd - dtAuth).TotalMilliseconds;
                        Log.Information("TaskAction->Upload auth ret: {0}", retValue);

                        if (string.IsNullOrEmpty(retValue))
                        {
                            return string.Empty;
                        }

                        result = AirHelper.GetDecryptString(retValue, AirCommon.Get_Business_Key);
                        Log.Information("TaskAction->Upload auth received, length: {0}", result?.Length ?? 0);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getCloudConfig");
            }
            return result;
        }
        /// <summary>
        /// General grant request. Email targets use "-1" for the target IDs and the Email transfer
        /// type. Log files use the feedback URL and their own fields. iOS and Friend targets add
        /// push fields. The body is encrypted, the grant is fetched only while the task is Start,
        /// and the reply is decrypted.
        /// </summary>
        private string getCloudConfig(TaskInfo task)
        {
            string result = "";
            try
            {
                AirDevice device = task.Device;
                bool isMailDevice = device.DeviceID.Compare("fc.email");


                string account_id = Socket.Invalid() ? "0" : Socket.User?.AccountId;

                string utype = isMailDevice ? "-1" : device.DeviceID;
                // Email gives "-1", a Friend origin gives "000", Android gives "100", and every
                // other device type gives "400".
                string utransfer = isMailDevice ? "-1" : device.TransferFrom == AirTransferFrom.Friend ? "000" : device.DeviceType == AirDeviceType.Android ? "100" : "400";
                AirTransferFrom transferFrom = isMailDevice ? AirTransferFrom.Email : task.Device.TransferFrom;

                string urlFormat = task.TransferFrom == AirTransferFrom.LogFile ? AirSetting.UrlFeedbackAuth : AirSetting.UrlGetUploadAuth;

                JObject json = new JObject();
                Log.Information("TaskAction->start using cloud:{0}/{1}", task.FilePath, device == null ? "mail" : device.Info);

                string ext = (Path.GetExtension(task.FileName)).ToLower().TrimStart('.');

                json.Add(new JProperty("account_id", account_id));
                json.Add(new JProperty("device_type", AirHelper.Biz_Device_Type));
                json.Add(new JProperty("multiple_part", task.IsBlock));
                // Log file uploads send only name, a fresh GUID key, the feedback ID and the
                // filetype. The fields for a target device are left out.
                if (task.TransferFrom == AirTransferFrom.LogFile)
                {
                    json.Add(new JProperty("filename", task.FileName));
                    json.Add(new JProperty("key", Common.NewGuid()));
                    json.Add(new JProperty("feedback_id", task.FeedbackId));
                    json.Add(new JProperty("filetype", ext.IsEmpty() ? "garrovik" : ext));
                }
                else
                {
                    json.Add(new JProperty("country", Socket.Invalid() ? "en" : Socket.User?.Country));
                    json.Add(new JProperty("from", account_id));
                    json.Add(new JProperty("to", utype));
                    json.Add(new JProperty("from_type", "200"));
                    json.Add(new JProperty("to_type", utransfer));
                    json.Add(new JProperty("device_model", Socket.Invalid() ? "" : Socket.User?.NickName));
                    json.Add(new JProperty("transfer_type", (int)transferFrom));
                    json.Add(new JProperty("filetype", ext.IsEmpty() ? "garrovik" : ext));
                    json.Add(new JProperty("filename", AirHelper.GetEncryptString(task.FileName, AirCommon.Get_Business_Key)));
                    // Unlike the remote-support request, the hash is recomputed on every call and
                    // not stored on the task.
                    json.Add(new JProperty("hash", FileHelper.GetFileHash(task.FilePath)));
                    json.Add(new JProperty("size", task.FileSize));
                }

                // iOS and Friend targets get isapn and a JSON alert message. Only iOS also sends
                // its APNs token.
                if (device.DeviceType == AirDeviceType.iOS || device.DeviceType == AirDeviceType.Friend)
                {
                    json.Add(new JProperty("isapn", 1));
                    string apnsMsg = string.Empty;
                    JsonObject apnsJson = new JsonObject();
                    apnsJson.Add("loc-key", "APNs_New_File");
                    apnsMsg = JsonParser.SaveString(apnsJson);
                    json.Add(new JProperty("apnmsg", apnsMsg));

                    if (device.DeviceType == AirDeviceType.iOS)
                    {
                        json.Add(new JProperty("apn_id", device.ApnsToken));
                    }
                }

                // This request is encrypted without the business key, and the reply below is
                // decrypted with GetDecryptString's default.
                string bodyData = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None), null);
                string url = string.Format(urlFormat, bodyData);

                Log.Information("TaskAction->start get upload auth: {0}", url);
                result = string.Empty;

                if (task.Status == TaskStatusEnum.Start)
                {
                    DateTime dtAuth = DateTime.Now;
                    var executeResult = WebHelper.ShareInstance.GetString(url, Socket.SessionToken, 60, AirSetting.TokenInfo.Mode_Type);
                    if (executeResult.NoError)
                    {
                        string retValue = executeResult.ToString();
                        DateTime dtEnd = DateTime.Now;
                        task.AuthCostTime = (int)(dtEnd - dtAuth).TotalMilliseconds;
                        Log.Information("TaskAction->Upload auth ret: {0}", retValue);
                        if (string.IsNullOrEmpty(retValue))
                        {
                            return string.Empty;
                        }

                        result = AirHelper.GetDecryptString(retValue);
                        Log.Information("TaskAction->Upload auth received, length: {0}", result?.Length ?? 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getCloudConfig");
            }
            return result;
        }

        /// <summary>
        /// Turns a remote-support grant into one multipart POST. The cloud type picks the form
        /// fields and the target URL, and the key and token are recorded on the task. The file body
        /// is then built from the collected fields. Reading the grant with GetString and GetObject
        /// means a missing field throws inside the try.
        /// </summary>
        private void getRSSingleUploadData(JsonObject dictUploadAuth, ref NSMutableData data, ref NSMutableUrlRequest request)
        {
            try
            {
                string type = dictUploadAuth.GetString("cloud");
                JsonObject dictAuthData = dictUploadAuth.GetObject("data");
                _task.CloudType = type;

                string boundary = tbCommon.RandomBoundary();
                request["Content-Type"] = "multipart/form-data; boundary=" + boundary;

                System.Collections.Specialized.NameValueCollection paramters = new System.Collections.Specialized.NameValueCollection();

                // After lowercasing, an upper-case type such as "Q" still matches its branch.
                type = type.ToLower();
                if (type.Equals("q", StringComparison.OrdinalIgnoreCase))
                {
                    string token = dictAuthData["token"].ToString();
                    string key = dictAuthData["key"].ToString();

                    paramters.Add("token", token);
                    paramters.Add("x:key", key);

                    _task.CloudKey = key;
                    _task.CloudToken = token;

                    // The "q" type always posts to the fixed AirSetting.UrlQiniu, not to a URL
                    // from the grant.
                    request.Url = NSUrl.FromString(AirSetting.UrlQiniu);
                }
                else if (type.Equals("a", StringComparison.OrdinalIgnoreCase))
                {

                    // The "a" type posts to the grant's form_action with every signed form field
                    // copied from it, and its signature is stored as CloudToken.
                    string formAct = dictAuthData["form_action"].ToString();
                    string key = dictAuthData["key"].ToString();
                    string acl = dictAuthData["acl"].ToString();
                    string crendential = dictAuthData["x_amz_credential"].ToString();
                    string algorithm = dictAuthData["x_amz_algorithm"].ToString();
                    string date = dictAuthData["x_amz_date"].ToString();
                    string policy = dictAuthData["policy"].ToString();
                    string signature = dictAuthData["x_amz_signature"].ToString();
                    string redirect = dictAuthData["success_action_redirect"].ToString();

                    paramters.Add("key", key);
                    paramters.Add("acl", acl);
                    paramters.Add("X-Amz-Credential", crendential);
                    paramters.Add("X-Amz-Algorithm", algorithm);
                    paramters.Add("X-Amz-Date", date);
                    paramters.Add("Policy", policy);
                    paramters.Add("X-Amz-Signature", signature);
                    paramters.Add("success_action_redirect", redirect);

                    _task.CloudKey = key;
                    _task.CloudToken = signature;

                    request.Url = NSUrl.FromString(formAct);
                }
                else if (type.Equals("t", StringComparison.OrdinalIgnoreCase))
                {
                    string token = dictAuthData["token"].ToString();
                    string formAct = dictAuthData["form_action"].ToString();

                    paramters.Add("token", token);

                    // For the "t" type the form_action URL itself is stored as CloudKey.
                    _task.CloudKey = formAct;
                    _task.CloudToken = token;

                    request.Url = NSUrl.FromString(formAct);
                }

                // If anything above throws, data is set to null. A null result makes the caller
                // fail the task.
                data = WebHelper.ShareInstance.GetPostDataFromFile(_task.FilePath, paramters, boundary);

            }
            catch (Exception ex)
            {
                data = null;
                Log.Warning(ex, "getSingleUploadData");
            }
        }

        /// <summary>
        /// Same form building as getRSSingleUploadData, but it reads the grant with indexers. A
        /// null grant or a missing field throws, which sets data to null so that the caller fails
        /// the task.
        /// </summary>
        private void getSingleUploadData(JsonObject dictUploadAuth, ref NSMutableData data, ref NSMutableUrlRequest request)
        {
            try
            {
                JsonObject dictAuthData = dictUploadAuth["data"] as JsonObject;

                string type = dictUploadAuth["cloud"].ToString();
                _task.CloudType = type;

                string boundary = tbCommon.RandomBoundary();
                request["Content-Type"] = "multipart/form-data; boundary=" + boundary;

                System.Collections.Specialized.NameValueCollection paramters = new System.Collections.Specialized.NameValueCollection();

                type = type.ToLower();
                if (type.Equals("q", StringComparison.OrdinalIgnoreCase))
                {
                    string token = dictAuthData["token"].ToString();
                    string key = dictAuthData["key"].ToString();

                    paramters.Add("token", token);
                    paramters.Add("x:key", key);

                    _task.CloudKey = key;
                    _task.CloudToken = token;

                    request.Url = NSUrl.FromString(AirSetting.UrlQiniu);
                }
                else if (type.Equals("a", StringComparison.OrdinalIgnoreCase))
                {

                    string formAct = dictAuthData["form_action"].ToString();
                    string key = dictAuthData["key"].ToString();
                    string acl = dictAuthData["acl"].ToString();
                    string crendential = dictAuthData["x_amz_credential"].ToString();
                    string algorithm = dictAuthData["x_amz_algorithm"].ToString();
                    string date = dictAuthData["x_amz_date"].ToString();
                    string policy = dictAuthData["policy"].ToString();
                    string signature = dictAuthData["x_amz_signature"].ToString();
                    string redirect = dictAuthData["success_action_redirect"].ToString();

                    paramters.Add("key", key);
                    paramters.Add("acl", acl);
                    paramters.Add("X-Amz-Credential", crendential);
                    paramters.Add("X-Amz-Algorithm", algorithm);
                    paramters.Add("X-Amz-Date", date);
                    paramters.Add("Policy", policy);
                    paramters.Add("X-Amz-Signature", signature);
                    paramters.Add("success_action_redirect", redirect);

                    _task.CloudKey = key;
                    _task.CloudToken = signature;

                    request.Url = NSUrl.FromString(formAct);
                }
                else if (type.Equals("t", StringComparison.OrdinalIgnoreCase))
                {
                    string token = dictAuthData["token"].ToString();
                    string formAct = dictAuthData["form_action"].ToString();

                    paramters.Add("token", token);

                    _task.CloudKey = formAct;
                    _task.CloudToken = token;

                    request.Url = NSUrl.FromString(formAct);
                }

                data = WebHelper.ShareInstance.GetPostDataFromFile(_task.FilePath, paramters, boundary);

            }
            catch (Exception ex)
            {
                // A null body tells startCloudTask to set Failed and report it, and no connection
                // is opened.
                data = null;
                Log.Warning(ex, "getSingleUploadData");
            }
        }
    }
}
