/*
 * Shows the modal dialogs a file transfer needs when it fails or when its target already exists,
 * and turns the clicked button into changes on the transfer item and the adapter. Each method
 * builds an AlertInfo and hands it to a DownloadOptionWindowController together with a callback.
 * It then runs the window on the main thread through AppDelegate.Shares.RunModal. The callback
 * receives the button as an nint and casts it to AirAlertButtonEnum. The two failure methods use
 * the item's IsShowWindow flag as a latch, so only one failure dialog is open per item at a time.
 * The replace methods record the choice on the item and, when apply-to-all is ticked, store the
 * raw button code in item.TransInfo.ApplyCode.
 */
using AppKit;
using Foundation;
using System;
using System.IO;

namespace GarroVik
{
    public class AirFileAdapterDelegate : NSObject
    {
		/// <summary>
		/// Failure dialog that names the cause and leaves retrying to the caller: on Retry it
		/// invokes the upload or download action matching item.TransType, so the caller decides how
		/// the transfer restarts; any of the actions may be null.
		/// </summary>
		public void showTransFailWindow2(AirFileAdapter adapter, 
                                          AirFileTransItem item, 
                                          AirCloudStateEnum errorType,
                                          Action doUploadTaskAction,
                                          Action doDownloadTaskAction,
                                          Action finishDownloadTaskAction,
                                          Action finishUploadTaskAction)
		{
			// Items that already show a dialog or were cancelled are skipped, so repeated failure
			// reports for one item produce a single dialog.
			if (item.IsShowWindow || item.IsCanceled)
			{
				return;
			}
			// The flags are set on the calling thread before the UI work is queued, so a second
			// call that arrives before the window appears already sees IsShowWindow and returns.
			item.IsRetry = false;
			item.IsFinish = false;
			item.IsShowWindow = true;

			// 获取提示
			var errorPrompt = "";
			// Any state other than the four listed falls back to the network-error tip.
			switch (errorType)
			{
				case AirCloudStateEnum.NoPermission:
					errorPrompt = "File_Trans_Fail_NoPermission_Tip".LocalString();break;
				case AirCloudStateEnum.DiskSpaceFail:
					errorPrompt = "File_Trans_Fail_DiskSpaceFail_Tip".LocalString();break;
				case AirCloudStateEnum.DeviceOffLine:
					errorPrompt = "File_Trans_Fail_LinkDeviceFail_Tip".LocalString();break;
				case AirCloudStateEnum.NotSupportStorage:
					errorPrompt = "Business_BulkFile_sdcard_data_nosupport".LocalString();break;
				default:
					errorPrompt = "File_Trans_Fail_NetWorkError_Tip".LocalString();break;
			}

			InvokeOnMainThread(() =>
			{
				// The detail format takes two arguments: the target's name, then the cause text
				// chosen above.
				var title = string.Format("File_Trans_Fail_Detail_Tip".LocalBString(), item.Target.Name, errorPrompt);
				var icon = ResourcesHelper.WarnIcon.LocalImage();
				var alertInfo = new AlertInfo
				{
					Title = "",
					Message = title,
					AllowsApply = false,
					DefaultButton = ResourceStringKey.Common_Retry,
					AlternateButton = ResourceStringKey.Common_Cancel,
					Icon = icon
				};

				// AllowsApply is false, so the applyAll argument is not used by this callback.
				var windowController = new DownloadOptionWindowController((nint button, bool applyAll) =>
				{ var code = (AirAlertButtonEnum)(int)button;
					if (code == AirAlertButtonEnum.Default)
					{
						TD.Shares.Collect(adapter.Device, AirModelKey.OB_FILE, AirModelKey.OB_FILE_retry, "", FunctionSucceed.None);
						item.IsRetry = true;

						if (item.TransType == FileTransTypeEnum.Upload)
						{
							doUploadTaskAction?.Invoke();
						}
						else
						{
                            doDownloadTaskAction?.Invoke();
                        }
					}
					else if (code == AirAlertButtonEnum.Alternate)
					{
						TD.Shares.Collect(adapter.Device, AirModelKey.OB_FILE, AirModelKey.OB_FILE_cancel, "", FunctionSucceed.None);
						item.Cancel();

						if (item.TransType == FileTransTypeEnum.Upload)
						{
							adapter.DownloadState = AirCloudStateEnum.Cancel;
                            finishDownloadTaskAction?.Invoke();
                        }
						else
						{
							adapter.UploadState = AirCloudStateEnum.Cancel;
                            finishUploadTaskAction?.Invoke();
                        }
					}
					// Cleared after any button, including codes other than Default or Alternate,
					// so a later failure of the same item can show the dialog again.
					item.IsShowWindow = false;
				}, alertInfo);
				windowController.Window.Center();
                AppDelegate.Shares.RunModal(windowController.Window);
            });
		}

