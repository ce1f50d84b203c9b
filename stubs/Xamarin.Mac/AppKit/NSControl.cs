// Stand-in for macOS (AppKit.NSControl): a view whose value lives in its cell and that sends its
// action: PerformClick/SendAction raise Activated and call Target's [Export]/[Action] method for
// Action (with no target, the first responder up the chain or the application delegate that
// answers it).
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSControl", true)]
    public class NSControl : NSView
    {
        NSCell cell;

        public NSControl() { }
        public NSControl(CGRect frameRect) : base(frameRect) { }
        public NSControl(NSCoder coder) : base(coder) { }
        protected NSControl(NSObjectFlag t) : base(t) { }
        protected internal NSControl(IntPtr handle) : base(handle) { }

        /// <summary>The cell a new control of this class starts with.</summary>
        internal virtual NSCell CreateCell() => new NSActionCell();

        public virtual NSCell Cell
        {
            get
            {
                if (cell == null) { cell = CreateCell(); cell.ControlView = this; }
                return cell;
            }
            set { cell = value; if (value != null) value.ControlView = this; }
        }

        public event EventHandler Activated;

        public virtual NSObject Target { get => Cell.Target; set => Cell.Target = value; }
        public virtual Selector Action { get => Cell.Action; set => Cell.Action = value; }
        public virtual bool Enabled { get => Cell.Enabled; set => Cell.Enabled = value; }
        public virtual bool Highlighted { get => Cell.Highlighted; set => Cell.Highlighted = value; }
        public virtual string StringValue { get => Cell.StringValue; set { Cell.StringValue = value; NeedsDisplay = true; } }
        public virtual NSAttributedString AttributedStringValue { get => Cell.AttributedStringValue; set { Cell.AttributedStringValue = value; NeedsDisplay = true; } }
        public virtual NSObject ObjectValue { get => Cell.ObjectValue; set { Cell.ObjectValue = value; NeedsDisplay = true; } }
        public virtual int IntValue { get => Cell.IntValue; set => Cell.IntValue = value; }
        public virtual nint NIntValue { get => Cell.NIntValue; set => Cell.NIntValue = value; }
        public virtual float FloatValue { get => Cell.FloatValue; set => Cell.FloatValue = value; }
        public virtual double DoubleValue { get => Cell.DoubleValue; set => Cell.DoubleValue = value; }
        public virtual NSTextAlignment Alignment { get => Cell.Alignment; set => Cell.Alignment = value; }
        public virtual NSFont Font { get => Cell.Font; set => Cell.Font = value; }
        public virtual NSLineBreakMode LineBreakMode { get => Cell.LineBreakMode; set => Cell.LineBreakMode = value; }
        public virtual bool UsesSingleLineMode { get => Cell.UsesSingleLineMode; set => Cell.UsesSingleLineMode = value; }
        public virtual NSFormatter Formatter { get => Cell.Formatter; set => Cell.Formatter = value; }
        public virtual NSControlSize ControlSize { get => Cell.ControlSize; set => Cell.ControlSize = value; }
        public virtual bool Continuous { get; set; }
        public virtual bool IgnoresMultiClick { get; set; }

        public virtual void SizeToFit() { }
        public virtual NSText CurrentEditor => null;

        /// <summary>What a mouse click does: nothing when disabled, else the action is sent.</summary>
        public virtual void PerformClick(NSObject sender)
        {
            if (!Enabled) return;
            SendAction(Action, Target);
        }

        /// <summary>Raises Activated and calls the action on the target (or up the responder chain).</summary>
        public virtual bool SendAction(Selector theAction, NSObject theTarget)
        {
            Activated?.Invoke(this, EventArgs.Empty);
            return Dispatch(theAction, theTarget, this);
        }

        internal static bool Dispatch(Selector theAction, NSObject theTarget, NSView sender)
        {
            if (theAction == null || string.IsNullOrEmpty(theAction.Name)) return false;
            if (theTarget != null) return theAction.Perform(theTarget, sender);
            for (NSResponder r = sender; r != null; r = r.NextResponder)
                if (theAction.FindMethod(r) != null) return theAction.Perform(r, sender);
            // After the window come its delegate and its controller, as NSApp routes actions.
            foreach (var o in new NSObject[] { sender?.Window?.WeakDelegate, sender?.Window?.WindowController })
                if (o != null && theAction.FindMethod(o) != null) return theAction.Perform(o, sender);
            var app = NSApplication.SharedApplication;
            if (app != null && theAction.FindMethod(app) != null) return theAction.Perform(app, sender);
            object appDelegate = app?.Delegate;
            return appDelegate != null && theAction.Perform(appDelegate, sender);
        }
    }
}
