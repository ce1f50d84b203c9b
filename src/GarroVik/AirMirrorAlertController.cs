/*
 * Window controller for the "AirMirrorAlert" nib: a two-step alert with a title, step labels,
 * tips, a link-style button and a close button. AwakeFromNib fills the texts from ResourcesHelper,
 * styles the controls and hooks up the buttons. Both buttons report through the single Action
 * event with an integer code, and the shown code never closes the window itself. A handler is
 * attached through the Action constructor or by subscribing before the window is loaded.
 */
using System;
using System.Linq;
using System.Text;
using Foundation;
using AppKit;
using CoreGraphics;
using System.Timers;
namespace GarroVik
{
    /// <summary>
    /// AirMirror警告窗口
    /// </summary>
    [Register("AirMirrorAlertController")]
    public class AirMirrorAlertController : NSWindowController
    {
        #region UI
        [Outlet]
        NSButton btnClose { get; set; }

        [Outlet]
        NSButton btnHow2Open { get; set; }

        [Outlet]
        NSTextField lblStep1 { get; set; }

        [Outlet]
        NSTextField lblStep1Tip { get; set; }

        [Outlet]
        NSTextField lblStep2 { get; set; }

        [Outlet]
        NSTextField lblStep2Tip { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSView viewStep1 { get; set; }

        [Outlet]
        NSView viewStep2 { get; set; }

        /// <summary>
        /// Disposes each outlet that was connected and clears its reference. Outlets that were
        /// never connected stay null and are skipped.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }
            if (btnHow2Open != null)
            {
                btnHow2Open.Dispose();
                btnHow2Open = null;
            }
            if (lblStep1 != null)
            {
                lblStep1.Dispose();
                lblStep1 = null;
            }
            if (lblStep1Tip != null)
            {
                lblStep1Tip.Dispose();
                lblStep1Tip = null;
            }
            if (lblStep2 != null)
            {
                lblStep2.Dispose();
                lblStep2 = null;
            }
            if (lblStep2Tip != null)
            {
                lblStep2Tip.Dispose();
                lblStep2Tip = null;
            }
            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }
            if (viewStep1 != null)
            {
                viewStep1.Dispose();
                viewStep1 = null;
            }
            if (viewStep2 != null)
            {
                viewStep2.Dispose();
                viewStep2 = null;
            }
        }
        #endregion

        #region Action
        /// <summary>
        /// Raised with the clicked button and a code: 0 for btnHow2Open and 1 for btnClose. What
        /// each code does is up to the subscriber.
        /// </summary>
        public event Action<NSButton, int> Action;
        #endregion

        #region Ctor
        #region Designated constructers

        // Called when created from unmanaged code
        public AirMirrorAlertController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AirMirrorAlertController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public AirMirrorAlertController() : base("AirMirrorAlert")
        {
            Initialize();
        }

        /// <summary>
        /// Loads the nib through this() and then assigns the handler. Assignment replaces any
        /// earlier subscriber rather than adding to it.
        /// </summary>
        public AirMirrorAlertController(Action<NSButton, int> action)
            : this()
        {
            this.Action = action;
        }
        #endregion
        #endregion

        #region AwakeFromNib
        // Shared initialization code
        void Initialize()
        {

        }

        // Strongly typed window accessor
        public new AirMirrorAlert Window
        {
            get
            {
                // Reading base.Window loads the nib if it is not loaded yet. The cast throws if
                // the nib's window is not an AirMirrorAlert.
                return (AirMirrorAlert)base.Window;
            }
        }
        #endregion

        #region AwakeFromNib
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Outlets are connected only by this point, so initActions cannot run from Initialize,
            // where every outlet is still null.
            this.initActions();
        }


        void initActions()
        {
            // Each handler passes its own button and a fixed code, so subscribers can tell the two
            // buttons apart without checking the sender.
            this.btnClose.Activated += (sender, e) =>
            {
                onAction(this.btnClose, 1);
            };

            this.btnHow2Open.Activated += (sender, e) =>
            {
                onAction(this.btnHow2Open, 0);
            };

            this.lblTitle.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Title");
            this.lblStep1.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Step1");
            this.lblStep2.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Step2");

            this.lblStep1Tip.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Step1_Text");
            this.lblStep2Tip.StringValue = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Step2_Text");

            this.lblTitle.TextColor = ThemeColor.BlackTextColor;
            this.lblStep1Tip.TextColor = ThemeColor.BlackTextColor;
            this.lblStep2Tip.TextColor = ThemeColor.BlackTextColor;

            // The tooltip copies the localized tip, so the full text can still be read on hover
            // when the label is too narrow to show it.
            this.lblStep1Tip.ToolTip = this.lblStep1Tip.StringValue;
            this.lblStep2Tip.ToolTip = this.lblStep2Tip.StringValue;

            this.btnHow2Open.Title = ResourcesHelper.GetString("AirMirror_NotRoot_Alert_Guid");
            this.btnClose.Title = ResourcesHelper.GetString("Common_Close");

            // Sized after its title is set, so the width fits the localized text.
            this.btnHow2Open.SizeToFit();

            ((tbFlatButton)this.btnHow2Open).SetStyle(ThemeColor.LinkUrlColor, ThemeColor.LinkUrlColor, false, true, true);
            ((tbButton)this.btnClose).SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("Button_Normal_Blue.png"), ResourcesHelper.GetImage("Button_Normal_Blue.png"), ResourcesHelper.GetImage("Button_Alternate_Business.png"));

            ((WhiteView)this.viewStep1).BackgroundColor = ThemeColor.BusinessBlue;
            ((WhiteView)this.viewStep2).BackgroundColor = ThemeColor.BusinessBlue;

            // WantsLayer makes the view layer-backed, so Layer is not null below. A radius of half
            // the height rounds the ends fully; for example, a height of 20 gives a radius of 10.
            this.viewStep1.WantsLayer = true;
            this.viewStep1.Layer.CornerRadius = this.viewStep1.Frame.Height / 2;

            this.viewStep2.WantsLayer = true;
            this.viewStep2.Layer.CornerRadius = this.viewStep2.Frame.Height / 2;
        }

        void onAction(NSButton sender, int code)
        {
            // A null sender ends the call without raising Action.
            if (sender == null)
                return;

            // Nothing happens when there are no subscribers.
            Action?.Invoke(sender, code);
        }
        #endregion

    }
}
