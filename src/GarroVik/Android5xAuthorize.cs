using System;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
	/// <summary>
	/// Window loaded from its XIB; it adds nothing to tbNSWindow.
	/// </summary>
	[Register ("Android5xAuthorize")]
	public class Android5xAuthorize : tbNSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public Android5xAuthorize (IntPtr handle) : base (handle)
		{
		}
			
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public Android5xAuthorize (NSCoder coder) : base (coder)
		{
		}
		#endregion

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
