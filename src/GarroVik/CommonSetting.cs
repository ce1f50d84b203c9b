using System;
using AppKit;
using Foundation;

namespace GarroVik
{
	/// <summary>
	/// Fixed sizes, icons and colours shared across the UI.
	/// </summary>
	public static class CommonSetting
	{
		/// <summary>
		/// Notifies the window close time.
		/// </summary>
		/// <value>The notify window close time.</value>
		public static double NotifyWindowCloseTime
		{
			// Seconds until a notification window closes.
			get { return 1; }	
		}

		/// <summary>
		/// Gets the height of the main window title.
		/// </summary>
		/// <value>The height of the main window title.</value>
		public static int MainWindowTitleHeight
		{
			// Title bar heights are in points.
			get { return 56; }	
		}

		public static float VNCWindowTitleHeight
		{
			get { return 22.0f; }
		}

		/// <summary>
		/// Gets the width of the minimum split.
		/// </summary>
		/// <value>The width of the minimum split.</value>
		public static float MinimumSplitWidth
		{
			get
			{ 
				return 260; }	}

		/// <summary>
		/// Gets the width of the maximum split.
		/// </summary>
		/// <value>The width of the maximum split.</value>
		public static float MaximumSplitWidth
		{
			get
			{ 
				return 300; }	}

		/// <summary>
		/// Gets the width of the normal split.
		/// </summary>
		/// <value>The width of the normal split.</value>
		public static float NormalSplitWidth
		{
			get
			{ 
				return 260; }	}

		/// <summary>
		/// Gets the height of the file row.
		/// </summary>
		/// <value>The height of the file row.</value>
		public static nfloat FileRowHeight
		{
			get
			{ 
				return 24.0f; }
		}

		/// <summary>
		/// Gets the height of the file group row.
		/// </summary>
		/// <value>The height of the file group row.</value>
		public static nfloat FileGroupRowHeight
		{
			get
			{ 
				return 18.0f; }
		}

		/// <summary>
		/// Gets the refresh icon.
		/// </summary>
		/// <value>The refresh icon.</value>
		public static NSImage RefreshIcon
		{
			get { return NSImageExtension.LocalImage("file-refresh.png"); }
		}

		/// <summary>
		/// Gets the refresh device icon.
		/// </summary>
		/// <value>The refresh device icon.</value>
		public static NSImage RefreshDeviceIcon
		{
			get { return NSImageExtension.LocalImage("refresh.png"); }
		}

		/// <summary>
		/// Gets the go back icon.
		/// </summary>
		/// <value>The go back icon.</value>
		public static NSImage GoBackIcon
		{
			get { return NSImageExtension.LocalImage("back.png"); }
		}	

		/// <summary>
		/// Gets the combin down icon.
		/// </summary>
		/// <value>The combin down icon.</value>
		public static NSImage CombinDownIcon
		{
			get { return NSImageExtension.LocalImage("down.png"); }
		}	

		/// <summary>
		/// Gets the height of the customized menu item.
		/// </summary>
		/// <value>The height of the customized menu item.</value>
		public static float CustomizedMenuItemHeight
		{
			get { return 30.0f; }
		}	

		/// <summary>
		/// Light grey (225, 225, 225), fully opaque, created once and shared.
		/// </summary>
		static NSColor _CustomizedMenuItemHoverColor = ImageHelper.NSColorFromRgb(225, 225, 225, 1);

		public static NSColor CustomizedMenuItemHoverColor
		{
			get { return _CustomizedMenuItemHoverColor; }
		}
	}
}
