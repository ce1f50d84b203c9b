/*
 * Drives the software-update prompt window. It shows the new-version text and a change log fetched
 * in the background. On the user's choice it does one of three things: opens a navigation URL;
 * downloads the package with progress, checks its hash, and offers to open it and quit; or records
 * a later/ignore choice. AwakeFromNib runs setup in a fixed order (window chrome, localized titles
 * and button layout, handlers, then visibility and the change-log fetch). _updateArgs must be set
 * before the window loads, because both setup steps read it. _taskInfo is built during setup and
 * then shared by the download, the close handler and the open-file handler.
 */
using System;
using AppKit;
using Newtonsoft.Json.Linq;
using Foundation;
using System.Text;
using CoreGraphics;
using System.IO;
using System.ComponentModel;

namespace GarroVik
{
	[Register ("UpdateSoftController")]
	public class UpdateSoftController : NSWindowController, ICWindow
	{
		#region 控件设计器部分（禁止修改，否则无法编译）

		/// <summary>
		/// Each outlet is disposed and then set to null, so a second call skips everything already
		/// released.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (btnCancel != null) { 
				btnCancel.Dispose (); 
				btnCancel = null; 
			} 
			if (btnIgnore != null) { 
				btnIgnore.Dispose (); 
				btnIgnore = null; 
			} 
			if (btnOK != null) { 
				btnOK.Dispose (); 
				btnOK = null; 
			} 
			if (btnUpdate != null) { 
				btnUpdate.Dispose (); 
				btnUpdate = null; 
			} 
			if (imgProgress != null) { 
				imgProgress.Dispose (); 
				imgProgress = null; 
			} 
			if (lblForce != null) { 
				lblForce.Dispose (); 
				lblForce = null; 
			} 
			if (lblTitle != null) { 
				lblTitle.Dispose (); 
				lblTitle = null; 
			} 
			if (lblUpdate != null) { 
				lblUpdate.Dispose (); 
				lblUpdate = null; 
			} 
			if (lblUpdateProcess != null) { 
				lblUpdateProcess.Dispose (); 
				lblUpdateProcess = null; 
			} 
			if (txtLog != null) { 
				txtLog.Dispose (); 
				txtLog = null; 
			}

