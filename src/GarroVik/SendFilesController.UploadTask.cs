/*
 * Drives a three-step send-files flow: the user picks files and target devices, the files are
 * registered with a business server, and the uploads are queued before the flow moves on to
 * distribution. setTaskStep slides three panels (selection, upload, success) sideways according to
 * the step's integer value and stores the step in _taskStep. The cancel code reads _taskStep to
 * decide whether a server task must be deleted. Files arrive from an open panel or from
 * drag-and-drop, and both paths funnel into selectFiles, which drops duplicates and checks the
 * count and size limits. Cancelling stops the transfers for _device, runs deleteTask on a worker
 * thread, and then afterDeleteTask returns to the main thread to reset the views.
 */
using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;
using Serilog;
using static System.Net.Mime.MediaTypeNames;

namespace GarroVik
{
	public partial class SendFilesController : NSViewController
	{
		/// <summary>
		/// Builds one request holding the account, save path and cover flag, one entry per target
		/// device and one per file, then encrypts and posts it and decrypts the reply. Returns true
		/// only when the reply has code 1, even if the data array is missing. Any exception is
		/// logged and yields false, and tasks already added to the list before the exception stay
		/// there.
		/// </summary>
		bool createUploadTask(TBTableViewDataSourceForAirFile files, TBTableViewDataSourceForBusinessItem devices,
								   tbTableViewDataSourceForTaskInfo tasks,int openType, int coverFile, string savePath)
		{
			var ret = false;
			try
			{
				var url = AirSetting.UrlBizAuth;
				var jsonSend = new JObject()
				{
					{"account_id", (_socket.User?.AccountId)},
					{"device_type", AirHelper.Biz_Device_Type},
					{"multiple_part", true},
					{"country", _socket.User?.Country},
					{"from", _socket.User?.AccountId},
					{"from_type", "200"},
					{"to_type", "100"},
					{"device_model", _socket.User?.Name},
					{"transfer_type", 0},
					{"is_cover", coverFile},
					{"save_url", savePath}
				};
				var jsonDevice = new JArray();
				foreach (BusinessItem dvi in devices.Items)
				{
					var device = dvi.ToObject<BusinessItem>().Device;
					var dev = new JObject()
					{
						{"id", device.DeviceID},
						{"name", device.Name}
					};

					jsonDevice.Add(dev);
				}

				jsonSend.Add("to_list", jsonDevice);

				var jsonFile = new JArray();
				foreach (AirFileNode f in files.Items)
				{
					var file = new JObject();
					// Overwrites each node's Key with the encrypted name; the server echoes this
					// value back as "filename", and the lookup further down matches replies to
					// files through Key.
					f.Key = AirHelper.GetEncryptString(f.Name, AirCommon.Get_Business_Key);
					file.Add("filename", f.Key); 
					file.Add("size", f.Size); 
					// Extension without its leading dot, for example "report.pdf" gives "pdf"; a
					// name with no extension gives an empty string.
					file.Add("filetype", System.IO.Path.GetExtension(f.Name).TrimStart(new[] { '.' })); 
					// The hash is computed for every file on the calling thread before anything is
					// sent.
					file.Add("hash", FileHelper.GetFileHash(f.FullName));
					file.Add("open_type", openType);
					jsonFile.Add(file);
				}

				jsonSend.Add("file_list", jsonFile);
				// ToString(0) produces unindented JSON, which is then encrypted with the same
				// business key that is used to decrypt the reply.
				var pData = AirHelper.GetEncryptArrayForParamQ(jsonSend.ToString(0), AirCommon.Get_Business_Key);
				var result = WebHelper.ShareInstance.PostData(url, pData);
				if (result.NoError)
				{
					var strResult = AirHelper.GetDecryptString(result.ToString(), AirCommon.Get_Business_Key);
					Log.Debug("createUploadTask->{0}", strResult?.Length ?? 0);
					var json = JsonParser.ParseString(strResult);
					// A reply that is null, lacks "code", or has any code other than 1 leaves ret
					// false and creates no tasks.
					if (json != null && json.ContainsKey("code") && json.GetInt("code") == 1)
					{
						var arrFiles = json.GetArray("data");
						if (arrFiles != null)
						{
							foreach (var objectFile in arrFiles)
							{
								var jsonItem = objectFile.ToObject<JsonObject>();
								var fileid = jsonItem.GetString("filename");
								var task = new TaskInfo();

								// When no file's Key matches, the task is still created but has no
								// path or size.
								var file = files.Find(a => a.Key.Compare(fileid));
								if (file != null)
								{
									task.FilePath = file.FullName;
									task.FileSize = file.Size;
								}
								// need_upload 1 gives a task in Wait status that carries the cloud
								// key and token; any other value marks the task complete, so it is
								// listed but never queued.
								if (jsonItem.GetInt("need_upload") == 1)
								{
									task.CloudType = jsonItem.GetString("cloud");
									var dataJson = jsonItem.GetObject("data");
									if (task.IsAmazonaws)
									{
										task.Multipart_Data = jsonItem.GetString("multipart_data");
										task.UploadAuth_Data = JsonParser.SaveString(jsonItem);
									}

									if (dataJson != null)
									{
										task.FileName = dataJson.GetString("key");
										task.CloudKey = dataJson.GetString("key");
										task.CloudToken = dataJson.GetString("token");
									}

									task.Identify = fileid;
									task.Status = TaskStatusEnum.Wait;
								}
								else
								{
									task.SetComplete();
								}

								// Overwritten for every reply item, so after the loop it holds the
								// last item's task_id; deleteTask sends this id when it gets no
								// explicit ids.
								_currentTask_id = jsonItem.GetString("task_id");
								task.TaskID = jsonItem.GetString("task_id");
								task.IsCloud = true;
								task.Device = _device;
								task.TransferFrom = AirTransferFrom.BizSendFile;
								tasks.Items.Add(task);
								// Only tasks still in Wait go to the transfer manager.
								if (task.Status == TaskStatusEnum.Wait)
									TransferManager.ShareInstance.Add(task);
							}
						}

						ret = true;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "createUploadtask");
			}

			return ret;
		}

		/// <summary>
		/// Asks for confirmation, and only the alternate button continues. If no step is active,
		/// the views are reset at once; otherwise the device's transfers are cancelled and the
		/// server task is deleted off the main thread.
		/// </summary>
		void btnCancel_Activated(object sender, EventArgs e)
		{
			var alert = new AirAlert(
				"SD_Selector_Send_Title_Text".LocalBString(true),
					"Common_Cancel".LocalString(true),
					"Common_OK".LocalString(true),
				"SendFiles_CancelTask_Prompt".LocalBString(true))
			{
				Action = new Action<nint>((code) =>
				{
					if (code == AirAlert.AlternateButton)
					{
						if (_taskStep != TaskStepEnum.None)
						{
							TransferManager.ShareInstance.CancelAllWithDevice(_device);
							ThreadManager.ShareInstance.Start("deleteTask", () =>
							{
								// Both outcomes go through afterDeleteTask, which moves itself
								// onto the main thread before touching views.
								if (deleteTask())
									afterDeleteTask(true);
								else
									afterDeleteTask(false);
							});
						}
						else
						{
							afterDeleteTask(true);
						}
					}
				})
			};
			_socket.ShowAlert(alert);
		}



		/// <summary>
		/// Unlike the cancel button, sets _taskStep to None first, ignores the deleteTask result
		/// and leaves the views unchanged.
		/// </summary>
		public void AbortSendFiles()
		{
			_taskStep = TaskStepEnum.None;
			TransferManager.ShareInstance.CancelAllWithDevice(_device);
			ThreadManager.ShareInstance.Start("AbortSendFiles", () =>
				{
					deleteTask();
				});
		}

		/// <summary>
		/// With a non-empty ids array, sends them as task_ids together with an empty task_id;
		/// otherwise sends _currentTask_id. The encrypted JSON is formatted into the URL template
		/// as its {0} argument and fetched with GET. The reply is parsed as-is, and true is
		/// returned only for code 1; exceptions are logged and give false.
		/// </summary>
		bool deleteTask(JArray ids = null)
		{
			var ret = false;
			try
			{
				var url = AirSetting.UrlBizTaskDelete;
				var jsonSend = new JObject()
				{
					{"account_id", (_socket.User?.AccountId)}
				};

				if (ids != null && ids.Count > 0)
				{
					jsonSend.Add("task_id", "");
					jsonSend.Add("task_ids", ids);
				}
				else
				{
					jsonSend.Add("task_id", _currentTask_id);
				}

				var paramText = AirHelper.GetEncryptString(jsonSend.ToString(0), AirCommon.Get_Business_Key);
				url = string.Format(url, paramText);
				var result = WebHelper.ShareInstance.GetString(url);
				if (result.NoError)
				{
					var json = JsonParser.ParseString(result.ToString());
					if (json != null && json.GetInt("code") == 1)
					{
						ret = true;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "deleteTask");
			}

			return ret;
		}

		void afterDeleteTask(bool succ)
		{
			// Called from worker threads, so it re-posts itself to the main thread and returns.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => { afterDeleteTask(succ); });
				return;
			}

			if (succ)
			{
				_taskStep = TaskStepEnum.None;
				resetSelectedDevices();
				// On success the task view slides four screen widths to the right and the first
				// view returns to x 0, while the upload and success panels are parked off-screen.
				WinHelper.AnimatorViewForX(viewTransTask, 4 * NSScreen.MainScreen.MaxWidth());
				WinHelper.AnimatorViewForX(viewFirst,0);
				if (viewSelection.Superview != null)
				{
					// Centres the selection view horizontally, for example a parent 800 wide and a
					// view 600 wide give x 100.
					viewSelection.SetFrameOrigin(new CGPoint((viewSelection.Superview.Frame.Width - viewSelection.Frame.Width) / 2,viewSelection.Frame.Y).ToInt());
				}

				viewTaskSucc.SetFrameOrigin(new CGPoint(4 * NSScreen.MainScreen.MaxWidth(), viewTaskSucc.Frame.Y));
				viewUpload.SetFrameOrigin(new CGPoint(4 * NSScreen.MainScreen.MaxWidth(), viewUpload.Frame.Y));
			}
			else
			{
				var alert = new AirAlert(
					"SD_Selector_Send_Title_Text".LocalBString(true),
					"Common_OK".LocalString(true),
					"SendFiles_DeleteTask_Fail_Prompt".LocalBString(true));
				_socket.ShowAlert(alert);
			}
		}

		void btnFirstCreateTask1_Activated(object sender, EventArgs e)
		{
			// ActionCode 0 starts a new task; any other code loads the task history.
			if (sender.ToObject<tbButton>().ActionCode == 0)
			{
				setTaskStep(TaskStepEnum.Create);
			}
			else
			{
				loadHistoryTasks();
			}
		}

		/// <summary>
		/// Puts the selection view inside its scroll view at full width, then adds the upload and
		/// success panels parked four screen widths to the right. setTaskStep calls it only while
		/// scrSelection has no superview.
		/// </summary>
		void addTaskSubView()
		{
			viewTransViewSub.AddSubViewEx(scrSelection);
			scrSelection.SetFrameSize(viewTransViewSub.Frame.Size);
			scrSelection.SetFrameOrigin(CGPoint.Empty);
			scrSelection.DocumentView = viewSelection;
			scrSelection.ScrollToTop();
			viewSelection.SetFrameSize(new CGSize(scrSelection.Frame.Width, viewSelection.Frame.Height));
			if (viewSelection.Superview != null)
			{
				viewSelection.SetFrameOrigin(new CGPoint((viewSelection.Superview.Frame.Width - viewSelection.Frame.Width) / 2, viewSelection.Frame.Y).ToInt());
			}

			viewTransViewSub.AddSubViewEx(viewUpload);
			viewUpload.SetFrameSize(viewTransViewSub.Frame.Size);
			viewUpload.SetFrameOrigin(new CGPoint(4 * NSScreen.MainScreen.MaxWidth(), 0));

			viewTransViewSub.AddSubViewEx(viewTaskSucc);
			viewTaskSucc.SetFrameSize(viewTransViewSub.Frame.Size);
			viewTaskSucc.SetFrameOrigin(new CGPoint(4 * NSScreen.MainScreen.MaxWidth(), 0));

			tbvSendFiles.DataSource = new TBTableViewDataSourceForAirFile(tbvSendFiles_OnAcceptDrop);
		}

		void setTaskStep(TaskStepEnum step)
		{
			// UI work must run on the main thread, so calls from other threads are re-posted.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => { setTaskStep(step); });
				return;
			}
			var rc = viewTransTask.Frame;
			// The old step images are disposed before each case assigns new ones.
			imgStep1.Image?.Dispose();
			imgStep2.Image?.Dispose();
			imgStep3.Image?.Dispose();
			switch (step)
			{
				case TaskStepEnum.Create:
				{
					btnOk.Hidden = false;
					btnOk.Enabled = true;
					btnCancel.Hidden = false;
					isSearchMode = false;
					if (outlineDevices.RowCount>0)
					{
						outlineDevices.ScrollRowToVisible(0); 
					}
					// Collapses every top-level group so the device outline starts folded.
					if (_outlineDevicesDelegate != null && _outlineDevicesDelegate.DataSource != null)
					{
						foreach (BusinessItem item in _outlineDevicesDelegate.DataSource.RootNode.Children)
						{
							outlineDevices.CollapseItem(item);
						}
					}

					txtPath.StringValue = AirConfig.ShareInstance.SendFilesSavePath;
					btnCoverFile.State = AirConfig.ShareInstance.SendFilesCoverFile ? NSCellStateValue.On : NSCellStateValue.Off;
					btnAutoInstallApk.State = AirConfig.ShareInstance.SendFilesAutoInstallApk
						? NSCellStateValue.On
						: NSCellStateValue.Off;
					btnAutoInstallApk.Hidden = true; //根据需求当前隐藏
					if (scrSelection.Superview == null)
					{
						addTaskSubView();
					}

					if (tbvSendFiles.DataSource != null)
					{
						tbvSendFiles.DataSource.ToObject<TBTableViewDataSourceForAirFile>().Clear();
					}
					else
					{
						tbvSendFiles.DataSource = new TBTableViewDataSourceForAirFile(tbvSendFiles_OnAcceptDrop);
					}
					tbvSendFiles.ReloadData();
					addEmptyFilesView();
					// Clears the selected devices through the cancel-selection handler, which does
					// nothing when the device table is empty.
					btnCancelSelected_Activated(btnCancelSelected, EventArgs.Empty);
					lblFileCount.StringValue = "";
					txtSearch.StringValue = "";
					imgStep1.Image = "biz_ic_task_one.png".LocalImage();
					imgStep2.Image = "biz_ic_task_two_gray.png".LocalImage();
					imgStep3.Image = "biz_ic_task_three_gray.png".LocalImage();
					lblStep1.TextColor = ThemeColor.LightBlueColor;
					lblStep2.TextColor = ThemeColor.GrayTextColor;
					lblStep3.TextColor = ThemeColor.GrayTextColor;
					viewTaskState.SetFrameOrigin(new CGPoint((btnOk.Frame.Left - viewTaskState.Frame.Width) / 2, viewTaskState.Frame.Y).ToInt());
					scrSelection.ScrollToTop();
					// Moves the first view four screen widths to the left.
					WinHelper.AnimatorViewForX(viewFirst, -4 * NSScreen.MainScreen.MaxWidth(), null, 0, viewTransTask, 0, 0);
					break;
				}
				case TaskStepEnum.Upload:
				{
					imgStep1.Image = "biz_ic_task_one.png".LocalImage();
					imgStep2.Image = "biz_ic_task_two.png".LocalImage();
					imgStep3.Image = "biz_ic_task_three_gray.png".LocalImage();
					lblStep1.TextColor = ThemeColor.GrayTextColor;
					lblStep2.TextColor = ThemeColor.LightBlueColor;
					lblStep3.TextColor = ThemeColor.GrayTextColor;
					// Entering the upload step saves the path, cover and auto-install choices to
					// the config, so the next Create step restores them.
					AirConfig.ShareInstance.SendFilesSavePath = txtPath.StringValue;
					AirConfig.ShareInstance.SendFilesCoverFile = btnCoverFile.State == NSCellStateValue.On;
					AirConfig.ShareInstance.SendFilesAutoInstallApk = btnAutoInstallApk.State == NSCellStateValue.On;
					tbvUploadTask.ReloadData();

					break;
				}
				case TaskStepEnum.Distribution:
				{
					imgStep1.Image = "biz_ic_task_one.png".LocalImage();
					imgStep2.Image = "biz_ic_task_two.png".LocalImage();
					imgStep3.Image = "biz_ic_task_three.png".LocalImage();
					lblStep3.TextColor = ThemeColor.LightBlueColor;
					lblStep2.TextColor = ThemeColor.GrayTextColor;
					lblStep1.TextColor = ThemeColor.GrayTextColor;
					btnOk.Hidden = true;
					btnCancel.Hidden = true;
					viewTaskState.SetFrameOrigin(new CGPoint((rc.Width - viewTaskState.Frame.Width) / 2, viewTaskState.Frame.Y).ToInt());
					break;
				}
			}

			// Places the panel whose index equals (int)step at x 0, earlier panels to the left and
			// later ones to the right. For example, with a step value of 1 and width W: panel 0
			// goes to -2W, panel 1 to 0 and panel 2 to 4W.
			var arrVeiw = new[] { scrSelection, viewUpload, viewTaskSucc };
			nfloat wl = 0;
			nfloat width = (float)NSScreen.MainScreen.MaxWidth();
			for (int i = 0; i < arrVeiw.Length; i++)
			{
				if (i < (int)step)
				{
					wl = (((int)step - i) * -2) * width;
				} 
				else if (i == (int)step)
				{
					wl = 0;
				}
				else
				{
					wl = (2 *i) * width;
				}
				WinHelper.AnimatorViewForX(arrVeiw[i], wl);
			}
			// Assigned only after layout; the cancel button reads this to decide whether a server
			// delete is needed.
			_taskStep = step;
		}


