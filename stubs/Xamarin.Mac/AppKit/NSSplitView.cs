// Stand-in for macOS (AppKit.NSSplitView, NSSplitViewDelegate): the subviews sit side by side
// (or stacked) with a divider between them; moving a divider asks the delegate for its limits,
// lays the subviews out and tells the delegate.
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSSplitViewDelegate : INativeObject, IDisposable { }

    public enum NSSplitViewDividerStyle : long { Thick = 1, Thin = 2, PaneSplitter = 3 }

    [Register("NSSplitView", true)]
    public class NSSplitView : NSView
    {
        NSObject weakDelegate;

        public static readonly NSString WillResizeSubviewsNotification = new NSString("NSSplitViewWillResizeSubviewsNotification");
        public static readonly NSString DidResizeSubviewsNotification = new NSString("NSSplitViewDidResizeSubviewsNotification");

        public NSSplitView() { }
        public NSSplitView(CGRect frameRect) : base(frameRect) { }
        public NSSplitView(NSCoder coder) : base(coder) { }
        protected NSSplitView(NSObjectFlag t) : base(t) { }
        protected internal NSSplitView(IntPtr handle) : base(handle) { }

        public virtual NSObject WeakDelegate { get => weakDelegate; set => weakDelegate = value; }
        public virtual INSSplitViewDelegate Delegate { get => weakDelegate as INSSplitViewDelegate; set => weakDelegate = value as NSObject; }

        public virtual bool IsVertical { get; set; }
        public virtual NSSplitViewDividerStyle DividerStyle { get; set; } = NSSplitViewDividerStyle.Thick;
        public virtual nfloat DividerThickness => DividerStyle == NSSplitViewDividerStyle.Thin ? 1 : 9;
        public virtual NSColor DividerColor => NSColor.Grid;
        public virtual string AutosaveName { get; set; }

        nfloat Length(NSView v) => IsVertical ? v.Frame.Width : v.Frame.Height;

        /// <summary>Moves a divider (within the delegate's limits) and lays the subviews out again.</summary>
        public virtual void SetPositionOfDivider(nfloat position, nint dividerIndex)
        {
            var views = Subviews;
            if (dividerIndex < 0 || dividerIndex + 1 >= views.Length) return;
            nfloat min = DelegateCall.Get(weakDelegate, "splitView:constrainMinCoordinate:ofSubviewAt:", position, this, position, dividerIndex);
            if (position < min) position = min;
            nfloat max = DelegateCall.Get(weakDelegate, "splitView:constrainMaxCoordinate:ofSubviewAt:", position, this, position, dividerIndex);
            if (position > max) position = max;
            position = DelegateCall.Get(weakDelegate, "splitView:constrainSplitPosition:ofSubviewAt:", position, this, position, dividerIndex);
            nfloat start = 0;
            for (int i = 0; i < dividerIndex; i++) start += Length(views[i]) + DividerThickness;
            var a = views[(int)dividerIndex];
            var b = views[(int)dividerIndex + 1];
            nfloat total = Length(a) + Length(b);
            nfloat first = (nfloat)Math.Max(0, Math.Min((double)total, (double)(position - start)));
            Tell("splitViewWillResizeSubviews:", WillResizeSubviewsNotification);
            SetLength(a, first);
            SetLength(b, total - first);
            Place(views);
            Tell("splitViewDidResizeSubviews:", DidResizeSubviewsNotification);
        }

        void SetLength(NSView v, nfloat length)
            => v.SetFrameSize(IsVertical ? new CGSize(length, Bounds.Height) : new CGSize(Bounds.Width, length));

        void Place(NSView[] views)
        {
            nfloat at = 0;
            foreach (var v in views)
            {
                v.SetFrameOrigin(IsVertical ? new CGPoint(at, 0) : new CGPoint(0, at));
                at += Length(v) + DividerThickness;
            }
        }

        void Tell(string selector, NSString name)
        {
            DelegateCall.Send(weakDelegate, selector, NSNotification.FromName(name, this));
            NSNotificationCenter.DefaultCenter?.PostNotificationName(name, this);
        }

        /// <summary>Fits the subviews to the split view: the views the delegate lets resize share the change.</summary>
        public virtual void AdjustSubviews()
        {
            var views = Subviews.Where(v => !v.Hidden).ToArray();
            if (views.Length == 0) return;
            nfloat available = (IsVertical ? Bounds.Width : Bounds.Height) - DividerThickness * (views.Length - 1);
            nfloat used = views.Aggregate((nfloat)0, (s, v) => s + Length(v));
            var flexible = views.Where(v => DelegateCall.Get(weakDelegate, "splitView:shouldAdjustSizeOfSubview:", true, this, v)).ToArray();
            if (flexible.Length == 0) flexible = views;
            nfloat share = (available - used) / flexible.Length;
            Tell("splitViewWillResizeSubviews:", WillResizeSubviewsNotification);
            foreach (var v in views) SetLength(v, flexible.Contains(v) ? (nfloat)Math.Max(0, (double)(Length(v) + share)) : Length(v));
            Place(views);
            Tell("splitViewDidResizeSubviews:", DidResizeSubviewsNotification);
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            if (DelegateCall.Responds(weakDelegate, "splitView:resizeSubviewsWithOldSize:"))
                DelegateCall.Send(weakDelegate, "splitView:resizeSubviewsWithOldSize:", this, oldSize);
            else
                AdjustSubviews();
        }
    }

    [Register("NSSplitViewDelegate", false)]
    public class NSSplitViewDelegate : NSObject, INSSplitViewDelegate
    {
        public NSSplitViewDelegate() { }
        protected NSSplitViewDelegate(NSObjectFlag t) : base(t) { }
        protected internal NSSplitViewDelegate(IntPtr handle) : base(handle) { }

        [Export("splitView:canCollapseSubview:")] public virtual bool CanCollapse(NSSplitView splitView, NSView subview) => false;
        [Export("splitView:constrainMinCoordinate:ofSubviewAt:")] public virtual nfloat SetMinCoordinateOfSubview(NSSplitView splitView, nfloat proposedMinimumPosition, nint subviewDividerIndex) => proposedMinimumPosition;
        [Export("splitView:constrainMaxCoordinate:ofSubviewAt:")] public virtual nfloat SetMaxCoordinateOfSubview(NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex) => proposedMaximumPosition;
        [Export("splitView:resizeSubviewsWithOldSize:")] public virtual void Resize(NSSplitView splitView, CGSize oldSize) { }
        [Export("splitView:shouldAdjustSizeOfSubview:")] public virtual bool ShouldAdjustSize(NSSplitView splitView, NSView view) => true;
        [Export("splitViewDidResizeSubviews:")] public virtual void DidResizeSubviews(NSNotification notification) { }
    }
}
