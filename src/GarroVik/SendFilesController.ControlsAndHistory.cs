/*
 * Sets up the send-files screen's controls and drives its task history and task detail lists.
 * initControls styles the views, moves the pages into place, wires each table's delegate and data
 * source, schedules the first history load and loads devices. The history load starts on the main
 * thread: it resets the page counters and shows a tip, then a worker thread posts an encrypted
 * request, fills the history table, works out the page count and restores the toolbar. Most
 * helpers that touch controls re-post themselves to the main thread when called from another
 * thread. Upload-task updates redraw the matching row and decide whether the OK button is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using AppKit;
using Foundation;
using CoreGraphics;
using SeldeVia;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public partial class SendFilesController : NSViewController
	{
		/// <summary>
		/// 任务状态更新事件
		/// </summary>
		/// <param name="task"></param>
		/// <param name="e"></param>
		private void taskUpdate_CallBack(TaskInfo task, EventArgs e)
		{
			// Re-enters on the main thread through InvokeOnMainThread, which waits for the call to
			// finish, unlike the BeginInvokeOnMainThread hops used elsewhere here.
			if (!NSThread.IsMain)
			{
				InvokeOnMainThread(() => { taskUpdate_CallBack(task, e); });
				return;
			}

			try
			{
				// Updates for any device other than _deviceId are dropped before the upload table
				// is touched.
				if ((task.Device == null) || (task.Device.DeviceID.Compare(_deviceId) == false))
				{
					return;
				}

				tbTableViewDataSourceForTaskInfo tbvTaskDataSource = tbvUploadTask.DataSource as tbTableViewDataSourceForTaskInfo;

				// Rows are matched by file name only, so the first row with the same name is the
				// one redrawn. If no row matches, nothing is redrawn but the enable check below
				// still runs.
				var index = tbvTaskDataSource.Items.FindIndex((TaskInfo aa) =>
				{
					return (aa.FileName.Compare(task.FileName) == true);
				});

				if (index != -1)
				{
					tbvUploadTask.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
				}

				// Example: rows Completed, Failed, Wait give hasNotFinish true and the OK button
				// is left as it is. Once the Wait row ends as Failed, the button is enabled
				// because one row is Completed. If every row Failed, it is disabled.
				var hasNotFinish = tbvTaskDataSource.Items.Any((TaskInfo aa) => ((aa.Status == TaskStatusEnum.Wait) || (aa.Status == TaskStatusEnum.Start)));

				if ((task.Status == TaskStatusEnum.Failed) || (task.Status == TaskStatusEnum.Completed))
				{
					if (hasNotFinish == false)
					{
						canDistribute = tbvTaskDataSource.Items.Any((TaskInfo aa) => (aa.Status == TaskStatusEnum.Completed) == true);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Write-only property that stores nothing; assigning it only switches btnOk on or off.
		/// </summary>
		private bool canDistribute
		{
			set
			{
				btnOk.Enabled = value;
			}
		}

		/// <summary>
		/// Only direct subviews are checked, so WhiteViews nested deeper keep their style.
		/// </summary>
		private void setWhiteViewStyle(NSView view)
		{
			foreach (NSView subView in view.Subviews)
			{
				if (subView.IsEqualOrSubclassOf<WhiteView>())
				{
					subView.ToObject<WhiteView>().SetStyle(true, 2);
				}
			}
		}

		private void initActionView(NSView view)
		{
			var v = view.ToObject<ActionView>();
			v.CanClick = true;
			v.AddHandCursor = true;
			v.DrawBottomLine = true;
		}

		private void initControls()
		{
			_guidTip = new GuidTipController();

			initActionView(viewSuccDetail);
			initActionView(viewFailDetail);

			#region 初始化分页

			// viewFirst stays where it is. The transfer-task and detail pages are pushed four
			// screen widths to the right, which keeps them out of sight until they are moved back.
			View.AddSubViewEx(viewFirst, true);
			View.AddSubViewEx(viewTransTask, true);
			viewTransTask.SetFrameOrigin(new CGPoint(NSScreen.MainScreen.MaxWidth() * 4, viewTransTask.Frame.Y));

			View.AddSubViewEx(viewTaskDetail, true);
			viewTaskDetail.SetFrameOrigin(new CGPoint(NSScreen.MainScreen.MaxWidth() * 4, viewTaskDetail.Frame.Y));

			#endregion

			#region 初始化分色

			viewTaskHistory.ToObject<WhiteView>().SetStyle(true, 2);
			viewTaskContent.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
			setWhiteViewStyle(viewTaskContent);
			setWhiteViewStyle(viewUpload);
			setWhiteViewStyle(viewSelectedDevices);
			setWhiteViewStyle(viewSelectDevices);
			viewTaskDetailList.ToObject<WhiteView>().SetStyle(true, 2);

			scrSelection.BackgroundColor = ThemeColor.White;

			txtPath.BackgroundColor = ThemeColor.BackgroundColor;
			viewPathContainer.ToObject<WhiteView>().SetStyle(ThemeColor.BackgroundColor, true, 2);

			viewUploadTitle.ToObject<WhiteView>().SetStyle(true, 2);
			viewThird_2.ToObject<WhiteView>().SetStyle(true, 2);
			viewDetailTools.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Bottom;
			viewFirstTools.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Bottom;
			viewTaskHistoryTools.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Top;
			viewTaskDetailTools.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Top;
			viewDetailList.ToObject<WhiteView>().DrawOuterBorder = true;
			viewTransTaskTools.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Top;

			#endregion

			#region 初始化scrollView的subView
			addTaskSubView();
			#endregion

			#region 初始化按纽
			btnTaskHistory1.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor, ThemeColor.LightBlueColor, ThemeColor.BlackTextColor, false, true, true);
			btnTaskHistory2.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor, ThemeColor.LightBlueColor, ThemeColor.BlackTextColor, false, true, true);
			btnTaskHistory3.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor, ThemeColor.LightBlueColor, ThemeColor.BlackTextColor, false, true, true);
			btnTaskHistory4.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor, ThemeColor.LightBlueColor, ThemeColor.BlackTextColor, false, true, true);

			btnTaskDetail1.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor, ThemeColor.LightBlueColor, ThemeColor.BlackTextColor, false, true, true);
			btnTaskDetail2.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor, ThemeColor.LightBlueColor, ThemeColor.BlackTextColor, false, true, true);
			btnTaskDetail3.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor, ThemeColor.LightBlueColor, ThemeColor.BlackTextColor, false, true, true);
			btnTaskDetail4.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor, ThemeColor.LightBlueColor, ThemeColor.BlackTextColor, false, true, true);
			#endregion

			#region  初始化数据表
			TBTableView tbvTask = tbvSendFiles as TBTableView;
			tbTableViewDelegateForSendFiles delegateForSendFiles = new tbTableViewDelegateForSendFiles(tbvSendFiles);
			tbvSendFiles.Delegate = delegateForSendFiles;
			tbvTask.AllowsEmptySelection = false;
			tbvTask.RowHeight = 26;

			// Accepting the file-names pasteboard type lets files be dropped onto the send list.
			tbvSendFiles.RegisterForDraggedTypes(new string[] { NSPasteboard.NSFilenamesType.ToString() });

			delegateForSendFiles.Activated += tbTableViewDelegateForSendFiles_Activated;

			tbvSendFiles.ToObject<TBTableView>().SetStyle(true, ThemeColor.White);

			//加载任务历史数据
			tbTableViewDelegateForSendTaskHistory delegateForTH = new tbTableViewDelegateForSendTaskHistory(tbvTaskHistory);
			tbvTaskHistory.Delegate = delegateForTH;
			tbvTaskHistory.DataSource = new TBTableViewDataSourceForSendTaskHistory();
			tbvTaskHistory.RowHeight = 32;
			delegateForTH.ButtonClick -= tbvTaskHistory_ButtonClick;
			delegateForTH.ButtonClick += tbvTaskHistory_ButtonClick;
			tbvTaskHistory.ToObject<TBTableView>().SetStyle(true, ThemeColor.White);

			// One-shot timer that runs the first history load half a second after setup.
			// loadHistoryTasks then moves itself to the main thread and starts a worker.
			NSTimer.CreateScheduledTimer(0.5, (NSTimer obj) =>
			{
				loadHistoryTasks();
			});

			//加载任务详情数据
			tbTableViewDelegateForTaskDetail delegateForTD = new tbTableViewDelegateForTaskDetail(tbvTaskDetail);
			tbvTaskDetail.Delegate = delegateForTD;
			tbvTaskDetail.DataSource = new TBTableViewDataSourceForSendTaskDetail();
			tbvTaskDetail.RowHeight = 32;
			tbvTaskDetail.ToObject<TBTableView>().SetStyle(true, ThemeColor.White);

			//加载分配任务待分配数据
			tbTableViewDelegateForSendFileTasks delegateForSendFileTasks = new tbTableViewDelegateForSendFileTasks(tbvUploadTask, true);
			tbvUploadTask.Delegate = delegateForSendFileTasks;
			delegateForSendFileTasks.Activated += tbvUploadTaskDelegate_Activated;
			tbvUploadTask.DataSource = new tbTableViewDataSourceForTaskInfo();
			tbvUploadTask.ToObject<TBTableView>().SetStyle(true, ThemeColor.White);

			//初始化设备选择表
			var tbv = tbvDevices as TBTableView;
			
			tbTableViewDelegateForBusinessItem delegateForDevices = new tbTableViewDelegateForBusinessItem(tbvDevices);
			tbvDevices.Delegate = delegateForDevices;
			tbv.AllowsEmptySelection = false;
			tbv.RowHeight = 26;
			delegateForDevices.Activated += tbvDevicesDelegate_Activated;
			tbvDevices.DataSource = new TBTableViewDataSourceForBusinessItem();
			tbvDevices.ToObject<TBTableView>().SetStyle(true, ThemeColor.White);

			// The last argument is true only while the socket has no device groups yet.
			loadDevices("initControls", null, _socket.UserDeviceGroups == null);
			#endregion

			#region  初始化文字颜色
			lblTaskHistoryCount.StringValue = "";
			lblTaskDetailCount.StringValue = "";

			lblDistributingTitle.TextColor = ThemeColor.GrayTextColor;
			lblDistributeSuccTitle.TextColor = ThemeColor.GrayTextColor;
			lblDistributeFailTitle.TextColor = ThemeColor.GrayTextColor;
			lblTaskDetailCount.TextColor = ThemeColor.GrayTextColor;
			lblTaskHistoryCount.TextColor = ThemeColor.GrayTextColor;
			lblFileCount.TextColor = ThemeColor.GrayTextColor;

			lblEmptyTaskDetail.TextColor = ThemeColor.GrayTextColor;
			lblFirstEmptyPrompt.TextColor = ThemeColor.GrayTextColor;
			#endregion

			#region  初始化图标按纽的颜色
			btnRetryDistrbute.ToObject<tbButton>().SetStyle(true, "4,4,4,4", ThemeColor.BlackTextColor, ThemeColor.GrayTextColor, true, "Button_Normal_White.png".LocalImage(), "Button_Normal_Gray.png".LocalImage(), "Button_Normal_Gray.png".LocalImage(), true);
			btnRefreshDetail.ToObject<tbButton>().SetStyle(true, "4,4,4,4", ThemeColor.BlackTextColor, ThemeColor.GrayTextColor, true, "Button_Normal_White.png".LocalImage(), "Button_Normal_Gray.png".LocalImage(), "Button_Normal_Gray.png".LocalImage(), true);

			// The distributing icon starts hidden. viewDetailTools_Resize keeps it positioned.
			imgDistributing.Hidden = true;
			#endregion

			#region  初始化逻辑
			viewEmptyFiles.ToObject<WhiteView>().AllowScrollNextResponder = true;
			viewEmptyDevices.ToObject<WhiteView>().AllowScrollNextResponder = true;
			scrSelection.VerticalScroller.SetBackgroundColor(ThemeColor.BackgroundColor.CGColor);
			#endregion
		}

		private void addEmptyFilesView()
		{
			imgEmptyFiles.Image = "pic_add_nofile.png".LocalImage();
			lblEmptyFilesPrompt.StringValue = "Send_EmptyFiles_Text".LocalBString();
			tbvSendFiles.AddSubViewEx(viewEmptyFiles, true);
		}

		/// <summary>
		/// 搜索
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void txtSearch_Activate(object sender, tbNSEventArgs e)
		{
			// Acts only when editing ends. Non-empty text turns search mode on once and searches.
			// Empty text only leaves search mode if it was on; otherwise nothing happens.
			if (e.EventType == EventTypeEnum.EndEditing)
			{
				var searchText = txtSearch.StringValue;

				if (searchText.IsNotEmpty())
				{
					if (!_isSearchMode)
					{
						isSearchMode = true;
					}

					searchDevices(searchText);
				}
				else if (searchText.IsEmpty() && _isSearchMode)
				{
					isSearchMode = false;
				}
			}
		}

		private void viewDetailTools_Resize(object sender, EventArgs e)
		{
			// Puts the icon 20 points left of the distributing title and centres it vertically.
			// Example: a 40-point toolbar and a 16-point icon give y = 12.
			imgDistributing.SetFrameOrigin(new CGPoint(lblDistributingTitle.Frame.Left - 20, (viewDetailTools.Frame.Height - imgDistributing.Frame.Height) / 2).ToInt());
		}

		/// <summary>
		/// 任务历史 选择
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="buttonKey"></param>
		private void tbvTaskHistory_ButtonClick(object sender, string buttonKey)
		{
			// Only the "sel" key is handled. The select-all box shows On when the selected count
			// equals the selectable count. With no selectable and no selected rows, 0 equals 0 and
			// the box is On.
			if (buttonKey.Compare("sel"))
			{
				var ds = tbvTaskHistory.DataSource as TBTableViewDataSourceForSendTaskHistory;

				var sels = ds.Items.Count((SendFileTaskInfo aa) => { return aa.sel == true; });
				var total = ds.Items.Count((SendFileTaskInfo aa) => { return aa.CanSelected == true; });
				if (sels == total)
				{
					btnSelectAllTask.State = NSCellStateValue.On;
				}
				else
				{
					btnSelectAllTask.State = NSCellStateValue.Off;
				}

				setbtnDeleteTaskTitle(sels, false, true);
			}
		}

		void btnDeleteTask_Activated(object sender, EventArgs e)
		{
			var alert = new AirAlert("SD_Selector_Send_Title_Text".LocalBString(), "Common_OK".LocalString(), "Common_Cancel".LocalString(), "Send_DeleteTask_Prompt".LocalBString())
			{
				Action = (code) =>
				{
					// Nothing is deleted unless the default button is chosen. The selected task
					// ids and the total row count go to deleteHistoryTaskThread.
					if (code == AirAlert.DefaultButton)
					{
						var ds = tbvTaskHistoryDataSource;

						var pSelItems = ds.Items.Where(aa => aa.sel).Select(aa => aa.task_id).ToArray();
						deleteHistoryTaskThread(pSelItems, ds.Items.Count);
					}
				}
			};
			AirSocket.ShareInstance.ShowAlert(alert);
		}

		void btnFirstBack_Activated(object sender, EventArgs e)
		{
			GoBackEvent?.Invoke(this, true);
		}

		void btnSelectAllTask_Activated(object sender, EventArgs e)
		{
			var ds = tbvTaskHistoryDataSource;

			var bSelAll = btnSelectAllTask.State == NSCellStateValue.On;

			for (int i = 0; i < ds.Items.Count; i++)
			{
				var task = ds.Items[i];
				// Tasks whose distributing value is non-zero are deselected even when select-all
				// is on. Each row is reloaded on its own, and the selection count is taken
				// afterwards.
				if (task.distributing == 0)
				{
					task.sel = bSelAll;
				}
				else
				{
					task.sel = false;
				}
				tbvTaskHistory.ReloadData(NSIndexSet.FromIndex(i), NSIndexSet.FromIndex(0));
			}

			var selCount = ds.Items.Count((SendFileTaskInfo aa) => { return aa.sel == true; });
			setbtnDeleteTaskTitle(selCount, false, true);
		}

		private void setTaskHistoryTools(bool state, int delcount = 0)
		{
			// Re-posts without waiting, so a call from a worker thread returns before the controls
			// change.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => { setTaskHistoryTools(state, delcount); });
				return;
			}

			btnTaskHistory1.Enabled = state;
			btnTaskHistory2.Enabled = state;
			btnTaskHistory3.Enabled = state;
			btnTaskHistory4.Enabled = state;
			btnTaskHistoryNext.Enabled = state;
			btnTaskHistoryPrev.Enabled = state;

			btnRefreshTaskHistory.Enabled = state;

			tbvTaskHistory.Enabled = state;

			btnSelectAllTask.Enabled = state;
			// A zero delete count also clears the select-all box; the delete button title always
			// gets the count and state.
			if (delcount == 0)
			{
				btnSelectAllTask.State = NSCellStateValue.Off;
			}

			setbtnDeleteTaskTitle(delcount, false, state);
		}

		private void setTaskDetailTools(bool state, bool? disable = null)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => { setTaskDetailTools(state, disable); });
				return;
			}

			// Three-way switch. True disables the create and refresh-history buttons, false
			// enables them, and null leaves them as they are.
			if (disable == true)
			{
				btnFirstCreateTask1.Enabled = false;
				btnFirstCreateTask2.Enabled = false;
				btnRefreshTaskHistory.Enabled = false;
			}
			else if (disable == false)
			{
				btnFirstCreateTask1.Enabled = true;
				btnFirstCreateTask2.Enabled = true;
				btnRefreshTaskHistory.Enabled = true;
			}

			btnTaskDetail1.Enabled = state;
			btnTaskDetail2.Enabled = state;
			btnTaskDetail3.Enabled = state;
			btnTaskDetail4.Enabled = state;
			// Prev works only past page 1 and Next only before the last page. Example: page 1 of 3
			// gives Prev off and Next on.
			btnTaskDetailPrev.Enabled = (state && (_pageDetailNum > 1));
			btnTaskDetailNext.Enabled = (state && (_pageDetailNum < _pageDetailCount));

			btnRefreshDetail.Enabled = state;
		}

		#region 加载历史任务数据
		/// <summary>
		/// 加载历史任务数据
		/// </summary>
		private void loadHistoryTasks()
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(loadHistoryTasks);
				return;
			}

			// Zeroing the counters makes the worker below take the first-page path, which
			// refreshes the total and page count.
			_pageHistoryNum = 0;
			_pageHistoryCount = 0;
			_taskHistoryCount = 0;
			viewFirstEmptyPrompt.RemoveFromSuperview();

			// The tip id is kept so HideTip closes this same tip. While the tip shows, the history
			// toolbar is disabled.
			var pid = _guidTip.ShowTip("loadTasks", viewTaskHistory, "", 0, () =>
			{
				setTaskHistoryTools(false, 0);
			});

			ThreadManager.ShareInstance.Start("loadHistoryTasks", () =>
			{
				// Runs on the worker thread and reads _pageHistoryNum when it runs. It was just
				// set to 0 here. After a reply containing "code", it is 1 by the time
				// setbtnTaskHistoryStatus is called.
				loadHistoryTasks(_pageHistoryNum, false);

				_guidTip.HideTip("loadTasks", () =>
				{
					setbtnTaskHistoryStatus(_pageHistoryNum, "loadTasks", false);
				}, pid);
			});
		}

		/// <summary>
		/// 加载历史任务数据
		/// </summary>
		/// <param name="pageNum"></param>
		/// <param name="reset"></param>
		private bool loadHistoryTasks(int pageNum, bool reset = false)
		{
			// Returns true only when at least one task was parsed. The tasks list may also be
			// partly filled when parsing throws.
			List<SendFileTaskInfo> tasks = new List<SendFileTaskInfo>();

			bool bOk = false;
			try
			{
				string url = AirSetting.UrlBizTask;

				JObject para = new JObject();
				JArray taskList = new JArray();
				para.Add("account_id", _socket.User?.AccountId);
				para.Add("start_time", "");
				para.Add("task_list", taskList);
				para.Add("page_size", _taskHistoryPages);
				// Page 0 means a first load and is sent as page 1.
				para.Add("page_num", pageNum == 0 ? 1 : pageNum);
				para.Add("sort_mode", 0);

				// Parameters are serialized without indentation and encrypted with the business
				// key. The reply is decrypted with the same key below.
				var postJson = AirHelper.GetEncryptArrayForParamQ(para.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_Business_Key);

				var ret = WebHelper.ShareInstance.PostData(url, postJson, 20, 1, true, true);

				bOk = ret.IsOk;
				
				if (bOk)
				{
					var replyJson = JsonParser.ParseString(AirHelper.GetDecryptString(ret.ToString(), AirCommon.Get_Business_Key));
					// Only the presence of "code" is checked, not its value.
					if ((null != replyJson) && replyJson.ContainsKey("code"))
					{
						var dataArray = replyJson.GetArray("data");
						if (null != dataArray)
						{
							foreach (var item in dataArray)
							{
								var jsonItem = item.ToObject<JsonObject>();

								var task = new SendFileTaskInfo(false)
								{
									file_count = jsonItem.GetInt("file_count"),
									task_id = jsonItem.GetString("task_id"),
									auth_time = DateTimeHelper.ToLocalTimeFromString(jsonItem.GetString("auth_time")).ToString("yyyy-MM-dd HH:mm"),
									distributing = jsonItem.GetInt("distributing"),
									fail = jsonItem.GetInt("fail"),
									success = jsonItem.GetInt("success"),
									filename = AirHelper.GetDecryptString(jsonItem.GetString("filename"), AirCommon.Get_Business_Key),
								};

								// Multi-file tasks get a display name built from the localized
								// template, the decrypted file name and the file count.
								if (task.file_count > 1)
								{
									task.filename = string.Format("SendFiles_HistoryTask_Name_Text".LocalBString(), task.filename, task.file_count);
								}

								tasks.Add(task);
							}

							// The table is replaced only when a data array exists; an empty array
							// empties the table.
							settbvTaskHistoryDataSource(tasks);
						}

						if ((pageNum == 0) || reset)
						{
							var extra = replyJson.GetObject("extra");
							if (null != extra)
							{
								_taskHistoryCount = extra.GetInt("count");
								// Rounds the page count up. Example: 25 tasks with a page size of
								// 10 gives 2 + 1 = 3 pages; 20 tasks gives 2 pages; 0 tasks gives
								// 0 pages.
								_pageHistoryCount = _taskHistoryCount / _taskHistoryPages + (_taskHistoryCount % _taskHistoryPages > 0 ? 1 : 0);
							}
							// Set to page 1 even when "extra" is absent, in which case the totals
							// stay at their earlier values.
							_pageHistoryNum = 1;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and swallowed, so the caller sees only the boolean result.
				Log.Warning(ex, "loadHistoryTasks");
			}
			finally
			{
				// Runs for first or reset loads even after an exception. It passes the request's
				// success flag, so the first-page state is set whether or not parsing worked.
				if ((pageNum == 0) || reset)
				{
					setFirstTaskHistoryPageStatus(bOk);
				}
			}

			return (tasks.Count > 0);
		}
		#endregion

		/// <summary>
		/// 设置 历史任务详情 第一页数据的相关
		/// </summary>
		/// <param name="taskDetailCount"></param>
		private void setFirstTaskDetailPageStatus(int taskDetailCount)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => { setFirstTaskDetailPageStatus(taskDetailCount); });
				return;
			}

			_pageDetailNum = 1;
			viewEmptyTaskDetail.RemoveFromSuperview();

			lblTaskDetailCount.StringValue = string.Format("SendFiles_TotalItem_Text".LocalBString(), taskDetailCount);
			
			var bts = new NSButton[] { btnTaskDetailPrev, btnTaskDetail1, btnTaskDetail2, btnTaskDetail3, btnTaskDetail4, btnTaskDetailNext };
			NSButton[] pCreateBts = null;
			// More than 4 pages shows all six buttons, including Prev and Next. Two to four pages
			// show only that many numbered buttons, so 3 pages show btnTaskDetail1 to 3. With one
			// page or none, every button stays hidden.
			if (_pageDetailCount > 4)
			{
				pCreateBts = bts;
			}
			else if (_pageDetailCount > 1)
			{
				NSButton[] pExistBts = { btnTaskDetail1, btnTaskDetail2, btnTaskDetail3, btnTaskDetail4 };
				pCreateBts = new NSButton[_pageDetailCount];
				for (int i = 0; i < _pageDetailCount; i++)
				{
					pCreateBts[i] = pExistBts[i];
				}
			}

			for (int i = 0; i < bts.Length; i++)
			{
				bts[i].Hidden = true;
			}

			if (_pageDetailCount > 1)
			{
				// Layout starts 4 points in from the right edge. The vertical offset centres the
				// first button's height within viewTaskHistoryTools' height.
				nfloat left = viewTaskDetailTools.Frame.Width - pCreateBts[0].Frame.Width - 4;
				nfloat top = (viewTaskHistoryTools.Frame.Height - pCreateBts[0].Frame.Height) / 2;
				// Walks backwards so the last button sits at the right edge. Each earlier button
				// is placed directly to the left of the next, with no gap.
				for (int i = pCreateBts.Length - 1; i >= 0; i--)
				{
					var bt = pCreateBts[i];
					bt.SetFrameOrigin(new CGPoint(left, top).ToInt());
					bt.Hidden = false;

					left = left - bt.Frame.Width;
				}
				// Page 1 is shown as the selected page.
				btnTaskDetail1.ToObject<tbFlatButton>().IsSelected = true;
			}
			btnTaskDetailPrev.Enabled = false;
		}
	}
}
