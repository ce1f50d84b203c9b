/*
 * Registers a WhiteView subclass that can be created natively by handle or coder; both
 * constructors call an empty Initialize.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("RSHead")]
    public class RSHead : WhiteView
    {
        public RSHead(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public RSHead(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
    }
}
