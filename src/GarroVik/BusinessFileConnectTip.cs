using System;

using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;

namespace GarroVik
{
	[Register("BusinessFileConnectTip")]
	public class BusinessFileConnectTip : tbNSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public BusinessFileConnectTip (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public BusinessFileConnectTip (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Only chains to the base; controls are set up by BusinessFileConnectTipController once
		/// the XIB has loaded.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}

		void ReleaseDesignerOutlets ()
		{
		}
		#endregion
	}
}
