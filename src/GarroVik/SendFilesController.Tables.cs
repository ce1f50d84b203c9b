/*
 * Keeps the send-files screen's tables, pager and labels in step with task, file and device data,
 * and handles the per-row buttons that remove or reset entries. Several methods re-post themselves
 * through BeginInvokeOnMainThread when called off the main thread, so background callers may call
 * them directly but return before the UI changes. _taskHistoryCount and _pageHistoryCount drive
 * the history pager and must be set before the pager is rebuilt. _isSearchMode decides whether
 * device check marks must be changed in the full device tree as well as in the one on screen.
 * initControlTexts sets localized texts and then sizes and places controls from frames measured
 * earlier in the same method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using AppKit;
using SeldeVia;
using CoreText;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik {
	public partial class SendFilesController : NSViewController {
		#region tbtView Event

		/// <summary>
		/// Resets the history view to its first page: shows the empty or failure prompt, hides the
		/// tool strip when there are no tasks, lays out page buttons, selects page 1 and disables
		/// Prev.
		/// </summary>
		void setFirstTaskHistoryPageStatus(bool queryOk) {
			// UI work only runs on the main thread; from any other thread the call is queued with
			// the same argument and this invocation returns at once.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(() => {
					setFirstTaskHistoryPageStatus(queryOk);
				});
				return;
			}
			// A failed query shows the failure prompt even if _taskHistoryCount is nonzero; a
			// successful query with zero tasks shows the empty prompt.
			if (_taskHistoryCount == 0 || !queryOk) {
				if (!queryOk) {
					lblFirstEmptyPrompt.StringValue = "SendFiles_HistoryTask_Query_Fail_Text".LocalBString();
					btnFirstCreateTask2.Title = "Common_Retry".LocalString();
				} else {
					lblFirstEmptyPrompt.StringValue = "SendFiles_HistoryTask_Empty_Text".LocalBString();
					btnFirstCreateTask2.Title = "SendFiles_CreateNewTask_Button".LocalBString();
				}
				btnFirstCreateTask2.FitSize(btnFirstCreateTask2.Frame.Size, NSTextAlignment.Center, 8);
				// The shared prompt button carries 0 while it reads as create-new-task and 1 while
				// it reads as retry.
				btnFirstCreateTask2.ToObject<tbButton>().ActionCode = queryOk ? 0 : 1;

				tbvTaskHistory.AddSubview(viewFirstEmptyPrompt);
				// Sizing uses Superview, so it has to follow AddSubview; the prompt then covers
				// the whole history table.
				viewFirstEmptyPrompt.SetFrameSize(viewFirstEmptyPrompt.Superview.Frame.Size);
				viewFirstEmptyPrompt.SetFrameOrigin(CGPoint.Empty);
			} else {
				viewFirstEmptyPrompt.RemoveFromSuperview();
			}

			viewTaskHistoryTools.Hidden = _taskHistoryCount == 0;
			btnFirstCreateTask1.Hidden = _taskHistoryCount == 0;
			btnRefreshTaskHistory.Hidden = _taskHistoryCount == 0;

			lblTaskHistoryCount.StringValue = string.Format("SendFiles_TotalItem_Text".LocalBString(), _taskHistoryCount);

			var allButtons = new[] { btnTaskHistoryPrev, btnTaskHistory1, btnTaskHistory2, btnTaskHistory3, btnTaskHistory4, btnTaskHistoryNext };
			NSButton[] buttons = null;
			// More than 4 pages uses all six buttons including Prev and Next; 2 to 4 pages uses
			// only that many number buttons, e.g. 3 pages gives buttons 1 to 3; 0 or 1 page leaves
			// buttons null and shows no pager.
			if (_pageHistoryCount > 4) {
				buttons = allButtons;
			} else if (_pageHistoryCount > 1) {
				var pageButtons = new[] { btnTaskHistory1, btnTaskHistory2, btnTaskHistory3, btnTaskHistory4 };
				buttons = new NSButton[_pageHistoryCount];
				for (var i = 0; i < _pageHistoryCount; i++) {
					buttons[i] = pageButtons[i];
				}
			}

			// Every pager button is hidden first so buttons from an earlier, larger layout do not
			// stay visible.
			for (var i = 0; i < allButtons.Length; i++) {
				allButtons[i].Hidden = true;
			}

			if (_pageHistoryCount > 1) {
				// Buttons are packed right to left with no gaps, starting 4 points from the tool
				// strip's right edge and centred vertically; x starts from the width of buttons[0]
				// and then moves left by each placed button's width.
				var x = viewTaskHistoryTools.Frame.Width - buttons[0].Frame.Width - 4;
				var y = (viewTaskHistoryTools.Frame.Height - buttons[0].Frame.Height) / 2;
				for (var i = buttons.Length - 1; i >= 0; i--) {
					var ab = buttons[i];
					ab.SetFrameOrigin(new CGPoint(x, y).ToInt());
					ab.Hidden = false;
					x -= ab.Frame.Width;
				}
				btnTaskHistory1.ToObject<tbFlatButton>().IsSelected = true;
			}
			// Prev is disabled on every call, since this method always shows page 1.
			btnTaskHistoryPrev.Enabled = false;

			lblTaskHistoryCount.SizeToFit();
			lblTaskHistoryCount.SetFrameSize(new CGSize(lblTaskHistoryCount.Frame.Width, 18));
			// With no pager the count label sits 10 points from its superview's right edge;
			// otherwise it ends where the leftmost visible page button starts.
			var point = new CGPoint(buttons == null ? (lblTaskHistoryCount.Superview.Frame.Width - lblTaskHistoryCount.Frame.Width - 10) : (buttons[0].Frame.X - lblTaskHistoryCount.Frame.Width), (viewTaskHistoryTools.Frame.Height - lblTaskHistoryCount.Frame.Height) / 2);
			lblTaskHistoryCount.SetFrameOrigin(point.ToInt());
		}

		/// <summary>
		/// Hands the new history list to the data source's SortByDescriptor together with the
		/// table, then reloads so the rows appear in the table's current sort order.
		/// </summary>
		void settbvTaskHistoryDataSource(List<SendFileTaskInfo> items) {
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(() => {
					settbvTaskHistoryDataSource(items);
				});
				return;
			}
			(tbvTaskHistory.DataSource as TBTableViewDataSourceForSendTaskHistory).SortByDescriptor(tbvTaskHistory, items);
			tbvTaskHistory.ReloadData();
		}

		/// <summary>
		/// Removes from the history data source every row whose task_id matches one of the given
		/// ids, then reloads; an empty array only reloads.
		/// </summary>
		void tbvTaskHistoryReloadData(string[] ids) {
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(() => {
					tbvTaskHistoryReloadData(ids);
				});
				return;
			}
			var ds = tbvTaskHistoryDataSource;
			foreach (var item in ids) {
				ds.Items.Removes(aa => aa.task_id.Compare(item));
			}
			tbvTaskHistory.ReloadData();
		}

		/// <summary>
		/// Fills the task detail table. A null list shows the empty view and leaves the data source
		/// untouched; isFirst stores the full list as OriginalItems.
		/// </summary>
		void settbvTaskDetailDataSource(List<SendFileTaskDetailInfo> items, bool isFirst = false, bool showEmptyTip = true) {
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(() => {
					settbvTaskDetailDataSource(items, isFirst, showEmptyTip);
				});
				return;
			}
			if (items == null) {
				addEmptyTaskDetailView(false);
				return;
			}
			var ds = tbvTaskDetailDataSource;
			if (isFirst) {
				ds.OriginalItems = items;
			}

			// Only the Failure and Success display types replace ds.Items; for any other type
			// ds.Items keeps its current contents. Example: statuses -2, 0, 1, 1 give one Failure
			// row and two Success rows.
			switch (taskDetailDisplayType) {
			case LoadTaskDetailTypeEnum.Failure:
				// Negative statuses are failures; 0 is still being distributed and 1 counts as success.
				ds.Items = items.Where(aa => aa.download_status < 0).ToList();
				break;
			case LoadTaskDetailTypeEnum.Success:
				ds.Items = items.Where(aa => aa.download_status == 1).ToList();
				break;
			default:
				break;
			}
			// Sorting and reloading come before reading RowCount, so the page status and empty
			// check see the filtered row count.
			ds.SortByDescriptor(tbvTaskDetail);
			tbvTaskDetail.ReloadData();
			setFirstTaskDetailPageStatus((int)tbvTaskDetail.RowCount);

			// showEmptyTip lets a caller reload to zero rows without the empty overlay.
			if (tbvTaskDetail.RowCount == 0 && showEmptyTip) {
				addEmptyTaskDetailView(false);
			}
		}

		/// <summary>
		/// Removes the file whose row holds the clicked button; RowForView gives -1 when the button
		/// is not inside a row, and then nothing changes.
		/// </summary>
		void tbTableViewDelegateForSendFiles_Activated(object sender, EventArgs e) {
			var fileBtn = sender as NSButton;
			var row = tbvSendFiles.RowForView(fileBtn);
			var senderDs = tbvSendFilesDataSource;
			if (row != -1) {
				senderDs.RemoveAt((int)row);
				tbvSendFiles.ReloadData();
				var totoleSize = senderDs.Items.Sum(aa => aa.Size);
				// The count limit is checked before the total size, so a list over both limits
				// shows only the count message; e.g. with a limit of 100 files, 101 rows give the
				// red count message.
				if (tbvSendFiles.RowCount == 0) {
					lblFileCount.StringValue = "";
				} else if (tbvSendFiles.RowCount > AirConfig.ShareInstance.SendFileMaxCount) {
					lblFileCount.StringValue = string.Format("SendFiles_MaxFiles_Prompt".LocalBString(), AirConfig.ShareInstance.SendFileMaxCount, tbvSendFiles.RowCount);
					lblFileCount.TextColor = ThemeColor.Red;
				} else if (totoleSize > AirConfig.ShareInstance.SendFilesMaxSize) {
					lblFileCount.StringValue = string.Format("SendFiles_MaxFileSize_Prompt".LocalBString(), FileHelper.FormatFileSize(AirConfig.ShareInstance.SendFilesMaxSize), FileHelper.FormatFileSize(totoleSize), false);
					lblFileCount.TextColor = ThemeColor.Red;
				} else {
					lblFileCount.StringValue = string.Format("SendFiles_SelectedFiles_Prompt".LocalBString(), tbvSendFiles.RowCount.ToString(), FileHelper.FormatFileSize(senderDs.Items.Sum(aa => aa.Size)));
					lblFileCount.TextColor = ThemeColor.GrayTextColor;
				}
				// The empty-files view appears only after the last file is removed, once the label
				// has been cleared.
				if (tbvSendFiles.RowCount == 0) {
					addEmptyFilesView();
				}
			}
		}

		/// <summary>
		/// Passes the task in the clicked button's row to TransferManager.ReSet; clicks outside a
		/// row do nothing.
		/// </summary>
		void tbvUploadTaskDelegate_Activated(object sender, EventArgs e) {
			var fileBtn = sender as NSButton;
			var row = tbvUploadTask.RowForView(fileBtn);
			var senderDs = tbvUploadTask.DataSource as tbTableViewDataSourceForTaskInfo;
			if (row != -1) {
				var taskItem = senderDs.Items[(int)row];
				TransferManager.ShareInstance.ReSet(taskItem);
			}
		}

		/// <summary>
		/// Unselects the device in the clicked row: clears its check mark in the outline on screen
		/// and, in search mode, in the full device tree as well, then removes it from the selected
		/// list and updates the title count. Any exception is logged as a warning and not rethrown.
		/// </summary>
		void tbvDevicesDelegate_Activated(object sender, EventArgs e) {
			try {
				var fileBtn = sender as NSButton;
				var row = tbvDevices.RowForView(fileBtn);
				var senderDs = tbvDevices.DataSource as TBTableViewDataSourceForBusinessItem;
				if (row != -1) {
					var item = senderDs.Items[(int)row];
					setoutlineDevicesState(_outlineDevicesDelegate.DataSource, item);
					_outlineDevicesDelegate.ReloadData("tbTableViewDelegateForBusinessItem_Activated");
					if (_isSearchMode) {
						setoutlineDevicesState(_outlineDevicesDatasource, item);
					}
					senderDs.Remove(item);
					setlblSelectedTitle("SendFiles_SelectedDevice_Title".LocalBString(), senderDs.Items.Count);
					tbvDevicesReloadData();
				}
			} catch (Exception ex) {
				Log.Warning(ex, "tbvDevicesDelegate_Activated");
			}
		}

		/// <summary>
		/// Finds the node by device identifier and, only when it exists and carries a Device,
		/// unchecks it, its group node and the node identified as "devices", so those parent nodes
		/// no longer show as checked.
		/// </summary>
		private void setoutlineDevicesState(BusinessOutlineViewDataSource ds, BusinessItem item) {
			var items = ds.FindItemByIdentifier(item.Identifier);
			if (items != null && items.Device != null) {
				items.IsChecked = false;
				var group = ds.FindItemByGroup(items.Device.GroupID);
				if (group != null) {
					group.IsChecked = false;
				}
				var devices = ds.FindItemByIdentifier("devices");
				if (devices != null) {
					devices.IsChecked = false;
				}
			}
		}
		#endregion

		/// <summary>
		/// 设置删除按键的文本
		/// </summary>
		/// <param name="delCount"></param>
		private void setbtnDeleteTaskTitle(int delCount, bool isInitial = false, bool state = true) {
			// Shows the delete count in the title, e.g. 3 gives "Delete (3)", resizes the button
			// and places it 6 points right of Select All, so Select All must already have its
			// final frame.
			var defaultText = "Common_Delete".LocalString();
			if (delCount > 0) {
				defaultText = $"{defaultText} ({delCount})";
			}
			btnDeleteTask.Title = defaultText;
			btnDeleteTask.FitMinSize(new CGSize(80, 24), 25);
			btnDeleteTask.ToCenter((float)btnSelectAllTask.Frame.Right + 6);

			// The red and gray style is applied only when isInitial is true; later calls change
			// only title, size, position and enabled state.
			if (isInitial) {
				btnDeleteTask.ToObject<tbButton>().SetStyle(true, "4,4,4,4", ThemeColor.Red, ThemeColor.GrayTextColor, true, NSImageExtension.LocalImage("biz_button_red.png"), NSImageExtension.LocalImage("biz_button_gray.png"), NSImageExtension.LocalImage("biz_button_red.png"), true);
			}

			// The button is enabled only when at least one task is counted and state is true.
			btnDeleteTask.Enabled = delCount > 0 & state;
		}

		/// <summary>
		/// Sets localized texts and lays out dependent controls; steps that read another control's
		/// frame must stay after the step that sizes it.
		/// </summary>
		void initControlTexts() {
			CGRect size = CGRect.Empty;
			btnSelectAllTask.Title = " " + "MainMenu_SelectAll".LocalString(true);
			btnSelectAllTask.FitMinSize(new CGSize(50, 20), 25);
			btnSelectAllTask.ToCenter((float)btnSelectAllTask.Frame.X);
			// Select All is sized and placed first because the delete button is positioned from
			// its right edge.
			setbtnDeleteTaskTitle(0, true);

			lblEmptyTaskDetail.StringValue = "SendFiles_EmptyTaskDetail_Text".LocalBString();
			lblFirstEmptyPrompt.StringValue = "SendFiles_HistoryTask_Empty_Text".LocalBString();
			lblHistoryTaskTitle.StringValue = "SendFiles_HistoryTask_Title".LocalBString();
			txtSearch.Cell.PlaceholderString = "File_SearchText_Placeholder_Title".LocalString();

			btnRetryDistrbute.Title = "SendFiles_Retry_Task_Button".LocalBString();
			btnRetryDistrbute.FitMinSize(new CGSize(100, 32), 20);
			btnRetryDistrbute.SetFrameOrigin(new CGPoint(prgResetDistribute.Frame.Left - btnRetryDistrbute.Frame.Width - 2, btnRetryDistrbute.Frame.Y));

			btnRefreshDetail.Title = "Main_Refresh_Button".LocalString();
			btnRefreshDetail.FitMinSize(new CGSize(60, 22), 25);

			btnFirstCreateTask1.Title = "SendFiles_CreateNewTask_Button".LocalBString();
			btnFirstCreateTask1.FitSize(btnFirstCreateTask1.Frame.Size, NSTextAlignment.Right, 10);
			// The refresh button is placed 8 points left of the create button, using the create
			// button's frame after FitSize.
			btnRefreshTaskHistory.SetFrameOrigin(new CGPoint(btnFirstCreateTask1.Frame.X - btnRefreshTaskHistory.Frame.Width - 8, btnRefreshTaskHistory.Frame.Y));

			btnFirstCreateTask2.Title = "SendFiles_CreateNewTask_Button".LocalBString();
			btnFirstCreateTask2.FitSize(btnFirstCreateTask2.Frame.Size, NSTextAlignment.Center, 8);
			tbvSendFiles.ToObject<TBTableView>().LoadHeaderText("SendFiles_FileTable_HeaderText".LocalBString());
			tbvTaskHistory.ToObject<TBTableView>().LoadHeaderText("SendFiles_HistoryTaskTable_HeaderText".LocalBString());
			tbvTaskDetail.ToObject<TBTableView>().LoadHeaderText("SendFiles_TaskDetail_HeaderText".LocalBString());
			// The step text is split on '|'; missing parts leave their labels empty.
			var steps = "SendFiles_CreateTaskStep_Text".LocalBString().Split('|');
			lblStep1.StringValue = steps.Length > 0 ? steps[0] : "";
			lblStep2.StringValue = steps.Length > 1 ? steps[1] : "";
			lblStep3.StringValue = steps.Length > 2 ? steps[2] : "";
			lblStep1.SizeToFit();
			lblStep2.SizeToFit();
			// Both connector lines use two thirds of the smaller gap between a step label and the
			// next step image, and each line is centred in its own gap. Example: gaps 60 and 45
			// give width 30, so line1 starts 15 points right of lblStep1.
			var w1 = imgStep2.Frame.Left - (lblStep1.Frame.Left + lblStep1.Frame.Width);
			var w2 = imgStep3.Frame.Left - (lblStep2.Frame.Left + lblStep2.Frame.Width);
			if (w1 > w2) {
				w1 = w2;
			}
			w1 = w1 * 2 / 3;
			line1.SetFrameSize(new CGSize(w1, line1.Frame.Height).ToInt());
			line2.SetFrameSize(new CGSize(w1, line1.Frame.Height).ToInt());
			line1.SetFrameOrigin(new CGPoint(lblStep1.Frame.Right + (imgStep2.Frame.Left - lblStep1.Frame.Right - w1) / 2, +line1.Frame.Y).ToInt());
			line2.SetFrameOrigin(new CGPoint(lblStep2.Frame.Right + (imgStep3.Frame.Left - lblStep2.Frame.Right - w1) / 2, line2.Frame.Y).ToInt());

			btnOk.Title = "SendFiles_NextStep_Button".LocalBString();
			btnCancel.Title = "Common_Cancel".LocalString();
			lblFilesTitle.StringValue = "SendFiles_SelecteFile_Title".LocalBString();
			btnSelectedFiles.Title = "SendFiles_SelectFile_Button".LocalBString();
			btnSelectedFiles.FitSize(btnSelectedFiles.Frame.Size, NSTextAlignment.Right, 8);
			lblSelectedDevicesTitle.StringValue = "SendFiles_SelectRecvDevice_Title".LocalBString();
			btnSelectedAllDevices.Title = "SendFiles_SelectAll_Button".LocalBString();
			btnSelectedAllDevices.FitSize(btnSelectedAllDevices.Frame.Size, NSTextAlignment.Right, 8);
			setlblSelectedTitle("SendFiles_SelectedDevice_Title".LocalBString(), 0);
			btnCancelSelected.Title = "SendFiles_CancelSelectedDevice_Button".LocalBString();
			btnCancelSelected.FitSize(btnCancelSelected.Frame.Size, NSTextAlignment.Right, 8);

			//----------paths----------
			lblSavePath_Title.StringValue = "SendFiles_SavePath_Title".LocalBString();
			lblSavePathPrompt.StringValue = "SendFiles_SavePath_Tip".LocalBString();
			var path_height = lblSavePathPrompt.TextHeight(54);
			lblSavePathPrompt.SetFrameSize(new CGSize(lblSavePathPrompt.Frame.Width, path_height));
			// The save-path tip is resized to its measured text height and placed 2 points below
			// the path container, with the cover-file checkbox 8 points below the tip.
			lblSavePathPrompt.SetFrameOrigin(new CGPoint(lblSavePathPrompt.Frame.X, viewPathContainer.Frame.Y - path_height - 2));
			btnCoverFile.SetFrameOrigin(new CGPoint(btnCoverFile.Frame.X, lblSavePathPrompt.Frame.Y - btnCoverFile.Frame.Height - 8));
			btnCoverFile.Title = " " + "SendFiles_CoverFile_Button".LocalBString();
			btnAutoInstallApk.Title = " " + "SendFiles_AutoInstallApk_Button".LocalBString();

			lblTaskSuccTitle.StringValue = "SendFiles_TaskSucc_Title".LocalBString();
			lblTaskSuccPrompt.StringValue = "SendFiles_TaskSucc_Prompt".LocalBString();
			// The success prompt's height is measured with at most 250 points, and the prompt is
			// placed 10 points below the success title.
			size = lblTaskSuccPrompt.BoundingRectWithSize(new CGSize(lblTaskSuccPrompt.Frame.Width, 250));
			lblTaskSuccPrompt.SetFrameSize(new CGSize(lblTaskSuccPrompt.Frame.Width, size.Height));
			lblTaskSuccPrompt.SetFrameOrigin(new CGPoint(lblTaskSuccPrompt.Frame.X, lblTaskSuccTitle.Frame.Y - size.Height - 10));
			btnViewDetail.Title = "SendFiles_ViewDetail_Button".LocalBString();
			btnTaskComplete.Title = "SendFiles_Task_Complete_Button".LocalBString();
			btnViewDetail.FitSize(btnViewDetail.Frame.Size, NSTextAlignment.Center, 8);
			btnTaskComplete.SetFrameSize(btnViewDetail.Frame.Size);
			nfloat x = 0;
			nfloat w = btnViewDetail.Frame.Width;
			// The two result buttons get the same width and are centred as a pair with a 12 point
			// gap: a 400-point superview and 100-point buttons give x 94 and 206.
			x = (btnViewDetail.Superview.Frame.Width - (w * 2 + 12)) / 2;
			btnViewDetail.SetFrameOrigin(new CGPoint(x, btnViewDetail.Frame.Y).ToInt());
			btnTaskComplete.SetFrameOrigin(new CGPoint(x + w + 12, btnTaskComplete.Frame.Y).ToInt());

			lblUploadTitle.StringValue = "SendFiles_Upload_Title".LocalBString();
			lblDetailTitle.StringValue = "SendFiles_TaskDetail_Title".LocalBString();

			// The three status titles come from one '|'-separated string, with missing parts left
			// empty.
			var infoTitle = "SendFiles_TaskDetailStatus_Text".LocalBString().Split('|');
			lblDistributingTitle.StringValue = infoTitle.Length > 0 ? infoTitle[0] : "";
			lblDistributeSuccTitle.StringValue = infoTitle.Length > 1 ? infoTitle[1] : "";
			lblDistributeFailTitle.StringValue = infoTitle.Length > 2 ? infoTitle[2] : "";
			//工具提示
			btnDetailBack.ToolTip = "AppStore_Back_Text".LocalString();
			btnRefreshTaskHistory.ToolTip = "Main_Refresh_Button".LocalString();
			btnFirstBack.ToolTip = "AppStore_Back_Text".LocalString();

			lblUserTypePrompt.StringValue = "SendFiles_BasicUser_Guid".LocalBString();
			lblUserTypePrompt.TextColor = ThemeColor.GrayTextColor;
		}

		/// <summary>
		/// true shows and spins the progress indicator and disables retry; false stops and hides it
		/// and re-enables retry.
		/// </summary>
		void setRetryDistributeState(bool state) {
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(() => {
					setRetryDistributeState(state);
				});
				return;
			}
			prgResetDistribute.Hidden = !state;
			btnRetryDistrbute.Enabled = !state;
			if (state) {
				prgResetDistribute.StartAnimation(null);
			} else {
				prgResetDistribute.StopAnimation(null);
			}
		}

		void setRefreshDistributeState(bool state) {
		}

		/// <summary>
		/// Builds a flat outline of the user's devices whose Name or Remark matches the text,
		/// sorted by the device sort. A device is pre-checked when its DeviceID is already in the
		/// selected list. The new data source replaces the one on screen, and
		/// _outlineDevicesDatasource is left unchanged.
		/// </summary>
		void searchDevices(string searchText) {
			var tolist = _socket.UserDevices.Where(aa => aa.Name.ContainsEx(searchText) || aa.Remark.ContainsEx(searchText)).ToList();


			var root = new BusinessItem();
			var checkList = tbvDevicesDataSource;
			tolist.Sort(AirSort.ShareInstance.SortForDevice);
			foreach (var device in tolist) {
				var item = new BusinessItem(device) { Identifier = device.DeviceID, Device = device, ItemType = BusinessItemTypeEnum.Device };
				if (checkList.Items.Any(aa => aa.Identifier.Compare(device.DeviceID))) {
					item.IsChecked = true;
				}
				root.Children.Add(item);
			}
			var ds = new BusinessOutlineViewDataSource(root, false);
			_outlineDevicesDelegate.ReloadData(ds);
		}

		/// <summary>
		/// The setter acts only when the value changes. Leaving search mode clears the search text,
		/// checks every selected device again in the full tree and shows that tree. Empty outline
		/// selection is allowed only while searching.
		/// </summary>
		bool isSearchMode {
			get {
				return _isSearchMode;
			}
			set {
				if (_isSearchMode != value) {
					_isSearchMode = value;
					if (!value) {
						txtSearch.StringValue = string.Empty;
						foreach (var item in tbvDevicesDataSource.Items) {
							var findItem = _outlineDevicesDatasource.FindItemByDevice(item.Device);
							if (findItem != null) {
								findItem.IsChecked = true;
							}
						}
						_outlineDevicesDelegate.ReloadData(_outlineDevicesDatasource);
					}
					outlineDevices.AllowsEmptySelection = value;
				}
			}
		}
	}
}
