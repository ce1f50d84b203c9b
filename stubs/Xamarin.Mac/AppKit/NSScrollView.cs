// Stand-in for macOS (AppKit.NSScrollView, NSClipView, NSScroller): a scroll view holds a clip view
// that fills it and shows the document view; scrolling moves the clip view's bounds origin (which
// posts its bounds-changed notification) and the scrollers' values follow.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSScrollView", true)]
    public class NSScrollView : NSView
    {
        NSClipView contentView;
        NSScroller vertical, horizontal;

        public NSScrollView() { Init(); }
        public NSScrollView(CGRect frameRect) : base(frameRect) { Init(); }
        public NSScrollView(NSCoder coder) : base(coder) { Init(); }
        protected NSScrollView(NSObjectFlag t) : base(t) { Init(); }
        protected internal NSScrollView(IntPtr handle) : base(handle) { Init(); }

        void Init()
        {
            contentView = new NSClipView(new CGRect(CGPoint.Empty, Frame.Size));
            AddSubview(contentView);
        }

        public virtual NSClipView ContentView
        {
            get => contentView;
            set
            {
                var doc = contentView?.DocumentView;
                contentView?.RemoveFromSuperview();
                contentView = value;
                if (value == null) return;
                AddSubview(value);
                if (value.DocumentView == null && doc != null) value.DocumentView = doc;
                Tile();
            }
        }

        public virtual NSView DocumentView
        {
            get => contentView?.DocumentView;
            set { if (contentView != null) contentView.DocumentView = value; ReflectScrolledClipView(contentView); }
        }

        public virtual CGRect DocumentVisibleRect => contentView?.DocumentVisibleRect ?? CGRect.Empty;
        public virtual CGSize ContentSize => contentView?.Frame.Size ?? Frame.Size;

        public virtual bool HasVerticalScroller { get; set; }
        public virtual bool HasHorizontalScroller { get; set; }
        public virtual NSScroller VerticalScroller
        {
            get => vertical ?? (vertical = new NSScroller());
            set => vertical = value;
        }
        public virtual NSScroller HorizontalScroller
        {
            get => horizontal ?? (horizontal = new NSScroller());
            set => horizontal = value;
        }
        public virtual bool AutohidesScrollers { get; set; }
        public virtual NSColor BackgroundColor { get => contentView?.BackgroundColor; set { if (contentView != null) contentView.BackgroundColor = value; } }
        public virtual bool DrawsBackground { get => contentView?.DrawsBackground ?? false; set { if (contentView != null) contentView.DrawsBackground = value; } }
        public virtual NSBorderType BorderType { get; set; }
        public virtual NSScrollerStyle ScrollerStyle { get; set; } = NSScrollerStyle.Overlay;
        public virtual nfloat Magnification { get; set; } = 1;

        public override CGRect Frame
        {
            get => base.Frame;
            set { base.Frame = value; Tile(); }
        }

        /// <summary>Lays out the clip view to fill the scroll view.</summary>
        public virtual void Tile()
        {
            if (contentView != null) contentView.Frame = new CGRect(CGPoint.Empty, Bounds.Size);
        }

        /// <summary>Sets the scrollers' values from where the clip view shows the document.</summary>
        public virtual void ReflectScrolledClipView(NSClipView cView)
        {
            var doc = cView?.DocumentView;
            if (doc == null) return;
            var visible = cView.Bounds;
            nfloat rangeY = doc.Frame.Height - visible.Height, rangeX = doc.Frame.Width - visible.Width;
            VerticalScroller.DoubleValue = rangeY > 0 ? (double)(visible.Y / rangeY) : 0;
            VerticalScroller.KnobProportion = doc.Frame.Height > 0 ? (nfloat)Math.Min(1.0, (double)(visible.Height / doc.Frame.Height)) : 1;
            HorizontalScroller.DoubleValue = rangeX > 0 ? (double)(visible.X / rangeX) : 0;
            HorizontalScroller.KnobProportion = doc.Frame.Width > 0 ? (nfloat)Math.Min(1.0, (double)(visible.Width / doc.Frame.Width)) : 1;
        }

        public override void ScrollWheel(NSEvent theEvent)
        {
            if (contentView == null) return;
            var b = contentView.Bounds;
            contentView.ScrollToPoint(new CGPoint(b.X - theEvent.ScrollingDeltaX, b.Y - theEvent.ScrollingDeltaY));
            ReflectScrolledClipView(contentView);
        }
    }

    [Register("NSClipView", true)]
    public class NSClipView : NSView
    {
        NSView documentView;

        public NSClipView() { }
        public NSClipView(CGRect frameRect) : base(frameRect) { }
        public NSClipView(NSCoder coder) : base(coder) { }
        protected NSClipView(NSObjectFlag t) : base(t) { }
        protected internal NSClipView(IntPtr handle) : base(handle) { }

        public virtual NSView DocumentView
        {
            get => documentView;
            set
            {
                if (documentView == value) return;
                documentView?.RemoveFromSuperview();
                documentView = value;
                if (value != null) AddSubview(value);
            }
        }

        public virtual NSColor BackgroundColor { get; set; } = NSColor.ControlBackground;
        public virtual bool DrawsBackground { get; set; } = true;
        public virtual CGRect DocumentRect => documentView?.Frame ?? Bounds;
        public virtual CGRect DocumentVisibleRect => documentView == null ? Bounds : CGRect.Intersect(Bounds, documentView.Frame);

        /// <summary>Keeps the visible part within the document.</summary>
        public virtual CGRect ConstrainBoundsRect(CGRect proposedBounds)
        {
            if (documentView == null) return proposedBounds;
            var doc = documentView.Frame;
            nfloat x = (nfloat)Math.Max((double)doc.X, Math.Min((double)proposedBounds.X, (double)(doc.Right - proposedBounds.Width)));
            nfloat y = (nfloat)Math.Max((double)doc.Y, Math.Min((double)proposedBounds.Y, (double)(doc.Bottom - proposedBounds.Height)));
            return new CGRect(x, y, proposedBounds.Width, proposedBounds.Height);
        }

        public virtual void ScrollToPoint(CGPoint newOrigin)
        {
            var b = ConstrainBoundsRect(new CGRect(newOrigin, Bounds.Size));
            if (b.Location != Bounds.Location) SetBoundsOrigin(b.Location);
        }
    }

    [Register("NSScroller", true)]
    public class NSScroller : NSControl
    {
        public NSScroller() { }
        public NSScroller(CGRect frameRect) : base(frameRect) { }
        public NSScroller(NSCoder coder) : base(coder) { }
        protected NSScroller(NSObjectFlag t) : base(t) { }
        protected internal NSScroller(IntPtr handle) : base(handle) { }

        public virtual nfloat KnobProportion { get; set; } = 1;
        public virtual NSScrollerStyle ScrollerStyle { get; set; } = NSScrollerStyle.Overlay;

        /// <summary>The part's rect within the scroller: the slot is the whole bounds, the knob its share of it.</summary>
        public virtual CGRect RectForPart(NSScrollerPart partCode)
        {
            var b = Bounds;
            if (partCode == NSScrollerPart.KnobSlot) return b;
            if (partCode != NSScrollerPart.Knob) return CGRect.Empty;
            bool vertical = b.Height >= b.Width;
            nfloat length = (vertical ? b.Height : b.Width) * KnobProportion;
            nfloat offset = ((vertical ? b.Height : b.Width) - length) * (nfloat)DoubleValue;
            return vertical ? new CGRect(b.X, b.Y + offset, b.Width, length) : new CGRect(b.X + offset, b.Y, length, b.Height);
        }

        public virtual void DrawKnob() { }
        public virtual void DrawKnobSlot(CGRect slotRect, bool highlight) { }
    }

}
