/*
 * Keeps a queue of transfer actions for each device and a set of batches awaiting approval, and
 * turns each action's status change into stored records and events. Single tasks enter through
 * Add. A batch is held through Add(BatchTask) until StartBatchTask queues its items, or until
 * RefuseBatchTask, FailBatchTask or CancelAllWithDevice ends it. A 1.5-second timer starts at most
 * one idle upload per device on each tick while that device has fewer than three busy tasks.
 * Actions report back through OnTaskUpdate, which updates the database and the device's busy
 * count, drops finished actions and raises TaskUpdateForDevice and then TaskUpdate. The
 * deviceTaskActions dictionary is also the lock that guards changes to the queues.
 */
using GarroVik.Tools;
using GarroVik.Transfer;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;

namespace GarroVik
{
	public class TransferManager
	{
		/// <summary>
		/// Backing delegate for TaskUpdate. It is copied to a local before it is invoked, so an
		/// unsubscribe on another thread cannot empty it between the null check and the call.
		/// </summary>
		private TaskActionDelegate taskUpdateHandler;
		private Action<TaskInfo, TaskActionCollection> taskUpdateForDeviceHandler;
		private Action<AirDevice, TaskStatusEnum> batchTaskUpdateHandler;
		public AirSocket Socket;
		private static TransferManager instance;
		private static readonly object instanceLock = new object();
		/// <summary>
		/// Batches awaiting approval, keyed by batch identity. StartBatchTask, RefuseBatchTask,
		/// FailBatchTask and CancelAllWithDevice remove them; WaitBatchTask keeps them.
		/// </summary>
		private Dictionary<string, BatchTask> batchTasks;
		/// <summary>
		/// Action queue for each device, keyed by DeviceID and created on first lookup. Dispose
		/// sets it to null.
		/// </summary>
		private Dictionary<string, TaskActionCollection> deviceTaskActions;
		/// <summary>
		/// Identities of downloads that were cancelled or deleted while their batch task was in
		/// Start status. Entries are added once and never removed.
		/// </summary>
		private List<string> removedReceiveIds;
		/// <summary>
		/// Created lazily by AddReceiveTask, so the readers treat null as an empty list.
		/// RaiseTaskUpdate drops an entry once its task is Completed or Deleted.
		/// </summary>
		private List<TaskInfo> receiveTasks;
		private System.Timers.Timer scheduleTimer;

		public event TaskActionDelegate TaskUpdate
		{
			add
			{
				// Lock-free subscribe: combine against a snapshot, then publish with
				// CompareExchange. If another thread changed the field in between, the returned
				// value differs from the snapshot and the loop retries with that value, so no
				// concurrent subscription is lost.
				TaskActionDelegate current = this.taskUpdateHandler;
				TaskActionDelegate previous;
				do
				{
					previous = current;
					TaskActionDelegate updated = (TaskActionDelegate)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<TaskActionDelegate>(ref this.taskUpdateHandler, updated, previous);
				}
				while (current != previous);
			}
			remove
			{
				// Same compare-and-swap loop, removing the handler instead of adding it.
				TaskActionDelegate current = this.taskUpdateHandler;
				TaskActionDelegate previous;
				do
				{
					previous = current;
					TaskActionDelegate updated = (TaskActionDelegate)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<TaskActionDelegate>(ref this.taskUpdateHandler, updated, previous);
				}
				while (current != previous);
			}
		}

