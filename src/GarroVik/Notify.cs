using System;
using Foundation;
using AppKit;
using ObjCRuntime;

namespace GarroVik
{
	[Register("Notify")]
	public class Notify : NSPanel
	{
		#region Constructors

		public Notify () {
			Initialize ();
		}
		// Called when created from unmanaged code
		public Notify (IntPtr handle) : base(handle)
		{
			Initialize ();
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public Notify (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		/// <summary>
		/// Panels normally refuse key status. Returning true here lets this panel take keyboard
		/// focus.
		/// </summary>
		public override bool CanBecomeKeyWindow {
			get {
				return true;
			}
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
