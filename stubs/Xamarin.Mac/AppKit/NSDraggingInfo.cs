// Stand-in for macOS (AppKit.NSDraggingInfo, NSEdgeInsets): what a drop carries (its pasteboard,
// location and allowed operations; the host makes one to drop files), and the inset struct.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSDraggingInfo", false)]
    public class NSDraggingInfo : NSObject
    {
        public NSDraggingInfo() { }
        public NSDraggingInfo(NSPasteboard pasteboard, CGPoint location, NSDragOperation operationMask)
        {
            DraggingPasteboard = pasteboard; DraggingLocation = location; DraggingSourceOperationMask = operationMask;
        }
        protected internal NSDraggingInfo(IntPtr handle) : base(handle) { }

        public virtual NSPasteboard DraggingPasteboard { get; }
        public virtual CGPoint DraggingLocation { get; }
        public virtual NSDragOperation DraggingSourceOperationMask { get; } = NSDragOperation.Every;
    }

    public struct NSEdgeInsets
    {
        public nfloat Top;
        public nfloat Left;
        public nfloat Bottom;
        public nfloat Right;

        public NSEdgeInsets(nfloat top, nfloat left, nfloat bottom, nfloat right)
        {
            Top = top; Left = left; Bottom = bottom; Right = right;
        }
    }
}
