// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	partial class PreviewViewController
	{
		[Outlet]
		AppKit.NSImageView imgIcon { get; set; }

		[Outlet]
		AppKit.NSTextField lblModified { get; set; }

		[Outlet]
		AppKit.NSTextField lblModifiedTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblName { get; set; }

		[Outlet]
		AppKit.NSTextField lblSize { get; set; }

		[Outlet]
		AppKit.NSTextField lblSizeTitle { get; set; }

		[Outlet]
		AppKit.NSView viewInfo { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (lblModified != null) {
				lblModified.Dispose ();
				lblModified = null;
			}

			if (lblModifiedTitle != null) {
				lblModifiedTitle.Dispose ();
				lblModifiedTitle = null;
			}

			if (lblName != null) {
				lblName.Dispose ();
				lblName = null;
			}

			if (lblSize != null) {
				lblSize.Dispose ();
				lblSize = null;
			}

			if (lblSizeTitle != null) {
				lblSizeTitle.Dispose ();
				lblSizeTitle = null;
			}

			if (viewInfo != null) {
				viewInfo.Dispose ();
				viewInfo = null;
			}
		}
	}
}
