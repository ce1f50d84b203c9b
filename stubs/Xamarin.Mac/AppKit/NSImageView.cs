// Stand-in for macOS (AppKit.NSImageView): an image control whose image lives in its NSImageCell.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSImageView", true)]
    public class NSImageView : NSControl
    {
        public NSImageView() { }
        public NSImageView(CGRect frameRect) : base(frameRect) { }
        public NSImageView(NSCoder coder) : base(coder) { }
        protected NSImageView(NSObjectFlag t) : base(t) { }
        protected internal NSImageView(IntPtr handle) : base(handle) { }

        internal override NSCell CreateCell() => new NSImageCell();

        public static NSImageView FromImage(NSImage image) => new NSImageView { Image = image };

        NSImageCell ImageCell => Cell as NSImageCell;

        public virtual NSImage Image { get => Cell.Image; set { Cell.Image = value; NeedsDisplay = true; } }
        public virtual NSImageScaling ImageScaling { get => ImageCell?.ImageScaling ?? 0; set { if (ImageCell != null) ImageCell.ImageScaling = value; } }
        public virtual NSImageAlignment ImageAlignment { get => ImageCell?.ImageAlignment ?? 0; set { if (ImageCell != null) ImageCell.ImageAlignment = value; } }
        public virtual NSImageFrameStyle ImageFrameStyle { get => ImageCell?.ImageFrameStyle ?? 0; set { if (ImageCell != null) ImageCell.ImageFrameStyle = value; } }
        public virtual bool Animates { get; set; } = true;
        public virtual bool Editable { get => Cell.Editable; set => Cell.Editable = value; }
        public virtual NSColor ContentTintColor { get; set; }
    }
}
