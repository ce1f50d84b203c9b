/*
 * Drives the send-files screen through three steps: it checks the chosen files and devices and
 * starts an upload, then commits the task on the server so it is distributed, then shows the task
 * history and per-task success and failure counts. Network calls run on ThreadManager worker
 * threads, and methods that touch views send themselves back to the main thread with
 * BeginInvokeOnMainThread. Server requests carry a JSON body with account_id and task_id,
 * encrypted with the business key, and succeed only when the reply's "code" is 1. The handlers
 * share _currentTask_id, _taskDetailTitle, _pageHistoryNum and the table data sources.
 */
using System;
using System.Linq;
using SeldeVia;
using Foundation;
using CoreGraphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AppKit;
using System.Text;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Web;
using System.Text.RegularExpressions;
using Serilog;

namespace GarroVik
{
	public partial class SendFilesController : NSViewController
	{
		/// <summary>
		/// Attaches every control handler. The two create buttons share one handler, and the four
		/// history page buttons share another that reads the page number from the button title.
		/// </summary>
		private void initControlActions()
		{
			viewDetailTools.ToObject<WhiteView>().Resize+=viewDetailTools_Resize;
			this.btnFirstBack.Activated += btnFirstBack_Activated;

			// The handler is removed before it is added, so calling this method again still leaves
			// a single TaskUpdate subscription.
			TransferManager.ShareInstance.TaskUpdate-=taskUpdate_CallBack;
			TransferManager.ShareInstance.TaskUpdate+=taskUpdate_CallBack;

			this.btnSelectAllTask.Activated+=btnSelectAllTask_Activated;
			this.btnDeleteTask.Activated += btnDeleteTask_Activated;

			outlineDevices.Activated += outlineDevices_Activated;

			btnSelectedFiles.Activated+=btnSelectedFiles_Activated;
			btnSelectedAllDevices.Activated+=btnSelectedAllDevices_Activated;
			this.btnCancelSelected.Activated+=btnCancelSelected_Activated;

			txtSearch.ToObject<ActionTextField>().Activated+=txtSearch_Activate;

			btnFirstCreateTask1.Activated+=btnFirstCreateTask1_Activated;
			btnFirstCreateTask2.Activated+=btnFirstCreateTask1_Activated;
			btnCancel.Activated+=btnCancel_Activated;
			btnOk.Activated+=btnOk_Activated;

			btnViewDetail.Activated+=btnViewDetail_Activated;
			btnDetailBack.Activated += btnDetailBack_Activated;

			btnTaskHistoryPrev.Activated+=btnTaskHistoryPrev_Activated;
			btnTaskHistoryNext.Activated+=btnTaskHistoryNext_Activated;
			btnTaskHistory1.Activated+=btnTaskHistory1_Activated;
			btnTaskHistory2.Activated+=btnTaskHistory1_Activated;
			btnTaskHistory3.Activated+=btnTaskHistory1_Activated;
			btnTaskHistory4.Activated+=btnTaskHistory1_Activated;

			btnRefreshTaskHistory.Activated+=btnRefreshTaskHistory_Activated;
			btnRefreshDetail.Activated += btnRefreshDetail_Activated;
			btnRetryDistrbute.Activated+=btnRetryDistrbute_Activated;
			viewSuccDetail.ToObject<ActionView>().Activated+=viewSuccDetail_Action;
			viewFailDetail.ToObject<ActionView>().Activated+=viewFailDetail_Action;
			tbvTaskHistory.ToObject<TBTableView>().ShouldSelectRowEvent+=tbvTaskHistory_ShouldSelectRowEvent;

			btnSelectSavePath.Activated+=btnSelectSavePath_Activated;
			btnTaskComplete.Activated+=btnTaskComplete_Activated;
			viewTransTaskTools.ToObject<WhiteView>().Resize+=viewTransTaskTools_Resize;
		}

