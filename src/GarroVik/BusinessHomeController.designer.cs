using Foundation;
using System.CodeDom.Compiler;

namespace GarroVik
{
	[Register ("BusinessHomeController")]
	partial class BusinessHomeController
	{
		[Outlet]
		AppKit.NSButton btnHomeBack { get; set; }

		[Outlet]
		AppKit.NSButton btnHomeForward { get; set; }

		[Outlet]
		AppKit.NSButton btnHomeRefresh { get; set; }

		[Outlet]
		WebKit.WebView homeWebView { get; set; }

		[Outlet]
		AppKit.NSImageView prgHome { get; set; }

		[Outlet]
		AppKit.NSView viewHomeTools { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (btnHomeBack != null) {
				btnHomeBack.Dispose ();
				btnHomeBack = null;
			}

			if (btnHomeForward != null) {
				btnHomeForward.Dispose ();
				btnHomeForward = null;
			}

			if (btnHomeRefresh != null) {
				btnHomeRefresh.Dispose ();
				btnHomeRefresh = null;
			}

			if (homeWebView != null) {
				homeWebView.Dispose ();
				homeWebView = null;
			}

			if (prgHome != null) {
				prgHome.Dispose ();
				prgHome = null;
			}

			if (viewHomeTools != null) {
				viewHomeTools.Dispose ();
				viewHomeTools = null;
			}
		}
	}
}
