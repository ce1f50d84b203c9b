/*
 * Shows a password prompt as a sheet and reports the result through the callback passed to the
 * constructor: (1, password) on OK, and (0, "") on Cancel or the close button. The window then
 * closes and the sheet ends. On load, AwakeFromNib sets the window chrome, lays out the buttons
 * from their localized titles, loads the eye images, wires the actions and styles the controls.
 * The password lives in two overlapping fields, one secure and one plain, and the eye button swaps
 * which one is visible. When skipping is allowed, a hint label is shown and the window grows to
 * fit it; otherwise the content height is fixed at 150.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;
namespace GarroVik
{
    /// <summary>
    /// Window class backing the nib; the controller's Window property casts to it, so the nib must
    /// create this type.
    /// </summary>
    [Register("InputSOSPassword")]
    public class InputSOSPassword : tbNSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public InputSOSPassword (IntPtr handle) : base (handle)
        {
        }
        [Export("initWithCoder:")]
        public InputSOSPassword (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();

        }

        #endregion
    }
    [Register("InputSOSPasswordController")]
    public class InputSOSPasswordController : NSWindowController
    {
        /// <summary>
        /// Receives 1 and the entered text on OK, or 0 and an empty string otherwise; when null,
        /// the window just closes.
        /// </summary>
        private Action<int, string> _callback;
        /// <summary>
        /// When true, the hint label is shown and its measured height can enlarge the window.
        /// </summary>
        bool _canSkipPwd = false;
        public InputSOSPasswordController(IntPtr handle)
            : base (handle)
        {
        }
        [Export ("initWithCoder:")]
        public InputSOSPasswordController (NSCoder coder)
            : base (coder)
        {}
        /// <summary>
        /// Loads the nib named InputSOSPassword; setup then happens in AwakeFromNib, not here.
        /// </summary>
        public InputSOSPasswordController(Action<int, string> action, bool canSkipPwd):base("InputSOSPassword")
        {
            _callback = action;
            _canSkipPwd = canSkipPwd;
        }

        #region Override Methods
        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();
            
            // Setup runs in an autorelease pool, so native objects created during it are released
            // when the block ends.
            using (new NSAutoreleasePool ()) {
                initWindow ();

                initControlTitles ();
                initControlImages ();
                initControlActions ();
                initControls ();
            }
        }
        #endregion
        /// <summary>
        /// Casts the base window, so the cast throws if the nib's window is of another type.
        /// </summary>
        public new InputSOSPassword Window {
            get { return (InputSOSPassword)base.Window; }
        }

        void initWindow()
        {
            // Only the close button stays visible, and pressing it is treated the same as Cancel.
            Window.StandWindowButtonHide (NSWindowButton.MiniaturizeButton);
            Window.StandWindowButtonHide (NSWindowButton.ZoomButton);
            Window.StandardWindowButton (NSWindowButton.CloseButton).Activated += closeWindow_Activated;
            Window.MovableByWindowBackground = true;
            Window.CenterToOwner = true;
            Window.StyleMask |= NSWindowStyle.FullSizeContentView;
        }
        void closeWindow_Activated (object sender, EventArgs e)
        {
            if (_callback != null) {
                _callback (0, "");
            }
            closeWindow ();
        }
        void initControls()
        {
            var wPwd = viewPwd.ToObject<WhiteView> ();
            wPwd.CornerRadius = 4;
            wPwd.DrawOuterBorder = true;
            txtSPwd.BecomeFirstResponder ();

            ((tbButton)btnOk).SetStyle (true, "4,4,4,4", ThemeColor.White,
                ThemeColor.DarkGray, true,
                ResourcesHelper.GetImage ("Button_Normal_Blue.png"),
                ResourcesHelper.GetImage ("Button_Normal_Blue.png"),
                ResourcesHelper.GetImage ("Button_Alternate_Business.png"));

            ((tbButton)btnCancel).SetStyle (true, "4,4,4,4", ThemeColor.BlackTextColor,
                ThemeColor.DarkGray, true,
                ResourcesHelper.GetImage ("Button_Normal_White.png"),
                ResourcesHelper.GetImage ("Button_Normal_White.png"),
                ResourcesHelper.GetImage ("Button_Normal_White.png"));
        }
        /// <summary>
        /// Lays the buttons out right to left at y 14 with height 28: Cancel sits 20 from the right
        /// edge and OK sits 10 to its left. Each is 80 wide unless its fitted title is wider, in
        /// which case it is the title width plus 20, and OK keeps Cancel's width unless its own
        /// title exceeds 80. E.g. in a 400-wide window with short titles, Cancel is at x 300 and OK
        /// at 210.
        /// </summary>
        void initControlTitles()
        {
            btnOk.Title = ResourceStringKey.Common_OK;
            btnCancel.Title = ResourceStringKey.Common_Cancel;
            btnCancel.SizeToFit ();
            var r = Window.Frame;
            var bR = btnCancel.Frame;
            nfloat w = 80;
            nfloat x = 0;
            if (bR.Width > 80) {
                w = bR.Width + 20;
            }
            x = (r.Width - w - 20);
            btnCancel.Frame = new CGRect (x, 14, w, 28);
            btnOk.SizeToFit ();
            bR = btnOk.Frame;

            if (bR.Width > 80) {
                w = bR.Width + 20;
            }
            x = x - w - 10;
            btnOk.Frame = new CGRect (x, 14, w, 28);

            lblDescript.Hidden = !_canSkipPwd;
            if (_canSkipPwd) {
                lblDescript.SetAttribute ("#{0} 若忘记密码，请直接点击【确定】，等待对方接受连接请求。",
                    ThemeColor.GrayTextColor,
                    ThemeFont.SystemFontOfSize (12f), "*", ThemeColor.Red, ThemeFont.SystemFontOfSize (13f));
                // The hint is measured at a fixed width of 295, and only height beyond the label's
                // nib height is added to the window. The label is then placed so its top edge sits
                // 6 points below the bottom of the password view.
                var lR = lblDescript.Frame;
                nfloat lWidth = 295;
                var size = lblDescript.TextBounds (lWidth, 1000);
                nfloat offH = size.Height - lR.Height;
                if (offH > 0) {
                    var wR = Window.ContentView.Frame.Size;
                    Window.SetContentSize (new CGSize (wR.Width, wR.Height + offH));
                }
                lblDescript.Frame = new CGRect (lR.Left, viewPwd.Frame.Y - size.Height - 6, lWidth, size.Height);
           } else {
                // Without the hint, the content height is forced to 150 whatever the nib set.
                var wR = Window.ContentView.Frame.Size;
                Window.SetContentSize (new CGSize (wR.Width, 150));
           }


        }
        void initControlImages()
        {
            btnEye.Image = NSImageExtension.LocalImage ("closedeye_b.tiff");
            btnEye.AlternateImage = NSImageExtension.LocalImage ("openeye_b.tiff");
        }
        void initControlActions()
        {
            btnOk.Activated += btnOk_Activated;
            btnCancel.Activated += btnCancel_Activated;
            btnEye.Activated += btnEye_Activated;
        }

        /// <summary>
        /// Off shows the secure field and On shows the plain one; the field being shown first
        /// copies its text from the other, so nothing typed is lost.
        /// </summary>
        void btnEye_Activated (object sender, EventArgs e)
        {
            if (btnEye.State == NSCellStateValue.Off) {
                txtSPwd.StringValue = txtPwd.StringValue;
                txtPwd.Hidden = true;
                txtSPwd.Hidden = false;
                txtSPwd.BecomeFirstResponder ();
            } else {
                txtPwd.StringValue = txtSPwd.StringValue;
                txtPwd.Hidden = false;
                txtSPwd.Hidden = true;
                txtPwd.BecomeFirstResponder ();
            }
        }

        void btnCancel_Activated (object sender, EventArgs e)
        {
            if (_callback != null) {
                _callback (0, "");
            }
            closeWindow ();
        }

        /// <summary>
        /// The secure field's value is the one reported, so when the plain field is visible its
        /// text is copied in first.
        /// </summary>
        void btnOk_Activated (object sender, EventArgs e)
        {
            if (btnEye.State == NSCellStateValue.On) {
                txtSPwd.StringValue = txtPwd.StringValue;
            }
            string spwd = txtSPwd.StringValue;
            if (_callback != null) {
                _callback (1, spwd);
            }
            closeWindow ();
        }
        /// <summary>
        /// OK, Cancel and the close button all end here after the callback; the window is closed
        /// and the sheet ended through the app delegate.
        /// </summary>
        void closeWindow()
        {
            Window.ReleasedWhenClosed = true;
            Window.Close ();
            AppDelegate.ShareDelegate.EndSheet (Window);
        }
        
        #region Designer Outlets
        [Outlet]
        AppKit.NSButton btnCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnEye { get; set; }

        [Outlet]
        AppKit.NSButton btnOk { get; set; }

        [Outlet]
        AppKit.NSTextField lblDescript { get; set; }

        [Outlet]
        AppKit.NSTextField txtPwd { get; set; }

        [Outlet]
        AppKit.NSSecureTextField txtSPwd { get; set; }

        [Outlet]
        AppKit.NSView viewPwd { get; set; }

        /// <summary>
        /// Disposes and nulls each outlet that is set.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (btnOk != null) {
                btnOk.Dispose ();
                btnOk = null;
            }

            if (btnCancel != null) {
                btnCancel.Dispose ();
                btnCancel = null;
            }

            if (btnEye != null) {
                btnEye.Dispose ();
                btnEye = null;
            }

            if (txtSPwd != null) {
                txtSPwd.Dispose ();
                txtSPwd = null;
            }

            if (txtPwd != null) {
                txtPwd.Dispose ();
                txtPwd = null;
            }

            if (viewPwd != null) {
                viewPwd.Dispose ();
                viewPwd = null;
            }

            if (lblDescript != null) {
                lblDescript.Dispose ();
                lblDescript = null;
            }
        }
        #endregion
    }
}
