using System;
using System.Linq;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using CoreImage;
using Foundation;
using Serilog;
using WebKit;
using Newtonsoft.Json;

namespace GarroVik
{
	/// <summary>
	/// A plain view that can be created from native code or a XIB and adds no behaviour of its own.
	/// </summary>
	public class DeviceWall : NSView
	{
	
		#region Constructors

		// Called when created from unmanaged code
		public DeviceWall(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public DeviceWall(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}


		#endregion
	}
}
