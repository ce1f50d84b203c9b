using AppKit;
using System.CodeDom.Compiler;
using Foundation;
using Newtonsoft.Json.Linq;
using SeldeVia;

namespace GarroVik
{
	public partial class SendFilesController : AppKit.NSViewController
	{
		#pragma warning disable 0169
		/// <summary>
		/// Each property marked Outlet is assigned by the runtime when the view loads from the
		/// interface file. The names must match the connections in that file, or the property stays
		/// null.
		/// </summary>
		[Outlet]
		AppKit.NSImageView imgTaskSuccTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblDetailTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblDistributeFailNum { get; set; }

		[Outlet]
		AppKit.NSTextField lblDistributeFailTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblDistributeSuccNum { get; set; }

		[Outlet]
		AppKit.NSTextField lblDistributeSuccTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblDistributingTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblEmptyFilesPrompt { get; set; }

		[Outlet]
		AppKit.NSTextField lblEmptyTaskDetail { get; set; }

		[Outlet]
		AppKit.NSTextField lblFileCount { get; set; }

		[Outlet]
		AppKit.NSTextField lblFilesTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblFirstEmptyPrompt { get; set; }

		[Outlet]
		AppKit.NSTextField lblHistoryTaskTitle { get; set; }

		/// <summary>
		/// The underscore is part of the connection name in the interface file, so it must be kept.
		/// </summary>
		[Outlet]
		AppKit.NSTextField lblSavePath_Title { get; set; }

		[Outlet]
		AppKit.NSTextField lblSavePathPrompt { get; set; }

		[Outlet]
		AppKit.NSTextField lblSelectedDevicesTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblSelectedTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblStep1 { get; set; }

		[Outlet]
		AppKit.NSTextField lblStep2 { get; set; }

		[Outlet]
		AppKit.NSTextField lblStep3 { get; set; }

		[Outlet]
		AppKit.NSTextField lblTaskDetailCount { get; set; }

		[Outlet]
		AppKit.NSTextField lblTaskHistoryCount { get; set; }

		[Outlet]
		AppKit.NSTextField lblTaskSuccPrompt { get; set; }

		[Outlet]
		AppKit.NSTextField lblTaskSuccTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblUploadTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblUserTypePrompt { get; set; }

		[Outlet]
		AppKit.NSBox line1 { get; set; }

		[Outlet]
		AppKit.NSBox line2 { get; set; }

		/// <summary>
		/// Holds the device tree. Its data source and delegate are set elsewhere in this class, so
		/// this property stays null until the view has loaded.
		/// </summary>
		[Outlet]
		AppKit.NSOutlineView outlineDevices { get; set; }

		/// <summary>
		/// Progress indicator shown while a distribution is being reset or retried.
		/// </summary>
		[Outlet]
		AppKit.NSProgressIndicator prgResetDistribute { get; set; }

		[Outlet]
		AppKit.NSScrollView scrSelection { get; set; }

		/// <summary>
		/// The four table views below are separate controls. Each needs its own data source, and a
		/// row index in one has no meaning in another.
		/// </summary>
		[Outlet]
		AppKit.NSTableView tbvDevices { get; set; }

		[Outlet]
		AppKit.NSTableView tbvSendFiles { get; set; }

		[Outlet]
		AppKit.NSTableView tbvTaskDetail { get; set; }

		[Outlet]
		AppKit.NSTableView tbvTaskHistory { get; set; }

		[Outlet]
		AppKit.NSTableView tbvUploadTask { get; set; }

		[Outlet]
		AppKit.NSTextField txtPath { get; set; }

		[Outlet]
		AppKit.NSTextField txtSearch { get; set; }

		[Outlet]
		AppKit.NSView viewDetailList { get; set; }

		[Outlet]
		AppKit.NSView viewDetailStatus { get; set; }

		[Outlet]
		AppKit.NSView viewDetailTools { get; set; }

		[Outlet]
		AppKit.NSView viewEmptyDevices { get; set; }

		[Outlet]
		AppKit.NSView viewEmptyFiles { get; set; }

		[Outlet]
		AppKit.NSView viewEmptyTaskDetail { get; set; }

		[Outlet]
		AppKit.NSView viewFailDetail { get; set; }

		[Outlet]
		AppKit.NSView viewFiles { get; set; }

		[Outlet]
		AppKit.NSView viewFirst { get; set; }

		[Outlet]
		AppKit.NSView viewFirstEmptyPrompt { get; set; }

		[Outlet]
		AppKit.NSView viewFirstTools { get; set; }

		[Outlet]
		AppKit.NSView viewPathContainer { get; set; }

