/*
 * Registers the PhoneVerify window class for nib loading; its constructors and AwakeFromNib
 * forward to the base window without extra setup.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	[Register ("PhoneVerify")]
	public class PhoneVerify : tbNSWindow
	{
		public PhoneVerify (IntPtr handle) : base (handle)
        {
        }
		
		[Export ("initWithCoder:")]
		public PhoneVerify (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
            base.AwakeFromNib();
        }
	}

}
