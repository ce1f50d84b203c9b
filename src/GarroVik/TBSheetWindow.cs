using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	public partial class TBSheetWindow : tbNSWindow
	{
		#region Constructors

		public TBSheetWindow ()
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		public TBSheetWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file.
		[Export ("initWithCoder:")]
		public TBSheetWindow (Foundation.NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		

		// Shared initialization code
		void Initialize ()
		{
		}
		#endregion
	}
}
