/*
 * WhiteView subclass registered as SubViewer. SubViewerController casts its root view to this
 * type.
 */
using System;
using Foundation;
using AppKit;

using System.Timers;

namespace GarroVik
{
    [Register ("SubViewer")]
	public class SubViewer : WhiteView
    {
        public SubViewer (IntPtr handle) : base (handle)
        {
			Initialize ();
        }

		[Export ("initWithCoder:")]
		public SubViewer (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		private void Initialize ()
		{			
		}
	}
}
