/*
 * Holds the state of one transfer item: file identity, size, progress, status, device, cloud
 * credentials and media fields. It also derives display state codes, file type, icon names and
 * flags such as CanDelete, IsRunning and IsValid. The parameterless constructor sets the defaults,
 * and the other constructors chain to it before setting direction and device. Clear resets an item
 * for another run on the main thread, and SetComplete fills progress to the full size and can
 * delete the source file. Identify falls back to Pid, which BatchTask sends as unique_id.
 */
using System;
using AppKit;
using System.IO;
using CoreGraphics;
using System.Collections.Generic;
using Foundation;

namespace GarroVik
{
	public class TaskInfo
	{
		/// <summary>
		/// Chains to the parameterless constructor so every default is set before the direction is
		/// applied.
		/// </summary>
		public TaskInfo (bool isDownload)
			: this()
		{
			this.IsDownload = isDownload;
		}

		public TaskInfo (bool isDownload, AirDevice device)
			: this()
		{
			this.IsDownload = isDownload;
			this.Device = device;
		}

		/// <summary>
		/// Gives Clear access to BeginInvokeOnMainThread.
		/// </summary>
		private NSObject _invokeObj = new NSObject ();
		/// <summary>
		/// Stays empty until set or until Identify is read, which fills it from Pid.
		/// </summary>
		private string _Identify = "";
		#region 从NearBy发起的传输任务
		public AirTransferFrom TransferFrom {get;set;} = AirTransferFrom.Unknow;
		#endregion

		public TaskInfo ()
		{
			this.FeedbackId = 0;
			this.Speed = "0KB/s";
			this.FileName = String.Empty;
			this.FilePath = String.Empty;
			this.Image = null;
			this.ProgressValue = 0;
			this.Status = TaskStatusEnum.Wait;
			this.FileSize = 0;
			this.Device = null;
			this.Url = String.Empty;
			this.Type = TaskTypeEnum.File;
			this.CreateTime = DateTime.Now;
			this.CompletedTime = this.CreateTime;
			// Items expire seven days after creation; CanDelete treats waiting cloud downloads
			// past this time as deletable.
			this.ExpireTime = DateTime.Now.AddDays (7);
			this.Body = String.Empty;
			this.AllowsRetry = true;
			this.ProgressSize = 0;
			this.CompleteBlockSize = 0;
			this.CloudType = "l";
			this.CloudToken = String.Empty;
			this.CloudKey = String.Empty;
			this.CloudBucket = String.Empty;
			// Pid from DateTimeHelper.CurrentPid becomes the default Identify.
			this.Pid = DateTimeHelper.CurrentPid;
			this.IsCancelled = false;
			this.IsNearbyRetry = false;
			this.BatchIdentity = String.Empty;
			this.HasBatchVerify = false;
			this.TransferFrom = AirTransferFrom.Unknow;
			this.SizeLimit = true;
			this.BlockExtra = null;
			this.Error = String.Empty;
			Thumb_Url = "";
			Download_Url = "";
			Duration = 0.0;
		}

		/// <summary>
		/// Copies path, name, size, completion time, children, progress, speed and URL from another
		/// task. Status, device, cloud fields and identity keep their current values. Children is a
		/// reference assignment, so both tasks share one list.
		/// </summary>
		public void Update (TaskInfo task)
		{
			this.FilePath = task.FilePath;
			this.FileName = task.FileName;
			this.FileSize = task.FileSize;
			this.CompletedTime = task.CompletedTime;
			this.Children = task.Children;
			this.ProgressSize = task.ProgressSize;
			this.ProgressValue = task.ProgressValue;
			this.Speed = task.Speed;
			this.Url = task.Url;
		}


