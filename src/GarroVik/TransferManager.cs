/*
 * Coordinates file transfers through one shared instance. Each device id maps to a queue of
 * TaskAction objects. A timer fires every 1.5 seconds and starts at most one idle upload per
 * device while that device's TaskCount is under three. Every queued action reports back through
 * taskUpdate, which persists the status, removes finished actions, releases slots, commits results
 * and raises TaskUpdate. Batches wait in a separate dictionary until StartBatchTask queues their
 * items, or a refuse, fail or cancel drops them. A list of received tasks mirrors status changes
 * for later lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Timers;
using Serilog;


namespace GarroVik
{
    public class TransferManager
    {
        #region Static

        static TransferManager _instance = null;
        /// <summary>
        /// Guards only the creation of the shared instance.
        /// </summary>
        static object _locker = new object();

        #endregion

        /// <summary>
        /// Handed to every TaskAction, TaskSocket and batch created here.
        /// </summary>
        public AirSocket Socket = null;
        /// <summary>
        /// Pending batches keyed by identity. StartBatchTask, RefuseBatchTask, FailBatchTask and
        /// CancelAllWithDevice remove an entry, but WaitBatchTask keeps it.
        /// </summary>
        private Dictionary<string, BatchTask> _dicBatchTask;
        /// <summary>
        /// Per-device action queues keyed by DeviceID. The dictionary also serves as the lock for
        /// adding and removing queued actions.
        /// </summary>
        private Dictionary<string, TaskActionCollection> _dicDevTask;
        /// <summary>
        /// Identities of download tasks cancelled or deleted while still waiting in a batch.
        /// CheckRemoveRecv answers from it.
        /// </summary>
        private List<string> _lstDelRecvTask;
        /// <summary>
        /// Created on the first AddReceiveTask, so the lookups below treat null as an empty list.
        /// </summary>
        private List<TaskInfo> _lstTaskInfos;

        private const int _deviceMaxTaskCount = 3;//每个手机最多3个线程
        /// <summary>
        /// Ticks every 1500 ms. run stops it while it works, so ticks never overlap.
        /// </summary>
        private Timer _taskTimer = null;

        public event TaskActionDelegate TaskUpdate;
        public event Action<TaskInfo, TaskActionCollection> TaskUpdateForDevice;
        public event Action<AirDevice, TaskStatusEnum> BatchTaskUpdate;

        /// <summary>
        /// Private, so the only way to an instance is ShareInstance. The timer starts at once, so
        /// queued uploads begin without any further call.
        /// </summary>
        private TransferManager()
        {
            EventBus.ShareInstance.Register(this);

            Socket = AirSocket.ShareInstance;
            _dicBatchTask = new Dictionary<string, BatchTask>();
            _dicDevTask = new Dictionary<string, TaskActionCollection>();
            _lstDelRecvTask = new List<string>();
            _taskTimer = new Timer(1500);
            _taskTimer.Elapsed += run;

            _taskTimer.Start();
        }

        public static TransferManager Shares => ShareInstance;
        /// <summary>
        /// The share instance.
        /// </summary>
        public static TransferManager ShareInstance
        {
            get
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        // Dispose clears the instance, so the next access builds a fresh manager
                        // with empty queues.
                        _instance = new TransferManager();
                    }
                }

                return _instance;
            }
        }

        public void AddReceiveTask(TaskInfo task)
        {
            if (_lstTaskInfos == null)
            {
                _lstTaskInfos = new List<TaskInfo>();
            }

            lock (_lstTaskInfos)
            {
                _lstTaskInfos.Add(task);
            }
        }

        public TaskInfo GetReceiveTask(string id)
        {
            if (_lstTaskInfos == null)
            {
                return null;
            }

            // Returns the first received task whose Identify matches, or null when nothing was
            // ever added.
            return _lstTaskInfos.Find((a) => { return a.Identify.Compare(id); });
        }

        public void RemoveReceiveTask(string id)
        {
            if (_lstTaskInfos == null)
            {
                return;
            }

            lock (_lstTaskInfos)
            {
                _lstTaskInfos.Removes((a) => { return a.Identify.Compare(id); });
            }
        }

        public void Dispose()
        {
            try
            {
                // The instance is cleared before the running actions are cancelled.
                EventBus.ShareInstance.Unregister(this);

                _instance = null;

                if (_taskTimer != null)
                {
                    _taskTimer.Stop();
                    _taskTimer.Dispose();
                }

                if (_dicDevTask != null)
                {
                    var socket = AirSocket.ShareInstance;
                    foreach (var tacAll in _dicDevTask.Values)
                    {
                        // Once the socket is terminating, the remaining devices get no cancel
                        // call, but their queues are still dropped below.
                        if (socket.IsTerminate)
                        {
                            break;
                        }

                        // Walking from the end keeps the index valid if a cancel removes its entry
                        // from the queue.
                        for (int i = tacAll.Count - 1; i >= 0; i--)
                        {
                            var tac = tacAll[i];
                            if (tac != null)
                            {
                                if (tac.Task.IsRunning)
                                {
                                    tac.Cancel();
                                }
                            }
                        }

                        tacAll.Clear();

                    }

                    _dicDevTask.Clear();
                    _dicDevTask = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TransferManager.Dispose");
            }

            _instance = null;
        }

        #region Private

        /// <summary>
        /// Every lookup of an unknown device id creates and stores an empty queue, so callers never
        /// receive null.
        /// </summary>
        private TaskActionCollection getTaskActionCollection(string strDeviceId)
        {
            TaskActionCollection tac;
            lock (_dicDevTask)
            {
                _dicDevTask.TryGetValue(strDeviceId, out tac);

                if (tac == null)
                {
                    tac = new TaskActionCollection();
                    _dicDevTask.Add(strDeviceId, tac);
                }
            }

            return tac;
        }

        private void add2Tasks(TaskInfo task)
        {
            var tac = getTaskActionCollection(task.Device.DeviceID);
            var action = new TaskAction(task) { Socket = Socket };
            // Removing before adding keeps the handler attached exactly once.
            action.TaskUpdate -= taskUpdate;
            action.TaskUpdate += taskUpdate;

            lock (_dicDevTask)
                tac.Add(action);
        }

        #endregion

        #region Public

        /// <summary>
        /// Queues a task once per identity and ignores duplicates. Queued uploads are started later
        /// by the timer, and downloads start through StartDownload.
        /// </summary>
        public void Add(TaskInfo task)
        {
            try
            {
                var tac = getTaskActionCollection(task.Device.DeviceID);

                if (!tac.ContainsKey(task.Identify))
                {
                    add2Tasks(task);

                    // Passing the new task through taskUpdate at once records its status and
                    // notifies listeners.
                    taskUpdate(task, EventArgs.Empty);

                    AirConfig.ShareInstance.AddFileNotifyFilter(task.Device.DeviceID, Path.GetFileNameWithoutExtension(task.FileName));

                    if (task.TransferFrom != AirTransferFrom.LogFile && task.TransferFrom != AirTransferFrom.BizSendFile)
                    {
                        // Batch items get their transfer record from RefreshBatchTaskUI, so only
                        // standalone tasks are inserted here.
                        if (task.BatchIdentity.IsEmpty())
                        {
                            //UI刷新
                            AirFileTransferDB.ShareInstance.InsertFileTransfer(task);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TransferTaskManager.Add.TaskInfo");
            }
        }

        /// <summary>
        /// Socket tasks bypass the device queues and start immediately, but still report through
        /// taskUpdate.
        /// </summary>
        public void Add(TaskSocket taskSocket)
        {
            taskSocket.Socket = Socket;
            taskSocket.TaskUpdate -= taskUpdate;
            taskSocket.TaskUpdate += taskUpdate;
            taskSocket.Start();
        }

        public void Add(BatchTask batchTask)
        {
            // A batch whose identity is already pending, or one with no items, is ignored.
            if (!_dicBatchTask.ContainsKey(batchTask.Identity))
            {
                if (batchTask.Count > 0)
                {
                    _dicBatchTask.Add(batchTask.Identity, batchTask);
                }
            }
        }

        /// <summary>
        /// Returns null when the batch is not pending or has no item with that identity.
        /// </summary>
        public TaskInfo GetTaskFromBatch(string batchId, string taskId)
        {
            TaskInfo ti = null;
            BatchTask bt;
            if (_dicBatchTask.TryGetValue(batchId, out bt))
            {
                ti = bt.Items.Find((aa) => { return aa.Identify.Compare(taskId); });
            }

            return ti;
        }

        public void AddRemoveRecv(string identity)
        {
            if (!_lstDelRecvTask.Contains(identity))
            {
                _lstDelRecvTask.Add(identity);
            }
        }

        public bool CheckRemoveRecv(string identity)
        {
            return _lstDelRecvTask.Contains(identity);
        }

        public void StartBatchTask(string identity)
        {
            BatchTask bt;
            if (_dicBatchTask.TryGetValue(identity, out bt))
            {
                for (int i = 0; i < bt.Items.Count; i++)
                {
                    // HasBatchVerify makes ReSet restart these items directly instead of wrapping
                    // them in a new batch.
                    bt.Items[i].HasBatchVerify = true;
                    Add(bt.Items[i]);
                }
                // After its items are queued the batch is no longer pending, so a later refuse or
                // fail for this identity does nothing.
                _dicBatchTask.Remove(identity);

                OnBatchTaskUpdate(bt.Device, TaskStatusEnum.Start);
            }
        }

        public void RefuseBatchTask(string identity)
        {
            BatchTask bt;
            if (_dicBatchTask.TryGetValue(identity, out bt))
            {
                foreach (var item in bt.Items)
                {
                    item.Status = TaskStatusEnum.Refused;

                    // Goes straight to listeners and not through taskUpdate, so these status
                    // changes are not written to the transfer store here.
                    OnTaskUpdate(item);
                }

                _dicBatchTask.Remove(identity);

                OnBatchTaskUpdate(bt.Device, TaskStatusEnum.Refused);
            }
        }

        public void FailBatchTask(string identity)
        {
            BatchTask bt;
            if (_dicBatchTask.TryGetValue(identity, out bt))
            {
                foreach (var item in bt.Items)
                {
                    item.Status = TaskStatusEnum.Failed;

                    OnTaskUpdate(item);
                }

                _dicBatchTask.Remove(identity);

                OnBatchTaskUpdate(bt.Device, TaskStatusEnum.Failed);
            }
        }

        public void WaitBatchTask(string identity)
        {
            BatchTask bt;
            if (_dicBatchTask.TryGetValue(identity, out bt))
            {
                foreach (var item in bt.Items)
                {
                    item.Status = TaskStatusEnum.Wait;

                    OnTaskUpdate(item);
                }

                // Unlike start, refuse and fail, the batch stays pending.
                OnBatchTaskUpdate(bt.Device, TaskStatusEnum.Wait);
            }
        }

        public bool CheckBatchTask(string identity)
        {
            var ret = false;

            BatchTask bt;
            if (_dicBatchTask.TryGetValue(identity, out bt))
            {
                // True only when the batch is pending and at least one item is not cancelled. A
                // missing batch, or one whose items are all cancelled, gives false.
                ret = bt.Items.Any((aa) => { return !aa.IsCancelled; });
            }

            return ret;
        }

        public void RefreshBatchTaskUI(BatchTask batchTack, TaskStatusEnum status)
        {
            if (batchTack != null && batchTack.Items != null)
            {
                foreach (var item in batchTack.Items)
                {
                    // CancelledByOther only relabels the items. Any other status inserts a
                    // transfer record for every item not marked as a retry.
                    if (status == TaskStatusEnum.CancelledByOther)
                    {
                        item.Status = TaskStatusEnum.CancelledByOther;
                    }
                    else
                    {
                        if (!item.IsRetry)
                        {
                            AirFileTransferDB.ShareInstance.InsertFileTransfer(item);
                        }
                    }

                    OnTaskUpdate(item);
                }
            }
        }

        public void RefreshBatchTaskUI(BatchTask batchTack)
        {
            RefreshBatchTaskUI(batchTack, TaskStatusEnum.Wait);
        }

        /// <summary>
        /// This action is neither queued nor attached to taskUpdate, so its updates do not reach
        /// the queue bookkeeping or the TaskUpdate event.
        /// </summary>
        public void StartAction(TaskInfo task)
        {
            var ta = new TaskAction(task) { Socket = Socket };

            ta.Start();
        }

        /// <summary>
        /// A first-time Nearby transfer that was never approved in a batch is not restarted
        /// directly. It is wrapped in a new one-item batch, keyed by the current Unix milliseconds
        /// (the next free value when a batch already has it), and sent for verification again.
        /// </summary>
        public void ReSet(TaskInfo task)
        {
            try
            {
                #region nearby首次传输文件时，无条件重新创建task

                TaskActionCollection tac;

                if (task.TransferFrom == AirTransferFrom.Nearby && !task.HasBatchVerify)
                {
                    task.IsRetry = true;

                    var batchTask = new BatchTask();
                    var batchId = DateTimeHelper.CurrentUnixMilliseconds;
                    // The identity has to be free among pending batches. If 5000 and 5001 are both
                    // taken, the loop settles on 5002.
                    while (_dicBatchTask.ContainsKey(batchId.ToString()))
                    {
                        batchId++;
                    }
                    batchTask.Identity = batchId.ToString();
                    batchTask.Socket = Socket;
                    batchTask.Device = task.Device;
                    batchTask.TransferFrom = AirTransferFrom.Nearby;
                    batchTask.Add(task);

                    task.Status = TaskStatusEnum.Wait;

                    if (batchTask.Count > 0)
                    {
                        ShareInstance.Add(batchTask);
                        batchTask.SendVerifyThread(true, false);
                    }

                    return;
                }

                #endregion

                // Every other task is cleared and reused. An existing queued action is reset in
                // place, and a missing one is queued again.
                task.Clear();
                task.IsRetry = true;

                tac = getTaskActionCollection(task.Device.DeviceID);
                if (!tac.ContainsKey(task.Identify))
                {
                    add2Tasks(task);
                }
                else
                {
                    tac.ReSet(task);
                }

                // Downloads restart immediately. Uploads only notify listeners and wait for the
                // timer to pick them up.
                if (task.IsDownload)
                {
                    StartDownload(task);
                }
                else
                {
                    OnTaskUpdate(task);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ReSet");
            }
        }

        public void Continue(TaskInfo task)
        {
            // A busy task holds one of its device's slots, and this gives that slot back before
            // the task returns to Start.
            if (task.IsBusy)
            {
                task.Device.TaskCount--;
            }

            Log.Debug("TransferManager->File={0},Device={1},TaskCount={2}", task.FileName, task.Device.DeviceID, task.Device.TaskCount);

            task.Clear();
            task.Status = TaskStatusEnum.Start;

            OnTaskUpdate(task);
        }

        /// <summary>
        /// Reuses the queued action when there is one. Otherwise it builds a fresh action with the
        /// handler attached, but does not add it to the queue.
        /// </summary>
        public void StartDownload(TaskInfo task)
        {
            var tac = getTaskActionCollection(task.Device.DeviceID);
            var taskAction = tac.GetValue(task.Identify);

            if (taskAction == null)
            {
                taskAction = new TaskAction(task) { Socket = Socket };
                taskAction.TaskUpdate -= taskUpdate;
                taskAction.TaskUpdate += taskUpdate;

            }

            taskAction.Start();
        }

        public void Cancel(TaskInfo task, bool updateBatchTask = false)
        {
            // Only tasks that have left the Wait state get this flag.
            if (task.Status != TaskStatusEnum.Wait)
            {
                task.IsCancelRunning = true;
            }

            // A standalone task, or a batch task that has left the Wait state, is cancelled
            // through its queued action when one exists. Otherwise its status is set directly and
            // mirrored onto the received-task copy.
            if (task.BatchIdentity.IsEmpty() || task.Status != TaskStatusEnum.Wait)
            {
                var tac = getTaskActionCollection(task.Device.DeviceID);
                var action = tac.GetValue(task.Identify);

                if (action != null)
                {
                    //任务还没真正执行前
                    action.Cancel();
                    return;
                }
                else
                {
                    task.Status = TaskStatusEnum.Cancel;
                    taskUpdate(task, EventArgs.Empty);

                    var tinfo = GetReceiveTask(task.Identify);

                    if (tinfo != null)
                    {
                        tinfo.Status = task.Status;
                    }
                }
            }
            else
            {
                // A batch item still waiting has no action yet, so its cancellation is recorded on
                // the task alone.
                task.IsCancelled = true;
                task.Status = TaskStatusEnum.Cancel;
                taskUpdate(task, EventArgs.Empty);

                var tinfo = GetReceiveTask(task.Identify);

                if (tinfo != null)
                {
                    tinfo.Status = task.Status;
                }

                if (task.IsDownload)
                {
                    // Records the identity so that CheckRemoveRecv later reports this waiting
                    // download as cancelled.
                    AddRemoveRecv(task.Identify);
                }

                //批量任务
                if (updateBatchTask)
                {
                    // If any pending batch from the same device still has waiting items, listeners
                    // are told the batch is still waiting. Otherwise they are told it was
                    // cancelled.
                    var find = _dicBatchTask.Values.ToList().Find((aa) => { return aa.Device.Equals(task.Device) && aa.Items.Find((bb) => { return bb.Status == TaskStatusEnum.Wait; }) != null; });
                    if (find != null)
                    {
                        OnBatchTaskUpdate(find.Device, TaskStatusEnum.Wait);
                    }
                    else
                    {
                        OnBatchTaskUpdate(task.Device, TaskStatusEnum.Cancel);
                    }
                }
            }
        }

        /// <summary>
        /// 取消手机上的所有任务，包括批量验证模式的任务
        /// </summary>
        /// <param name="dev">手机</param>
        public void CancelAllWithDevice(AirDevice dev)
        {
            var tac = getTaskActionCollection(dev.DeviceID);

            // Walks backwards because cancelling can remove entries from the queue during the
            // walk.
            for (int i = tac.Count - 1; i >= 0; i--)
            {
                var v = tac[i];
                Cancel(v.Task);
            }

            // Batch items are cancelled one by one, and then each batch is dropped from the
            // pending set.
            var listBT = _dicBatchTask.Values.ToList().FindAll((aa) => { return aa.Device.Equals(dev); });

            if (listBT != null)
            {
                for (int i = listBT.Count - 1; i >= 0; i--)
                {
                    var bt = listBT[i];

                    for (int j = bt.Count - 1; j >= 0; j--)
                    {
                        var ti = bt.Items[j];
                        Cancel(ti);
                    }

                    _dicBatchTask.Remove(bt.Identity);

                    OnBatchTaskUpdate(bt.Device, TaskStatusEnum.Cancel);
                }
            }
        }

        public void SetFail(TaskInfo task)
        {
            // Only queued tasks are marked. Failed tasks stay in the queue, so a later ReSet can
            // reuse their action.
            if (getTaskActionCollection(task.Device.DeviceID).ContainsKey(task.Identify))
            {
                task.Status = TaskStatusEnum.Failed;

                taskUpdate(task, EventArgs.Empty);
            }
        }

        public bool HasWaitTask(string strDeviceId)
        {
            return getTaskActionCollection(strDeviceId).ExistsStatus(TaskStatusEnum.Wait);
        }

        public void Delete(TaskInfo task)
        {
            // Set first, so the cancel below does not count the task as completed in its device's
            // totals.
            task.IsDeleting = true;

            if (!task.BatchIdentity.IsEmpty() && task.Status == TaskStatusEnum.Wait && task.IsDownload)
            {
                AddRemoveRecv(task.Identify);
            }

            var tac = getTaskActionCollection(task.Device.DeviceID);
            if (tac != null)
            {
                if (tac.ContainsKey(task.Identify))
                {
                    Cancel(task);
                }
            }

            // Reported through OnTaskUpdate, which also drops the task from the received list. The
            // stored transfer record is then deleted.
            task.Status = TaskStatusEnum.Deleted;
            OnTaskUpdate(task);

            RemoveReceiveTask(task.Identify);

            AirFileTransferDB.ShareInstance.DeleteFileTransfer(task.Identify);
        }

        public bool CheckExistsCloudTask(string deviceId, int id)
        {
            // Like every lookup here, an unknown device id creates an empty queue as a side
            // effect.
            return getTaskActionCollection(deviceId).ExistsId(id);
        }

        public TaskInfo FindTask(string deviceId, string identify)
        {
            TaskInfo ti = null;
            var tac = getTaskActionCollection(deviceId);

            if (tac.ContainsKey(identify))
            {
                // Returns null when the task is not queued for that device.
                ti = tac.GetValue(identify).Task;
            }

            return ti;
        }

        #region
        /// <summary>
        /// 返回父级文件夹下的任务数量
        /// </summary>
        /// <returns>数量值</returns>
        public int TaskCount(string deviceId)
        {
            var tac = getTaskActionCollection(deviceId);
            if (tac != null)
            {
                // Counts every queued action whatever its status, including failed ones that stay
                // queued.
                return tac.Count;
            }

            return 0;
        }

        /// <summary>
        /// 返回父级文件夹下的所有任务
        /// </summary>
        /// <returns>The list.</returns>
        public TaskActionCollection TaskList(string deviceId)
        {
            return getTaskActionCollection(deviceId);
        }

        #endregion

        #endregion

        #region Private
        private void run(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer for the whole pass means a slow pass delays the next tick instead
            // of overlapping it.
            _taskTimer.Stop();

            try
            {
                KeyValuePair<string, TaskActionCollection>[] devs;
                lock (_dicDevTask)
                    devs = _dicDevTask.ToArray();
                // Adds to a device's queue and removals from it take the same lock, so the
                // walk below never meets a queue that changes under it.
                lock (_dicDevTask)
                foreach (var dev in devs)
                {
                    // An upload qualifies when it is not busy and its device holds fewer than
                    // three busy tasks. Only the first match starts per tick, so a device with
                    // five idle uploads reaches three busy after three ticks, about 4.5 seconds.
                    var tasks = dev.Value.Where((aa) => { return aa.Task.IsUpload && !aa.Task.IsBusy && aa.Task.Device.TaskCount < _deviceMaxTaskCount; });
                    if (tasks.Any())
                    {
                        var task = tasks.ToArray().First();
                        if (!task.Task.IsCancelled)
                        {
                            task.Task.IsBusy = true;
                            task.Task.Device.TaskCount++;
                            Log.Debug("TransferManager->File={0},Device={1},TaskCount={2}", task.Task.FileName, task.Task.Device.DeviceID, task.Task.Device.TaskCount);
                        }
                        else
                        {
                            // A cancelled pick is removed from the queue without taking a slot,
                            // but Start is still called on it.
                            dev.Value.RemoveWithKey(task.Task.Identify);
                        }

                        task.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TransferTaskManager.timerElapsed");
            }
            finally
            {
                // Restarts even after an exception, so one failing pass does not stop scheduling.
                _taskTimer.Start();
            }
        }

        /// <summary>
        /// The handler every queued action reports through, and the only place the queue
        /// bookkeeping runs. Statuses other than Wait, Start and Connecting are written to the
        /// transfer store, and a completed cloud upload first gets an expiry seven days ahead.
        /// </summary>
        private void taskUpdate(TaskInfo task, EventArgs e)
        {
            task.CompletedTime = DateTime.Now;

            if (task.Status != TaskStatusEnum.Wait && task.Status != TaskStatusEnum.Start && task.Status != TaskStatusEnum.Connecting)
            {
                if (task.IsUpload && task.IsCloud)
                {
                    if (task.Status == TaskStatusEnum.Completed)
                    {
                        task.ExpireTime = DateTime.Now.AddDays(7);
                    }
                }

                AirFileTransferDB.ShareInstance.UpdateFileTransfer(task);
            }

            Log.Debug("TransferManager.taskUpdate->{0}", task.ToString());

            // A task received from no known device has no queue.
            var tac = task.Device == null ? null : getTaskActionCollection(task.Device.DeviceID);
            if (tac != null && tac.ContainsKey(task.Identify))
            {
                bool commit = true;

                switch (task.Status)
                {
                    case TaskStatusEnum.Failed:
                    case TaskStatusEnum.Cancel:
                    case TaskStatusEnum.Completed:
                    case TaskStatusEnum.CancelledByOther:
                    case TaskStatusEnum.NotPermissions:
                        // Cancelled, completed and CancelledByOther tasks leave the queue. Failed
                        // and NotPermissions tasks stay, so ReSet can reuse them, but each of the
                        // five releases its slot if it held one.
                        if (task.Status != TaskStatusEnum.Failed && task.Status != TaskStatusEnum.NotPermissions)
                        {
                            lock (_dicDevTask)
                                tac.RemoveWithKey(task.Identify);
                        }

                        if (task.IsBusy)
                        {
                            task.Device.TaskCount--;

                            if (!task.IsDeleting)
                            {
                                // Deleted tasks release their slot without adding to the completed
                                // count.
                                tac.CompletedTaskCount++;
                            }

                            Log.Information("TransferManager->File={0},Device={1},TaskCount={2},Status={3},IsBusy={4}", task.FileName, task.Device.DeviceID, task.Device.TaskCount, task.Status, task.IsBusy);
                        }
                        break;
                    case TaskStatusEnum.LengthLimit:
                    case TaskStatusEnum.SocketFailed:
                        // For Nearby transfers, length-limit and socket errors become a plain
                        // failure unless the cause was a lack of space; that failure releases the
                        // slot here as Failed does. Otherwise Continue or SetFail releases it.
                        if (task.TransferFrom == AirTransferFrom.Nearby && !task.NotEnoughSpace)
                        {
                            task.Status = TaskStatusEnum.Failed;
                            if (task.IsBusy)
                            {
                                task.Device.TaskCount--;
                            }
                        }
                        break;
                    default:
                        commit = false;
                        break;
                }

                // Terminal statuses and length-limit or socket errors are committed, except for
                // text tasks.
                if (commit && task.Type != TaskTypeEnum.Text)
                {
                    TaskCommit.ShareInstance.Add(task);
                }

                if (task.Status == TaskStatusEnum.Failed || task.Status == TaskStatusEnum.NotPermissions)
                {
                    tac.HasFailure = true;
                }

                //先校验完成后才能算完成
                if (task.Status == TaskStatusEnum.Completed)
                {
                    task.SetComplete();
                }

                if (TaskUpdateForDevice != null)
                {
                    TaskUpdateForDevice(task, tac);
                }

                tac.Refresh();
            }

            // After a cancel, a device with no waiting queued task has its busy count reset to
            // zero outright.
            if (task.Status == TaskStatusEnum.Cancel && task.Device != null)
            {
                if (!HasWaitTask(task.Device.DeviceID))
                {
                    task.Device.TaskCount = 0;
                }
            }

            if (task.IsCloud)
            {
                if (task.IsDownload)
                {
                    // A cancelled cloud download is cleared and stored again in its cleared state.
                    if (task.Status == TaskStatusEnum.Cancel)
                    {
                        task.Clear();
                        AirFileTransferDB.ShareInstance.UpdateFileTransfer(task);
                    }
                }
            }

            OnTaskUpdate(task);
        }

        private void OnTaskUpdate(TaskInfo task)
        {
            // Completed and deleted tasks leave the received-task list before listeners are told.
            if (task.Status == TaskStatusEnum.Completed || task.Status == TaskStatusEnum.Deleted)
            {
                RemoveReceiveTask(task.Identify);
            }

            if (TaskUpdate != null)
            {
                TaskUpdate(task, EventArgs.Empty);
            }
        }

        private void OnBatchTaskUpdate(AirDevice dev, TaskStatusEnum status)
        {
            // Raised directly from the batch methods and Cancel, with no bookkeeping of its own.
            if (BatchTaskUpdate != null)
            {
                BatchTaskUpdate(dev, status);
            }
        }

        #endregion
    }
}