		/// <summary>
		/// Selects the success tab and hides the retry tools. If the detail title is not still
		/// loading, it rebuilds the detail table from the data source's OriginalItems.
		/// </summary>
		private void viewSuccDetail_Action(object sender, EventArgs e)
		{
			setActionViewSelected (LoadTaskDetailTypeEnum.Success);
			viewRetryTools.Hidden = true;
			if (currTaskDetailTitle.IsLoading)
				return;
			var ds = tbvTaskDetailDataSource;
			settbvTaskDetailDataSource (ds.OriginalItems, false, true);
		}

		/// <summary>
		/// Re-runs itself on the main thread when needed. It does nothing if the requested mode is
		/// already shown, so repeated clicks do not restyle the labels.
		/// </summary>
		private void setActionViewSelected(LoadTaskDetailTypeEnum displayType)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					setActionViewSelected (displayType);	
				});
				return;
			}
			if (_taskDetailDisplayMode == displayType)
				return;
			_taskDetailDisplayMode = displayType;
			ActionView actionView = null;
			switch (displayType) {
			case LoadTaskDetailTypeEnum.Success:
				actionView = viewSuccDetail.ToObject<ActionView> ();
				// Both views are cleared first, so exactly one of them ends up selected after the
				// switch.
				viewSuccDetail.ToObject<ActionView> ().IsSelected = false;
				viewFailDetail.ToObject<ActionView> ().IsSelected = false;
				lblDistributeSuccTitle.TextColor = ThemeColor.LightBlueColor;
				lblDistributeFailTitle.TextColor = ThemeColor.GrayTextColor;
				lblDistributeSuccNum.TextColor = ThemeColor.LightBlueColor;
				lblDistributeFailNum.TextColor = ThemeColor.BlackTextColor;
				break;
			case LoadTaskDetailTypeEnum.Failure:
				actionView = viewFailDetail.ToObject<ActionView> ();
				viewSuccDetail.ToObject<ActionView> ().IsSelected = false;
				viewFailDetail.ToObject<ActionView> ().IsSelected = false;
				lblDistributeSuccTitle.TextColor = ThemeColor.GrayTextColor;
				lblDistributeFailTitle.TextColor = ThemeColor.LightBlueColor;
				lblDistributeSuccNum.TextColor = ThemeColor.BlackTextColor;
				lblDistributeFailNum.TextColor = ThemeColor.LightBlueColor;
				break;
			}
			// For any mode other than Success or Failure, actionView stays null. The mode is
			// recorded, but no view is highlighted and the label colours are left as they were.
			if (actionView != null)
				actionView.IsSelected = true;
		}

		/// <summary>
		/// The retry tools show only when the current task has at least one failure. While the
		/// title is loading, their visibility is left unchanged.
		/// </summary>
		private void viewFailDetail_Action(object sender, EventArgs e)
		{
			setActionViewSelected(LoadTaskDetailTypeEnum.Failure);
			if (currTaskDetailTitle.IsLoading)
				return;
			var ds = tbvTaskDetailDataSource;
			settbvTaskDetailDataSource (ds.OriginalItems, false, true);
			viewRetryTools.Hidden = currTaskDetailTitle.fail==0;
		}


		/// <summary>
		/// Centres viewTaskState horizontally. Example: in the Distribution step with a 600-wide
		/// bar and a 200-wide state view, x = 200. In other steps the view is centred in the space
		/// left of btnOk, so with btnOk.Left = 400 the result is x = 100.
		/// </summary>
		private void viewTransTaskTools_Resize(object sender, EventArgs e)
		{
			var frame = viewTransTaskTools.Frame;
			if (_taskStep== TaskStepEnum.Distribution) {			
				viewTaskState.SetFrameOrigin ((new CGPoint ((frame.Width - viewTaskState.Frame.Width) / 2, viewTaskState.Frame.Y)).ToInt ());
			} else {
				viewTaskState.SetFrameOrigin ( (new CGPoint ((this.btnOk.Frame.Left-viewTaskState.Frame.Width) / 2, viewTaskState.Frame.Y)).ToInt ());	
			}
		}

		private void tbvDevicesReloadData()
		{
			// The row is deselected after the reload, so no device stays highlighted.
			this.tbvDevices.ReloadData ();
			this.tbvDevices.DeselectRow (0);
		}

		/// <summary>
		/// Runs when a history row is about to be selected. It records the task id, shows a loading
		/// placeholder, slides viewFirst far to the left to reveal viewTaskDetail, and loads the
		/// detail 0.3 s later. A null data source or any other exception is caught and logged as a
		/// warning.
		/// </summary>
		private void tbvTaskHistory_ShouldSelectRowEvent(object sender, ShouldSelectRowEventArg e)
		{
			try{
			if (tbvTaskHistory.RowCount>0) {
				TBTableViewDataSourceForSendTaskHistory ds = tbvTaskHistory.DataSource as TBTableViewDataSourceForSendTaskHistory;
				// This guard ignores a selection index past the end of Items.
				if (ds.Items.Count>e.NewSelectedRow) {
					setTaskDetailTools(false, true);
					_currentTask_id = ds.Items [e.NewSelectedRow].task_id;
					// The IsLoading placeholder makes the success and failure tab handlers skip
					// re-filtering until real data arrives.
					_taskDetailTitle = new SendFileTaskInfo(false){ IsLoading = true };
					setTaskDetailInfo (_taskDetailTitle, true);

					WinHelper.AnimatorViewForX (viewFirst, (nfloat)(-4f * NSScreen.MainScreen.MaxWidth ()), null, 0f, new object[]{ this.viewTaskDetail, 0, 0 });
					NSTimer.CreateScheduledTimer (.3, (NSTimer obj) => {
						// _currentTask_id is read when the timer fires. If another row is selected
						// within 0.3 s, the later id is the one loaded.
						loadTaskDetail(_currentTask_id,()=>{
							this.BeginInvokeOnMainThread(()=>{
								setTaskDetailTools(true, false);
							});

						},false,LoadTaskDetailTypeEnum.All,false);
					});
				}
			}}catch(Exception ex){
				Log.Warning(ex,"tbvTaskHistory_ShouldSelectRowEvent");
			}
		}


		/// <summary>
		/// Entering Upload creates the task and starts uploading, and entering Distribution commits
		/// it. Create and any other value do nothing.
		/// </summary>
		private void doTask(TaskStepEnum step)
		{
			switch (step) {
			case TaskStepEnum.Create:
				break;
			case TaskStepEnum.Upload:
				doCreateTask ();
				break;
			case TaskStepEnum.Distribution:
				doDistributionTask ();
				break;
			default:
				break;
			}	
		}

		/// <summary>
		/// Refuses to distribute while any upload is waiting or running, or when every upload
		/// failed. If only some uploads failed, it asks for confirmation first.
		/// </summary>
		private void doDistributionTask()
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (doDistributionTask);
				return;
			}

			var ds = tbvUploadTaskDataSource;
			if (ds.Items.Any (aa => aa.Status == TaskStatusEnum.Wait || aa.Status == TaskStatusEnum.Start)) {
				showTextAlertOK (ObjectExtension.LocalBString ("SendFiles_TaskIsRun_Prompt", true), "");
				return;
			}
			// An empty upload list also passes this test (0 == 0), so it is rejected as all
			// failed.
			if (ds.Items.Count(aa=>aa.Status == TaskStatusEnum.Failed)==ds.Items.Count) {
				showTextAlertOK (ObjectExtension.LocalBString ("SendFiles_TaskAllFail_Prompt", true), "");
				return;					
			}

			if (ds.Items.Any (aa => aa.Status == TaskStatusEnum.Failed)) {
				AirAlert alert = new AirAlert(ObjectExtension.LocalBString("SD_Selector_Send_Title_Text", true),ObjectExtension.LocalBString("Common_Continue", true),ObjectExtension.LocalString("Common_Cancel", true),ObjectExtension.LocalBString("SendFiles_TaskExistsFail_Prompt", true));
				alert.Action = (code) => {
					// Only the alert's default button continues. Any other button cancels
					// silently.
					if(code==(int)AirAlert.DefaultButton){
						doDistributeTaskThread();
					}
				};
				_socket.ShowAlert (alert);
			} else {
				doDistributeTaskThread ();
			}
		}

		/// <summary>
		/// Disables the task buttons and commits on a worker thread. On success it reloads the
		/// history and moves to the Distribution step. The second callback given to Start
		/// re-enables the buttons.
		/// </summary>
		private void doDistributeTaskThread(){
			setTaskButtonsEnabled (false);
			ThreadManager.ShareInstance.Start("doDistributeTaskThread", () => {
				if(doCompleteTask(_currentTask_id)){
					loadHistoryTasks();
					setTaskStep(TaskStepEnum.Distribution);
				}else{
					showTextAlertOK(ObjectExtension.LocalBString("SendFIles_TaskCommitFail_Prompt", true),"");
				}
			}, () => {
				setTaskButtonsEnabled (true);
			});
		}

		/// <summary>
		/// Blocking POST with a 20 timeout. It returns false on a transport error, on a reply that
		/// does not parse as a JSON object, on a missing "code", or on any code other than 1.
		/// </summary>
		private bool doCompleteTask(string taskId)
		{
			var result = false;
			var url = AirSetting.UrlBizCompleteTask;
			var jo = new JObject ();
			// A null user gives a null account_id instead of an exception.
			jo.Add ("account_id", _socket.User?.AccountId);
			jo.Add ("task_id", taskId);
			var data = AirHelper.GetEncryptArrayForParamQ (jo.ToString (Formatting.None), AirCommon.Get_Business_Key);
			var executeResult = WebHelper.ShareInstance.PostData (url,  data, 20);
			if (executeResult.NoError) {
				var jsonObject = JsonParser.ParseString (AirHelper.GetDecryptString (executeResult.ToString (),AirCommon.Get_Business_Key)) as JsonObject;
				if (jsonObject != null && jsonObject.ContainsKey ("code")) {
					result = jsonObject.GetInt ("code") == 1;
				}
			}
			return result;
		}

		/// <summary>
		/// The checks run in this order, and the first failure shows an alert and stops: files
		/// present, devices present, save path non-empty, no illegal path characters, total size,
		/// file count, every file still on disk. Only then does the upload start.
		/// </summary>
		private void doCreateTask()
		{
			if (tbvSendFiles.RowCount==0) {
				showTextAlertOK (ObjectExtension.LocalBString ("SendFiles_IsEmptyFiles_Prompt", true), "");
				scrSelection.ScrollToTop ();
				return;
			}
			if (tbvDevices.RowCount==0) {
				showTextAlertOK (ObjectExtension.LocalBString ("SendFiles_IsEmptyDevices_Prompt", true), "");
				return;
			}
			var dsFiles = tbvSendFilesDataSource;
			var dsDevices = tbvDevicesDataSource;
			var dsTasks = tbvUploadTaskDataSource;
			// The checkbox states are turned into 1/0 flags for createUploadTask.
			var openType = btnAutoInstallApk.State == NSCellStateValue.On ? 1 : 0;
			var coverFile = this.btnCoverFile.State == NSCellStateValue.On ? 1 : 0;
			var savePath = this.txtPath.StringValue;
			var allSize = dsFiles.Items.Sum(a=>a.Size);
			var msg = "";
			if (savePath.IsEmpty()) {
				showTextAlertOK (ObjectExtension.LocalString ("SendFiles_SavePath_IsEmpty_Prompt", true), "");
				txtPath.BecomeFirstResponder ();
				return;
			}
			// Rejects a path containing any of \ : * ? " < > , | &. For example, "apps/new" passes
			// and "a:b" fails.
			if(new Regex("[\\\\:*?\"<>,|&]+").IsMatch(savePath)){
				showTextAlertOK (string.Format(ObjectExtension.LocalString ("SendFiles_SavePath_IllegalCharacter_Tip", true),@"\:*?""<>,|&"), "");
				txtPath.BecomeFirstResponder ();
				return;
			}
			// The test is strictly greater than, so a total exactly equal to the limit is
			// accepted.
			if (allSize>AirConfig.ShareInstance.SendFilesMaxSize) {
				msg = string.Format (ObjectExtension.LocalBString ("SendFiles_MaxFileSize_Prompt", true), FileHelper.FormatFileSize (AirConfig.ShareInstance.SendFilesMaxSize, false), FileHelper.FormatFileSize (allSize, false));
				showTextAlertOK (msg, "");
				return;
			}
			if (tbvSendFiles.RowCount>AirConfig.ShareInstance.SendFileMaxCount) {
				msg = string.Format (ObjectExtension.LocalBString ("SendFiles_MaxFiles_Prompt", true), AirConfig.ShareInstance.SendFileMaxCount, tbvSendFiles.RowCount);
				showTextAlertOK (msg, "");
				return;
			}
			foreach (var file in dsFiles.Items) {
				if (!File.Exists (file.FullName)) {
					msg = string.Format ("{0} {1}", file.FullName, ObjectExtension.LocalBString ("Transfer_FileNotExist", true));
					showTextAlertOK (msg, ObjectExtension.LocalBString ("SendFiles_CreateNewTask_Fail_Prompt", true));
					return;
				}
			}
			// The path is remembered for the popup menu only after every check has passed.
			AirConfig.ShareInstance.WriteSendFilesUploadSavePath (savePath);
			// The previous upload rows are cleared before the new task's rows are added.
			dsTasks.Items.Clear ();
			tbvUploadTask.ReloadData ();
			_guidTip.ShowTip ("initControls", viewTransTask, "", 0, () => {
				this.setTaskButtonsEnabled (false);
			});
			// createUploadTask runs off the main thread, and afterCreateUploadTask moves itself
			// back to it.
			ThreadManager.ShareInstance.Start ("startUploadFile", () => {
				var state = createUploadTask(dsFiles, dsDevices, dsTasks,openType,coverFile,savePath);
				afterCreateUploadTask(state);
			});
		}

		/// <summary>
		/// On success it moves to the Upload step and sets canDistribute only when every upload
		/// item is Completed. An empty list also counts as all completed.
		/// </summary>
		private void afterCreateUploadTask(bool state)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					afterCreateUploadTask (state);	
				});
				return;
			}
			if (state) {
				setTaskStep(TaskStepEnum.Upload);
			} else {
				showTextAlertOK (ObjectExtension.LocalBString ("SendFiles_CreateNewTask_Fail_Prompt", true), "");
			}
			_guidTip.HideTip("doCreateTask");
			this.setTaskButtonsEnabled (true);
			if (state) {
				tbTableViewDataSourceForTaskInfo dsTasks = tbvUploadTaskDataSource;
				canDistribute = dsTasks.Items.Count (aa => aa.Status == TaskStatusEnum.Completed) == dsTasks.Items.Count;				
			}
		}


		private void btnTaskComplete_Activated(object sender, EventArgs e)
		{
			goFirst();
		}

		/// <summary>
		/// Fetches the task's counts on a worker thread. The history row is updated only when the
		/// query succeeded.
		/// </summary>
		private void refreshtbvTaskHistory(string taskId)
		{
			ThreadStart threadStart=new ThreadStart(()=>{
				var info = loadTaskDetailTitle (taskId,false);
				if(info.QuerySuccess)
					refreshtbvTaskHistory(info);
			});
			ThreadManager.ShareInstance.Start ("refreshtbvTaskHistory", threadStart);
		}

		/// <summary>
		/// Opens a popup of previously saved paths, and choosing one fills txtPath. The popup is
		/// positioned 8 points from the button's origin, converted to window coordinates.
		/// </summary>
		private void btnSelectSavePath_Activated(object sender, EventArgs e)
		{
			var savePaths = AirConfig.ShareInstance.GetSendFilesUploadSavePath ();		
			var menu = WinHelper.CreatePopupMenu ("SelectSavePath",savePaths,(object s1, EventArgs e1) =>
			{
				this.txtPath.StringValue = (s1 as tbNSMenuItem).Title;
			}, this.txtPath.StringValue);

			var btn = sender.ToObject<NSButton>();
			var nevent = NSEvent.OtherEvent(NSEventType.ApplicationDefined, btn.Superview.ConvertPointToView(new CGPoint(btn.Frame.X,btn.Frame.Y-8), null), 0, 0, btn.Window.WindowNumber, btn.Window.GraphicsContext, 15, 0, 0);
			NSMenu.PopUpContextMenu(menu, nevent, btn);

		}

		/// <summary>
		/// The task id is copied before the worker starts, so later changes to _currentTask_id do
		/// not affect this retry. A failure shows an alert on the main thread. Success reloads the
		/// detail, and the final callback clears the retry state.
		/// </summary>
		private void btnRetryDistrbute_Activated(object sender, EventArgs e)
		{
			string taskid = _currentTask_id;
			this.setRetryDistributeState (true);
			ThreadManager.ShareInstance.Start ("retryTaskDistribute", () => {
				if(!retryTaskDistribute(taskid)){
					BeginInvokeOnMainThread(()=>{
						AirAlert alert = new AirAlert(ObjectExtension.LocalBString("SD_Selector_Send_Title_Text", true),ObjectExtension.LocalString("Common_OK", true),ObjectExtension.LocalBString("SendFiles_RetryTaskFail_Promp", true));
						_socket.ShowAlert(alert);		
					});
					return;
				}
				loadTaskDetail (taskid, () => {
					setTaskDetailTools (true, false);
				}, false, LoadTaskDetailTypeEnum.All, false);
			}, () => {
				setRetryDistributeState (false);
			});
		}

		/// <summary>
		/// Copies the fresh counts into the matching history row, found by task_id. A task that is
		/// still distributing is unchecked. An unknown id or a null info changes nothing.
		/// </summary>
		private void refreshtbvTaskHistory(SendFileTaskInfo info)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					refreshtbvTaskHistory (info);
				});
				return;
			}
			if (info == null)
				return;
			TBTableViewDataSourceForSendTaskHistory ds = tbvTaskHistoryDataSource;
			int index = ds.Items.FindIndex (aa => aa.task_id.Compare (info.task_id));
			if (index != -1) {
				ds.Items [index].distributing = info.distributing;
				ds.Items [index].fail = info.fail;
				ds.Items [index].success = info.success;
				if (info.distributing > 0) {
					ds.Items [index].sel = false;
				}
				// Only columns 0 and 2 of that row are redrawn.
				tbvTaskHistory.ReloadData (NSIndexSet.FromIndex (index), NSIndexSet.FromIndex (0));
				tbvTaskHistory.ReloadData (NSIndexSet.FromIndex (index), NSIndexSet.FromIndex (2));
				refreshHistoryTools (ds);
			}
		}

		/// <summary>
		/// Select-all is On only when every selectable row is checked and there is at least one.
		/// For example, 3 of 3 gives On, while 0 of 0 or 2 of 3 gives Off.
		/// </summary>
		private void refreshHistoryTools(TBTableViewDataSourceForSendTaskHistory ds)
		{
			int count1 = ds.Items.Count (aa => aa.sel);
			int count2 = ds.Items.Count (aa => aa.CanSelected);
			this.btnSelectAllTask.State = (count1 == count2) && count1 > 0 ? NSCellStateValue.On : NSCellStateValue.Off;
			setbtnDeleteTaskTitle (count1, false, true);
		}
			
		/// <summary>
		/// Unlike the POST calls, this sends the encrypted JSON inside a GET URL and parses the
		/// reply without decrypting it. Only code 1 counts as success.
		/// </summary>
		private bool retryTaskDistribute(string task_id)
		{
			var result = false;
			var url = AirSetting.UrlBizRetry;
			var jo = new JObject ();
			jo.Add ("account_id", _socket.User?.AccountId);
			jo.Add ("task_id", task_id);
			var data = AirHelper.GetEncryptString(jo.ToString (Formatting.None),AirCommon.Get_Business_Key);
			url = string.Format (url, data);
			var executeResult = WebHelper.ShareInstance.GetString (url);
			if (executeResult.NoError) {
				var jsonObject = JsonParser.ParseString (executeResult.ToString ()) as JsonObject;
				if (jsonObject != null && jsonObject.GetInt ("code") == 1) {
					result = true;
				}
			}
			return result;
		}

		private void btnTaskHistory1_Activated(object sender, EventArgs e)
		{
			// The page comes from the button's title. Clicking the page already shown does
			// nothing.
			var pageNum = (sender as NSButton).Title.ToInt32 ();
			if (pageNum != _pageHistoryNum) {
				loadHistorTasksByPage (pageNum);
			}
		}

		/// <summary>
		/// Creates a default title on first use, so the tab handlers can read IsLoading and fail
		/// without a null check.
		/// </summary>
		private SendFileTaskInfo currTaskDetailTitle{
			get{
				if (_taskDetailTitle == null) {
					_taskDetailTitle = new SendFileTaskInfo (false);
				}
				return _taskDetailTitle;
			}
		}



		/// <summary>
		/// Does nothing before any task has been opened. While IsInitial, each refresh counts up.
		/// With RefreshCount at 0, 1 and 2 it stays initial, and the fourth refresh (count 3) turns
		/// it off, so counts are folded only for the first three refreshes.
		/// </summary>
		private void btnRefreshDetail_Activated(object sender, EventArgs e)
		{
			if (this._taskDetailTitle == null)
				return;
			if (this._taskDetailTitle.IsInitial) {
				this._taskDetailTitle.IsInitial = this._taskDetailTitle.RefreshCount < 3;
				this._taskDetailTitle.RefreshCount++;
			}
			loadTaskDetail (_currentTask_id, () => {
				setTaskDetailTools (true); 
			}, this._taskDetailTitle.IsInitial,LoadTaskDetailTypeEnum.All,true);
				
		}

		private void btnRefreshTaskHistory_Activated(object sender, EventArgs e)
		{
			loadHistorTasksByPage(_pageHistoryNum);
		}

		/// <summary>
		/// Disables the history tools under a tip, then loads the page on a worker thread. On
		/// failure it shows the error for 5 and restores the buttons for the previously shown page.
		/// The optional action runs in both cases.
		/// </summary>
		void loadHistorTasksByPage(int pageNum,bool reset=false,bool showTip=true,Action action=null)
		{
			_guidTip.ShowTip("loadHistorTasksByPage", viewTaskHistory, "", 0, () => {
				setTaskHistoryTools(false, 0);
			});
			ThreadManager.ShareInstance.Start("loadHistorTasksByPage", () => {
				if(loadHistoryTasks(pageNum, reset)){
						// Page 0 is treated as page 1 for both the buttons and the stored page.
						if (pageNum == 0) {
							pageNum = 1;
						}
						setbtnTaskHistoryStatus (pageNum,"loadHistorTasksByPage.1",reset);
						_pageHistoryNum = pageNum;
						if(showTip){							
							_guidTip.HideTip("loadHistorTasksByPage");
						}
				}else{
					if(showTip){
						_guidTip.ShowTip("loadHistorTasksByPage", viewTaskHistory, ObjectExtension.LocalBString("SendFiles_LoadFail_Prompt", true), 5);				
					}
					setbtnTaskHistoryStatus(_pageHistoryNum,"loadHistorTasksByPage");
				}
				if(action!=null){
					action();
				}
			});
		}

		/// <summary>
		/// Deletes the given ids, removes their rows, then reloads the current page with reset and
		/// without the loading tip. The success message is shown after that reload. On failure the
		/// tools are re-enabled.
		/// </summary>
		private void deleteHistoryTaskThread(string[] ids,int pageCount)
		{
			_guidTip.ShowTip ("deleteHistoryTask", this.viewTaskHistory, "", 0, () => {
				setTaskHistoryTools (false,ids.Length);
			});
			ThreadManager.ShareInstance.Start ("deleteHistoryTask", () => {
				var jarray = new JArray(ids);
				if (deleteTask (jarray)) {
					tbvTaskHistoryReloadData (ids);
					// If every row on the last page was deleted, it steps back one page. For
					// example, on page 3 of 3 it moves to page 2. On page 1 of 1 it moves to page
					// 0, which loadHistorTasksByPage then treats as page 1.
					if (jarray.Count == pageCount && _pageHistoryNum == _pageHistoryCount) {
						_pageHistoryNum--;
					}

					loadHistorTasksByPage (_pageHistoryNum, true, false, () => {
						_guidTip.ShowTip("deleteHistoryTaskThread",viewTaskHistory,ObjectExtension.LocalBString("Send_DeleteTaskSucc_Prompt", true),5);
					});		
				} else {
					_guidTip.ShowTip ("deleteHistoryTaskThread", this.viewTaskHistory, ObjectExtension.LocalBString ("SendFiles_DeleteTask_Fail_Prompt", true), 5);
					setTaskHistoryTools (true,ids.Length);
				}
			});
		}
	
		/// <summary>
		/// Queries page 1 for this single task and copies its counts from each item in "data", so
		/// the last item wins. QuerySuccess becomes true when an item is read, or on a request
		/// error in initial mode.
		/// </summary>
		private SendFileTaskInfo loadTaskDetailTitle(string taskId,bool isInitial=false)
		{	
			var info = new SendFileTaskInfo(isInitial){ IsLoading = true };
			var url = AirSetting.UrlBizTask;
			var jo = new JObject();
			var taskArr = new JArray ();
			taskArr.Add (taskId);
			jo.Add("account_id", _socket.User?.AccountId);
			jo.Add("start_time", "");
			jo.Add ("task_list", taskArr);
			jo.Add ("page_size", _taskDetailPages);
			jo.Add ("page_num", 1);
			var data = AirHelper.GetEncryptArrayForParamQ (jo.ToString (Formatting.None), AirCommon.Get_Business_Key);
			var executeResult = WebHelper.ShareInstance.PostData (url,  data, 20);
			if (executeResult.NoError) {
				var decryptString = AirHelper.GetDecryptString (executeResult.ToString (),AirCommon.Get_Business_Key);
				Log.Debug ("loadTaskDetailTitle->{0}", decryptString);
				var jsonObject = JsonParser.ParseString (decryptString) as JsonObject;
				if (jsonObject != null && jsonObject.ContainsKey ("code")) {
					var jsonArray = jsonObject.GetArray ("data");
					if (jsonArray != null) {
						foreach (var item in jsonArray) {					
							var its = item as JsonObject;
							info.distributing = its.GetInt ("distributing");
							info.fail = its.GetInt ("fail");
							info.success = its.GetInt ("success");
							if (isInitial) {
								// Initial mode folds all counts into distributing, so a new task
								// shows everything as pending. For example, 2/1/5 becomes 8/0/0.
								info.distributing = info.distributing + info.fail + info.success;
								info.fail = 0;
								info.success = 0;
							}
							info.task_id = its.GetString ("task_id", false);
							info.QuerySuccess = true;
						}
					}
				}
			}  
			else if (isInitial) {//新建任务后首次进入，其详情会拿不到，只能根据BIZ任务创建返回的请求取数据
				info.QuerySuccess = true;
			} else {
				info.QuerySuccess = false;	
			}
			// Falls back to the requested id when the reply gave none.
			if (info.task_id.IsEmpty()) {
				info.task_id = taskId;
			}
			return info;
		}

	}
}
