/*
 * NSBrowser subclass registered with the Objective-C runtime under its class name; it adds no
 * behaviour of its own.
 */
using System;

using AppKit;
using Foundation;

namespace GarroVik
{
	[Register ("AirNSBrowserView")]
	public class AirNSBrowserView : NSBrowser
	{	
		public AirNSBrowserView ():base()
		{
		}
		public AirNSBrowserView (IntPtr handle)
			: base (handle)
		{
		}
		#region release outlets
		private void ReleaseDesignerOutlets ()
		{
		}
		#endregion
	}
}
