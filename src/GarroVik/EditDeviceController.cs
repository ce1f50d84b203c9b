/*
 * Runs a dialog that lets the user rename a device and edit its remark, then sends the change to
 * one of two server endpoints. AwakeFromNib sets up the window, controls, titles and handlers in a
 * fixed order. Pressing OK validates the trimmed inputs on the main thread, disables the buttons
 * and shows the spinner, then runs updateDeviceInfo on a worker started through ThreadManager. The
 * worker's integer result comes back through setStatus, which re-dispatches to the main thread,
 * re-enables the controls, and either closes the window on 1 or shows a tip chosen by the code.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using Newtonsoft.Json.Linq;
using ObjCRuntime;

namespace GarroVik
{
	[Register ("EditDeviceController")]
	public class EditDeviceController : NSWindowController
	{
        /// <summary>
        /// Device being edited: its Name and Remark seed the fields and decide whether OK has
        /// anything to send, and its DeviceID goes into the request.
        /// </summary>
        private AirDevice _device;
        GuidTipController _guidTip;
        /// <summary>
        /// Chooses the business or RS account, mode type and endpoint in updateDeviceInfo; only the
        /// device-and-flag constructor sets it.
        /// </summary>
        bool _isBiz = false;

        /// <summary>
        /// 窗体是否已经被关闭
        /// </summary>
        public bool IsClosedWindow { get; set; }
        public EditDeviceController(IntPtr handle) : base(handle)
        {
        }

        // Called when created from unmanaged code
        [Export("initWithCoder:")]
        public EditDeviceController(NSCoder coder) : base(coder)
        {
        }

		/// <summary>
		/// Created on first use and then kept, so every validation tip in btnOk_Activated goes
		/// through one instance; setStatus uses GuidTipController.Shares instead.
		/// </summary>
		GuidTipController guidTip{
			get{
				if (_guidTip == null) {
					_guidTip = new GuidTipController();
				}
				return _guidTip;
			}
		}
		// Call to load from the XIB/NIB file
		public EditDeviceController (AirDevice device, bool isBiz) : base ("EditDevice")
		{
            // initControls dereferences _device, so this constructor must receive a non-null
            // device before the window is loaded.
            _isBiz = isBiz;
            _device = device;
		}
		// Shared initialization code
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
            // An exception in any step is logged as a warning and the steps after it are skipped,
            // so a failure in initWindows leaves the window without control styling, titles or
            // button handlers.
            try
			{
				using (var pool = new NSAutoreleasePool ()) {
					initWindows ();
					initControls ();
					initControlImages ();
					initControlTitles ();
					initControlActions ();
                }
			}catch(Exception err){
				Log.Warning (err, "EditDeviceController.AwakeFromNib");
			}
		}

        //Strongly typed window accessor
        public new EditDevice Window
        {
            get { return (EditDevice)base.Window; }
        }
        void initControls()
        {
            // The name and remark containers are treated as WhiteView to get a 2-point corner
            // radius and an outer border.
            WhiteView viewControl = viewName.ToObject<WhiteView>();
            viewControl.CornerRadius = 2;
            viewControl.DrawOuterBorder = true;
            WhiteView viewRemarks = viewRemark.ToObject<WhiteView>();
            viewRemarks.CornerRadius = 2;
            viewRemarks.DrawOuterBorder = true;

            lblName.TextColor = ThemeColor.BlackTextColor;
            lblRemark.TextColor = ThemeColor.BlackTextColor;
            txtName.TextColor = ThemeColor.BlackTextColor;
            txtRemark.TextColor = ThemeColor.BlackTextColor;
			// The name field gets a CustomTextFieldFormatter built with 40; the remark gets a
			// delegate with MaximumLength 1024, the same bound btnOk_Activated enforces by
			// truncating.
			txtName.Formatter = new CustomTextFieldFormatter(txtName, 40);

            txtName.StringValue = _device.Name;
            txtRemark.Value = _device.Remark;
            var delPoint = new TBTextViewDelegate(txtRemark);
            delPoint.MaximumLength = 1024;


            var editText = txtName.ToObject<ActionTextField>();
            editText.CanChangeRange = true;
            // With Control held, key codes 36 and 76 are reported as handled and consumed; every
            // other key equivalent returns false and passes on.
            editText.KeyEquivalentEvent += (theEvent) =>
            {
                if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask))
                {
                    switch (theEvent.KeyCode)
                    {
                        case 36:
                        case 76:
                            return true;
                    }
                }
                return false;
            };
            // Shift+Enter is consumed, so no line break is inserted into the name; plain Enter and
            // every other command return false and get default handling.
            txtName.DoCommandBySelector  = (control, textView, commandSelector) =>
            {
                switch (commandSelector.Name)
                {
                    case "insertNewlineIgnoringFieldEditor:":    // shift+enter
                        return true;
                    case "insertNewline:":    // enter
                        return false;
                    default:
                        return false;
                }
            };
            // btnOk becomes the default button, so Return activates it unless the handlers above
            // consume the key first.
            Window.DefaultButtonCell = btnOk.Cell;
        }

        void initControlImages()
        {

        }

        void initControlActions()
        {
            btnOk.Activated += btnOk_Activated;
            btnCancel.Activated += btnCancel_Activated;
        }
        void btnCancel_Activated(object sender, EventArgs e)
        {
            closeWindow();
        }
        /// <summary>
        /// Checks run in a fixed order, and each failure shows a tip over viewMain and returns
        /// without sending: empty name, then no change, emoji in the name, forbidden characters in
        /// the name, emoji in the remark, forbidden characters in the remark.
        /// </summary>
        void btnOk_Activated(object sender, EventArgs e)
        {
            var name = txtName.StringValue.Trim();
            var remark = txtRemark.Value.Trim();
           
            if (name.IsEmpty())
            {
                guidTip.ShowTip("saveDeviceName", viewMain,
                                    "biz_modify_device_name_empty".LocalString());
                return;
            }
            // When both trimmed values equal the device's current ones there is nothing to save,
            // so the window closes without a request; for example, a name "Desk " trims to match a
            // stored "Desk".
            if (name.Compare(_device.Name) && remark.Compare(_device.Remark))
            {
                closeWindow();
                return;
            }
            if (name.IsNotEmpty() && name.ContainsEmoji())
            {
                guidTip.ShowTip("saveDeviceName", viewMain,
                                "pay_coupon_error_5".LocalString(), 2, null);

                // Focus returns to the name field and, once a field editor exists, the selection
                // collapses to the end of the text, for example to index 5 for a five-character
                // name.
                Window.MakeFirstResponder(txtName);
                if (txtName.CurrentEditor != null)
                {
                    txtName.CurrentEditor.SelectedRange = new NSRange(txtName.StringValue.Length, 0);
                }
                return;
            }

            // The tip shows the spaced list, but Replace strips the spaces before IndexOfAny, so a
            // space itself is allowed. The name is checked after ToDBC; for example, "a/b" fails
            // at index 1.
            var specialChar = @"/ \ : * < > | ? ' "" = ; , &";
            if(name.ToDBC().IndexOfAny(specialChar.Replace(" ", "").ToCharArray()) >= 0)
            {
                var msg = string.Format("no_special_char_common".LocalString(), specialChar);
                guidTip.ShowTip("saveDeviceName", viewMain,
                                msg, 2, null);
                Window.MakeFirstResponder(txtName);
                if (txtName.CurrentEditor != null)
                {
                    txtName.CurrentEditor.SelectedRange = new NSRange(txtName.StringValue.Length, 0);
                }
                return;
            }

            if (remark.IsNotEmpty() && remark.ContainsEmoji())
            {
                guidTip.ShowTip("saveDeviceName", viewMain,
                                "pay_coupon_error_5".LocalString(), 2, null);

                Window.MakeFirstResponder(txtRemark);
                return;
            }
            // The remark has a shorter list: only /, \, <, > and & are rejected, again with the
            // spaces removed first.
            specialChar = @"/ \ < >  &";
            if (remark.IsNotEmpty() && remark.ToDBC().IndexOfAny(specialChar.Replace(" ","").ToCharArray()) >= 0)
            {
                var msg = string.Format("no_special_char_common".LocalString(), specialChar);
                guidTip.ShowTip("saveDeviceName", viewMain,
                                msg, 2, null);
                Window.MakeFirstResponder(txtRemark);
                return;
            }

            if (remark.Length > 1024)
            {
                remark = remark.Substring(0, 1024);
            }
            // Disables both buttons and starts the spinner before the request; the worker's
            // callback reverses this through setStatus(false, code).
            setStatus(true);
            ThreadManager.Shares.Start("updateDeviceInfo", () =>
            {
                updateDeviceInfo(_device.DeviceID, name, remark, _isBiz, result =>
                {
                    setStatus(false, result);
                });
            });
        }

        /// <summary>
        /// Callable from any thread: off the main thread it re-posts itself with the same arguments
        /// and returns, so every UI change below happens on the main thread.
        /// </summary>
        void setStatus(bool state,int? code = null)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(()=>setStatus(state,code));
                return;
            }


            progress.Hidden = !state;
            if (state)
            {
                progress.StartAnimation(null);
            }
            else
            {
                progress.StopAnimation(null);
            }
            btnOk.Enabled = !state;
            btnCancel.Enabled = !state;
            // A null code only toggles the busy state. Otherwise 1 closes the window, -1 (set by
            // updateDeviceInfo on a request error) shows the load-failure tip, -99 shows the
            // name-exists tip, and anything else, including 0, shows the generic update failure.
            if (code != null)
            {

                if (code == 1)
                {
                    closeWindow();
                }
                else if(code == -1)
                {

                    GuidTipController.Shares.ShowTip("setStatus", viewMain,"load_fail_description".LocalString(),1);

                }
                else if(code == -99)
                {
                    GuidTipController.Shares.ShowTip("setStatus", viewMain, "device_name_exist_tips".LocalString(),1);

                }
                else
                {
                    GuidTipController.Shares.ShowTip("setStatus", viewMain,"common_update_fail".LocalString(),1);

                }
            }
        }

        /// <summary>
        /// Runs synchronously on the calling worker. It picks the account id by isBiz and builds
        /// JSON with the device id, name, note, account id and a fixed modetype of 2. It then
        /// encrypts the compact JSON text and sends it as the q query parameter to the business or
        /// RS update URL.
        /// </summary>
        void updateDeviceInfo(string deviceId, string name, string remark, bool isBiz, Action<int> action)
        {
            var accountId = isBiz ? AirSocket.Shares.BizUser.AccountId : AirSocket.Shares.RSUser.AccountId;
            var modeTypeIsBiz = isBiz ? AirHelper.Biz_Mode_Type : AirHelper.RS_Mode_Type;

            JObject json = new JObject();
            json.Add(CommonKeys.device_id, deviceId);
            json.Add(CommonKeys.devicename, name);
            json.Add(CommonKeys.note, remark);
            json.Add(CommonKeys.accountid, accountId);
            json.Add(CommonKeys.modetype, 2);

            // Stays 0 when the request succeeds but no JSON object can be obtained; setStatus
            // treats 0 as a generic failure.
            var code = 0;
            var content = json.ToString(Newtonsoft.Json.Formatting.None);
            content = AirHelper.GetEncryptString(content, AirCommon.Get_Business_Key);
            var modiftyUrl = $"{(isBiz ? AirSetting.UrlUpdateDeviceInfo : AirRSUrls.UrlUpdateRSDeviceInfo)}?q={content}";
            ExecuteResult result = WebHelper.Shares.GetString(modiftyUrl, "", modeTypeIsBiz);
            if (result.NoError)
            {
                // Uses the result's parsed JSON when present, otherwise parses its text;
                // GetCodeValue gives the code passed back to setStatus.
                JsonObject dic = result.JsonObject ?? JsonParser.ParseString(result.ToString());
                if (dic != null)
                    code = dic.GetCodeValue();
            }
            else
            {
                code = -1;
            }

            action?.Invoke(code);
        }

        /// <summary>
        /// Titles are set before SizeToFit so each button is measured with its final text; the
        /// buttons are then laid out right to left from the window's right edge.
        /// </summary>
        void initControlTitles()
        {
            lblName.StringValue = "Setting_Header_Device_Title".LocalString();
            lblRemark.StringValue = "Common_remark_title".LocalString();
            btnCancel.Title = ResourceStringKey.Common_Cancel;
            btnOk.Title = ResourceStringKey.Common_OK;

            btnCancel.SizeToFit();
            btnOk.SizeToFit();

            //修改取消、确定按钮的位置
            var rcFrame = Window.Frame;
            // Each button is 90 wide or its fitted width plus 10, whichever applies: a fitted 64
            // becomes 90, and a fitted 120 becomes 130.
            var nBtnOkWidth = btnOk.Frame.Width;
            if(nBtnOkWidth <90)
            {
                nBtnOkWidth = 90;
            }
            else
            {
                nBtnOkWidth += 10;
            }
            // OK sits 14 from the right edge at y 20 and is 24 tall; in a 400-wide window a
            // 90-wide OK starts at x 296.
            btnOk.Frame = new CGRect(rcFrame.Width - nBtnOkWidth - 14, 20, nBtnOkWidth, 24).ToInt();


            var nBtnCancelWidth = btnCancel.Frame.Width;
            if (nBtnCancelWidth < 90)
            {
                nBtnCancelWidth = 90;
            }
            else
            {
                nBtnCancelWidth += 10;
            }
            // Cancel is placed directly left of OK's final frame, so OK must be laid out first; in
            // the example Cancel starts at 206.
            btnCancel.Frame = new CGRect(btnOk.Frame.Left - nBtnCancelWidth, 20, nBtnCancelWidth, 24).ToInt();

            // The spinner sits 10 left of Cancel and is centred vertically in the 24-high button
            // row: a 16-high spinner gets y 20 + 4 = 24.
            progress.Frame = new CGRect(btnCancel.Frame.Left - progress.Frame.Width - 10, 20+(24 - progress.Frame.Height) / 2
                 , progress.Frame.Width, progress.Frame.Height).ToInt();

        }

        /// <summary>
        /// Sets up a movable, shadowed, transient window with the system title bar hidden, then
        /// adds a custom title view and viewMain as its content; viewMain also anchors every tip
        /// this controller shows.
        /// </summary>
        void initWindows()
        {
            try
            {
                var win = Window;
                //修改window默认属性
                win.AcceptsMouseMovedEvents = true;
                win.Level = NSWindowLevel.Normal;
                win.HasShadow = true;
                win.IsOpaque = false;
                win.MovableByWindowBackground = true;
                win.Title = "";
                win.Identifier = "editDevice";
                win.CollectionBehavior = NSWindowCollectionBehavior.Transient;
                win.HideTitleBar();
                win.UseAquaAppearnce();
                win.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
                win.StandWindowButtonHide(NSWindowButton.ZoomButton);
                // The hidden close button is given btnClose_Activated, which leads to closeWindow.
                win.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);
                ShouldCascadeWindows = false;
                Window.BackgroundColor = ThemeColor.White;
                //初始化titleview

                TBTitleView titleview = new TBTitleView(Window.Frame.Size, 30, StandWindowButtonEnum.Close)
                {
                    DrawLeftBar = false,
                    DrawLogoImage = false,
                    DrawTitleBar = false,
                    TitleBackgroundImage = "top-business.png",
                    BackgroundColor = ThemeColor.White,
                    CornerRadius = 4,
                    Title = "edit_note".LocalString(),
                    TitleFont = ThemeFont.SystemFontOfSize(13),
                    TitleColor = ThemeColor.BlackTextColor
                };
                titleview.ButtonRect = titleview.NormalButtonRect;
                win.ToObject<tbNSWindow>().SetTitleView(titleview);

                //加载view
                Window.ContentView.AddSubview(viewMain);
            }
            catch (Exception err)
            {
                Log.Warning(err, "initWindow");
            }
        }
        void btnClose_Activated(object sender, EventArgs e)
        {
            closeWindow();
        }
        /// <summary>
        /// Ends the sheet through AppDelegate, sets IsClosedWindow and ReleasedWhenClosed, then
        /// closes. Cancel, the close button, a save with no changes and a result code of 1 all end
        /// here.
        /// </summary>
        void closeWindow()
        {
            AppDelegate.Shares.EndSheet(Window);
            IsClosedWindow = true;
            Window.ReleasedWhenClosed = true;
            Window.Close();
        }
        public void CloseWindow()
        {
            closeWindow();
        }

        [Outlet]
        AppKit.NSButton btnCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnOk { get; set; }

        [Outlet]
        AppKit.NSTextField lblName { get; set; }

        [Outlet]
        AppKit.NSTextField lblRemark { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator progress { get; set; }

        [Outlet]
        AppKit.NSTextField txtName { get; set; }

        [Outlet]
        AppKit.NSTextView txtRemark { get; set; }

        [Outlet]
        AppKit.NSView viewMain { get; set; }

        [Outlet]
        AppKit.NSView viewName { get; set; }

        [Outlet]
        AppKit.NSView viewRemark { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and nulls it, so later access finds null rather
        /// than a disposed object.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnCancel != null) {
                btnCancel.Dispose();
                btnCancel = null;
            }

            if (btnOk != null) {
                btnOk.Dispose();
                btnOk = null;
            }

            if (lblName != null) {
                lblName.Dispose();
                lblName = null;
            }

            if (lblRemark != null) {
                lblRemark.Dispose();
                lblRemark = null;
            }

            if (progress != null) {
                progress.Dispose();
                progress = null;
            }

            if (txtName != null) {
                txtName.Dispose();
                txtName = null;
            }

            if (txtRemark != null) {
                txtRemark.Dispose();
                txtRemark = null;
            }

            if (viewMain != null) {
                viewMain.Dispose();
                viewMain = null;
            }

            if (viewName != null) {
                viewName.Dispose();
                viewName = null;
            }

            if (viewRemark != null) {
                viewRemark.Dispose();
                viewRemark = null;
            }
        }
	}
}
