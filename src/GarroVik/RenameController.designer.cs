// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using System.Linq;
using Foundation;
using AppKit;

namespace GarroVik
{
	partial class RenameController
	{
		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnOk { get; set; }

		[Outlet]
		AppKit.NSImageView imgIcon { get; set; }

		[Outlet]
		AppKit.NSImageView imgTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		AppKit.NSTextField txtNewname { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}

			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (imgTip != null) {
				imgTip.Dispose ();
				imgTip = null;
			}

			if (lblTip != null) {
				lblTip.Dispose ();
				lblTip = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (txtNewname != null) {
				txtNewname.Dispose ();
				txtNewname = null;
			}
		}
	}
}
