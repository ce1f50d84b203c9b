/*
 * Declares the window class that the EditDevice nib instantiates; its constructors and
 * AwakeFromNib only defer to the base window.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	[Register ("EditDevice")]
	public class EditDevice : tbNSWindow
	{
		public EditDevice (IntPtr handle) : base (handle)
        {
        }
		
		[Export ("initWithCoder:")]
		public EditDevice (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
            base.AwakeFromNib();
        }
	}

}
