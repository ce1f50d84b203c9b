using System;
using Foundation;
using AppKit;
namespace GarroVik
{
    [Register("BusinessFileManagerFailTip")]
    public partial class BusinessFileManagerFailTip : tbNSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public BusinessFileManagerFailTip(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public BusinessFileManagerFailTip(NSCoder coder) : base(coder)
        {
        }

        #endregion

        /// <summary>
        /// Window for the load-failure sheet; all content is set up by
        /// BusinessFileManagerFailTipController.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
