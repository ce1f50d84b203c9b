/*
 * A window class registered with the Objective-C runtime that only defers to tbNSWindow's setup.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("SyncTip")]
	public class SyncTip : tbNSWindow
	{
		public SyncTip (IntPtr handle) : base (handle)
		{

		}

		[Export ("initWithCoder:")]
		public SyncTip (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
