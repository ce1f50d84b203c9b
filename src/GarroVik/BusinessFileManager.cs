/*
 * Window subclass of tbNSWindow that adds no behaviour of its own, only the native constructors
 * and a pass-through AwakeFromNib.
 */
using System;
using Foundation;
using CoreGraphics;
using AppKit;
using ObjCRuntime;

namespace GarroVik
{
	[Register("BusinessFileManager")]
	public partial class BusinessFileManager : tbNSWindow
	{
		public BusinessFileManager (IntPtr handle) : base (handle)
		{
		}
		[Export("initWithCoder:")]
		public BusinessFileManager (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
