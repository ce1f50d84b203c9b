// Stand-in for macOS (AppKit.NSView): a view keeps its frame and bounds, its subview tree, its
// window, hidden flag, tracking areas, cursor rects, layer and drag types. Frame changes resize
// the subviews by their autoresizing masks. Nothing is drawn: NeedsDisplay is only a flag.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSView", true)]
    public class NSView : NSResponder
    {
        CGRect frame;
        CGRect bounds;
        NSView superview;
        NSWindow window;
        NSResponder nextResponder;
        readonly List<NSView> subviews = new List<NSView>();
        readonly List<NSTrackingArea> trackingAreas = new List<NSTrackingArea>();
        readonly List<KeyValuePair<CGRect, NSCursor>> cursorRects = new List<KeyValuePair<CGRect, NSCursor>>();
        string[] draggedTypes = new string[0];
        bool hidden;
        bool wantsLayer;
        CALayer layer;

        public static readonly NSString FrameChangedNotification = new NSString("NSViewFrameDidChangeNotification");
        public static readonly NSString BoundsChangedNotification = new NSString("NSViewBoundsDidChangeNotification");

        public NSView() { }
        public NSView(CGRect frameRect) { frame = frameRect; bounds = new CGRect(CGPoint.Empty, frameRect.Size); }
        public NSView(NSCoder coder) : base(coder) { }
        protected NSView(NSObjectFlag t) : base(t) { }
        protected internal NSView(IntPtr handle) : base(handle) { }

        // ---- geometry ----
        public virtual CGRect Frame
        {
            get => frame;
            set
            {
                if (frame == value) return;
                var oldSize = frame.Size;
                frame = value;
                if (oldSize != value.Size)
                {
                    bounds = new CGRect(bounds.Location, value.Size);
                    if (AutoresizesSubviews) ResizeSubviewsWithOldSize(oldSize);
                }
                if (PostsFrameChangedNotifications) Post(FrameChangedNotification);
            }
        }

        public virtual CGRect Bounds
        {
            get => bounds;
            set
            {
                bounds = value;
                if (PostsBoundsChangedNotifications) Post(BoundsChangedNotification);
            }
        }

        public virtual void SetFrameOrigin(CGPoint newOrigin) => Frame = new CGRect(newOrigin, frame.Size);
        public virtual void SetFrameSize(CGSize newSize) => Frame = new CGRect(frame.Location, newSize);
        public virtual void SetBoundsOrigin(CGPoint newOrigin) => Bounds = new CGRect(newOrigin, bounds.Size);
        public virtual bool IsFlipped => false;
        public virtual bool IsOpaque => false;
        public virtual CGRect VisibleRect() => bounds;
        public virtual void Layout() { }

        public virtual bool PostsFrameChangedNotifications { get; set; } = true;
        public virtual bool PostsBoundsChangedNotifications { get; set; } = true;

        void Post(NSString name) => NSNotificationCenter.DefaultCenter?.PostNotificationName(name, this);

        // ---- autoresizing ----
        public virtual bool AutoresizesSubviews { get; set; } = true;
        public virtual NSViewResizingMask AutoresizingMask { get; set; }

        public virtual void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            foreach (var v in subviews.ToArray()) v.ResizeWithOldSuperviewSize(oldSize);
        }

        public virtual void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            if (superview == null) return;
            var mask = AutoresizingMask;
            var now = superview.Bounds.Size;
            var f = frame;
            Spread(now.Width - oldSize.Width, mask & NSViewResizingMask.MinXMargin, mask & NSViewResizingMask.WidthSizable,
                mask & NSViewResizingMask.MaxXMargin, out var dx, out var dw);
            Spread(now.Height - oldSize.Height, mask & NSViewResizingMask.MinYMargin, mask & NSViewResizingMask.HeightSizable,
                mask & NSViewResizingMask.MaxYMargin, out var dy, out var dh);
            if (dx != 0 || dy != 0 || dw != 0 || dh != 0)
                Frame = new CGRect(f.X + dx, f.Y + dy, f.Width + dw, f.Height + dh);
        }

        // The change is shared equally among the flexible parts: the low margin moves the view,
        // the size part grows it, the high margin takes the rest.
        static void Spread(nfloat delta, NSViewResizingMask low, NSViewResizingMask size, NSViewResizingMask high, out nfloat move, out nfloat grow)
        {
            move = 0; grow = 0;
            int parts = (low != 0 ? 1 : 0) + (size != 0 ? 1 : 0) + (high != 0 ? 1 : 0);
            if (parts == 0 || delta == 0) return;
            nfloat share = delta / parts;
            if (low != 0) move = share;
            if (size != 0) grow = share;
        }

        // ---- the view tree ----
        public virtual NSView Superview => superview;

        public virtual NSView[] Subviews
        {
            get => subviews.ToArray();
            set
            {
                foreach (var v in subviews.ToArray()) v.RemoveFromSuperview();
                if (value != null) foreach (var v in value) AddSubview(v);
            }
        }

        public virtual NSWindow Window => window ?? superview?.Window;

        public override NSResponder NextResponder
        {
            get => nextResponder ?? (NSResponder)superview ?? window;
            set => nextResponder = value;
        }

        public virtual void AddSubview(NSView aView) => Insert(aView, subviews.Count);

        public virtual void AddSubview(NSView aView, NSWindowOrderingMode place, NSView otherView)
        {
            int at = otherView == null ? -1 : subviews.IndexOf(otherView);
            if (place == NSWindowOrderingMode.Below) Insert(aView, at < 0 ? 0 : at);
            else Insert(aView, at < 0 ? subviews.Count : at + 1);
        }

        void Insert(NSView aView, int index)
        {
            if (aView == null || aView == this) return;
            var oldWindow = aView.Window;
            if (aView.superview != null) aView.RemoveFromSuperview();
            aView.ViewWillMoveToSuperview(this);
            if (index > subviews.Count) index = subviews.Count;
            subviews.Insert(index, aView);
            aView.superview = this;
            aView.ViewDidMoveToSuperview();
            DidAddSubview(aView);
            if (Window != oldWindow) aView.WindowChanged(Window);
            NeedsDisplay = true;
        }

        public virtual void RemoveFromSuperview()
        {
            var sup = superview;
            if (sup == null) return;
            var oldWindow = Window;
            sup.WillRemoveSubview(this);
            ViewWillMoveToSuperview(null);
            sup.subviews.Remove(this);
            superview = null;
            ViewDidMoveToSuperview();
            if (oldWindow != null && window == null) WindowChanged(null);
            sup.NeedsDisplay = true;
        }

        public virtual NSView ViewWithTag(nint aTag)
        {
            if (Tag == aTag) return this;
            foreach (var v in subviews) { var r = v.ViewWithTag(aTag); if (r != null) return r; }
            return null;
        }

        public virtual NSScrollView EnclosingScrollView
        {
            get { for (var v = superview; v != null; v = v.superview) if (v is NSScrollView s) return s; return null; }
        }

        /// <summary>Called by the window when this view becomes (or stops being) its content view.</summary>
        internal void SetWindow(NSWindow newWindow)
        {
            if (window == newWindow) return;
            window = newWindow;
            WindowChanged(newWindow);
        }

        void WindowChanged(NSWindow newWindow)
        {
            ViewWillMoveToWindow(newWindow);
            ViewDidMoveToWindow();
            foreach (var v in subviews.ToArray()) v.WindowChanged(newWindow);
        }

        public virtual void ViewWillMoveToWindow(NSWindow newWindow) { }
        public virtual void ViewDidMoveToWindow() { }
        public virtual void ViewWillMoveToSuperview(NSView newSuperview) { }
        public virtual void ViewDidMoveToSuperview() { }
        public virtual void DidAddSubview(NSView subview) { }
        public virtual void WillRemoveSubview(NSView subview) { }
        public virtual void ViewDidEndLiveResize() { }
        public virtual void ViewDidHide() { }
        public virtual void ViewDidUnhide() { }

        // ---- state ----
        public virtual bool Hidden
        {
            get => hidden;
            set
            {
                if (hidden == value) return;
                hidden = value;
                if (value) ViewDidHide(); else ViewDidUnhide();
            }
        }

        public virtual bool IsHiddenOrHasHiddenAncestor
        {
            get { for (var v = this; v != null; v = v.superview) if (v.Hidden) return true; return false; }
        }

        public virtual nfloat AlphaValue { get; set; } = 1;
        public virtual nint Tag { get; set; }
        public virtual string Identifier { get; set; }
        public virtual string ToolTip { get; set; }
        public virtual void RemoveAllToolTips() => ToolTip = null;
        public virtual string AccessibilityIdentifier { get; set; }
        public virtual NSFocusRingType FocusRingType { get; set; }
        public virtual NSShadow Shadow { get; set; }
        public virtual bool IsDrawingFindIndicator => false;
        public virtual NSAppearance Appearance { get; set; }
        public virtual NSAppearance EffectiveAppearance => Appearance ?? superview?.EffectiveAppearance ?? NSAppearance.CurrentAppearance;
        public virtual bool MouseDownCanMoveWindow => !IsOpaque;
        public virtual void WillOpenMenu(NSMenu menu, NSEvent theEvent) { }
        public virtual NSView NextKeyView { get; set; }
        /// <summary>Animations run at once here, so the animator proxy is the view itself.</summary>
        public virtual NSObject Animator => this;

        // ---- layer ----
        public virtual bool WantsLayer
        {
            get => wantsLayer;
            set
            {
                wantsLayer = value;
                if (value && layer == null) layer = MakeBackingLayer();
            }
        }

        public virtual CALayer Layer { get => layer; set => layer = value; }
        public virtual CALayer MakeBackingLayer() => new CALayer();

        // ---- display ----
        public virtual bool NeedsDisplay { get; set; }
        public virtual void SetNeedsDisplayInRect(CGRect invalidRect) => NeedsDisplay = true;
        public virtual void Display() => NeedsDisplay = false;
        public virtual void DisplayIfNeeded() => NeedsDisplay = false;
        public virtual void DisplayRect(CGRect rect) => NeedsDisplay = false;
        public virtual void DrawRect(CGRect dirtyRect) { }
        public virtual void LockFocus() { }
        public virtual void UnlockFocus() { }

        // ---- coordinates (flipping is not modelled) ----
        CGPoint ToWindow(CGPoint p)
        {
            for (var v = this; v != null; v = v.superview)
                p = new CGPoint(p.X - v.bounds.X + v.frame.X, p.Y - v.bounds.Y + v.frame.Y);
            return p;
        }

        CGPoint FromWindow(CGPoint p)
        {
            var chain = new List<NSView>();
            for (var v = this; v != null; v = v.superview) chain.Add(v);
            for (int i = chain.Count - 1; i >= 0; i--)
                p = new CGPoint(p.X - chain[i].frame.X + chain[i].bounds.X, p.Y - chain[i].frame.Y + chain[i].bounds.Y);
            return p;
        }

        public virtual CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView) => FromWindow(aView == null ? aPoint : aView.ToWindow(aPoint));
        public virtual CGPoint ConvertPointToView(CGPoint aPoint, NSView aView) => aView == null ? ToWindow(aPoint) : aView.FromWindow(ToWindow(aPoint));
        public virtual CGRect ConvertRectFromView(CGRect aRect, NSView aView) => new CGRect(ConvertPointFromView(aRect.Location, aView), aRect.Size);
        public virtual CGRect ConvertRectToView(CGRect aRect, NSView aView) => new CGRect(ConvertPointToView(aRect.Location, aView), aRect.Size);
        public virtual CGRect ConvertRectToBacking(CGRect aRect) => aRect;
        public virtual CGRect ConvertRectFromBacking(CGRect aRect) => aRect;

        /// <summary>The deepest visible view under aPoint (in the superview's coordinates).</summary>
        public virtual NSView HitTest(CGPoint aPoint)
        {
            if (Hidden || !frame.Contains(aPoint)) return null;
            var local = new CGPoint(aPoint.X - frame.X + bounds.X, aPoint.Y - frame.Y + bounds.Y);
            for (int i = subviews.Count - 1; i >= 0; i--)
            {
                var hit = subviews[i].HitTest(local);
                if (hit != null) return hit;
            }
            return this;
        }

        public virtual bool IsMouseInRect(CGPoint aPoint, CGRect aRect) => aRect.Contains(aPoint);

        // ---- scrolling ----
        public virtual void ScrollPoint(CGPoint aPoint) => (superview as NSClipView)?.ScrollToPoint(aPoint);
        public virtual bool ScrollRectToVisible(CGRect aRect) { ScrollPoint(aRect.Location); return true; }

        // ---- tracking areas and cursor rects ----
        public virtual void AddTrackingArea(NSTrackingArea trackingArea)
        {
            if (trackingArea != null && !trackingAreas.Contains(trackingArea)) trackingAreas.Add(trackingArea);
        }

        public virtual void RemoveTrackingArea(NSTrackingArea trackingArea) => trackingAreas.Remove(trackingArea);
        public virtual NSTrackingArea[] TrackingAreas() => trackingAreas.ToArray();
        public virtual void UpdateTrackingAreas() { }

        public virtual void AddCursorRect(CGRect aRect, NSCursor cursor) => cursorRects.Add(new KeyValuePair<CGRect, NSCursor>(aRect, cursor));
        public virtual void RemoveCursorRect(CGRect aRect, NSCursor cursor) => cursorRects.RemoveAll(c => c.Key == aRect && c.Value == cursor);
        public virtual void ResetCursorRects() { }

        // ---- drag and drop (NSDraggingDestination) ----
        public virtual void RegisterForDraggedTypes(string[] newTypes)
            => draggedTypes = draggedTypes.Union(newTypes ?? new string[0]).ToArray();
        public virtual void UnregisterDraggedTypes() => draggedTypes = new string[0];

        public virtual NSDragOperation DraggingEntered(NSDraggingInfo sender) => NSDragOperation.None;
        public virtual NSDragOperation DraggingUpdated(NSDraggingInfo sender) => NSDragOperation.None;
        public virtual bool PerformDragOperation(NSDraggingInfo sender) => false;
    }
}
