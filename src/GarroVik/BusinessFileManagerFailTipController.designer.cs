using Foundation;

namespace GarroVik
{
    partial class BusinessFileManagerFailTipController
    {
        [Outlet]
        AppKit.NSButton btnClose { get; set; }

        [Outlet]
        AppKit.NSImageView imgAuthorize { get; set; }

        [Outlet]
        AppKit.NSImageView imgError { get; set; }

        [Outlet]
        AppKit.NSScrollView scrGetFileFail { get; set; }

        [Outlet]
        AppKit.NSTextView txtGetFileFail { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }

            if (imgAuthorize != null)
            {
                imgAuthorize.Dispose();
                imgAuthorize = null;
            }

            if (imgError != null)
            {
                imgError.Dispose();
                imgError = null;
            }

            if (scrGetFileFail != null)
            {
                scrGetFileFail.Dispose();
                scrGetFileFail = null;
            }

            if (txtGetFileFail != null)
            {
                txtGetFileFail.Dispose();
                txtGetFileFail = null;
            }
        }
    }
}
