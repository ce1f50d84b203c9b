/*
 * Registers BusinessHome with the Objective-C runtime as an NSView that nib files can build; both
 * constructors call an Initialize that does nothing.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("BusinessHome")]
    public class BusinessHome : NSView
    {
        public BusinessHome(IntPtr handle) : base(handle) { Initialize(); }

        [Export("initWithCoder:")]
        public BusinessHome(NSCoder coder) : base(coder) { Initialize(); }

        private void Initialize()
        {
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
