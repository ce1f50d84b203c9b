// Stand-in for macOS (AppKit.NSCursor, NSTrackingArea): cursors are named objects with a
// current one and a push/pop stack; a tracking area keeps its rect, options, owner and user info.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSCursor", true)]
    public class NSCursor : NSObject
    {
        static readonly Stack<NSCursor> stack = new Stack<NSCursor>();
        static NSCursor current;

        public NSCursor() { }
        public NSCursor(NSImage newImage, CGPoint aPoint) { Image = newImage; HotSpot = aPoint; }
        public NSCursor(NSImage newImage, NSColor fg, NSColor bg, CGPoint hotSpot) : this(newImage, hotSpot) { }
        public NSCursor(NSCoder coder) { }
        protected internal NSCursor(IntPtr handle) : base(handle) { }

        NSCursor(string name) { Name = name; Image = new NSImage(new CGSize(16, 16)) { Name = name }; }

        internal string Name { get; }
        public virtual NSImage Image { get; }
        public virtual CGPoint HotSpot { get; }

        public static NSCursor ArrowCursor { get; } = new NSCursor("arrow");
        public static NSCursor PointingHandCursor { get; } = new NSCursor("pointingHand");
        public static NSCursor ClosedHandCursor { get; } = new NSCursor("closedHand");
        public static NSCursor OpenHandCursor { get; } = new NSCursor("openHand");
        public static NSCursor ResizeLeftCursor { get; } = new NSCursor("resizeLeft");
        public static NSCursor ResizeRightCursor { get; } = new NSCursor("resizeRight");
        public static NSCursor ResizeLeftRightCursor { get; } = new NSCursor("resizeLeftRight");
        public static NSCursor ResizeUpDownCursor { get; } = new NSCursor("resizeUpDown");
        public static NSCursor CrosshairCursor { get; } = new NSCursor("crosshair");
        public static NSCursor DragLinkCursor { get; } = new NSCursor("dragLink");

        public static NSCursor CurrentCursor => current ?? ArrowCursor;
        public static NSCursor CurrentSystemCursor => CurrentCursor;

        public virtual void Set() => current = this;
        public virtual void Push() { lock (stack) stack.Push(CurrentCursor); current = this; }
        public virtual void Pop() { lock (stack) current = stack.Count > 0 ? stack.Pop() : ArrowCursor; }
        public static void Hide() { }
        public static void Unhide() { }
    }

    [Register("NSTrackingArea", true)]
    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
        {
            Rect = rect; Options = options; Owner = owner; UserInfo = userInfo;
        }
        public NSTrackingArea(NSCoder coder) { }
        protected internal NSTrackingArea(IntPtr handle) : base(handle) { }

        public virtual CGRect Rect { get; }
        public virtual NSTrackingAreaOptions Options { get; }
        public virtual NSObject Owner { get; }
        public virtual NSDictionary UserInfo { get; }
    }
}
