/*
 * An AppKit view registered with Objective-C; both constructors run the empty Initialize step.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	[Register ("BusinessUnRoot")]
	public class BusinessUnRoot : NSView
	{
		public BusinessUnRoot (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		/// <summary>
		/// Used when the view is unarchived from a nib.
		/// </summary>
		[Export ("initWithCoder:")]
		public BusinessUnRoot (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}

}
