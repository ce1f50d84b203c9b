using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// What a TBTextViewDelegate reports for a click on a link or image cell, or for the mouse
	/// resting over one (IsHover): the styled span under it and where it is in the text view.
	/// </summary>
	public class CustomLinkActionEventArgs : EventArgs
	{
		public NSTextView TextView { get; set; }
		public AttributeNode CellNode { get; set; }
		public List<AttributeNode> CellNodes { get; set; }
		public CGRect CellFrame { get; set; }
		public bool IsHover { get; set; }
	}
}
