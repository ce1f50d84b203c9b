using System;
using Foundation;
using AppKit;
using SeldeVia;

namespace GarroVik
{
	public partial class Knockout : tbNSWindow
	{
		/// <summary>
		/// Window class for the sign-out notice; its controller configures it.
		/// </summary>
		public Knockout ()
		{
			Initialize ();
		}

		public Knockout (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public Knockout (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}
	}
}
