/*
 * An AppKit view registered with the Objective-C runtime whose native constructors both run an
 * empty Initialize; when its superview resizes, it does the default resizing first and then raises
 * ResizeAirMirrorHeadController.
 */
using System;

using Foundation;
using AppKit;

namespace GarroVik
{
	[Register ("AirMirrorHeadController")]
	public class AirMirrorHeadController : NSView
	{
		#region Constructors
		/// <summary>
		/// This is a public delegate field, not an event, so any holder can replace it or invoke
		/// it.
		/// </summary>
		public EventHandler ResizeAirMirrorHeadController;

		public AirMirrorHeadController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public AirMirrorHeadController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override void ResizeWithOldSuperviewSize (CoreGraphics.CGSize oldSize)
		{
			base.ResizeWithOldSuperviewSize (oldSize);
			ResizeAirMirrorHeadController?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		private void ReleaseDesignerOutlets ()
		{
		}
	}
}
