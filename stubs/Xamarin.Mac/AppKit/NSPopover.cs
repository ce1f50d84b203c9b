// Stand-in for macOS (AppKit): NSPopover. As in AppKit, a shown popover lives in a window of its own
// that holds the content view controller's view, so the host lists it and can click in it.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSPopoverBehavior : long { ApplicationDefined = 0, Transient = 1, Semitransient = 2 }

    public enum NSPopoverAppearance : long { Minimal = 0, HUD = 1 }

    public interface INSPopoverDelegate : INativeObject, IDisposable { }

    [Register("NSPopoverDelegate", false)]
    public class NSPopoverDelegate : NSObject, INSPopoverDelegate
    {
        public virtual bool ShouldClose(NSPopover popover) => true;
        public virtual void WillShow(NSNotification notification) { }
        public virtual void DidShow(NSNotification notification) { }
        public virtual void WillClose(NSNotification notification) { }
        public virtual void DidClose(NSNotification notification) { }
        public virtual bool ShouldDetach(NSPopover popover) => false;
    }

    [Register("NSPopover", true)]
    public class NSPopover : NSResponder
    {
        NSPanel window;

        public NSPopover() { }
        public NSPopover(NSCoder coder) { }
        protected NSPopover(NSObjectFlag t) { }
        protected internal NSPopover(IntPtr handle) : base(handle) { }

        public virtual NSViewController ContentViewController { get; set; }
        public virtual CGSize ContentSize { get; set; }
        public virtual NSPopoverBehavior Behavior { get; set; }
        public virtual bool Animates { get; set; } = true;
        public virtual NSAppearance Appearance { get; set; }
        public virtual NSAppearance EffectiveAppearance => Appearance;
        public virtual CGRect PositioningRect { get; set; }
        public virtual bool Shown => window != null;
        public virtual bool IsShown => Shown;
        public virtual bool Detached => false;
        public virtual INSPopoverDelegate Delegate { get; set; }
        public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSPopoverDelegate; }

        public event EventHandler WillShow;
        public event EventHandler DidShow;
        public event EventHandler WillClose;
        public event EventHandler DidClose;

        NSPopoverDelegate D => Delegate as NSPopoverDelegate;

        public virtual void Show(CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            if (window != null) return;
            PositioningRect = relativeToRect;
            var note = NSNotification.FromName("NSPopoverWillShowNotification", this);
            D?.WillShow(note);
            WillShow?.Invoke(this, EventArgs.Empty);
            var view = ContentViewController?.View;
            var size = ContentSize.IsEmpty && view != null ? view.Frame.Size : ContentSize;
            var w = new NSPanel(new CGRect(0, 0, size.Width, size.Height), NSWindowStyle.Borderless, NSBackingStore.Buffered, true)
            {
                Title = "popover",
                ParentWindow = positioningView?.Window,
                ContentViewController = ContentViewController
            };
            if (view != null) w.ContentView = view;
            window = w;
            w.OrderFrontCore("shown");
            D?.DidShow(NSNotification.FromName("NSPopoverDidShowNotification", this));
            DidShow?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Close()
        {
            var w = window;
            if (w == null) return;
            D?.WillClose(NSNotification.FromName("NSPopoverWillCloseNotification", this));
            WillClose?.Invoke(this, EventArgs.Empty);
            window = null;
            w.Close();
            D?.DidClose(NSNotification.FromName("NSPopoverDidCloseNotification", this));
            DidClose?.Invoke(this, EventArgs.Empty);
        }

        public virtual void PerformClose(NSObject sender)
        {
            if (D != null && !D.ShouldClose(this)) return;
            Close();
        }
    }
}
