using System;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// Window class bound to the XIB of the same registered name.
	/// </summary>
	[Register ("SDAuthorize")]
	public class SDAuthorize : tbNSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public SDAuthorize (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SDAuthorize (NSCoder coder) : base (coder)
		{
		}

		#endregion
		
		/// <summary>
		/// No custom setup; the controller configures this window.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
