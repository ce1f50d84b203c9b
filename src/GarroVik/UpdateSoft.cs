using System;
using Foundation;
using AppKit;
using SeldeVia;

namespace GarroVik
{
	public partial class UpdateSoft : tbNSWindow
	{
		/// <summary>
		/// Window class for the update window.
		/// </summary>
		public UpdateSoft ()
		{
			Initialize ();
		}

		public UpdateSoft (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public UpdateSoft (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}
	}
}
