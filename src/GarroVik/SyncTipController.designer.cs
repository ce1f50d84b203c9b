using Foundation;

namespace GarroVik
{
	[Register ("SyncTipController")]
	partial class SyncTipController
	{
		[Outlet]
		AppKit.NSButton btnIKnow { get; set; }

		[Outlet]
		AppKit.NSImageView imgTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblDescription { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		AppKit.NSView viewContent { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (viewContent != null) {
				viewContent.Dispose ();
				viewContent = null;
			}

			if (btnIKnow != null) {
				btnIKnow.Dispose ();
				btnIKnow = null;
			}

			if (imgTip != null) {
				imgTip.Dispose ();
				imgTip = null;
			}

			if (lblDescription != null) {
				lblDescription.Dispose ();
				lblDescription = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}
		}
	}
}
