/*
 * Queues finished transfer tasks and reports each one as an encrypted statistics record to a
 * remote endpoint from a background worker thread. Add enqueues a task under the shared lock,
 * skipping one already pending, and asks StartCommitThread to launch CommitProcess if no worker is
 * alive. The worker drains the queue and builds a JSON payload whose fields differ for downloads
 * and uploads. It posts the payload up to three times and marks the local transfer record
 * committed once the reply passes its "rc" check. Stop and Disopse raise a flag the worker checks
 * between items; Disopse also empties the queue and drops the singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    public class TaskCommit
    {
        /// <summary>
        /// Created lazily by Shares and set back to null by Disopse, so the next Shares call builds
        /// a new instance.
        /// </summary>
        private static TaskCommit instance;
        /// <summary>
        /// Assigned in the constructor; CommitProcess reads the account id and the user's country
        /// from it.
        /// </summary>
        private static AirSocket socket;
        /// <summary>
        /// One lock guards both singleton creation and every Enqueue, Dequeue and Clear on the
        /// queue.
        /// </summary>
        private static Object lockObject = new Object();
        /// <summary>
        /// Pending tasks in arrival order; Add rejects an item the queue already Contains.
        /// </summary>
        private Queue<TaskInfo> taskQueue;
        /// <summary>
        /// Set by Stop and Disopse and read by the worker once per loop pass; only
        /// StartCommitThread sets it back to false.
        /// </summary>
        private Boolean isStopped;

        /// <summary>
        /// 私有类构造函数 
        /// </summary>
        private TaskCommit()
        {
            socket = AirSocket.Shares;
            this.taskQueue = new Queue<TaskInfo>();
        }

        /// <summary>
        /// 返回当前实例
        /// </summary>
        public static TaskCommit Shares
        {
            get
            {
                // The lock covers creation, so two callers never build two instances; the
                // queue is also guarded by this lock.
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new TaskCommit();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// 添加一条
        /// </summary>
        /// <param name="item">Item.</param>
        public void Add(TaskInfo item)
        {
            try
            {
                lock (lockObject)
                {
                    // A task that is already pending is skipped, and no worker start is requested
                    // for it.
                    if (this.taskQueue.Contains(item) == false)
                    {
                        this.taskQueue.Enqueue(item);
                        // Each new item requests the worker; StartCommitThread returns at once
                        // while the named thread reports alive.
                        StartCommitThread();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the caller gets no sign that the item was not
                // queued.
                Log.Warning(ex, "[TaskCommit.Add] object add failed");
            }
        }

        /// <summary>
        /// 批量添加
        /// </summary>
        /// <param name="items">Items.</param>
        public void AddRange(List<TaskInfo> items)
        {
            // Each item goes through Add, so duplicates within the list are dropped too, and each
            // item takes the lock on its own.
            foreach (TaskInfo item in items)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// 启动提交线程
        /// </summary>
        private void StartCommitThread()
        {
            // The thread name is the key used both to ask whether a worker is alive and to
            // register a new one.
            if (ThreadManager.Shares.IsAlive("TaskCommit.skO"))
            {
                return;
            }

            // Cleared before launch so an earlier Stop does not make the new worker exit on its
            // first pass.
            this.isStopped = false;
            ThreadManager.Shares.Add("TaskCommit.skO", false, CommitProcess, null, null);
        }

        /// <summary>
        /// 释放实例
        /// </summary>
        public void Disopse()
        {
            // The flag is raised first so a running worker quits at its next check; the queue is
            // then cleared under the lock.
            this.isStopped = true;

            lock (lockObject)
            {
                if (this.taskQueue != null)
                {
                    this.taskQueue.Clear();
                    this.taskQueue = null;
                }
            }

            instance = null;
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            // Only the flag is set; queued items stay and are sent after a later Add starts a new
            // worker.
            this.isStopped = true;
        }

        /// <summary>
        /// 并发进程
        /// </summary>
        private void CommitProcess()
        {
            // Read once per worker run; "0" is sent when socket.Invalid() is true, and the same
            // value fills the local-side device field.
            string accountId = socket.Invalid() ? "0" : socket.AccountID;

            // The worker ends when the queue is empty; a later Add starts a new one.
            while (this.taskQueue.Count > 0)
            {
                if (this.isStopped)
                {
                    break;
                }
                try
                {
                    TaskInfo info;
                    lock (lockObject)
                    {
                        info = this.taskQueue.Dequeue();
                    }
                    if (info == null)
                    {
                        continue;
                    }

                    // Download tasks that never started are dropped without any report.
                    if (info.Status == TaskStatusEnum.UnStart && info.IsDownload)
                    {
                        continue;
                    }

                    Log.Information("TaskInfo 提交{TaskInfo}", info.ToString());

                    // Duration in milliseconds, e.g. created at 10:00:00.000 and completed at
                    // 10:00:02.500 gives 2500.
                    long time = DateTimeHelper.ToUnixMilliseconds(info.CompletedTime) - DateTimeHelper.ToUnixMilliseconds(info.CreateTime);
                    // Completed maps to 1, Cancel to 2, LengthLimit to 4, SocketFailed to 5, and
                    // any other status stays 0.
                    int status = 0;
                    if (info.Status == TaskStatusEnum.Completed)
                    {
                        status = 1;
                    }
                    else if (info.Status == TaskStatusEnum.Cancel)
                    {
                        status = 2;
                    }
                    else if (info.Status == TaskStatusEnum.LengthLimit)
                    {
                        status = 4;
                    }
                    else if (info.Status == TaskStatusEnum.SocketFailed)
                    {
                        status = 5;
                    }

                    // A cloud upload without a cloud token is reported as 3, whatever the status
                    // mapping above gave.
                    if (info.IsCloud && info.IsUpload && string.IsNullOrEmpty(info.CloudToken))
                    {
                        status = 3;
                    }

                    // cloud_pub is sent empty for tasks that are not cloud tasks.
                    string cloundKey = info.IsCloud ? info.CloudKey : string.Empty;
                    string url = string.Empty;
                    JObject json = new JObject();
                    json.Add("account_id", JToken.FromObject(accountId));
                    json.Add("cloud_pub", JToken.FromObject(cloundKey));
                    json.Add("file_name", JToken.FromObject(info.FileName));
                    // The extension is lowercased and stripped of its dot: "Photo.JPG" gives
                    // "jpg", and a name without an extension gives "".
                    json.Add("file_type", JToken.FromObject(Path.GetExtension(info.FileName).ToLower().TrimStart('.')));
                    // The two branches swap sides: a download puts the local account in device_id
                    // and the remote device in device_token, while an upload does the reverse; the
                    // local side is always typed as Mac.
                    if (info.IsDownload)
                    {
                        json.Add("device_id", JToken.FromObject(accountId));
                        json.Add("device_os", JToken.FromObject(((int)AirDeviceType.Mac).ToString()));
                        json.Add("device_token", JToken.FromObject(info.Device.DeviceID));
                        json.Add("device_type", JToken.FromObject(((int)info.Device.DeviceType).ToString()));
                        json.Add("file_size", JToken.FromObject(info.CompletedSize));
                        // start_time is in Unix seconds, while transmit_time is in milliseconds.
                        json.Add("start_time", JToken.FromObject(DateTimeHelper.ToUnixSeconds(info.CreateTime)));
                        url = AirSetting.UrlDownloadStat;
                    }
                    else
                    {
                        json.Add("device_id", JToken.FromObject(info.Device.DeviceID));
                        json.Add("device_os", JToken.FromObject(((int)info.Device.DeviceType).ToString()));
                        json.Add("device_token", JToken.FromObject(accountId));
                        json.Add("device_type", JToken.FromObject(((int)AirDeviceType.Mac).ToString()));
                        json.Add("file_size_upload", JToken.FromObject(info.CompletedSize));
                        json.Add("start_time", JToken.FromObject(DateTimeHelper.ToUnixSeconds(info.CreateTime)));
                        // limit carries IsBlock as the string "1" or "0".
                        json.Add("limit", JToken.FromObject(info.IsBlock ? "1" : "0"));
                        json.Add("msg", JToken.FromObject(info.Error));
                        json.Add("pathname", Path.GetDirectoryName(info.FilePath));
                        url = AirSetting.UrlUploadStat;
                    }

                    // file_size is set here for uploads only; a download has already added it.
                    if (!info.IsDownload)
                    {
                        json.Add("file_size", JToken.FromObject(info.FileSize));
                    }
                    // The fields from here on are shared by both kinds of record.
                    json.Add("token", JToken.FromObject(info.CloudToken));
                    json.Add("status", JToken.FromObject(status));
                    json.Add("transmit_time", JToken.FromObject(time));
                    json.Add("up_type", JToken.FromObject(info.CloudType));
                    json.Add("verify_cost_time", JToken.FromObject(info.AuthCostTime));
                    json.Add("version_code", JToken.FromObject(Common.GetSoftVersion(true)));
                    json.Add("transfer_from", JToken.FromObject((int)info.TransferFrom));
                    json.Add("country", socket.BizUser?.Country);

                    // The payload is serialized without indentation and encrypted once, then
                    // reused for every attempt.
                    string postValue = AirHelper.GetEncryptString(json.ToString(Formatting.None));
                    // The loop breaks only when the reply decrypts and passes the "rc" check;
                    // after three misses the task is gone from the queue and its database record
                    // is left uncommitted.
                    for (int i = 0; i < 3; i++)
                    {
                        ExecuteResult result = WebHelper.Shares.PostDataForTextHtml(url, postValue, 20);

                        if (result.NoError)
                        {
                            string value = AirHelper.GetDecryptString(result.ToString());
                            if (JSonHelper.IsStatSuccess(value, "rc"))
                            {
                                // The local record is marked committed by Identify only after a
                                // successful reply.
                                AirFileTransferDB.Shares.UpdateFileTransferCommit(info.Identify);
                                break;
                            }
                        }
                        else
                        {
                            // Only transport errors are logged; a reply that fails the "rc" check
                            // is retried without a log entry.
                            Log.Information("[Upload stat failed]result.ReturnCode:{ReturnCode}, result.Message:{Message}", result.ReturnCode, result.Message);
                        }
                    }
                }
                catch (Exception ex) {
                    // A failure affects only the current task, which is already dequeued and is
                    // not retried; the loop moves on to the next.
                    Log.Warning(ex, "[TaskCommit.VAN] ");
                }
            }
        }
    }
}