		public event Action<TaskInfo, TaskActionCollection> TaskUpdateForDevice
		{
			add
			{
				// Same retry loop as TaskUpdate, for the per-device event.
				Action<TaskInfo, TaskActionCollection> current = this.taskUpdateForDeviceHandler;
				Action<TaskInfo, TaskActionCollection> previous;
				do
				{
					previous = current;
					Action<TaskInfo, TaskActionCollection> updated = (Action<TaskInfo, TaskActionCollection>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Action<TaskInfo, TaskActionCollection>>(ref this.taskUpdateForDeviceHandler, updated, previous);
				}
				while (current != previous);
			}
			remove
			{
				Action<TaskInfo, TaskActionCollection> current = this.taskUpdateForDeviceHandler;
				Action<TaskInfo, TaskActionCollection> previous;
				do
				{
					previous = current;
					Action<TaskInfo, TaskActionCollection> updated = (Action<TaskInfo, TaskActionCollection>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Action<TaskInfo, TaskActionCollection>>(ref this.taskUpdateForDeviceHandler, updated, previous);
				}
				while (current != previous);
			}
		}

		public event Action<AirDevice, TaskStatusEnum> BatchTaskUpdate
		{
			add
			{
				// Same retry loop as TaskUpdate, for the batch-level event.
				Action<AirDevice, TaskStatusEnum> current = this.batchTaskUpdateHandler;
				Action<AirDevice, TaskStatusEnum> previous;
				do
				{
					previous = current;
					Action<AirDevice, TaskStatusEnum> updated = (Action<AirDevice, TaskStatusEnum>)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange<Action<AirDevice, TaskStatusEnum>>(ref this.batchTaskUpdateHandler, updated, previous);
				}
				while (current != previous);
			}
			remove
			{
				Action<AirDevice, TaskStatusEnum> current = this.batchTaskUpdateHandler;
				Action<AirDevice, TaskStatusEnum> previous;
				do
				{
					previous = current;
					Action<AirDevice, TaskStatusEnum> updated = (Action<AirDevice, TaskStatusEnum>)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange<Action<AirDevice, TaskStatusEnum>>(ref this.batchTaskUpdateHandler, updated, previous);
				}
				while (current != previous);
			}
		}

		/// <summary>
		/// Reached only through Shares. It registers with EventBus and starts the scheduler at
		/// once, so queued uploads can begin as soon as the instance exists.
		/// </summary>
		private TransferManager()
		{
			EventBus.Shares.Register(this);
			this.Socket = AirSocket.Shares;
			this.batchTasks = new Dictionary<string, BatchTask>();
			this.deviceTaskActions = new Dictionary<string, TaskActionCollection>();
			this.removedReceiveIds = new List<string>();
			this.scheduleTimer = new System.Timers.Timer(1500.0);
			this.scheduleTimer.Elapsed += new ElapsedEventHandler(this.OnScheduleTimerElapsed);
			this.scheduleTimer.Start();
		}

		public static TransferManager Shares
		{
			get
			{
				// The null check runs inside the lock, so threads that read Shares at the same
				// time still get one instance. Dispose sets the instance to null, and the next
				// read builds a fresh one.
				lock (TransferManager.instanceLock)
				{
					if (TransferManager.instance == null)
						TransferManager.instance = new TransferManager();
				}
				return TransferManager.instance;
			}
		}

		public void AddReceiveTask(TaskInfo task)
		{
			if (this.receiveTasks == null)
				this.receiveTasks = new List<TaskInfo>();
			// The list itself serves as the lock for adds and removals.
			lock (this.receiveTasks)
				this.receiveTasks.Add(task);
		}

		public TaskInfo GetReceiveTask(string id)
		{
			if (this.receiveTasks != null)
				return this.receiveTasks.Find(a => ObjectExtension.Compare(a.Identify, id));
			return null;
		}

		public void RemoveReceiveTask(string id)
		{
			if (this.receiveTasks == null)
				return;
			lock (this.receiveTasks)
				this.receiveTasks.Removes<TaskInfo>(a => ObjectExtension.Compare(a.Identify, id));
		}

		/// <summary>
		/// Stops the timer first so no tick starts new actions. It then cancels the running actions
		/// of each device, stopping early if the socket is terminating. Any exception is logged and
		/// swallowed, and the instance is cleared either way.
		/// </summary>
		public void Dispose()
		{
			try
			{
				EventBus.Shares.Unregister(this);
				TransferManager.instance = null;
				if (this.scheduleTimer != null)
				{
					this.scheduleTimer.Stop();
					this.scheduleTimer.Dispose();
				}
				if (this.deviceTaskActions == null)
					return;
				AirSocket socket = AirSocket.Shares;
				foreach (TaskActionCollection actionCollection in this.deviceTaskActions.Values)
				{
					if (socket.IsTerminate)
						break;
					// Walks from the end. If a cancel removes its action from the collection, the
					// indices still to be visited stay valid.
					for (int index = actionCollection.Count - 1; index >= 0; --index)
					{
						TaskAction taskAction = actionCollection[index];
						if (taskAction != null && taskAction.Task.IsRunning)
							taskAction.Cancel();
					}
					actionCollection.Clear();
				}
				this.deviceTaskActions.Clear();
				this.deviceTaskActions = null;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, DecodeHelper.Decode("zDjdtT5M21dkwp1v+OaL9wFp/5acTPB+11ruF+fWE36UDlk="));
			}
			TransferManager.instance = null;
		}

		/// <summary>
		/// Never returns null. An unknown device id gets an empty collection that is stored, so
		/// even lookups such as HasWaitTask or TaskCount register the device.
		/// </summary>
		private TaskActionCollection GetTaskActions(string deviceId)
		{
			TaskActionCollection actionCollection;
			lock (this.deviceTaskActions)
			{
				this.deviceTaskActions.TryGetValue(deviceId, out actionCollection);
				if (actionCollection == null)
				{
					actionCollection = new TaskActionCollection();
					this.deviceTaskActions.Add(deviceId, actionCollection);
				}
			}
			return actionCollection;
		}

		private void AddTaskAction(TaskInfo task)
		{
			TaskActionCollection actionCollection = this.GetTaskActions(task.Device.DeviceID);
			TaskAction taskAction = new TaskAction(task, null)
			{
				Socket = this.Socket
			};
			// Removing the handler before adding it leaves exactly one OnTaskUpdate subscription
			// on the action.
			taskAction.TaskUpdate -= new TaskActionDelegate(this.OnTaskUpdate);
			taskAction.TaskUpdate += new TaskActionDelegate(this.OnTaskUpdate);
			lock (this.deviceTaskActions)
				actionCollection.Add(taskAction);
		}

		/// <summary>
		/// Tasks already queued for the device under the same Identify are ignored. Otherwise the
		/// task is queued and its current status is reported once through OnTaskUpdate.
		/// </summary>
		public void Add(TaskInfo task)
		{
			try
			{
				if (!this.GetTaskActions(task.Device.DeviceID).ContainsKey(task.Identify))
				{
					this.AddTaskAction(task);
					this.OnTaskUpdate(task, EventArgs.Empty);
					// The notify filter uses the file name without its last extension:
					// "report.final.pdf" is registered as "report.final".
					AirConfig.Shares.AddFileNotifyFilter(task.Device.DeviceID, Path.GetFileNameWithoutExtension(task.FileName));
					// LogFile and BizSendFile transfers, and tasks that carry a batch identity,
					// get no row here. RefreshBatchTaskUI inserts rows for batch items.
					switch (task.TransferFrom)
					{
						case AirTransferFrom.LogFile:
						case AirTransferFrom.BizSendFile:
							return;
						default:
							if (!ObjectExtension.IsEmpty(task.BatchIdentity))
								return;
							AirFileTransferDB.Shares.InsertFileTransfer(task, false);
							return;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, DecodeHelper.Decode("zDjdtT5M21dkwp1v+OaL9wEsqE1tIb8jPHZAC4rSC8LMvQ7g1/WQFMzj0QsWdMLI"));
			}
		}

		/// <summary>
		/// A TaskSocket is not queued. It starts at once, and its status changes still pass through
		/// OnTaskUpdate.
		/// </summary>
		public void Add(TaskSocket taskSocket)
		{
			taskSocket.Socket = this.Socket;
			taskSocket.TaskUpdate -= new TaskActionDelegate(this.OnTaskUpdate);
			taskSocket.TaskUpdate += new TaskActionDelegate(this.OnTaskUpdate);
			taskSocket.Start();
		}

		public void Add(BatchTask batchTask)
		{
			// Duplicate identities and empty batches are ignored, so the first batch added under
			// an identity is the one kept.
			if (this.batchTasks.ContainsKey(batchTask.Identity) || batchTask.Count <= 0)
				return;
			this.batchTasks.Add(batchTask.Identity, batchTask);
		}

		public TaskInfo GetTaskFromBatch(string batchId, string taskId)
		{
			TaskInfo taskInfo = null;
			BatchTask batchTask;
			if (this.batchTasks.TryGetValue(batchId, out batchTask))
				taskInfo = batchTask.Items.Find(aa => ObjectExtension.Compare(aa.Identify, taskId));
			return taskInfo;
		}

		public void AddRemoveRecv(string identity)
		{
			// Keeps the list free of duplicates.
			if (this.removedReceiveIds.Contains(identity))
				return;
			this.removedReceiveIds.Add(identity);
		}

		public bool CheckRemoveRecv(string identity)
		{
			return this.removedReceiveIds.Contains(identity);
		}

		/// <summary>
		/// Each item is marked as verified before it is queued. A later ReSet of a Nearby item
		/// therefore requeues it directly instead of asking for approval again.
		/// </summary>
		public void StartBatchTask(string identity)
		{
			BatchTask batchTask;
			if (!this.batchTasks.TryGetValue(identity, out batchTask))
				return;
			for (int index = 0; index < batchTask.Items.Count; ++index)
			{
				batchTask.Items[index].HasBatchVerify = true;
				this.Add(batchTask.Items[index]);
			}
			this.batchTasks.Remove(identity);
			this.RaiseBatchTaskUpdate(batchTask.Device, TaskStatusEnum.Start);
		}

		/// <summary>
		/// Marks every item Refused and reports each one, then removes the batch and raises a
		/// single batch-level event.
		/// </summary>
		public void RefuseBatchTask(string identity)
		{
			BatchTask batchTask;
			if (!this.batchTasks.TryGetValue(identity, out batchTask))
				return;
			foreach (TaskInfo task in batchTask.Items)
			{
				task.Status = TaskStatusEnum.Refused;
				this.RaiseTaskUpdate(task);
			}
			this.batchTasks.Remove(identity);
			this.RaiseBatchTaskUpdate(batchTask.Device, TaskStatusEnum.Refused);
		}

		/// <summary>
		/// Same as RefuseBatchTask, but with Failed as the status.
		/// </summary>
		public void FailBatchTask(string identity)
		{
			BatchTask batchTask;
			if (!this.batchTasks.TryGetValue(identity, out batchTask))
				return;
			foreach (TaskInfo task in batchTask.Items)
			{
				task.Status = TaskStatusEnum.Failed;
				this.RaiseTaskUpdate(task);
			}
			this.batchTasks.Remove(identity);
			this.RaiseBatchTaskUpdate(batchTask.Device, TaskStatusEnum.Failed);
		}

		/// <summary>
		/// Unlike Refuse and Fail, the batch stays registered, so it can still be started, refused
		/// or failed later.
		/// </summary>
		public void WaitBatchTask(string identity)
		{
			BatchTask batchTask;
			if (!this.batchTasks.TryGetValue(identity, out batchTask))
				return;
			foreach (TaskInfo task in batchTask.Items)
			{
				task.Status = TaskStatusEnum.Wait;
				this.RaiseTaskUpdate(task);
			}
			this.RaiseBatchTaskUpdate(batchTask.Device, TaskStatusEnum.Wait);
		}

		/// <summary>
		/// True only when the batch exists and has at least one item that is not cancelled. An
		/// unknown batch or an empty item list gives false.
		/// </summary>
		public bool CheckBatchTask(string identity)
		{
			bool hasActiveItems = false;
			BatchTask batchTask;
			if (this.batchTasks.TryGetValue(identity, out batchTask))
				hasActiveItems = batchTask.Items.Any<TaskInfo>(aa => !aa.IsCancelled);
			return hasActiveItems;
		}

		/// <summary>
		/// Only CancelledByOther changes the item statuses. For any other status, each item that is
		/// not a retry gets a database row, and every item is reported.
		/// </summary>
		public void RefreshBatchTaskUI(BatchTask batchTack, TaskStatusEnum status)
		{
			if (batchTack == null || batchTack.Items == null)
				return;
			foreach (TaskInfo task in batchTack.Items)
			{
				if (status == TaskStatusEnum.CancelledByOther)
					task.Status = TaskStatusEnum.CancelledByOther;
				else if (!task.IsRetry)
					AirFileTransferDB.Shares.InsertFileTransfer(task, false);
				this.RaiseTaskUpdate(task);
			}
		}

		public void RefreshBatchTaskUI(BatchTask batchTack)
		{
			this.RefreshBatchTaskUI(batchTack, TaskStatusEnum.Wait);
		}

		/// <summary>
		/// Runs a one-off action that is neither queued nor subscribed to OnTaskUpdate, so its
		/// status changes do not pass through this manager.
		/// </summary>
		public void StartAction(TaskInfo task)
		{
			new TaskAction(task, null)
			{
				Socket = this.Socket
			}.Start();
		}

		/// <summary>
		/// An unverified Nearby task is retried by wrapping it in a new single-item batch that must
		/// be approved again, identified by the current Unix milliseconds (the next free value when
		/// a batch already has it); other tasks are cleared and requeued directly.
		/// </summary>
		public void ReSet(TaskInfo task)
		{
			try
			{
				if (task.TransferFrom == AirTransferFrom.Nearby && !task.HasBatchVerify)
				{
					task.IsRetry = true;
					BatchTask batchTask = new BatchTask();
					// The id starts at the current Unix milliseconds and counts up past taken
					// keys. If 1000 and 1001 are already batch keys, the new batch gets 1002.
					long batchId = DateTimeHelper.CurrentUnixMilliseconds;
					while (this.batchTasks.ContainsKey(batchId.ToString()))
						batchId++;
					batchTask.Identity = batchId.ToString();
					batchTask.Socket = this.Socket;
					batchTask.Device = task.Device;
					batchTask.TransferFrom = AirTransferFrom.Nearby;
					batchTask.Add(task);
					task.Status = TaskStatusEnum.Wait;
					if (batchTask.Count <= 0)
						return;
					TransferManager.Shares.Add(batchTask);
					batchTask.SendVerifyThread(true, false);
				}
				else
				{
					// Direct retry path. An action already in the queue is reset in place;
					// otherwise a new one is queued. Downloads restart immediately, while uploads
					// are only reported and left for the scheduler timer.
					task.Clear();
					task.IsRetry = true;
					TaskActionCollection actionCollection = this.GetTaskActions(task.Device.DeviceID);
					if (!actionCollection.ContainsKey(task.Identify))
						this.AddTaskAction(task);
					else
						actionCollection.ReSet(task);
					if (task.IsDownload)
						this.StartDownload(task);
					else
						this.RaiseTaskUpdate(task);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, DecodeHelper.Decode("zDjdtT5M21dkwp1vw+DArHtw1J0T/22HzPBohw5hQqJFKsD09IQtAkH/AY9oS8pE"));
			}
		}

		/// <summary>
		/// Gives back the device slot if the task held one. It then clears the task and reports it
		/// as Start.
		/// </summary>
		public void Continue(TaskInfo task)
		{
			if (task.IsBusy)
				task.Device.TaskCount--;
			Log.Debug(DecodeHelper.Decode("zDjdtT5M21dkwp1vw+DAlH9xqHgTifl6ysm0nuaMuOw="), new object[3]
			{
				task.FileName,
				task.Device.DeviceID,
				task.Device.TaskCount
			});
			task.Clear();
			task.Status = TaskStatusEnum.Start;
			this.RaiseTaskUpdate(task);
		}

		/// <summary>
		/// Reuses the queued action if there is one. Otherwise it creates an action that is not
		/// added to the queue but still reports through OnTaskUpdate.
		/// </summary>
		public void StartDownload(TaskInfo task)
		{
			TaskAction taskAction = this.GetTaskActions(task.Device.DeviceID).GetValue(task.Identify);
			if (taskAction == null)
			{
				taskAction = new TaskAction(task, null)
				{
					Socket = this.Socket
				};
				taskAction.TaskUpdate -= new TaskActionDelegate(this.OnTaskUpdate);
				taskAction.TaskUpdate += new TaskActionDelegate(this.OnTaskUpdate);
			}
			taskAction.Start();
		}

		/// <summary>
		/// Two paths. A task without a batch identity, or one not in Start status, is cancelled
		/// through its action, or marked Cancel directly if it has none. A batch task in Start
		/// status is marked cancelled here, without an action.
		/// </summary>
		public void Cancel(TaskInfo task, bool updateBatchTask = false)
		{
			// IsCancelRunning is set only when the task is not in Start status.
			if (task.Status != TaskStatusEnum.Start)
				task.IsCancelRunning = true;
			if (ObjectExtension.IsEmpty(task.BatchIdentity) || task.Status != TaskStatusEnum.Start)
			{
				TaskAction taskAction = this.GetTaskActions(task.Device.DeviceID).GetValue(task.Identify);
				if (taskAction != null)
				{
					taskAction.Cancel();
				}
				else
				{
					task.Status = TaskStatusEnum.Cancel;
					this.OnTaskUpdate(task, EventArgs.Empty);
					TaskInfo receiveTask = this.GetReceiveTask(task.Identify);
					if (receiveTask == null)
						return;
					receiveTask.Status = task.Status;
				}
			}
			else
			{
				task.IsCancelled = true;
				task.Status = TaskStatusEnum.Cancel;
				this.OnTaskUpdate(task, EventArgs.Empty);
				TaskInfo receiveTask = this.GetReceiveTask(task.Identify);
				if (receiveTask != null)
					receiveTask.Status = task.Status;
				// A cancelled batch download is recorded, so CheckRemoveRecv reports it from then
				// on.
				if (task.IsDownload)
					this.AddRemoveRecv(task.Identify);
				if (!updateBatchTask)
					return;
				// The batch-level event reports Wait if any pending batch for the same device
				// still has a waiting item, and Cancel otherwise.
				BatchTask batchTask = this.batchTasks.Values.ToList<BatchTask>().Find(aa =>
				{
					if (aa.Device.Equals(task.Device))
						return aa.Items.Find(bb => bb.Status == TaskStatusEnum.Wait) != null;
					return false;
				});
				if (batchTask != null)
					this.RaiseBatchTaskUpdate(batchTask.Device, TaskStatusEnum.Wait);
				else
					this.RaiseBatchTaskUpdate(task.Device, TaskStatusEnum.Cancel);
			}
		}

		/// <summary>
		/// Cancels the device's queued actions from the end. It then cancels each pending batch of
		/// the device item by item, with updateBatchTask false, and raises one Cancel event per
		/// batch.
		/// </summary>
		public void CancelAllWithDevice(AirDevice dev)
		{
			TaskActionCollection actionCollection = this.GetTaskActions(dev.DeviceID);
			for (int index = actionCollection.Count - 1; index >= 0; --index)
			{
				TaskAction taskAction = actionCollection[index];
				this.Cancel(taskAction.Task, false);
			}
			// The ToList copy lets batchTasks.Remove run while the loop walks the batches. FindAll
			// returns an empty list rather than null.
			List<BatchTask> batchTaskList = Enumerable.ToList<BatchTask>(this.batchTasks.Values).FindAll(aa => aa.Device.Equals(dev));
			if (batchTaskList == null)
				return;
			for (int batchIndex = batchTaskList.Count - 1; batchIndex >= 0; --batchIndex)
			{
				BatchTask batchTask = batchTaskList[batchIndex];
				for (int taskIndex = batchTask.Count - 1; taskIndex >= 0; --taskIndex)
				{
					TaskInfo task = batchTask.Items[taskIndex];
					this.Cancel(task, false);
				}
				this.batchTasks.Remove(batchTask.Identity);
				this.RaiseBatchTaskUpdate(batchTask.Device, TaskStatusEnum.Cancel);
			}
		}

		/// <summary>
		/// Applies only to tasks queued for the device. Going through OnTaskUpdate as Failed
		/// releases the slot and sets HasFailure, but the action stays queued.
		/// </summary>
		public void SetFail(TaskInfo task)
		{
			if (!this.GetTaskActions(task.Device.DeviceID).ContainsKey(task.Identify))
				return;
			task.Status = TaskStatusEnum.Failed;
			this.OnTaskUpdate(task, EventArgs.Empty);
		}

		public bool HasWaitTask(string strDeviceId)
		{
			return this.GetTaskActions(strDeviceId).ExistsStatus(TaskStatusEnum.Wait);
		}

		/// <summary>
		/// IsDeleting is set first, so the cancel below does not add to CompletedTaskCount. After
		/// the Deleted update, the receive entry and the database row are removed.
		/// </summary>
		public void Delete(TaskInfo task)
		{
			task.IsDeleting = true;
			if (!ObjectExtension.IsEmpty(task.BatchIdentity) && task.Status == TaskStatusEnum.Start && task.IsDownload)
				this.AddRemoveRecv(task.Identify);
			if (this.GetTaskActions(task.Device.DeviceID) is TaskActionCollection taskActionCollections && taskActionCollections.ContainsKey(task.Identify))
				this.Cancel(task, false);
			task.Status = TaskStatusEnum.Deleted;
			this.RaiseTaskUpdate(task);
			this.RemoveReceiveTask(task.Identify);
			AirFileTransferDB.Shares.DeleteFileTransfer(task.Identify);
		}

		public bool CheckExistsCloudTask(string deviceId, int id)
		{
			return this.GetTaskActions(deviceId).ExistsId(id);
		}

		public TaskInfo FindTask(string deviceId, string identify)
		{
			TaskInfo taskInfo = null;
			TaskActionCollection actionCollection = this.GetTaskActions(deviceId);
			if (actionCollection.ContainsKey(identify))
				taskInfo = actionCollection.GetValue(identify).Task;
			return taskInfo;
		}

		/// <summary>
		/// GetTaskActions never returns null, so this always returns the collection's count, which
		/// is 0 for a new device.
		/// </summary>
		public int TaskCount(string deviceId)
		{
			if (this.GetTaskActions(deviceId) is TaskActionCollection actionCollection)
				return actionCollection.Count;
			return 0;
		}

		public TaskActionCollection TaskList(string deviceId)
		{
			return this.GetTaskActions(deviceId);
		}

		private void OnScheduleTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// Stopping the timer here and restarting it in finally keeps ticks from overlapping,
			// and keeps the timer running after an exception.
			this.scheduleTimer.Stop();
			try
			{
				KeyValuePair<string, TaskActionCollection>[] devicePairs;
				lock (this.deviceTaskActions)
					devicePairs = this.deviceTaskActions.ToArray();
				// Adds to a device's queue and removals from it take the same lock, so the
				// walk below never meets a queue that changes under it.
				lock (this.deviceTaskActions)
				foreach (KeyValuePair<string, TaskActionCollection> keyValuePair in devicePairs)
				{
					// An action qualifies when its task is an upload, is not busy, and its device
					// has fewer than three busy tasks. With TaskCount at 2, the first such upload
					// takes the third slot, and no further upload starts for that device until a
					// slot is released.
					IEnumerable<TaskAction> source = keyValuePair.Value.Where<TaskAction>(aa =>
					{
						if (aa.Task.IsUpload && !aa.Task.IsBusy)
							return aa.Task.Device.TaskCount < 3;
						return false;
					});
					if (source.Any<TaskAction>())
					{
						// The first qualifying action in collection order.
						TaskAction taskAction = source.ToArray<TaskAction>()[0];
						if (!taskAction.Task.IsCancelled)
						{
							taskAction.Task.IsBusy = true;
							taskAction.Task.Device.TaskCount++;
							Log.Debug(DecodeHelper.Decode("zDjdtT5M21dkwp1vw+DAlH9xqHgTifl6ysm0nuaMuOw="), new object[3]
							{
								taskAction.Task.FileName,
								taskAction.Task.Device.DeviceID,
								taskAction.Task.Device.TaskCount
							});
						}
						else
							keyValuePair.Value.RemoveWithKey(taskAction.Task.Identify);
						// A cancelled task is removed from the queue without taking a slot, and
						// its action is still started.
						taskAction.Start();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, DecodeHelper.Decode("zDjdtT5M21dkwp1v0OfhmHeMqG0T/Xe7zNWl5fOS9glAFHXM1K4VWANY1OCMOQC4wXqpHzwNm3ueoqemI9FyRI57oVVoPA=="));
			}
			finally
			{
				this.scheduleTimer.Start();
			}
		}

		private void OnTaskUpdate(TaskInfo task, EventArgs e)
		{
			// Every update is stamped, whatever the status.
			task.CompletedTime = DateTime.Now;
			switch (task.Status)
			{
				case TaskStatusEnum.Start:
				case TaskStatusEnum.Queue:
				case TaskStatusEnum.Connecting:
					break;
				// Start, Queue and Connecting are not written to the database. Any other status is
				// saved, and a completed cloud upload gets an expiry seven days ahead.
				default:
					if (task.IsUpload && task.IsCloud && task.Status == TaskStatusEnum.Completed)
						task.ExpireTime = DateTime.Now.AddDays(7.0);
					AirFileTransferDB.Shares.UpdateFileTransfer(task);
					break;
			}
			Log.Debug(DecodeHelper.Decode("zDjdtT5M21dkwp1v0OfurX5yuGsTqYU7z9OlmA=="), new object[1]
			{
				task.ToString()
			});
			// A task received from no known device has no queue.
			TaskActionCollection actionCollection = task.Device == null ? null : this.GetTaskActions(task.Device.DeviceID);
			// Slot and queue bookkeeping applies only to tasks still held in their device's queue.
			if (actionCollection != null && actionCollection.ContainsKey(task.Identify))
			{
				switch (task.Status)
				{
					case TaskStatusEnum.Completed:
					case TaskStatusEnum.Failed:
					case TaskStatusEnum.Cancel:
					case TaskStatusEnum.SocketFailed:
					case TaskStatusEnum.LengthLimit:
					case TaskStatusEnum.CancelledByOther:
					case TaskStatusEnum.NotPermissions:
						// SocketFailed and LengthLimit keep the action in the collection so it can
						// be retried, and keep their slot until Continue or SetFail releases it;
						// for Nearby transfers without a space problem they are reported as
						// Failed instead, which releases the slot here as Failed does.
						switch (task.Status)
						{
							case TaskStatusEnum.SocketFailed:
							case TaskStatusEnum.LengthLimit:
								if (task.TransferFrom == AirTransferFrom.Nearby && !task.NotEnoughSpace)
								{
									task.Status = TaskStatusEnum.Failed;
									if (task.IsBusy)
										task.Device.TaskCount--;
								}
								break;
							default:
								// Completed, Cancel and CancelledByOther leave the queue, while
								// Failed and NotPermissions stay. Any busy task gives back its
								// slot, and CompletedTaskCount counts it unless it is being
								// deleted.
								if (task.Status != TaskStatusEnum.Failed && task.Status != TaskStatusEnum.NotPermissions)
									lock (this.deviceTaskActions)
										actionCollection.RemoveWithKey(task.Identify);
								if (task.IsBusy)
								{
									task.Device.TaskCount--;
									if (!task.IsDeleting)
										++actionCollection.CompletedTaskCount;
									Log.Information(DecodeHelper.Decode("zDjdtT5M21dkwp1v08O7mGhjqHUD3motyPivsQ=="), new object[5]
									{
										task.FileName,
										task.Device.DeviceID,
										task.Device.TaskCount,
										task.Status,
										task.IsBusy
									});
								}
								break;
						}
						// Every final status of a task that is not Text is handed to TaskCommit.
						if (task.Type != TaskTypeEnum.Text)
							TaskCommit.Shares.Add(task);
						break;
				}
				switch (task.Status)
				{
					case TaskStatusEnum.Failed:
					case TaskStatusEnum.NotPermissions:
						// HasFailure is only ever set here, never cleared.
						actionCollection.HasFailure = true;
						break;
				}
				if (task.Status == TaskStatusEnum.Completed)
					task.SetComplete();
				// The per-device handler sees the collection after any removal, and before Refresh
				// runs.
				Action<TaskInfo, TaskActionCollection> handler = this.taskUpdateForDeviceHandler;
				if (handler != null)
					handler(task, actionCollection);
				actionCollection.Refresh();
			}
			// A cancel that leaves the device with no waiting task resets its busy count to zero.
			if (task.Status == TaskStatusEnum.Cancel && task.Device != null && !this.HasWaitTask(task.Device.DeviceID))
				task.Device.TaskCount = 0;
			// A cancelled cloud download is cleared and saved again, so the stored row matches the
			// reset task.
			if (task.IsCloud && task.IsDownload && task.Status == TaskStatusEnum.Cancel)
			{
				task.Clear();
				AirFileTransferDB.Shares.UpdateFileTransfer(task);
			}
			this.RaiseTaskUpdate(task);
		}

		private void RaiseTaskUpdate(TaskInfo task)
		{
			// Completed and Deleted tasks leave the receive list before subscribers are notified.
			if (task.Status == TaskStatusEnum.Completed || task.Status == TaskStatusEnum.Deleted)
				this.RemoveReceiveTask(task.Identify);
			TaskActionDelegate handler = this.taskUpdateHandler;
			if (handler == null)
				return;
			handler(task, EventArgs.Empty);
		}

		private void RaiseBatchTaskUpdate(AirDevice device, TaskStatusEnum status)
		{
			// Copied to a local before the call, as in RaiseTaskUpdate.
			Action<AirDevice, TaskStatusEnum> handler = this.batchTaskUpdateHandler;
			if (handler == null)
				return;
			handler(device, status);
		}
	}
}
