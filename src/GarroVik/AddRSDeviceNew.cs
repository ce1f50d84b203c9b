/*
 * Registers a window subclass under the Objective-C name AddRSDeviceNew, with constructors for
 * native handles and nib decoding and no extra behaviour.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("AddRSDeviceNew")]
    public class AddRSDeviceNew : tbNSWindow
    {

        public AddRSDeviceNew(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public AddRSDeviceNew(NSCoder coder) : base(coder)
        {
        }


        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
