/*
 * Window class that a XIB creates by its registered name; both constructors and AwakeFromNib only
 * pass through to the tbNSWindow base.
 */
using System;

using Foundation;
using AppKit;


namespace GarroVik
{
    [Register ("AddDevices")]
    public class AddDevices : tbNSWindow
    {
        public AddDevices (IntPtr handle) : base (handle)
		{    		
		}

        [Export ("initWithCoder:")]
		public AddDevices (NSCoder coder) : base (coder)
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
