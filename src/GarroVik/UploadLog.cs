using System;
using System.Linq;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Window class loaded from a nib for uploading logs. It adds no behaviour beyond the base
    /// window.
    /// </summary>
    [Register("UploadLog")]
    public class UploadLog : NSWindow
    {
        #region - Constructors

        // Called when created from unmanaged code
        public UploadLog(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public UploadLog(NSCoder coder) : base(coder)
        {
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