			if (viewBottom != null) { 
				viewBottom.Dispose (); 
				viewBottom = null; 
			} 
			if (viewUpdateLog != null) { 
				viewUpdateLog.Dispose (); 
				viewUpdateLog = null; 
			}
		}

        [Outlet]
        NSButton btnCancel { get; set; }

        [Outlet]
        NSButton btnIgnore { get; set; }

        [Outlet]
        NSButton btnOK { get; set; }

        [Outlet]
        NSButton btnUpdate { get; set; }

        /// <summary>
        /// Custom progress view that stays hidden until a download starts, then mirrors the task's
        /// ProgressValue.
        /// </summary>
        [Outlet]
        tbProgressbarImageView imgProgress { get; set; }

        [Outlet]
        NSTextField lblForce { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSTextField lblUpdate { get; set; }

        [Outlet]
        NSTextField lblUpdateProcess { get; set; }

        [Outlet]
        NSTextView txtLog { get; set; }

        [Outlet]
        NSView viewBottom { get; set; }

        [Outlet]
        NSView viewUpdateLog { get; set; }

		#endregion
		#region Constructors

		// Called when created from unmanaged code
		public UpdateSoftController (IntPtr handle) : base (handle)
		{
            Initialize ();
        }
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public UpdateSoftController (NSCoder coder) : base (coder)
		{
            Initialize ();
        }
		
		// Call to load from the XIB/NIB file
		public UpdateSoftController () : base ("UpdateSoft")
		{
            Initialize ();
        }

		/// <summary>
		/// The constructor that supplies _updateArgs, which every later setup step dereferences; it
		/// also reports that the prompt was shown.
		/// </summary>
		public UpdateSoftController (AirSoftUpdateArgs args) : this ()
		{
			this._updateArgs = args;
			AirDataCollector.ShareInstance.SendUpdateStat (-1020004, AirSocket.ShareInstance.User, "ShowUpdate");
		}

		
		void Initialize ()
		{
		}
		#endregion

		#region 变量及属性

		private AirSoftUpdateArgs _updateArgs;

		/// <summary>
		/// Non-null only after btnOK_Activated starts a download; windowWillCloseEvent cancels it
		/// and clears it.
		/// </summary>
		private NSUrlConnection _connection;
		/// <summary>
		/// Built in initControls from FileUrl and the update folder; the download writes to
		/// FilePath, and btnUpdate opens that same path.
		/// </summary>
		private TaskInfo _taskInfo;

		//strongly typed window accessor
		public new UpdateSoft Window {
			// Casts the nib's window, so it throws InvalidCastException if the loaded window is
			// not an UpdateSoft.
			get { return (UpdateSoft)base.Window; }
		}

		#endregion

		/// <summary>
		/// The ICWindow members below are empty or return fixed values; the window's behaviour
		/// comes from its own buttons and AwakeFromNib.
		/// </summary>
		public void SendAction (string actionName, params object[] args)
		{
		}

		public void Load (ICWindowEventArgs e)
		{
		}

		public void Active (ICWindowEventArgs e)
		{
		}

		public void Deactivate (ICWindowEventArgs e)
		{
		}

		public AirDevice CurrentDevice { get; set; }

		public NSView View {
			get { return Window.ContentView; }
		}

		public string Url { get; set; }

		public string Identify {
			get { return ""; }
		}

		public bool ShowPushFailedView {
			get { return false; }
		}

		public void Resize (ICWindowEventArgs e)
		{
		}

		public void WhenClose (ICWindowEventArgs e)
		{
		}

		public void Reload (ICWindowEventArgs e)
		{
		}


		/// <summary>
		/// Renders the text gray with the version inserted black at 13 points where "{0}" appears.
		/// For example, "Version {0} is ready" becomes gray "Version ", black " 2.1", gray " is
		/// ready". Only the first two split parts are used, so any text after a second "{0}" is
		/// dropped. Without a placeholder, the version is placed directly before the text with no
		/// separator.
		/// </summary>
		private void setlblUpdateTitle (String version, string text)
		{
			NSMutableAttributedString attr = new NSMutableAttributedString ();
			attr.BeginEditing ();

			if (text.IndexOf ("{0}", StringComparison.OrdinalIgnoreCase) >= 0) {
				string[] strArr = text.Split (new[] { "{0}" }, StringSplitOptions.None);
				if (strArr.Length > 0) {
					attr.Append (new NSAttributedString (strArr [0], null, ThemeColor.GrayTextColor));
				}

				attr.Append (new NSAttributedString (" " + version.TrimEnd (), ThemeFont.SystemFontOfSize (13), ThemeColor.BlackTextColor));

				if (strArr.Length > 1) {
					attr.Append (new NSAttributedString (strArr [1], null, ThemeColor.GrayTextColor));
				}
			} else {
				attr.Append (new NSAttributedString (version, ThemeFont.SystemFontOfSize (13), ThemeColor.BlackTextColor));
				attr.Append (new NSAttributedString (text, null, ThemeColor.GrayTextColor));
			}

			NSMutableParagraphStyle pStyle =new NSMutableParagraphStyle ();
			pStyle.LineBreakMode = NSLineBreakMode.ByWordWrapping;
			pStyle.Alignment = NSTextAlignment.Left;

			// The paragraph style covers the full range so word wrapping applies across all three
			// runs.
			attr.AddAttribute (NSStringAttributeKey.ParagraphStyle, pStyle, new NSRange (0, attr.Length));

			attr.EndEditing ();

			lblUpdate.AttributedStringValue = attr;

			pStyle.Dispose ();
			attr.Dispose ();
		}


		/// <summary>
		/// Inits the control titles.
		/// </summary>
		/// <param name="e">E.</param>
		public void InitControlTitles (ICWindowEventArgs e)
		{
			// The pool drains the temporary Objective-C objects created while building titles and
			// layout when the block ends.
			using (NSAutoreleasePool pool = new NSAutoreleasePool ()) {
				lblTitle.StringValue = ResourcesHelper.GetBusinessString ("Update_Title2");

				setlblUpdateTitle (_updateArgs.CurrentVersion, ResourcesHelper.GetBusinessString ("Update_Text"));


				//强制更新标题
				lblForce.StringValue = ResourcesHelper.GetBusinessString ("Update_Force_Text");


				//更新标题
				btnOK.Title = ResourcesHelper.GetString ("Update_UpdateNow_Button");
				// Forced updates label this button as close, because in that mode cancelling exits
				// the app.
				btnCancel.Title = ResourcesHelper.GetString (_updateArgs.IsForce ? "Update_Close_Button" : "Update_Later_Button");
				btnIgnore.Title = ResourcesHelper.GetString ("Update_Ignore_Button");
				btnUpdate.Title = "Main_Update_Now".LocalBString ();

				// Works on a mutable copy so the shared default style is left untouched; the fixed
				// 20-point line height gives the log even rows.
				NSMutableParagraphStyle paragraphStyle = NSParagraphStyle.DefaultParagraphStyle.MutableCopy () as NSMutableParagraphStyle;
				nfloat lineSpace = 0;
				paragraphStyle.LineSpacing = lineSpace;
				paragraphStyle.MinimumLineHeight = 20;
				paragraphStyle.MaximumLineHeight = 20;

				txtLog.DefaultParagraphStyle = paragraphStyle;


				//更新按钮的大小兼容不同语言
				nfloat fixedBtnSize = 100;
				btnOK.SizeToFit ();
				if (btnOK.Frame.Width < fixedBtnSize) {
					btnOK.SetFrameSize (new CGSize (fixedBtnSize, btnOK.Frame.Size.Height).ToInt ());
				}

				btnCancel.SizeToFit ();
				if (btnCancel.Frame.Width < fixedBtnSize) {
					btnCancel.SetFrameSize (new CGSize (fixedBtnSize, btnCancel.Frame.Size.Height).ToInt ());
				}

				btnIgnore.SizeToFit ();
				if (btnIgnore.Frame.Width < fixedBtnSize) {
					btnIgnore.SetFrameSize (new CGSize (fixedBtnSize, btnIgnore.Frame.Size.Height).ToInt ());
				}

				btnUpdate.SizeToFit ();
				if (btnUpdate.Frame.Width < fixedBtnSize) {
					btnUpdate.SetFrameSize (new CGSize (fixedBtnSize, btnUpdate.Frame.Size.Height).ToInt ());
				}
					
					

				// Right-aligns OK with the log view's right edge plus 12, then places Cancel and
				// Ignore to its left, each overlapping its neighbour by 4. With the log at left 20
				// and width 400, base_x is 432; a 100-wide OK starts at 332, Cancel at 236 and
				// Ignore at 140.
				nfloat wide = 12;
				nfloat base_x = viewUpdateLog.Frame.Left + viewUpdateLog.Frame.Width + wide;
				btnOK.SetFrameOrigin (new CGPoint (base_x - btnOK.Frame.Width, btnOK.Frame.Y).ToInt ());

				base_x = 4 + btnOK.Frame.Left - btnCancel.Frame.Width;
				btnCancel.SetFrameOrigin (new CGPoint (base_x, btnCancel.Frame.Y).ToInt ());

				base_x = 4 + btnCancel.Frame.Left - btnIgnore.Frame.Width;
				btnIgnore.SetFrameOrigin (new CGPoint (base_x, btnIgnore.Frame.Y).ToInt ());

				// btnUpdate shares OK's right edge because it takes OK's place once the download
				// finishes.
				base_x = viewUpdateLog.Frame.Left + viewUpdateLog.Frame.Width + wide;
				btnUpdate.SetFrameOrigin (new CGPoint (base_x - btnUpdate.Frame.Width, btnUpdate.Frame.Y).ToInt ());

				// Hidden is read as it stands at this call; from AwakeFromNib that is before
				// initControls sets visibility. If the three buttons together are at least as wide
				// as the log view, they are centred in the window and laid end to end as Ignore,
				// Cancel, OK.
				if (!btnOK.Hidden && !btnCancel.Hidden && !btnIgnore.Hidden) {
					nfloat totalWide = btnOK.Frame.Width + btnCancel.Frame.Width + btnIgnore.Frame.Width;
					if (totalWide >= viewUpdateLog.Frame.Width) {
						base_x = (int)((Window.Frame.Width - totalWide) / 2);
						btnIgnore.SetFrameOrigin (new CGPoint (base_x, btnIgnore.Frame.Y).ToInt ());
						base_x = btnIgnore.Frame.Left + btnIgnore.Frame.Width;
						btnCancel.SetFrameOrigin (new CGPoint (base_x, btnCancel.Frame.Y).ToInt ());
						base_x = btnCancel.Frame.Left + btnCancel.Frame.Width;
						btnOK.SetFrameOrigin (new CGPoint (base_x, btnOK.Frame.Y).ToInt ());
					}
				}
			}
		}


		/// <summary>
		/// Window setup comes first so the title view and colours exist before titles and layout;
		/// initControls runs last because it relies on the final button frames.
		/// </summary>
		public override void AwakeFromNib ()
		{
			initWindow ();
			//变量的初始化
			InitControlTitles (ICWindowEventArgs.Empty);
			initControlActions ();
			initControls ();
			base.AwakeFromNib ();
		}

		private void initControlActions ()
		{
			btnOK.Activated += btnOK_Activated;
			btnCancel.Activated += btnCancel_Activated;
			btnIgnore.Activated += btnIgnore_Activated;
			btnUpdate.Activated += btnUpdate_Activated;
		}

		/// <summary>
		/// Hides the standard title-bar buttons and installs a custom 26-point title view with its
		/// own close button. Any exception is logged so the rest of AwakeFromNib still runs.
		/// </summary>
		private void initWindow ()
		{
			try {
				var w = this.Window;
				w.AcceptsMouseMovedEvents = true;
				w.Level = NSWindowLevel.Normal;
				w.HasShadow = true;

				w.IsOpaque = false;
				w.MovableByWindowBackground = true;

				w.Identifier = "UpdateSoft";

				w.Title = "";
				w.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;

				w.StandWindowButtonHide (NSWindowButton.CloseButton);
				w.StandWindowButtonHide (NSWindowButton.MiniaturizeButton);
				w.StandWindowButtonHide (NSWindowButton.ZoomButton);

				// Cascading is off so the window keeps the origin set by resizeWindow.
				ShouldCascadeWindows = false;
				Window.BackgroundColor = ThemeColor.BackgroundColor;

				TBTitleView tbTitleView = new TBTitleView (Window.Frame.Size, 26, StandWindowButtonEnum.Close);
				tbTitleView.DrawLeftBar = false;
				tbTitleView.DrawLogoImage = false;
				tbTitleView.DrawTitleBar = false;
				tbTitleView.BackgroundColor = ThemeColor.BackgroundColor;
				tbTitleView.ButtonRect = tbTitleView.NormalButtonRect;

				w.ToObject<tbNSWindow> ().SetTitleView (tbTitleView);
			} catch (Exception e) {
				Log.Warning (e, "initWindow");
			}
		}

		private void initControls ()
		{
			try {
                Window.DefaultButtonCell = btnOK.Cell;
				ShouldCascadeWindows = false;

				imgProgress.BackGroundColor = ImageHelper.NSColorFromRgb (211, 211, 211, 0.7f);
				imgProgress.CornerValue = 3;

				imgProgress.Hidden = true;
				// Forced mode hides the title, the version text and the change log and shows only
				// the forced-update label. Ignore is hidden when the update is forced or cannot be
				// ignored.
				lblTitle.Hidden = _updateArgs.IsForce;
				lblUpdate.Hidden = _updateArgs.IsForce;
				lblForce.Hidden = !_updateArgs.IsForce;
				viewUpdateLog.Hidden = _updateArgs.IsForce;
				btnIgnore.Hidden = _updateArgs.IsForce || !_updateArgs.CanIgnore;
				lblUpdateProcess.Hidden = true;

				// With the log hidden, the window loses the log's height plus 30. For example, a
				// 300-high window with a 150-high log becomes 120 high.
				if (_updateArgs.IsForce) {
					Window.SetFrame (new CGRect (Window.Frame.X, Window.Frame.Y,
						Window.Frame.Width, Window.Frame.Height - viewUpdateLog.Frame.Height - 30), true);
				}

				// Every close, including Close() from the buttons, passes through
				// windowWillCloseEvent.
				Window.WillClose += windowWillCloseEvent;



				resizeWindow ();

				WhiteView wv = viewUpdateLog.ToObject<WhiteView> ();
				wv.LineColor = ThemeColor.LineColor;
				wv.CornerRadius = 3;
				wv.DrawOuterBorder = true;

				txtLog.Value = ResourcesHelper.GetString ("Update_ChangeLog_Loading");

				// The file name is whatever follows the last '/', query text included. If there is
				// no '/', LastIndexOf returns -1 and the whole URL is used; ".../pkg/app.dmg"
				// gives "app.dmg".
				string filename = _updateArgs.FileUrl.Substring (_updateArgs.FileUrl.LastIndexOf ('/') + 1);
				string fullname = Path.Combine (Path.Combine (new[] {
					Folder.UpdateFolder
				}), filename);

				_taskInfo = new TaskInfo {
					FilePath = fullname, FileName = filename, IsDownload = true, Url = _updateArgs.FileUrl
				};

				// Tries the change-log URL up to three times. It stops at the first non-empty
				// successful result and sleeps 2 seconds after each miss, the third included. The
				// result stays empty if all attempts miss.
				var worker = new BackgroundWorker ();
				worker.DoWork += new DoWorkEventHandler (delegate(Object sender, DoWorkEventArgs e) {
					string value = string.Empty;
					for (int i = 0; i < 3; i++) {
						var er = WebHelper.ShareInstance.GetString (_updateArgs.UpdateLogUrl);

						if (er.NoError) {
							value = er.ToString ();
							if (value.IsNotEmpty ()) {
								break;
							}
						} else {
							Log.Information ("UpdateSoftController.initControls -> Code={0},Message={1}", er.ReturnCode, er.Message);
						}
						NSThread.SleepFor (2);
					}


					e.Result = value;
				});

				// Reading Result rethrows if DoWork threw; the empty catch leaves log empty so the
				// failure text is shown. The UI update is sent to the main thread.
				worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e) {
					string log = "";
					try {
						log = (string)e.Result;
					} catch {
					}

					this.BeginInvokeOnMainThread (() => {
						if (log.IsEmpty ()) {
							txtLog.Value = ResourcesHelper.GetString ("Update_ChangeLog_Fail");
						} else {
							txtLog.Value = log + "\n";
						}

						// Scrolls the log back to its top after the text is replaced.
						txtLog.ScrollPoint (txtLog.Frame.Location);
					});
				};

				worker.RunWorkerAsync ();

			} catch (Exception e) {
				Log.Warning (e, "UpdateController.initControls.txtLog");
			}
		}

		/// <summary>
		/// Centres over the main window when one exists. With a parent at x 100 and width 800, a
		/// 400-wide window lands at x 300.
		/// </summary>
		private void resizeWindow ()
		{
			if (AppDelegate.ShareDelegate.MWController != null) {
				var parent = AppDelegate.ShareDelegate.MWController.MainWindow.Frame;
				Window.SetFrameOrigin (new CGPoint (parent.X + (parent.Width - Window.Frame.Width) / 2,
					parent.Y + (parent.Height - Window.Frame.Height) / 2).ToInt ());
			}
		}

		#region action events

		/// <summary>
		/// Stores "999" as AllowPromptVersion, opens the downloaded package and quits the app.
		/// </summary>
		void btnUpdate_Activated (object sender, EventArgs e)
		{
			AirConfig.ShareInstance.AllowPromptVersion = "999";
			AirConfig.ShareInstance.SaveSetting ();

			NSWorkspace.SharedWorkspace.OpenFile (_taskInfo.FilePath);

			AppDelegate.ShareDelegate.ExitApp ();
		}

		/// <summary>
		/// Both branches reset IgnoreVersion to 0. Forced mode reports and quits. Otherwise the
		/// current time is stored as LastUpdateDateTime and the window closes, which also sends the
		/// close report from windowWillCloseEvent.
		/// </summary>
		void btnCancel_Activated (object sender, EventArgs e)
		{
			try {
				AirConfig.ShareInstance.IgnoreVersion = 0;
				if (_updateArgs.IsForce) {
					AirDataCollector.ShareInstance.SendUpdateStat (-1020008, AirSocket.ShareInstance.User, "UpdateWindowClose");
					AppDelegate.ShareDelegate.ExitApp ();
				} else {
					AirDataCollector.ShareInstance.SendUpdateStat (-1020007, AirSocket.ShareInstance.User, "UpdateRemindMeLater");
					AirConfig.ShareInstance.LastUpdateDateTime = DateTime.Now.ToString ();
					Log.Information ("UpdateSoftController.btnCancel_Acivated -> LastUpdateDateTime: {0}", AirConfig.ShareInstance.LastUpdateDateTime);
					Close ();
				}
			} catch (Exception ex) {
				Log.Warning (ex, "UpdateSoftController.btnCancel_Acivated");
			}
		}

		/// <summary>
		/// Records the inner version as ignored before closing, so the later close handler sees it
		/// already saved.
		/// </summary>
		void btnIgnore_Activated (object sender, EventArgs e)
		{
			AirDataCollector.ShareInstance.SendUpdateStat (-1020006, AirSocket.ShareInstance.User, "UpdateIgnore"
			);

			AirConfig.ShareInstance.IgnoreVersion = _updateArgs.InnerVersion;
			Close ();
		}

		/// <summary>
		/// A running download is marked cancelled on its task before the connection is cancelled
		/// and cleared. Forced mode exits on any close.
		/// </summary>
		void windowWillCloseEvent (object sender, EventArgs e)
		{
			if (_connection != null) {
				_taskInfo.Status = TaskStatusEnum.Cancel;
				_connection.Cancel ();
				_connection = null;
			}

			AirDataCollector.ShareInstance.SendUpdateStat (-1020008, AirSocket.ShareInstance.User, "UpdateWindowClose");

			if (_updateArgs.IsForce) {
				AppDelegate.ShareDelegate.ExitApp ();
			}
		}

		/// <summary>
		/// A non-empty NavigateUrl opens in the browser instead of downloading. Otherwise the three
		/// buttons give way to the progress label and bar, and the package download starts.
		/// </summary>
		void btnOK_Activated (object sender, EventArgs e)
		{
			try {
				AirDataCollector.ShareInstance.SendUpdateStat (-1020005, AirSocket.ShareInstance.User, "UpdateNow");
				AirConfig.ShareInstance.IgnoreVersion = 0;

				//需要跳转时直接打开链接
				if (_updateArgs.NavigateUrl.IsNotEmpty ()) {
					NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString (_updateArgs.NavigateUrl));
					Close ();
					return;
				}

				using (NSAutoreleasePool pool = new NSAutoreleasePool ()) {
					string strProcess = ResourcesHelper.GetString ("Update_Updating_Text");
					btnIgnore.Hidden = true;
					btnCancel.Hidden = true;
					btnOK.Hidden = true;
					lblUpdateProcess.Hidden = false;
					imgProgress.Hidden = false;
					lblUpdateProcess.StringValue = string.Format (strProcess, 0);
					imgProgress.ProgressValue = 0;

					AirConfig.ShareInstance.LastUpdateDateTime = "";

					// Appends the current Unix milliseconds as a query value, using '&' if the URL
					// already has '?'. For example, "a/b.dmg" becomes "a/b.dmg?1700000000000".
					// Together with the ignore-local-cache policy, this forces a fresh fetch.
					string url = string.Format ("{0}{1}{2}", _taskInfo.Url,
						_taskInfo.Url.Contains ("?") ? "&" : "?", DateTimeHelper.CurrentUnixMilliseconds);

					NSMutableUrlRequest request = new NSMutableUrlRequest ();
					request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData;
					// The download may take up to 600 seconds before timing out.
					request.TimeoutInterval = 600;
					request.HttpMethod = "GET";
					request.Url = NSUrl.FromString (url);

					TBUrlConnectionDelegate connectionDelegate = new TBUrlConnectionDelegate (_taskInfo);
					_connection = NSUrlConnection.FromRequest (request, connectionDelegate);
					_connection.Start ();

					// The handler runs for every task update. On completion the file hash is
					// compared with HashCode, and if that fails the /sbin/md5 output is compared.
					// A match with the file present reveals btnUpdate as the default button. A
					// mismatch reports both hashes, deletes the file and shows the failure sheet;
					// the Failed status goes straight to the failure sheet.
					connectionDelegate.TaskUpdate += delegate(TaskInfo ti, EventArgs ea) {
						if (ti.Status == TaskStatusEnum.Completed) {
							string fileHash = FileHelper.GetFileHash (_taskInfo.FilePath);
							bool hashIsRight = fileHash.Compare (_updateArgs.HashCode);

							// 兼容旧的命令行计算MD5值
							if (!hashIsRight) {
								fileHash = this.getFileHashCode (_taskInfo.FilePath);
								hashIsRight = _updateArgs.HashCode.Compare (fileHash);
							}

							if (hashIsRight) {
								AirDataCollector.ShareInstance.SendUpdateStat (-1020009, AirSocket.ShareInstance.User, "UpdateSuccess", _updateArgs.NewVersion);

								if (File.Exists (_taskInfo.FilePath)) {
									lblUpdateProcess.Hidden = true;
									imgProgress.Hidden = true;
									btnUpdate.Hidden = false;

									Window.DefaultButtonCell = btnUpdate.Cell;
								}
							} else {
								JObject rt = new JObject ();
								rt.Add ("check_code", _updateArgs.HashCode);
								rt.Add ("md5", fileHash);

								AirDataCollector.ShareInstance.SendUpdateStat (-1020011, AirSocket.ShareInstance.User, rt.ToString (Newtonsoft.Json.Formatting.None), "");

								_taskInfo.FilePath.DeleteFile ();

								updateFail ();
							}
						} else if (ti.Status == TaskStatusEnum.Failed) {
							AirDataCollector.ShareInstance.SendUpdateStat (-1020010, AirSocket.ShareInstance.User, "UpdateDownloadUploadPkgFailed", "");
							updateFail ();
						}

						// Progress text and bar are refreshed on every update, including Completed
						// and Failed.
						lblUpdateProcess.StringValue = string.Format (strProcess, ti.ProgressValue);
						imgProgress.ProgressValue = ti.ProgressValue;
					};
				}
			} catch (Exception ex) {
				Log.Warning (ex, "UpdateSoftController.btnOK_Acivated");
			}
		}

		/// <summary>
		/// Shows a warning sheet. The default button clears the task and reruns btnOK_Activated as
		/// a retry. The alternate button closes the window. The other button opens the beta page or
		/// the language-specific download page, then closes.
		/// </summary>
		private void updateFail ()
		{
			var alert = new AirAlert ("Common_GarroVik_Biz".LocalBString (), 
				ResourcesHelper.GetString ("Update_Fail_Retry_Text"),
				ResourcesHelper.GetString ("Common_Cancel"),
				ResourcesHelper.GetString ("Update_Fail_Website"),
				ResourcesHelper.GetString ("Update_Fail_Text")
			);
			alert.IsWarn = true;
			alert.Alert.BeginSheetForResponse (Window, delegate(nint code) {
				if (code == AirAlert.DefaultButton) {
					_taskInfo.Clear ();
					btnOK_Activated (btnOK, new EventArgs ());
				} else if (code == AirAlert.AlternateButton) {
					Close ();
				} else if (code == AirAlert.OtherButton) {
					string url = Common.IsBeta ? AirSetting.UrlGarroVikBeta : string.Format (AirSetting.UrlGarroVikBusinessDownload, AirConfig.ShareInstance.FilterLanguageName);
					NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString (url));
					Close ();
				}
			});
		}

		/// <summary>
		/// Runs /sbin/md5, whose output ends in "= hash", removes newlines and keeps the trimmed
		/// text after the last '='. Returns an empty string if the file is missing or the command
		/// throws.
		/// </summary>
		private string getFileHashCode (string path)
		{
			string hashCode = "";
			try {
				if (File.Exists (path)) {
					hashCode = AirHelper.DoTaskAndReturn ("/sbin/md5", new[]{ path }).Replace ("\n", "");
					hashCode = hashCode.Substring (hashCode.LastIndexOf ("=") + 1).Trim ();
				}
			} catch (Exception e) {
				Log.Warning (e, "getFileHashCode");
			}
			return hashCode;
		}
		#endregion
	}
}