        /// <summary>
        /// 显示传输失败提示
        /// </summary>
        /// <param name="adapter"></param>
        /// <param name="item"></param>
		public void ShowTransFailWindow(AirFileAdapter adapter, AirFileTransItem item)
		{
			// Same latch as showTransFailWindow2, but this dialog shows only the file name and no
			// cause.
			if (item.IsShowWindow || item.IsCanceled)
			{
				return;
			}
			item.IsRetry = false;
			item.IsFinish = false;
			item.IsShowWindow = true;

			InvokeOnMainThread(() =>
			{
				var title = string.Format("File_Trans_Fail_Tip".LocalBString(), item.Target.Name);
				var icon = ResourcesHelper.WarnIcon.LocalImage();
				var alertInfo = new AlertInfo
				{
					Title = "",
					Message = title,
					AllowsApply = false,
					DefaultButton = ResourceStringKey.Common_Retry,
					AlternateButton = ResourceStringKey.Common_Cancel,
					Icon = icon
				};

				var windowController = new DownloadOptionWindowController((nint button, bool applyAll) =>
				{ var code = (AirAlertButtonEnum)(int)button;
					if (code == AirAlertButtonEnum.Default)
					{
						item.IsRetry = true;
						// Retry is handled on the item itself: IsRetry is set and item.Reset() is
						// called, with no callback to the caller.
						item.Reset();
					}
					else if (code == AirAlertButtonEnum.Alternate)
					{
						item.Cancel();
						if (item.TransType == FileTransTypeEnum.Upload)
						{
							adapter.DownloadState = AirCloudStateEnum.Cancel;
						}
						else
						{
							adapter.UploadState = AirCloudStateEnum.Cancel;
						}
					}
					// Cleared whichever button closed the dialog, reopening the latch for this
					// item.
					item.IsShowWindow = false;
				}, alertInfo);
				windowController.Window.Center();
                AppDelegate.Shares.RunModal(windowController.Window);
            });
		}

		/// <summary>
		/// 下载文件替换文件提示
		/// </summary>
		/// <param name="item"></param>
		public void ShowDownloadReplaceFileWindow(AirFileAdapter adapter, AirFileTransItem item)
		{
			// Replace prompt for downloads: Default means Skip, Alternate means Keep Both and
			// Other means Replace, an order that differs from the upload prompt.
			InvokeOnMainThread(() =>
			{
				var title = string.Format("File_Download_Option_Tip".LocalString(), item.Target.Name);
				// When the target has no icon, the workspace icon for the ".rc" file type is used;
				// folders show the system folder image instead.
				var icon = item.Target.DisplayIcon ?? NSWorkspace.SharedWorkspace.IconForFileType(".rc");

				var alertInfo = new AlertInfo
				{
					Title = "",
					Message = title,
					AllowsApply = true,
					DefaultButton = "File_Download_Option_Skip_Button".LocalString(),
					AlternateButton = "File_Upload_Option_KeepBoth_Button".LocalString(),
					OtherButton = "File_Download_Option_Replace_Button".LocalString(),
					Icon = item.IsDirectory ? NSImage.ImageNamed("NSFolder") : icon,
					MarkIcon = "icon_files_download.png".LocalImage()
				};

				var windowController = new DownloadOptionWindowController((nint button, bool applyAll) =>
				{ var code = (AirAlertButtonEnum)(int)button;
					// Stays None when the dialog closes with a code not handled below, and in that
					// case no choice is recorded.
					AirModelKey actionType = AirModelKey.None;
					if (code == AirAlertButtonEnum.Other)
					{
						//替换目标文件
						item.WillReplace = true;
						actionType = AirModelKey.OB_FILE_retry_replace;
					}
					else if (code == AirAlertButtonEnum.Alternate)
					{
						// 保留两者
						item.DestFile = Path.Combine(item.DestPath, adapter.getNewFilenameFromLocal(item.DestPath, item.Target.Name, item.IsDirectory));
						// Keep Both leaves the source alone and redirects the destination:
						// DestFile becomes DestPath joined with the name
						// adapter.getNewFilenameFromLocal picks for that folder.
						actionType = AirModelKey.OB_FILE_dl_keepboth;
					}
					else if (code == AirAlertButtonEnum.Default)
					{
						// 跳过
						item.WillSkip = true;
						actionType = AirModelKey.OB_FILE_retry_skip;
					}
					if (actionType != AirModelKey.None)
					{
						TD.Shares.Collect(adapter.Device, AirModelKey.OB_FILE, actionType, "", FunctionSucceed.None);
					}

					// With apply-to-all ticked, the raw button code is kept in
					// item.TransInfo.ApplyCode. Because the button order differs between the two
					// prompts, the same number means different things: Alternate is Keep Both here
					// but Replace in the upload prompt.
					if (applyAll)
					{
						item.TransInfo.ApplyCode = (int)code;
                        TD.Shares.Collect(adapter.Device, AirModelKey.OB_FILE, AirModelKey.OB_FILE_keeprules, "", FunctionSucceed.None);
					}
				}, alertInfo);
				// The dialog is centred on the device's file manager window; if the conversion to
				// BusinessFileManagerController yields null, ToCenter receives null.
				var manager = adapter.Device.FileManagerController.ToObject<BusinessFileManagerController>();
				windowController.ToCenter(manager?.Window);
                AppDelegate.Shares.RunModal(windowController.Window);
            });
		}

