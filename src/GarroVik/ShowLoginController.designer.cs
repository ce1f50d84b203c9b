namespace GarroVik
{
	using AppKit;
	using CoreGraphics;
	using Foundation;
	using ObjCRuntime;

	[Register ("ShowLogin")]
	partial class ShowLogin
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}

namespace GarroVik
{
	using AppKit;
	using CoreGraphics;
	using Foundation;
	using ObjCRuntime;

	[Register ("ShowLoginController")]
	partial class ShowLoginController
	{
		[Outlet]
		AppKit.NSImageView imgBackground { get; set; }

		[Outlet]
		AppKit.NSImageView imgIcon { get; set; }

		[Outlet]
		AppKit.NSTextField lblTip { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (imgBackground != null) {
				imgBackground.Dispose ();
				imgBackground = null;
			}

			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (lblTip != null) {
				lblTip.Dispose ();
				lblTip = null;
			}
		}
	}
}
