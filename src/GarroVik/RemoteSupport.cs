/*
 * A registered AppKit view built on WhiteView; both native constructors, from a handle or from an
 * archive coder, call Initialize, which is empty.
 */
using Foundation;
using System;

using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register("RemoteSupport")]
    public class RemoteSupport : WhiteView
    {
        #region Constructors
        // Called when created from unmanaged code
        public RemoteSupport(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public RemoteSupport(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {

        }

        #endregion

      
    }
}