		/// <summary>
		/// Each pasteboard item's string for the drag key is parsed as a URL and its Path is kept;
		/// items without that string are skipped.
		/// </summary>
		void tbvSendFiles_OnAcceptDrop(NSTableView tableView, NSDraggingInfo info)
		{
			var strs = new List<string>();
			foreach (var item in info.DraggingPasteboard.PasteboardItems)
			{
				var strFile = item.GetStringForType(AirHelper.DraggingPasteboardKey);
				if (strFile.IsNotEmpty())
				{
					var url = NSUrl.FromString(strFile);
					strs.Add(url.Path);
				}
			}

			if (strs.Count > 0)
			{
				selectFiles(strs);
			}

			strs.Clear();
			strs = null;
		}

		void btnCancelSelected_Activated(object sender, EventArgs e)
		{
			if (tbvDevices.RowCount == 0)
				return;
			resetSelectedDevices();
		}

		/// <summary>
		/// In search mode, the delegate's tree is unchecked as well as the full tree. The
		/// selected-device list is then emptied and both views reload.
		/// </summary>
		void resetSelectedDevices()
		{
			var source = tbvDevicesDataSource;
			if (_isSearchMode)
			{
				checkChildNode(_outlineDevicesDelegate.DataSource.RootNode, false, source);
			}

			checkChildNode(_outlineDevicesDatasource.RootNode, false, source);
			_outlineDevicesDelegate.ReloadData("btnSelectedAllDevices_Activated");
			source.Items.Clear();
			tbvDevicesReloadData();
		}

