namespace GarroVik
{
	using AppKit;
	using CoreGraphics;
	using Foundation;
	using ObjCRuntime;

	[Register ("Knockout")]
	partial class Knockout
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

	[Register ("KnockoutController")]
	partial class KnockoutController
	{
		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnReLogin { get; set; }

		[Outlet]
		AppKit.NSImageView imgIcon { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		AppKit.NSScrollView scrviewContent { get; set; }

		[Outlet]
		AppKit.NSTextView txtContent { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnReLogin != null) {
				btnReLogin.Dispose ();
				btnReLogin = null;
			}

			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (scrviewContent != null) {
				scrviewContent.Dispose ();
				scrviewContent = null;
			}

			if (txtContent != null) {
				txtContent.Dispose ();
				txtContent = null;
			}
		}
	}
}
