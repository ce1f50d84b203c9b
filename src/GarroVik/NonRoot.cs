/*
 * Window class registered as NonRoot for its nib; the handle and coder constructors and
 * AwakeFromNib only defer to the base window.
 */
using System;
using Newtonsoft.Json.Linq;
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
namespace GarroVik
{
	[Register ("NonRoot")]
	public class NonRoot : tbNSWindow
	{
		public NonRoot (IntPtr handle) : base (handle)
        {
        }
		
		[Export ("initWithCoder:")]
		public NonRoot (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
            base.AwakeFromNib();
        }
	}

}
