using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("AirMirrorQualityController")]
	public partial class AirMirrorQualityController
	{
		[Outlet]
		NSButton btnCancel { get; set; }

		[Outlet]
		NSButton btnOk { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		NSButton optHD { get; set; }

		[Outlet]
		NSButton optLD { get; set; }

		[Outlet]
		NSButton optSD { get; set; }

		[Outlet]
		NSView viewQuality { get; set; }

		void ReleaseDesignerOutlets () {
			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnOk != null) {
				btnOk.Dispose ();
				btnOk = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (optHD != null) {
				optHD.Dispose ();
				optHD = null;
			}

			if (optLD != null) {
				optLD.Dispose ();
				optLD = null;
			}

			if (optSD != null) {
				optSD.Dispose ();
				optSD = null;
			}

			if (viewQuality != null) {
				viewQuality.Dispose ();
				viewQuality = null;
			}
		}
	}
}
