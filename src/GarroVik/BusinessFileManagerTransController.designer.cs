using Foundation;

namespace GarroVik
{
    partial class BusinessFileManagerTransController
    {
        [Outlet]
        AppKit.NSButton btnCancel { get; set; }

        [Outlet]
        AppKit.NSTextField lblFileCount { get; set; }

        [Outlet]
        AppKit.NSTextField lblMsg { get; set; }

        [Outlet]
        AppKit.NSTextField lblSpeed { get; set; }

        [Outlet]
        AppKit.NSImageView prgTrans { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnCancel != null)
            {
                btnCancel.Dispose();
                btnCancel = null;
            }

            if (lblFileCount != null)
            {
                lblFileCount.Dispose();
                lblFileCount = null;
            }

            if (lblMsg != null)
            {
                lblMsg.Dispose();
                lblMsg = null;
            }

            if (lblSpeed != null)
            {
                lblSpeed.Dispose();
                lblSpeed = null;
            }

            if (prgTrans != null)
            {
                prgTrans.Dispose();
                prgTrans = null;
            }
        }
    }
}
