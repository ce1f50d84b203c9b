/*
 * A window class registered with the Objective-C runtime that adds no behaviour to tbNSWindow.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("OpenAudioOption")]
	public class OpenAudioOption : tbNSWindow
	{
		public OpenAudioOption (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public OpenAudioOption (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
