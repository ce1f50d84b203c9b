using System;
using Foundation;
using AppKit;
using SeldeVia;

namespace GarroVik
{
	public partial class ShowLogin : tbNSWindow
	{
		/// <summary>
		/// Window class for the menu-bar tip panel; its controller configures it.
		/// </summary>
		public ShowLogin ()
		{
			Initialize ();
		}

		public ShowLogin (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public ShowLogin (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}
	}
}
