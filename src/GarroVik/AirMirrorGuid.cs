/*
 * Shows a horizontally paged guide in a borderless-looking window loaded from the "AirMirrorGuid"
 * nib. AirMirrorGuid is the window type, and AirMirrorGuidController drives it through one lazily
 * created shared instance. On AwakeFromNib the controller puts a rounded background view behind
 * the window's content, styles the labels and watches the guide's clip view for bounds changes.
 * The arrow buttons animate the clip view in 216-point steps. Each scroll then fires the bounds
 * notification, which turns the arrows on or off to match the position. Dispose closes the window
 * and clears the shared instance, so the next ShareGuid call builds a new controller.
 */
using System;
using System.Linq;
using System.Text;
using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;

namespace GarroVik
{
    /// <summary>
    /// The window type the controller casts to. It adds nothing beyond tbNSWindow, and its
    /// Initialize is empty.
    /// </summary>
    [Register("AirMirrorGuid")]
    public class AirMirrorGuid : tbNSWindow
    {
        #region Ctor
        #region Designated constructers

        public AirMirrorGuid()
        {
            this.Initialize();
        }
        // Called when created from unmanaged code
        public AirMirrorGuid(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AirMirrorGuid(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        #endregion
        #endregion

        #region Initialize
        // Shared initialization code
        void Initialize()
        {

        }
        #endregion

        #region Ctor
        void ReleaseDesignerOutlets()
        {
            
        }
        #endregion
    }

    [Register("AirMirrorGuidController")]
    public class AirMirrorGuidController : NSWindowController, IDisposable
    {
        #region UI
        [Outlet]
        NSButton btnClose { get; set; }

        [Outlet]
        NSButton btnLeft { get; set; }

        [Outlet]
        NSButton btnRight { get; set; }

        [Outlet]
        NSTextField lblTip { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSScrollView scrvGuid { get; set; }

        [Outlet]
        NSView viewGuid { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }
            if (btnLeft != null)
            {
                btnLeft.Dispose();
                btnLeft = null;
            }
            if (btnRight != null)
            {
                btnRight.Dispose();
                btnRight = null;
            }
            if (lblTip != null)
            {
                lblTip.Dispose();
                lblTip = null;
            }
            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }
            if (scrvGuid != null)
            {
                scrvGuid.Dispose();
                scrvGuid = null;
            }
            if (viewGuid != null)
            {
                viewGuid.Dispose();
                viewGuid = null;
            }
        }
        #endregion

        #region SharedInstance
        /// <summary>
        /// The single controller that ShareGuid hands out. It is null until first use and again
        /// after Dispose.
        /// </summary>
        static AirMirrorGuidController _instance;
        static Object _locker = new Object();

        /// <summary>
        /// 共享
        /// </summary>
        public static AirMirrorGuidController ShareGuid
        {
            get
            {
                // The lock covers both the check and the creation, so concurrent first calls still
                // create only one controller.
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new AirMirrorGuidController();
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Declared with new, so this runs when called on an AirMirrorGuidController or through
        /// IDisposable. Through an NSObject-typed reference the base Dispose runs instead, which
        /// skips Close and leaves _instance set.
        /// </summary>
        public new void Dispose()
        {
            this.Close();
            base.Dispose();
            _instance = null;
        }
        #endregion

        #region Ctor
        #region Designated constructers

        // Called when created from unmanaged code
        public AirMirrorGuidController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AirMirrorGuidController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public AirMirrorGuidController() : base("AirMirrorGuid")
        {
            Initialize();
        }
        #endregion

        // Shared initialization code
        void Initialize()
        {

        }

        // Strongly typed window accessor
        public new AirMirrorGuid Window
        {
            get
            {
                // Reading base.Window loads the "AirMirrorGuid" nib on first use. The cast throws
                // if the nib's window is not an AirMirrorGuid.
                return (AirMirrorGuid)base.Window;
            }
        }
        #endregion

        #region AwakeFromNib
        /// <summary>
        /// 加载时创建窗口
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // initControls needs every outlet connected, and that is only true from AwakeFromNib
            // on.
            this.initControls();
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        void initControls()
        {
            // Inserts viewGuid into the window's frame view, the superview of ContentView, below
            // its first subview. The rounded background is then drawn beneath the existing content
            // and chrome. This needs viewGuid already connected and the frame view to have at
            // least one subview.
            this.Window.ContentView.Superview.AddSubview(this.viewGuid, NSWindowOrderingMode.Below, this.Window.ContentView.Superview.Subviews[0]);

            this.Window.AcceptsMouseMovedEvents = true;
            this.Window.MovableByWindowBackground = true;
            this.Window.Title = "";
            this.Window.Center();
            // Cascading is turned off, so the position set by Center is not offset the way
            // cascading would.
            this.ShouldCascadeWindows = false;

            ((WhiteView)this.viewGuid).BackgroundColor = ThemeColor.NSViewBackgroundColor;
            ((WhiteView)this.viewGuid).CornerRadius = 4f;


            ((tbSpecialButton)this.btnClose).CanMouseDownBackground = false;
            ((tbSpecialButton)this.btnClose).CanMouseHoverBackground = false;
            ((tbSpecialButton)this.btnClose).MouseHoverImage = ResourcesHelper.GetImage("btn_close-h.png");
            ((tbSpecialButton)this.btnClose).MouseExitImage = ResourcesHelper.GetImage("btn_close.png");

            this.lblTitle.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Guid_Title");
            this.lblTip.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Guid_Tip");

            this.lblTitle.TextColor = ThemeColor.BlackTextColor;
            this.lblTip.TextColor = ThemeColor.DarkGray;

            // Keeps the scrollers always visible instead of hiding them when idle.
            this.scrvGuid.AutohidesScrollers = false;

            //监控滚动视图的滚动情况
            NSNotificationCenter.DefaultCenter.AddObserver(this, new ObjCRuntime.Selector("scrvGuidBoundsDidChange:"), "NSViewBoundsDidChangeNotification", this.scrvGuid.ContentView);


            //关闭按钮
            this.btnClose.Activated += (sender, e) =>
            {
                // Close only hides the window. The controller and _instance stay alive, so
                // ShareGuid later returns this same controller.
                this.Close();
            };

            //左箭头
            this.btnLeft.Activated += btnLeft_Activated;

            //右箭头
            this.btnRight.Activated += btnRight_Activated;

            // The guide opens at x = 0, where there is nothing to the left. Later arrow states
            // come from scrvGuidBoundsDidChange.
            this.btnLeft.Enabled = false;
        }


       
        /// <summary>
        /// The selector string must match the one passed to AddObserver. Otherwise the clip view's
        /// bounds notifications reach no method and the arrows never update.
        /// </summary>
        [Export("scrvGuidBoundsDidChange:")]
        private void scrvGuidBoundsDidChange(NSNotification sender)
        {
            if (sender != null && sender.Object != null)
            {
                NSClipView v = sender.Object as NSClipView;
                if (v != null)
                {
                    CGRect bounds = v.Bounds;
                    var w = v.DocumentRect.Width;
                    // The three cases use a 1-point tolerance for fractional positions. For
                    // example, with a document 648 wide and a clip 216 wide: X = 0 turns only left
                    // off, X = 432 gives Right = 648 and turns only right off, and X = 216 turns
                    // both on.
                    if (Math.Abs(bounds.X) < 1f)
                    {
                        this.btnLeft.Enabled = false;
                        this.btnRight.Enabled = true;
                    }
                    else if (Math.Abs((bounds.Right) - w) < 1f)
                    {
                        this.btnLeft.Enabled = true;
                        this.btnRight.Enabled = false;
                    }
                    else
                    {
                        this.btnLeft.Enabled = true;
                        this.btnRight.Enabled = true;
                    }
                }
            }
        }
       
        #endregion
        /// <summary>
        /// Steps back by one 216-point page, counted from the right end of the document. With w =
        /// 648, a clip width of 216 and X = 432: iPage = floor(216 / 216) = 1 and X = 648 − 216 −
        /// 216 = 216. From X = 216: iPage = 2 and X = 0.
        /// </summary>
        void btnLeft_Activated(object sender, EventArgs e)
        {
            NSClipView v = this.scrvGuid.ContentView;
            CGRect bounds = v.Bounds;
            var w = v.DocumentRect.Width;
            int iPage = (int)Math.Floor((w - bounds.X) / 216);
            bounds.X = w - bounds.Width - iPage * 216;

            // Inside the group, the animator proxy moves the origin over 0.5 s with
            // ease-in-ease-out. The bounds changes post notifications, which update the arrows as
            // the view moves.
            NSAnimationContext.BeginGrouping();
            NSAnimationContext.CurrentContext.Duration = 0.5;
            NSAnimationContext.CurrentContext.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
            (v.Animator as NSView).SetBoundsOrigin(bounds.Location);
            NSAnimationContext.EndGrouping();
        }

        /// <summary>
        /// Snaps the left edge to the page boundary at or before the current right edge. With X = 0
        /// and width 216: Right = 216, iPage = 1 and X = 216. With an unaligned X = 100: Right =
        /// 316, iPage = 1 and X = 216, which is the next boundary.
        /// </summary>
        void btnRight_Activated(object sender, EventArgs e)
        {
            NSView v = this.scrvGuid.ContentView;
            CGRect bounds = v.Bounds;
            int iPage = (int)Math.Floor(bounds.Right / 216);
            bounds.X = iPage * 216;

            NSAnimationContext.BeginGrouping();
            NSAnimationContext.CurrentContext.Duration = 0.5;
            NSAnimationContext.CurrentContext.TimingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut);
            (v.Animator as NSView).SetBoundsOrigin(bounds.Location);
            NSAnimationContext.EndGrouping();
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            // Runs after the window has loaded, following the Center call made during
            // AwakeFromNib.
            this.ToCenter();
        }
    }
}
