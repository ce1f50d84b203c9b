/*
 * Registers a tbNSWindow subclass with the Objective-C runtime as MCBusiness, adding no behavior
 * of its own.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("MCBusiness")]
	public class MCBusiness : tbNSWindow
	{
		public MCBusiness (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Exported so native nib loading can construct this window.
		/// </summary>
		[Export ("initWithCoder:")]
		public MCBusiness (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
