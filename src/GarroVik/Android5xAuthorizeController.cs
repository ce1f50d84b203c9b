/*
 * Runs the SD-card authorization guide window for Android 5.x devices: initControls localizes and
 * lays out the guide labels, images and two buttons, and wires their handlers. "Done" disables the
 * UI and asks the file adapter for device summaries on a worker started through ThreadManager. The
 * result comes back through afterGetDeviceSummaries, which hops to the main thread and parses the
 * JSON into the adapter's external SD path and URI. It either shows an error and leaves the window
 * open for another try, or closes through closeWindow. closeWindow marks the prompt as shown and
 * can ask the adapter to refresh the SD-card node.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// Android5.x授权
	/// </summary>
	[Register("Android5xAuthorizeController")]
	public class Android5xAuthorizeController : NSWindowController
	{
		/// <summary>
		/// Shared with the caller; the handlers read and write its SD-card path, URI and display
		/// flag and raise its callbacks.
		/// </summary>
		private AirFileAdapter _fileAdapter;
		/// <summary>
		/// Decides whether closing raises a RefreshNode callback and whether a successful check
		/// raises RefreshMenu; defaults to true when the XIB-only constructors are used.
		/// </summary>
		private bool _refreshNode = true;
		#region Constructors
		
		// Called when created from unmanaged code
		public Android5xAuthorizeController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public Android5xAuthorizeController (NSCoder coder) : base (coder)
		{
		}
		
		/// <summary>
		/// Loads the "Android5xAuthorize" nib and keeps the adapter and refresh flag for the button
		/// handlers.
		/// </summary>
		public Android5xAuthorizeController (AirFileAdapter fileAdapter, bool refreshNode) : base ("Android5xAuthorize")
		{
			_fileAdapter = fileAdapter;
			_refreshNode = refreshNode;
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			// Runs once the outlets are connected, because initControls writes to them.
			initControls();
		} 

		#endregion
		
		//strongly typed window accessor
		public new Android5xAuthorize Window{	
			get {
				return (Android5xAuthorize)base.Window;
			}
		}

		#region Init UI +initControls()
		private void initControls()
		{
			lblSDAuthFail.StringValue = "";
			imgSDAuthGuid1.Image = NSImageExtension.LocalImage("file_authorize_step1.png");
			imgSDAuthGuid2.Image = NSImageExtension.LocalImage("file_authorize_step2.png");
			imgSDAuthGuid3.Image = NSImageExtension.LocalImage("file_authorize_step3.png");

			btnDoneSDAuth.Title = "File_Authorize_Done".LocalString();
			btnNextSDAuth.Title = "File_Authorize_NextTime".LocalString();

			// Widens a button whose localized title is wider than its frame, keeping 20 points of
			// padding: a 110-point title on a 100-point button gives a 130-point button.
			if (btnDoneSDAuth.AttributedTitle.Size.Width > btnDoneSDAuth.Frame.Width) {
				btnDoneSDAuth.SetFrameSize(new CGSize(btnDoneSDAuth.AttributedTitle.Size.Width + 20, btnDoneSDAuth.Frame.Height).ToInt());
			}
			if (btnNextSDAuth.AttributedTitle.Size.Width > btnNextSDAuth.Frame.Width) {
				btnNextSDAuth.SetFrameSize(new CGSize(btnNextSDAuth.AttributedTitle.Size.Width + 20, btnNextSDAuth.Frame.Height).ToInt());
			}

			// Buttons are placed right to left after resizing: Done ends 8 points left of the
			// progress indicator, and Next ends 24 points left of Done, both on Done's Top.
			btnDoneSDAuth.SetFrameOrigin(new CGPoint(progIndicatorAuth.Frame.Left - btnDoneSDAuth.Frame.Width - 8, btnDoneSDAuth.Frame.Top).ToInt());
			btnNextSDAuth.SetFrameOrigin(new CGPoint(btnDoneSDAuth.Frame.Left - btnNextSDAuth.Frame.Width - 24, btnDoneSDAuth.Frame.Top).ToInt());

			lblSDAuthGuid1.StringValue = "File_Authorize_Guid_Text_1".LocalBString();
			lblSDAuthGuid2.StringValue = "File_Authorize_Guid_Text_2".LocalString();
			lblSDAuthGuid3.StringValue = "File_Authorize_Guid_Text_3".LocalString();
			lblAuthorizeTitle.StringValue = "File_Authorize_Guid_Title".LocalBString();
			var lblAuthorizeTitleFrame = lblAuthorizeTitle.Frame;
			var lblBounds = lblAuthorizeTitle.TextBounds(120);
			// marginHeight is the window height minus the first guide image's Bottom edge and a
			// 22-point inset.
			var marginHeight = Window.Frame.Height - imgSDAuthGuid1.Frame.Bottom - 22;
			lblAuthorizeTitle.SetFrameSize(new CGSize(lblAuthorizeTitleFrame.Width, lblBounds.Height));
			// The title is centred horizontally and offset by half the leftover margin: with
			// window height 400, image Bottom 300 and text height 40, marginHeight is 78 and y =
			// 400 - 22 - 40 - 19 = 319.
			lblAuthorizeTitle.SetFrameOrigin(new CGPoint((Window.Frame.Width - lblAuthorizeTitleFrame.Width) / 2, Window.Frame.Height - 22 - lblBounds.Height - (marginHeight - lblBounds.Height) / 2).ToInt());
			imgSDAuthGuid1.Image = ResourcesHelper.GetImage("file_authorize_step1.png");
			imgSDAuthGuid2.Image = ResourcesHelper.GetImage("file_authorize_step2.png");

			btnNextSDAuth.ToObject<tbButton> ().SetStyle (true, "4,4,4,4", ThemeColor.Black, ThemeColor.Gray, true, NSImageExtension.LocalImage("Button_Normal_White.png"), NSImageExtension.LocalImage("Button_Normal_Gray.png"), NSImageExtension.LocalImage("Button_Alternate_Gray.png"));
			btnDoneSDAuth.ToObject<tbButton> ().SetStyle (true, "4,4,4,4", ThemeColor.White, ThemeColor.Gray, true, NSImageExtension.LocalImage("Button_Normal_Business.png"), NSImageExtension.LocalImage("Button_Normal_Gray.png"), NSImageExtension.LocalImage("Button_Alternate_Business.png"));

			btnNextSDAuth.Activated += btnNextSDAuth_Activated;
			btnDoneSDAuth.Activated += btnDoneSDAuth_Activated;
		}
		#endregion

		#region Event Handlers +btnNextSDAuth_Activated() +btnDoneSDAuth_Activated()
		/// <summary>
		/// "Next time" closes without checking the device.
		/// </summary>
		private void btnNextSDAuth_Activated (object sender, EventArgs e)
		{
			closeWindow(_refreshNode);
		}

		private void btnDoneSDAuth_Activated (object sender, EventArgs e)
		{
			// Clears any earlier failure text and disables both buttons so no second request or
			// close can start while this one runs.
			lblSDAuthFail.StringValue = "";
			progIndicatorAuth.Hidden = false;
			progIndicatorAuth.StartAnimation(null);
			btnNextSDAuth.Enabled = false;
			btnDoneSDAuth.Enabled = false;

			// Starts as ExecuteResult.Empty; the worker delegate replaces it, and the completion
			// lambda reads the same captured variable.
			ExecuteResult response = ExecuteResult.Empty;
			var thread = new System.Threading.ThreadStart(() =>
			{
				response = _fileAdapter.GetDeviceSummaries();
			});
			ThreadManager.ShareInstance.Start("GetDeviceSummaries", thread, () =>
			{
				this.afterGetDeviceSummaries(response);
			});

		}
		#endregion

		/// <summary>
		/// The display flag is set on every close, from either button, before the optional refresh
		/// and the window close.
		/// </summary>
		private void closeWindow(bool refresh)
		{
			_fileAdapter.HasDisplay5xEx_SDCardAuthorize = true;
			if (refresh) {
				_fileAdapter.OnCallback(new AirFileOperateArgs(){ Operate = AirFileOperateEnum.RefreshNode, DestFile = _fileAdapter.Ex_SDCard_Path, CallFrom = AirFileOperateEnum.Refresh });
			}
			Close();
		}

		private void afterGetDeviceSummaries(ExecuteResult result)
		{
			// Re-enters itself on the main thread when the completion arrives elsewhere, since
			// everything below touches AppKit controls.
			if (!NSThread.IsMain) {
				InvokeOnMainThread(() => afterGetDeviceSummaries(result));
				return;
			}
			Log.Debug("afterGetDeviceSummaries->{0}", result.ToString());
			progIndicatorAuth.Hidden = true;
			progIndicatorAuth.StopAnimation(null);
			btnNextSDAuth.Enabled = true;
			btnDoneSDAuth.Enabled = true;

			// Code 1 is treated as a successful reply whose ToString() text is JSON.
			if (result.Code == 1)
			{
				var responseString = result.ToString();

				if (_refreshNode) {
					_fileAdapter.OnCallback(new AirFileOperateArgs(){ Operate = AirFileOperateEnum.RefreshMenu, Message = responseString });
				}

				var json = JsonParser.ParseString(responseString);
				if (json != null) {
					// An "ex_sd" of "no" means no external card and stores an empty path; the URI
					// is read only when a path exists, and is otherwise cleared.
					_fileAdapter.Ex_SDCard_Path = (json.GetString("ex_sd") == "no")? "" : json.GetString("ex_sd");
					_fileAdapter.Ex_SDCard_Uri = _fileAdapter.Ex_SDCard_Path.IsNotEmpty() ? json.GetString("ex_sd_uri") : "";
				}

				// A card path with no URI means authorization was not granted, so the error is
				// shown and the window stays open for another "Done". If the JSON did not parse,
				// the adapter's earlier path and URI decide this branch.
				if (_fileAdapter.Ex_SDCard_Path.IsNotEmpty() && _fileAdapter.Ex_SDCard_Uri.IsEmpty()) {
					lblSDAuthFail.StringValue = "File_Authorize_Error".LocalString();
				}
				else {
					closeWindow(_refreshNode);
				}
			}
			else if (result.Code == -4 || result.Code == -2){
				// Codes -4 and -2 get the connection-failure text; every other code gets the
				// generic authorization error.
				lblSDAuthFail.StringValue = "Common_Connection_Fail".LocalString();
			}
			else
			{
				lblSDAuthFail.StringValue = "File_Authorize_Error".LocalString();
			}
		}

		#region Outlets
		[Outlet]
		private NSButton btnDoneSDAuth { get; set; }

		[Outlet]
		private NSButton btnNextSDAuth { get; set; }

		[Outlet]
		private NSImageView imgSDAuthGuid1 { get; set; }

		[Outlet]
		private NSImageView imgSDAuthGuid2 { get; set; }

		[Outlet]
		private NSImageView imgSDAuthGuid3 { get; set; }

		[Outlet]
		private NSTextField lblAuthorizeTitle { get; set; }

		[Outlet]
		private NSTextField lblSDAuthFail { get; set; }

		[Outlet]
		private NSTextField lblSDAuthGuid1 { get; set; }

		[Outlet]
		private NSTextField lblSDAuthGuid2 { get; set; }

		[Outlet]
		private NSTextField lblSDAuthGuid3 { get; set; }

		[Outlet]
		private NSProgressIndicator progIndicatorAuth { get; set; }

		private void ReleaseDesignerOutlets()
		{
			if (btnDoneSDAuth != null) {
				btnDoneSDAuth.Dispose();
				btnDoneSDAuth = null;
			}
			if (btnNextSDAuth != null) {
				btnNextSDAuth.Dispose();
				btnNextSDAuth = null;
			}
			if (imgSDAuthGuid1 != null) {
				imgSDAuthGuid1.Dispose();
				imgSDAuthGuid1 = null;
			}
			if (imgSDAuthGuid2 != null) {
				imgSDAuthGuid2.Dispose();
				imgSDAuthGuid2 = null;
			}
			if (imgSDAuthGuid3 != null) {
				imgSDAuthGuid3.Dispose();
				imgSDAuthGuid3 = null;
			}
			if (lblAuthorizeTitle != null) {
				lblAuthorizeTitle.Dispose();
				lblAuthorizeTitle = null;
			}
			if (lblSDAuthFail != null) {
				lblSDAuthFail.Dispose();
				lblSDAuthFail = null;
			}
			if (lblSDAuthGuid1 != null) {
				lblSDAuthGuid1.Dispose();
				lblSDAuthGuid1 = null;
			}
			if (lblSDAuthGuid2 != null) {
				lblSDAuthGuid2.Dispose();
				lblSDAuthGuid2 = null;
			}
			if (lblSDAuthGuid3 != null) {
				lblSDAuthGuid3.Dispose();
				lblSDAuthGuid3 = null;
			}
			if (progIndicatorAuth != null) {
				progIndicatorAuth.Dispose();
				progIndicatorAuth = null;
			}
		}
		#endregion
	}
}
