using System;
using Foundation;
using AppKit;
namespace GarroVik
{
    [Register("BusinessSetting")]
    public partial class BusinessSetting : tbNSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public BusinessSetting(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public BusinessSetting(NSCoder coder) : base(coder)
        {
        }

        #endregion

        /// <summary>
        /// Window for the settings popup; this override only keeps the base AwakeFromNib behaviour.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
