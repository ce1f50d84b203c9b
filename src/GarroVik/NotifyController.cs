/*
 * Shows one incoming notification in a small status-level popup pinned to the top-right of the
 * first screen, and lets the user open it, run its actions, reply to it or close it. The
 * AirNotify-taking constructor stores the notification, main controller and socket before
 * Initialize reads Window, which loads the nib; AwakeFromNib then runs initControls, which ends in
 * displayContent to fill labels, icon and tool buttons and start the auto-close timer. Hovering
 * shows the tool strip, pauses the timer and marks the notification read. Button, menu and click
 * handlers call the socket, then CloseWindow unregisters from the main window and tears the popup
 * down on the main thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;
using System.IO;

namespace GarroVik
{
    /// <summary>
    /// The Register name lets the Notify nib create this controller. Of the ICWindow members, only
    /// WhenClose, InitControlTitles and Refresh do real work here.
    /// </summary>
    [Register("NotifyController")]
	public class NotifyController : NSWindowController, IWindowController, ICWindow
    {
        #region Attribute

        /// <summary>
        /// Set by the first drag and never cleared in this class; it is only exposed through
        /// HasDidMoved.
        /// </summary>
        private bool _hasDidMoved;
        /// <summary>
        /// The single pending auto-close timer. startTask invalidates any earlier one before
        /// scheduling, so no more than one is live at a time.
        /// </summary>
        private NSTimer _tmrTask;
        /// <summary>
        /// Cancelled and cleared by stopTask, and also disposed by WhenClose.
        /// </summary>
        private NSThread _thdTask;
        /// <summary>
        /// Used for read receipts, replies, device actions, friend responses and icon downloads.
        /// WhenClose sets it to null, so handlers copy it to a local first when their work outlives
        /// the close.
        /// </summary>
        private AirSocket _socket;
        /// <summary>
        /// Backing field of IsMouseEntered. MouseMoved reads it directly so that it does not
        /// trigger the setter's side effects.
        /// </summary>
        private bool _mouseEntered;
        /// <summary>
        /// Backing field of hasRead. Only a false-to-true change sends the read callback, and
        /// displayContent resets it for each new notification.
        /// </summary>
        private bool _hasRead;
        /// <summary>
        /// Recomputed by displayContent for each notification. It decides whether hovering shows
        /// the tool strip and which mode setlblMessageStringValue uses.
        /// </summary>
        private bool _hasTools;
        /// <summary>
        /// Holds the inverse of the notification's IgnoreAutoClose. It must be true before
        /// displayContent or startTask(string) will schedule an auto-close timer.
        /// </summary>
        private bool _autoClose;
        /// <summary>
        /// The key under which Initialize registers this popup with the main window. CloseWindow
        /// uses it to unregister.
        /// </summary>
        private string _identifier = "";
        /// <summary>
        /// The designer frame of btnTool2, captured in initControls. It is restored on every
        /// display because one Phone layout resizes the button and moves it to the origin.
        /// </summary>
        private CGRect _tool2Frame;
        /// <summary>
        /// Button identifiers and menu keys handled locally by btnTool_Activated and
        /// btnPopup_MenuItemClick. Any other key is treated as a device action and sent to the
        /// phone URL-encoded.
        /// </summary>
        private const string _cntDisableKey = "#@disable";
        private const string _cntDismissKey = "#@dismiss";
        private const string _cntReplayKey = "#@replay";
        private const string _cntMoreKey = "#@more";
        /// <summary>
        /// The width applied to the window whenever setReplayState opens or closes the reply
        /// editor.
        /// </summary>
        private const float _cntWinWidth = 360f;
        /// <summary>
        /// The collapsed window height. setReplayState(false) restores it, and message-driven
        /// shrinking never goes below it.
        /// </summary>
        private const float _cntWinNormalHeight = 100f;
        /// <summary>
        /// The width btnTool2 takes when it becomes the only tool button for older devices.
        /// </summary>
        private const float _cntButtonWidth = 90f;
        private const float _cntWinReplayHeight = 130f;
        /// <summary>
        /// True while the reply editor is open. In that state startTask does nothing, the tool
        /// strip stays hidden, and displayContent appends chat messages instead of replacing the
        /// notification.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Cast with 'as' to IMainWindow when registering and unregistering, so the assigned
        /// controller is expected to implement that interface.
        /// </summary>
        private NSWindowController _mainController;
        /// <summary>
        /// Kept as object and cast to AirNotify by each handler. WhenClose sets it to null.
        /// </summary>
        private object _airNotify;
        #endregion

        #region Outlets

        /// <summary>
        /// These outlets are connected by the Notify nib. initControls casts several of them to
        /// tbSpecialButton or tbTextView, so the nib must use those classes for them.
        /// </summary>
        [Outlet]
        NSButton btnCancel { get; set; }

        [Outlet]
        NSButton btnClearContent { get; set; }

        [Outlet]
        tbSpecialButton btnClose { get; set; }

        [Outlet]
        NSButton btnCopy { get; set; }

        [Outlet]
        NSButton btnSend { get; set; }

        [Outlet]
        NSButton btnTool1 { get; set; }

        [Outlet]
        NSButton btnTool2 { get; set; }

        [Outlet]
        NSButton chkNotAgain { get; set; }

        [Outlet]
        NSImageView img_bg { get; set; }

        [Outlet]
        tbImageView imgIcon { get; set; }

        [Outlet]
        NSTextField lblFromDevice { get; set; }

        [Outlet]
        NSTextField lblMessage { get; set; }

        [Outlet]
        NSTextField lblTime { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSScrollView scrViewContent { get; set; }

        [Outlet]
        NSScrollView scrViewMessage { get; set; }

        [Outlet]
        NSTextView txtContent { get; set; }

        [Outlet]
        NSTextView txtMessage { get; set; }

        [Outlet]
        NSView viewContent { get; set; }

        [Outlet]
        NSView viewTool { get; set; }

        /// <summary>
        /// Disposes each connected outlet and sets it to null, so outlets that are already released
        /// are skipped on a later call.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnCancel != null) {
                btnCancel.Dispose();
                btnCancel = null;
            }
            if (btnClearContent != null) {
                btnClearContent.Dispose();
                btnClearContent = null;
            }
            if (btnClose != null) {
                btnClose.Dispose();
                btnClose = null;
            }
            if (btnCopy != null) {
                btnCopy.Dispose();
                btnCopy = null;
            }
            if (btnSend != null) {
                btnSend.Dispose();
                btnSend = null;
            }
            if (btnTool1 != null) {
                btnTool1.Dispose();
                btnTool1 = null;
            }
            if (btnTool2 != null) {
                btnTool2.Dispose();
                btnTool2 = null;
            }
            if (chkNotAgain != null) {
                chkNotAgain.Dispose();
                chkNotAgain = null;
            }
            if (img_bg != null) {
                img_bg.Dispose();
                img_bg = null;
            }
            if (imgIcon != null) {
                imgIcon.Dispose();
                imgIcon = null;
            }
            if (lblFromDevice != null) {
                lblFromDevice.Dispose();
                lblFromDevice = null;
            }
            if (lblMessage != null) {
                lblMessage.Dispose();
                lblMessage = null;
            }
            if (lblTime != null) {
                lblTime.Dispose();
                lblTime = null;
            }
            if (lblTitle != null) {
                lblTitle.Dispose();
                lblTitle = null;
            }
            if (scrViewContent != null) {
                scrViewContent.Dispose();
                scrViewContent = null;
            }
            if (scrViewMessage != null) {
                scrViewMessage.Dispose();
                scrViewMessage = null;
            }
            if (txtContent != null) {
                txtContent.Dispose();
                txtContent = null;
            }
            if (txtMessage != null) {
                txtMessage.Dispose();
                txtMessage = null;
            }
            if (viewContent != null) {
                viewContent.Dispose();
                viewContent = null;
            }
            if (viewTool != null) {
                viewTool.Dispose();
                viewTool = null;
            }
        }
        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public NotifyController(IntPtr handle) : base(handle)
		{
            // This path and the next two leave _mainController, _socket and _airNotify null, so
            // Initialize does not register the popup with any main window.
            Initialize();
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public NotifyController(NSCoder coder) : base(coder)
		{
            Initialize();
		}
		
		// Call to load from the XIB/NIB file
		public NotifyController() : base("Notify")
		{
            Initialize();
		}

        // 收到消息，弹框
        public NotifyController(AirNotify airNotify, NSWindowController mainController, AirSocket socket) : base("Notify")
        {
            // These fields must be set before Initialize. Reading Window there loads the nib, and
            // the resulting AwakeFromNib calls displayContent with _airNotify.
            _socket = socket;
            _mainController = mainController;
            _airNotify = airNotify;
            Initialize();
        }

        void Initialize()
        {
			try {
                // Reading this.Window loads the nib on first access, which fills the popup before
                // the identifier exists. Any exception from the display call is swallowed.
                AppDelegate.ShareDelegate.MWController.DisplayNotifyWindow(this.Window);
			} catch {
			}

            // The identifier is the current Unix time in milliseconds as a decimal string. It is
            // assigned after the nib has loaded.
            this.Identifier = DateTimeHelper.CurrentUnixMilliseconds.ToString();
            if (_mainController != null)
            {
                (_mainController as IMainWindow).AddNotifyController(this.Identifier, this);
            }
        }
		#endregion

		//strongly typed window accessor
		public new Notify Window {
			get {
				// Casts to the nib's Notify window class. Every Window use in this class goes
				// through this accessor.
				return (Notify)base.Window;
			}
		}

        #region Events


        public bool HasDidMoved
        {
            get { return _hasDidMoved; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; }
        }


        public NSWindowController MainController
        {
            get { return _mainController; }
            set { _mainController = value; }
        }

        public object Notify
        {
            get { return _airNotify; }
            set { _airNotify = value; }
        }

        public string Identifier
        {
            // Returns an empty string instead of null, so registry lookups by Identifier always
            // receive a string.
            get { return string.IsNullOrEmpty(_identifier) ? "" : _identifier; }
            set
            {
                _identifier = value;
            }
        }

        #region Task

        /// <summary>
        /// Replaces any pending timer with a one-shot timer that calls CloseWindow after the given
        /// number of seconds. While the reply editor is open it returns without scheduling, so a
        /// user who is typing is not closed out. The close reason passed on records the delay.
        /// </summary>
        void startTask(double time, string fromModule) {
			try {
				if (IsBusy) {
					return;
				}

				// Invalidating the old timer first matters: otherwise an earlier, shorter timer
				// would still fire and close the popup for a newer notification.
				if (_tmrTask != null) {
					_tmrTask.Invalidate();
					_tmrTask = null;
				}
				_tmrTask = NSTimer.CreateScheduledTimer(time, delegate(NSTimer timer)
				{
					this.CloseWindow(string.Format("startTask = {0}",time));
				});
			} catch (Exception ex) {
				Log.Warning(ex,"NotifyController.startTask");
			}
        }

        /// <summary>
        /// Cancels the thread and invalidates the timer without disposing either. It runs when the
        /// pointer enters, when a reply starts, and at the start of every display.
        /// </summary>
        void stopTask()
        {
            if (_thdTask != null)
            {
                _thdTask.Cancel();
                _thdTask = null;
            }
            if (_tmrTask != null)
            {
                _tmrTask.Invalidate();
                _tmrTask = null;
            }
		}
     
        #endregion
     
        #endregion

        #region ICWindow meathod

        /// <summary>
        /// Deactivate, SendAction, Load, Active, Resize and Reload are empty for this popup.
        /// </summary>
        public void Deactivate(ICWindowEventArgs e) {
            

        }

        public void SendAction(string actionName, params object[] args)
        {
        }

        public void Load(ICWindowEventArgs e)
        {
        }

        public void Active(ICWindowEventArgs e)
        {
        }

        public void Resize(ICWindowEventArgs e)
        {
        }

        public string Url { get; set; }

        public string Identify
        {
            // Always returns an empty string, unlike Identifier, which holds the registry key.
            get { return ""; }
		}

        /// <summary>
        /// Called by CloseWindow after unregistering. It drops the main controller, notification
        /// and socket, disposes the thread and timer, detaches the window from this controller, and
        /// closes it with ReleasedWhenClosed set. Close raises WillClose, whose handler in
        /// initControls slides the window off to the right.
        /// </summary>
        public void WhenClose(ICWindowEventArgs e) {
            
            _mainController = null;
            _airNotify = null;

			// The thread and timer are disposed here, not only cancelled, because the fields are
			// nulled straight afterwards and nothing else would reach them.
			if (_thdTask != null) {
				_thdTask.Cancel ();
				_thdTask.Dispose ();
			}
			if (_tmrTask != null) {
				_tmrTask.Invalidate ();
				_tmrTask.Dispose ();
			}

			_thdTask = null;
			_tmrTask = null;

			_socket = null;

            // The window is unlinked from its controller before Close, so the released window no
            // longer points back at this controller.
            this.Window.WindowController = null;
            this.Window.ReleasedWhenClosed = true;
            this.Window.Close();
        }

        public void Reload(ICWindowEventArgs e)
        {
            
        }

        public AirDevice CurrentDevice { get; set; }

        public NSView View {
			get {
				return Window.ContentView;
			}
        }

        /// <summary>
        /// Sets localized titles and draws the checkbox title in grey RGB 113,113,113. The checkbox
        /// is sized to its text and placed 40 points in from the window's right edge, at lblTime's
        /// height minus 3. With a 360-wide window and a 120-wide checkbox, X comes to 200.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            this.btnCancel.Title = ResourcesHelper.GetString("Common_Cancel");
            this.btnSend.Title = ResourcesHelper.GetString("SMS_Send_Button");
            this.chkNotAgain.AttributedTitle = new NSAttributedString(ResourcesHelper.GetString("Common_NotAgain"),null,ImageHelper.NSColorFromRgb(113,113,113),null,null,null,null,NSUnderlineStyle.None,NSUnderlineStyle.None,null,0,null,null);
            this.chkNotAgain.SizeToFit();
            this.chkNotAgain.SetFrameOrigin((new CGPoint(this.Window.Frame.Width - this.chkNotAgain.Frame.Width - 40, this.lblTime.Frame.Height - 3)).ToInt());
        }

        /// <summary>
        /// Reuses this popup for another notification. While a reply is in progress, displayContent
        /// may append to the current content instead.
        /// </summary>
        public void Refresh(object notify)
        {
            this.displayContent(notify);
        }
        #endregion

		#region Private method
        #region Event handle

        /// <summary>
        /// Runs when the nib loads during Initialize. Titles come first because InitControlTitles
        /// places the checkbox against the window width before initControls positions the window.
        /// The pool releases the autoreleased objects created during setup.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            using (NSAutoreleasePool pool = new NSAutoreleasePool()) {
                this.InitControlTitles(ICWindowEventArgs.Empty);
                this.initControls();
            }
        }
		/// <summary>
		/// Timer and callback code can call this from any thread, so off-main calls re-enter on the
		/// main thread and return. It clears IsBusy, unregisters Identifier from the main window,
		/// then runs WhenClose. Exceptions are logged, not raised.
		/// </summary>
		public void CloseWindow(string fromModule = ""){ 
            try {
                if (!NSThread.IsMain)
                {
                    BeginInvokeOnMainThread(() => {
                        CloseWindow(fromModule);
                    });
                    return;
                }

                // IsBusy is cleared first so that a popup closed in the middle of a reply does not
                // stay marked busy.
                IsBusy = false;
                if (_mainController != null)
                {
                    (_mainController as IMainWindow).RemoveNotifyController(this.Identifier);
                }

                this.WhenClose(ICWindowEventArgs.Empty);
            } catch (Exception ex) {
                Log.Warning(ex,"NotifyController.CloseWindow");
            }
        }

        /// <summary>
        /// Pins the window to the top-right of the first screen, below the status bar. For example,
        /// a 1440×900 screen, a 360×100 window and a 22-point bar give X = 1080 and Y = 900 − 100 −
        /// 22 − 2 = 776, using the bottom-left screen origin.
        /// </summary>
        private void setFrameOrigin()
        {
            var screenRect = NSScreen.Screens[0].Frame;
            var rect = this.Window.Frame;
            rect.X = screenRect.Width - rect.Width;
            rect.Y = screenRect.Height - rect.Height - NSStatusBar.SystemStatusBar.Thickness - 2;
            this.Window.SetFrame(rect, false, true);
        }

        public override void MouseDragged(NSEvent theEvent)
        {
            // Only records that a drag happened; the base class handles the move itself.
            _hasDidMoved = true;
            base.MouseDragged(theEvent);
        }

        /// <summary>
        /// Entry only counts when the event point lies inside the content view's bounds. Exits are
        /// handled separately by MouseExited.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent) {
            this.isMouseEntered(theEvent.LocationInWindow);
            base.MouseEntered(theEvent);
        }

        /// <summary>
        /// The base implementation is not called. All click handling is done in mouseDownEvent.
        /// </summary>
        public override void MouseDown(NSEvent theEvent) {
            mouseDownEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Restarts auto-close only when _autoClose is set and the configured close mode is not
        /// Never. It uses CommonSetting.NotifyWindowCloseTime as the delay, whereas displayContent
        /// uses AirConfig's CloseNotifySecond.
        /// </summary>
        void startTask(string fromModule)
        {
            if (_autoClose && AirConfig.ShareInstance.CloseNotifyTime != CloseNotifyTimeEnum.Never)
            {
                startTask(CommonSetting.NotifyWindowCloseTime,fromModule);
            }
        }

        /// <summary>
        /// The setter acts only on an actual change. Entering shows the tool strip (when there are
        /// tools and no reply is open) and stops the timer. Leaving hides the strip and restarts
        /// the timer, so the popup stays open for as long as it is hovered.
        /// </summary>
        bool IsMouseEntered {
			get {
				return _mouseEntered;
			}

			set {
				if (_mouseEntered == value) {
					return;
				}
                _mouseEntered = value;
				if (_hasTools && !IsBusy) {
					setviewToolState (value);
				}
				if (value) {
					stopTask ();
				} else {
					this.startTask("NotifyController.IsMouseEntered");
				}
			}
        }

        /// <summary>
        /// Shows the tool strip flush with the window's right edge, or parks it just past that
        /// edge, and hides the background image along with it. For example, a 360-wide window and a
        /// 90-wide strip give X = 270 when shown and X = 360 when hidden.
        /// </summary>
        private void setviewToolState(bool state) {
            var size = this.viewTool.Frame.Size;
            if (state)
            {
                this.viewTool.SetFrameOrigin(new CGPoint(this.Window.Frame.Width - size.Width, 0));
            }
            else
            {
                this.viewTool.SetFrameOrigin(new CGPoint(this.Window.Frame.Width, 0));
            }
            this.img_bg.Hidden = !state;
            this.viewTool.Hidden = !state;
        }

        /// <summary>
        /// This brings the strip back when the pointer is still inside but the strip was hidden,
        /// for example after setReplayState hid viewTool while _mouseEntered stayed true.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);

            if (this._mouseEntered && this.viewTool.Hidden && !this.IsBusy && this._hasTools) {
                this.setviewToolState(this._mouseEntered);
            }
        }

        void isMouseEntered(CGPoint mouseAt) {
            // A null view converts from window coordinates into the content view's own coordinate
            // space.
            var mouseAtPoint = this.Window.ContentView.ConvertPointFromView(mouseAt, null);
            if (this.Window.ContentView.IsMouseInRect(mouseAtPoint, this.Window.ContentView.Bounds))
            {
                // The notification is marked read before IsMouseEntered changes, so the read
                // callback goes out even if the tool strip or timer code fails afterwards.
                hasRead = true; 
                IsMouseEntered = true;
            }
        }

        /// <summary>
        /// On a change to true with a notification present, it clears IsUnread and sends a
        /// NotifyIsRead callback. For system notifications it also lowers the socket's
        /// TipCountOfSystem by one. Because only a change acts, each displayed notification is
        /// reported at most once until displayContent resets the flag.
        /// </summary>
        bool hasRead {
            get
            {
                return _hasRead;
            }
            set {
                if (_hasRead == value) {
                    return;
                }
                _hasRead = value;
                if (_hasRead && _airNotify != null) {
                    var notify = _airNotify as AirNotify;
                    notify.IsUnread = false;
                    this._socket.OnCallBack(AirMsgType.NotifyIsRead, notify, notify.Device);
                    if (notify.IsSystemNotication) {
                        this._socket.TipCountOfSystem -= 1;
                    }
                }
            }
        }

        /// <summary>
        /// Always false in this controller.
        /// </summary>
        public bool ShowPushFailedView
        {
            get { return false; }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            // The event point is converted to screen space and tested against the window's screen
            // frame, so only a real exit from the window clears IsMouseEntered.
            var rect = this.Window.Frame;
            var point = theEvent.LocationInWindow;
            CGRect frame = new CGRect(point, new CGSize(0, 0));
            frame = this.Window.ConvertRectToScreen(frame);
            if (!this.Window.ContentView.IsMouseInRect(frame.Location, rect))
            {
                IsMouseEntered = false;
            }
        }

        /// <summary>
        /// Fixed-size mode keeps the first line and joins the remaining lines with '~' on a second
        /// line, trimming trailing tildes. For example, "a\nb\nc\n" splits to a, b, c and an empty
        /// string, which gives "a\nb~c~" and then "a\nb~c". Other notifications get word-wrapped
        /// text and a resized window.
        /// </summary>
        void setlblMessageStringValue(AirNotify notify) {
            if (!notify.AllowResizeWindow || _hasTools)
            {
                var arr = notify.Content.Split('\n', StringSplitOptions.None);
                string content = arr[0];
                if (arr.Length>1)
                {
                    content += "\n" + string.Join("~", arr, 1, arr.Length -1);
                }
                if (content.EndsWith("~",System.StringComparison.OrdinalIgnoreCase))
                {
                    content = content.TrimEnd('~');
                }
                this.lblMessage.StringValue = content;
            }
            else
            {
                // Resize mode: the text is measured at a width of 120 and the window height is
                // changed by the difference. In each case the window's upper screen edge stays
                // where it is.
                var lastFrame = this.lblMessage.Frame;
                var viewFrame = this.Window.Frame;
                var originFrame = this.Window.Frame;
                this.lblMessage.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;
                this.lblMessage.StringValue = notify.Content;
                nfloat maxWidth = 120;
                var needHeight = this.lblMessage.TextHeight(maxWidth);
                // Growing example: a 30-point label that needs 50 gives diff 20, so Y drops by 20
                // and the height rises by 20.
                if (lastFrame.Height < needHeight)
                {
                    // 增高，窗口位置改变
                    var diffValue = needHeight - lastFrame.Height;
                    viewFrame = new CGRect(new CGPoint(viewFrame.Left, viewFrame.Top - diffValue), new CGSize(viewFrame.Width, viewFrame.Height + diffValue));
                }
                else if (this.Window.Frame.Height > _cntWinNormalHeight && lastFrame.Height != needHeight)
                {
                    // 高度减小 ， 窗口位置变
                    var diffValue = lastFrame.Height - needHeight;
                    var finalHeight = this.Window.Frame.Height - diffValue;
                    if (finalHeight < _cntWinNormalHeight)
                    {
                        finalHeight = _cntWinNormalHeight;
                    }
                    viewFrame = new CGRect(new CGPoint(viewFrame.Left, viewFrame.Top + (this.Window.Frame.Height - finalHeight)), new CGSize(viewFrame.Width, finalHeight));
                }
                // Changes are applied only when the frame actually differs. The socket is then
                // asked to re-lay out popups, and the label is placed below the title: top = title
                // Y − needed height − 2.
                if (viewFrame.Top != originFrame.Top || viewFrame.Height != originFrame.Height)
                {
                    this.Window.SetFrame(viewFrame, true);
                    AirSocket.ShareInstance.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
                    var lblTop = this.lblTitle.Frame.Top - needHeight - 2;
                    this.lblMessage.Frame = new CGRect(new CGPoint(lastFrame.Left, lblTop), new CGSize(lastFrame.Width, needHeight)); ;
                }
                // Resize-mode text is left selectable so it can be copied.
                lblMessage.Selectable = true;
            }
        }
        #endregion

        /// <summary>
        /// 显示消息内容
        /// </summary>
        void displayContent(object notify) {
			try {
                // Stopping the timer first prevents a timer set for the previous notification from
                // closing the popup while it is being refilled. The timer is restarted at the end.
                stopTask();
				// A null or non-AirNotify argument throws when Device is read, and the outer catch
				// only logs it.
				var airNotify = notify as AirNotify;
				var device = airNotify.Device;

                // Resetting the read flag lets the next hover report this new notification as
                // read.
                hasRead = false;
                this.chkNotAgain.Hidden = !airNotify.NotShowAgain;
                // While a reply is open, a new chat message (except for one excluded ApkID) is
                // appended to the notification being answered instead of replacing it. The early
                // return leaves the tools, labels and the stopped timer as they are.
                if (IsBusy && !airNotify.ChatId.IsEmpty() && !airNotify.ApkID.Compare("org.telegram.messenger")) {
                    // 回复时有新消息
                    try{
                        // _airNotify is still the notification being replied to: the new
                        // message is added to its content after a carriage return.
                        var notify2 = _airNotify as AirNotify;
                        notify2.Content = notify2.Content + "\r" + airNotify.Content;
                        setlblMessageStringValue(notify2);
                        txtMessage.Value = notify2.Content;
                        // Scrolls to the last character so the newly appended message is visible.
                        txtMessage.ScrollRangeToVisible(new NSRange(notify2.Content.Length - 1, 1));
                    }catch(Exception ex){
                        Log.Warning(ex,"displayContent");
                    }

                    return;
                }
                // From here on, the popup belongs to the new notification.
                _airNotify = notify;

                this._autoClose = !airNotify.IgnoreAutoClose;


                // Alerts record a view event. Those that carry an ActionKey also send a push
                // statistic with the value "1".
                if (airNotify.NotifyType == AirNotifyType.Alert) {
                    if (!airNotify.ActionKey.IsEmpty()) {
                        AirDataCollector.ShareInstance.SendPushClickStat(airNotify.MsgID, _socket.User.AccountId, _socket.DeviceID, "1");
                    }
                    TDConnector.ShareInstance.Collect(device, ActionDataType.View, AirModelKey.PopupNotification, AirModelKey.ShowAlert);
                }

                // Buttons are reset on every display, because a previous notification may have
                // hidden btnTool1, moved or resized btnTool2, or set its image.
                _hasTools = false;
                btnTool1.Hidden = false;
                btnTool2.Frame = _tool2Frame;
                btnTool2.Image = null;
                switch (airNotify.NotifyType) {
                // Tools appear only when NID > 0. Without device actions, a reply gets Reply plus
                // More (or Disable on older devices), and a non-reply gets Dismiss/Disable, or a
                // single widened Disable on older devices. Any Dismiss and Disable entries are
                // added to Actions itself so the More menu can list them.
                case AirNotifyType.Phone:
                {
                    var isAndDroid4x3Less = AirHelper.IsAndDroid4x3Less(device);
                    _hasTools = airNotify.NID > 0;
                    if (_hasTools) {
                        if (airNotify.Actions.Count == 0) {
                            if (airNotify.IsReply) {
                                this.btnTool1.Identifier = _cntReplayKey;
                                this.btnTool1.Title = ResourcesHelper.GetString("SMS_Reply_Button");
                                if (isAndDroid4x3Less) {
                                    this.btnTool2.Identifier = _cntDisableKey;
                                    this.btnTool2.Title = ResourcesHelper.GetString("Notify_Disable_Button");
                                } else {
                                    this.btnTool2.Identifier = _cntMoreKey;
                                    this.btnTool2.Title = ResourcesHelper.GetString("Notify_More_Button");
                                    this.btnTool2.Image = CommonSetting.CombinDownIcon;
                                    airNotify.Actions.Add(new ActionObject(_cntDismissKey, ResourcesHelper.GetString("Notify_Dismiss_Button")));
                                    airNotify.Actions.Add(new ActionObject(_cntDisableKey, ResourcesHelper.GetString("Notify_Disable_Button")));
                                }
                            } else {
                                if (isAndDroid4x3Less) {
                                    this.btnTool2.SetFrameSize(new CGSize(_cntButtonWidth,_cntWinNormalHeight));
                                    this.btnTool2.SetFrameOrigin(new CGPoint(0,0));
                                    this.btnTool2.Identifier = _cntDisableKey;
                                    this.btnTool2.Title = ResourcesHelper.GetString("Notify_Disable_Button");
                                    this.btnTool1.Hidden = true;
                                } else {
                                    this.btnTool1.Identifier = _cntDismissKey;
                                    this.btnTool1.Title = ResourcesHelper.GetString("Notify_Dismiss_Button");
                                    this.btnTool2.Identifier = _cntDisableKey;
                                    this.btnTool2.Title = ResourcesHelper.GetString("Notify_Disable_Button");
                                }
                            }
                        } else {
                            if (airNotify.IsReply) {
                                this.btnTool1.Identifier = _cntReplayKey;
                                this.btnTool1.Title = ResourcesHelper.GetString("SMS_Reply_Button");
                                airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDismissKey, ResourcesHelper.GetString("Notify_Dismiss_Button")));
                                airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDisableKey, ResourcesHelper.GetString("Notify_Disable_Button")));
                            } else {
                                if (isAndDroid4x3Less) {
                                    this.btnTool1.Identifier = _cntDisableKey;
                                    this.btnTool1.Title = ResourcesHelper.GetString("Notify_Disable_Button");
                                } else {
                                    this.btnTool1.Identifier = airNotify.Actions[0].Key;
                                    this.btnTool1.Title = airNotify.Actions[0].Text;
                                    airNotify.Actions.RemoveAt(0);
                                    airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDismissKey, ResourcesHelper.GetString("Notify_Dismiss_Button")));
                                    airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDisableKey, ResourcesHelper.GetString("Notify_Disable_Button")));
                                }
                            }
                            // After Tool1 is chosen, one remaining action goes straight onto Tool2
                            // and more than one go behind More. For example, a newer device
                            // without reply and actions [A] ends with Tool1 = A and a list of
                            // [Dismiss, Disable], so Tool2 = More. On an older device, Tool1 =
                            // Disable and Tool2 = A.
                            if (airNotify.Actions.Count == 1) {
                                this.btnTool2.Identifier = airNotify.Actions[0].Key;
                                this.btnTool2.Title = airNotify.Actions[0].Text;
                            } else {
                                this.btnTool2.Identifier = _cntMoreKey;
                                this.btnTool2.Title = ResourcesHelper.GetString("Notify_More_Button");
                                this.btnTool2.Image = CommonSetting.CombinDownIcon;
                            }
                        }
                    }
                }
                break;
                // Any action enables the tool strip, but the buttons are filled only when there
                // are exactly two actions: the first goes to Tool1 and the second to Tool2.
                case AirNotifyType.FriendAdd:
                {
                    _hasTools = airNotify.Actions.Count > 0;
                    if (airNotify.Actions.Count == 2) {
                        this.btnTool1.Title = airNotify.Actions[0].Text;
                        this.btnTool1.Identifier = airNotify.Actions[0].Key;
                        this.btnTool2.Title = airNotify.Actions[1].Text;
                        this.btnTool2.Identifier = airNotify.Actions[1].Key;
                    }
                }
                break;
                }

				// The message is set after the tool layout because _hasTools picks the fixed or
				// resizing text mode.
				setlblMessageStringValue(airNotify);

                var title = airNotify.Title;
                // An empty title falls back to the app name. Chat notifications that have an app
                // name are shown as "App:Title".
                if (title.IsEmpty() && airNotify.AppInfo != null) {
                    title = airNotify.AppInfo.Name;
                }
				this.lblTitle.StringValue = title;
				this.lblTitle.Font = ThemeFont.BoldSystemFontOfSize(12);

                if (!airNotify.ChatId.IsEmpty() && airNotify.AppInfo != null && !airNotify.AppInfo.Name.IsEmpty())
                {
                    // 回话列表带应用
                    this.lblTitle.StringValue = airNotify.AppInfo.Name + ":" + this.lblTitle.StringValue;
                }

                // The time label is sized to its text so the device label can be placed right
                // after it.
                this.lblTime.StringValue = DateTimeHelper.FormatTime(airNotify.Date);
                this.lblTime.SizeToFit();
                if (device != null) {
                    // ShowDeviceInfo is filled only when it is still unset: true when the socket
                    // has at most one device.
                    if (device.TransferFrom == AirTransferFrom.Transfer && !airNotify.ShowDeviceInfo.HasValue) {
                        //　是自己设备并且是后台收到的消息
                        airNotify.ShowDeviceInfo = _socket.DeviceCount <= 1;
                    }
                    this.lblFromDevice.StringValue = "";
                    // Comparing against true treats a null ShowDeviceInfo as false. The width is
                    // clamped so time and source fit within the title width; for example, with
                    // title 200 and time 80, a 150-wide source label shrinks to 120. It sits 2
                    // points right of the time label.
                    if (true == airNotify.ShowDeviceInfo) {
                        this.lblFromDevice.StringValue = string.Format("{0} {1}", ResourcesHelper.GetString("Common_From"),
                            airNotify.From.IsEmpty() ? device.Name : airNotify.From);
                        this.lblFromDevice.SizeToFit();
                        if (this.lblTime.Frame.Width + this.lblFromDevice.Frame.Width > this.lblTitle.Frame.Width){
                            this.lblFromDevice.SetFrameSize(new CGSize(
                                this.lblTitle.Frame.Width - this.lblTime.Frame.Width,
                                this.lblFromDevice.Frame.Height));
                        }

                        this.lblFromDevice.SetFrameOrigin(new CGPoint(this.lblTime.Frame.Left + this.lblTime.Frame.Width  + 2,
                                                                        this.lblTime.Frame.Top));
                    }
                    // The label is shown whenever there is a device, even when its text was left
                    // empty.
                    this.lblFromDevice.Hidden = false;
                } else {
                    this.lblFromDevice.Hidden = true;
                }

                // Friend requests, friend results and files sent by a friend show a person
                // placeholder, replaced by the friend's round avatar when one is available.
                var tmpView = false;
                // 好友发来的消息或请求
                if (airNotify.NotifyType == AirNotifyType.FriendAdd || airNotify.NotifyType == AirNotifyType.FriendResult){
                    tmpView = true;
                }
                // 好友传来的文件
                if (airNotify.NotifyType == AirNotifyType.Transfer && device != null && device.TransferFrom == AirTransferFrom.Friend) {
                    tmpView = true;
                }
                if (tmpView) {
                    this.imgIcon.Image = ResourcesHelper.GetImage("icon_person_40.png");
                    var aFrd = device != null ? device as AirFriend : null;
                    if (aFrd != null) {
                        NSImage imgPhoto = null;
                        // A valid local avatar file is used directly. Otherwise the avatar is
                        // downloaded from its URL into that same file.
                        if (aFrd.AvatarFile.IsValidImageFile()) {
                            imgPhoto = ImageHelper.GetRoundImage(aFrd.AvatarFile.ToImage(false), 24.0f, ThemeColor.LightGray);
                            if (!imgPhoto.Invalid()) {
                                this.imgIcon.Image = imgPhoto;
                            }
                        } else if (!aFrd.AvatarUrl.IsEmpty()) {
                            var timestampName = "no." + aFrd.AvatarUrl;
                            // The "no."+URL thread name lets ThreadManager skip a download that is
                            // already running for the same avatar. The millisecond query suffix
                            // makes each request URL distinct.
                            if (!ThreadManager.ShareInstance.IsAlive(timestampName))
                            {
                                ThreadStart Start = delegate {
                                    try
                                    {
                                        var t = DateTimeHelper.CurrentUnixMilliseconds.ToString();
                                        var url = aFrd.AvatarUrl + "?"+t;
                                        WebHelper.ShareInstance.DownloadFileForSync(url, aFrd.AvatarFile);
                                        this.BeginInvokeOnMainThread(() =>
                                        {
                                            imgPhoto = aFrd.AvatarFile.ToImage(false);
                                            if (!imgPhoto.Invalid())
                                            {
                                                imgIcon.Image = ImageHelper.GetRoundImage(imgPhoto, 24.0f, ThemeColor.LightGray);
                                            }
                                        });
                                    }catch(Exception ex){
                                        Log.Warning(ex,"Notify.getFriendAvatar");
                                    }
                                };
                                ThreadManager.ShareInstance.Add(timestampName, Start);
                            }
                        }
                    }
                } else if (!airNotify.Icon.Invalid()) {
                    this.imgIcon.Image = airNotify.Icon;
                } else {
                    string imgfile = "";
                    string apkId = airNotify.ApkID;
                    var blnIsReplayIcon = false;
                    // The default icon is shown first so the popup has an image while any download
                    // runs.
                    imgIcon.Image = ResourcesHelper.GetImage("app-moren.png");
                    // Chat notifications with an icon MD5 use the cache file named by that MD5 and
                    // are drawn round. The app's own SKU uses its bundled icon, and everything
                    // else uses a cache file named by the ApkID.
                    blnIsReplayIcon = !airNotify.ChatId.IsEmpty() && !airNotify.AppInfo.IconMd5.IsEmpty();
                    if (blnIsReplayIcon)
                    {
                        // 回话缓存
                        imgfile = Path.Combine(Folder.AppImageCacheFolder, airNotify.AppInfo.IconMd5);
                    }else if (apkId.Compare(AirHelper.GarroVikSku)) {
                        // 几台本身的图像
                        imgfile = AirHelper.GarroVikIconFile;
                    } else if(!string.IsNullOrEmpty(apkId)){
                        imgfile = Path.Combine(Folder.AppImageCacheFolder, apkId);
                    }

                    if (imgfile.IsValidImageFile()) {
                        if (blnIsReplayIcon)
                        {
                            // 回话图标
                            this.imgIcon.Image = ImageHelper.GetRoundImage(imgfile.ToImage(false), 24.0f, ThemeColor.LightGray);
                        }
                        else
                        {
                            this.imgIcon.Image = imgfile.ToImage(false);
                        }
                    } else {
                        // Downloads the icon on a background thread and reloads it on the main
                        // thread. A file that turns out invalid is deleted, and chat icons are
                        // made round. Errors inside the callback are swallowed.
                        ThreadStart Start = delegate {
                            try {
                                _socket.DownloadAppIcon(airNotify, imgfile, new EventHandler((object s, EventArgs e) => {
                                    this.BeginInvokeOnMainThread(() =>{
                                        if (File.Exists(imgfile)) {
                                            try {
                                                NSImage imp = null;
                                                if (imgfile.IsValidImageFile()) {
                                                    imp = imgfile.ToImage(false);
                                                } else {
                                                    imgfile.DeleteFile();
                                                }
                                                if (blnIsReplayIcon)
                                                {
                                                    imp = ImageHelper.GetRoundImage(imp, 24.0f, ThemeColor.LightGray);
                                                }
                                                if (imp != null) {
                                                    this.imgIcon.Image = imp;
                                                }
                                            } catch {
                                            }
                                        }
                                    });
                                }));
                            } catch (Exception ex) {
                                Log.Warning(ex,"NotifiyController.DownloadAppIcon");
                            }
                        };
                        ThreadManager.ShareInstance.Add("nc.dc.downai",Start,null);    
                    }
                }

				// The sound plays only when the config value is exactly 1.
				if (AirConfig.ShareInstance.TurnVoicePrompts == 1) {
                    tbCommon.PlaySound(ResourcesHelper.GetFile("Sound","Message.wav"), null);
				}
                // 重设定时器关闭窗口
                if (_autoClose && AirConfig.ShareInstance.CloseNotifyTime != CloseNotifyTimeEnum.Never)
                {
                    // The timer runs for AirConfig's CloseNotifySecond and is not started when
                    // auto-close is disabled or set to Never.
                    this.startTask(AirConfig.ShareInstance.CloseNotifySecond, "NotifyController.displayContent");
                }
            } catch (System.Exception ex) {
				Log.Warning(ex,"NotifyControler.displayContent");
			}
        }

        /// <summary>
        /// Configures the window, wires every handler and sets text-view limits: messages use
        /// 12-point rows up to 10, and the reply box uses 15-point rows up to 3. It then displays
        /// the stored notification. Running it twice would attach the handlers twice.
        /// </summary>
        void initControls()
        {
            using (NSAutoreleasePool pool = new NSAutoreleasePool()) {
                var screenRect = NSScreen.Screens[0].Frame;
                this.Window.InitialFirstResponder = this.Window.ContentView;
                var owner = this.Window;
                // 设置窗口
                owner.BackgroundColor = NSColor.Clear;
                // The window is transparent and status-level, joins every Space including
                // full-screen ones, stays visible on deactivate, and becomes key only when needed.
                owner.Level = NSWindowLevel.Status;
                owner.BecomesKeyOnlyIfNeeded = true;
                owner.CollectionBehavior = (NSWindowCollectionBehavior.CanJoinAllSpaces | NSWindowCollectionBehavior.Stationary | NSWindowCollectionBehavior.FullScreenAuxiliary);
                owner.HidesOnDeactivate = false;
                (owner.ContentView as BackgroundView).BackgroundColor = ThemeColor.PanelBackgroundColor;

                // Cascading is turned off so AppKit does not offset the window before
                // setFrameOrigin pins it to the corner.
                this.ShouldCascadeWindows = false;
                setFrameOrigin();
                this.Window.UseAquaAppearnce();

                this.scrViewMessage.Hidden = true;
                this.btnClose.Activated += new EventHandler(btnClose_Action);
                this.btnClose.MouseHoverImage = ResourcesHelper.GetImage("closed2-h.png");
                this.btnClose.MouseExitImage = ResourcesHelper.GetImage("closed2.png");
                this.btnClose.CanMouseDownBackground = false;
                this.btnClearContent.Image = ResourcesHelper.GetImage("closed2-h.png");
                this.img_bg.Image = ResourcesHelper.GetImage("notify_bg.png");
                ((tbSpecialButton)this.btnTool1).DrawLineBorder = DrawLineBorder_Enum.Left | DrawLineBorder_Enum.Bottom;
                ((tbSpecialButton)this.btnTool2).DrawLineBorder = DrawLineBorder_Enum.Left ;
                ((tbSpecialButton)this.btnTool2).AllowsDrawTextCenter = false;
                // Captured before any display changes btnTool2, so displayContent can restore it
                // each time.
                _tool2Frame = this.btnTool2.Frame;
                ((tbSpecialButton)this.btnCancel).DrawLineBorder = DrawLineBorder_Enum.Top;
                ((tbSpecialButton)this.btnSend).DrawLineBorder = DrawLineBorder_Enum.Top | DrawLineBorder_Enum.Left;
                this.btnTool1.Activated += new EventHandler(btnTool_Activated);
                this.btnTool2.Activated += new EventHandler(btnTool_Activated);
                this.btnClearContent.Activated += new EventHandler(btnClearContent_Action);
                this.btnCancel.Activated += new EventHandler(btnCancel_Action);
                this.btnSend.Activated += new EventHandler(btnSend_Action);
                this.chkNotAgain.Activated += new EventHandler(chkNotAgain_Activated);
                this.txtMessage.Editable = false;
                this.txtMessage.Font = ThemeFont.SystemFontSmall;
                this.scrViewMessage.BackgroundColor = ThemeColor.PanelBackgroundColor;
                // A mutable copy is taken so that the 2-point line spacing does not alter the
                // shared default paragraph style.
                var para = (NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle);
                para.LineSpacing = 2.0f;
                this.txtMessage.DefaultParagraphStyle = para;
                this.txtMessage.TextContainer.LineFragmentPadding = 6.0f;
                ((tbTextView)this.txtMessage).MinRowHeight = 12f;
                ((tbTextView)this.txtMessage).AllowsAutoResize = true;
                ((tbTextView)this.txtMessage).MaxRows = 10;
                ((tbTextView)this.txtMessage).ResizeEvent += txtMessage_ResizeEvent;

                this.txtContent.Font = ThemeFont.SystemFontSmall;
                ((tbTextView)this.txtContent).MinRowHeight = 15;
                ((tbTextView)this.txtContent).AllowsAutoResize = true;
                ((tbTextView)this.txtContent).MaxRows = 3;
                ((tbTextView)this.txtContent).ResizeEvent += this.txtContent_ResizeEvent;
                ((tbTextView)this.txtContent).KeyDownEvent += this.txtContent_KeyDownEvent;

                // On close, the window animates to X = screen width with zero width, collapsing at
                // the right edge of its own screen, or of the first screen when it has none.
                this.Window.WillClose += (sender, e) => {
					try{
						// 窗口滑出
						if (this.Window != null) {
							var rect = this.Window.Frame;
                            screenRect = NSScreen.Screens[0].Frame;
                            if (this.Window.Screen != null) {
                                screenRect = this.Window.Screen.Frame;
                            }
							rect.X = screenRect.Width;
							rect.Width = 0;
							this.Window.SetFrame(rect, true, true);
						}
					}catch(Exception ex){
						Log.Warning(ex,"NotifyController.WillClose");
					}
                };
                    
                // The first display; this is where constructor-supplied notifications appear.
                displayContent(_airNotify);
            }
        }

        /// <summary>
        /// Adds the event's NewHeight to viewContent's height, so the value is used as a change
        /// amount. The socket is then asked to reposition the popups.
        /// </summary>
        void txtContent_ResizeEvent(object sender, tbNSEventArgs e2)
        {
            try
            {
                this.viewContent.SetFrameSize(new CGSize(this.viewContent.Frame.Width, this.viewContent.Frame.Height + (nfloat)e2.NewHeight));
                AirSocket.ShareInstance.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
            }
            catch (Exception e)
            {
                Log.Warning(e, "txtContent_ResizeEvent");
            }
        }

        /// <summary>
        /// Re-centers viewContent just above the Cancel button, grows the message scroll view by
        /// NewHeight, and puts its top 10 points below the title.
        /// </summary>
        void txtMessage_ResizeEvent(object sender, tbNSEventArgs e2)
        {
            try
            {
                var viewFrame = this.Window.Frame;
                this.viewContent.SetFrameOrigin(new CGPoint((viewFrame.Width - this.viewContent.Frame.Width) / 2, this.btnCancel.Frame.Height + 3).ToInt());
                this.scrViewMessage.SetFrameSize(new CGSize(this.scrViewMessage.Frame.Width, this.scrViewMessage.Frame.Height + (nfloat)e2.NewHeight));
                this.scrViewMessage.SetFrameOrigin(new CGPoint(this.scrViewMessage.Frame.X, this.lblTitle.Frame.Location.Y - this.scrViewMessage.Frame.Height - 10));
                AirSocket.ShareInstance.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
            }catch(Exception ex){
                Log.Warning(ex,"txtMessage_ResizeEvent");
            }
        }

        /// <summary>
        /// Key codes 36 and 76 with Option or Control held are left to the text view. Without those
        /// modifiers, they trigger a send and cancel the event; all other keys are untouched.
        /// </summary>
        void txtContent_KeyDownEvent(object sender, tbNSEventArgs e)
        {
            if (((e.EventArg.ModifierFlags & NSEventModifierMask.AlternateKeyMask)
                == NSEventModifierMask.AlternateKeyMask)) {
                if (e.EventArg.KeyCode == 36 || e.EventArg.KeyCode == 76) {
                    return;
                }
            }
            if ((e.EventArg.ModifierFlags & NSEventModifierMask.ControlKeyMask)
                == NSEventModifierMask.ControlKeyMask) {
                if (e.EventArg.KeyCode == 36 || e.EventArg.KeyCode == 76) {
                    return;
                }
            }
            if (e.EventArg.KeyCode == 36 || e.EventArg.KeyCode == 76) {
                btnSend_Action(btnSend, EventArgs.Empty);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Opens or closes the reply editor. IsBusy is set before startTask runs in the closing
        /// branch, so the restart is not blocked.
        /// </summary>
        void setReplayState(bool state) {
            try {
                var notify2 = _airNotify as AirNotify;
                var rect = this.Window.Frame;

                this.IsBusy = state;
                this.btnCancel.Hidden = !state;
                this.btnSend.Hidden = !state;
                this.viewContent.Hidden = !state;
                this.lblFromDevice.Hidden = state;
                this.lblTime.Hidden = state;
                this.viewContent.Hidden = !state;
                this.btnCancel.Hidden = !state;
                this.btnSend.Hidden = !state;
                this.img_bg.Hidden = true;
                this.viewTool.Hidden = true;
                if (state)
                {
                    // Opening stops the timer, shows the message, and makes the window 30 points
                    // taller downward (Y − 30, height + 30) at width 360, with Cancel and Send
                    // along the bottom.
                    stopTask();
                    this.txtMessage.Value = "";
                    this.txtMessage.Value = notify2.Content;
                    rect = this.Window.Frame;
                    rect.Y -= 30;
                    rect.Width = _cntWinWidth;
                    rect.Height += 30;
                    this.Window.SetFrame(rect, true, true);
                    this.btnCancel.SetFrameOrigin(new CGPoint(0, 0));
                    this.btnSend.SetFrameOrigin(new CGPoint(this.btnCancel.Frame.Width, 0));
                }
                else
                {
                    // 隐藏写
                    startTask("NotifyController.setReplayState");
                    this.txtMessage.Value = "";
                    // Collapsing keeps the upper edge in place: a 130-high window at Y 770 becomes
                    // 100 high at Y 800. The buttons move below the visible area.
                    rect.Y += (rect.Height - _cntWinNormalHeight);
                    rect.Width = _cntWinWidth;
                    rect.Height = _cntWinNormalHeight;
                    this.Window.SetFrame(rect, true, true);
                    this.btnCancel.SetFrameOrigin(new CGPoint(0, -1 * this.btnCancel.Frame.Height));
                    this.btnSend.SetFrameOrigin(new CGPoint(this.btnCancel.Frame.Width, -2 * this.btnSend.Frame.Height));
                }
                this.viewContent.SetFrameOrigin(new CGPoint((rect.Width - this.viewContent.Frame.Width) / 2, this.btnCancel.Frame.Height + 3).ToInt());
                this.lblMessage.Hidden = state;
                this.scrViewMessage.Hidden = !state;
                AirSocket.ShareInstance.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
                if  (state) {
                    // The window becomes key only if needed, so it is made key explicitly to put
                    // the cursor in the reply box.
                    this.Window.MakeKeyAndOrderFront(null);
                    this.Window.MakeFirstResponder(this.txtContent);
                }
            }catch(Exception ex){
                Log.Warning(ex,"NotifyController.setReplayState");
            }
        }

        /// <summary>
        /// Empty text does nothing. Notification, text and socket are copied to locals because
        /// CloseWindow clears the fields while replyAction is still running on its background
        /// thread.
        /// </summary>
        void btnSend_Action(object sender, EventArgs e)
        {
            var notify = _airNotify as AirNotify;
            var strtext = this.txtContent.Value;
            var socket = _socket;
            if (strtext.IsEmpty()) {
                return;
            }
            TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.SendReply, "", FunctionSucceed.None);
            ThreadManager.ShareInstance.Start("NotifyController.replyAction", () => {
                replyAction(socket, notify, strtext);
            });

            this.CloseWindow("NotifyController.btnSend_Action");
        }

        /// <summary>
        /// On failure, posts a custom notification with the formatted failure text, named after the
        /// notification's app or, failing that, the application. On success, it records a reply
        /// statistic built by getBehaviorAction.
        /// </summary>
        void replyAction(AirSocket socket, AirNotify notify, string replyText) {
            var result = socket.ClickReply(notify.Device, notify, replyText);
            if (!result) {
                try
                {
                    var appName = Common.GetApplicationName();
                    var notifyTitle = string.Format(ResourcesHelper.GetString("Notify_Reply_Fail_Text"), notify.Title, replyText);
                    if (notify.AppInfo != null && !notify.AppInfo.Name.IsEmpty())
                    {
                        appName = notify.AppInfo.Name;
                    }
                    socket.CreateCustomNotify(notify.Device, notifyTitle, appName);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex,"btnSend_Action");
                }
            }
            if (result)
            {
                TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.SendReplyStatus, FunctionSucceed.Succeed, getBehaviorAction(notify, _cntReplayKey));
            }
        }

        void btnCancel_Action(object sender, EventArgs e)
        {
            this.txtContent.Value = "";
            // Clears the draft and collapses the editor, which also restarts the auto-close timer.
            this.setReplayState(false);
        }

        void btnClearContent_Action(object sender, EventArgs e)
        {
            this.txtContent.Value = "";
        }
    
        /// <summary>
        /// Dispatches on the button's identifier, and an empty identifier is ignored. Reply and
        /// More keep the popup open; every other handled key closes it after acting.
        /// </summary>
        void btnTool_Activated(object sender, EventArgs e) {
            var btn = sender as NSButton;
            if (btn.Identifier.IsEmpty()) {
                return;
            }
            var notify = _airNotify as AirNotify;
            var key = btn.Identifier;
            if (key == _cntReplayKey) {
                TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyAction, getBehaviorAction(notify, key));
                setReplayState(true);
            } else if (key == _cntMoreKey) {
                popupMoreMenu(btn);
            } else if (key == _cntDisableKey) {
                disableApk(notify);
            } else if (key == _cntDismissKey) {
                TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyDismissAction, key);
                _socket.ClearSingleNotificationThread(notify.Device, notify);
            } else { 
                // Unrecognized keys are device actions. Phone notifications send the key
                // URL-encoded. Friend requests send accept as 1, refuse as 2, and anything else as
                // 0.
                if (notify.NotifyType == AirNotifyType.Phone) {
                    TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyAction, getBehaviorAction(notify, key));
                    _socket.ClickActionThread(notify.Device, notify, WebHelper.ShareInstance.UrlEncode(key));
                } else if (notify.NotifyType == AirNotifyType.FriendAdd) {
                    var aFrd = notify.Device as AirFriend;
                    var socket = _socket;
                    var action = 0;
                    if (key.Compare("accept")) {
                        action = 1;
                        TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.AllowAddFriend);
                    } else if (key.Compare("refuse")) {
                        action = 2;
                        TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.DenyAddFriend);
                    }
                    // The response arrives later on the main thread, so it uses the captured
                    // socket. A failed response posts a failure notification, and the main
                    // controller is refreshed either way.
                    _socket.ResponseOfAddFriendThread(aFrd.FriendID, action, new EventHandler<BooleanEventArgs>((object s1, BooleanEventArgs e1) => {
                        this.BeginInvokeOnMainThread(() =>{
                            try {
                                if (!e1.Result) {
                                    var notifies = socket.CreateFriendResultOfFail(aFrd);
                                    socket.OnCallBack(AirMsgType.SocketNotify, notifies);
                                }
                            AppDelegate.ShareDelegate.MC?.SendAction("refreshSystem", new object[] { e1.Result });
                                TDConnector.ShareInstance.Collect(null, AirModelKey.NotActionEvent, AirModelKey.ResponseAddFriendResult, e1.Result ? "1" : "0");
                            } catch (Exception ex) {
                                Log.Warning(ex,"NotifyController._socket.ResponseOfAddFriendThread");
                            }
                        });
                    }));
                }
            }
            if (key != _cntMoreKey && key != _cntReplayKey)
            {
                this.CloseWindow("NotifyController.btnTool_Activated");
            }
        }

        void chkNotAgain_Activated(object sender, EventArgs e)
        {
            // The checkbox state is saved to NotShowPushFailure and reported as "1" or "0".
            var check = this.chkNotAgain.State == NSCellStateValue.On;
            AirConfig.ShareInstance.NotShowPushFailure = check;
            TDConnector.ShareInstance.Collect(null, AirModelKey.Login, AirModelKey.AirSocketReConnectingNoHint, check ? "1" : "0");
        }

        /// <summary>
        /// Marks the app's blacklist entry on the device as blocked and saving, adding a new entry
        /// built from this notification if none exists. The "disable" action is then sent to the
        /// main controller with the ApkID, "1", the device and the notification.
        /// </summary>
        void disableApk(AirNotify notify) {
            try {
                TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyBlockAction, _cntDisableKey);
                if (notify.Device != null) {
                    if (notify.Device.BlackList.ContainsKey(notify.ApkID)) {
                        notify.Device.BlackList[notify.ApkID].IsSaving = true;
                        notify.Device.BlackList[notify.ApkID].State = true;
                    } else {
                        notify.Device.BlackList.Add(notify.ApkID, new AirNotify() {
                            ApkID = notify.ApkID,
                            Title = notify.AppInfo.Name,
                            AppInfo = notify.AppInfo,
                            State = true,
                            IsSaving = true
                        });
                    }
                }
                AppDelegate.ShareDelegate.MC?.SendAction("disable", new object[] { notify.ApkID, "1", notify.Device, notify });
            } catch (Exception ex) {
                Log.Warning(ex,"disableApk");
            }
        }

        void popupMoreMenu(NSButton sender) {
            NSMenu menu = null;
            if (menu == null) {
                var notify = _airNotify as AirNotify;
                string menuTitle = "";
                string menuAction = "";
                // Menu titles and keys are built from the same Actions list in the same order,
                // joined with '|'.
                var arrKeys = notify.Actions.Select(aa => aa.Key).ToList();
                var arrValues = notify.Actions.Select(aa => aa.Text).ToList();
                menuTitle = string.Join("|", arrValues);
                menuAction = string.Join("|", arrKeys);
                menu = WinHelper.CreatePopupMenu("btnPopup.menuitem",menuTitle, new EventHandler(btnPopup_MenuItemClick), -1, menuAction);
            }
            var menuLocation = sender.Superview.Frame.Location;
            var windowSize = sender.Window.Frame.Size;
            // X轴位置要调整
            menuLocation.X -= (menu.Size.Width - (windowSize.Width - menuLocation.X));
            var eventPopUp = NSEvent.OtherEvent(NSEventType.ApplicationDefined, new CGPoint(menuLocation.X, menuLocation.Y - 5),
                0, 0, sender.Window.WindowNumber, sender.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(menu, eventPopUp, sender);
        }

        /// <summary>
        /// Handles More-menu items just as the tool buttons handle these keys, and always closes
        /// the popup afterwards.
        /// </summary>
        void btnPopup_MenuItemClick(object sender, EventArgs e) {
            var notify = _airNotify as AirNotify;
            var key = (sender as tbNSMenuItem).MenuKey;
            if (key == _cntDisableKey) {
                disableApk(notify);
            } else if (key == _cntDismissKey) {
                TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyDismissAction, key);
                _socket.ClearSingleNotificationThread(notify.Device, notify);
            } else {
                var act = getBehaviorAction(notify, key);
                TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyAction, act);
                _socket.ClickActionThread(notify.Device, notify, WebHelper.ShareInstance.UrlEncode(key));
            }
            this.CloseWindow("NotifyController.btnPopup_MenuItemClick");
        }

        /// <summary>
        /// Builds JSON holding the notification's ApkID as "sku" and the given action as "action".
        /// It returns an empty string if building fails.
        /// </summary>
        string getBehaviorAction(AirNotify notify, string action) {
            string act = "";
            try {
                var obj = new JsonObject();
                obj.Add("sku", notify.ApkID);
                obj.Add("action", action);
                act = JsonParser.SaveString(obj);
            } catch (Exception ex) {
                Log.Warning(ex, "getBehaviorAction");
            }

            return act;
        }

        /// <summary>
        /// Records a close statistic by notification type; collected alerts also send push
        /// statistic "5". The notification is marked read before CloseWindow, because WhenClose
        /// clears _airNotify.
        /// </summary>
        void btnClose_Action(object sender, EventArgs e) {
            try {
                var notify = _airNotify as AirNotify;
                if (notify != null && notify.NotifyType == AirNotifyType.FriendAdd) {
                    TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.CloseFriendVerify);
                } else {
                    if (notify.NotifyType == AirNotifyType.Alert && notify.IsCollect) {
                        AirDataCollector.ShareInstance.SendPushClickStat(notify.MsgID, _socket.User.AccountId, _socket.DeviceID, "5");
                    }
                    TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.CloseNotification);
                }
            }catch(Exception ex) {
                Log.Warning(ex,"btnClose_Action");
            }
            hasRead = true;
            this.CloseWindow("NotifyController.btnClose_Action");
        }

        /// <summary>
        /// Set by the first click and never reset, so each popup acts on at most one click.
        /// </summary>
        bool _isMouseDown;
        void mouseDownEvent(object sender, EventArgs e) {

            if (!_isMouseDown)
            {
                _isMouseDown = true;
                lblMessage.Selectable = true;

                try
                {
                    var notify = _airNotify as AirNotify;
                    var mwController = AppDelegate.ShareDelegate.MC;
                    // Phone opens the app URL when not replying, otherwise the mirror view when
                    // enabled, otherwise the main window's notify view. Transfer, FriendResult and
                    // Custom each open their target and close. Alerts follow their link rules
                    // below.
                    switch (notify.NotifyType)
                    {
                        case AirNotifyType.Phone:
                            var url = AirConfig.ShareInstance.GetApkUrl(notify.ApkID);
                            if (!url.IsEmpty() && !this.IsBusy)
                            {
                                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
                                if (!this.IsBusy)
                                {
                                    this.CloseWindow("NotifyController.mouseDownEvent");
                                }
                            }
                            else if (AirConfig.ShareInstance.UseAirMirror == 1)
                            {
                                TDConnector.ShareInstance.Collect(null, AirModelKey.PopupNotification, AirModelKey.GotoAirMirrorFromNotificatin);
                                if (mwController != null)
                                {
                                    // 打开镜屏
                                    mwController.SendAction("Open_AirMirror", notify.Device);
                                }
                                _socket.OpenNotificationThread(notify.Device, notify);
                                if (!this.IsBusy)
                                {
                                    this.CloseWindow("NotifyController.mouseDownEvent");
                                }
                            }
                            else if (mwController != null)
                            {
                                mwController.SendAction("Open_Notify", notify);
                                this.CloseWindow("NotifyController.mouseDownEvent");
                            }
                            break;
                        case AirNotifyType.Transfer:
                            if (mwController != null)
                            {
                                mwController.SendAction("openFileTransfer", notify.Device);
                                this.CloseWindow("NotifyController.mouseDownEvent");
                            }
                            break;
                        case AirNotifyType.Alert:
                            // Alerts with a link either run the upgrade check or open
                            // ExtraLinkUrl, then close with reason ".3". Alerts without a link
                            // open the system notifications view and close, if a main controller
                            // exists.
                            if (!notify.LinkUrl.IsEmpty()) {
                                if (!notify.ActionKey.IsEmpty()) {
                                    if (notify.ActionKey.Compare("upgrade")) {
                                        AirHelper.CheckSoftUpdate(linkUrl:notify.LinkUrl);
                                    } else if (notify.ActionMethod.Compare("outside_browser")) {
                                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(notify.ExtraLinkUrl));
                                    }
                                } else {
                                    NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(notify.ExtraLinkUrl));
                                }
                            } else if (mwController != null) {
                                mwController.SendAction("openSystemNotify", "");
                                this.CloseWindow("NotifyController.mouseDownEvent");
                                break;
                            }
                            this.CloseWindow("NotifyController.mouseDownEvent.3");
                            break;
                        case AirNotifyType.FriendResult:
                            if (mwController != null)
                            {
                                mwController.SendAction("openSystemNotify", "");
                                this.CloseWindow("NotifyController.mouseDownEvent");
                            }
                            break;
                        case AirNotifyType.Custom:
                            if (notify.Action != null)
                            {
                                notify.Action.Invoke();
                                this.CloseWindow("NotifyController.mouseDownEvent");
                            }else if(notify.LinkUrl.IsNotEmpty())
                            {
                                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(notify.ExtraLinkUrl));
                                this.CloseWindow("NotifyController.mouseDownEvent");
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex,"mouseDownEvent");
                }
            }
        }
        #endregion
    }
}
