/*
 * Window class registered as ExitKiosk that adds no behavior to tbNSWindow, only the constructors
 * for native-handle and nib creation.
 */
using System;

using Foundation;

namespace GarroVik
{
    [Register("ExitKiosk")]
    public class ExitKiosk : tbNSWindow
    {
        public ExitKiosk(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public ExitKiosk(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
