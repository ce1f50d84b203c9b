using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register("GarroVikAbout")]
	public partial class GarroVikAbout : tbNSWindow
	{
		#region Constructors

		public GarroVikAbout ()
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		public GarroVikAbout (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file.
		[Export ("initWithCoder:")]
		public GarroVikAbout (NSCoder coder) : base (coder)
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