		/// <summary>
		/// Upload counterpart of the download prompt: Default is Skip, Alternate is Replace and
		/// Other is Keep Both. The message shows the target parent's full name and the target's own
		/// name.
		/// </summary>
		public void ShowUploadReplaceFileWindow(AirFileAdapter adapter, AirFileTransItem item, AirGetFilesResult getFilesResult)
		{
			InvokeOnMainThread(() =>
			{
				var title = string.Format("File_Upload_Option_Tip".LocalString(), item.Target.Parent.FullName, item.Target.Name);
				var icon = item.Target.DisplayIcon ?? NSWorkspace.SharedWorkspace.IconForFileType(".rc");
				var alertInfo = new AlertInfo
				{
					Title = "",
					Message = title,
					AllowsApply = true,
					DefaultButton = "File_Download_Option_Skip_Button".LocalString(),
					AlternateButton = "File_Download_Option_Replace_Button".LocalString(),
					OtherButton = "File_Upload_Option_KeepBoth_Button".LocalString(),
					Icon = item.IsDirectory ? NSImage.ImageNamed("NSFolder") : icon,
					MarkIcon = "icon_files_upload.png".LocalImage()
				};

				var windowController = new DownloadOptionWindowController((nint button, bool applyAll) =>
				{ var code = (AirAlertButtonEnum)(int)button;
					AirModelKey actionType = AirModelKey.None;
					if (code == AirAlertButtonEnum.Default)
					{
						// 跳过目标文件
						item.WillSkip = true;
						actionType = AirModelKey.OB_FILE_upload_skip;
					}
					else if (code == AirAlertButtonEnum.Other)
					{
						// 保留两者
						if (getFilesResult != null)
						{
							// Keep Both renames the uploaded item against the device listing in
							// getFilesResult; without a listing the name stays unchanged and only
							// the choice is recorded.
							var newname = adapter.getNewFilenameFromDevice(getFilesResult.Value, item.Target.Name, item.Target.IsDirectory);
							item.Target.Name = newname;
						}
						actionType = AirModelKey.OB_FILE_upload_keepboth;
					}
					else if (code == AirAlertButtonEnum.Alternate)
					{
						// 替换目标文件
						item.WillReplace = true;
						actionType = AirModelKey.OB_FILE_upload_replace;
					}

					if (actionType != AirModelKey.None)
					{
						TD.Shares.Collect(adapter.Device, AirModelKey.OB_FILE, actionType, "", FunctionSucceed.None);
					}

					if (applyAll)
					{
						// Same raw-code storage as the download prompt, but recorded under the
						// upload keep-rules key.
						item.TransInfo.ApplyCode = (int)code;
						TD.Shares.Collect(adapter.Device, AirModelKey.OB_FILE, AirModelKey.OB_FILE_upload_keeprules, "", FunctionSucceed.None);
					}
				}, alertInfo);
				var manager = adapter.Device.FileManagerController.ToObject<BusinessFileManagerController>();
				windowController.ToCenter(manager?.Window);
                AppDelegate.Shares.RunModal(windowController.Window);
            });
		}
	}
}