		[Outlet]
		AppKit.NSView viewRetryTools { get; set; }

		[Outlet]
		AppKit.NSView viewSavePaths { get; set; }

		[Outlet]
		AppKit.NSView viewSelectDevices { get; set; }

		[Outlet]
		AppKit.NSView viewSelectedDevices { get; set; }

		[Outlet]
		AppKit.NSView viewSelection { get; set; }

		[Outlet]
		AppKit.NSView viewSuccDetail { get; set; }

		[Outlet]
		AppKit.NSView viewTaskContent { get; set; }

		[Outlet]
		AppKit.NSView viewTaskDetail { get; set; }

		[Outlet]
		AppKit.NSView viewTaskDetailList { get; set; }

		[Outlet]
		AppKit.NSView viewTaskDetailTools { get; set; }

		[Outlet]
		AppKit.NSView viewTaskHistory { get; set; }

		[Outlet]
		AppKit.NSView viewTaskHistoryTools { get; set; }

		[Outlet]
		AppKit.NSView viewTaskState { get; set; }

		[Outlet]
		AppKit.NSView viewTaskSucc { get; set; }

		/// <summary>
		/// The name is used as it is in the interface file. Renaming it breaks the connection
		/// unless the interface file is changed to match.
		/// </summary>
		[Outlet]
		AppKit.NSView viewThird_2 { get; set; }

		[Outlet]
		AppKit.NSView viewTransTask { get; set; }

		[Outlet]
		AppKit.NSView viewTransTaskTools { get; set; }

		[Outlet]
		AppKit.NSView viewTransViewSub { get; set; }

		[Outlet]
		AppKit.NSView viewUpload { get; set; }

		[Outlet]
		AppKit.NSView viewUploadTitle { get; set; }

		[Outlet]
		AppKit.NSView viewUserAuth { get; set; }
		#pragma warning restore 0169
		
		/// <summary>
		/// Releases every outlet of this controller, including the buttons and images declared in
		/// the other part of this partial class. Each field is disposed and then set to null. After
		/// this call, any code that touches an outlet sees null rather than a disposed wrapper
		/// around a native view.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			// The null check is required because an outlet that is not connected in the interface
			// file stays null. The same is true after an earlier call to this method. Calling
			// Dispose on null would throw, so the check also makes repeated calls harmless.
			if (btnAutoInstallApk != null) {
				// Dispose drops the managed wrapper's hold on the native view, so the view can be
				// freed without waiting for the garbage collector.
				btnAutoInstallApk.Dispose ();
				// Clearing the field stops later code from reaching a disposed object. Because of
				// this, the null check above skips the field on the next call.
				btnAutoInstallApk = null;
			}

			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnCancelSelected != null) {
				btnCancelSelected.Dispose ();
				btnCancelSelected = null;
			}

			if (btnCoverFile != null) {
				btnCoverFile.Dispose ();
				btnCoverFile = null;
			}

			if (btnDeleteTask != null) {
				btnDeleteTask.Dispose ();
				btnDeleteTask = null;
			}

			if (btnDetailBack != null) {
				btnDetailBack.Dispose ();
				btnDetailBack = null;
			}

			if (btnFirstBack != null) {
				btnFirstBack.Dispose ();
				btnFirstBack = null;
			}

			if (btnFirstCreateTask1 != null) {
				btnFirstCreateTask1.Dispose ();
				btnFirstCreateTask1 = null;
			}

