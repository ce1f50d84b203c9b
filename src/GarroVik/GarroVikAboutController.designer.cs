namespace GarroVik
{
	using AppKit;
	using CoreGraphics;
	using Foundation;
	using ObjCRuntime;

	[Register ("GarroVikAboutController")]
	partial class GarroVikAboutController
	{
		[Outlet]
		AppKit.NSButton btnGarroVik { get; set; }

		[Outlet]
		AppKit.NSButton btnPrivacy { get; set; }

		[Outlet]
		AppKit.NSImageView imgIcon { get; set; }

		[Outlet]
		AppKit.NSTextField lblCompany { get; set; }

		[Outlet]
		AppKit.NSTextField lblIntroduce { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblVersion { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (btnGarroVik != null) {
				btnGarroVik.Dispose ();
				btnGarroVik = null;
			}

			if (btnPrivacy != null) {
				btnPrivacy.Dispose ();
				btnPrivacy = null;
			}

			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (lblCompany != null) {
				lblCompany.Dispose ();
				lblCompany = null;
			}

			if (lblIntroduce != null) {
				lblIntroduce.Dispose ();
				lblIntroduce = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (lblVersion != null) {
				lblVersion.Dispose ();
				lblVersion = null;
			}
		}
	}
}
