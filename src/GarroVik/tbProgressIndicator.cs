/*
 * Progress indicator that always answers true to IsDrawingFindIndicator and otherwise behaves as
 * the AppKit control.
 */
using System;

using AppKit;
using ObjCRuntime;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	[Register("tbProgressIndicator")]
	public class tbProgressIndicator : NSProgressIndicator
	{
		#region Constructors

		public tbProgressIndicator ()
		{
		}


		public tbProgressIndicator (IntPtr handle) : base (handle)
		{
		}

		#endregion

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		public override bool IsDrawingFindIndicator {
			get {
				return true;
			}
		}     
	}
}
