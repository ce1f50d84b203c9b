/*
 * Registers the window class for the version prompt, a tbNSWindow subclass whose constructors and
 * nib wake-up only forward to the base class.
 */
using Foundation;
using System;
using AppKit;

namespace GarroVik
{
    [Register ("VersionPrompt")]
    public class VersionPrompt : tbNSWindow
    {
        public VersionPrompt (IntPtr handle) : base (handle)
        {
        }

		[Export("initWithCoder:")]
		public VersionPrompt(NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib()
		{
			// base
			base.AwakeFromNib();
		}

       
        void ReleaseDesignerOutlets()
        {
        }
    }
}