		/// <summary>
		/// Off the main thread, this queues itself onto the main thread and returns at once, so the
		/// reset is not yet visible to the caller. Downloads lose their cloud type, token and key,
		/// while uploads keep them. Status returns to Wait and CompletedTime to now.
		/// </summary>
		public void Clear ()
		{
			if (!NSThread.IsMain) {
				_invokeObj.BeginInvokeOnMainThread (Clear);
				return;
			}

			this.Error = String.Empty;
			this.IsBusy = false;
			this.Speed = "0KB/s";
			this.ProgressSize = 0;
			this.ProgressValue = 0;
			this.NotEnoughSpace = false;

			if (this.IsDownload) {
				this.CloudType = "l";
				this.CloudToken = String.Empty;
				this.CloudKey = String.Empty;
			}
			this.CompletedTime = DateTime.Now;
			this.Status = TaskStatusEnum.Wait;
		}

		/// <summary>
		/// Sets CompletedSize to exactly FileSize. For example, FileSize 5000 with ProgressSize
		/// 1200 and CompleteBlockSize 3000 ends as 5000 + 0.
		/// </summary>
		public void SetComplete ()
		{
			this.ProgressValue = 100;
			this.CompleteBlockSize = 0;
			this.ProgressSize = this.FileSize;
			this.Status = TaskStatusEnum.Completed;

			if (this.WhenCompleteDeleteSourceFile) {
				Log.Information("SetComplete->FeedbackId={0},Delete File->{1}",this.FeedbackId,this.FilePath);
				this.FilePath.DeleteFile ();
			}
		}

		/// <summary>
		/// Maps Status to a TaskStateKey code. A waiting audio item reports Transmitting.
		/// Connecting, SocketFailed and LengthLimit all show as Connecting. Statuses with no case
		/// here, such as Deleted, return 0.
		/// </summary>
		public int GetState ()
		{
			int state = 0;
			switch (this.Status) {
			case TaskStatusEnum.Wait:
				state = this.Type == TaskTypeEnum.Audio ? TaskStateKey.Transmitting : TaskStateKey.Waiting;
				break;
			case TaskStatusEnum.Start:
				state = TaskStateKey.Transmitting;
				break;
			case TaskStatusEnum.Completed:
				// A completed, unread, downloaded audio item gets UnreadStatus so it can be shown
				// differently; every other completion gets Success.
				state = this.Type == TaskTypeEnum.Audio && !this.IsRead && this.IsDownload ? TaskStateKey.UnreadStatus : TaskStateKey.Success;
				break;
			case TaskStatusEnum.Failed:
			case TaskStatusEnum.NotPermissions:
				state = TaskStateKey.Failure;
				break;
			case TaskStatusEnum.Cancel:
				state = TaskStateKey.Cancel;
				break;
			case TaskStatusEnum.Connecting:
			case TaskStatusEnum.SocketFailed:
			case TaskStatusEnum.LengthLimit:
				state = TaskStateKey.Connecting;
				break;
			case TaskStatusEnum.Refused:
				state = TaskStateKey.RefusedAccept;
				break;
			case TaskStatusEnum.CancelledByOther:
				state = TaskStateKey.CancelsSending;
				break;
			case TaskStatusEnum.Playing:
				state = TaskStateKey.StatePlay;
				break;

			}
			return state;
		}

		/// <summary>
		/// An empty value triggers a fill from Pid, so setting "" makes the next read return Pid as
		/// a string again.
		/// </summary>
		public string Identify {
			get {
				if (_Identify.IsEmpty ()) {
					_Identify = this.Pid.ToString ();
				}
				return _Identify;
			}
			set {
				_Identify = value;
			}
		}

		public AppKit.NSImage Image{ get; set; }

		public TaskTypeEnum Type{ get; set; }

		public string TaskID{ get; set; }

		public string FileName{ get; set; }

		public string FilePath{ get; set; }

		public string Body{ get; set; }

		public long FileSize{ get; set; }

		public AirDevice Device{ get; set; }

		public string Speed { get; set; }


		public TaskStatusEnum Status{ get; set; }

		public long ProgressSize{ get; set; }

		public long CompleteBlockSize { get; set; }

		/// <summary>
		/// the current task completed length
		/// </summary>
		/// <value>The completed size.</value>
		public long CompletedSize
		{ 
			get{ 
				return ProgressSize + CompleteBlockSize; 
			} 
		}

		public int FeedbackId { get; set; }

		public bool WhenCompleteDeleteSourceFile { get; set; }

