/*
 * Controls the Warn panel loaded from the nib of that name. AwakeFromNib makes the panel
 * transparent, status-level and key only when needed. Enable_Disturb swaps its icon and localized
 * tip, and Display places it near the bottom centre of the first screen before bringing it to the
 * front.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register("WarnController")]
	public class WarnController : NSWindowController
	{
		#region Construct
        public WarnController(IntPtr handle) : base(handle)
		{
		}

        [Export("initWithCoder:")]
        public WarnController(NSCoder coder) : base(coder)
        {
        }

        public WarnController() : base("Warn")
        {
        }
		#endregion

		#region Public

		/// <summary>
		/// Write-only. True shows the "on" icon with the disable tip, and false shows the "off"
		/// icon with the enable tip. Set it only after the nib is loaded, because both outlets are
		/// used without a null check.
		/// </summary>
		public bool Enable_Disturb
		{ 
		    set
            { 
				if(value)
				{
					imgTip.Image = NSImageExtension.LocalImage("ic_notification_on.png");
					lblTip.StringValue = ("Menubar_Disable_Disturb_Tip").LocalString();
				}
				else
				{
					imgTip.Image = NSImageExtension.LocalImage("ic_notification_off.png");
					lblTip.StringValue = ("Menubar_Enable_Disturb_Tip").LocalString();
				}
			}
		}
		#endregion


		#region Método substituído

		public override void AwakeFromNib()
		{
			// base
			base.AwakeFromNib ();

			// Final processing
			Window.InitialFirstResponder = Window.ContentView;
			// A clear, non-opaque window means only what the views draw is visible.
			Window.BackgroundColor = NSColor.Clear;
			Window.IsOpaque = false;

            Window.BecomesKeyOnlyIfNeeded = true;
			Window.Level = NSWindowLevel.Status;

            this.Window.UseAquaAppearnce();
        }

        public void Display()
        {
			CGRect rct = Window.Frame;
			CGRect rctScreen = NSScreen.Screens[0].Frame;

			// Cocoa measures Y from the bottom, so this puts the panel 100 points above the bottom
			// of the first screen. Example: a 1440-wide screen and a 300-wide panel give x = (1440
			// - 300) / 2 = 570.
			Window.SetFrame(new CGRect((rctScreen.Width - rct.Width) / 2, 100, rct.Width, rct.Height).ToInt(), true);
			Window.MakeKeyAndOrderFront(null);
		}

        #endregion


        #region Acessadores


        //strongly typed window accessor
        public new Warn Window
		{
			get
			{
				return (Warn)base.Window;
			}
		}


        #endregion
        #region OutletProperty
		[Outlet]
        NSImageView imgTip{get;set;}
        [Outlet]
        NSTextField lblTip{get;set;}
		#endregion


		void ReleaseDesignerOutlets()
		{

			if (imgTip != null) {
				imgTip.Dispose ();
				imgTip = null;
			}

			if (lblTip != null) {
				lblTip.Dispose ();
				lblTip = null;
			}
		}
	}
}
