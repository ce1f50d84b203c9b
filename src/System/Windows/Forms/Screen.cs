/*
 * Exposes AppKit screens under Windows Forms names, with extension methods returning a screen's
 * visible frame as its working area and its full frame as its bounds.
 */
using System.Windows.Forms;

using System.Runtime.CompilerServices;
using System.Runtime.Versioning;


using CoreGraphics;
using AppKit;
using Foundation;
namespace System.Windows.Forms {
	public static class Screen {
		public static NSScreen [] AllScreens { get { return NSScreen.Screens; } }
		public static NSScreen PrimaryScreen { get { return NSScreen.MainScreen; } }

		public static CGRect WorkingArea (this NSScreen screen)
		{
			return screen.VisibleFrame;
		}
		public static CGRect Bound (this NSScreen screen)
		{
			return screen.Frame;
		}
	}
}
