/*
 * Window controller that can be built from a native handle or an NSCoder and carries a settable
 * Identifier string.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	public class tbWindowController : NSWindowController
	{
		public tbWindowController (System.IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public tbWindowController (NSCoder coder) : base (coder)
		{
		}

		public string Identifier { get; set; }

		public void ReLocation ()
		{ 
		}
	}
}