			if (btnFirstCreateTask2 != null) {
				btnFirstCreateTask2.Dispose ();
				btnFirstCreateTask2 = null;
			}

			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}

			if (btnRefreshDetail != null) {
				btnRefreshDetail.Dispose ();
				btnRefreshDetail = null;
			}

			if (btnRefreshTaskHistory != null) {
				btnRefreshTaskHistory.Dispose ();
				btnRefreshTaskHistory = null;
			}

			if (btnRetryDistrbute != null) {
				btnRetryDistrbute.Dispose ();
				btnRetryDistrbute = null;
			}

			if (btnSelectAllTask != null) {
				btnSelectAllTask.Dispose ();
				btnSelectAllTask = null;
			}

			if (btnSelectedAllDevices != null) {
				btnSelectedAllDevices.Dispose ();
				btnSelectedAllDevices = null;
			}

			if (btnSelectedFiles != null) {
				btnSelectedFiles.Dispose ();
				btnSelectedFiles = null;
			}

			if (btnSelectSavePath != null) {
				btnSelectSavePath.Dispose ();
				btnSelectSavePath = null;
			}

			if (btnTaskComplete != null) {
				btnTaskComplete.Dispose ();
				btnTaskComplete = null;
			}

			if (btnTaskDetail1 != null) {
				btnTaskDetail1.Dispose ();
				btnTaskDetail1 = null;
			}

			if (btnTaskDetail2 != null) {
				btnTaskDetail2.Dispose ();
				btnTaskDetail2 = null;
			}

			if (btnTaskDetail3 != null) {
				btnTaskDetail3.Dispose ();
				btnTaskDetail3 = null;
			}

			if (btnTaskDetail4 != null) {
				btnTaskDetail4.Dispose ();
				btnTaskDetail4 = null;
			}

			if (btnTaskDetailNext != null) {
				btnTaskDetailNext.Dispose ();
				btnTaskDetailNext = null;
			}

			if (btnTaskDetailPrev != null) {
				btnTaskDetailPrev.Dispose ();
				btnTaskDetailPrev = null;
			}

			if (btnTaskHistory1 != null) {
				btnTaskHistory1.Dispose ();
				btnTaskHistory1 = null;
			}

			if (btnTaskHistory2 != null) {
				btnTaskHistory2.Dispose ();
				btnTaskHistory2 = null;
			}

			if (btnTaskHistory3 != null) {
				btnTaskHistory3.Dispose ();
				btnTaskHistory3 = null;
			}

			if (btnTaskHistory4 != null) {
				btnTaskHistory4.Dispose ();
				btnTaskHistory4 = null;
			}

			if (btnTaskHistoryNext != null) {
				btnTaskHistoryNext.Dispose ();
				btnTaskHistoryNext = null;
			}

			if (btnTaskHistoryPrev != null) {
				btnTaskHistoryPrev.Dispose ();
				btnTaskHistoryPrev = null;
			}

			if (btnViewDetail != null) {
				btnViewDetail.Dispose ();
				btnViewDetail = null;
			}

			if (imgDetailTitle != null) {
				imgDetailTitle.Dispose ();
				imgDetailTitle = null;
			}

			if (imgDistributing != null) {
				imgDistributing.Dispose ();
				imgDistributing = null;
			}

			if (imgEmptyDevices != null) {
				imgEmptyDevices.Dispose ();
				imgEmptyDevices = null;
			}

			if (imgEmptyFiles != null) {
				imgEmptyFiles.Dispose ();
				imgEmptyFiles = null;
			}

			if (imgEmptyTaskDetail != null) {
				imgEmptyTaskDetail.Dispose ();
				imgEmptyTaskDetail = null;
			}

			if (imgFirstEmpty != null) {
				imgFirstEmpty.Dispose ();
				imgFirstEmpty = null;
			}

			if (imgFirstTitle != null) {
				imgFirstTitle.Dispose ();
				imgFirstTitle = null;
			}

			if (imgIcon1 != null) {
				imgIcon1.Dispose ();
				imgIcon1 = null;
			}

			if (imgIcon2 != null) {
				imgIcon2.Dispose ();
				imgIcon2 = null;
			}

			if (imgIcon3 != null) {
				imgIcon3.Dispose ();
				imgIcon3 = null;
			}

			if (imgIcon4 != null) {
				imgIcon4.Dispose ();
				imgIcon4 = null;
			}

			if (imgIcon5 != null) {
				imgIcon5.Dispose ();
				imgIcon5 = null;
			}

			if (imgIcon6 != null) {
				imgIcon6.Dispose ();
				imgIcon6 = null;
			}

			if (imgSendFileGuid != null) {
				imgSendFileGuid.Dispose ();
				imgSendFileGuid = null;
			}

			if (imgStep1 != null) {
				imgStep1.Dispose ();
				imgStep1 = null;
			}

			if (imgStep2 != null) {
				imgStep2.Dispose ();
				imgStep2 = null;
			}

			if (imgStep3 != null) {
				imgStep3.Dispose ();
				imgStep3 = null;
			}

			if (imgTaskSuccTitle != null) {
				imgTaskSuccTitle.Dispose ();
				imgTaskSuccTitle = null;
			}

			if (lblDetailTitle != null) {
				lblDetailTitle.Dispose ();
				lblDetailTitle = null;
			}

			if (lblDistributeFailNum != null) {
				lblDistributeFailNum.Dispose ();
				lblDistributeFailNum = null;
			}

			if (lblDistributeFailTitle != null) {
				lblDistributeFailTitle.Dispose ();
				lblDistributeFailTitle = null;
			}

			if (lblDistributeSuccNum != null) {
				lblDistributeSuccNum.Dispose ();
				lblDistributeSuccNum = null;
			}

			if (lblDistributeSuccTitle != null) {
				lblDistributeSuccTitle.Dispose ();
				lblDistributeSuccTitle = null;
			}

			if (lblDistributingTitle != null) {
				lblDistributingTitle.Dispose ();
				lblDistributingTitle = null;
			}

			if (lblEmptyFilesPrompt != null) {
				lblEmptyFilesPrompt.Dispose ();
				lblEmptyFilesPrompt = null;
			}

			if (lblEmptyTaskDetail != null) {
				lblEmptyTaskDetail.Dispose ();
				lblEmptyTaskDetail = null;
			}

			if (lblFileCount != null) {
				lblFileCount.Dispose ();
				lblFileCount = null;
			}

			if (lblFilesTitle != null) {
				lblFilesTitle.Dispose ();
				lblFilesTitle = null;
			}

			if (lblFirstEmptyPrompt != null) {
				lblFirstEmptyPrompt.Dispose ();
				lblFirstEmptyPrompt = null;
			}

			if (lblHistoryTaskTitle != null) {
				lblHistoryTaskTitle.Dispose ();
				lblHistoryTaskTitle = null;
			}

			if (lblSavePath_Title != null) {
				lblSavePath_Title.Dispose ();
				lblSavePath_Title = null;
			}

			if (lblSavePathPrompt != null) {
				lblSavePathPrompt.Dispose ();
				lblSavePathPrompt = null;
			}

			if (lblSelectedDevicesTitle != null) {
				lblSelectedDevicesTitle.Dispose ();
				lblSelectedDevicesTitle = null;
			}

			if (lblSelectedTitle != null) {
				lblSelectedTitle.Dispose ();
				lblSelectedTitle = null;
			}

			if (lblStep1 != null) {
				lblStep1.Dispose ();
				lblStep1 = null;
			}

			if (lblStep2 != null) {
				lblStep2.Dispose ();
				lblStep2 = null;
			}

			if (lblStep3 != null) {
				lblStep3.Dispose ();
				lblStep3 = null;
			}

			if (lblTaskDetailCount != null) {
				lblTaskDetailCount.Dispose ();
				lblTaskDetailCount = null;
			}

			if (lblTaskHistoryCount != null) {
				lblTaskHistoryCount.Dispose ();
				lblTaskHistoryCount = null;
			}

			if (lblTaskSuccPrompt != null) {
				lblTaskSuccPrompt.Dispose ();
				lblTaskSuccPrompt = null;
			}

			if (lblTaskSuccTitle != null) {
				lblTaskSuccTitle.Dispose ();
				lblTaskSuccTitle = null;
			}

			if (lblUploadTitle != null) {
				lblUploadTitle.Dispose ();
				lblUploadTitle = null;
			}

			if (lblUserTypePrompt != null) {
				lblUserTypePrompt.Dispose ();
				lblUserTypePrompt = null;
			}

			if (line1 != null) {
				line1.Dispose ();
				line1 = null;
			}

			if (line2 != null) {
				line2.Dispose ();
				line2 = null;
			}

			if (outlineDevices != null) {
				outlineDevices.Dispose ();
				outlineDevices = null;
			}

			if (prgResetDistribute != null) {
				prgResetDistribute.Dispose ();
				prgResetDistribute = null;
			}

			if (scrSelection != null) {
				scrSelection.Dispose ();
				scrSelection = null;
			}

			if (tbvDevices != null) {
				tbvDevices.Dispose ();
				tbvDevices = null;
			}

			if (tbvSendFiles != null) {
				tbvSendFiles.Dispose ();
				tbvSendFiles = null;
			}

			if (tbvTaskDetail != null) {
				tbvTaskDetail.Dispose ();
				tbvTaskDetail = null;
			}

			if (tbvTaskHistory != null) {
				tbvTaskHistory.Dispose ();
				tbvTaskHistory = null;
			}

			if (tbvUploadTask != null) {
				tbvUploadTask.Dispose ();
				tbvUploadTask = null;
			}

			if (txtPath != null) {
				txtPath.Dispose ();
				txtPath = null;
			}

			if (txtSearch != null) {
				txtSearch.Dispose ();
				txtSearch = null;
			}

			if (viewDetailList != null) {
				viewDetailList.Dispose ();
				viewDetailList = null;
			}

			if (viewDetailStatus != null) {
				viewDetailStatus.Dispose ();
				viewDetailStatus = null;
			}

			if (viewDetailTools != null) {
				viewDetailTools.Dispose ();
				viewDetailTools = null;
			}

			if (viewEmptyDevices != null) {
				viewEmptyDevices.Dispose ();
				viewEmptyDevices = null;
			}

			if (viewEmptyFiles != null) {
				viewEmptyFiles.Dispose ();
				viewEmptyFiles = null;
			}

			if (viewEmptyTaskDetail != null) {
				viewEmptyTaskDetail.Dispose ();
				viewEmptyTaskDetail = null;
			}

			if (viewFailDetail != null) {
				viewFailDetail.Dispose ();
				viewFailDetail = null;
			}

			if (viewFiles != null) {
				viewFiles.Dispose ();
				viewFiles = null;
			}

			if (viewFirst != null) {
				viewFirst.Dispose ();
				viewFirst = null;
			}

			if (viewFirstEmptyPrompt != null) {
				viewFirstEmptyPrompt.Dispose ();
				viewFirstEmptyPrompt = null;
			}

			if (viewFirstTools != null) {
				viewFirstTools.Dispose ();
				viewFirstTools = null;
			}

			if (viewPathContainer != null) {
				viewPathContainer.Dispose ();
				viewPathContainer = null;
			}

			if (viewRetryTools != null) {
				viewRetryTools.Dispose ();
				viewRetryTools = null;
			}

			if (viewSavePaths != null) {
				viewSavePaths.Dispose ();
				viewSavePaths = null;
			}

			if (viewSelectDevices != null) {
				viewSelectDevices.Dispose ();
				viewSelectDevices = null;
			}

			if (viewSelectedDevices != null) {
				viewSelectedDevices.Dispose ();
				viewSelectedDevices = null;
			}

			if (viewSelection != null) {
				viewSelection.Dispose ();
				viewSelection = null;
			}

			if (viewSuccDetail != null) {
				viewSuccDetail.Dispose ();
				viewSuccDetail = null;
			}

			if (viewTaskContent != null) {
				viewTaskContent.Dispose ();
				viewTaskContent = null;
			}

			if (viewTaskDetail != null) {
				viewTaskDetail.Dispose ();
				viewTaskDetail = null;
			}

			if (viewTaskDetailList != null) {
				viewTaskDetailList.Dispose ();
				viewTaskDetailList = null;
			}

			if (viewTaskDetailTools != null) {
				viewTaskDetailTools.Dispose ();
				viewTaskDetailTools = null;
			}

			if (viewTaskHistory != null) {
				viewTaskHistory.Dispose ();
				viewTaskHistory = null;
			}

			if (viewTaskHistoryTools != null) {
				viewTaskHistoryTools.Dispose ();
				viewTaskHistoryTools = null;
			}

			if (viewTaskState != null) {
				viewTaskState.Dispose ();
				viewTaskState = null;
			}

			if (viewTaskSucc != null) {
				viewTaskSucc.Dispose ();
				viewTaskSucc = null;
			}

			if (viewThird_2 != null) {
				viewThird_2.Dispose ();
				viewThird_2 = null;
			}

			if (viewTransTask != null) {
				viewTransTask.Dispose ();
				viewTransTask = null;
			}

			// Outlets are released in the same alphabetical order in which they are declared. The
			// order carries no dependency, because each view is disposed on its own without
			// reference to the others.
			if (viewTransTaskTools != null) {
				viewTransTaskTools.Dispose ();
				viewTransTaskTools = null;
			}

			if (viewTransViewSub != null) {
				viewTransViewSub.Dispose ();
				viewTransViewSub = null;
			}

			if (viewUpload != null) {
				viewUpload.Dispose ();
				viewUpload = null;
			}

			if (viewUploadTitle != null) {
                viewUploadTitle.Dispose ();
				viewUploadTitle = null;
			}

			if (viewUserAuth != null) {
				viewUserAuth.Dispose ();
				viewUserAuth = null;
			}
		}

        /// <summary>
        /// Which subset of a task's detail records to load. The implicit values are All = 0,
        /// Failure = 1 and Success = 2. Reordering the members changes these numbers for any code
        /// that stores or compares them as integers.
        /// </summary>
        private enum LoadTaskDetailTypeEnum
        {
            All,
            Failure,
            Success
        }

        /// <summary>
        /// Tab positions on the task detail screen. The implicit values are Distribution = 0,
        /// Success = 1 and Failure = 2. The order of Success and Failure is the reverse of
        /// LoadTaskDetailTypeEnum, so Success here equals Failure there. Convert between the two by
        /// name, never by casting the integer.
        /// </summary>
        private enum TaskDetailTabIndexEnum
        {
            Distribution,
            Success,
            Failure
        }
    }
}
