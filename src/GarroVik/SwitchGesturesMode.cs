/*
 * Window class that a XIB creates by its registered name; both constructors and AwakeFromNib only
 * pass through to the tbNSWindow base.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("SwitchGesturesMode")]
    public class SwitchGesturesMode : tbNSWindow
	{
		public SwitchGesturesMode (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public SwitchGesturesMode (NSCoder coder) : base (coder)
		{
		}
        #region override
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
        #endregion
	}
}
