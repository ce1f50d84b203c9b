// Stand-in for macOS (AppKit.NSResponder): the responder chain. An event a responder does not
// handle goes on to its NextResponder, as in AppKit.
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSResponder", true)]
    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(NSCoder coder) { }
        protected NSResponder(NSObjectFlag t) { }
        protected internal NSResponder(IntPtr handle) : base(handle) { }

        public virtual NSResponder NextResponder { get; set; }
        public virtual NSMenu Menu { get; set; }

        public virtual bool AcceptsFirstResponder() => false;
        public virtual bool BecomeFirstResponder() => true;
        public virtual bool ResignFirstResponder() => true;

        public virtual void MouseDown(NSEvent theEvent) => NextResponder?.MouseDown(theEvent);
        public virtual void MouseUp(NSEvent theEvent) => NextResponder?.MouseUp(theEvent);
        public virtual void MouseDragged(NSEvent theEvent) => NextResponder?.MouseDragged(theEvent);
        public virtual void MouseMoved(NSEvent theEvent) => NextResponder?.MouseMoved(theEvent);
        public virtual void MouseEntered(NSEvent theEvent) => NextResponder?.MouseEntered(theEvent);
        public virtual void MouseExited(NSEvent theEvent) => NextResponder?.MouseExited(theEvent);
        public virtual void RightMouseDown(NSEvent theEvent) => NextResponder?.RightMouseDown(theEvent);
        public virtual void RightMouseUp(NSEvent theEvent) => NextResponder?.RightMouseUp(theEvent);
        public virtual void RightMouseDragged(NSEvent theEvent) => NextResponder?.RightMouseDragged(theEvent);
        public virtual void OtherMouseDown(NSEvent theEvent) => NextResponder?.OtherMouseDown(theEvent);
        public virtual void OtherMouseUp(NSEvent theEvent) => NextResponder?.OtherMouseUp(theEvent);
        public virtual void OtherMouseDragged(NSEvent theEvent) => NextResponder?.OtherMouseDragged(theEvent);
        public virtual void ScrollWheel(NSEvent theEvent) => NextResponder?.ScrollWheel(theEvent);
        public virtual void CursorUpdate(NSEvent theEvent) => NextResponder?.CursorUpdate(theEvent);
        public virtual void KeyDown(NSEvent theEvent) => NextResponder?.KeyDown(theEvent);
        public virtual void KeyUp(NSEvent theEvent) => NextResponder?.KeyUp(theEvent);
        public virtual void FlagsChanged(NSEvent theEvent) => NextResponder?.FlagsChanged(theEvent);
        public virtual void TouchesBeganWithEvent(NSEvent theEvent) => NextResponder?.TouchesBeganWithEvent(theEvent);
        public virtual void TouchesMovedWithEvent(NSEvent theEvent) => NextResponder?.TouchesMovedWithEvent(theEvent);
        public virtual void TouchesEndedWithEvent(NSEvent theEvent) => NextResponder?.TouchesEndedWithEvent(theEvent);
        public virtual void TouchesCancelledWithEvent(NSEvent theEvent) => NextResponder?.TouchesCancelledWithEvent(theEvent);
        public virtual void MagnifyWithEvent(NSEvent theEvent) => NextResponder?.MagnifyWithEvent(theEvent);
        public virtual void SwipeWithEvent(NSEvent theEvent) => NextResponder?.SwipeWithEvent(theEvent);

        public virtual bool PerformKeyEquivalent(NSEvent theEvent) => false;
        public virtual void DoCommandBySelector(Selector selector) => NextResponder?.DoCommandBySelector(selector);
        public virtual bool TryToPerformwith(Selector anAction, NSObject anObject)
            => (anAction?.Perform(this, anObject) ?? false) || (NextResponder?.TryToPerformwith(anAction, anObject) ?? false);
    }
}
