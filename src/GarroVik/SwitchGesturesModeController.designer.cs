using Foundation;

namespace GarroVik
{
    [Register("SwitchGesturesModeController")]
    partial class SwitchGesturesModeController
    {
        [Outlet]
        AppKit.NSButton btnOpenVoice { get; set; }

        [Outlet]
        AppKit.NSImageView imgControlLeft { get; set; }

        [Outlet]
        AppKit.NSImageView imgControlRight { get; set; }

        [Outlet]
        AppKit.NSImageView imgGuidLeftImage { get; set; }

        [Outlet]
        AppKit.NSImageView imgGuidRightImage { get; set; }

        [Outlet]
        AppKit.NSTextField lblControlDestript { get; set; }

        [Outlet]
        AppKit.NSTextField lblControlTitle { get; set; }

        [Outlet]
        AppKit.NSTextField lblGuidDestript { get; set; }

        [Outlet]
        AppKit.NSTextField lblGuidTitle { get; set; }

        [Outlet]
        AppKit.NSTextField lblTip { get; set; }

        [Outlet]
        AppKit.NSBox lineSplit { get; set; }

        [Outlet]
        AppKit.NSView viewGestureControl { get; set; }

        [Outlet]
        AppKit.NSView viewGestureGuid { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnOpenVoice != null)
            {
                btnOpenVoice.Dispose();
                btnOpenVoice = null;
            }

            if (imgControlLeft != null)
            {
                imgControlLeft.Dispose();
                imgControlLeft = null;
            }

            if (imgControlRight != null)
            {
                imgControlRight.Dispose();
                imgControlRight = null;
            }

            if (imgGuidLeftImage != null)
            {
                imgGuidLeftImage.Dispose();
                imgGuidLeftImage = null;
            }

            if (imgGuidRightImage != null)
            {
                imgGuidRightImage.Dispose();
                imgGuidRightImage = null;
            }

            if (lblControlDestript != null)
            {
                lblControlDestript.Dispose();
                lblControlDestript = null;
            }

            if (lblControlTitle != null)
            {
                lblControlTitle.Dispose();
                lblControlTitle = null;
            }

            if (lblGuidDestript != null)
            {
                lblGuidDestript.Dispose();
                lblGuidDestript = null;
            }

            if (lblGuidTitle != null)
            {
                lblGuidTitle.Dispose();
                lblGuidTitle = null;
            }

            if (lblTip != null)
            {
                lblTip.Dispose();
                lblTip = null;
            }

            if (lineSplit != null)
            {
                lineSplit.Dispose();
                lineSplit = null;
            }

            if (viewGestureControl != null)
            {
                viewGestureControl.Dispose();
                viewGestureControl = null;
            }

            if (viewGestureGuid != null)
            {
                viewGestureGuid.Dispose();
                viewGestureGuid = null;
            }
        }
    }
}
