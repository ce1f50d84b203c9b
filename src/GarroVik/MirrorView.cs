/*
 * WhiteView subclass registered as MirrorView so nib-loaded views bind to it. Both native
 * constructors call an empty Initialize hook.
 */
using System;
using Foundation;
using AppKit;

using System.Timers;

namespace GarroVik
{
    [Register ("MirrorView")]
	public class MirrorView : WhiteView
    {
        public MirrorView (IntPtr handle) : base (handle)
        {
			Initialize ();
        }

		[Export ("initWithCoder:")]
		public MirrorView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		private void Initialize ()
		{			
		}
	}
}
