/*
 * Runs a sheet window loaded from the "SDAuthorize" nib that shows three illustrated steps, a
 * prompt line and two buttons. AwakeFromNib sets up the window chrome, then control styles,
 * localized titles and button handlers, and lays out the page last. Pressing OK disables both
 * buttons, shows a spinner and asks the file adapter for the files of _nodeUri through
 * ThreadManager. The result goes to afterAuthorize, which moves itself onto the main thread. Code
 * 1 closes the sheet and, if _refreshNode is set, first raises a RefreshNode callback. Any other
 * code keeps the sheet open with an error text, and Cancel closes it without a refresh.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using SeldeVia;
using System.Linq;

namespace GarroVik
{
	[Register ("SDAuthorizeController")]
	public class SDAuthorizeController : NSWindowController
	{
		/// <summary>
		/// Used only on a successful authorize, where it decides whether closeWindow raises the
		/// refresh callback; Cancel always passes false.
		/// </summary>
		private bool _refreshNode;
		/// <summary>
		/// Used as the node Name sent to GetFiles and as the DestFile of the refresh callback; it
		/// stays empty when a nib constructor creates the controller.
		/// </summary>
		string _nodeUri = "";
		/// <summary>
		/// Set only by the three-argument constructor.
		/// </summary>
		AirFileAdapter _fileAdapter;

		#region Constructors
		// Called when created from unmanaged code
		public SDAuthorizeController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SDAuthorizeController (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Loads the nib named "SDAuthorize", so AwakeFromNib runs against its outlets.
		/// </summary>
		public SDAuthorizeController (AirFileAdapter fileAdapter, string nodeUri, bool refreshNode) : base ("SDAuthorize")
		{
			_nodeUri = nodeUri;
			_fileAdapter = fileAdapter;
			_refreshNode = refreshNode;
		}


		#endregion
		public override void AwakeFromNib (){
			base.AwakeFromNib ();

			// Autoreleased native objects made during setup are released when this block ends.
			using (new NSAutoreleasePool())
			{
				initWindows();
				initControls ();
				initControlTitles ();
				initControlActions ();
				// Must run after initControlTitles, because it measures the label text and sizes
				// the buttons to fit their titles.
				resizePage ();
			}
		}

		/// <summary>
		/// Casts the base window, so the nib's window must be an SDAuthorize or this getter throws
		/// InvalidCastException.
		/// </summary>
		public new SDAuthorize Window {
			get { return (SDAuthorize)base.Window; }
		}
			
		void initControlTitles(){
			lblTitle.StringValue = "sd_card_access_instructions".LocalString ();
			lblStep1.StringValue = "File.Label.ExtSDAuthStep1Business".LocalString ();
			lblStep2.StringValue = "select_data_directory".LocalString ();
			lblStep3.StringValue = "click_authorize_button".LocalString ();
			btnOk.Title = "File_Authorize_Done".LocalString ();
			btnCancel.Title = "File_Authorize_NextTime".LocalString ();
		}

		/// <summary>
		/// Builds the content height from the top down: 38 margin + title + 37 + 183 image + 26 +
		/// tallest step label + 73, with a floor of 426. For example, title 20 and labels 30 give
		/// 407, which is raised to 426; title 40 and labels 60 give 457, which is kept.
		/// </summary>
		void resizePage(){
			lblTitle.Font = ThemeFont.SystemFontOfSize (14f);
			lblStep1.Font = ThemeFont.SystemFontOfSize (12f);
			lblStep2.Font = ThemeFont.SystemFontOfSize (12f);
			lblStep3.Font = ThemeFont.SystemFontOfSize (12f);
			lblPrompt.Font = ThemeFont.SystemFontOfSize (12f);
			lblTitle.TextColor = ThemeColor.BlackTextColor;
			lblStep1.TextColor = ThemeColor.BlackTextColor;
			lblStep2.TextColor = ThemeColor.BlackTextColor;
			lblStep3.TextColor = ThemeColor.BlackTextColor;
			// The measuring widths, 670 for the title and 210 for each step, match the frame
			// widths assigned below, so the heights fit those frames.
			nfloat lblTitleHeight = lblTitle.TextBounds (670, 1000).Height;
			nfloat lbl1Height = lblStep1.TextBounds (210,300).Height;
			nfloat lbl2Height = lblStep2.TextBounds (210,300).Height;
			nfloat lbl3Height = lblStep3.TextBounds (210,300).Height;
			// All three step labels get the tallest height, so they line up in one row no matter
			// which text wraps most.
			nfloat maxLblWindHeight = new []{ lbl1Height, lbl2Height, lbl3Height }.Max ();
			var maxContentHeight = 38 + lblTitleHeight + 37 + 183 + 26 + maxLblWindHeight + 73 ;
			float minHeight = 426;
			if((nfloat)minHeight>maxContentHeight){
				maxContentHeight = (nfloat)minHeight;
			}

			nfloat width = 754;
			// The width is fixed at 754; only the height follows the text.
			Window.SetContentSize (new CGSize(width,maxContentHeight));

			// AppKit y grows upward, so subtracting from the content height puts the title 38
			// points below the top edge.
			lblTitle.Frame = new CGRect (42, maxContentHeight - (38 + lblTitleHeight), 670, lblTitleHeight);
			// Each image is 210 by 183, and its bottom sits 37 + 183 below the title's bottom. The
			// first image keeps its nib X, and each later one starts 22 right of the previous one.
			imgStep1.Frame = new CGRect (imgStep1.Frame.X,lblTitle.Frame.Y - 37 - 183, 210, 183).ToInt ();
			imgStep2.Frame = new CGRect (imgStep1.Frame.Right + 22, lblTitle.Frame.Y - 37-183, 210, 183).ToInt ();
			imgStep3.Frame = new CGRect (imgStep2.Frame.Right + 22, lblTitle.Frame.Y - 37-183, 210, 183).ToInt ();

			// Each label's top sits 22 below the image row, and the labels reuse the same 210-wide
			// columns with 22-point gaps.
			lblStep1.Frame = new CGRect (lblStep1.Frame.X, imgStep1.Frame.Y - 22 - maxLblWindHeight,210,maxLblWindHeight).ToInt ();
			lblStep2.Frame = new CGRect (lblStep1.Frame.Right + 22, imgStep1.Frame.Y - 22 - maxLblWindHeight,210,maxLblWindHeight).ToInt ();
			lblStep3.Frame = new CGRect (lblStep2.Frame.Right + 22, imgStep1.Frame.Y - 22 - maxLblWindHeight,210,maxLblWindHeight).ToInt ();


			btnOk.SizeToFit ();
			btnCancel.SizeToFit ();
			// Both buttons share the wider fitted width plus 26. For example, OK at 80 and Cancel
			// at 96 give each button a width of 122.
			nfloat btnWidth = (btnOk.Frame.Width > btnCancel.Frame.Width ? btnOk.Frame.Width:btnCancel.Frame.Width)+26;

			// Cancel's right edge is 32 from the window's right edge, and OK sits 10 to its left.
			// With width 122, Cancel starts at x 600 and OK at x 468, both at y 22 and 26 high.
			btnCancel.Frame= new CGRect(width-btnWidth-32, 22, btnWidth, 26).ToInt ();
			btnOk.Frame= new CGRect(btnCancel.Frame.Left - btnWidth-10, 22, btnWidth, 26).ToInt ();

			// The prompt runs from x 42 to 20 points left of OK and is centered vertically on the
			// button row. The 16-point spinner starts at x 730, right of Cancel.
			lblPrompt.Frame = new CGRect (42, btnOk.Frame.Y + (btnOk.Frame.Height - lblPrompt.Frame.Height)/2, btnOk.Frame.Left - 62, lblPrompt.Frame.Height).ToInt ();
			prgDone.Frame = new CGRect (width - 24, btnOk.Frame.Y + (btnOk.Frame.Height - prgDone.Frame.Height) / 2, 16, 16).ToInt ();
		}

		void initControlActions()
		{
			btnOk.Activated += btnOk_Activated;

			btnCancel.Activated += btnCancel_Activated;
		}

		void btnCancel_Activated (object sender, EventArgs e)
		{
			closeWindow (false);
		}

		void btnOk_Activated (object sender, EventArgs e)
		{
			// Disabling both buttons stops a second request or a close while GetFiles is running.
			lblPrompt.StringValue = "";
			prgDone.Hidden = false;
			prgDone.StartAnimation (null);
			btnOk.Enabled = false;
			btnCancel.Enabled = false;
			// Both lambdas capture this variable: the first assigns the GetFiles result and the
			// second passes it on. It starts as ExecuteResult.Empty.
			ExecuteResult result = ExecuteResult.Empty;
			ThreadManager.Shares.Start ("GetDeviceSummaries", () => {
				result = _fileAdapter.GetFiles(new AirFileNode{ Name = _nodeUri});
			}, () => {
				afterAuthorize(result);
			});
		}

		/// <summary>
		/// Stops the spinner, optionally raises a RefreshNode callback for _nodeUri with CallFrom
		/// set to Refresh, ends the sheet through AppDelegate, and closes the window.
		/// </summary>
		void closeWindow(bool refresh){
			prgDone.StopAnimation (null);
			if (refresh) {
				_fileAdapter.OnCallback (new AirFileOperateArgs{ Operate = AirFileOperateEnum.RefreshNode, DestFile = _nodeUri,CallFrom=AirFileOperateEnum.Refresh });
			}
			AppDelegate.Shares.EndSheet (Window);
			Close();
		}

		void afterAuthorize(ExecuteResult result)
		{
			// The result can arrive on any thread, and the UI must only be touched on the main
			// thread, so the method re-posts itself there and returns.
			if (!NSThread.IsMain) {
				InvokeOnMainThread (() => {
					afterAuthorize (result);
				});
				return;
			}
			Log.Debug ("afterGetDeviceSummaries->{0}",result.ToString());
			prgDone.Hidden = true;
			prgDone.StopAnimation (null);
			// Both buttons are re-enabled for every result, so after a failure the user can retry
			// or cancel.
			btnOk.Enabled = true;
			btnCancel.Enabled = true;
			// Only code 1 closes the sheet. Codes -1004 and -1002 show the connection-failure
			// text, any other code shows the generic authorize error, and the sheet stays open.
			if (result.Code==1) {
				closeWindow (_refreshNode);
			} else  if (result.Code == -1004 || result.Code == -1002) {
				lblPrompt.StringValue = "Common_Connection_Fail".LocalString ();
			} else {
				lblPrompt.StringValue = "File_Authorize_Error".LocalString ();
			}
		}


		/// <summary>
		/// Starts the prompt empty and red so it only shows text after a failed attempt. Both
		/// buttons are styled through tbButton, and the three step images are loaded.
		/// </summary>
		void initControls()
		{
			lblPrompt.StringValue="";
			btnOk.ToObject<tbButton>().SetStyle (
				true, "4,4,4,4", ThemeColor.White, ThemeColor .LightGray, true, 
				"Button_Normal_Blue.png".LocalImage (), "Button_Normal_Gray.png".LocalImage (),
				"Button_Alternate_Business.png".LocalImage ()
			);
			btnCancel.ToObject<tbButton>().SetStyle (
				true, "4,4,4,4", ThemeColor.BlackTextColor, ThemeColor .LightGray, true, 
				"Button_Normal_White.png".LocalImage (), "Button_Normal_Gray.png".LocalImage (),
				"Button_Alternate_Gray.png".LocalImage ()
			);
			lblTitle.TextColor = ThemeColor.BlackTextColor;
			lblPrompt.TextColor = ThemeColor.Red;
			imgStep1.Image = "file_int_sd_authorize_step1.png".LocalImage ();
			imgStep2.Image = "file_int_sd_authorize_step2.png".LocalImage ();
			imgStep3.Image = "file_int_sd_authorize_step3.png".LocalImage ();
		}

		/// <summary>
		/// Any exception here is only logged as a warning, and AwakeFromNib goes on with the
		/// remaining setup steps.
		/// </summary>
		void initWindows(){
			try{
				var sdauthorize = Window;
				sdauthorize.AcceptsMouseMovedEvents = true;
				sdauthorize.Level = NSWindowLevel.Normal;
				sdauthorize.HasShadow = true;
				sdauthorize.IsOpaque = false;
				sdauthorize.MovableByWindowBackground = true;
				sdauthorize.Title = "";
				sdauthorize.Identifier = "phoneVerify";
				sdauthorize.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;

				// The system title bar and its minimize and zoom buttons are hidden; the custom
				// title view below draws the title instead.
				sdauthorize.HideTitleBar ();
				sdauthorize.UseAquaAppearnce ();
				sdauthorize.StandWindowButtonHide (NSWindowButton.MiniaturizeButton,null);
				sdauthorize.StandWindowButtonHide (NSWindowButton.ZoomButton,null);
				sdauthorize.StandWindowButtonHide (NSWindowButton.CloseButton, btnClose_Activated);
				ShouldCascadeWindows = false;
				Window.BackgroundColor = ThemeColor.White;
				// The custom title bar is 30 high, and the title width is capped at the window
				// width minus 100.
				var view = new TBTitleView (Window.Frame.Size, 30, StandWindowButtonEnum.None) {
					DrawLeftBar=false,
					DrawLogoImage=false,
					DrawTitleBar=true,
					TitleBackgroundImage="top-business.png",
					BackgroundColor=ThemeColor.White,
					Title = "sd_card_access_title".LocalString(),
					TitleFont = ThemeFont.SystemFontOfSize(13),
					TitleColor = ThemeColor.White,
					CornerRadius=4.0f,
					TitleMaxWidth = Window.Frame.Size.Width-100,
				};
				view.ButtonRect = view.NormalButtonRect;
				sdauthorize.ToObject<tbNSWindow>().SetTitleView (view, true, null, true);
				// viewMain is added to the content view only after the title view is installed.
				Window.ContentView.AddSubview (viewMain);
			}catch(Exception ex){
				Log.Warning (ex, "initWindow");
			}
		}

		void btnClose_Activated (object sender, EventArgs e)
		{
		}

		[Outlet]
		NSButton btnCancel { get; set; }

		[Outlet]
		NSButton btnOk { get; set; }

		[Outlet]
		NSImageView imgStep1 { get; set; }

		[Outlet]
		NSImageView imgStep2 { get; set; }

		[Outlet]
		NSImageView imgStep3 { get; set; }

		[Outlet]
		NSTextField lblPrompt { get; set; }

		[Outlet]
		NSTextField lblStep1 { get; set; }

		[Outlet]
		NSTextField lblStep2 { get; set; }

		[Outlet]
		NSTextField lblStep3 { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		NSProgressIndicator prgDone { get; set; }

		[Outlet]
		NSView viewMain { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and nulls its property, so calling it again does
		/// nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (prgDone != null) {
				prgDone.Dispose ();
				prgDone = null;
			}

			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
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

			if (lblPrompt != null) {
				lblPrompt.Dispose ();
				lblPrompt = null;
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

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (viewMain != null) {
				viewMain.Dispose ();
				viewMain = null;
			}
		}
	}
}