		/// <summary>
		/// Does nothing without a data source or visible rows; otherwise it checks every node under
		/// the delegate's tree and refreshes the device table.
		/// </summary>
		void btnSelectedAllDevices_Activated(object sender, EventArgs e)
		{
			if (_outlineDevicesDatasource == null)
			{
				return;
			}

			if (outlineDevices.RowCount == 0)
			{
				return;
			}

			var source = tbvDevicesDataSource;

			checkChildNode(_outlineDevicesDelegate.DataSource.RootNode, true, source);
			_outlineDevicesDelegate.ReloadData("btnSelectedAllDevices_Activated");
			tbvDevicesReloadData();
		}

		void outlineDevices_Activated(object sender, EventArgs e)
		{
			// ClickedRow is -1 when the click hits no row; only group rows toggle between expanded
			// and collapsed.
			if (outlineDevices.ClickedRow != -1)
			{
				if (outlineDevices.ItemAtRow(outlineDevices.ClickedRow) is BusinessItem item && item.ItemType == BusinessItemTypeEnum.Groups)
				{
					if (item.IsExpand)
					{
						outlineDevices.CollapseItem(item, true);
					}
					else
					{
						
						outlineDevices.ExpandItem(item, true);
					}
				}
			}
		}


		/// <summary>
		/// Paths that no longer exist are skipped silently. A file already in the list by CompareTo
		/// is not added again, and one tip covers all duplicates.
		/// </summary>
		void selectFiles(List<string> urls)
		{
			var dataSource = tbvSendFilesDataSource;
			bool isSame = false;
			foreach (var fileUrl in urls)
			{
				if (System.IO.File.Exists(fileUrl))
				{
					var fileInfo = new System.IO.FileInfo(fileUrl);
					var filename = System.IO.Path.GetFileName(fileUrl);
					var filepath = System.IO.Path.GetDirectoryName(fileUrl);
					var node = new AirFileNode(filename, AndroidFileTypes.File, false, filepath);
					if (fileInfo != null)
					{
						node.Size = fileInfo.Length;
					}

					if (!dataSource.Items.Any(aa => aa.CompareTo(node)))
					{
						dataSource.Items.Add(node);
					}
					else
					{
						isSame = true;
					}
				}
			}

			if (isSame)
			{
				_guidTip.ShowTip("btnSelectedFiles_Activated", viewFiles,
					"SD_RemoveTheSame_Text".LocalBString(true), 3);
			}

			tbvSendFiles.ReloadData();
			var totalFileSize = dataSource.Items.Sum(aa => aa.Size);

			// The count limit is checked before the size limit, so with a limit of 100 and 120
			// rows the count message shows in red even if the size is also too large.
			if (tbvSendFiles.RowCount > AirConfig.ShareInstance.SendFileMaxCount)
			{
				lblFileCount.StringValue = string.Format(
					"SendFiles_MaxFiles_Prompt".LocalBString(true),
					AirConfig.ShareInstance.SendFileMaxCount, tbvSendFiles.RowCount);
				lblFileCount.TextColor = ThemeColor.Red;
			}
			else if (totalFileSize > AirConfig.ShareInstance.SendFilesMaxSize)
			{
				lblFileCount.StringValue = string.Format(
					"SendFiles_MaxFileSize_Prompt".LocalBString(true),
					FileHelper.FormatFileSize(AirConfig.ShareInstance.SendFilesMaxSize), FileHelper.FormatFileSize(totalFileSize), false);
				lblFileCount.TextColor = ThemeColor.Red;
			}
			else if (tbvSendFiles.RowCount > 0)
			{
				lblFileCount.StringValue = string.Format(
					"SendFiles_SelectedFiles_Prompt".LocalBString(true),
					tbvSendFiles.RowCount.ToString(),
					FileHelper.FormatFileSize(dataSource.Items.Sum(aa => aa.Size)));
				// Only this branch resets the colour to gray; an empty list clears the text but
				// keeps the previous colour.
				lblFileCount.TextColor = ThemeColor.GrayTextColor;
			}
			else
			{
				lblFileCount.StringValue = "";
			}

			// The empty placeholder is removed once rows exist; it is not re-added here, which
			// setTaskStep does through addEmptyFilesView.
			if (tbvSendFiles.RowCount > 0)
			{
				viewEmptyFiles.RemoveFromSuperview();
			}
		}
		/// <summary>
		/// Opens a sheet for choosing multiple files but no directories. A result of 1 means the
		/// user confirmed, and the selected URL paths go to selectFiles; the panel is closed in
		/// every case.
		/// </summary>
		void btnSelectedFiles_Activated(object sender, EventArgs e)
		{
			var nsp = new NSOpenPanel()
			{
				AllowsMultipleSelection = true,
				AllowsOtherFileTypes = false,
				CanChooseDirectories = false,
				CanCreateDirectories = false,
				CanChooseFiles = true,
				ReleasedWhenClosed = true,
				AnimationBehavior = NSWindowAnimationBehavior.AlertPanel
			};

			nsp.BeginSheet(View.Window, result =>
			{
				if (result == 1)
				{
					var fileUrls = new List<string>();
					foreach (var fileUrl in nsp.Urls)
					{
						fileUrls.Add(fileUrl.Path);
					}

					selectFiles(fileUrls);
					fileUrls.Clear();
					fileUrls = null;
				}

				nsp.Close();
			});
		}

