/*
 * Controls a sheet window loaded from the TBSheetWindow nib that shows one of two views chosen by
 * a mode: a remote-transfer consent prompt (Offline) or an add-friend form. After the nib loads,
 * AwakeFromNib sets texts, images and button handlers, and then sizes the window around the chosen
 * view. Every button reports back through the ClickActivated callback with a TBSheetWindowResult
 * code. The add-friend confirm first validates the address, then runs the request on a worker
 * thread and returns to the main thread to update the form.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using System.Threading;

using Serilog;

namespace GarroVik
{
	public partial class TBSheetWindowController : NSWindowController
	{
		#region Constructors

		// Called when created from unmanaged code
		public TBSheetWindowController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file.
		[Export ("initWithCoder:")]
		public TBSheetWindowController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public TBSheetWindowController () : base ("TBSheetWindow")
		{
			Initialize ();
		}

		/// <summary>
		/// Mode picks the view in initControls; action receives the clicked button, a
		/// TBSheetWindowResult value and an optional payload such as the added friend.
		/// </summary>
		public TBSheetWindowController (int mode, Action<NSButton, int, object> action) : this()
		{
			this.ClickActivated = action;
			_mode = mode;
		}

		// Shared initialization code
		void Initialize ()
		{
		}
		#endregion

		//strongly typed window accessor
		public new TBSheetWindow Window {
			get {
				return (TBSheetWindow)base.Window;
			}
		}

        public Action<NSButton, int, Object> ClickActivated;

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// Outlets of both views are set up whatever the mode; initControls then attaches only
			// the chosen view to the window.
			initControlTitles ();
			initControlsImage ();
			initControlsAction ();
			initControls();
		}


		#region Controls

		private void initControlTitles ()
		{
			try{
				chk_Remember.State = NSCellStateValue.Off;
				chk_Remember.Title = ResourcesHelper.GetString("Note_RememberChoice_Button");
				chk_Remember.SizeToFit();

				btn_Confirm.Title = ResourcesHelper.GetString("Note_Yes_Button");
				btn_Cancel.Title = ResourcesHelper.GetString("Note_No_Button");

				lblTitle.StringValue = ResourcesHelper.GetString("Note_RemoteTransfer");
				string strText = ResourcesHelper.GetString("Note_RemoteTransfer_Agree");
				// The displayed text drops the link markers in either letter case, while strText
				// keeps them so the link span can still be located.
				string str = strText.Replace("<Link>", "").Replace("</Link>", "").Replace("<link>", "").Replace("</link>", "");

				txtContent.Value = str;
				txtContent.Font = ThemeFont.SystemFontRegular;

				int iStart = 0;
				int iEnd = -1;
				int iIndex = 0;
				string strLink = "";
				NSRange range = new NSRange (0, 0);
				NSUrl url = null;

				// Only the first tag pair is handled and the search ignores case; e.g. "Read
				// <link>policy</link>." yields strLink "policy", found at index 5 of "Read
				// policy." and linked over 6 characters.
				iStart = strText.IndexOf("<Link>",iStart,StringComparison.OrdinalIgnoreCase);
				if(iStart >= 0)
					iEnd = strText.IndexOf("</Link>",iStart,StringComparison.OrdinalIgnoreCase);
				if(iStart >=0 && iEnd >=0)
				{
					iStart = iStart + "<Link>".Length;
					strLink = strText.Substring(iStart, iEnd - iStart);
					if(!string.IsNullOrEmpty(strLink))
					{
                        // The privacy URL template takes the filtered language name, then gets
                        // basic client info appended before it becomes the link target.
                        string urlHref = string.Format( AirSetting.UrlPrivacyPolicy, AirConfig.ShareInstance.FilterLanguageName );
						// The range is searched in the stripped text because removing the tags
						// shifts every later offset; the first occurrence of the link text is
						// used.
						iIndex = str.IndexOf(strLink);
						range = new NSRange(iIndex, strLink.Length);
						urlHref = WebHelper.ShareInstance.AppendBasicInfoToUrl(urlHref,true,true);
						url = new NSUrl(urlHref);
						txtContent.TextStorage.AddAttribute(NSStringAttributeKey.Link, url, range);
					}
				}

				lbl_AddFriend_Fail.StringValue = string.Empty;
				lbl_AddFriend_Account.StringValue = ResourcesHelper.GetString("Transfer_Friend_Add_Title");
				btn_AddFriend_Cancel.Title = ResourcesHelper.GetString("Common_Cancel");
				btn_AddFriend_Confirm.Title = ResourcesHelper.GetString("Common_OK");
				lbl_AddFriend_Account.SizeToFit ();
			}
			catch(Exception ex){
				Log.Warning (ex, "initControlTitles");
			}
		}

		private void initControlsImage ()
		{
		    img_AddFriend_Icon.Image = ResourcesHelper.GetImage ("add_friend.png");
		}

		private void initControlsAction ()
		{
			try{
				btn_Cancel.Activated += (object sender, EventArgs e) => {
					OnClickActivated(chk_Remember,(int)TBSheetWindowResult.Cancel,null);
				};
				btn_Confirm.Activated += (object sender, EventArgs e) => {
					OnClickActivated(chk_Remember,(int)TBSheetWindowResult.OK,null);
				};

				btn_AddFriend_Cancel.Activated += (object sender, EventArgs e) => {
					OnClickActivated(btn_AddFriend_Cancel,(int)TBSheetWindowResult.Cancel,null);
				};

				btn_AddFriend_Confirm.Activated += (object sender, EventArgs e) => {
					// Input is trimmed, and an empty field makes the click do nothing.
					string strMail = txt_AddFriend_Account.StringValue.Trim();
					if(!string.IsNullOrEmpty(strMail))
					{
						if (string.IsNullOrEmpty(strMail) || !tbCommon.MailIsValid (strMail)) {
							lbl_AddFriend_Fail.StringValue = ResourcesHelper.GetString ("Main_InvalidEmail");
							return;
						}
						// An address matching the signed-in account shows an error instead of
						// sending a request.
						if (strMail.Compare( AirSocket.ShareInstance.User?.Account )) 
						{
							lbl_AddFriend_Fail.StringValue = ResourcesHelper.GetString ("Transfer_Friend_AddSelf");
							return;
						}

						lbl_AddFriend_Fail.StringValue = string.Empty;
						// Inputs are disabled and the spinner is shown while the request runs, so
						// the form cannot be submitted twice.
						txt_AddFriend_Account.Enabled = false;
						btn_AddFriend_Cancel.Enabled = false;
						btn_AddFriend_Confirm.Enabled = false;
						progress.Hidden = false;
						progress.StartAnimation(this);
						ThreadStart threadStart = new ThreadStart(()=>{
							try{
								var friend = AirSocket.ShareInstance.AddFriend(string.Empty, strMail);
								if(friend != null){
									// UI changes are posted to the main thread because this code
									// runs on the worker thread.
									BeginInvokeOnMainThread(()=>{
										txt_AddFriend_Account.Enabled = true;
										btn_AddFriend_Cancel.Enabled = true;
										btn_AddFriend_Confirm.Enabled = true;
										progress.Hidden = true;
										progress.StopAnimation(this);
										// Only a valid friend ends the flow through the callback
										// with OK; otherwise the form is re-enabled with an
										// "exists" or a generic failure message.
										if(friend.IsValid){
											OnClickActivated(btn_AddFriend_Confirm,(int)TBSheetWindowResult.OK,friend);
										}
										else
										{
											if (friend.ErrorCode == AirFriendErrCode.Exists) {
												lbl_AddFriend_Fail.StringValue = ResourcesHelper.GetString ("Transfer_Friend_Exists");
											} else {
												lbl_AddFriend_Fail.StringValue = ResourcesHelper.GetString ("Transfer_Friend_Add_Fail");
											}
										}
									});
								}
							}catch(Exception ex){
								Log.Warning(ex,"TBSheetWindowController.initControlsAction.btn_AddFriend_Confirm");
							}
						});
						ThreadManager.ShareInstance.Start("TBSheet.initControllerAction",threadStart);
					}
				};
			}catch(Exception ex){
				Log.Warning (ex, "TBSheetWindowController.initControlsAction");
			}
		}

		private void initControls()
		{
			CGRect rect = CGRect.Empty;
			switch (_mode)
			{
			case (int)TBSheetWindowMode.Offline:
				rect = viewOffline.Frame;
				// The window is the view's frame plus 22 points of height, e.g. a 300-high view
				// gives a 322-high window.
				rect.Height += 22;
				Window.SetFrame (rect, true);
				Window.ContentView.AddSubview (viewOffline);
				// Makes the Return key trigger this view's confirm button.
				Window.DefaultButtonCell = btn_Confirm.Cell;
				break;
			case (int)TBSheetWindowMode.AddFriend:
				rect = viewAddFriend.Frame;
				rect.Height += 22;
				Window.SetFrame (rect, true);
				Window.ContentView.AddSubview (viewAddFriend);
				Window.DefaultButtonCell = btn_AddFriend_Confirm.Cell;
				progress.Hidden = true;
				break;
			}
		}

		private int _mode;

		private void OnClickActivated(NSButton btn,int code, object obj)
		{
			// Does nothing when no callback was supplied.
			if (ClickActivated != null)
				ClickActivated(btn,code, obj);
		}

		#endregion
	}

	/// <summary>
	/// Result codes passed as int through ClickActivated.
	/// </summary>
	public enum TBSheetWindowResult
	{
		Cancel = 0,
		OK = 1
	}

	public enum TBSheetWindowMode
	{
		Offline = 0,
		AddFriend =1
	}
}
