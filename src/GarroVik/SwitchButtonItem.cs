using System;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// One item of a SwitchButton; SwitchButton lays it out (Bounds, TitleSize) and keeps its state.
	/// </summary>
	public class SwitchButtonItem
	{
		public string Title { get; set; }
		public string Key { get; set; }
		public bool IsSelected { get; set; }
		public bool IsHovered { get; set; }
		public CGSize TitleSize { get; set; }
		public CGRect Bounds { get; set; }
		public NSImage BackgroundImage { get; set; }
	}
}