		#region Cloud
		public bool IsCloud{ get; set; }

		public bool IsDownload{ get; set; }

		/// <summary>
		/// Derived only from IsDownload; there is no separate upload flag.
		/// </summary>
		public bool IsUpload{ get { return !this.IsDownload; } }

		public string Url { get; set; }

		public string Multipart_Data { get; set; }

		public string UploadAuth_Data { get; set; }

		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="GarroVik.TaskInfo"/> allows retry.
		/// </summary>
		/// <value><c>true</c> if allows retry; otherwise, <c>false</c>.</value>
		public bool AllowsRetry { get; set; }

		#region Cloud 信息
		public string CloudType { get; set; }

		public string CloudToken { get; set; }

		public string CloudKey { get; set; }

		public int CloudID { get; set; }

		public string CloudHash { get; set; }

		public string CloudBucket { get; set; }
		#endregion

		public DateTime CreateTime{ get; set; }

		public DateTime CompletedTime{ get; set; }

		public bool IsDirectory{ get; set; }

		public List<String> Children{ get; set; }

		public bool IsFromMainForm{ get; set; }

		public int AuthCostTime{ get; set; }

		public DateTime ExpireTime{ get; set; }

		public bool NotEnoughSpace{ get; set; }

		public bool IsBusy { get; set; }

		/// <summary>
		/// 同一批次标识
		/// </summary>
		/// <value>The batch identity.</value>
		public string BatchIdentity{ get; set; }

		/// <summary>
		/// 是否是重试
		/// </summary>
		/// <value><c>true</c> if is retry; otherwise, <c>false</c>.</value>
		public bool IsRetry { get; set; }

		/// <summary>
		/// 是否到达任务管理器
		/// </summary>
		/// <value><c>true</c> if is cancelled; otherwise, <c>false</c>.</value>
		public bool IsCancelled { get; set; }

		/// <summary>
		/// 取消正在进行
		/// </summary>
		/// <value><c>true</c> if is cancel running; otherwise, <c>false</c>.</value>
		public bool IsCancelRunning { get; set; }

		public bool IsDeleting { get; set; }

