/*
 * Window class backing the download option dialog's nib; its behaviour comes from the tbNSWindow
 * base and DownloadOptionWindowController.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;


namespace GarroVik
{
    [Register("DownloadOptionWindow")]
    public class DownloadOptionWindow : tbNSWindow
    {
        public DownloadOptionWindow(IntPtr handle) : base(handle)
        {

        }

        [Export("initWithCoder:")]
        public DownloadOptionWindow(NSCoder coder) : base(coder)
        {

        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
