/*
 * Gathers fixed layout sizes for windows, splits, file rows and menu items, and the icons used by
 * file transfer views. The icon properties load the named local image anew on each read.
 */
using System;
using System.IO;
using AppKit;
namespace GarroVik
{
	public static class CommonSetting{
        public static double NotifyWindowCloseTime => 1;
		public static int MainWindowTitleHeight => 40;
		public static float VNCWindowTitleHeight => 22;
		/// <summary>
		/// The split width stays within 260 to 300, starting at the minimum.
		/// </summary>
		public static float MinimumSplitWidth => 260;
		public static float MaximumSplitWidth => 300;
		public static float NormalSplitWidth => 260;

		public static nfloat FileRowHeight => 24;
		public static nfloat FileGroupRowHeight => 18;

        public static NSImage RefreshIcon => "File Transfer/icon_refresh".LocalImage();
        public static NSImage RefreshDeviceIcon => "File Transfer/refresh_device".LocalImage();
        public static NSImage GoBackIcon => "File Transfer/go back".LocalImage();
        public static NSImage CombinDownIcon =>  "File Transfer/com_ab_back - hover".LocalImage();
        public static float CustomizedMenuItemHeight => 30;
    }
}
