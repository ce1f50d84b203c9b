/*
 * Models file transfers as a tree of AirFileTransItem objects, where a parent item groups child
 * items that share one AirFileBatchAttrible and report progress through the parent. Setting
 * TaskState is the main control path: it updates TransState and the timing marks, propagates Start
 * and Running up to the parent, cancels the connection delegate on Stop or Deleted, and calls
 * Finish on Completed. A child's aggregate properties return its parent's values, and the parent
 * sums its children under a lock on the Children list; ProgressValue and Speed are derived from
 * those sums. AirFileOperateArgs carries the inputs and state of one file operation, optionally
 * holding a TransItem, and can make a partial copy of itself by reflection.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web;
using Foundation;
using AppKit;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using ObjCRuntime;
using System.Xml.Serialization;
using System.Xml.XPath;
namespace GarroVik
{
	/// <summary>
	/// One instance is shared by a parent item and every child attached through AddChild, so a
	/// change to StopTrans or ApplyCode is seen by the whole batch.
	/// </summary>
	public class AirFileBatchAttrible
	{
		public int ApplyCode { get; set; }

		/// <summary>
		/// Reset to false whenever any item sharing this instance enters the Start task state.
		/// </summary>
		public bool StopTrans { get; set; }
	}

	/// <summary>
	/// AirFileItem is a child of AirFileOperateArgs
	/// it extend NSObject, used to charged by NSUrlConnection
	/// </summary>
	public class AirFileTransItem : NSObject
	{
		/// <summary>
		/// Elapsed-seconds mark at which CanUpdateUI last returned true.
		/// </summary>
		private double _dblSeconds = 0;

		public AirFileBatchAttrible TransInfo { get; set; }

		string _destPath = "";
		string _destFile = "";

		public AirFileNode Target { get; set; }
		public NSUrlConnection Collection { get; set; }
		public AirFileTransConnectionDataDelegate ConnectionDataDelegate { get; set; }
		public AirFileTransItem Parent { get; set; }
		public bool IsChecked { get; set; }
		/// <summary>
		/// Each item starts with its own batch attribute object; AddChild replaces it with the
		/// parent's.
		/// </summary>
		public AirFileTransItem()
		{
			TransTimeOut = 30;

			Identifier = Common.NewGuid();
			AllowsOnCallback = true;
			TransInfo = new AirFileBatchAttrible();
		}

		/// <summary>
		/// A trailing slash is appended to destPath if missing, e.g. "/tmp/out" with target name
		/// "a.txt" gives DestPath "/tmp/out/" and DestFile "/tmp/out/a.txt"; target must not be
		/// null because its Name is read.
		/// </summary>
		public AirFileTransItem(AirFileNode target, string destPath) : this()
		{
			Target = target;

			if (!destPath.EndsWith("/", StringComparison.OrdinalIgnoreCase))
				destPath = $"{destPath}/";

			_destPath = destPath;
			_destFile = Path.Combine(destPath, target.Name);
		}

		/// <summary>
		/// Same path handling as the previous constructor, but the file name is given explicitly
		/// instead of being taken from target.Name.
		/// </summary>
		public AirFileTransItem(AirFileNode target, string destPath, string destFileName) : this()
		{
			Target = target;

			if (!destPath.EndsWith("/", StringComparison.OrdinalIgnoreCase))
				destPath = $"{destPath}/";

			_destPath = destPath;
			_destFile = Path.Combine(destPath, destFileName);
		}

		/// <summary>
		/// Declared with new, so it runs only when called through an AirFileTransItem reference. It
		/// drops the child list without disposing the children themselves.
		/// </summary>
		public new void Dispose()
		{
			base.Dispose();

			if (Children != null)
			{
				Children.Clear();
				Children = null;
			}

			Target = null;
			DestNode = null;

			if (Collection != null)
				Collection.Dispose();
		}

		/// <summary>
		/// Sharing TransInfo and setting Parent makes the child's IsStoped, TotalTransSize and
		/// similar properties resolve through this item.
		/// </summary>
		public void AddChild(AirFileTransItem child)
		{
			if (Children == null)
				Children = new List<AirFileTransItem>();

			child.TransInfo = TransInfo;
			child.Parent = this;
			Children.Add(child);
		}


		public FileTransTypeEnum TransType { get; set; }
		public bool IsRetry { get; set; }
		public string Identifier { get; set; }
		public List<AirFileTransItem> Children { get; set; }
		public bool AllowsOnCallback { get; set; }

		public string DestFile
		{
			get { return _destFile; }
			set { _destFile = value; }
		}

		public string TempFile
		{
			get { return (DestFile + ".tmp"); }
		}

		public string DestPath
		{
			get { return _destPath; }
			set { _destPath = value; }
		}

		public AirFileNode DestNode { get; set; }
		AirCloudStateEnum _TransState = AirCloudStateEnum.None;
		/// <summary>
		/// On Start, the timing marks are reset. On Completed, a directory gets TransSize 1, and a
		/// child or leaf item is moved to TaskState Completed, which calls Finish. A root that has
		/// children keeps its current task state.
		/// </summary>
		public AirCloudStateEnum TransState
		{
			get { return _TransState; }
			set
			{
				_TransState = value;
				if (value == AirCloudStateEnum.Start)
				{
					_startTime = DateTime.Now;
					_lastTransTime = DateTime.Now;
				}
				else if (value == AirCloudStateEnum.Completed)
				{
					if (IsDirectory)
						TransSize = 1;

					if (Parent != null)
						TaskState = AirFileTaskStateEnum.Completed;

					if (Children == null)
						TaskState = AirFileTaskStateEnum.Completed;
				}
			}
		}

		public bool IsCanceled { get; set; }

		AirFileTaskStateEnum _taskState = AirFileTaskStateEnum.Wait;
		public AirFileTaskStateEnum TaskState
		{
			get { return _taskState; }
			set
			{
				_taskState = value;
				switch (value)
				{
					case AirFileTaskStateEnum.Stop:
					case AirFileTaskStateEnum.Deleted:
					case AirFileTaskStateEnum.Fail:
						// Stop, Deleted and Fail all mark the item finished, but only Stop and
						// Deleted cancel the connection delegate. The log line reads Target.Name,
						// so Target must be set here.
						IsFinish = true;
						if (value == AirFileTaskStateEnum.Stop || value == AirFileTaskStateEnum.Deleted)
						{
							if (ConnectionDataDelegate != null)
							{
								ConnectionDataDelegate.Cancel();
							}
						}

						Log.Debug("{0} File: {1} TaskTask: {2} Parent.TaskState: {3}", TransType, Target.Name, value, Parent == null ? "" : Parent.TaskState.ToString());
						break;
					case AirFileTaskStateEnum.Completed:
						Finish();
						break;
					case AirFileTaskStateEnum.Start:
						TransState = AirCloudStateEnum.Start;
						TransInfo.StopTrans = false;
						IsCanceled = false;
						IsFinish = false;
						_startTime = DateTime.Now;
						_lastTransTime = DateTime.Now;
						TransSize = 1;
						// The parent is pushed to Start only from Wait, so a parent that is
						// already running is not restarted.
						if (Parent != null && Parent.TaskState == AirFileTaskStateEnum.Wait)
						{
							Parent.TaskState = AirFileTaskStateEnum.Start;
						}
						break;
					case AirFileTaskStateEnum.Wait:
						// Returns the item to a fresh, unfinished state with no bytes counted.
						TransState = AirCloudStateEnum.None;
						IsCanceled = false;
						IsFinish = false;
						TransSize = 0;
						break;
					case AirFileTaskStateEnum.Running:
						TransState = AirCloudStateEnum.Running;
						if (Parent != null)
						{
							// Propagates upward only from Wait or Start, so a parent that is
							// Stopped, Failed or Completed keeps its state.
							if (Parent.TaskState == AirFileTaskStateEnum.Wait || Parent.TaskState == AirFileTaskStateEnum.Start)
							{
								Parent.TaskState = AirFileTaskStateEnum.Running;
							}
						}

						break;
					// Pause only stores the value, with no side effects.
					case AirFileTaskStateEnum.Pause:
						break;
				}
			}
		}

		public bool IsFinish { get; set; }

		public bool IsShowWindow { get; set; }

		/// <summary>
		/// For a child, IsStoped, IsRunning and IsFailed read the parent's state and ignore the
		/// child's own state.
		/// </summary>
		public bool IsStoped
		{
			get
			{
				if (Parent != null)
					return Parent.TaskState == AirFileTaskStateEnum.Stop || Parent.TaskState == AirFileTaskStateEnum.Deleted;

				return TaskState == AirFileTaskStateEnum.Stop || TaskState == AirFileTaskStateEnum.Deleted;
			}
		}

		public bool IsRunning
		{
			get
			{
				if (Parent != null)
					return Parent.TaskState == AirFileTaskStateEnum.Running;

				return TaskState == AirFileTaskStateEnum.Running;
			}
		}

		public bool IsFailed
		{
			get
			{
				if (Parent != null)
					return Parent.TaskState == AirFileTaskStateEnum.Fail;

				return TaskState == AirFileTaskStateEnum.Fail;
			}
		}

		DateTime _lastTransTime = DateTime.Now;

		public DateTime LastTransTime
		{
			get { return _lastTransTime; }
			set { _lastTransTime = value; }
		}

		/// <summary>
		/// Indicates if a task can be paused
		/// </summary>
		/// <value><c>true</c> if can stop task; otherwise, <c>false</c>.</value>
		public bool CanStopTask
		{
			get
			{
				// True if this item, or any child, is Running or Waiting.
				if (TaskState == AirFileTaskStateEnum.Running || TaskState == AirFileTaskStateEnum.Wait)
					return true;

				if (Children != null)
					return Children.Any(a => a.TaskState == AirFileTaskStateEnum.Running || a.TaskState == AirFileTaskStateEnum.Wait);

				return false;
			}
		}

		/// <summary>
		/// Indicates if a task can be run
		/// </summary>
		/// <value><c>true</c> if can retry task; otherwise, <c>false</c>.</value>
		public bool CanRetryTask
		{
			get
			{
				// True if this item, or any child, has Failed or been Stopped.
				if (TaskState == AirFileTaskStateEnum.Fail || TaskState == AirFileTaskStateEnum.Stop)
					return true;

				if (Children != null)
					return Children.Any(a => a.TaskState == AirFileTaskStateEnum.Fail || a.TaskState == AirFileTaskStateEnum.Stop);

				return false;
			}
		}

		public string SourceFile { get; set; }

		bool _skip;
		/// <summary>
		/// Setting this to true first completes the task, which runs Finish and sets TransSize to
		/// FileSize, and then stores the flag. Setting it to false only stores the flag.
		/// </summary>
		public bool WillSkip
		{
			get { return _skip; }
			set
			{
				if (value)
				{
					TaskState = AirFileTaskStateEnum.Completed;
				}

				_skip = value;
			}
		}

		public bool WillReplace { get; set; }

		long _fileSize = 0;
		public long FileSize
		{
			get
			{
				// Falls back to Target.Size while the stored size is 0. An explicit non-zero
				// assignment overrides it, and assigning 0 re-enables the fallback.
				if (_fileSize == 0)
				{
					if (Target != null)
					{
						_fileSize = Target.Size;
					}
				}

				return _fileSize;
			}
			set { _fileSize = value; }
		}

		public int FileCount { get; set; }
		public int CompletedCount { get; set; }

		/// <summary>
		/// For a parent, this sums only the children still in Wait, so running or partly sent
		/// children add nothing. A leaf returns its full FileSize whatever its state.
		/// </summary>
		public long RemainingTransSize
		{
			get
			{
				var size = (long)0;
				size = FileSize;
				if (Children != null && Children.Count > 0)
				{
					lock (Children)
					{
						size = Children.Where(a => a.TaskState == AirFileTaskStateEnum.Wait).Sum(a => a.FileSize);
					}
				}

				return size;
			}
		}

		public long SingleMaxFileSize
		{
			get
			{
				var size = (long)0;
				size = FileSize;
				if (Children != null && Children.Count > 0)
				{
					lock (Children)
					{
						// DefaultIfEmpty gives 0 when no child is waiting, instead of Max throwing
						// on an empty sequence.
						size = Children.Where(a => a.TaskState == AirFileTaskStateEnum.Wait).Select(a => a.FileSize).DefaultIfEmpty(0).Max();
					}
				}

				return size;
			}
		}

		long _totalSize = 0;
		/// <summary>
		/// Cached after the first non-zero result: a child takes its parent's total, and a root
		/// sums all children. Children added after that first read are not reflected, and a result
		/// of 0 is recomputed on every read.
		/// </summary>
		public long TotalFileSize
		{
			get
			{
				if (_totalSize == 0)
				{
					var size = FileSize;
					if (Parent != null)
						size = Parent.TotalFileSize;
					else
					{
						if (Children != null && Children.Count > 0)
						{
							lock (Children)
							{
								size = Children.Sum(a => a.FileSize);
							}
						}
					}

					_totalSize = size;
				}

				return _totalSize;
			}
			set { _totalSize = value; }
		}

		public long TransSize { get; set; }

		/// <summary>
		/// Not cached. Every child reports the root's sum, so all items in a batch show batch-wide
		/// byte counts.
		/// </summary>
		public long TotalTransSize
		{

			get
			{
				var size = TransSize;
				if (Parent != null)
					size = Parent.TotalTransSize;
				else
				{
					if (Children != null && Children.Count > 0)
					{
						lock (Children)
						{
							size = Children.Sum(a => a.TransSize);
						}
					}
				}

				return size;
			}
		}

		/// <summary>
		/// Sums each child's own duration rather than wall-clock time. A total of 0 is raised to 1,
		/// so getSpeed never divides by zero.
		/// </summary>
		public double TotalTransSeconds
		{

			get
			{
				var size = TransSeconds;
				if (Parent != null)
					size = Parent.TotalTransSeconds;
				else
				{
					if (Children != null && Children.Count > 0)
					{
						lock (Children)
						{
							size = Children.Sum(a => a.TransSeconds);
						}
					}
				}

				if (size == 0)
					size = 1d;

				return size;
			}
		}

		public double TransSeconds
		{
			get
			{
				// _transSeconds stays -1 until Finish freezes it. Until then, the value is the gap
				// between the start mark and LastTransTime, so it grows only as callers update
				// LastTransTime.
				if (_transSeconds == -1)
					if (WillSkip)
					{
						return this.FileSize / 500000;
					}
					else
						return (_lastTransTime - _startTime).TotalSeconds;
				else
					return _transSeconds;
			}
		}
		/// <summary>
		/// Same shape as TotalFileSize but recomputed on every read rather than cached.
		/// </summary>
		public long TotalTransFileSize
		{
			get
			{
				var size = FileSize;
				if (Parent != null)
					size = Parent.TotalTransFileSize;
				else
				{
					if (Children != null && Children.Count > 0)
					{
						lock (Children)
						{
							size = Children.Sum(a => a.FileSize);
						}
					}
				}

				return size;
			}
		}

		/// <summary>
		/// Setting TransSize to FileSize makes a finished item count fully toward progress. The
		/// elapsed time is frozen here.
		/// </summary>
		public void Finish()
		{
			TransSize = this.FileSize;
			IsFinish = true;
			_transSeconds = (_lastTransTime - _startTime).TotalSeconds;
		}

		public int ProgressValue
		{
			get
			{
				if (TaskState == AirFileTaskStateEnum.Fail
				|| TaskState == AirFileTaskStateEnum.Stop
				|| TaskState == AirFileTaskStateEnum.Deleted)
				{
					return 0;
				}

				// Multiplies before dividing in long arithmetic, e.g. 250 of 1000 bytes gives
				// 25000 / 1000 = 25.
				if (TotalTransFileSize != 0)
					return (int)(TotalTransSize * 100 / TotalTransFileSize);
				else
					return 0;
			}
		}

		public string Speed
		{
			get
			{
				// Recomputes at most about once a second.
				if (_speed.IsEmpty() || DateTime.Now.Subtract(_speedTime).TotalSeconds >= 1)
				{
					_speedTime = DateTime.Now;
					_speed = getSpeed();
					Console.WriteLine($"speed={_speed}");
				}

				return _speed;
			}
		}

		/// <summary>
		/// Bytes per second, e.g. 3,000,000 bytes over 2 seconds formats 1,500,000. Right after
		/// Start, TransSize is 1 and the seconds are floored to 1, giving exactly 1, which returns
		/// an empty string.
		/// </summary>
		private string getSpeed()
		{
			var bSpeed = TotalTransSize / TotalTransSeconds;

			Console.WriteLine($"--->TotalTransSize={TotalTransSize},TotalTransSeconds={TotalTransSeconds}");

			if (bSpeed == 1 || bSpeed <= 0)
				return "";

			return FileHelper.FormatFileSizeForSpeed((long)bSpeed) + "/s";
		}

		/// <summary>
		/// Reading this has a side effect: it returns true at most once per elapsed second since
		/// the start time, and each true read advances the mark. Separate callers therefore share
		/// one throttle.
		/// </summary>
		public bool CanUpdateUI
		{
			get
			{
				var seconds = DateTimeHelper.GetCostSeconds(_startTime);
				bool secondElapsed = (seconds - _dblSeconds) >= 1;
				if (secondElapsed)
					_dblSeconds = seconds;

				return secondElapsed;
			}
		}

		DateTime _startTime = DateTime.Now;

		public DateTime StartTime
		{
			get { return _startTime; }
		}

		/// <summary>
		/// For a leaf, true when Completed or Deleted. With children, true only when every child is
		/// complete (checked recursively), and the item's own state is ignored.
		/// </summary>
		public bool IsCompleted
		{
			get
			{
				bool status = TaskState == AirFileTaskStateEnum.Completed || TaskState == AirFileTaskStateEnum.Deleted;

				if (Children != null && Children.Count > 0)
				{
					lock (Children)
					{
						status = Children.Count(a => a.IsCompleted) == Children.Count;
					}
				}

				return status;
			}
		}

		long _maxSingleSize = 0;
		/// <summary>
		/// Cached like TotalFileSize. This considers all children whatever their state, unlike
		/// SingleMaxFileSize, which looks only at waiting ones.
		/// </summary>
		public long MaxFileSize
		{
			get
			{
				if (_maxSingleSize == 0)
				{
					var size = FileSize;
					if (Children != null && Children.Count > 0)
					{
						lock (Children)
						{
							size = Children.Max(a => a.FileSize);
						}
					}

					_maxSingleSize = size;
				}

				return _maxSingleSize;
			}
			set { _maxSingleSize = value; }
		}

		public bool IsDirectory { get; set; }
		public bool HasEnumSubDirectory { get; set; }

		public int TryCount { get; set; }
		/// <summary>
		/// -1 means the elapsed time has not been frozen by Finish yet.
		/// </summary>
		double _transSeconds = -1;
		string _speed = "";
		DateTime _speedTime = DateTime.Now;
		public int TransTimeOut { get; set; }

		public bool CanShowNotify { get; set; }
		public ThreadItem TaskThread { get; set; }
		/// <summary>
		/// Exceptions are swallowed; if the connection's Cancel throws, IsCanceled stays false.
		/// </summary>
		public void Cancel()
		{
			try
			{
				if (Collection != null)
				{
					Collection.Cancel();

				}

				IsCanceled = true;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Cancels the connection like Cancel, but leaves IsCanceled unchanged.
		/// </summary>
		public void StopCollection()
		{
			try
			{
				if (Collection != null)
				{
					Collection.Cancel();
				}
			}
			catch
			{
			}
		}

		public void Reset()
		{
			_startTime = DateTime.Now;
			_lastTransTime = DateTime.Now;
			TransSize = 0;
			// The Wait state also clears IsCanceled and IsFinish and sets TransState to None.
			TaskState = AirFileTaskStateEnum.Wait;

		}

		public void Start()
		{
			try
			{
				// The state change runs first, resetting timing and propagating to the parent,
				// before the connection is started. Failures are logged, not rethrown.
				TaskState = AirFileTaskStateEnum.Start;
				if (Collection != null)
				{
					Collection.Start();

				}

				Console.WriteLine($"Start Item -> {SourceFile}");
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirFileTransItem->Start");
			}
		}
	}

	/// <summary>
	/// AirFileOperateArgs used by more convenience
	/// such as new file , delete , copy , cut , drag ...
	/// and transFile( download or upload )
	/// </summary>
	public class AirFileOperateArgs
	{
		/// <summary>
		/// Only drops references and clears lists; TransItem and Adapter are not disposed.
		/// </summary>
		public void Dispose()
		{
			OriginalNode = null;
			Tag = null;
			OperateCatalog = null;
			Target = null;
			_adapter = null;
			TransItem = null;

			if (SourceFiles != null)
				SourceFiles.Clear();

			SourceFiles = null;

			if (RefreshNodes != null)
			{
				RefreshNodes.Clear();
			}

			RefreshNodes = null;
		}



		/// <summary>
		/// Copies only the named properties that have both a getter and a setter, sharing
		/// references such as Target. Adapter, Operate, TransItem and SourceFiles are not copied.
		/// AllowsCallback and ShowNotify come out true from the default constructor. On an
		/// exception, the copy made so far is returned.
		/// </summary>
		public AirFileOperateArgs Clone()
		{
			var bResult = new AirFileOperateArgs();
			try
			{
				var bType = bResult.GetType();
				var bFiels = new string[] { "FileSize", "ReceivedSize", "State", "CreateTime", "SourceFile", "Message", "Target", "DestFile" };
				foreach (var bField in bFiels)
				{
					var bPropertyInfo = bType.GetProperty(bField);
					if (bPropertyInfo != null && bPropertyInfo.CanWrite && bPropertyInfo.CanRead)
					{
						var bValue = bPropertyInfo.GetValue(this);
						bPropertyInfo.SetValue(bResult, bValue);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), "AirFileOperateArgs.Clone");
			}

			return bResult;
		}


		/// <summary>
		/// error message
		/// </summary>
		/// <value>The get message.</value>
		public string Message { get; set; }

		/// <summary>
		/// Operate Type
		/// NOTE : set AirFileOption Operate will accept value if not None
		/// </summary>
		/// <value>The operate.</value>
		public AirFileOperateEnum Operate { get; set; }

		public bool IsDownloadOperate
		{
			get
			{
				// True for the three download variants.
				return Operate == AirFileOperateEnum.Download || Operate == AirFileOperateEnum.DownloadPhoto || Operate == AirFileOperateEnum.DownloadThumbnail;

			}

		}


		/// <summary>
		/// Fetch Operate Type
		/// </summary>
		/// <value>The call from.</value>
		public AirFileOperateEnum CallFrom { get; set; }

		/// <summary>
		/// trans state used only when IRecvTransFile check
		/// from AirF3FeedService->RecvTransFile->AddTask->_f3Service.TaskMgr.Create
		/// </summary>
		/// <value>The state.</value>
		public AirCloudStateEnum State { get; set; }

		public bool ShowNotify { get; set; }

		public AirCloudStateEnum LastState { get; set; }

		/// <summary>
		/// Specifys the transfer file property
		/// It contains a child item collection 
		/// </summary>
		/// <value>The trans item.</value>
		public AirFileTransItem TransItem { get; set; }


		/// <summary>
		/// Trans file used
		/// </summary>
		/// <value>The destinationFileName.</value>
		public string DestFile { get; set; }

		/// <summary>
		/// not use
		/// </summary>
		/// <value><c>true</c> if this instance is refresh root; otherwise, <c>false</c>.</value>
		public bool IsRefreshRoot { get; set; }

		public string SourceFile { get; set; }

		/// <summary>
		/// Gets or sets the source files.
		/// contain a group of source file to copy , move or delete
		/// </summary>
		/// <value>The source files.</value>
		public List<AirFileNode> SourceFiles { get; set; }

		/// <summary>
		/// send Operation-Finish notification
		/// used by RefreshNodes
		/// </summary>
		/// <value>The refresh nodes.</value>
		public List<String> RefreshNodes { get; set; }

		/// <summary>
		/// Send a Operation-Finish notification while is true
		/// </summary>
		/// <value><c>true</c> if this instance is refresh; otherwise, <c>false</c>.</value>
		public bool IsRefresh { get; set; }

		/// <summary>
		/// Move and cut operate , this is target file catalog
		/// </summary>
		/// <value>The operate catalog.</value>
		public AirFileNode OperateCatalog { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is cut.
		/// </summary>
		/// <value><c>true</c> if this instance is cut; otherwise, <c>false</c>.</value>
		public bool IsCut { get; set; }

		public string HashCode { get; set; }

		public string TempFile
		{
			get { return DestFile + ".tmp"; }
		}

		public object Tag { get; set; }

		public long CreateTime { get; set; }

		public long FileSize { get; set; }

		public long ContentLength { get; set; }

		public int CompletedCount { get; set; }
		/// <summary>
		/// 是否允许执行 On..callback..的委托,,.
		/// 因为某一个文件被取消,，，其parent和兄弟节点也会被取消
		/// 所以为了让其不影响外部调用，使用AllowsCallback来允许委托的执行
		/// </summary>
		/// <value><c>true</c> if allows callback; otherwise, <c>false</c>.</value>
		public bool AllowsCallback { get; set; }

		/// <summary>
		/// Gets or sets the original node.
		/// it specifys the file that you will operate
		/// and target is AirFileOption.Catalog
		/// </summary>
		/// <value>The original node.</value>
		public AirFileNode OriginalNode { get; set; }

		/// <summary>
		/// Indicates received size aleady
		/// </summary>
		/// <value>The size of the received.</value>
		public long ReceivedSize { get; set; }

		public long WriteSize { get; set; }

		AirFileNode _target;
		/// <summary>
		/// Either the destination of copied or moved files , or the file for change file attribute , or the file delete
		/// </summary>
		/// <value>The target.</value>
		public AirFileNode Target
		{
			get { return _target; }
			set { _target = value; }
		}

		AirFileAdapter _adapter;
		/// <summary>
		/// Read-only and set only by the constructors that take an adapter; the default constructor
		/// and Clone leave it null.
		/// </summary>
		public AirFileAdapter Adapter { get { return _adapter; } }

		public int ProgressValue { get; set; }

		public AirFileOperateArgs()
		{
			AllowsCallback = true;
			ShowNotify = true;
		}

		/// <summary>
		/// Only this constructor stamps CreateTime; the others leave it 0.
		/// </summary>
		public AirFileOperateArgs(AirFileOperateEnum operate, AirFileAdapter adapter, AirFileNode target, string sourceFile, string destFile) : this()
		{
			Operate = operate;
			_target = target;
			_adapter = adapter;
			DestFile = destFile;
			SourceFile = sourceFile;
			CreateTime = DateTimeHelper.CurrentUnixMilliseconds;
		}

		public AirFileOperateArgs(AirFileOperateEnum operate, AirFileAdapter adapter, AirFileNode target, AirCloudStateEnum state, string sourcefile) : this()
		{
			Operate = operate;
			_target = target;
			_adapter = adapter;
			State = state;
			SourceFile = sourcefile;
		}

		public AirFileOperateArgs(AirFileOperateEnum operate, AirFileAdapter adapter, AirFileNode target, AirCloudStateEnum state) : this()
		{
			Operate = operate;
			_target = target;
			_adapter = adapter;
			State = state;
		}

		/// <summary>
		/// Both Set overloads return this, so a state change can be chained or passed on inline.
		/// </summary>
		public AirFileOperateArgs Set(AirCloudStateEnum state)
		{
			State = state;
			return this;
		}

		public AirFileOperateArgs Set(AirCloudStateEnum state, string message)
		{
			State = state;
			Message = message;
			return this;
		}

		/// <summary>
		/// Compress & Extract & StartIntent
		/// old version not use
		/// </summary>
		/// <param name="operate">Operate.</param>
		/// <param name="target">Target.</param>
		public AirFileOperateArgs(AirFileOperateEnum operate, AirFileNode target) : this()
		{
			this.Operate = operate;
			_target = target;
		}


	}
}
