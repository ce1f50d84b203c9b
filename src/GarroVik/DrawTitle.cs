using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// An image and a text that a WhiteView draws in a row (Titles); WhiteView measures DrawText
	/// into TextSize, at least MaxTextWidth wide.
	/// </summary>
	public class DrawTitle
	{
		public string Identifier { get; set; }
		public NSImage Image { get; set; }
		/// <summary>
		/// Gap between the image and the text.
		/// </summary>
		public nfloat ImageSplit { get; set; } = 4;
		public string Text { get; set; }
		public nfloat MaxTextWidth { get; set; }
		public NSString DrawText { get; set; }
		public CGSize TextSize { get; set; }
	}
}