		/// <summary>
		/// Outlets are assigned when the view loads from its interface file and are null before
		/// then.
		/// </summary>
		[Outlet]
		NSButton btnAutoInstallApk { get; set; }

		[Outlet]
		NSButton btnCancel { get; set; }

		[Outlet]
		NSButton btnCancelSelected { get; set; }

		[Outlet]
		NSButton btnCoverFile { get; set; }

		[Outlet]
		NSButton btnDeleteTask { get; set; }

		[Outlet]
		NSButton btnDetailBack { get; set; }

		[Outlet]
		NSButton btnFirstBack { get; set; }

		[Outlet]
		NSButton btnFirstCreateTask1 { get; set; }

		[Outlet]
		NSButton btnFirstCreateTask2 { get; set; }

		[Outlet]
		NSButton btnOk { get; set; }

		[Outlet]
		NSButton btnRefreshDetail { get; set; }

		[Outlet]
		NSButton btnRefreshTaskHistory { get; set; }

		[Outlet]
		NSButton btnRetryDistrbute { get; set; }

		[Outlet]
		NSButton btnSelectAllTask { get; set; }

		[Outlet]
		NSButton btnSelectedAllDevices { get; set; }

		[Outlet]
		NSButton btnSelectedFiles { get; set; }

		[Outlet]
		NSButton btnSelectSavePath { get; set; }

