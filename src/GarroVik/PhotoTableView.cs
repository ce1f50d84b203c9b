/*
 * Table view that refuses first-responder status, so it never takes keyboard focus from other
 * views.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register ("PhotoTableView")]
	public class PhotoTableView : NSTableView
	{
		public PhotoTableView():base()
		{
		}
		public PhotoTableView (IntPtr handle)
			: base (handle)
		{
		}

		public override bool BecomeFirstResponder ()
		{
			return false;
		}

		public override bool AcceptsFirstResponder ()
		{
			return false;
		}
			
		#region release outlets
		private void ReleaseDesignerOutlets ()
		{
		}
		#endregion
	}
}
