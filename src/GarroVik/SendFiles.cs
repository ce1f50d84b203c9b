/*
 * Registers an empty SendFiles view for nib loading; both constructors call an Initialize that
 * does nothing.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("SendFiles")]
	public partial class SendFiles : NSView
	{
		public SendFiles (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SendFiles (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
	}
}
