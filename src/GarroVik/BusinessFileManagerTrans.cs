using System;
using Foundation;
using AppKit;
namespace GarroVik
{
    [Register("BusinessFileManagerTrans")]
    public partial class BusinessFileManagerTrans : tbNSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public BusinessFileManagerTrans(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public BusinessFileManagerTrans(NSCoder coder) : base(coder)
        {
        }

        #endregion

        /// <summary>
        /// Window for the transfer-progress sheet; its controls and their setup live in
        /// BusinessFileManagerTransController, so this override only keeps the base wake-up.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
