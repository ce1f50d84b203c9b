/*
 * Window subclass registered with the Objective-C runtime for the nib; its constructors forward to
 * the base window, and waking from the nib adds nothing further.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("BusinessMainWindow")]
    public partial class BusinessMainWindow : tbNSWindow
    {
        public BusinessMainWindow(IntPtr handle) : base(handle)
        {
        }

		[Export("initWithCoder:")]
		public BusinessMainWindow(NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
    }
}
