using Foundation;

namespace GarroVik
{
    partial class AMControllerController
    {
        [Outlet]
        AppKit.NSButton btnSharingBack { get; set; }

        [Outlet]
        AppKit.NSButton btnSharingConnect { get; set; }

        [Outlet]
        AppKit.NSButton btnStartSOS { get; set; }

        [Outlet]
        AppKit.NSSplitView contactSplitView { get; set; }

        [Outlet]
        AppKit.NSImageView imgNoRecord { get; set; }

        [Outlet]
        AppKit.NSTextField lblSharingTitle { get; set; }

        [Outlet]
        AppKit.NSTextField lblSOSExplain { get; set; }

        [Outlet]
        AppKit.NSTextField lblSOSTitle { get; set; }

        [Outlet]
        AppKit.NSScrollView scrViewDevices { get; set; }

        [Outlet]
        AppKit.NSTableView tbvDevices { get; set; }

        [Outlet]
        AppKit.NSTextField txtSharingInputCode { get; set; }

        [Outlet]
        WhiteView viewInputBg { get; set; }

        [Outlet]
        AppKit.NSView viewLeft { get; set; }

        [Outlet]
        AppKit.NSView viewNoDevices { get; set; }

        [Outlet]
        AppKit.NSView viewRight { get; set; }

        [Outlet]
        AppKit.NSView viewSharing { get; set; }

        [Outlet]
        AppKit.NSView viewSharingFirstGuid { get; set; }

        [Outlet]
        AppKit.NSView viewSharingInputCode { get; set; }

        [Outlet]
        AppKit.NSView viewSharingTools { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (btnSharingBack != null) {
                btnSharingBack.Dispose ();
                btnSharingBack = null;
            }

            if (btnSharingConnect != null) {
                btnSharingConnect.Dispose ();
                btnSharingConnect = null;
            }

            if (btnStartSOS != null) {
                btnStartSOS.Dispose ();
                btnStartSOS = null;
            }

            if (contactSplitView != null) {
                contactSplitView.Dispose ();
                contactSplitView = null;
            }

            if (imgNoRecord != null) {
                imgNoRecord.Dispose ();
                imgNoRecord = null;
            }

            if (lblSharingTitle != null) {
                lblSharingTitle.Dispose ();
                lblSharingTitle = null;
            }

            if (lblSOSExplain != null) {
                lblSOSExplain.Dispose ();
                lblSOSExplain = null;
            }

            if (lblSOSTitle != null) {
                lblSOSTitle.Dispose ();
                lblSOSTitle = null;
            }

            if (scrViewDevices != null) {
                scrViewDevices.Dispose ();
                scrViewDevices = null;
            }

            if (tbvDevices != null) {
                tbvDevices.Dispose ();
                tbvDevices = null;
            }

            if (txtSharingInputCode != null) {
                txtSharingInputCode.Dispose ();
                txtSharingInputCode = null;
            }

            if (viewInputBg != null) {
                viewInputBg.Dispose ();
                viewInputBg = null;
            }

            if (viewLeft != null) {
                viewLeft.Dispose ();
                viewLeft = null;
            }

            if (viewNoDevices != null) {
                viewNoDevices.Dispose ();
                viewNoDevices = null;
            }

            if (viewRight != null) {
                viewRight.Dispose ();
                viewRight = null;
            }

            if (viewSharing != null) {
                viewSharing.Dispose ();
                viewSharing = null;
            }

            if (viewSharingFirstGuid != null) {
                viewSharingFirstGuid.Dispose ();
                viewSharingFirstGuid = null;
            }

            if (viewSharingInputCode != null) {
                viewSharingInputCode.Dispose ();
                viewSharingInputCode = null;
            }

            if (viewSharingTools != null) {
                viewSharingTools.Dispose ();
                viewSharingTools = null;
            }
        }
    }
}
