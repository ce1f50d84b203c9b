/*
 * Handles one accepted TCP connection that pushes transfers to this machine. Each message is a
 * 4-byte big-endian header length and a UTF-8 JSON header; a non-directory file message is
 * followed by its raw body. Every header gets a 4-byte big-endian reply code, and every file body
 * gets another. Start loops over messages, but text, event, batch, File and FolderEnd messages end
 * the loop, so only FolderStart and FolderTransfer keep the connection reading. File data is
 * matched to or registered as a receive task in TransferManager, written to a temporary file and
 * moved into place. Progress and status go out through TaskUpdate, and the connection is closed
 * when Start returns.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;

using Foundation;

namespace GarroVik
{
    public class TaskSocket
    {
        /// <summary>
        /// Gives the user's device list and the text, batch and event callbacks; device lookup
        /// reads it before the null check that ends the loop, so it needs to be set before Start.
        /// </summary>
        public AirSocket Socket { get; set; }


        private Socket _client;

        /// <summary>
        /// Set once per Start; the speed of every file on the connection is averaged from this
        /// moment.
        /// </summary>
        private DateTime _startTime;


        public System.Net.Sockets.Socket ClientSocket
        {
            get
            {
                return _client;
            }
        }

        /// <summary>
        /// Starts as an empty delegate, so raising it needs no subscriber; it is a public field, so
        /// callers may replace it entirely.
        /// </summary>
        public TaskActionDelegate TaskUpdate = delegate { };


        public TaskSocket(Socket client)
        {
            _client = client;
        }


        /// <summary>
        /// Blocks the calling thread until the connection's exchange ends; currTaskInfo survives
        /// the loop so the final check can fail an interrupted transfer.
        /// </summary>
        public void Start()
        {
            TaskInfo currTaskInfo = null;

            try
            {
                bool backToLoop = true;

                _startTime = DateTime.Now;

                // Starting at -1 makes the first chunk report immediately (any time ≥ 0 is at
                // least 1 more). It is shared by all files on the connection.
                double lastTime = -1;

                while (backToLoop)
                {
                    byte[] headerlen = new byte[4];
                    // A single Receive with an unchecked count; on a closed connection the bytes
                    // stay zero, the length reads as 0 and the loop ends.
                    _client.Receive(headerlen, 0, 4, SocketFlags.None);

                    // Turns network big-endian order into the little-endian order BitConverter
                    // reads here, e.g. bytes 00 00 01 2C become 300.
                    Array.Reverse(headerlen);
                    int headerlength = BitConverter.ToInt32(headerlen, 0);

                    if (headerlength <= 0)
                    {
                        Log.Information("TaskSocket.Start -> Empty Request!");
                        break;
                    }

                    int headerRead = 0;
                    int headerCurrentLength = 0;

                    byte[] headerBytes = new byte[headerlength];
                    // Keeps reading until the whole header has arrived, because one Receive may
                    // return fewer bytes; a return of 0 or less means the peer closed.
                    while (headerCurrentLength < headerlength)
                    {
                        Log.Information("TaskSocket->socket reader == intHeaderCurrentLength : {0}, intHeaderLength : {1}", headerCurrentLength, headerlength - headerCurrentLength);
                        headerRead = _client.Receive(headerBytes, headerCurrentLength, headerlength - headerCurrentLength, SocketFlags.None);
                        Log.Information("TaskSocket->socket reader == intHeaderReadLength : {0}", headerRead);
                        if (headerRead <= 0)
                        {
                            break;
                        }
                        headerCurrentLength = headerCurrentLength + headerRead;
                    }

                    if (headerCurrentLength < headerlength)
                    {
                        Log.Information("TaskSocket->Empty Header!");
                        break;
                    }
                    var header = Encoding.UTF8.GetString(headerBytes, 0, headerlength);

                    Log.Information("TaskSocket->" + header);


                    var jsonHeader = JsonParser.ParseJson(header) as JsonObject;

                    if (jsonHeader == null)
                    {
                        Log.Information("TaskSocket->Header format error");
                        break;
                    }


                    var task = TaskSocketHeader.Convert(jsonHeader);

                    if (!task.IsValid)
                    {
                        Log.Information("TaskSocket->Header broken");
                        break;
                    }


                    // Device-originated transfers are identified by DeviceId, falling back to
                    // ChannelId when DeviceId is empty.
                    bool isMobileToMac = task.TransferFrom == AirTransferFrom.Device;

                    string sourceID = task.DeviceId.IsEmpty() ? task.ChannelId : task.DeviceId;

                    AirDevice device = null;

                    var replyType = TaskReplyType.Success;


                    // Only device-originated transfers require a known device; for any other
                    // source, device stays null.
                    if (isMobileToMac)
                    {
                        if (Socket.User.ExistsDevice(sourceID))
                        {
                            device = Socket.User?.GetDevice(sourceID);
                        }
                        else
                        {
                            Log.Information("TaskSocket->it's a transfer task, but device is unknow, deviceid, {0}", sourceID);
                            replyType = TaskReplyType.DeviceNotExists;
                        }
                    }


                    if (replyType == TaskReplyType.Success)
                    {
                        // Text and Event are always accepted. File kinds are Cancelled if the
                        // phone has already removed that Bid. A batch asking for verification
                        // waits for the user unless the device is set to NearbyAlways. An accepted
                        // batch is Cancelled if TransferManager no longer knows it. Unknown types
                        // fail.
                        switch (task.TaskType)
                        {
                            case TaskType.Text:
                            case TaskType.Event:
                                break;
                            case TaskType.File:
                            case TaskType.FolderStart:
                            case TaskType.FolderTransfer:
                            case TaskType.FolderEnd:
                                //check cancel from phone
                                if (TransferManager.ShareInstance.CheckRemoveRecv(task.Bid.ToString()))
                                {
                                    replyType = TaskReplyType.Cancelled;
                                }
                                break;
                            case TaskType.Batch:
                                if (task.VerifyStatus == TaskVerifyType.RequestVerify) //request verify
                                {
                                    replyType = TaskReplyType.Verifying;
                                    if (device?.NearbyAlways == true)
                                    {
                                        replyType = TaskReplyType.Allows;
                                    }
                                }
                                else if (task.VerifyStatus == TaskVerifyType.Allows)
                                {
                                    if (!TransferManager.ShareInstance.CheckBatchTask(task.Bid.ToString()))
                                    {
                                        replyType = TaskReplyType.Cancelled;
                                    }
                                }
                                break;
                            default:
                                replyType = TaskReplyType.Fail;
                                Log.Information("TaskSocket->socket header err");
                                break;
                        }
                    }


                    // The reply goes out before any file body is read, as a big-endian int like
                    // the length prefix.
                    byte[] replyBytes = BitConverter.GetBytes((int)replyType);
                    Array.Reverse(replyBytes);
                    _client.Send(replyBytes);

                    // Cancelled, Fail and DeviceNotExists end the connection after the reply;
                    // Success, Verifying and Allows go on.
                    if (replyType == TaskReplyType.Cancelled || replyType == TaskReplyType.Fail || replyType == TaskReplyType.DeviceNotExists)
                    {
                        break;
                    }

                    if (Socket == null)
                    {
                        break;
                    }


                    if (task.TaskType == TaskType.Text)
                    {
                        // A text message is delivered at once as Completed and is never registered
                        // as a receive task.
                        currTaskInfo = new TaskInfo()
                        {
                            Identify = task.Bid.ToString(),
                            AllowsRetry = false,
                            IsDownload = true,
                            IsFromMainForm = true,
                            Device = device,
                            Type = TaskTypeEnum.Text,
                            Body = task.Msg,
                            Status = TaskStatusEnum.Completed,
                            TransferFrom = device == null ? AirTransferFrom.Unknow : device.TransferFrom
                        };
                        Socket.OnTextCallBack(currTaskInfo);
                        break;
                    }

                    else if(task.TaskType == TaskType.Batch)
                    {
                        if (task.BatchTask != null)
                        {
                            task.BatchTask.Device = device;
                            task.BatchTask.Socket = Socket;

                            for (int i = 0; i < task.BatchTask.Items.Count; i++)
                            {
                                task.BatchTask.Items[i].Device = device;
                            }
                        }

                        // Verifying hands the batch to the UI for a decision, and Allows accepts
                        // it directly. Otherwise the message carries the sender's verification
                        // result, which starts or refuses the batch already known by its Bid.
                        if (replyType == TaskReplyType.Verifying) //request verify
                        {
                            Socket.OnCallBack(AirMsgType.SocketBatchTask, task.BatchTask);
                        }
                        else if(replyType == TaskReplyType.Allows)
                        {
                            Socket.OnCallBack(AirMsgType.SocketBatchAllows, task.BatchTask);
                            TransferManager.ShareInstance.Add(task.BatchTask);
                            TransferManager.ShareInstance.RefreshBatchTaskUI(task.BatchTask);
                        }
                        else
                        {
                            if (task.VerifyStatus == TaskVerifyType.Allows)
                            {
                                TransferManager.ShareInstance.StartBatchTask(task.Bid.ToString());
                            }
                            else if(task.VerifyStatus == TaskVerifyType.Refuse)
                            {
                                TransferManager.ShareInstance.RefuseBatchTask(task.Bid.ToString());
                            }
                        }
                        break;
                    }

                    else if (task.TaskType == TaskType.File || task.TaskType == TaskType.FolderStart || task.TaskType == TaskType.FolderTransfer || task.TaskType == TaskType.FolderEnd)
                    {
                        string key = task.Bid.ToString();
                        // Batch items are looked up first; a NearbyRetry clears the existing item
                        // so the retry starts from scratch.
                        if (task.BatchId != 0)
                        {
                            currTaskInfo = TransferManager.ShareInstance.GetTaskFromBatch(task.BatchId.ToString(), key);

                            if (currTaskInfo != null && task.VerifyStatus == TaskVerifyType.NearbyRetry)
                            {
                                currTaskInfo.Clear();
                            }
                        }

                        // Standalone transfers are found by Bid, and a new receive task is
                        // registered only if neither lookup finds one.
                        if (currTaskInfo == null)
                        {
                            currTaskInfo = TransferManager.ShareInstance.GetReceiveTask(key);
                        }

                        if(currTaskInfo == null)
                        {
                            currTaskInfo = new TaskInfo()
                            {
                                Identify = key,
                                AllowsRetry = false,
                                IsDownload = true,
                                IsFromMainForm = true,
                                Device = device
                            };
                            // Only Nearby and Friend are kept as sources; any other device source,
                            // or no device, becomes Unknow.
                            currTaskInfo.TransferFrom = device == null ? AirTransferFrom.Unknow : device.TransferFrom == AirTransferFrom.Nearby ? AirTransferFrom.Nearby : device.TransferFrom == AirTransferFrom.Friend ? AirTransferFrom.Friend : AirTransferFrom.Unknow;
                            TransferManager.ShareInstance.AddReceiveTask(currTaskInfo);
                        }


                        var receivedFilePath = AirConfig.ShareInstance.ReceivedFilePath;


                        string filePath = task.FileName;
                        // File and FolderStart set up the task: the target is FileName under the
                        // received-files folder, checked to stay inside it and passed through
                        // FileHelper.GetFileName. Progress is reset, and FileSize uses TotalLength
                        // (the whole folder) when it is non-zero, else this file's length.
                        if (task.TaskType == TaskType.File || task.TaskType == TaskType.FolderStart)
                        {
                            filePath = FileHelper.GetFileName(EnsureInsideFolder(receivedFilePath, Path.Combine(receivedFilePath, task.FileName)));

                            currTaskInfo.FileName = Path.GetFileName(filePath);

                            currTaskInfo.FilePath = filePath;
                            currTaskInfo.Status = TaskStatusEnum.Start;
                            currTaskInfo.FileSize = task.TotalLength == 0 ? task.FileLength : task.TotalLength;
                            currTaskInfo.ProgressSize = 0;
                            currTaskInfo.ProgressValue = 0;
                            currTaskInfo.Speed = "";
                            if (task.TaskType != TaskType.File)
                            {
                                currTaskInfo.Type = TaskTypeEnum.Directory;
                                currTaskInfo.IsDirectory = true;
                            }


                            // The transfer is recorded in the database before any body bytes are
                            // read.
                            AirFileTransferDB.ShareInstance.InsertFileTransfer(currTaskInfo, true);

                            // When the sender has already cancelled, the task is reported as
                            // CancelledByOther and no body is read.
                            if (task.VerifyStatus == TaskVerifyType.Cancelled)
                            {
                                OnTaskUpdate(currTaskInfo, TaskStatusEnum.CancelledByOther);
                                break;
                            }

                            OnTaskUpdate(currTaskInfo);
                        }
                        else if (task.TaskType == TaskType.FolderTransfer)
                        {
                            // A FolderTransfer entry's name from its first '/' onward is appended
                            // to the folder's path, e.g. "/R/Photos" + "Photos/a/b.jpg" gives
                            // "/R/Photos/a/b.jpg". This check sits outside the inner try, so a
                            // rejected path goes to the outer catch.
                            filePath = EnsureInsideFolder(currTaskInfo.FilePath, currTaskInfo.FilePath + task.FileName.Substring(task.FileName.IndexOf('/')));
                        }

                        try
                        {
                            if (task.IsDir)
                            {
                                Folder.CreateFolder(filePath);
                            }
                            else
                            {
                                // The body is written to a GUID-named temporary file in the target
                                // folder, so filePath is only replaced after the length has been
                                // verified.
                                var tempFile = Path.Combine (Path.GetDirectoryName(filePath), Common.NewGuid());
                                long currentLength = 0;

                                // A zero-length file is created empty without reading from the
                                // socket.
                                if (task.FileLength == 0) {
                                    File.Create (tempFile).Close ();
                                } else {
                                    byte[] dataBuffer = new byte[1024 * 300];
                                    using (FileStream fs = new FileStream (tempFile, FileMode.Create)) {

                                        do {
                                            int intRead = _client.Receive (dataBuffer, 0, dataBuffer.Length, SocketFlags.None);

                                            if (intRead == 0) {
                                                break; //socket closed
                                            }

                                            // A cancel or delete from elsewhere stops reading
                                            // mid-file; the partial temporary file is removed
                                            // below.
                                            if (currTaskInfo.Status == TaskStatusEnum.Cancel)
                                            {
                                                break;
                                            }
                                            else if (currTaskInfo.Status == TaskStatusEnum.Deleted)
                                            {
                                                break;
                                            }

                                            fs.Write (dataBuffer, 0, intRead);

                                            currentLength = currentLength + intRead;
                                            // currentLength counts only this file, while
                                            // ProgressSize keeps adding across every file of a
                                            // folder sharing the same TaskInfo.
                                            currTaskInfo.ProgressSize += intRead;

                                            var time = DateTimeHelper.GetCostSeconds (_startTime);

                                            // Reports at most once per second, e.g. 3000000 of
                                            // 10000000 bytes at 2.5 s gives 30% and 1200000
                                            // bytes/s.
                                            if (time - lastTime >= 1) {
                                                lastTime = time;
                                                double speed = (currTaskInfo.ProgressSize) / time;

                                                currTaskInfo.ProgressValue = (int)(currTaskInfo.ProgressSize * 100 / currTaskInfo.FileSize);
                                                currTaskInfo.Speed = FileHelper.FormatFileSizeForSpeed((long)speed) + "/s";

                                                OnTaskUpdate(currTaskInfo);
                                            }
                                        } while (currentLength < task.FileLength);
                                    }
                                }

                                // A cancelled or deleted transfer discards the temporary file and
                                // clears FilePath, then ends without a per-file reply.
                                if(currTaskInfo.Status == TaskStatusEnum.Cancel || currTaskInfo.Status == TaskStatusEnum.Deleted)
                                {
                                    currTaskInfo.FilePath = string.Empty;
                                    tempFile.DeleteFile ();

                                    break;
                                }


                                // The file is accepted when every announced byte arrived or the
                                // sender asked to skip verification; the verdict is sent back as
                                // another 4-byte reply.
                                var replyBool = task.IgnoreVerification || currentLength == task.FileLength;

                                replyType = replyBool ? TaskReplyType.Success : TaskReplyType.Fail;
                                Log.Information("TaskSocket->socket file response: {0}", replyType);

                                var replyByte = BitConverter.GetBytes((int)replyType);
                                Array.Reverse(replyByte);
                                _client.Send(replyByte);
                                // Any existing file at the target is removed so File.Move can put
                                // the temporary file there.
                                if (replyBool) {
                                    filePath.DeleteFile ();
                                    File.Move (tempFile, filePath);
                                } else {
                                    currTaskInfo.FilePath = string.Empty;
                                    tempFile.DeleteFile ();

                                    OnTaskUpdate(currTaskInfo, TaskStatusEnum.Failed);

                                    break;
                                }

                            }


                            // File and FolderEnd finish the transfer: it completes when
                            // CompletedSize reaches FileSize or verification is ignored, otherwise
                            // it fails, and the connection ends either way. FolderStart and
                            // FolderTransfer go on to the next message.
                            if (task.TaskType == TaskType.File || task.TaskType == TaskType.FolderEnd)
                            {
                                if (task.IgnoreVerification || currTaskInfo.CompletedSize >= currTaskInfo.FileSize)
                                {
                                    OnTaskUpdate(currTaskInfo, TaskStatusEnum.Completed);
                                }
                                else
                                {
                                    OnTaskUpdate(currTaskInfo, TaskStatusEnum.Failed);
                                }
                                break;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any failure while creating or writing files marks the task Failed
                            // and ends the connection.
                            OnTaskUpdate(currTaskInfo, TaskStatusEnum.Failed);
                            Log.Warning(ex, "TaskSocket.Start.Recv");

                            break;
                        }
                    }

                    else if (task.TaskType == TaskType.Event)
                    {
                        // The event's deviceid is forced to the connection's sourceID, and the
                        // event is wrapped as {"msg": event} for RecvEvent. An event string that
                        // does not parse is dropped.
                        var jsonEvent = JsonParser.ParseString(task.EventString);
                        if (jsonEvent != null)
                        { 
                            if (jsonEvent.ContainsKey("deviceid"))
                            {
                                if (!jsonEvent.GetString("deviceid").Compare(sourceID))
                                {
                                    jsonEvent.Remove("deviceid");
                                    jsonEvent.Add("deviceid", sourceID);
                                }
                            }
                            else
                            {
                                jsonEvent.Add("deviceid", sourceID);
                            }

                            var result = new JsonObject();
                            result.Add("msg", jsonEvent);


                            Socket.RecvEvent(result);
                        }
                        break;
                    }

                    else
                    {
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TaskSocket.Start");

            }


            // Runs however the loop ended, including through the outer catch, and applies only to
            // tasks still in Start or Wait with a known size.
            if (currTaskInfo != null)
            {
                if (currTaskInfo.Status == TaskStatusEnum.Start || currTaskInfo.Status == TaskStatusEnum.Wait)
                {
                    if (currTaskInfo.FileSize > 0 && currTaskInfo.CompletedSize < currTaskInfo.FileSize)
                    {
                        //异常停止
                        OnTaskUpdate(currTaskInfo, TaskStatusEnum.Failed);
                    }
                }
            }


            closeClient();
        }


        /// <summary>
        /// Resolves both paths to full form and requires the path to start with the base folder
        /// plus one separator. This way "/R/Photos" does not accept "/R/Photos2/x". An empty base
        /// means the current directory. The comparison is ordinal, and the original path is
        /// returned unchanged.
        /// </summary>
        private static string EnsureInsideFolder(string baseFolder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            if (!full.StartsWith(root, StringComparison.Ordinal))
            {
                throw new InvalidDataException("Received path is outside the target folder: " + path);
            }
            return path;
        }


        private void closeClient()
        {
            if (_client != null && _client.IsAlive())
            {
                _client.Close();
            }
        }


        /// <summary>
        /// Removal from the receive list checks the status the task already has, not the new one.
        /// The new status is written and raised only when the task is neither Cancel nor Deleted.
        /// </summary>
        private void OnTaskUpdate(TaskInfo task, TaskStatusEnum status)
        {
            if (task.Status == TaskStatusEnum.Deleted)
            {
                TransferManager.ShareInstance.RemoveReceiveTask(task.Identify);
            }
            else if (task.Status == TaskStatusEnum.Completed)
            {
                TransferManager.ShareInstance.RemoveReceiveTask(task.Identify);
            }

            if (task.Status != TaskStatusEnum.Cancel && task.Status != TaskStatusEnum.Deleted)
            {
                task.Status = status;
                OnTaskUpdate(task);
            }
        }

        private void OnTaskUpdate(TaskInfo task)
        {
            if (TaskUpdate != null)
            {
                TaskUpdate(task, EventArgs.Empty);
            }
        }
    }
}
