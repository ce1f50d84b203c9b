/*
 * A custom view registered under its own name; both the native-handle and nib-decoding
 * constructors call Initialize, which is empty.
 */
using AppKit;
using Foundation;
using System;

namespace GarroVik
{
    [Register("UsbEnrollment")]
    public class UsbEnrollment : NSView
    {
        #region Constructors
        public UsbEnrollment(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public UsbEnrollment(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
        #endregion
    }
}
