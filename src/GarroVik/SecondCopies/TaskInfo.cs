/*
 * Holds the state of one file transfer task (upload or download, local or cloud) and derives
 * display values from it: a numeric UI state, whether it may be deleted, whether its cloud fields
 * are complete, its file type and icon paths. The constructor sets defaults, and a Pid taken from
 * DateTimeHelper.CurrentPid becomes the fallback Identify. Callers advance the progress fields;
 * SetComplete moves the task to Completed, and Clear resets it to Wait on the main thread. Update
 * copies transfer fields from another task, and the icon methods return image paths, sometimes
 * writing a scaled JPEG whose path goes into TempPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	public class TaskInfo
	{
		/// <summary>
		/// Gives Clear a per-instance NSObject on which to call BeginInvokeOnMainThread.
		/// </summary>
		private NSObject _observerToken = new NSObject();
		private NSImage _image;
		public NSImage Image { 
			get {
				return _image;
			} 
			set {
				_image = value;
			} 
		}
		public TaskTypeEnum Type { get; set; }


		public string Body { get; set; }
		public string Speed { get; set; }
		public int FeedbackId { get; set; }


		public CGSize ImageSize { get; set; }
		public bool IsRead { get; set; }
		private int _progressValue;
		public int ProgressValue { 
			get {
				return _progressValue; 
			} 
			// Values above 100 are stored as 100 (120 becomes 100); smaller values, including
			// negative ones, are kept as given.
			set {
				if (value>100) {
					value = 100;
				}
				_progressValue = value;
			} 
		}

		/// <summary>
		/// Sets ProgressSize to FileSize and CompleteBlockSize to 0, so CompletedSize equals
		/// FileSize. The source file is deleted only when WhenCompleteDeleteSourceFile is set, and
		/// only after Status is already Completed.
		/// </summary>
		public void SetComplete()
		{
			ProgressValue = 100;
			CompleteBlockSize = 0;
			ProgressSize = FileSize;
			Status = TaskStatusEnum.Completed;

			if (WhenCompleteDeleteSourceFile)
			{
				Log.Information("ClipboardSendFolder Deleted [{0}] Path:{1}",FeedbackId,FilePath);
				FilePath.DeleteFile();
			}
		}


		private string _identify = "";
		public string Identify { 
			get {
				// An empty value is replaced by Pid's text on the next read and cached. The
				// constructor assigns "" before Pid is set, so the first read after construction
				// yields the Pid.
				if (_identify.IsEmpty())
				{
					_identify = Pid.ToString();
				}
				return _identify;
			} 
			set {
				_identify = value;
			} 
		}
		public string TaskID { get; set; }
		public string FileName { get; set; }
		public string FilePath { get; set; }
		public string TempPath { get; set; }
		public string HashCode { get; set; }
		public long RunTimestamp { get; set; }
		public long FileSize { get; set; }
		public long ProgressSize { get; set; }
		public long CompleteBlockSize { get; set; }
		/// <summary>
		/// 已传输的成功的大小
		/// </summary>
		public long CompletedSize { get { return ProgressSize + CompleteBlockSize; } }
		public AirDevice Device { get; set; }
		public TaskStatusEnum Status { get; set; }
		public bool WhenCompleteDeleteSourceFile { get; set; }
		public bool IsCloud { get; set; }
		public bool IsDownload { get; set; }
		public bool IsUpload { get { return !IsDownload; } }
		public string Url { get; set; }
		public string Multipart_Data { get; set; }
		public string UploadAuth_Data { get; set; }
		public bool AllowsRetry { get; set; }
		public string CloudType { get; set; }
		public string CloudToken { get; set; }
		public string CloudKey { get; set; }
		public int CloudID { get; set; }
		public string CloudHash { get; set; }
		public string CloudBucket { get; set; }
		public DateTime CreateTime { get; set; }
		public DateTime CompletedTime { get; set; }
		public bool IsDirectory { get; set; }
		public List<String> Children { get; set; }
		public bool IsFromMainForm { get; set; }
		public int AuthCostTime { get; set; }
		public DateTime ExpireTime { get; set; }
		public bool NotEnoughSpace { get; set; }

		/// <summary>
		/// 任务正在进行中，暂停或继续都不能操作
		/// </summary>
		public Boolean IsBusy { get; set; }

		/// <summary>
		/// 批量下载的任务标记为一个标识
		/// </summary>
		public String BatchIdentity { get; set; }

		public Boolean IsRetry { get; set; }

		public Boolean IsCancelled { get; set; }

		public Boolean IsCancelRunning { get; set; }

		public Boolean IsDeleting { get; set; }

		public Boolean IsNearbyRetry { get; set; }
		public Boolean HasBatchVerify { get; set; }

		public AirTransferFrom TransferFrom { get; set; }

		public Boolean SizeLimit { get; set; }
		//已写入的字节数，用于安卓判断无响应
		public Int32 BytesWritten { get; set; }

		//不是blockPut task，但是该TASK是临时生成的，需要删除的，都打上标记
		public bool IsBlockChild { get; set; }

		//是blockPut task
		public bool IsBlock { get; set; }
		public String Error { get; set; }

		//任务唯一id
		public long Pid { get; set; }
		//分块元数据、统计数据
		public BlkputExtra BlockExtra { get; set; }

		/// <summary>
		/// True when CloudType matches Constants.AMS under the Compare extension; IsValid uses it
		/// to also require CloudBucket.
		/// </summary>
		public bool IsAmsCloud
		{
			get
			{
				return CloudType.Compare(Constants.AMS);
			}
		}
		public bool IsLocalCloud
		{
			get
			{
				return CloudType.Compare(Constants.LOCAL);
			}
		}

		//全局任务索引，方便处理后续的请求
		public long TaskIndex { get; set; }

		public TaskAction TaskAction { get; set; }


		public override string ToString()
		{
			// A null Device shows as an empty name.
			return string.Format(@"[{0}]{1}:{2}({3}) {4}", Status, CompletedTime, FileName, Device?.Name, TransferFrom);
		}

		public bool CanDelete
		{
			get
			{
				// Terminal statuses can be deleted. A cloud download still in Wait can also be
				// deleted once ExpireTime has passed; by default that is seven days after
				// construction.
				return (
Status == TaskStatusEnum.Completed || Status == TaskStatusEnum.Failed || Status == TaskStatusEnum.Cancel ||
Status == TaskStatusEnum.CancelledByOther || Status == TaskStatusEnum.Refused || (IsDownload && IsCloud && Status == TaskStatusEnum.Wait && ExpireTime < DateTime.Now)
				   );
			}
		}

		public bool IsValid
		{
			get
			{
				if (IsAmsCloud)
				{
					// Requires a cloud type, key and token; AMS tasks also need a bucket. Since
					// the constructor sets these three to empty strings, a fresh task is invalid
					// until they are filled.
					return !CloudType.IsEmpty() && !CloudKey.IsEmpty() && !CloudToken.IsEmpty() && !CloudBucket.IsEmpty();
				}
				else
				{
					return !CloudType.IsEmpty() && !CloudKey.IsEmpty() && !CloudToken.IsEmpty();
				}
			}
		}

		public bool IsNotCancel
		{
			get
			{
				// A task counts as cancelled if its status is Cancel or Deleted, or if IsCancelled
				// is set while the status is something else.
				return Status != TaskStatusEnum.Cancel && Status != TaskStatusEnum.Deleted && !IsCancelled;
			}
		}

		public bool IsRunning
		{
			get
			{
				// SocketFailed counts as running, so a task in that status is still treated as
				// active.
				return Status == TaskStatusEnum.Wait || Status == TaskStatusEnum.Connecting || Status == TaskStatusEnum.Start || Status == TaskStatusEnum.SocketFailed;
			}
		}

		/// <summary>
		/// Runs the parameterless constructor first so every default is in place before IsDownload
		/// is set.
		/// </summary>
		public TaskInfo(bool isDownload):this()
		{
			this.IsDownload = isDownload;
		}

		public TaskInfo(bool isDownload,AirDevice device)
			: this()
		{
			this.IsDownload = isDownload;
			this.Device = device;
		}

		/// <summary>
		/// Assigns FileType = None so that the getter can infer the type from FileName later.
		/// CompletedTime starts equal to CreateTime, and SizeLimit and AllowsRetry start true.
		/// </summary>
		public TaskInfo()
		{
			Identify = "";
			TransferFrom = AirTransferFrom.Unknow;
			FileType = TaskFileTypeEnum.None;
			FeedbackId = 0;
			Speed = "0KB/s";
			FileName = string.Empty;
			FilePath = string.Empty;

			Image = null;
			ProgressValue = 0;
			Status = TaskStatusEnum.Wait;
			FileSize = 0;
			Device = null;
			Url = string.Empty;
			Type = TaskTypeEnum.File;
			CreateTime = DateTime.Now;
			CompletedTime = CreateTime;
			ExpireTime = DateTime.Now.AddDays(7);
			Body = string.Empty;
			AllowsRetry = true;
			ProgressSize = 0;
			CompleteBlockSize = 0;
			CloudType = Constants.LOCAL;
			CloudToken = string.Empty;
			CloudKey = string.Empty;
			CloudBucket = string.Empty;
			Pid = DateTimeHelper.CurrentPid;
			IsCancelled = false;
			IsNearbyRetry = false;
			BatchIdentity = string.Empty;
			HasBatchVerify = false;
			TransferFrom = AirTransferFrom.Unknow;
			SizeLimit = true;
			BlockExtra = null;
			Error = string.Empty;
			Thumb_Url = "";
			Download_Url = "";
			Duration = 0;
		}

		/// <summary>
		/// Copies only path, name, size, time, progress, speed, URL and the Children list. The list
		/// is shared by reference, not copied. Status, CompleteBlockSize and the cloud fields stay
		/// as they were, and ProgressValue still passes through the 100 clamp.
		/// </summary>
		public void Update(TaskInfo task)
		{
			FilePath = task.FilePath;
			FileName = task.FileName;
			FileSize = task.FileSize;
			CompletedTime = task.CompletedTime;
			Children = task.Children;
			ProgressSize = task.ProgressSize;
			ProgressValue = task.ProgressValue;
			Speed = task.Speed;
			Url = task.Url;
		}

		public void Clear()
		{
			// Off the main thread, the reset is queued on the main thread and the call returns at
			// once. The fields keep their old values until that queued Clear runs.
			if (!NSThread.IsMain) {
				_observerToken.BeginInvokeOnMainThread (() => {
					this.Clear ();
				});
				return;
			}
			Error = string.Empty;
			IsBusy = false;
			Speed = @"0KB/S";
			ProgressSize = 0;
			ProgressValue = 0;

			NotEnoughSpace = false;

			if (IsDownload)
			{
				// 开始传输之前必须清除云端参数，否则取不到下载链接
				CloudType = Constants.LOCAL;
				CloudToken = string.Empty;
				CloudKey = string.Empty;
			}
			// After the reset, CompletedTime holds the moment of the reset, not a completion.
			CompletedTime = DateTime.Now;

			Status = TaskStatusEnum.Wait;
		}

		/// <summary>
		/// Turns Status into the integer code the UI uses. Any status with no case here, such as
		/// Deleted, gives 0.
		/// </summary>
		public int GetState()
		{
			int state = 0;
			switch (Status)
			{
				case TaskStatusEnum.Wait:
					// A waiting audio task reports 1, the same code as Start; other waiting tasks
					// report 6.
					if (Type == TaskTypeEnum.Audio)
					{
						state = 1;
					}
					else
					{
						state = 6;
					}
					break;
				case TaskStatusEnum.Start:
					state = 1;
					break;
				case TaskStatusEnum.Completed:
					// Only a downloaded audio task that is completed and not yet read gets 13;
					// every other completed task gets 3.
					if (Type == TaskTypeEnum.Audio && IsRead == false && IsDownload)
					{
						state = 13;
					}
					else
					{
						state = 3;
					}
					break;
				case TaskStatusEnum.Connecting:
				case TaskStatusEnum.SocketFailed:
				case TaskStatusEnum.LengthLimit:
					state = 4;
					break;
				case TaskStatusEnum.Failed:
				case TaskStatusEnum.NotPermissions:
					state = 2;
					break;
				case TaskStatusEnum.Cancel:
					state = 5;
					break;
				case TaskStatusEnum.Refused:
					state = 9;
					break;
				case TaskStatusEnum.CancelledByOther:
					state = 11;
					break;
				case TaskStatusEnum.Playing:
					state = 12;
					break;
				default:
					break;
			}

			return state;
		}

		//web上传-视频缩略图
		public string Thumb_Url { get; set; }
		//web上传-视频下载链接			
		public string Download_Url { get; set; }
		public double Duration { get; set; }
		private TaskFileTypeEnum _fileType = TaskFileTypeEnum.None;
		public TaskFileTypeEnum FileType
		{
			get
			{
				// The type is inferred only while it is None and FileName is not empty. The result
				// is cached, so renaming the file later does not change it. For example,
				// "Photo.JPG" becomes "jpg" and maps to Picture, while "clip.bmp" stays File.
				if (_fileType == TaskFileTypeEnum.None && FileName.IsNotEmpty())
				{
					var type = TaskFileTypeEnum.File;
					var extension = Path.GetExtension(FileName).ToLower().TrimStart('.');
					switch (extension)
					{
						case "png":
						case "jpeg":
						case "gif":
						case "tiff":
						case "tif":
						case "jpg":
							type = TaskFileTypeEnum.Picture;
							break;
						case "amr":
							type = TaskFileTypeEnum.Voice;
							break;
					}
					_fileType = type;
				}
				return _fileType;
			}
			set
			{
				_fileType = value;
			}
		}

		/// <summary>
		/// Returns an image path for the task's file. It is the original file, a scaled JPEG copy,
		/// or a bundled blank picture.
		/// </summary>
		private string GetFileImageIcon(bool isPreview,bool isReceived, string fileType)
		{
			string image = "";
			if (File.Exists(FilePath))
			{
				try
				{
					var img = new NSImage(FilePath);
					if (NSImageExtension.IsValid(img))
					{
						var size = img.Size;
						// Images wider or taller than 500 points, and every GIF, are redrawn at a
						// smaller size. For example, a 2400-wide image falls in the 0.2 band and
						// becomes 480 wide.
						if (size.Width > 500 || size.Height > 500 || fileType.Compare("GIF")) {
							var tempFile = string.Format ("{0}/{1}", Folder.TempFolder, Common.NewGuid ());
							var newSize = size;
							//大图用相对更小的缩放比，节省内存占用
							var scale = size.Width >= 3000 ? 0.1f : size.Width >= 2000 ? 0.2f : 0.3f;
							newSize = new CGSize (size.Width * scale, size.Height * scale).ToInt (true);
							var newImage = new NSImage (newSize);
							newImage.LockFocus ();
							img.DrawInRect (new CGRect (CGPoint.Empty, newSize),
								new CGRect (CGPoint.Empty, size),
								NSCompositingOperation.SourceOver, 1);
							newImage.UnlockFocus ();
							img = newImage;

							// Keeping the JPEG path in TempPath marks the file for later cleanup.
							// If saving fails, a blank picture is returned instead.
							if (img.SaveAsJpg (tempFile)) {
								image = tempFile;

								//把临时文件加入清理池 
								TempPath = tempFile;

							}
							//使用空白图1
							else {
								image = ResourcesHelper.GetImageFile (@"Images/BlankPic1.png", true);
							}
						} else
						{
							// Images of 500 points or less in both dimensions are used directly
							// from FilePath.
							image = FilePath;
						}
						//释放图片
						img.Dispose();
					}
					else
					{
						image = ResourcesHelper.GetImageFile (@"Images/BlankPic1.png", true);
					}

				}
				catch (Exception)
				{
					// Any failure while loading or scaling the image falls back to the blank
					// picture.
					image = ResourcesHelper.GetImageFile (@"Images/BlankPic1.png", true);
				}
			}
			else
			{
				// When the file is missing, a received preview gets BlankPic1; any other case gets
				// BlankImage.
				if (isPreview && isReceived)
				{
					image = ResourcesHelper.GetImageFile (@"Images/BlankPic1.png", true);
				}
				else
				{
					image= ResourcesHelper.GetImageFile(@"Images/BlankImage.png", true);
				}


			}
			return image;
		}


		/// <summary>
		/// With realPath false, the method returns resource names or file-URL strings; with
		/// realPath true, it returns resolved file paths passed through the rewrite at the end.
		/// </summary>
		public string GetDefaultIcon(bool realPath = false)
		{

			var extension = Path.GetExtension(FileName).ToLower().TrimStart('.');
			var icon = string.Empty;

			var iconName = "";
			bool isReceived = true;
			NSImage iconImage = null;

			// Only a download that has not yet completed counts as not received. Uploads always
			// count as received.
			if (IsDownload && Status != TaskStatusEnum.Completed) {
				isReceived = false;
			}

			//文件夹
			if (IsDirectory)
			{
				icon = realPath ? ResourcesHelper.GetImageFile(@"message_snapshot_icon_folder.png", true) : "message_snapshot_icon_folder.png";
			}
			else
			{
				//检查本地资源是否存在
				iconName = string.Format(@"icon_add_{0}.png", extension);
				// The loaded image is used only to test whether an extension-specific icon
				// resource exists, and it is disposed after the switch.
				iconImage = NSImageExtension.LocalImage (iconName);
				switch (extension)
				{
					case "gif":
					case "png":
					case "jpeg":
					case "jpg":
					case "tiff":
					case "tif":
						// A received image with realPath uses the file itself when it exists. If
						// that leaves the icon empty, the extension icon or BlankImage is used.
						if (realPath && isReceived) {
							if (File.Exists (FilePath)) {
								icon = FilePath;
							} else {
								icon = ResourcesHelper.GetImageFile (@"Images/BlankPic1.png", true);
							}
						}
						if (icon.IsEmpty ()) {
							if (iconImage == null) {
								icon = ResourcesHelper.GetImageFile (@"Images/BlankImage.png", true);
							} else {
								icon = ResourcesHelper.GetImageFile (iconName, true);
							}
						}
						break;
					case "mkv":
					case "rmvb":
						// Without realPath, every non-image type gets the same fixed icon_add_file
						// URL string, whether or not an extension icon exists.
						icon= realPath ? ResourcesHelper.GetImageFile (iconImage == null ? @"icon_add_file.png" : iconName,
							true) : "file:///ApplicationsPath/Contents/Resources/icon_add_file.png";
						break;

					case "mp3":
					case "ogg":
					case "m4a":
					case "wav":
						icon= realPath ? ResourcesHelper.GetImageFile (iconImage == null ? @"icon_add_file.png" : iconName,
							true) : "file:///ApplicationsPath/Contents/Resources/icon_add_file.png";
						break;

					case "apk":
						icon= realPath ? ResourcesHelper.GetImageFile (iconImage == null ? @"icon_add_file.png" : iconName,
							true) : "file:///ApplicationsPath/Contents/Resources/icon_add_file.png";
						break;

					case "txt":
						icon= realPath ? ResourcesHelper.GetImageFile (iconImage == null ? @"icon_add_file.png" : iconName,
							true) : "file:///ApplicationsPath/Contents/Resources/icon_add_file.png";
						break;
					default:
						icon= realPath ? ResourcesHelper.GetImageFile (iconImage == null ? @"icon_add_file.png" : iconName,
							true) : "file:///ApplicationsPath/Contents/Resources/icon_add_file.png";
						break;
				}
				iconImage.DisposeEx ();
			}

			if (realPath)
			{
				icon = icon.Replace ("file:///Applications", "/Applications").Replace ("///ApplicationsPath", "/Volumes");
			}
			return icon;
		}

	}
}
