/*
 * A lazily created singleton queues TaskInfo records and posts a statistics report for each to the
 * download or upload stat URL. Add enqueues under _locker, skipping items already queued, and
 * starts one worker thread registered with ThreadManager under a fixed key if none is alive. The
 * Commit worker drains the queue, builds and encrypts a JSON body, and posts it up to three times
 * until the decrypted reply passes IsStatSuccess, then marks the record committed in
 * AirFileTransferDB. Stop sets a flag checked before each item; Disopse also empties the queue and
 * drops the singleton so the next ShareInstance builds a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public class TaskCommit
    {
        /// <summary>
        /// _socket is set in the constructor and read by Commit for the account id and country.
        /// </summary>
        private volatile static TaskCommit _instance = null;
        private volatile static AirSocket _socket = null;

        private static readonly object _locker = new object();

        private Queue<TaskInfo> _queue;
        private bool _cancelCommit;
        /// <summary>
        /// ThreadManager tracks the worker thread under this key, which Start checks so that only
        /// one Commit worker runs at a time.
        /// </summary>
        private const string _cntThreadKey = "TaskCommint.Start.Commit";

        private TaskCommit()
        {
            _socket = AirSocket.ShareInstance;
            _queue = new Queue<TaskInfo>();
        }

        public static TaskCommit Shares => ShareInstance;
        /// <summary>
        /// Every get takes _locker, the same lock that guards the queue.
        /// </summary>
        public static TaskCommit ShareInstance
        {
            get 
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new TaskCommit();
                    }
                }

                return _instance;
            }
        }

        public void Add(TaskInfo item)
        {
            try
            {
                lock (_locker)
                {
                    // Items already in the queue by Contains are ignored and do not trigger Start.
                    if (!_queue.Contains(item))
                    {
                        _queue.Enqueue(item);
                        Start();
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "TaskManager.TaskCommit.Add");
            }
        }

        public void AddRange(List<TaskInfo> items)
        {
            foreach(var item in items)
            {
                Add(item);
            }
        }

        private void Start()
        {
            // A running worker picks up new items itself, because it loops while the queue is
            // non-empty.
            if (ThreadManager.ShareInstance.IsAlive(_cntThreadKey))
            {
                return;
            }

            // Clears any earlier Stop so the new worker actually processes the queue.
            this._cancelCommit = false;
            ThreadManager.ShareInstance.Add(_cntThreadKey, false, new System.Threading.ThreadStart(Commit), null, null);
        }

        public void Disopse()
        {
            // The flag is set before taking the lock, so a running worker stops at its next item
            // check.
            _cancelCommit = true;

            lock (_locker)
            {
                if (_queue != null)
                {
                    _queue.Clear();
                    _queue = null;
                }
            }

            _instance = null;
        }

        public void Stop()
        {
            _cancelCommit = true;
        }

        private void Commit()
        {
            // Reports use "0" as the account when _socket.Invalid() is true.
            string accountId = _socket.Invalid() ? "0" : _socket.User?.AccountId;

            // The worker exits once the queue is empty; a later Add starts a new one through
            // Start.
            while (_queue.Count > 0)
            {
                if (_cancelCommit)
                {
                    break;
                }

                try
                {
                    TaskInfo task;
                    lock (_locker)
                    {
                        _queue.TryDequeue(out task);
                    }

                    if (task == null)
                    {
                        continue;
                    }

                    // Downloads still waiting are dequeued and dropped without a report.
                    if (task.Status == TaskStatusEnum.Wait && task.IsDownload)
                    {
                        continue;
                    }

                    Log.Information("TaskCommit.Commit->{0}", task.ToString());

                    // Milliseconds between creation and completion, e.g. created at 1000 ms and
                    // completed at 4500 ms gives 3500.
                    long costTime = DateTimeHelper.ToUnixMilliseconds(task.CompletedTime) - DateTimeHelper.ToUnixMilliseconds(task.CreateTime);
                    int status = 0;

                    // Completed maps to 1, Cancel to 2, LengthLimit to 4, SocketFailed to 5, and
                    // any other status to 0; a cloud upload with no token is then forced to 3.
                    if (task.Status == TaskStatusEnum.Completed)
                    {
                        status = 1;
                    }
                    else if(task.Status == TaskStatusEnum.Cancel)
                    {
                        status = 2;
                    }
                    else if(task.Status == TaskStatusEnum.LengthLimit)
                    {
                        status = 4;
                    }
                    else if(task.Status == TaskStatusEnum.SocketFailed)
                    {
                        status = 5;
                    }

                    if(task.IsCloud && task.IsUpload && string.IsNullOrEmpty(task.CloudToken))
                    {
                        status = 3;
                    }

                    var key = task.IsCloud ? task.CloudKey : string.Empty;
                    var statUrl = string.Empty;

                    var json = new JObject();
                    json.Add("account_id", JToken.FromObject(accountId));
                    json.Add("key", JToken.FromObject(key));
                    json.Add("filename", JToken.FromObject(task.FileName));
                    json.Add("filetype", JToken.FromObject(Path.GetExtension(task.FileName).ToLower().TrimStart('.')));

                    // For a download, this PC's account is "to" and the device is "from"; an
                    // upload reverses them and adds block, error and path fields. task.Device is
                    // read either way, and an exception here is logged and the item skipped.
                    if(task.IsDownload)
                    {
                        json.Add("to", JToken.FromObject(accountId));
                        json.Add("to_type", JToken.FromObject(((int)(AirDeviceType.Pc)).ToString()));
                        json.Add("from", JToken.FromObject(task.Device.DeviceID));
                        json.Add("from_type", JToken.FromObject(((int)(task.Device.DeviceType)).ToString()));
                        json.Add("downloaded_size", JToken.FromObject(task.CompletedSize));
                        json.Add("download_time", JToken.FromObject(DateTimeHelper.ToUnixSeconds(task.CreateTime)));

                        statUrl = AirSetting.UrlDownloadStat;
                    }
                    else
                    {
                        json.Add("to", JToken.FromObject(task.Device.DeviceID));
                        json.Add("to_type", JToken.FromObject(((int)(task.Device.DeviceType)).ToString()));
                        json.Add("from", JToken.FromObject(accountId));
                        json.Add("from_type", JToken.FromObject(((int)(AirDeviceType.Pc)).ToString()));
                        json.Add("uploaded_size", JToken.FromObject(task.CompletedSize));
                        json.Add("upload_time", JToken.FromObject(DateTimeHelper.ToUnixSeconds(task.CreateTime)));
                        json.Add("is_block", JToken.FromObject(task.IsBlock ? "1" : "0"));
                        json.Add("error_info", JToken.FromObject(task.Error));
                        json.Add("path", Path.GetDirectoryName(task.FilePath));

                        statUrl = AirSetting.UrlUploadStat;
                    }

                    json.Add("filesize", JToken.FromObject(task.FileSize));
                    json.Add("uptoken", JToken.FromObject(task.CloudToken));
                    json.Add("status", JToken.FromObject(status));
                    json.Add("cost_time", JToken.FromObject(costTime));
                    json.Add("cloud_type", JToken.FromObject(task.CloudType));
                    json.Add("conn_time", JToken.FromObject(task.AuthCostTime));
                    json.Add("app_ver", JToken.FromObject(Common.GetSoftVersion(true)));
                    json.Add("transfer_type", JToken.FromObject((int)task.TransferFrom));
                    json.Add("country", _socket.User?.Country);

                    // The compact JSON text is encrypted before posting, and replies are decrypted
                    // before the success check.
                    string sData = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None), null);

                    const int reTryCount = 3;
                    string url = statUrl;

                    // Up to three attempts with a timeout argument of 20, stopping at the first
                    // reply that passes IsStatSuccess. A reply that arrives but fails the check is
                    // also retried. After three failures the record is not marked committed and is
                    // not requeued.
                    for (int i = 0; i < reTryCount; i++)
                    {
                        ExecuteResult cr = WebHelper.ShareInstance.PostDataForTextHtml(url, sData, 20, false);

                        if (cr.NoError)
                        {
                            if (JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(cr.ToString())))
                            {
                                AirFileTransferDB.ShareInstance.UpdateFileTransferCommit(task.Identify);
                                break;
                            }
                        }
                        else
                        {
                            Log.Information("TaskCommit.Commit -> Code={0},Message={1}", cr.ReturnCode, cr.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "TaskManager.TaskCommit.Commit.ex");
                }
            }
        }
    }
}