		[Outlet]
		NSButton btnTaskComplete { get; set; }

		[Outlet]
		NSButton btnTaskDetail1 { get; set; }

		[Outlet]
		NSButton btnTaskDetail2 { get; set; }

		[Outlet]
		NSButton btnTaskDetail3 { get; set; }

		[Outlet]
		NSButton btnTaskDetail4 { get; set; }

		[Outlet]
		NSButton btnTaskDetailNext { get; set; }

		[Outlet]
		NSButton btnTaskDetailPrev { get; set; }

		[Outlet]
		NSButton btnTaskHistory1 { get; set; }

		[Outlet]
		NSButton btnTaskHistory2 { get; set; }

		[Outlet]
		NSButton btnTaskHistory3 { get; set; }

		[Outlet]
		NSButton btnTaskHistory4 { get; set; }

		[Outlet]
		NSButton btnTaskHistoryNext { get; set; }

		[Outlet]
		NSButton btnTaskHistoryPrev { get; set; }

		[Outlet]
		NSButton btnViewDetail { get; set; }

		[Outlet]
		NSImageView imgDetailTitle { get; set; }

		[Outlet]
		NSImageView imgDistributing { get; set; }

		[Outlet]
		NSImageView imgEmptyDevices { get; set; }

		[Outlet]
		NSImageView imgEmptyFiles { get; set; }

		[Outlet]
		NSImageView imgEmptyTaskDetail { get; set; }

		[Outlet]
		NSImageView imgFirstEmpty { get; set; }

		[Outlet]
		NSImageView imgFirstTitle { get; set; }

		[Outlet]
		NSImageView imgIcon1 { get; set; }

		[Outlet]
		NSImageView imgIcon2 { get; set; }

		[Outlet]
		NSImageView imgIcon3 { get; set; }

		[Outlet]
		NSImageView imgIcon4 { get; set; }

		[Outlet]
		NSImageView imgIcon5 { get; set; }

		[Outlet]
		NSImageView imgIcon6 { get; set; }

		[Outlet]
		NSImageView imgSendFileGuid { get; set; }

		/// <summary>
		/// The three step images are replaced on every setTaskStep call to mark the current step.
		/// </summary>
		[Outlet]
		NSImageView imgStep1 { get; set; }

		[Outlet]
		NSImageView imgStep2 { get; set; }

		[Outlet]
		NSImageView imgStep3 { get; set; }
	}
}
