/*
 * Text attachment cell whose baseline offset is fixed at construction; HoverImage and NormalImage
 * are only stored, nothing here reads them.
 */
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	public class NSTextAttachmentCellEx : NSTextAttachmentCell
	{
		public NSImage HoverImage { get; set; }

		public NSImage NormalImage { get; set; }

		private CGPoint _baselineOffset = CGPoint.Empty;
		public NSTextAttachmentCellEx(CGPoint baselineOffset)
		{
			_baselineOffset = baselineOffset;
		}

		public override CGPoint CellBaselineOffset
		{
			get
			{
				return _baselineOffset;
			}
		}
	}
}