		public bool IsNearbyRetry { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="GarroVik.TaskInfo"/> has batch verify.
		/// </summary>
		/// <value><c>true</c> if has batch verify; otherwise, <c>false</c>.</value>
		public bool HasBatchVerify { get; set; } 

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="GarroVik.TaskInfo"/> is size limit.
		/// </summary>
		/// <value><c>true</c> if is size limit; otherwise, <c>false</c>.</value>
		public bool SizeLimit { get; set; } 

		/// <summary>
		/// 增量块完成大小
		/// </summary>
		/// <value>The bytes written.</value>
		public int BytesWritten { get; set; }

		/// <summary>
		/// 是否是电检块的子项
		/// </summary>
		/// <value><c>true</c> if is block child; otherwise, <c>false</c>.</value>
		public bool IsBlockChild { get; set; }

		public bool IsBlock { get; set; }

		/// <summary>
		/// The error.
		/// </summary>
		public string Error{ get; set; }

		public long Pid{ get; set; }

		public BlkputExtra BlockExtra { get; set; }

		/// <summary>
		/// Both compare CloudType against shared constants, while IsAmazonaws below compares
		/// against the literal "a".
		/// </summary>
		public bool IsAmsCloud => CloudType.Compare(Constants.AMS);
		public bool IsLocalCloud => CloudType.Compare(Constants.LOCAL);

		public bool IsAmazonaws
		{
			get{ 
				return this.CloudType.Compare ("a"); 
			}
		}

		public long TaskIndex { get; set; }

		public TaskAction TaskAction { get; set; }

		#region Media

		public string Thumb_Url { get; set; }
		public string Download_Url { get; set; }
		public double Duration { get; set; }

		private TaskFileTypeEnum _fileType = TaskFileTypeEnum.None;
		/// <summary>
		/// Computed from the extension only while the cached value is None and FileName is
		/// non-empty, then cached. A later FileName change does not recompute it unless FileType is
		/// set back to None. "Photo.JPG" gives "jpg", which maps to Picture. "note.amr" maps to
		/// Audio, and anything else maps to File.
		/// </summary>
		public TaskFileTypeEnum FileType {
			get {
				if ((_fileType == TaskFileTypeEnum.None) && this.FileName.IsNotEmpty ()) {
					TaskFileTypeEnum fileType = TaskFileTypeEnum.File;
					var ext=Path.GetExtension (this.FileName).ToLower().TrimStart(new char[]{'.'});
					switch (ext ) {
					case "bmp":
					case "png":
					case "jpg":
					case "gif":
					case "jpeg":
					case "tif":
					case "tiff":
					case "jp2":
						{
							fileType = TaskFileTypeEnum.Picture;
						}
						break;
					case "amr":
						{
							fileType = TaskFileTypeEnum.Audio;
						}
						break;
				
					default:
						{
							fileType = TaskFileTypeEnum.File;
						}
						break;
					}
					_fileType = fileType;
				}
				return _fileType;
			}
			set {
				_fileType = value;
			}
		}

		public override string ToString ()
		{
			// A null Device shows as an empty name.
			return string.Format ("Device:{3};FileName:{2};Status:{0};CompletedTime:{1},TransferFrom:{4}", Status, CompletedTime, this.FileName, Device?.Name, this.TransferFrom);
		}
		#endregion

		/// <summary>
		/// Finished states are deletable, and so are cloud downloads still in Wait after ExpireTime
		/// has passed.
		/// </summary>
		public bool CanDelete
		{
			get{ 
				return this.Status == TaskStatusEnum.Completed
				|| this.Status == TaskStatusEnum.Failed
				|| this.Status == TaskStatusEnum.Cancel
					|| this.Status == TaskStatusEnum.CancelledByOther
					|| this.Status == TaskStatusEnum.Refused
					|| (this.IsDownload && this.IsCloud && this.Status == TaskStatusEnum.Wait
					&& this.ExpireTime < DateTime.Now);
			}
		}

		/// <summary>
		/// The "a" cloud type also requires a bucket; every other type needs only type, key and
		/// token to be non-empty.
		/// </summary>
		public bool IsValid
		{
			get{
				if (this.IsAmazonaws) {
					return this.CloudType.IsNotEmpty () && this.CloudKey.IsNotEmpty () 
					&& this.CloudToken.IsNotEmpty () && this.CloudBucket.IsNotEmpty ();
				}

				return this.CloudType.IsNotEmpty () && this.CloudKey.IsNotEmpty () && this.CloudToken.IsNotEmpty ();
			}
		}

		/// <summary>
		/// False once the task is cancelled, deleted or flagged IsCancelled, regardless of the
		/// other states.
		/// </summary>
		public bool IsNotCancel
		{
			get{
				return this.Status != TaskStatusEnum.Cancel
				&& this.Status != TaskStatusEnum.Deleted
				&& !this.IsCancelled;
			}
		}

		/// <summary>
		/// Wait and SocketFailed count as running alongside Connecting and Start.
		/// </summary>
		public bool IsRunning
		{
			get{
				return this.Status == TaskStatusEnum.Wait
				|| this.Status == TaskStatusEnum.Connecting
					|| this.Status == TaskStatusEnum.Start
					|| this.Status == TaskStatusEnum.SocketFailed;
			}
		}

        #region Icon

        /// <summary>
        /// With realPath false, this returns a bundled asset name such as "file_zip". With realPath
        /// true, it returns a file path. For non-image types, that path is file_&lt;ext&gt;.png
        /// when LocalImage finds it and the category icon otherwise. A finished image uses the
        /// picture file itself if it exists, or the no-image icon.
        /// </summary>
        public string GetDefaultIcon (bool realPath = false)
		{
			var ext=Path.GetExtension (this.FileName).ToLower ().TrimStart ('.');
			string imgFile = string.Empty;
			string normalFileName = "";
			// Stays true for uploads; only a download not yet Completed clears it, so such
			// downloads never use FilePath as their icon.
			bool stateCompleted = true;
			NSImage localImage = null;
			if (this.IsDownload) {
				if (this.Status != TaskStatusEnum.Completed) {
					stateCompleted = false;
				}
			}
			if (this.IsDirectory) {
				imgFile = realPath ? ResourcesHelper.GetImageFile ("file_files.png", true) :"file_files";
			} else {
				normalFileName = string.Format ("file_{0}.png", ext);
				localImage = NSImageExtension.LocalImage (normalFileName);
				switch (ext) {
				case "bmp":
				case "png":
				case "jpg":
				case "gif":
				case "jpeg":
				case "tif":
				case "tiff":
					{
						if (realPath & stateCompleted) {
							if (File.Exists (this.FilePath)) {
								imgFile = this.FilePath;
							} else {
								imgFile = ResourcesHelper.GetImageFile ("icon_no_image.png", true);
							}
						}
						// The empty branch keeps the path already chosen above.
						if (!imgFile.IsEmpty ()) {

						} else if (localImage == null) {
							imgFile = realPath ? ResourcesHelper.GetImageFile ("file_jpg.png", true) : "file_jpg";
						} else {
							imgFile = realPath ? ResourcesHelper.GetImageFile (normalFileName, true) : Path.GetFileNameWithoutExtension (normalFileName);
						}
					}
					break;
				case "zip":
				case "rar":
				case "7z":
				case "gz":
				case "tar":
				case "tzb":
				case "bz2":
					{
						imgFile = realPath ? ResourcesHelper.GetImageFile(localImage==null?"file_zip.png":normalFileName, true) : "file_zip";
					}
					break;
				case "mp3":
				case "m4r":
				case "wav":
				case "wma":
				case "ogg":
				case "m4a":
				case "mid":
					{
						imgFile = realPath ? ResourcesHelper.GetImageFile(localImage==null?"file_music.png":normalFileName, true) : "file_music";
					}
					break;
				case "mov":
				case "mp4":
				case "avi":
				case "flv":
				case "mkv":
				case "3gp":
				case "wmv":
				case "f4v":
				case "rmvb":
				case "rm":
					{
						imgFile = realPath ? ResourcesHelper.GetImageFile(localImage==null?"file_video.png":normalFileName, true) : "file_video";
					}
					break;
				case "txt":
				case "rtf":
				case "epub":
				case "pdf":
				case "doc":
				case "docx":
				case "ppt":
				case "pptx":
				case "xls":
				case "xlsx":
					{
						imgFile = realPath ? ResourcesHelper.GetImageFile(localImage==null?"file_file.png":normalFileName, true) : "file_file";
					}
					break;
				case "app":
					{
						imgFile = realPath ? ResourcesHelper.GetImageFile(localImage==null?"file_files.png":normalFileName, true) : "file_files";
					}
					break;
				case "apk":
					{
						imgFile = realPath ? ResourcesHelper.GetImageFile(localImage==null?"file_apk.png":normalFileName, true) : "file_apk";
					}
					break;
				default:
					{
						imgFile = realPath ? ResourcesHelper.GetImageFile(localImage==null?"file_other.png":normalFileName, true) : "file_other";
					}
					break;
				}
				// localImage is only used to test whether a per-extension icon exists, and it is
				// disposed once the choice is made.
				localImage.DisposeEx();
			}
			if (realPath) {
				// % is escaped before #, so "a#b%c.png" becomes "a%23b%25c.png"; in the other
				// order, the %23 would become %2523.
				imgFile = imgFile.Replace ("%", "%25").Replace ("#", "%23");
			}
			return imgFile;
		}



        /// <summary>
        /// The image size.
        /// </summary>
        public CGSize ImageSize { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="GarroVik.TaskInfo"/> is read.
		/// </summary>
		/// <value><c>true</c> if is read; otherwise, <c>false</c>.</value>
		public bool IsRead{ get; set; }

       
        #endregion


		/// <summary>
		/// Values above 100 are capped, so 130 is stored as 100; negative values pass through
		/// unchanged.
		/// </summary>
		public int ProgressValue{ 
			get{ return _ProgressValue; }
			set{ 
				if (value > 100) {
					value = 100;
				}
				_ProgressValue = value;
			} 
		}
		int _ProgressValue;
	}
}
