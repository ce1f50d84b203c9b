// Stand-in for macOS (AppKit.NSProgressIndicator, NSBrowser, NSOpenGLView): views that keep
// their settings (a progress value within its range, the animation flag); nothing is drawn.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSProgressIndicator", true)]
    public class NSProgressIndicator : NSView
    {
        double value;

        public NSProgressIndicator() { }
        public NSProgressIndicator(CGRect frameRect) : base(frameRect) { }
        public NSProgressIndicator(NSCoder coder) : base(coder) { }
        protected NSProgressIndicator(NSObjectFlag t) : base(t) { }
        protected internal NSProgressIndicator(IntPtr handle) : base(handle) { }

        public virtual double MinValue { get; set; }
        public virtual double MaxValue { get; set; } = 100;
        public virtual double DoubleValue
        {
            get => value;
            set { this.value = Math.Max(MinValue, Math.Min(MaxValue, value)); NeedsDisplay = true; }
        }
        public virtual bool Indeterminate { get; set; } = true;
        public virtual bool Bezeled { get; set; } = true;
        public virtual NSProgressIndicatorStyle Style { get; set; }
        public virtual NSControlSize ControlSize { get; set; }
        internal bool Animating { get; private set; }

        public virtual void StartAnimation(NSObject sender) => Animating = true;
        public virtual void StopAnimation(NSObject sender) => Animating = false;
        public virtual void SizeToFit() { }
    }

    [Register("NSBrowser", true)]
    public class NSBrowser : NSControl
    {
        public NSBrowser() { }
        public NSBrowser(CGRect frameRect) : base(frameRect) { }
        public NSBrowser(NSCoder coder) : base(coder) { }
        protected NSBrowser(NSObjectFlag t) : base(t) { }
        protected internal NSBrowser(IntPtr handle) : base(handle) { }
    }

    [Register("NSOpenGLView", true)]
    public class NSOpenGLView : NSView
    {
        public NSOpenGLView() { }
        public NSOpenGLView(CGRect frameRect) : base(frameRect) { }
        public NSOpenGLView(NSCoder coder) : base(coder) { }
        protected NSOpenGLView(NSObjectFlag t) : base(t) { }
        protected internal NSOpenGLView(IntPtr handle) : base(handle) { }

        public virtual void Update() { }
    }
}
